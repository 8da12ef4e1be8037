// Stand-in for the product's metadata service, a separate service program that cannot be had
// here. Only the members the media library calls: metadata read from the file itself (and what
// was written back), ids given to folders and paths and kept with a change index.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using Ellemex.Framework.SmmBasics;
using Ellemex.Framework.SmmContracts;

namespace Ellemex.Framework.SmmService
{
    public class MetadataService : IGlobalMetadataProvider, IObjectIdPathMapper
    {
        private class ChangedEventArgs : IMetadataChangedEventArgs
        {
            public long ChangeIndex { get; set; }
        }

        private class ObjectIdChange : IMediaObjectIdChange
        {
            public IMediaObjectId OldValue { get; set; }
            public IMediaObjectId NewValue { get; set; }
        }

        private class ObjectMetadata : IObjectMetadata, IGeneralMetadata, IDatabaseInfo
        {
            public readonly Dictionary<PredefinedPropertyKey, object> Values = new Dictionary<PredefinedPropertyKey, object>();
            public IGeneralMetadata GeneralMetadata { get { return this; } }
            public IDatabaseInfo DatabaseInfo { get { return this; } }
            public bool IsDeleted { get; set; }
            public bool HasProperty(IPropertyKey key) { return Values.ContainsKey(key.Key); }
            public DateTime GetTimestamp(IPropertyKey key) { return (DateTime)Values[key.Key]; }
            public object TryGetObject(IPropertyKey key) { object value; return Values.TryGetValue(key.Key, out value) ? value : null; }
            public string GetString(IPropertyKey key) { object value = TryGetObject(key); return value == null ? null : value.ToString(); }
        }

        private static readonly Dictionary<string, string[]> kinds = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            { ".jpg", new[] { "image/jpeg", "object.item.imageItem.photo" } }, { ".jpeg", new[] { "image/jpeg", "object.item.imageItem.photo" } },
            { ".png", new[] { "image/png", "object.item.imageItem.photo" } }, { ".gif", new[] { "image/gif", "object.item.imageItem.photo" } },
            { ".mp3", new[] { "audio/mpeg", "object.item.audioItem.musicTrack" } }, { ".wav", new[] { "audio/wav", "object.item.audioItem.musicTrack" } },
            { ".mp4", new[] { "video/mp4", "object.item.videoItem" } }, { ".avi", new[] { "video/avi", "object.item.videoItem" } },
        };

        private readonly object sync = new object();
        private readonly List<string> folders = new List<string>();
        private readonly List<KeyValuePair<long, IMediaObjectIdChange>> pathChanges = new List<KeyValuePair<long, IMediaObjectIdChange>>();
        private readonly List<KeyValuePair<long, IMediaObjectId>> metadataChanges = new List<KeyValuePair<long, IMediaObjectId>>();
        private readonly Dictionary<string, Dictionary<PredefinedPropertyKey, object>> written = new Dictionary<string, Dictionary<PredefinedPropertyKey, object>>(StringComparer.Ordinal);
        private readonly Dictionary<string, string> configuration = new Dictionary<string, string>();

        public event MetadataChangedEventHandler MetadataChanged;

        public long LastChangePathMapperIndex { get; private set; }
        public long LastChangeMetadataIndex { get; private set; }

        public void SetConfiguration(string key, string value)
        {
            configuration[key] = value;
        }

        public string GetConfiguration(string key)
        {
            string value;
            return configuration.TryGetValue(key, out value) ? value : null;
        }

        /// <summary>
        /// Metadata is read from the file at every request, so there is nothing to bring up to date.
        /// </summary>
        public void ForceGmdsUpdate()
        {
        }

        #region metadata
        public void AdvancedGetMetadata(IMediaPath path, object target, DateTime lastWriteTimeUtc, GmdsUpdate update)
        {
            AssignMetadata(Read(path), target);
        }

        public IObjectMetadata GetMetadata(IMediaPath path, IEnumerable<IPropertyKey> keys, DateTime lastWriteTimeUtc, GmdsUpdate update)
        {
            return Read(path);
        }

