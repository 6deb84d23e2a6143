/*
 * Shows the wired-up application layer end to end. Once the host has built the container and the
 * database, it stores two cloud-to-desktop user mappings and looks up three addresses. It then
 * runs the forms engine's validation over two contact XML documents and prints each message with
 * its DataXPath. Every service comes from the container, so the output depends on what the
 * registration maps each interface to.
 */
using System;
using System.Xml.Linq;
using Sage.PL.Common.Business.Interfaces.CloudToDesktopUsers;
using Sage.PL.Common.Business.Interfaces.CloudToDesktopUsers.DTO;
using Sage.PL.Common.Metadata.API.Services;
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
                // The third address has no mapping, yet the line below reads user's fields without
                // a null check, so it needs GetDesktopUser to return an object even then; ??
                // prints (brak) when the login is null.
                var user = cloudUsers.GetDesktopUser(email);
                Console.WriteLine($"{email}: {user.DesktopUserLogin ?? "(brak)"}, zintegrowany: {user.IsIntegrated}");
            }

            // The cast throws InvalidCastException if IPopupUIService is registered to anything
            // other than FormsEngine.
            var engine = (FormsEngine)container.Resolve<IPopupUIService>();
            foreach (var contact in new[]
            {
                "<ContactPerson><FirstName>Jan</FirstName><SurName>Kowalski</SurName><Tags>klient</Tags><ContactDetails><ContactDetail><Type>3</Type><Content>jan.kowalski@firma.pl</Content></ContactDetail></ContactDetails></ContactPerson>",
                "<ContactPerson><FirstName /><ContactDetails><ContactDetail><Type>3</Type><Content>jan.kowalski@</Content></ContactDetail></ContactDetails></ContactPerson>"
            })
            {
                var messages = engine.Run("/ContactPerson", "Validation", XDocument.Parse(contact)).Messages;
                Console.WriteLine(messages.Count == 0 ? "Kontakt poprawny." : "Kontakt z błędami:");
                foreach (var message in messages)
                {
                    Console.WriteLine($"  {message.DataXPath}: {message.Message}");
                }
            }
        }
    }
}
