using System.Windows.Controls;

namespace Ellemex.Chameleon.Engine.Templates
{
	/// <summary>
	/// Interaction logic for LicenseDialogTemplate.xaml
	/// </summary>
	public partial class LicenseDialogTemplate : Grid
	{
		/// <summary>
		/// Builds the four-row licence layout: image, content, check and buttons.
		/// </summary>
		public LicenseDialogTemplate()
		{
			InitializeComponent();
		}
	}
}
