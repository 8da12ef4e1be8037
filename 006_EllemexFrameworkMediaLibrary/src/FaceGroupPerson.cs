/*
 * Entity row linking a group key and a person key under its own primary key. It is built through
 * the factory and tracked through the change notifications inherited from EntityBase. The key
 * setter reports a change only when the value differs, while both foreign-key setters report on
 * every assignment, even of the same value.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
 
namespace Ellemex.Framework.MediaLibrary
{
    [DataContract(IsReference=true)]
    [EdmEntityType(NamespaceName="Model", Name="FaceGroupPerson")]
    [Serializable()]
    public class FaceGroupPerson : EntityBase
    {

        #region Factory Method
        
        /// <summary>
        /// Create a new FaceGroupPerson object.
        /// </summary>
        /// <param name="pKGroupPerson">Initial value of PKGroupPerson.</param>
        /// <param name="fKGroup">Initial value of FKGroup.</param>
        /// <param name="fKPerson">Initial value of FKPerson.</param>
        public static FaceGroupPerson CreateFaceGroupPerson(global::System.Int64 pKGroupPerson, global::System.Int64 fKGroup, global::System.Int64 fKPerson)
        {
            // The factory assigns through the public setters, so each initial value passes through
            // SetValidValue and raises the same changing/changed notifications as a later edit.
            FaceGroupPerson faceGroupPerson = new FaceGroupPerson();
            faceGroupPerson.PKGroupPerson = pKGroupPerson;
            faceGroupPerson.FKGroup = fKGroup;
            faceGroupPerson.FKPerson = fKPerson;
            return faceGroupPerson;
        }

        #endregion

        #region Primitive Properties
        /// <summary>
        /// There are no comments for PKGroupPerson in the schema.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public long PKGroupPerson
        {
            get
            {
                return _PKGroupPerson;
            }
            set
            {
                // Skipping equal values keeps an assignment of the current key from raising
                // notifications. Any other value is bracketed by a changing report before the
                // store and a changed report after it.
                if (_PKGroupPerson != value)
                {
                    this.ReportPropertyChanging("PKGroupPerson");
                    _PKGroupPerson = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("PKGroupPerson");
                }
            }
        }
        /// <summary>
        /// Backing field for the entity key; the default of 0 holds until the factory or the setter
        /// assigns it.
        /// </summary>
        private long _PKGroupPerson;

        /// <summary>
        /// There are no comments for FKGroup in the schema.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public long FKGroup
        {
            get
            {
                return _FKGroup;
            }
            set
            {
                // There is no equality check here, so assigning the current value still raises
                // both notifications, as the FKPerson setter also does.
                this.ReportPropertyChanging("FKGroup");
                _FKGroup = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("FKGroup");
            }
        }
        private long _FKGroup;

        /// <summary>
        /// There are no comments for FKPerson in the schema.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public long FKPerson
        {
            get
            {
                return _FKPerson;
            }
            set
            {
                this.ReportPropertyChanging("FKPerson");
                _FKPerson = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("FKPerson");
            }
        }
        private long _FKPerson;
        #endregion
    }
}
