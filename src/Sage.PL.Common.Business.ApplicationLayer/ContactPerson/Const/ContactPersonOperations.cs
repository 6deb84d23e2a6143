/*
 * String constants naming contact-person operations; each constant's value is identical to its own
 * name.
 */
namespace Sage.PL.Common.Business.ApplicationLayer.ContactPerson.Const
{
	public static class ContactPersonOperations
	{
		public const string AddContractor = "AddContractor";
		public const string AddSchedulerActivity = "AddSchedulerActivity";
		public const string ShowContractorDetails = "ShowContractorDetails";
	}
}
