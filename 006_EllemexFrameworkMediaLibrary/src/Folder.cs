/*
 * Folder entity holding its key, drive key, name and a media object folder id, with helpers that
 * reach related data through the entity's Context. The Drive property lazily loads and caches the
 * drive for FKDrive, and its setter keeps FKDrive in step with an assigned drive. Renaming passes
 * through OnFolderNameChanging, which remembers the earlier name in OldName and raises the static
 * FolderRenaming event before the new name is stored. Lookups of a folder by key, of the files in
 * a folder and of one file by name and extension run expression-tree queries built once in the
 * static constructor and held in static adapter fields. Deletion is handed to the library's
 * FileEraser.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using Ellemex.Framework.MediaLibrary.Helper;
using Ellemex.Framework.SmmContracts;

namespace Ellemex.Framework.MediaLibrary
{
    [DataContract(IsReference=true)]
    [EdmEntityType(NamespaceName="Model", Name="Folder")]
    [Serializable()]
    public class Folder : EntityBase
    {

        #region Factory Method
        
        /// <summary>
        /// Create a new Folder object.
        /// </summary>
        /// <param name="pKFolder">Initial value of PKFolder.</param>
        /// <param name="fKDrive">Initial value of FKDrive.</param>
        /// <param name="folderName">Initial value of FolderName.</param>
        /// <param name="mediaObjectFolderId">Initial value of MediaObjectFolderId.</param>
        public static Folder CreateFolder(global::System.Int64 pKFolder, global::System.Int64 fKDrive, global::System.String folderName, global::System.Int64 mediaObjectFolderId)
        {
            // The factory assigns through the setters. Because FolderName is still null at that
            // point, OnFolderNameChanging neither sets OldName nor raises FolderRenaming for the
            // initial name.
            Folder folder = new Folder();
            folder.PKFolder = pKFolder;
            folder.FKDrive = fKDrive;
            folder.FolderName = folderName;
            folder.MediaObjectFolderId = mediaObjectFolderId;
            return folder;
        }

        #endregion

        #region Primitive Properties
        
        /// <summary>
        /// There are no comments for PKFolder in the schema.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public long PKFolder
        {
            get
            {
                return _PKFolder;
            }
            set
            {
                // Only a different key raises notifications; assigning the current key does
                // nothing.
                if (_PKFolder != value)
                {
                    this.ReportPropertyChanging("PKFolder");
                    _PKFolder = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("PKFolder");
                }
            }
        }

        /// <summary>
        /// Backing field for the primary key; it stays 0 until assigned.
        /// </summary>
        private long _PKFolder;
        
        /// <summary>
        /// There are no comments for FKDrive in the schema.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public long FKDrive
        {
            get
            {
                return _FKDrive;
            }
            set
            {
                // FKDrive has no equality check, so every assignment notifies. The Drive getter
                // compares its cached drive against this value and reloads when the two differ.
                this.ReportPropertyChanging("FKDrive");
                _FKDrive = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("FKDrive");
            }
        }
        private long _FKDrive;
        
        /// <summary>
        /// There are no comments for FolderName in the schema.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public string FolderName
        {
            get
            {
                return _FolderName;
            }
            set
            {
                // The hook runs before the changing report and before SetValidValue, so
                // FolderRenaming handlers still read the previous FolderName from the folder. A
                // null value reaches the handlers first and is refused by SetValidValue only
                // afterwards, since the column is passed as non-nullable.
                OnFolderNameChanging(value);
                this.ReportPropertyChanging("FolderName");
                _FolderName = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("FolderName");
            }
        }
        /// <summary>
        /// Holds the current name only; the earlier name across renames is kept in OldName.
        /// </summary>
        private string _FolderName;
        
        /// <summary>
        /// There are no comments for MediaObjectFolderId in the schema.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public long MediaObjectFolderId
        {
            get
            {
                return _MediaObjectFolderId;
            }
            set
            {
                // Like FKDrive, this setter notifies on every assignment. MediaObjectId reads this
                // value and treats 0 as having no media object id.
                this.ReportPropertyChanging("MediaObjectFolderId");
                _MediaObjectFolderId = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("MediaObjectFolderId");
            }
        }
        private long _MediaObjectFolderId;
        #endregion
        
        #region Navigation Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public Drive Drive
        {
            get
            {
                // The drive is loaded on first access and then cached, and loaded again once FKDrive
                // names another drive.
                if (drive == null || drive.PKDrive != FKDrive)
                {
                    // lazy load it:
                    drive = LoadDrive();
                }
                    
                // If the load yields null, the cache stays empty and the next read loads again.
                // LoadDrive throws InvalidOperationException when Context is null, so a read
                // without a matching cached drive needs an attached context.
                return drive;
            }
    
            set
            {
                // The drive must exist and be saved. A null value and a drive whose PKDrive is
                // still 0 are both refused with ArgumentNullException before any state changes.
                if (value == null)
                {
                    throw new ArgumentNullException("value", "Drive entity required.");
                }
                if (value.PKDrive == 0)
                {
                    throw new ArgumentNullException("value", "Drive entity must be stored to database first.");
                }
                // The casts force a reference comparison that bypasses any == overload on Drive.
                // Assigning the same instance again changes nothing and raises no Drive
                // notification.
                if ((object)drive != (object)value)
                {
                    //ensure signalization of FK change
                    if (FKDrive != value.PKDrive)
                    {
                        // Updating FKDrive first keeps the rule the getter relies on,
                        // drive.PKDrive == FKDrive. For example, with FKDrive 3 and a drive whose
                        // PKDrive is 7, FKDrive becomes 7 and the new drive is then served from
                        // the cache.
                        this.FKDrive = value.PKDrive;
                    }
                    
                    // perform change:
                    drive = value;
                    // Drive carries no EdmScalarProperty attribute and signals through
                    // OnPropertyChanged rather than the ReportPropertyChanging/Changed pair. The
                    // key change itself has already been reported through FKDrive.
                    OnPropertyChanged("Drive");
                }
            }
        }
        /// <summary>
        /// Cache for the loaded or assigned drive; it is used only while its PKDrive equals
        /// FKDrive.
        /// </summary>
        private Drive drive;

        /// <summary>
        /// Returns the media object id of this folder.
        /// </summary>
        public MediaObjectId MediaObjectId
        {
            get
            {
                MediaObjectId mediaObjectId = null;
                // A MediaObjectFolderId of 0 yields null instead of a mapped id. Any other value
                // is passed to the path mapper together with an empty string and false.
                if (this.MediaObjectFolderId != 0)
                {
                    mediaObjectId = MediaLibrary.ObjectIdPathMapper.GetObjectIdFromBaseName(this.MediaObjectFolderId, string.Empty, false);
                }
                return mediaObjectId;
            }
        }

        /// <summary>
        /// Holds the name the folder had before its first rename, because it is filled only while
        /// null. For example, renaming A to B and then to C leaves OldName as A.
        /// </summary>
        internal string OldName { get; set; }
        #endregion
        
        /// <summary>
        /// Gets a folder from the library that is associated with the specified primary key.
        /// </summary>
        /// <param name="entities">The entities object.</param>
        /// <param name="primaryKey">The primary key.</param>
        /// <returns>Returns <c>null</c> if not found; otherwise the found <see cref="Folder"/>.</returns>
        public static Folder GetFolder(Entities entities, long primaryKey)
        {
            // entities is checked here so that a null fails with the parameter name. The
            // precompiled query then runs entities.Folder.Where(PKFolder == key).FirstOrDefault(),
            // which gives null when no row matches.
            if (entities == null)
            {
                throw new ArgumentNullException("entities");
            }

            return FolderByKeyQuery.Invoke(entities, primaryKey);
        }

        /// <summary>
        /// Returns a file within this folder.
        /// </summary>
        /// <param name="fileName">The name of the file to get. Note that this is not a path.</param>
        public File GetFile(Uri fileName)
        {
            if (fileName == null)
            {
                throw new ArgumentNullException("fileName");
            }
            // The Uri is split into its name and extension parts, and both are matched together
            // with this folder's key. The query runs through this folder's own Context, and
            // FirstOrDefault gives null when nothing matches.
            return FileByFolderKeyQuery.Invoke(Context, this.PKFolder, LibraryPathHelper.GetFileNamePart(fileName), LibraryPathHelper.GetExtensionPart(fileName));
        }

        /// <summary>
        /// Gets all media file entities in this folder.
        /// </summary>
        public IQueryable<File> Files
        {
            get
            {
                // Each read invokes the precompiled query again with the current Context and
                // PKFolder, returning entities.File filtered by FKFolder as an IQueryable that
                // callers can refine further.
                return FilesByFolderKeyQuery.Invoke(this.Context, this.PKFolder);
            }
        }

        /// <summary>
        /// Deletes a folder from disk and database including all its subfolders of its content. Do not use directly.
        /// </summary>
        /// <param name="library">The library this folder belongs to.</param>
        /// <param name="folder">The folder that should be deleted.</param>
        /// <returns>A combination of the values in the <c>DeleteSubject</c> enum, specifying how many files and folders were deleted and how many non-existing items were skipped.</returns>
        public static int DeleteFolder(MediaLibrary library, Folder folder)
        {
            // The object cast makes this a reference null test that skips any == overload on
            // MediaLibrary.
            if ((object)library == null)
            {
                throw new ArgumentNullException("library");
            }
            if (folder == null)
            {
                throw new ArgumentNullException("folder");
            }

            // All disk and database work is left to the library's FileEraser; this method only
            // validates its arguments and returns the eraser's result unchanged.
            return library.FileEraser.DeleteFolder(folder);
        }

        /// <summary>
        /// Lazy loads the drive.
        /// </summary>
        private Drive LoadDrive()
        {
            // Called only from the Drive getter. Without a Context there is no store to read from,
            // so it throws InvalidOperationException.
            if (this.Context == null)
            {
                throw new InvalidOperationException("Context not set.");
            }
            return Drive.GetDrive(this.Context, this.FKDrive);
        }

        private void OnFolderNameChanging(string value)
        {
            // No rename is reported while the current name is null, which is the case for the
            // first assignment on a new folder.
            if (this.FolderName != null)
            {
                if (this.OldName == null)
                {
                    this.OldName = this.FolderName;
                }
                // Copying the static event to a local keeps a handler removed on another thread,
                // between the null check and the call, from causing a null invocation.
                EventHandler<FolderRenameEventArgs> handler = FolderRenaming;
                if (handler != null)
                {
                    // Handlers receive the folder, its current name and the incoming name, and
                    // they run synchronously inside the setter. An exception from one stops the
                    // rename before the name is stored, though OldName has already been filled.
                    handler(this, new FolderRenameEventArgs(this, this.FolderName, value));
                }
            }
        }

        /// <summary>
        /// Occurs before a folder is renamed.
        /// </summary>
        public static event EventHandler<FolderRenameEventArgs> FolderRenaming;

        #region Pre-compiled Queries
        /// <summary>
        /// The type initializer runs before Folder's static members are first used, so the three
        /// adapters exist before GetFolder, GetFile or Files invoke them. If any reflection lookup
        /// below finds no match or several, Single throws and the Folder type cannot be
        /// initialized.
        /// </summary>
        static Folder()
        {
                // These are the parameter objects for query 1, which its lambda binds. The later
                // queries replace them with fresh instances of their own.
                var entities = System.Linq.Expressions.Expression.Parameter(typeof(Entities), "entities");
                var key = System.Linq.Expressions.Expression.Parameter(typeof(long), "key");
                var item = System.Linq.Expressions.Expression.Parameter(typeof(Folder), "item");

                // Builds entities.Folder.Where(item => item.PKFolder == key).FirstOrDefault() by
                // hand. The lookups pick the FirstOrDefault overload that takes only a source, and
                // the Where overload whose predicate is Expression<Func<T,bool>> rather than the
                // indexed one. Quote wraps the predicate so Where receives it as an expression
                // tree instead of a delegate.
                FolderByKeyQuery = new QueryAdapter1<Entities, long, Folder>(
                    System.Linq.Expressions.Expression.Lambda<Func<Entities, long, Folder>>(
                        System.Linq.Expressions.Expression.Call(
                            typeof(Queryable).GetMethods().Single(
                                m => m.Name == "FirstOrDefault"
                                && m.IsGenericMethodDefinition 
                                && m.IsStatic == true
                                && m.GetGenericArguments().Length == 1
                                && m.GetParameters().Length == 1
                                && m.ReturnType == m.GetGenericArguments()[0]
                                && m.GetParameters().Select( p => p.ParameterType ).SequenceEqual(new Type[]{
                                    typeof(IQueryable<>).MakeGenericType(m.GetGenericArguments()[0])
                                })
                            ).MakeGenericMethod(typeof(Folder)),
                            new Expression[]{
                                System.Linq.Expressions.Expression.Call(
                                    typeof(Queryable).GetMethods().Single(
                                        m => m.Name == "Where"
                                        && m.IsGenericMethodDefinition 
                                        && m.IsStatic == true
                                        && m.GetGenericArguments().Length == 1
                                        && m.GetParameters().Length == 2
                                        && m.ReturnType == typeof(IQueryable<>).MakeGenericType(m.GetGenericArguments()[0])
                                        && m.GetParameters().Select( p => p.ParameterType ).SequenceEqual(new Type[]{
                                            typeof(IQueryable<>).MakeGenericType(m.GetGenericArguments()[0]),
                                            typeof(System.Linq.Expressions.Expression<>).MakeGenericType(typeof(Func<,>).MakeGenericType(m.GetGenericArguments()[0], typeof(bool)))
                                        })
                                ).MakeGenericMethod(typeof(Folder)),
                                new Expression[]{System.Linq.Expressions.Expression.Property(entities, typeof(Entities).GetProperty("Folder")),
                                    System.Linq.Expressions.Expression.Quote( 
                                        System.Linq.Expressions.Expression.Lambda<Func<Folder, bool>>(
                                            System.Linq.Expressions.Expression.Equal(
	                                            System.Linq.Expressions.Expression.Property(
		                                            item,
		                                            typeof(Folder).GetProperty("PKFolder")
	                                            ),
	                                            key
                                            ),
                                            item
                                        )
                                    )
                                }
                            )
                            }
                        ),
	                    entities,
                        key
                    )
                );

                // Query 2
                entities = System.Linq.Expressions.Expression.Parameter(typeof(Entities), "entities");
                
                // Query 2 needs an item parameter of type File, since its predicate reads
                // File.FKFolder.
                key = System.Linq.Expressions.Expression.Parameter(typeof(long), "key");
                item = System.Linq.Expressions.Expression.Parameter(typeof(File), "item");
                // Builds entities.File.Where(item => item.FKFolder == key) with no FirstOrDefault,
                // so the result is a query over all files of the folder rather than a single
                // entity.
                FilesByFolderKeyQuery = new QueryAdapter1<Entities, long, IQueryable<File>>(
                    System.Linq.Expressions.Expression.Lambda<Func<Entities, long, IQueryable<File>>>(
                        System.Linq.Expressions.Expression.Call(
                            typeof(Queryable).GetMethods().Single(
                                m => m.Name == "Where"
                                && m.IsGenericMethodDefinition 
                                && m.IsStatic == true
                                && m.GetGenericArguments().Length == 1
                                && m.GetParameters().Length == 2
                                && m.ReturnType == typeof(IQueryable<>).MakeGenericType(m.GetGenericArguments()[0])
                                && m.GetParameters().Select( p => p.ParameterType ).SequenceEqual(new Type[]{
                                    typeof(IQueryable<>).MakeGenericType(m.GetGenericArguments()[0]),
                                    typeof(System.Linq.Expressions.Expression<>).MakeGenericType(typeof(Func<,>).MakeGenericType(m.GetGenericArguments()[0], typeof(bool)))
                                })
                            ).MakeGenericMethod(typeof(File)),
                            new Expression[]{System.Linq.Expressions.Expression.Property(entities, typeof(Entities).GetProperty("File")),
                                System.Linq.Expressions.Expression.Quote( 
                                    System.Linq.Expressions.Expression.Lambda<Func<File, bool>>(
                                        System.Linq.Expressions.Expression.Equal(
                                            System.Linq.Expressions.Expression.Property(
                                                item,
                                                typeof(File).GetProperty("FKFolder")
                                            ),
                                            key
                                        ),
                                        item
                                    )
                                )
                            }
                        ),
                        entities,
                        key
                    )
                );

                // Query 3

                entities = System.Linq.Expressions.Expression.Parameter(typeof(Entities), "entities");
                
                key = System.Linq.Expressions.Expression.Parameter(typeof(long), "key");
                // name and extension become the third and fourth lambda parameters, in the order
                // GetFile passes the file name part and the extension part.
                var name = System.Linq.Expressions.Expression.Parameter(typeof(string), "name");
                var extension = System.Linq.Expressions.Expression.Parameter(typeof(string), "extension");
                // These are three separate File parameters, one bound by each of the folder, name
                // and extension predicate lambdas below.
                var folderItem = System.Linq.Expressions.Expression.Parameter(typeof(File), "item");
                var nameItem = System.Linq.Expressions.Expression.Parameter(typeof(File), "item");
                var extensionItem = System.Linq.Expressions.Expression.Parameter(typeof(File), "item");

                // Composes entities.File.Where(FKFolder == key).Where(FileName ==
                // name).Where(Extension == extension).FirstOrDefault(), with the folder filter
                // innermost. The name and extension tests name String.op_Equality explicitly as
                // the comparison method, with liftToNull false. For example, folder key 12 with
                // name part N and extension part E yields the first file of folder 12 matching
                // both, or null.
                FileByFolderKeyQuery = new QueryAdapter3<Entities, long, string, string,File>(
                    System.Linq.Expressions.Expression.Lambda<Func<Entities, long, string, string, File>>(
                        System.Linq.Expressions.Expression.Call(
                            typeof(Queryable).GetMethods().Single(
                                m => m.Name == "FirstOrDefault"
                                && m.IsGenericMethodDefinition 
                                && m.IsStatic == true
                                && m.GetGenericArguments().Length == 1
                                && m.GetParameters().Length == 1
                                && m.ReturnType == m.GetGenericArguments()[0]
                                && m.GetParameters().Select( p => p.ParameterType ).SequenceEqual(new Type[]{
                                    typeof(IQueryable<>).MakeGenericType(m.GetGenericArguments()[0])
                                })
                            ).MakeGenericMethod(typeof(File)),
                            new Expression[]{
                                // filter by extension
                                System.Linq.Expressions.Expression.Call(
                                    typeof(Queryable).GetMethods().Single(
                                        m => m.Name == "Where"
                                        && m.IsGenericMethodDefinition 
                                        && m.IsStatic == true
                                        && m.GetGenericArguments().Length == 1
                                        && m.GetParameters().Length == 2
                                        && m.ReturnType == typeof(IQueryable<>).MakeGenericType(m.GetGenericArguments()[0])
                                        && m.GetParameters().Select( p => p.ParameterType ).SequenceEqual(new Type[]{
                                            typeof(IQueryable<>).MakeGenericType(m.GetGenericArguments()[0]),
                                            typeof(System.Linq.Expressions.Expression<>).MakeGenericType(typeof(Func<,>).MakeGenericType(m.GetGenericArguments()[0], typeof(bool)))
                                        })
                                    ).MakeGenericMethod(typeof(File)),
                                    new Expression[]{
                                        // filter by file name
                                        System.Linq.Expressions.Expression.Call(
                                            typeof(Queryable).GetMethods().Single(
                                                m => m.Name == "Where"
                                                && m.IsGenericMethodDefinition 
                                                && m.IsStatic == true
                                                && m.GetGenericArguments().Length == 1
                                                && m.GetParameters().Length == 2
                                                && m.ReturnType == typeof(IQueryable<>).MakeGenericType(m.GetGenericArguments()[0])
                                                && m.GetParameters().Select( p => p.ParameterType ).SequenceEqual(new Type[]{
                                                    typeof(IQueryable<>).MakeGenericType(m.GetGenericArguments()[0]),
                                                    typeof(System.Linq.Expressions.Expression<>).MakeGenericType(typeof(Func<,>).MakeGenericType(m.GetGenericArguments()[0], typeof(bool)))
                                                })
                                            ).MakeGenericMethod(typeof(File)),
                                            new Expression[]{
                                                // filter by folder
                                                System.Linq.Expressions.Expression.Call(
                                                    typeof(Queryable).GetMethods().Single(
                                                        m => m.Name == "Where"
                                                        && m.IsGenericMethodDefinition 
                                                        && m.IsStatic == true
                                                        && m.GetGenericArguments().Length == 1
                                                        && m.GetParameters().Length == 2
                                                        && m.ReturnType == typeof(IQueryable<>).MakeGenericType(m.GetGenericArguments()[0])
                                                        && m.GetParameters().Select( p => p.ParameterType ).SequenceEqual(new Type[]{
                                                            typeof(IQueryable<>).MakeGenericType(m.GetGenericArguments()[0]),
                                                            typeof(System.Linq.Expressions.Expression<>).MakeGenericType(typeof(Func<,>).MakeGenericType(m.GetGenericArguments()[0], typeof(bool)))
                                                        })
                                                    ).MakeGenericMethod(typeof(File)),
                                                    new Expression[]{System.Linq.Expressions.Expression.Property(entities, typeof(Entities).GetProperty("File")),
                                                        System.Linq.Expressions.Expression.Quote( 
                                                            System.Linq.Expressions.Expression.Lambda<Func<File, bool>>(
                                                                System.Linq.Expressions.Expression.Equal(
                                                                    System.Linq.Expressions.Expression.Property(
                                                                        folderItem,
                                                                        typeof(File).GetProperty("FKFolder")
                                                                    ),
                                                                    key
                                                                ),
                                                                folderItem
                                                            )
                                                        )
                                                    }
                                                ),
                                                System.Linq.Expressions.Expression.Quote(
                                                    System.Linq.Expressions.Expression.Lambda<Func<File,bool>>(
                                                        System.Linq.Expressions.Expression.Equal(
                                                            System.Linq.Expressions.Expression.Property(
                                                                nameItem,
                                                                typeof(File).GetProperty("FileName")
                                                            ),
                                                            name,
                                                            false,
                                                            typeof(String).GetMethod("op_Equality", new Type[]{typeof(String),typeof(String)})
                                                        ),
                                                        nameItem
                                                    )
                                                )
                                            }
                                        ),
                                        System.Linq.Expressions.Expression.Quote(
                                            System.Linq.Expressions.Expression.Lambda<Func<File,bool>>(
                                                System.Linq.Expressions.Expression.Equal(
                                                    System.Linq.Expressions.Expression.Property(
                                                        extensionItem,
                                                        typeof(File).GetProperty("Extension")
                                                    ),
                                                    extension,
                                                    false,
                                                    typeof(String).GetMethod("op_Equality", new Type[]{typeof(String),typeof(String)})
                                                ),
                                                extensionItem
                                            )
                                        )
                                    }
                                )
                            }
                        ),
	                    entities,
                        key,
                        name,
                        extension
                    )
                );
            }

            /// <summary>
            /// Written only by the static constructor; GetFolder invokes it with the caller's
            /// Entities and a key.
            /// </summary>
            private static QueryAdapter1<Entities, long, Folder> FolderByKeyQuery;

            /// <summary>
            /// Invoked by Files with this folder's Context and PKFolder.
            /// </summary>
            private static QueryAdapter1<Entities, long, IQueryable<File>> FilesByFolderKeyQuery;

            /// <summary>
            /// Invoked by GetFile. The type arguments after Entities are the folder key, file name
            /// part and extension part, matching the lambda's parameter order, and File is the
            /// result.
            /// </summary>
            private static QueryAdapter3<Entities, long, string, string, File> FileByFolderKeyQuery;
            #endregion
    }
}