        public IEnumerable<IObjectMetadata> GetManyMetadata(IEnumerable<MediaObjectId> ids, IEnumerable<IPropertyKey> keys, IEnumerable<DateTime> lastWriteTimesUtc)
        {
            return ids.Select(id => Read(GetPathToObject(id))).ToList();
        }

        public IEnumerable<IPropertyKey> GetRequiredMetadata(Type target)
        {
            return Members(target).SelectMany(member => member.GetCustomAttribute<MetadataIdentifierAttribute>().Keys).Distinct().Select(PropertyKeyFactory.Create).ToList();
        }

        /// <summary>
        /// Fills each member of the target that names metadata keys with the value of the first key
        /// the metadata has, through the member's converter.
        /// </summary>
        public void AssignMetadata(IObjectMetadata metadata, object target)
        {
            foreach (MemberInfo member in Members(target.GetType()))
            {
                var identifier = member.GetCustomAttribute<MetadataIdentifierAttribute>();
                IPropertyKey key = identifier.Keys.Select(PropertyKeyFactory.Create).FirstOrDefault(metadata.GeneralMetadata.HasProperty);
                if (key == null)
                    continue;
                object value = metadata.GeneralMetadata.TryGetObject(key);
                object converter = identifier.ConverterType == null ? null : Activator.CreateInstance(identifier.ConverterType, true);
                if (converter is IMetadataValueConverterWithKey)
                    value = ((IMetadataValueConverterWithKey)converter).Convert(value, key);
                else if (converter is IMetadataValueConverter)
                    value = ((IMetadataValueConverter)converter).Convert(value);
                MethodInfo method = member as MethodInfo;
                if (method != null)
                {
                    method.Invoke(target, new[] { key, value });
                    continue;
                }
                PropertyInfo property = (PropertyInfo)member;
                Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                if (value != null && !type.IsInstanceOfType(value) && value is IConvertible)
                    value = Convert.ChangeType(value, type);
                property.SetValue(target, value, null);
            }
        }

        /// <summary>
        /// Keeps the values for the file, as writing them into it would, and reports the change.
        /// </summary>
        public void WriteMetadata(IMediaPath path, IDictionary<IPropertyKey, object> values)
        {
            MetadataChangedEventHandler handler;
            long index;
            lock (sync)
            {
                string file = path.FindUri().LocalPath;
                Dictionary<PredefinedPropertyKey, object> stored;
                if (!written.TryGetValue(file, out stored))
                    written[file] = stored = new Dictionary<PredefinedPropertyKey, object>();
                foreach (var value in values)
                    stored[value.Key.Key] = value.Value;
                index = ++LastChangeMetadataIndex;
                metadataChanges.Add(new KeyValuePair<long, IMediaObjectId>(index, GetObjectId(path)));
                handler = MetadataChanged;
            }
            if (handler != null)
                handler(this, new ChangedEventArgs { ChangeIndex = index });
        }

        public IEnumerable<IMediaObjectId> GetChangedObjectIds(long fromIndex, long toIndex)
        {
            lock (sync)
                return metadataChanges.Where(change => change.Key > fromIndex && change.Key <= toIndex).Select(change => change.Value).ToList();
        }

        private ObjectMetadata Read(IMediaPath path)
        {
            var metadata = new ObjectMetadata();
            string file = path.FindUri().LocalPath;
            var info = new FileInfo(file);
            metadata.IsDeleted = !info.Exists;
            if (info.Exists)
            {
                metadata.Values[PredefinedPropertyKey.CreationTime] = info.CreationTimeUtc;
                metadata.Values[PredefinedPropertyKey.ModificationTime] = info.LastWriteTimeUtc;
                metadata.Values[PredefinedPropertyKey.Title] = Path.GetFileNameWithoutExtension(file);
                string[] kind;
                if (kinds.TryGetValue(info.Extension, out kind))
                {
                    metadata.Values[PredefinedPropertyKey.MimeType] = kind[0];
                    metadata.Values[PredefinedPropertyKey.UpnpMediaClass] = kind[1];
                    if (kind[0].StartsWith("image/", StringComparison.Ordinal))
                        ReadDimensions(info, metadata);
                }
            }
            lock (sync)
            {
                Dictionary<PredefinedPropertyKey, object> stored;
                if (written.TryGetValue(file, out stored))
                    foreach (var value in stored)
                        metadata.Values[value.Key] = value.Value;
            }
            return metadata;
        }

