using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Metadata.Edm;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Ellemex.Framework.MediaLibrary.FolderManagement;
using Ellemex.Framework.MediaLibrary.Helper;
using Ellemex.Framework.SmmBasics;
using Ellemex.Framework.SmmContracts;
using Ellemex.Framework.SmmContracts.MediaLibrary;
using System.Diagnostics;
using System.Windows;

namespace Ellemex.Framework.MediaLibrary
{
  /// <summary>
  /// The LibraryAdapter is the central point for thread-safe access to a media library database from outside the media library assembly.
  /// 
  /// It's main purpose is to allow access to a database from another thread other than the database owner thread.
  /// It does so by exposing either a WPF dispatcher or invokation methods which wrap database access within a dispatcher invocation.
  /// 
  /// This class is abstract and need to be implemented by the assembly accessing the libraray.
  /// </summary>
  public abstract class LibraryAdapter
  {
    #region public events
    /// <summary>
    /// The event is called when the associated MediaLibrary was loaded and started successful.
    /// </summary>
    public event EventHandler<EventArgs> MediaLibraryLoaded;

    /// <summary>
    /// The event is called when the associated MediaLibrary is about to be unloaded.
    /// </summary>
    public event EventHandler<EventArgs> MediaLibraryUnloading;

    /// <summary>
    /// The event is called after the file scanner started a new scan if a device was plugged in or out.
    /// afterwards, the file scanner will call the FilesChanged event.
    /// </summary>
    public event EventHandler<MediaLibraryDeviceChangedEventArgs> DeviceChanged;

    /// <summary>
    ///The event is called when either new files were added to the media,
    /// existing files were modified or existing files were deleted.
    /// </summary>
    public event EventHandler<MediaLibraryFilesChangedEventArgs> FilesChanged;

    /// <summary>
    /// The event is called when a folder was renamed.
    /// </summary>
    public event EventHandler<FolderRenameEventArgs> FolderRenamed;

    /// <summary>
    /// The event is called when a folder was changed.
    /// </summary>
    public event EventHandler<FolderChangedEventArgs> FolderChanged;

    /// <summary>
    /// The event is called when a playlist was changed.
    /// afterwards, the file scanner will call the FilesChanged event.
    /// </summary>
    public event EventHandler<PlaylistFileChangedEventArgs> PlaylistFileChanged;

    /// <summary>
    /// The event is called when the file scanner settings in the media library had been changed.
    /// </summary>
    public event EventHandler<EventArgs> FileScannerSettingsChanged;

    /// <summary>
    /// The event is called when the indexed folders was changed.
    /// </summary>
    public event EventHandler<IndexedFoldersChangedEventArgs> IndexedFoldersChanged;

    /// <summary>
    /// The event is called when an DataException occur or is a result of an database action.
    /// </summary>
    public static event EventHandler<DispatcherUnhandledExceptionEventArgs> DatabaseCorrupt;

    /// <summary>
    ///The event is called when subtypes of a tag has changed.
    /// </summary>
    public event EventHandler<TagsChangedEventArgs> TagsChanged;

    /// <summary>
    ///The event is called when the tag key list has changed.
    /// </summary>
    public event EventHandler<TagKeyListChangedEventArgs> TagKeyListChanged;

    /// <summary>
    ///The event is called when faces had been added, or had been established as new persons
    /// </summary>
    public event EventHandler<FaceChangedEventArgs> FaceChanged;

    /// <summary>
    ///The event is called when persons had been changed, or had been merged
    /// </summary>
    public event EventHandler<PersonChangedEventArgs> PersonChanged;

    /// <summary>
    ///The event is called when the media library has been rebuilt
    /// </summary>
    public event EventHandler<ErasingCompletedEventArgs> ErasingCompleted;

    #endregion

    #region private fields
    internal const string keyThumbnailDatabaseCorruptionCount = "ThumbnailStreamProvider.CorruptionCount";

    private readonly object syncMediaLibrary = new object();

    private readonly string fileNamePrefix;
    private volatile MediaLibrary mediaLibrary;

    private Ellemex.Framework.SmmBasics.TaskScheduler taskScheduler;
    private ISimpleIpc ipc;

    private IGlobalMetadataProvider globalMetadataProvider;
    private IGlobalStreamThumbnailProvider globalThumbnailProvider;
    private ISharedIndexedFolderSettings sharedIndexerSettings;

    private ForegroundThreadWithDispatcher thread;

    private static object adapterLocker = new object();
    private static Dictionary<Thread, LibraryAdapter> activeAdapters = new Dictionary<Thread, LibraryAdapter>();
    #endregion

