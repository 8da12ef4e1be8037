/*
 * Ejects the tray of the context's target drive as an action of the burn context. Start checks
 * preconditions, registers with the context and runs MoveTray on a BackgroundWorker.
 * ProcessCompleted then stores the engine's result in LastError and passes success or failure to
 * ProcessFinished, which clears IsRunning and tells the context. DoEject instead runs MoveTray on
 * the calling thread, without the context's start and finish calls. Done is allowed only after the
 * run has ended; it clears the context's current action and disposes the worker.
 */
using System;
using System.ComponentModel;

namespace Ellemex.Framework.Burn.BurnAPIModel.Actions
{
    internal sealed class EjectAction : ActionCommon, Ellemex.Framework.Burn.ViewModel.IAction, IDisposable, IActionInternal
    {
        /// <summary>
        /// Created anew by each Start; disposed and cleared by ReleaseManagedResources, reached
        /// through Done or Dispose.
        /// </summary>
        private BackgroundWorker trayMoveThread;
        private bool _disposed;

        public EjectAction(Ellemex.Framework.Burn.ViewModel.BurnContext context) : base(context)
        {
            // Empty
        }

        /// <summary>
        /// Fails on a failed base check or when the target is the image recorder; each path reports
        /// its result through ReactOnPreconditionResult before returning it.
        /// </summary>
        protected override bool CheckPrecondition(bool silent)
        {
			if (!base.CheckPrecondition(silent))
			{
				ReactOnPreconditionResult(false);
				return false;
			}

            if (cachedTargetDevice.IsImageRecorder)
			{
				Ellemex.Framework.Toolkit.Logger.Debug("EjectAction.CheckPrecondition", "It is not possible to eject the tray on the virtual \"Image Recorder\"!");
				ReactOnPreconditionResult(false);
				return false;
			}

			ReactOnPreconditionResult(true);
            return true;
        }

        override public void Start()
        {
			CheckPossibilityToStart();

			// A refusal from the context throws before IsRunning or the worker is touched, so
			// nothing needs undoing.
			if (!burnContext.ActionStarting(this))
				throw new InvalidOperationException("Cannot start new action");

			try
			{
				// A tray move cannot be aborted, which matches CanAbort returning false and Abort
				// always throwing.
				burnContext.IsAbortable = false;				

				trayMoveThread = new BackgroundWorker();
				trayMoveThread.WorkerSupportsCancellation = false;
				trayMoveThread.WorkerReportsProgress = false;
				trayMoveThread.DoWork += new DoWorkEventHandler(MoveTray);
				trayMoveThread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ProcessCompleted);
				// Set before the worker starts, since a move that ends at once clears it.
				IsRunning = true;
				trayMoveThread.RunWorkerAsync( );

				burnContext.ActionRuns(this);
			} 
			catch (Exception)
			{
				// Undoes IsRunning and reports the failure to the context before the exception is
				// rethrown to the caller.
				IsRunning = false;
				burnContext.ActionFailed(this);
				throw;
			}
		}

        /// <summary>
        /// Blocks the calling thread until TrayMove returns, and bypasses the worker and the
        /// context's notifications; exceptions from MoveTray reach the caller directly.
        /// </summary>
        internal bool DoEject()
        {
            bool result = true;
            DoWorkEventArgs e = new DoWorkEventArgs(null);
            MoveTray(this, e);
            if ((Ellemex.Framework.Burn.ViewModel.BurnError)e.Result == Ellemex.Framework.Burn.ViewModel.BurnError.TRAY_MOVE_USER_ABORT ||
                (Ellemex.Framework.Burn.ViewModel.BurnError)e.Result == Ellemex.Framework.Burn.ViewModel.BurnError.TRAY_MOVE_TIMEOUT)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Throws for a timeout or user abort, so on the worker those cases reach ProcessCompleted
        /// as e.Error rather than as a result; other results are stored in e.Result.
        /// </summary>
        private void MoveTray(object sender, DoWorkEventArgs e)
        {
            Ellemex.Framework.Burn.ViewModel.BurnError result;
            // TrayMove is always called with true by this action.
            bool eject = true;

			BurnAPIDevice device = (BurnAPIDevice)cachedTargetDevice;
			result = device.AssociatedBurnEngineDeviceHandle.TrayMove(eject);
			if (result == Ellemex.Framework.Burn.ViewModel.BurnError.TRAY_MOVE_TIMEOUT || result == Ellemex.Framework.Burn.ViewModel.BurnError.TRAY_MOVE_USER_ABORT)
				throw new InvalidOperationException("Could not move tray!");			 

            e.Result = result;     
        }

        /// <summary>
        /// An error is recorded as TRAY_MOVE_TIMEOUT whatever its cause, and the run fails.
        /// Otherwise the stored result becomes the final result, and only SUCCESS counts as
        /// success.
        /// </summary>
        private void ProcessCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
				burnContext.LastError.FinalResult = Ellemex.Framework.Burn.ViewModel.BurnError.TRAY_MOVE_TIMEOUT;
				ProcessFinished(false);
                Ellemex.Framework.Toolkit.Logger.Error("Process.Traymove", "Process Error:" + e.Error.Message);
                return;
            }

            if (e.Result != null)
            {
				burnContext.LastError.FinalResult = (Ellemex.Framework.Burn.ViewModel.BurnError)e.Result;
				ProcessFinished((Ellemex.Framework.Burn.ViewModel.BurnError)e.Result == Ellemex.Framework.Burn.ViewModel.BurnError.SUCCESS);
                Ellemex.Framework.Toolkit.Logger.Debug("Process.Traymove", "Tray move completed!");
            }
        }

        /// <summary>
        /// IsRunning is cleared before the context is notified, so code reacting to the finish can
        /// call Done without it throwing.
        /// </summary>
        public void ProcessFinished(bool successfully)
        {
            IsRunning = false;
            if (successfully)
                burnContext.ActionSucceeded(this);
            else
                burnContext.ActionFailed(this);
        }

		public void Prepare()
		{			
            // do nothing for eject process
		}

		/// <summary>
		/// Throws while a move is still running; afterwards clears the context's current action and
		/// releases the worker.
		/// </summary>
		public void Done()
        {
            if (IsRunning)
            {
                Ellemex.Framework.Toolkit.Logger.Warn("It is not allowed to mark a process as done, while it is still running!");
                throw new InvalidOperationException("It is not allowed to mark a process as done, while it is still running!");
            }
            burnContext.IsAbortable = false;
            burnContext.CurrentAction = null;
            ReleaseManagedResources();

			Ellemex.Framework.Toolkit.Logger.Test("Eject action has been marked as done!");
        }

        public override bool CanAbort
        {
            get { return false; }
        }

        public override void Abort()
        {
            throw new InvalidOperationException("It is not possible to abort a tray move action!");
        }

		public Ellemex.Framework.Burn.ViewModel.ActionType ActionType
		{
			get { return Ellemex.Framework.Burn.ViewModel.ActionType.Eject; }
		}

        #region IDisposable

        private static void ReleaseUnmanagedResources()
        {
            // Release unmanaged resources.
        }

        /// <summary>
        /// IsRunning is reset here only when a worker existed.
        /// </summary>
        private void ReleaseManagedResources()
        {
            // Release managed resources.
            if (trayMoveThread != null)
            {
                trayMoveThread.Dispose();
                trayMoveThread = null;
                IsRunning = false;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// _disposed makes repeated calls do nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    ReleaseManagedResources();
                }
                ReleaseUnmanagedResources();

                _disposed = true;
            }
        }

        #endregion
    }
}
