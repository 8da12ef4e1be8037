namespace Ellemex.Framework.MediaLibrary
{
    #region
    using System;
    using System.Collections.Generic;
    using System.Data.Objects.DataClasses;
    using System.Globalization;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Runtime.Serialization;
    using System.Windows.Threading;
    #endregion

    [Serializable]
    [DataContract(IsReference = true)]
    [EdmEntityType(NamespaceName = "Model", Name = "Configuration")]
    public class Configuration : EntityBase
    {
        #region Static fields

        /// <summary>
        /// Denotes the <see cref="Configuration"/> value which defines whether to exclude small image files or not.
        /// </summary>
        public const string ExcludeSmallImageFilesKey = "Exclude.SmallImageFiles.Bool";

        /// <summary>
        /// Denotes the <see cref="Configuration"/> value which defines whether to exclude small video files or not.
        /// </summary>
        public const string ExcludeSmallVideoFilesKey = "Exclude.SmallVideoFiles.Bool";

        /// <summary>
        /// Denotes the <see cref="Configuration"/> value which defines whether to exclude small music files or not.
        /// </summary>
        public const string ExcludeSmallMusicFilesKey = "Exclude.SmallMusicFiles.Bool";

        /// <summary>
        /// Denotes the <see cref="Configuration"/> value which defines whether to include Windows libraries or not.
        /// </summary>
        public const string IncludeWindowsLibrariesKey = "Include.WindowsLibraries.Bool";

        /// <summary>
        /// Denotes the <see cref="Configuration"/> value which defines the database version, as a string.
        /// </summary>
        public const string DatabaseVersionKey = "Database.Version.Version";

        /// <summary>
        /// Denotes the <see cref="Configuration"/> value which defines the last update index of the
        /// <see cref="PathMapper"/> class.
        /// </summary>
        public const string LastPathMapperUpdateIndexKey = "Gmds.PathMapperLastUpdate.Index";

        /// <summary>
        /// Denotes the <see cref="Configuration"/> value which defines the last update index of the
        /// <see cref="Metadata"/> class.
        /// </summary>
        public const string LastMetadataUpdateIndexKey = "Gmds.MetadataLastUpdate.Index";

        /// <summary>
        /// Denotes the <see cref="Configuration"/> value which defines the last time SMM was updated from the shared
        /// indexer settings.
        /// </summary>
        public const string LastSharedIndexerSettingsUpdateKey = "Smm.LastUpdateFromSharedIndexerSettings.Int";
        #endregion

        #region Implementation of the compiled queries
        /// <summary>
        /// This is the compiled query for <see cref="GetEntriesForSmallFileExclusion(MediaLibrary)"/>.
        /// </summary>
        private static QueryAdapter0<Entities, IQueryable<Configuration>> CompiledSmallFilesExclusionQuery
            = new QueryAdapter0<Entities, IQueryable<Configuration>>(
                entities => entities.Configuration.Where(
                    row => row.Key == ExcludeSmallImageFilesKey || row.Key == ExcludeSmallVideoFilesKey
                           || row.Key == ExcludeSmallMusicFilesKey));

        /// <summary>
        /// This is the compiled query for <see cref="GetEntryForSmallFileExclusion(Entities, string)"/>.
        /// </summary>
        private static QueryAdapter1<Entities, string, IQueryable<Configuration>> CompiledSmallFileExclusionQuery
            = new QueryAdapter1<Entities, string, IQueryable<Configuration>>(
                (entities, key) => entities.Configuration.Where(row => row.Key == key));

        /// <summary>
        /// This query is internal rather than private, so it is also reachable from other types in
        /// the assembly. It matches only the Windows libraries key.
        /// </summary>
        internal static QueryAdapter0<Entities, IQueryable<Configuration>> CompiledUseWindowsLibrariesQuery
            = new QueryAdapter0<Entities, IQueryable<Configuration>>(
                entities => entities.Configuration.Where(row => row.Key == IncludeWindowsLibrariesKey));

        /// <summary>
        /// This is the compiled query for <see cref="GetConfiguration"/>.
        /// </summary>
        private static QueryAdapter1<Entities, string, Configuration> CompiledConfigurationQuery
            = new QueryAdapter1<Entities, string, Configuration>(
                (entities, key) => entities.Configuration.Where(item => item.Key == key).FirstOrDefault());
        #endregion


        /// <summary>
        /// Create a new <see cref="Configuration"/> object with all the required fields filled.
        /// </summary>
        public static Configuration CreateConfiguration(string key)
        {
            // A primary key of 0 marks an entity that has not been saved yet. The key field is
            // declared non-nullable, so a null key throws here.
            return CreateConfiguration(0L, key);
        }

        /// <summary>
        /// Create a new <see cref="Configuration"/> object with all the required fields filled.
        /// </summary>
        public static Configuration CreateConfiguration(string key, string value)
        {
            // Value is assigned after construction, so a null value is accepted and stored as
            // null.
            Configuration configuration = CreateConfiguration(0L, key);
            configuration.Value = value;
            return configuration;
        }

        /// <summary>
        /// Returns all entries in the configuration table related with small file exclusion.
        /// </summary>
        /// <returns>An enumerable list of all listed <see cref="Configuration"/> objects.</returns>
        public static IEnumerable<Configuration> GetEntriesForSmallFileExclusion(LibraryAdapter libraryAdapter)
        {
            if (libraryAdapter == null)
            {
                throw new ArgumentNullException("libraryAdapter");
            }

            // The query runs inside the adapter's Invoke at Normal priority. ToList materialises
            // the rows there, so enumeration does not happen later outside that call.
            return
                libraryAdapter.Invoke(
                    mediaLibrary => CompiledSmallFilesExclusionQuery.Invoke(mediaLibrary.Entities).ToList(),
                    DispatcherPriority.Normal);
        }

        /// <summary>
        /// Returns all entries in the configuration table related with small file exclusion.
        /// </summary>
        /// <returns>An enumerable list of all listed <see cref="Configuration"/> objects.</returns>
        public static IEnumerable<Configuration> GetEntriesForSmallFileExclusion(MediaLibrary mediaLibrary)
        {
            if (mediaLibrary == null)
            {
                throw new ArgumentNullException("mediaLibrary");
            }

            // This is the same query as the adapter overload, but it runs on the caller's thread
            // against the given library's entities.
            return CompiledSmallFilesExclusionQuery.Invoke(mediaLibrary.Entities).ToList();
        }

        /// <summary>
        /// Returns all entries in the configuration table.
        /// </summary>
        /// <returns>An enumerable list of all listed <see cref="Configuration"/> objects.</returns>
        public static IEnumerable<Configuration> GetConfigurations(LibraryAdapter libraryAdapter)
        {
            if (libraryAdapter == null)
            {
                throw new ArgumentNullException("libraryAdapter");
            }

            // ToArray forces the read inside the adapter call, for the same reason as the
            // materialisation above.
            return libraryAdapter.Invoke(
                mediaLibrary => mediaLibrary.Entities.Configuration.ToArray(),
                DispatcherPriority.Normal);
        }

        /// <summary>
        /// Returns all entries in the configuration table.
        /// </summary>
        /// <returns>An enumerable list of all listed <see cref="Configuration"/> objects.</returns>
        public static IEnumerable<Configuration> GetConfigurations(MediaLibrary mediaLibrary)
        {
            if (mediaLibrary == null)
            {
                throw new ArgumentNullException("mediaLibrary");
            }

            return mediaLibrary.Entities.Configuration.ToArray();
        }

        /// <summary>
        /// Retrieves a single entry from the configuration table.
        /// </summary>
        public static Configuration GetEntryForSmallFileExclusion(Entities entities, string key)
        {
            // FirstOrDefault returns null when no row has this key. The key is not restricted to
            // the small-file keys, so any key can be looked up here. Unlike the other lookups,
            // entities is not checked for null.
            return CompiledSmallFileExclusionQuery.Invoke(entities, key).FirstOrDefault();
        }

        /// <summary>
        /// Retrieves a single entry from the configuration table.
        /// </summary>
        public static Configuration GetEntryForIncludeWindowsLibraries(MediaLibrary mediaLibrary)
        {
            if (mediaLibrary == null)
            {
                throw new ArgumentNullException("mediaLibrary");
            }

            // The result is null when the Windows libraries flag has never been stored.
            return CompiledUseWindowsLibrariesQuery.Invoke(mediaLibrary.Entities).FirstOrDefault();
        }

        /// <summary>
        /// Retrieves a configuration instance for a key.
        /// </summary>
        public static Configuration GetConfiguration(Entities entities, string key)
        {
            if (entities == null)
            {
                throw new ArgumentNullException("entities");
            }

            // The compiled query already applies FirstOrDefault, so the result is null for an
            // unknown key.
            return CompiledConfigurationQuery.Invoke(entities, key);
        }

        /// <summary>
        /// Returns the <see cref="Value"/> of a <see cref="Configuration"/> instance as a <see cref="Boolean"/>.
        /// </summary>
        public bool ToBoolean()
        {
            bool booleanValue;
            // TryParse accepts only "True" or "False", case-insensitive and with surrounding
            // whitespace trimmed. A null, empty or "1" value gives false rather than throwing, so
            // a missing or malformed flag reads as off.
            if (Boolean.TryParse(Value, out booleanValue))
            {
                return booleanValue;
            }
            
            return false;
        }

        /// <summary>
        /// Returns the <see cref="Value"/> of a <see cref="Configuration"/> instance as an <see cref="Int32"/>.
        /// </summary>
        public int ToInt32()
        {
            // Unlike ToBoolean this throws: ArgumentNullException for a null Value,
            // FormatException for text such as "abc", and OverflowException beyond Int32 range,
            // for example "2147483648". The invariant culture keeps parsing independent of the
            // machine's locale.
            return Int32.Parse(Value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Create a new <see cref="Configuration"/> object with all the required fields filled
        /// </summary>
        /// <param name="pKConfiguration">Initial value of the PKConfiguration property</param>
        /// <param name="key">Initial value of the Key property</param>
        public static Configuration CreateConfiguration(long pKConfiguration, string key)
        {
            // Key is assigned through its property setter, so the non-null check and the change
            // notifications apply even during creation.
            return new Configuration {PKConfiguration = pKConfiguration, Key = key};
        }

        #region Primitive Properties

        [DataMember]
        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        public long PKConfiguration
        {
            get { return _PKConfiguration; }
            set
            {
                // The key property only raises change notifications when the value actually
                // differs. Key and Value below always report, even when they are set to the same
                // value.
                if (_PKConfiguration != value)
                {
                    ReportPropertyChanging("PKConfiguration");
                    // Change tracking needs the changing notification before the field is written
                    // and the changed notification after it. Keep the three steps in this order.
                    _PKConfiguration = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("PKConfiguration");
                }
            }
        }

        private long _PKConfiguration;

        [DataMember]
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        public string Key
        {
            get { return _Key; }
            set
            {
                ReportPropertyChanging("Key");
                // The false argument makes a null key throw, matching IsNullable = false on the
                // mapping.
                _Key = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("Key");
            }
        }

        private string _Key;

        [DataMember]
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        public string Value
        {
            get { return _Value; }
            set
            {
                ReportPropertyChanging("Value");
                // The true argument allows null here, so a stored entry may exist with no value.
                // Readers must handle that through ToBoolean or the exception from ToInt32.
                _Value = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("Value");
            }
        }

        private string _Value;

        #endregion
    }
}
