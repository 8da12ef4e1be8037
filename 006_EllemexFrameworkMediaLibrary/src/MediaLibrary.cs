/*
 * Opens a library's SQLite database when constructed, either creating its schema from the embedded
 * Model.sql or upgrading an older version, and wraps the connection in an Entity Framework
 * context. The dispatcher of the constructing thread owns the library: Invoke and BeginInvoke move
 * work onto that thread, and the thread-static active context lets entities created there bind to
 * this library. The report methods turn change collections into the typed events, and a static
 * folder-rename event is filtered down to this library. Dispose unhooks that static event, drops
 * the thread's active context and disposes the entities.
 */
using System;
using System.Collections.Generic;
using System.Data.EntityClient;
using System.Data.Metadata.Edm;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Ellemex.Framework.MediaLibrary.FolderManagement;
using Ellemex.Framework.SmmBasics;
using Ellemex.Framework.SmmContracts;

namespace Ellemex.Framework.MediaLibrary
{
    /// <summary>
    /// One library database, opened (or created with its schema) on the thread that constructs it,
    /// which then owns it: the entities, the change events and the settings of the library.
    /// </summary>
    public class MediaLibrary : IDisposable
    {
        public const string MediaKindPictureString = "picture";
        public const string MediaKindMusicString = "music";
        public const string MediaKindVideoString = "video";

        /// <summary>
        /// The schema version Model.sql creates; 2.0 keeps file tags in FileTag2.
        /// </summary>
        public static readonly Version DatabaseVersion = new Version(2, 0);

        /// <summary>
        /// Thread-static: each thread sees only the context of the library it last constructed.
        /// </summary>
        [ThreadStatic]
        private static Entities activeContext;

        /// <summary>
        /// Set when opening fails with a SQLite error, so that
        /// DatabaseErrorEvents.ReportDatabaseResetOnError, running on the same thread, can find and
        /// move that file aside.
        /// </summary>
        [ThreadStatic]
        private static string failedDatabasePath;

        /// <summary>
        /// Captured in the constructor; CheckAccess and every Invoke and BeginInvoke method go
        /// through it.
        /// </summary>
        private readonly Dispatcher dispatcher;
        private readonly string databasePath;
        private readonly SharedIndexerSettingsSync sharedIndexerSettingsSync;
        /// <summary>
        /// For each file key, weak references to listeners, so registering does not keep a listener
        /// alive.
        /// </summary>
        private readonly Dictionary<long, List<WeakReference>> fileChangedSinks = new Dictionary<long, List<WeakReference>>();
        /// <summary>
        /// Starts signalled, so waiting when no async work has begun returns at once.
        /// </summary>
        private readonly ManualResetEvent asyncInvokesFinished = new ManualResetEvent(true);
        private int asyncInvokes;
        private IndexedFolderCollection indexedFolders;

        static MediaLibrary()
        {
            // The schemas of System.Data.Entity are missing from some runtimes (Mono); the
            // EntityFramework assembly carries the same resources under the same names.
            AppDomain.CurrentDomain.ResourceResolve += (sender, args) =>
                args.Name.StartsWith("System.Data.Resources.", StringComparison.Ordinal) ? Assembly.Load("EntityFramework") : null;
            // Registered in the static constructor, before any connection of this class is opened,
            // because SQLite applies registered functions to connections opened afterwards.
            foreach (Type function in new[] { typeof(CollationNoCase), typeof(FunctionCharIndex), typeof(FunctionLower), typeof(FunctionUpper) })
                SQLiteFunction.RegisterFunction(function);
        }

