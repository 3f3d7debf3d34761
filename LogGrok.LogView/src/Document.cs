using System;
using Unity;

namespace LogGrok.LogView
{
    /// <summary>
    /// An open log: its title and the container that holds its processor and view model.
    /// </summary>
    public class Document : IDisposable
    {
        private readonly IUnityContainer _container;

        public Document(string title, IUnityContainer container)
        {
            Title = title;
            _container = container;
        }

        public string Title { get; private set; }

        /// <summary>
        /// The view model of the document's view, made when the view first asks for it.
        /// </summary>
        public object ViewModel
        {
            get { return _container.Resolve<ILogNavigation>(); }
        }

        /// <summary>
        /// Disposing the container stops the processor and closes the log.
        /// </summary>
        public void Dispose()
        {
            _container.Dispose();
        }
    }
}
