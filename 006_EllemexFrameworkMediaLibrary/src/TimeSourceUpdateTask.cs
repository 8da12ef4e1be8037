/*
 * Fills in ItemCreationTimeSource for files where it is still 0, working through them in pages of
 * up to 2048 ordered by primary key. Each ProcessChunk loads a page and its media object ids
 * inside libraryAdapter.Invoke. It then fetches metadata for the whole page in one GetManyMetadata
 * call and, in a second Invoke, sets each file's source and saves. startKey carries over between
 * calls, so each page starts after the last key loaded. The task reports that it is done when a
 * page comes back empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using Ellemex.Framework.SmmBasics;
using Ellemex.Framework.SmmContracts;

namespace Ellemex.Framework.MediaLibrary
{
    public class TimeSourceUpdateTask : Task
    {
        private const int blockSize = 2048;

        /// <summary>
        /// Last primary key loaded; starting at 0 means the first page holds keys greater than 0.
        /// </summary>
        private long startKey;

        private LibraryAdapter libraryAdapter;

        /// <summary>
        /// Index 0 is the MIME type, used only to skip MP4 files. Indexes 1 and 2 are timestamps
        /// tried in that order, and their position decides which source value is stored.
        /// </summary>
        private static IPropertyKey[] takenTimeKeys = new IPropertyKey[] { PropertyKeyFactory.Create(PredefinedPropertyKey.MimeType), PropertyKeyFactory.Create(PredefinedPropertyKey.TimeImageTaken), PropertyKeyFactory.Create(PredefinedPropertyKey.DateTimeCreated) };

        public TimeSourceUpdateTask(LibraryAdapter adapter) : base(TaskPriority.Lowest)
        {
            libraryAdapter = adapter;
        }

        /// <summary>
        /// Case-sensitive substring match; for example, "video/mp4" matches.
        /// </summary>
        private static bool IsMp4File(string mimeType)
        {
            return mimeType.Contains("mp4") || mimeType.Contains("mpeg4");
        }

        protected override bool ProcessChunk()
        {
            List<MediaObjectId> mediaObjectIds = new List<MediaObjectId>();
            List<File> files = new List<File>();
            libraryAdapter.Invoke(mediaLibrary =>
            {
                var fileEntities = (from file in mediaLibrary.Entities.File
                                    from folder in mediaLibrary.Entities.Folder
                                    where file.ItemCreationTimeSource == 0 && file.FKFolder == folder.PKFolder && file.PKFile > startKey
                                    orderby file.PKFile
                                    select new { File = file, FolderId = folder.MediaObjectFolderId }).Take(blockSize).ToList();
                var isNamePlainInDatabase = LibraryAdapter.IsNamePlainInDatabase(libraryAdapter.SupportedFeatures);
                foreach (var fileEntity in fileEntities)
                {
                    var mediaObjectId = File.GetMediaObjectId(fileEntity.File, fileEntity.FolderId, isNamePlainInDatabase);
                    files.Add(fileEntity.File);
                    mediaObjectIds.Add(mediaObjectId);
                }

                if (fileEntities.Any())
                {
                    // startKey advances past the whole page even for files whose source stays 0,
                    // so those files are not loaded again in this run.
                    startKey = fileEntities.Last().File.PKFile;
                }

            }, DispatcherPriority.Normal);

            // An empty page means no file is left to fill, and returning false ends the task.
            if (!mediaObjectIds.Any())
            {
                return false;
            }

            // Results are read back by position, so the i-th metadata entry must belong to
            // files[i].
            var objectMds = libraryAdapter.GlobalMetadataProvider.GetManyMetadata(mediaObjectIds, takenTimeKeys, files.Select(f => f.FileModificationTime));
            libraryAdapter.Invoke(delegate(MediaLibrary mediaLibrary)
            {
                for (int i = 0; i < files.Count; ++i)
                {
                    var file = files[i];
                    var objectMd = objectMds.ElementAt(i);
                    if (objectMd != null)
                    {
                        if (objectMd.GeneralMetadata.HasProperty(takenTimeKeys[0]))
                        {
                            var mimeType = objectMd.GeneralMetadata.GetString(takenTimeKeys[0]);
                            // MP4 files skip the rest of the loop, including the fallback below,
                            // so their source stays unchanged.
                            if (IsMp4File(mimeType))
                            {
                                continue;
                            }
                        }

                        // The first timestamp present and not DateTime.MinValue wins. With j = 1
                        // (TimeImageTaken) the stored value is TakenTime; with j = 2
                        // (DateTimeCreated) it is TakenTime + 1.
                        for (int j = 1; j < takenTimeKeys.Length; ++j)
                        {
                            if (objectMd.GeneralMetadata.HasProperty(takenTimeKeys[j]))
                            {
                                var takenTime = objectMd.GeneralMetadata.GetTimestamp(takenTimeKeys[j]);
                                if (takenTime != DateTime.MinValue)
                                {
                                    file.ItemCreationTimeSource = (byte)(ItemCreationTimeSource.TakenTime + j - 1);
                                    break;
                                }
                            }
                        }                        
                    }

                    // Used when the metadata gave no usable time. A file created at 10:00 and
                    // modified at 12:00 gets CreationTime; equal or later creation times give
                    // LastModified.
                    if (file.ItemCreationTimeSource == (byte)ItemCreationTimeSource.DoNotCare)
                    {
                        if (file.FileCreationTime < file.FileModificationTime)
                        {
                            file.ItemCreationTimeSource = (byte)ItemCreationTimeSource.CreationTime;
                        }
                        else
                        {
                            file.ItemCreationTimeSource = (byte)ItemCreationTimeSource.LastModified;
                        }
                    }                    
                }

                // One save per page commits all the source values set in this chunk.
                mediaLibrary.Save();
            }, DispatcherPriority.Normal);
            return true;
        }
    }
}