    #region protected constructor, properties and methods
    /// <summary>
    /// Constructor of LibraryAdapter
    /// </summary>
    /// <param name="fileNamePrefix"></param>
    /// <param name="isReadOnly"></param>
    /// <param name="supportedFeatures"></param>
    /// <param name="ipc"></param>
    /// <param name="globalMetadataProvider"></param>
    /// <param name="thumbnailProvider"></param>
    /// <param name="sharedIndexerSettings"></param>
    protected LibraryAdapter(
      string fileNamePrefix,
      bool isReadOnly,
      LibraryFeatures supportedFeatures,
      ISimpleIpc ipc,
      IGlobalMetadataProvider globalMetadataProvider,
      IGlobalStreamThumbnailProvider thumbnailProvider,
      IObjectIdPathMapper objectIdPathMapper,
      ISharedIndexedFolderSettings sharedIndexerSettings
    )
    {
      Trace.TraceInformation("LibraryAdapter(), " + fileNamePrefix);

      thread = new ForegroundThreadWithDispatcher(fileNamePrefix + ".DatabaseDispatcherThread", ApartmentState.MTA);

      this.fileNamePrefix = fileNamePrefix;
      this.IsReadOnly = isReadOnly;
      this.SupportedFeatures = supportedFeatures;

      this.ipc = ipc;
      if (ipc != null)
      {
        ipc.MessageReceived += new IpcMessageReceivedEventHandler(IpcMessageReceived);
      }

      this.globalMetadataProvider = globalMetadataProvider;
      this.globalThumbnailProvider = thumbnailProvider;
      this.ObjectIdPathMapper = objectIdPathMapper;
      this.sharedIndexerSettings = sharedIndexerSettings;

      thread.Dispatcher.UnhandledException += new DispatcherUnhandledExceptionEventHandler(databaseDispatcherThread_UnhandledException);

      // Registers the adapter under its dispatcher thread so FromThread can find it from code
      // running on that thread.
      lock (adapterLocker)
      {
        activeAdapters[thread.Thread] = this;
      }

      this.SmmSyncAdapter = new SmmSyncAdapter(this);
      // Synchronisation stays blocked until SmmSynchronize is called explicitly.
      this.SmmSyncAdapter.PreventSmmSynchronize = true;
    }

    internal SmmSyncAdapter SmmSyncAdapter { get; private set; }

    /// <summary>
    /// Is true if the MediaLibrary was instantiated in read only mode
    /// </summary>
    public bool IsReadOnly { get; private set; }

    /// <summary>
    /// The features which can be used, given to the LibraryAdapter on constructor
    /// </summary>
    public LibraryFeatures SupportedFeatures { get; private set; }

    /// <summary>
    /// Returns true is the MediaLibrary is ready for usage. Otherwise false.
    /// </summary>
    public bool IsMediaLibraryLoaded
    {
      get
      {
        return this.mediaLibrary != null;
      }
    }

    internal MediaLibrary GetMediaLibrary()
    {
      return MediaLibrary;
    }

