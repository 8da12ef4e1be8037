/*
 * Defines an Entity Framework entity mapped to the Model type PersonWithoutKeyFaceView. It holds a
 * person key, a key-face reference and a person name, and it can be serialized through data
 * contracts or the binary formatter. Each setter wraps its field write in ReportPropertyChanging
 * and ReportPropertyChanged so that an object context can track the edit.
 * CreatePersonWithoutKeyFaceView sets all three non-nullable properties at once.
 */
namespace Ellemex.Framework.MediaLibrary
{
    using System;
    using System.Data.EntityClient;
    using System.Data.Objects;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [DataContract(IsReference=true)]
    [System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="Model", Name="PersonWithoutKeyFaceView")]
    [Serializable()]
    public class PersonWithoutKeyFaceView : EntityBase
    {
        /// <summary>
        /// Create a new PersonWithoutKeyFaceView object.
        /// </summary>
        /// <param name="pKPerson">Initial value of the PKPerson property.</param>
        /// <param name="fKKeyFace">Initial value of the FKKeyFace property.</param>
        /// <param name="personName">Initial value of the PersonName property.</param>
        public static PersonWithoutKeyFaceView CreatePersonWithoutKeyFaceView(long pKPerson, long fKKeyFace, global::System.String personName)
        {
            // The object initializer assigns through the property setters, so change notifications
            // fire during creation as well.
            return new PersonWithoutKeyFaceView
            {
                PKPerson = pKPerson,
                FKKeyFace = fKKeyFace,
                PersonName = personName
            };
        }
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [DataMember]
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        public long PKPerson
        {
            get
            {
                return _PKPerson;
            }
            set
            {
                // Only the key setter skips equal values, so assigning the current key reports
                // nothing.
                if (_PKPerson != value)
                {
                    ReportPropertyChanging("PKPerson");
                    _PKPerson = value;
                    ReportPropertyChanged("PKPerson");
                }
            }
        }
        private long _PKPerson;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [DataMember]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public long FKKeyFace
        {
            get
            {
                return _FKKeyFace;
            }
            set
            {
                // This setter reports a change on every assignment, even when the new value equals
                // the old one.
                ReportPropertyChanging("FKKeyFace");
                _FKKeyFace = value;
                ReportPropertyChanged("FKKeyFace");
            }
        }
        private long _FKKeyFace;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [DataMember]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public string PersonName
        {
            get
            {
                return _PersonName;
            }
            set
            {
                ReportPropertyChanging("PersonName");
                // Passing false declares the string non-nullable, so SetValidValue throws on null
                // instead of storing it; the change has already been reported as starting.
                _PersonName = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("PersonName");
            }
        }
        private string _PersonName;

        #endregion
    }

}
