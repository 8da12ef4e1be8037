using System.Windows.Controls;

namespace Ellemex.Chameleon.Engine.Templates
{
	/// <summary>
	/// Interaction logic for ProgressDialogTemplate.xaml
	/// </summary>
	public partial class ProgressDialogTemplate : Grid
	{
		/// <summary>
		/// Builds the single-StackPanel progress layout.
		/// </summary>
		public ProgressDialogTemplate()
		{
			InitializeComponent();
		}
	}
}
