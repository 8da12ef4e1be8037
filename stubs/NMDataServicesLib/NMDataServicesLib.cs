// Stand-in for the product's COM library NMDataServicesLib, which opens non-file URIs and cannot be
// had here. Only the members the media library calls: the basic facts of a directory entry, read
// from the file or folder at the URI's path on this machine.
using System;
using System.IO;

namespace NMDataServicesLib
{
    [Flags]
    public enum NMDS_DIR_ENTRY_ATTRS { NMDS_DIR_ENTRY_NONE = 0, NMDS_DIR_ENTRY_FOLDER = 0x10 }

    public struct NMDSInt64
    {
        public int lHigh;
        public int lLow;
    }

    public struct NMDSTimeStamp
    {
        public int lHigh;
        public int lLow;
    }

    public interface INMDSDirEntryBasicInfo
    {
        int GetAttributes();
        NMDSInt64 GetFileSize();
        void GetFileTimes(out NMDSTimeStamp creation, out NMDSTimeStamp lastWrite, out NMDSTimeStamp access);
    }

    public class DirEntryBasicInfoClass : INMDSDirEntryBasicInfo
    {
        private readonly FileSystemInfo entry;

        public DirEntryBasicInfoClass(Uri uri)
        {
            string path = Uri.UnescapeDataString(uri.AbsolutePath);
            entry = Directory.Exists(path) ? (FileSystemInfo)new DirectoryInfo(path) : new FileInfo(path);
            if (!entry.Exists)
                throw new FileNotFoundException("No entry at " + uri, path);
        }

        public int GetAttributes()
        {
            return entry is DirectoryInfo ? (int)NMDS_DIR_ENTRY_ATTRS.NMDS_DIR_ENTRY_FOLDER : 0;
        }

        public NMDSInt64 GetFileSize()
        {
            long size = entry is FileInfo ? ((FileInfo)entry).Length : 0;
            return new NMDSInt64 { lHigh = (int)(size >> 32), lLow = (int)size };
        }

        public void GetFileTimes(out NMDSTimeStamp creation, out NMDSTimeStamp lastWrite, out NMDSTimeStamp access)
        {
            creation = Stamp(entry.CreationTimeUtc);
            lastWrite = Stamp(entry.LastWriteTimeUtc);
            access = Stamp(entry.LastAccessTimeUtc);
        }

        private static NMDSTimeStamp Stamp(DateTime time)
        {
            long fileTime = time.ToFileTimeUtc();
            return new NMDSTimeStamp { lHigh = (int)(fileTime >> 32), lLow = (int)fileTime };
        }
    }
}
