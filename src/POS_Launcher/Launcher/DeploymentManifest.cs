/*
 * Turns manifest text, fetched from the CDN or read from disk, into a DeploymentManifest. The
 * manifest holds a three-part Version, a start state and a list of vFile entries, each describing
 * a file to fetch or remove. ManifestDeserializer.Deserialize splits the text into tokens and
 * reads the two header tokens. It then consumes a fixed-size token group per entry and prefixes
 * the download and install bases it was given. vFile derives each file's parent folder from its
 * slash-separated install path, which the directory checks compare against the disk. Version
 * compares component by component, so callers can tell whether a remote entry is newer than the
 * local one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Launcher
{
    /// <summary>
    /// Result of Deserialize; Files stays null until Deserialize or the list constructor sets it.
    /// </summary>
    internal class DeploymentManifest
    {
        internal Version SelfVersion { get; set; }
        internal WaitStates StartState { get; set; }
        internal List<vFile> Files { get; set; }
        internal string BaseInstallDirectory { get; set; }
        /// <summary>
        /// Linear search that returns the first entry whose DependancyID equals id, or null when
        /// none does. Ids pair entries across the remote and local manifests, so when ids repeat,
        /// only the first entry is ever found.
        /// </summary>
        internal vFile getVFileByID(byte id)
        {
            foreach(var vfile in Files)
            {
                if (vfile.DependancyID == id)
                    return vfile;
            }
            return null;
        }
        internal DeploymentManifest() { }
        internal DeploymentManifest(List<vFile> files)
        {
            Files = files;
        }
    }
    internal class vFile
    {
        internal string InstallDirectory { get; set; }
        /// <summary>
        /// Built by plain string concatenation, so the base it was built from must end with a path
        /// separator.
        /// </summary>
        internal string CompleteInstallDirectory { get; set; }
        internal string DownloadDirectory { get; set; }
        internal DownloadStates DownloadState { get; set; }
        internal Version FileVersion { get; set; }
        /// <summary>
        /// Key that pairs this entry with its counterpart in another manifest; it is parsed with
        /// Convert.ToByte, so it ranges from 0 to 255.
        /// </summary>
        internal byte DependancyID { get; set; }
        /// <summary>
        /// Drops the last slash-separated segment: "bin/lib/a.dll" gives "bin/lib", and "a.dll"
        /// gives the empty string, so appending it to a base yields the base itself.
        /// InstallDirectory must be set, or this throws.
        /// </summary>
        internal string PartialInstallDirectory
        {
            get
            {
                List<string> folders = InstallDirectory.Split(new char[] { '/' }).ToList();
                folders.RemoveAt(folders.Count - 1);
                return String.Join("/", folders);
            }
        }
    }
    internal class ManifestDeserializer
    {
        /// <summary>
        /// Any exception during parsing is swallowed and reported as a null result, which callers
        /// treat as failure. Examples are a malformed version, an id outside 0 to 255, running out
        /// of tokens, or null text.
        /// </summary>
        internal static DeploymentManifest Deserialize(string manifestText, string baseDownloadDirectory, string baseInstallDirectory)
        {
            try
            {
                DeploymentManifest returns = new DeploymentManifest();
                returns.BaseInstallDirectory = baseInstallDirectory;
                // Braces, brackets, commas, semicolons and newlines all act as separators, so
                // layout is irrelevant and only token order matters. Trimming also strips the
                // carriage returns left by CRLF line endings.
                List<string> fileLines = manifestText.Split(new char[] { '{', '}', '[', ']', '\n', ';', ',' }).ToList();
                for (int i = 0; i < fileLines.Count; i++)
                {
                    fileLines[i] = fileLines[i].Trim();
                    if (String.IsNullOrWhiteSpace(fileLines[i]))
                    {
                        fileLines.RemoveAt(i);
                        // Step back so the element that shifted into slot i is examined too;
                        // otherwise consecutive blank tokens would survive.
                        i--;
                    }
                }
                // Token 0 is the manifest's own version. After it is removed, the start state
                // becomes token 0, and any name other than CONTINUE or HALT maps to ERROR.
                returns.SelfVersion = new Version(fileLines[0]);
                fileLines.RemoveAt(0);
                fileLines[0] = fileLines[0].Replace(";", "");
                if (fileLines[0] == WaitStates.CONTINUE.ToString())
                    returns.StartState = WaitStates.CONTINUE;
                else if (fileLines[0] == WaitStates.HALT.ToString())
                    returns.StartState = WaitStates.HALT;
                else
                    returns.StartState = WaitStates.ERROR;
                fileLines.RemoveAt(0);

                returns.Files = new List<vFile>();
                // Each pass reads from index 0 and removes the group it consumed. i is reset so
                // the condition is checked against the shrinking list rather than an advancing
                // index.
                for (int i = 0; i < fileLines.Count; i++)
                {
                    vFile vfile = new vFile();
                    // A NORMAL entry is five tokens: state, id, download path, install path,
                    // version. For example NORMAL, 3, bin/a.dll, bin/a.dll, 1.2.0 gives id 3, a
                    // DownloadDirectory of download base + "bin/a.dll", and version 1.2.0. An
                    // unrecognised state token makes the whole result null.
                    if (fileLines[0] == DownloadStates.NORMAL.ToString())
                    {
                        vfile.DownloadState = DownloadStates.NORMAL;
                        vfile.DependancyID = Convert.ToByte(fileLines[1]);
                        vfile.DownloadDirectory = baseDownloadDirectory + fileLines[2];
                        vfile.InstallDirectory = fileLines[3];
                        vfile.CompleteInstallDirectory = baseInstallDirectory + fileLines[3];
                        vfile.FileVersion = new Version(fileLines[4]);
                        fileLines.RemoveRange(0, 5);
                    }
                    else if (fileLines[0] == DownloadStates.DELETE.ToString())
                    {
                        // A DELETE entry spans four tokens: state, id, install path, and one more
                        // token that is removed without being read. It has no download path and no
                        // version.
                        vfile.DownloadState = DownloadStates.DELETE;
                        vfile.DependancyID = Convert.ToByte(fileLines[1]);
                        vfile.InstallDirectory = fileLines[2];
                        vfile.CompleteInstallDirectory = baseInstallDirectory + fileLines[2];
                        fileLines.RemoveRange(0, 4);
                    }
                    else
                        return null;
                    i = 0;
                    returns.Files.Add(vfile);
                }
                return returns;
            }
            catch { return null;}
        }
    }
    /// <summary>
    /// Three signed 16-bit parts. Because it is declared in namespace Launcher, it is used in place
    /// of System.Version throughout these files. A default instance is 0.0.0.
    /// </summary>
    internal struct Version
    {
        short MajorRevision { get; set; }
        short MinorRevision { get; set; }
        short Patch { get; set; }
        internal Version(string version)
        {
            try
            {
                string[] parts = version.Split(new char[] { '.' });
                MajorRevision = Convert.ToInt16(parts[0]);
                MinorRevision = Convert.ToInt16(parts[1]);
                Patch = Convert.ToInt16(parts[2]);
            }
            catch
            {
                MajorRevision = -100;
                MinorRevision = -100;
                Patch = -100;
            }
        }
        public override string ToString()
        {
            return MajorRevision + "." + MinorRevision + "." + Patch;
        }
        /// <summary>
        /// Compares major first, then minor, then patch, each as a number. For example, 1.10.0
        /// &gt;= 1.9.5 is true because 10 &gt; 9. Equal versions give true here and in &lt;=, and
        /// false in &gt; and &lt;.
        /// </summary>
        public static bool operator >=(Version v1, Version v2)
        {
            if (v1.MajorRevision > v2.MajorRevision) return true;
            else if (v1.MajorRevision < v2.MajorRevision) return false;
            else
            {
                if (v1.MinorRevision > v2.MinorRevision) return true;
                else if (v1.MinorRevision < v2.MinorRevision) return false;
                else
                {
                    if (v1.Patch > v2.Patch) return true;
                    else if (v1.Patch < v2.Patch) return false;
                    else return true;
                }
            }
        }
        public static bool operator <=(Version v1, Version v2)
        {
            if (v1.MajorRevision > v2.MajorRevision) return false;
            else if (v1.MajorRevision < v2.MajorRevision) return true;
            else
            {
                if (v1.MinorRevision > v2.MinorRevision) return false;
                else if (v1.MinorRevision < v2.MinorRevision) return true;
                else
                {
                    if (v1.Patch > v2.Patch) return false;
                    else if (v1.Patch < v2.Patch) return true;
                    else return true;
                }
            }
        }
        public static bool operator >(Version v1, Version v2)
        {
            if (v1.MajorRevision > v2.MajorRevision) return true;
            else if (v1.MajorRevision < v2.MajorRevision) return false;
            else
            {
                if (v1.MinorRevision > v2.MinorRevision) return true;
                else if (v1.MinorRevision < v2.MinorRevision) return false;
                else
                {
                    if (v1.Patch > v2.Patch) return true;
                    else if (v1.Patch < v2.Patch) return false;
                    else return false;
                }
            }
        }
        public static bool operator <(Version v1, Version v2)
        {
            if (v1.MajorRevision > v2.MajorRevision) return false;
            else if (v1.MajorRevision < v2.MajorRevision) return true;
            else
            {
                if (v1.MinorRevision > v2.MinorRevision) return false;
                else if (v1.MinorRevision < v2.MinorRevision) return true;
                else
                {
                    if (v1.Patch > v2.Patch) return false;
                    else if (v1.Patch < v2.Patch) return true;
                    else return false;
                }
            }
        }
    }
}