    /// <summary>
    /// Gets the media library. Returnes null if media library is unloading.
    /// </summary>
    /// <value>The media library.</value>
    protected MediaLibrary MediaLibrary
    {
      get
      {
        ForegroundThreadWithDispatcher dispatcherThread = this.thread;

        // Double-checked creation: the volatile field is read without the lock, and only threads
        // that see null take the lock, which keeps concurrent first callers from building two
        // libraries.
        if (this.mediaLibrary == null && dispatcherThread != null)
        {
          lock (this.syncMediaLibrary)
          {
            if (this.mediaLibrary == null)
            {
              // Subscribed before construction so that a thread ending later disposes the library
              // and clears the field even if loading fails partway.
              dispatcherThread.Terminated += new EventHandler<EventArgs>(databaseDispatcherThread_Terminated);
              // The library is built on the dispatcher thread so that it and its database context
              // belong to that thread; every later access must be marshalled back to it through
              // Invoke or BeginInvoke.
              this.mediaLibrary = dispatcherThread.Invoke(DispatcherPriority.Send, new Func<MediaLibrary>(() =>
              {
                try
                {
                  return new MediaLibrary(this.fileNamePrefix, this.IsReadOnly, SupportedFeatures,
                    ipc, globalMetadataProvider, globalThumbnailProvider, this.ObjectIdPathMapper, sharedIndexerSettings, OnMediaLibraryUpgrading);
                }
                catch (Exception ex)
                {
                  Trace.TraceError(ex.ToString());

                  // These exceptions make the property yield null instead of throwing, so
                  // IsLibraryAvailable reports false and no recovery is attempted for them.
                  if (ex is ArgumentException || ex is ConfigurationErrorsException || ex is MetadataException)
                  {
                    //There are at locast two reasons for disk full, if path is read only (configurationException) or if a modification commit failed
                    return null;
                  }
                  else if (!(ex is System.Data.SQLite.SQLiteException))
                  {
                    //SQLite exceptions are handled below
                    throw;
                  }
                }

                // Only a SQLiteException reaches this point; the database is reported for reset
                // and construction is tried exactly once more, and a second failure propagates to
                // the caller of this property.
                Trace.TraceInformation("trying to recover from database corruption");
                DatabaseErrorEvents.ReportDatabaseResetOnError(this);

                try
                {
                  return new MediaLibrary(this.fileNamePrefix, this.IsReadOnly, SupportedFeatures,
                      ipc, globalMetadataProvider, globalThumbnailProvider, this.ObjectIdPathMapper, sharedIndexerSettings, OnMediaLibraryUpgrading);
                }
                catch (Exception)
                {
                  throw;
                }
              })
              );

              if (this.mediaLibrary == null)
              {
                // After a failed load the thread field is cleared, so every later read of this
                // property skips loading and returns null instead of retrying.
                // Interlocked.Exchange makes sure only one caller gets the thread to dispose.
                dispatcherThread = Interlocked.Exchange(ref this.thread, null);
                if (dispatcherThread != null)
                {
                  // Disposal is queued on the dispatcher thread itself, so it runs only once
                  // that dispatcher processes its queue, never inside this getter.
                  dispatcherThread.BeginInvoke(new Action(() =>
                  {
                    dispatcherThread.Dispose();
                  }));
                }
              }
              else
              {
                Trace.TraceInformation("{0} OnLoaded", this);

                // Handlers are attached on the dispatcher thread, the same thread that raises the
                // library's events, and before OnMediaLibraryLoaded so no change raised during
                // loading is missed.
                dispatcherThread.Invoke(DispatcherPriority.Send, new Action(() =>
                {
                  //no mediaLibrary != null, we are shure that the DispatcherThread is alive!
                  this.mediaLibrary.DeviceChanged += new EventHandler<MediaLibraryDeviceChangedEventArgs>(mediaLibrary_DeviceChanged);
                  this.mediaLibrary.FilesChanged += new EventHandler<MediaLibraryFilesChangedEventArgs>(mediaLibrary_FilesChanged);
                  this.mediaLibrary.FolderRenamed += new EventHandler<FolderRenameEventArgs>(mediaLibrary_FolderRenamed);
                  this.mediaLibrary.FolderChanged += new EventHandler<FolderChangedEventArgs>(mediaLibrary_FolderChanged);
                  this.mediaLibrary.PlaylistFileChanged += new EventHandler<PlaylistFileChangedEventArgs>(mediaLibrary_PlaylistFileChanged);
                  this.mediaLibrary.TagsChanged += new EventHandler<TagsChangedEventArgs>(mediaLibrary_TagsChanged);
                  this.mediaLibrary.TagKeyListChanged += new EventHandler<TagKeyListChangedEventArgs>(mediaLibrary_TagKeyListChanged);
                  this.mediaLibrary.FaceChanged += new EventHandler<FaceChangedEventArgs>(mediaLibrary_FaceChanged);
                  this.mediaLibrary.PersonChanged += new EventHandler<PersonChangedEventArgs>(mediaLibrary_PersonChanged);
                  this.mediaLibrary.ErasingCompleted += new EventHandler<ErasingCompletedEventArgs>(mediaLibrary_ErasingCompleted);

                  OnMediaLibraryLoaded(this.mediaLibrary);
                }));

                // Runs outside the dispatcher invocation above; the check marshals its own
                // database work through library.Invoke.
                this.CheckThumbnailDatabaseCorruptionCount(this.mediaLibrary);

                // the WriteBackMetadataTask has to be started after the CheckThumbnailDatabaseCorruptionCount to let the
                // thumbnail upgrade already begin before we start file access.
                WriteBackMetadataTask.StartTaskMediaLibraryLoaded(this);

              }
            }
          }
        }
        return this.mediaLibrary;
      }
    }
    /// <summary>
    /// The task scheduler used by the adapter.
    /// It will be instanciated after the first access to the scheduler.
    /// </summary>
    public Ellemex.Framework.SmmBasics.TaskScheduler TaskScheduler
    {
      get
      {
        if (this.taskScheduler == null)
        {
          var newTaskScheduler = new Ellemex.Framework.SmmBasics.TaskScheduler(this.ipc);
          // Two threads may both see null and each create a scheduler; only the first one stored
          // is kept and the losing instance is shut down so it leaves nothing running.
          if (Interlocked.CompareExchange(ref this.taskScheduler, newTaskScheduler, null) != null)
            newTaskScheduler.Shutdown();
        }

        return this.taskScheduler;
      }
    }

    /// <summary>
    /// Gets the IGlobalMetadataProvider on which the Library was initialized on constructor.
    /// </summary>
    /// <value>The global metadata provider.</value>
    public IGlobalMetadataProvider GlobalMetadataProvider
    {
      get { return globalMetadataProvider; }
    }

    /// <summary>
    /// Gets the global thumbnail provider on which the Library was initialized on constructor.
    /// </summary>
    /// <value>The global thumbnail provider.</value>
    public IGlobalStreamThumbnailProvider GlobalThumbnailProvider
    {
      get { return globalThumbnailProvider; }
    }

    /// <summary>
    /// Gets the object id provider.
    /// </summary>
    /// <value>The object id provider.</value>
    public IObjectIdPathMapper ObjectIdPathMapper { get; private set; }

    /// <summary>
    /// Gets the SimpleIpc service on which the Library was initialized on constructor.
    /// </summary>
    /// <value>The simple IPC.</value>
    public ISimpleIpc SimpleIpc
    {
      get { return this.ipc; }
    }

    #endregion

    #region Media Library Loading Methods

    /// <summary>
    /// Shows is media library was loaded.
    /// </summary>
    /// <value>
    /// Is true if the MediaLibrary was loaded and it is available otherwise false.
    /// </value>
    public bool IsLibraryAvailable { get { return this.MediaLibrary != null; } }

