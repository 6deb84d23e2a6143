/*
 * Reads and adds contractors through DbAccess SQL with positional parameters (@p0, @p1, ...),
 * which are filled in argument order.
 */
using System.Linq;
using Sage.PL.Common.Business.Infrastructure.DAL;
using Sage.PL.Subjects.Interfaces.Contractors.DTO;
using Sage.PL.Subjects.Interfaces.Contractors.Repositories;

namespace Sage.PL.Subjects.Infrastructure.Contractors.Repositories
{
    public class ContractorsRepository : IContractorsRepository
    {
        public Contractor GetContractor(int id)
        {
            // Each row maps to a Contractor whose email sits in a nested contact; FirstOrDefault
            // gives null when no row has the id.
            return DbAccess.Query("SELECT Name, Nip, Email FROM Contractors WHERE Id = @p0", r => new Contractor
            {
                Name = r.Get<string>("Name"),
                Nip = r.Get<string>("Nip"),
                Contact = new ContractorContact { Email = r.Get<string>("Email") }
            }, id).FirstOrDefault();
        }

        public int? AddContractor(string shortcut, string name, string nip)
        {
            // Any row with the same shortcut makes the add a no-op that returns null.
            if (DbAccess.Scalar("SELECT Id FROM Contractors WHERE Shortcut = @p0", shortcut) != null)
            {
                return null;
            }
            return DbAccess.Insert("INSERT INTO Contractors (Shortcut, Name, Nip) VALUES (@p0, @p1, @p2)", shortcut, name, nip);
        }
    }
}
