namespace Ellemex.Framework.MediaLibrary
{
    /// <summary>
    /// ThumbnailState
    /// 缩略图的状态
    /// </summary>
    public enum ThumbnailState
    {
        /// <summary>
        /// ExtractionFailed is negative and separate from ExtractionCrashed at 3.
        /// </summary>
        ExtractionFailed = -1,          // 提取缩略图失败
        ExtractAsynchronously = 0,      // 异步缩略图提取状态
        HasThumbnailInOldMediaLib = 1,  // 已经在旧库中提取到缩略图
        NoThumbnail = 2,                // 对象没有提取到缩略图
        ExtractionCrashed = 3,          // 缩略图提取崩溃，必须删除这个文件夹下的所有缩略图
        HasThumbnailInSmm = 4,          // 已经在Smm提取了缩略图
        /// <summary>
        /// The values are not contiguous: 5 to 7 are unused and this member is 8.
        /// </summary>
        HasThumbnailInOldSmmStorage = 8,
    }
}
