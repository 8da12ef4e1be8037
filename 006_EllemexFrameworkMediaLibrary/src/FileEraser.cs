/*
 * Starts erasure of files and folders and reports when each erasure ends. DeleteFiles and
 * DeleteFolder first schedule a ResetFileStateTask that flags the files, then schedule a
 * DeleteFilesTask through Erase; EraseAll schedules only the delete step, for folders whose files
 * already carry IsFolderDeleting. Each delete task gets an id from a shared counter, which is
 * returned to the caller and raised again in ErasingCompleted when that task completes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellemex.Framework.SmmBasics;
using System.Threading;

namespace Ellemex.Framework.MediaLibrary
{
    public class ErasingCompletedEventArgs : EventArgs
    {
        public ErasingCompletedEventArgs(int taskId)
        { 
            TaskId = taskId;
        }

        public int TaskId { get; set; }
    }

    internal class FileEraser
    {
        LibraryAdapter libraryAdapter;
        int startId = 0;
        public event EventHandler<ErasingCompletedEventArgs> ErasingCompleted;
        public FileEraser(LibraryAdapter adapter)
        {
            libraryAdapter = adapter;
        }

        /// <summary>
        /// Returns 0 for null or empty input with nothing scheduled; otherwise the id of the delete
        /// task.
        /// </summary>
        public int DeleteFiles(IEnumerable<File> files)
        {
            if (files == null || !files.Any())
            {
                return 0;
            }
            // Added to the scheduler before the delete task, so flagging is queued first.
            var task = new ResetFileStateTask(files, libraryAdapter);
            libraryAdapter.TaskScheduler.Add(task);
            return Erase(files);
        }
        public int DeleteFolder(Folder folder)
        {
            if (folder == null)
            {
                return 0;
            }
            var task = new ResetFileStateTask(folder, libraryAdapter);
            libraryAdapter.TaskScheduler.Add(task);
            return Erase(folder);
        }

        public IEnumerable<int> EraseAll(MediaLibrary mediaLibrary)
        {
            // Holds one task id per folder found; it stays empty when no flagged files remain.
            var result = new List<int>();
            // Finds folders that still have files flagged IsFolderDeleting and restarts their
            // removal, one job for each folder however many of its files are flagged.
            var fileInDelete = (from folder in mediaLibrary.Entities.Folder
                        from file in mediaLibrary.Entities.File
                        where (file.StateInternal & (int)FileStates.IsFolderDeleting) != 0 && file.FKFolder == folder.PKFolder
                        select folder).Distinct();
            foreach (Folder folder in fileInDelete)
            {
                result.Add(Erase(folder));
            }
            return result;
        }

        public int Erase(Folder folder)
        {
            // Interlocked keeps ids distinct when Erase is called from several threads; ids count
            // up from 1.
            int taskId = Interlocked.Increment(ref startId);
            var task = new DeleteFilesTask(libraryAdapter, folder, taskId);
            task.Completed += OnTaskComplete;
            libraryAdapter.TaskScheduler.Add(task);
            return taskId;
        }

        public int Erase(IEnumerable<File> files)
        {
            int taskId = Interlocked.Increment(ref startId);
            var task = new DeleteFilesTask(libraryAdapter, files, taskId);
            task.Completed += OnTaskComplete;
            libraryAdapter.TaskScheduler.Add(task);
            return taskId;
        }

        /// <summary>
        /// Unsubscribes from the finished task and passes its id on, but both steps happen only
        /// when ErasingCompleted has subscribers.
        /// </summary>
        private void OnTaskComplete(object sender, TaskCompletedEventArgs args)
        {
            if (ErasingCompleted != null)
            {
                var deleteTask = args.Task as DeleteFilesTask;
                if (deleteTask != null)
                {
                    deleteTask.Completed -= OnTaskComplete;
                    ErasingCompleted(this, new ErasingCompletedEventArgs(deleteTask.TaskIdentity));
                }
            }
        }
    }
}
