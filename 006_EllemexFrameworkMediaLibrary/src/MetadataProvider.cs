/*
 * Builds a media item's metadata record, either from a URI or from already stored object metadata,
 * and then applies shared fix-ups. Both Create paths build an instance through a private
 * constructor and let MediaLibrary.GlobalMetadataProvider fill the attributed members. Both then
 * finish with PostAdjustments, which must come last because it reads the filled values. Each
 * MetadataIdentifier attribute lists the property keys its member is tied to, with an optional
 * source and converter type. BufferingMediaPath is a MediaPath that answers its existence and last
 * write time from values captured when it was built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Ellemex.Framework.SmmContracts;
using Ellemex.Framework.SmmContracts.MediaLibrary;
using Ellemex.Framework.SmmBasics;
using Ellemex.Framework.Toolkit;

namespace Ellemex.Framework.MediaLibrary
{
    public class MetadataProvider : BasicMetadataProvider
    {
        private MetadataProvider(Uri itemUri)
            : base(itemUri)
        {
            // Only the URI constructor sets MediaKind. The metadata-based constructor leaves it
            // untouched.
            MediaKind = MediaKind.Undetermined;
        }

        private MetadataProvider(DateTime fileModificationTime, long fileSize)
            : base(fileModificationTime, fileSize)
        {
        }

        public static MetadataProvider Create(Uri itemUri)
        {
            // Defaults to a synchronous update and to a plain MediaPath for file URIs.
            return Create(itemUri, false, false);
        }

        public static MetadataProvider Create(Uri itemUri, bool lazyUpdate, bool forceBufferingMediaPath = false)
        {
            if (itemUri == null)
            {
                throw new ArgumentNullException("itemUri");
            }
            MetadataProvider metadataProvider = new MetadataProvider(itemUri);

            // File URIs get a plain MediaPath unless buffering is forced. Other URIs get a
            // BufferingMediaPath, which copies IsExisting and FileModificationTime from
            // metadataProvider as its constructor left them, before any metadata has been
            // assigned.
            MediaPath path = itemUri.IsFile && !forceBufferingMediaPath ? new MediaPath(itemUri, false) : new BufferingMediaPath(itemUri, metadataProvider);
            // lazyUpdate selects GmdsUpdate.AsyncMeta instead of Sync. The last write time comes
            // from the path, so for a BufferingMediaPath it is the value copied just above.
            MediaLibrary.GlobalMetadataProvider.AdvancedGetMetadata(
                path,
                metadataProvider,
                path.TryGetLastWriteTimeUtc(),
                lazyUpdate ? GmdsUpdate.AsyncMeta : GmdsUpdate.Sync);

            // Runs after the provider has been filled, so the creation time fallback, the rotation
            // swap and the aspect ratio all see the assigned values.
            metadataProvider.PostAdjustments();

            return metadataProvider;
        }

        public static MetadataProvider Create(DateTime fileModificationTime, long fileSize, IObjectMetadata objectMetadata)
        {
            if (objectMetadata == null)
            {
                throw new ArgumentNullException("objectMetadata");
            }

            MetadataProvider result = new MetadataProvider(fileModificationTime, fileSize);
            MediaLibrary.GlobalMetadataProvider.AssignMetadata(objectMetadata, result);
            IPropertyKey creationTimeKey = PropertyKeyFactory.Create(PredefinedPropertyKey.CreationTime);
            IPropertyKey modificationTimeKey = PropertyKeyFactory.Create(PredefinedPropertyKey.ModificationTime);

            // When present, the stored creation and modification timestamps overwrite the file
            // times. When a key is absent, the earlier value stays.
            if (objectMetadata.GeneralMetadata.HasProperty(creationTimeKey))
            {
                result.FileCreationTime = objectMetadata.GeneralMetadata.GetTimestamp(creationTimeKey);
            }

            if (objectMetadata.GeneralMetadata.HasProperty(modificationTimeKey))
            {
                result.FileModificationTime = objectMetadata.GeneralMetadata.GetTimestamp(modificationTimeKey);
            }

            result.PostAdjustments();

            return result;
        }


        /// <summary>
        /// Must run exactly once per instance, because a second call would swap a rotated
        /// Resolution back.
        /// </summary>
        private void PostAdjustments()
        {
            // MinValue means no taken-time key was assigned. The earlier of the two file times is
            // used instead, and a tie goes to the modification time. For example, created 10:00
            // and modified 09:00 gives 09:00 with source ModificationTime.
            if (ItemCreationTime == DateTime.MinValue)
            {
                if (this.FileCreationTime < this.FileModificationTime)
                {
                    this.ItemCreationTime = FileCreationTime;
                    this.ItemCreateTimeSource = ItemCreateTimeSource.CreationTime;
                }
                else
                {
                    this.ItemCreationTime = FileModificationTime;
                    this.ItemCreateTimeSource = ItemCreateTimeSource.ModificationTime;
                }
            }

            // Swaps width and height for 90 and 270 degree rotations, so 1920x1080 becomes
            // 1080x1920. A 180 degree rotation keeps the dimensions.
            if (IsRotatedImage)
            {
                Resolution = new Size(Resolution.Height, Resolution.Width);
            }

            // Derived only when no aspect ratio was assigned, and only after the swap. For
            // example, the rotated 1080x1920 gives 1080 / 1920 = 0.5625. A zero height leaves the
            // ratio at 0.
            if (AspectRatio == 0)
            {
                Size currentResolution = this.Resolution;
                if (currentResolution.Height > 0)
                {
                    AspectRatio = (float)(this.Resolution.Width / this.Resolution.Height);
                }
            }
        }

        public static void ForceGmdsUpdate()
        {
            MediaLibrary.GlobalMetadataProvider.ForceGmdsUpdate();
        }

        #region instance variables

        /// <summary>
        /// These fields start empty, and the getters below map null to String.Empty, so Album,
        /// Artist, AlbumArtist and Title never return null.
        /// </summary>
        private string album = String.Empty;
        private string artist = String.Empty;
        private string albumArtist = String.Empty;
        private string title = String.Empty;
        private string genre = String.Empty;

        /// <summary>
        /// Filled by AddStream with one entry per recognised stream format.
        /// </summary>
        private List<string> videoStreams = new List<string>();
        private List<string> audioStreams = new List<string>();

        #endregion

        #region public properties

        [MetadataIdentifier(PredefinedPropertyKey.UpnpMediaClass)]
        public string UpnpMediaClass { get; private set; }

        [MetadataIdentifier(PredefinedPropertyKey.MimeType)]
        public string MimeType { get; private set; }

        [MetadataIdentifier(PredefinedPropertyKey.MediaProfile)]
        public string MediaType { get; private set; }

        /// <summary>
        /// Returns "true" if the media file is encoded with windows DRM property "IsProtected".
        /// </summary>
        [MetadataIdentifier(PredefinedPropertyKey.IsProtected)]
        public bool? IsProtectedContent { get; private set; }

        /// <summary>
        /// Lists three keys. ItemCreateTimeSource below uses the same keys with a converter that
        /// records which key supplied the value. The property is left at MinValue when none is
        /// present, and PostAdjustments treats that as unset.
        /// </summary>
        [MetadataIdentifier(PredefinedPropertyKey.DateTimeOriginal, PredefinedPropertyKey.DateTime, PredefinedPropertyKey.MP4CreationTime)]
        public DateTime ItemCreationTime { get; private set; }

        [MetadataIdentifier(PredefinedPropertyKey.Album)]
        public string Album
        {
            get { return album ?? String.Empty; }
            private set { album = value; }
        }

        [MetadataIdentifier(PredefinedPropertyKey.Author, PredefinedPropertyKey.WM_AlbumArtist)]
        public string Artist
        {
            get { return artist ?? String.Empty; }
            private set { artist = value; }
        }

        [MetadataIdentifier(PredefinedPropertyKey.WM_AlbumArtist)]
        public string AlbumArtist
        {
            get { return albumArtist ?? String.Empty; }
            private set { albumArtist = value; }
        }

        [MetadataIdentifier(PredefinedPropertyKey.Comment)]
        public string Comment { get; private set; }

        [MetadataIdentifier(PredefinedPropertyKey.Title)]
        public string Title
        {
            get { return title ?? String.Empty; }
            private set { title = value; }
        }

        [MetadataIdentifier(PredefinedPropertyKey.Rating, Source = MetadataSource.Shell)]
        public int Rating { get; private set; }

        [MetadataIdentifier(PredefinedPropertyKey.Keywords, Source = MetadataSource.Shell, ConverterType = typeof(TagNamesConvert))]
        public IEnumerable<string> Tags { get; private set; }

        [MetadataIdentifier(PredefinedPropertyKey.Dimensions, Source = MetadataSource.Extended, ConverterType = typeof(DimensionToSizeConverter))]
        public Size Resolution { get; private set; }

        [MetadataIdentifier(PredefinedPropertyKey.AspectRatio, Source = MetadataSource.Extended)]
        public float AspectRatio { get; private set; }

        [MetadataIdentifier(PredefinedPropertyKey.FNumber, Source = MetadataSource.Shell)]
        public double ExifFNumber { get; private set; }

        /// <summary>
        /// 0: original
        /// 90: 90 degree clockwise
        /// 180: 180 degree clockwise
        /// 270: 270 degree (90 counterclockwise) clockwise
        /// </summary>
        [MetadataIdentifier(PredefinedPropertyKey.ImageRotation)]
        public int ImageRotation { get; set; }

        /// <summary>
        /// True only for quarter turns, the cases where width and height trade places.
        /// </summary>
        private bool IsRotatedImage { get { return this.ImageRotation == 90 || this.ImageRotation == 270; } }

        /// <summary>
        /// seconds
        /// </summary>
        [MetadataIdentifier(PredefinedPropertyKey.PlayLength)]
        public double DurationEstimated { get; private set; }

        [MetadataIdentifier(PredefinedPropertyKey.Genre)]
        public string Genre
        {
            // Genre maps null when it is assigned rather than when it is read. Together with the
            // empty initial value, it is never null either.
            get { return genre; }
            private set { genre = value ?? String.Empty; }
        }

        [MetadataIdentifier(PredefinedPropertyKey.TrackNumber)]
        public int TrackNumber { get; private set; }

        [MetadataIdentifier(PredefinedPropertyKey.Year)]
        public int ProductionYear { get; private set; }

        [MetadataIdentifier(PredefinedPropertyKey.WM_DiscNumber, ConverterType = typeof(DiskNumberConverter))]
        public int DiskNumber { get; private set; }

        [MetadataIdentifier(PredefinedPropertyKey.CameraModel)]
        public string CameraModel { get; private set; }

        [MetadataIdentifier(PredefinedPropertyKey.Iso12232Speed)]
        public string Iso12232Speed { get; private set; }

        [MetadataIdentifier(PredefinedPropertyKey.TotalBitrate)]
        public int Bitrate { get; private set; }

        [MetadataIdentifier(PredefinedPropertyKey.AudioChannelCount, Source = MetadataSource.Extended)]
        public int ChannelCount { get; private set; }

        /// <summary>
        /// These private members receive assigned values too. ModificationTime and CreationTime are
        /// distinct from the FileModificationTime and FileCreationTime that PostAdjustments reads.
        /// </summary>
        [MetadataIdentifier(PredefinedPropertyKey.ModificationTime)]
        private DateTime ModificationTime { get; set; }

        [MetadataIdentifier(PredefinedPropertyKey.CreationTime)]
        private DateTime CreationTime { get; set; }

        [MetadataIdentifier(PredefinedPropertyKey.ExposureTime)]
        private double ExposureTime { get; set; }

        [MetadataIdentifier(PredefinedPropertyKey.StreamType, Source = MetadataSource.Extended)]
        private string StreamType { get; set; }

        [MetadataIdentifier(PredefinedPropertyKey.AudioFrameRate, Source = MetadataSource.Extended)]
        private double FrameRate { get; set; }

        [MetadataIdentifier(PredefinedPropertyKey.AudioSamplingRate, Source = MetadataSource.Extended)]
        private int SamplingRate { get; set; }

        public System.Collections.ObjectModel.ReadOnlyCollection<string> VideoStreams
        {
            // Builds a new read-only wrapper on each call. The wrapper is a view of the live list,
            // so streams added later show through it.
            get { return new System.Collections.ObjectModel.ReadOnlyCollection<string>(videoStreams); }
        }

        public System.Collections.ObjectModel.ReadOnlyCollection<string> AudioStreams
        {
            get { return new System.Collections.ObjectModel.ReadOnlyCollection<string>(audioStreams); }
        }

        /// <summary>
        /// The keyed converter maps DateTimeOriginal, DateTime and MP4CreationTime to their
        /// matching sources. When no taken time exists, PostAdjustments sets CreationTime or
        /// ModificationTime here instead.
        /// </summary>
        [MetadataIdentifier(PredefinedPropertyKey.DateTimeOriginal, PredefinedPropertyKey.DateTime, PredefinedPropertyKey.MP4CreationTime, ConverterType = typeof(TakenTimeSourceConverter))]
        public ItemCreateTimeSource ItemCreateTimeSource { get; private set; }

        /// <summary>
        /// Each reported stream format arrives here. The audio list is checked first, and a format
        /// found in neither StreamFormats list is dropped.
        /// </summary>
        [MetadataIdentifier(PredefinedPropertyKey.StreamFormat, Source = MetadataSource.Extended)]
        public void AddStream(IPropertyKey key, string streamFormat)
        {
            if (StreamFormats.IsAudioStream(streamFormat))
            {
                audioStreams.Add(streamFormat);
            }
            else if (StreamFormats.IsVideoStream(streamFormat))
            {
                videoStreams.Add(streamFormat);
            }
        }
        #endregion
    }

    public class BufferingMediaPath : MediaPath
    {
        /// <summary>
        /// Both values are captured once at construction. The overrides below return them as they
        /// were then.
        /// </summary>
        bool isExisting;
        DateTime fileModificationTimeUtc;

        public BufferingMediaPath(Uri uri, BasicMetadataProvider basicMetadata, bool isDirectory = false)
            : base(uri, isDirectory)
        {
            if (basicMetadata == null)
            {
                throw new ArgumentNullException("basicMetadata");
            }

            // Reads the provider's current IsExisting and FileModificationTime, so later changes
            // to the provider do not reach this path.
            isExisting = basicMetadata.IsExisting;
            fileModificationTimeUtc = basicMetadata.FileModificationTime;
        }

        public BufferingMediaPath(Uri uri, bool isExisting, DateTime fileModificationTimeUtc, bool isDirectory = false)
            : base(uri, isDirectory)
        {
            this.isExisting = isExisting;
            this.fileModificationTimeUtc = fileModificationTimeUtc;
        }

        public override bool IsExisting()
        {
            return isExisting;
        }

        public override DateTime TryGetLastWriteTimeUtc()
        {
            return fileModificationTimeUtc;
        }
    }
}
