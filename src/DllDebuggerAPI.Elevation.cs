using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;

namespace FT8XXXOnOffTester
{
    /// <summary>
    /// Checks for administrator rights and starts the program again with them.
    /// </summary>
    partial class DllDebuggerAPI
    {
        /// <summary>
        /// True when the process runs as a Windows administrator.
        /// </summary>
        public static bool IsUserAdminPrivilege()
        {
            WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Starts applicationName again as the current user (userName and password are null,
        /// bCurrentUser true), elevated through the "runas" verb when bElevated is set, and waits
        /// for it to end only when bWait is set. commandLine starts with the program itself, as in
        /// CreateProcess; what follows it is passed on as arguments. Returns false, and logs why,
        /// when the start was refused.
        /// </summary>
        public static bool RunasUserW(string userName, string password, string applicationName, string commandLine, bool bElevated, bool bCurrentUser, bool bWait)
        {
            string arguments = commandLine.StartsWith(applicationName) ? commandLine.Substring(applicationName.Length).Trim() : commandLine;
            ProcessStartInfo startInfo = new ProcessStartInfo(applicationName, arguments);
            startInfo.UseShellExecute = true;
            startInfo.WorkingDirectory = Path.GetDirectoryName(applicationName);
            if (bElevated)
            {
                startInfo.Verb = "runas";
            }
            try
            {
                Process process = Process.Start(startInfo);
                if (bWait && process != null)
                {
                    process.WaitForExit();
                }
                return process != null;
            }
            catch (Win32Exception ex)
            {
                // The user declined the elevation prompt.
                LOG.Write(ex.ToString());
                return false;
            }
        }
    }
}
