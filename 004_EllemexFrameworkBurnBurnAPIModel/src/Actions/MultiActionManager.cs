using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Ellemex.Framework.Burn.ViewModel;
using Ellemex.Framework.Toolkit;

namespace Ellemex.Framework.Burn.BurnAPIModel.Actions
{
    /// <summary>
    /// This is a manager for the execution of a queue of actions. You specify a sequence of
    /// actions and several specialities for each work item in this sequence, run it
    /// and let the manager do the execution, one after the other. All of this specification
    /// is done with the <code>WorkItem</code> class.
    /// </summary>
    internal sealed class MultiActionManager : IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// BurnContext for the Action.
        /// </summary>
        public BurnContext BurnContext { get; set; }

        /// <summary>
        /// Semaphore to protect the _workItems queue. Only exact one thread is able to modify the
        /// queue (manly "dequeue") at a time.
        /// </summary>
        private object _syncWorkItemsAccess;

        /// <summary>
        /// This is the queue containing all the work items to process.
        /// </summary>
        private Queue<WorkItem> _workItems;

        /// <summary>
        /// This is the background working thread.
        /// </summary>
		private Thread _workItemProcessor;

        /// <summary>
        /// This variable holds the current state of the worker thread.
        /// </summary>
        private ThreadState _managerState;
        /// <summary>
        /// This is the public accessor for the <code>_managerState</code> variable.
        /// </summary>
        public ThreadState ManagerState
        {
            get
            {
				return _managerState;
            }
            set
            {
				// PropertyChanged is raised on whichever thread sets the state, including the
				// worker thread, so listeners must marshal to their own thread.
				_managerState = value;
				OnPropertyChanged("ManagerState");                
            }
        }

        /// <summary>
        /// This variable is used to flag that background thread should abort processing and terminate.
        /// </summary>
        private bool _inShutDownMode;

        /// <summary>
        /// This allows a restart of the manager, even when the processing queue runs dry.
        /// </summary>
        public bool RestartAfterFinished { get; set; }

        /// <summary>
        /// This holds the current work item of the manager.
        /// </summary>
        private WorkItem _currentWorkItem;

		/// <summary>
		/// Media type shown in the first wait prompt. It is reset to No_Media_Inserted each time an
		/// EjectAndWaitForDisc item starts.
		/// </summary>
		private MediaType _currentlyInsertedMediaType;
        
        /// <summary>
        /// This event is used to measure phase completion.
        /// </summary>
        private AutoResetEvent _phaseFinished;

        /// <summary>
        /// This field holds the dispatcher that is responsible for foreground operations.
        /// </summary>
        private Dispatcher _localDispatcher;

        /// <summary>
        /// Default constructor. Sets all internal members to legal default values.
        /// </summary>
        public MultiActionManager()
        {
			_managerState = ThreadState.Unstarted;
            RestartAfterFinished = false;
            _syncWorkItemsAccess = new object();
            _workItems = new Queue<WorkItem>();
            _phaseFinished = new AutoResetEvent(false);
			// All context changes and action starts are marshalled to this dispatcher. The manager
			// must therefore be created on the thread the actions should run on.
			_localDispatcher = Dispatcher.CurrentDispatcher;
			// Watches the device's CurrentDiscInDrive dependency property. A handler is attached
			// per device while waiting for a disc.
			_mediaWatch = DependencyPropertyDescriptor.FromProperty(OpticalDevice.CurrentDiscInDriveProperty,
																			typeof(OpticalDevice));
        }

        /// <summary>
		/// This method should be used for constructing a right configured worker thread.
		/// This ensures, that COM access is possible.
		/// </summary>
		/// <returns>the configured (but not started thread).</returns>
		private Thread ThreadFactory()
		{
			Thread t = new Thread(ProcessWorkItems);
			// The apartment state must be set before the thread starts; afterwards
			// SetApartmentState throws.
			t.SetApartmentState(ApartmentState.STA);
			return t;
		}

        /// <summary>
        /// Starts the hidden worker thread.
        /// </summary>
        public void Start()
        {
			if (BurnContext == null)
			{
				throw new InvalidOperationException("BurnContext can not be null!");
			}
			// The context's device and compilation are saved so they can be restored once the
			// queue is drained, since every work item overwrites them.
			_originalTargetDevice = BurnContext.TargetDevice;
			_originalCompilation = BurnContext.Compilation;
            // Items must be queued before Start, because the worker ends as soon as it finds the
            // queue empty. Start must not be called while the worker still runs, because
            // Thread.Start on a started thread throws ThreadStateException.
            if (_workItemProcessor == null)
                _workItemProcessor = ThreadFactory();
            _inShutDownMode = false;                
            _workItemProcessor.Start();
        }

