/*
 * Tells a slideshow from a photobook; Slideshow is the default zero value.
 */
namespace Ellemex.Framework.MediaLibrary
{
	public enum SlideshowKind
	{
		Slideshow = 0,
		Photobook = 1,
	}
}
