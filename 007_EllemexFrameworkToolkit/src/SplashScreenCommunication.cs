using System.Threading;

namespace Ellemex.Framework.Toolkit
{
    /// <summary>
    /// The splash screen waits on a named event of this process; setting it hides the splash screen.
    /// Nothing happens when no splash screen is shown.
    /// </summary>
    public static class SplashScreenCommunication
    {
        public static readonly string EventName = "EllemexSplashScreenHide_" + System.Diagnostics.Process.GetCurrentProcess().Id;

        public static void HideSplashScreen()
        {
            EventWaitHandle hide;
            if (EventWaitHandle.TryOpenExisting(EventName, out hide))
                using (hide)
                    hide.Set();
        }
    }
}
