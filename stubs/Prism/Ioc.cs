// Stand-in for Prism's container abstraction (Prism.Ioc, not served here), over Unity.
using Unity;

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        object Resolve(Type type);
    }

    public class UnityContainerProvider : IContainerProvider
    {
        private readonly IUnityContainer container;

        public UnityContainerProvider(IUnityContainer container)
        {
            this.container = container;
        }

        public object Resolve(Type type)
        {
            return container.Resolve(type);
        }
    }
}
