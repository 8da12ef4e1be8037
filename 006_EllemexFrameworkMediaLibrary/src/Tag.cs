using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Data.Objects;
using Ellemex.Framework.SmmContracts;
using Ellemex.Framework.SmmBasics;
using System.Data;
using System.Windows.Threading;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;

namespace Ellemex.Framework.MediaLibrary
{
    /// <summary>
    /// Contains the tags
    /// </summary>
    [Serializable()]
    [EdmEntityTypeAttribute(NamespaceName = "Model", Name = "Tag")]
    [DataContractAttribute(IsReference = true)]
    public partial class Tag : EntityBase
    {
        /// <summary>
        /// Upper bound on how many keys go into one range query when files or tags are fetched by
        /// key lists.
        /// </summary>
        const int queryBlockSize = 1000;

        #region Static query adapters

        static QueryAdapter1<Entities, TagTypeValue, IQueryable<Tag>> tagTypeQuery = new QueryAdapter1<Entities, TagTypeValue, IQueryable<Tag>>(
            (Entities entities, TagTypeValue tagType) => from tag in entities.Tag
                                                         where tag.TagType == (int)tagType
                                                         select tag);

        static QueryAdapter2<Entities, int, int, IQueryable<File>> FilesQuery = new QueryAdapter2<Entities, int, int, IQueryable<File>>(
          (Entities entities, int startKey, int endKey) => from file in entities.File
                                                           where file.PKFile >= startKey && file.PKFile <= endKey
                                                           select file);

        static QueryAdapter2<Entities, int, int, IQueryable<Tag>> TagsQuery = new QueryAdapter2<Entities, int, int, IQueryable<Tag>>(
         (Entities entities, int startKey, int endKey) => from tag in entities.Tag
                                                          where tag.PKTag >= startKey && tag.PKTag <= endKey
                                                          select tag);

        static QueryAdapter1<Entities, long, Tag> tagOfKeyQuery = new QueryAdapter1<Entities, long, Tag>(
            (Entities entities, long key) => entities.Tag.Where(item => item.PKTag == key).FirstOrDefault());

        static QueryAdapter1<Entities, string, Tag> tagOfNameQuery = new QueryAdapter1<Entities, string, Tag>(
            (Entities entities, string name) => entities.Tag.Where(item => item.TagName == name).FirstOrDefault());

        #endregion Static query adapters

        internal static Ellemex.Framework.SmmContracts.IPropertyKey tagPropertyKey = Ellemex.Framework.SmmBasics.PropertyKeyFactory.Create(PredefinedPropertyKey.pkStudioSmartTags);

