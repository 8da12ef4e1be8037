/*
 * Declares the contracts between the media library and the metadata service. They cover how an
 * object is identified by folder id and base name, how a path sits on a volume, and the property
 * keys, thumbnail sizes and update modes. They also cover the messages processes broadcast to one
 * another, and the provider interfaces for metadata, thumbnails and path mapping. The concrete
 * types are MediaObjectId, the ThumbnailQuery carrier and the exception classes; the rest are
 * interfaces, enums and delegates. MediaObjectId values come from IObjectIdPathMapper and are what
 * ThumbnailQuery, PutThumbnail, GetThumbnail and GetManyMetadata take.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Ellemex.Framework.SmmContracts
{
    /// <summary>
    /// An object of the metadata service: the id of its folder and its URI-escaped base name.
    /// </summary>
    public interface IMediaObjectId
    {
        long FolderId { get; }
        string BaseName { get; }
    }

    /// <summary>
    /// Both values are set once in the constructor and the setters are private, so an instance
    /// cannot change after creation and its hash stays stable as a dictionary key.
    /// </summary>
    public class MediaObjectId : IMediaObjectId
    {
        public MediaObjectId(long folderId, string baseName)
        {
            FolderId = folderId;
            BaseName = baseName;
        }

        public long FolderId { get; private set; }
        public string BaseName { get; private set; }

        /// <summary>
        /// Equal only to another MediaObjectId, or a subclass, with the same folder id and the same
        /// base name under ordinal, case-sensitive comparison. Another IMediaObjectId
        /// implementation with the same values gives false, and so does null. Example: 7/"beach"
        /// and 7/"Beach" differ.
        /// </summary>
        public override bool Equals(object obj)
        {
            MediaObjectId other = obj as MediaObjectId;
            return other != null && other.FolderId == FolderId && other.BaseName == BaseName;
        }

        public override int GetHashCode()
        {
            // XOR of the two hashes; a null base name hashes as the empty string so this does not
            // throw, while Equals still tells null from "" apart, which equal hashes allow.
            return FolderId.GetHashCode() ^ (BaseName ?? "").GetHashCode();
        }

        public override string ToString()
        {
            // Prints the base name as stored, still escaped: folder 42 with "beach%20day" gives
            // "42/beach%20day", and a null base name gives "42/".
            return FolderId + "/" + BaseName;
        }
    }

    /// <summary>
    /// OldValue is read-only while NewValue has a setter, so a holder of the change may replace the
    /// new id but not the old one.
    /// </summary>
    public interface IMediaObjectIdChange
    {
        IMediaObjectId OldValue { get; }
        IMediaObjectId NewValue { get; set; }
    }

    public interface IMediaPath
    {
        IVolumeDescriptor Volume { get; }
        string PathOnVolume { get; }
        Uri FindUri();
        DateTime TryGetLastWriteTimeUtc();
    }

    /// <summary>
    /// Declared from weakest to strongest, so the underlying values 0 to 3 rise with the match and
    /// scores compare with &lt; and &gt;.
    /// </summary>
    public enum MatchingScore { NoMatch, Weak, Strong, Exact }

    /// <summary>
    /// CompareTo returns how well two descriptors match rather than an ordering, so it is not the
    /// IComparable pattern.
    /// </summary>
    public interface IVolumeDescriptor
    {
        string VolumeLabel { get; }
        string GetPropertyValue(string name);
        MatchingScore CompareTo(IVolumeDescriptor other);
        string Serialize();
    }

    public enum PredefinedPropertyKey
    {
        Album, AspectRatio, AudioChannelCount, AudioFrameRate, AudioSamplingRate, Author, CameraModel, Comment, CreationTime,
        DateTime, DateTimeCreated, DateTimeOriginal, Dimensions, ExposureTime, FNumber, Genre, ImageRotation, IsProtected,
        Iso12232Speed, ItemDate, Keywords, MP4CreationTime, MediaProfile, MimeType, ModificationTime, PlayLength, Rating,
        StreamFormat, StreamType, TimeImageTaken, Title, TotalBitrate, TrackNumber, UpnpMediaClass, WM_AlbumArtist,
        WM_DiscNumber, Year, pkStudioSmartTags,
    }

    public interface IPropertyKey
    {
        PredefinedPropertyKey Key { get; }
    }

    /// <summary>
    /// MutexTask broadcasts one of these when it takes its mutex, and BlockingTask another when it
    /// completes.
    /// </summary>
    public enum SimpleIpcMessage
    {
        BeginSynchronize, BlockingEnd, BlockingStart, CancelationOfFetchThumbnailDtabaseCorruption, Commit, DataChanged,
        FromGdpMetadataChanged, FromGdpMetadataRemoved, ObjectsChanged, SavingMedialib, SavingMedialibEnded, TaskFinished,
        TaskStarted, ThumbnailUpgrade,
    }

    public interface ISimpleIpcEventArgs
    {
        SimpleIpcMessage Message { get; }
        int SenderId { get; }
    }

    public delegate void IpcMessageReceivedEventHandler(object sender, ISimpleIpcEventArgs e);

    /// <summary>
    /// Messages between the processes that share the library.
    /// </summary>
    public interface ISimpleIpc
    {
        event IpcMessageReceivedEventHandler MessageReceived;
        void Broadcast(SimpleIpcMessage message);
        int SenderId { get; }
    }

    public enum GmdsUpdate { Sync, AsyncMeta, Force, NeverUpdate, Disallow }

    public enum ThumbnailExtraction { None, Expensive, DoNotCreate }

    public enum ThumbnailSize { Size_216x216_CenterCut, Size_128x128_CenterCut, Large, Small }

    /// <summary>
    /// Ok is zero and so means no flag is set; DoubtFullResult is found with a bitwise AND on the
    /// value CreateThumbnails returns through its out parameter.
    /// </summary>
    [Flags]
    public enum GtnpCourse { Ok = 0, DoubtFullResult = 1 }

    /// <summary>
    /// Carries one request for CreateThumbnails; the constructor keeps the caller's sizes array
    /// itself, so changing that array later changes the query, and no argument is checked for null.
    /// </summary>
    public class ThumbnailQuery
    {
        public ThumbnailQuery(MediaObjectId objectId, DateTime fileModificationTime, ThumbnailSize[] sizes, GmdsUpdate update, ThumbnailExtraction extraction)
        {
            ObjectId = objectId;
            FileModificationTime = fileModificationTime;
            Sizes = sizes;
            Update = update;
            Extraction = extraction;
        }

        public MediaObjectId ObjectId { get; private set; }
        public DateTime FileModificationTime { get; private set; }
        public ThumbnailSize[] Sizes { get; private set; }
        public GmdsUpdate Update { get; private set; }
        public ThumbnailExtraction Extraction { get; private set; }
    }

    public interface IGeneralMetadata
    {
        bool HasProperty(IPropertyKey key);
        DateTime GetTimestamp(IPropertyKey key);
        object TryGetObject(IPropertyKey key);
        string GetString(IPropertyKey key);
    }

    public interface IDatabaseInfo
    {
        bool IsDeleted { get; }
    }

    public interface IObjectMetadata
    {
        IGeneralMetadata GeneralMetadata { get; }
        IDatabaseInfo DatabaseInfo { get; }
    }

    public interface IMetadataChangedEventArgs
    {
        long ChangeIndex { get; }
    }

    public delegate void MetadataChangedEventHandler(object sender, IMetadataChangedEventArgs e);

    /// <summary>
    /// The metadata service: metadata of objects, read on request and kept with a change index.
    /// </summary>
    public interface IGlobalMetadataProvider
    {
        /// <summary>
        /// Each change is reported with a ChangeIndex of the same long type as the indexes below.
        /// </summary>
        event MetadataChangedEventHandler MetadataChanged;
        void AdvancedGetMetadata(IMediaPath path, object target, DateTime lastWriteTimeUtc, GmdsUpdate update);
        void AssignMetadata(IObjectMetadata metadata, object target);
        void ForceGmdsUpdate();
        string GetConfiguration(string key);
        IEnumerable<IPropertyKey> GetRequiredMetadata(Type target);
        /// <summary>
        /// These last indexes, and the fromIndex and toIndex taken by GetChangedObjectIds and by
        /// IObjectIdPathMapper.GetChangesBetweenIndexes, are all longs.
        /// </summary>
        long LastChangePathMapperIndex { get; }
        long LastChangeMetadataIndex { get; }
        IEnumerable<IMediaObjectId> GetChangedObjectIds(long fromIndex, long toIndex);
        IObjectMetadata GetMetadata(IMediaPath path, IEnumerable<IPropertyKey> keys, DateTime lastWriteTimeUtc, GmdsUpdate update);
        IEnumerable<IObjectMetadata> GetManyMetadata(IEnumerable<MediaObjectId> ids, IEnumerable<IPropertyKey> keys, IEnumerable<DateTime> lastWriteTimesUtc);
        void WriteMetadata(IMediaPath path, IDictionary<IPropertyKey, object> values);
    }

    public interface IGlobalStreamThumbnailProvider
    {
        bool CreateThumbnails(ThumbnailQuery query, out GtnpCourse course);
        bool IsThumbnailExisting(IMediaPath path, ThumbnailSize size, DateTime lastWriteTimeUtc);
        void PutThumbnail(MediaObjectId objectId, ThumbnailSize size, DateTime lastWriteTimeUtc, Stream thumbnail);
    }

    public interface IThumbnailResult
    {
        Uri FindUri();
    }

    public interface IGlobalThumbnailProvider
    {
        bool IsThumbnailExisting(IMediaPath path, ThumbnailSize size, DateTime lastWriteTimeUtc);
        IThumbnailResult GetThumbnail(MediaObjectId objectId, ThumbnailSize size, DateTime lastWriteTimeUtc, GmdsUpdate update, ThumbnailExtraction extraction);
    }

    /// <summary>
    /// Gives folders and files ids of the metadata service and finds the paths back.
    /// </summary>
    public interface IObjectIdPathMapper
    {
        MediaObjectId GetObjectIdFromBaseName(long folderId, string baseName, bool escaped);
        MediaObjectId GetObjectIdFromWindowsBaseName(long folderId, string name);
        MediaObjectId GetObjectId(IMediaPath path);
        IEnumerable<IMediaObjectIdChange> GetChangesBetweenIndexes(long fromIndex, long toIndex);
        IMediaPath GetPathToObject(IMediaObjectId objectId);
    }

    public interface ISharedIndexedFolderSettings
    {
        bool IndexSmallFiles { get; set; }
        bool IncludeWindowsLibrary { get; set; }
        IEnumerable<IMediaObjectId> FolderIds { get; }
        void RemoveFolder(MediaObjectId folderId);
        void AddFolders(IEnumerable<MediaObjectId> folderIds);
    }

    public interface ISharedDataStoreObject
    {
        int DataVersion { get; }
        int FreshDataVersion { get; }
        event EventHandler DataChanged;
        void Retrieve();
    }

    public interface IMetadataParameter
    {
        DateTime FileChangeTime { get; }
        IMediaPath MediaPath { get; }
        object OwnerId { get; }
        MediaObjectId MediaObjectId { get; }
    }

    /// <summary>
    /// Base of the three exceptions below, so catching SmmException also catches
    /// ThumbnailProviderException, PathMapperException and SharedDataStoreException.
    /// </summary>
    public class SmmException : Exception
    {
        public SmmException(string message) : base(message) { }
        public SmmException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// Its one constructor needs an inner exception, so it is always raised wrapping another
    /// exception.
    /// </summary>
    public class ThumbnailProviderException : SmmException
    {
        public ThumbnailProviderException(string message, Exception inner) : base(message, inner) { }
    }

    public class PathMapperException : SmmException
    {
        public PathMapperException(string message) : base(message) { }
    }

    public class SharedDataStoreException : SmmException
    {
        public SharedDataStoreException(string message) : base(message) { }
    }
}

namespace Ellemex.Framework.SmmContracts.MediaLibrary
{
    public enum MediaKind { Undetermined, Unspecified, Picture, Music, Video }

    public interface IMediaItemBase
    {
        Uri Uri { get; }
    }

    public interface IMediaItem : IMediaItemBase
    {
        string Artist { get; }
        string AlbumArtist { get; }
        string Title { get; }
        string Album { get; }
        string Genre { get; }
        TimeSpan Duration { get; }
        int TrackNumber { get; }
        int ProductionYear { get; }
        int Width { get; }
        int Height { get; }
        int DiskNumber { get; }
        int Rating { get; }
        DateTime ItemCreationTime { get; }
        DateTime FileModificationTime { get; }
        long FileSize { get; }
    }

    public interface IReadOnlyFolderStatistics
    {
        long MediaCount { get; }
        long PictureCount { get; }
        long MusicCount { get; }
        long VideoCount { get; }
        bool IsUsedByPlaylist { get; }
        bool IsUsedBySlideshow { get; }
        bool HasEditedPictures { get; }
    }

    /// <summary>
    /// Each option is a distinct power of two with None as 0, so options combine with |.
    /// </summary>
    [Flags]
    public enum SourceUpdatedOptions { None = 0, DoNotUpdateThumbnail = 1, DoNotUseAnyCachedContent = 2, ResetFaceDetectedState = 4 }
}
