/*
 * Declares keeping XML previews of documents by GUID: adding one, reading one, reading several as
 * a list of GUID-to-preview dictionaries, checking existence and removing.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Sage.PL.Common.Business.Interfaces.Services
{
    public interface ISodCloudDocumentPreviewsService
    {
        void Add(Guid documentGuid, XDocument sodDocumentPreview);
        XDocument GetById(Guid documentGuid);
        IList<Dictionary<Guid, XDocument>> GetByList(IList<Guid> documentGuids);
        bool IsExist(Guid documentGuid);
        bool Remove(Guid documentGuid);
    }
}
