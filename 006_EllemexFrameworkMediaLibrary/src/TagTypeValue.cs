namespace Ellemex.Framework.MediaLibrary
{
    /// <summary>
    /// 标签种类
    /// </summary>
    public enum TagTypeValue
    {
        /// <summary>
        /// UserTag is zero, so an unset TagTypeValue reads as a user tag.
        /// </summary>
        UserTag     = 0,    // 用户一般标签
        FolderTag   = 1,    // 文件夹的标签
        UserAlbumTag = 2,   // 用户的相册
        MetadataTag = 3,    // 从文件属性中读取的信息转化成的标签, 读取之后此类标签锁定不可修改。
    }
}