    #endregion


    #region public properties and methods
    /// <summary>
    /// Gets the file scanner settings which defines if file scanner operates in automatic or manual mode.
    /// </summary>
    /// <value>The file scanner settings.</value>
    public FileScannerSettings FileScannerSettings
    {
      get { return this.MediaLibrary.FileScannerSettings; }
      set { this.MediaLibrary.FileScannerSettings = value; }
    }

    /// <summary>
    /// Gets the file storage root folder for the specified key.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <returns></returns>
    public String GetFileStorageRootFolder(string key)
    {
      return this.MediaLibrary.BuildFileStorageRootFolder(key);
    }

    /// <summary>
    /// For an item with an item guid and the given extension, returns the path of the item relative to the root file storage folder which is obtained by GetFileStorageItemPath(). 
    /// The file does not actually have to exist, and the folder structure which may lead to the existing file, also does not have to exist.
    /// </summary>
    /// <param name="storageKey">The storage key.</param>
    /// <param name="itemGuid">The item unique identifier.</param>
    /// <param name="extension">The extension.</param>
    /// <returns>always a full path for the item file, including the file base name.</returns>
    public string GetFileStorageItemPath(string storageKey, string itemGuid, string extension)
    {
      return this.MediaLibrary.BuildUniqueFilePath(storageKey, itemGuid, extension);
    }

    /// <summary>
    /// Gets all root file storage folders. Files for the thumbnails and cover artwork are stored in two such folders, one per each storage key.
    /// If you perform a backup of files with the aid of a copy command, you should copy the whole file folder.
    /// </summary>
    /// <value>All file storage folders.</value>
    public virtual IEnumerable<String> AllFileStorageFolders
    {
      get
      {
        return new List<string>();
      }
    }

    /// <summary>
    /// The OnDatabaseCorrupt method gets called as soon the underlying database is corrupted and can't be used anymore.
    /// </summary>
    protected virtual void OnDatabaseCorrupt(LibraryAdapter libraryAdapter, DispatcherUnhandledExceptionEventArgs e)
    {
      EventHandler<DispatcherUnhandledExceptionEventArgs> handler = DatabaseCorrupt;

      if (handler != null)
      {
        handler(this, e);
      }
    }

    /// <summary>
    /// Called when [media library loaded].
    /// </summary>
    /// <param name="value">The value.</param>
    protected virtual void OnMediaLibraryLoaded(MediaLibrary value)
    {
      if (value == null)
        throw new ArgumentNullException("value");

      // These two events are relayed whatever the value of IsReadOnly, unlike the other library
      // events.
      value.FileScannerSettingsChanged += new EventHandler<EventArgs>(MediaLibrary_FileScannerSettingsChanged);
      value.IndexedFoldersChanged += new EventHandler<IndexedFoldersChangedEventArgs>(IndexedFolders_IndexedFoldersChanged);

      // SystemIdle priority defers the eraser setup, the MediaLibraryLoaded event and the orphan
      // cleanup until the dispatcher thread has no other pending work.
      thread.BeginInvoke(DispatcherPriority.SystemIdle, new Action(() =>
        {
          FileEraser fileEraser = new FileEraser(this);
          value.SetFileEraser(fileEraser);

          if (this.MediaLibraryLoaded != null)
            this.MediaLibraryLoaded(this, EventArgs.Empty);

          // OnMediaLibraryCleaning is called only when at least one orphan file ID was erased.
          IEnumerable<int> erasedFileIDsList = fileEraser.EraseAll(value);
          if (erasedFileIDsList.Any())
          {
            this.OnMediaLibraryCleaning(CleaningType.OrphanFiles, erasedFileIDsList);
          }
        }));
      
    }

    /// <summary>
    /// Called when [media library unloading].
    /// </summary>
    protected virtual void OnMediaLibraryUnloading()
    {
      if (MediaLibraryUnloading != null)
        MediaLibraryUnloading(this, EventArgs.Empty);
    }

    /// <summary>
    /// Called when [media library was upgrading the version].
    /// </summary>
    /// <param name="upgradingArgument">The upgrading argument.</param>
    protected virtual void OnMediaLibraryUpgrading(MediaLibraryUpgradingEvent upgradingArgument)
    {

    }

    /// <summary>
    /// Called when [media library cleaning].
    /// </summary>
    /// <param name="cleaningType">The upgrading argument.</param>
    /// <param name="context"></param>
    protected virtual void OnMediaLibraryCleaning(CleaningType cleaningType, Object context)
    {

    }

    #endregion

    #region static methods
    /// <summary>
    /// Returns the LibraryAdapter from given thread or throws a SmmException if no adapter is registered for the passed thread
    /// </summary>
    /// <param name="thread"></param>
    /// <returns></returns>
    public static LibraryAdapter FromThread(Thread thread)
    {
      LibraryAdapter adapter = null;
      lock (adapterLocker)
      {
        // Throws instead of returning null; an adapter is only registered for its own dispatcher
        // thread until Close.
        if (!activeAdapters.TryGetValue(thread, out adapter))
          throw new SmmException("No library adapter for the passed thread available. Maybe a shutdown has already happened.");
      }
      return adapter;
    }

