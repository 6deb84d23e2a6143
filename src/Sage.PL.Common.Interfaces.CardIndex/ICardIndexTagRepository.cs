using System.Collections.Generic;

namespace Sage.PL.Common.Interfaces.CardIndex
{
    /// <summary>The tags (markers) of a card index's items of type T.</summary>
    public interface ICardIndexTagRepository<T>
    {
        void SetTags(IEnumerable<int> ids, string tag);
    }
}
