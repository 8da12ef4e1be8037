/*
 * Internal entity whose key combines five columns: drive key, folder key, connection flag, media
 * kind string and an edit value held as a long. Beside the key it carries a nullable volume id,
 * drive name and folder name, plus a non-key item count. Key setters raise the changing/changed
 * notifications only when the value actually differs; the non-key setters raise them on every
 * assignment. The factory fills only the non-nullable columns, leaving VolumeId, DriveName and
 * FolderName null until they are set.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
 
namespace Ellemex.Framework.MediaLibrary
{
    [DataContract(IsReference=true)]
    [EdmEntityType(NamespaceName="Model", Name="FileGroupedByMediaKindView")]
    [Serializable()]
    internal class FileGroupedByMediaKindView : EntityBase
    {

        #region Factory Method
        
        /// <summary>
        /// Create a new FileGroupedByMediaKindView object.
        /// </summary>
        /// <param name="pKDrive">Initial value of PKDrive.</param>
        /// <param name="pKFolder">Initial value of PKFolder.</param>
        /// <param name="isConnected">Initial value of IsConnected.</param>
        /// <param name="mediaKindString">Initial value of MediaKindString.</param>
        /// <param name="isEdited">Initial value of IsEdited.</param>
        /// <param name="itemCount">Initial value of ItemCount.</param>
        public static FileGroupedByMediaKindView CreateFileGroupedByMediaKindView(global::System.Int64 pKDrive, global::System.Int64 pKFolder, global::System.Boolean isConnected, global::System.String mediaKindString, global::System.Int64 isEdited, global::System.Int32 itemCount)
        {
            // Assignments go through the setters, so for a new object any argument equal to the
            // field default (0, false or null) is skipped by the key setters' equality checks and
            // raises no notification.
            FileGroupedByMediaKindView fileGroupedByMediaKindView = new FileGroupedByMediaKindView();
            fileGroupedByMediaKindView.PKDrive = pKDrive;
            fileGroupedByMediaKindView.PKFolder = pKFolder;
            fileGroupedByMediaKindView.IsConnected = isConnected;
            fileGroupedByMediaKindView.MediaKindString = mediaKindString;
            fileGroupedByMediaKindView.IsEdited = isEdited;
            fileGroupedByMediaKindView.ItemCount = itemCount;
            return fileGroupedByMediaKindView;
        }

        #endregion

        #region Primitive Properties
        
        /// <summary>
        /// There are no comments for PKDrive in the schema.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public long PKDrive
        {
            get
            {
                return _PKDrive;
            }
            set
            {
                // An equal value returns without notifications; every key column of this entity
                // follows the same pattern, so a new object assigned PKDrive 0 reports nothing.
                if (_PKDrive != value)
                {
                    this.ReportPropertyChanging("PKDrive");
                    _PKDrive = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("PKDrive");
                }
            }
        }
        private long _PKDrive;
        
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
                if (_PKFolder != value)
                {
                    this.ReportPropertyChanging("PKFolder");
                    _PKFolder = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("PKFolder");
                }
            }
        }
        private long _PKFolder;
        
        /// <summary>
        /// There are no comments for IsConnected in the schema.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public bool IsConnected
        {
            get
            {
                return _IsConnected;
            }
            set
            {
                // The field starts as false, so assigning false to a fresh object is skipped,
                // while assigning true reports a change.
                if (_IsConnected != value)
                {
                    this.ReportPropertyChanging("IsConnected");
                    _IsConnected = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("IsConnected");
                }
            }
        }
        private bool _IsConnected;
        
        /// <summary>
        /// There are no comments for MediaKindString in the schema.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public string MediaKindString
        {
            get
            {
                return _MediaKindString;
            }
            set
            {
                // On a new object the field starts null, so assigning null is skipped by this
                // check and never reaches SetValidValue. A null arriving after a non-null value
                // does reach it and is rejected, because false is passed as the nullability flag.
                if (_MediaKindString != value)
                {
                    this.ReportPropertyChanging("MediaKindString");
                    _MediaKindString = StructuralObject.SetValidValue(value, false);
                    this.ReportPropertyChanged("MediaKindString");
                }
            }
        }
        private string _MediaKindString;
        
        /// <summary>
        /// There are no comments for VolumeId in the schema.
        /// </summary>
        [EdmScalarProperty()]
        [DataMember()]
        public string VolumeId
        {
            get
            {
                return _VolumeId;
            }
            set
            {
                this.ReportPropertyChanging("VolumeId");
                // Passing true lets SetValidValue accept null, so this column, like DriveName and
                // FolderName, may stay empty. The setter has no equality check and notifies on
                // every assignment.
                _VolumeId = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("VolumeId");
            }
        }
        private string _VolumeId;
        
        /// <summary>
        /// There are no comments for DriveName in the schema.
        /// </summary>
        [EdmScalarProperty()]
        [DataMember()]
        public string DriveName
        {
            get
            {
                return _DriveName;
            }
            set
            {
                this.ReportPropertyChanging("DriveName");
                _DriveName = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("DriveName");
            }
        }
        private string _DriveName;
        
        /// <summary>
        /// There are no comments for FolderName in the schema.
        /// </summary>
        [EdmScalarProperty()]
        [DataMember()]
        public string FolderName
        {
            get
            {
                return _FolderName;
            }
            set
            {
                this.ReportPropertyChanging("FolderName");
                _FolderName = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("FolderName");
            }
        }
        private string _FolderName;
        
        /// <summary>
        /// There are no comments for IsEdited in the schema.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public long IsEdited
        {
            get
            {
                return _IsEdited;
            }
            set
            {
                // IsEdited is a long rather than a bool and is part of the key, so two rows
                // differing only in this value have different keys.
                if (_IsEdited != value)
                {
                    this.ReportPropertyChanging("IsEdited");
                    _IsEdited = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("IsEdited");
                }
            }
        }
        private long _IsEdited;
        
        /// <summary>
        /// There are no comments for ItemCount in the schema.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public int ItemCount
        {
            get
            {
                return _ItemCount;
            }
            set
            {
                // ItemCount is not part of the key, and assignments notify even when the count is
                // unchanged.
                this.ReportPropertyChanging("ItemCount");
                _ItemCount = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("ItemCount");
            }
        }
        /// <summary>
        /// Backing field; it holds the default 0 until the factory assigns itemCount.
        /// </summary>
        private int _ItemCount;
        #endregion
    }
}
