using System.Windows.Controls;
using LogGrok.Infrastructure.Controls;
using Microsoft.Practices.Prism.PubSubEvents;

namespace LogGrok.LogView {
	/// <summary>
	/// Interaction logic for LogView.xaml
	/// </summary>
	public partial class LogView : UserControl {
		/// <summary>
		/// Loads the log view layout, including the progress bar.
		/// While shown, the view answers its view model's requests to bring a row into view.
		/// </summary>
		public LogView() {
			InitializeComponent();
			Loaded += (sender, e) => NavigateToLineRequest.Navigate += OnNavigate;
			Unloaded += (sender, e) => NavigateToLineRequest.Navigate -= OnNavigate;
		}

		private NavigateToLineRequest NavigateToLineRequest {
			get { return ((ILogNavigation)DataContext).NavigateToLineRequest; }
		}

		private void OnNavigate(object sender, DataEventArgs<int> e) {
			Lines.SelectedIndex = e.Value;
			Lines.ScrollIntoView(Lines.SelectedItem);
		}
	}
}
