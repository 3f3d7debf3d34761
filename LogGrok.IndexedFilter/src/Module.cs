/*
 * Registers, for each document's container, the index, the filter and a factory that makes one
 * header filter view per field name. Hierarchical lifetimes give each child container its own
 * instances, so every document gets its own LineIndexer and IndexedFilter.
 */
using LogGrok.IndexedFilter.Indexer;
using Microsoft.Practices.Prism.Modularity;
using Nemerle.Builtins;
using Unity;
using Unity.Injection;
using Unity.Lifetime;

namespace LogGrok.IndexedFilter
{
    /// <summary>
    /// One index, one filter and the header views over them for each document's container.
    /// </summary>
    [Module(ModuleName = "IndexedFilter")]
    public class Module : IModule
    {
        private readonly IUnityContainer _container;

        public Module(IUnityContainer container)
        {
            _container = container;
        }

        public void Initialize()
        {
            // Each view from the factory resolves IndexedFilter from the container that resolved
            // the factory, so it shares that document's filter.
            _container
                .RegisterType<LineIndexer>(new HierarchicalLifetimeManager())
                .RegisterType<IndexedFilter>(new HierarchicalLifetimeManager())
                .RegisterType<Function<string, IndexedFilterView>>(new HierarchicalLifetimeManager(),
                    new InjectionFactory(c => Function<string, IndexedFilterView>.From(
                        fieldName => new IndexedFilterView(fieldName, c.Resolve<IndexedFilter>()))));
        }
    }
}
