/*
 * Holds the state of one burn window that views bind to and that actions report into: the target
 * device and its disc, the compilation, progress fields and the last error. An action calls
 * ActionStarting, which refuses while another action runs, then ActionRuns as it goes, and finally
 * ActionSucceeded or ActionFailed, which clear the running flag and raise ActionFinished. Changes
 * to the device, the compilation or the action state raise ActionStateChangedEvent so that
 * commands can check again whether they may run. Device and disc changes also raise
 * PropertyChanged, and questions for the user go out through UserInteraction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Ellemex.Framework.Burn.ViewModel
{
    /// <summary>
    /// The ref parameter lets the handler pass a value back to the caller besides the returned
    /// answer.
    /// </summary>
    public delegate UserInteractionReturnType UserInteractionHandler(object sender, UserInteractionInputType inputType, ref object parameter);

    /// <summary>
    /// The state of one burn window: target device, compilation, the actions and their progress.
    /// Only one action runs at a time, from ActionStarting until ActionSucceeded or ActionFailed.
    /// </summary>
    public class BurnContext : INotifyPropertyChanged
    {
        public delegate void ActionStateChangedEventHandler(object sender, EventArgs e);
        public delegate void ActionFinishedHandler(object sender, ActionFinishedArgs args);

        public class ActionFinishedArgs : EventArgs
        {
            public IAction Action { get; set; }
            public bool Succeeded { get; set; }
        }

        /// <summary>
        /// Size and fill mean something only when recorderBufferStateAvailable is true. Because
        /// CurrentRecorderBufferState returns a copy of this struct, changing one field means
        /// assigning a whole new value.
        /// </summary>
        public struct RecorderBufferState
        {
            public bool recorderBufferStateAvailable;
            public int recorderBufferSize;
            public int recorderBufferFilled;
        }

        public class WaitForMediaInfo
        {
            public MediaType DetectedMediaType { get; set; }
            public HashSet<MediaType> ExpectedMediaTypes { get; set; }
        }

        public class BurnResult
        {
            public BurnError FinalResult { get; set; }
            public string FinalErrorReport { get; set; }
        }

        private readonly IBurnModel model;
        private IActionFactory actions;
        private OpticalDevice targetDevice;
        private ICompilation compilation;

        public BurnContext(IBurnModel model)
        {
            this.model = model;
            AllDevices = model.OpticalDevicesProvider.Devices;
            // LastError starts as an empty result, so readers never get null.
            LastError = new BurnResult();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event ActionStateChangedEventHandler ActionStateChangedEvent;
        public event ActionFinishedHandler ActionFinished;
        public event UserInteractionHandler UserInteraction;

        public IEnumerable<OpticalDevice> AllDevices { get; private set; }

        public OpticalDevice TargetDevice
        {
            get { return targetDevice; }
            set
            {
                // Unsubscribing from the old device first stops a replaced drive from raising
                // ChosenMedia changes here and from keeping this context reachable.
                if (targetDevice != null) targetDevice.CurrentDiscInDriveChanged -= TargetDiscChanged;
                targetDevice = value;
                if (targetDevice != null) targetDevice.CurrentDiscInDriveChanged += TargetDiscChanged;
                OnPropertyChanged("TargetDevice");
                // ChosenMedia is derived from the device, so it changes along with it.
                OnPropertyChanged("ChosenMedia");
                OnActionStateChanged();
            }
        }

        public OpticalMedia ChosenMedia
        {
            // Null when no device is chosen or when the drive holds no disc.
            get { return targetDevice == null ? null : targetDevice.CurrentDiscInDrive; }
        }

        private void TargetDiscChanged(object sender, EventArgs e)
        {
            // A disc swap in the same drive changes only ChosenMedia, not the action state.
            OnPropertyChanged("ChosenMedia");
        }

        public ICompilation Compilation
        {
            get { return compilation; }
            set
            {
                compilation = value;
                OnActionStateChanged();
            }
        }

        /// <summary>
        /// The model's actions on this context, made on first use.
        /// </summary>
        public IActionFactory Actions
        {
            // The factory is called once, on first read, and this context is handed to it.
            get { return actions ?? (actions = model.ActionFactoryFactory.CreateActionFactory(this)); }
        }
        public IAction CurrentAction { get; set; }
        public bool ActionIsRunning { get; private set; }
        public bool IsAbortable { get; set; }
        public MultiBurnProcessPhase MultiBurnProcessPhase { get; set; }
        public bool FullErase { get; set; }
        public string ImageRecorderFileName { get; set; }
        public bool AutomaticUserInteractionOnWrongMedia { get; set; }

        public double BurnProgress { get; set; }
        public BurnPhase CurrentBurnPhase { get; set; }
        public SubBurnPhase CurrentSubBurnPhase { get; set; }
        public int TransferSpeed { get; set; }
        public string TransferItem { get; set; }
        public RecorderBufferState CurrentRecorderBufferState { get; set; }
        public double EraseProgress { get; set; }
        public int EstimatedEraseTime { get; set; }

        public BurnResult LastError { get; private set; }

        /// <summary>
        /// Refuses while another action runs.
        /// </summary>
        public bool ActionStarting(IAction action)
        {
            // The lock makes the check and the set one step, so when two callers arrive together
            // only one of them gets true.
            lock (this)
            {
                if (ActionIsRunning)
                    return false;
                ActionIsRunning = true;
                CurrentAction = action;
            }
            // The event is raised after the lock is released, so handlers that call back into the
            // context do not run under it.
            OnActionStateChanged();
            return true;
        }

        public void ActionRuns(IAction action)
        {
            // Only raises the state event; the action passed is not compared with CurrentAction.
            OnActionStateChanged();
        }

        public void ActionSucceeded(IAction action)
        {
            Finish(action, true);
        }

        public void ActionFailed(IAction action)
        {
            Finish(action, false);
        }

        private void Finish(IAction action, bool succeeded)
        {
            // CurrentAction is not cleared, so it still names the finished action. ActionFinished
            // is raised after the flag is cleared, so its handlers see ActionIsRunning as false
            // and can start the next action.
            ActionIsRunning = false;
            OnActionStateChanged();
            // The handler is copied first so that a handler removed between the null check and the
            // call cannot leave null there.
            ActionFinishedHandler finished = ActionFinished;
            if (finished != null)
                finished(this, new ActionFinishedArgs { Action = action, Succeeded = succeeded });
        }

        /// <summary>
        /// Asks the user through the UserInteraction handler; without one the answer is Cancel.
        /// </summary>
        public UserInteractionReturnType OnUserInteraction(UserInteractionInputType inputType, ref object parameter)
        {
            UserInteractionHandler handler = UserInteraction;
            return handler == null ? UserInteractionReturnType.UserInteractionReturnTypeCancel : handler(this, inputType, ref parameter);
        }

        private void OnActionStateChanged()
        {
            ActionStateChangedEventHandler changed = ActionStateChangedEvent;
            if (changed != null)
                changed(this, EventArgs.Empty);
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler changed = PropertyChanged;
            if (changed != null)
                changed(this, new PropertyChangedEventArgs(name));
        }
    }
}
