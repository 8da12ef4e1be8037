using Ellemex.Framework.Burn.ViewModel;

namespace Ellemex.Framework.Burn.UI
{
    /// <summary>
    /// Gives a node its icon descriptor while a view shows it, and takes it back afterwards.
    /// </summary>
    public static class IconManager
    {
        public const string FolderDescriptor = "Folder";
        public const string FileDescriptor = "File";

        public static void ItemNeedsImage(VXSNode node)
        {
            node.Descriptor = node is VXSFolderNode ? FolderDescriptor : FileDescriptor;
        }

        public static void ItemDoesntNeedImage(VXSNode node)
        {
            node.Descriptor = null;
        }
    }
}
