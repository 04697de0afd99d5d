/*
 * Reads the command-line flags and the executable's own file name to choose a run mode, and logs
 * that mode. It then either runs the uninstaller and exits, or starts the bootstrap window.
 * Uninstall takes precedence over every other mode.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime;
using System.Runtime.Versioning;
using System.Security;
using System.Security.Principal;
using System.Windows.Forms;

namespace UlpianoBootstrap
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            bool uninstall = Array.Exists(args, a => a == "--uninstall");

            // Se o ficheiro foi renomeado para UninstallUlpiano.exe,
            // entramos automaticamente em modo de desinstalação.
            try
            {
                // If the entry assembly's location can't be read, the empty catch keeps whatever
                // the arguments decided.
                string name = Path.GetFileName(
                    Assembly.GetEntryAssembly().Location);
                if (name.StartsWith("Uninstall", StringComparison.OrdinalIgnoreCase))
                    uninstall = true;
            }
            catch { }
            bool elevated = Array.Exists(args, a => a == "--elevated");
            string msixArg = "";
            // When "--msix-path" appears more than once, the last value wins. A trailing flag with
            // no value leaves the path empty.
            for (int i = 0; i < args.Length; i++)
                if (args[i] == "--msix-path" && i + 1 < args.Length) msixArg = args[i + 1];
            string mode = uninstall ? "uninstall" : (elevated ? "elevated" : "downloader");
            if (Array.Exists(args, a => a == "--mock")) mode = "mock";
            BootForm.Log("=== inicio modo=" + mode
                + " pid=" + Process.GetCurrentProcess().Id
                + " elevado=" + IsElevated()
                + " exe=" + Assembly.GetEntryAssembly().Location);

            // This tests the flag, not mode, so uninstall still runs when "--mock" was also given.
            if (uninstall)
            {
                BootForm.Uninstaller.Run();
                return;
            }

            bool mock = mode == "mock";
            // WinForms requires these two settings before the first window is created.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new BootForm(mock, elevated, msixArg));
        }

        static bool IsElevated()
        {
            // Any failure while querying the current identity is reported as not elevated.
            try
            {
                return new WindowsPrincipal(WindowsIdentity.GetCurrent())
                    .IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch { return false; }
        }
    }
}
