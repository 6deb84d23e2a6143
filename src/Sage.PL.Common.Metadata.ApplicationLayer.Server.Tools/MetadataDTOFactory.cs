/*
 * Builds metadata DTO wrappers over XML data and turns a finished DTO back into an operation
 * result. Each Create path produces an XDocument, and Wrap binds its root to the DTO. Wrap also
 * adds a context holding the service factory and the data metadata found by the root's name.
 * GetResult reads that context afterwards: Modified decides whether the data is returned, and
 * Errors become messages.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Sage.PL.App.Interfaces;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.API.Services;

namespace Sage.PL.Common.Metadata.ApplicationLayer.Server.Tools
{
    public class MetadataDTOFactory : IMetadataDTOFactory
    {
        private readonly IServiceFactory serviceFactory;
        private readonly IDataMetadataService dataMetadataService;
        private readonly IXmlCreationService xmlCreationService;

        public MetadataDTOFactory(IServiceFactory serviceFactory, IDataMetadataService dataMetadataService, IXmlCreationService xmlCreationService)
        {
            this.serviceFactory = serviceFactory;
            this.dataMetadataService = dataMetadataService;
            this.xmlCreationService = xmlCreationService;
        }

        public T Create<T>(ExecuteOperationArgs operationArgs, bool copyData = false) where T : MetadataDTOWrapper, new()
        {
            // The cast throws when the arguments carry anything but an XDocument. Without copyData
            // the DTO edits the caller's document in place.
            var data = (XDocument)operationArgs.Data;
            return Wrap<T>(copyData ? new XDocument(data) : data);
        }

        public T Create<T>(string dataName, bool initialize) where T : MetadataDTOWrapper, new()
        {
            var dataMetadata = dataMetadataService.GetDataMetadataXml(dataName);
            // Initial data is built only when it is requested and the metadata exists. Otherwise
            // the DTO gets a bare root, for example <Invoice/>.
            return Wrap<T>(initialize && dataMetadata != null
                ? xmlCreationService.GetInitialDataFromXml(dataMetadata)
                : new XDocument(new XElement(dataName)));
        }

        public T CreateFromData<T>(string xml) where T : MetadataDTOWrapper, new()
        {
            return Wrap<T>(XDocument.Parse(xml));
        }

        public OperationResult GetResult(MetadataDTOWrapper dto, ExecuteOperationArgs operationArgs)
        {
            // Taking the document root means a DTO over a nested element still returns the whole
            // data.
            var root = dto.Element.Document?.Root ?? dto.Element;
            // Unmodified data returns no data. Modified data is keyed by its root path, for
            // example "/Invoice".
            var result = new OperationResult(operationArgs, dto.Context.Modified
                ? new Dictionary<string, object> { { "/" + root.Name.LocalName, root } }
                : null);
            foreach (var error in dto.Context.Errors)
            {
                result.Messages.Add(error);
            }
            return result;
        }

        private T Wrap<T>(XDocument data) where T : MetadataDTOWrapper, new()
        {
            var dto = new T();
            // DataMetadata is null when no resource matches the root's name.
            dto.Init(data.Root, new MetadataDTOContext
            {
                ServiceFactory = serviceFactory,
                DataMetadata = dataMetadataService.GetDataMetadataXDoc(data.Root.Name.LocalName)
            });
            return dto;
        }
    }
}
