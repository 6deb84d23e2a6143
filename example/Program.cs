using System;
using Sage.PL.Common.Business.Interfaces.CloudToDesktopUsers;
using Sage.PL.Common.Business.Interfaces.CloudToDesktopUsers.DTO;
using Stubs;
using Unity;

namespace Example
{
    /// <summary>The host's part: the container, the stand-ins, the registration, a database; then a few jobs.</summary>
    public static class Program
    {
        public static void Main()
        {
            var container = Host.Start();
            Host.CreateDatabase();

            var cloudUsers = container.Resolve<ICloudToDesktopUsersService>();
            cloudUsers.AddMappings(new[]
            {
                new CloudToDesktopUser { DesktopUserId = 1, DesktopUserLogin = "jkowalski", CloudEmail = "jan.kowalski@firma.pl", IsIntegrated = true },
                new CloudToDesktopUser { DesktopUserId = 2, DesktopUserLogin = "anowak", CloudEmail = "anna.nowak@firma.pl", IsIntegrated = false }
            });
            foreach (var email in new[] { "jan.kowalski@firma.pl", "anna.nowak@firma.pl", "nieznany@firma.pl" })
            {
                var user = cloudUsers.GetDesktopUser(email);
                Console.WriteLine($"{email}: {user.DesktopUserLogin ?? "(brak)"}, zintegrowany: {user.IsIntegrated}");
            }
        }
    }
}
