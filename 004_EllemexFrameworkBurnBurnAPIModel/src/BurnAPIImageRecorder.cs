/*
 * Lets an image compilation stand in for a disc in a virtual recorder. MountImage starts a
 * background worker that reads the media type, session and track layout, CD-Text and size from the
 * compilation. When the worker ends, a Disc is built from those values and made the current disc.
 * DiscRecognitionStatus is set to running at mount time and changes to missing, matching or
 * mismatch when the worker finishes. Each mount creates a fresh worker, and completion events from
 * any worker except the latest are ignored. Dispose releases only that latest worker.
 */
using Ellemex.Framework.Burn.ViewModel;
using Ellemex.Framework.Toolkit;
using System;
using System.Collections.Generic;
using System.Linq;

using System.ComponentModel;
using System.Collections.ObjectModel;
using Ellemex.Framework.Burn.BurnAPIModel;

namespace Ellemex.Framework.Burn.BurnAPIModel
{
    [System.CLSCompliant(false)]
    public class BurnAPIImageRecorder : ImageRecorder
    {

        /// <summary>
        /// Worker of the most recent MountImage; the completion handler compares its sender against
        /// this field.
        /// </summary>
        private BackgroundWorker _updateVirtualDiscThread;

        private bool _disposed;

        public override void MountImage(ICompilation imageCompilation)
        {
            // Only a burn-engine ImageCompilation can be read; any other compilation, or null,
            // throws InvalidCastException before the status changes.
            ImageCompilation compilation = imageCompilation as ImageCompilation;
            if (compilation == null)
            {
                throw new InvalidCastException("The given compilation is not a BurnAPI ImageCompilation!");
            }

            // Each mount gets a new worker. An earlier one that is still running keeps going, but
            // its result is dropped because it no longer matches the field.
            _updateVirtualDiscThread = new BackgroundWorker();
            _updateVirtualDiscThread.WorkerSupportsCancellation = true;
            _updateVirtualDiscThread.WorkerReportsProgress = false;

            _updateVirtualDiscThread.DoWork += UpdateVirtualDisc;
            _updateVirtualDiscThread.RunWorkerCompleted += UpdateVirtualDiscCompleted;

            // Observers see the running state until the completion handler sets a final status.
            this.DiscRecognitionStatus = DiscRecognitionStatus.dsRunning;

            if (!_updateVirtualDiscThread.IsBusy)
            {
                // The compilation goes in as the worker argument, and UpdateVirtualDisc casts it
                // back.
                _updateVirtualDiscThread.RunWorkerAsync(imageCompilation);
            }
            else
            {
                _updateVirtualDiscThread.CancelAsync();
            }
        }

        /// <summary>
        /// Runs on the worker thread. It only reads the compilation and places the infos in the
        /// result, leaving every change to the recorder's state to the completion handler.
        /// </summary>
        private void UpdateVirtualDisc(object sender, DoWorkEventArgs eventArgs)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            ImageCompilation compilation = eventArgs.Argument as ImageCompilation;
            // A cancellation requested before the read starts ends the run as cancelled, which the
            // completion handler turns into a mismatch.
            if (worker.CancellationPending)
            {
                eventArgs.Cancel = true;
                eventArgs.Result = null;
                return;
            }
            //read virtual disi data
            BurnAPIOpticalDevicesProvider.UpdateDiscInfoResults results = new BurnAPIOpticalDevicesProvider.UpdateDiscInfoResults();
            // An exception thrown while reading reaches the completion handler as e.Error and also
            // ends in a mismatch.
            Disc.DiscInfos virtualDiscInfos = BurnAPIImageRecorder.GetVirtualDiscInfos(compilation);
            results.DiscInfos = virtualDiscInfos;
            eventArgs.Result = results;
        }

