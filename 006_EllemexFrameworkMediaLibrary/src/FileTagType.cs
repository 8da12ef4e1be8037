namespace Ellemex.Framework.MediaLibrary
{
    /// <summary>
    /// 属性文件标签所属类型
    /// </summary>
    public enum FileTagType
    {
        /// <summary>
        /// Zero, File, is the default value for an unset FileTagType.
        /// </summary>
        File = 0,       // 属性文件
        Tag = 1,        // 属性标签
    }
}
