/*
 * SmartAlbum is an Entity Framework entity holding a named album's type, sort mode and optional
 * keywords, with enum views over the integer columns the store keeps. Static helpers create and
 * save a new album in one step, or look one up by key or by name, each lookup returning null when
 * nothing matches. SmartAlbumType and SmartAlbumSortMode only cast to and from AlbumType and
 * SortMode, so each view and its raw int share one backing field and raise the same change
 * notifications.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Runtime.Serialization;

namespace Ellemex.Framework.MediaLibrary
{
    [DataContract(IsReference = true)]
    [global::System.Serializable()]
    [EdmEntityType(NamespaceName = "Model", Name = "SmartAlbum")]
    public class SmartAlbum : EntityBase
    {
        /// <summary>
        /// Both queries take the first match; nothing here keeps names unique, so a name lookup
        /// returns just one album when several share that name.
        /// </summary>
        static QueryAdapter1<Entities, long, SmartAlbum> SmartAlbumKeyQuery = new QueryAdapter1<Entities, long, SmartAlbum>((entities, key) =>
            entities.SmartAlbum.Where(item => item.PKSmartAlbum == key).
            FirstOrDefault());

        static QueryAdapter1<Entities, string, SmartAlbum> SmartAlbumNameQuery = new QueryAdapter1<Entities, string, SmartAlbum>((entities, name) =>
            entities.SmartAlbum.Where(item => item.Name == name).
            FirstOrDefault());

        private long _PKSmartAlbum;
        private string _Name;
        /// <summary>
        /// Every new instance starts with AlbumType 8; CreateNewSmartAlbum overwrites it, but an
        /// album built only through CreateSmartAlbum keeps 8.
        /// </summary>
        private int _AlbumType = 8;
        private int _SortMode;
        private string _Keywords;

        /// <summary>
        /// The cast does no range check, so a stored int with no matching member comes back as an
        /// unnamed enum value rather than failing.
        /// </summary>
        public SmartAlbumType SmartAlbumType
        {
            get
            {
                return (SmartAlbumType)this.AlbumType;
            }
            set
            {
                this.AlbumType = (int)value;
            }
        }

        /// <summary>
        /// Same plain cast as SmartAlbumType, over SortMode, which starts at 0.
        /// </summary>
        public SmartAlbumSortMode SmartAlbumSortMode
        {
            get
            {
                return (SmartAlbumSortMode)this.SortMode;
            }
            set
            {
                this.SortMode = (int)value;
            }
        }

        /// <summary>
        /// Unlike CreateNewPerson, this calls Save on the context right after the add, so the
        /// caller need not save to persist the album.
        /// </summary>
        public static SmartAlbum CreateNewSmartAlbum(Entities context, string name, SmartAlbumType albumType, SmartAlbumSortMode sortMode)
        {
            if (context == null)
            {
                throw new System.ArgumentNullException(nameof(context));
            }

            // Key 0 is passed for the new row; the two enum setters below then replace the default
            // AlbumType of 8 and SortMode of 0.
            var smartAlbum = CreateSmartAlbum(0, name);
            smartAlbum.SmartAlbumType = albumType;
            smartAlbum.SmartAlbumSortMode = sortMode;
            context.AddToSmartAlbum(smartAlbum);
            context.Save();
            return smartAlbum;
        }

        /// <summary>
        /// Throws for a null context instead of running the query; a missing key gives null.
        /// </summary>
        public static SmartAlbum GetSmartAlbum(Entities entities, long primaryKey)
        {
            if (entities == null)
            {
                throw new ArgumentNullException(nameof(entities));
            }

            return SmartAlbumKeyQuery.Invoke(entities, primaryKey);
        }

        /// <summary>
        /// Same null check as the key overload; the name must match exactly for a row to be
        /// returned.
        /// </summary>
        public static SmartAlbum GetSmartAlbum(Entities entities, string name)
        {
            if (entities == null)
            {
                throw new ArgumentNullException(nameof(entities));
            }

            return SmartAlbumNameQuery.Invoke(entities, name);
        }

        /// <summary>
        /// Sets only key and name, leaving AlbumType at 8, SortMode at 0 and Keywords null.
        /// </summary>
        public static SmartAlbum CreateSmartAlbum(long pKSmartAlbum, string name)
        {
            return new SmartAlbum()
            {
                PKSmartAlbum = pKSmartAlbum,
                Name = name
            };
        }

        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember]
        public long PKSmartAlbum
        {
            get
            {
                return _PKSmartAlbum;
            }
            set
            {
                // Assigning the same key again raises no notifications, so an unchanged key is not
                // reported as modified.
                if (_PKSmartAlbum != value)
                {
                    this.ReportPropertyChanging("PKSmartAlbum");
                    _PKSmartAlbum = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("PKSmartAlbum");
                }
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                this.ReportPropertyChanging("Name");
                // isNullable false makes a null name throw here, so every album must have a name.
                _Name = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("Name");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public int AlbumType
        {
            get
            {
                return _AlbumType;
            }
            set
            {
                this.ReportPropertyChanging("AlbumType");
                // Any int is accepted here; nothing checks it against SmartAlbumType.
                _AlbumType = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("AlbumType");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public int SortMode
        {
            get
            {
                return _SortMode;
            }
            set
            {
                this.ReportPropertyChanging("SortMode");
                _SortMode = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("SortMode");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string Keywords
        {
            get
            {
                return _Keywords;
            }
            set
            {
                this.ReportPropertyChanging("Keywords");
                // Keywords is the only nullable column in this entity, so null is stored as given.
                _Keywords = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("Keywords");
            }
        }
    }
}
