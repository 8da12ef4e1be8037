/*
 * A UserControl that, at runtime, registers itself as a root with the current registrator when
 * loaded and unregisters when unloaded. In the designer it hooks neither.
 */
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows;

namespace Ellemex.Framework.Wpf
{
	public class StandaloneUserControl : UserControl
	{
		public StandaloneUserControl()
		{
			// Registering the control only in runtime mode
			if (DesignerProperties.GetIsInDesignMode(this))
				return;

			Loaded += (sender, args) =>
					  {
						  EllemexApplicationEssentialInternal.Current.UIElementRegistrator.RegisterRootExplicit(this);
					  };

			Unloaded += (sender, args) =>
						{
							EllemexApplicationEssentialInternal.Current.UIElementRegistrator.UnregisterRootExplicit(this);
						};
		}
	}
}
