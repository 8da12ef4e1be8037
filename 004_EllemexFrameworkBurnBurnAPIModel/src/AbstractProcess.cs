/*
 * Runs a burn-engine progress object in the background and reports its outcome to the shared
 * BurnContext. The owner must set BurnEngineProgress before calling StartThread or Abort.
 * StartThread records whether the job can be aborted and starts the worker, where the subclass's
 * Polling runs and its reports reach UpdateProgress. When the worker ends, ProcessCompleted writes
 * the final result into LastError and tells the parent action whether it succeeded. Abort asks the
 * engine to stop and then requests worker cancellation. Dispose cancels and disposes the worker
 * and releases a COM progress object.
 */
using Ellemex.Framework.Burn.ViewModel;
using Ellemex.Framework.Toolkit;
using System;
using BurnAPILib;
using System.ComponentModel;
using System.Runtime.InteropServices;


namespace Ellemex.Framework.Burn.BurnAPIModel
{
    /// <summary>
    /// T is the burn-engine progress type; the code branches on ISimpleProgress and IBurnProgress.
    /// </summary>
    internal abstract class AbstractProcess<T> : IDisposable
    {
        /// <summary>
        /// Created once per process with cancellation and progress reporting enabled, so one worker
        /// serves every run.
        /// </summary>
        protected BackgroundWorker workerThread;

        /// <summary>
        /// Shared context that receives the abortable flag, the progress values and the final
        /// error.
        /// </summary>
        protected BurnContext parentContext;

        protected IActionInternal parentAction;

        protected bool _disposed;

        /// <summary>
        /// StartThread and Abort throw InvalidOperationException while this is still null.
        /// </summary>
        internal T BurnEngineProgress { get; set; }

        protected AbstractProcess(BurnContext parent, IActionInternal action)
        {
            this.parentContext = parent;
            this.parentAction = action;
            this.BurnEngineProgress = default(T);
            this.workerThread = new BackgroundWorker();
            this.workerThread.WorkerSupportsCancellation = true;
            this.workerThread.WorkerReportsProgress = true;

            // Handlers are attached only here, so later runs of the same worker reuse them without
            // adding duplicates.
            this.workerThread.DoWork += Polling;
            this.workerThread.ProgressChanged += UpdateProgress;
            this.workerThread.RunWorkerCompleted += ProcessCompleted;
        }

        protected abstract void Polling(object sender, DoWorkEventArgs e);

        protected abstract void UpdateProgress(object sender, ProgressChangedEventArgs e);

        /// <summary>
        /// Does nothing while the worker is idle. An ISimpleProgress that reports it cannot abort
        /// only gets a warning logged, and the worker keeps running.
        /// </summary>
        internal void Abort()
        {
            if (this.BurnEngineProgress == null)
            {
                throw new InvalidOperationException("No BurnEngineProgress given.");
            }
            if (this.workerThread.IsBusy)
            {
                if (this.BurnEngineProgress is ISimpleProgress)
                {
                    if ((this.BurnEngineProgress as ISimpleProgress).CanAbort())
                    {
                        (this.BurnEngineProgress as ISimpleProgress).Abort();
                        // The engine is told to abort first, and cancellation follows so that
                        // Polling can leave its wait loop.
                        this.workerThread.CancelAsync();
                    }
                    else
                    {
                        Logger.Warn("EraseProcess.Abort", "Erasing is not abortable");
                    }
                }
                else
                {
                    (this.BurnEngineProgress as IBurnProgress).Abort();
                    this.workerThread.CancelAsync();
                }
            }
        }

        internal void StartThread()
        {
            if (this.BurnEngineProgress == null)
            {
                throw new InvalidOperationException("No BurnEngineProgress given.");
            }
            if (this.BurnEngineProgress is ISimpleProgress)
            {
                // IsAbortable is set before the busy check, so a refused second start still
                // overwrites it.
                this.parentContext.IsAbortable = (this.BurnEngineProgress as ISimpleProgress).CanAbort();
            }
            else
            {
                this.parentContext.IsAbortable = true;
            }

            if (this.workerThread.IsBusy)
            {
                Logger.Debug("Process.StartThread", "Process already running.");
                throw new System.InvalidOperationException("Process already running.");
            }
            this.workerThread.RunWorkerAsync();
        }

        protected void ProcessCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A cancelled run is treated as an abort even if an error was also recorded, because
            // this branch is checked first.
            if (e.Cancelled)
            {
                if (this.BurnEngineProgress is IBurnProgress)
                {
                    // Only an IBurnProgress offers an error report; after an ISimpleProgress run,
                    // FinalErrorReport keeps its previous value.
                    this.parentContext.LastError.FinalErrorReport = (this.BurnEngineProgress as IBurnProgress).GetFinalErrorReport();
                }
                this.parentContext.LastError.FinalResult = BurnError.iBurnError_Abort;
                this.parentAction.ProcessFinished(false);
                Logger.Warn("Process.ProcessCompleted", "Process was canceled!");
                return;
            }
            if (e.Error != null)
            {
                this.parentContext.LastError.FinalResult = BurnError.iBurnError_Error;
                this.parentAction.ProcessFinished(false);
                Logger.Error("Process.ProcessCompleted", "Process Error:" + e.Error.Message);
                return;
            }
            if (this.BurnEngineProgress == null)
            {
                throw new InvalidOperationException("No Burnengine Progress has been given");
            }

            BurnAPILib.BurnAPILib_BurnError result;

            if (this.BurnEngineProgress is IBurnProgress)
            {
                this.parentContext.LastError.FinalErrorReport = (this.BurnEngineProgress as IBurnProgress).GetFinalErrorReport();
                result = (this.BurnEngineProgress as IBurnProgress).GetFinalError();
            }
            else 
            {
                result = (this.BurnEngineProgress as ISimpleProgress).GetFinalError();
            }
            this.parentContext.LastError.FinalResult = result;
            // The action counts as successful only when the final result equals iBurnError_OK; any
            // other engine code ends it as failed.
            this.parentAction.ProcessFinished(this.parentContext.LastError.FinalResult == BurnError.iBurnError_OK);
            Logger.Debug("BurnProcess.BurnProcessCompleted", "BurnProcess completed!");
        }

        private static void ReleaseUnmanagedResources()
        {
        }

        private void ReleaseManagedResources()
        {
            if (this.workerThread != null)
            {
                // Cancellation is requested before disposal so that a running Polling loop can see
                // CancellationPending and stop.
                this.workerThread.CancelAsync();
                this.workerThread.Dispose();
            }
            //release COM Objects
            if (this.BurnEngineProgress != null)
            {
                // Releases every runtime wrapper reference to the COM object, so no other holder
                // of the same wrapper may use it afterwards. A managed progress object is left to
                // the collector.
                if (Marshal.IsComObject(this.BurnEngineProgress)) Marshal.FinalReleaseComObject(this.BurnEngineProgress);
                // Once reset, later calls to StartThread or Abort throw instead of reaching the
                // released object.
                this.BurnEngineProgress = default(T);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing.
            if (!this._disposed)
            {
                if (disposing)
                {
                    ReleaseManagedResources();
                }
                ReleaseUnmanagedResources();
                this._disposed = true;
            }
        }

    }//end class
}//end NameSpace
