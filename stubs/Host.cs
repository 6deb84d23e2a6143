// The host's part of the start, shared by the example and the tests: a container with the stand-ins and
// the application layer's registration, and a new database made from the schema shipped with src/.
using System.Configuration;
using System.Data.Common;
using System.IO;
using Sage.PL.App.Interfaces;
using Sage.PL.Common;
using Sage.PL.Common.Business.ApplicationLayer;
using Sage.PL.Common.Business.Infrastructure.DAL;
using Sage.PL.Common.Interfaces;
using Sage.PL.Common.Interfaces.Certificates;
using Sage.PL.Common.Metadata.API.Services;
using Sage.PL.Subjects.Interfaces.Contractors.Services;
using Sage.PL.Users.Interfaces.Services;
using Unity;

namespace Stubs
{
    public static class Host
    {
        public static IUnityContainer Start()
        {
            var container = new UnityContainer();
            var permissions = new PermissionsStub();
            container.RegisterInstance<IPopupUIService>(new FormsEngine(container));
            container.RegisterInstance<IShowMessage>(new ShowMessageStub());
            container.RegisterInstance<IMetadataFormOpener>(new MetadataFormOpenerStub());
            container.RegisterInstance<ILoginService>(new LoginServiceStub { CurrentUser = new LoggedUser { Id = 1 } });
            container.RegisterInstance<IPermissionsManager>(permissions);
            container.RegisterInstance<IModulePermissionService>(permissions);
            container.RegisterInstance<IApplicationInfo>(new ApplicationInfoStub { ModuleCode = "HMF" });
            container.RegisterInstance<ICertificatePasswordUIService>(new CertificatePasswordPromptStub());
            container.RegisterInstance<IContractorsSynchronizationService>(new TaxPayerRegisterStub());
            ApplicationLayerRegistration.Register(container);
            return container;
        }

        /// <summary>Makes the database that the connection string "Symfonia" names anew from Schema.sql.</summary>
        public static void CreateDatabase()
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = ConfigurationManager.ConnectionStrings[DbAccess.ConnectionStringName].ConnectionString };
            File.Delete((string)builder["Data Source"]);
            using (var schema = typeof(ApplicationLayerRegistration).Assembly.GetManifestResourceStream("Schema.sql"))
            {
                DbAccess.Execute(new StreamReader(schema).ReadToEnd());
            }
        }
    }
}
