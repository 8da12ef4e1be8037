/*
 * Models what is known of a disc in memory: OpticalMedia holds the drive's report of type and
 * capacities, and Disc adds sessions, tracks, speeds and CD-Text. Every size goes through
 * DiscSize, which keeps the bytes and derives minutes, seconds and frames from whole 2048-byte
 * frames. Track turns sector counts into bytes, AbstractSession sums its tracks, and Disc derives
 * its logical format from its tracks and media type.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Ellemex.Framework.Burn.ViewModel
{
    /// <summary>
    /// A size on disc in bytes and as minutes, seconds and frames (75 frames of 2048 bytes a second).
    /// </summary>
    public class DiscSize
    {
        public struct MSF
        {
            public int minutes;
            public int seconds;
            public int frames;
        }

        public DiscSize(long bytes)
        {
            Bytes = bytes;
            // Integer division drops a partial frame: 1,000,000 bytes give 488 frames.
            long frames = bytes / 2048;
            // 4500 frames make a minute; the 488 frames above become 0 minutes, 488 / 75 % 60 = 6
            // seconds and 488 % 75 = 38 frames.
            MinutesSecondsFrames = new MSF { minutes = (int)(frames / (75 * 60)), seconds = (int)(frames / 75 % 60), frames = (int)(frames % 75) };
        }

        public long Bytes { get; private set; }

        public MSF MinutesSecondsFrames { get; private set; }
    }

    public struct DiscLayout
    {
        public int numSessions;
        public int numTracks;
    }

    public class MediaCapacity
    {
        /// <summary>
        /// Both start as zero-size values rather than null, so readers get 0 bytes before any
        /// capacity is known.
        /// </summary>
        public DiscSize usedCapacity = new DiscSize(0);
        public DiscSize freeCapacity = new DiscSize(0);
    }

    public class LogicalMediaCapacity
    {
        public DiscSize usedCapacityFromOS = new DiscSize(0);
        public DiscSize usedCapacityAsSum = new DiscSize(0);
    }

    /// <summary>
    /// What a drive reports of the disc in it.
    /// </summary>
    public class OpticalMedia
    {
        public OpticalMedia()
        {
            // Capacity and LogicalCapacity have private setters, so these two objects live as long
            // as the media; capacities change by replacing the fields inside them, as
            // SetDiscImageCapacity does.
            Capacity = new MediaCapacity();
            LogicalCapacity = new LogicalMediaCapacity();
        }

        /// <summary>
        /// Virtual so Disc can compute the format; here it is a plain stored value.
        /// </summary>
        public virtual LogicalFormatType LogicalFormatType { get; set; }
        public MediaType CurrentMediaType { get; set; }
        public DiscType CurrentDiscType { get; set; }
        public bool IsEraseable { get; set; }
        public DiscLayout DiscLayout { get; set; }
        public MediaCapacity Capacity { get; private set; }
        public LogicalMediaCapacity LogicalCapacity { get; private set; }
    }

    /// <summary>
    /// A disc with its sessions, tracks and CD-Text.
    /// </summary>
    public class Disc : OpticalMedia
    {
        /// <summary>
        /// A flat record of the same facts Disc holds; every field starts at its default, null for
        /// the sets, lists and strings.
        /// </summary>
        public class DiscInfos
        {
            public HashSet<long> currentReadSpeeds;
            public HashSet<long> currentWriteSpeeds;
            public List<AbstractSession> sessionsOnDisc;
            public List<CDTextInformation> cdTextTrackInfoList;
            public string volumeLabel;
            public CopyProtectionStatus copyProtection;
            public DiscType currentDiscType;
            public MediaType currentMediaType;
            public SessionStatus sessionStatus;
            public DiscLayout discLayout;
            public CDTextInformation cdTextDiscInfo;
            public int totalDiscCapacity;
            public int usedDiscCapacity;
            public int freeDiscCapacity;
        }

        public Disc()
        {
            // Sessions and Tracks start empty; the speed sets and CDTextTrackInformation stay null
            // until assigned.
            Sessions = new Collection<AbstractSession>();
            Tracks = new Collection<Track>();
        }

        /// <summary>
        /// Follows from the content: audio tracks make an audio disc, else a DVD or an ISO disc.
        /// </summary>
        public override LogicalFormatType LogicalFormatType
        {
            // Ignores any value stored through the base setter and computes the format on each
            // read.
            get
            {
                // The first track of either audio type decides: a disc with a data track and an
                // audio track reads AUDIO; TrackType.Audio itself is not checked.
                foreach (Track track in Tracks)
                    if (track.Type == TrackType.ttAudioWith2PreEmph || track.Type == TrackType.ttAudioWithoutPreEmph)
                        return LogicalFormatType.AUDIO;
                // Family 2, such as MediaTypeDVDPlusR (202), gives DVD; CD and BD media, or a disc
                // with no tracks on a CD, give ISO.
                return (int)CurrentMediaType / 100 == 2 ? LogicalFormatType.DVD : LogicalFormatType.ISO;
            }
        }

        public string VolumeLabel { get; set; }
        public CopyProtectionStatus CopyProtection { get; set; }
        public SessionStatus SessionStatus { get; set; }
        public HashSet<long> CurrentReadSpeeds { get; set; }
        public HashSet<long> CurrentWriteSpeeds { get; set; }
        public HashSet<float> LogicalReadSpeeds { get; set; }
        public HashSet<float> LogicalWriteSpeeds { get; set; }
        public Collection<AbstractSession> Sessions { get; set; }
        public Collection<Track> Tracks { get; private set; }
        public CDTextInformation CDTextDiscInformation { get; set; }
        public Collection<CDTextInformation> CDTextTrackInformation { get; set; }

        /// <summary>
        /// An image fills its disc: all of it is used and nothing is free.
        /// </summary>
        public void SetDiscImageCapacity(long bytes)
        {
            // DiscSize has private setters, so each figure is replaced with a new object; the OS
            // and summed figures both take the image's byte count.
            Capacity.usedCapacity = new DiscSize(bytes);
            Capacity.freeCapacity = new DiscSize(0);
            LogicalCapacity.usedCapacityFromOS = new DiscSize(bytes);
            LogicalCapacity.usedCapacityAsSum = new DiscSize(bytes);
        }
    }

    public abstract class AbstractSession
    {
        protected AbstractSession(int sessionIndex)
        {
            SessionIndex = sessionIndex;
            Tracks = new Collection<Track>();
        }

        public int SessionIndex { get; private set; }
        public Collection<Track> Tracks { get; private set; }
        public abstract FSInfo FileSystemInfo { get; }

        /// <summary>
        /// Sums OverallLength, not ReadableLength: tracks of 100 and 50 sectors give 150 × 2048 =
        /// 307,200 bytes, and a session without tracks gives 0.
        /// </summary>
        public long SizeInByte
        {
            get
            {
                long size = 0;
                foreach (Track track in Tracks)
                    size += track.OverallLength.Bytes;
                return size;
            }
        }
    }

    public class Session : AbstractSession
    {
        public Session(int sessionIndex) : base(sessionIndex) { }

        public string _VolumeName { get; set; }
        public FSInfo _FileSystemInfo { get; set; }

        public override FSInfo FileSystemInfo
        {
            // Null until _FileSystemInfo is set.
            get { return _FileSystemInfo; }
        }
    }

    /// <summary>
    /// A track; start and lengths are given in sectors.
    /// </summary>
    public class Track
    {
        public Track(int startSector, int readableLength, int overallLength, TrackType type, int trackIndex, bool isAudioCD)
        {
            // The long literal makes the product long: 2,000,000 sectors × 2048 = 4,096,000,000,
            // more than an int holds.
            StartSector = new DiscSize(startSector * 2048L);
            ReadableLength = new DiscSize(readableLength * 2048L);
            OverallLength = new DiscSize(overallLength * 2048L);
            Type = type;
            TrackIndex = trackIndex;
            IsAudioCD = isAudioCD;
        }

        public DiscSize StartSector { get; private set; }
        public DiscSize ReadableLength { get; private set; }
        public DiscSize OverallLength { get; private set; }
        public TrackType Type { get; private set; }
        public int TrackIndex { get; private set; }
        public bool IsAudioCD { get; private set; }
    }

    public class CDTextInformation
    {
        /// <summary>
        /// Both fields are null until set.
        /// </summary>
        public string artist;
        public string title;
    }

    public class FSInfo
    {
        public FSType FSType { get; set; }
        public ISO9660Mode ISO9660Mode { get; set; }
        public UDFPartitionType UDFPartitionType { get; set; }
        public UDFRevisionNumber UDFRevisionNumber { get; set; }
    }
}
