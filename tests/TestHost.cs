using Stubs;
using Unity;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Each test: a container built through the registration, and a new database from the schema.</summary>
    public abstract class TestHost
    {
        /// <summary>
        /// The field initializer runs before the constructor, so the container exists before the
        /// database is created.
        /// </summary>
        protected readonly IUnityContainer Container = Host.Start();

        protected TestHost()
        {
            Host.CreateDatabase();
        }

        protected T Resolve<T>() => Container.Resolve<T>();
    }
}
