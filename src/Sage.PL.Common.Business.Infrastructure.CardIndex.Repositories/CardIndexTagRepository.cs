using System.Collections.Generic;
using Sage.PL.Common.Business.Infrastructure.DAL;
using Sage.PL.Common.Interfaces.CardIndex;

namespace Sage.PL.Common.Business.Infrastructure.CardIndex.Repositories
{
    /// <summary>The tags of the items of type T, kept by the type's name and the item's id.</summary>
    public class CardIndexTagRepository<T> : ICardIndexTagRepository<T>
    {
        public void SetTags(IEnumerable<int> ids, string tag)
        {
            foreach (var id in ids)
            {
                DbAccess.Execute("DELETE FROM CardIndexTags WHERE Entity = @p0 AND ObjectId = @p1", typeof(T).Name, id);
                DbAccess.Execute("INSERT INTO CardIndexTags (Entity, ObjectId, Tag) VALUES (@p0, @p1, @p2)", typeof(T).Name, id, tag);
            }
        }
    }
}
