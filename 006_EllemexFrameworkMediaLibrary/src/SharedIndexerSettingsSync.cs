namespace Ellemex.Framework.MediaLibrary
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Globalization;
  using System.Linq;
  using Ellemex.Framework.MediaLibrary.Extensions;
  using Ellemex.Framework.MediaLibrary.FolderManagement;
  using Ellemex.Framework.SmmBasics;
  using Ellemex.Framework.SmmContracts;

  /// <summary>
  /// Handles synchronization of the library's internal indexed folder and file scan settings with the one in the
  /// shared settings area of the MediaLibrary.
  /// </summary>
  /// <remarks>
  /// <para>
  /// There's actually nothing in this class which is not also known to SMM (see
  /// <c>OtherInstanceChangeListener</c>), but while SMM is a static instance and objects
  /// could be kept forever, we need a class at hand that references the <see cref="MediaLibrary"/>
  /// and synchronizes the shared settings.
  /// </para>
  /// </remarks>
  internal class SharedIndexerSettingsSync : IDisposable
  {
    private bool initialized;

    private bool disposed;

    private IndexedFolderAction initialIndexedFolderAction;

    private MediaLibrary mediaLibrary;

    private IndexedFolderCollection indexedFolders;

    private volatile bool updatingIndexedFoldersFromSharedSettings;

    private volatile bool updatingFileScannerSettingsFromSharedSettings;

    /// <summary>
    /// Initializes a new instance of the <see cref="SharedIndexerSettingsSync"/> class.
    /// </summary>
    /// <param name="library">The media library to handle settings for.</param>
    public SharedIndexerSettingsSync(MediaLibrary library)
    {
      this.mediaLibrary = library;

      this.ConnectChangeEvents();
    }

    /// <summary>
    /// Initializes settings if we didn't do so yet.
    /// </summary>
    private void InitializeIfNecessary()
    {
      if (!this.initialized)
      {
        if (this.mediaLibrary.SharedIndexedFolderSettings != null)
        {
          var sharedDataStore = this.mediaLibrary.SharedIndexedFolderSettings as ISharedDataStoreObject;
          // A fresh data version means no instance has written the shared store yet, so our
          // settings become the initial values. A version that differs from the one we last
          // recorded means another instance changed it since.
          if (sharedDataStore.DataVersion == sharedDataStore.FreshDataVersion)
          {
            //// We are the ones setting the initial values
            this.ExportInternalSettings();
          }
          else if (sharedDataStore.DataVersion != this.GetLastSharedIndexerSettingsUpdateVersion())
          {
            //// Someone else already did, grab their settings for us
            this.UpdateAllFromSharedSettings();
          }
        }

        // This is set even when there are no shared settings, so initialization is attempted only
        // once.
        this.initialized = true;
      }
    }

    /// <summary>
    /// Sets up synchronization for indexed folders.
    /// </summary>
    /// <param name="indexedFolderCollection">The collection of indexed folders from the media library.</param>
    /// <remarks>
    /// This has to be triggered by the library when it setup the indexed folders,
    /// because we cannot do this early enough.
    /// </remarks>
    internal void SyncIndexedFolders(IndexedFolderCollection indexedFolderCollection)
    {
      this.InitializeIfNecessary();

      // Only a new collection reference applies the import or export that was deferred while no
      // folder list existed.
      if (indexedFolderCollection != this.indexedFolders)
      {
        this.indexedFolders = indexedFolderCollection;

        // This action is recorded by the folder-list update methods when they ran before any
        // collection was known.
        if (this.initialIndexedFolderAction == IndexedFolderAction.ExportToShared)
        {
          this.UpdateSharedFolderListFromInternalList();
        }
        else if (this.initialIndexedFolderAction == IndexedFolderAction.ImportFromShared)
        {
          this.UpdateInternalFolderListFromSharedSettings();
        }
      }
    }

    /// <summary>
    /// This just makes sure that we are ready to go.
    /// </summary>
    /// <remarks>
    /// The initial settings export/import is triggered by <see cref="SyncIndexedFolders"/> to take place as late as possible.
    /// </remarks>
    internal void SyncFileScannerSettings()
    {
      this.InitializeIfNecessary();
    }


    /// <summary>
    /// Connects the event handlers for notifying us about changes in the file scanner
    /// settings or the indexed folders.
    /// </summary>
    private void ConnectChangeEvents()
    {
      var sharedDataStore = this.mediaLibrary.SharedIndexedFolderSettings as ISharedDataStoreObject;
      sharedDataStore.DataChanged += this.SharedIndexerSettings_DataChanged;

      if ((this.mediaLibrary.SupportedFeatures & LibraryFeatures.FileScanning) != LibraryFeatures.None)
      {
        this.mediaLibrary.FileScannerSettingsChanged += this.mediaLibrary_FileScannerSettingsChanged;
      }

      if ((this.mediaLibrary.SupportedFeatures & LibraryFeatures.FolderManagement) != LibraryFeatures.None)
      {
        this.mediaLibrary.IndexedFoldersChanged += this.IndexedFolders_IndexedFoldersChanged;
      }

    }


    /// <summary>
    /// Top level change handler.
    /// </summary>
    /// <param name="sender">The settings object issuing the change.</param>
    /// <param name="eventArguments">Event arguments from the sender..</param>
    private void SharedIndexerSettings_DataChanged(object sender, EventArgs eventArguments)
    {
      // The shared data is refreshed on the event's thread, while applying it is queued onto the
      // library.
      this.RetrieveSharedSettings();

      this.mediaLibrary.BeginInvoke(new Action(() =>
        {
          this.UpdateAllFromSharedSettings();
        }));
    }

    /// <summary>
    /// Quick'n'dirty from shared settings to internal settings data sync helper.
    /// </summary>
    private void UpdateAllFromSharedSettings()
    {
      this.UpdateInternalFolderListFromSharedSettings();

      if ((this.mediaLibrary.SupportedFeatures & LibraryFeatures.FileScanning) != LibraryFeatures.None)
      {
        this.UpdateInternalFileScannerSettingsFromSharedSettings();
      }
    }

    /// <summary>
    /// Quick'n'dirty from internal to shared settings data sync helper.
    /// </summary>
    private void ExportInternalSettings()
    {
      this.UpdateSharedFolderListFromInternalList();

      if ((this.mediaLibrary.SupportedFeatures & LibraryFeatures.FileScanning) != LibraryFeatures.None)
      {
        this.UpdateSharedFileScannerSettingsFromInternalSettings();
      }
    }

    /// <summary>
    /// Helper method that grabs the shared settings from the access point while ignoring shared datastore exceptions.
    /// </summary>
    private void RetrieveSharedSettings()
    {
      int numRetries = 0;
      bool retrieved = false;

      // Two attempts at most; if both fail, the exception is swallowed and the previously
      // retrieved data stays in use.
      while (!retrieved && numRetries < 2)
      {
        try
        {
          (this.mediaLibrary.SharedIndexedFolderSettings as ISharedDataStoreObject).Retrieve();
          retrieved = true;
        }
        catch (SharedDataStoreException)
        {
          ++numRetries;
        }
      }
    }

    /// <summary>
    /// The event handler for the MediaLibrary FileScannerSettingsChanged event.
    /// </summary>
    /// <param name="sender">The File Scanner Service object.</param>
    /// <param name="e">Arguments used from the event.</param>
    private void mediaLibrary_FileScannerSettingsChanged(object sender, System.EventArgs e)
    {
      // This skips the export while an import is applying the same settings, which would otherwise
      // write them straight back.
      if (!this.updatingFileScannerSettingsFromSharedSettings)
      {
        this.UpdateSharedFileScannerSettingsFromInternalSettings();
      }
    }

    /// <summary>
    /// Updates the internal file scanner settings from the shared settings.
    /// </summary>
    private void UpdateInternalFileScannerSettingsFromSharedSettings()
    {
      try
      {
        this.updatingFileScannerSettingsFromSharedSettings = true;

        ISharedIndexedFolderSettings sharedSettings = this.mediaLibrary.SharedIndexedFolderSettings;

        // The shared store keeps the opposite flag. IndexSmallFiles = true becomes SkipSmallFiles
        // = false.
        FileScannerSettings newFileScannerSettings = new FileScannerSettings(
          !sharedSettings.IndexSmallFiles,
          sharedSettings.IncludeWindowsLibrary);

        //// only allow one change during import
        this.mediaLibrary.FileScannerSettings = newFileScannerSettings;

        // Records the shared version we now match, so initialization does not import it again.
        this.UpdateLastSharedIndexerSettingsUpdateVersion();
      }
      finally
      {
        this.updatingFileScannerSettingsFromSharedSettings = false;
      }
    }

    /// <summary>
    /// Updates the shared file scanner settings from the internal settings.
    /// </summary>
    public void UpdateSharedFileScannerSettingsFromInternalSettings()
    {
      this.RetrieveSharedSettings();

      ISharedIndexedFolderSettings sharedSettings = this.mediaLibrary.SharedIndexedFolderSettings;
      sharedSettings.IncludeWindowsLibrary = this.mediaLibrary.FileScannerSettings.IncludeWindowsLibrary;
      // Inverted again when writing, mirroring the import.
      sharedSettings.IndexSmallFiles = !this.mediaLibrary.FileScannerSettings.SkipSmallFiles;

      this.UpdateLastSharedIndexerSettingsUpdateVersion();
    }

    /// <summary>
    /// Called if any of the indexed folders changed.
    /// </summary>
    /// <param name="sender">The indexed folder collection.</param>
    /// <param name="e">Information about what has changed.</param>
    private void IndexedFolders_IndexedFoldersChanged(object sender, IndexedFoldersChangedEventArgs e)
    {
      // Changes caused by our own import are not echoed back to the shared store.
      if (!this.updatingIndexedFoldersFromSharedSettings)
      {
        this.UpdateSharedFolderListFromInternalList();
      }
    }
    /// <summary>
    /// Updates the internal list of indexed folders from the shared list.
    /// </summary>
    internal void UpdateInternalFolderListFromSharedSettings()
    {
      // With no collection yet, the import is only remembered and runs later from
      // SyncIndexedFolders.
      if (this.indexedFolders == null)
      {
        this.initialIndexedFolderAction = IndexedFolderAction.ImportFromShared;
      }
      else
      {
        ISharedIndexedFolderSettings sharedSettings = this.mediaLibrary.SharedIndexedFolderSettings;

        try
        {
          this.updatingIndexedFoldersFromSharedSettings = true;

          this.RetrieveSharedSettings();

          var allFolders = sharedSettings.FolderIds.ToList();
          // Hidden folders are never removed by the import; only visible ones are compared with
          // the shared list.
          var visibleSharedFolders = (from x in this.indexedFolders where !x.IsHidden select x).ToList();

          foreach (var visibleSharedFolder in visibleSharedFolders)
          {
            if (!allFolders.Contains(visibleSharedFolder.MediaObjectId))
            {
              this.indexedFolders.Remove(visibleSharedFolder);
            }
          }

          // Every shared id is added. Ids already watched throw and are skipped, so repeated
          // imports are harmless.
          foreach (IMediaObjectId mediaObjectId in allFolders)
          {
            try
            {
              this.indexedFolders.Add(mediaObjectId);
            }
            catch (FolderAlreadyWatchedException)
            {
              // ignore folders we already know
            }
          }

          this.UpdateLastSharedIndexerSettingsUpdateVersion();

          // Passing false keeps this save from triggering another export to the shared list.
          this.indexedFolders.SaveChanges(false); // no need to update the shared list now!
        }
        finally
        {
          this.updatingIndexedFoldersFromSharedSettings = false;
        }
      }
    }

    /// <summary>
    /// Updates the shared list of indexed folders from the internal list.
    /// </summary>
    internal void UpdateSharedFolderListFromInternalList()
    {
      // With no collection yet, the export is only remembered and runs later from
      // SyncIndexedFolders.
      if (this.indexedFolders == null)
      {
        this.initialIndexedFolderAction = IndexedFolderAction.ExportToShared;
      }
      else
      {
        ISharedIndexedFolderSettings sharedSettings = this.mediaLibrary.SharedIndexedFolderSettings;

        if (sharedSettings != null)
        {
          this.RetrieveSharedSettings();

          List<MediaObjectId> allSharedFolders = sharedSettings.FolderIds.Cast<MediaObjectId>().ToList();
          // Hidden folders are never published to the shared list.
          List<MediaObjectId> existingFolders = this.indexedFolders.Where(x => !x.IsHidden).Select(x => x.MediaObjectId).ToList();

          foreach (var sharedFolder in allSharedFolders)
          {
            if (!existingFolders.Contains(sharedFolder))
            {
              try
              {
                // A failed removal is ignored, and the folder then stays in the shared list.
                sharedSettings.RemoveFolder(sharedFolder);
              }
              catch (SharedDataStoreException)
              {
              }
            }
          }

          try
          {
            // Failures here are ignored, so the shared list may stay partly out of date until the
            // next export.
            sharedSettings.AddFolders(existingFolders);
          }
          catch (SharedDataStoreException)
          {
          }

          this.UpdateLastSharedIndexerSettingsUpdateVersion();
        }
      }
    }

    /// <summary>
    /// Gets our last update version from the Smm configuration table.
    /// </summary>
    /// <returns>The last SharedIndexerSettings update version we know we contributed or retrieved.</returns>
    private int GetLastSharedIndexerSettingsUpdateVersion()
    {
      // A missing or malformed entry yields -1, which normally differs from the store's version
      // and so triggers an import.
      int arguments = -1;

      this.mediaLibrary.Invoke(new Action(() =>
        {
          Configuration configuration = Configuration.GetConfiguration(this.mediaLibrary.Entities, "Smm.LastUpdateFromSharedIndexerSettings.Int");

          if (configuration != null)
          {
            try
            {
              arguments = configuration.ToInt32();
            }
            catch (FormatException)
            {
              string message = "Configuration entry Smm.LastUpdateFromSharedIndexerSettings.Int in invalid format!";
              Trace.TraceWarning(message);
            }
          }
        }));

      return arguments;
    }

    /// <summary>
    /// Records the last update version from the shared store in the local <see cref="Configuration"/>.
    /// </summary>
    private void UpdateLastSharedIndexerSettingsUpdateVersion()
    {
      // Ensure that we're having the latest data version
      this.RetrieveSharedSettings();
      ISharedDataStoreObject sharedDataStore = this.mediaLibrary.SharedIndexedFolderSettings as ISharedDataStoreObject;
      int lastDataVersion = sharedDataStore.DataVersion;

      this.mediaLibrary.Invoke(new Action(() =>
        {
          Configuration configuration = Configuration.GetConfiguration(this.mediaLibrary.Entities, "Smm.LastUpdateFromSharedIndexerSettings.Int");

          if (configuration != null)
          {
            // Stored with invariant culture so ToInt32 can read it back regardless of locale.
            configuration.Value = lastDataVersion.ToString(CultureInfo.InvariantCulture);
            this.mediaLibrary.Entities.Save();
          }
          else
          {
            configuration = Configuration.CreateConfiguration("Smm.LastUpdateFromSharedIndexerSettings.Int", lastDataVersion.ToString(CultureInfo.InvariantCulture));
            this.mediaLibrary.Entities.AddToConfiguration(configuration);
            this.mediaLibrary.Entities.Save();
          }
        }));
    }

    /// <summary>
    /// IDisposable implementation.
    /// </summary>
    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Overridable <see cref="IDisposable"/> implementation.
    /// </summary>
    /// <param name="disposing">
    /// True, if we're disposing.
    /// </param>
    protected virtual void Dispose(bool disposing)
    {
      try
      {
        if (!this.disposed && disposing)
        {
          this.mediaLibrary.IndexedFoldersChanged -= this.IndexedFolders_IndexedFoldersChanged;
          this.mediaLibrary.FileScannerSettingsChanged -= this.mediaLibrary_FileScannerSettingsChanged;

          if (this.mediaLibrary.SharedIndexedFolderSettings != null)
          {
            var sharedDataStore = this.mediaLibrary.SharedIndexedFolderSettings as ISharedDataStoreObject;
            sharedDataStore.DataChanged -= this.SharedIndexerSettings_DataChanged;
          }
        }
      }
      finally
      {
        // This is set in finally so a failing unsubscribe still leaves the object marked disposed.
        this.disposed = true;
      }
    }

    /// <summary>
    /// Defines what action we can take in the initial synchronization.
    /// </summary>
    private enum IndexedFolderAction
    {
      /// <summary>
      /// None means no deferred action; SyncIndexedFolders then applies nothing when the collection
      /// arrives.
      /// </summary>
      None,
      ExportToShared,
      ImportFromShared,
    }
  }
}
