using System.IO;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;

namespace LogGrok.Shell
{
    /// <summary>
    /// The byte range of a file to open, the whole file at first; OK closes the dialog with true.
    /// </summary>
    public class PartiallyFileOpenViewModel
    {
        public PartiallyFileOpenViewModel(string file, PartiallyFileOpenDialog dialog)
        {
            FileName = file;
            StartOffset = 0;
            EndOffset = new FileInfo(file).Length;
            OkCommand = new DelegateCommand(() => dialog.DialogResult = true);
        }

        public string FileName { get; private set; }

        public long StartOffset { get; set; }

        public long EndOffset { get; set; }

        public ICommand OkCommand { get; private set; }
    }
}
