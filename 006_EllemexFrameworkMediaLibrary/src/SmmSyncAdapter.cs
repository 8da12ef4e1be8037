namespace Ellemex.Framework.MediaLibrary
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Ellemex.Framework.SmmBasics;
    using Ellemex.Framework.SmmContracts;
#if FEATURE_TASK
    using Ellemex.Framework.Toolkit;
    using Ellemex.Framework.Toolkit.TaskScheduling;
#endif

    /// <summary>
    /// Provides support for sharing global information between multiple instances
    /// </summary>
    /// <remarks>
    /// This handles the sync of library modifications when another instance of the same
    /// (or derived) program has gone ahead with a modification.
    /// </remarks>
    internal class SmmSyncAdapter : IDisposable
    {
        private Dictionary<int, DateTime> MedialibSavingProcesses = new Dictionary<int, DateTime>();

        private LibraryAdapter libraryAdapter;

        /// <summary>
        /// Enables blocking of scanning tasks from tasks in different processes.
        /// </summary>
        private BlockingTask currentBlockingTask;

        /// <summary>
        /// The blockingTask lock.
        /// </summary>
        private object currentBlockingTaskLock = new object();

        /// <summary>
        /// Holds the current sync task, if active.
        /// </summary>
        private SmmSyncTask currentSyncTask;

        /// <summary>
        /// Holds the current sync task's lock.
        /// </summary>
        private object currentSyncTaskLock = new object();

        /// <summary>
        /// Initializes static members of the <see cref="SmmSyncAdapter" /> class.
        /// </summary>
        static SmmSyncAdapter()
        {
            MedialibSavingTimeout = new TimeSpan(0, 0, 5);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SmmSyncAdapter" /> class.
        /// </summary>
        /// <param name="libraryAdapter">LibraryAdapter instance that uses this SmmSyncAdapter.</param>
        internal SmmSyncAdapter(LibraryAdapter libraryAdapter)
        {
            this.libraryAdapter = libraryAdapter;
            libraryAdapter.SimpleIpc.MessageReceived += this.IpcMessageReceived;
            libraryAdapter.GlobalMetadataProvider.MetadataChanged += this.GmdpChangeEventHandler;
        }

        /// <summary>
        /// Cleans up the SMM sync adapter.
        /// </summary>
        public void Dispose()
        {
            lock (this.currentBlockingTaskLock)
            {
                if (this.currentBlockingTask != null)
                {
                    this.currentBlockingTask.Dispose();
                    this.currentBlockingTask = null;
                }
            }

            lock (this.currentSyncTaskLock)
            {
                if (this.currentSyncTask != null)
                {
                    this.currentSyncTask.Dispose();
                    this.currentSyncTask = null;
                }
            }

            this.libraryAdapter.GlobalMetadataProvider.MetadataChanged -= this.GmdpChangeEventHandler;
            this.libraryAdapter.SimpleIpc.MessageReceived -= this.IpcMessageReceived;
            this.libraryAdapter = null;
        }

        /// <summary>
        /// Initializes and starts a SmmSynchronize run.
        /// </summary>
        /// <param name="completedHandler"> The completed Handler, callled when finished.</param>
        /// <returns>The Task scheduled.</returns>
        public Task SmmSynchronize(EventHandler<TaskCompletedEventArgs> completedHandler = null)
        {
            SmmSyncTask task = null;

            if (this.IsSmmSynchronizeAllowed())
            {
                task = new SmmSyncTask(this.libraryAdapter, this.libraryAdapter.GlobalMetadataProvider, this.libraryAdapter.ObjectIdPathMapper, 10);

                if (completedHandler != null)
                {
                    task.Completed += completedHandler;
                }

                lock (this.currentSyncTaskLock)
                {
                    this.currentSyncTask = task;
                }

                this.libraryAdapter.SimpleIpc.Broadcast(SimpleIpcMessage.BeginSynchronize);
                this.libraryAdapter.TaskScheduler.Add(task);
            }

            return task;
        }

        /// <summary>
        /// Updates the medialib saving processes.
        /// </summary>
        /// <param name="e">The parameter is of type Ellemex.Framework.SmmContracts.ISimpleIpcEventArgs.</param>
        private void UpdateMedialibSavingProcesses(ISimpleIpcEventArgs e)
        {
            lock (MedialibSavingProcesses)
            {
                switch (e.Message)
                {
                    case SimpleIpcMessage.SavingMedialib:
                        MedialibSavingProcesses.Remove(e.SenderId);
                        MedialibSavingProcesses.Add(e.SenderId, DateTime.Now);
                        break;
                    case SimpleIpcMessage.SavingMedialibEnded:
                        MedialibSavingProcesses.Remove(e.SenderId);
                        break;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether "SmmSynchronize" is currently prevented.
        /// </summary>
        /// <value>
        /// <c>true</c> if smm synchronize is currently blocked; otherwise, <c>false</c>.
        /// </value>
        internal bool PreventSmmSynchronize
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether "TrySave" is currently prevented.
        /// </summary>
        /// <value>
        /// <c>true</c> if trySave is currently blocked; otherwise, <c>false</c>.
        /// </value>
        internal bool PreventTrySave
        {
            get;
            set;
        }

        /// <summary>
        /// Checks if we are currently allowed to call <c>SmmSynchronize()</c>.
        /// </summary>
        /// <returns>
        /// True if the current SyncTask is completed and we're currently not supposed to block.
        /// </returns>
        internal bool IsSmmSynchronizeAllowed()
        {
            bool isAllowed;

            lock (this.currentSyncTaskLock)
            {
                isAllowed = !this.PreventSmmSynchronize && (this.currentSyncTask == null || this.currentSyncTask.IsCompleted);
            }

            if (isAllowed)
            {
                lock (MedialibSavingProcesses)
                {
                    isAllowed = !MedialibSavingProcesses.Any();

                    if (!isAllowed)
                    {
                        var deadProcessIds = new List<int>();
                        foreach (int key in MedialibSavingProcesses.Keys)
                        {
                            if (DateTime.Now - MedialibSavingProcesses[key] > MedialibSavingTimeout)
                            {
                                deadProcessIds.Add(key);
                            }
                        }
                        foreach (int key in deadProcessIds)
                        {
                            MedialibSavingProcesses.Remove(key);
                        }
                        isAllowed = !MedialibSavingProcesses.Any();
                    }
                }
            }

            return isAllowed;
        }

        /// <summary>
        /// Blocks new scanning tasks for the duration of our "SmmSync".
        /// </summary>
        internal void BlockScanningTasks()
        {
            lock (this.currentBlockingTaskLock)
            {
                if (this.currentBlockingTask == null || this.currentBlockingTask.IsCompleted)
                {
                    this.currentBlockingTask = new BlockingTask(TaskPriority.Immediate, this.libraryAdapter.SimpleIpc, SimpleIpcMessage.BlockingStart, SimpleIpcMessage.BlockingEnd, "BlockingTask", 20000, false);
                    this.libraryAdapter.TaskScheduler.Add(this.currentBlockingTask);
                }
            }
        }

        /// <summary>
        /// Called if inter-process-communication reported a message.
        /// </summary>
        /// <param name="sender">The <see cref="SimpleIpc"/> instance reporting that message.</param>
        /// <param name="e">The event arguments for the IPC message reveiced event.</param>
        private void IpcMessageReceived(object sender, ISimpleIpcEventArgs e)
        {
            switch (e.Message)
            {
                case SimpleIpcMessage.FromGdpMetadataChanged:
                case SimpleIpcMessage.FromGdpMetadataRemoved:
                    this.SmmSynchronize();
                    break;
                case SimpleIpcMessage.SavingMedialib:
                case SimpleIpcMessage.SavingMedialibEnded:
                    this.UpdateMedialibSavingProcesses(e);
                    break;
                case SimpleIpcMessage.BeginSynchronize:
                    if (e.SenderId != this.libraryAdapter.SimpleIpc.SenderId)
                    {
                        this.BlockScanningTasks();
                    }

                    break;
            }
        }

        /// <summary>
        /// Processes the GMDS Metadata changed event from the GDP.
        /// </summary>
        /// <param name="sender">The GlobalMetadataProvider.</param>
        /// <param name="args">Change information args.</param>
        private void GmdpChangeEventHandler(object sender, IMetadataChangedEventArgs args)
        {
            if (this.PreventTrySave || !this.libraryAdapter.GetMediaLibrary().TrySaveIfInSyncWithGmds(args))
            {
                this.libraryAdapter.SimpleIpc.Broadcast(SimpleIpcMessage.SavingMedialibEnded);
                this.SmmSynchronize();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating how long we should wait for while blocking new Medialib-related Operations caused by an earlier SaveOperation in remote processes
        /// </summary>
        internal static TimeSpan MedialibSavingTimeout { get; set; }
    }
}
