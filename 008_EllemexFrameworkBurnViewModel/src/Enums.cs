/*
 * Names the codes the burn view model passes around: media and disc types, drive and recognition
 * states, file system details, burn results and phases, actions and user prompts. Many members
 * share a value under several names, so such names are interchangeable and ToString may print any
 * one of them. Members without an explicit value count on from the one before, so their numbers
 * follow declaration order.
 */
namespace Ellemex.Framework.Burn.ViewModel
{
    /// <summary>
    /// Media types. The hundreds give the family: 1xx CD, 2xx DVD, 3xx BD, 4xx opaque or "any"
    /// groups; the burn engine's media types carry the same numbers.
    /// </summary>
    public enum MediaType
    {
        /// <summary>
        /// Zero, the default of any MediaType field, is the no-media value under three names.
        /// </summary>
        None = 0, MTYP_NONE = 0, mtNone = 0,
        /// <summary>
        /// 1 divided by 100 is 0, outside every family, so FormatHelper shows it as "Unknown".
        /// </summary>
        No_Media_Inserted = 1, NotPresent = 1,
        MTYP_CDROM = 100, mtCDRom = 100, mtCDR = 101, mtCDRW = 102, MediaTypeCDRW = 102, mtCDRWatch = 103,
        MTYP_DVD = 200, MediaTypeDVDROM = 200, MediaTypeDVDR = 201, MediaTypeDVDPlusR = 202, MediaTypeDVDPlusRDualLayer = 203,
        MediaTypeDVDRW = 204, MediaTypeDVDRAM = 205, MediaTypeDVDPlusRW = 206, MediaTypeDVDPlusRWDualLayer = 207,
        MTYP_BD = 300, MediaTypeBDR = 301, MediaTypeBDRE = 302,
        /// <summary>
        /// The 4xx values are groups of media; FormatHelper has no case for 4, so they show as
        /// "Unknown".
        /// </summary>
        MTYP_OPAQUE = 400, MTYP_ANY = 401, ROM_Any = 402,
        SingleLayer_ReWritable_Any = 403, SingleLayer_ReWritable_AnyHighCapacityOrBluRay = 404,
        SingleLayer_Write_Once_Any = 405, SingleLayer_Write_Once_AnyHighCapacityOrBluRay = 406,
        DualLayer_ReWritable_Any = 407, DualLayer_Write_Once_AnyHighCapacityOrBluRay = 408,
        /// <summary>
        /// 900 gives 9 under the hundreds rule, again "Unknown" in FormatHelper.
        /// </summary>
        MTYP_UNKNOWN = 900, MediaTypeUnknown = 900, Unknown_Media_Type = 900,
    }

    /// <summary>
    /// dtRewritable repeats ReWritable (3) without moving the next member: SingleLayer_ReWritable
    /// is 4, BDR 5, Audio 6.
    /// </summary>
    public enum DiscType { Unknown, ReadOnly, WriteOnce, ReWritable, dtRewritable = ReWritable, SingleLayer_ReWritable, BDR, Audio }

    /// <summary>
    /// DISC_DETECTED is the same value as dsMatching, 3.
    /// </summary>
    public enum DiscRecognitionStatus { dsMissing, dsRunning, dsMissmatch, dsMatching, DISC_DETECTED = dsMatching }

    public enum DriveStatus { NONE, TRAY_OPEN, BUSY }

    public enum LogicalFormatType { Unknown, ISO, DVD, AUDIO, CDorDVD, CDorDVDorBD }

    public enum TrackType { UNDEFINED, ttData, ttAudioWith2PreEmph, ttAudioWithoutPreEmph, Dvd, Audio }

    public enum FSType { fsNone, ISO, UDF, Bridged }

    public enum ISO9660Mode { iso9660Mode2 }

    public enum UDFPartitionType { udfPartitionType_ProductData }

    public enum UDFRevisionNumber { udfRevision2_01 }

    public enum CopyProtectionStatus { cpsNone }

    public enum SessionStatus { ssComplete, ssIncomplete }

    public enum BurnError
    {
        /// <summary>
        /// OK and SUCCESS are both 0, the default; iBurnError_Abort counts on from SUCCESS as 1 and
        /// each later error takes the next number, so inserting a member renumbers all after it.
        /// </summary>
        iBurnError_OK = 0, SUCCESS = 0, iBurnError_Abort, iBurnError_Error,
        BurnIncompatibleWithHardware, BurnIncompatibleDrive, BurnMediaNotEmpty, BurnUserAbort, BurnNoUsableSpaceOnMedium,
        BurnLoadDriveFailed, BurnNoDriveFound, BurnAccessDeniedForDevice, BurnUnknownRecorder,
        TRAY_MOVE_USER_ABORT, TRAY_MOVE_TIMEOUT,
    }

    public enum BurnPhase { BurnPhaseNone, BurnPhasePrepare, BurnPhaseWrite, BurnPhaseVerify, BurnPhaseFinished }

    public enum SubBurnPhase { SubBurnPhaseNone, SubBurnPhaseWriteData, SubBurnPhaseCloseSession }

    public enum MultiBurnProcessPhase { PhaseNone, PhasePhase1, PhasePhase2, PhasePhase3, PhasePhase4 }

    public enum ActionType { ActionBurn, Erase, Eject }

    public enum UserInteractionInputType { UserEraseDisc, WaitForProperMedia, ProperMediaInserted }

    public enum UserInteractionReturnType { UserInteractionReturnTypeCancel, UserInteractionReturnTypeOk, UserInteractionReturnTypeOkNoFurtherAsking }

    public enum DirectoryFillMode { DirectoryFillMode_Merge, DirectoryFillMode_Overwrite, DirectoryFillMode_Unique }

    public enum VXSLabelError { Success, NameCollision, Error }
}
