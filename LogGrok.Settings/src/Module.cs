/*
 * Registers settings types with the Unity container when Prism initializes the module: a
 * MetaInformation sequence, one shared ColorRulesViewModel, and a ColorSettingsDialog that is
 * reused only while its window stays open.
 */
using System.Collections.Generic;
using LogGrok.Core;
using Microsoft.Practices.Prism.Modularity;
using Unity;
using Unity.Injection;
using Unity.Lifetime;

namespace LogGrok.Settings
{
  [Module(ModuleName = "Settings")]
  public class Module : IModule
  {
    private readonly IUnityContainer _container;

    public Module(IUnityContainer container)
    {
      _container = container;
    }

    public void Initialize()
    {
      // The factory delegates to ResolveAll, so injecting IEnumerable<MetaInformation> yields the
      // named MetaInformation registrations.
      _container.RegisterType<IEnumerable<MetaInformation>>(
        new InjectionFactory(c => c.ResolveAll<MetaInformation>()));
      _container.RegisterType<ColorRulesViewModel>
          (new ContainerControlledLifetimeManager());
      _container.RegisterType<ColorSettingsDialog>(new WindowControlledLifetimeManager());
    }
  }
}