        /// <summary>
        /// Adds the specified tags to the MediaLibrary.
        /// If the tag with given name already exists, the existing tag will be returned.
        /// </summary>
        /// <remarks>
        /// Invalid names of tags which are not folder tags are skipped.
        /// </remarks>
        /// <param name="mediaLibrary">The MediaLibrary where the tags should be added</param>
        /// <param name="tagNames">The tag names which should added.</param>
        /// <exception cref="System.ArgumentException">If the tagNames list is null</exception>
        /// <exception cref="System.ArgumentNullException">If mediaLibrary is null</exception>
        /// <returns>Returns the existing tag or the new tag.</returns>
        public static IEnumerable<Tag> AddTagsToMediaLibrary(MediaLibrary mediaLibrary, IEnumerable<string> tagNames, TagTypeValue tagType)
        {
            if (mediaLibrary == null)
                throw new ArgumentNullException("mediaLibrary");
            if (tagNames == null || tagNames.Any() == false)
                throw new ArgumentException("tagNames list is null or empty");

            var tags = new List<Tag>();

            if (tagType != TagTypeValue.FolderTag)
            {
                // The filter is deferred, so every later enumeration of tagNames applies
                // IsTagNameValid again.
                tagNames = tagNames.Where(tName => IsTagNameValid(tName));
            }

            if (tagNames.Any() == false)
            {
                return tags;
            }

            mediaLibrary.VerifyAccess();
            // Only tags of the same type are compared, so a name that exists under another type
            // gets a new tag.
            var existingTags = new List<Tag>(tagTypeQuery.Invoke( mediaLibrary.Entities,  tagType));
            // Sort the existing tags for the binary search.

            existingTags.Sort(TagComparer.Instance);

            bool dbChanged = false;

            foreach (string name in tagNames)
            {
                // No need to set TagOccurance

                var newTag = CreateTag(name, tagType);

                // Prefer the existing tag instead of the new tag.
                int existingIndex = existingTags.BinarySearch(newTag, TagComparer.Instance);
                // A match in the sorted list means the stored tag is reused and the new instance
                // is dropped without being added.
                if (existingIndex >= 0)
                {
                    tags.Add(existingTags[existingIndex]);
                }
                else
                {
                    if (!dbChanged)
                    {
                        dbChanged = true;
                    }

                    // not indexed, we add the tag here.
                    mediaLibrary.Entities.Tag.AddObject(newTag);
                    tags.Add(newTag);
                }
            }

            if (dbChanged)
            {
                // Saving here gives newly added tags their keys before the list is ordered by
                // PKTag below.
                mediaLibrary.Save();
            }

            // Ordering by key gives callers, such as UpdateOneFileTag, a sorted key list.
            tags = tags.OrderBy(tag => tag.PKTag).ToList();

            return tags;
        }

        /// <summary>
        /// Adds the specified tags to the specified file.
        /// No duplicated instances are added.
        /// </summary>
        /// <param name="mediaLibrary">The library where the tags and files must live in.</param>
        /// <param name="file">The file where the tags should be added</param>
        /// <param name="existingTags">The pre-created tags where the tags should add. If this value is null, the method will check if each tag exists by itself.</param>
        public static void AddTagsToFile(MediaLibrary mediaLibrary, File file, IEnumerable<Tag> existingTags)
        {
            // Parameter Checking
            if (mediaLibrary == null)
                throw new ArgumentNullException("mediaLibrary");
            if (file == null)
                throw new ArgumentNullException("file");

            mediaLibrary.VerifyAccess();

            if (FileTag2.AddFileTags(mediaLibrary, new File[] { file }, existingTags))
            {
                mediaLibrary.Save();
                mediaLibrary.SimpleIpc.Broadcast((SimpleIpcMessage)MediaLibraryConnectionService.MessageTagChanged);
            }
        }

        /// <summary>
        /// Adds the specified tags to the specified files.
        /// </summary>
        /// <param name="mediaLibrary">The library where the tags and file must live in.</param>
        /// <param name="files">The files where the tags should be added</param>
        /// <param name="tagNames">The tags which should add. The values of the list may not be duplicated. Each of the tagNames must be ignorecase unique.</param>
        /// <param name="tagType">The specified type of the tags.</param>
        public static void AddTagsToFiles(MediaLibrary mediaLibrary, IEnumerable<File> files, IEnumerable<string> tagNames, TagTypeValue tagType)
        {
            // Parameter Checking
            if (mediaLibrary == null)
                throw new ArgumentNullException("mediaLibrary");
            if (files == null || files.Any() == false)
                throw new ArgumentException("files list is null or empty");

            mediaLibrary.VerifyAccess();
            // Distinct compares exactly; names that differ only in case are still treated as
            // different.
            if (tagNames != null)
                tagNames = tagNames.Distinct(); // here we assume that tagnames are checked on platform and service side already that they are unique.

            IEnumerable<Tag> existingTags = null;
            // With no tag names, existingTags stays null, and AddFileTags is then called with
            // null.
            if (tagNames != null && tagNames.Any())
            {
                existingTags = AddTagsToMediaLibrary(mediaLibrary, tagNames, tagType);
            }
            bool dataChanged = FileTag2.AddFileTags(mediaLibrary, files, existingTags);

            if (dataChanged)
            {
                mediaLibrary.Save();
                mediaLibrary.SimpleIpc.Broadcast((SimpleIpcMessage)MediaLibraryConnectionService.MessageTagChanged);
            }
        }

