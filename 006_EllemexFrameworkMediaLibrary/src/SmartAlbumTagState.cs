/*
 * Marks a smart album tag as included or excluded; Included is the default zero.
 */
namespace Ellemex.Framework.MediaLibrary
{
	public enum SmartAlbumTagState
	{
		Included = 0,
		Excluded = 1,
	}
}