        /// <summary>
        /// Cancellation and errors both leave CurrentDiscInDrive unchanged and report a mismatch. The
        /// result of a worker that a later MountImage replaced is dropped.
        /// </summary>
        private void UpdateVirtualDiscCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A worker of an earlier MountImage is no longer current: its image was replaced.
            if (sender != _updateVirtualDiscThread)
            {
                return;
            }
            if (e.Cancelled)
            {
                this.DiscRecognitionStatus = DiscRecognitionStatus.dsMissmatch;
                Logger.Warn("BurnAPIImageRecorder.UpdateVirtualDiscCompleted", "UpdateVirtualDiscCompleted was canceled!");
            }
            else if (e.Error != null)
            {
                this.DiscRecognitionStatus = DiscRecognitionStatus.dsMissmatch;
                Logger.Error("BurnAPIImageRecorder.UpdateVirtualDiscCompleted", "UpdateVirtualDiscCompleted Error:" + e.Error.Message);
            }
            else
            {
                // The result wraps only the disc infos; CreateVirtualDisc turns them into a new
                // Disc.
                BurnAPIOpticalDevicesProvider.UpdateDiscInfoResults result = e.Result as BurnAPIOpticalDevicesProvider.UpdateDiscInfoResults;
                Disc disc = BurnAPIImageRecorder.CreateVirtualDisc(result.DiscInfos);
                if (disc != null)
                {
                    this.CurrentDiscInDrive = disc;
                }
                // An image with media type mtNone still becomes the current disc, but the status
                // is set to missing rather than matching.
                if (disc.CurrentMediaType == MediaType.mtNone)
                {
                    this.DiscRecognitionStatus = DiscRecognitionStatus.dsMissing;
                }
                else
                {
                    this.DiscRecognitionStatus = DiscRecognitionStatus.dsMatching;
                }
            }
            Logger.Debug("BurnAPIOpticalDevicesProvider", "UpdateDiscInfosCompleted done!");
        }

        /// <summary>
        /// Decides from the image's layout whether its tracks form an audio CD. That decision
        /// controls whether tracks are built as audio and whether CD-Text is read. Only the four CD
        /// media types with one or two sessions are examined; anything else returns false without
        /// reading tracks.
        /// </summary>
        private static bool IsAudioCD(ImageCompilation imageComp, Disc.DiscInfos virtualDiscInfos)
        {
            bool result = false;
            if ((virtualDiscInfos.currentMediaType == MediaType.mtCDRom || virtualDiscInfos.currentMediaType == MediaType.mtCDRWatch 
                || virtualDiscInfos.currentMediaType==MediaType.mtCDR || virtualDiscInfos.currentMediaType==MediaType.mtCDRW)
                && (virtualDiscInfos.discLayout.numSessions == 1 || virtualDiscInfos.discLayout.numSessions == 2) )
            {
                int sessionNr;
                int DataLengthOfTrackInBytes;
                int numOfPregapSectors;
                int startOfDataSector;
                TrackType tType;
                bool doesDataSessionExist = false;
                // 1 audio session without data tracks
                int numOfSessionOneAudioTracks = 0;
                // 2 audio session and first audiotrack not starting after standard pregap-length of 150 sectors
                bool doesSessionOneAudioTrackOneStartImmediate = false;
                // 2 audio session and 1 mixed data and one audio session 
                bool doesSessionTwoDataTrackOneExist = false;
                uint numberOfSessionTwoAudioTracks = 0;
                // Each track is visited once and counted under its session; tracks in sessions
                // other than 1 and 2 are ignored.
                for (int i = 0; i < virtualDiscInfos.discLayout.numTracks; i++)
                {
                    // The track index i starts at 0, while sessionNr starts at 1.
                    imageComp.GetTrackLayout(i, out sessionNr, out startOfDataSector, out DataLengthOfTrackInBytes, out numOfPregapSectors, out tType);
                    if (sessionNr == 1)
                    {
                        if (tType == TrackType.ttData)
                        {
                            doesDataSessionExist = true;
                        }
                        else
                        {
                            numOfSessionOneAudioTracks++;
                            if (i == 0)
                            {
                                // Set only when this audio track is the first track of the whole
                                // image, at index 0.
                                doesSessionOneAudioTrackOneStartImmediate = true;
                            }
                        }
                    }
                    else if (sessionNr == 2)
                    {
                        // Every session-2 track is counted here, whatever its type; the flag below
                        // is set only for the two audio track types.
                        numberOfSessionTwoAudioTracks++;
                        if (tType == TrackType.ttAudioWith2PreEmph || tType == TrackType.ttAudioWithoutPreEmph)
                        {
                            doesSessionTwoDataTrackOneExist = true;
                        }
                    }

                }//end for
                // Single session audio CD
                if (virtualDiscInfos.discLayout.numSessions == 1)
                {
                    // Case 1 with one session: there are audio tracks and no data track. Case 2:
                    // data is present plus exactly one other track, which is track 0.
                    if (!doesDataSessionExist && numOfSessionOneAudioTracks > 0 || (doesDataSessionExist && numOfSessionOneAudioTracks == 1 && doesSessionOneAudioTrackOneStartImmediate == true))
                    {
                        // Example: three audio tracks and no data give true. A data track at index
                        // 0 followed by one audio track at index 1 does not, because that audio
                        // track is not at index 0.
                        result = true;
                    }
                }
                // Multi-session audio CD
                else if (virtualDiscInfos.discLayout.numSessions == 2)
                {
                    // Example: a data track in session 1 and one audio track in session 2 give
                    // true. Two tracks in session 2 give false, because every session-2 track is
                    // counted.
                    if (doesDataSessionExist && doesSessionTwoDataTrackOneExist && numberOfSessionTwoAudioTracks == 1)
                    {
                        result = true;
                    }
                }
            }//end if
            return result;
        }

        /// <summary>
        /// Builds a DiscInfos from the image. Values an image has no source for are fixed: empty
        /// label, no copy protection, rewritable type and empty speed sets. The media type, layout,
        /// tracks, CD-Text and size are read from the engine.
        /// </summary>
        private static Disc.DiscInfos GetVirtualDiscInfos(ImageCompilation imageComp)
        {
            Disc.DiscInfos result = new Disc.DiscInfos();
            {
                result.currentReadSpeeds = new HashSet<Int64>();
                result.currentWriteSpeeds = new HashSet<Int64>();
                result.sessionsOnDisc = new List<AbstractSession>();
                result.cdTextTrackInfoList = new List<CDTextInformation>();
                result.volumeLabel = "";
                result.copyProtection = CopyProtectionStatus.cpsNone;
                result.currentDiscType = DiscType.dtRewritable;
                imageComp.GetMediaType(out result.currentMediaType);
                //sessionStatus
                if (imageComp.ShallFinalize == true)
                {
                    result.sessionStatus = SessionStatus.ssComplete;
                }
                else
                {
                    result.sessionStatus = SessionStatus.ssIncomplete;
                }
                int sessions;
                int tracks;
                imageComp.GetDiscLayout(out sessions, out tracks);
                result.discLayout.numSessions = sessions;
                result.discLayout.numTracks = tracks;
                //Get Track Layout
                int sessionNr;
                int DataLengthOfTrackInBytes;
                int numOfPregapSectors;
                int startOfDataSector;
                TrackType tType;
                // Computed before the track loop because each Track is built with this flag;
                // IsAudioCD reads the whole track layout once on its own.
                bool isAudioCD = IsAudioCD(imageComp, result);
                for (int i = 0; i < tracks; i++)
                {
                    imageComp.GetTrackLayout(i, out sessionNr, out startOfDataSector, out DataLengthOfTrackInBytes, out numOfPregapSectors, out tType);
                    Track track = null;
                    // A session is created at the first track that names it. Insert at sessionNr -
                    // 1 needs sessionNr to be at most Count + 1, so the image must list sessions
                    // in order from 1. For example, tracks in sessions 1, 1, 2 create session 1 at
                    // index 0 with two tracks, then session 2 at index 1.
                    if (result.sessionsOnDisc.Count < sessionNr)
                    {
                        Session session = new Session(sessionNr);
                        track = new Track(startOfDataSector, DataLengthOfTrackInBytes, numOfPregapSectors, tType, 1, isAudioCD);
                        session.Tracks.Add(track);
                        result.sessionsOnDisc.Insert(sessionNr - 1, session);
                    }
                    else
                    {
                        // Track numbers restart at 1 in each session: a new track takes the
                        // session's current track count plus one.
                        int trackNumber = result.sessionsOnDisc[sessionNr - 1].Tracks.Count + 1;
                        track = new Track(startOfDataSector, DataLengthOfTrackInBytes, numOfPregapSectors, tType, trackNumber, isAudioCD);
                        result.sessionsOnDisc[sessionNr - 1].Tracks.Add(track);
                    }
                    // CDTextInfo
                    if (isAudioCD == true)
                    {
                        // One CD-Text entry is added per image track, in image order, so the list
                        // index follows the image track index and not the per-session number.
                        result.cdTextTrackInfoList.Add((CDTextInformation)imageComp.GetCDTextTrackInformation(i));
                    }
                }//end for
                // FileSystem, ISO9660- or UDF-Volumename
                foreach (Session currSession in result.sessionsOnDisc)
                {
                    FSInfo curFSInfo = new FSInfo();
                    currSession._VolumeName = "";
                    curFSInfo.FSType = FSType.fsNone;
                    curFSInfo.ISO9660Mode = ISO9660Mode.iso9660Mode2;
                    curFSInfo.UDFPartitionType = UDFPartitionType.udfPartitionType_ProductData;
                    curFSInfo.UDFRevisionNumber = UDFRevisionNumber.udfRevision2_01;
                    currSession._FileSystemInfo = curFSInfo;
                }//end foreach

                //CDTextData
                if (isAudioCD == true)
                {
                    result.cdTextDiscInfo = (CDTextInformation)imageComp.GetCDTextDiscInformation();
                }
                //capacity
                int discImageCapacity;
                imageComp.GetSize(out discImageCapacity);
                result.totalDiscCapacity = -1;
                // Only the used capacity comes from the image, and CreateVirtualDisc passes only
                // this value on, to SetDiscImageCapacity.
                result.usedDiscCapacity = discImageCapacity;
                result.freeDiscCapacity = 0;
            }

            return result;
        }

        /// <summary>
        /// Copies the infos into a new Disc. The speed sets are assigned by reference, and the
        /// session and CD-Text lists are wrapped by Collection rather than copied. The logical
        /// speed sets start empty.
        /// </summary>
        private static Disc CreateVirtualDisc(Disc.DiscInfos virtualDiscInfos)
        {

            Disc disc = new Disc();
            disc.VolumeLabel = virtualDiscInfos.volumeLabel;
            disc.CopyProtection = virtualDiscInfos.copyProtection;
            disc.CurrentDiscType = virtualDiscInfos.currentDiscType;
            disc.CurrentMediaType = virtualDiscInfos.currentMediaType;
            disc.SessionStatus = virtualDiscInfos.sessionStatus;
            disc.CurrentReadSpeeds = virtualDiscInfos.currentReadSpeeds;
            disc.CurrentWriteSpeeds = virtualDiscInfos.currentWriteSpeeds;
            disc.LogicalReadSpeeds = new HashSet<float>();
            disc.LogicalWriteSpeeds = new HashSet<float>();
            disc.DiscLayout = virtualDiscInfos.discLayout;
            disc.Sessions = new Collection<AbstractSession>(virtualDiscInfos.sessionsOnDisc);
            disc.CDTextDiscInformation = virtualDiscInfos.cdTextDiscInfo;
            disc.CDTextTrackInformation = new Collection<CDTextInformation>(virtualDiscInfos.cdTextTrackInfoList);
            // Every session's tracks are appended to disc.Tracks in session order, so on a
            // two-session image all of session 1's tracks come first.
            foreach (Session curSession in disc.Sessions)
            {
                foreach (Track curTrack in curSession.Tracks)
                {
                    disc.Tracks.Add(curTrack);
                }
            }
            disc.SetDiscImageCapacity(virtualDiscInfos.usedDiscCapacity);

            return disc;
        }

        private static void ReleaseUnmanagedResources()
        {
        }

        private void ReleaseManagedResources()
        {

            if (this._updateVirtualDiscThread != null)
            {
                _updateVirtualDiscThread.Dispose();
                // Cleared after disposal, so a completion event still coming from this worker no
                // longer matches the field and is dropped.
                _updateVirtualDiscThread = null;
            }

        }

        /// <summary>
        /// Sealed, so derived classes extend cleanup through Dispose(bool) instead.
        /// </summary>
        public sealed override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                if (disposing)
                {
                    ReleaseManagedResources();
                }
                ReleaseUnmanagedResources();
                this._disposed = true;
            }
        }

    }//end class
}//end namespace