        public MediaLibrary(string fileNamePrefix, bool isReadOnly, LibraryFeatures supportedFeatures, ISimpleIpc ipc,
            IGlobalMetadataProvider globalMetadataProvider, IGlobalStreamThumbnailProvider thumbnailProvider,
            IObjectIdPathMapper objectIdPathMapper, ISharedIndexedFolderSettings sharedIndexedFolderSettings,
            Action<MediaLibraryUpgradingEvent> onUpgrading)
        {
            // Dispatcher.CurrentDispatcher returns, or creates, the dispatcher of the constructing
            // thread, which becomes the library's owner.
            dispatcher = Dispatcher.CurrentDispatcher;
            SupportedFeatures = supportedFeatures;
            SimpleIpc = ipc;
            // GlobalMetadataProvider and ObjectIdPathMapper are static, so each library
            // constructed replaces them for every library in the process.
            GlobalMetadataProvider = globalMetadataProvider;
            GlobalThumbnailProvider = thumbnailProvider;
            ObjectIdPathMapper = objectIdPathMapper;
            SharedIndexedFolderSettings = sharedIndexedFolderSettings;

            databasePath = GetDatabasePath(fileNamePrefix);
            // Checked before opening, because SQLite creates a missing file on Open; after that, a
            // new file could not be told apart from an existing one.
            bool isNew = !System.IO.File.Exists(databasePath);
            // A read-only adapter never creates a library; it opens an existing one like any other,
            // since loading records the shared settings' version and finishes pending erases.
            if (isNew && isReadOnly)
                throw new ArgumentException("No library database " + databasePath, "fileNamePrefix");
            // Foreign Keys=True turns on SQLite's foreign key enforcement for this connection.
            var connection = new SQLiteConnection("Data Source=" + databasePath + ";Foreign Keys=True");
            try
            {
                connection.Open();
                if (isNew)
                    CreateSchema(connection);
                else
                    Upgrade(connection, onUpgrading);
                // Closed once the schema work is done; the same connection object is then handed
                // to the EntityConnection.
                connection.Close();
            }
            catch (SQLiteException)
            {
                // Only SQLite errors mark the file as failed; any other exception leaves
                // failedDatabasePath as it was.
                failedDatabasePath = databasePath;
                connection.Dispose();
                throw;
            }

            // The conceptual, storage and mapping models are read from resources embedded in this
            // assembly.
            var workspace = new MetadataWorkspace(new[] { "res://*/Model.csdl", "res://*/Model.ssdl", "res://*/Model.msl" }, new[] { typeof(MediaLibrary).Assembly });
            Entities = new Entities(new EntityConnection(workspace, connection)) { MediaLibrary = this };
            // The constructing thread's active context now points at this library, replacing any
            // earlier one.
            activeContext = Entities;

            // Folder.FolderRenaming is static and shared by every library, so Dispose has to
            // unhook it, or the event keeps this library reachable.
            Folder.FolderRenaming += OnFolderRenaming;
            if (sharedIndexedFolderSettings != null)
            {
                // Made only when shared settings are given. The scanner settings are synced at
                // once; the indexed folders are synced later, on first use of IndexedFolders.
                sharedIndexerSettingsSync = new SharedIndexerSettingsSync(this);
                sharedIndexerSettingsSync.SyncFileScannerSettings();
            }
        }

        #region events
        public event EventHandler<MediaLibraryDeviceChangedEventArgs> DeviceChanged;
        public event EventHandler<MediaLibraryFilesChangedEventArgs> FilesChanged;
        public event EventHandler<FolderRenameEventArgs> FolderRenamed;
        public event EventHandler<FolderChangedEventArgs> FolderChanged;
        public event EventHandler<PlaylistFileChangedEventArgs> PlaylistFileChanged;
        public event EventHandler<TagsChangedEventArgs> TagsChanged;
        public event EventHandler<TagKeyListChangedEventArgs> TagKeyListChanged;
        public event EventHandler<FaceChangedEventArgs> FaceChanged;
        public event EventHandler<PersonChangedEventArgs> PersonChanged;
        public event EventHandler<ErasingCompletedEventArgs> ErasingCompleted;
        public event EventHandler<EventArgs> FileScannerSettingsChanged;
        public event EventHandler<IndexedFoldersChangedEventArgs> IndexedFoldersChanged;
        #endregion