        /// <summary>
        /// A picture's width and height; a file that is no readable picture has none.
        /// </summary>
        private static void ReadDimensions(FileInfo info, ObjectMetadata metadata)
        {
            try
            {
                using (Stream stream = info.OpenRead())
                using (Image image = Image.FromStream(stream, false, false))
                    metadata.Values[PredefinedPropertyKey.Dimensions] = new Dimension { Width = image.Width, Height = image.Height };
            }
            catch (ArgumentException)
            {
            }
        }

        private static IEnumerable<MemberInfo> Members(Type type)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            return type.GetProperties(flags).Cast<MemberInfo>().Concat(type.GetMethods(flags))
                .Where(member => member.GetCustomAttribute<MetadataIdentifierAttribute>() != null);
        }
        #endregion

        #region object ids
        /// <summary>
        /// A folder's id is its number in the order the service first saw it; a file is its folder's
        /// id and its escaped name. A path on a volume that is not there cannot be mapped.
        /// </summary>
        public MediaObjectId GetObjectId(IMediaPath path)
        {
            Uri uri = path.FindUri();
            if (uri == null)
                throw new PathMapperException("No volume for " + path);
            string local = uri.LocalPath;
            bool isFolder = Directory.Exists(local) || local.EndsWith(Path.DirectorySeparatorChar.ToString());
            string folder = (isFolder ? local : Path.GetDirectoryName(local)).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return new MediaObjectId(FolderId(folder), isFolder ? string.Empty : Uri.EscapeDataString(Path.GetFileName(local)));
        }

        public MediaObjectId GetObjectIdFromBaseName(long folderId, string baseName, bool escaped)
        {
            return new MediaObjectId(folderId, escaped ? baseName : Uri.EscapeDataString(baseName));
        }

        public MediaObjectId GetObjectIdFromWindowsBaseName(long folderId, string name)
        {
            return GetObjectIdFromBaseName(folderId, name, false);
        }

        public IMediaPath GetPathToObject(IMediaObjectId objectId)
        {
            string folder;
            lock (sync)
            {
                if (objectId.FolderId < 1 || objectId.FolderId > folders.Count)
                    throw new PathMapperException("Unknown folder id " + objectId.FolderId);
                folder = folders[(int)objectId.FolderId - 1];
            }
            return new MediaPath(new Uri(folder + Uri.UnescapeDataString(objectId.BaseName)), objectId.BaseName.Length == 0);
        }

        public IEnumerable<IMediaObjectIdChange> GetChangesBetweenIndexes(long fromIndex, long toIndex)
        {
            lock (sync)
                return pathChanges.Where(change => change.Key > fromIndex && change.Key <= toIndex).Select(change => change.Value).ToList();
        }

        /// <summary>
        /// Records that a file moved or was renamed on disk, as the service notices it.
        /// </summary>
        public void RecordMove(string oldPath, string newPath)
        {
            var change = new ObjectIdChange
            {
                OldValue = GetObjectId(new MediaPath(new Uri(oldPath), false)),
                NewValue = GetObjectId(new MediaPath(new Uri(newPath), false)),
            };
            lock (sync)
                pathChanges.Add(new KeyValuePair<long, IMediaObjectIdChange>(++LastChangePathMapperIndex, change));
        }

        private long FolderId(string folder)
        {
            lock (sync)
            {
                int index = folders.IndexOf(folder);
                if (index < 0)
                {
                    folders.Add(folder);
                    index = folders.Count - 1;
                }
                return index + 1;
            }
        }
        #endregion
    }
}