    /// <summary>
    /// Sends close event to all didpatcher instances
    /// </summary>
    public static void CloseAll()
    {
      LibraryAdapter[] adapters = null;
      lock (adapterLocker)
      {
        // The snapshot is taken under the lock and iterated outside it, because Close removes
        // entries from activeAdapters during the loop.
        adapters = activeAdapters.Values.ToArray();
      }
      foreach (var adapter in adapters)
        adapter.Close();
    }

    #endregion static methods

    #region Close
    /// <summary>
    /// Called when [closed].
    /// </summary>
    public void Close()
    {
      // Pending asynchronous work is awaited before handlers are detached, so it can still relay
      // its events while it finishes.
      if (this.mediaLibrary != null)
      {
        this.mediaLibrary.WaitAllAysncInvokeFinished();
        this.mediaLibrary.DeviceChanged -= new EventHandler<MediaLibraryDeviceChangedEventArgs>(mediaLibrary_DeviceChanged);
        this.mediaLibrary.FilesChanged -= new EventHandler<MediaLibraryFilesChangedEventArgs>(mediaLibrary_FilesChanged);
        this.mediaLibrary.FolderRenamed -= new EventHandler<FolderRenameEventArgs>(mediaLibrary_FolderRenamed);
        this.mediaLibrary.FolderChanged -= new EventHandler<FolderChangedEventArgs>(mediaLibrary_FolderChanged);
        this.mediaLibrary.PlaylistFileChanged -= new EventHandler<PlaylistFileChangedEventArgs>(mediaLibrary_PlaylistFileChanged);
        this.mediaLibrary.TagsChanged -= new EventHandler<TagsChangedEventArgs>(mediaLibrary_TagsChanged);
        this.mediaLibrary.TagKeyListChanged -= new EventHandler<TagKeyListChangedEventArgs>(mediaLibrary_TagKeyListChanged);
        this.mediaLibrary.FaceChanged -= new EventHandler<FaceChangedEventArgs>(mediaLibrary_FaceChanged);
        this.mediaLibrary.PersonChanged -= new EventHandler<PersonChangedEventArgs>(mediaLibrary_PersonChanged);
        this.mediaLibrary.ErasingCompleted -= new EventHandler<ErasingCompletedEventArgs>(mediaLibrary_ErasingCompleted);
      }

      if (taskScheduler != null)
      {
        taskScheduler.Shutdown();
      }

      if (this.SmmSyncAdapter != null)
      {
        this.SmmSyncAdapter.Dispose();
        this.SmmSyncAdapter = null;
      }

      // Unloading is announced while the library still exists, before the dispatcher thread and
      // the library are disposed.
      OnMediaLibraryUnloading();

      if (thread != null)
      {
        // The adapter is unregistered before its thread is disposed, so FromThread no longer
        // returns an adapter whose thread is shutting down.
        lock (adapterLocker)
        {
          activeAdapters.Remove(thread.Thread);
        }
        thread.Dispose();
        this.thread = null;
      }

      if (this.mediaLibrary != null)
      {
        this.mediaLibrary.Dispose();
        this.mediaLibrary = null;
      }

      if (ipc != null)
      {
        ipc.MessageReceived -= new IpcMessageReceivedEventHandler(IpcMessageReceived);
      }

    }

    #endregion

    #region thread safe operations
    #region DispatcherCheckAccess

    /// <summary>
    /// Checks if the current thread is allowed to execute media library tasks.
    /// </summary>
    /// <returns></returns>
    public bool CheckAccess()
    {
      // Throws a NullReferenceException after Close, after a failed load, or once the thread has
      // terminated, because the thread field is null then.
      return thread.CheckAccess();
    }

    #endregion
    #endregion

    #region Allow to Subscribe FilesChanged-Events
    /// <summary>
    /// Adds the file changed event sink.
    /// </summary>
    /// <param name="primaryKey">The primary key.</param>
    /// <param name="eventSink">The event sink.</param>
    public void AddFileChangedEventSink(long primaryKey, IWeakEventListener eventSink)
    {
      this.MediaLibrary.AddFileChangedEventSink(primaryKey, eventSink);
    }
    #endregion

    #region Unit Testing Support
    /// <summary>
    /// Unit testing only! Disposes the media library and the libeary thread. 
    /// </summary>
    public void ShutdownFromUnitTest()
    {
      if (mediaLibrary != null)
      {
        mediaLibrary.Dispose();
        mediaLibrary = null;
      }

      if (thread != null)
      {
        thread.Dispose();
        // The disposed thread is replaced so the adapter can load a library again on the next
        // access.
        thread = new ForegroundThreadWithDispatcher("MediaLibraryAdapter.DatabaseDispatcherThread", ApartmentState.MTA);
      }
    }

    #endregion

