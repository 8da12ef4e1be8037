// Stand-in for BurnAPILib (see Types.cs): compilations that write ISO images with DiscUtils.
using System;
using System.IO;
using System.Runtime.InteropServices;
using DiscUtils.Iso9660;
using Ellemex.Framework.Burn.ViewModel;

namespace BurnAPILib
{
    public interface ICompilation
    {
        bool GetFinalizeDisc();
        void SetFinalizeDisc(bool finalize);
        IBurnProgress BurnToImage(string fileName);
        IBurnProgress Burn(IOpticalDevice recorder, bool realBurn, bool verify);
        void GetDiscLayout(out uint sessions, out uint tracks);
        uint GetSize();
        void GetTrackLayout(uint index, out uint session, out uint start, out uint readableLength, out uint overallLength, out BurnAPITrackType type);
    }

    public interface IImageCompilation : ICompilation
    {
        void SetImageFilename(string fileName);
        void GetCDTextDiscInformation(out string artist, out string title);
        void GetCDTextTrackInformation(uint track, out string artist, out string title);
        BurnAPIMediaType[] GetMediaType();
    }

    public interface ICopyCompilation : ICompilation
    {
        void SetSourceDrive(IOpticalDevice device);
    }

    public interface IDataCompilation : ICompilation
    {
        INode RootNode { get; set; }
        FSSettings FSSettings { get; }
    }

    /// <summary>
    /// One session with one data track holding the image the compilation makes.
    /// </summary>
    public abstract class CompilationClass : ICompilation
    {
        private bool finalize = true;

        protected abstract void WriteImage(Stream target, ProgressClass progress);

        public abstract uint GetSize();

        public bool GetFinalizeDisc() { return finalize; }
        public void SetFinalizeDisc(bool finalize) { this.finalize = finalize; }

        public IBurnProgress BurnToImage(string fileName)
        {
            return new ProgressClass(progress =>
            {
                progress.Item = fileName;
                progress.Report(0, BurnPhase.BurnPhasePrepare, SubBurnPhase.SubBurnPhaseNone);
                using (FileStream target = File.Create(fileName))
                    WriteImage(target, progress);
                return progress.Aborted ? BurnError.iBurnError_Abort : BurnError.iBurnError_OK;
            }, true);
        }

        /// <summary>
        /// Writes the image onto the disc in the drive; a simulation only makes the image.
        /// </summary>
        public IBurnProgress Burn(IOpticalDevice recorder, bool realBurn, bool verify)
        {
            OpticalDeviceClass drive = (OpticalDeviceClass)recorder;
            return new ProgressClass(progress =>
            {
                progress.Report(0, BurnPhase.BurnPhasePrepare, SubBurnPhase.SubBurnPhaseNone);
                BurnError check = drive.CheckWritable(GetSize());
                if (check != BurnError.iBurnError_OK) return check;
                using (MemoryStream image = new MemoryStream())
                {
                    WriteImage(image, progress);
                    if (progress.Aborted) return BurnError.iBurnError_Abort;
                    if (realBurn) drive.WriteDisc(image.ToArray());
                }
                return BurnError.iBurnError_OK;
            }, true);
        }

        public void GetDiscLayout(out uint sessions, out uint tracks)
        {
            sessions = 1;
            tracks = 1;
        }

        public void GetTrackLayout(uint index, out uint session, out uint start, out uint readableLength, out uint overallLength, out BurnAPITrackType type)
        {
            DataTrack(index, 1, GetSize(), out session, out start, out readableLength, out overallLength, out type);
        }

        /// <summary>
        /// The layout of the only track there can be: data of the given size in session one.
        /// </summary>
        internal static void DataTrack(uint index, uint tracks, long size, out uint session, out uint start, out uint readableLength, out uint overallLength, out BurnAPITrackType type)
        {
            if (index >= tracks) throw new COMException("No such track", unchecked((int)0x80070057));
            session = 1;
            start = 0;
            readableLength = overallLength = (uint)((size + 2047) / 2048);
            type = BurnAPITrackType.BAPI_TT_DATA;
        }

