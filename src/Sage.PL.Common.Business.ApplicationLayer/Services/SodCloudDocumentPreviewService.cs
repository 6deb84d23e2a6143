/*
 * Stores and reads XML previews of documents keyed by Guid through an injected repository. Add
 * writes only when no preview exists for the Guid, and it stamps the local time of the call.
 * Remove also checks existence first, so an unknown Guid returns false without calling the
 * repository's Remove.
 */
using Sage.PL.Common.Business.Interfaces.Services;
using Sage.PL.Common.Business.Interfaces.SodCloud.DTO;
using Sage.PL.Common.Business.Interfaces.SodCloud.Repositories;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Sage.PL.Common.Business.ApplicationLayer.Services
{
    public class SodCloudDocumentPreviewsService : ISodCloudDocumentPreviewsService
    {
        #region Constructors

        readonly ISodCloudDocumentPreviewsRepository _repository;

        public SodCloudDocumentPreviewsService(ISodCloudDocumentPreviewsRepository sodCloudDocumentPreviewsRepository)
        {
            _repository = sodCloudDocumentPreviewsRepository;
        }

        #endregion Constructors

        #region Public methods

        /// <summary>
        /// An existing preview is left as it is; calling Add again never replaces it.
        /// </summary>
        public void Add(Guid documentGuid, XDocument sodDocumentPreview)
        {
            if (!IsExist(documentGuid))
            {
                var dlDocumentPreview = new SodCloudDocumentPreviewDTO()
                {
                    DocumentGuid = documentGuid,
                    SodDocumentPreview = sodDocumentPreview,
                    DocumentFetchTime = DateTime.Now
                };

                _repository.Add(dlDocumentPreview);
            }
        }

        public XDocument GetById(Guid documentGuid)
        {
            var preview = _repository.GetById(documentGuid);
            // Returns null when the repository finds no record.
            return preview?.SodDocumentPreview;
        }

        public IList<Dictionary<Guid, XDocument>> GetByList(IList<Guid> documentGuids)
        {
            IList<Dictionary<Guid, XDocument>> documentsList = new List<Dictionary<Guid, XDocument>>();

            // Each record becomes its own one-entry dictionary, e.g. two records found give a list
            // of two dictionaries with one key each.
            foreach (var preview in _repository.GetByList(documentGuids))
                documentsList.Add(new Dictionary<Guid, XDocument>() { { preview.DocumentGuid, preview.SodDocumentPreview } });

            return documentsList;
        }

        public bool IsExist(Guid documentGuid)
        {
            return _repository.IsExist(documentGuid);
        }

        public bool Remove(Guid documentGuid)
        {
            // The && short-circuits, so Remove on the repository runs only when IsExist reported
            // the Guid.
            return IsExist(documentGuid) && _repository.Remove(documentGuid);
        }

        #endregion Public methods
    }
}
