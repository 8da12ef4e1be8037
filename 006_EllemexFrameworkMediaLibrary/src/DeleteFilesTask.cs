/*
 * Removes files from the media library in the background, in one of two modes chosen by the
 * constructor: for a folder it repeatedly queries that folder's files flagged IsFileDeleting, and
 * for a given list it pages through the list. Each ProcessChunk call either fetches a block of up
 * to 4096 files into files2Process or handles up to 2048 of them and saves. In folder mode files
 * are marked IsFileDeleted rather than deleted, and the folder itself is deleted once a query
 * finds nothing left; in list mode each file is deleted from the entity context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using Ellemex.Framework.SmmBasics;

namespace Ellemex.Framework.MediaLibrary
{
    internal class DeleteFilesTask : Task
    {
        private const int queryBlockSize = 4096;
        private const int saveBlockSize = 2048;

        private LibraryAdapter libraryAdapter;
        /// <summary>
        /// Current block; it starts empty so the first ProcessChunk call fetches a block instead of
        /// processing one.
        /// </summary>
        private List<File> files2Process = new List<File>();
        /// <summary>
        /// Index in files2Process of the next file to handle; reset to 0 whenever a new block is
        /// fetched.
        /// </summary>
        private int startIndex = 0;
        private Folder folder4Del;
        private List<File> files4Del;
        /// <summary>
        /// List mode only: how far into files4Del blocks have already been taken.
        /// </summary>
        private int files4DelIndex = 0;
        private int taskIdentity;

        public DeleteFilesTask(LibraryAdapter adapter, Folder folder, int taskId)
            : base(TaskPriority.Idle)
        {
            libraryAdapter = adapter;
            taskIdentity = taskId;
            folder4Del = folder;
        }

        public DeleteFilesTask(LibraryAdapter adapter, IEnumerable<File> files, int taskId)
            : base(TaskPriority.Idle)
        {
            libraryAdapter = adapter;
            taskIdentity = taskId;
            files4Del = new List<File>(files);
        }

        protected override bool ProcessChunk()
        {
            // The current block is used up, or none exists yet, so this call only fetches the next
            // block and returns false if it is empty.
            if (startIndex >= files2Process.Count)
            {
                startIndex = 0;
                libraryAdapter.Invoke(
                    mediaLibrary =>
                    {
                        // Fetch new block of files
                        if (folder4Del != null)
                        {
                            // Handled files lose IsFileDeleting and so drop out of this query,
                            // which is why each fetch takes the first block again instead of
                            // skipping ahead.
                            var files = from file in mediaLibrary.Entities.File
                                        where (file.StateInternal & (int)FileStates.IsFileDeleting) != 0 && file.FKFolder == folder4Del.PKFolder
                                        select file;
                            // Take first block
                            files2Process = files.Take(queryBlockSize).ToList();
                        }
                        else
                        {
                            // Example: 5000 files give blocks of 4096 and then 904, after which
                            // count is 0 and the empty block ends the work.
                            var count = Math.Min(files4Del.Count - files4DelIndex, queryBlockSize);
                            if (count > 0)
                            {
                                files2Process = files4Del.GetRange(files4DelIndex, count);
                                files4DelIndex += count;
                            }
                            else
                            {
                                files2Process = new List<File>();
                            }
                        }

                        // Only in folder mode does an empty block also remove the folder; an
                        // InvalidOperationException from that is ignored and the empty block is
                        // still reported.
                        if (!files2Process.Any() && folder4Del != null)
                        {
                            try
                            {
                                mediaLibrary.Entities.DeleteObject(folder4Del);
                                mediaLibrary.Save();
                            }
                            catch (InvalidOperationException)
                            { }
                        }
                         
                    },
                    DispatcherPriority.Normal);
                // No more?
                return files2Process.Any();
            }
            libraryAdapter.Invoke(
                mediaLibrary =>
                {
                    var deletedFiles = new List<File>();
                    // Don't iterate beyond the end
                    int n = startIndex;
                    // Example: with a block of 4096, two calls handle indexes 0 to 2047 and 2048
                    // to 4095, and the next call sees startIndex 4096 and fetches again.
                    for (; n < startIndex + saveBlockSize; n++)
                    {
                        if (n == files2Process.Count)
                        {
                            break;
                        }
                        try
                        {
                            deletedFiles.Add(files2Process[n]);
                            if (folder4Del != null)
                            {
                                // Sets IsFileDeleted and clears IsFileDeleting, which keeps the
                                // file out of the next folder query.
                                files2Process[n].State |= FileStates.IsFileDeleted;
                                files2Process[n].State = files2Process[n].State & ~FileStates.IsFileDeleting;
                            }
                            else
                            {
                                mediaLibrary.Entities.DeleteObject(files2Process[n]);
                            }

                        }
                        catch (InvalidOperationException)
                        { }
                    }
                    startIndex = n;
                    if (!deletedFiles.Any())
                    {
                        return;
                    }
                    if (folder4Del != null)
                    {
                        mediaLibrary.ReportFilesChanged(null, null, deletedFiles, DateTime.Now);
                    }
                    // Runs in both modes for every file added to deletedFiles in this slice,
                    // before the single save.
                    FileTag2.DeleteEntrySync(mediaLibrary, deletedFiles.Select(f => f.PKFile).ToArray(), FileTagType.File);
                    mediaLibrary.Save();
                },
                DispatcherPriority.Normal);
            return true;
        }

        public int TaskIdentity
        {
            get { return taskIdentity; }
        }
    }
}
