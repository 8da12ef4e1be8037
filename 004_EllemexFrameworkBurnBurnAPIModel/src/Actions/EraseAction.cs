/*
 * Erases a rewritable disc in the context's target drive as an action of the burn context. Start
 * asks the device for an estimated erase time, starts the engine's erase and hands the returned
 * progress object to an EraseProcess, which runs on its own thread. Abort support is taken from
 * that progress object. ProcessFinished clears the running and abort flags and reports success or
 * failure to the context. Prepare resets the progress before a run and Done resets it after, also
 * releasing the EraseProcess; both refuse while the erase is running.
 */
using System;
using System.Runtime.InteropServices;

namespace Ellemex.Framework.Burn.BurnAPIModel.Actions
{
    internal sealed class EraseAction : ActionCommon, Ellemex.Framework.Burn.ViewModel.IAction, IDisposable, IActionInternal
    {
        /// <summary>
        /// Created by each Start and given this action; Abort forwards to it, and it is disposed on
        /// a failed start, by Done or by Dispose.
        /// </summary>
        private EraseProcess eraseProcess;
        private bool _disposed;

        public EraseAction(Ellemex.Framework.Burn.ViewModel.BurnContext context)
            : base(context)
        {
            // Empty
        }

        /// <summary>
        /// A disc that is absent or of any type other than the two rewritable ones fails the check;
        /// a missing disc yields false without its type being read.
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
				Ellemex.Framework.Toolkit.Logger.Debug("EraseAction.CheckPrecondition", "It is not possible to start an erase process on the virtual \"Image Recorder\"!");
				ReactOnPreconditionResult(false);
                return false;
            }
			
			// check if media is erasable
			bool mediaOK =	(cachedTargetDevice.CurrentDiscInDrive != null) && 
							((cachedTargetDevice.CurrentDiscInDrive.CurrentDiscType == Ellemex.Framework.Burn.ViewModel.DiscType.ReWritable) ||
							 (cachedTargetDevice.CurrentDiscInDrive.CurrentDiscType == Ellemex.Framework.Burn.ViewModel.DiscType.SingleLayer_ReWritable));
			ReactOnPreconditionResult( mediaOK );
			return mediaOK;
        }

		override public void Start()
        {
			CheckPossibilityToStart();

			// A refusal throws before any process is created, so the cleanup below does not run.
			if (!burnContext.ActionStarting(this))
				throw new InvalidOperationException("Cannot start new action");
			
			try
			{
				eraseProcess = new EraseProcess(burnContext, this);
				try
				{
					// FullErase selects the erase mode both for the estimate and for the erase
					// itself; ProcessFinished resets the estimate to 0.
					burnContext.EstimatedEraseTime = ((BurnAPIDevice)cachedTargetDevice).AssociatedBurnEngineDeviceHandle.GetEstimatedEraseTime(burnContext.FullErase);
					eraseProcess.BurnEngineProgress = ((BurnAPIDevice)cachedTargetDevice).AssociatedBurnEngineDeviceHandle.EraseDisc(burnContext.FullErase);
					// Abort support comes from the engine's progress object rather than being
					// fixed. The flags are set before the thread starts, since an erase that ends
					// at once clears them in ProcessFinished.
					CanAbort = eraseProcess.BurnEngineProgress.CanAbort();
					IsRunning = true;
					burnContext.IsAbortable = CanAbort;
					eraseProcess.StartThread();
				}
				catch (COMException)
				{
					// The inner handlers only log the cause by exception type and rethrow; the
					// outer handler does the cleanup.
					Ellemex.Framework.Toolkit.Logger.Error("EraseAction.COM", "Could not access IOpticalDevice interface");
					throw;
				}
				catch (InvalidOperationException)
				{
					Ellemex.Framework.Toolkit.Logger.Error("EraseAction.InvalidOperationException", "No BurnEngine Compilation given!");					
					throw;
				}
				catch (InvalidCastException)
				{
					Ellemex.Framework.Toolkit.Logger.Error("EraseAction.InvalidCastException", "The CachedTargetDevice is not from the type 'BurnAPIDevice'");					
					throw;
				}
				// Reached only when the thread was started without an exception.
				burnContext.ActionRuns(this);
			}
			catch (Exception)
			{
				// Disposes the half-built process, resets both running flags and the context's
				// abort flag, and reports the failure before rethrowing.
				eraseProcess.Dispose();
				eraseProcess = null;
				CanAbort = false;
				IsRunning = false;
				burnContext.IsAbortable = false;
				burnContext.ActionFailed(this);
				throw;
			}
        }

        /// <summary>
        /// Valid only while running with a process present. NullReferenceException and COMException
        /// from the process are logged and rethrown; other exceptions pass through unlogged.
        /// </summary>
        override public void Abort()
        {
			if (!IsRunning)
				throw new InvalidOperationException("Action not started yet.");
			if (eraseProcess == null)
				throw new InvalidOperationException("Invalid internal state.");

			try
			{
				eraseProcess.Abort();
			}
			catch (NullReferenceException)
			{
				Ellemex.Framework.Toolkit.Logger.Warn("EraseAction.Abort", "Could not abort Erase process --> NullReferenceException");				
				throw;			
			}
			catch (COMException)
			{
				Ellemex.Framework.Toolkit.Logger.Warn("EraseAction.Abort", "Could not abort Erase process --> COMException");
				throw;
			}			
        }

		public Ellemex.Framework.Burn.ViewModel.ActionType ActionType
		{
			get { return Ellemex.Framework.Burn.ViewModel.ActionType.Erase; }
		}

		/// <summary>
		/// Resets EraseProgress to 0 so a new run starts from zero; throws if an erase is running.
		/// </summary>
		public void Prepare()
		{
			if (IsRunning)
			{
				Ellemex.Framework.Toolkit.Logger.Warn("It is not allowed to call Prepare on an already running action!");
				throw new InvalidOperationException("It is not allowed to call Prepare on an already running action!");
			}
			burnContext.EraseProgress = 0;

			Ellemex.Framework.Toolkit.Logger.Test("Erase action:  Prepare has been called");
		}

		public void Done()
		{
			if (IsRunning)
			{
				Ellemex.Framework.Toolkit.Logger.Warn("It is not allowed to mark a process as done, while it is still running!");
				throw new InvalidOperationException("It is not allowed to mark a process as done, while it is still running!");
			}
			burnContext.EraseProgress = 0;
			burnContext.IsAbortable = false;
			burnContext.CurrentAction = null;
			ReleaseManagedResources();

			Ellemex.Framework.Toolkit.Logger.Test("Erase action has been marked as done!");
		}

		/// <summary>
		/// Clears the estimate and the running and abort flags before the context is told the
		/// outcome, so the context sees a stopped, non-abortable action.
		/// </summary>
		public void ProcessFinished(bool successfully)
        {
			burnContext.EstimatedEraseTime = 0;
			CanAbort = false;
            IsRunning = false;
            burnContext.IsAbortable = false;
            if (successfully)
                burnContext.ActionSucceeded(this);
            else
                burnContext.ActionFailed(this);
        }

        #region IDisposable

        private static void ReleaseUnmanagedResources()
        {
            // Release unmanaged resources.
        }

        /// <summary>
        /// The running and abort flags are reset here only when a process existed.
        /// </summary>
        private void ReleaseManagedResources()
        {
            // Release managed resources.
            if (eraseProcess != null)
            {
                eraseProcess.Dispose();
                eraseProcess = null;
                IsRunning = false;
                CanAbort = false;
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
