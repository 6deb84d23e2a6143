/*
 * Declares storage for document previews keyed by document Guid: adding one, reading one or
 * several by Guid, checking whether one exists, and removing one with a bool result.
 */
using System;
using System.Collections.Generic;
using Sage.PL.Common.Business.Interfaces.SodCloud.DTO;

namespace Sage.PL.Common.Business.Interfaces.SodCloud.Repositories
{
    public interface ISodCloudDocumentPreviewsRepository
    {
        void Add(SodCloudDocumentPreviewDTO preview);
        SodCloudDocumentPreviewDTO GetById(Guid documentGuid);
        IEnumerable<SodCloudDocumentPreviewDTO> GetByList(IList<Guid> documentGuids);
        bool IsExist(Guid documentGuid);
        bool Remove(Guid documentGuid);
    }
}