        #region static state
        /// <summary>
        /// The entities of the library owned by the current thread; new entities bind to them.
        /// </summary>
        public static Entities ActiveContext
        {
            get { return activeContext; }
        }

        public static IGlobalMetadataProvider GlobalMetadataProvider { get; private set; }

        public static IObjectIdPathMapper ObjectIdPathMapper { get; private set; }

        /// <summary>
        /// The database file the current thread last failed to open.
        /// </summary>
        internal static string FailedDatabasePath
        {
            get { return failedDatabasePath; }
        }

        /// <summary>
        /// Where a library's database lives: in the configured LibraryFolder (by default the local
        /// application data), named by the prefix; a rooted prefix names the file itself.
        /// </summary>
        public static string GetDatabasePath(string fileNamePrefix)
        {
            // Example: with LibraryFolder D:\Lib and prefix main, the path is D:\Lib\main.db.
            string folder = Properties.Settings.Default.LibraryFolder;
            if (string.IsNullOrEmpty(folder))
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Ellemex", "MediaLibrary");
            string path = Path.Combine(folder, fileNamePrefix + ".db");
            // The folder is created first, so that SQLite can create the file inside it.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return path;
        }
        #endregion

        #region properties
        public Entities Entities { get; private set; }
        public ISimpleIpc SimpleIpc { get; private set; }
        public IGlobalStreamThumbnailProvider GlobalThumbnailProvider { get; private set; }
        public ISharedIndexedFolderSettings SharedIndexedFolderSettings { get; private set; }
        public LibraryFeatures SupportedFeatures { get; private set; }
        public DateTime LastUpdate { get; set; }
        internal FileEraser FileEraser { get; private set; }

        /// <summary>
        /// Whether small files are skipped and the Windows libraries taken in, kept in Configuration;
        /// read and written on the library's thread.
        /// </summary>
        public FileScannerSettings FileScannerSettings
        {
            get
            {
                // SkipSmallFiles is true only when at least one exclusion entry exists and every
                // entry reads true. Example: picture true and video false gives false. A missing
                // Windows-libraries entry counts as false.
                return Invoke(library =>
                {
                    var exclusions = Configuration.GetEntriesForSmallFileExclusion(library);
                    var windowsLibraries = Configuration.GetEntryForIncludeWindowsLibraries(library);
                    return new FileScannerSettings(exclusions.Any() && exclusions.All(entry => entry.ToBoolean()),
                        windowsLibraries != null && windowsLibraries.ToBoolean());
                });
            }
            set
            {
                Invoke(() =>
                {
                    // The one flag is written to all three per-kind keys, so the getter reads the
                    // same value back.
                    foreach (string key in new[] { Configuration.ExcludeSmallImageFilesKey, Configuration.ExcludeSmallVideoFilesKey, Configuration.ExcludeSmallMusicFilesKey })
                        StoreConfigurationValue(key, value.SkipSmallFiles.ToString());
                    StoreConfigurationValue(Configuration.IncludeWindowsLibrariesKey, value.IncludeWindowsLibrary.ToString());
                    // Saved before the event is raised, so listeners that read the settings see
                    // the stored values.
                    Save();
                    Raise(FileScannerSettingsChanged, EventArgs.Empty);
                });
            }
        }

        /// <summary>
        /// The indexed folders, read from the database on first use and kept in step with the
        /// shared settings.
        /// </summary>
        public IndexedFolderCollection IndexedFolders
        {
            get
            {
                // Built lazily, so the folder table is read and synced only when first needed;
                // later calls return the same instance.
                if (indexedFolders == null)
                {
                    indexedFolders = new IndexedFolderCollection(this);
                    if (sharedIndexerSettingsSync != null)
                        sharedIndexerSettingsSync.SyncIndexedFolders(indexedFolders);
                }
                return indexedFolders;
            }
        }
        #endregion

