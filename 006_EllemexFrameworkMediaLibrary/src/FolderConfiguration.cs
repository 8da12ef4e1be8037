/*
 * Maps an Entity Framework row that pairs a folder name with a drive key, and lets callers build,
 * find and read such rows through an Entities context. New instances come from
 * CreateFolderConfiguration: one overload takes the key, folder name and drive key directly, and
 * the other takes a drive and always uses key 0. The Drive property is loaded from FKDrive through
 * the object's Context the first time it is read, then cached in a field. Path combines that
 * drive's name with the folder name, so reading Path needs either a Context or a Drive that was
 * already assigned. Setting Drive keeps FKDrive equal to the drive's key.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Runtime.Serialization;
using System.IO;
using Ellemex.Framework.Toolkit;

namespace Ellemex.Framework.MediaLibrary
{
    [Serializable()]
    [DataContract(IsReference = true)]
	[EdmEntityType(NamespaceName="Model", Name="FolderConfiguration")]
	internal class FolderConfiguration : EntityBase
	{
        /// <summary>
        /// Shared query that returns every configuration whose FKDrive equals the given drive key;
        /// it is public, so any caller can run it with its own context.
        /// </summary>
        public static QueryAdapter1<Entities, long, IQueryable<FolderConfiguration>> CompiledFolderConfigurationByDriveKeyQuery =
            new QueryAdapter1<Entities, long, IQueryable<FolderConfiguration>>(
                (entities, key) => entities.FolderConfiguration.Where(item => item.FKDrive == key));

		#region Factory Method
	
		public static FolderConfiguration CreateFolderConfiguration(long pKFolderConfiguration, string folderName, long fKDrive)
		{
			FolderConfiguration folderConfiguration = new FolderConfiguration();
			folderConfiguration.PKFolderConfiguration = pKFolderConfiguration;
			folderConfiguration.FolderName = folderName;
			folderConfiguration.FKDrive = fKDrive;
			return folderConfiguration;
		}

		#endregion
		#region Primitive Properties
	
		[EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
		[DataMember]
		public long PKFolderConfiguration
		{
			get
			{
				return _PKFolderConfiguration;
			}
			set
			{
				// Change notifications are raised only when the key actually differs, so assigning
				// the same value does nothing.
				if (_PKFolderConfiguration != value)
				{
					ReportPropertyChanging("PKFolderConfiguration");
					_PKFolderConfiguration = StructuralObject.SetValidValue(value);
					ReportPropertyChanged("PKFolderConfiguration");
				}
			}
		}
		private long _PKFolderConfiguration;
	
		[EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
		[DataMember]
		public string FolderName
		{
			get
			{
				return _FolderName;
			}
			set
			{
				ReportPropertyChanging("FolderName");
				// Passing false makes SetValidValue reject null, which matches IsNullable=false on
				// the column.
				_FolderName = StructuralObject.SetValidValue(value, false);
				ReportPropertyChanged("FolderName");
			}
		}
		private string _FolderName;
	
		[EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
		[DataMember]
		public long FKDrive
		{
            get
            {
                return _FKDrive;
            }
            set
            {
                ReportPropertyChanging("FKDrive");
                _FKDrive = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("FKDrive");
            }
		}
		private long _FKDrive;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public bool? IsHidden
        {
            get
            {
                return _IsHidden;
            }
            set
            {
                ReportPropertyChanging("IsHidden");
                _IsHidden = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("IsHidden");
            }
        }
        /// <summary>
        /// Starts as false rather than null, so a new configuration counts as not hidden until a
        /// value is set.
        /// </summary>
        private bool? _IsHidden = false;

		#endregion

		#region Navigation Properties
	
		public Drive Drive
		{
			get
			{
				// Loads the drive on the first read and caches it; if LoadDrive returns null, the
				// next read queries again.
				if ((drive == null))
				{
					drive = LoadDrive();
				}
				return drive;
			}
			set
			{
                // A null drive or one whose PKDrive is still 0 (not yet saved) is rejected, so
                // FKDrive never takes an unsaved key.
                if (value == null)
                {
                    throw new ArgumentNullException("value", "Drive entity required.");
                }
                else if (value.PKDrive == 0)
                {
                    throw new ArgumentNullException("value", "Drive entity must be stored to database first.");
                }

                // Assigning the same instance again returns early and raises no Drive change
                // notification.
                if (ReferenceEquals(drive, value))
                {
                    return;
                }
                // FKDrive is written only when the key differs, which avoids an extra change
                // report on that property.
                if (this.FKDrive != value.PKDrive)
                {
                    this.FKDrive = value.PKDrive;
                }
				drive = value;
				OnPropertyChanged("Drive");
			}
		}
		private Drive drive;

		#endregion

        #region  support properties

        public string Path
        {
            get
            {
                // Reading Drive here may trigger a database load; the two strings are joined with
                // no separator, so drive name "C:\" and folder "Music" give "C:\Music".
                return Drive.DriveName + FolderName;
            }
        }
         
        #endregion
        #region Custom static methods
        
        public static FolderConfiguration CreateFolderConfiguration(Drive drive, string folderName)
        {
            // Key 0 marks a row not yet saved; a null drive yields null instead of throwing.
            if (drive != null)
                return CreateFolderConfiguration(0, folderName, drive.PKDrive);
            return null;
        }

        public static FolderConfiguration GetFolderConfiguration(Entities context, Drive drive, string folderName)
        {
            // Returns the first row matching both the drive key and the exact folder name, or null
            // when none matches; a null drive returns null without querying.
            if (drive != null)
                return context.FolderConfiguration.Where(config => config.FKDrive == drive.PKDrive && config.FolderName == folderName).FirstOrDefault();
            return null;
        }

        #endregion


        #region Custom private instance methods

        private Drive LoadDrive()
        {
            // With no Context there is nothing to query through, so the lazy load in the Drive
            // getter fails here.
            if (Context == null)
            {
                throw new InvalidOperationException("Context not set.");
            }
            return Drive.GetDrive(Context, this.FKDrive);
        }

        #endregion
	}
}
