namespace Ellemex.Framework.MediaLibrary
{
	/// <summary>
	/// 播放列表的类型
	/// </summary>
	public enum PlaylistType
	{
		/// <summary>
		/// The numbers are explicit, and zero, NormalList, is the default.
		/// </summary>
		NormalList = 0, // 普通播放-- 我的列表的个人音乐列表
		BurnList = 1, // 刻录类型-- 播放列表下的列表，描述存储介质。刻以下刻录列表
		AlbumList = 2, // 相册播放类型 -- 我的列表的相片列表
		MusicMarkedList = 3,  // 音乐收藏类型
		AlbumMarkedList = 4,  // 相册收藏类型
	}
}
