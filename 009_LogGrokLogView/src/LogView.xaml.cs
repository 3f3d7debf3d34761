using System.Windows.Controls;

namespace LogGrok.LogView {
	/// <summary>
	/// Interaction logic for LogView.xaml
	/// </summary>
	public partial class LogView : UserControl {
		/// <summary>
		/// Loads the log view layout, including the progress bar.
		/// </summary>
		public LogView() {
			InitializeComponent();
		}
	}
}
