/*
 * String constants naming contractor operations, each value identical to its constant name.
 * Because they are const, their values are compiled into any code that references them, so a
 * changed value takes effect there only after that code is rebuilt.
 */
namespace Sage.PL.Common.Business.ApplicationLayer.Contractors.Const
{
	public static class ContractorOperations
	{
		/// <summary>
		/// CheckStatus is the general name; the following CheckStatusIn constants share its prefix
		/// and add a source-specific suffix.
		/// </summary>
		public const string CheckStatus = "CheckStatus";
		public const string CheckStatusInVAT = "CheckStatusInVAT";
        public const string CheckStatusInKAS = "CheckStatusInKAS";
        public const string CheckStatusInVat_VIES = "CheckStatusInVat_VIES";
        /// <summary>
        /// SearchData likewise has SearchDataIn variants below it.
        /// </summary>
        public const string SearchData = "SearchData";
        public const string SearchDataInGUS = "SearchDataInGUS";
        public const string SearchDataInKAS = "SearchDataInKAS";
        public const string CheckWhiteList = "CheckWhiteList";
        public const string CheckAllContractorGroups = "CheckAllContractorGroups";
		/// <summary>
		/// This is the opposite of CheckAllContractorGroups above; the two values must stay
		/// distinct.
		/// </summary>
		public const string UnCheckAllContractorGroups = "UnCheckAllContractorGroups";
        public const string ShowAgreements = "ShowAgreements";
        public const string ShowDataOnDocuments = "ShowDataOnDocuments";
        public const string ShowContractorPersonalDataReport = "ShowContractorPersonalDataReport";
        public const string ShowContractorPersonalData = "ShowContractorPersonalData";
        public const string ShowContractorDetailsInRepository = "ShowContractorDetailsInRepository";
        public const string OpenNewContractor = "OpenNewContractor";
        public const string UseSelectedRow = "UseSelectedRow";
        public const string CreateContractorContact = "CreateContractorContact";
        public const string RemoveContractorContacts = "RemoveContractorContacts";
        public const string ShowContractorContactDetails = "ShowContractorContactDetails";
    }
}
