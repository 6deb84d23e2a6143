/*
 * Wires the application layer into a Unity container. Register first adds a factory over the same
 * container, then maps each group of interfaces to its classes: metadata, cloud users, contact
 * persons, attachments and HTML preview, KSeF certificates, user settings and dictionaries. Data
 * operations services are not registered under a plain interface but as named
 * IDataOperationsService registrations, one per DataXPath, so several services can serve one path;
 * ResolveDataOperations later finds them by name prefix. Nothing is resolved while registering, so
 * the groups may depend on each other in any order. Most mappings are transient; only the three
 * RegisterSingleton ones share one instance per container.
 */
using System.Collections.Generic;
using System.Linq;
using Sage.PL.App.Interfaces;
using Sage.PL.Common.Business.ApplicationLayer.Attachments.Services;
using Sage.PL.Common.Business.ApplicationLayer.BankAccounts.Services;
using Sage.PL.Common.Business.ApplicationLayer.ChargingInterest.Services;
using Sage.PL.Common.Business.ApplicationLayer.ContactPerson.Services;
using Sage.PL.Common.Business.ApplicationLayer.ContactPersons.Services;
using Sage.PL.Common.Business.ApplicationLayer.HtmlPreview.Services;
using Sage.PL.Common.Business.ApplicationLayer.Ksef.Services;
using Sage.PL.Common.Business.ApplicationLayer.SchedulerActivities.Services;
using Sage.PL.Common.Business.ApplicationLayer.Server.Contractors.Services;
using Sage.PL.Common.Business.ApplicationLayer.Services;
using Sage.PL.Common.Business.ApplicationLayer.UserSettings.Interfaces;
using Sage.PL.Common.Business.ApplicationLayer.UserSettings.Services;
using Sage.PL.Common.Business.Infrastructure.Attachments.Repositories;
using Sage.PL.Common.Business.Infrastructure.CardIndex.Repositories;
using Sage.PL.Common.Business.Infrastructure.Certificates;
using Sage.PL.Common.Business.Infrastructure.CloudToDesktopUsers.Repositories;
using Sage.PL.Common.Business.Infrastructure.ContactPersons.Repositories;
using Sage.PL.Common.Business.Infrastructure.Dictionaries.Repositories;
using Sage.PL.Common.Business.Infrastructure.HtmlPreview;
using Sage.PL.Common.Business.Infrastructure.KsefCertificates.Repositories;
using Sage.PL.Common.Business.Infrastructure.Settings.Repositories;
using Sage.PL.Common.Business.Infrastructure.SodCloud.Repositories;
using Sage.PL.Common.Business.Infrastructure.UserSettings.Repositories;
using Sage.PL.Common.Business.Interfaces;
using Sage.PL.Common.Business.Interfaces.Attachments;
using Sage.PL.Common.Business.Interfaces.ChargingInterest;
using Sage.PL.Common.Business.Interfaces.CloudToDesktopUsers;
using Sage.PL.Common.Business.Interfaces.Common;
using Sage.PL.Common.Business.Interfaces.ContactPerson;
using Sage.PL.Common.Business.Interfaces.ContactPersons;
using Sage.PL.Common.Business.Interfaces.Dictionaries.Repositories;
using Sage.PL.Common.Business.Interfaces.HtmlPreview.Repositories;
using Sage.PL.Common.Business.Interfaces.HtmlPreview.Services;
using Sage.PL.Common.Business.Interfaces.Ksef;
using Sage.PL.Common.Business.Interfaces.KsefCertificates;
using Sage.PL.Common.Business.Interfaces.Services;
using Sage.PL.Common.Business.Interfaces.Settings.Repositories;
using Sage.PL.Common.Business.Interfaces.SodCloud.Repositories;
using Sage.PL.Common.Interfaces;
using Sage.PL.Common.Interfaces.CardIndex;
using Sage.PL.Common.Interfaces.Certificates;
using Sage.PL.Common.Interfaces.StaticDependenciesWrappers.Windows;
using Sage.PL.Common.Metadata.API.Repositories;
using Sage.PL.Common.Metadata.API.Services;
using Sage.PL.Common.Metadata.ApplicationLayer.Server.Repositories;
using Sage.PL.Common.Metadata.ApplicationLayer.Server.Tools;
using Sage.PL.Common.StaticDependenciesWrappers.Windows;
using Sage.PL.Forte.Dictionaries.Interfaces.Services;
using Sage.PL.Forte.Dictionaries.Services;
using Sage.PL.Subjects.Infrastructure.Contractors.Repositories;
using Sage.PL.Subjects.Interfaces.Contractors.Repositories;
using Sage.PL.Users.Interfaces.Services;
using Sage.PL.Users.Services;
using Unity;

