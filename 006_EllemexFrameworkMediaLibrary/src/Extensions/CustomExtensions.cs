using System;
using System.Linq;
using System.IO;
using Ellemex.Framework.SmmContracts.MediaLibrary;


namespace Ellemex.Framework.MediaLibrary.Extensions
{
  /// <summary>
  /// 'custom' extension.
  /// </summary>
  public static class CustomExtensions
  {
    /// <summary>
    /// Gets the local file path of a media item without a trailing directory separator.
    /// </summary>
    public static string FilePath(this IMediaItemBase item)
    {
      // Each missing piece gets its own exception, so a caller can tell a null item from an item
      // with no URI.
      if (item == null) throw new ArgumentNullException("item");
      if (item.Uri == null) throw new ArgumentException("Item has no URI.", "item");
      if (item.Uri.LocalPath == null) throw new ArgumentException("Item URI describes no local path.", "item");

      // The trailing separator is stripped so that, for example, "C:\Music\" and "C:\Music"
      // compare as the same path.
      return StringExtensions.RemoveTrailingDirectorySeparator(item.Uri.LocalPath);
    }

    // ----------------------------------------------------

    /// <summary>
    /// Gets the path the event originated from; for renames this is the old path.
    /// </summary>
    public static string GetPathToSource(this FileSystemEventArgs args)
    {
      if (args == null) throw new ArgumentNullException("args");

      // Only a rename has an old path; every other change type reports its own full path.
      if (args.ChangeType != WatcherChangeTypes.Renamed)
        return args.FullPath;

      // The cast holds because the watcher raises Renamed changes with RenamedEventArgs.
      return ((RenamedEventArgs)args).OldFullPath;
    }
  }
}
