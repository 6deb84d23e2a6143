namespace Sage.PL.Common.Business.Interfaces.Metadata.DTO
{
    /// <summary>The values of a SearchFilter row.</summary>
    public class SearchFilterLight
    {
        public static string[] Props = { nameof(IsActive), nameof(Name) };

        public bool IsActive { get; set; }
        public string Name { get; set; }
    }
}
