using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
 
namespace Ellemex.Framework.MediaLibrary
{
    [DataContract(IsReference=true)]
    [EdmEntityType(NamespaceName="Model", Name="FileTag")]
    [Serializable()]
    public class FileTag : EntityBase
    {

        #region Factory Method
        
        /// <summary>
        /// Create a new FileTag object.
        /// </summary>
        /// <param name="pKFileTag">Initial value of PKFileTag.</param>
        /// <param name="fKFile">Initial value of FKFile.</param>
        /// <param name="fKTag">Initial value of FKTag.</param>
        public static FileTag CreateFileTag(global::System.Int64 pKFileTag, global::System.Int64 fKFile, global::System.Int64 fKTag)
        {
            FileTag fileTag = new FileTag();
            fileTag.PKFileTag = pKFileTag;
            fileTag.FKFile = fKFile;
            fileTag.FKTag = fKTag;
            return fileTag;
        }

        #endregion

        #region Primitive Properties
        
        /// <summary>
        /// There are no comments for PKFileTag in the schema.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public long PKFileTag
        {
            get
            {
                return _PKFileTag;
            }
            set
            {
                // The unchanged-value check guards the key alone; FKFile and FKTag notify on every
                // assignment.
                if (_PKFileTag != value)
                {
                    this.ReportPropertyChanging("PKFileTag");
                    _PKFileTag = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("PKFileTag");
                }
            }
        }
        private long _PKFileTag;
        
        /// <summary>
        /// There are no comments for FKFile in the schema.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public long FKFile
        {
            get
            {
                return _FKFile;
            }
            set
            {
                // FKFile and FKTag are plain ids with no navigation property here, so setting them
                // does not load or check the referenced file or tag.
                this.ReportPropertyChanging("FKFile");
                _FKFile = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("FKFile");
            }
        }
        private long _FKFile;
        
        /// <summary>
        /// There are no comments for FKTag in the schema.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public long FKTag
        {
            get
            {
                return _FKTag;
            }
            set
            {
                this.ReportPropertyChanging("FKTag");
                _FKTag = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("FKTag");
            }
        }
        private long _FKTag;
        #endregion
    }
}
