using System;
using System.Data.SQLite;
using System.IO;

namespace Ellemex.Framework.MediaLibrary
{
    /// <summary>
    /// A database file that could not be opened is moved aside (to .corrupt), so that the next
    /// MediaLibrary starts a new one; DatabaseResetOnError tells who listens.
    /// </summary>
    public static class DatabaseErrorEvents
    {
        public static event EventHandler DatabaseResetOnError;

        public static void ReportDatabaseResetOnError(LibraryAdapter adapter)
        {
            string database = MediaLibrary.FailedDatabasePath;
            if (database != null && System.IO.File.Exists(database))
            {
                SQLiteConnection.ClearAllPools();
                System.IO.File.Delete(database + ".corrupt");
                System.IO.File.Move(database, database + ".corrupt");
            }
            EventHandler handler = DatabaseResetOnError;
            if (handler != null)
                handler(adapter, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Tells who listens when a database write failed because the disk is full.
    /// </summary>
    public static class DiskFullHandler
    {
        private const int ErrorDiskFull = 0x70;
        private const int ErrorHandleDiskFull = 0x27;

        public static event EventHandler DiskFull;

        public static bool HandleIfDiskFullException(Exception exception)
        {
            SQLiteException sqlite = exception as SQLiteException;
            bool full = (sqlite != null && sqlite.ResultCode == SQLiteErrorCode.Full)
                || (exception is IOException && ((exception.HResult & 0xFFFF) == ErrorDiskFull || (exception.HResult & 0xFFFF) == ErrorHandleDiskFull));
            EventHandler handler = DiskFull;
            if (full && handler != null)
                handler(exception, EventArgs.Empty);
            return full;
        }
    }

    public static class MediaLibraryConnectionService
    {
        /// <summary>
        /// The IPC message that tells other processes the tags changed.
        /// </summary>
        public const int MessageTagChanged = 100;
    }
}
