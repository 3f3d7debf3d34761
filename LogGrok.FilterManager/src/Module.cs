/*
 * Registers as the Prism module named FilterManager; it stores the Unity container, but Initialize
 * performs no setup.
 */
using Microsoft.Practices.Prism.Modularity;
using Unity;

namespace LogGrok.FilterManager
{
    [Module(ModuleName = "FilterManager")]
    public class Module : IModule
    {
        private readonly IUnityContainer _container;

        public Module(IUnityContainer container)
        {
            _container = container;
        }

        public void Initialize()
        {
        }
    }
}
