/*
 * Registers the search feature's types in the Unity container when Prism loads the module.
 * Hierarchical lifetimes give each container, child containers included, its own SearchFilter,
 * FilterManager, SearchDocument, SearchViewModel and SearchDocumentFactory.
 */
using LogGrok.FilterManager;
using LogGrok.IndexedFilter;
using LogGrok.Infrastructure;
using LogGrok.LogView;
using Microsoft.Practices.Prism.Modularity;
using Unity;
using Unity.Injection;
using Unity.Lifetime;

namespace LogGrok.Search
{
  [Module(ModuleName = "Search")]
  public class Module : IModule
  {
    private readonly IUnityContainer _container;

    public Module(IUnityContainer container)
    {
      _container = container;
    }

    public void Initialize()
    {
      // The filter manager is built from the resolving container, with the indexed filter first
      // and the search filter second, so both come from the same scope as the manager.
      _container
        .RegisterType<SearchFilter>(new HierarchicalLifetimeManager())
        .RegisterType<Core.IFilter, SearchFilter>(new HierarchicalLifetimeManager())
        .RegisterType<FilterManager.FilterManager>(new HierarchicalLifetimeManager(),
          new InjectionFactory(c => new FilterManager.FilterManager(new[]
          {
            c.Resolve<IndexedFilter.IndexedFilter>() as Core.IFilter,
            c.Resolve<SearchFilter>() as Core.IFilter
          })));

      _container.RegisterType<SearchDocument>(new HierarchicalLifetimeManager());
      _container.RegisterType<SearchViewModel>(new HierarchicalLifetimeManager());
      _container.RegisterType<SearchDocumentFactory>(new HierarchicalLifetimeManager());

      _container.RegisterForRegion<SearchDecorator, SearchViewModel>("MainDocumentView");
    }
  }
}
