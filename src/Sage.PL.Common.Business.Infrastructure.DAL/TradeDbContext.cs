using System.Data.Entity;

namespace Sage.PL.Common.Business.Infrastructure.DAL
{
    /// <summary>EF6 context over the trade (Handel) database on SQL Server, named by the connection string "Symfonia".</summary>
    public class TradeDbContext : DbContext
    {
        static TradeDbContext()
        {
            Database.SetInitializer<TradeDbContext>(null);
        }

        public TradeDbContext() : base("name=" + DbAccess.ConnectionStringName)
        {
        }
    }
}
