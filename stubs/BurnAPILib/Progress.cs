// Stand-in for BurnAPILib (see Types.cs): progress objects that do their work on their own thread.
using System;
using System.Threading;
using Ellemex.Framework.Burn.ViewModel;

namespace BurnAPILib
{
    public interface ISimpleProgress
    {
        bool CanAbort();
        void Abort();
        BurnAPILib_BurnError GetFinalError();
        bool WaitForThreadEnd(int milliseconds);
        double GetProgress();
    }

    public interface IBurnProgress
    {
        void Abort();
        string GetFinalErrorReport();
        BurnAPILib_BurnError GetFinalError();
        bool WaitForThreadEnd(int milliseconds);
        double GetCurrentBurnPhase(out BurnAPILib_BurnPhase phase);
        SubBurnPhase GetCurrentSubBurnPhase();
        int GetCurrentTransferSpeed();
        string GetCurrentTransferredItem();
        bool GetCurrentRecorderBufferState(out int size, out int filled);
    }

    /// <summary>
    /// Runs the work on a thread of its own. The work reports progress from 0 to 1 and the phase;
    /// its result, or BurnError.iBurnError_Error when it throws, is the final error.
    /// </summary>
    public class ProgressClass : ISimpleProgress, IBurnProgress
    {
        public delegate BurnError Work(ProgressClass progress);

        private readonly Thread thread;
        private readonly bool abortable;
        private volatile bool aborted;
        private BurnError finalError = BurnError.iBurnError_Error;
        private string report = "";

        public ProgressClass(Work work, bool abortable)
        {
            this.abortable = abortable;
            thread = new Thread(() =>
            {
                try
                {
                    finalError = work(this);
                }
                catch (Exception e)
                {
                    report = e.Message;
                    finalError = BurnError.iBurnError_Error;
                }
                Report(1, BurnPhase.BurnPhaseFinished, SubBurnPhase.SubBurnPhaseNone);
                if (aborted) finalError = BurnError.iBurnError_Abort;
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public double Progress { get; private set; }
        public BurnPhase Phase { get; private set; }
        public SubBurnPhase SubPhase { get; private set; }
        public string Item { get; set; }
        public bool Aborted { get { return aborted; } }

        public void Report(double progress, BurnPhase phase, SubBurnPhase subPhase)
        {
            Progress = progress;
            Phase = phase;
            SubPhase = subPhase;
        }

        public bool CanAbort() { return abortable; }
        public void Abort() { aborted = true; }
        public BurnAPILib_BurnError GetFinalError() { return new BurnAPILib_BurnError { Value = finalError }; }
        public string GetFinalErrorReport() { return report; }
        public bool WaitForThreadEnd(int milliseconds) { return thread.Join(milliseconds); }
        public double GetProgress() { return Progress; }

        public double GetCurrentBurnPhase(out BurnAPILib_BurnPhase phase)
        {
            phase = new BurnAPILib_BurnPhase { Value = Phase };
            return Progress;
        }

        public SubBurnPhase GetCurrentSubBurnPhase() { return SubPhase; }
        public int GetCurrentTransferSpeed() { return 0; }
        public string GetCurrentTransferredItem() { return Item; }

        public bool GetCurrentRecorderBufferState(out int size, out int filled)
        {
            size = 0;
            filled = 0;
            return false;
        }
    }
}
