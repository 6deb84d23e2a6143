/*
 * Tells whether the named permission is granted.
 */
namespace Sage.PL.Users.Interfaces.Services
{
    public interface IPermissionsManager
    {
        bool VerifyAccess(string permission);
    }
}