    #region SmmSynchronize
    /// <summary>
    /// Smm Synchronize
    /// </summary>
    /// <returns></returns>
    public Ellemex.Framework.SmmBasics.Task SmmSynchronize(EventHandler<TaskCompletedEventArgs> completedHandler = null)
    {
      // The block set in the constructor is lifted before synchronising, so this call always
      // enables later synchronisation as well.
      this.SmmSyncAdapter.PreventSmmSynchronize = false;
      return this.SmmSyncAdapter.SmmSynchronize(completedHandler);
    }

    /// <summary>
    /// Smm thumbnail upgrening
    /// </summary>
    /// <returns></returns>
    public Ellemex.Framework.SmmBasics.Task SmmThumbnailUpgrade(IGlobalThumbnailProvider oldProvider)
    {
      if (oldProvider == null)
        throw new ArgumentNullException("oldProvider");

      // The upgrade needs a loaded library; IsMediaLibraryLoaded does not trigger loading, unlike
      // IsLibraryAvailable.
      if (!IsMediaLibraryLoaded)
        throw new MediaLibraryException("MediaLibrary is not loaded!");

      return ThumbnailUpgrade.UpgradeThumbnailDatabase(this.GlobalThumbnailProvider, oldProvider, this);
    }

    /// <summary>
    /// Processes the SMM exception.
    /// </summary>
    /// <param name="ex">The ex.</param>
    public void ProcessSmmException(Exception ex)
    {
      // Only a thumbnail provider failure caused by InvalidDataException leads to the corruption
      // count being checked again; other exceptions are ignored here.
      if (ex is ThumbnailProviderException &&
        ex.InnerException != null &&
        ex.InnerException is System.IO.InvalidDataException)
      {
        this.CheckThumbnailDatabaseCorruptionCount(mediaLibrary);
      }
    }

    #endregion

    #region Feature checks
    /// <summary>
    /// Checks if name, should be read from file system
    /// </summary>
    /// <param name="supportFeatures">общие настойки библиотеки</param>
    /// <returns>true if is plain name, otherwise false</returns>
    public static bool IsNamePlainInDatabase(LibraryFeatures supportFeatures)
    {
      // True when the FullNameFromFilesystem flag is clear; for example, features that contain
      // only that flag return false.
      return ((supportFeatures & LibraryFeatures.FullNameFromFilesystem) == 0);
    }
    #endregion

    #region dispatcher thread helper methods
    /// <summary>
    /// Invokes Action on thread
    /// </summary>
    public void Invoke(Action action, DispatcherPriority priority = DispatcherPriority.Normal)
    {
      if (action == null)
        throw new ArgumentNullException("action");

      // On the dispatcher thread the action runs inline, because a synchronous invoke onto the
      // thread that is already executing would wait for itself.
      if (thread.CheckAccess())
      {
        action();
      }
      else
      {
        thread.Invoke(priority, action);
      }
    }

    /// <summary>
    /// Invokes Action on thread
    /// </summary>
    public void Invoke(Action<MediaLibrary> action, DispatcherPriority priority = DispatcherPriority.Normal)
    {
      if (action == null)
        throw new ArgumentNullException("action");

      if (thread.CheckAccess())
      {
        action(MediaLibrary);
      }
      else
      {
        // MediaLibrary is read on the dispatcher thread when the action runs, so it is null if the
        // library failed to load or has been closed.
        thread.Invoke(priority, () => action(MediaLibrary));
      }
    }

    /// <summary>
    /// Invokes Action on thread
    /// </summary>
    public void Invoke<TArgument>(TArgument arg, Action<MediaLibrary, TArgument> action, DispatcherPriority priority = DispatcherPriority.Normal)
    {
      if (action == null)
        throw new ArgumentNullException("action");

      if (thread.CheckAccess())
      {
        action(MediaLibrary, arg);
      }
      else
      {
        thread.Invoke(priority, () => action(MediaLibrary, arg));
      }
    }

    /// <summary>
    /// Invokes Action on thread
    /// </summary>
    public TResult Invoke<TResult>(Func<MediaLibrary, TResult> func, DispatcherPriority priority = DispatcherPriority.Normal)
    {
      if (func == null)
        throw new ArgumentNullException("func");

      if (thread.CheckAccess())
      {
        return func(MediaLibrary);
      }
      else
      {
        return thread.Invoke(priority, () => func(MediaLibrary));
      }
    }

    /// <summary>
    /// Invokes Action on thread
    /// </summary>
    public TResult Invoke<TArgument, TResult>(TArgument arg, Func<MediaLibrary, TArgument, TResult> func, DispatcherPriority priority = DispatcherPriority.Normal)
    {
      if (func == null)
        throw new ArgumentNullException("func");

      if (thread.CheckAccess())
      {
        return func(MediaLibrary, arg);
      }
      else
      {
        return thread.Invoke(priority, () => func(MediaLibrary, arg));
      }
    }

    /// <summary>
    /// Invokes Action on thread
    /// </summary>
    public TResult Invoke<TArgument1, TArgument2, TResult>(TArgument1 arg1, TArgument2 arg2, Func<MediaLibrary, TArgument1, TArgument2, TResult> func, DispatcherPriority priority = DispatcherPriority.Normal)
    {
      if (func == null)
        throw new ArgumentNullException("func");

      if (thread.CheckAccess())
      {
        return func(MediaLibrary, arg1, arg2);
      }
      else
      {
        return thread.Invoke(priority, () => func(MediaLibrary, arg1, arg2));
      }
    }

