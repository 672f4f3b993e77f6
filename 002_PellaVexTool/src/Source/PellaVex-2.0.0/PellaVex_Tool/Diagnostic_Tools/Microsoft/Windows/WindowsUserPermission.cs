/*
 * Reports whether the current process's Windows identity is in the Administrators role; under UAC
 * a non-elevated process gets false.
 */
using System.Security.Principal;

namespace PellaVex.Diagnostic_Tools.Microsoft.Windows
{
    public class WindowsUserPermission
    {
        public bool IsAdmin()
        {
            WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
