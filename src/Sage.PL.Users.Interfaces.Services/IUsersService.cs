/*
 * Gives the login of the user with the given id.
 */
namespace Sage.PL.Users.Interfaces.Services
{
    public interface IUsersService
    {
        string GetUserLogin(int userId);
    }
}