    /// <summary>
    /// Begins an invoke operation wich is async with an action on the dispatcher thread.
    /// </summary>
    /// <returns>An asynchronous operation.</returns>
    public DispatcherOperation BeginInvoke(Action<MediaLibrary> action)
    {
      if (action == null)
        throw new ArgumentNullException("action");

      // The library is resolved only when the queued action runs, so the action can receive null
      // if the adapter was closed in between.
      return thread.BeginInvoke(new Action(() =>
      {
        action(this.MediaLibrary);
      }));
    }

    /// <summary>
    /// Begins an invoke operation wich is async with an action on the dispatcher thread.
    /// </summary>
    /// <returns>An asynchronous operation.</returns>
    public DispatcherOperation BeginInvoke<TArgument>(TArgument arg, Action<MediaLibrary, TArgument> action)
    {
      if (action == null)
        throw new ArgumentNullException("action");

      return thread.BeginInvoke(new Action(() =>
      {
        action(MediaLibrary, arg);
      }));
    }


    /// <summary>
    /// Begins an invoke operation wich is async with an action on the dispatcher thread.
    /// </summary>
    /// <returns>An asynchronous operation.</returns>
    public DispatcherOperation BeginInvoke(DispatcherPriority priority, Action<MediaLibrary> action)
    {
      if (action == null)
        throw new ArgumentNullException("action");

      return thread.BeginInvoke(priority, new Action(() =>
      {
        action(MediaLibrary);
      }));
    }

    /// <summary>
    /// Begins an invoke operation wich is async with an action on the dispatcher thread.
    /// </summary>
    /// <returns>An asynchronous operation.</returns>
    public DispatcherOperation BeginInvoke<TArgument>(DispatcherPriority priority, TArgument arg, Action<MediaLibrary, TArgument> action)
    {
      if (action == null)
        throw new ArgumentNullException("action");

      return thread.BeginInvoke(priority, new Action(() =>
      {
        action(MediaLibrary, arg);
      }));
    }
    #endregion

    #region Event handler & Member

    /// <summary>
    /// A DataException is marked handled, so the dispatcher thread keeps running after the
    /// corruption is reported; any other exception stays unhandled once it has been checked for a
    /// full disk.
    /// </summary>
    private void databaseDispatcherThread_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
      Exception ex = e.Exception;
      if (ex is DataException)
      {
        this.OnDatabaseCorrupt(this, e);

        e.Handled = true;
        return;
      }

      DiskFullHandler.HandleIfDiskFullException(ex);
    }

    private void databaseDispatcherThread_Terminated(object sender, EventArgs e)
    {
      if (this.mediaLibrary != null)
      {
        this.mediaLibrary.Dispose();
        this.mediaLibrary = null;
      }

      this.thread = null;
    }

    private void mediaLibrary_DeviceChanged(object sender, MediaLibraryDeviceChangedEventArgs e)
    {
      // Change events from the library are not relayed by a read-only adapter.
      if (this.IsReadOnly)
        return;

      var handler = DeviceChanged;
      if (handler != null)
      {
        // The sender is passed as null, unlike the other relayed events, which pass the library as
        // the sender.
        handler(null, e);
      }
    }

    private void mediaLibrary_FilesChanged(object sender, MediaLibraryFilesChangedEventArgs e)
    {
      if (this.IsReadOnly)
        return;

      // The metadata write-back is started before subscribers are notified.
      WriteBackMetadataTask.StartTask(sender as MediaLibrary, this.TaskScheduler, e);

      var handler = FilesChanged;
      if (handler != null)
      {
        handler(sender, e);
      }
    }

    private void mediaLibrary_FolderRenamed(object sender, FolderRenameEventArgs e)
    {
      if (this.IsReadOnly)
        return;

      var handler = FolderRenamed;
      if (handler != null)
      {
        handler(sender, e);
      }
    }

    private void mediaLibrary_FolderChanged(object sender, FolderChangedEventArgs e)
    {
      if (this.IsReadOnly)
        return;

      var handler = FolderChanged;
      if (handler != null)
      {
        handler(sender, e);
      }
    }

    private void mediaLibrary_PlaylistFileChanged(object sender, PlaylistFileChangedEventArgs e)
    {
      if (this.IsReadOnly)
        return;

      var handler = PlaylistFileChanged;
      if (handler != null)
      {
        handler(sender, e);
      }
    }

    private void IndexedFolders_IndexedFoldersChanged(object sender, IndexedFoldersChangedEventArgs e)
    {
      var handler = IndexedFoldersChanged;
      if (handler != null)
      {
        handler(sender, e);
      }
    }

    void MediaLibrary_FileScannerSettingsChanged(object sender, EventArgs e)
    {
      var handler = FileScannerSettingsChanged;
      if (handler != null)
      {
        handler(sender, e);
      }
    }

