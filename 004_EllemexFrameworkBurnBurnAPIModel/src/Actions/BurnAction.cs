/*
 * Burns the context's compilation to its target device and manages recovery through a
 * MultiActionManager. Start has two paths. When a copy compilation's source drive is also the
 * target, it queues three work items in the manager and returns. Otherwise it checks
 * preconditions, registers with the context, creates a BurnProcess, lets the compilation fill it,
 * and starts its thread. ProcessFinished clears the running flags and reports success or failure
 * to the context. With automatic interaction on wrong media, it may first queue an eject-or-erase
 * item plus a repeat burn. Done and Dispose release the process and reset state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Ellemex.Framework.Burn.ViewModel;
using Ellemex.Framework.Toolkit;

namespace Ellemex.Framework.Burn.BurnAPIModel.Actions
{
	sealed class BurnAction : ActionCommon, IAction, IDisposable, IActionInternal
	{
		#region member
		/// <summary>
		/// Refreshed from the context by both CheckPrecondition and Start.
		/// </summary>
		private ICompilation _cachedCompilation;
		private BurnProcess _burnProcess;
		private MultiActionManager _multiActionManager;

		private bool _disposed;
		/// <summary>
		/// Saved by the multi-phase copy path so Abort can put them back into the context.
		/// </summary>
		private OpticalDevice _originalTargetDevice;
		private ICompilation _originalCompilation;
		#endregion

		#region Constructor/Deconstructor
		/// <summary>
		/// Construct an Action using an BurnContext.
		/// </summary>
		/// <param name="context">The context that shall be used for burning.</param>
		public BurnAction(BurnContext context)
			: base(context)
		{            
			CanAbort = false;
			// Nothing is abortable until Start has launched a process.
			context.IsAbortable = false;
            _multiActionManager = new MultiActionManager();
            // The manager works on the same context as this action.
            _multiActionManager.BurnContext = burnContext;
        }
        #endregion //Constructor

        /// <summary>
        /// Checks run in order: recorder and running state in the base, then compilation presence,
        /// then the compilation's own CanBurn. Every exit reports its result through
        /// ReactOnPreconditionResult so CanStart follows it.
        /// </summary>
        protected override bool CheckPrecondition(bool silent)
        {
            if (!base.CheckPrecondition(silent))
            {
                this.ReactOnPreconditionResult(false);
                return false;
            }
			_cachedCompilation = burnContext.Compilation;
			if (this._cachedCompilation == null)
			{
				if (!silent)
				{
					Logger.Warn("BurnAction.CheckPossibilityToStart", "No compilation given.");
				}
                this.ReactOnPreconditionResult(false);
				return false;
			}

			if (!_cachedCompilation.CanBurn(this.burnContext))
			{
                this.ReactOnPreconditionResult(false);
				return false;
			}
			this.ReactOnPreconditionResult(true);
            return true;
        }
		
		#region API Methods
		/// <summary>
		/// Starts the burning process.
		/// </summary>
		public override void Start()
		{
			// Re-read from the context instead of trusting values cached at the last precondition
			// check.
			this.cachedTargetDevice = burnContext.TargetDevice;
			_cachedCompilation = burnContext.Compilation;

			//Check whether source and target device are the same!
			if(_cachedCompilation is ICopyCompilation && ((_cachedCompilation as ICopyCompilation).SourceDrive == cachedTargetDevice))
			{
				//Start multi phase burn process for disc copy!
				Logger.Warn("BurnAction.Start", "Source and target device are the same!" +
				            "Starting a multi phase disc copy process!");
				_originalTargetDevice = this.cachedTargetDevice;
				_originalCompilation = this._cachedCompilation;
				WorkItem copyImageWorkItem = new WorkItem();
				copyImageWorkItem.Compilation = this._cachedCompilation;
				// Phase 1 writes the source into the compilation's temporary image recorder
				// instead of the shared drive.
				copyImageWorkItem.TargetDevice = (this._cachedCompilation as CopyCompilation).temporaryImageRecorder;
				copyImageWorkItem.Phase = MultiBurnProcessPhase.PhasePhase1;
				copyImageWorkItem.ActionIdentifier = WorkItem.ActionId.Burn;
				
				WorkItem waitForDiscWorkingItem = new WorkItem()
				{
					Compilation = this._cachedCompilation,
					TargetDevice = this.cachedTargetDevice,
					TargetMediaTypes = this._cachedCompilation.SupportedMediaTypes,
					Phase = MultiBurnProcessPhase.PhasePhase3,
					ActionIdentifier = WorkItem.ActionId.EjectAndWaitForDisc
				};
				
				WorkItem copyOverWorkItem = new WorkItem();
				// The copy-over item burns the temporary image compilation, named by
				// CopyOverImageFileName, to the real target.
				copyOverWorkItem.Compilation = (this._cachedCompilation as CopyCompilation).temporaryImageCompilation;
				copyOverWorkItem.TargetDevice = (this.cachedTargetDevice);
				copyOverWorkItem.TemporaryImageCompilationFileName =
					(_cachedCompilation as CopyCompilation).CopyOverImageFileName;
				copyOverWorkItem.Phase = MultiBurnProcessPhase.PhasePhase2;
				copyOverWorkItem.ActionIdentifier = WorkItem.ActionId.Burn;
				
				// Queued as image, then eject-and-wait, then copy-over.
				this._multiActionManager.AddWorkItem(copyImageWorkItem);
				this._multiActionManager.AddWorkItem(waitForDiscWorkingItem);
				this._multiActionManager.AddWorkItem(copyOverWorkItem);

				// This path skips CheckPossibilityToStart and ActionStarting and creates no
				// _burnProcess, so IsRunning and CanAbort stay unchanged.
				this._multiActionManager.Start();
				return;
			}

			this.CheckPossibilityToStart();

			// Outside the try block, so a refusal throws without the rollback or ActionFailed
			// below.
			if (!burnContext.ActionStarting(this))
			{
				throw new System.InvalidOperationException("Cannot start new action");
			}

			try
			{
				// An image recorder needs a destination file. An existing name is kept, otherwise
				// the context's name is used. If both are empty it throws, and the outer catch
				// reports the failure.
				if (this.cachedTargetDevice.IsImageRecorder)
				{
					if (!(this.cachedTargetDevice is ImageRecorder))
					{
						Logger.Error("ImageCompilation.BurnCompilation", "Used recorder seems not to be a valid Image Recorder!");
						throw new System.InvalidOperationException("Used recorder seems not to be a valid Image Recorder!");
					}
					ImageRecorder imageRecorder = this.cachedTargetDevice as ImageRecorder;
					if (String.IsNullOrEmpty(imageRecorder.DestinationImageFileName))
					{
						string fileName = burnContext.ImageRecorderFileName;
						if (String.IsNullOrEmpty(fileName))
						{
							throw new System.InvalidOperationException("A valid Image File name has to be given for the image recorder.");
						}
						imageRecorder.DestinationImageFileName = fileName;
					}
				}

				this._burnProcess = new BurnProcess(burnContext, this);

				// Passed by ref, so the compilation may replace the process instance before
				// StartThread is called on it.
				try
				{
					(this._cachedCompilation as AbstractCompilation).BurnCompilation(this.cachedTargetDevice, ref _burnProcess);

					// The running and abortable flags are set before the thread starts, since a
					// process that ends at once clears them in ProcessFinished. A failed start
					// clears them in the outer catch.
					CanAbort = true;
					IsRunning = true;
					this.burnContext.IsAbortable = true;
					this._burnProcess.StartThread();
				}
				catch (System.Runtime.InteropServices.COMException)
				{
					Logger.Error("BurnContext.Burn.COM", "COM Error during start of the burn process.");
					throw;
				}
				catch (System.ArgumentNullException)
				{
					Logger.Error("BurnContext.Burn.ArgumentNullException", "Invalid argument given!");
					throw;
				}
				catch (System.InvalidOperationException)
				{
					Logger.Error("BurnContext.Burn.InvalidOperationException", "Invalid operation!");
					throw;
				}

				// Reported only after the thread started without an exception.
				burnContext.ActionRuns(this);
			}
			catch (Exception)
			{
				// Rollback for any failure after ActionStarting: dispose a partly built process,
				// clear the flags, tell the context, and rethrow the original exception.
				if (this._burnProcess != null)
				{
					this._burnProcess.Dispose();
				}
				this._burnProcess = null;
				CanAbort = false;
				IsRunning = false;
				this.burnContext.IsAbortable = false;
				burnContext.ActionFailed(this);
				throw;
			}
		}

		public override void Abort()
		{
			// Both checks throw before anything is stopped.
			if (IsRunning == false)
			{
				throw new System.InvalidOperationException("Action not started yet.");
			}
			if (this._burnProcess == null)
			{
				throw new System.InvalidOperationException("Invalid internal state.");
			}

			try
			{
				//test whether multiactionmanager has to be stopped.
				if (this._multiActionManager != null && this._multiActionManager.ManagerState ==
				    System.Threading.ThreadState.Running)
				{
					this._multiActionManager.Stop();
					//Set back original device and compilation!
					if (this._originalTargetDevice != null)
					{
						this.burnContext.TargetDevice = this._originalTargetDevice;
					}
					if (this._originalCompilation != null)
					{
						this.burnContext.Compilation = this._originalCompilation;
					}
				}
				this._burnProcess.Abort();
			}
			catch (System.NullReferenceException)
			{
				Logger.Warn("BurnAction.Abort", "Could not abort Burn process --> NullReferenceException");
				throw;
			}
			catch (System.Runtime.InteropServices.COMException)
			{
				Logger.Warn("BurnAction.Abort", "Could not abort Burn process --> COMException");
				throw;
			}
		}
		#endregion

		#region IAction interface
		public ActionType ActionType
		{
			get { return ActionType.ActionBurn; }
		}

		public void Prepare()
		{
			// Prepare only resets progress and must not run while a burn is active.
			if (IsRunning)
			{
				Logger.Warn("It is not allowed to call Prepare on an already running action!");
				throw new InvalidOperationException("It is not allowed to call Prepare on an already running action!");
			}

			burnContext.BurnProgress = 0;
			Logger.Test("Burn action:  Prepare has been called");
		}

		public void Done()
		{
			if (IsRunning)
			{
				Logger.Warn("It is not allowed to mark a process as done, while it is still running!");
				throw new InvalidOperationException("It is not allowed to mark a process as done, while it is still running!");
			}

			// Clearing the destination forces the next image burn to pick up a fresh file name in
			// Start.
			if (cachedTargetDevice.IsImageRecorder)
			{
				ImageRecorder imageRecorder = this.cachedTargetDevice as ImageRecorder;
				//Delete the current destination so that the next burn process gets his own file.
				imageRecorder.DestinationImageFileName = "";
			}

			burnContext.BurnProgress = 0;
			burnContext.CurrentBurnPhase = BurnPhase.BurnPhaseNone;
			burnContext.CurrentSubBurnPhase = SubBurnPhase.SubBurnPhaseNone;
			// Burn display state in the context is reset to its idle values.
			burnContext.CurrentRecorderBufferState = new BurnContext.RecorderBufferState();
			burnContext.TransferItem = "";
			burnContext.TransferSpeed = 0;
			burnContext.IsAbortable = false;
			burnContext.CurrentAction = null;
			// The flags are only cleared here when a process exists; otherwise they keep their
			// current values.
			if (_burnProcess != null)
			{
				_burnProcess.Dispose();
				_burnProcess = null;
				IsRunning = false;
				CanAbort = false;
			}
			Logger.Test("Burn action has been marked as done!");
		}

		public void ProcessFinished(bool successfully)
		{
			// Cleared first, so the abort flags are already off when the context is told the
			// outcome.
			CanAbort = false;
			IsRunning = false;
			this.burnContext.IsAbortable = false;

			if (successfully)
			{
				burnContext.ActionSucceeded(this);
			}
			else if(burnContext.AutomaticUserInteractionOnWrongMedia)
			{
				Logger.Debug("BurnAction.ProcessFinished", "Wrong media type found!" +
				             "Starting the wait for disc process!");
				
				WorkItem waitForDiscWorkingItem = null;

				// Chooses a recovery item from the final error. When no case sets one, the action
				// is reported as failed below.
				switch (burnContext.LastError.FinalResult)
				{
					//Look whether we have a comaptable device at hand:
					case BurnError.BurnIncompatibleWithHardware:
					case BurnError.BurnIncompatibleDrive:
						if (this.cachedTargetDevice.CurrentDiscInDrive != null
						    && this.cachedTargetDevice.CurrentDiscInDrive.CurrentMediaType == MediaType.MediaTypeCDRW)
						{
							//If it is a CD-RW lets try to erase it!
							Logger.Warn("BurnAction.ProcessFinished", "Try to erase CD-RW");
							// A CD-RW that the drive rejects is sent down the erase path instead
							// of the eject path.
							goto case BurnError.BurnMediaNotEmpty;
						}
						waitForDiscWorkingItem = new WorkItem()
						{
							Compilation = this._cachedCompilation,
							TargetDevice = this.cachedTargetDevice,
							Phase = MultiBurnProcessPhase.PhasePhase3,
							ActionIdentifier = WorkItem.ActionId.EjectAndWaitForDisc
						};
						break;
					//Look whether the disc is erasable and try to erase it otherwhise!
					case BurnError.BurnMediaNotEmpty:
						IDataCompilation dataCompilation = this._cachedCompilation as IDataCompilation;
						//NOTE: On Multi Session disc we never end up in this case, as those media types are always erasable
						if(dataCompilation == null
						   || !dataCompilation.BurnMultiSession)
						{
							OpticalMedia currentMediaInDrive =
								this.cachedTargetDevice.CurrentDiscInDrive;
							// An empty drive also gets the erase prompt, as does an erasable disc.
							if (currentMediaInDrive == null || currentMediaInDrive.IsEraseable)
							{
								//ASk the user whether to erase!
								object workparam = null;
								UserInteractionReturnType result = burnContext.OnUserInteraction(
									UserInteractionInputType.UserEraseDisc, ref workparam);
								// Both Ok answers accept; the phase 4 item erases the disc in the
								// same drive.
								if (result == UserInteractionReturnType.UserInteractionReturnTypeOk ||
									result == UserInteractionReturnType.UserInteractionReturnTypeOkNoFurtherAsking)
								{
									waitForDiscWorkingItem = new WorkItem()
									{
										Compilation = this._cachedCompilation,
										TargetDevice = this.cachedTargetDevice,
										Phase = MultiBurnProcessPhase.PhasePhase4,
										ActionIdentifier = WorkItem.ActionId.Erase,
									};
								}
								else
								{
									if (_multiActionManager.ManagerState == System.Threading.ThreadState.Running)
									{
										_multiActionManager.Stop();
									}
									// A refusal stops any running sequence and records a user
									// abort; no item is set, so ActionFailed follows.
									burnContext.LastError.FinalResult = BurnError.BurnUserAbort;
								}
							}
						}
						break;
					case BurnError.BurnNoUsableSpaceOnMedium:
						waitForDiscWorkingItem = new WorkItem()
						{
							Compilation = this._cachedCompilation,
							TargetDevice = this.cachedTargetDevice,
							Phase = MultiBurnProcessPhase.PhasePhase3,
							ActionIdentifier = WorkItem.ActionId.EjectAndWaitForDisc
						};
						break;
					// Drive and access errors cannot be fixed by waiting for a disc, so the
					// running sequence is stopped and the action fails.
					case BurnError.BurnLoadDriveFailed:
					case BurnError.BurnNoDriveFound:
					case BurnError.BurnAccessDeniedForDevice:
					case BurnError.BurnUnknownRecorder:
						//Avoid stuck in waiting for disk, should better be handled by the initial check!
						Logger.Warn("BurnAction.ProcessFinished", "Error Occured!");
						if (_multiActionManager.ManagerState == System.Threading.ThreadState.Running)
						{
							_multiActionManager.Stop();
						}
						break;
					default:
						Logger.Warn("BurnAction.ProcessFinished", "Wrong media type found!" +
							"AutomaticUserInteractionOnWrongMedia is turned on, BUT the" +
							"problem can not be solved here automatically!");
						break;
				}
				
				// A repeat burn of the same compilation to the same device is queued after the
				// recovery item. This attempt is reported as succeeded, and the manager is only
				// started when it is not already running, so a running sequence gets the items
				// appended.
				if (waitForDiscWorkingItem != null)
				{
					WorkItem diskCopyWorkItem = new WorkItem()
					{
						Compilation = this._cachedCompilation,
						TargetDevice = this.cachedTargetDevice,
						Phase = MultiBurnProcessPhase.PhasePhase2,
						ActionIdentifier = WorkItem.ActionId.Burn
					};

					this.burnContext.ActionSucceeded(this);
					
					this._multiActionManager.AddWorkItem(waitForDiscWorkingItem);
					this._multiActionManager.AddWorkItem(diskCopyWorkItem);
					if (this._multiActionManager.ManagerState != System.Threading.ThreadState.Running)
					{
						this._multiActionManager.Start();
					}
				}
				else
				{
					Logger.Warn("BurnAction.ProcessFinished", "AutomaticUserInteractionOnWrongMedia" +
					            "has been enabled BUT the problem can not be solved with" +
					            "user interaction!");
					burnContext.ActionFailed(this);
				}

			}
			else
			{
				burnContext.ActionFailed(this);
			}
		}

		/// <summary>
		/// The family is the enum's integer value divided by 100 (integer division, e.g. 205 gives
		/// 2). Family 3 returns Unknown at once. Otherwise a counter per supported type maps 2 to
		/// DVD-R and 3 to BD-R.
		/// </summary>
		private MediaType CheckForNextBiggerMediaType(MediaType current, HashSet<MediaType> supported)
		{
			MediaType ret = MediaType.MediaTypeUnknown;
			MediaType candidate = MediaType.MediaTypeUnknown;
			int i = current.GetHashCode() / 100;
			if (i == 3)
			{
				//Wir sind beim groessten angekommen, weiter geht es nicht mehr
				return ret;
			}
			foreach (MediaType mediaType in supported)
			{
				i++;
				if (mediaType != MediaType.MediaTypeDVDROM)
				{
					int currentFamily = current.GetHashCode() / 100;
					while (i != currentFamily)
					{
						i = i + 1;
						if (i == 4)
							break;
					}
				}

				switch (i)
				{
					case 2:
						candidate = MediaType.MediaTypeDVDR;
						break;
					case 3:
						candidate = MediaType.MediaTypeBDR;
						break;
					default:
						candidate = MediaType.MediaTypeUnknown;
						break;
				}

				if ((candidate != MediaType.MediaTypeUnknown)
					&& (candidate.GetHashCode() < ret.GetHashCode()))
				{
					ret = candidate;
				}
			}
			return ret;
		}
		#endregion

		#region IDisposable Members
		private static void ReleaseUnmanagedResources()
		{
		}

		/// <summary>
		/// Releases the process the same way Done does, clearing the running flags with it.
		/// </summary>
		private void ReleaseManagedResources()
		{
			if (this._multiActionManager != null)
			{
				_multiActionManager.Dispose();
			}
			if (this._burnProcess != null)
			{
				this._burnProcess.Dispose();
				this._burnProcess = null;
				IsRunning = false;
				CanAbort = false;
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
		private void Dispose(bool disposing)
		{
			// The flag makes repeated Dispose calls do nothing.
			if (!this._disposed)
			{
				if (disposing)
				{
					this.ReleaseManagedResources();
				}
				ReleaseUnmanagedResources();
				this._disposed = true;
			}
		}
		#endregion
	}
}
