/*
 * Tells whether a module, given by its code, may be accessed, with licensing left out.
 */
namespace Sage.PL.Users.Interfaces.Services
{
    public interface IModulePermissionService
    {
        bool VerifyAccessSkipLicencing(string moduleCode);
    }
}