        #region thread access
        public bool CheckAccess()
        {
            return dispatcher.CheckAccess();
        }

        public void VerifyAccess()
        {
            if (!CheckAccess())
                throw new InvalidOperationException("The media library is used from a thread that does not own it.");
        }

        public void Invoke(Action action)
        {
            // The action is wrapped in a function that returns 0, so the result-returning
            // InvokeAndWait serves both overloads.
            dispatcher.InvokeAndWait(DispatcherPriority.Normal, () => { action(); return 0; });
        }

        public void Invoke(Action<MediaLibrary> action)
        {
            Invoke(() => action(this));
        }

        public TResult Invoke<TResult>(Func<MediaLibrary, TResult> func)
        {
            return dispatcher.InvokeAndWait(DispatcherPriority.Normal, () => func(this));
        }

        public DispatcherOperation BeginInvoke(Action action)
        {
            // Queued on the owner thread without waiting; the returned operation lets the caller
            // wait for it or check its status.
            return dispatcher.BeginInvoke(DispatcherPriority.Normal, action);
        }

        public DispatcherOperation BeginInvoke(Action<MediaLibrary> action)
        {
            return BeginInvoke(() => action(this));
        }

        /// <summary>
        /// Counts work that runs on its own; WaitAllAysncInvokeFinished waits until none is left.
        /// </summary>
        public void BeginAysncInvoke()
        {
            // Only the step from 0 to 1 resets the event, and only the step back to 0 sets it.
            // Example: two begins make 2; one end makes 1 and waiters still block; the second end
            // makes 0 and releases them.
            if (Interlocked.Increment(ref asyncInvokes) == 1)
                asyncInvokesFinished.Reset();
        }

        public void EndAysncInvoke()
        {
            if (Interlocked.Decrement(ref asyncInvokes) == 0)
                asyncInvokesFinished.Set();
        }

        public void WaitAllAysncInvokeFinished()
        {
            asyncInvokesFinished.WaitOne();
        }
        #endregion

        #region saving and configuration
        public void Save()
        {
            Entities.Save();
        }

