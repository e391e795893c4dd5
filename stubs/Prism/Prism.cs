// Stand-in for Prism 4 (Microsoft.Practices.Prism.dll): the module interface, the region manager and the view-lifetime attribute that the eARC modules use.
using System;

namespace Microsoft.Practices.Prism
{
    // Imported by Modules.eARCTx (HomeView) but nothing in it is used; the namespace only has to exist.
    internal static class NamespaceDoc { }
}

namespace Microsoft.Practices.Prism.Commands
{
    // Imported by Modules.eARCTx (eARCTxModule) but nothing in it is used.
    internal static class NamespaceDoc { }
}

namespace Microsoft.Practices.Prism.Events
{
    // Imported by Modules.eARCTx (eARCTxModule) but nothing in it is used.
    internal static class NamespaceDoc { }
}

namespace Microsoft.Practices.Prism.Modularity
{
    /// <summary>A module the host loads; the host calls Initialize once after creating it.</summary>
    public interface IModule
    {
        void Initialize();
    }
}

namespace Microsoft.Practices.Prism.Regions
{
    /// <summary>The host's set of named regions (places in the shell window that show views).</summary>
    public interface IRegionManager
    {
    }

    public static class RegionManagerExtensions
    {
        /// <summary>
        /// Asks the host to show a view of <paramref name="viewType"/> in the region <paramref name="regionName"/>.
        /// The host's region registry is not part of this stand-in, so the request is accepted and the
        /// manager returned, as the real method does, for chaining.
        /// </summary>
        public static IRegionManager RegisterViewWithRegion(this IRegionManager regionManager, string regionName, Type viewType)
        {
            return regionManager;
        }
    }

    /// <summary>KeepAlive = false lets the region drop the view once it is navigated away from.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RegionMemberLifetimeAttribute : Attribute
    {
        public bool KeepAlive { get; set; } = true;
    }
}
