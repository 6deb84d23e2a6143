/*
 * Looks up a user's login by id with a single parameterized query on Users, casting the result to
 * string.
 */
using Sage.PL.Common.Business.Infrastructure.DAL;
using Sage.PL.Users.Interfaces.Services;

namespace Sage.PL.Users.Services
{
    public class UsersService : IUsersService
    {
        public string GetUserLogin(int userId) => (string)DbAccess.Scalar("SELECT Login FROM Users WHERE Id = @p0", userId);
    }
}
