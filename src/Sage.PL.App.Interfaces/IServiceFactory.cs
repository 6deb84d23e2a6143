/*
 * Builds a service instance for a runtime Type and returns it as object.
 */
using System;

namespace Sage.PL.App.Interfaces
{
    public interface IServiceFactory
    {
        object ConstructService(Type serviceType);
    }
}
