/*
 * Builds each search document in its own child container, so types registered with hierarchical
 * lifetime, such as the search filter and filter manager, are new for each document.
 */
using System;
using LogGrok.Core;
using LogGrok.IndexedFilter;
using LogGrok.LogView;
using Unity;
using Unity.Lifetime;

namespace LogGrok.Search
{
  /// <summary>
  /// Creates a document that is specialized to show search results.
  /// </summary>
  class SearchDocumentFactory
  {
    private readonly IUnityContainer _container;

    public SearchDocumentFactory(IUnityContainer container)
    {
      if (container == null) throw new ArgumentNullException("container");
      _container = container;
    }

    public SearchDocument Create()
    {
      var childContainer = CreateChildContainer();
      return childContainer.Resolve<SearchDocument>();
    }

    private IUnityContainer CreateChildContainer()
    {
      var childContainer = _container.CreateChildContainer();

      // The indexed filter, navigation and highlight services are resolved from the parent and
      // registered as instances in the child, so the child returns the parent's objects for these
      // three types.
      FixLifetime<IndexedFilter.IndexedFilter>();
      FixLifetime<ILogNavigation>();
      FixLifetime<ILogHighlight>();
      return childContainer;

      void FixLifetime<TService>() => childContainer.RegisterInstance(_container.Resolve<TService>(),
        new ContainerControlledLifetimeManager());
    }
  }
}
