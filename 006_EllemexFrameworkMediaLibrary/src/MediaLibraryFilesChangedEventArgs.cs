/*
 * Event payload reporting in one batch which files were added, modified and deleted, stamped with
 * a single time for the batch.
 */
using System;
using System.Collections.Generic;

namespace Ellemex.Framework.MediaLibrary
{
    public class MediaLibraryFilesChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Internal, so only this assembly can create it; the three sequences are kept by
        /// reference, not copied.
        /// </summary>
        internal MediaLibraryFilesChangedEventArgs(IEnumerable<File> newFiles, IEnumerable<File> modifiedFiles, IEnumerable<File> deletedFiles, DateTime timestamp)
        {
            Added = newFiles;
            Modified = modifiedFiles;
            Deleted = deletedFiles;
            Timestamp = timestamp;
        }

        public IEnumerable<File> Added { get; private set; }
        public IEnumerable<File> Modified { get; private set; }
        public IEnumerable<File> Deleted { get; private set; }
        public DateTime Timestamp { get; private set; }
    }
}
