/*
 * Two values that record whether a folder was added or deleted.
 */
namespace Ellemex.Framework.MediaLibrary
{
    public enum FolderChangedType
    {
        Added = 0,
        Deleted = 1,
    }
}
