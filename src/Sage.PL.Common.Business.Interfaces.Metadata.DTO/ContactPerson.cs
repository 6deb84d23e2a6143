/*
 * Wraps the contact person form's data and the edits made on it. Company name and NIP can be
 * copied from a stored contractor or from tax payer register data, and a new contractor can be
 * created from those two fields. The ContactDetails rows are told apart by their XML element, not
 * by their values. Each type keeps its own default: a newly added detail becomes the default only
 * when no other detail of its type already is, and ClearDefault unsets all the others of a
 * detail's type.
 */
using System.Linq;
using System.Xml.Linq;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.API.Services;
using Sage.PL.Subjects.Interfaces.Contractors.Repositories;
using Sage.PL.Subjects.Interfaces.TaxPayer.DTO;

namespace Sage.PL.Common.Business.Interfaces.Metadata.DTO
{
    /// <summary>The contact person form's data (/ContactPerson).</summary>
    public class ContactPerson : MetadataDTOWrapper, IComplexTypeWrapper
    {
        public DataField<int> Id => Field<int>(nameof(Id));
        public DataField<int?> ContractorId => Field<int?>(nameof(ContractorId));
        public DataField<string> Nip => Field<string>(nameof(Nip));
        public DataField<string> FirstName => Field<string>(nameof(FirstName));
        public DataField<string> SurName => Field<string>(nameof(SurName));
        /// <summary>Company name.</summary>
        public DataField<string> Name => Field<string>(nameof(Name));
        public DataField<string> Tags => Field<string>(nameof(Tags));
        public DataList ContactDetails => List(nameof(ContactDetails));

        /// <summary>
        /// A null ContractorId makes the lifted comparison false, as do 0 and negative values.
        /// </summary>
        public bool HasContractor => ContractorId.Value > 0;

        /// <summary>
        /// ServiceFactory.ConstructService is called on every access; the wrapper keeps no
        /// reference to the result.
        /// </summary>
        private IContractorsRepository ContractorsRepository =>
            (IContractorsRepository)ServiceFactory.ConstructService(typeof(IContractorsRepository));

        public void PopulateFromContractor(int? contractorId)
        {
            // A null id, or an id for which GetContractor gives null, leaves Name and Nip as they
            // were.
            var contractor = contractorId.HasValue ? ContractorsRepository.GetContractor(contractorId.Value) : null;
            if (contractor != null)
            {
                Name.Value = contractor.Name;
                Nip.Value = contractor.Nip;
            }
        }

        public void CopyFrom(TaxPayerDataDTO taxPayerData)
        {
            Name.Value = taxPayerData.Name;
            Nip.Value = taxPayerData.Nip;
        }

        /// <summary>True when another detail of the type is already the default one.</summary>
        public bool GetDefaultFromType(ContactDetail.CMType type, ContactDetail contactDetail)
        {
            // Elements are compared by reference, so the given detail, even when it is already in
            // the list, never counts itself.
            return ContactDetails.GetItems<ContactDetail>()
                .Any(d => d.Element != contactDetail.Element && d.Type.Value == (int)type && d.IsDefault.Value);
        }

        /// <summary>Clears the default of the other details of the detail's type.</summary>
        public void ClearDefault(ContactDetail contactDetail)
        {
            foreach (var other in ContactDetails.GetItems<ContactDetail>()
                .Where(d => d.Element != contactDetail.Element && d.Type.Value == contactDetail.Type.Value))
            {
                other.IsDefault.Value = false;
            }
        }

        public OperationResult CreateContractor(string shortcut, out int? id)
        {
            id = ContractorsRepository.AddContractor(shortcut, Name.Value, Nip.Value);
            // A null id from AddContractor produces the second result, whose message quotes the
            // shortcut.
            return id.HasValue
                ? new OperationResult(null)
                : new OperationResult(null, $"Kontrahent o kodzie '{shortcut}' już istnieje.");
        }

        public void AddContactDetail(ContactDetail.CMType type, string content, string documentTypes, ContactDetail after)
        {
            var row = new XElement(nameof(ContactDetail));
            // The row is attached right after the given one before its fields are set, so it is
            // already in ContactDetails when the default is checked. AddAfterSelf throws if
            // after's element has no parent.
            after.Element.AddAfterSelf(row);
            var contactDetail = Wrap<ContactDetail>(row);
            contactDetail.Type.Value = (int)type;
            contactDetail.TypeIcon.Value = ((int)type).ToString();
            contactDetail.Content.Value = content;
            contactDetail.DocumentTypes.Value = documentTypes;
            // Adding a first Email gives true; adding a second while another Email is default
            // gives false.
            contactDetail.IsDefault.Value = !GetDefaultFromType(type, contactDetail);
        }
    }
}
