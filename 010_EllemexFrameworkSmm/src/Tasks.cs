/*
 * Runs background work in small steps on one scheduler thread. TaskScheduler keeps a list of added
 * tasks and on each turn picks the one with the lowest TaskPriority value and calls its Run once.
 * When Run returns false or throws, the scheduler removes the task and calls Complete, which
 * raises Completed. MutexTask wraps this in a named system mutex taken on the first Run and
 * released on completion, and BlockingTask occupies that mutex for a fixed time. The list is
 * shared between callers of Add and Shutdown and the worker thread, guarded by a lock on the list
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ellemex.Framework.SmmContracts;

namespace Ellemex.Framework.SmmBasics
{
    /// <summary>
    /// The scheduler orders by enum value, so Sync (0) runs first and Lowest (5) only when nothing
    /// else waits.
    /// </summary>
    public enum TaskPriority { Sync, Immediate, High, Low, Idle, Lowest }

    public class TaskCompletedEventArgs : EventArgs
    {
        public TaskCompletedEventArgs(Task task)
        {
            Task = task;
        }

        public Task Task { get; private set; }
    }

    /// <summary>
    /// Work done in chunks by a TaskScheduler: ProcessChunk runs until it returns false or the task
    /// is aborted, then the task completes.
    /// </summary>
    public abstract class Task : IDisposable
    {
        /// <summary>
        /// Volatile because Abort and Dispose may set it from a caller's thread while the scheduler
        /// thread reads it in Run.
        /// </summary>
        private volatile bool aborted;
        private volatile bool completed;

        protected Task(TaskPriority priority)
        {
            Priority = priority;
        }

        public event EventHandler<TaskCompletedEventArgs> Completed;

        public TaskPriority Priority { get; private set; }
        public bool IsAborted { get { return aborted; } }
        public bool IsCompleted { get { return completed; } }

        public void Abort()
        {
            aborted = true;
        }

        protected abstract bool ProcessChunk();

        /// <summary>
        /// Runs one chunk; false when the task is done.
        /// </summary>
        internal virtual bool Run()
        {
            // The flag is read only before a chunk starts, so an abort lands between chunks and
            // never interrupts one.
            return !aborted && ProcessChunk();
        }

        protected virtual void OnTaskCompleted()
        {
            // Set before handlers run so they see IsCompleted true; the handler is copied so an
            // unsubscribe on another thread cannot null it between check and call.
            completed = true;
            EventHandler<TaskCompletedEventArgs> handler = Completed;
            if (handler != null)
                handler(this, new TaskCompletedEventArgs(this));
        }

        internal void Complete()
        {
            OnTaskCompleted();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposing only marks the task aborted; its next Run returns false and the scheduler then
        /// removes and completes it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            aborted = true;
        }
    }

    /// <summary>
    /// A task that runs only while it holds the named mutex shared by the processes of the library.
    /// It broadcasts its start message when it gets the mutex; a derived task announces its end
    /// with EndMessage.
    /// </summary>
    public abstract class MutexTask : Task
    {
        private readonly SimpleIpcMessage startMessage;
        private readonly string name;
        private readonly int timeoutMilliseconds;
        private readonly bool broadcastStart;
        private Mutex mutex;

        protected MutexTask(TaskPriority priority, ISimpleIpc ipc, SimpleIpcMessage startMessage, SimpleIpcMessage endMessage, string name, int timeoutMilliseconds, bool broadcastStart = true)
            : base(priority)
        {
            Ipc = ipc;
            this.startMessage = startMessage;
            EndMessage = endMessage;
            this.name = name;
            this.timeoutMilliseconds = timeoutMilliseconds;
            this.broadcastStart = broadcastStart;
        }

        public ISimpleIpc Ipc { get; private set; }

        protected SimpleIpcMessage EndMessage { get; private set; }

        internal override bool Run()
        {
            // Created and waited for on the first Run only, on the scheduler thread; a mutex
            // belongs to the thread that took it, and Complete is called on that same thread.
            if (mutex == null)
            {
                // Every MutexTask with the same name, in this process or another, contends for one
                // system mutex.
                mutex = new Mutex(false, "Ellemex.MutexTask." + name);
                // An AbandonedMutexException still hands ownership to this thread, so it is
                // swallowed and the task proceeds as owner.
                try
                {
                    // On timeout Run returns false without any chunk, so the scheduler completes
                    // the task; the release in OnTaskCompleted then throws ApplicationException
                    // for a mutex not held, which is caught.
                    if (!mutex.WaitOne(timeoutMilliseconds))
                        return false;
                }
                catch (AbandonedMutexException)
                {
                }
                if (broadcastStart && Ipc != null)
                    Ipc.Broadcast(startMessage);
            }
            return base.Run();
        }

        protected override void OnTaskCompleted()
        {
            if (mutex != null)
            {
                try
                {
                    mutex.ReleaseMutex();
                }
                catch (ApplicationException)
                {
                }
                mutex.Dispose();
            }
            base.OnTaskCompleted();
        }
    }

    /// <summary>
    /// Holds the scheduler, and the mutex, for its timeout so that no other task starts meanwhile.
    /// </summary>
    public class BlockingTask : MutexTask
    {
        private readonly DateTime end;

        public BlockingTask(TaskPriority priority, ISimpleIpc ipc, SimpleIpcMessage startMessage, SimpleIpcMessage endMessage, string name, int timeoutMilliseconds, bool broadcastStart)
            : base(priority, ipc, startMessage, endMessage, name, timeoutMilliseconds, broadcastStart)
        {
            // The end time is fixed at construction, and the same timeout bounds the mutex wait:
            // with 5000 ms, a mutex taken after 2000 ms is held about 3000 ms more.
            end = DateTime.UtcNow.AddMilliseconds(timeoutMilliseconds);
        }

        protected override bool ProcessChunk()
        {
            // Sleeping 100 ms per chunk lets an abort or a higher-priority task act between
            // chunks, and may overshoot the end by about 100 ms.
            Thread.Sleep(100);
            return DateTime.UtcNow < end;
        }

        protected override void OnTaskCompleted()
        {
            // The end message goes out after the base releases the mutex, and also when the mutex
            // was never taken.
            base.OnTaskCompleted();
            if (Ipc != null)
                Ipc.Broadcast(EndMessage);
        }
    }

    /// <summary>
    /// Runs added tasks one chunk at a time on a thread of its own, the highest priority first.
    /// </summary>
    public class TaskScheduler
    {
        private readonly List<Task> tasks = new List<Task>();
        private readonly Thread thread;
        private volatile bool shutdown;

        public TaskScheduler(ISimpleIpc ipc)
        {
            Ipc = ipc;
            thread = new Thread(Work) { IsBackground = true, Name = "TaskScheduler" };
            thread.Start();
        }

        public ISimpleIpc Ipc { get; private set; }

        public void Add(Task task)
        {
            lock (tasks)
            {
                tasks.Add(task);
                Monitor.Pulse(tasks);
            }
        }

        /// <summary>
        /// Aborts the waiting tasks and waits for the running chunk to end.
        /// </summary>
        public void Shutdown()
        {
            // Work returns once it sees this flag, so aborted tasks stay in the list and their
            // Completed is never raised.
            shutdown = true;
            lock (tasks)
            {
                foreach (Task task in tasks)
                    task.Abort();
                Monitor.Pulse(tasks);
            }
            // Joining from the scheduler thread itself, for example in a Completed handler, would
            // wait forever, so it is skipped.
            if (Thread.CurrentThread != thread)
                thread.Join();
        }

        private void Work()
        {
            while (!shutdown)
            {
                Task task;
                lock (tasks)
                {
                    // Re-checked after each wake-up, since Shutdown pulses with no task to run.
                    while (tasks.Count == 0 && !shutdown)
                        Monitor.Wait(tasks);
                    if (shutdown) return;
                    // OrderBy is stable, so the earliest added wins among equal priorities and
                    // runs to its end before the next; a higher-priority task added later takes
                    // over at the next chunk.
                    task = tasks.OrderBy(t => t.Priority).First();
                }
                bool more;
                try
                {
                    more = task.Run();
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.TraceError(e.ToString());
                    // An exception ends the task like a false return: logged, removed and
                    // completed.
                    more = false;
                }
                if (!more)
                {
                    lock (tasks)
                        tasks.Remove(task);
                    // Called outside the lock, so Completed handlers do not hold up Add on other
                    // threads.
                    task.Complete();
                }
            }
        }
    }
}