    void mediaLibrary_TagsChanged(object sender, TagsChangedEventArgs e)
    {
      if (this.IsReadOnly)
        return;

      var handler = TagsChanged;
      if (handler != null)
      {
        handler(sender, e);
      }
    }

    void mediaLibrary_TagKeyListChanged(object sender, TagKeyListChangedEventArgs e)
    {
      if (this.IsReadOnly)
        return;

      var handler = TagKeyListChanged;
      if (handler != null)
      {
        handler(sender, e);
      }
    }

    private void IpcMessageReceived(object sender, ISimpleIpcEventArgs e)
    {
      switch (e.Message)
      {
        // Another process reporting a cancelled thumbnail fetch because of corruption triggers the
        // same count check as after loading.
        case SimpleIpcMessage.CancelationOfFetchThumbnailDtabaseCorruption:
          {
            this.CheckThumbnailDatabaseCorruptionCount(this.mediaLibrary);
          }
          break;
      }
    }

    void mediaLibrary_FaceChanged(object sender, FaceChangedEventArgs e)
    {
      if (this.IsReadOnly)
        return;

      var handler = FaceChanged;
      if (handler != null)
      {
        handler(sender, e);
      }
    }

    void mediaLibrary_PersonChanged(object sender, PersonChangedEventArgs e)
    {
      if (this.IsReadOnly)
        return;

      var handler = PersonChanged;
      if (handler != null)
      {
        handler(sender, e);
      }
    }

    void mediaLibrary_ErasingCompleted(object sender, ErasingCompletedEventArgs e)
    {
      if (this.IsReadOnly)
        return;

      var handler = ErasingCompleted;
      if (handler != null)
      {
        handler(sender, e);
      }
    }

    /// <summary>
    /// Compares the corruption count kept in global configuration with the copy stored in this
    /// library. When they differ, or either value cannot be parsed as an integer, the thumbnail
    /// state is reset and the global value is written to the library. Example: global "3" and
    /// library "2" queue a reset and store "3"; a global value of "x" forces a reset and stores
    /// "x".
    /// </summary>
    void CheckThumbnailDatabaseCorruptionCount(MediaLibrary library)
    {
      // Nothing to compare before a library exists; this also covers calls from IPC or error
      // handling that arrive before loading or after closing.
      if (!this.IsMediaLibraryLoaded)
        return;

      bool force = false;
      string globalCountText = this.GlobalMetadataProvider.GetConfiguration(keyThumbnailDatabaseCorruptionCount);
      int globalCount = 0;
      if (!string.IsNullOrEmpty(globalCountText))
      {
        if (!int.TryParse(globalCountText, out globalCount))
        {
          force = true;
        }
      }
      else
      {
        // A missing global count counts as 0, so a library with no stored value (libCount 0) needs
        // no reset, and after a reset "0" is what gets stored.
        globalCountText = "0";
      }
      // force is captured by the lambda, so an unparsable global value still forces the reset
      // inside the invocation.
      library.Invoke(mediaLibrary =>
      {
        int libCount = 0;
        Configuration corruptionCountConfig = mediaLibrary.Entities.Configuration.Where(config => config.Key.CompareTo(keyThumbnailDatabaseCorruptionCount) == 0).FirstOrDefault();
        if (corruptionCountConfig != null && !string.IsNullOrEmpty(corruptionCountConfig.Value))
        {
          if (!int.TryParse(corruptionCountConfig.Value, out libCount))
          {
            force = true;
          }
        }

        // Any mismatch triggers a reset, whether the library count is lower or higher than the
        // global one.
        if (libCount != globalCount || force)
        {
          this.ResetThumbnailState(mediaLibrary);
          SetThumbnailDatabaseCorruptionCount(mediaLibrary, globalCountText);
        }
      });
    }

    /// <summary>
    /// Creates the configuration row if it is missing, otherwise overwrites it, and then saves; it
    /// must run on the library's dispatcher thread because it uses its Entities context.
    /// </summary>
    private static void SetThumbnailDatabaseCorruptionCount(MediaLibrary mediaLibrary, string globalCountText)
    {
      var configs = mediaLibrary.Entities.Configuration;
      Configuration corruptionCountConfig = configs.Where(c => c.Key == LibraryAdapter.keyThumbnailDatabaseCorruptionCount)
        .FirstOrDefault();

      if (corruptionCountConfig == null)
      {
        corruptionCountConfig = Configuration.CreateConfiguration(LibraryAdapter.keyThumbnailDatabaseCorruptionCount, globalCountText);
        mediaLibrary.Entities.AddToConfiguration(corruptionCountConfig);
      }
      else
      {
        corruptionCountConfig.Value = globalCountText;
      }

      mediaLibrary.Save();
    }

    /// <summary>
    /// The reset is queued as a scheduler task instead of running inline, so the caller, which may
    /// be on the dispatcher thread, does not wait for it.
    /// </summary>
    private void ResetThumbnailState(MediaLibrary library)
    {
      // remove all jpegs
      if (this.TaskScheduler != null)
      {
        ResetThumbnailStateTask resetTask = new ResetThumbnailStateTask(library);
        this.TaskScheduler.Add(resetTask);
      }
    }
    #endregion
  }
}
