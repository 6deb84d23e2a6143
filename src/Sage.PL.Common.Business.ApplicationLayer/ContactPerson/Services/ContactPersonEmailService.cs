/*
 * Collects e-mail addresses for a contractor from its active contact persons' document contact
 * details, optionally adds the contractor's main address, and can join them into one string. Every
 * address goes through AddIfEmailNotExists, which trims it and drops blanks and case-insensitive
 * duplicates. The result therefore keeps first-seen order, with the main address last.
 */
using System.Collections.Generic;
using System.Linq;
using Sage.PL.Common.Business.Interfaces.ContactPerson;
using Sage.PL.Common.Business.Interfaces.ContactPersons.Enums;
using Sage.PL.Common.Metadata.API;
using Sage.PL.Common.Metadata.API.Services;
using Sage.PL.Subjects.Interfaces.Contractors.Repositories;

namespace Sage.PL.Common.Business.ApplicationLayer.ContactPerson.Services
{
	public class ContactPersonEmailService : IContactPersonEmailService
	{
		private readonly IContactPersonRepository _contactPersonRepository;
		private readonly IContractorsRepository _contractorsRepository;

		public ContactPersonEmailService(IContactPersonRepository contactPersonRepository,
										 IContractorsRepository contractorsRepository)

		{
			_contactPersonRepository = contactPersonRepository;
			_contractorsRepository = contractorsRepository;
		}

		public string GetEmailsFromContractorId(int contractorId, ContactPersonDocumentTypes type, string spearator, bool useAlsoMainEmailAddress )
		{
			var emailList = GetEmailListFromContractorId(contractorId, type, useAlsoMainEmailAddress);
			// An empty list yields an empty string; the separator goes only between addresses.
			return string.Join(spearator, emailList);
		}

		private List<string> AddIfEmailNotExists(List<string> emailList, string email) 
		{
			if (emailList == null) 
			{
				emailList = new List<string>();
			}

			if (!string.IsNullOrWhiteSpace(email?.Trim()))
			{
				if (!emailList.Select(x => x.ToLower()).Contains(email.Trim().ToLower()))
				{
					emailList.Add(email.Trim());
				}
			}

			return emailList;
		}

		public List<string> GetEmailListFromContractorId(int contractorId, ContactPersonDocumentTypes type, bool useAlsoMainEmailAddress)
		{
			var emailList = new List<string>();
			// Zero returns an empty list before any repository call, so the main address is not
			// added either.
			if (contractorId == 0) { return emailList; }

			var contactPersons = _contactPersonRepository.GetContactsWithContactorV2(contractorId);
			var enabledContactPerons = contactPersons.Where(c => c.IsActive);

			foreach (var person in enabledContactPerons)
			{
				if (person.ContactDetails == null) { continue; }

				var details = person.ContactDetails.Where(z => z.Type == ContactDetailType.ContactDetailForDocument);


				foreach (var detail in details)
				{
					if (string.IsNullOrWhiteSpace(detail.DocumentTypes) && string.IsNullOrWhiteSpace(detail.Content))
					{
						continue;
					}

					var list = ListSerializationHelper.ToList(detail.DocumentTypes, true).ToList().Cast<int>();

					foreach (var l in list)
					{
						// A detail's address is taken when its types include StandardDocument, or
						// include CashlessDocument while the requested type is CashlessDocument.
						// Other document types never qualify.
						if (!l.Equals((int) ContactPersonDocumentTypes.StandardDocument) &&
						    (!l.Equals((int) ContactPersonDocumentTypes.CashlessDocument) || type != ContactPersonDocumentTypes.CashlessDocument))
						{
							continue;
						}
						emailList = AddIfEmailNotExists(emailList, detail.Content);

					}
				}
			}
			if (useAlsoMainEmailAddress)
			{
				var email = _contractorsRepository.GetContractor(contractorId)?.Contact?.Email?.Trim();
				emailList = AddIfEmailNotExists(emailList, email);
			}
			return emailList;
		}
	}
}
