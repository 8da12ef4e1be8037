using Ellemex.Framework.Burn.ViewModel;
using Ellemex.Framework.Foundation;
using Ellemex.Framework.Toolkit;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Ellemex.Framework.Burn.UI
{
    //--------------------------------------------------------------------------
    // G E N E R I C   C O N V E R T E R   S U P E R   C L A S S E S
    //--------------------------------------------------------------------------
    #region Generic Value Converter Superclasses

    /// <summary>
    /// Common base class for opt. media value converters
    /// </summary>
    abstract class OpticalMediaConverter : IValueConverter
    {
        /// <summary>
        /// Receives a non-null disc only; Convert returns null for anything else so bindings fall
        /// back to their TargetNullValue or FallbackValue.
        /// </summary>
        protected abstract string ConvertInternal(OpticalMedia disc);

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            OpticalMedia disc = value as OpticalMedia;
            if (disc == null)
                return null;

            return this.ConvertInternal(disc);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

    /// <summary>
    /// Common base class for opt. media multi-value converters
    /// </summary>
    abstract class OpticalMediaMultiConverter : IMultiValueConverter
    {
        protected abstract string ConvertInternal(OpticalMedia disc, DiscType discType);

        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Null is returned unless the first value is an OpticalMedia and the second a
            // DiscType, which covers UnsetValue while either binding is unresolved.
            if ((values[0] is OpticalMedia) == false || (values[1] is DiscType) == false)
                return null;

            OpticalMedia disc = (OpticalMedia)values[0];
            DiscType discType = (DiscType)values[1];
            return this.ConvertInternal(disc,discType);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }


    /// <summary>
    /// Common base class for session value converters
    /// </summary>
    abstract class SessionConverter : IValueConverter
    {
        protected abstract string ConvertInternal(AbstractSession session);

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            AbstractSession session = value as AbstractSession;
            if (session == null)
                return null;

            return this.ConvertInternal(session);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }


    /// <summary>
    /// Common base class for track value converters
    /// </summary>
    abstract class TrackConverter : IValueConverter
    {
        protected abstract string ConvertInternal(Track track);

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Track track = value as Track;
            if (track == null)
                return null;

            return this.ConvertInternal(track);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }


    /// <summary>
    /// Common base class for track multi-value converters
    /// </summary>
    abstract class TrackMultiConverter : IMultiValueConverter
    {
        protected abstract string ConvertInternal(Track track, string format);

        #region IMultiValueConverter Members

        /// <summary>
        /// Both the track and the format string are required; either missing gives null.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            Track track = values[0] as Track;
            string format = values[1] as string;

            if (track == null || format == null)
                return null;

            return this.ConvertInternal(track, format);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }


    #endregion

    //-------------------------------------------------------------------
    // O P T I C A L   M E D I U M   V A L U E   C O N V E R T E R S
    //-------------------------------------------------------------------
    #region Opt. Medium Value Converters


    /// <summary>
    /// Returns the uri for the targemedium large icon.
    /// </summary>
    class DiscIconConverter : OpticalMediaConverter
    {
        #region OpticalMediumConverter Members
        protected override string ConvertInternal(OpticalMedia disc)
        {
            string iconUri = @"pack://application:,,,/Elterix.Burn.UI;Component/LayoutInfoIcons/";
            iconUri += FormatHelper.DiscTypeToIconNameBase(disc.LogicalFormatType, disc.CurrentMediaType) + @"_large.png";
            return iconUri;
        }
        #endregion
    }


    /// <summary>
    /// Returns the disc-specific key for resource object retrival
    /// </summary>
    class DiscTypeToResKeyConverter : OpticalMediaConverter
    {
        #region OpticalMediumConverter Members
        protected override string ConvertInternal(OpticalMedia disc)
        {
            // Example: a LogicalFormatType named X yields the key
            // "Ellemex.Framework.Burn.UI.DISC_X", before any media type suffix.
            String resKey = "Ellemex.Framework.Burn.UI.DISC_" + disc.LogicalFormatType.ToString();

            // Take the medium type into account if it has one
            if (disc.LogicalFormatType == LogicalFormatType.CDorDVD || disc.LogicalFormatType == LogicalFormatType.CDorDVDorBD)
            {
                // Only the mixed format types gain the media type suffix, because the format type
                // alone does not name the disc.
                resKey += FormatHelper.MediaTypeToUnlocalizedString(disc.CurrentMediaType);
            }
            return resKey;
        }
        #endregion
    }


    /// <summary>
    /// Resolve a medium type value to a resource string key.
    /// </summary>
    class MediumTypeToResKeyConverter : OpticalMediaConverter
    {
        #region OpticalMediumConverter Members
        protected override string ConvertInternal(OpticalMedia disc)
        {
            // No medium means no key; the NullFallback shows its fallback content instead.
            if (disc.CurrentMediaType == MediaType.NotPresent)
                return null;
            return "Ellemex.Framework.Burn.UI." + disc.CurrentMediaType.ToString();
        }
        #endregion
    }

    /// <summary>
    /// Returns number of sessions on disc as text
    /// </summary>
    class SessionsCountConverter : OpticalMediaConverter
    {
        #region OpticalMediaConverter members
        protected override string ConvertInternal(OpticalMedia disc)
        {
            // BD-R yields null here, which the binding's TargetNullValue shows as "-".
            if(disc.CurrentDiscType == DiscType.BDR) return null;

            return disc.DiscLayout.numSessions.ToString();
        }
        #endregion
    }


    /// <summary>
    /// Returns number of tracks on disc as text
    /// </summary>
    class TracksCountConverter : OpticalMediaConverter
    {
        #region OpticalMediaConverter members
        protected override string ConvertInternal(OpticalMedia disc)
        {
            if (disc.CurrentDiscType == DiscType.BDR) return null;

            return disc.DiscLayout.numTracks.ToString();
        }
        #endregion
    }

    /// <summary>
    /// Returns amount of used capacity in megabyte
    /// </summary>
    class UsedCapacityMBConverter : OpticalMediaMultiConverter
    {
        protected override string ConvertInternal(OpticalMedia disc,DiscType discType)
        {
            // Audio discs report used space as the OS sees it, BD-R shows nothing, and every other
            // type uses the summed logical capacity.
            switch ( discType )
            {
                case ( DiscType.Audio ): //note that BD-R does not have a pre-formatted-capacity
                    return ArithmeticsHelper.GetAsMegabytes(disc.LogicalCapacity.usedCapacityFromOS.Bytes).ToString("N0");

                case ( DiscType.BDR ):
                    return null;
            }
            // "N0" gives thousands separators and no decimals in the current culture, e.g. 4,482.
            return ArithmeticsHelper.GetAsMegabytes(disc.LogicalCapacity.usedCapacityAsSum.Bytes).ToString("N0");
        }
    }


    /// <summary>
    /// Returns amount of available capacity in megabytes
    /// </summary>
    class AvailableCapacityMBConverter : OpticalMediaMultiConverter
    {
        protected override string ConvertInternal(OpticalMedia disc, DiscType discType)
        {
            switch ( discType )
            {
                // Neither audio discs nor BD-R show a free figure in megabytes.
                case ( DiscType.Audio ): //note that BD-R does not have a pre-formatted-capacity
                case ( DiscType.BDR ):
                    return null;
            }
            return ArithmeticsHelper.GetAsMegabytes(disc.Capacity.freeCapacity.Bytes).ToString("N0");
        }
    }

    /// <summary>
    /// Returns used capacity as timecode string (relevant for audio media)
    /// </summary>
    class UsedCapacityTimeCodeConverter : OpticalMediaConverter
    {
        protected override string ConvertInternal(OpticalMedia disc)
        {
            if (disc.CurrentDiscType == DiscType.BDR) return null;

            // A negative seconds value means no timecode is available, so nothing is shown.
            if (disc.LogicalCapacity.usedCapacityAsSum.MinutesSecondsFrames.seconds < 0)
                return null;

            return "("
                + disc.LogicalCapacity.usedCapacityAsSum.MinutesSecondsFrames.minutes.ToString("D2")
                + ":"
                + disc.LogicalCapacity.usedCapacityAsSum.MinutesSecondsFrames.seconds.ToString("D2")
                + "."
                + disc.LogicalCapacity.usedCapacityAsSum.MinutesSecondsFrames.frames.ToString("D2")
                + ")";
        }
    }


    /// <summary>
    /// Returns available capacity as timecode string (relevant for audio media)
    /// </summary>
    class AvailableCapacityTimeCodeConverter : OpticalMediaConverter
    {
        protected override string ConvertInternal(OpticalMedia disc)
        {
            // Audio and BD-R discs have no free-space timecode, and a negative seconds value means
            // none is known.
            if (disc.CurrentDiscType == DiscType.BDR
                || disc.CurrentDiscType == DiscType.Audio
                || disc.Capacity.freeCapacity.MinutesSecondsFrames.seconds < 0)
                return null;

            // Produces "(mm:ss.ff)", e.g. minutes 5, seconds 3, frames 7 gives "(05:03.07)".
            return "("
                + disc.Capacity.freeCapacity.MinutesSecondsFrames.minutes.ToString("D2")
                + ":"
                + disc.Capacity.freeCapacity.MinutesSecondsFrames.seconds.ToString("D2")
                + "."
                + disc.Capacity.freeCapacity.MinutesSecondsFrames.frames.ToString("D2")
                + ")";
        }
    }

    /// <summary>
    /// Returns small disc type icon (embedded resource)
    /// </summary>
    class DiscSmallIconConverter : OpticalMediaConverter
    {
        protected override string ConvertInternal(OpticalMedia disc)
        {
            string iconUri = @"pack://application:,,,/Elterix.Burn.UI;Component/LayoutInfoIcons/";
            iconUri += FormatHelper.DiscTypeToIconNameBase(disc.LogicalFormatType, disc.CurrentMediaType) + @"_small.png";
            return iconUri;
        }
    }

    #endregion

    //------------------------------------------------------------
    // S E S S I O N   V A L U E   C O N V E R T E R S
    //------------------------------------------------------------
    #region Session Value Converters


    /// <summary>
    /// Maps track account to a resource string that is more appropriate.
    /// </summary>
    class TrackCountToResKeyConverter : SessionConverter
    {

        protected override string ConvertInternal(AbstractSession session)
        {
            // More than one track selects the key that also includes the size; zero or one track
            // selects the number-only key.
            if (session.Tracks.Count > 1)
            {
                return "Ellemex.Framework.Burn.UI.SessionWithNumberAndSize";
            }
            else
            {
                return "Ellemex.Framework.Burn.UI.SessionWithNumber";
            }
        }
    }


    /// <summary>
    /// Returns the session number
    /// </summary>
    class SessionNumberConverter : SessionConverter
    {

        protected override string ConvertInternal(AbstractSession session)
        {
            // "D2" pads to two digits, e.g. session 3 shows as "03"; larger indexes show in full.
            return session.SessionIndex.ToString("D2");
        }
    }


    /// <summary>
    /// Returns the session size in megabytes
    /// </summary>
    class SessionSizeConverter : SessionConverter
    {
        protected override string ConvertInternal(AbstractSession session)
        {
            return ArithmeticsHelper.GetAsMegabytes(session.SizeInByte).ToString("N0");
        }
    }


    #endregion


    //--------------------------------------------------------------
    // T R A C K   V A L U E   C O N V E R T E R S
    //--------------------------------------------------------------
    #region Track Value Converters


    /// <summary>
    /// Returns the track type icon
    /// </summary>
    class TrackIconConverter : TrackConverter
    {
        #region TrackConverter members
        protected override string ConvertInternal(Track track)
        {
            // DVD tracks get no icon; null leaves the image empty.
            if ( track.Type == TrackType.Dvd )  // cannot be shown as track
                return null;

            String urlIconLocation = @"pack://application:,,,/Elterix.Burn.UI;Component/LayoutInfoIcons/";
            if ( track.Type == TrackType.Audio )
                urlIconLocation += @"TrackAudio.png";
            else
                urlIconLocation += @"TrackData.png";

            return urlIconLocation;
        }
        #endregion
    }


    /// <summary>
    /// Returns the track sequential index
    /// </summary>
    class TrackNumberConverter : TrackConverter
    {
        protected override string ConvertInternal(Track track)
        {
            return track.TrackIndex.ToString("D2");
        }
    }


    /// <summary>
    /// Returns the track start sector as userstring
    /// </summary>
    class TrackStartConverter : TrackMultiConverter
    {
        protected override string ConvertInternal(Track track,string format)
        {
            // Audio-style timecode when seconds are known (non-negative); otherwise the start
            // position is shown in megabytes through the format's SIZE_IN_MB placeholder.
            if (track.StartSector.MinutesSecondsFrames.seconds > -1)
            {
                return  track.StartSector.MinutesSecondsFrames.minutes.ToString("D2")
                          +":"
                          +track.StartSector.MinutesSecondsFrames.seconds.ToString("D2")
                          +"."
                          +track.StartSector.MinutesSecondsFrames.frames.ToString("D2");
            }

            return format.NamedFormat( "SIZE_IN_MB",ArithmeticsHelper.GetAsMegabytes(track.StartSector.Bytes).ToString("N0"));
        }
    }


    /// <summary>
    /// Returns the track length as userstring
    /// </summary>
    class TrackLengthConverter : TrackMultiConverter
    {
        protected override string ConvertInternal(Track track,string format)
        {
            // The megabyte text is built up front because it is shown both alone and in
            // parentheses after the timecode.
            string sizeInMegabytes = format.NamedFormat( "SIZE_IN_MB",ArithmeticsHelper.GetAsMegabytes(track.OverallLength.Bytes).ToString("N0"));

            if (track.OverallLength.MinutesSecondsFrames.seconds > -1)
            {
                return  track.OverallLength.MinutesSecondsFrames.minutes.ToString("D2")
                          +":"
                          +track.OverallLength.MinutesSecondsFrames.seconds.ToString("D2")
                          +"."
                          +track.OverallLength.MinutesSecondsFrames.frames.ToString("D2")
                          +" ("+sizeInMegabytes+")";
            }

            return sizeInMegabytes;
        }
    }

    /// <summary>
    /// Expects four values: the session, then the texts for ISO, UDF and bridged file systems in
    /// that order; any other file system type or a missing text gives null.
    /// </summary>
    class SessionFSConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert( object[] values, Type targetType, object parameter, CultureInfo culture )
        {
            AbstractSession session = values[0] as AbstractSession;
            if ( session != null && values[1] is String && values[2] is String && values[3] is String )
            {
                switch ( session.FileSystemInfo.FSType )
                {
                    case ( FSType.ISO ):
                        return values[1];
                    case ( FSType.UDF ):
                        return values[2];
                    case ( FSType.Bridged ):
                        return values[3];
                }
            }
            return null;
        }

        public object[] ConvertBack( object value, Type[] targetTypes, object parameter, CultureInfo culture )
        {
            throw new NotSupportedException();
        }
        # endregion
    }

    #endregion

}
