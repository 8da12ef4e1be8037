using System;

namespace Ellemex.Framework.MediaLibrary
{
    /// <summary>
    /// Describes an upgrade of the media library from one version to another.
    /// </summary>
    public class MediaLibraryUpgradingEvent
    {
        /// <summary>
        /// Create a new MediaLibraryUpgradingEvent object.
        /// </summary>
        /// <param name="oldVersion">The version the library is upgraded from.</param>
        /// <param name="newVersion">The version the library is upgraded to.</param>
        internal MediaLibraryUpgradingEvent(Version oldVersion, Version newVersion)
        {
            // The versions are stored as given; neither is checked for null, and nothing here
            // requires the new version to be higher than the old one.
            this.OldVersion = oldVersion;
            this.NewVersion = newVersion;
        }

        /// <summary>
        /// Gets the version the library is upgraded from.
        /// </summary>
        public Version OldVersion { get; internal set; }

        /// <summary>
        /// Gets the version the library is upgraded to.
        /// </summary>
        public Version NewVersion { get; internal set; }
    }
}
