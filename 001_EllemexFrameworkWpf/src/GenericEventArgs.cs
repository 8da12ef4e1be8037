/*
 * Event data for UI culture changes: it carries the old and new culture and, in the derived types,
 * whether a manual or an automatic change caused it.
 */
using System;
using System.Windows;
using System.Globalization;

namespace Ellemex.Framework.Wpf
{
	/// <summary>
	/// Class for Generic Events. This one holds two objects.
	/// </summary>

	public class OldNewCultureEventArgs : EventArgs
	{
		public readonly CultureInfo OldCulture;
		public readonly CultureInfo NewCulture;

		public OldNewCultureEventArgs(CultureInfo o, CultureInfo n)
		{
			OldCulture = o;
			NewCulture = n;
		}
	}

	public class UICultureChangedEventArgs : OldNewCultureEventArgs
	{
		public readonly UICultureChangeReason Reason;

		public UICultureChangedEventArgs(CultureInfo o, CultureInfo n, bool manual)
			: base(o, n)
		{
			// A true manual flag maps to Manual, and false maps to Automatic.
			Reason = manual ? UICultureChangeReason.Manual : UICultureChangeReason.Automatic;
		}
	}

	public class UICultureChangingEventArgs : OldNewCultureEventArgs
	{
		private bool cancel;
		public readonly UICultureChangeReason Reason;

		/// <summary>
		/// Property to determine if UICulture change should be cancelled.
		/// </summary>
		public bool Cancel
		{
			get
			{
				return cancel;
			}
			// Cancel only latches. Once any handler sets it to true, a later false is ignored; for
			// example, handlers that set true and then false leave it true.
			set
			{
				if (value)
					cancel = true;
			}
		}

		public UICultureChangingEventArgs(CultureInfo o, CultureInfo n, bool manual)
			: base(o, n)
		{
			cancel = false;
			Reason = manual ? UICultureChangeReason.Manual : UICultureChangeReason.Automatic;
		}
	}
	
}
