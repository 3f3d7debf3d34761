/*
 * Serves as the main window's view model, turning menu actions, file drops and error reports into
 * calls on the document manager. The constructor builds each command once and wires the error
 * presenter and the scratch pad to two interaction requests, which the window handles by showing a
 * message box or the scratch pad. The current document is kept in step both ways: the manager's
 * change event updates the property, and setting the property writes back to the manager as a
 * Nemerle option. Every file opens through one of two TryOpenFile overloads, which log the call,
 * time the load and log then rethrow any exception.
 */
using System;
using LogGrok.Core;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using LogGrok.Diagnostics;
using Microsoft.Practices.Prism;
using LogGrok.Settings;
using LogGrok.LogView;
using System.Windows.Input;
using System.Windows.Controls;
using System.Threading;
using Microsoft.Practices.Prism.PubSubEvents;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Nemerle.Core;

namespace LogGrok.Shell
{
    public class MainWindowViewModel : INotifyPropertyChanged
    {
        public MainWindowViewModel(
            DocumentManager documentManager,
            DocumentViewTemplateSelector templateSelector,
            Func<ColorSettingsDialog> colorSettingsFactory,
            IScratchPad scratchPad,
            ErrorPresenter errorPresenter,
            SynchronizationContext syncContext)
        {
            
            _documentManager = documentManager;
            // Errors can be reported from any thread, so the message is posted to the captured
            // synchronization context. MessageRequest is then raised there, where the window's
            // message box handler runs.
            errorPresenter.SetErrorHandler(message =>
                syncContext.Post(_ => MessageRequest.Raise(new Notification() { Title = "Error", Content = message }), null));
            
            DocumentTemplateSelector = templateSelector;

            Action openFile = () =>
                {
                    var dlg = CreateDialog();
                    if (dlg.ShowDialog() == true)
                    {
                        TryOpenFiles(dlg.FileNames);
                    }
                };
            Action showColorSettings = () =>
                {
                    var dlg = colorSettingsFactory();
                    
                    // The color settings window is owned by the application's main window and
                    // shown modeless. Each command run asks the factory for a dialog.
                    dlg.Owner = Application.Current.MainWindow;
                    dlg.Show();
                    dlg.Activate();
                };
            OpenFileCommand = new DelegateCommand(openFile);
            EditColorsCommand = new DelegateCommand(showColorSettings);
            OpenFilePartiallyCommand = new DelegateCommand(() =>
                {
                    var dlg = CreateDialog();

                    if (dlg.ShowDialog() == true)
                    {
                        foreach (var file in dlg.FileNames)
                        {
                            // Each selected file gets its own range dialog. The file is loaded
                            // only if that dialog returns true, with the start and end offsets
                            // read from its view model.
                            var partialDialog = new PartiallyFileOpenDialog();
                            var viewModel = new PartiallyFileOpenViewModel(file, partialDialog);
                            partialDialog.DataContext = viewModel;
                            if (partialDialog.ShowDialog() == true)
                            {
                                TryOpenFile(file, viewModel.StartOffset, viewModel.EndOffset);
                            }
                        }
                    }
                });
            // Shutdown goes through the WPF application rather than closing this window alone.
            ExitCommand = new DelegateCommand(() => Application.Current.Shutdown());

            ProvideFeedbackCommand = new DelegateCommand(
                () => System.Diagnostics.Process.Start("https://feedback.example/"));

            ShowScratchPadRequest = new InteractionRequest<Notification>();
            MessageRequest = new InteractionRequest<Notification>();

            // The window's handler ignores the notification, so the Content flag here and the
            // empty notification below both just show or re-activate the single scratch pad
            // window.
            ShowScratchPadCommand = new DelegateCommand(() => ShowScratchPadRequest.Raise(new Notification() {Content = true}));
            // Adding text to the scratch pad brings its window up.
            scratchPad.TextAdded += (_, __) => ShowScratchPadRequest.Raise(new Notification());

            // The manager reports an option. None becomes null here, and the setter below turns
            // null back into None.
            _documentManager.CurrentDocumentChanged += (_, args) => CurrentDocument = args.Value.WithDefault(null);
            
            // Reads the manager's current document once at construction, so a document chosen
            // before this view model existed is shown.
            CurrentDocument = _documentManager.CurrentDocument.WithDefault(null);
        }

        public ObservableCollection<Document> Documents
        {
            get { return _documentManager.Documents; }
        }

        public Document CurrentDocument
        {
            get
            {
                return _currentDocument; 
            }
            set
            {
                // When the manager raises its change event after this setter writes to it, the
                // handler sets the same reference back. This check then skips a second write to
                // the manager.
                if (!ReferenceEquals(_currentDocument, value))
                {
                    _currentDocument = value;
                    // Null maps to Nemerle's shared None instance, and any other document maps to
                    // Some.
                    _documentManager.CurrentDocument = value == null
                        ? (option<Document>)option<Document>.None._N_constant_object
                        : new option<Document>.Some(value);
                }

                // Raised even when the value is unchanged, so bindings refresh on every
                // assignment.
                OnPropertyChanged("CurrentDocument");
            }
        }

        public DocumentViewTemplateSelector DocumentTemplateSelector
        {
            get { return _DocumentTemplateSelector; }
            private set
            {
                _DocumentTemplateSelector = value; OnPropertyChanged("DocumentTemplateSelector");
            }
        }

		public ICommand CloseDocument
		{
            get
            {
                // A new command is built on each read. It closes whichever Document the binding
                // passes as the parameter.
                return new DelegateCommand<Document>(d => _documentManager.Close(d));
            }
		}

