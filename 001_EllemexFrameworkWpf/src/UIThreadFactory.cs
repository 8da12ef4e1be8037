/*
 * Creates threads ready for WPF UI work: each is set to the single-threaded apartment, localized
 * by the current localizer and recorded in ApplicationObjects, then returned unstarted.
 */
using System.Threading;
using System.Windows;

namespace Ellemex.Framework.Wpf
{
	public static class UIThreadFactory
	{
		public static Thread CreateThread(ThreadStart start)
		{
			return InitUiThread(new Thread(start));
		}

		public static Thread CreateThread(ParameterizedThreadStart start)
		{
			return InitUiThread(new Thread(start));
		}

		public static Thread CreateThread(ThreadStart start, int maxStackSize)
		{
			return InitUiThread(new Thread(start, maxStackSize));
		}

		public static Thread CreateThread(ParameterizedThreadStart start, int maxStackSize)
		{
			return InitUiThread(new Thread(start, maxStackSize));
		}

		/// <summary>
		/// Can also take threads created elsewhere; it needs
		/// EllemexApplicationEssentialInternal.Current to exist.
		/// </summary>
		public static void RegisterUiThread(Thread t)
		{
			EllemexApplicationEssentialInternal.Current.Localizer.Localize(t);
			ApplicationObjects.AddThread(t);
		}

		private static Thread InitUiThread(Thread t)
		{
			// SetApartmentState works only before the thread starts, so the caller must start the
			// returned thread after this.
			t.SetApartmentState(ApartmentState.STA);
			RegisterUiThread(t);
			return t;
		}
	}
}
