namespace Sage.PL.Common.Metadata.API.Services
{
    /// <summary>A DTO wrapping complex form data.</summary>
    public interface IComplexTypeWrapper
    {
    }
}
