/*
 * Registrator that does nothing: every register and unregister call is empty, and it never raises
 * the base class's window events.
 */
using System.Windows;

namespace Ellemex.Framework.Wpf
{
	internal class NullUiElementRegistrator : UIElementRegistrator
	{
		public override void RegisterRootExplicit(FrameworkElement root)
		{
		}

		public override void UnregisterRootExplicit(FrameworkElement root)
		{
		}

		public override void RegisterAppExplicit(Application app)
		{
		}

		public override void UnregisterAppExplicit(Application app)
		{
		}
	}
}
