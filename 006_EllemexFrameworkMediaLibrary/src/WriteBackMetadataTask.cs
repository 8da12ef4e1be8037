using System.Collections.Generic;
using System.Linq;
using Ellemex.Framework.SmmBasics;
using Ellemex.Framework.SmmContracts;

namespace Ellemex.Framework.MediaLibrary
{
    /// <summary>
    /// Writes what the library changed of a file's metadata (its tags and rating) back to the file
    /// through the metadata service, one file a chunk: every file flagged
    /// IsMetadataNeededWriteBack is flagged IsMetadataWritingBack while it is written, then
    /// neither. A write-back cut short is taken up again when the library loads.
    /// </summary>
    internal class WriteBackMetadataTask : Task
    {
        private static readonly IPropertyKey RatingKey = PropertyKeyFactory.Create(PredefinedPropertyKey.Rating);

        private readonly MediaLibrary mediaLibrary;
        private readonly Queue<long> fileKeys;

        private WriteBackMetadataTask(MediaLibrary mediaLibrary, IEnumerable<long> fileKeys)
            : base(TaskPriority.Low)
        {
            this.mediaLibrary = mediaLibrary;
            this.fileKeys = new Queue<long>(fileKeys);
        }

        public static void StartTaskMediaLibraryLoaded(LibraryAdapter adapter)
        {
            const int flags = (int)(FileStates.MetadataNeedWriteBack | FileStates.MetadataWritingBack);
            var keys = adapter.Invoke(library => library.Entities.File.Where(file => (file.StateInternal & flags) != 0).Select(file => file.PKFile).ToList());
            if (keys.Any())
                adapter.TaskScheduler.Add(new WriteBackMetadataTask(adapter.GetMediaLibrary(), keys));
        }

        public static void StartTask(MediaLibrary mediaLibrary, TaskScheduler scheduler, MediaLibraryFilesChangedEventArgs e)
        {
            var keys = e.Added.Concat(e.Modified).Where(file => file.IsMetadataNeededWriteBack).Select(file => file.PKFile).ToList();
            if (keys.Any())
                scheduler.Add(new WriteBackMetadataTask(mediaLibrary, keys));
        }

        protected override bool ProcessChunk()
        {
            if (fileKeys.Count == 0)
                return false;
            long key = fileKeys.Dequeue();
            IMediaPath path = null;
            var values = new Dictionary<IPropertyKey, object>();
            mediaLibrary.Invoke(library =>
            {
                File file = File.GetFile(library.Entities, key);
                if (file == null || !(file.IsMetadataNeededWriteBack || file.IsMetadataWritingBack))
                    return;
                file.IsMetadataWritingBack = true;
                library.Save();
                path = new MediaPath(file.Uri, false);
                // The user tags, under the key that a metadata change reads back as user tags (Tag.HandleOneMetadataChange).
                values[Tag.tagPropertyKey] = TagNamesConvert.Join(Tag.GetTagsOfFile(library, key).Where(tag => tag.TagType == (int)TagTypeValue.UserTag));
                values[RatingKey] = file.Rating;
            });
            if (path != null)
            {
                MediaLibrary.GlobalMetadataProvider.WriteMetadata(path, values);
                mediaLibrary.Invoke(library =>
                {
                    File.GetFile(library.Entities, key).IsMetadataWritingBack = false;
                    library.Save();
                });
            }
            return fileKeys.Count > 0;
        }
    }
}
