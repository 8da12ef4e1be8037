/*
 * Keeps the media library database in step with changes reported by the global metadata provider
 * and the path mapper, doing the work in small chunks as a scheduled mutex task. ProcessChunk runs
 * one chunk on the library adapter and handles path changes (objects moved or renamed) first, then
 * metadata changes, moving to the next phase once a phase reports nothing left. Each phase reads
 * its last handled index from the library configuration and compares it with the provider's
 * current index. It then fetches the changes in between and walks them with an enumerator kept in
 * fields across calls, so chunks of one phase must run in sequence. When a phase's enumerator runs
 * out, the captured index is stored and the list is fetched again in case more changes arrived;
 * otherwise pending edits are saved.
 */
namespace Ellemex.Framework.MediaLibrary
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Windows;
    using System.Windows.Threading;
    using Ellemex.Framework.MediaLibrary.Helper;
    using Ellemex.Framework.SmmBasics;
    using Ellemex.Framework.SmmContracts;
    using Ellemex.Framework.Toolkit;

    internal class SmmSyncTask : MutexTask
    {
        /// <summary>
        /// Ten minutes, handed to the base task as 600000 milliseconds.
        /// </summary>
        internal static readonly TimeSpan Timeout = new TimeSpan(0, 10, 0);

        private LibraryAdapter libraryAdapter;
        private IGlobalMetadataProvider gmdProvider;
        private IObjectIdPathMapper pathMapper;
        /// <summary>
        /// Filled lazily by GetMediaPathChanges; null means no list has been fetched yet or there
        /// was nothing to fetch.
        /// </summary>
        private IEnumerable<IMediaObjectIdChange> pathChanges;
        /// <summary>
        /// Kept between chunks so each chunk resumes where the previous one stopped.
        /// </summary>
        private IEnumerator<IMediaObjectIdChange> pathChangesIter;
        /// <summary>
        /// Same lazy scheme as the path change fields, filled by GetMediaObjectChanges.
        /// </summary>
        private IEnumerable<IMediaObjectId> mdChanges;
        private IEnumerator<IMediaObjectId> mdChangesIter;
        /// <summary>
        /// Keys requested from the provider for every changed object, so the returned metadata is
        /// complete.
        /// </summary>
        private IEnumerable<IPropertyKey> mdProviderRequiredKeys;
        /// <summary>
        /// Upper bound on changes handled per chunk; a tag change in the metadata phase can end a
        /// chunk early.
        /// </summary>
        private int chunkSize;

        /// <summary>
        /// Finds files by media object folder id, name and extension, joining File to Folder on
        /// FKFolder == PKFolder; the name and extension must be in the stored form, escaped or
        /// plain.
        /// </summary>
        private static readonly QueryAdapter3<Entities, long, string, string, IQueryable<File>> FileQuery = new QueryAdapter3<Entities, long, string, string, IQueryable<File>>((entities, folderId, fileName, fileExtension) =>
            entities.File.SelectMany(
                file => entities.Folder,
                (file, folder) => new
                {
                    file,
                    folder
                })
            .Where(
                item =>
                    item.file.FKFolder == item.folder.PKFolder &&
                    item.folder.MediaObjectFolderId == folderId &&
                    fileName == item.file.FileName &&
                    fileExtension == item.file.Extension)
            .Select(
                item => item.file));

        /// <summary>
        /// Provider index captured when the current list was fetched; stored as the last handled
        /// index once that list is exhausted.
        /// </summary>
        private long myCurrentMetadataUpdateIndex;
        private long myCurrentPathMapperUpdateIndex;

        /// <summary>
        /// Separators used by GetEventName, where backslash is checked before slash.
        /// </summary>
        private static char[] seps = new char[] { '\\', '/' };

        internal SmmSyncTask(LibraryAdapter adapter, IGlobalMetadataProvider provider, IObjectIdPathMapper mapper, int sizePerChunk = 10)
            : base(TaskPriority.Sync, adapter.SimpleIpc, SimpleIpcMessage.TaskStarted, SimpleIpcMessage.TaskFinished, "SmmSync", (int)Timeout.TotalMilliseconds)
        {
            libraryAdapter = adapter;
            gmdProvider = provider;
            pathMapper = mapper;
            chunkSize = sizePerChunk;

            // all the metadata must be presented, so that GMDS will not do expensive querying for missing data.
            var keys = new List<IPropertyKey>(); // copy to new list to allow GMDS to safely edit it
            // Taken once per task; later chunks reuse the same list.
            keys.AddRange(gmdProvider.GetRequiredMetadata(typeof(MetadataProvider)));
            mdProviderRequiredKeys = keys;
        }

        #region Process IMediaObjectIdChange notifications.

        /// <summary>
        /// Collapses chains of moves into one change per object. Example: [A-&gt;B, C-&gt;D,
        /// B-&gt;E] becomes [A-&gt;E, C-&gt;D]. Index 2 has old value B, which equals the running
        /// new value, so it is absorbed into index 0.
        /// </summary>
        private static IEnumerable<IMediaObjectIdChange> CompactChangeList(IEnumerable<IMediaObjectIdChange> fullChanges)
        {
            List<IMediaObjectIdChange> compactChanges = new List<IMediaObjectIdChange>(fullChanges);

            for (int count = 0; count < compactChanges.Count(); count++)
            {
                int iPassThrough = count;
                List<int> removeIndexList = new List<int>();
                IMediaObjectId newNewValue = compactChanges[iPassThrough].NewValue;
                // Only later entries are scanned, and the running value follows each match, so
                // B->E and then E->F would also fold into the chain.
                while (++iPassThrough < compactChanges.Count())
                {
                    if (newNewValue.Equals(compactChanges[iPassThrough].OldValue))
                    {
                        newNewValue = compactChanges[iPassThrough].NewValue;
                        removeIndexList.Add(iPassThrough);
                    }
                }

                if (removeIndexList.Any())
                {
                    // The last absorbed entry holds the end of the chain, which is also the
                    // current newNewValue.
                    compactChanges[count].NewValue = compactChanges[removeIndexList.Last()].NewValue;
                    // Removing from the highest index first keeps the lower collected indexes
                    // valid.
                    removeIndexList.Reverse();
                    removeIndexList.ForEach(iTarget => compactChanges.RemoveAt(iTarget));
                }
            }

            return compactChanges;
        }

        /// <summary>
        /// Does nothing while a list is already held. If the stored index is ahead of the provider,
        /// or equal to it, no list is made and the phase ends without storing an index.
        /// </summary>
        private void GetMediaPathChanges(MediaLibrary mediaLibrary)
        {
            if (pathChanges == null)
            {
                // A missing entry reads as -1, so a fresh library asks for changes starting from
                // -1.
                long lastUpdateIndex = mediaLibrary.ReadConfigurationValue("Gmds.PathMapperLastUpdate.Index", -1L);
                myCurrentPathMapperUpdateIndex = gmdProvider.LastChangePathMapperIndex;
                if (lastUpdateIndex > myCurrentPathMapperUpdateIndex)
                {
                    Logger.Error(String.Format(CultureInfo.InvariantCulture, "Update mediapaths - wrong index interval: now={0}, lastUpdate={1}", myCurrentPathMapperUpdateIndex, lastUpdateIndex));
                    return;
                }

                if (lastUpdateIndex == myCurrentPathMapperUpdateIndex)
                {
                    return;
                }

                pathChanges = CompactChangeList(pathMapper.GetChangesBetweenIndexes(lastUpdateIndex, myCurrentPathMapperUpdateIndex));
                pathChangesIter = pathChanges.GetEnumerator();
            }
        }

        /// <summary>
        /// Drops the finished list and fetches again from the just-stored index; returns true only
        /// if new changes arrived meanwhile.
        /// </summary>
        private bool RefreshMediaPathChanges(MediaLibrary mediaLibrary)
        {
            pathChanges = null;
            if (pathChangesIter != null)
            {
                pathChangesIter.Dispose();
                pathChangesIter = null;
            }

            GetMediaPathChanges(mediaLibrary);
            return pathChanges != null && pathChanges.Any();
        }

        /// <summary>
        /// Returns the last segment of a folder path after trailing separators are trimmed.
        /// Example: "C:\Photos\Party\" gives "Party". A name with no separator gives an empty
        /// string. For "a/b\c/d" the last backslash wins, giving "c/d".
        /// </summary>
        internal static string GetEventName(string folderName)
        {
            if (string.IsNullOrEmpty(folderName))
            {
                return string.Empty;
            }

            string trimmedName = folderName.TrimEnd(seps);
            int pos = trimmedName.LastIndexOf(seps[0]);

            if (pos == -1)
            {
                pos = trimmedName.LastIndexOf(seps[1]);
            }

            if (pos == -1)
            {
                trimmedName = string.Empty;
            }
            else
            {
                trimmedName = trimmedName.Substring(pos + 1);
            }

            return trimmedName;
        }

        /// <summary>
        /// Moves database rows to match path changes. Each change's old value locates the file row.
        /// The row then takes the folder, real file name, extension and event name of the new
        /// location. Rows not found, or whose new folder is not in the database, are skipped.
        /// </summary>
        private bool ProcessChunkMediaPathChanges(MediaLibrary mediaLibrary)
        {
            bool morePathChanges = false;

            GetMediaPathChanges(mediaLibrary);
            if (pathChanges == null || pathChangesIter == null)
            {
                return morePathChanges;
            }

            for (int i = 0; i < chunkSize; i++)
            {
                morePathChanges = pathChangesIter.MoveNext();
                if (!morePathChanges)
                {
                    break;
                }

                IMediaObjectIdChange change = pathChangesIter.Current;
                var featureInDatabase = LibraryAdapter.IsNamePlainInDatabase(libraryAdapter.SupportedFeatures);
                long folderId = change.OldValue.FolderId;
                // Names in the change are URI-escaped; they are unescaped, then escaped again with
                // MediaPath when the library does not store plain names, so that they match the
                // stored form.
                string fileName = Uri.UnescapeDataString(Path.GetFileNameWithoutExtension(change.OldValue.BaseName));
                string extension = Uri.UnescapeDataString(Path.GetExtension(change.OldValue.BaseName));
                if (!featureInDatabase)
                {
                    fileName = MediaPath.EscapePath(fileName);
                    extension = MediaPath.EscapePath(extension);
                }

                var targetFile = FileQuery.Invoke(mediaLibrary.Entities, folderId, fileName, extension).FirstOrDefault();
                if (targetFile != null)
                {
                    // update the database
                    var newPath = pathMapper.GetPathToObject(change.NewValue);
                    var newfolderId = change.NewValue.FolderId;
                    var newFolder = mediaLibrary.Entities.Folder.FirstOrDefault(item => item.MediaObjectFolderId == newfolderId);
                    if (newFolder != null)
                    {
                        string folderName = newFolder.FolderName;
                        targetFile.FKFolder = newFolder.PKFolder;
                        targetFile.Folder = newFolder;
                        // The new name comes from the mapper's real file name, not from the
                        // change's BaseName.
                        var targetUri = newPath.FindUriRealFileName();
                        targetFile.FileName = LibraryPathHelper.GetFileNamePart(targetUri);
                        targetFile.Extension = LibraryPathHelper.GetExtensionPart(targetUri);
                        targetFile.EventName = GetEventName(folderName);
                        if (!featureInDatabase)
                        {
                            targetFile.FileName = MediaPath.EscapePath(targetFile.FileName);
                            targetFile.Extension = MediaPath.EscapePath(targetFile.Extension);
                        }
                    }
                }
            }

            // A chunk that ends on a successful MoveNext reports more work even when that was the
            // last change; the next call then finds the list empty and stores the index.
            if (!morePathChanges)
            {
                mediaLibrary.StoreLastPathmapperUpdateIndex(myCurrentPathMapperUpdateIndex);
                morePathChanges = RefreshMediaPathChanges(mediaLibrary);
            }
            else
            {
                // Edits from a partial pass are saved here; the other branch leaves persistence to
                // the index store.
                mediaLibrary.Save();
            }

            return morePathChanges;
        }

        #endregion

        #region Process IMediaObjectId notifications.

        private void GetMediaObjectChanges(MediaLibrary mediaLibrary)
        {
            if (mdChanges == null)
            {
                // Unlike the path phase, a missing entry reads as 0.
                long lastUpdateIndex = mediaLibrary.ReadConfigurationValue("Gmds.MetadataLastUpdate.Index", 0L);
                myCurrentMetadataUpdateIndex = gmdProvider.LastChangeMetadataIndex;
                if (lastUpdateIndex > myCurrentMetadataUpdateIndex)
                {
                    Logger.Error(String.Format(CultureInfo.InvariantCulture, "Update metadata - wrong index interval: now={0}, lastUpdate={1}", myCurrentMetadataUpdateIndex, lastUpdateIndex));
                    return;
                }

                if (lastUpdateIndex == myCurrentMetadataUpdateIndex)
                {
                    return;
                }

                mdChanges = gmdProvider.GetChangedObjectIds(lastUpdateIndex, myCurrentMetadataUpdateIndex);
                mdChangesIter = mdChanges.GetEnumerator();
            }
        }

        private bool RefreshMediaObjectChanges(MediaLibrary mediaLibrary)
        {
            mdChanges = null;
            if (mdChangesIter != null)
            {
                mdChangesIter.Dispose();
                mdChangesIter = null;
            }

            GetMediaObjectChanges(mediaLibrary);
            return mdChanges != null && mdChanges.Any();
        }

        /// <summary>
        /// Refreshes the metadata of changed objects. Each object's row is found by its folder,
        /// name and extension. Its path is resolved through the mapper, and metadata is read with
        /// NeverUpdate. Tags are applied, then the row's metadata. Objects unknown to the library,
        /// deleted in metadata, or whose path cannot be resolved are only logged or skipped.
        /// </summary>
        private bool ProcessChunkMediaObjectChanges(MediaLibrary mediaLibrary)
        {
            bool moreObjectChanges = false;

            GetMediaObjectChanges(mediaLibrary);
            if (mdChanges == null || mdChangesIter == null)
            {
                return moreObjectChanges;
            }

            for (int i = 0; i < chunkSize; i++)
            {
                moreObjectChanges = mdChangesIter.MoveNext();
                if (!moreObjectChanges)
                {
                    break;
                }

                IMediaObjectId mediaObjectId = mdChangesIter.Current;
                var featureInDatabase = LibraryAdapter.IsNamePlainInDatabase(libraryAdapter.SupportedFeatures);

                long folderId = mediaObjectId.FolderId;
                string fileName = Uri.UnescapeDataString(Path.GetFileNameWithoutExtension(mediaObjectId.BaseName));
                string extension = Uri.UnescapeDataString(Path.GetExtension(mediaObjectId.BaseName));
                if (!featureInDatabase)
                {
                    fileName = MediaPath.EscapePath(fileName);
                    extension = MediaPath.EscapePath(extension);
                }

                var targetFile = FileQuery.Invoke(mediaLibrary.Entities, folderId, fileName, extension).FirstOrDefault();
                if (targetFile != null)
                {
                    // update the database
                    // network not connected, CIFS media may throw an exception UnauthorizedAccessException
                    // Mapper may throw exception while getting objectID. To avoid synchronization stops, catch this exception and move to next MIO.
                    IMediaPath dstPath = null;
                    try
                    {
                        // A PathMapperException is swallowed, leaving dstPath null, so this object
                        // is skipped and the chunk goes on.
                        dstPath = pathMapper.GetPathToObject((MediaObjectId)mediaObjectId);
                    }
                    catch (PathMapperException){}
                    
                    if (dstPath != null)
                    {
                        // The same write time is passed to GetMetadata and to
                        // MetadataProvider.Create.
                        DateTime lastWriteTime = dstPath.TryGetLastWriteTimeUtc();
                        IObjectMetadata objmetadata = gmdProvider.GetMetadata(dstPath, mdProviderRequiredKeys, lastWriteTime, GmdsUpdate.NeverUpdate);
                        if (objmetadata.DatabaseInfo.IsDeleted)
                        {
                            Logger.Warn("The metadata object is deleted by other process, but the file in media library will not be deleted");
                        }
                        else
                        {
                            if (Tag.HandleOneMetadataChange(mediaLibrary, targetFile, objmetadata))
                            {
                                // Ends the chunk after this object: the for step raises i to
                                // chunkSize. The rest of this iteration, the metadata update,
                                // still runs.
                                i = chunkSize - 1;
                            }

                            // update Media object metadata
                            MetadataProvider metadataProvider = MetadataProvider.Create(lastWriteTime, targetFile.FileSize, objmetadata);
                            targetFile.UpdateMetadataFrom(metadataProvider);
                        }
                    }
                }
                else
                {
                    // No matching row exists, so the object is not in the library.
                    Logger.Warn("The metadata object is added by other process, but it will not be added into media library");
                }
            }

            if (!moreObjectChanges)
            {
                mediaLibrary.StoreLastMetadataUpdateIndex(myCurrentMetadataUpdateIndex);
                moreObjectChanges = RefreshMediaObjectChanges(mediaLibrary);
            }
            else
            {
                mediaLibrary.Save();
            }

            return moreObjectChanges;
        }

        #endregion

        #region Perform Synchronization tasks, responding TaskScheduler.

        /// <summary>
        /// ProcessChunk advances with ++, so the phases must stay consecutive in this order, with
        /// Finished last.
        /// </summary>
        private enum ChunkState
        {
            MediaPathChanges = 0,
            MetadataChanges = 1,
            Finished = 2 // indicating synchronization is finished.
        }

        private ChunkState chunkState = ChunkState.MediaPathChanges;

        /// <summary>
        /// Returns true while any phase still has work. Example: when the path phase reports no
        /// more, the state becomes MetadataChanges and true is returned, so another chunk follows.
        /// The task ends only after the metadata phase reports no more and the state reaches
        /// Finished.
        /// </summary>
        protected override bool ProcessChunk()
        {
            // The phase runs through the adapter at Normal dispatcher priority.
            bool hasMoreChanges = libraryAdapter.Invoke<bool>(
                (mediaLibrary) =>
                {
                    switch (chunkState)
                    {
                        case ChunkState.MediaPathChanges:
                            return ProcessChunkMediaPathChanges(mediaLibrary);
                        case ChunkState.MetadataChanges:
                            return ProcessChunkMediaObjectChanges(mediaLibrary);
                        default:
                            // Reached only if a chunk is requested after the Finished state has
                            // been reached.
                            throw new InvalidOperationException("undexpected ChunkState");
                    }
                }, DispatcherPriority.Normal);
            // Sent after every chunk, even one that changed nothing.
            Ipc.Broadcast(SimpleIpcMessage.ObjectsChanged);
            if (!hasMoreChanges)
            {
                ++chunkState;
                hasMoreChanges = chunkState != ChunkState.Finished;
            }

            return hasMoreChanges;
        }

        protected override void OnTaskCompleted()
        {
            base.OnTaskCompleted();
            // TaskFinished is broadcast on completion, after the base completion handling.
            Ipc.Broadcast(SimpleIpcMessage.TaskFinished);
        }

        /// <summary>
        /// Drains the metadata phase synchronously on the given library, including refetches. This
        /// runs without the adapter's Invoke, the chunk state or the ObjectsChanged broadcast.
        /// </summary>
        internal void ProcessAllMediaObjectChanges(MediaLibrary library)
        {
            while (ProcessChunkMediaObjectChanges(library))
            {
            }
        }

        /// <summary>
        /// Same draining loop for path changes, and also independent of chunkState.
        /// </summary>
        internal void ProcessAllMediaPathChanges(MediaLibrary library)
        {
            while (ProcessChunkMediaPathChanges(library))
            {
            }
        }

        #endregion
    }
}
