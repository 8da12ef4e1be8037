namespace Ellemex.Framework.MediaLibrary
{
	/// <summary>
    /// Item 创建时间信息的来源
	/// </summary>
	public enum ItemCreateTimeSource
	{
		/// <summary>
		/// None means no source is recorded. The other values name where the creation time came
		/// from.
		/// </summary>
		None = 0,
        ExifDateTimeOriginal = 1,	// 相片属性中的EXIF.DateTimeOriginal
		ExifDateTime = 2,	// 相片属性中的EXIF.DateTime
		MP4CreationTime = 3,	// 视频属性中的MME.CreationTime
		CreationTime = 4,	// 文件属性中的CreationTime
        ModificationTime = 5,	// 文件属性中的LastModifyTime 
	}
}
