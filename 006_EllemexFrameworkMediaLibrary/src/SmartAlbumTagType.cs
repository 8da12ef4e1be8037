/*
 * Kind of tag in a smart album; None (0) is the default when unset.
 */
namespace Ellemex.Framework.MediaLibrary
{
    // Tag的类型
    public enum SmartAlbumTagType
    {
        None        = 0,
        NormalTag   = 1,
        PersonTag   = 2,
        GeoTag      = 3,
    }
}
