using System.Security.Principal;

namespace SollaZa.Registration
{
    public static class Permissions
    {
        /// <summary>
        /// True only when the current process token is in the Administrators role. Under UAC an
        /// unelevated process reports false even for an admin account.
        /// </summary>
        public static bool UserIsAdmin()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
