/*
 * Adds behaviour on top of the File entity's stored columns. It loads the owning folder lazily,
 * gives typed views of the integer state and thumbnail columns, and builds the file Uri. It also
 * refreshes metadata, creates thumbnails, resolves media object ids and deletes files. A refresh
 * runs SourceUpdating, then SourceUpdated. SourceUpdated reads metadata from the file at Uri,
 * optionally rebuilds the thumbnail through CreateThumbnail, saves the library and lowers the
 * in-progress counter. Hooks called by the generated setters land here: FileName raises
 * FileRenaming, IsHidden posts IsHiddenChanged, and MediaKindString is forced to lowercase. Each
 * reported change passes through OnPropertyChanged, which records scalar column names in
 * ChangedProperties.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Linq;
using Ellemex.Framework.SmmContracts;
using Ellemex.Framework.SmmContracts.MediaLibrary;
using System.Collections.Concurrent;
using Ellemex.Framework.Toolkit;
using System.Diagnostics;
using Ellemex.Framework.SmmBasics;
using System.Windows;
using System.Windows.Threading;

namespace Ellemex.Framework.MediaLibrary
{
    public partial class File
    {
        /// <summary>
        /// Cached Folder entity. It stays null until the first read of Folder loads it from the
        /// context by FKFolder, or until the Folder setter assigns one.
        /// </summary>
        private Folder folder;
        /// <summary>
        /// Number of source updates in progress. SourceUpdating raises it and the end of
        /// SourceUpdated lowers it, both with Interlocked so each step is atomic. IsSourceUpdating
        /// only returns to false once every SourceUpdating has had its matching SourceUpdated.
        /// </summary>
        private int sourceUpdatingCounter;

        /// <summary>
        /// Raised when the <seealso cref="IsHidden"/>-Property changes.
        /// </summary>
        public static event EventHandler<EventArgs> IsHiddenChanged;

        /// <summary>
        /// raised when the <seealso cref="FileName"/>-Property is about to be changed.
        /// 
        /// this event is raised only once/item. if renaming is performed more than once for 
        /// a single item, the OldName-Property contains the FileNamePropertys initial value.
        /// </summary>
        public static event EventHandler<FileRenameEventArgs> FileRenaming;

        /// <summary>
        /// Reading loads and caches the folder on first access. Writing needs a folder that already
        /// has a nonzero PKFolder, and FKFolder is kept in step with it.
        /// </summary>
        public Folder Folder
        {
            get
            {
                if (this.folder == null)
                {
                    this.folder = this.LoadFolder();
                }

                return this.folder;
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value", "Folder entity required.");
                if (value.PKFolder == 0)
                    throw new ArgumentNullException("value", "Folder entity must be stored to database first.");

                // Assigning the cached instance again changes nothing and raises no notification.
                if (this.folder == value)
                    return;

                // Compared first because the FKFolder setter reports a change even when the value
                // is equal.
                if (this.FKFolder != value.PKFolder)
                {
                    this.FKFolder = value.PKFolder;
                }

                this.folder = value;
                // "Folder" is not an Edm scalar property, so OnPropertyChanged below does not add
                // it to ChangedProperties. A differing FKFolder assignment above is recorded
                // instead.
                this.OnPropertyChanged("Folder");
            }
        }

        public ThumbnailState ThumbnailState
        {
            get
            {
                // Plain cast of the stored int. Nothing checks that it names a defined
                // ThumbnailState member.
                return (ThumbnailState)this.ThumbnailStateInternal;
            }
            set
            {
                this.ThumbnailStateInternal = (int)value;
            }
        }

        public Uri Uri
        {
            get
            {
                // Concatenates the parts with no separators added, so the drive and folder names
                // must carry their own. For example, "C:\" + "Photos\" + "beach" + ".jpg" gives
                // "C:\Photos\beach.jpg".
                return new Uri(this.Folder.Drive.DriveName + this.Folder.FolderName + this.FileName + this.Extension);
            }
        }

        public MediaKind MediaKind
        {
            get
            {
                // Case is ignored because OnMediaKindStringChanged stores the text in lowercase;
                // for example, "picture" parses to MediaKind.Picture. A string that names no
                // member throws ArgumentException.
                return (MediaKind)Enum.Parse(typeof(MediaKind), this.MediaKindString, true);
            }
        }

        public FileStates State
        {
            get
            {
                // Reads StateInternal.Value, so this getter requires StateInternal to be non-null;
                // Value on null throws InvalidOperationException.
                return (FileStates)this.StateInternal.Value;
            }
            set
            {
                this.StateInternal = (int)value;
            }
        }

        public bool IsFaceDetected
        {
            get
            {
                // Tests one bit. With State = FaceDetected | MetadataNeedWriteBack this returns
                // true, and setting it false clears only FaceDetected and keeps the other bit.
                return (this.State & FileStates.FaceDetected) != FileStates.None;
            }
            set
            {
                if (value)
                {
                    // Read-modify-write through State, so each change goes through StateInternal
                    // and is reported as a property change.
                    this.State |= FileStates.FaceDetected;
                }
                else
                {
                    this.State &= ~FileStates.FaceDetected;
                }
            }
        }

        /// <summary>
        /// The Metadata Needs To Be Written Back To Picture File Right Now.
        /// </summary>
        public bool IsMetadataNeededWriteBack
        {
            get
            {
                return (this.State & FileStates.MetadataNeedWriteBack) != FileStates.None;
            }
            set
            {
                if (value)
                    this.State |= FileStates.MetadataNeedWriteBack;
                else
                    this.State &= ~FileStates.MetadataNeedWriteBack;
            }
        }

        /// <summary>
        /// The Metadata Is Being Written Back To Picture File Right Now.
        /// </summary>
        public bool IsMetadataWritingBack
        {
            get
            {
                return (this.State & FileStates.MetadataWritingBack) != FileStates.None;
            }
            set
            {
                if (value)
                {
                    // Starting a write-back moves the flags from "needs write-back" to "writing
                    // back". These are two separate assignments, and each is reported on its own.
                    this.State &= ~FileStates.MetadataNeedWriteBack;
                    this.State |= FileStates.MetadataWritingBack;
                }
                else
                    this.State &= ~FileStates.MetadataWritingBack;
            }
        }

        partial void OnMediaKindStringChanged()
        {
            // ToLowerInvariant keeps the stored text independent of the current culture.
            var toLower = MediaKindString.ToLowerInvariant();
            // Only reassigns when lowercasing changed something. The reassignment re-enters this
            // hook through the setter, finds the text already lowercase and stops there. For
            // example, "Video" becomes "video" in one extra cycle.
            if (toLower != MediaKindString)
                MediaKindString = toLower;
        }

        /// <summary>
        /// Gets the value indicating whether a thumbnail needs to be extracted 
        /// explicitly for this file or not.
        /// </summary>
        public bool NeedsExplicitThumbnail
        {
            get
            {
                // Formats that may serve as their own thumbnail when the picture is small. They
                // are upper-case because the extension is upper-cased before matching.
                string[] extensionsNotThumbnailable = { ".BMP", ".GIF", ".JPG", ".JPEG", ".PNG", ".TIF", ".TIFF" };

                // Upper-cased so that ".jpg" and ".JPG" match the same entry. Matching requires
                // the leading dot.
                var fileExtension = this.Extension.ToUpperInvariant();
                // MediaKind parses MediaKindString, so an unknown kind string makes this getter
                // throw.
                var type = this.MediaKind;

                // ico messes up max. dimension in gtnp
                if (fileExtension == ".ICO")
                    return false;

                // small pictures should be used as thumbnails
                if (type == MediaKind.Picture && this.FileSize < 20000 && extensionsNotThumbnailable.Any(item => item == fileExtension))
                    return false;

                // For example, a 15000-byte ".png" picture returned false above. A 25000-byte
                // ".png", or any non-picture such as a video, reaches here and needs a separate
                // thumbnail.
                return true;
            }
        }

        public bool IsSourceUpdating
        {
            get
            {
                // True while at least one SourceUpdating call is still waiting for its
                // SourceUpdated.
                return this.sourceUpdatingCounter > 0;
            }
        }

        // the original name of an item being renamed
        // null if no rename operation is performed (or no rename notification has been sent yet for the current op).
        internal string OldName { get; set; }

        partial void OnFileNameChanging(string value)
        {
            // The first assignment, as made by CreateFile while FileName is still null, is not
            // treated as a rename: it sets no OldName and raises no event.
            if(this.FileName != null) // there had been a value before
            {
                if (this.OldName == null) // remember the original name until the rename operation is concluded
                    this.OldName = this.FileName;

                // do NOT clear OldName in here (locking discussion with testteam)

                var handler = FileRenaming;
                // The handler is copied to a local, so an unsubscribe between the null check and
                // the call cannot leave a null delegate.
                if (handler != null)
                {
                    // Raised before the new name is stored, on every assignment, including one
                    // that repeats the current name. The arguments carry the name before this
                    // assignment and the incoming value.
                    handler(this, new FileRenameEventArgs(this, this.FileName, value));
                }
            }
        }

        /// <summary>
        /// Sequence of PropertyNames that changed since last call of <seealso cref="ClearLastChangedPropertiesList"/>
        /// </summary>
        private List<string> changedProperties = new List<string>();

        /// <summary>
        /// Monitors which properties of file have been changed.
        /// 
        /// To clean up list of changed properties explicitly, use
        /// <seealso cref="ClearLastChangedPropertiesList"/>
        /// </summary>
        public IEnumerable<string> ChangedProperties
        {
            get
            {
                // Exposes the list itself, not a snapshot, so it keeps growing as further scalar
                // properties are reported.
                return this.changedProperties;
            }
        }

        /// <summary>
        /// Clears the last changed properties list
        /// </summary>
        public void ClearLastChangedPropertiesList()
        {
            // After this, the next change of each scalar property is recorded again.
            changedProperties.Clear();
        }

        /// <summary>
        /// Static, so disabling it stops change recording for every File instance at once.
        /// </summary>
        internal static bool IsChangedMonitorDisabled
        {
            get;
            set;
        }

        /// <summary>
        /// Yields the File whose PKFile equals the key, or null when none exists.
        /// </summary>
        private static QueryAdapter1<Entities, long, File> FileByKeyQuery = new QueryAdapter1<Entities, long, File>(
            (entities, key) => entities.File.Where(item => item.PKFile == key).FirstOrDefault());
        /// <summary>
        /// Yields the PlaylistFile rows whose FKFile points at the given file.
        /// </summary>
        private static QueryAdapter1<Entities, long, IQueryable<PlaylistFile>> PlaylistFileByFileKeyQuery = new QueryAdapter1<Entities, long, IQueryable<PlaylistFile>>(
            (entities, key) => entities.PlaylistFile.Where(item => item.FKFile == key));

        public static File GetFile(Entities entities, long primaryKey)
        {
            var file = FileByKeyQuery.Invoke(entities, primaryKey);

            // A missing row does not produce null: callers receive a placeholder instead.
            if (file == null)
            {
                // Keys of -1 and empty strings satisfy the non-nullable columns. "Unspecified" is
                // lowercased by the MediaKindString hook.
                file = CreateFile(-1, -1, string.Empty, string.Empty, 0,
                        default(DateTime), default(DateTime), "Unspecified",
                        string.Empty, string.Empty, default(DateTime));
                // Callers must test IsDeleted, not null, to detect a file that was not found.
                file.IsDeleted = true;
            }

            return file;
        }

        public void SourceUpdating()
        {
            System.Threading.Interlocked.Increment(ref this.sourceUpdatingCounter);
        }

        public void SourceUpdated(MediaLibrary mediaLibrary, SourceUpdatedOptions options, MediaObjectId theMediaObjectId)
        {
            if (mediaLibrary == null)
                throw new ArgumentNullException("mediaLibrary");

            // Metadata is read first, so that the FileModificationTime later passed into the
            // thumbnail query describes the current file.
            this.UpdateMetadata();

            if((options & SourceUpdatedOptions.DoNotUpdateThumbnail) == 0)
            {
                var level = ThumbnailExtraction.Expensive;
                // DoNotUseAnyCachedContent lowers the extraction level from Expensive to None.
                if ((options & SourceUpdatedOptions.DoNotUseAnyCachedContent) != 0)
                    level = ThumbnailExtraction.None;

                this.ThumbnailState = this.UpdateThumbnail(theMediaObjectId, level);
            }

            // The FaceDetected flag is cleared only on request; the other state bits stay as they
            // are.
            if((options & SourceUpdatedOptions.ResetFaceDetectedState) != 0)
                this.IsFaceDetected = false;

            // Persists the metadata, thumbnail state and flag changes made above together.
            mediaLibrary.Save();

            // Lowered only after the save, so IsSourceUpdating stays true until the data has been
            // persisted.
            System.Threading.Interlocked.Decrement(ref this.sourceUpdatingCounter);
        }

        public ThumbnailState UpdateThumbnail(MediaObjectId theMediaObjectId, Ellemex.Framework.SmmContracts.ThumbnailExtraction extractionMode = SmmContracts.ThumbnailExtraction.Expensive)
        {
            // in theory only used server side
            if(this.IsDeleted)
                return ThumbnailState.ExtractionFailed;

            // A file that can serve as its own thumbnail gets NoThumbnail without any call to the
            // thumbnail provider.
            if (!this.NeedsExplicitThumbnail)
                return ThumbnailState.NoThumbnail;

            return this.CreateThumbnail(theMediaObjectId, extractionMode);
        }

        public void UpdateMetadataFrom(MetadataProvider provider)
        {
            if (provider == null)
                throw new ArgumentNullException("provider");

            this.Artist = provider.Artist;
            this.AlbumArtist = provider.AlbumArtist;
            this.Title = provider.Title;
            this.Album = provider.Album;
            this.Genre = provider.Genre;
            // Converts seconds to ticks. For example, 3.5 seconds gives 35,000,000 ticks.
            this.Duration = TimeSpan.FromSeconds(provider.DurationEstimated).Ticks;
            this.TrackNumber = provider.TrackNumber;
            this.ProductionYear = provider.ProductionYear;
            // The cast drops any fractional part of the provider's resolution.
            this.Width = (int)provider.Resolution.Width;
            this.Height = (int)provider.Resolution.Height;
            this.AspectRatio = provider.AspectRatio;
            this.ItemCreationTime = provider.ItemCreationTime;
            // Assigned only when it differs, because the setter reports a change even for an equal
            // value, which would add a spurious entry to ChangedProperties.
            if (this.FileModificationTime != provider.FileModificationTime)
                this.FileModificationTime = provider.FileModificationTime;
            this.FileSize = provider.FileSize;
            // Stamped with local time, not UTC.
            this.RecordUpdatedTime = DateTime.Now;
            this.DiskNumber = provider.DiskNumber;
            this.Rating = provider.Rating;
            // Narrowed to the byte column.
            this.ItemCreationTimeSource = (byte)provider.ItemCreateTimeSource;
        }

        /// <summary>
        /// Copies the same fields as the provider overload, except that AspectRatio and
        /// ItemCreationTimeSource are left unchanged and Duration is taken directly as ticks.
        /// </summary>
        public void UpdateMetadataFrom(IMediaItem item)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            this.Artist = item.Artist;
            this.AlbumArtist = item.AlbumArtist;
            this.Title = item.Title;
            this.Album = item.Album;
            this.Genre = item.Genre;
            this.Duration = item.Duration.Ticks;
            this.TrackNumber = item.TrackNumber;
            this.ProductionYear = item.ProductionYear;
            this.Width = item.Width;
            this.Height = item.Height;
            this.ItemCreationTime = item.ItemCreationTime;
            if (this.FileModificationTime != item.FileModificationTime)
                this.FileModificationTime = item.FileModificationTime;
            this.FileSize = item.FileSize;
            this.RecordUpdatedTime = DateTime.Now;
            this.DiskNumber = item.DiskNumber;
            this.Rating = item.Rating;
        }

        public void UpdateMetadata()
        {
            // Reads metadata from the file at Uri, so the folder and its drive must be loadable.
            this.UpdateMetadataFrom(MetadataProvider.Create(this.Uri));
        }

        protected override void OnRemoveDependentEntitiesFromContext(ObjectStateEntry stateEntry)
        {
            base.OnRemoveDependentEntitiesFromContext(stateEntry);
            // Playlist entries that point at this file are removed from the context together with
            // the file.
            this.RemovePlaylistFiles();
        }

        /// <summary>
        /// Raises IsHiddenChanged only when the new value differs from the current one, null
        /// included, so assigning the same value is silent.
        /// </summary>
        partial void OnIsHiddenChanging(bool? value)
        {
            // Runs before the generated setter stores the value, so _IsHidden still holds the old
            // value. Null, false and true count as three distinct values: going from false to null
            // raises the event.
            if (value != this._IsHidden)
            {
                var handler = IsHiddenChanged;
                if (handler != null)
                {
                    // The dispatcher of the thread that assigns IsHidden. The handler runs when
                    // that dispatcher works through its queue, which is after the setter has
                    // stored the new value.
                    var dispatcher = Dispatcher.CurrentDispatcher;
                    dispatcher.BeginInvoke((Action)
                        (() => handler(this, EventArgs.Empty)));
                }
            }
        }

        internal ThumbnailState CreateThumbnail(Ellemex.Framework.SmmContracts.MediaObjectId moid, Ellemex.Framework.SmmContracts.ThumbnailExtraction extractionMode)
        {
            try
            {
                // Kept when the provider was neither fast nor reported a doubtful result.
                var retCode = ThumbnailState.ExtractionFailed;
                // Both center-cut sizes are requested in a single query.
                var sizes = new[] { ThumbnailSize.Size_216x216_CenterCut, ThumbnailSize.Size_128x128_CenterCut };
                // Placeholder only; CreateThumbnails overwrites it through the out parameter.
                var courseUsed = GtnpCourse.Ok;

                var query = new ThumbnailQuery(moid, this.FileModificationTime, sizes,
                    GmdsUpdate.Force, extractionMode);

                // Returns true when extraction finished on the fast path. courseUsed reports which
                // course was taken.
                var createWasFast = MediaLibrary.GlobalThumbnailProvider.CreateThumbnails(query, out courseUsed);

                if (createWasFast)
                {
                    retCode = ThumbnailState.HasThumbnailInSmm;
                }
                else if (courseUsed.HasFlag(GtnpCourse.DoubtFullResult))
                {
                    // A doubtful result is handed on for asynchronous extraction rather than
                    // counted as a failure.
                    retCode = ThumbnailState.ExtractAsynchronously;
                }
                return retCode;
            }
            catch (Exception e)
            {
                // The trace names the file key and the moid, with "(null)" when no moid was given.
                var message = "Error writing thumbnail\n\tPKFile:" + this.PKFile + "\n\tMoid:"
                    + (moid != null ? moid.ToString() : "(null)") + "\n\tException:" + e.ToString();
                Trace.TraceError(message);
                // IO-related exceptions are swallowed and end in ExtractionCrashed below; any
                // other exception is rethrown after the trace.
                if (!e.IsIORelatedException())
                    throw;
            }

            // Reached only when an IO-related exception was swallowed above.
            return ThumbnailState.ExtractionCrashed;
        }

        public static MediaObjectId GetMediaObjectId(File file, long mediaObjectFolderId, bool isLocalFileSystem)
        {
            if (file == null)
                throw new ArgumentNullException("file");

            MediaObjectId moid = null;
            try
            {
                // With a known object folder id, the mapper resolves the id from the base name
                // alone; for example, "beach" + ".jpg" gives "beach.jpg".
                if (mediaObjectFolderId != 0)
                {
                    moid = MediaLibrary.ObjectIdPathMapper.GetObjectIdFromBaseName(
                        mediaObjectFolderId, file.FileName + file.Extension, !isLocalFileSystem);
                }
                else
                {
                    IMediaPath path;
                    if (isLocalFileSystem)
                    {
                        // A local file maps straight from its full Uri.
                        path = new MediaPath(file.Uri, false);
                    }
                    else
                    {
                        // On a non-local drive, the volume is rebuilt from the serialized
                        // descriptor stored on the drive.
                        var smbVolume = VolumeDescriptor.Deserialize(file.Folder.Drive.VolumeId);
                        // The path relative to the drive root. For example, drive "C:\" and file
                        // "C:\Photos\a.jpg" give "Photos/a.jpg", in Uri form with forward slashes.
                        var relative = new System.Uri(file.Folder.Drive.DriveName)
                            .MakeRelativeUri(file.Uri).ToString();
                        path = new MediaPath(smbVolume, relative, false);
                    }

                    moid = MediaLibrary.ObjectIdPathMapper.GetObjectId(path);
                }
            }
            catch (Exception)
            {
                throw;
            }

            return moid;
        }

        public static int DeleteFiles(MediaLibrary library, IEnumerable<File> files)
        {
            if (library == null)
                throw new ArgumentNullException("library");
            if (files == null)
                throw new ArgumentNullException("files");
            // Empty input is rejected instead of being passed to the eraser.
            if (!files.Any())
                throw new ArgumentException("files is empty");

            // Returns whatever count FileEraser reports.
            return library.FileEraser.DeleteFiles(files);
        }

        private Folder LoadFolder()
        {
            // Looks the folder up in this entity's own context by FKFolder.
            return Folder.GetFolder(this.Context, this.FKFolder);
        }

        private void RemovePlaylistFiles()
        {
            var files = PlaylistFileByFileKeyQuery.Invoke(this.Context, this.PKFile);
            // Each matching playlist entry is removed from the context one by one.
            foreach (var playlistFile in files)
                playlistFile.RemoveFromContext();
        }

        /// <summary>
        /// Cache shared by all File instances. It is built on the first read of ValidProperties.
        /// </summary>
        private static HashSet<string> validProperties;

        /// <summary>
        /// Contains those properties of file
        /// that may be monitored for change,
        /// i.e. they are clean-able if not needed anymore
        /// and they aren't single-event-driven
        /// like IsHiddenChanged-Event
        /// </summary>
        private static HashSet<string> ValidProperties
        {
            get
            {
                if (validProperties == null)
                {
                    // Found by full type name in the executing assembly, so the file's entity type
                    // must live in that assembly.
                    var type = Assembly.GetExecutingAssembly().GetType("Ellemex.Framework.MediaLibrary.File");
                    var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
                    // Keeps only public instance properties, inherited ones included, that carry
                    // EdmScalarPropertyAttribute. Mapped columns qualify; Folder, State, Uri and
                    // the other custom wrappers do not.
                    validProperties = new HashSet<string>(
                        from prop in properties
                        where prop.GetCustomAttributes(typeof(EdmScalarPropertyAttribute), false).Any()
                        select prop.Name
                        );
                }

                return validProperties;
            }
        }

        protected override void OnPropertyChanged(string property)
        {
            // The base notification goes out first and is raised even while change recording is
            // disabled.
            base.OnPropertyChanged(property);

            if (IsChangedMonitorDisabled)
                return;
            // Each name is added once, in the order of its first change. Non-scalar names such as
            // "Folder" are ignored.
            if (!this.changedProperties.Contains(property) && ValidProperties.Contains(property))
            {
                // Once every scalar property has been recorded, the list is emptied. An empty list
                // therefore means either that nothing changed or that every scalar property
                // changed.
                this.changedProperties.Add(property);

                //remove if all element properties are monitored - saves space
                //a file object has at least one property more than the validProperties list
                if(changedProperties.Count == validProperties.Count && changedProperties.Contains("PKFile"))
                    this.changedProperties.Clear();
            }
        }
    }
}
