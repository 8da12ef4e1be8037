/*
 * Drive entity for Entity Framework: it holds a drive's key, name, connection and speed flags and
 * a serialized volume id, and reaches its folders through static query adapters built once in the
 * static constructor. Instance lookups pass the entity's Context and PKDrive to these adapters.
 * Removing the drive from its context first runs the base handling, then removes its folders, then
 * its folder configurations. Each assignment to DriveName on a drive that already has a name
 * records the first earlier name in OldName and raises the static DriveRenaming event before the
 * new value is stored. BestMatch picks from a list the drive whose stored volume id scores highest
 * against a given volume descriptor.
 */
namespace Ellemex.Framework.MediaLibrary
{
    #region Contexts

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Data.Objects;
    using System.Runtime.Serialization;
    using System.Data.Objects.DataClasses;

    /// <summary>
    /// No Metadoc
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="Model", Name="Drive")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class Drive : EntityBase
    {
        /// <summary>
        /// Field used for the implicit compilation of the Entity Framework query.
        /// </summary>
        private static QueryAdapter1<Entities, long, Drive> DriveByKeyQuery;

        /// <summary>
        /// Field used for the implicit compilation of the Entity Framework query.
        /// </summary>
        private static QueryAdapter1<Entities, long, IQueryable<Folder>> FoldersByDriveKeyQuery;

        /// <summary>
        /// Field used for the implicit compilation of the Entity Framework query.
        /// </summary>
        private static QueryAdapter2<Entities, long, string, Folder> FolderByDriveKeyAndNameQuery;

        /// <summary>
        /// Field used for the implicit compilation of the Entity Framework query.
        /// </summary>
        private static QueryAdapter2<Entities, long, string, IQueryable<Folder>> FolderAndSubfoldersByDriveKeyAndNameQuery;

        /// <summary>
        /// Runs once, before the type is first used, so all four adapters exist before any lookup;
        /// each wraps a lambda taking an Entities context plus one or two key values.
        /// </summary>
        static Drive()
        {
            DriveByKeyQuery = new QueryAdapter1<Entities, long, Drive>(
                (entities, key) => entities.Drive.Where(item => item.PKDrive == key).FirstOrDefault());

            FoldersByDriveKeyQuery = new QueryAdapter1<Entities, long, IQueryable<Folder>>(
                (entities, key) => entities.Folder.Where(item => item.FKDrive == key));

            // Needs an exact name match on the given drive; FirstOrDefault yields null when no
            // folder qualifies.
            FolderByDriveKeyAndNameQuery = new QueryAdapter2<Entities, long, string, Folder>(
                (entities, driveKey, folderName) => entities.Folder
                    .Where(item => item.FKDrive == driveKey)
                    .Where(item => item.FolderName == folderName)
                    .FirstOrDefault());

            // Prefix match on FolderName within the drive, the named folder included; for example
            // "A" matches "A", "A\B" and "AB" alike.
            FolderAndSubfoldersByDriveKeyAndNameQuery = new QueryAdapter2<Entities, long, string, IQueryable<Folder>>(
                (entities, driveKey, folderName) => entities.Folder
                    .Where(item => item.FKDrive == driveKey)
                    .Where(item => item.FolderName.StartsWith(folderName)));
        }

        /// <summary>
        /// Filled by OnDriveNameChanging only while it is null, so after renames A to B to C it
        /// still holds A.
        /// </summary>
        internal string OldName { get; set; }

        /// <summary>
        /// Order matters here: base handling first, then folders, then configurations, each removed
        /// one by one from the same context.
        /// </summary>
        protected override void OnRemoveDependentEntitiesFromContext(ObjectStateEntry stateEntry)
        {
            base.OnRemoveDependentEntitiesFromContext(stateEntry);
            this.RemoveFolders();
            this.RemoveFolderConfigurations();

        }

        /// <summary>
        /// Key implicit compilation of Entity Framework Query
        /// </summary>
        /// <param name="entities">entities instance</param>
        /// <param name="primaryKey">Key</param>
        /// <returns>Single object instance</returns>
        public static Drive GetDrive(Entities entities, long primaryKey)
        {
            // Yields null when no drive has that key, because the query ends in FirstOrDefault.
            return DriveByKeyQuery.Invoke(entities, primaryKey);
        }

        /// <summary>
        /// No Metadoc
        /// </summary>
        public IQueryable<Folder> Folders
        {
            get
            {
                // Returns a query, not a list, so enumerating it again runs it again against
                // Context with the PKDrive read at the time of the property access.
                return FoldersByDriveKeyQuery.Invoke(this.Context, this.PKDrive);
            }
        }

        /// <summary>
        /// Key implicit compilation of Entity Framework Query
        /// </summary>
        /// <param name="folderName">Folder name</param>
        /// <returns>Folder entries</returns>
        public Folder GetFolder(string folderName)
        {
            var folder = FolderByDriveKeyAndNameQuery.Invoke(this.Context, this.PKDrive, folderName);
            if (folder != null)
            {
                // Points the loaded folder's Drive at this instance so callers get back the same
                // Drive object they asked through.
                folder.Drive = this;
            }
            return folder;
        }

        /// <summary>
        /// Key implicit compilation of Entity Framework Query
        /// </summary>
        /// <param name="folderName">Folder name</param>
        /// <returns>Folder entries</returns>
        public IQueryable<Folder> GetFoldersRecursive(string folderName)
        {
            // A null name is rejected before any query is built.
            if (folderName == null)
            {
                throw new ArgumentNullException("folderName");
            }
            var folderList = FolderAndSubfoldersByDriveKeyAndNameQuery.Invoke(this.Context, this.PKDrive, folderName);
            return folderList;
        }

        private void RemoveFolderConfigurations()
        {
            // Every configuration linked to this drive's key is removed from the context on its
            // own.
            var configurations = FolderConfiguration.CompiledFolderConfigurationByDriveKeyQuery.Invoke(this.Context, this.PKDrive);
            foreach (var item in configurations)
            {
                item.RemoveFromContext();
            }
        }

        private void RemoveFolders()
        {
            var folders = FoldersByDriveKeyQuery.Invoke(this.Context, this.PKDrive);
            foreach (var item in folders)
            {
                // Each folder is pointed at this instance before it removes itself, as GetFolder
                // does for a single folder.
                item.Drive = this;
                item.RemoveFromContext();
            }
        }

        /// <summary>
        /// Each drive's VolumeId is deserialized and scored against volumeDescriptor; scores not
        /// above NoMatch are dropped and the highest remains. LINQ to Objects sorts stably, so
        /// among equal scores the earliest drive in the list wins. An empty list or no match yields
        /// null.
        /// </summary>
        public static Drive BestMatch(IList<Drive> drives, SmmContracts.IVolumeDescriptor volumeDescriptor)
        {
            var drive = (from item in drives
             select new
             {
                 drive = item,
                 score = volumeDescriptor.CompareTo(SmmBasics.VolumeDescriptor.Deserialize(item.VolumeId)),
             } into item
             where item.score > SmmContracts.MatchingScore.NoMatch
             orderby item.score descending
             select item.drive).FirstOrDefault();
            return drive;
        }

        /// <summary>
        /// Called by the setter before the value is stored, so DriveName still holds the old name
        /// here. When DriveName is null, as on the first assignment in CreateDrive, nothing
        /// happens: OldName stays null and no event is raised.
        /// </summary>
        private void OnDriveNameChanging(string value)
        {
            if (DriveName != null)
            {
                if (OldName == null)
                {
                    OldName = DriveName;
                }

                // The handler is copied to a local so that an unsubscribe between the null check
                // and the call cannot leave a null delegate to invoke.
                var handler = DriveRenaming;
                if (handler != null)
                {
                    handler(this, new DriveRenameEventArgs(this, DriveName, value));
                }
            }
        }

        /// <summary>
        /// Static, so one subscription hears renames of every Drive instance; the event args'
        /// Entity tells which drive changed.
        /// </summary>
        public static event EventHandler<DriveRenameEventArgs> DriveRenaming;
        #endregion

        #region Factory

        /// <summary>
        /// Создать новый объект Drive.
        /// </summary>
        /// <param name="pKDrive">Исходное значение свойства PKDrive.</param>
        /// <param name="driveName">Исходное значение свойства DriveName.</param>
        /// <param name="isConnected">Исходное значение свойства IsConnected.</param>
        /// <param name="isSlowDevice">Исходное значение свойства IsSlowDevice.</param>
        public static Drive CreateDrive(long pKDrive, string driveName, global::System.Boolean isConnected, global::System.Boolean isSlowDevice)
        {
            // The initializer runs the property setters; because DriveName is still null at that
            // point, no rename is recorded or announced.
            return new Drive
            {
                PKDrive = pKDrive,
                DriveName = driveName,
                IsConnected = isConnected,
                IsSlowDevice = isSlowDevice,
            };
        }

        #endregion

        #region Properties

        /// <summary>
        ///  Метаданные со значением "No Metadoc"
        ///  No Metadoc
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [DataMemberAttribute()]
        public long PKDrive
        {
            get
            {
                return _PKDrive;
            }
            set
            {
                // Only PKDrive skips unchanged values; the other setters report a change on every
                // assignment, even of an equal value.
                if (_PKDrive != value)
                {
                    OnPKDriveChanging(value);
                    ReportPropertyChanging("PKDrive");
                    _PKDrive = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("PKDrive");
                    OnPKDriveChanged();
                }
            }
        }
        private long _PKDrive;
        partial void OnPKDriveChanging(long value);
        partial void OnPKDriveChanged();

        /// <summary>
        ///  Метаданные со значением "No Metadoc"
        ///  No Metadoc
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public string DriveName
        {
            get
            {
                return _DriveName;
            }
            set
            {
                // With no equality check, assigning the current name again still raises
                // DriveRenaming, with equal old and new names.
                OnDriveNameChanging(value);
                ReportPropertyChanging("DriveName");
                // Passing false marks the string as non-nullable, matching IsNullable = false
                // above, so Entity Framework rejects null here with an exception.
                _DriveName = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("DriveName");
                OnDriveNameChanged();
            }
        }
        private string _DriveName;
        partial void OnDriveNameChanged();

        /// <summary>
        ///  Метаданные со значением "No Metadoc"
        ///  No Metadoc
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public bool IsConnected
        {
            get
            {
                return _IsConnected;
            }
            set
            {
                OnIsConnectedChanging(value);
                ReportPropertyChanging("IsConnected");
                // SetValidValue on a bool only returns the value; the surrounding calls supply the
                // change tracking.
                _IsConnected = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("IsConnected");
                OnIsConnectedChanged();
            }
        }
        private bool _IsConnected ;
        partial void OnIsConnectedChanging(bool value);
        partial void OnIsConnectedChanged();
        /// <summary>
        ///  Метаданные со значением "No Metadoc"
        ///  No Metadoc
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public string VolumeId
        {
            get
            {
                return _VolumeId;
            }
            set
            {
                OnVolumeIdChanging(value);
                ReportPropertyChanging("VolumeId");
                // Passing true allows null, matching IsNullable = true; a drive may lack a volume
                // id, which BestMatch then deserializes as it is.
                _VolumeId = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("VolumeId");
                OnVolumeIdChanged();
            }
        }
        private string _VolumeId;
        partial void OnVolumeIdChanging(string value);
        partial void OnVolumeIdChanged();

        /// <summary>
        ///  Метаданные со значением "No Metadoc"
        ///  No Metadoc
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public bool IsSlowDevice
        {
            get
            {
                return _IsSlowDevice;
            }
            set
            {
                OnIsSlowDeviceChanging(value);
                ReportPropertyChanging("IsSlowDevice");
                _IsSlowDevice = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("IsSlowDevice");
                OnIsSlowDeviceChanged();
            }
        }
        private bool _IsSlowDevice;
        partial void OnIsSlowDeviceChanging(bool value);
        partial void OnIsSlowDeviceChanged();
        #endregion
    }
}
