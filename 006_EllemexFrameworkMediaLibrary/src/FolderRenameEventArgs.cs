/*
 * Read-only event payload carrying a renamed Folder together with its name before and after the
 * rename.
 */
namespace Ellemex.Framework.MediaLibrary
{
    public class FolderRenameEventArgs : System.EventArgs
    {
        public FolderRenameEventArgs(Folder entity, string oldName, string newName)
        {
            Entity = entity;
            OldName = oldName;
            NewName = newName;
        }

        /// <summary>
        /// Only the constructor sets these; values are stored as passed, without checks for null or
        /// equal names.
        /// </summary>
        public Folder Entity { get; private set; }

        public string OldName { get; private set; }

        public string NewName { get; private set; }
    }
}
