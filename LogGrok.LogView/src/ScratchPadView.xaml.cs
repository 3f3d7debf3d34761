using System.Windows.Controls;

namespace LogGrok.LogView {
	/// <summary>
	/// Interaction logic for ScratchPadView.xaml
	/// </summary>
	public partial class ScratchPadView : UserControl {
		/// <summary>
		/// Loads the scratch pad layout from its XAML.
		/// </summary>
		public ScratchPadView() {
			InitializeComponent();
		}
	}
}
