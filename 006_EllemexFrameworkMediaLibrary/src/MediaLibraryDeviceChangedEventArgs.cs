/*
 * Read-only event payload naming the Drive whose change is being reported.
 */
namespace Ellemex.Framework.MediaLibrary
{
    public class MediaLibraryDeviceChangedEventArgs : System.EventArgs
    {
        public MediaLibraryDeviceChangedEventArgs(Drive drive)
        {
            Drive = drive;
        }

        public Drive Drive { get; private set; }
    }
}
