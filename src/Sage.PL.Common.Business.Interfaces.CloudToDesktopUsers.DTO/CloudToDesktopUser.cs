/*
 * Links one desktop user, by id and login, to a cloud e-mail, with an integration flag.
 */
namespace Sage.PL.Common.Business.Interfaces.CloudToDesktopUsers.DTO
{
    public class CloudToDesktopUser
    {
        public int DesktopUserId { get; set; }
        public string DesktopUserLogin { get; set; }
        public string CloudEmail { get; set; }
        public bool IsIntegrated { get; set; }
    }
}
