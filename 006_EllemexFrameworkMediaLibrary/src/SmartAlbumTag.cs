/*
 * Defines the entity that links a smart album to either a tag or a person through one shared
 * foreign key, FKTagorPerson, with TagType deciding how that key is read. Static query adapters
 * look rows up by primary key: GetSmartAlbumTag returns the bare row, while GetSmartAlbumTag2
 * picks a join query by tag type and copies the joined album and tag or person onto the plain
 * navigation properties. CreateNewSmartAlbumTag builds a row through CreateSmartAlbumTag, sets its
 * remaining fields, adds it to the context and saves. The scalar property setters wrap each write
 * in change-notification calls.
 */
namespace Ellemex.Framework.MediaLibrary
{
    using System;
    using System.Collections.Generic;
    using System.Data.Objects.DataClasses;
    using System.Linq;
    using System.Runtime.Serialization;

    [EdmEntityTypeAttribute(NamespaceName = "Model", Name = "SmartAlbumTag")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class SmartAlbumTag : EntityBase
    {
        /// <summary>
        /// Returns the row whose primary key equals the given key, or null through FirstOrDefault
        /// when none matches.
        /// </summary>
        private static QueryAdapter1<Entities, long, SmartAlbumTag> SmartAlbumTagKeyQuery = new QueryAdapter1<Entities, long, SmartAlbumTag>
            (
            (context, key) =>
                (from stag in context.SmartAlbumTag
                where stag.PKSmartAlbumTag == key
                select stag).FirstOrDefault());

        /// <summary>
        /// Carries one row of the join queries below; each query fills SmartAlbumTag and SmartAlbum
        /// plus only one of Tag or Person, leaving the other null.
        /// </summary>
        internal class SmartAlbumTagQueryResult
        {
            internal SmartAlbumTagQueryResult() { }
            internal SmartAlbumTag SmartAlbumTag { get; set; }
            internal SmartAlbum SmartAlbum { get; set; }
            internal Tag Tag { get; set; }
            internal Person Person { get; set; }
        }

        /// <summary>
        /// Inner-joins the row to its album and to the Tag whose key equals FKTagorPerson, so
        /// nothing comes back if either related row is absent.
        /// </summary>
        private static QueryAdapter1<Entities, long, IEnumerable<SmartAlbumTagQueryResult>> SmartAlbumTagKeyQuery4Tag = new QueryAdapter1<Entities, long, IEnumerable<SmartAlbumTagQueryResult>>
           (
           (context, key) =>
               from stag in context.SmartAlbumTag
               where stag.PKSmartAlbumTag == key
               from album in context.SmartAlbum where album.PKSmartAlbum == stag.FKSmartAlbum
               from tag in context.Tag where tag.PKTag == stag.FKTagorPerson
               select new SmartAlbumTagQueryResult() { SmartAlbumTag = stag, SmartAlbum = album, Tag = tag });


        /// <summary>
        /// Same join as the tag query, but reads FKTagorPerson as a Person key; because the column
        /// is shared, the caller must choose the query that matches the row's type.
        /// </summary>
        private static QueryAdapter1<Entities, long, IEnumerable<SmartAlbumTagQueryResult>> SmartAlbumTagKeyQuery4Person = new QueryAdapter1<Entities, long, IEnumerable<SmartAlbumTagQueryResult>>
           (
           (context, key) =>
               from stag in context.SmartAlbumTag
               where stag.PKSmartAlbumTag == key
               from album in context.SmartAlbum where album.PKSmartAlbum == stag.FKSmartAlbum
               from person in context.Person where person.PKPerson == stag.FKTagorPerson
               select new SmartAlbumTagQueryResult() { SmartAlbumTag = stag, SmartAlbum = album, Person = person });

        /// <summary>
        /// Typed view of the integer TagType column; the casts accept any integer, so a stored
        /// value outside the enum's members passes through unchanged.
        /// </summary>
        public SmartAlbumTagType SmartAlbumTagType
        {
            get { return (SmartAlbumTagType)this.TagType; }
            set { this.TagType = (int)value; }
        }
        /// <summary>
        /// Builds, adds and saves a new row in one step; the context must not be null, and the new
        /// entity is returned.
        /// </summary>
        public static SmartAlbumTag CreateNewSmartAlbumTag(Entities context, long smartAlbumKey, long tagKey, SmartAlbumTagType tagType, string tagName, int subtype, SmartAlbumTagState tagState)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            // Passes 0 as the primary key and tagKey as FKTagorPerson, which tagType says how to
            // read.
            SmartAlbumTag smartAlbumTag = SmartAlbumTag.CreateSmartAlbumTag(0, smartAlbumKey, tagKey);
            smartAlbumTag.SmartAlbumTagType = tagType;
            smartAlbumTag.TagName = tagName;
            smartAlbumTag.Subtype = subtype;
            // The byte cast keeps only the low eight bits of the enum's value.
            smartAlbumTag.TagState = (byte)tagState;
            context.AddToSmartAlbumTag(smartAlbumTag);
            // Save is called here, so each call saves the context before the entity is returned.
            context.Save();
            return smartAlbumTag;
        }

        public static SmartAlbumTag GetSmartAlbumTag(Entities entities, long primaryKey)
        {
            if (entities == null)
                throw new ArgumentNullException("entities");
            return SmartAlbumTag.SmartAlbumTagKeyQuery.Invoke(entities, primaryKey);
        }

        /// <summary>
        /// Sets SmartAlbum and, depending on type, either Tag or Person, leaving the other
        /// navigation property untouched; returns this so calls can be chained.
        /// </summary>
        SmartAlbumTag FillSmartAlbumAndTag(SmartAlbum smartAlbum, SmartAlbumTagType type, Tag tag, Person person)
        {
            this.SmartAlbum = smartAlbum;
            if (type == SmartAlbumTagType.NormalTag)
                this.Tag = tag;
            else if (type == SmartAlbumTagType.PersonTag)
                this.Person = person;
            return this;
        }

        /// <summary>
        /// Loads the row together with its album and its tag or person. A tagType other than
        /// NormalTag or PersonTag runs no query and yields null, as does a key that has no joined
        /// match.
        /// </summary>
        public static SmartAlbumTag GetSmartAlbumTag2(Entities entities, long primaryKey, SmartAlbumTagType tagType)
        {
            if (entities == null)
                throw new ArgumentNullException("entities");
            SmartAlbumTagQueryResult queryResult = null;
            if (tagType == SmartAlbumTagType.NormalTag)
                queryResult = SmartAlbumTagKeyQuery4Tag.Invoke(entities, primaryKey).FirstOrDefault();
            else if (tagType == SmartAlbumTagType.PersonTag)
                queryResult = SmartAlbumTagKeyQuery4Person.Invoke(entities, primaryKey).FirstOrDefault();
            SmartAlbumTag smartAlbumTag = null;
            if (queryResult != null)
            {
                // Which of Tag or Person gets filled follows the stored type, not the tagType
                // argument; if the two differ, neither receives a loaded value.
                smartAlbumTag = queryResult.SmartAlbumTag;
                smartAlbumTag.SmartAlbum = queryResult.SmartAlbum;
                if (queryResult.SmartAlbumTag.SmartAlbumTagType == SmartAlbumTagType.NormalTag)
                    smartAlbumTag.Tag = queryResult.Tag;
                else if (queryResult.SmartAlbumTag.SmartAlbumTagType == SmartAlbumTagType.PersonTag)
                    smartAlbumTag.Person = queryResult.Person;
            }
            return smartAlbumTag;
        }
        /// <summary>
        /// Create a new SmartAlbumTag object.
        /// </summary>
        /// <param name="pKSmartAlbumTag">Initial value of the PKSmartAlbumTag property.</param>
        /// <param name="fKSmartAlbum">Initial value of the FKSmartAlbum property.</param>
        /// <param name="fKTagorPerson">Initial value of the FKTagorPerson property.</param>
        public static SmartAlbumTag CreateSmartAlbumTag(global::System.Int64 pKSmartAlbumTag, global::System.Int64 fKSmartAlbum, global::System.Int64 fKTagorPerson)
        {
            // Only the key columns are set here; the other scalars keep their defaults until
            // callers assign them.
            SmartAlbumTag smartAlbumTag = new SmartAlbumTag();
            smartAlbumTag.PKSmartAlbumTag = pKSmartAlbumTag;
            smartAlbumTag.FKSmartAlbum = fKSmartAlbum;
            smartAlbumTag.FKTagorPerson = fKTagorPerson;
            return smartAlbumTag;
        }
        #region Primitive Properties
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int64 PKSmartAlbumTag
        {
            get
            {
                return _PKSmartAlbumTag;
            }
            set
            {
                // Unlike the other setters, this one skips the change notifications when the value
                // is unchanged.
                if (_PKSmartAlbumTag != value)
                {
                    this.ReportPropertyChanging("PKSmartAlbumTag");
                    _PKSmartAlbumTag = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("PKSmartAlbumTag");
                }
            }
        }
        private global::System.Int64 _PKSmartAlbumTag;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int64 FKSmartAlbum
        {
            get
            {
                return _FKSmartAlbum;
            }
            set
            {
                this.ReportPropertyChanging("FKSmartAlbum");
                _FKSmartAlbum = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("FKSmartAlbum");
            }
        }
        private global::System.Int64 _FKSmartAlbum;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int64 FKTagorPerson
        {
            get
            {
                return _FKTagorPerson;
            }
            set
            {
                this.ReportPropertyChanging("FKTagorPerson");
                _FKTagorPerson = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("FKTagorPerson");
            }
        }
        private global::System.Int64 _FKTagorPerson;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 TagType
        {
            get
            {
                return _TagType;
            }
            set
            {
                this.ReportPropertyChanging("TagType");
                _TagType = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("TagType");
            }
        }
        private global::System.Int32 _TagType;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String TagName
        {
            get
            {
                return _TagName;
            }
            set
            {
                this.ReportPropertyChanging("TagName");
                // The true argument marks the string as nullable, matching IsNullable=true on this
                // column.
                _TagName = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("TagName");
            }
        }
        private global::System.String _TagName;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 Subtype
        {
            get
            {
                return _Subtype;
            }
            set
            {
                this.ReportPropertyChanging("Subtype");
                _Subtype = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("Subtype");
            }
        }
        private global::System.Int32 _Subtype;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Byte TagState
        {
            get
            {
                return _TagState;
            }
            set
            {
                this.ReportPropertyChanging("TagState");
                _TagState = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("TagState");
            }
        }
        private global::System.Byte _TagState;

        #endregion

        #region Navigation Properties

        /// <summary>
        /// Plain properties with no change notifications of their own; GetSmartAlbumTag2 fills them
        /// from its join results.
        /// </summary>
        public SmartAlbum SmartAlbum { get; set; }
        
        public Tag Tag { get; set; }
        
        public Person Person { get; set; }
    
        #endregion
    
    }
}
