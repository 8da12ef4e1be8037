/*
 * Maps the SlideshowFile row that puts one file into one slideshow at a position. The key is
 * PKSlideshowFile, and FKSlideshow and FKFile hold the keys of the other rows. All four columns
 * are non-nullable value types, so each setter only brackets the write with ReportPropertyChanging
 * and ReportPropertyChanged under the property's name.
 */
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;

namespace Ellemex.Framework.MediaLibrary
{
    /// <summary>
    /// A file of a slideshow, at its position.
    /// </summary>
    [DataContract(IsReference = true)]
    [global::System.Serializable()]
    [EdmEntityType(NamespaceName = "Model", Name = "SlideshowFile")]
    public class SlideshowFile : EntityBase
    {
        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember]
        public long PKSlideshowFile
        {
            get { return _PKSlideshowFile; }
            set
            {
                // The string passed must be the property's exact name, because the notification
                // names the changed member by it.
                this.ReportPropertyChanging("PKSlideshowFile");
                _PKSlideshowFile = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("PKSlideshowFile");
            }
        }
        private long _PKSlideshowFile;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public long FKSlideshow
        {
            // Holds the PKSlideshow of the owning Slideshow as a plain number; this class declares
            // no navigation property for it.
            get { return _FKSlideshow; }
            set
            {
                this.ReportPropertyChanging("FKSlideshow");
                _FKSlideshow = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("FKSlideshow");
            }
        }
        private long _FKSlideshow;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public long FKFile
        {
            // Holds only the file's key, not the file.
            get { return _FKFile; }
            set
            {
                this.ReportPropertyChanging("FKFile");
                _FKFile = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("FKFile");
            }
        }
        private long _FKFile;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public int Position
        {
            // Nothing here checks that Position is in range or unique within a slideshow, so
            // callers must keep the order consistent.
            get { return _Position; }
            set
            {
                this.ReportPropertyChanging("Position");
                _Position = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("Position");
            }
        }
        private int _Position;
    }
}
