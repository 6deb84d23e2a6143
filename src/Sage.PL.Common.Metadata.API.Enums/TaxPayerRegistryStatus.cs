/*
 * Defines a registry status enum whose only value is Unknown.
 */
namespace Sage.PL.Common.Metadata.API.Enums
{
    public enum TaxPayerRegistryStatus
    {
        Unknown
    }
}
