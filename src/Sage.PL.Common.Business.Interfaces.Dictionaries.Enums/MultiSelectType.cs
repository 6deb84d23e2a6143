/*
 * Names the two kinds of multi-selection, Grupy (0) and Magazyny (1).
 */
namespace Sage.PL.Common.Business.Interfaces.Dictionaries.Enums
{
    public enum MultiSelectType
    {
        Grupy,
        Magazyny
    }
}
