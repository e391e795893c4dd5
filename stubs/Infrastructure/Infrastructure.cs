// Stand-in for the host shell's assembly Infrastructure: the module base class, the region names, the navigation-type registration and the DemoView page base that the Rx/Tx modules use.
using System;
using System.Windows.Controls;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;

namespace Infrastructure
{
    /// <summary>
    /// Base of each test-suite module. The host creates the module with its container and region
    /// manager and calls Initialize, which registers the module's types and then its views.
    /// </summary>
    public abstract class ModuleBase : IModule
    {
        protected ModuleBase(IUnityContainer container, IRegionManager regionManager)
        {
            Container = container;
            RegionManager = regionManager;
        }

        protected IUnityContainer Container { get; private set; }

        protected IRegionManager RegionManager { get; private set; }

        public void Initialize()
        {
            RegisterViewsAndTypes();
            InitializeModule();
        }

        protected abstract void InitializeModule();

        protected abstract void RegisterViewsAndTypes();
    }

    /// <summary>Names of the shell's regions.</summary>
    public static class RegionNames
    {
        /// <summary>The shell's tree on the left, where each module puts its NavigationView.</summary>
        public const string NavigationRegion = "NavigationRegion";
    }
}

namespace Infrastructure.Extensions
{
    public static class UnityContainerExtensions
    {
        /// <summary>
        /// Registers a page the shell can navigate to, under its full type name, so that the shell
        /// can create it by that name.
        /// </summary>
        public static IUnityContainer RegisterNavigationType(this IUnityContainer container, Type type)
        {
            return container.RegisterType(typeof(object), type, type.FullName);
        }
    }
}

namespace Infrastructure.Controls
{
    /// <summary>Base of the pages the shell shows in its main region (each module's HomeView).</summary>
    public class DemoView : UserControl
    {
    }
}

// Imported by the Rx/Tx modules but nothing in them is used; the namespaces only have to exist.
namespace Infrastructure.Events { internal static class NamespaceDoc { } }
namespace Infrastructure.Model { internal static class NamespaceDoc { } }
namespace Infrastructure.Models { internal static class NamespaceDoc { } }
namespace Infrastructure.Managers { internal static class NamespaceDoc { } }
