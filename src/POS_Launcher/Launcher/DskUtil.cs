/*
 * Keeps the active download and install bases as static state and uses them to compare the remote
 * manifest with the one stored on disk. SetDownload must run first, since every path here is built
 * by concatenating those bases. NeedsUpdating answers yes or no, while CheckInstallation returns
 * the entries to download. Both recreate a missing directory tree and fall back to the full list
 * when the local manifest is missing. The manifest file itself is appended as a FORCE entry at the
 * end of each full list.
 */
using System.IO;
using System.Collections.Generic;
using System;

namespace Launcher
{
    internal class DskUtil
    {
        internal static string DownloadBase = "";
        internal static string InstallBase = "";
        internal static string InstallSuperBase = "";
        /// <summary>
        /// Self version of the last remote manifest read by NeedsUpdating or CheckInstallation;
        /// Program prints it.
        /// </summary>
        internal static Version LatestVersion;
        /// <summary>
        /// Static and only appended to by CheckInstallation, so its contents persist between calls.
        /// </summary>
        private static List<vFile> DownloadList = new List<vFile>();
        private static List<vFile> AllFiles(DeploymentManifest Master)
        {
            List<vFile> returns = new List<vFile>();
            Master.Files.ForEach(x => returns.Add(x));
            // Placed last so DownloadFiles writes the manifest after every file it lists.
            returns.Add(new vFile { DownloadState = DownloadStates.FORCE, DownloadDirectory = DownloadBase + "v.v", InstallDirectory = "v.v", CompleteInstallDirectory = InstallBase + "v.v" });
            return returns;
        }
        internal static void SetDownload(string dbase, string ibase, string isuperbase)
        {
            DownloadBase = dbase;
            InstallBase = ibase;
            InstallSuperBase = isuperbase;
        }
        internal static List<vFile> CheckInstallation()
        {
            // A network error propagates to the caller; an unparseable manifest returns null.
            string engineVersionString = DownloadService.DownloadLauncherVersionFile(DownloadBase + "v.v");
            DeploymentManifest Engine = ManifestDeserializer.Deserialize(engineVersionString, DownloadBase, InstallBase);
            if (Engine == null)
                return null;
            LatestVersion = Engine.SelfVersion;
            Engine.BaseInstallDirectory = InstallBase;
            // If the base or any entry's parent folder is missing, the tree is wiped and recreated
            // and every entry is returned.
            if (!DiskDirectories(Engine))
            {
                DeleteDirectory(Engine);
                CreateDirectories(Engine);
                return AllFiles(Engine);
            }
            vFile versionFile = new vFile { InstallDirectory = "v.v" };
            // Without a local manifest file the installed versions are unknown, so every entry is
            // returned.
            if (!FileStable(versionFile))
                return AllFiles(Engine);
            string diskVersionString = DownloadService.ReadLocalLauncherVersionFile(InstallBase + "v.v");
            DeploymentManifest DiskEngine = ManifestDeserializer.Deserialize(diskVersionString, DownloadBase, InstallBase);
            if (DiskEngine == null)
                return AllFiles(Engine);
            // An entry is queued if its disk state is wrong, or if the local manifest lacks its id
            // or holds an older version. For example, remote id 3 at 1.2.0 against local 1.1.9 is
            // queued.
            foreach (var vfile in Engine.Files)
            {
                if (!FileStable(vfile))
                {
                    DownloadList.Add(vfile);
                    continue;
                }
                if (UpdateNeeded(vfile, DiskEngine.getVFileByID(vfile.DependancyID)))
                {
                    DownloadList.Add(vfile);
                }
            }
            return AllFiles(new DeploymentManifest(DownloadList));
        }
        internal static bool? NeedsUpdating()
        {
            string engineVersionString = DownloadService.DownloadLauncherVersionFile(DownloadBase + "v.v");
            DeploymentManifest Engine = ManifestDeserializer.Deserialize(engineVersionString, DownloadBase, InstallBase);
            if (Engine == null)
                return null;
            LatestVersion = Engine.SelfVersion;
            Engine.BaseInstallDirectory = InstallBase;
            if (!DiskDirectories(Engine))
            {
                DeleteDirectory(Engine);
                CreateDirectories(Engine);
                return true;
            }
            vFile versionFile = new vFile { InstallDirectory = "v.v" };
            if (!FileStable(versionFile))
                return true;
            string diskVersionString = DownloadService.ReadLocalLauncherVersionFile(InstallBase + "v.v");
            DeploymentManifest DiskEngine = ManifestDeserializer.Deserialize(diskVersionString, DownloadBase, InstallBase);
            // Unlike CheckInstallation, an unreadable local manifest is reported as an error
            // (null) rather than as needing an update.
            if (DiskEngine == null)
                return null;
            foreach (var vfile in Engine.Files)
            {
                if (!FileStable(vfile))
                {
                    return true;
                }
                if (UpdateNeeded(vfile, DiskEngine.getVFileByID(vfile.DependancyID)))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// True only when the manifest parsed and all its folders exist; the files themselves are
        /// not checked.
        /// </summary>
        internal static bool DiskStable(DeploymentManifest V)
        {
            if (V == null)
                return false;
            if (!DiskDirectories(V))
                return false;
            return true;
        }
        internal static bool UpdateNeeded(vFile Newest, vFile Current)
        {
            // Current is null when the local manifest lacks the id; equal versions need no update.
            return Current == null || Newest.FileVersion > Current.FileVersion;
        }
        internal static bool DiskDirectories(DeploymentManifest V)
        {
            if (V == null)
                return false;
            if (Directory.Exists(V.BaseInstallDirectory))
            {
                foreach (var file in V.Files)
                {
                    // For example, a base ending in "/R/" plus entry "bin/a.dll" checks "/R/bin";
                    // an entry with no folder checks the base itself.
                    if (!Directory.Exists(V.BaseInstallDirectory + file.PartialInstallDirectory))
                    {
                        return false;
                    }
                }
            }
            else
                return false;
            return true;
        }
        internal static bool FileStable(vFile file)
        {
            // DELETE entries count as stable when the file is absent, all others when it is
            // present. Paths use InstallBase, not the manifest's base.
            if(file.DownloadState != DownloadStates.DELETE)
                return File.Exists(InstallBase + file.InstallDirectory);
            return !File.Exists(InstallBase + file.InstallDirectory);
        }
        internal static void DeleteDirectory(DeploymentManifest V)
        {
            // Deletes the manifest's base recursively, but only when both the static super base
            // and the install base exist.
            if (Directory.Exists(InstallSuperBase))
                if (Directory.Exists(InstallBase))
                    Directory.Delete(V.BaseInstallDirectory, true);
        }
        internal static void DeleteDirectory(string BasePath)
        {
            if (Directory.Exists(BasePath))
                Directory.Delete(BasePath, true);
        }
        internal static void CreateDirectories(DeploymentManifest V)
        {
            // Directory.CreateDirectory creates intermediate folders and leaves existing ones
            // alone.
            Directory.CreateDirectory(V.BaseInstallDirectory);
            foreach (var dir in V.Files)
            {
                if (!Directory.Exists(V.BaseInstallDirectory + dir.PartialInstallDirectory))
                    Directory.CreateDirectory(V.BaseInstallDirectory + dir.PartialInstallDirectory);
            }
        }
    }
}