        /// <summary>
        /// Stops the hidden worker thread. If it is actually processing something it will
        /// terminate after that action completed. Actions will not be aborted.
        /// </summary>
        public void Stop()
        {
            // let the background thread quit
            ManagerState = ThreadState.AbortRequested;
            // The flag is only read between items. The running action is not aborted, and the
            // thread exits after its phase finishes.
            _inShutDownMode = true;
            // and clear all pending items
            lock (_syncWorkItemsAccess)
            {
                _workItems.Clear();
            }
        }

        /// <summary>
        /// Adds a new work item to the processing queue.
        /// </summary>
        /// <param name="workItem">the work item to add to the queue</param>
        public void AddWorkItem(WorkItem workItem)
        {
            if (workItem == null)
            {
                throw new ArgumentNullException("workItem");
            }
            lock (_syncWorkItemsAccess)
            {
                _workItems.Enqueue(workItem);
            }
        }

        /// <summary>
        /// This method runs on the background thread and processes all the items added to the queue.
        /// It waits for asynchronous actions by listening to the <code>PhaseFinishedHandler</code>.
        /// </summary>
		private void ProcessWorkItems()
        {
        	try
        	{
				ManagerState = ThreadState.Running;

				int queueCount = 0;
				lock (_syncWorkItemsAccess)
				{
					queueCount = _workItems.Count;
				}
				// The count is re-read after each item, so items added while the queue runs are
				// processed. Items added after it ran dry need another Start.
				while (!_inShutDownMode && queueCount > 0)
				{
					lock (_syncWorkItemsAccess)
					{
						// A queue that Stop cleared meanwhile leaves no current item, so the last
						// one does not run again.
						_currentWorkItem = _workItems.Count > 0 ? _workItems.Dequeue() : null;
					}
					if (_currentWorkItem == null)
					{
						Thread.Sleep(100);
						lock(_syncWorkItemsAccess)
						{
							queueCount = _workItems.Count;
						}
						continue;
					} 
					// Every item needs a target device, because the action runs there and disc
					// changes are watched on it.
					if (_currentWorkItem.TargetDevice == null)
					{
						throw new InvalidOperationException("Invalid workItem in Queue!");
					}

					// BEGIN SYNCHRONOUS PROCESSING
					Execute(() =>
					        	{
					        		// set up for action executions
									BurnContext.Compilation = _currentWorkItem.Compilation;
									BurnContext.TargetDevice = _currentWorkItem.TargetDevice;
					        		// The handler is attached per item, so each completion signals
					        		// only the phase of the current item.
					        		BurnContext.ActionFinished += new BurnContext.ActionFinishedHandler(PhaseFinishedHandler);
					        		BurnContext.MultiBurnProcessPhase = _currentWorkItem.Phase;
					        		// A temporary image file name is only valid for items whose
					        		// compilation is an ImageCompilation.
					        		if (!String.IsNullOrEmpty(_currentWorkItem.TemporaryImageCompilationFileName))
					        			(BurnContext.Compilation as ImageCompilation).ImageFileName = _currentWorkItem.TemporaryImageCompilationFileName;

					        		switch (_currentWorkItem.ActionIdentifier)
					        		{
					        			case WorkItem.ActionId.Burn:
					        				BurnContext.Actions.Burn.Start();
					        				break;
					        			case WorkItem.ActionId.Erase:
					        				BurnContext.Actions.Erase.Start();
					        				break;
					        			case WorkItem.ActionId.Eject:
					        				BurnContext.Actions.Eject.Start();
					        				break;
					        			case WorkItem.ActionId.EjectAndWaitForDisc:
					        				// The tray is being opened, so the first wait prompt
					        				// reports no disc.
					        				_currentlyInsertedMediaType = MediaType.No_Media_Inserted;
					        				BurnContext.Actions.Eject.Start();
					        				break;
					        			default:
					        				throw new InvalidOperationException("unknown action identifier!");
					        		}
					        	});

					// wait for phase to finish; means: for async processes to terminate
					_phaseFinished.WaitOne();
					// WaitOne blocks until PhaseFinishedHandler or MediaChange sets the event. For
					// EjectAndWaitForDisc this happens only after a usable disc is inserted. A new
					// delegate with the same target and method removes the handler added above.
					BurnContext.ActionFinished -= new BurnContext.ActionFinishedHandler(PhaseFinishedHandler);
					Thread.Sleep(100);

					lock (_syncWorkItemsAccess)
					{
						queueCount = _workItems.Count;
					}
				}
        	}
        	catch (ThreadInterruptedException)
        	{
        		// thread was interrupted due to shutdown
        	}
			// The original device and compilation are restored only when the queue ran dry. After
			// Stop or Dispose, the last item's settings remain.
			if (!_inShutDownMode)
			{
				Execute(() =>
				{
					// cleanup after processing Multiburn queue
					BurnContext.TargetDevice = _originalTargetDevice;
					BurnContext.Compilation = _originalCompilation;
				});
			}
			// Clearing the field lets a later Start create a fresh thread.
			_workItemProcessor = null;
			ManagerState = ThreadState.Stopped;
        }
		private DependencyPropertyDescriptor _mediaWatch;
		private OpticalDevice _originalTargetDevice;
		private ICompilation _originalCompilation;