namespace Sage.PL.Common.Business.ApplicationLayer
{
    /// <summary>
    /// Registers the application layer's services under their interfaces, the classes they need, and each
    /// data operations service under each of its DataXPaths. The host registers its own parts (forms engine,
    /// message boxes, login, permissions, application info) before or after this.
    /// </summary>
    public static class ApplicationLayerRegistration
    {
        /// <summary>
        /// Joins a DataXPath and a type name into a registration name. It comes after the whole
        /// path, so prefix matching cannot mistake one path for a longer one: "/A|" is not a prefix
        /// of "/AB|X".
        /// </summary>
        private const string NameSeparator = "|";

        /// <summary>
        /// Each call registers the same set again. Unity keeps the last registration for a given
        /// interface and name, so a repeated call, or a host registration made afterwards for one
        /// of these interfaces, overrides the one made here.
        /// </summary>
        public static void Register(IUnityContainer container)
        {
            // Registered as an instance that holds this very container, so services that build
            // others through IServiceFactory resolve at call time and see registrations added
            // later, including the host's.
            container.RegisterInstance<IServiceFactory>(new ServiceFactory(container));

            RegisterMetadata(container);
            RegisterCloud(container);
            RegisterContactPersons(container);
            RegisterAttachments(container);
            RegisterKsef(container);
            RegisterUserSettings(container);
            RegisterDictionaries(container);
        }

        /// <summary>The data operations services registered under a DataXPath.</summary>
        public static IEnumerable<IDataOperationsService> ResolveDataOperations(IUnityContainer container, string dataXPath)
        {
            // Scans every registration and keeps the named IDataOperationsService ones whose name
            // begins with dataXPath plus the separator; the null check skips unnamed
            // registrations. For "/A", the names "/A|X" and "/A|Y" match and "/AB|X" does not.
            // ToList resolves each match at once, building new instances for these transient
            // registrations. An unknown path gives an empty list.
            return container.Registrations
                .Where(r => r.RegisteredType == typeof(IDataOperationsService) && r.Name != null && r.Name.StartsWith(dataXPath + NameSeparator))
                .Select(r => container.Resolve<IDataOperationsService>(r.Name))
                .ToList();
        }

        /// <summary>
        /// Registers T once per path under the name path|TypeName. Including the type name lets
        /// different services share a path without overwriting each other, while the same type
        /// registered twice for one path ends up as a single registration.
        /// </summary>
        private static void RegisterDataOperations<T>(IUnityContainer container, IEnumerable<string> dataXPaths) where T : IDataOperationsService
        {
            foreach (var dataXPath in dataXPaths)
            {
                container.RegisterType<IDataOperationsService, T>(dataXPath + NameSeparator + typeof(T).Name);
            }
        }

        /// <summary>
        /// Only IMemoryElementsRepository is a singleton, so every resolver within this container
        /// shares its one instance and whatever state it holds.
        /// </summary>
        private static void RegisterMetadata(IUnityContainer container)
        {
            container.RegisterType<IMetadataDTOFactory, MetadataDTOFactory>();
            container.RegisterType<IDataMetadataService, DataMetadataService>();
            container.RegisterType<IUIMetadataRepository, UIMetadataRepository>();
            container.RegisterType<IMainUIMetadataService, MainUIMetadataService>();
            container.RegisterType<IDataToValuesService, DataToValuesService>();
            container.RegisterType<IXmlCreationService, XmlCreationService>();
            container.RegisterSingleton<IMemoryElementsRepository, MemoryElementsRepository>();
        }

        /// <summary>
        /// This group is all transient: each Resolve builds new objects, so no instance is shared
        /// between two Resolve calls.
        /// </summary>
        private static void RegisterCloud(IUnityContainer container)
        {
            container.RegisterType<ICloudToDesktopUsersRepository, CloudToDesktopUsersRepository>();
            container.RegisterType<ICloudToDesktopUsersService, CloudToDesktopUsersService>();
            container.RegisterType<ISodCloudDocumentPreviewsRepository, SodCloudDocumentPreviewsRepository>();
            container.RegisterType<ISodCloudDocumentPreviewsService, SodCloudDocumentPreviewsService>();
            container.RegisterType<ISodCloudEventRepository, SodCloudEventRepository>();
            container.RegisterType<ISodCloudEventService, SodCloudEventService>();
        }

