// Stand-in for the host's rights (IPermissionsManager, IModulePermissionService): grants only what the caller granted.
using System.Collections.Generic;
using Sage.PL.Users.Interfaces.Services;

namespace Stubs
{
    public class PermissionsStub : IPermissionsManager, IModulePermissionService
    {
        public HashSet<string> Granted { get; } = new HashSet<string>();
        public HashSet<string> Modules { get; } = new HashSet<string>();

        public bool VerifyAccess(string permission) => Granted.Contains(permission);

        public bool VerifyAccessSkipLicencing(string moduleCode) => Modules.Contains(moduleCode);
    }
}
