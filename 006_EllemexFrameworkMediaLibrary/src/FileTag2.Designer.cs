namespace Ellemex.Framework.MediaLibrary
{
    using System;
    using System.Data.EntityClient;
    using System.Data.Objects;
    using System.Data.Objects.DataClasses;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    

    [EdmEntityTypeAttribute(NamespaceName="Model", Name="FileTag2")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class FileTag2 : EntityBase
    {
        private const int queryBlockSize = 1024;

        #region Queries
        private static QueryAdapter2<Entities, int, int, IQueryable<FileTag2>> FilesQuery;
        private static QueryAdapter2<Entities, int, int, IQueryable<FileTag2>> TagsQuery;

        private static QueryAdapter2<Entities, int, int, IQueryable<File>> NotWritingFilesQuery;

        private static QueryAdapter3<Entities, int, int, byte, IQueryable<FileTag2>> FileTags2Query;
        private static QueryAdapter2<Entities, long, FileTagType, IQueryable<int>> keyNumberQuery;
        #endregion
        #region Primitive Properties

        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        public long PKFileTag
        {
            get
            {
                return _PKFileTag;
            }
            set
            {
                if (_PKFileTag != value)
                {
                    this.ReportPropertyChanging("PKFileTag");
                    _PKFileTag = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("PKFileTag");
                }
            }
        }
        private long _PKFileTag;

        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public long PrimaryKey
        {
            get
            {
                return _PrimaryKey;
            }
            set
            {
                this.ReportPropertyChanging("PrimaryKey");
                _PrimaryKey = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("PrimaryKey");
            }
        }
        private long _PrimaryKey;

        /// <summary>
        /// 0 is file; 1 is tag;
        /// </summary>
        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public byte KeyType
        {
            get
            {
                return _KeyType;
            }
            set
            {
                this.ReportPropertyChanging("KeyType");
                _KeyType = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("KeyType");
            }
        }
        private byte _KeyType;

        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public Nullable<bool> IsFolderTagParsed
        {
            get
            {
                return _IsFolderTagParsed;
            }
            set
            {
                this.ReportPropertyChanging("IsFolderTagParsed");
                _IsFolderTagParsed = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("IsFolderTagParsed");
            }
        }
        private Nullable<bool> _IsFolderTagParsed;
        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public int KeyNumber
        {
            get
            {
                return _KeyNumber;
            }
            set
            {
                this.ReportPropertyChanging("KeyNumber");
                _KeyNumber = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("KeyNumber");
            }
        }
        private int _KeyNumber;

        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        public byte[] KeyList
        {
            get
            {
                return StructuralObject.GetValidValue(_KeyList);
            }
            set
            {
                this.ReportPropertyChanging("KeyList");
                _KeyList = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("KeyList");
            }
        }
        private byte[] _KeyList;

        /// <summary>
        /// flag resovling user tag is finished in a procedure.
        /// </summary>
        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        public bool IsUserTagParsed
        {
            get
            {
                return _IsUserTagParsed;
            }
            set
            {
                this.ReportPropertyChanging("IsUserTagParsed");
                _IsUserTagParsed = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("IsUserTagParsed");
            }
        }
        private bool _IsUserTagParsed;

        #endregion
        #region update&high api function

        private static void AddFileTagsLowLevel(System.Data.Common.DbConnection connection, long key, byte[] keyList, byte keyType)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = string.Format(System.Globalization.CultureInfo.InvariantCulture, "INSERT INTO FileTag2 (PrimaryKey, KeyType, KeyNumber, KeyList) VALUES (\"{0}\", \"{1}\", \"{2}\", ?)", key, keyType, keyList.Length / System.Runtime.InteropServices.Marshal.SizeOf(typeof(Int32)));
                var param = command.CreateParameter();
                param.ParameterName = "KeyList";
                param.DbType = System.Data.DbType.Binary;
                param.Value = keyList;
                command.Parameters.Add(param);
                command.ExecuteNonQuery();
            }
        }

        private static void AddFileTagsLowLevel(System.Data.Common.DbConnection connection, long key, System.Collections.Generic.List<byte> keyList, byte keyType)
        {
            AddFileTagsLowLevel(connection, key, keyList.ToArray(), keyType);
        }

        private static void AddFileTagsLowLevel(System.Data.Common.DbConnection connection, long key, System.Collections.Generic.List<int> keyList, byte keyType)
        {
            AddFileTagsLowLevel(connection, key, FileTag2.GetBinaryFromKeyList(keyList.ToArray()), keyType);
        }

        internal static void UpgradeFromOldFileTag(System.Data.Common.DbConnection connection)
        {
            var keyList = new System.Collections.Generic.SortedList<int, System.Collections.Generic.List<int>>();
            using (var trans = connection.BeginTransaction())
            {
                //build file
                string filesQuery = "SELECT FKFile,FKTag FROM FileTag ORDER BY FKFile, FKTag";
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = filesQuery;
                    using (var reader = command.ExecuteReader())
                    {
                        var buffer = new System.Collections.Generic.List<byte>();
                        int fileKey = 0;
                        if (reader.Read())
                        {
                            fileKey = (int)reader.GetInt64(0);
                            do
                            {
                                int currentFileKey = (int)reader.GetInt64(0);
                                int currentTagKey = (int)reader.GetInt64(1);
                                System.Collections.Generic.List<int> ll = null;
                                if (!keyList.TryGetValue(currentTagKey, out ll))
                                {
                                    ll = new System.Collections.Generic.List<int>();
                                    ll.Add(currentFileKey);
                                    keyList.Add(currentTagKey, ll);
                                }
                                else
                                {
                                    ll.Add(currentFileKey);
                                }

                                if (currentFileKey == fileKey)
                                {
                                    buffer.AddRange(BitConverter.GetBytes(currentTagKey));
                                }
                                else
                                {
                                    FileTag2.AddFileTagsLowLevel(connection, fileKey, buffer, (byte)FileTagType.File);
                                    fileKey = currentFileKey;
                                    buffer.Clear();
                                    buffer.AddRange(BitConverter.GetBytes(currentTagKey));
                                }
                            } while (reader.Read());
                        }

                        if (buffer.Count != 0)
                        {
                            FileTag2.AddFileTagsLowLevel(connection, fileKey, buffer, (byte)FileTagType.File);
                        }
                    }

                    foreach (var i in keyList)
                    {
                        i.Value.Sort();
                        FileTag2.AddFileTagsLowLevel(connection, i.Key, i.Value, (byte)FileTagType.Tag);
                    }
                }

                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "DROP TABLE FileTag";
                    command.ExecuteNonQuery();
                }

                trans.Commit();
            }
        }

        private static byte[] GetBinaryFromKeyList(int[] pkList)
        {
            int dataLength = pkList.Length * System.Runtime.InteropServices.Marshal.SizeOf(typeof(Int32));
            var result = new byte[dataLength];
            System.Buffer.BlockCopy(pkList, 0, result, 0, dataLength);
            return result;
        }

        internal static int SetPrimaryKeyList(FileTag2 fileTag2, int[] pkList)
        {
            if (pkList != null)
            {
                fileTag2.KeyList = FileTag2.GetBinaryFromKeyList(pkList);
                return pkList.Length;
            }
            else
            {
                fileTag2.KeyList = null;
                return 0;
            }
        }

        internal static FileTag2 CreateFileTag2(long primaryKey, FileTagType type, int[] pkList)
        {
            var result = new FileTag2();
            result.PrimaryKey = primaryKey;
            result.KeyType = (byte)type;
            if (type == FileTagType.File)
            {
                result.IsFolderTagParsed = false;
            }
            result.KeyNumber = SetPrimaryKeyList(result, pkList);
            return result;
        }

        internal static bool AddPrimaryKeys(ref int[] primaryKeys, int[] addingKeys)
        {
            bool modified = false;
            if (addingKeys != null && addingKeys.Length > 0)
            {
                if (primaryKeys == null || primaryKeys.Length == 0)
                {
                    primaryKeys = addingKeys;
                }
                else
                {
                    var indexAddPairs = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, int>>();
                    int oriLength = primaryKeys.Length;
                    int invalidStartIndex = oriLength;
                    int index, j;
                    for (j = addingKeys.Length - 1; j >= 0; j--)
                    {
                        index = Array.BinarySearch(primaryKeys, 0, invalidStartIndex, addingKeys[j]);
                        if (index < 0)
                        {
                            index = ~index;
                            indexAddPairs.Add(new System.Collections.Generic.KeyValuePair<int, int>(index, addingKeys[j]));
                            invalidStartIndex = index;
                        }
                    }

                    int insertLength = indexAddPairs.Count();
                    if (insertLength == 0)
                    {
                        return modified;
                    }

                    Array.Resize(ref primaryKeys, oriLength + insertLength);
                    invalidStartIndex = oriLength;
                    for (int i = 0; i < insertLength; i++)
                    {
                        var pair = indexAddPairs[i];
                        index = pair.Key;
                        if (index != invalidStartIndex)
                        {
                            Array.Copy(primaryKeys, index, primaryKeys, index + insertLength - i, invalidStartIndex - index);
                        }

                        primaryKeys[index + insertLength - i - 1] = indexAddPairs[i].Value;
                        invalidStartIndex = index;
                    }
                }

                modified = true;
            }

            return modified;
        }

        internal static bool DeletePrimaryKeys(ref int[] primaryKeys, int[] deletingKeys)
        {
            bool modified = false;
            if (primaryKeys == null || primaryKeys.Length == 0)
            {
                return modified;
            }

            if (deletingKeys != null && deletingKeys.Length > 0)
            {
                int searchStartIndex = 0;
                int sortLen = primaryKeys.Length;
                var indexDelGroup = new System.Collections.Generic.List<int>();
                int index, j;
                for (j = 0; j < deletingKeys.Length; j++)
                {
                    index = Array.BinarySearch(primaryKeys, searchStartIndex, sortLen, deletingKeys[j]);
                    if (index < 0)
                    {
                        index = ~index;
                        //out of index; no futher delete key valid
                        if (index == primaryKeys.Length)
                        {
                            break;
                        }

                        searchStartIndex = index;
                        sortLen = primaryKeys.Length - index;
                    }
                    else
                    {
                        indexDelGroup.Add(index);
                        sortLen = primaryKeys.Length - index - 1;
                        searchStartIndex = index + 1;
                    }
                }

                int removedLength = indexDelGroup.Count();
                if (removedLength == 0)
                {
                    return modified;
                }

                modified = true;
                var newPrimaryKeys = new int[primaryKeys.Length - removedLength];
                int itrIndex = 0;

                Array.Copy(primaryKeys, 0, newPrimaryKeys, 0, indexDelGroup[itrIndex]);
                do
                {
                    int currentDelIndex = indexDelGroup[itrIndex];
                    itrIndex++;

                    int nextDelLength = primaryKeys.Length;
                    if (itrIndex < removedLength)
                    {
                        nextDelLength = indexDelGroup[itrIndex];
                    }

                    Array.Copy(primaryKeys, currentDelIndex + 1, newPrimaryKeys, currentDelIndex - itrIndex + 1, nextDelLength - currentDelIndex - 1);
                }
                while (itrIndex < removedLength);

                primaryKeys = newPrimaryKeys;
            }

            return modified;
        }

        private static bool AddHelp(Entities context, int startIndex, int endIndex, int[] primaryKeys, int[] keyList, FileTagType type, System.Collections.Generic.SortedList<int, int[]> changedEntry = null)
        {
            bool modified = false;

            var ft2Query = FileTag2.FileTags2Query.Invoke(context, primaryKeys[startIndex], primaryKeys[endIndex], (byte)type);
            System.Collections.Generic.IEnumerator<FileTag2> ft2Enum = null;
            if (ft2Query != null && ft2Query.Any())
            {
                ft2Enum = ft2Query.GetEnumerator();
                ft2Enum.MoveNext();
            }

            for (int index = startIndex; index <= endIndex;)
            {
                if (ft2Enum == null)
                {
                    if (!modified)
                    {
                        modified = true;
                    }

                    var ft = FileTag2.CreateFileTag2(primaryKeys[index], type, keyList);
                    context.AddToFileTag2(ft);
                    index++;
                }
                else
                {
                    var ft = ft2Enum.Current;

                    if (ft.PrimaryKey == primaryKeys[index])
                    {
                        int[] currentKeyList = FileTag2.GetAllPrimaryKeyFromBinary(ft.KeyList, ft.KeyNumber);
                        if (FileTag2.AddPrimaryKeys(ref currentKeyList, keyList))
                        {
                            if (!modified)
                            {
                                modified = true;
                            }

                            FileTag2.SetPrimaryKeyList(ft, currentKeyList);
                            ft.KeyNumber = currentKeyList.Length;
                            if (changedEntry != null)
                            {
                                changedEntry.Add((int)ft.PrimaryKey, currentKeyList);
                            }
                        }

                        //move next
                        if (!ft2Enum.MoveNext())
                        {
                            ft2Enum = null;
                        }

                        index++;
                    }
                    else if (ft.PrimaryKey < primaryKeys[index])
                    {
                        //move next
                        if (!ft2Enum.MoveNext())
                        {
                            ft2Enum = null;
                        }
                    }
                    else
                    {
                        if (!modified)
                        {
                            modified = true;
                        }

                        var ft1 = FileTag2.CreateFileTag2(primaryKeys[index], type, keyList);
                        context.AddToFileTag2(ft1);
                        index++;
                    }
                }
            }

            return modified;
        }

        private static void ReportTagKeyListChangedAsync(MediaLibrary library, System.Collections.Generic.SortedList<int, int[]> changedEntry)
        {
            if (changedEntry != null && changedEntry.Any())
            {
                library.BeginInvoke(() =>
                    {
                        library.ReportTagkeyListChanged(new TagKeyListChangedEventArgs(changedEntry));
                    });
            }
        }

        private static bool AddKeysHelp(MediaLibrary library, int[] primaryKeys, int[] keyList, FileTagType keyType, System.Collections.Generic.SortedList<int, int[]> changedEntry = null)
        {
            bool modified = false;
            int startIndex = 0;
            for (int index = 0; ;)
            {
                index++;
                if (index >= primaryKeys.Length)
                {
                    if (!FileTag2.AddHelp(library.Entities, startIndex, index - 1, primaryKeys, keyList, keyType, changedEntry))
                    {
                        break;
                    }

                    if (modified)
                    {
                        break;
                    }

                    modified = true;
                    break;
                }

                if (primaryKeys[index] - primaryKeys[index - 1] > 1 || ((index - startIndex) > queryBlockSize))
                {
                    if (FileTag2.AddHelp(library.Entities, startIndex, index - 1, primaryKeys, keyList, keyType, changedEntry))
                    {
                        if (!modified)
                        {
                            modified = true;
                        }
                    }

                    startIndex = index;
                }
            }

            return modified;
        }

        internal static bool AddFileTags(MediaLibrary library, System.Collections.Generic.IEnumerable<File> files, System.Collections.Generic.IEnumerable<Tag> tags)
        {
            var orderedFileQuery = files.OrderBy(f => f.PKFile);
            int[] pkFiles = orderedFileQuery.Select(f => (int)f.PKFile).ToArray();

            int[] pkTags = null;
            if (tags != null && tags.Any())
            {
                var orderedTagQuery = tags.OrderBy(t => t.PKTag);
                pkTags = orderedTagQuery.Select(t => (int)t.PKTag).ToArray();
            }

            return FileTag2.AddFileTags(library, pkFiles, pkTags);
        }

        internal static bool AddFileTags(MediaLibrary library, int[] pkFiles, int[] pkTags)
        {
            bool modified = false;
            if (FileTag2.AddKeysHelp(library, pkFiles, pkTags, FileTagType.File) && !modified)
            {
                modified = true;
            }

            var tagChangedEntry = new System.Collections.Generic.SortedList<int, int[]>();
            if (pkTags != null && pkTags.Length != 0 && FileTag2.AddKeysHelp(library, pkTags, pkFiles, FileTagType.Tag, tagChangedEntry) && !modified)
            {
                modified = true;
            }

            FileTag2.ReportTagKeyListChangedAsync(library, tagChangedEntry);
            return modified;
        }

        internal static void BlockQuery(MediaLibrary library, int[] primaryKeys, int[] keyList, FileTagType keyType, Action<IQueryable<FileTag2>, int[]> action)
        {
            int startIndex = 0;
            for (int index = 0; ;)
            {
                index++;
                if (index >= primaryKeys.Length)
                {
                    var queryResult = FileTag2.FileTags2Query.Invoke(library.Entities, primaryKeys[startIndex], primaryKeys[index - 1], (byte)keyType);
                    action(queryResult, keyList);
                    break;
                }

                if (primaryKeys[index] - primaryKeys[index - 1] > 1 || ((index - startIndex) > queryBlockSize))
                {
                    var queryResult = FileTag2.FileTags2Query.Invoke(library.Entities, primaryKeys[startIndex], primaryKeys[index - 1], (byte)keyType);
                    action(queryResult, keyList);
                    startIndex = index;
                }
            }
        }

        private static bool DeleteKeyList(FileTag2 fileTag, int[] delKeyList, System.Collections.Generic.SortedList<int, int[]> changedList = null)
        {
            bool modified = false;
            int[] keyList = FileTag2.GetAllPrimaryKeyFromBinary(fileTag.KeyList, fileTag.KeyNumber);
            if (FileTag2.DeletePrimaryKeys(ref keyList, delKeyList))
            {
                if (changedList != null)
                {
                    changedList.Add((int)fileTag.PrimaryKey, keyList);
                }

                FileTag2.SetPrimaryKeyList(fileTag, keyList);
                fileTag.KeyNumber = keyList.Length;
                modified = true;
            }
            return modified;
        }

        private class QueryAsyncParameter<T>
        {
            public QueryAsyncParameter()
            {
                this.ResultList = new System.Collections.Generic.List<T>();
            }

            public int[] PrimaryKeys { get; set; }

            public int StartIndex { get; set; }

            public System.Collections.Generic.List<T> ResultList { get; set; }

            public int MaxNumber { get; set; }

            public QueryAdapter2<Entities, int, int, IQueryable<T>> Query { get; set; }

            public Action<MediaLibrary, QueryAsyncParameter<T>> Action { get; set; }

            public int[] KeyList { get; set; }
        }

        private static void QueryAsync<T>(MediaLibrary library, QueryAsyncParameter<T> queryParameter)
        {
            library.BeginAysncInvoke();
            library.BeginInvoke((MediaLibrary mediaLibrary) =>
            {
                try
                {
                    for (int index = queryParameter.StartIndex; ; )
                    {
                        index++;
                        if (index >= queryParameter.PrimaryKeys.Length)
                        {
                            if (queryParameter.Query == null)
                            {
                                break;
                            }

                            var queryResult = queryParameter.Query.Invoke(mediaLibrary.Entities, queryParameter.PrimaryKeys[queryParameter.StartIndex], queryParameter.PrimaryKeys[index - 1]);
                            queryParameter.ResultList.AddRange(queryResult);
                            if (queryParameter.Action != null)
                            {
                                queryParameter.Action(mediaLibrary, queryParameter);
                                queryParameter.ResultList.Clear();
                            }

                            break;
                        }

                        if (queryParameter.PrimaryKeys[index] - queryParameter.PrimaryKeys[index - 1] > 1 || ((index - queryParameter.StartIndex) > FileTag2.queryBlockSize))
                        {
                            var queryResult = queryParameter.Query.Invoke(mediaLibrary.Entities, queryParameter.PrimaryKeys[queryParameter.StartIndex], queryParameter.PrimaryKeys[index - 1]);
                            queryParameter.ResultList.AddRange(queryResult);
                            if (queryParameter.ResultList.Count > queryParameter.MaxNumber)
                            {
                                if (queryParameter.Action != null)
                                {
                                    queryParameter.Action(mediaLibrary, queryParameter);
                                }

                                queryParameter.ResultList.Clear();
                            }

                            queryParameter.StartIndex = index;
                            QueryAsync<T>(mediaLibrary, queryParameter);
                            break;
                        }
                    }
                }
                finally
                {
                    library.EndAysncInvoke();
                }
            });
        }

        private static void TriggerTagWriteBack(MediaLibrary library, int[] keyList)
        {
            if (keyList == null || keyList.Length == 0)
            {
                return;
            }

            var queryParameter = new QueryAsyncParameter<File>
            {
                PrimaryKeys = keyList,
                StartIndex = 0,
                MaxNumber = 200,
                Query = FileTag2.NotWritingFilesQuery,
                Action = TriggerEntry,
            };

            FileTag2.QueryAsync(library, queryParameter);
        }

        private static void TriggerEntry(MediaLibrary library, QueryAsyncParameter<Ellemex.Framework.MediaLibrary.File> parameter)
        {
            foreach (var file in parameter.ResultList)
            {
                file.IsMetadataNeededWriteBack = true;
            }

            if (parameter.ResultList.Any())
            {
                library.Save();
            }
        }

        private static void DeleteEntryKeys(MediaLibrary library, QueryAsyncParameter<Ellemex.Framework.MediaLibrary.FileTag2> parameter)
        {
            System.Collections.Generic.SortedList<int, int[]> changedList = null;
            var firstEntry = parameter.ResultList.FirstOrDefault();
            bool triggerUpdate = false;
            if (firstEntry != null && firstEntry.KeyType == (byte)FileTagType.Tag)
            {
                triggerUpdate = true;
                changedList = new System.Collections.Generic.SortedList<int, int[]>();
            }

            foreach (var ft in parameter.ResultList)
            {
                if (FileTag2.DeleteKeyList(ft, parameter.KeyList, changedList))
                {
                    if (triggerUpdate && ft.KeyNumber == 0)
                    {
                        try
                        {
                            library.Entities.DeleteObject(ft);
                        }
                        catch (InvalidOperationException)
                        {
                        }
                    }
                }
            }

            if (parameter.ResultList.Any())
            {
                library.Save();
                library.SimpleIpc.Broadcast(Ellemex.Framework.SmmContracts.SimpleIpcMessage.DataChanged);
                FileTag2.ReportTagKeyListChangedAsync(library, changedList);
            }
        }

        private static void DeleteEntryRows(MediaLibrary library, QueryAsyncParameter<FileTag2> parameter)
        {
            int[] keyList = null;
            foreach (var ft in parameter.ResultList)
            {
                int[] currentKeyList = FileTag2.GetAllPrimaryKeyFromBinary(ft.KeyList, ft.KeyNumber);
                FileTag2.AddPrimaryKeys(ref keyList, currentKeyList);
                try
                {
                    library.Entities.DeleteObject(ft);
                }
                catch (InvalidOperationException)
                {
                }
            }

            if (parameter.ResultList.Any())
            {
                bool isFileType = parameter.ResultList.First().KeyType == (byte)FileTagType.File;
                if (!isFileType)
                {
                    FileTag2.TriggerTagWriteBack(library, keyList);
                }

                library.Save();
                library.SimpleIpc.Broadcast(Ellemex.Framework.SmmContracts.SimpleIpcMessage.DataChanged);
                if (keyList != null && keyList.Length != 0)
                {
                    int[] mainKeyList = parameter.ResultList.Select(ft2 => (int)ft2.PrimaryKey).ToArray();
                    var queryParameter = new QueryAsyncParameter<FileTag2>
                    {
                        PrimaryKeys = keyList,
                        StartIndex = 0,
                        MaxNumber = 200,
                        Query = (isFileType ? FileTag2.TagsQuery : FileTag2.FilesQuery),
                        Action = FileTag2.DeleteEntryKeys,
                        KeyList = mainKeyList
                    };

                    FileTag2.QueryAsync<FileTag2>(library, queryParameter);
                }
            }
        }

        internal static void DeleteEntry(MediaLibrary library, int[] keys, FileTagType type)
        {
            var queryParameter = new QueryAsyncParameter<FileTag2>
            {
                PrimaryKeys = keys,
                StartIndex = 0,
                MaxNumber = 200,
                Query = (type == FileTagType.File) ? FileTag2.FilesQuery : FileTag2.TagsQuery,
                Action = FileTag2.DeleteEntryRows,
            };

            FileTag2.QueryAsync(library, queryParameter);
        }

        internal static void DeleteEntrySync(MediaLibrary library, long[] keys, FileTagType type)
        {
            keys = keys.OrderBy(key => key).ToArray();
            var ftQuery = from fileTag2 in library.Entities.FileTag2
                               where fileTag2.KeyType == (byte)type && keys.Contains(fileTag2.PrimaryKey)
                               orderby fileTag2.PrimaryKey
                               select fileTag2;

            int[] keyList = null;
            foreach (var ft in ftQuery)
            {
                int[] currentKeyList = FileTag2.GetAllPrimaryKeyFromBinary(ft.KeyList, ft.KeyNumber);
                FileTag2.AddPrimaryKeys(ref keyList, currentKeyList);
                try
                {
                    library.Entities.DeleteObject(ft);
                }
                catch (InvalidOperationException)
                {
                }
            }

            if (keyList != null && keyList.Any())
            {
                long[] longKeyList = keyList.Select(key => (long)key).ToArray();
                var listType = (type == FileTagType.File) ? FileTagType.Tag : FileTagType.File;
                var relativeFtQuery = from fileTag2 in library.Entities.FileTag2
                                      where fileTag2.KeyType == (byte)listType && longKeyList.Contains(fileTag2.PrimaryKey)
                                      orderby fileTag2.PrimaryKey
                                      select fileTag2;
                int[] mainKeyList = keys.Select(k => (int)k).ToArray();
                foreach (var ft in relativeFtQuery)
                {
                    if (FileTag2.DeleteKeyList(ft, mainKeyList))
                    {
                        if (ft.KeyNumber == 0 && ft.KeyType == (byte)FileTagType.Tag)
                        {
                            try
                            {
                                library.Entities.DeleteObject(ft);
                            }
                            catch (InvalidOperationException) 
                            {  
                            }
                        }
                    }
                }
            }

            library.Save();
        }

        internal static void DeleteFiles(MediaLibrary library, System.Collections.Generic.IEnumerable<File> files)
        {
            var orderedFileQuery = files.OrderBy(f => f.PKFile);
            int[] pkFiles = orderedFileQuery.Select(f => (int)f.PKFile).ToArray();
            FileTag2.DeleteEntry(library, pkFiles, FileTagType.File);
        }

        internal static void DeleteTags(MediaLibrary library, System.Collections.Generic.IEnumerable<Tag> tags)
        {
            var orderedTagQuery = tags.OrderBy(t => t.PKTag);
            int[] pkTags = orderedTagQuery.Select(t => (int)t.PKTag).ToArray();
            FileTag2.DeleteEntry(library, pkTags, FileTagType.Tag);
        }

        internal static bool DeleteFileTags(MediaLibrary library, System.Collections.Generic.IEnumerable<File> files, System.Collections.Generic.IEnumerable<Tag> tags)
        {
            var orderedFileQuery = files.OrderBy(f => f.PKFile);
            int[] pkFiles = orderedFileQuery.Select(f => (int)f.PKFile).ToArray();

            var orderedTagQuery = tags.OrderBy(t => t.PKTag);
            int[] pkTags = orderedTagQuery.Select(t => (int)t.PKTag).ToArray();
            return FileTag2.DeleteFileTags(library, pkFiles, pkTags);
        }

        internal static bool DeleteFileTags(MediaLibrary library, int[] pkFiles, int[] pkTags, Action<int> delCallback = null)
        {
            bool isDeleted = false;

            FileTag2.BlockQuery(library, pkFiles, pkTags, FileTagType.File, (ft2List, tagKeyList) =>
            {
                if (ft2List == null || !ft2List.Any())
                {
                    return;
                }

                if (!isDeleted)
                {
                    isDeleted = true;
                }

                foreach (var ft in ft2List)
                {
                    FileTag2.DeleteKeyList(ft, tagKeyList);
                }
            });

            if (pkTags == null || pkTags.Length == 0)
            {
                return isDeleted;
            }

            var changedList = new System.Collections.Generic.SortedList<int, int[]>();
            FileTag2.BlockQuery(library, pkTags, pkFiles, FileTagType.Tag, (ft2List, fileKeyList) =>
            {
                if (ft2List == null || !ft2List.Any())
                {
                    return;
                }

                if (!isDeleted)
                {
                    isDeleted = true;
                }

                foreach (var ft in ft2List)
                {
                    if (FileTag2.DeleteKeyList(ft, fileKeyList, changedList))
                    {
                        if (ft.KeyNumber == 0)
                        {
                            try
                            {
                                library.Entities.DeleteObject(ft);
                                if (delCallback != null)
                                {
                                    delCallback((int)ft.PrimaryKey);
                                }
                            }
                            catch (InvalidOperationException)
                            {
                            }
                        }
                    }
                }
            });

            FileTag2.ReportTagKeyListChangedAsync(library, changedList);
            return isDeleted;
        }

        internal static int[] GetAllTagKeysOfFiles(MediaLibrary library, int[] fileKeys)
        {
            int[] allKeys = null;
            FileTag2.BlockQuery(library, fileKeys, null, FileTagType.File, (fileTags2Query, ignoredList) =>
            {
                foreach (var ft2 in fileTags2Query)
                {
                    FileTag2.AddPrimaryKeys(ref allKeys, FileTag2.GetAllPrimaryKeyFromBinary(ft2.KeyList, ft2.KeyNumber));
                }
            });

            return allKeys;
        }

        public static int[] GetAllPrimaryKeyFromBinary(byte[] keyList, int keyNumber)
        {
            int[] pkArray = null;
            if (keyList != null)
            {
                pkArray = new int[keyNumber];
                int length = keyList.Length;
                Buffer.BlockCopy(keyList, 0, pkArray, 0, length);
            }

            return pkArray;
        }

        public static FileTag2 GetFileTag2(Entities context, long key, FileTagType type)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            return context.FileTag2.FirstOrDefault(ft => ft.PrimaryKey == key && ft.KeyType == (byte)type);
        }

        public static int[] GetAllTagKeysOfFile(Entities context, long fileKey)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            var fileFileTag2 = context.FileTag2.FirstOrDefault(ft => ft.PrimaryKey == fileKey && ft.KeyType == (byte)FileTagType.File);

            if (fileFileTag2 != null)
            {
                return FileTag2.GetAllPrimaryKeyFromBinary(fileFileTag2.KeyList, fileFileTag2.KeyNumber);
            }

            return null;
        }

        public static int[] GetAllFileKeysOfTag(Entities context, long tagKey)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            var tagFileTag2 = context.FileTag2.FirstOrDefault(ft => ft.PrimaryKey == tagKey && ft.KeyType == (byte)FileTagType.Tag);

            if (tagFileTag2 != null)
            {
                return FileTag2.GetAllPrimaryKeyFromBinary(tagFileTag2.KeyList, tagFileTag2.KeyNumber);
            }

            return null;
        }

        public static int GetNumberOfTagsForFile(Entities context, long fileKey)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            return FileTag2.keyNumberQuery.Invoke(context, fileKey, FileTagType.File).FirstOrDefault();
        }

        public static int GetNumberOfFilesForTag(Entities context, long tagKey)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            return FileTag2.keyNumberQuery.Invoke(context, tagKey, FileTagType.Tag).FirstOrDefault();
        }

        public static int GetTotalOccurrence(Entities context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            // With no tag rows the sum is NULL, which counts as 0.
            return context.FileTag2.Where(ft => ft.KeyType == (byte)FileTagType.Tag).Sum(ft => (int?)ft.KeyNumber) ?? 0;
        }
        #endregion

        public static int[] GetAllTagKeysOfFiles(MediaLibrary library, System.Collections.Generic.IEnumerable<long> fileKeyList)
        {
            if (library == null)
            {
                throw new ArgumentNullException("library");
            }

            if (fileKeyList == null || !fileKeyList.Any())
            {
                throw new ArgumentException("files list is null or empty");
            }

            var hashSet = new System.Collections.Generic.HashSet<int>(fileKeyList.Select(key => (int)key));
            int[] sortKeys = hashSet.OrderBy(key => key).ToArray();
            return FileTag2.GetAllTagKeysOfFiles(library, sortKeys);
        }
        public static FileTag2 CreateFileTag2(long pKFileTag, long primaryKey, byte keyType)
        {
            FileTag2 fileTag2 = new FileTag2();
            fileTag2.PKFileTag = pKFileTag;
            fileTag2.PrimaryKey = primaryKey;
            fileTag2.KeyType = keyType;
            return fileTag2;
        }

        private static QueryAdapter3<Entities, int, int, byte, IQueryable<FileTag2>>
            CreateFileTags2Query()
        {
            var entitiesContextExp = System.Linq.Expressions.Expression.Parameter(typeof(Entities), "entities");
            var startKeyExp = System.Linq.Expressions.Expression.Parameter(typeof(int), "startKey");
            var endKeyExp = System.Linq.Expressions.Expression.Parameter(typeof(int), "endKey");
            var typeExp = System.Linq.Expressions.Expression.Parameter(typeof(byte), "keyType");
            var filterFileTag2Exp = System.Linq.Expressions.Expression.Parameter(typeof(FileTag2), "fileTag2");
            var orderFileTag2Exp = System.Linq.Expressions.Expression.Parameter(typeof(FileTag2), "fileTag2");
            var orderbyMethodInfo = typeof(System.Linq.Queryable).GetMethods().Single(m1 => m1.Name ==
                "OrderBy" &&
                m1.IsGenericMethodDefinition == true &&
                 m1.IsStatic == true &&
                  m1.GetGenericArguments().Length == 2 &&
                  m1.GetParameters().Length == 2 &&
                   m1.ReturnType == typeof(IOrderedQueryable<>).MakeGenericType(m1.GetGenericArguments()[0])
                    && m1.GetParameters().Select(p1 => p1.ParameterType).SequenceEqual(new Type[]
                    {
                        typeof(IQueryable<>).MakeGenericType(m1.GetGenericArguments()[0]),
                        typeof(System.Linq.Expressions.Expression<>)
                        .MakeGenericType(typeof(Func<,>).MakeGenericType(m1.GetGenericArguments()[0],
                        m1.GetGenericArguments()[1]))
                    }));

            var queryable = orderbyMethodInfo.MakeGenericMethod(typeof(FileTag2), typeof(long));

            var whereMethodInfo = typeof(System.Linq.Queryable).GetMethods().Single(m1 =>
                    m1.Name == "Where" &&
                m1.IsGenericMethodDefinition == true &&
                 m1.IsStatic == true &&
                  m1.GetGenericArguments().Length == 1 &&
                  m1.GetParameters().Length == 2 &&
                   m1.ReturnType == typeof(IQueryable<>).MakeGenericType(m1.GetGenericArguments()[0])
                    && m1.GetParameters().Select(p1 => p1.ParameterType).SequenceEqual(new Type[]
                    {
                        typeof(IQueryable<>).MakeGenericType(m1.GetGenericArguments()[0]),
                        typeof(System.Linq.Expressions.Expression<>)
                        .MakeGenericType(typeof(Func<,>).MakeGenericType(m1.GetGenericArguments()[0],
                       typeof(bool)))
                    }));
            var fileTagQueryable = whereMethodInfo.MakeGenericMethod(typeof(FileTag2));

            var whereFileTagBody = System.Linq.Expressions.Expression.Call
                (
                    null,
                    fileTagQueryable,
                    new System.Linq.Expressions.Expression[]
                    {
                                System.Linq.Expressions.Expression.Property(entitiesContextExp, typeof(Entities).GetMethod("get_FileTag2")),
                                System.Linq.Expressions.Expression.Quote
                                (
                                        System.Linq.Expressions.Expression.Lambda<Func<FileTag2, bool>>
                                        (
                                                System.Linq.Expressions.Expression.AndAlso
                                                (
                                                        System.Linq.Expressions.Expression.AndAlso
                                                        (
                                                                System.Linq.Expressions.Expression.GreaterThanOrEqual
                                                                (
                                                                            System.Linq.Expressions.Expression.Property(filterFileTag2Exp, typeof(FileTag2).GetMethod("get_PrimaryKey")),
                                                                            System.Linq.Expressions.Expression.Convert(startKeyExp, typeof(long))
                                                                ),
                                                               System.Linq.Expressions.Expression.LessThanOrEqual
                                                               (
                                                                            System.Linq.Expressions.Expression.Property(filterFileTag2Exp, typeof(FileTag2).GetMethod("get_PrimaryKey")),
                                                                            System.Linq.Expressions.Expression.Convert(endKeyExp, typeof(long))
                                                                )
                                                         ),
                                                         System.Linq.Expressions.Expression.Equal
                                                         (
                                                                 System.Linq.Expressions.Expression.Convert(System.Linq.Expressions.Expression.Property(filterFileTag2Exp, typeof(FileTag2).GetMethod("get_KeyType")), typeof(int)),
                                                                System.Linq.Expressions.Expression.Convert(typeExp, typeof(int))
                                                        )
                                                     ),
                                        new System.Linq.Expressions.ParameterExpression[]
                                         {
                                             filterFileTag2Exp
                                         }
                                    )
                            )
                    }
                );

            var queryExp = System.Linq.Expressions.Expression.Lambda<Func<Entities, int, int, byte, IQueryable<FileTag2>>>
                             (
                                System.Linq.Expressions.Expression.Call
                                (
                                    null,
                                    queryable,
                                    new System.Linq.Expressions.Expression[]
                                    {
                                       whereFileTagBody,
                                       System.Linq.Expressions.Expression.Quote
                                       (
                                                System.Linq.Expressions.Expression.Lambda<Func<FileTag2, long>>
                                                (
                                                    System.Linq.Expressions.Expression.Property(orderFileTag2Exp, typeof(FileTag2).GetMethod("get_PrimaryKey")),
                                                    new System.Linq.Expressions.ParameterExpression[]
                                                    {
                                                        orderFileTag2Exp
                                                    }
                                                )
                                        )
                                    }
                                ),
                                new System.Linq.Expressions.ParameterExpression[]{entitiesContextExp, startKeyExp, endKeyExp, typeExp}
                            );

            return new QueryAdapter3<Entities, int, int, byte, IQueryable<FileTag2>>(queryExp);
        }

        private static QueryAdapter2<Entities, int, int, IQueryable<FileTag2>> CreateFileTagsByKeyQuery(FileTagType keyType)
        {
            var entitiesContextExp = System.Linq.Expressions.Expression.Parameter(typeof(Entities), "entities");
            var startKeyExp = System.Linq.Expressions.Expression.Parameter(typeof(int), "startKey");
            var endKeyExp = System.Linq.Expressions.Expression.Parameter(typeof(int), "endKey");
            var filterFileTag2Exp = System.Linq.Expressions.Expression.Parameter(typeof(FileTag2), "fileTag2");
            var orderFileTag2Exp = System.Linq.Expressions.Expression.Parameter(typeof(FileTag2), "fileTag2");
            var orderbyMethodInfo = typeof(System.Linq.Queryable).GetMethods().Single(m1 => m1.Name ==
                "OrderBy" &&
                m1.IsGenericMethodDefinition == true &&
                 m1.IsStatic == true &&
                  m1.GetGenericArguments().Length == 2 &&
                  m1.GetParameters().Length == 2 &&
                   m1.ReturnType == typeof(IOrderedQueryable<>).MakeGenericType(m1.GetGenericArguments()[0])
                    && m1.GetParameters().Select(p1 => p1.ParameterType).SequenceEqual(new Type[]
                    {
                        typeof(IQueryable<>).MakeGenericType(m1.GetGenericArguments()[0]),
                        typeof(System.Linq.Expressions.Expression<>)
                        .MakeGenericType(typeof(Func<,>).MakeGenericType(m1.GetGenericArguments()[0],
                        m1.GetGenericArguments()[1]))
                    }));

            var queryable = orderbyMethodInfo.MakeGenericMethod(typeof(FileTag2), typeof(long));

            var whereMethodInfo = typeof(System.Linq.Queryable).GetMethods().Single(m1 =>
                    m1.Name == "Where" &&
                m1.IsGenericMethodDefinition == true &&
                 m1.IsStatic == true &&
                  m1.GetGenericArguments().Length == 1 &&
                  m1.GetParameters().Length == 2 &&
                   m1.ReturnType == typeof(IQueryable<>).MakeGenericType(m1.GetGenericArguments()[0])
                    && m1.GetParameters().Select(p1 => p1.ParameterType).SequenceEqual(new Type[]
                    {
                        typeof(IQueryable<>).MakeGenericType(m1.GetGenericArguments()[0]),
                        typeof(System.Linq.Expressions.Expression<>)
                        .MakeGenericType(typeof(Func<,>).MakeGenericType(m1.GetGenericArguments()[0],
                       typeof(bool)))
                    }));

            var fileTagQueryable = whereMethodInfo.MakeGenericMethod(typeof(FileTag2));

            var whereFileTagBody = System.Linq.Expressions.Expression.Call
                (
                    null,
                    fileTagQueryable,
                    new System.Linq.Expressions.Expression[]
                    {
                                System.Linq.Expressions.Expression.Property(entitiesContextExp, typeof(Entities).GetMethod("get_FileTag2")),
                                System.Linq.Expressions.Expression.Quote
                                (
                                        System.Linq.Expressions.Expression.Lambda<Func<FileTag2, bool>>
                                        (
                                                System.Linq.Expressions.Expression.AndAlso
                                                (
                                                        System.Linq.Expressions.Expression.AndAlso
                                                        (
                                                                System.Linq.Expressions.Expression.GreaterThanOrEqual
                                                                (
                                                                            System.Linq.Expressions.Expression.Property(filterFileTag2Exp, typeof(FileTag2).GetMethod("get_PrimaryKey")),
                                                                            System.Linq.Expressions.Expression.Convert(startKeyExp, typeof(long))
                                                                ),
                                                               System.Linq.Expressions.Expression.LessThanOrEqual
                                                               (
                                                                            System.Linq.Expressions.Expression.Property(filterFileTag2Exp, typeof(FileTag2).GetMethod("get_PrimaryKey")),
                                                                            System.Linq.Expressions.Expression.Convert(endKeyExp, typeof(long))
                                                                )
                                                         ),
                                                         System.Linq.Expressions.Expression.Equal
                                                         (
                                                                 System.Linq.Expressions.Expression.Convert(System.Linq.Expressions.Expression.Property(filterFileTag2Exp, typeof(FileTag2).GetMethod("get_KeyType")), typeof(int)),
                                                                System.Linq.Expressions.Expression.Constant((int)keyType)
                                                        )
                                                     ),
                                        new System.Linq.Expressions.ParameterExpression[]
                                         {
                                             filterFileTag2Exp
                                         }
                                    )
                            )
                    }
                );

            var queryExp = System.Linq.Expressions.Expression.Lambda<Func<Entities, int, int, IQueryable<FileTag2>>>
                            (
                               System.Linq.Expressions.Expression.Call
                               (
                                   null,
                                   queryable,
                                   new System.Linq.Expressions.Expression[]
                                    {
                                       whereFileTagBody,
                                       System.Linq.Expressions.Expression.Quote
                                       (
                                                System.Linq.Expressions.Expression.Lambda<Func<FileTag2, long>>
                                                (
                                                    System.Linq.Expressions.Expression.Property(orderFileTag2Exp, typeof(FileTag2).GetMethod("get_PrimaryKey")),
                                                    new System.Linq.Expressions.ParameterExpression[]
                                                    {
                                                        orderFileTag2Exp
                                                    }
                                                )
                                        )
                                    }
                               ),
                               new System.Linq.Expressions.ParameterExpression[]{entitiesContextExp, startKeyExp, endKeyExp}
                           );

            return new QueryAdapter2<Entities, int, int, IQueryable<FileTag2>>(queryExp);
        }

        private static QueryAdapter2<Entities, int, int, System.Linq.IQueryable<File>>
            CreateNotWritingFilesQuery()
        {
            var entitiesContextExp = System.Linq.Expressions.Expression.Parameter(typeof(Entities), "entities");
            var startKeyExp = System.Linq.Expressions.Expression.Parameter(typeof(int), "startKey");
            var endKeyExp = System.Linq.Expressions.Expression.Parameter(typeof(int), "endKey");
            var fileExp = System.Linq.Expressions.Expression.Parameter(typeof(File), "file");

            var whereMethodInfo = typeof(System.Linq.Queryable).GetMethods().Single(m1 =>
                    m1.Name == "Where" &&
                m1.IsGenericMethodDefinition == true &&
                 m1.IsStatic == true &&
                  m1.GetGenericArguments().Length == 1 &&
                  m1.GetParameters().Length == 2 &&
                   m1.ReturnType == typeof(IQueryable<>).MakeGenericType(m1.GetGenericArguments()[0])
                    && m1.GetParameters().Select(p1 => p1.ParameterType).SequenceEqual(new Type[]
                    {
                        typeof(IQueryable<>).MakeGenericType(m1.GetGenericArguments()[0]),
                        typeof(System.Linq.Expressions.Expression<>)
                        .MakeGenericType(typeof(Func<,>).MakeGenericType(m1.GetGenericArguments()[0],
                       typeof(bool)))
                    }));
            var fileQueryable = whereMethodInfo.MakeGenericMethod(typeof(File));

            //file => file.PKFile >= startKey && file.PKFile <= endKey && ((file.StateInternal & 6) == 0)

            var whereMetaWriterBody = System.Linq.Expressions.Expression.Call
                (
                    null,
                    fileQueryable,
                    new System.Linq.Expressions.Expression[]
                    {
                                System.Linq.Expressions.Expression.Property(entitiesContextExp, typeof(Entities).GetMethod("get_File")),
                                System.Linq.Expressions.Expression.Quote
                                (
                                        System.Linq.Expressions.Expression.Lambda<Func<File, bool>>
                                        (
                                                System.Linq.Expressions.Expression.AndAlso
                                                (
                                                        System.Linq.Expressions.Expression.AndAlso
                                                        (
                                                                System.Linq.Expressions.Expression.GreaterThanOrEqual
                                                                (
                                                                            System.Linq.Expressions.Expression.Property(fileExp, typeof(File).GetMethod("get_PKFile")),
                                                                            System.Linq.Expressions.Expression.Convert(startKeyExp, typeof(long))
                                                                ),
                                                               System.Linq.Expressions.Expression.LessThanOrEqual
                                                               (
                                                                            System.Linq.Expressions.Expression.Property(fileExp, typeof(File).GetMethod("get_PKFile")),
                                                                            System.Linq.Expressions.Expression.Convert(endKeyExp, typeof(long))
                                                                )
                                                         ),
                                                         System.Linq.Expressions.Expression.Equal
                                                         (
                                                                System.Linq.Expressions.Expression.And(System.Linq.Expressions.Expression.Property(fileExp, typeof(File).GetMethod("get_StateInternal")), System.Linq.Expressions.Expression.Convert(System.Linq.Expressions.Expression.Constant(6), typeof(int?))),
                                                                System.Linq.Expressions.Expression.Convert(System.Linq.Expressions.Expression.Constant(0), typeof(int?))
                                                        )
                                                     ),
                                        new System.Linq.Expressions.ParameterExpression[] { fileExp }
                                    )
                            )
                    }
                );

            var queryExp = System.Linq.Expressions.Expression.Lambda<Func<Entities, int, int, IQueryable<File>>>
                             (
                                whereMetaWriterBody,
                                new System.Linq.Expressions.ParameterExpression[]{entitiesContextExp, startKeyExp, endKeyExp}
                            );

            return new QueryAdapter2<Entities, int, int, IQueryable<File>>(queryExp);
        }

        private static QueryAdapter2<Entities, long, FileTagType, IQueryable<int>>
            CreateKeyNumberQuery()
        {
            var entitiesContextExp = System.Linq.Expressions.Expression.Parameter(typeof(Entities), "entities");
            var keyExp = System.Linq.Expressions.Expression.Parameter(typeof(long), "key");
            var keyTypeExp = System.Linq.Expressions.Expression.Parameter(typeof(FileTagType), "keyType");
            var filterFileTag2Exp = System.Linq.Expressions.Expression.Parameter(typeof(FileTag2), "fileTag2");
            var selectFileTag2Exp = System.Linq.Expressions.Expression.Parameter(typeof(FileTag2), "fileTag2");

            var selectMethodInfo = typeof(System.Linq.Queryable).GetMethods().Single(m1 => m1.Name ==
                "Select" &&
                m1.IsGenericMethodDefinition == true &&
                 m1.IsStatic == true &&
                  m1.GetGenericArguments().Length == 2 &&
                  m1.GetParameters().Length == 2 &&
                   m1.ReturnType == typeof(IQueryable<>).MakeGenericType(m1.GetGenericArguments()[1])
                    && m1.GetParameters().Select(p1 => p1.ParameterType).SequenceEqual(new Type[]
                    {
                        typeof(IQueryable<>).MakeGenericType(m1.GetGenericArguments()[0]),
                        typeof(System.Linq.Expressions.Expression<>)
                        .MakeGenericType(typeof(Func<,>).MakeGenericType(m1.GetGenericArguments()[0],
                        m1.GetGenericArguments()[1]))
                    }));

            var queryable = selectMethodInfo.MakeGenericMethod(typeof(FileTag2), typeof(int));

            var whereMethodInfo = typeof(System.Linq.Queryable).GetMethods().Single(m1 =>
                    m1.Name == "Where" &&
                m1.IsGenericMethodDefinition == true &&
                 m1.IsStatic == true &&
                  m1.GetGenericArguments().Length == 1 &&
                  m1.GetParameters().Length == 2 &&
                   m1.ReturnType == typeof(IQueryable<>).MakeGenericType(m1.GetGenericArguments()[0])
                    && m1.GetParameters().Select(p1 => p1.ParameterType).SequenceEqual(new Type[]
                    {
                        typeof(IQueryable<>).MakeGenericType(m1.GetGenericArguments()[0]),
                        typeof(System.Linq.Expressions.Expression<>)
                        .MakeGenericType(typeof(Func<,>).MakeGenericType(m1.GetGenericArguments()[0],
                       typeof(bool)))
                    }));
            var fileTagQueryable = whereMethodInfo.MakeGenericMethod(typeof(FileTag2));

            var whereFileTagBody = System.Linq.Expressions.Expression.Call
                (
                    null,
                    fileTagQueryable,
                    new System.Linq.Expressions.Expression[]
                    {
                                System.Linq.Expressions.Expression.Property(entitiesContextExp, typeof(Entities).GetMethod("get_FileTag2")),
                                System.Linq.Expressions.Expression.Quote
                                (
                                        System.Linq.Expressions.Expression.Lambda<Func<FileTag2, bool>>
                                        (
                                                System.Linq.Expressions.Expression.AndAlso
                                                (
                                                         System.Linq.Expressions.Expression.Equal
                                                         (
                                                                 System.Linq.Expressions.Expression.Convert(System.Linq.Expressions.Expression.Property(filterFileTag2Exp, typeof(FileTag2).GetMethod("get_KeyType")), typeof(int)),
                                                                System.Linq.Expressions.Expression.Convert( System.Linq.Expressions.Expression.Convert(keyTypeExp, typeof(byte)), typeof(int))
                                                        ),
                                                               System.Linq.Expressions.Expression.Equal
                                                               (
                                                                            System.Linq.Expressions.Expression.Property(filterFileTag2Exp, typeof(FileTag2).GetMethod("get_PrimaryKey")),
                                                                            keyExp
                                                                )
                                                     ),
                                        new System.Linq.Expressions.ParameterExpression[]
                                         {
                                             filterFileTag2Exp
                                         }
                                    )
                            )
                    }
                );

            var queryExp = System.Linq.Expressions.Expression.Lambda<Func<Entities, long, FileTagType, IQueryable<int>>>
                             (
                                System.Linq.Expressions.Expression.Call
                                (
                                    null,
                                    queryable,
                                    new System.Linq.Expressions.Expression[]
                                    {
                                       whereFileTagBody,
                                       System.Linq.Expressions.Expression.Quote
                                       (
                                                System.Linq.Expressions.Expression.Lambda<Func<FileTag2, int>>
                                                (
                                                    System.Linq.Expressions.Expression.Property(selectFileTag2Exp, typeof(FileTag2).GetMethod("get_KeyNumber")),
                                                    new System.Linq.Expressions.ParameterExpression[]
                                                    {
                                                        selectFileTag2Exp
                                                    }
                                                )
                                        )
                                    }
                                ),
                                new System.Linq.Expressions.ParameterExpression[]{entitiesContextExp, keyExp, keyTypeExp}
                            );

            return new QueryAdapter2<Entities, long, FileTagType, IQueryable<int>>(queryExp);
        }

        static FileTag2()
        {
            FileTag2.FilesQuery = FileTag2.CreateFileTagsByKeyQuery(FileTagType.File);
            FileTag2.TagsQuery = FileTag2.CreateFileTagsByKeyQuery(FileTagType.Tag);
            FileTag2.NotWritingFilesQuery = FileTag2.CreateNotWritingFilesQuery();
            FileTag2.FileTags2Query = FileTag2.CreateFileTags2Query();
            FileTag2.keyNumberQuery = FileTag2.CreateKeyNumberQuery();
        }
    }
}