		/// <summary>
		/// The action runs inline on the dispatcher thread; otherwise Invoke blocks until it is
		/// done and rethrows its exceptions on the worker thread.
		/// </summary>
		private void Execute(Action action)
		{
			if (_localDispatcher.CheckAccess())
			{
				action.Invoke();
			}
			else
			{
				_localDispatcher.Invoke(action);
			}
		}

        /// <summary>
        /// This method is used to listen to the end of a phase.
        /// This is important to have synchronous operation.
        /// </summary>
        /// <param name="sender">the sender</param>
        /// <param name="args">more info about the event.</param>
        private void PhaseFinishedHandler(object sender, BurnContext.ActionFinishedArgs args)
        {
			// For a wait item the event is not set here. The phase ends in MediaChange once a
			// usable disc appears.
			if (_currentWorkItem.ActionIdentifier == WorkItem.ActionId.EjectAndWaitForDisc)
			{
				// If there is no usable type to wait for, the wait is skipped and the queue
				// continues instead of blocking forever.
				if (_currentWorkItem.TargetMediaTypes.Count == 0 ||
					(_currentWorkItem.TargetMediaTypes.Count == 1 &&
					(_currentWorkItem.TargetMediaTypes.Contains(MediaType.Unknown_Media_Type) ||
				   	 _currentWorkItem.TargetMediaTypes.Contains(MediaType.None))))
				{
					Logger.Error("MultiActionManager.PhaseFinishedHandler",
					             "ActionId.EjectAndWaitForDisc --> no media type specified to wait for!");
					_phaseFinished.Set();
					return;
				}

				BurnContext.WaitForMediaInfo wrongMediaInfo = new BurnContext.WaitForMediaInfo();
				wrongMediaInfo.DetectedMediaType = _currentlyInsertedMediaType;
				wrongMediaInfo.ExpectedMediaTypes = _currentWorkItem.TargetMediaTypes;
				object argument = wrongMediaInfo;
				
				BurnContext.OnUserInteraction(UserInteractionInputType.WaitForProperMedia, ref argument);

				// The handler removes itself once a usable disc is found.
				_mediaWatch.AddValueChanged(BurnContext.TargetDevice, MediaChange);
			}
			else
			{
				_phaseFinished.Set();
			}
		}

		/// <summary>
		/// Runs on every change of CurrentDiscInDrive. For a wrong disc the user is prompted again
		/// and the tray is ejected unless the drive reports no media.
		/// </summary>
		private void MediaChange(object sender, EventArgs e)
		{
			if (sender == null)
			{
				throw new ArgumentNullException("sender");
			}
			OpticalDevice device = BurnContext.TargetDevice;
			if (device != null && device.CurrentDiscInDrive != null)
			{
				if (IsInsertedDiscUsable(device.CurrentDiscInDrive))
				{
					object argument = null;
					BurnContext.OnUserInteraction(UserInteractionInputType.ProperMediaInserted, ref argument);

					_mediaWatch.RemoveValueChanged(BurnContext.TargetDevice, MediaChange);
					_phaseFinished.Set();
				}
				else
				{
					BurnContext.WaitForMediaInfo wrongMediaInfo = new BurnContext.WaitForMediaInfo();
					wrongMediaInfo.DetectedMediaType = device.CurrentDiscInDrive.CurrentMediaType;
					wrongMediaInfo.ExpectedMediaTypes = _currentWorkItem.TargetMediaTypes;
					object argument = wrongMediaInfo;

					BurnContext.OnUserInteraction(UserInteractionInputType.WaitForProperMedia, ref argument);

					if (device.CurrentDiscInDrive.CurrentMediaType != MediaType.No_Media_Inserted)
					{
						(BurnContext.Actions.Eject as EjectAction).DoEject();
					}
				}
			}
		}


