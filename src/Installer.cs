/*
 * Extracts a zip archive embedded as the InstallerPayload resource into a fresh temporary folder,
 * runs its PowerShell install script, then deletes the folder. Main drives these steps, and
 * RunPowerShell turns a nonzero script exit code into an exception that Main reports and maps to
 * exit code 1. With the single argument --self-test it shows no dialogs, installs into folders
 * inside the temporary directory and then runs the installed tray script in self-test mode.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

internal static class Installer
{
    [STAThread]
    private static int Main(string[] args)
    {
        // Only an argument list of exactly "--self-test" counts; any other arguments lead to the
        // interactive install.
        var selfTest = args.Length == 1 && args[0] == "--self-test";
        if (!selfTest)
        {
            var answer = MessageBox.Show(
                "Install Staff Metrix Connector for this Windows user and start it at sign-in? Exit an older running tray first. Existing settings and queued clockings are kept.",
                "Staff Metrix Connector",
                MessageBoxButtons.OKCancel,
                MessageBoxIcon.Information);
            if (answer != DialogResult.OK) return 0;
        }

        // A hyphen-free GUID gives each run its own folder, so ExtractToDirectory never meets
        // files left by an earlier run.
        string temp = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "staff-metrix-" + Guid.NewGuid().ToString("N"));
        try
        {
            System.IO.Directory.CreateDirectory(temp);
            string archive = System.IO.Path.Combine(temp, "installer.zip");
            using (var payload = Assembly.GetExecutingAssembly().GetManifestResourceStream("InstallerPayload"))
            using (var output = System.IO.File.Create(archive))
            {
                payload.CopyTo(output);
            }

            string extract = System.IO.Path.Combine(temp, "payload");
            System.IO.Compression.ZipFile.ExtractToDirectory(archive, extract);
            string installer = System.IO.Path.Combine(extract, "install-windows-connector.ps1");
            string testInstall = System.IO.Path.Combine(temp, "test-install");
            string testData = System.IO.Path.Combine(temp, "test-data");
            // Each option string starts with a space because RunPowerShell appends it straight
            // after the quoted script path.
            string options = selfTest
                ? " -InstallDirectory " + Quote(testInstall) + " -DataDirectory " + Quote(testData)
                : " -StartAtSignIn";
            RunPowerShell(installer, options);
            // Reached only when the install script exited with 0, since RunPowerShell throws
            // otherwise.
            if (selfTest) RunPowerShell(System.IO.Path.Combine(testInstall, "Start-Tray.ps1"), " -SelfTest");
            else MessageBox.Show("Installed. Open Start-Tray.ps1 in the installation folder, or sign out and back in.", "Staff Metrix Connector", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return 0;
        }
        catch (Exception ex)
        {
            if (selfTest) Console.Error.WriteLine(ex.Message);
            else MessageBox.Show(ex.Message, "Installation failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return 1;
        }
        finally
        {
            // Cleanup failures from locked or protected files are swallowed so they cannot replace
            // the return value or the error already reported.
            try { System.IO.Directory.Delete(temp, true); }
            catch (System.IO.IOException) { }
            catch (UnauthorizedAccessException) { }
        }
    }

    private static string Quote(string path)
    {
        return "\"" + path + "\"";
    }

    private static void RunPowerShell(string script, string options)
    {
        string powershell = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "WindowsPowerShell\\v1.0\\powershell.exe");
        var info = new System.Diagnostics.ProcessStartInfo(powershell, "-NoProfile -ExecutionPolicy Bypass -File " + Quote(script) + options)
        {
            UseShellExecute = false,
            CreateNoWindow = true,
        };
        using (var process = System.Diagnostics.Process.Start(info))
        {
            // The wait has no timeout, and output is not redirected, so the exit code is the only
            // failure signal.
            process.WaitForExit();
            if (process.ExitCode != 0) throw new InvalidOperationException("The connector installer reported an error.");
        }
    }
}
