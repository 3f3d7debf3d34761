using LogGrok.Core;
using Microsoft.Practices.Prism.Modularity;
using Nemerle.Builtins;
using Unity;
using Unity.Injection;
using Unity.Lifetime;

namespace LogGrok.LogView
{
    /// <summary>
    /// The documents, the scratch pad and the colour rules, shared; and in each document's container
    /// its colorizer and the factory of its line view models.
    /// </summary>
    [Module(ModuleName = "LogView")]
    public class Module : IModule
    {
        private readonly IUnityContainer _container;

        public Module(IUnityContainer container)
        {
            _container = container;
        }

        public void Initialize()
        {
            _container
                .RegisterType<DocumentManager>(new ContainerControlledLifetimeManager())
                .RegisterType<IScratchPad, ScratchPadViewModel>(new ContainerControlledLifetimeManager())
                .RegisterType<ColorSettings>(new ContainerControlledLifetimeManager())
                .RegisterType<TextColorizer>(new HierarchicalLifetimeManager())
                .RegisterType<Function<IItemProvider<int>, IItemProvider<LineViewModel>>>(new HierarchicalLifetimeManager(),
                    new InjectionFactory(c => Function<IItemProvider<int>, IItemProvider<LineViewModel>>.From(
                        indexes => new LineViewModelProvider(indexes, c.Resolve<TextColorizer>(), c.Resolve<IIndexedLineProvider>(), c.Resolve<MetaInformation>()))));
        }
    }
}
