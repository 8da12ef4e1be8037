namespace Ellemex.Framework.MediaLibrary
{
	// 排序方式
	public enum AlbumSortingMode
	{
		/// <summary>
		/// The values are explicit, so reordering members does not change their numbers.
		/// </summary>
		Manually = 0,   // 手动排序
		Date = 1,   // 按日期最新排序
		Type = 2,   // 按类型排序
		Name = 3,   // 按名称排序
	}
}