        protected static void Copy(Stream source, Stream target, long length, ProgressClass progress)
        {
            byte[] buffer = new byte[1 << 16];
            long done = 0;
            int read;
            progress.Report(0, BurnPhase.BurnPhaseWrite, SubBurnPhase.SubBurnPhaseWriteData);
            while (!progress.Aborted && (read = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                target.Write(buffer, 0, read);
                done += read;
                progress.Report(length == 0 ? 1 : (double)done / length, BurnPhase.BurnPhaseWrite, SubBurnPhase.SubBurnPhaseWriteData);
            }
        }
    }

    /// <summary>
    /// Files and folders from the node tree, as an ISO 9660 image with Joliet names.
    /// </summary>
    public class DataCompilationClass : CompilationClass, IDataCompilation
    {
        public DataCompilationClass()
        {
            RootNode = new NodeClass("", null, true);
            FSSettings = new FSSettings { VolumeName = "" };
        }

        public INode RootNode { get; set; }
        public FSSettings FSSettings { get; private set; }

        public override uint GetSize() { return (uint)RootNode.Size; }

        protected override void WriteImage(Stream target, ProgressClass progress)
        {
            CDBuilder builder = new CDBuilder { UseJoliet = true, VolumeIdentifier = FSSettings.VolumeName ?? "" };
            Add(builder, RootNode, "");
            progress.Report(0.1, BurnPhase.BurnPhaseWrite, SubBurnPhase.SubBurnPhaseWriteData);
            builder.Build(target);
        }

        private static void Add(CDBuilder builder, INode folder, string path)
        {
            foreach (INode child in folder.Children)
            {
                string childPath = path + child.Name;
                if (child.IsDirectory)
                {
                    builder.AddDirectory(childPath);
                    Add(builder, child, childPath + "\\");
                }
                else
                {
                    builder.AddFile(childPath, child.SourcePath);
                }
            }
        }
    }

    /// <summary>
    /// An existing image file; reading it back checks that it is an ISO image.
    /// </summary>
    public class ImageCompilationClass : CompilationClass, IImageCompilation
    {
        private string fileName;

        public void SetImageFilename(string fileName) { this.fileName = fileName; }

        public override uint GetSize() { return (uint)new FileInfo(fileName).Length; }

        protected override void WriteImage(Stream target, ProgressClass progress)
        {
            using (FileStream source = File.OpenRead(fileName))
                Copy(source, target, source.Length, progress);
        }

        public void GetCDTextDiscInformation(out string artist, out string title)
        {
            artist = "";
            using (FileStream stream = File.OpenRead(fileName))
                title = new CDReader(stream, true).VolumeLabel;
        }

        public void GetCDTextTrackInformation(uint track, out string artist, out string title)
        {
            artist = "";
            title = "";
        }

        /// <summary>
        /// The smallest medium the image fits on.
        /// </summary>
        public BurnAPIMediaType[] GetMediaType()
        {
            try
            {
                using (FileStream stream = File.OpenRead(fileName))
                using (new CDReader(stream, true))
                {
                    long size = stream.Length;
                    return new[] { size <= OpticalDeviceClass.CapacityOf(BurnAPIMediaType.BAPI_MT_CDROM) ? BurnAPIMediaType.BAPI_MT_CDROM
                        : size <= OpticalDeviceClass.CapacityOf(BurnAPIMediaType.BAPI_MT_DVDROM) ? BurnAPIMediaType.BAPI_MT_DVDROM : BurnAPIMediaType.BAPI_MT_BD };
                }
            }
            catch (Exception e)
            {
                throw new COMException("Not a readable image: " + e.Message);
            }
        }
    }

    /// <summary>
    /// An audio compilation holds no tracks here: it writes an empty image.
    /// </summary>
    public class AudioCompilationClass : CompilationClass
    {
        public override uint GetSize() { return 0; }

        protected override void WriteImage(Stream target, ProgressClass progress)
        {
            new CDBuilder().Build(target);
        }
    }

    /// <summary>
    /// The disc in the source drive.
    /// </summary>
    public class CopyCompilationClass : CompilationClass, ICopyCompilation
    {
        private OpticalDeviceClass source;

        public void SetSourceDrive(IOpticalDevice device) { source = (OpticalDeviceClass)device; }

        public override uint GetSize() { return (uint)source.ReadDisc().Length; }

        protected override void WriteImage(Stream target, ProgressClass progress)
        {
            byte[] disc = source.ReadDisc();
            Copy(new MemoryStream(disc), target, disc.Length, progress);
        }
    }
}
