/*
 * Copies thumbnails from an old thumbnail provider into a new stream-based provider, for files
 * whose thumbnail state says the thumbnail is held in the old media library or the old SMM
 * storage. It runs as a low-priority mutex task, and each ProcessChunk call runs one step of a
 * state machine. QueryFiles loads up to 200 matching files after the last processed primary key.
 * UpgradeFile then handles one file per call, and when the batch is used up it marks the moved
 * files HasThumbnailInSmm, saves them and goes back to QueryFiles. Database work goes through
 * libraryAdapter.Invoke at Normal dispatcher priority. The upgrade version is saved only if the
 * task ends without being aborted and without any recoverable per-file error.
 */
using Ellemex.Framework.SmmBasics;
using Ellemex.Framework.SmmContracts;
using Ellemex.Framework.Toolkit;

using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Data.Objects.DataClasses;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;

namespace Ellemex.Framework.MediaLibrary
{
    internal class ThumbnailUpgradeTask : MutexTask
    {
        /// <summary>
        /// Batch size passed to Take in QueryFiles, so each query loads at most 200 files.
        /// </summary>
        private const int step = 200;
        private IGlobalStreamThumbnailProvider newThumbnailProvider;
        private IGlobalThumbnailProvider oldThumbnailProvider;
        private LibraryAdapter libraryAdapter;
        /// <summary>
        /// Primary key of the last file taken from a batch, and the exclusive lower bound of the
        /// next query. It advances before the transfer is tried, so a file that fails is not
        /// queried again in this run.
        /// </summary>
        private long startPkFile;
        /// <summary>
        /// The state machine: QueryFiles loads a batch, UpgradeFile walks it one file per chunk,
        /// and null ends the task.
        /// </summary>
        private Action activeSubTask;
        /// <summary>
        /// Enumerator over the current batch; it is null between batches, and UpgradeFile ends the
        /// task if it finds it null.
        /// </summary>
        private IEnumerator<FileEntity> chunkIt;
        /// <summary>
        /// Becomes true once any thumbnail has actually been copied. While it is false, QueryFiles
        /// stops the task early if the thumbnail store already reports itself as latest.
        /// </summary>
        private bool hasThumbnailExtracted;
        /// <summary>
        /// Passed to the base class in milliseconds: 30 minutes gives 1,800,000.
        /// </summary>
        private static TimeSpan Timeout = TimeSpan.FromMinutes(30);
        /// <summary>
        /// Joins each file to its folder and drive to get the folder id, volume id and folder name
        /// that a path needs. Ordering by PKFile makes paging by the last key work: each page holds
        /// only keys greater than startPkFile.
        /// </summary>
        private static QueryAdapter1<Entities, long, IQueryable<FileEntity>> FileByPrimaryKeys = new QueryAdapter1<Entities, long, IQueryable<FileEntity>>(
            (entities, startPkFile) => from file in entities.File
                                       join folder in entities.Folder on file.FKFolder equals folder.PKFolder
                                       join drive in entities.Drive on folder.FKDrive equals drive.PKDrive
                                       where file.PKFile > startPkFile && (file.ThumbnailStateInternal == (int)ThumbnailState.HasThumbnailInOldMediaLib || file.ThumbnailStateInternal == (int)ThumbnailState.HasThumbnailInOldSmmStorage)
                                       orderby file.PKFile
                                       select new FileEntity { File = file, FolderId = folder.MediaObjectFolderId, VolumeId = drive.VolumeId, folderName = folder.FolderName });
        /// <summary>
        /// Starts true and is cleared by the first recoverable error, which blocks the version save
        /// in OnTaskCompleted.
        /// </summary>
        private bool isTaskFinished = true;

        internal ThumbnailUpgradeTask(IGlobalStreamThumbnailProvider newProvider, IGlobalThumbnailProvider oldProvider, LibraryAdapter adapter)
            : base(TaskPriority.Low, adapter.SimpleIpc, SimpleIpcMessage.ThumbnailUpgrade, SimpleIpcMessage.ThumbnailUpgrade, "ThumbnailUpgrade", (int)Timeout.TotalMilliseconds, false)
        {
            newThumbnailProvider = newProvider;
            oldThumbnailProvider = oldProvider;
            libraryAdapter = adapter;
            activeSubTask = QueryFiles;
        }

        protected override void OnTaskCompleted()
        {
            base.OnTaskCompleted();
            // The version is written only after a full, unaborted run in which no file failed, so
            // a later run retries the upgrade otherwise.
            if (isTaskFinished && !IsAborted)
            {
                ThumbnailUpgrade.SaveVersion(libraryAdapter);
            }
        }

        /// <summary>
        /// Runs the current step once and reports whether another step remains; a step that sets
        /// activeSubTask to null ends the task.
        /// </summary>
        protected override bool ProcessChunk()
        {
            if (activeSubTask != null)
            {
                activeSubTask();
            }
            return activeSubTask != null;
        }

        private void QueryFiles()
        {
            var isContinue = true;
            libraryAdapter.Invoke((MediaLibrary mediaLibrary) =>
            {
                if (!hasThumbnailExtracted && ThumbnailUpgrade.IsThumbnailStoreLatest(libraryAdapter))
                {
                    isContinue = false;
                    return;
                }
                // ToList loads the whole page within the Invoke delegate, so the batch can be
                // walked later without running the query again.
                IEnumerable<FileEntity> thumbnailMoveSources = FileByPrimaryKeys.Invoke(mediaLibrary.Entities, startPkFile).Take(step).ToList();
                // An empty page means no file in the old state is left after startPkFile, so the
                // task ends.
                if (thumbnailMoveSources == null || !thumbnailMoveSources.Any())
                {
                    isContinue = false;
                }                
                chunkIt = thumbnailMoveSources.GetEnumerator();

            }, DispatcherPriority.Normal);

            if (!isContinue)
            {
                activeSubTask = null;
                return;
            }

            activeSubTask = UpgradeFile;
        }

