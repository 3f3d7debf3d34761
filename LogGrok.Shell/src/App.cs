/*
 * Starts the WPF program. It builds one Unity container, registers the shared services, and lets
 * the six modules register their parts in the listed order. It then shows the main window resolved
 * from that container. An exception left unhandled on the UI thread is shown as a message and
 * marked handled, so the program keeps running.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using LogGrok.Diagnostics;
using LogGrok.LogView;
using Microsoft.Practices.Prism.Modularity;
using Unity;
using Unity.Injection;
using Unity.Lifetime;

namespace LogGrok.Shell
{
    /// <summary>
    /// The program's start: the container with the shared services, every part's module, then the
    /// main window. An exception that escapes a command reaches the user as a message.
    /// </summary>
    public class App : Application
    {
        [STAThread]
        public static void Main()
        {
            new App().Run();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var container = new UnityContainer();
            // ErrorPresenter is one instance for the container. DocumentViewModel is one per child
            // container, and ILogNavigation and ILogHighlight resolve to that same per-container
            // DocumentViewModel.
            container
                .RegisterInstance<SynchronizationContext>(new DispatcherSynchronizationContext(Dispatcher))
                .RegisterType<ErrorPresenter>(new ContainerControlledLifetimeManager())
                .RegisterType<DocumentViewModel>(new HierarchicalLifetimeManager())
                .RegisterType<ILogNavigation>(new HierarchicalLifetimeManager(), new InjectionFactory(c => c.Resolve<DocumentViewModel>()))
                .RegisterType<ILogHighlight>(new HierarchicalLifetimeManager(), new InjectionFactory(c => c.Resolve<DocumentViewModel>()));

            var modules = new IModule[]
            {
                new Module.CommonLogs.Module(container),
                new IndexedFilter.Module(container),
                new LogView.Module(container),
                new FilterManager.Module(container),
                new Settings.Module(container),
                new Search.Module(container)
            };
            foreach (var module in modules)
                module.Initialize();

            var errorPresenter = container.Resolve<ErrorPresenter>();
            // Hooked only after the modules have run, so an exception thrown while they initialize
            // is not turned into a message.
            DispatcherUnhandledException += (sender, args) =>
            {
                errorPresenter.ShowError(args.Exception.Message);
                args.Handled = true;
            };

            container.Resolve<MainWindow>().Show();
        }
    }
}
