/*
 * Sort order for smart albums; Date is 0, so it is the default.
 */
using System;
namespace Ellemex.Framework.MediaLibrary
{
	/// <summary>
	/// 智能相册的排序方式
	/// </summary>
	public enum SmartAlbumSortMode
	{
	    Date = 0,
        Name = 1,
	    Type = 2,
	}
}
