/*
 * Models one rooted folder tracked by the media library, pairing its path with the volume it lies
 * on and, once persisted, with a FolderConfiguration entity. It is built from an absolute path,
 * from an IMediaPath with an optional Drive, or from a stored configuration; the first two start
 * in AddToDbState, the last in LoadedFromDbState. Remove, Supersede and SaveChanges go to the
 * current state object, which is given this instance and, through IStateSource, can replace
 * CurrentState or call Save and Remove against the library's entities. Equality, ordering and
 * hashing are built from the serialized volume and the folder path, and path or hidden changes
 * raise PropertyChanged.
 */
namespace Ellemex.Framework.MediaLibrary.FolderManagement
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using Extensions;
    using Helper;
    using Ellemex.Framework.MediaLibrary.FolderManagement.States;
    using Ellemex.Framework.SmmBasics;
    using Ellemex.Framework.SmmContracts;
    using Ellemex.Framework.SmmContracts.MediaLibrary;
    using Toolkit;

    public class IndexedFolder 
        : IComparable
        , IComparable<IndexedFolder>
        , IEquatable<IndexedFolder>
        , IStateSource
        , INotifyPropertyChanged
    {
        /// <summary>
        /// Holds the path exactly as set; only the FolderPath getter passes it through
        /// AddTrailingDirectorySeparator, so code reading this field directly, such as
        /// MediaObjectId, sees the raw form.
        /// </summary>
        private string folderPath = string.Empty;

        private bool isHidden;

        /// <summary>
        /// May be null when no volume could be resolved; VolumeLabel, IsValid, MediaObjectId and
        /// SerializeVolume each test for that case.
        /// </summary>
        private IVolumeDescriptor volumeDescriptor;

        /// <summary>
        /// Filled on the first read of MediaObjectId and kept from then on; a later change to
        /// FolderPath does not clear it.
        /// </summary>
        private MediaObjectId objectId;

        /// <summary>
        /// Creates a not-yet-persisted folder from an absolute path; null, empty and relative paths
        /// are rejected before anything is stored.
        /// </summary>
        public IndexedFolder(string folderPath)
        {
            if (folderPath == null)
            {
                throw new ArgumentNullException("folderPath");
            }

            if (string.IsNullOrEmpty(folderPath))
            {
                throw new ArgumentException("Path is empty.", "folderPath");
            }

            if (!Path.IsPathRooted(folderPath))
            {
                throw new ArgumentException("Relative paths not allowed.", "folderPath");
            }

            // The volume is looked up from the path root, for example "C:\" for "C:\Music", and
            // may come back null, which leaves the folder invalid but still constructed.
            volumeDescriptor = VolumeDescriptor.TryFromDriveName(Path.GetPathRoot(folderPath));
            FolderPath = folderPath;
            // The initial state is kept separately so Reset can return to it after the current
            // state has been replaced.
            InitialState = new AddToDbState(this);
            CurrentState = InitialState;
        }

        /// <summary>
        /// Creates a not-yet-persisted folder from a library media path, resolving which drive name
        /// to put in front of the path on the volume.
        /// </summary>
        public IndexedFolder(IMediaPath mediaPath, Drive drive)
        {
            if (mediaPath == null)
            {
                throw new ArgumentNullException("mediaPath");
            }

            volumeDescriptor = mediaPath.Volume;
            InitialState = new AddToDbState(this);
            CurrentState = InitialState;

            // The drive name is tried from three sources in turn, each only if the previous one
            // gave nothing: the given Drive, the media path's URI, then the volume's root path
            // property.
            string driveName = null;

            if (drive != null)
            {
                driveName = drive.DriveName;
            }
            else
            {
                var uri = mediaPath.FindUri();

                if (uri != null)
                {
                    driveName = LibraryPathHelper.GetDriveNamePart(uri);
                }
            }

            if (string.IsNullOrEmpty(driveName))
            {
                var rootPath = volumeDescriptor.GetPropertyValue("NMDS.Vid.RootPath");

                if (!string.IsNullOrEmpty(rootPath))
                {
                    // The root path is upper-cased with the invariant culture before the drive
                    // part is taken, so the result does not depend on the current culture.
                    driveName = LibraryPathHelper.GetLocalDriveNamePart(rootPath.ToUpper(CultureInfo.InvariantCulture));
                }
            }

            // An empty string from the steps above passes this check; only a null drive name
            // aborts construction.
            if (driveName == null)
            {
                throw new SmmException("Could not find drive name for volume descriptor");
            }

            // PathOnVolume is unescaped and appended to the drive name, then parsed as a Uri so
            // that LocalPath yields the file-system form stored as FolderPath.
            var uriEscaped = new Uri(driveName + Uri.UnescapeDataString(mediaPath.PathOnVolume));
            FolderPath = uriEscaped.LocalPath;
        }

        /// <summary>
        /// Rebuilds a folder from a stored configuration; a null IsHidden is read as false, and the
        /// library is asked to make sure a folder context exists for the configuration's drive and
        /// folder name.
        /// </summary>
        internal IndexedFolder(MediaLibrary mediaLibrary, FolderConfiguration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            this.volumeDescriptor = VolumeDescriptor.Deserialize(configuration.Drive.VolumeId);
            this.FolderConfiguration = configuration;
            this.FolderPath = configuration.Path;
            this.IsHidden = configuration.IsHidden ?? false;

            this.InitialState = new LoadedFromDbState(this);
            this.CurrentState = this.InitialState;

            mediaLibrary.ForceFolder(configuration.Drive, configuration.FolderName);
        }

        public string VolumeLabel
        {
            get
            {
                return volumeDescriptor != null ? volumeDescriptor.VolumeLabel : string.Empty;
            }
        }

        public bool IsValid
        {
            get
            {
                return volumeDescriptor != null;
            }
        }

        /// <summary>
        /// Unsaved folders check the file system directly; persisted ones use the connection flag
        /// of their configured drive.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return FolderConfiguration == null
                            ? Directory.Exists(FolderPath)
                            : FolderConfiguration.Drive.IsConnected;
            }
        }

        public string FolderPath
        {
            get
            {
                return folderPath.AddTrailingDirectorySeparator();
            }

            private set
            {
                // Raises PropertyChanged on every assignment, including when the value is
                // unchanged.
                folderPath = value;
                this.RaisePropertyChanged(new PropertyChangedEventArgs("FolderPath"));
            }
        }

        public MediaObjectId MediaObjectId
        {
            get
            {
                // With a known volume the id comes from the folder part of the path on that
                // volume; without one, from the full path.
                if (objectId == null)
                {
                    var pf = new MediaPathFactory();

                    var mediaPath = volumeDescriptor != null
                                        ? pf.CreateFromWindowsPath(
                                            volumeDescriptor,
                                            LibraryPathHelper.GetLocalFolderNamePart(folderPath),
                                            true)
                                        : pf.CreateFromFullPath(folderPath, true);

                    objectId = MediaLibrary.ObjectIdPathMapper.GetObjectId(mediaPath);
                }

                return objectId;
            }
        }

        public bool IsHidden
        {
            get
            {
                return isHidden;
            }

            set
            {
                // Comparing first means repeated assignments of the same value raise no event.
                if (value != isHidden)
                {
                    isHidden = value;
                    this.RaisePropertyChanged(new PropertyChangedEventArgs("IsHidden"));
                }
            }
        }

        /// <summary>
        /// Null until the folder is saved; IsNew, Drive, IsConnected, EqualsDrive, Rename and
        /// GetFolderStatistics all branch on it.
        /// </summary>
        internal FolderConfiguration FolderConfiguration { get; private set; }

        internal bool IsNew
        {
            get
            {
                return FolderConfiguration == null;
            }
        }

        private IState CurrentState { get; set; }

        private IState InitialState { get; set; }

        public Drive Drive
        {
            get
            {
                return FolderConfiguration == null ? null : FolderConfiguration.Drive;
            }
        }

        /// <summary>
        /// Unsaved folders get empty statistics.
        /// </summary>
        public IReadOnlyFolderStatistics GetFolderStatistics(MediaLibrary mediaLibrary)
        {
            var folderStatistics = new FolderStatistics(mediaLibrary);

            if (FolderConfiguration != null)
            {
                var fc = FolderConfiguration;

                if (mediaLibrary == null)
                {
                    throw new ArgumentNullException("mediaLibrary");
                }

                // Matches rows on the same drive whose folder name starts with this folder's name,
                // so files in nested folders are counted as well.
                var items = mediaLibrary.Entities.FileGroupedByMediaKindView
                    .Where(folderInfo => folderInfo.PKDrive == fc.FKDrive && folderInfo.FolderName.StartsWith(fc.FolderName)).ToList();

                folderStatistics.Evaluate(items);
            }

            return folderStatistics;
        }

        /// <summary>
        /// Does nothing for an unsaved folder; otherwise the new name goes into the configuration
        /// and FolderPath is re-read from the configuration's Path, which raises PropertyChanged.
        /// </summary>
        public void Rename(IndexedFolderCollection indexedFolders, string newFolderNameWithLeadingAndTrailingSeparators)
        {
            if (FolderConfiguration == null)
            {
                return;
            }

            FolderConfiguration.FolderName = newFolderNameWithLeadingAndTrailingSeparators;
            FolderPath = FolderConfiguration.Path;

            if (indexedFolders != null)
            {
                // FolderConfiguration.FolderName ist eigentlich der Key, da kein PK, daher muss die Collection neu befüllt werden.
                indexedFolders.ReportCollectionReset();
            }
        }

        /// <summary>
        /// Brings FolderPath back in line after the configuration has been changed elsewhere;
        /// unsaved folders are left alone.
        /// </summary>
        public void UpdateFolderPathFromConfiguration()
        {
            if (FolderConfiguration == null)
            {
                return;
            }

            FolderPath = FolderConfiguration.Path;
        }

        public bool IsSubfolderOf(IndexedFolder folder)
        {
            if (folder == null)
            {
                throw new ArgumentNullException("folder");
            }

            // same drive?
            if (volumeDescriptor.CompareTo(folder.volumeDescriptor) <= 0)
            {
                return false;
            }

            // subfolder?
            return FolderPath.StartsWith(folder.FolderPath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Checks the subfolder relation first and then lets the subfolder's current state, not
        /// this folder's, decide and report the result.
        /// </summary>
        public bool Supersede(IndexedFolder subfolder)
        {
            if (subfolder == null)
            {
                throw new ArgumentNullException("subfolder");
            }

            if (!subfolder.IsSubfolderOf(this))
            {
                throw new ArgumentException("Given indexed folder is not a subfolder of this indexed folder.", "subfolder");
            }

            return subfolder.CurrentState.Supersede();
        }

        /// <summary>
        /// A folder that has not been saved never matches any drive; saved ones match on the
        /// drive's primary key.
        /// </summary>
        public bool EqualsDrive(Drive drive)
        {
            if (drive == null)
            {
                throw new ArgumentNullException("drive");
            }

            if (FolderConfiguration != null)
            {
                return FolderConfiguration.Drive.PKDrive == drive.PKDrive;
            }

            return false;
        }

        public bool Remove()
        {
            return CurrentState.Remove();
        }

        /// <summary>
        /// Drops whatever state transitions have happened and goes back to the state chosen by the
        /// constructor.
        /// </summary>
        public void Reset()
        {
            CurrentState = InitialState;
        }

        public void SaveChanges(MediaLibrary mediaLibrary)
        {
            CurrentState.Save(mediaLibrary);
        }

        /// <summary>
        /// An argument that is not an IndexedFolder becomes null and so compares as 1.
        /// </summary>
        public int CompareTo(object obj)
        {
            return CompareTo(obj as IndexedFolder);
        }

        /// <summary>
        /// Null sorts before every folder.
        /// </summary>
        public int CompareTo(IndexedFolder other)
        {
            if (other == null)
            {
                return 1;
            }

            // Unterschiedliche Laufwerk? A folder whose volume is unknown is on no volume.
            if (this.volumeDescriptor == null ? other.volumeDescriptor != null : this.volumeDescriptor.CompareTo(other.volumeDescriptor) <= 0)
            {
                return string.CompareOrdinal(SerializeVolume(this.volumeDescriptor), SerializeVolume(other.volumeDescriptor));
            }

            // Unterschiedliche Pfade?
            if (FolderPath == other.FolderPath)
            {
                return 0;
            }

            if (FolderPath == null)
            {
                return -1;
            }

            if (other.FolderPath == null)
            {
                return 1;
            }

            return string.Compare(
                FolderPath.AddTrailingDirectorySeparator(), 
                other.FolderPath.AddTrailingDirectorySeparator(), 
                StringComparison.OrdinalIgnoreCase);
        }

        public bool Equals(IndexedFolder other)
        {
            return CompareTo(other) == 0;
        }

        public override bool Equals(object obj)
        {
            return CompareTo(obj) == 0;
        }

        /// <summary>
        /// Upper-casing the path keeps folders whose paths differ only in case in the same hash
        /// bucket, in step with the case-insensitive path comparison.
        /// </summary>
        public override int GetHashCode()
        {
            return (SerializeVolume(this.volumeDescriptor) + FolderPath.ToUpperInvariant()).GetHashCode();
        }

        /// <summary>
        /// An unknown volume serializes to an empty string so comparisons and hashing still work
        /// with no volume.
        /// </summary>
        private static string SerializeVolume(IVolumeDescriptor volume)
        {
            return volume != null ? volume.Serialize() : string.Empty;
        }

        public override string ToString()
        {
            return FolderPath;
        }

        /// <summary>
        /// Both sides are cast to object so the null checks use reference comparison and do not
        /// call this operator again.
        /// </summary>
        public static bool operator ==(IndexedFolder left, IndexedFolder right)
        {
            var leftObj = left as object;
            var rightObj = right as object;

            if (leftObj == null && rightObj == null)
            {
                return true;
            }

            if (leftObj == null || rightObj == null)
            {
                return false;
            }

            return left.CompareTo(right) == 0;
        }

        public static bool operator !=(IndexedFolder left, IndexedFolder right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Only a null left side throws; a null right side reaches CompareTo, which returns 1, so
        /// any folder is greater than null.
        /// </summary>
        public static bool operator <(IndexedFolder left, IndexedFolder right)
        {
            if (left == null)
            {
                throw new ArgumentNullException("left");
            }

            return left.CompareTo(right) < 0;
        }

        public static bool operator >(IndexedFolder left, IndexedFolder right)
        {
            if (left == null)
            {
                throw new ArgumentNullException("left");
            }

            return left.CompareTo(right) > 0;
        }

        #region IStateSource

        /// <summary>
        /// Lets the state objects swap the current state; the member is private to other callers.
        /// </summary>
        IState IStateSource.CurrentState
        {
            get
            {
                return CurrentState;
            }

            set
            {
                CurrentState = value;
            }
        }

        /// <summary>
        /// For an unsaved folder the path is split into drive and folder name, drive and folder
        /// context objects are created if needed, and a new configuration is built and added to the
        /// entities; in all cases the hidden flag is copied onto the configuration.
        /// </summary>
        void IStateSource.Save(MediaLibrary mediaLibrary)
        {
            if (FolderConfiguration == null)
            {
                // FolderPath is parsed as a Uri so the helper methods can take its drive and
                // folder parts.
                var uriEscaped = new Uri(FolderPath);

                string driveName = LibraryPathHelper.GetDriveNamePart(uriEscaped);
                string folderName = LibraryPathHelper.GetFolderNamePart(uriEscaped);

                // Create drive context-object, if required.
                var driveConfiguration = mediaLibrary.ForceDrive(driveName, volumeDescriptor);

                if (driveConfiguration != null)
                {
                    // Create folder context-object, if required.
                    mediaLibrary.ForceFolder(driveConfiguration, folderName);

                    // Create folder configuration entity and set initial values.
                    FolderConfiguration = FolderConfiguration.CreateFolderConfiguration(driveConfiguration, folderName);

                    // Add new folder configuration to folder configurations collection.
                    mediaLibrary.Entities.AddToFolderConfiguration(FolderConfiguration);
                }
            }

            FolderConfiguration.IsHidden = IsHidden;
        }

        /// <summary>
        /// Marks the configuration for deletion in the entities and returns true when no exception
        /// is thrown; calling it on an unsaved folder throws.
        /// </summary>
        bool IStateSource.Remove(MediaLibrary mediaLibrary)
        {
            if (FolderConfiguration == null)
            {
                throw new InvalidOperationException("No folder configuration to remove.");
            }

            try
            {
                mediaLibrary.Entities.DeleteObject(FolderConfiguration);
            }
            catch (InvalidOperationException ex)
            {
                // Non-existent records are recognized by ADO.NET as unknown objects.
                // Occurs because of arbitrary cascade deletion when deleting drive,
                // i.e. children.
                // We can safely catch this exception, since we don't care
                // anyway, if a record still exists.
                if (ex.Message.Contains("object cannot be deleted because it was not found"))
                {
                    Logger.Debug(ex.ToString());
                }
                else
                {
                    throw;
                }
            }

            return true;
        }

        #endregion IStateSource

        #region INotifyPropertyChanged

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(PropertyChangedEventArgs args)
        {
            // The handler is copied to a local first so an unsubscribe between the null check and
            // the call cannot leave a null delegate to invoke.
            var handler = this.PropertyChanged;

            if (handler != null)
            {
                handler(this, args);
            }
        }

        #endregion
    }
}
