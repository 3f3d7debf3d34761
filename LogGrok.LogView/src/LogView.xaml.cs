using System.Windows.Controls;
using Microsoft.Practices.Prism.PubSubEvents;

namespace LogGrok.LogView {
	/// <summary>
	/// Interaction logic for LogView.xaml
	/// </summary>
	public partial class LogView : UserControl {
		/// <summary>
		/// Loads the log view layout, including the progress bar.
		/// The view answers the requests to bring a row into view of whichever view model it currently shows;
		/// a shared template keeps one view and only changes its DataContext, so it follows DataContextChanged.
		/// </summary>
		public LogView() {
			InitializeComponent();
			DataContextChanged += (sender, e) => {
				if (e.OldValue is ILogNavigation previous) previous.NavigateToLineRequest.Navigate -= OnNavigate;
				if (e.NewValue is ILogNavigation current) current.NavigateToLineRequest.Navigate += OnNavigate;
			};
		}

		private void OnNavigate(object sender, DataEventArgs<int> e) {
			Lines.SelectedIndex = e.Value;
			Lines.ScrollIntoView(Lines.SelectedItem);
		}
	}
}
