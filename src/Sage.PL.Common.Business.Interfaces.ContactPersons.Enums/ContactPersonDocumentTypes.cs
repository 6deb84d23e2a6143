/*
 * Names the two document types a contact's e-mail can serve, coded 1 and 2.
 */
namespace Sage.PL.Common.Business.Interfaces.ContactPersons.Enums
{
    public enum ContactPersonDocumentTypes
    {
        StandardDocument = 1,
        CashlessDocument = 2
    }
}