        private static void RegisterContactPersons(IUnityContainer container)
        {
            container.RegisterType<IContactPersonRepository, ContactPersonRepository>();
            container.RegisterType<IContactsDocumentUseRepository, ContactsDocumentUseRepository>();
            container.RegisterType<IContractorsRepository, ContractorsRepository>();
            container.RegisterType<IParametersRepository, ParametersRepository>();
            container.RegisterType<ITaxPayerSettingsRepository, TaxPayerSettingsRepository>();
            // A closed generic mapping: only the ContactPerson DTO form of
            // ITaxPayerDataSyncService is registered, and other type arguments have no mapping
            // here.
            container.RegisterType<ITaxPayerDataSyncService<Interfaces.Metadata.DTO.ContactPerson>, TaxPayerDataSyncService<Interfaces.Metadata.DTO.ContactPerson>>();
            container.RegisterType<ISchedulerActivityOpenerService, SchedulerActivityOpenerService>();
            container.RegisterType<IContactPersonsService, ContactPersonsService>();
            container.RegisterType<IContractorContactPersonsService, ContractorContactPersonsService>();
            container.RegisterType<IContactPersonEmailService, ContactPersonEmailService>();
            container.RegisterType<IContactPersonSupervisorSelectorService, ContactPersonSupervisorSelectorService>();
            RegisterDataOperations<ContactPersonDataOperationsService>(container, ContactPersonDataOperationsService.DataXPaths);
        }

        private static void RegisterAttachments(IUnityContainer container)
        {
            container.RegisterType<IAttachmentsRepository, AttachmentsRepository>();
            container.RegisterType<IUsersService, UsersService>();
            container.RegisterType<IFileWrapper, FileWrapper>();
            container.RegisterType<IPathWrapper, PathWrapper>();
            container.RegisterType<IProcessWrapper, ProcessWrapper>();
            container.RegisterType<IAddNewAttachmentLinkUIService, AddNewAttachmentLinkUIService>();
            container.RegisterType<IHtmlPreviewDefinitionRepository, HtmlPreviewDefinitionRepository>();
            container.RegisterType<IHtmlPreviewDataRepository, HtmlPreviewDataRepository>();
            container.RegisterType<IHtmlCreationService, HtmlCreationService>();
            // The same attachment service class is registered for both the contact person paths
            // and the contractor paths; since both lists go through RegisterDataOperations, a path
            // present in both ends up with one registration.
            RegisterDataOperations<AttachmentUIDataOperationsService>(container, AttachmentUIDataOperationsService.DataXPaths("ContactPerson"));
            RegisterDataOperations<AttachmentUIDataOperationsService>(container, AttachmentUIDataOperationsService.DataXPaths("Contractor"));
            RegisterDataOperations<AddAttachmentLinkDataOperationsService>(container, AddAttachmentLinkDataOperationsService.DataXPaths);
        }

        private static void RegisterKsef(IUnityContainer container)
        {
            // CertificateService and the QR code URL generator below are singletons: one instance
            // each per container, shared by every service that needs them.
            container.RegisterSingleton<ICertificateService, CertificateService>();
            container.RegisterType<IKsefCertificatesRepository, KsefCertificatesRepository>();
            container.RegisterType<IKsefCertificatesService, KsefCertificatesService>();
            container.RegisterSingleton<IKsefQrCodeUrlGenerator, KsefQrCodeUrlGenerator>();
        }

        private static void RegisterUserSettings(IUnityContainer container)
        {
            container.RegisterType<ICommonLayoutSettingsRepository, CommonLayoutSettingsRepository>();
            container.RegisterType<ICommonLayoutSettingsService, CommonLayoutSettingsService>();
            container.RegisterType<ICardIndexSearchFilterChooserService, CardIndexSearchFilterChooserService>();
            container.RegisterType<ISearchColumnFilter, SearchColumnFilterService>();
            // Open generic mappings that Unity closes on request: resolving
            // ICardIndexTagRepository<X> builds CardIndexTagRepository<X>, and likewise for
            // IMarkerSelectionService<X>.
            container.RegisterType(typeof(ICardIndexTagRepository<>), typeof(CardIndexTagRepository<>));
            container.RegisterType(typeof(IMarkerSelectionService<>), typeof(MarkerSelectionServiceWithGui<>));
            // Two user settings services, each registered under its own DataXPaths list; for a
            // path found in both lists, ResolveDataOperations returns both.
            RegisterDataOperations<UserSettingsUIDataOperationsService>(container, UserSettingsUIDataOperationsService.DataXPaths);
            RegisterDataOperations<SearchColumnFilterDataOperationsService>(container, SearchColumnFilterDataOperationsService.DataXPaths);
        }

        private static void RegisterDictionaries(IUnityContainer container)
        {
            container.RegisterType<IDictionaryService, DictionaryService>();
            container.RegisterType<IDictionaryElementsRepository, DictionaryElementsRepository>();
            container.RegisterType<IChargingInterestUIService, ChargingInterestUIService>();
            // The bank accounts service gets paths for Contractor only, so it answers no other
            // entity's paths here.
            RegisterDataOperations<BankAccountsDataOperationsServiceWithGui>(container, BankAccountsDataOperationsServiceWithGui.GetDataXPathsFor("Contractor"));
        }
    }
}
