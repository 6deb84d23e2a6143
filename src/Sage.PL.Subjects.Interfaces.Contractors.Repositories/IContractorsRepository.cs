using Sage.PL.Subjects.Interfaces.Contractors.DTO;

namespace Sage.PL.Subjects.Interfaces.Contractors.Repositories
{
    public interface IContractorsRepository
    {
        Contractor GetContractor(int id);
        /// <summary>The new contractor's id; null when the shortcut is taken.</summary>
        int? AddContractor(string shortcut, string name, string nip);
    }
}
