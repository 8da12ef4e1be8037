/*
 * Property stores one value per scope and key pair as a tagged byte array, so values of many types
 * fit in one entity table. Setting Value chooses a ValueType tag from the runtime type, writes the
 * tag to StorageType and the bytes to Storage; reading Value switches on the tag to rebuild the
 * object and caches it. GetOrCreate looks up the pair through TryGet and, if absent, inserts and
 * saves a new Null-tagged row at once. StorageType and Storage must change together, because the
 * tag alone decides how the bytes are read back.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Runtime.Serialization;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

namespace Ellemex.Framework.MediaLibrary
{
    [DataContract(IsReference = true)]
    [global::System.Serializable()]
    [EdmEntityType(NamespaceName = "Model", Name = "Property")]
    public class Property : EntityBase
    {
        public const string ScopeSeparator = ":";

        // enum maps to int value EdmProperty in Entities
        private enum ValueType
        {
            /// <summary>
            /// The member order fixes the stored numbers: Null is 0, Int32 is 5, DateTime 11,
            /// String 12, Object 13; reordering or inserting members would make existing rows
            /// decode as the wrong type.
            /// </summary>
            Null,
            Boolean,
            Char,
            Double,
            Int16,
            Int32,
            Int64,
            Single,
            UInt16,
            UInt32,
            UInt64,
            DateTime,
            String,
            Object
        }

        /// <summary>
        /// Cache of the last value read or written; it carries no EDM or DataMember attribute, so
        /// it starts null and is rebuilt from Storage on first read.
        /// </summary>
        private object deserializedValue;
        private long _PKProperty;
        private string _Scope;
        private string _Key;
        private byte[] _Storage;
        private int _StorageType;

        public object Value
        {
            get
            {
                // A null result is not cached, so a Null-tagged property runs
                // DeserializeFromStorage on every read.
                return deserializedValue ?? (deserializedValue = DeserializeFromStorage());
            }
            set
            {
                // This compares object references; a value equal to the cached one but in a
                // different box, such as a second boxed 5, is serialized again and rewrites both
                // mapped fields.
                if (deserializedValue != value)
                {
                    // The bytes are written before the cache, so the cache only changes once
                    // serialization has returned.
                    this.SerializeToStorage(value);
                    deserializedValue = value;
                }
            }
        }

        /// <summary>
        /// Returns the first row matching both scope and key; if several match, which one comes
        /// back depends on the store.
        /// </summary>
        internal static bool TryGet(Entities context, string scope, string key, out Property property)
        {
            property = context.Property.Where(p => p.Scope == scope && p.Key == key).FirstOrDefault();
            return property != null;
        }

        public static Property GetOrCreate(Entities context, string scope, string key)
        {
            if (context == null)
            {
                throw new System.ArgumentNullException(nameof(context));
            }

            Property property;
            // The new row starts with tag 0 (Null) and no Storage and is saved immediately, so a
            // later call with the same scope and key finds it instead of inserting again.
            if (!TryGet(context, scope, key, out property))
            {
                property = CreateProperty(0, scope, key, 0);
                context.AddToProperty(property);
                context.Save();
            }

            return property;
        }

        public static Property CreateProperty(long pKProperty, string scope, string key, int storageType)
        {
            return new Property
            {
                PKProperty = pKProperty,
                Scope = scope,
                Key = key,
                StorageType = storageType
            };
        }

        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember]
        public long PKProperty
        {
            get
            {
                return _PKProperty;
            }
            set
            {
                if (_PKProperty != value)
                {
                    this.ReportPropertyChanging("PKProperty");
                    _PKProperty = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("PKProperty");
                }
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public string Scope
        {
            get
            {
                return _Scope;
            }
            set
            {
                this.ReportPropertyChanging("Scope");
                _Scope = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("Scope");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public string Key
        {
            get
            {
                return _Key;
            }
            set
            {
                this.ReportPropertyChanging("Key");
                _Key = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("Key");
            }
        }

        /// <summary>
        /// Private so that only SerializeToStorage writes it; the tag in StorageType says how these
        /// bytes are to be read.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        private byte[] Storage
        {
            get
            {
                return StructuralObject.GetValidValue(_Storage);
            }
            set
            {
                this.ReportPropertyChanging("Storage");
                _Storage = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("Storage");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public int StorageType
        {
            get
            {
                return _StorageType;
            }
            // The private setter lets the tag change only through SerializeToStorage, together
            // with Storage.
            private set
            {
                this.ReportPropertyChanging("StorageType");
                _StorageType = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("StorageType");
            }
        }

        /// <summary>
        /// Fixed-size types are read from offset 0 with the byte order BitConverter uses on this
        /// machine. Example: tag 5 (Int32) with bytes 05 00 00 00 on a little-endian machine yields
        /// the int 5.
        /// </summary>
        private object DeserializeFromStorage()
        {
            switch ((ValueType)this.StorageType)
            {
                case ValueType.Null: return null;
                case ValueType.Boolean: return BitConverter.ToBoolean(this.Storage, 0);
                case ValueType.Char: return BitConverter.ToChar(this.Storage, 0);
                case ValueType.Double: return BitConverter.ToDouble(this.Storage, 0);
                case ValueType.Int16: return BitConverter.ToInt16(this.Storage, 0);
                case ValueType.Int32: return BitConverter.ToInt32(this.Storage, 0);
                case ValueType.Int64: return BitConverter.ToInt64(this.Storage, 0);
                case ValueType.Single: return BitConverter.ToSingle(this.Storage, 0);
                case ValueType.UInt16: return BitConverter.ToUInt16(this.Storage, 0);
                case ValueType.UInt32: return BitConverter.ToUInt32(this.Storage, 0);
                case ValueType.UInt64: return BitConverter.ToUInt64(this.Storage, 0);
                // Only ticks were stored, so the rebuilt DateTime has DateTimeKind.Unspecified
                // whatever kind was written.
                case ValueType.DateTime: return new DateTime(BitConverter.ToInt64(this.Storage, 0));
                // The whole array is decoded, since strings are stored without a length prefix.
                case ValueType.String: return Encoding.UTF8.GetString(this.Storage);
                // Tag 13 (Object) and any number outside the enum both reach this BinaryFormatter
                // branch.
                default:
                {
                    using (var data = new MemoryStream(this.Storage))
                    {
                        var formatter = new BinaryFormatter();
                        return formatter.Deserialize(data);
                    }
                }
            }
        }

        private void SerializeToStorage(object newValue)
        {
            // Null is stored as tag 0 with an empty array rather than a null Storage.
            if (newValue == null)
            {
                this.StorageType = (int)ValueType.Null;
                Storage = new byte[0];
            }
            else if (newValue is bool)
            {
                this.StorageType = (int)ValueType.Boolean;
                this.Storage = BitConverter.GetBytes((bool)newValue);
            }
            else if (newValue is char)
            {
                this.StorageType = (int)ValueType.Char;
                this.Storage = BitConverter.GetBytes((char)newValue);
            }
            else if (newValue is double)
            {
                this.StorageType = (int)ValueType.Double;
                this.Storage = BitConverter.GetBytes((double)newValue);
            }
            else if (newValue is short)
            {
                this.StorageType = (int)ValueType.Int16;
                this.Storage = BitConverter.GetBytes((short)newValue);
            }
            else if (newValue is int)
            {
                this.StorageType = (int)ValueType.Int32;
                this.Storage = BitConverter.GetBytes((int)newValue);
            }
            else if (newValue is long)
            {
                this.StorageType = (int)ValueType.Int64;
                this.Storage = BitConverter.GetBytes((long)newValue);
            }
            else if (newValue is float)
            {
                this.StorageType = (int)ValueType.Single;
                this.Storage = BitConverter.GetBytes((float)newValue);
            }
            else if (newValue is ushort)
            {
                this.StorageType = (int)ValueType.UInt16;
                this.Storage = BitConverter.GetBytes((ushort)newValue);
            }
            else if (newValue is uint)
            {
                this.StorageType = (int)ValueType.UInt32;
                this.Storage = BitConverter.GetBytes((uint)newValue);
            }
            else if (newValue is ulong)
            {
                this.StorageType = (int)ValueType.UInt64;
                this.Storage = BitConverter.GetBytes((ulong)newValue);
            }
            else if (newValue is DateTime)
            {
                this.StorageType = (int)ValueType.DateTime;
                // Only Ticks is kept, 8 bytes, so DateTime.Kind is not stored.
                this.Storage = BitConverter.GetBytes(((DateTime)newValue).Ticks);
            }
            else if (newValue is string)
            {
                this.StorageType = (int)ValueType.String;
                // UTF-8 bytes with no length prefix; an empty string gives an empty array under
                // tag 12.
                this.Storage = Encoding.UTF8.GetBytes((string)newValue);
            }
            else
            {
                // Any type not matched above, for example decimal, goes through BinaryFormatter,
                // which throws for types not marked serializable; the tag is set to Object before
                // Serialize runs.
                this.StorageType = (int)ValueType.Object;
                using (var data = new MemoryStream())
                {
                    var formatter = new BinaryFormatter();
                    formatter.Serialize(data, newValue);
                    data.Position = 0;
                    this.Storage = data.ToArray();
                }
            }
        }
    }
}
