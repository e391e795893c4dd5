// Stand-in for the old Unity 2 container (Microsoft.Practices.Unity.dll): the container interface the host hands to each module.
using System;

namespace Microsoft.Practices.Unity
{
    /// <summary>The host's dependency-injection container.</summary>
    public interface IUnityContainer
    {
        /// <summary>Maps <paramref name="from"/> to <paramref name="to"/> under <paramref name="name"/>.</summary>
        IUnityContainer RegisterType(Type from, Type to, string name);
    }
}