        public ICommand OpenFileCommand
        {
            get { return _OpenFileCommand; }
            private set { _OpenFileCommand = value; OnPropertyChanged("OpenFileCommand"); }
        }

        public ICommand OpenFilePartiallyCommand
        {
            get { return _OpenFilePartiallyCommand; }
            private set { _OpenFilePartiallyCommand = value; OnPropertyChanged("OpenFilePartiallyCommand"); }
        }

        public ICommand ShowScratchPadCommand
        {
            get { return _ShowScratchPadCommand; }
            private set { _ShowScratchPadCommand = value; OnPropertyChanged("ShowScratchPadCommand"); }
        }

        public ICommand ExitCommand
        {
            get { return _ExitCommand; }
            private set { _ExitCommand = value; OnPropertyChanged("ExitCommand"); }
        }

        public ICommand EditColorsCommand
        {
            get { return _EditColorsCommand; }
            private set { _EditColorsCommand = value; OnPropertyChanged("EditColorsCommand"); }
        }

        public ICommand ProvideFeedbackCommand
        {
            get { return _ProvideFeedbackCommand; }
            private set { _ProvideFeedbackCommand = value; OnPropertyChanged("ProvideFeedbackCommand"); }
        }

        public ICommand DropCommand
        {
            get
            {
                // Also built on each read. The window executes it with the dropped paths after the
                // drop has finished.
                return new DelegateCommand<IEnumerable<string>>(TryOpenFiles);
            }
        }

        public InteractionRequest<Notification> MessageRequest
        {
            get{ return _MessageRequest; }
            set{ _MessageRequest = value; OnPropertyChanged("MessageRequest"); }
        }

        public InteractionRequest<Notification> ShowScratchPadRequest
        {
            get { return _ShowScratchPadRequest; }
            set { _ShowScratchPadRequest = value; OnPropertyChanged("ShowScratchPadRequest"); }
        }
        
        /// <summary>
        /// Opens the files one at a time in the given order. An exception from one file stops the
        /// loop, so later files in the list are not opened.
        /// </summary>
        private void TryOpenFiles(IEnumerable<string> files)
        {
            foreach (var file in files)
            {
                TryOpenFile(file);
            }
        }

        private static OpenFileDialog CreateDialog()
        {
            // Multiselect lets the user pick several files at once, and all of them are returned
            // in FileNames.
            return new OpenFileDialog()
                {
                    DefaultExt = "log",
                    Filter = @"All Files|*.*|Log files(*.log)|*.log|Text files(*.txt)|*.txt",
                    Multiselect = true
                };
        }
        

        /// <summary>
        /// Loads a whole file as a new document. The call and its elapsed time are always logged,
        /// even when the load fails.
        /// </summary>
        private void TryOpenFile(string file)
        {
            var logger = Logger.Get(TypeName);
            var arguments = "file: " + file;
            logger.Info("{0}.{1}({2}) {3}", TypeName, "TryOpenFile", arguments, string.Empty);
            
            var sw = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                _documentManager.LoadNew(file);
            }
            catch (Exception ex)
            {
                logger.Warn("{0}.{1} throws exception: {2}", TypeName, "TryOpenFile", ex);
                // After logging, the exception still propagates to the caller, so a failed load
                // ends the command that started it.
                throw;
            }
            finally
            {
                sw.Stop();
                logger.Info("{0}.{1} execution time: {2}", TypeName, "TryOpenFile", sw.Elapsed);
            }
        }

        /// <summary>
        /// Loads only the byte range from startOffset to endOffset of the file. Logging and rethrow
        /// work as in the whole-file overload, with both offsets added to the logged arguments.
        /// </summary>
        private void TryOpenFile(string file, long startOffset, long endOffset)
        {
            var logger = Logger.Get(TypeName);
            var arguments = string.Join(", ", new[] { "file: " + file, "startOffset: " + startOffset, "endOffset: " + endOffset });
            logger.Info("{0}.{1}({2}) {3}", TypeName, "TryOpenFile", arguments, string.Empty);

            var sw = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                _documentManager.LoadNew(file, startOffset, endOffset);
            }
            catch (Exception ex)
            {
                logger.Warn("{0}.{1} throws exception: {2}", TypeName, "TryOpenFile", ex);
                throw;
            }
            finally
            {
                sw.Stop();
                logger.Info("{0}.{1} execution time: {2}", TypeName, "TryOpenFile", sw.Elapsed);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// The handler is copied to a local first, so an unsubscribe on another thread between the
        /// null check and the call cannot leave a null delegate to invoke.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #region Fields

        /// <summary>
        /// Written out as a constant string and used as the logger name and the prefix of every log
        /// message in this class.
        /// </summary>
        private const string TypeName = "LogGrok.Shell.MainWindowViewModel";

        private DocumentViewTemplateSelector _DocumentTemplateSelector;

        private ICommand _OpenFileCommand;

        private ICommand _OpenFilePartiallyCommand;

        private ICommand _ShowScratchPadCommand;

        private ICommand _ExitCommand;

        private ICommand _EditColorsCommand;

        private ICommand _ProvideFeedbackCommand;

        private InteractionRequest<Notification> _MessageRequest;

        private InteractionRequest<Notification> _ShowScratchPadRequest;

        private readonly DocumentManager _documentManager;

        private Document _currentDocument;

        private static readonly Logger _logger = Logger.Get(null);
        #endregion
    }
}
