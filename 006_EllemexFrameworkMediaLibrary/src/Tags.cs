/*
 * Keeps a lazily computed count of file-tag rows in the media library's Entities context. The
 * count is computed on the first request and thrown away when a caller signals a change.
 * FileTagParameter groups a file, a tag and their linking FileTag.
 */
namespace Ellemex.Framework.MediaLibrary
{
    using System;
    using System.Linq;

    internal class FileTagParameter
    {
        public File File { get; set; }

        public Tag Tag { get; set; }

        public FileTag FileTag { get; set; }
    }

    /// <summary>
    /// Helper methods for tag insertion, deletion and update.
    /// </summary>
    internal class Tags
    {
        /// <summary>
        /// Marks the cached count as stale; a row count is never negative, so -1 cannot be mistaken
        /// for a real count.
        /// </summary>
        private const int invalidTotalOccurrence = -1;

        MediaLibrary mediaLibrary;

        /// <summary>
        /// Starts stale, so the first GetTotalOccurrence call queries the database.
        /// </summary>
        private volatile int totalOccurrence = invalidTotalOccurrence;

        internal Tags(MediaLibrary mediaLibrary)
        {
            if (mediaLibrary == null)
            {
                throw new ArgumentNullException("mediaLibrary");
            }

            this.mediaLibrary = mediaLibrary;
        }

        internal void UpdateAll()
        {
            this.UpdateTotalOccurrence();
        }

        /// <summary>
        /// Returns a total number of tags.
        /// </summary>
        /// <returns>Total number or media tags.</returns>
        internal int GetTotalOccurrence()
        {
            if (totalOccurrence == invalidTotalOccurrence)
            {
                RecalcTotalOccurrence(this.mediaLibrary.Entities);
            }

            return totalOccurrence;
        }

        /// <summary>
        /// After change for member attribute must be called reset.
        /// </summary>
        internal void UpdateTotalOccurrence()
        {
            // This only resets the cache; the next GetTotalOccurrence call does the recount.
            if (totalOccurrence != invalidTotalOccurrence)
                totalOccurrence = invalidTotalOccurrence;
        }

        private void RecalcTotalOccurrence(Entities context)
        {
            try
            {
                totalOccurrence = context.FileTag.Count();
            }
            catch (InvalidOperationException)
            {
                // A query that throws InvalidOperationException caches 0, so later calls return 0
                // until the next reset.
                totalOccurrence = 0;
            }
        }

    }

}
