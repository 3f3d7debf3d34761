/*
 * Keeps the open documents and the current one. Loading opens the log once to take its length and
 * to pick the first registered LogFormat whose check accepts it. It then builds a child container
 * holding the format's MetaInformation and a LogProcessor, and wraps that in a Document, which it
 * adds and makes current. Closing removes a document, moves current to the last remaining one if
 * needed, and disposes it.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using LogGrok.Core;
using LogGrok.IndexedFilter.Indexer;
using Microsoft.Practices.Prism.PubSubEvents;
using Nemerle.Builtins;
using Nemerle.Core;
using Unity;

namespace LogGrok.LogView
{
    /// <summary>
    /// The open documents and the current one. Loading picks the format by the log's content and
    /// gives the document a child container holding its processor and MetaInformation.
    /// </summary>
    public class DocumentManager
    {
        private readonly IUnityContainer _container;
        /// <summary>
        /// None until the first load, and again once the last document closes.
        /// </summary>
        private option<Document> _currentDocument = option<Document>.None._N_constant_object;

        public DocumentManager(IUnityContainer container)
        {
            _container = container;
            Documents = new ObservableCollection<Document>();
        }

        public ObservableCollection<Document> Documents { get; private set; }

        public event EventHandler<DataEventArgs<option<Document>>> CurrentDocumentChanged = delegate { };

        public option<Document> CurrentDocument
        {
            get { return _currentDocument; }
            set
            {
                _currentDocument = value;
                // Raised on every set, even when the value does not change.
                CurrentDocumentChanged(this, new DataEventArgs<option<Document>>(value));
            }
        }

        public void LoadNew(string file)
        {
            Load(file, () => OpenRead(file));
        }

        /// <summary>
        /// Opens bytes [startOffset, endOffset) of the file.
        /// </summary>
        public void LoadNew(string file, long startOffset, long endOffset)
        {
            Load(file, () => new WindowStream(OpenRead(file), startOffset, endOffset));
        }

        private void Load(string file, Func<Stream> open)
        {
            LogFormat format;
            long length;
            using (var stream = open())
            {
                length = stream.Length;
                // First throws if no format accepts the stream.
                format = _container.ResolveAll<LogFormat>().First(f =>
                {
                    // Each format's check reads from the start, since the check before it moved
                    // the position.
                    stream.Position = 0;
                    return f.IsOfFormat(stream);
                });
            }

            var container = _container.CreateChildContainer();
            // Registered before LineIndexer is resolved, so the indexer's MetaInformation argument
            // comes from this container.
            container.RegisterInstance(format.Meta);
            // The reader gets the open function, not a stream, so it can open the log again after
            // the stream above is disposed.
            var processor = new LogProcessor(format.CreateReader(Function<Stream>.From(open)), length, container.Resolve<LineIndexer>());
            container
                .RegisterInstance(processor)
                .RegisterInstance<ILogProcessor>(processor)
                .RegisterInstance<IIndexedLineProvider>(processor);

            var document = new Document(Path.GetFileName(file), container);
            Documents.Add(document);
            CurrentDocument = new option<Document>.Some(document);
        }

        public void Close(Document document)
        {
            // A document that is not in the list is left alone.
            if (!Documents.Remove(document))
                return;
            if (ReferenceEquals(CurrentDocument.WithDefault(null), document))
            {
                CurrentDocument = Documents.Any()
                    ? new option<Document>.Some(Documents.Last())
                    : (option<Document>)option<Document>.None._N_constant_object;
            }
            document.Dispose();
        }

        private static Stream OpenRead(string file)
        {
            return new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        }
    }
}
