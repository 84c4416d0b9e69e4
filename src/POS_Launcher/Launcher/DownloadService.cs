/*
 * Downloads text and files over HTTP with WebClient, reads local text files, and redraws a console
 * progress screen while a list of vFile entries is written to their install paths.
 */
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.Linq;

namespace Launcher
{
    internal class DownloadService
    {
        internal static string DownloadLauncherVersionFile(string VersionFileDirectory)
        {
            // Network or HTTP errors from DownloadString are not caught and reach the caller.
            using (WebClient wc = new WebClient())
                return wc.DownloadString(VersionFileDirectory);
        }
        internal static string ReadLocalLauncherVersionFile(string path)
        {
            if (File.Exists(path))
            {
                using (StreamReader sr = new StreamReader(path))
                {
                    return sr.ReadToEnd();
                }
            }
            // A missing file yields null, which Deserialize turns into a null manifest.
            return null;
        }

        internal static void DownloadFiles(List<vFile> files)
        {
            // A 1-based counter drives the progress line; the 2nd of 4 entries shows 50.00%.
            // DELETE and SKIP entries are counted but not downloaded.
            int i = 1;
            foreach (var file in files)
            {
                using (WebClient wc = new WebClient())
                {
                    UpdateConsole("\nDownloading and installing '" + file.InstallDirectory + "'\nProgress: " + i + " of " + files.Count + "(" + ((i / (double)files.Count) * 100).ToString("N") + "%)");
                    try
                    {
                        if (file.DownloadState != DownloadStates.DELETE && file.DownloadState != DownloadStates.SKIP)
                            wc.DownloadFile(file.DownloadDirectory, file.CompleteInstallDirectory);
                    }
                    catch
                    {
                        UpdateConsole("\nThere was an error downloading or installing " + file.CompleteInstallDirectory + "\nIs the CDN server down?");
                        // Stops at the first failure, so later entries are not downloaded and the
                        // completion message is not shown.
                        return;
                    }
                    i++;
                }
            }
            UpdateConsole("\nThe installation has been completed with no errors.");
        }
        private static void UpdateConsole(string txt)
        {
            // Clears the screen first, so only the latest progress message is visible.
            Console.Clear();
            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("Downloading files...");
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine(txt);
            Console.ForegroundColor = ConsoleColor.White;
        }
    }
}
