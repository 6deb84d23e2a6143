namespace Sage.PL.Common.Business.Interfaces.ContactPersons.Enums
{
    /// <summary>The stored type of a contact detail (ContactDetail.CMType); only e-mails serve documents.</summary>
    public enum ContactDetailType
    {
        Phone = 1,
        Mobile = 2,
        ContactDetailForDocument = 3,
        Fax = 4,
        Www = 5,
        Other = 6
    }
}