        /// <summary>
        /// Deletes the specified tags from the specified files.
        /// </summary>
        /// <param name="mediaLibrary">The library where the tags and files live in.</param>
        /// <param name="files">The files from which the tags should be removed</param>
        /// <param name="tags">The tags which should be removed. The values of the list may not be duplicated. Each of the tagNames must be ignorecase unique.</param>
        public static void DeleteTagsFromFiles(MediaLibrary mediaLibrary, IEnumerable<File> files, IEnumerable<Tag> tags)
        {
            // Parameter Checking
            if (mediaLibrary == null)
                throw new ArgumentNullException("mediaLibrary");
            if (files == null || files.Any() == false)
                throw new ArgumentException("files list is null or empty");
            if (tags == null || tags.Any() == false)
                throw new ArgumentException("tags list is null or empty");
            mediaLibrary.VerifyAccess();

            bool dataChanged = FileTag2.DeleteFileTags(mediaLibrary, files, tags);
            if (dataChanged)
            {
                mediaLibrary.Save();
                mediaLibrary.SimpleIpc.Broadcast((SimpleIpcMessage)MediaLibraryConnectionService.MessageTagChanged);
            }
        }

        /// <summary>
        /// Deletes the specified tags.
        /// </summary>
        /// <param name="mediaLibrary"></param>
        /// <param name="tags"></param>
        public static void DeleteTags(MediaLibrary mediaLibrary, IEnumerable<Tag> tags)
        {
            // Parameter Checking
            if (mediaLibrary == null)
                throw new ArgumentNullException("mediaLibrary");
            if (tags == null || tags.Any() == false)
                throw new ArgumentException("tags list is null or empty");

            // Now simply deletes the objects from the context.
            // Actually we cannot call internals of media library, the deletion is okay.
            // However, the collection in each file will only refresh later. We must know
            // if there are changes of db and save these changes.
            foreach (var tag in tags)
            {
                try
                {
                    // A tag that cannot be deleted from the context is skipped; the other tags are
                    // still deleted.
                    mediaLibrary.Entities.DeleteObject(tag);
                }
                catch (InvalidOperationException)
                {
                    // ObjectContext.DeleteObject throws this exception
                }
            }

            // This is true whenever the checks above pass, so Save and the broadcast always run,
            // even if every delete was skipped.
            if (tags.Any())
            {
                // Files that hold these tags only see the change once their collections are
                // refreshed.
                mediaLibrary.Entities.Save();
                mediaLibrary.SimpleIpc.Broadcast((SimpleIpcMessage)MediaLibraryConnectionService.MessageTagChanged);
            }
        }

        /// <summary>
        /// Gets all tags in the MediaLibrary which are assigned to files.
        /// The occurrence of each tag is set from the number of its file keys.
        /// </summary>
        /// <param name="mediaLibrary"></param>
        /// <returns>TagCollection</returns>
        public static IEnumerable<Tag> GetAllTags(MediaLibrary mediaLibrary)
        {
            if (mediaLibrary == null)
                throw new ArgumentNullException("mediaLibrary");

            // Inner join: tags with no FileTag2 row of type Tag (their key list of files) are not
            // returned.
            var query = from tag in mediaLibrary.Entities.Tag
                        from fileTag2 in mediaLibrary.Entities.FileTag2
                        where tag.PKTag == fileTag2.PrimaryKey && (int)fileTag2.KeyType == (int)FileTagType.Tag
                        select new
                        {
                            tag,
                            fileTag2.KeyNumber
                        };

            // Results are yielded lazily; the query runs and TagOccurrence is set only while the
            // caller enumerates.
            foreach (var item in query)
            {
                // KeyNumber of the tag's row is used as the number of files that carry it.
                item.tag.TagOccurrence = item.KeyNumber;

                yield return item.tag;
            }
        }

