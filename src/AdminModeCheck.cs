using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using BrutalLegendModManager.Utilities;

namespace BrutalLegendModManager
{
    enum AdminSwitch
    {
        Switch,
        Resume,
    }

    static class AdminModeCheck
    {
        internal const string AdminModeArg = "/adminmode";

        /// <summary>
        /// Resume when a file can be written and deleted in the packs folder; Switch when access
        /// is denied, so that an elevated copy can do the install.
        /// </summary>
        internal static AdminSwitch GetMode(string packsDir)
        {
            var testFile = Path.Combine(Ensure.ArgNotBlank(packsDir, nameof(packsDir)), "bl-mods-access-test.delete-me");
            try
            {
                File.WriteAllText(testFile, "This is a test file. Please delete it.");
                File.Delete(testFile);
                return AdminSwitch.Resume;
            }
            catch (UnauthorizedAccessException)
            {
                return AdminSwitch.Switch;
            }
        }

        internal static void LaunchAdminMode(Process current)
        {
            Ensure.ArgNotNull(current, nameof(current));
            Process.Start(new ProcessStartInfo(current.MainModule.FileName, AdminModeArg) { UseShellExecute = true, Verb = "runas" })?.Dispose();
        }
    }

    class CommandArgs
    {
        internal bool InAdminMode { get; }

        internal CommandArgs(string[] args)
        {
            this.InAdminMode = Ensure.ArgNotNull(args, nameof(args)).Contains(AdminModeCheck.AdminModeArg, StringComparer.OrdinalIgnoreCase);
        }
    }

    static class WinApiCommands
    {
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
