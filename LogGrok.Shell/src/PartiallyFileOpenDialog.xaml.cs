using System.Windows;

namespace LogGrok.Shell
{
    /// <summary>
    /// Asks for the start and end offsets of the part of a file to open.
    /// </summary>
    public partial class PartiallyFileOpenDialog : Window
    {
        public PartiallyFileOpenDialog()
        {
            InitializeComponent();
        }
    }
}
