// Stand-in for BurnAPILib (see Types.cs): one simulated drive. Its disc is kept in a folder:
// disc.img holds what is written on it, disc.state its media type and whether the tray is open.
using System;
using System.IO;
using Ellemex.Framework.Burn.ViewModel;

namespace BurnAPILib
{
    public interface IOpticalDevice
    {
        string GetProductName();
        int GetDriveStatus();
        BurnAPIMediaType GetMediaType();
        long GetUsedSize();
        long GetFreeSize();
        void GetDiscLayout(out uint sessions, out uint tracks);
        void GetTrackLayout(uint index, out uint session, out uint start, out uint readableLength, out uint overallLength, out BurnAPITrackType type);
        bool IsDiscRewritable();
        BurnError TrayMove(bool eject);
        int GetEstimatedEraseTime(bool full);
        ISimpleProgress EraseDisc(bool full);
    }

    /// <summary>
    /// Finds the drives: the simulated drive in the folder that BURNAPI_DRIVE names, or in
    /// BurnAPILib under the temporary folder.
    /// </summary>
    public class BurnEngineClass
    {
        public IOpticalDevice[] GetDevices()
        {
            string folder = Environment.GetEnvironmentVariable("BURNAPI_DRIVE") ?? Path.Combine(Path.GetTempPath(), "BurnAPILib");
            return new IOpticalDevice[] { new OpticalDeviceClass(folder) };
        }
    }

    public class OpticalDeviceClass : IOpticalDevice
    {
        private const int EraseBytesPerSecond = 4 << 20;
        private readonly string discFile;
        private readonly string stateFile;

        public OpticalDeviceClass(string folder)
        {
            Directory.CreateDirectory(folder);
            discFile = Path.Combine(folder, "disc.img");
            stateFile = Path.Combine(folder, "disc.state");
            if (!File.Exists(stateFile)) WriteState(BurnAPIMediaType.BAPI_MT_NONE, false);
        }

        internal static long CapacityOf(BurnAPIMediaType media)
        {
            switch ((int)media / 100)
            {
                case 1: return 737280000L;
                case 2: return 4700000000L;
                case 3: return 25025314816L;
                default: return 0;
            }
        }

        /// <summary>
        /// Puts a blank disc of the given type into the drive and closes the tray.
        /// </summary>
        public void InsertDisc(BurnAPIMediaType media)
        {
            File.WriteAllBytes(discFile, new byte[0]);
            WriteState(media, false);
        }

        public string GetProductName() { return "Simulated drive"; }

        public int GetDriveStatus() { return (int)(TrayOpen ? DriveStatus.TRAY_OPEN : DriveStatus.NONE); }

        public BurnAPIMediaType GetMediaType() { return TrayOpen ? BurnAPIMediaType.BAPI_MT_NONE : Media; }

        public bool IsDiscRewritable() { return IsRewritable(GetMediaType()); }

        public long GetUsedSize() { return File.Exists(discFile) ? new FileInfo(discFile).Length : 0; }

        public long GetFreeSize() { return Math.Max(0, CapacityOf(GetMediaType()) - GetUsedSize()); }

        /// <summary>
        /// A written disc holds one session with one data track; a blank disc holds none.
        /// </summary>
        public void GetDiscLayout(out uint sessions, out uint tracks)
        {
            sessions = tracks = GetUsedSize() > 0 ? 1u : 0u;
        }

        public void GetTrackLayout(uint index, out uint session, out uint start, out uint readableLength, out uint overallLength, out BurnAPITrackType type)
        {
            uint sessions, tracks;
            GetDiscLayout(out sessions, out tracks);
            CompilationClass.DataTrack(index, tracks, GetUsedSize(), out session, out start, out readableLength, out overallLength, out type);
        }

        public BurnError TrayMove(bool eject)
        {
            WriteState(Media, eject);
            return BurnError.SUCCESS;
        }

        public int GetEstimatedEraseTime(bool full)
        {
            return full ? (int)(CapacityOf(Media) / EraseBytesPerSecond) : 1;
        }

        /// <summary>
        /// A full erase overwrites what is written with zeros before the disc is emptied.
        /// </summary>
        public ISimpleProgress EraseDisc(bool full)
        {
            return new ProgressClass(progress =>
            {
                if (!IsDiscRewritable()) return BurnError.BurnIncompatibleWithHardware;
                long length = GetUsedSize();
                if (full)
                {
                    using (FileStream disc = File.OpenWrite(discFile))
                    {
                        byte[] zeros = new byte[1 << 16];
                        for (long done = 0; done < length && !progress.Aborted; done += zeros.Length)
                        {
                            disc.Write(zeros, 0, (int)Math.Min(zeros.Length, length - done));
                            progress.Report((double)done / length, BurnPhase.BurnPhaseWrite, SubBurnPhase.SubBurnPhaseNone);
                        }
                    }
                }
                File.WriteAllBytes(discFile, new byte[0]);
                return BurnError.iBurnError_OK;
            }, false);
        }

        internal byte[] ReadDisc()
        {
            return File.ReadAllBytes(discFile);
        }

        /// <summary>
        /// A disc that is there, empty or rewritable, and large enough.
        /// </summary>
        internal BurnError CheckWritable(long size)
        {
            BurnAPIMediaType media = GetMediaType();
            if (media == BurnAPIMediaType.BAPI_MT_NONE) return BurnError.BurnIncompatibleWithHardware;
            if (GetUsedSize() > 0 && !IsRewritable(media)) return BurnError.BurnMediaNotEmpty;
            if (size > CapacityOf(media)) return BurnError.BurnNoUsableSpaceOnMedium;
            return BurnError.iBurnError_OK;
        }

        internal void WriteDisc(byte[] image)
        {
            File.WriteAllBytes(discFile, image);
        }

        private static bool IsRewritable(BurnAPIMediaType media)
        {
            return media == BurnAPIMediaType.BAPI_MT_CDRW || media == BurnAPIMediaType.BAPI_MT_DVDRW || media == BurnAPIMediaType.BAPI_MT_DVDPRW
                || media == BurnAPIMediaType.BAPI_MT_DVDRAM || media == BurnAPIMediaType.BAPI_MT_DVDPRWDL || media == BurnAPIMediaType.BAPI_MT_BDRW;
        }

        private BurnAPIMediaType Media
        {
            get { return (BurnAPIMediaType)Enum.Parse(typeof(BurnAPIMediaType), File.ReadAllText(stateFile).Split(' ')[0]); }
        }

        private bool TrayOpen
        {
            get { return File.ReadAllText(stateFile).Split(' ')[1] == "open"; }
        }

        private void WriteState(BurnAPIMediaType media, bool trayOpen)
        {
            File.WriteAllText(stateFile, media + " " + (trayOpen ? "open" : "closed"));
        }
    }
}
