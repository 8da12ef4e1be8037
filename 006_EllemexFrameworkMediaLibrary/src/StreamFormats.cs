/*
 * Classifies stream format names as audio or video by exact lookup in two fixed name lists. A
 * static constructor sorts both lists once before first use. The two lookups use binary search,
 * which only gives correct answers on sorted input.
 */
using System;

namespace Ellemex.Framework.MediaLibrary
{
    internal static class StreamFormats
    {
        /// <summary>
        /// The entries are not in sorted order as written (for example, VORBIS comes before MULAW),
        /// so the sort in the static constructor is needed for the search to work.
        /// </summary>
        static string[] audioFormats = {
            "AAC",
            "AC3",
            "DTS",
            "DTS_HD",
            "DTS_HD_Lossless",
            "FLAC",
            "MLP",
            "MONKEYSAUDIO",
            "MPEG",
            "MPEG1_L1",
            "MPEG1_L2",
            "MPEG1_L3",
            "MPEG25_L1",
            "MPEG25_L2",
            "MPEG25_L3",
            "MPEG2_L1",
            "MPEG2_L2",
            "MPEG2_L3",
            "MPEG4_ALS",
            "NSLA",
            "VORBIS",
            "MULAW",
            "PCM",
            "QCELP",
            "QCLEP",
            "QDM1",
            "QDM2",
            "SDDS",
            "SMV",
            "TRUESPEECH",
            "WMA",
            "WMA_LL",
            "WMA_VOICE9",
            "ENCA",
            "EVRC",
            "G719",
            "G726",
            "GSM0610",
            "LPCM",
            "MIDI",
            "ACELP",
            "ADPCM",
            "ALAC",
            "ALAW",
            "AMR",
            "AMR-WB",
            "DRA"
        };

        static string[] videoFormats = {
            "DIVX",
            "MPEG1",
            "MPEG2",
            "MPEG4_H263",
            "MPEG4_H264",
            "MPEG4_P2",
            "VC1",
            "VP6",
            "XVID",
            "DVSD",
            "APPLE_RLE",
            "ROADPIZZA",
            "AVCP",
            "CINEFORM_HD",
            "CINEPAK",
            "DIRAC",
            "DVCPRO_HD",
            "ENCV",
            "FFV1",
            "FLIC",
            "INTEL_INDEO",
            "MATROX_105",
            "MJPEG",
            "MPEG4_H261",
            "MS_RLE",
            "MS_VIDEO1",
            "SHEER",
            "SMV_JPEG",
            "SVQ1",
            "SVQ3",
            "THEORA",
            "UNCOMPRESSED",
            "VOODDO_UNCOMPRESSED",
            "WMV"
        };

        /// <summary>
        /// Runs before any member is used, so both searches always see sorted arrays. Sort and
        /// BinarySearch both use the default string comparer, which keeps the order and the lookup
        /// consistent.
        /// </summary>
        static StreamFormats()
        {
            Array.Sort(audioFormats);
            Array.Sort(videoFormats);
        }

        public static bool IsAudioStream(string format)
        {
            // A non-negative index means the name was found. A name must match an entry exactly,
            // so "aac" or "AAC " is not an audio stream.
            return (Array.BinarySearch(audioFormats, format) >= 0);
        }

        public static bool IsVideoStream(string format)
        {
            // Does the same lookup on the video list. A name in neither list makes both methods
            // return false.
            return (Array.BinarySearch(videoFormats, format) >= 0);
        }
    }
}
