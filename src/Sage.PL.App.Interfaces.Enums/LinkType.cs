/*
 * Enum of link kinds; Browser is its only member, value zero.
 */
namespace Sage.PL.App.Interfaces.Enums
{
    public enum LinkType
    {
        Browser
    }
}
