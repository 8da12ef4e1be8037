/*
 * Kinds of smart album. Rating1 to Rating5 take values 3 to 7, so rating r has value r + 2.
 */
namespace Ellemex.Framework.MediaLibrary
{
    /// <summary>
    /// 智能相册类型
    /// </summary>
    public enum SmartAlbumType
    {
        None = 0,
        RecentlyAdded = 1,
        RecentlyModified = 2,
        Rating1 = 3,
        Rating2 = 4,
        Rating3 = 5,
        Rating4 = 6,
        Rating5 = 7,
        Normal = 8,
        Empty = 9,
    }
}
