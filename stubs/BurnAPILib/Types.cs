// Stand-in for the burn engine's COM library BurnAPILib, which drives real optical drives and
// cannot be had here. Only the members the burn model calls, doing the work on files: images are
// written as ISO files, and one simulated drive keeps its disc in a file.
using Ellemex.Framework.Burn.ViewModel;

namespace BurnAPILib
{
    /// <summary>
    /// Media types, numbered as the ViewModel's MediaType.
    /// </summary>
    public enum BurnAPIMediaType
    {
        BAPI_MT_NONE = 0,
        BAPI_MT_CDROM = 100, BAPI_MT_CDR = 101, BAPI_MT_CDRW = 102,
        BAPI_MT_DVDROM = 200, BAPI_MT_DVDR = 201, BAPI_MT_DVDPR = 202, BAPI_MT_DVDPRDL = 203, BAPI_MT_DVDRW = 204,
        BAPI_MT_DVDRAM = 205, BAPI_MT_DVDPRW = 206, BAPI_MT_DVDPRWDL = 207,
        BAPI_MT_BD = 300, BAPI_MT_BDR = 301, BAPI_MT_BDRW = 302,
    }

    public enum BurnAPITrackType { BAPI_TT_UNDEFINED, BAPI_TT_DATA, BAPI_TT_AUDIO_PREEMPH, BAPI_TT_AUDIO }

    public enum NodeError { NODE_ERROR_SUCCESS, NODE_ERROR_NAME_COLLISION, NODE_ERROR_FILE_NOT_FOUND }

    public struct BurnAPILib_BurnError
    {
        public BurnError Value;

        public static implicit operator BurnError(BurnAPILib_BurnError error) { return error.Value; }
    }

    public struct BurnAPILib_BurnPhase
    {
        public BurnPhase Value;

        public static implicit operator BurnPhase(BurnAPILib_BurnPhase phase) { return phase.Value; }
    }

    public class FSSettings
    {
        public string VolumeName { get; set; }
    }
}