        private void UpgradeFile()
        {
            if (chunkIt == null)
            {
                activeSubTask = null;
                return;
            }

            if (chunkIt.MoveNext())
            {
                var current = chunkIt.Current;
                var file = chunkIt.Current.File;
                startPkFile = file.PKFile;

                try
                {
                    // The parts are joined with no separator added, so any separator must already
                    // be at the end of folderName.
                    var windowsFilePath = current.folderName + file.FileName + file.Extension;
                    var volumeDescriptor = VolumeDescriptor.Deserialize(chunkIt.Current.VolumeId);

                    // When names are not stored plain they are held escaped, so they are unescaped
                    // first; for example, "%20" becomes a space.
                    if (!LibraryAdapter.IsNamePlainInDatabase(libraryAdapter.SupportedFeatures))
                    {
                        windowsFilePath = Uri.UnescapeDataString(windowsFilePath);
                    }
                    var filePath = MediaPath.CreateFromWindowsPath(volumeDescriptor, windowsFilePath, false);
                    var mediaObjectId = File.GetMediaObjectId(file, chunkIt.Current.FolderId, LibraryAdapter.IsNamePlainInDatabase(libraryAdapter.SupportedFeatures));

                    bool isLargeThumbnailTransferred = false;
                    bool isSmallThumbnailTransferred = false;
                    // Both sizes are tried every time; a failed large transfer does not stop the
                    // small one.
                    isLargeThumbnailTransferred = TransferThumbnail(filePath, mediaObjectId, ThumbnailSize.Large, file.FileModificationTime);
                    isSmallThumbnailTransferred = TransferThumbnail(filePath, mediaObjectId, ThumbnailSize.Small, file.FileModificationTime);
                    if (isLargeThumbnailTransferred || isSmallThumbnailTransferred)
                    {
                        hasThumbnailExtracted = true;
                    }

                    // The file is marked as moved even when neither size was copied, for example
                    // because the new store already had both, so its state is still updated at the
                    // end of the batch.
                    current.IsThumbnailMoved = true;
                }
                catch (Exception ex)
                {
                    // IO, COM and SmmException errors are logged and skip only this file: it keeps
                    // its old state and the next chunk continues with the next file. Any other
                    // exception propagates out of ProcessChunk.
                    if (ex.IsIORelatedException() || ex.IsComException() || ex is SmmException)
                    {
                        if (isTaskFinished)
                        {
                            isTaskFinished = false;
                        }
                        current.IsThumbnailMoved = false;
                        Logger.Warn("{0} occurs {1}", ex.GetType(), ex.Message);
                        Logger.Warn(ex.StackTrace);
                        return;
                    }
                    else
                    {
                        throw;
                    }
                }
            }
            else
            {
                // At the end of the batch the enumerator is reset and walked again, so all state
                // changes in the batch are saved together. Marked files no longer match the
                // query's state filter.
                libraryAdapter.Invoke((MediaLibrary mediaLibrary) =>
                {
                    chunkIt.Reset();
                    while (chunkIt.MoveNext())
                    {
                        if (chunkIt.Current.IsThumbnailMoved)
                        {
                            chunkIt.Current.File.ThumbnailState = ThumbnailState.HasThumbnailInSmm;
                        }
                    }
                    mediaLibrary.Save();
                }, DispatcherPriority.Normal);

                chunkIt.Dispose();
                chunkIt = null;

                // Loops back to query the next page after startPkFile.
                activeSubTask = QueryFiles;
            }
        }

        /// <summary>
        /// Returns true only when the new store lacks this size, the old store has it, and the old
        /// provider returned a file that was opened and handed to PutThumbnail.
        /// </summary>
        private bool TransferThumbnail(IMediaPath filePath, MediaObjectId mid, ThumbnailSize tnSize, DateTime lastModificationTime)
        {
            //Check whether the new thumbnail is existing 
            if (newThumbnailProvider.IsThumbnailExisting(filePath, tnSize, lastModificationTime))
            {
                return false;
            }

            if (!oldThumbnailProvider.IsThumbnailExisting(filePath, tnSize, lastModificationTime))
            {
                return false;
            }

            Stream stream = null;

            // A null result means there is no source file, so nothing is copied and false is
            // returned.
            var nativeFileResult = oldThumbnailProvider.GetThumbnail(mid, tnSize, lastModificationTime, GmdsUpdate.Disallow, ThumbnailExtraction.DoNotCreate);
            if (nativeFileResult != null)
            {
                // The file is opened read-only, and the finally block disposes it whether or not
                // PutThumbnail throws.
                stream = new FileStream(nativeFileResult.FindUri().LocalPath, FileMode.Open, FileAccess.Read);

                try
                {
                    newThumbnailProvider.PutThumbnail(mid, tnSize, lastModificationTime, stream);
                }
                catch (ThumbnailProviderException)
                {
                }
                finally
                {
                    stream.Dispose();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// One query row plus IsThumbnailMoved, which UpgradeFile sets per file and the
        /// end-of-batch pass reads.
        /// </summary>
        internal class FileEntity
        {
            public File File { get; set; }
            public long FolderId { get; set; }
            public string VolumeId { get; set; }
            public string folderName { get; set; }
            public bool IsThumbnailMoved { get; set; }
        }
    }
}
