/*
 * Maps one row of the Face table of the entity model to an object whose setters report every
 * change to Entity Framework's change tracking. It also carries the added, modified and deleted
 * faces that MediaLibrary.ReportFaceChanged hands to the FaceChanged listeners.
 */
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;

namespace Ellemex.Framework.MediaLibrary
{
    /// <summary>
    /// A face found on a picture (FKFile), and the person it shows (FKPerson, 0 for none).
    /// </summary>
    [DataContract(IsReference = true)]
    [global::System.Serializable()]
    [EdmEntityType(NamespaceName = "Model", Name = "Face")]
    public class Face : EntityBase
    {
        /// <summary>
        /// The entity key, by which Entity Framework identifies the tracked face.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember]
        public long PKFace
        {
            get { return _PKFace; }
            set
            {
                // Changing is reported before the field is set and Changed after it, so the change
                // tracker sees the old value first and can mark the entity modified. Each setter
                // of this class keeps that order.
                this.ReportPropertyChanging("PKFace");
                _PKFace = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("PKFace");
            }
        }
        private long _PKFace;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public long FKFile
        {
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
        public long FKPerson
        {
            get { return _FKPerson; }
            set
            {
                this.ReportPropertyChanging("FKPerson");
                _FKPerson = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("FKPerson");
            }
        }
        private long _FKPerson;

        /// <summary>
        /// The column is not nullable in the model, so a face whose state was never set holds 0.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public int State
        {
            get { return _State; }
            set
            {
                this.ReportPropertyChanging("State");
                _State = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("State");
            }
        }
        private int _State;
    }

    /// <summary>
    /// Built by MediaLibrary.ReportFaceChanged from its three collections. Modified faces come
    /// wrapped in EntityWithModifications rather than as bare faces.
    /// </summary>
    public class FaceChangedEventArgs : System.EventArgs
    {
        public FaceChangedEventArgs(System.Collections.Generic.IEnumerable<Face> addedFaces, System.Collections.Generic.IEnumerable<EntityWithModifications<Face>> modifiedFaces, System.Collections.Generic.IEnumerable<Face> deletedFaces)
        {
            this.Added = addedFaces;
            this.Modified = modifiedFaces;
            this.Deleted = deletedFaces;
        }

        /// <summary>
        /// Private setters keep the three sequences fixed once the event has been raised.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Face> Added { get; private set; }
        public System.Collections.Generic.IEnumerable<EntityWithModifications<Face>> Modified { get; private set; }
        public System.Collections.Generic.IEnumerable<Face> Deleted { get; private set; }
    }
}
