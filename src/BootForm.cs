/*
 * Bootstraps an app package: depending on the constructor flags it fakes progress, downloads an
 * MSIX package and relaunches itself elevated, or installs the package through PowerShell. The
 * downloading instance passes the saved file path to the elevated instance on its command line.
 * Each outcome is appended to a timestamped log in the temp folder.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace UlpianoBootstrap
{
    class BootForm : Form
    {
        ProgressBar bar = new ProgressBar { Dock = DockStyle.Top };
        Label status = new Label { Dock = DockStyle.Fill };

        public BootForm(bool mock, bool elevated, string msixPath)
        {
            Controls.Add(status);
            Controls.Add(bar);
            // Work starts on Shown so the window is visible first; mock wins over elevated.
            Shown += (s, e) => { if (mock) Simulate(); else if (elevated) Install(msixPath); else Download(); };
        }

        void Simulate()
        {
            // With the default 100 ms interval and ProgressBar step of 10 toward a maximum of 100,
            // ten ticks reach 100 and close the form.
            var timer = new Timer { Enabled = true };
            timer.Tick += (s, e) =>
            {
                bar.PerformStep();
                if (bar.Value == 100) { timer.Stop(); Log("simulacao concluida"); Close(); }
            };
        }

        void Download()
        {
            string file = Path.GetTempPath() + "Ulpiano.msix";
            var web = new WebClient();
            web.DownloadProgressChanged += (s, e) => bar.Value = e.ProgressPercentage;
            web.DownloadFileCompleted += (s, e) =>
            {
                if (e.Error != null) { Log(status.Text = "erro no download: " + e.Error.Message); return; }
                Log("download concluido");
                // The runas verb asks for elevation, and this form closes whether or not that
                // launch succeeds.
                Process.Start(new ProcessStartInfo(Application.ExecutablePath,
                    "--elevated --msix-path \"" + file + "\"") { Verb = "runas" });
                Close();
            };
            web.DownloadFileAsync(new Uri(ConfigurationManager.AppSettings["MsixUrl"]), file);
        }

        async void Install(string msixPath)
        {
            // Task.Run keeps the UI responsive while WaitForExit blocks, and the code after await
            // runs back on the UI thread, so it can set status.
            int code = await Task.Run(() => PowerShell("Add-AppxPackage -Path '" + msixPath + "'"));
            Log(status.Text = code == 0 ? "instalacao concluida" : "erro na instalacao: codigo=" + code);
            // On a nonzero code the form stays open to show the error.
            if (code == 0) Close();
        }

        static int PowerShell(string command)
        {
            var p = Process.Start("powershell", "-NoProfile -Command \"" + command + "\"");
            p.WaitForExit();
            return p.ExitCode;
        }

        /// <summary>
        /// Creates the log file if absent and adds one line per call.
        /// </summary>
        public static void Log(string line) => File.AppendAllText(
            Path.GetTempPath() + "UlpianoBootstrap.log", DateTime.Now + " " + line + Environment.NewLine);

        public static class Uninstaller
        {
            public static void Run() =>
                Log("desinstalacao codigo=" + PowerShell("Get-AppxPackage *Ulpiano* | Remove-AppxPackage"));
        }
    }
}
