/*
 * Runs an interactive console loop that reads commands and picks the target package from an r or p
 * prefix. It dispatches to DskUtil and DownloadService to check, force-reinstall, repair, verify,
 * delete or launch the install. The CDN address and install root come from environment variables,
 * with built-in defaults. The target lives in DskUtil's static bases, so a command without a
 * prefix reuses the last target. After most commands the screen pauses and help is redrawn; a
 * successful launch clears Continue, which ends the loop.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Launcher
{
    class Program
    {
        /// <summary>
        /// Cleared only by a successful launch; Main stops reading commands once it is false.
        /// </summary>
        static bool Continue = true;
        static string Cdn = Environment.GetEnvironmentVariable("POS_CDN") ?? "https://cdn.example/pos/";
        static string Root = Environment.GetEnvironmentVariable("POS_ROOT") ?? "C:/POS/";
        static void Main(string[] args)
        {
            // With "auto" as the first argument, a forced update and a launch run before the loop.
            // If that launch succeeds, the loop is skipped, though help is still printed once.
            if (args.Length != 0)
                if (args[0] == "auto")
                {
                    Recieve("r cf");
                    Recieve("r l");
                }
            // Sets the default target, so bare commands act on the RFSPA package under Root +
            // "R/".
            DskUtil.SetDownload(Cdn + "rfspa/", Root + "R/", Root);
            Recieve("h");
            while (Continue)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Recieve(Console.ReadLine());
            }
        }
        static void Recieve(string arg)
        {
            Console.Clear();
            // Empty input is handled as "r l", launching the RFSPA package.
            if (arg.Length > 0)
            {
                // A single character other than h only shows a usage hint, then help after about
                // six seconds. One-letter sub-commands such as c, r, l or d therefore need a
                // prefix, as in "r c".
                if (arg[0] != 'h' && arg.Length == 1)
                {
                    Console.Clear();
                    Console.ForegroundColor = ConsoleColor.Yellow;
                    Console.WriteLine("Example usage: 'r c' -> Will check for updates targeting RFSPA.");
                    Console.ForegroundColor = ConsoleColor.White;
                    System.Threading.Thread.Sleep(1500);
                    Console.Write(".");
                    System.Threading.Thread.Sleep(1500);
                    Console.Write(".");
                    System.Threading.Thread.Sleep(1500);
                    Console.Write(".");
                    System.Threading.Thread.Sleep(1500);
                    Recieve("h");
                }
                else
                {
                    // The first letter selects the target only when it is r or p, and is then
                    // stripped. For example, "p dsk" targets the prelauncher folder and runs
                    // "dsk", while "cf" keeps the previous target.
                    if (arg[0] == 'r')
                    {
                        DskUtil.SetDownload(Cdn + "rfspa/", Root + "R/", Root);
                        arg = arg.Remove(0, 1).Trim();
                    }
                    else if (arg[0] == 'p')
                    {
                        DskUtil.SetDownload(Cdn + "prelauncher/", Root + "P/", Root);
                        arg = arg.Remove(0, 1).Trim();
                    }

                    if (arg == "c")
                    {
                        // Null means the remote manifest could not be parsed or the local manifest
                        // could not be read.
                        bool? update = DskUtil.NeedsUpdating();
                        if (update == null)
                        {
                            Console.ForegroundColor = ConsoleColor.Yellow;
                            Console.WriteLine("\nThere was an error checking for updates. You may need to run dsk.");
                            Console.ForegroundColor = ConsoleColor.White;
                        }
                        else if (update == true)
                        {
                            Console.ForegroundColor = ConsoleColor.Yellow;
                            Console.WriteLine("\nThere is a new version avaiable: " + DskUtil.LatestVersion);
                            Console.ForegroundColor = ConsoleColor.White;
                        }
                        else if (update == false)
                        {
                            Console.ForegroundColor = ConsoleColor.Yellow;
                            Console.WriteLine("\nThe current version is up to date: " + DskUtil.LatestVersion);
                            Console.ForegroundColor = ConsoleColor.White;
                        }
                    }
                    else if (arg == "cf")
                    {
                        bool? update = DskUtil.NeedsUpdating();
                        if (update == null)
                        {
                            Console.ForegroundColor = ConsoleColor.Yellow;
                            Console.WriteLine("\nThere was an error checking for updates. You may need to run dsk.");
                            Console.ForegroundColor = ConsoleColor.White;
                        }
                        else if (update == true)
                        {
                            // Deleting the install first makes CheckInstallation find the folders
                            // missing, recreate them and return every entry, so this becomes a
                            // full reinstall.
                            DskUtil.DeleteDirectory(DskUtil.InstallBase);
                            List<vFile> files = DskUtil.CheckInstallation();
                            DownloadService.DownloadFiles(files);
                        }
                        else if (update == false)
                        {
                            Console.ForegroundColor = ConsoleColor.Yellow;
                            Console.WriteLine("\nThe current version is up to date: " + DskUtil.LatestVersion);
                            Console.ForegroundColor = ConsoleColor.White;
                        }
                    }
                    else if (arg == "r")
                    {
                        // Performs the same wipe and full download as cf, without first checking
                        // whether an update exists.
                        DskUtil.DeleteDirectory(DskUtil.InstallBase);
                        List<vFile> files = DskUtil.CheckInstallation();
                        DownloadService.DownloadFiles(files);
                    }
                    else if (arg == "dsk")
                    {
                        // Only checks that the local manifest parses and its folders exist; it
                        // makes no network request.
                        string diskVersionString = DownloadService.ReadLocalLauncherVersionFile(DskUtil.InstallBase + "v.v");
                        DeploymentManifest DiskEngine = ManifestDeserializer.Deserialize(diskVersionString, DskUtil.DownloadBase, DskUtil.InstallBase);
                        bool Stable = DskUtil.DiskStable(DiskEngine);
                        if (!Stable)
                        {
                            Console.ForegroundColor = ConsoleColor.Yellow;
                            Console.WriteLine("\nThe current installation appears to be corrupt. Please either force an update, or repair.");
                            Console.ForegroundColor = ConsoleColor.White;
                        }
                        else if (Stable)
                        {
                            Console.ForegroundColor = ConsoleColor.Yellow;
                            Console.WriteLine("The current installation has no errors.");
                            Console.ForegroundColor = ConsoleColor.White;
                        }
                    }
                    else if (arg == "l")
                    {
                        try
                        {
                            // Continue is cleared only if Process.Start does not throw; returning
                            // here skips the pause and help redraw.
                            Process.Start(DskUtil.InstallBase + "app.exe");
                            Continue = false;
                            return;
                        }
                        catch
                        {
                            Console.ForegroundColor = ConsoleColor.Yellow;
                            Console.WriteLine("The application cannot find " + DskUtil.InstallBase + "app.exe. You may want to run dsk or repair.");
                            Console.ForegroundColor = ConsoleColor.White;
                        }
                    }
                    else if(arg == "d")
                    {
                        // Deletes the current target's install folder recursively; a missing
                        // folder is ignored.
                        DskUtil.DeleteDirectory(DskUtil.InstallBase);

                        Console.ForegroundColor = ConsoleColor.Yellow;
                        Console.WriteLine("The launcher has deleted the app.");
                        Console.ForegroundColor = ConsoleColor.White;
                    }
                    else if (arg == "h")
                    {
                        Console.ForegroundColor = ConsoleColor.White;
                        Console.WriteLine("RFSPA Launcher");
                        Console.WriteLine("Example: 'r c' will check for updates targeting RFSPA");
                        // The exact, case-sensitive string comparison prints the warning for any
                        // other spelling of the working directory.
                        if (Environment.CurrentDirectory != "C:\\POS\\L")
                        {
                            Console.ForegroundColor = ConsoleColor.Red;
                            Console.WriteLine("! This installation is not correct. Move this app.exe to: 'C:/POS/L/'");
                            Console.ForegroundColor = ConsoleColor.White;
                        }
                        Console.WriteLine("\nAvaiable commands:\n");
                        // {0,-5} left-aligns the command in five columns before the tab and
                        // description.
                        Console.WriteLine("{0,-5}{1,-40}", "r", "\t - Target RFSPA");
                        Console.WriteLine("{0,-5}{1,-40}", "p", "\t - Target Prelauncher");
                        Console.WriteLine("\nAvaiable sub-commands:\n");
                        Console.WriteLine("{0,-5}{1,-40}", "() c", "\t - Pull from server and check for updates.");
                        Console.WriteLine("{0,-5}{1,-40}", "() cf", "\t - Force new install if there is an update.");
                        Console.WriteLine("{0,-5}{1,-40}", "() r", "\t - Repair the current install.");
                        Console.WriteLine("{0,-5}{1,-40}", "() dsk", "\t - Check the current installation for errors.");
                        Console.WriteLine("{0,-5}{1,-40}", "() l", "\t - Launch the app (closes this launcher)");
                        Console.WriteLine("{0,-5}{1,-40}", "() d", "\t - Delete the app");
                        Console.WriteLine("\n\tOR\n");
                        Console.WriteLine("{0,-5}{1,-40}", "h", "\t - View the commands");
                        Console.WriteLine("{0,31}", "Enter no command to launch RFSPA.\n");
                    }
                    else
                    {
                        Console.ForegroundColor = ConsoleColor.Yellow;
                        Console.WriteLine("\nUnknown command.");
                        Console.ForegroundColor = ConsoleColor.White;
                    }
                    // Prints about six seconds of dots, then calls Recieve with "h" to redraw
                    // help, which returns after printing.
                    if (arg != "h")
                    {
                        System.Threading.Thread.Sleep(1500);
                        Console.Write(".");
                        System.Threading.Thread.Sleep(1500);
                        Console.Write(".");
                        System.Threading.Thread.Sleep(1500);
                        Console.Write(".");
                        System.Threading.Thread.Sleep(1500);
                        Recieve("h");
                    }
                }
            }
            else
            {
                Recieve("r l");
            }
        }
    }
    /// <summary>
    /// Parsed from a manifest's second token; any name other than CONTINUE or HALT maps to ERROR.
    /// </summary>
    internal enum WaitStates
    {
        CONTINUE = 0,
        HALT = 1,
        ERROR = 2
    }
    /// <summary>
    /// Manifests carry NORMAL or DELETE, and DskUtil assigns FORCE to the appended manifest entry.
    /// DownloadFiles skips DELETE and SKIP.
    /// </summary>
    internal enum DownloadStates
    {
        NORMAL = 0,
        DELETE = 1,
        FORCE = 2,
        SKIP = 3
    }
}
