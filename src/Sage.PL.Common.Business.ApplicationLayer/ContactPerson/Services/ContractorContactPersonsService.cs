/*
 * Reads and deletes a contractor's contact persons. Reading returns all contacts to users with the
 * full-access permission, and otherwise only the current user's contacts. Deleting first holds
 * back contacts used in documents and asks the contact repository to remove the rest. The ids that
 * could not be removed become a single warning message or a list of messages.
 */
using System.Collections.Generic;
using System.Linq;
using Sage.PL.Common.Business.Interfaces.ContactPerson;
using Sage.PL.Common.Business.Interfaces.ContactPersons.DTO;
using Sage.PL.Common.Business.Interfaces.Services;
using Sage.PL.Users.Interfaces.Services;
using Unity;

namespace Sage.PL.Common.Business.ApplicationLayer.ContactPerson.Services
{
	public class ContractorContactPersonsService : IContractorContactPersonsService
	{
		private readonly IPermissionsManager _permissionsManager;
		private readonly ILoginService _loginService;
		private readonly IContactPersonRepository _contactsRepository;

		private readonly IContactsDocumentUseRepository _contactsDocumentUseRepository;
		
		public ContractorContactPersonsService(IContactPersonRepository contactsRepository, 
		                                       [OptionalDependency] IContactsDocumentUseRepository contactsDocumentUseRepository,
		                                       ILoginService loginService,
		                                       Sage.PL.Users.Interfaces.Services.IPermissionsManager permissionsManager)
			
		{
			_contactsRepository = contactsRepository;
			_loginService = loginService;
			_contactsDocumentUseRepository = contactsDocumentUseRepository;
			_permissionsManager = permissionsManager;
		}

		public IEnumerable<Interfaces.ContactPersons.DTO.Contact> GetContactsWithContractor(int contactorId)
		{
			if (HasAccessToAllContacts())
			{
				return _contactsRepository.GetContactsWithContactor( contactorId);
			}
			else
			{
				var loggedUserId = _loginService.CurrentUser.Id;
				return _contactsRepository.GetContactsWithContactorForUser(contactorId, loggedUserId);
			}
		}

		public IEnumerable<int> RemoveContacts(IEnumerable<int> ids, out string warning)
		{
			IEnumerable<int> removed, notRemoved;
			RemoveContacts(ids, out removed, out notRemoved);

			// The document-use repository is an optional dependency. When it is not registered,
			// the warning is null and no contact is held back as used in documents.
			warning = _contactsDocumentUseRepository?.GetContactDeleteFailMessage(notRemoved);

			return removed;
		}

		public IEnumerable<int> RemoveContacts(IEnumerable<int> ids, out IEnumerable<string> warnings)
		{
			IEnumerable<int> removed, notRemoved;
			RemoveContacts(ids, out removed, out notRemoved);

			warnings = _contactsDocumentUseRepository?.GetContactDeleteFailMessages(notRemoved);

			return removed;
		}

		private void RemoveContacts(IEnumerable<int> ids, out IEnumerable<int> removed, out IEnumerable<int> notRemoved)
		{
			// With that repository absent, the whole ?. chain yields null, which is replaced by an
			// empty list so Except and AddRange below still work.
			var notRemovedIds = _contactsDocumentUseRepository?.GetContactIdsUsedInDocuments(ids).ToList();
			notRemovedIds = notRemovedIds ?? new List<int>();

			// Except is deferred and also drops duplicate ids. The query is evaluated when the
			// repository enumerates it and again whenever the returned sequence is read.
			var usedIds = ids.Except(notRemovedIds);

			IEnumerable<int> removedNow;
			_contactsRepository.RemoveContacts(usedIds, out removedNow);

			// Ids reported through removedNow move to the not-removed side. Example: ids 1,2,3,
			// with 2 used in a document and removedNow holding 3, gives removed {1} and notRemoved
			// {2,3}.
			if (removedNow.Any())
			{
				notRemovedIds.AddRange(removedNow);
				usedIds = usedIds.Except(removedNow);
			}

			removed = usedIds;
			notRemoved = notRemovedIds;
		}

		private bool HasAccessToAllContacts()
		{
			// Without a logged-in user, the permission check is not run and full access is denied.
			var hasFullControl = _loginService.CurrentUser != null && 
			                     _permissionsManager.VerifyAccess("{'Symfonia':'1000','SymfoniaERP':'CMF1000'}");
			return hasFullControl;
		}

	}

}
