/*
 * Marks files for deletion in the background so that DeleteFilesTask can find them. For a folder
 * it repeatedly fetches up to 4096 of the folder's files that lack IsFileDeleting; for a list it
 * works through the files given to the constructor. Each ProcessChunk call either fetches a block
 * or flags up to 2048 of its files and saves them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using Ellemex.Framework.SmmBasics;

namespace Ellemex.Framework.MediaLibrary
{
    internal class ResetFileStateTask : Task
    {
        private const int queryBlockSize = 4096;
        private const int saveBlockSize = 2048;

        private LibraryAdapter libraryAdapter;
        private Folder folder2Delete;
        /// <summary>
        /// Starts empty in folder mode so the first call fetches; in list mode it holds all files
        /// and is never fetched again.
        /// </summary>
        private List<File> files2Delete = new List<File>();
        private int startIndex = 0;

        public ResetFileStateTask(Folder folder, LibraryAdapter adapter)
            : base(TaskPriority.Idle)
        {
            folder2Delete = folder;
            libraryAdapter = adapter;
        }

        public ResetFileStateTask(IEnumerable<File> files, LibraryAdapter adapter)
            : base(TaskPriority.Idle)
        {
            files2Delete = new List<File>(files);
            libraryAdapter = adapter;
        }
        protected override bool ProcessChunk()
        {
            if (startIndex >= files2Delete.Count)
            {
                startIndex = 0;
                // List mode: once the list is done there is nothing to fetch, so the call returns
                // false; an empty list does so on the first call.
                if (folder2Delete == null)
                {
                    return false;
                }
                libraryAdapter.Invoke(
                    mediaLibrary =>
                    {
                        // Fetch new block of files
                        var files = from file in mediaLibrary.Entities.File
                                    where file.FKFolder == folder2Delete.PKFolder && (file.StateInternal & (int)FileStates.IsFileDeleting) == 0
                                    select file;
                        // Take first block
                        files = files.Take(queryBlockSize);
                        // Flagged files drop out of this query, so taking the first block again
                        // moves forward; an empty result makes this call return false.
                        files2Delete = files.ToList();
                    },
                    DispatcherPriority.Normal);

                // No more?
                return files2Delete.Any();
            }
            libraryAdapter.Invoke(
                mediaLibrary =>
                {
                    // Files flagged as part of a folder also get IsFolderDeleting, which EraseAll
                    // uses to find folders whose removal must resume.
                    var fileStates = FileStates.IsFileDeleting;
                    if (folder2Delete != null)
                    {
                        fileStates |= FileStates.IsFolderDeleting;
                    }
                    // Don't iterate beyond the end
                    int n = startIndex;
                    for (; n < startIndex + saveBlockSize; n++)
                    {
                        if (n == files2Delete.Count)
                        {
                            break;
                        }
                        // Example: a block of 4096 is flagged over two calls of 2048 each, each
                        // call followed by a save.
                        files2Delete[n].State |= fileStates;
                    }
                    startIndex = n;
                    mediaLibrary.Save();
                },
                DispatcherPriority.Normal);
            return true;
        }
    }
}
