namespace Ellemex.Framework.MediaLibrary
{
	/// <summary>
	/// 人脸分类的排序字段
	/// </summary>
	public enum FaceGroupSortingMode
	{
		/// <summary>
		/// 按时间
		/// </summary>
		Date = 0,   

		/// <summary>
		/// 按人名
		/// </summary>
		Person = 1,	
	}
}
