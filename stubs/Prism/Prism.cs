// Stand-in for the Prism library, which no package registry serves. It holds only the members that
// the program's files call, written from those callers.
using System;
using System.Windows.Input;

namespace Microsoft.Practices.Prism
{
    /// <summary>Keeps the namespace that the program's usings name.</summary>
    internal static class NamespaceMarker { }
}

namespace Microsoft.Practices.Prism.Modularity
{
    /// <summary>A part of the program; the start calls Initialize once.</summary>
    public interface IModule
    {
        void Initialize();
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ModuleAttribute : Attribute
    {
        public string ModuleName { get; set; }
    }
}

namespace Microsoft.Practices.Prism.Commands
{
    /// <summary>A command that runs its delegate with the command parameter cast to T.</summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _execute;

        public DelegateCommand(Action<T> execute)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute((T)parameter);
        }
    }

    public class DelegateCommand : DelegateCommand<object>
    {
        public DelegateCommand(Action execute)
            : base(_ => execute())
        {
        }
    }
}

namespace Microsoft.Practices.Prism.Interactivity.InteractionRequest
{
    public class Notification
    {
        public string Title { get; set; }

        public object Content { get; set; }
    }

    public class InteractionRequestedEventArgs : EventArgs
    {
        public InteractionRequestedEventArgs(Notification context)
        {
            Context = context;
        }

        public Notification Context { get; private set; }
    }

    /// <summary>A view model's request for the view to interact with the user; the view listens to Raised.</summary>
    public class InteractionRequest<T> where T : Notification
    {
        public event EventHandler<InteractionRequestedEventArgs> Raised;

        public void Raise(T context)
        {
            var handler = Raised;
            if (handler != null)
                handler(this, new InteractionRequestedEventArgs(context));
        }
    }
}

namespace Microsoft.Practices.Prism.PubSubEvents
{
    public class DataEventArgs<T> : EventArgs
    {
        public DataEventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }
    }
}
