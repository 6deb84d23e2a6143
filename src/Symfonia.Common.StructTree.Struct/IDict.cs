namespace Symfonia.Common.StructTree.Struct
{
    /// <summary>A dictionary; ToString gives its name.</summary>
    public interface IDict
    {
    }
}