		/// <summary>
		/// Returns true if any target type accepts the disc. Types are grouped by enum value
		/// divided by 100, since an enum's GetHashCode returns its underlying value: a value of 412
		/// gives group 4. Group 4 targets match by the inserted disc's group, and all other targets
		/// need an exact match.
		/// </summary>
		private bool IsInsertedDiscUsable(OpticalMedia insertedDisc)
		{
			bool result = false;
			if (insertedDisc == null)
			{
				throw new ArgumentNullException("insertedDisc");
			}
			if (insertedDisc.CurrentMediaType == MediaType.No_Media_Inserted ||
				insertedDisc.CurrentMediaType == MediaType.Unknown_Media_Type ||
				insertedDisc.CurrentMediaType == MediaType.None)
			{
				return false;
			}
			foreach (MediaType mediaType in _currentWorkItem.TargetMediaTypes)
			{
				// Reaching a No_Media_Inserted, Unknown_Media_Type or None target returns false
				// without checking the remaining targets.
				if (mediaType == MediaType.No_Media_Inserted || mediaType == MediaType.Unknown_Media_Type)
				{
					return result;
				}
				if (mediaType == MediaType.None)
				{
					return result;
				}
				int expectedMediaClass = mediaType.GetHashCode()/100;
				int insertedMediaClass = insertedDisc.CurrentMediaType.GetHashCode()/100;
				if (expectedMediaClass == 4)
				{
					if (mediaType == MediaType.ROM_Any)
					{
						result = true;
					}
					else if (mediaType == MediaType.SingleLayer_ReWritable_Any &&
					         insertedMediaClass == 1 &&
					         insertedDisc.CurrentMediaType !=
					         MediaType.SingleLayer_ReWritable_AnyHighCapacityOrBluRay)
					{
						result = true;
					}
					else if (mediaType == MediaType.SingleLayer_Write_Once_Any &&
					         insertedMediaClass == 2 &&
					         insertedDisc.CurrentMediaType != MediaType.SingleLayer_Write_Once_AnyHighCapacityOrBluRay)
					{
						result = true;
					}
					else if (mediaType == MediaType.DualLayer_ReWritable_Any &&
					         insertedMediaClass == 3 &&
					         insertedDisc.CurrentMediaType != MediaType.DualLayer_Write_Once_AnyHighCapacityOrBluRay)
					{
						result = true;
					}
				}
				else
				{
					if (insertedDisc.CurrentMediaType == mediaType)
					{
						result = true;
					}
				}
				if (result)
				{
					break;
				}
			}
			
			return result;
		}

		#region INotifyPropertyChanged Members
        /// <summary>
        /// Raised when a property on this object has a new value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises this object's PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">The property that has a new value.</param>
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
				var e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }

        #endregion // INotifyPropertyChanged Members

        #region Debugging Aides

        /// <summary>
        /// Warns the developer if this object does not have
        /// a public property with the specified name. This 
        /// method does not exist in a Release build.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        [System.Diagnostics.DebuggerStepThrough]
        private void VerifyPropertyName(string propertyName)
        {
            // Verify that the property name matches a real,  
            // public, instance property on this object.
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                string msg = "Invalid property name: " + propertyName;

                if (_throwOnInvalidPropertyName)
                    throw new Exception(msg);
 
  				Logger.Error("MultiActionManager:VerifyPropertyName", msg);
            }
        }

        /// <summary>
        /// Returns whether an exception is thrown, or if an error is logged
        /// when an invalid property name is passed to the VerifyPropertyName method.
        /// The default value is false.
        /// </summary>
        private static bool _throwOnInvalidPropertyName = false;

        #endregion // Debugging Aides

        #region IDisposable

		/// <summary>
		/// This flag is used to verify double disposal.
		/// </summary>
        private bool _disposed = false;

		/// <summary>
		/// This method is used to release unmanaged resources.
		/// </summary>
        private static void ReleaseUnmanagedResources()
        {
            // Release unmanaged resources.
        }

		/// <summary>
		/// This method is used to release all managed members.
		/// If a background thread is still present it will be forced to quit.
		/// This will not contain actions that this manager has started.
		/// </summary>
		private void ReleaseManagedResources()
		{
			// Setting the event first wakes a worker blocked in WaitOne. Interrupt then covers a
			// worker in Sleep or Join.
			if (_phaseFinished != null)
				_phaseFinished.Set();

			// release background thread; the field is read once, since the worker clears it
			// when it ends
			Thread workItemProcessor = _workItemProcessor;
			if (workItemProcessor != null)
			{
				_inShutDownMode = true;
				workItemProcessor.Interrupt();
				// After Join the worker can no longer touch the event, so the event is closed
				// last.
				workItemProcessor.Join();
				_workItemProcessor = null;
			}

			// remove event listeners
			if (BurnContext != null && BurnContext.TargetDevice != null)
			{
				_mediaWatch.RemoveValueChanged(BurnContext.TargetDevice, MediaChange);
			}

			if (_phaseFinished != null)
				_phaseFinished.Close();
		}

		/// <summary>
		/// See documentation for <code>IDisposable.Dispose</code>.
		/// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

		/// <summary>
		/// See documentation for <code>Dispose</code>
		/// </summary>
		/// <param name="disposing">if <code>true</code> managed objects will be disposed as well!</param>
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
