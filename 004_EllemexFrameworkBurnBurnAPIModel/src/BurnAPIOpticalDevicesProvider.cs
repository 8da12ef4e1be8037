using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows.Threading;
using BurnAPILib;
using Ellemex.Framework.Burn.ViewModel;
using Ellemex.Framework.Toolkit;

namespace Ellemex.Framework.Burn.BurnAPIModel
{
    /// <summary>
    /// Lists the burn engine's drives, each with its status and the disc in it, and makes the
    /// image recorder. The engine sends no change notification, so a worker reads the drives
    /// again and again; what changed is set on the thread that made the provider, which owns the
    /// devices.
    /// </summary>
    [System.CLSCompliant(false)]
    public class BurnAPIOpticalDevicesProvider : OpticalDevicesProvider
    {
        private const int PollMilliseconds = 500;

        internal class UpdateDiscInfoResults
        {
            public Disc.DiscInfos DiscInfos;
            public BurnAPIDevice Device;
            public DriveStatus DriveStatus;
            public Disc Disc;

            public override string ToString()
            {
                return Disc == null ? DriveStatus.ToString() : DriveStatus + " " + Disc.CurrentMediaType + " " + Disc.Capacity.usedCapacity.Bytes + " " + Disc.Tracks.Count;
            }
        }

        private BackgroundWorker _updateDiscInfoThread;

        public BurnAPIOpticalDevicesProvider()
        {
            List<UpdateDiscInfoResults> lastRead = new List<UpdateDiscInfoResults>();
            foreach (IOpticalDevice engineDevice in new BurnEngineClass().GetDevices())
            {
                BurnAPIDevice device = new BurnAPIDevice { AssociatedBurnEngineDeviceHandle = engineDevice, Name = engineDevice.GetProductName() };
                UpdateDiscInfoResults results = ReadDeviceState(device);
                UpdateDeviceState(results);
                lastRead.Add(results);
                Devices.Add(device);
            }

            _updateDiscInfoThread = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            _updateDiscInfoThread.DoWork += UpdateDiscInfos;
            _updateDiscInfoThread.ProgressChanged += (sender, e) => UpdateDeviceState((UpdateDiscInfoResults)e.UserState);
            // ProgressChanged is raised through the synchronization context the worker is started
            // in. Without one yet (a WPF program before Application.Run), the worker is started
            // once this thread's dispatcher runs, so the devices are still set on their own thread.
            if (SynchronizationContext.Current != null)
                StartUpdateDiscInfos(lastRead);
            else
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => StartUpdateDiscInfos(lastRead)));
        }

        private void StartUpdateDiscInfos(List<UpdateDiscInfoResults> lastRead)
        {
            // A provider disposed before this runs stays without updates.
            if (!_updateDiscInfoThread.CancellationPending)
                _updateDiscInfoThread.RunWorkerAsync(lastRead);
        }

        public override OpticalDevice CreateImageRecorder(object parameter)
        {
            BurnAPIImageRecorder recorder = new BurnAPIImageRecorder { Name = "Image Recorder" };
            Devices.Add(recorder);
            return recorder;
        }

        public override void Dispose()
        {
            _updateDiscInfoThread.CancelAsync();
            _updateDiscInfoThread.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Reports every drive whose status or disc differs from what was read before. A drive
        /// that cannot be read now is read again in the next round.
        /// </summary>
        private static void UpdateDiscInfos(object sender, DoWorkEventArgs eventArgs)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;
            List<UpdateDiscInfoResults> lastRead = (List<UpdateDiscInfoResults>)eventArgs.Argument;
            while (!worker.CancellationPending)
            {
                Thread.Sleep(PollMilliseconds);
                for (int i = 0; i < lastRead.Count; i++)
                {
                    try
                    {
                        UpdateDiscInfoResults results = ReadDeviceState(lastRead[i].Device);
                        if (results.ToString() == lastRead[i].ToString()) continue;
                        lastRead[i] = results;
                        worker.ReportProgress(0, results);
                    }
                    catch (Exception e)
                    {
                        Logger.Warn("BurnAPIOpticalDevicesProvider.UpdateDiscInfos", lastRead[i].Device.Name + ": " + e.Message);
                    }
                }
            }
            eventArgs.Cancel = true;
        }

        /// <summary>
        /// Reads the drive status and the disc in the drive, with its sessions and tracks; with no
        /// disc, Disc stays null.
        /// </summary>
        private static UpdateDiscInfoResults ReadDeviceState(BurnAPIDevice device)
        {
            IOpticalDevice engineDevice = device.AssociatedBurnEngineDeviceHandle;
            UpdateDiscInfoResults results = new UpdateDiscInfoResults { Device = device, DriveStatus = device.GetDriveState() };
            MediaType media = (MediaType)engineDevice.GetMediaType();
            if (media == MediaType.None) return results;
            bool rewritable = engineDevice.IsDiscRewritable();
            Disc disc = new Disc
            {
                CurrentMediaType = media,
                CurrentDiscType = rewritable ? DiscType.ReWritable : DiscType.WriteOnce,
                IsEraseable = rewritable,
            };
            disc.Capacity.usedCapacity = new DiscSize(engineDevice.GetUsedSize());
            disc.Capacity.freeCapacity = new DiscSize(engineDevice.GetFreeSize());
            disc.LogicalCapacity.usedCapacityAsSum = disc.Capacity.usedCapacity;
            uint sessions, tracks;
            engineDevice.GetDiscLayout(out sessions, out tracks);
            disc.DiscLayout = new DiscLayout { numSessions = (int)sessions, numTracks = (int)tracks };
            for (uint i = 0; i < tracks; i++)
            {
                uint session, start, readableLength, overallLength;
                BurnAPITrackType type;
                engineDevice.GetTrackLayout(i, out session, out start, out readableLength, out overallLength, out type);
                if (disc.Sessions.Count < session) disc.Sessions.Add(new Session((int)session));
                Track track = new Track((int)start, (int)readableLength, (int)overallLength, (TrackType)type, disc.Sessions[(int)session - 1].Tracks.Count + 1, false);
                disc.Sessions[(int)session - 1].Tracks.Add(track);
                disc.Tracks.Add(track);
            }
            results.Disc = disc;
            return results;
        }

        /// <summary>
        /// Sets what was read on the device: the disc before its recognition status, which
        /// watchers of either read together.
        /// </summary>
        private static void UpdateDeviceState(UpdateDiscInfoResults results)
        {
            BurnAPIDevice device = results.Device;
            device.CurrentDriveStatus = results.DriveStatus;
            device.CurrentDiscInDrive = results.Disc;
            device.DiscRecognitionStatus = results.Disc == null ? DiscRecognitionStatus.dsMissing : DiscRecognitionStatus.DISC_DETECTED;
            Logger.Debug("BurnAPIOpticalDevicesProvider", "UpdateDiscInfosCompleted done!");
        }
    }
}
