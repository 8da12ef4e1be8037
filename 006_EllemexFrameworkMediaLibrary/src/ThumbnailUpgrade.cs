namespace Ellemex.Framework.MediaLibrary
{
    using System;
    using System.CodeDom.Compiler;
    using System.Globalization;
    using System.Windows.Threading;
    using Ellemex.Framework.SmmBasics;
    using Ellemex.Framework.SmmContracts;
    using Ellemex.Framework.Toolkit;
    using Ellemex.Framework.Toolkit.Annotations;

    /// <summary>
    /// Tracks the thumbnail format version in the library's configuration table and schedules an
    /// upgrade task when the stored version differs.
    /// </summary>
    internal class ThumbnailUpgrade
    {
        /// <summary>
        /// Raise this value when the thumbnail format changes. Stores saved with an older value
        /// will then be upgraded.
        /// </summary>
        const int currentVersion = 1;

        //Used to identify the version of thumbnail provider used to generate thumbnail in db
        const string versionKey = @"ThumbnailProvider Version";

        internal static bool IsThumbnailStoreLatest(LibraryAdapter libraryAdapter)
        {
            // Only an exact match counts as latest. Missing, non-numeric, older and newer values
            // all fail this check.
            return currentVersion == GetVersion(libraryAdapter);
        }

        private static int GetVersion(LibraryAdapter libraryAdapter)
        {
            // the version is not present or the value is not an integer just return a negative value
            string configValue = libraryAdapter.Invoke(
                (mediaLibrary) =>
                    {
                        var config = Configuration.GetConfiguration(mediaLibrary.Entities, versionKey);
                        if (config == null)
                            return null;

                        return config.Value;
                    }, DispatcherPriority.Normal);

            int result = 0;
            // TryParse on null also fails, so a missing key yields -1, which never equals
            // currentVersion.
            if (!int.TryParse(configValue, out result))
            {
                result = -1;
            }

            return result;
        }

        internal static void SaveVersion(LibraryAdapter libraryAdapter)
        {
            libraryAdapter.Invoke(
                (mediaLibrary) =>
                {
                    // An existing row with the key is updated; only without one is a row added.
                    var config = Configuration.GetConfiguration(mediaLibrary.Entities, versionKey);
                    if (config == null)
                    {
                        config = Configuration.CreateConfiguration(versionKey, currentVersion.ToString(CultureInfo.InvariantCulture));
                        mediaLibrary.Entities.AddToConfiguration(config);
                    }
                    else
                    {
                        config.Value = currentVersion.ToString(CultureInfo.InvariantCulture);
                    }
                    mediaLibrary.Save();
                }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Upgrades the thumnail database. Which encompasses changing all thumbnails over to the new format and new 
        /// size, as well as setting the version so we know it has been upgraded
        /// </summary>
        /// <param name="newProvider">Thumbnail Provider to be used to generate new thumbnails</param>
        /// <param name="oldProvider">metadat provider to load old thumbnails</param>
        /// <param name="adapter">Library adapter for this thread</param>
        /// <returns>Returns the Task that is created to upgrade at this point, or null if the database does not need an upgrade</returns>
        [CanBeNull]
        internal static Task UpgradeThumbnailDatabase(IGlobalStreamThumbnailProvider newProvider, IGlobalThumbnailProvider oldProvider, LibraryAdapter adapter)
        {
            if (newProvider == null)
                throw new ArgumentNullException("newProvider");
            if (adapter == null)
                throw new ArgumentNullException("adapter");

            // Without an old provider, no upgrade task is scheduled, whatever the stored version
            // is.
            if (oldProvider == null || IsThumbnailStoreLatest(adapter))
                return null;

            ThumbnailUpgradeTask task = new ThumbnailUpgradeTask(newProvider, oldProvider, adapter);
            // The task is queued on the adapter's scheduler and returned so callers can track it.
            adapter.TaskScheduler.Add(task);

            return task;
        }
    }
}
