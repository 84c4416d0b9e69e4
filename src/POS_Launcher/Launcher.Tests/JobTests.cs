/*
 * Runs the built launcher end to end against a local HTTP server and checks its console output and
 * the files it leaves on disk. Cdn is an xUnit class fixture: one instance starts python3's
 * http.server over the repository's stubs/cdn folder for all tests in JobTests, and its Dispose
 * removes every per-test install root at the end. Each test gets its own GUID-named root below
 * Cdn.Roots, so one test's install does not show up in another's. Run passes the CDN URL and root
 * to the launcher through environment variables and types commands on its standard input.
 * AssertInstalled and Started then inspect the install folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Launcher.Tests
{
    // Serves stubs/cdn over HTTP on 127.0.0.1, as README starts it, and holds the tests' install roots.
    public class Cdn : IDisposable
    {
        internal static string Bin = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory + "/");
        /// <summary>
        /// Six levels above the test binaries' folder, where the stubs folder is expected to sit.
        /// </summary>
        internal static string Repo = Path.GetFullPath(Bin + "../../../../../../");
        internal string Url;
        internal string Roots = Path.Combine(Path.GetTempPath(), "pos-" + Guid.NewGuid()) + "/";
        Process server;
        public Cdn()
        {
            // Binding to port 0 lets the OS pick a free port; the listener is stopped right away
            // so python can bind that same port.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            server = Process.Start(new ProcessStartInfo("python3", "-m http.server " + port + " --bind 127.0.0.1 --directory " + Repo + "stubs/cdn") { UseShellExecute = false, RedirectStandardError = true });
            // Drains the server's redirected stderr, where http.server logs each request, so the
            // pipe cannot fill up and stall the server.
            server.BeginErrorReadLine();
            Url = "http://127.0.0.1:" + port + "/pos/";
            // Polls about every 100 ms for up to roughly 10 seconds and returns on the first
            // successful connection, so no test queries the server before it listens.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", port).Close();
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
        }
        public void Dispose()
        {
            server.Kill();
            if (Directory.Exists(Roots))
                Directory.Delete(Roots, true);
        }
    }

    public class JobTests : IClassFixture<Cdn>
    {
        Cdn cdn;
        string root;
        public JobTests(Cdn cdn)
        {
            this.cdn = cdn;
            // xUnit builds a new JobTests instance for each test, so every test gets a fresh,
            // still-missing root inside the shared Roots folder.
            root = cdn.Roots + Guid.NewGuid() + "/";
        }

        // Starts the launcher as its users do, types the input at its prompt and gives back what it printed.
        string Run(string input, string args = "", string cdnUrl = null)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Cdn.Bin + "Launcher.exe\" " + args) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            info.EnvironmentVariables["POS_CDN"] = cdnUrl ?? cdn.Url;
            info.EnvironmentVariables["POS_ROOT"] = root;
            using (Process launcher = Process.Start(info))
            {
                launcher.StandardInput.Write(input);
                // Closing stdin gives the launcher end of input once the typed commands are used
                // up.
                launcher.StandardInput.Close();
                // Stdout comes first and stderr after it, so the assertions see both streams but
                // not how their lines interleaved.
                string output = launcher.StandardOutput.ReadToEnd() + launcher.StandardError.ReadToEnd();
                launcher.WaitForExit();
                return output;
            }
        }

        void AssertInstalled(string cdnFolder, string installFolder)
        {
            // Byte-for-byte comparison of each installed file with its CDN copy; old.txt must also
            // be absent, since the manifest's DELETE entry names it.
            foreach (string file in new[] { "app.exe", "v.v", "data/settings.txt", "data/img/logo.txt" })
                Assert.Equal(File.ReadAllBytes(Cdn.Repo + "stubs/cdn/pos/" + cdnFolder + file), File.ReadAllBytes(root + installFolder + file));
            Assert.False(File.Exists(root + installFolder + "old.txt"));
        }

        bool Started(string installFolder)
        {
            // The app writes 'started' beside itself, possibly after the launcher has exited, so
            // this waits up to about 10 seconds for it.
            for (int i = 0; i < 100 && !File.Exists(root + installFolder + "started"); i++)
                Thread.Sleep(100);
            return File.Exists(root + installFolder + "started");
        }

        [Fact]
        public void HelpListsTheCommands()
        {
            string output = Run("h\n");
            // Splitting on the heading gives 3 parts when it appears exactly twice, so the help
            // text must be printed twice.
            Assert.Equal(3, output.Split(new[] { "Avaiable commands:" }, StringSplitOptions.None).Length);
            Assert.Contains("() dsk\t - Check the current installation for errors.", output);
            Assert.Contains("! This installation is not correct.", output);
        }

        [Fact]
        public void CheckForUpdatesComparesWithTheCdn()
        {
            string output = Run("r c\nr r\nr c\n");
            int newer = output.IndexOf("There is a new version avaiable: 1.2.0");
            Assert.True(newer >= 0 && newer < output.IndexOf("The current version is up to date: 1.2.0"), output);
            // Removing the DELETE entry from the installed manifest, with the version still 1.2.0,
            // must again be reported as a new version.
            File.WriteAllText(root + "R/v.v", File.ReadAllText(root + "R/v.v").Replace("DELETE, 4, old.txt, 1.0.0;", ""));
            Assert.Contains("There is a new version avaiable: 1.2.0", Run("r c\n"));
        }

        [Fact]
        public void CheckForUpdatesReportsAManifestThatDoesNotParse()
        {
            Directory.CreateDirectory(root + "cdn/rfspa");
            // COPY is not an entry kind the deserializer accepts, so the manifest read from
            // cdn/rfspa yields no result.
            File.WriteAllText(root + "cdn/rfspa/v.v", "1.0.0;CONTINUE;{COPY, 1, app.exe, app.exe, 1.0.0;}");
            Assert.Contains("There was an error checking for updates.", Run("r c\n", "", "file://" + root + "cdn/"));
        }

        [Fact]
        public void ForcedUpdateReinstallsOnlyWhenTheCdnIsNewer()
        {
            Run("r r\n");
            // Lowering only the local version number makes the CDN look newer. Of the two 'r cf'
            // commands, the first reinstalls and the second finds the install up to date.
            File.WriteAllText(root + "R/v.v", File.ReadAllText(root + "R/v.v").Replace("1.2.0", "1.1.0"));
            File.WriteAllText(root + "R/stray.txt", "");
            string output = Run("r cf\nr cf\n");
            Assert.Contains("The installation has been completed with no errors.", output);
            Assert.Contains("The current version is up to date: 1.2.0", output);
            Assert.False(File.Exists(root + "R/stray.txt"));
            AssertInstalled("rfspa/", "R/");
        }

        [Fact]
        public void RepairInstallsEveryFile()
        {
            Directory.CreateDirectory(root + "R");
            File.WriteAllText(root + "R/stray.txt", "");
            string output = Run("r r\n");
            // The counter must reach 5 of 5 at 100.00%; together with stray.txt being gone, this
            // shows a repair rebuilds the folder from the manifest.
            Assert.Contains("Progress: 5 of 5(100.00%)", output);
            Assert.Contains("The installation has been completed with no errors.", output);
            Assert.False(File.Exists(root + "R/stray.txt"));
            AssertInstalled("rfspa/", "R/");
        }

        [Fact]
        public void DiskCheckFindsAMissingInstallOrFolder()
        {
            string output = Run("r dsk\nr r\nr dsk\n");
            int corrupt = output.IndexOf("The current installation appears to be corrupt.");
            Assert.True(corrupt >= 0 && corrupt < output.IndexOf("The current installation has no errors."), output);
            // Removing a single folder, with the manifest left intact, is enough for the disk
            // check to report corruption.
            Directory.Delete(root + "R/data/img", true);
            Assert.Contains("The current installation appears to be corrupt.", Run("r dsk\n"));
        }

        [Fact]
        public void LaunchStartsTheAppAndClosesTheLauncher()
        {
            Assert.Contains("The application cannot find " + root + "R/app.exe.", Run("r l\n"));
            string output = Run("r r\nr l\n");
            Assert.True(Started("R/"));
            Assert.DoesNotContain("Exception", output);
        }

        [Fact]
        public void AnEmptyLineLaunchesTheApp()
        {
            Run("r r\n\n");
            Assert.True(Started("R/"));
        }

        [Fact]
        public void AutoUpdatesThenLaunches()
        {
            // With the 'auto' argument and empty input, the launcher installs and starts the app
            // without any command.
            Run("", "auto");
            AssertInstalled("rfspa/", "R/");
            Assert.True(Started("R/"));
        }

        [Fact]
        public void DeleteRemovesTheInstallFolder()
        {
            Assert.Contains("The launcher has deleted the app.", Run("r r\nr d\n"));
            Assert.False(Directory.Exists(root + "R"));
        }

        [Fact]
        public void WrongInputShowsUsageOrUnknownCommand()
        {
            string output = Run("x\nzz\n");
            Assert.Contains("Example usage: 'r c' -> Will check for updates targeting RFSPA.", output);
            Assert.Contains("Unknown command.", output);
        }

        [Fact]
        public void PrelauncherTargetUsesItsOwnCdnAndFolder()
        {
            // The 'p' target reads the CDN's prelauncher folder and installs into P, leaving R
            // untouched.
            Assert.Contains("There is a new version avaiable: 2.0.1", Run("p c\np r\n"));
            AssertInstalled("prelauncher/", "P/");
            Assert.False(Directory.Exists(root + "R"));
        }
    }
}
