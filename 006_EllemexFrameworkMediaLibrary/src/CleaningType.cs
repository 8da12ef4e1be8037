namespace Ellemex.Framework.MediaLibrary
{
	/// <summary>
	/// 标志类型
	/// </summary>
	public enum CleaningType
	{
		/// <summary>
		/// 没问题，非孤儿
		/// </summary>
		None = 0, 

		/// <summary>
		/// 孤儿，依附的文件夹在media库里面已经找不到了
		/// </summary>
		OrphanFiles, 
	}
}
