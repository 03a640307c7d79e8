// Stand-in for Cannoli's IoC holder (the Cannoli UI framework, which no registry serves); the
// container itself is Unity's.
using System;
using Unity;

namespace Cannoli.v5_0
{
    /// <summary>
    /// The application's one Unity container.
    /// </summary>
    public class IoC
    {
        private IoC()
        {
        }

        public static IoC Current { get; } = new IoC();

        public IUnityContainer Container { get; } = new UnityContainer();
    }

    public static class ContainerExtensions
    {
        public static T GetInstance<T>(this IUnityContainer i_Container) => i_Container.Resolve<T>();

        public static object GetInstance(this IUnityContainer i_Container, Type i_Type) => i_Container.Resolve(i_Type);
    }
}
