/*
 * Adapts a Unity container to IServiceFactory: ConstructService resolves the requested Type at
 * call time, so it sees registrations made after construction.
 */
using System;
using Sage.PL.App.Interfaces;
using Unity;

namespace Sage.PL.Common.Business.ApplicationLayer
{
    public class ServiceFactory : IServiceFactory
    {
        private readonly IUnityContainer container;

        public ServiceFactory(IUnityContainer container)
        {
            this.container = container;
        }

        public object ConstructService(Type serviceType)
        {
            return container.Resolve(serviceType);
        }
    }
}
