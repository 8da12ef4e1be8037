using BurnAPILib;
using Ellemex.Framework.Burn.ViewModel;

namespace Ellemex.Framework.Burn.BurnAPIModel
{
    /// <summary>
    /// Lists the burn engine's drives, each with its status and the disc in it, and makes the
    /// image recorder.
    /// </summary>
    [System.CLSCompliant(false)]
    public class BurnAPIOpticalDevicesProvider : OpticalDevicesProvider
    {
        internal class UpdateDiscInfoResults
        {
            public Disc.DiscInfos DiscInfos;
        }

        public BurnAPIOpticalDevicesProvider()
        {
            foreach (IOpticalDevice engineDevice in new BurnEngineClass().GetDevices())
            {
                BurnAPIDevice device = new BurnAPIDevice { AssosiatedBurnEngineDeviceHandle = engineDevice, Name = engineDevice.GetProductName() };
                UpdateDeviceState(device);
                Devices.Add(device);
            }
        }

        public override OpticalDevice CreateImageRecorder(object parameter)
        {
            BurnAPIImageRecorder recorder = new BurnAPIImageRecorder { Name = "Image Recorder" };
            Devices.Add(recorder);
            return recorder;
        }

        /// <summary>
        /// Reads the drive status and the disc in the drive of a new device; with no disc,
        /// CurrentDiscInDrive stays null.
        /// </summary>
        internal static void UpdateDeviceState(BurnAPIDevice device)
        {
            IOpticalDevice engineDevice = device.AssosiatedBurnEngineDeviceHandle;
            device.CurrentDriveStatus = device.GetDriveState();
            MediaType media = (MediaType)engineDevice.GetMediaType();
            if (media == MediaType.None)
            {
                device.DiscRecognitionStatus = DiscRecognitionStatus.dsMissing;
                return;
            }
            bool rewritable = engineDevice.IsDiscRewritable();
            Disc disc = new Disc
            {
                CurrentMediaType = media,
                CurrentDiscType = rewritable ? DiscType.ReWritable : DiscType.WriteOnce,
                IsEraseable = rewritable,
            };
            disc.Capacity.usedCapacity = new DiscSize(engineDevice.GetUsedSize());
            disc.Capacity.freeCapacity = new DiscSize(OpticalDeviceClass.CapacityOf((BurnAPIMediaType)media) - engineDevice.GetUsedSize());
            disc.LogicalCapacity.usedCapacityAsSum = disc.Capacity.usedCapacity;
            device.CurrentDiscInDrive = disc;
            device.DiscRecognitionStatus = DiscRecognitionStatus.DISC_DETECTED;
        }
    }
}
