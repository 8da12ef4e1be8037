/*
 * Maps one Slideshow row of the entity model "Model" to a serializable entity with a long key, a
 * name and an int kind. Each setter calls ReportPropertyChanging with the property's name, stores
 * the value through StructuralObject.SetValidValue, and then calls ReportPropertyChanged, always
 * in that order.
 */
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;

namespace Ellemex.Framework.MediaLibrary
{
    /// <summary>
    /// A slideshow of files (SlideshowFile) of a SlideshowKind.
    /// </summary>
    [DataContract(IsReference = true)]
    [global::System.Serializable()]
    [EdmEntityType(NamespaceName = "Model", Name = "Slideshow")]
    public class Slideshow : EntityBase
    {
        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember]
        public long PKSlideshow
        {
            get { return _PKSlideshow; }
            set
            {
                this.ReportPropertyChanging("PKSlideshow");
                // For a long, SetValidValue returns the value unchanged, so any number is accepted
                // as the key.
                _PKSlideshow = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("PKSlideshow");
            }
        }
        private long _PKSlideshow;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public string Name
        {
            get { return _Name; }
            set
            {
                this.ReportPropertyChanging("Name");
                // SetValidValue with false refuses null, so assigning a null Name throws a
                // ConstraintException and nothing is stored.
                _Name = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("Name");
            }
        }
        private string _Name;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public int Kind
        {
            get { return _Kind; }
            set
            {
                this.ReportPropertyChanging("Kind");
                // Any int is stored; nothing here checks Kind against a set of kinds.
                _Kind = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("Kind");
            }
        }
        private int _Kind;
    }
}
