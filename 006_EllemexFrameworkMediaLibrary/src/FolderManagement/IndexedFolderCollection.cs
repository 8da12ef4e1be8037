/*
 * Holds the working list of indexed folders in memory, loaded once from the FolderConfiguration
 * rows, and records which folders were added or removed since the last save. Remove and Supersede
 * only mark a folder's state. The actual database write or delete happens when SaveChanges lets
 * each folder save through that state, then calls the library's Save once and raises a single
 * change event.
 */
namespace Ellemex.Framework.MediaLibrary.FolderManagement
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Ellemex.Framework.SmmContracts;

    /// <summary>
    /// The library's indexed folders. Adding and removing change the list at once; SaveChanges
    /// drops the folders that another folder of the list supersedes, writes the list to the
    /// database and reports what changed through MediaLibrary.IndexedFoldersChanged.
    /// </summary>
    public class IndexedFolderCollection : IEnumerable<IndexedFolder>
    {
        private readonly MediaLibrary mediaLibrary;
        private readonly List<IndexedFolder> folders;
        /// <summary>
        /// Pending changes since the last SaveChanges; both lists are cleared there after the
        /// result has been built.
        /// </summary>
        private readonly List<IndexedFolder> added = new List<IndexedFolder>();
        private readonly List<IndexedFolder> removed = new List<IndexedFolder>();

        internal IndexedFolderCollection(MediaLibrary mediaLibrary)
        {
            this.mediaLibrary = mediaLibrary;
            // ToList runs the query before the folders are built, so the configuration rows are
            // read once.
            folders = mediaLibrary.Entities.FolderConfiguration.ToList().Select(configuration => new IndexedFolder(mediaLibrary, configuration)).ToList();
        }

        public void Add(IndexedFolder folder)
        {
            // Contains uses whatever equality IndexedFolder defines, so adding an equal folder a
            // second time throws instead of duplicating it.
            if (folders.Contains(folder))
                throw new FolderAlreadyWatchedException(folder.FolderPath);
            folders.Add(folder);
            added.Add(folder);
        }

        public void Add(IMediaObjectId folderId)
        {
            Add(new IndexedFolder(MediaLibrary.ObjectIdPathMapper.GetPathToObject(folderId), null));
        }

        public bool Remove(IndexedFolder folder)
        {
            // A folder not in the list returns false and leaves the pending lists untouched.
            if (!folders.Remove(folder))
                return false;
            folder.Remove();
            // A folder that was added and then removed before a save is no longer counted as
            // added.
            added.Remove(folder);
            removed.Add(folder);
            return true;
        }

        public void SaveChanges(bool updateSharedList)
        {
            var superseded = new List<IndexedFolder>();
            // Every pair in which one folder lies under another asks the outer folder to supersede
            // the inner one. Only the folders for which Supersede returns true are dropped from
            // the list.
            foreach (IndexedFolder folder in folders)
                foreach (IndexedFolder subfolder in folders.Where(other => other != folder && other.IsSubfolderOf(folder)))
                    if (folder.Supersede(subfolder))
                        superseded.Add(subfolder);
            folders.RemoveAll(superseded.Contains);

            // Removed and superseded folders are saved as well, so their states can delete them
            // from the database. All of this happens before the single mediaLibrary.Save call.
            foreach (IndexedFolder folder in folders.Concat(removed).Concat(superseded))
                folder.SaveChanges(mediaLibrary);
            mediaLibrary.Save();

            // Superseded folders are taken out of the added set. Example: adding C:\A\B while C:\A
            // is listed reports C:\A\B only as superseded, provided Supersede returned true.
            var result = new SupersedeDetectionResult(removed, added.Except(superseded), superseded);
            added.Clear();
            removed.Clear();
            // When nothing was added, removed or superseded, no event is raised.
            if (result.HasChanges)
                mediaLibrary.OnIndexedFoldersChanged(new IndexedFoldersChangedEventArgs(result, mediaLibrary));
        }

        /// <summary>
        /// Tells the listeners that the folders changed in place, e.g. by a rename.
        /// </summary>
        public void ReportCollectionReset()
        {
            // An empty detection result is sent. Unlike SaveChanges, which stays silent on an
            // empty result, this always raises the event.
            mediaLibrary.OnIndexedFoldersChanged(new IndexedFoldersChangedEventArgs(new SupersedeDetectionResult(), mediaLibrary));
        }

        public IEnumerator<IndexedFolder> GetEnumerator()
        {
            return folders.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