        public long ReadConfigurationValue(string key, long defaultValue)
        {
            // A missing entry, or one that is not an integer in invariant format, yields
            // defaultValue. Example: "42" gives 42, while "4.2" gives the default.
            var configuration = Configuration.GetConfiguration(Entities, key);
            long value;
            return configuration != null && long.TryParse(configuration.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public void StoreLastPathmapperUpdateIndex(long index)
        {
            // Stored in invariant format, so that ReadConfigurationValue parses it back under any
            // culture.
            StoreConfigurationValue(Configuration.LastPathMapperUpdateIndexKey, index.ToString(CultureInfo.InvariantCulture));
            Save();
        }

        public void StoreLastMetadataUpdateIndex(long index)
        {
            StoreConfigurationValue(Configuration.LastMetadataUpdateIndexKey, index.ToString(CultureInfo.InvariantCulture));
            Save();
        }

        /// <summary>
        /// When the library holds every metadata change up to the one reported, the change is
        /// applied here at once, as the sync would apply it, and saved with its index; otherwise it
        /// returns false and a sync has to catch up.
        /// </summary>
        public bool TrySaveIfInSyncWithGmds(IMetadataChangedEventArgs args)
        {
            return Invoke(library =>
            {
                // Example: a stored index of 41 with change 42 applies the change, while a stored
                // 40 means one change was missed and the method returns false. With no stored
                // index, only change 1 is applied.
                if (ReadConfigurationValue(Configuration.LastMetadataUpdateIndexKey, 0) != args.ChangeIndex - 1)
                    return false;
                // This runs inside Invoke on the library's own thread, so Thread.CurrentThread is
                // that thread.
                var sync = new SmmSyncTask(LibraryAdapter.FromThread(Thread.CurrentThread), GlobalMetadataProvider, ObjectIdPathMapper);
                sync.ProcessAllMediaPathChanges(library);
                sync.ProcessAllMediaObjectChanges(library);
                return true;
            });
        }

        private void StoreConfigurationValue(string key, string value)
        {
            // Adds the row or updates it but does not save; each caller calls Save itself.
            var configuration = Configuration.GetConfiguration(Entities, key);
            if (configuration == null)
                Entities.AddToConfiguration(Configuration.CreateConfiguration(key, value));
            else
                configuration.Value = value;
        }
        #endregion

        #region drives, folders and file storage
        /// <summary>
        /// The drive of that name, made when there is none.
        /// </summary>
        public Drive ForceDrive(string driveName, IVolumeDescriptor volume)
        {
            // Matches DriveName exactly. A new drive is saved at once, so it is in the database
            // before it is returned.
            var drive = Entities.Drive.Where(item => item.DriveName == driveName).FirstOrDefault();
            if (drive == null)
            {
                drive = Drive.CreateDrive(0, driveName, true, false);
                drive.VolumeId = volume == null ? null : volume.Serialize();
                Entities.AddToDrive(drive);
                Save();
            }
            return drive;
        }

        /// <summary>
        /// The folder of that name on the drive, made when there is none with the metadata
        /// service's id of the folder.
        /// </summary>
        public Folder ForceFolder(Drive drive, string folderName)
        {
            var folder = drive.GetFolder(folderName);
            if (folder == null)
            {
                // Without a path mapper the folder gets id 0. Otherwise the URI is built from the
                // drive and folder names; for example, "C:" and "\Music\" give C:\Music\.
                long folderId = ObjectIdPathMapper == null ? 0 : ObjectIdPathMapper.GetObjectId(new MediaPath(new Uri(drive.DriveName + folderName), true)).FolderId;
                folder = Folder.CreateFolder(0, drive.PKDrive, folderName, folderId);
                Entities.AddToFolder(folder);
                Save();
                // The navigation property is set only after the save that stores the folder.
                folder.Drive = drive;
            }
            return folder;
        }

        /// <summary>
        /// The folder beside the database where the items of a storage key (thumbnails, cover art)
        /// are kept.
        /// </summary>
        public string BuildFileStorageRootFolder(string key)
        {
            // Example: database C:\Lib\main.db with key thumbs gives C:\Lib\main.files\thumbs. The
            // folder is created, if needed, on every call.
            string folder = Path.Combine(Path.GetDirectoryName(databasePath), Path.GetFileNameWithoutExtension(databasePath) + ".files", key);
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// A path for an item in the storage folder, spread over subfolders by the first two
        /// characters of its id.
        /// </summary>
        public string BuildUniqueFilePath(string storageKey, string itemGuid, string extension)
        {
            // Example: id ab12cd with .jpg gives ...\ab\ab12cd.jpg. An id shorter than two
            // characters becomes its own subfolder, and an empty id puts the file directly in the
            // storage folder.
            string folder = Path.Combine(BuildFileStorageRootFolder(storageKey), itemGuid.Substring(0, Math.Min(2, itemGuid.Length)));
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, itemGuid + extension);
        }
        #endregion

        #region change reports
        public void AddFileChangedEventSink(long primaryKey, IWeakEventListener sink)
        {
            List<WeakReference> sinks;
            // Several sinks may share one file key; a sink added twice is called twice.
            if (!fileChangedSinks.TryGetValue(primaryKey, out sinks))
                fileChangedSinks[primaryKey] = sinks = new List<WeakReference>();
            sinks.Add(new WeakReference(sink));
        }

        public void ReportFilesChanged(IEnumerable<File> added, IEnumerable<File> modified, IEnumerable<File> deleted, DateTime timestamp)
        {
            // Null collections become empty arrays, so callers may pass null for any kind of
            // change.
            var args = new MediaLibraryFilesChangedEventArgs(added ?? new File[0], modified ?? new File[0], deleted ?? new File[0], timestamp);
            // Per-file sinks hear only about modified and deleted files, never about added ones. A
            // collected listener leaves a null Target, which OfType drops.
            foreach (File file in args.Modified.Concat(args.Deleted))
            {
                List<WeakReference> sinks;
                if (fileChangedSinks.TryGetValue(file.PKFile, out sinks))
                    foreach (IWeakEventListener sink in sinks.Select(reference => reference.Target).OfType<IWeakEventListener>())
                        sink.ReceiveWeakEvent(typeof(MediaLibrary), file, args);
            }
            // FilesChanged is raised only after all per-file sinks have been called.
            Raise(FilesChanged, args);
        }

        public void ReportFolderChanges(ICollection<Folder> modified, ICollection<Folder> added, ICollection<Folder> deleted)
        {
            // FolderChanged is raised once per folder, for added folders first and then deleted
            // ones.
            foreach (Folder folder in added ?? new Folder[0])
                Raise(FolderChanged, new FolderChangedEventArgs(folder, FolderChangedType.Added));
            foreach (Folder folder in deleted ?? new Folder[0])
                Raise(FolderChanged, new FolderChangedEventArgs(folder, FolderChangedType.Deleted));
        }

        public void ReportDriveChanges(ICollection<Drive> modified)
        {
            foreach (Drive drive in modified)
                Raise(DeviceChanged, new MediaLibraryDeviceChangedEventArgs(drive));
        }

        public void ReportPlaylistFilesChanged(ICollection<PlaylistFile> deleted)
        {
            Raise(PlaylistFileChanged, new PlaylistFileChangedEventArgs(deleted));
        }

        public void ReportTagsChanged(ICollection<Tag> added, ICollection<Tag> deleted)
        {
            // deleted must not be null, since its Count is read. Tag.OnTagChanged runs only when
            // tags were deleted, and before TagsChanged is raised.
            if (deleted.Count > 0)
                Tag.OnTagChanged(this, deleted);
            Raise(TagsChanged, new TagsChangedEventArgs(added, deleted));
        }

        public void ReportTagkeyListChanged(TagKeyListChangedEventArgs e)
        {
            Raise(TagKeyListChanged, e);
        }

        public void ReportFaceChanged(ICollection<Face> added, ICollection<EntityWithModifications<Face>> modified, ICollection<Face> deleted)
        {
            Raise(FaceChanged, new FaceChangedEventArgs(added, modified, deleted));
        }

        public void ReportPersonChanged(ICollection<Person> added, ICollection<EntityWithModifications<Person>> modified, ICollection<Person> deleted)
        {
            Raise(PersonChanged, new PersonChangedEventArgs(added, modified, deleted));
        }

        internal void OnIndexedFoldersChanged(IndexedFoldersChangedEventArgs e)
        {
            Raise(IndexedFoldersChanged, e);
        }

        /// <summary>
        /// Takes the eraser that deletes files in the background and passes on its completions.
        /// </summary>
        internal void SetFileEraser(FileEraser eraser)
        {
            FileEraser = eraser;
            // Each completion is raised again with this library as the sender.
            eraser.ErasingCompleted += (sender, e) => Raise(ErasingCompleted, e);
        }

        private void OnFolderRenaming(object sender, FolderRenameEventArgs e)
        {
            // The static rename event fires for every library, so only a rename made on this
            // library's thread, of an entity belonging to this library, is passed on.
            if (CheckAccess() && e.Entity.MediaLibrary == this)
                Raise(FolderRenamed, e);
        }

        private void Raise<T>(EventHandler<T> handler, T args) where T : EventArgs
        {
            // The handler is null when nobody listens; the sender is always this library.
            if (handler != null)
                handler(this, args);
        }
        #endregion

        #region schema
        private static void CreateSchema(SQLiteConnection connection)
        {
            // A new database gets its schema from the embedded Model.sql and is stamped at once
            // with DatabaseVersion, so it never passes through Upgrade.
            using (var reader = new StreamReader(typeof(MediaLibrary).Assembly.GetManifestResourceStream("Model.sql")))
                Execute(connection, reader.ReadToEnd());
            WriteVersion(connection, DatabaseVersion);
        }

        /// <summary>
        /// Brings an older database to the current version: before 2.0 file tags were kept in
        /// FileTag, which becomes FileTag2.
        /// </summary>
        private static void Upgrade(SQLiteConnection connection, Action<MediaLibraryUpgradingEvent> onUpgrading)
        {
            Version version;
            using (var command = new SQLiteCommand("SELECT Value FROM Configuration WHERE \"Key\" = @key", connection))
            {
                command.Parameters.AddWithValue("@key", Configuration.DatabaseVersionKey);
                // A database without a version row is taken to be version 1.0.
                version = Version.Parse(command.ExecuteScalar() as string ?? "1.0");
            }
            // A version equal to or newer than DatabaseVersion is left as it is, and onUpgrading
            // is not called.
            if (version >= DatabaseVersion)
                return;
            // Called before anything is changed, with the version found and the target version.
            if (onUpgrading != null)
                onUpgrading(new MediaLibraryUpgradingEvent(version, DatabaseVersion));
            if (version < new Version(2, 0))
            {
                // Creates the new table and its index on PrimaryKey and KeyType, then hands the
                // connection to FileTag2.UpgradeFromOldFileTag before the FileTag table is created
                // with FKFile and FKTag columns.
                Execute(connection, "CREATE TABLE IF NOT EXISTS \"FileTag2\" (\"PKFileTag\" INTEGER PRIMARY KEY AUTOINCREMENT, \"PrimaryKey\" INTEGER NOT NULL DEFAULT 0, \"KeyType\" TINYINT NOT NULL DEFAULT 0, \"IsFolderTagParsed\" BIT, \"KeyNumber\" INT NOT NULL DEFAULT 0, \"KeyList\" BLOB, \"IsUserTagParsed\" BIT NOT NULL DEFAULT 0);"
                    + "CREATE INDEX IF NOT EXISTS IX_FileTag2_Key ON FileTag2(PrimaryKey, KeyType);");
                FileTag2.UpgradeFromOldFileTag(connection);
                Execute(connection, "CREATE TABLE \"FileTag\" (\"PKFileTag\" INTEGER PRIMARY KEY AUTOINCREMENT, \"FKFile\" INTEGER NOT NULL DEFAULT 0, \"FKTag\" INTEGER NOT NULL DEFAULT 0);");
            }
            // Written last, so a failure before this point leaves the old version recorded and the
            // upgrade runs again on the next open.
            WriteVersion(connection, DatabaseVersion);
        }

        private static void WriteVersion(SQLiteConnection connection, Version version)
        {
            // The delete and the insert run as one command, so the key ends up with exactly one
            // row.
            using (var command = new SQLiteCommand("DELETE FROM Configuration WHERE \"Key\" = @key; INSERT INTO Configuration (\"Key\", Value) VALUES (@key, @value)", connection))
            {
                command.Parameters.AddWithValue("@key", Configuration.DatabaseVersionKey);
                command.Parameters.AddWithValue("@value", version.ToString());
                command.ExecuteNonQuery();
            }
        }

        private static void Execute(SQLiteConnection connection, string sql)
        {
            using (var command = new SQLiteCommand(sql, connection))
                command.ExecuteNonQuery();
        }
        #endregion

        public void Dispose()
        {
            Folder.FolderRenaming -= OnFolderRenaming;
            if (sharedIndexerSettingsSync != null)
                sharedIndexerSettingsSync.Dispose();
            // Another library constructed later on this thread may now own the active context; in
            // that case it is left in place.
            if (activeContext == Entities)
                activeContext = null;
            Entities.Dispose();
        }
    }
}
