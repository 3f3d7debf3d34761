using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using Microsoft.Practices.Prism;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using Microsoft.Win32;
using LogGrok.Core;
using LogGrok.Diagnostics;
using Microsoft.Practices.Unity;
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
