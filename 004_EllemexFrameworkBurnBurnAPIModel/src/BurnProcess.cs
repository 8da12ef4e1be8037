/*
 * Polls a burn-engine burn progress on the base class's background worker and copies each sample
 * into the BurnContext. The worker loop waits on the engine thread in slices. While the engine is
 * still running, each slice reads the phase progress and a status snapshot and reports them. After
 * the loop ends, it reports once more so the final state is sent as well. UpdateProgress reverses
 * the progress scaling and stores the phase, sub-phase, speed, item and buffer state in the
 * context.
 */
using Ellemex.Framework.Burn.BurnAPIModel.Actions;
using Ellemex.Framework.Burn.ViewModel;
using Ellemex.Framework.Toolkit;
using System;
using BurnAPILib;
using System.ComponentModel;

namespace Ellemex.Framework.Burn.BurnAPIModel
{
    sealed class BurnProcess : AbstractProcess<BurnAPILib.IBurnProgress>
    {

        /// <summary>
        /// A new snapshot is created for every report and handed to UpdateProgress as its user
        /// state, so the handler never reads an object the worker is still filling.
        /// </summary>
        private class InternalBurnStatus
        {
            #region member
            /// <summary>
            /// Current Burn Phase
            /// </summary>
            public BurnPhase currentBurnPhase;

            /// <summary>
            /// Current SubBurn Phase <see cref="SubBurnPhase"/>
            /// </summary>
            public SubBurnPhase currentSubBurnPhase;

            /// <summary>
            /// Holds the current transfer speed
            /// </summary>
            public int transferSpeed;

            /// <summary>
            /// Holds the recorder buffer state data
            /// </summary>
            public BurnContext.RecorderBufferState recorderBufferState;

            /// <summary>
            /// Holds the current transferred item <see cref="BurnAPILib.IBurnProgress.GetCurrentTransferredItem"/>
            /// </summary>
            public string transferItem;
            #endregion
        }

        /// <summary>
        /// Typed view of BurnEngineProgress, set again in Polling and in UpdateBurnState.
        /// </summary>
        private BurnAPILib.IBurnProgress burnEngineBurnProgress;

        /// <summary>
        /// ReportProgress takes an int, so the fractional progress is multiplied by this before the
        /// cast and divided by it again in UpdateProgress.
        /// </summary>
        private const double scaleFactor = 100000;

        public BurnProcess(BurnContext parent, BurnAction burnAction) : base(parent, burnAction)
        {

        }

        /// <summary>
        /// Updates the current burning progress
        /// </summary>
        /// <param name="apiBurnPhase">Burn phase</param>
        /// <returns>InternalBurnStatus</returns>
        private InternalBurnStatus UpdateBurnState(BurnPhase apiBurnPhase)
        {
            // All values are read from the engine here on the worker thread; the buffer size and
            // fill level arrive through out parameters, and the call's return value is kept as the
            // availability flag.
            BurnContext.RecorderBufferState apiRecorderBufferState = new BurnContext.RecorderBufferState();
            InternalBurnStatus status = new InternalBurnStatus();
            this.burnEngineBurnProgress = (this.BurnEngineProgress as IBurnProgress);
            status.currentBurnPhase = apiBurnPhase;
            status.currentSubBurnPhase = this.burnEngineBurnProgress.GetCurrentSubBurnPhase();
            status.transferSpeed = (int)this.burnEngineBurnProgress.GetCurrentTransferSpeed();
            status.transferItem = this.burnEngineBurnProgress.GetCurrentTransferredItem();
            //recorder buffer state
            apiRecorderBufferState.recorderBufferStateAvailable =
                this.burnEngineBurnProgress.GetCurrentRecorderBufferState(
                    out apiRecorderBufferState.recorderBufferSize,
                    out apiRecorderBufferState.recorderBufferFilled);
            status.recorderBufferState = apiRecorderBufferState;

            Logger.Debug(String.Format("Burn Phase: {0} | Progress: {1}", status.currentSubBurnPhase, status.currentBurnPhase));

            return status;
        }

        protected override void Polling(object sender, DoWorkEventArgs e)
        {
            // The base class already rejects a null progress; this check also catches a progress
            // object of another type, for which the as-cast gives null.
            this.burnEngineBurnProgress = this.BurnEngineProgress as IBurnProgress;
            if (this.burnEngineBurnProgress == null)
            {
                throw new InvalidOperationException("No burnEngineBurnProgress given");
            }
            double progress = 0;
            BurnAPILib.BurnAPILib_BurnPhase burnAPILibPhase = new BurnAPILib.BurnAPILib_BurnPhase();

            BackgroundWorker worker = sender as BackgroundWorker;
            // While WaitForThreadEnd(1000) returns false, the engine is still running and each
            // pass samples and reports once. The loop ends when it returns true or when
            // cancellation has been requested.
            while (!this.burnEngineBurnProgress.WaitForThreadEnd(1000))
            {
                
                if (worker.CancellationPending == true)
                {
                    break;
                }
                progress = this.burnEngineBurnProgress.GetCurrentBurnPhase(out burnAPILibPhase);
                //scale up, because progress may be value 0,25 0,33 0,5 etc
                progress = progress * scaleFactor;
                Logger.Debug(String.Format("Burn progress: {0}", progress/scaleFactor));

                // Example: a progress of 0.333 becomes 33300 and is turned back into 0.333 in
                // UpdateProgress; without scaling, the cast would give 0.
                worker.ReportProgress((int)progress, UpdateBurnState(burnAPILibPhase));
            }
            
            // one more time do last job
            progress = this.burnEngineBurnProgress.GetCurrentBurnPhase(out burnAPILibPhase);
            //scale up, because progress may be value 0,25 0,33 0,5 etc
            progress = progress * scaleFactor;
            Logger.Debug(String.Format("Burn progress: {0}", progress / scaleFactor));

            worker.ReportProgress((int)progress, UpdateBurnState(burnAPILibPhase));
        }

        protected override void UpdateProgress(object sender, ProgressChangedEventArgs e)
        {
            // ProgressPercentage holds the scaled value, so dividing restores the fraction; for
            // example, 25000 becomes 0.25.
            this.parentContext.BurnProgress = e.ProgressPercentage / scaleFactor;
            // The user state is the snapshot built by UpdateBurnState; its fields are copied one
            // by one into the shared context.
            this.parentContext.CurrentBurnPhase = ((InternalBurnStatus)e.UserState).currentBurnPhase;
            this.parentContext.CurrentSubBurnPhase = ((InternalBurnStatus)e.UserState).currentSubBurnPhase;
            this.parentContext.TransferSpeed = ((InternalBurnStatus)e.UserState).transferSpeed;
            this.parentContext.TransferItem = ((InternalBurnStatus)e.UserState).transferItem;
            this.parentContext.CurrentRecorderBufferState = ((InternalBurnStatus)e.UserState).recorderBufferState;
        }

    }//end class
}//end namespace
