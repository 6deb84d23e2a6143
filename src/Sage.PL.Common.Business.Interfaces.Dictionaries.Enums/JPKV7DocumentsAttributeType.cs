/*
 * Tells whether an attribute applies to sale documents, purchase documents or both.
 */
namespace Sage.PL.Common.Business.Interfaces.Dictionaries.Enums
{
    public enum JPKV7DocumentsAttributeType
    {
        Sale,
        Purchase,
        Both
    }
}