        /// <summary>
        /// Corrects one tag name. Surrounding spaces and invalid characters are removed.
        /// </summary>
        /// <param name="tagName"></param>
        /// <returns></returns>
        public static string CorrectTagName(string tagName)
        {
            if (tagName == null)
            {
                throw new ArgumentNullException("tagName");
            }
            // Trimming happens before invalid characters are removed. Spaces that become leading
            // or trailing after a removal stay, so the result can still fail IsTagNameValid.
            tagName = tagName.Trim();

            StringBuilder builder = new StringBuilder(tagName);

            int count = 0;
            // count only advances when the character is kept, because Remove moves the next
            // character into the same index.
            while (count < builder.Length)
            {
                if (!IsCharValid(builder[count]))
                {
                    builder.Remove(count, 1);
                }
                else
                {
                    ++count;
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Creates a new Tag.
        /// </summary>
        /// <param name="tagName">The name of the Tag.</param>
        /// <param name="tagType">The type of the Tag.</param>
        /// <returns>The created Tag.</returns>
        /// <exception cref="System.ArgumentException">If an invalid tag object is created</exception>
        public static Tag CreateTag(string tagName, TagTypeValue tagType)
        {
            // Checks the validity if the tag not considered as folder
            if (tagType != TagTypeValue.FolderTag)
            {
                // Folder tags skip the name check, so any string, including null or empty, is
                // accepted for them.
                if (IsTagNameValid(tagName) == false)
                {
                    throw new ArgumentException("Invalid tag name");
                }
            }

            Tag tag = new Tag()
            {
                TagName = tagName,
                TagType = (int)tagType,
            };

            return tag;
        }

        /// <summary>
        /// Gets all the files in the media library that have this tag.
        /// Fetches the files in blocks of keys.
        /// </summary>
        /// <param name="mediaLibrary">The media library instance.</param>
        /// <param name="tagKey">The key of tag.</param>
        /// <returns>The files which have the tag.</returns>
        public static IEnumerable<File> GetFilesWithTag(MediaLibrary mediaLibrary, long tagKey)
        {
            // Parameter Checking
            if (mediaLibrary == null)
                throw new ArgumentNullException("mediaLibrary");

            mediaLibrary.VerifyAccess();

            List<File> files = new List<File>();

            // Query file key list sorted by key.
            int[] fileKeys = FileTag2.GetAllFileKeysOfTag(mediaLibrary.Entities, tagKey);
            // A null or empty key list gives an empty list without querying.
            if (fileKeys != null && fileKeys.Length > 0)
            {
                // Keys are assumed sorted, so each block can be fetched as one key range.
                BlockQuery(mediaLibrary, fileKeys, FilesQuery, 
                    (library, queryFiles) => files.AddRange(queryFiles));
            }

            return files;
        }

        /// <summary>
        /// Gets all the tags in the media library which a file has.
        /// Fetches the tags in blocks of keys.
        /// </summary>
        /// <param name="mediaLibrary">The media library instance.</param>
        /// <param name="fileKey">The key of file.</param>
        /// <returns>The tags of the file.</returns>
        public static IEnumerable<Tag> GetTagsOfFile(MediaLibrary mediaLibrary, long fileKey)
        {
            if (mediaLibrary == null)
            {
                throw new ArgumentNullException("mediaLibrary");
            }

            mediaLibrary.VerifyAccess();

            // Query tag key list sorted by key.
            int[] tagKeys = FileTag2.GetAllTagKeysOfFile(mediaLibrary.Entities, fileKey);
            List<Tag> tags = new List<Tag>();
            if (tagKeys != null && tagKeys.Length > 0)
            {
                BlockQuery(mediaLibrary, tagKeys, TagsQuery, 
                    (library, queryTags) => tags.AddRange(queryTags));
            }

            return tags;
        }

        /// <summary>
        /// The tag weight is the number of files with this tag divided by the total occurrence of all tags.
        /// </summary>
        public float TagWeight
        {
            get
            {
                var totalOccurrence = Convert.ToSingle(FileTag2.GetTotalOccurrence(Context));
                // With no occurrences at all the weight is 0 instead of a division by zero.
                if (totalOccurrence > 0)
                {
                    // Example: 3 files with this tag and a total occurrence of 12 give a weight of
                    // 0.25.
                    return Convert.ToSingle(FileTag2.GetNumberOfFilesForTag(Context, this.PKTag)) / totalOccurrence;
                }
                return 0;
            }
        }

        /// <summary>
        /// Update tags of one file, supposed efficient way to update tags.
        /// </summary>
        /// <param name="mediaLibrary"></param>
        /// <param name="file"></param>
        /// <param name="tagNames"></param>
        /// <param name="tagType"></param>
        public static void UpdateOneFileTag(MediaLibrary mediaLibrary, File file, IEnumerable<string> tagNames, TagTypeValue tagType)
        {
            if (mediaLibrary == null)
            {
                throw new ArgumentNullException("mediaLibrary");
            }

            if (file == null)
            {
                throw new ArgumentNullException("file");
            }
            if (tagNames == null)
            {
                tagNames = new List<string>();
            }

            mediaLibrary.VerifyAccess();

            IEnumerable<Tag> existingTags = null;

            if (tagNames.Any())
            {
                existingTags = AddTagsToMediaLibrary(mediaLibrary, tagNames, tagType);
            }
            else
            {
                // With an empty name list, tags2Add is empty and every key that is not a folder
                // tag is removed from the file.
                existingTags = new List<Tag>();
            }

            // Check if the data has changed.
            bool addTagsChanged = false;
            bool deleteTagsChanged = false;

            // Create file tags of which keyType = 1, id the same as file key.
            int[] tags2Add = existingTags.Select(tag => (int)tag.PKTag).ToArray();

            var fileTag2 = FileTag2.GetFileTag2(mediaLibrary.Entities, file.PKFile, FileTagType.File);

            // A file with no FileTag2 row of type File gets a new row holding all the keys at
            // once.
            if (fileTag2 == null)
            {
                fileTag2 = FileTag2.CreateFileTag2(file.PKFile, FileTagType.File, tags2Add);
                mediaLibrary.Entities.FileTag2.AddObject(fileTag2);

                addTagsChanged = true;
            }
            else
            {
                // tags2Add will be tested and modified for removing duplicated key.
                int[] existingTagKeys = FileTag2.GetAllPrimaryKeyFromBinary(fileTag2.KeyList, fileTag2.KeyNumber);

                // Only keys the file does not already carry are passed on to be added.
                int[] newTags2Add = GetKeyUnique(tags2Add, existingTagKeys);

                if (FileTag2.AddFileTags(mediaLibrary, new int[] { (int)file.PKFile }, newTags2Add))
                {
                    addTagsChanged = true;
                }

                // Keys the file has but the new name list does not; these are candidates for
                // removal.
                int[] tagKeys2Del = GetKeyUnique(existingTagKeys, tags2Add);

                // Folder tags are kept on the file: every candidate that is a folder tag is taken
                // out of tagKeys2Del, and the other tags that remain are then deleted below.
                BlockQuery(mediaLibrary, tagKeys2Del, TagsQuery, 
                    (
                    MediaLibrary library, IQueryable<Tag> queryTags) =>
                    {
                        int[] keys2Del = queryTags.Where(tag => tag.TagType == (int)TagTypeValue.FolderTag).Select(tag => (int)tag.PKTag).ToArray();

                        // Changes tagKeys2Del through ref, so the array checked after BlockQuery
                        // is the one changed here, not the one passed in.
                        FileTag2.DeletePrimaryKeys(ref tagKeys2Del, keys2Del);
                    });

                if (tagKeys2Del != null && tagKeys2Del.Length > 0)
                {
                    if (FileTag2.DeleteFileTags(mediaLibrary, new int[] { (int)file.PKFile }, tagKeys2Del, null))
                    {
                        deleteTagsChanged = true;
                    }
                }
            }

            // A single Save covers both the additions and the removals.
            if (addTagsChanged || deleteTagsChanged)
            {
                mediaLibrary.Save();
                if (addTagsChanged)
                {
                    mediaLibrary.SimpleIpc.Broadcast((SimpleIpcMessage)MediaLibraryConnectionService.MessageTagChanged);
                }
                if (deleteTagsChanged)
                {
                    mediaLibrary.SimpleIpc.Broadcast((SimpleIpcMessage)MediaLibraryConnectionService.MessageTagChanged);
                }
            }
        }

        /// <summary>
        /// Detects if the tag name is valid for a user tag.
        /// </summary>
        /// <param name="tagName"></param>
        /// <returns>True if the tag name is valid; Otherwise false.</returns>
        public static bool IsTagNameValid(string tagName)
        {
            // Null and empty names are rejected before the indexers below read the first and last
            // character.
            if (String.IsNullOrEmpty(tagName) ||
                tagName.Any(c => !IsCharValid(c)) ||
                // space count for normal tag name expecially
                char.GetUnicodeCategory(tagName[0]) == UnicodeCategory.SpaceSeparator ||
                char.GetUnicodeCategory(tagName[tagName.Length- 1]) == UnicodeCategory.SpaceSeparator)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the keys of the first sorted array that are not in the second sorted array. Both
        /// arrays must be sorted ascending for the binary searches to hold. If either array is null
        /// or empty, the first array itself is returned, not a copy.
        /// </summary>
        private static int[] GetKeyUnique(int[] keys, int[] keysExcluded)
        {
            if (keys == null || keys.Length == 0 || keysExcluded == null || keysExcluded.Length == 0)
            {
                return keys;
            }

            List<int> unique = new List<int>();

            int keyIndex = 0;
            int excludedIndex = 0;

            while (keyIndex < keys.Length)
            {
                // Once the excluded keys are used up, no further key can match, so the rest of
                // keys is copied in one block below.
                if (excludedIndex >= keysExcluded.Length)
                {
                    break;
                }

                // Searches only from excludedIndex onward, because both arrays are sorted ascending, so a
                // found or insertion index never moves back. Example: keys {2,5,9}, excluded
                // {5,7}: 2 gives ~0, kept; 5 is found at 0, excludedIndex becomes 1; 9 gives ~2, kept;
                // result {2,9}.
                excludedIndex = Array.BinarySearch(keysExcluded, excludedIndex, keysExcluded.Length - excludedIndex, keys[keyIndex]);
                if (excludedIndex >= 0)
                {
                    ++excludedIndex;
                }
                else
                {
                    excludedIndex = ~excludedIndex;
                    unique.Add(keys[keyIndex]);
                }

                keyIndex = keyIndex + 1;
            }

            // Keys still left after the loop stop early; none of them can be excluded.
            int length = keys.Length - keyIndex;
            // Guards against copying the current key twice: when the loop breaks right after
            // adding a key, keyIndex may still point at that key.
            if (length > 0 && unique.Count > 0 && unique.Last() == keys[keyIndex])
            {
                length--;
                keyIndex++;
            }

            int[] newKeys = new int[unique.Count + length];

            unique.CopyTo(newKeys);

            if (length > 0)
            {
                Array.Copy(keys, keyIndex, newKeys, unique.Count, length);
            }

            return newKeys;
        }

        private static bool IsCharValid(char c)
        {
            // The first splitter character is not allowed, because splitting stored tag names on
            // it would break a name into parts.
            if (c == TagNamesConvert.splitters[0])
            {
                return false;
            }

            UnicodeCategory category = char.GetUnicodeCategory(c);
            if (category == UnicodeCategory.Control ||
                category == UnicodeCategory.Format ||
                category == UnicodeCategory.LineSeparator ||
                category == UnicodeCategory.OtherNotAssigned ||
                category == UnicodeCategory.ParagraphSeparator ||
                category == UnicodeCategory.PrivateUse)
            {
                return false;
            }
            return true;
        }

        internal static Tag GetTag(Entities context, long keyTag)
        {
            return tagOfKeyQuery.Invoke(context, keyTag);
        }

        internal static Tag GetTag(Entities context, string tagName)
        {
            return tagOfNameQuery.Invoke(context, tagName);
        }

        /// <summary>
        /// Handles one metadata change.
        /// </summary>
        /// <param name="mediaLibrary"></param>
        /// <param name="file"></param>
        /// <param name="metadata"></param>
        /// <returns></returns>
        internal static bool HandleOneMetadataChange(MediaLibrary mediaLibrary, File file, IObjectMetadata metadata)
        {
            if (file == null || metadata == null)
            {
                return false;
            }

            // The tag property is expected to be a string; the cast fails for any other type.
            object tagObject = metadata.GeneralMetadata.TryGetObject(tagPropertyKey);

            IEnumerable<string> tagNames = null;
            if (tagObject == null)
            {
                // A change without the tag property leaves the file's tags as they are.
                return false;
            }
            else
            {
                // TagNames depend on splitter, so the studio must ensure that the tags retrieved are splitted well.
                tagNames = TagNamesConvert.Split((string)tagObject);
            }
            // Update one file tag; an empty list takes the user tags off the file.
            UpdateOneFileTag(mediaLibrary, file, tagNames, TagTypeValue.UserTag);
            return tagNames.Any();
        }

        internal static void OnTagChanged(MediaLibrary library, IEnumerable<Tag> deletedTags)
        {
            FileTag2.DeleteTags(library, deletedTags);
        }

        #region Constructors

        /// <summary>
        /// Create a new Tag object.
        /// </summary>
        /// <param name="pKTag">Initial value of the PKTag property.</param>
        /// <param name="tagName">Initial value of the TagName property.</param>
        public static Tag CreateTag(long pKTag, string tagName)
        {
            Tag tag = new Tag();
            tag.PKTag = pKTag;
            tag.TagName = tagName;
            return tag;
        }

        #endregion

        #region Primitive Properties

        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        public global::System.Int64 PKTag
        {
            get
            {
                return _PKTag;
            }
            set
            {
                // The key only raises change notifications when it really changes; the other
                // setters always raise them.
                if (_PKTag != value)
                {
                    this.ReportPropertyChanging("PKTag");
                    this._PKTag = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("PKTag");
                }
            }
        }
        private global::System.Int64 _PKTag;

        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        public global::System.String TagName
        {
            get
            {
                return _TagName;
            }
            set
            {
                this.ReportPropertyChanging("TagName");
                // false marks TagName as non-nullable, so assigning null is rejected.
                this._TagName = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("TagName");
            }
        }
        private global::System.String _TagName;

        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        public global::System.Int64 TagOccurrence
        {
            get
            {
                return _TagOccurrence;
            }
            set
            {
                this.ReportPropertyChanging("TagOccurrence");
                this._TagOccurrence = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("TagOccurrence");
            }
        }
        private global::System.Int64 _TagOccurrence;

        [DataMember()]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        public global::System.Int32 TagType
        {
            get
            {
                return _TagType;
            }
            set
            {
                this.ReportPropertyChanging("TagType");
                this._TagType = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("TagType");
            }
        }
        private global::System.Int32 _TagType;

        #endregion
    }
}
