/*
 * Defines the exception family raised for indexed folders and a result object that reports how a
 * set of indexed folders changed. IndexedFolderException is the common base, so a handler for it
 * also catches FolderAlreadyWatchedException and DuplicateIndexedFolderException. Every exception
 * type is serializable and keeps the four standard constructors, including the protected one used
 * during deserialization. SupersedeDetectionResult sorts folders into new, removed and superseded
 * lists and reports whether any of the three lists holds a folder.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;

namespace Ellemex.Framework.MediaLibrary.FolderManagement
{
    /// <summary>
    /// Represents a custom exception for IndexedFolders
    /// </summary>
    [Serializable]
    public class IndexedFolderException : Exception
    {
        #region Constructors

        /// <summary>
        /// Initializes a new IndexedFolderException
        /// </summary>
        public IndexedFolderException() : base() { }

        /// <summary>
        /// Initializes a new IndexedFolderException
        /// </summary>
        /// <param name="message">Exception message</param>
        public IndexedFolderException(string message) : base(message) { }

        /// <summary>
        /// Initializes a new IndexedFolderException
        /// </summary>
        /// <param name="message">Exception message</param>
        /// <param name="innerException">Inner exception</param>
        public IndexedFolderException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Initializes a new IndexedFolderException
        /// </summary>
        protected IndexedFolderException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion
    }

    /// <summary>
    /// Thrown for a folder that is already being watched. Handlers of IndexedFolderException also
    /// catch it.
    /// </summary>
    [Serializable]
    public class FolderAlreadyWatchedException : IndexedFolderException
    {
        #region Constructors
        public FolderAlreadyWatchedException() : base() { }
        public FolderAlreadyWatchedException(string message) : base(message) { }
        public FolderAlreadyWatchedException(string message, Exception innerException) : base(message, innerException) { }
        protected FolderAlreadyWatchedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        #endregion
    }

    /// <summary>
    /// Thrown for an indexed folder that duplicates another. Like its sibling, it carries only a
    /// message and an inner exception.
    /// </summary>
    [Serializable]
    public class DuplicateIndexedFolderException : IndexedFolderException
    {
        #region Constructors
        public DuplicateIndexedFolderException() : base() { }
        public DuplicateIndexedFolderException(string message) : base(message) { }
        public DuplicateIndexedFolderException(string message, Exception innerException) : base(message, innerException) { }
        protected DuplicateIndexedFolderException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        #endregion
    }

    public class SupersedeDetectionResult
    {
        public ICollection<IndexedFolder> NewFolders { get; private set; }
        public ICollection<IndexedFolder> RemovedFolders { get; private set; }
        public ICollection<IndexedFolder> SupersededFolders { get; private set; }

        /// <summary>
        /// Starts with three empty lists, so HasChanges is false.
        /// </summary>
        public SupersedeDetectionResult()
            : this(new Collection<IndexedFolder>(), new Collection<IndexedFolder>(), new Collection<IndexedFolder>())
        {
        }

        /// <summary>
        /// The arguments come in the order removed, new, superseded, which differs from the
        /// property order. Each argument is copied into a new List, so later changes to the
        /// caller's sequences are not seen. A null argument makes the List constructor throw
        /// ArgumentNullException.
        /// </summary>
        public SupersedeDetectionResult(IEnumerable<IndexedFolder> removedFolders, IEnumerable<IndexedFolder> newFolders, IEnumerable<IndexedFolder> supersededFolders)
        {
            this.NewFolders = new List<IndexedFolder>(newFolders);
            this.RemovedFolders = new List<IndexedFolder>(removedFolders);
            this.SupersededFolders = new List<IndexedFolder>(supersededFolders);
        }

        public bool HasChanges
        {
            get
            {
                // True when at least one list holds a folder. For example, zero new, zero removed
                // and one superseded folder gives true.
                return NewFolders.Any() || RemovedFolders.Any() || SupersededFolders.Any();
            }
        }
    }
}
