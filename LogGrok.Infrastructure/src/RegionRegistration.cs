using System.Windows;
using Unity;
using Unity.Injection;

namespace LogGrok.Infrastructure
{
    public static class RegionRegistration
    {
        /// <summary>
        /// Registers, by the region's name, a view for that region whose DataContext is the view
        /// model resolved from the container that asks for the view.
        /// </summary>
        public static IUnityContainer RegisterForRegion<TView, TViewModel>(this IUnityContainer container, string regionName)
            where TView : FrameworkElement, new()
        {
            return container.RegisterType<FrameworkElement>(regionName,
                new InjectionFactory(c => new TView { DataContext = c.Resolve<TViewModel>() }));
        }
    }
}
