/*
 * Person is an Entity Framework entity holding a key, a face foreign key and a name; static
 * helpers build one, add it to an Entities context, or fetch one by key. Each scalar setter wraps
 * the field write in the context's changing and changed notifications so change tracking records
 * the edit. PersonChangedEventArgs carries the added, modified and deleted persons as three
 * separate sequences for an event handler.
 */
using System.Collections.Generic;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Runtime.Serialization;

namespace Ellemex.Framework.MediaLibrary
{
    [DataContract(IsReference = true)]
    [global::System.Serializable()]
    [EdmEntityType(NamespaceName = "Model", Name = "Person")]
    public class Person : EntityBase
    {
        /// <summary>
        /// Shared by every GetPerson call: the query yields the first Person whose PKPerson equals
        /// the key, or null when no row matches.
        /// </summary>
        static QueryAdapter1<Entities, long, Person> PersonKeyQuery = new QueryAdapter1<Entities, long, Person>(
          (entities, key) => entities.Person.Where(item => item.PKPerson == key).
          FirstOrDefault());

        private long _PKPerson;
        private long _FKKeyFace;
        private string _PersonName;

        /// <summary>
        /// The new person is only added to the context with key 0, not saved here; it reaches the
        /// store only when the caller saves the context.
        /// </summary>
        public static Person CreateNewPerson(Entities context, string personName, long personFaceKey)
        {
            if (context == null)
            {
                throw new System.ArgumentNullException(nameof(context));
            }

            // Key 0 is passed because a new row has no key of its own yet.
            var person = CreatePerson(0, personFaceKey, personName);
            context.AddToPerson(person);
            return person;
        }

        /// <summary>
        /// Returns null, not an exception, when no row has this key.
        /// </summary>
        public static Person GetPerson(Entities entities, long primaryKey)
        {
            return PersonKeyQuery.Invoke(entities, primaryKey);
        }

        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember]
        public long PKPerson
        {
            get
            {
                return _PKPerson;
            }
            set
            {
                // Assigning the same key again raises no notifications, so an unchanged key is not
                // reported as modified.
                if (_PKPerson != value)
                {
                    this.ReportPropertyChanging("PKPerson");
                    _PKPerson = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("PKPerson");
                }
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public long FKKeyFace
        {
            get
            {
                return _FKKeyFace;
            }
            set
            {
                // Unlike PKPerson, this always raises both notifications, even when the value is
                // the same.
                this.ReportPropertyChanging("FKKeyFace");
                _FKKeyFace = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("FKKeyFace");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public string PersonName
        {
            get
            {
                return _PersonName;
            }
            set
            {
                this.ReportPropertyChanging("PersonName");
                // With isNullable false, StructuralObject rejects null, so a null name throws
                // instead of being stored.
                _PersonName = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("PersonName");
            }
        }

        public static Person CreatePerson(long pKPerson, long fKKeyFace, string personName)
        {
            return new Person()
            {
                PKPerson = pKPerson,
                FKKeyFace = fKKeyFace,
                PersonName = personName
            };
        }
    }

    /// <summary>
    /// The three sequences are kept exactly as given, without null checks, so handlers see whatever
    /// the sender passed.
    /// </summary>
    public class PersonChangedEventArgs : System.EventArgs
    {
        public PersonChangedEventArgs(IEnumerable<Person> addedPersons, IEnumerable<EntityWithModifications<Person>> modifiedPersons, IEnumerable<Person> deletedPersons)
        {
            this.Added = addedPersons;
            this.Modified = modifiedPersons;
            this.Deleted = deletedPersons;
        }

        public IEnumerable<Person> Added { get; private set; }
        public IEnumerable<EntityWithModifications<Person>> Modified { get; private set; }
        public IEnumerable<Person> Deleted { get; private set; }
    }
}
