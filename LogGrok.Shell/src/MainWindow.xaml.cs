using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using Microsoft.Practices.Prism;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using Microsoft.Win32;
using LogGrok.Core;
using LogGrok.Diagnostics;
using Unity;
using LogGrok.LogView;
using Microsoft.Practices.Prism.PubSubEvents;
using Nemerle;

namespace LogGrok.Shell
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the view model's messages in a message box and its scratch pad requests in one
        /// scratch pad window, brought forward each time.
        /// </summary>
        public MainWindow(MainWindowViewModel viewModel, IScratchPad scratchPad) : this()
        {
            DataContext = viewModel;
            viewModel.MessageRequest.Raised += (sender, e) =>
                MessageBox.Show(this, System.Convert.ToString(e.Context.Content), e.Context.Title);
            viewModel.ShowScratchPadRequest.Raised += (sender, e) => ShowScratchPad(scratchPad);
        }

        private Window _scratchPadWindow;

        private void ShowScratchPad(IScratchPad scratchPad)
        {
            if (_scratchPadWindow == null)
            {
                _scratchPadWindow = new Window
                {
                    Title = "Scratch pad",
                    Owner = this,
                    Width = 600,
                    Height = 400,
                    Content = new ScratchPadView { DataContext = scratchPad }
                };
                _scratchPadWindow.Closed += (sender, e) => _scratchPadWindow = null;
            }
            _scratchPadWindow.Show();
            _scratchPadWindow.Activate();
        }

        /// <summary>
        /// Dropped files open once the drop is over, so an error reaches the user as any command's does.
        /// </summary>
        private void OnDrop(object sender, DragEventArgs e)
        {
            var files = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (files != null)
                Dispatcher.BeginInvoke(new System.Action(() => ((MainWindowViewModel)DataContext).DropCommand.Execute(files)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Align the TitleBar to the middle
            var titleBar = (ContentControl)GetTemplateChild("PART_TitleBar");
            // The cast and the property set assume the MahApps template supplies a PART_TitleBar
            // that is a ContentControl; a template without one throws here.
            titleBar.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
        }
    }
}
