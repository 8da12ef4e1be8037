/*
 * Maps one row of the FaceGroup table to a change-tracked entity. Each setter reports the change
 * to Entity Framework before and after it stores the value.
 */
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;

namespace Ellemex.Framework.MediaLibrary
{
    /// <summary>
    /// A named group of persons (FaceGroupPerson), sorted by its FaceGroupSortingMode.
    /// </summary>
    [DataContract(IsReference = true)]
    [global::System.Serializable()]
    [EdmEntityType(NamespaceName = "Model", Name = "FaceGroup")]
    public class FaceGroup : EntityBase
    {
        /// <summary>
        /// The entity key that identifies the tracked group.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember]
        public long PKGroup
        {
            get { return _PKGroup; }
            set
            {
                this.ReportPropertyChanging("PKGroup");
                _PKGroup = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("PKGroup");
            }
        }
        private long _PKGroup;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public string Name
        {
            get { return _Name; }
            set
            {
                this.ReportPropertyChanging("Name");
                // The false argument makes SetValidValue reject null, in line with the
                // non-nullable column, so a null name throws instead of being stored.
                _Name = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("Name");
            }
        }
        private string _Name;

        /// <summary>
        /// Stored as a plain int, so the setter accepts any value; nothing here converts it to a
        /// sorting mode.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public int SortingMode
        {
            get { return _SortingMode; }
            set
            {
                this.ReportPropertyChanging("SortingMode");
                _SortingMode = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("SortingMode");
            }
        }
        private int _SortingMode;
    }
}
