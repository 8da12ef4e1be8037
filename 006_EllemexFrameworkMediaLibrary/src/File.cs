/*
 * Declares the File entity's mapped columns and a factory that fills the required ones. Each
 * property has a private backing field. Its setter calls ReportPropertyChanging, stores the value
 * through StructuralObject.SetValidValue, which rejects null where the column is marked
 * non-nullable, and then calls ReportPropertyChanged, which reaches the OnPropertyChanged override
 * that records the change. FileName and IsHidden call partial hooks in the other part of the class
 * before storing, and MediaKindString calls its hook after storing. StateInternal and
 * ThumbnailStateInternal have internal setters and are read through typed wrappers.
 */
using System;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Linq.Expressions;
using Ellemex.Framework.SmmContracts.MediaLibrary;

namespace Ellemex.Framework.MediaLibrary
{
    /// <summary>
    /// No Metadata for this EntityType
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="Model", Name="File")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class File : EntityBase
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new File object.
        /// </summary>
        /// <param name="pKFile">Initial value of the PKFile property.</param>
        /// <param name="fKFolder">Initial value of the FKFolder property.</param>
        /// <param name="fileName">Initial value of the FileName property.</param>
        /// <param name="extension">Initial value of the Extension property.</param>
        /// <param name="fileSize">Initial value of the FileSize property.</param>
        /// <param name="fileModificationTime">Initial value of the FileModificationTime property.</param>
        /// <param name="fileCreationTime">Initial value of the FileCreationTime property.</param>
        /// <param name="mediaKindString">Initial value of the MediaKindString property.</param>
        /// <param name="eventName">Initial value of the EventName property.</param>
        /// <param name="guid">Initial value of the Guid property.</param>
        /// <param name="recordAddedTime">Initial value of the RecordAddedTime property.</param>
        public static File CreateFile(long pKFile, long fKFolder, global::System.String fileName, global::System.String extension, long fileSize, global::System.DateTime fileModificationTime, global::System.DateTime fileCreationTime, global::System.String mediaKindString, global::System.String eventName, global::System.String guid, global::System.DateTime recordAddedTime)
        {
            // Assigns through the public setters, so every field raises change notifications and
            // runs its hook. FileName raises no rename event because it is still null, and
            // MediaKindString ends up lowercased. A null for any string argument throws inside
            // SetValidValue, because all of these string columns are non-nullable.
            return new File() {PKFile = pKFile, FKFolder = fKFolder, FileName = fileName, Extension = extension, FileSize = fileSize, FileModificationTime = fileModificationTime, FileCreationTime = fileCreationTime, MediaKindString = mediaKindString, EventName = eventName, Guid = guid, RecordAddedTime = recordAddedTime};
        }

        #endregion
        #region Simple Properties
    
        /// <summary>
        /// Entity key. It is 0 until assigned; the placeholder from GetFile sets it to -1.
        /// </summary>
        private long _PKFile = new long();
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public long PKFile
        {
            get
            {
                return _PKFile;
            }
            set
            {
                // PKFile is the only setter in this class that skips its notifications when the
                // value is unchanged. Every other setter reports changing and changed even when
                // the same value is assigned again.
                if (_PKFile != value)
                {
                    // Changing is reported before the field is written and Changed after it, so
                    // listeners see the old value first and the new value second.
                    ReportPropertyChanging(PKFilePropertyName);
                    _PKFile = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged(PKFilePropertyName);
                }
            }
        }
        private const string PKFilePropertyName = "PKFile";
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public long FKFolder
        {
            get
            {
                // The key of the owning folder, used by the Folder getter to load the folder when
                // none is cached.
                return _FKFolder;
            }
            set
            {
                // Writing this directly leaves any Folder already cached by the Folder property
                // untouched. The Folder setter assigns it only when the key differs.
                ReportPropertyChanging(FKFolderPropertyName);
                _FKFolder = StructuralObject.SetValidValue(value);
                ReportPropertyChanged(FKFolderPropertyName);
            }
        }
        private const string FKFolderPropertyName = "FKFolder";
        private long _FKFolder = new long();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string FileName
        {
            get
            {
                // Name without its extension; Uri and GetMediaObjectId append Extension to it.
                return _FileName;
            }
            set
            {
                // The hook runs before anything is reported or stored, so it still reads the
                // previous name from FileName. It records OldName and raises FileRenaming.
                OnFileNameChanging(value);
                ReportPropertyChanging(FileNamePropertyName);
                // False marks the column non-nullable. A null name throws here, after the rename
                // hook and the changing report have already run.
                _FileName = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged(FileNamePropertyName);
            }
        }
        private const string FileNamePropertyName = "FileName";
        private string _FileName;
        partial void OnFileNameChanging(string value);
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string Extension
        {
            get
            {
                // NeedsExplicitThumbnail compares the upper-cased value with entries such as
                // ".JPG", and Uri appends it directly after FileName, so it only matches when it
                // carries its leading dot.
                return _Extension;
            }
            set
            {
                ReportPropertyChanging(ExtensionPropertyName);
                _Extension = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged(ExtensionPropertyName);
            }
        }
        private const string ExtensionPropertyName = "Extension";
        private string _Extension;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public long FileSize
        {
            get
            {
                return _FileSize;
            }
            set
            {
                ReportPropertyChanging(FileSizePropertyName);
                // NeedsExplicitThumbnail tests this against 20000 when deciding whether a small
                // picture can be its own thumbnail. Both metadata updates overwrite it.
                _FileSize = StructuralObject.SetValidValue(value);
                ReportPropertyChanged(FileSizePropertyName);
            }
        }
        private const string FileSizePropertyName = "FileSize";
        private long _FileSize = new long();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime FileModificationTime
        {
            get
            {
                return _FileModificationTime;
            }
            set
            {
                ReportPropertyChanging(FileModificationTimePropertyName);
                // Passed into the thumbnail query by CreateThumbnail. Both metadata updates only
                // write it when it differs, because this setter reports a change even for an equal
                // value.
                _FileModificationTime = StructuralObject.SetValidValue(value);
                ReportPropertyChanged(FileModificationTimePropertyName);
            }
        }
        private const string FileModificationTimePropertyName = "FileModificationTime";
        private global::System.DateTime _FileModificationTime = new DateTime();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime FileCreationTime
        {
            get
            {
                return _FileCreationTime;
            }
            set
            {
                // Set through CreateFile or direct assignment only; neither metadata update
                // touches it.
                ReportPropertyChanging(FileCreationTimePropertyName);
                _FileCreationTime = StructuralObject.SetValidValue(value);
                ReportPropertyChanged(FileCreationTimePropertyName);
            }
        }
        private const string FileCreationTimePropertyName = "FileCreationTime";
        private global::System.DateTime _FileCreationTime = new DateTime();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string MediaKindString
        {
            get
            {
                return _MediaKindString;
            }
            set
            {
                ReportPropertyChanging(MediaKindStringPropertyName);
                // Non-nullable: a null kind throws before the lowercasing hook below runs.
                _MediaKindString = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged(MediaKindStringPropertyName);
                // Runs after Changed has been reported. When lowercasing alters the text, the hook
                // assigns it again through this setter, so a mixed-case value produces two full
                // change cycles.
                OnMediaKindStringChanged();
            }
        }
        private const string MediaKindStringPropertyName = "MediaKindString";
        private string _MediaKindString;
        partial void OnMediaKindStringChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string EventName
        {
            get
            {
                return _EventName;
            }
            set
            {
                ReportPropertyChanging(EventNamePropertyName);
                // Non-nullable and not touched by any metadata update. The GetFile placeholder
                // fills it with an empty string.
                _EventName = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged(EventNamePropertyName);
            }
        }
        private const string EventNamePropertyName = "EventName";
        private string _EventName;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.DateTime> ItemCreationTime
        {
            get
            {
                return _ItemCreationTime;
            }
            set
            {
                ReportPropertyChanging(ItemCreationTimePropertyName);
                // Nullable. Both metadata overloads copy it, so a source without a creation time
                // clears it to null.
                _ItemCreationTime = StructuralObject.SetValidValue(value);
                ReportPropertyChanged(ItemCreationTimePropertyName);
            }
        }
        private const string ItemCreationTimePropertyName = "ItemCreationTime";
        private Nullable<global::System.DateTime> _ItemCreationTime;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public byte ItemCreationTimeSource
        {
            get
            {
                return _ItemCreationTimeSource;
            }
            set
            {
                ReportPropertyChanging(ItemCreationTimeSourcePropertyName);
                // Written only by the MetadataProvider overload, from a cast to byte; the
                // IMediaItem overload leaves it unchanged.
                _ItemCreationTimeSource = StructuralObject.SetValidValue(value);
                ReportPropertyChanged(ItemCreationTimeSourcePropertyName);
            }
        }
        private const string ItemCreationTimeSourcePropertyName = "ItemCreationTimeSource";
        private byte _ItemCreationTimeSource = new byte();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string Artist
        {
            get
            {
                return _Artist;
            }
            set
            {
                ReportPropertyChanging(ArtistPropertyName);
                // True marks the column nullable, so null is accepted here, unlike FileName,
                // Extension, MediaKindString, EventName and Guid.
                _Artist = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged(ArtistPropertyName);
            }
        }
        private const string ArtistPropertyName = "Artist";
        private string _Artist;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string AlbumArtist
        {
            get
            {
                return _AlbumArtist;
            }
            set
            {
                ReportPropertyChanging(AlbumArtistPropertyName);
                // Copied verbatim by both metadata overloads, null included.
                _AlbumArtist = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged(AlbumArtistPropertyName);
            }
        }
        private const string AlbumArtistPropertyName = "AlbumArtist";
        private string _AlbumArtist;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string Album
        {
            get
            {
                return _Album;
            }
            set
            {
                ReportPropertyChanging(AlbumPropertyName);
                // Copied verbatim by both metadata overloads, like Artist, Title and Genre.
                _Album = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged(AlbumPropertyName);
            }
        }
        private const string AlbumPropertyName = "Album";
        private string _Album;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string Title
        {
            get
            {
                return _Title;
            }
            set
            {
                ReportPropertyChanging(TitlePropertyName);
                // Nullable text. Each metadata refresh replaces it, even with null.
                _Title = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged(TitlePropertyName);
            }
        }
        private const string TitlePropertyName = "Title";
        private string _Title;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string Genre
        {
            get
            {
                return _Genre;
            }
            set
            {
                ReportPropertyChanging(GenrePropertyName);
                // Nullable text. Each metadata refresh replaces it with the source's genre.
                _Genre = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged(GenrePropertyName);
            }
        }
        private const string GenrePropertyName = "Genre";
        private string _Genre;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<long> Duration
        {
            get
            {
                return _Duration;
            }
            set
            {
                ReportPropertyChanging(DurationPropertyName);
                // Stores a tick count, not seconds. For example, 90 seconds from a provider
                // becomes 900,000,000 ticks, and the IMediaItem overload copies Duration.Ticks
                // unchanged.
                _Duration = StructuralObject.SetValidValue(value);
                ReportPropertyChanged(DurationPropertyName);
            }
        }
        private const string DurationPropertyName = "Duration";
        /// <summary>
        /// Starts at 0 rather than null, so a new entity reads as zero length until metadata is
        /// applied.
        /// </summary>
        private Nullable<long> _Duration = new long?(0);
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<int> TrackNumber
        {
            get
            {
                return _TrackNumber;
            }
            set
            {
                ReportPropertyChanging(TrackNumberPropertyName);
                // Nullable; starts at 0 and is replaced by each metadata refresh.
                _TrackNumber = StructuralObject.SetValidValue(value);
                ReportPropertyChanged(TrackNumberPropertyName);
            }
        }
        private const string TrackNumberPropertyName = "TrackNumber";
        private Nullable<int> _TrackNumber = new int?(0);
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<int> ProductionYear
        {
            get
            {
                return _ProductionYear;
            }
            set
            {
                ReportPropertyChanging(ProductionYearPropertyName);
                // Nullable; starts at 0, so an unset year reads as 0 rather than null until a
                // refresh supplies one.
                _ProductionYear = StructuralObject.SetValidValue(value);
                ReportPropertyChanged(ProductionYearPropertyName);
            }
        }
        private const string ProductionYearPropertyName = "ProductionYear";
        private Nullable<int> _ProductionYear = new int?(0);
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<int> Width
        {
            get
            {
                return _Width;
            }
            set
            {
                ReportPropertyChanging(WidthPropertyName);
                // The provider overload sets this from its resolution with any fraction dropped;
                // the IMediaItem overload copies its Width as is.
                _Width = StructuralObject.SetValidValue(value);
                ReportPropertyChanged(WidthPropertyName);
            }
        }
        private const string WidthPropertyName = "Width";
        private Nullable<int> _Width = new int?(0);
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<int> Height
        {
            get
            {
                return _Height;
            }
            set
            {
                ReportPropertyChanging(HeightPropertyName);
                // Filled in the same way as Width, from the same source, in each metadata refresh.
                _Height = StructuralObject.SetValidValue(value);
                ReportPropertyChanged(HeightPropertyName);
            }
        }
        private const string HeightPropertyName = "Height";
        private Nullable<int> _Height = new int?(0);
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<bool> IsFavorite
        {
            get
            {
                return _IsFavorite;
            }
            set
            {
                ReportPropertyChanging(IsFavoritePropertyName);
                // Starts as false rather than null. No metadata refresh touches it.
                _IsFavorite = StructuralObject.SetValidValue(value);
                ReportPropertyChanged(IsFavoritePropertyName);
            }
        }
        private const string IsFavoritePropertyName = "IsFavorite";
        private Nullable<bool> _IsFavorite = new bool?(false);
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string Guid
        {
            get
            {
                return _Guid;
            }
            set
            {
                ReportPropertyChanging(GuidPropertyName);
                // A string column, not a System.Guid. It is non-nullable, so CreateFile callers
                // must supply a value.
                _Guid = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged(GuidPropertyName);
            }
        }
        private const string GuidPropertyName = "Guid";
        private string _Guid;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime RecordAddedTime
        {
            get
            {
                return _RecordAddedTime;
            }
            set
            {
                ReportPropertyChanging(RecordAddedTimePropertyName);
                // Set once through CreateFile. The GetFile placeholder uses default(DateTime).
                _RecordAddedTime = StructuralObject.SetValidValue(value);
                ReportPropertyChanged(RecordAddedTimePropertyName);
            }
        }
        private const string RecordAddedTimePropertyName = "RecordAddedTime";
        private global::System.DateTime _RecordAddedTime = new DateTime();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.DateTime> RecordUpdatedTime
        {
            get
            {
                return _RecordUpdatedTime;
            }
            set
            {
                ReportPropertyChanging(RecordUpdatedTimePropertyName);
                // Both metadata overloads stamp this with local DateTime.Now on every refresh.
                _RecordUpdatedTime = StructuralObject.SetValidValue(value);
                ReportPropertyChanged(RecordUpdatedTimePropertyName);
            }
        }
        private const string RecordUpdatedTimePropertyName = "RecordUpdatedTime";
        private Nullable<global::System.DateTime> _RecordUpdatedTime;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<bool> IsHidden
        {
            get
            {
                return _IsHidden;
            }
            set
            {
                // The hook runs before the store, so it compares the incoming value with the old
                // _IsHidden. The event it posts is delivered later through the dispatcher.
                OnIsHiddenChanging(value);
                ReportPropertyChanging(IsHiddenPropertyName);
                _IsHidden = StructuralObject.SetValidValue(value);
                ReportPropertyChanged(IsHiddenPropertyName);
            }
        }
        private const string IsHiddenPropertyName = "IsHidden";
        /// <summary>
        /// Starts as false, so a first assignment of false raises no IsHiddenChanged, while true or
        /// null does.
        /// </summary>
        private Nullable<bool> _IsHidden = new bool?(false);
        partial void OnIsHiddenChanging(Nullable<bool> value);
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<int> ScanSource
        {
            get
            {
                return _ScanSource;
            }
            set
            {
                ReportPropertyChanging(ScanSourcePropertyName);
                // Nullable; starts at 0. No logic shown here reads or writes it.
                _ScanSource = StructuralObject.SetValidValue(value);
                ReportPropertyChanged(ScanSourcePropertyName);
            }
        }
        private const string ScanSourcePropertyName = "ScanSource";
        private Nullable<int> _ScanSource = new int?(0);
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<int> StateInternal
        {
            get
            {
                return _StateInternal;
            }
            // Internal: callers outside the assembly change file flags through State or the flag
            // properties built on it.
            internal set
            {
                ReportPropertyChanging(StateInternalPropertyName);
                _StateInternal = StructuralObject.SetValidValue(value);
                ReportPropertyChanged(StateInternalPropertyName);
            }
        }
        private const string StateInternalPropertyName = "StateInternal";
        /// <summary>
        /// Starts at 0 rather than null. The State getter reads Value, so this must stay non-null
        /// for State to work.
        /// </summary>
        private Nullable<int> _StateInternal = new int?(0);
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int ThumbnailStateInternal
        {
            get
            {
                return _ThumbnailStateInternal;
            }
            // Internal: callers outside the assembly go through ThumbnailState, which casts to and
            // from this int.
            internal set
            {
                ReportPropertyChanging(ThumbnailStateInternalPropertyName);
                _ThumbnailStateInternal = StructuralObject.SetValidValue(value);
                ReportPropertyChanged(ThumbnailStateInternalPropertyName);
            }
        }
        private const string ThumbnailStateInternalPropertyName = "ThumbnailStateInternal";
        private int _ThumbnailStateInternal = new int();
    
        /// <summary>
        /// Number of edits performed using SMM Image Editor
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int EditSteps
        {
            get
            {
                return _EditSteps;
            }
            set
            {
                ReportPropertyChanging(EditStepsPropertyName);
                // Plain counter column with no checks on its range.
                _EditSteps = StructuralObject.SetValidValue(value);
                ReportPropertyChanged(EditStepsPropertyName);
            }
        }
        private const string EditStepsPropertyName = "EditSteps";
        private int _EditSteps = new int();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int ErrorState
        {
            get
            {
                return _ErrorState;
            }
            set
            {
                ReportPropertyChanging(ErrorStatePropertyName);
                // Stored as a raw int with no enum view in this class.
                _ErrorState = StructuralObject.SetValidValue(value);
                ReportPropertyChanged(ErrorStatePropertyName);
            }
        }
        private const string ErrorStatePropertyName = "ErrorState";
        private int _ErrorState = new int();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public float AspectRatio
        {
            get
            {
                return _AspectRatio;
            }
            set
            {
                ReportPropertyChanging(AspectRatioPropertyName);
                // Only the MetadataProvider overload copies it; the IMediaItem overload leaves the
                // previous value.
                _AspectRatio = StructuralObject.SetValidValue(value);
                ReportPropertyChanged(AspectRatioPropertyName);
            }
        }
        private const string AspectRatioPropertyName = "AspectRatio";
        private float _AspectRatio = new float();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<int> DiskNumber
        {
            get
            {
                return _DiskNumber;
            }
            set
            {
                ReportPropertyChanging(DiskNumberPropertyName);
                // Nullable; starts at 0. Both metadata overloads replace it.
                _DiskNumber = StructuralObject.SetValidValue(value);
                ReportPropertyChanged(DiskNumberPropertyName);
            }
        }
        private const string DiskNumberPropertyName = "DiskNumber";
        private Nullable<int> _DiskNumber = new int?(0);
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int PostProcessingRotation
        {
            get
            {
                return _PostProcessingRotation;
            }
            set
            {
                ReportPropertyChanging(PostProcessingRotationPropertyName);
                // Plain int column. Nothing shown here reads it or limits its range.
                _PostProcessingRotation = StructuralObject.SetValidValue(value);
                ReportPropertyChanged(PostProcessingRotationPropertyName);
            }
        }
        private const string PostProcessingRotationPropertyName = "PostProcessingRotation";
        private int _PostProcessingRotation = new int();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string HashValueAtImport
        {
            get
            {
                return _HashValueAtImport;
            }
            set
            {
                ReportPropertyChanging(HashValueAtImportPropertyName);
                // Nullable text; null is accepted. No logic shown here writes it.
                _HashValueAtImport = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged(HashValueAtImportPropertyName);
            }
        }
        private const string HashValueAtImportPropertyName = "HashValueAtImport";
        private string _HashValueAtImport;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int Rating
        {
            get
            {
                return _Rating;
            }
            set
            {
                ReportPropertyChanging(RatingPropertyName);
                // Non-nullable int. Both metadata overloads overwrite it from their source.
                _Rating = StructuralObject.SetValidValue(value);
                ReportPropertyChanged(RatingPropertyName);
            }
        }
        private const string RatingPropertyName = "Rating";
        private int _Rating = new int();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.DateTime> LastPlayedTime
        {
            get
            {
                return _LastPlayedTime;
            }
            set
            {
                ReportPropertyChanging(LastPlayedTimePropertyName);
                // Nullable. No metadata refresh touches it.
                _LastPlayedTime = StructuralObject.SetValidValue(value);
                ReportPropertyChanged(LastPlayedTimePropertyName);
            }
        }
        private const string LastPlayedTimePropertyName = "LastPlayedTime";
        private Nullable<global::System.DateTime> _LastPlayedTime;

        #endregion
    
    }
}
