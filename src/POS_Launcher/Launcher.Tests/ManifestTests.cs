/*
 * Checks how ManifestDeserializer parses the text manifest into a DeploymentManifest and how
 * Version orders its values. The manifest is a version, a start-state word and a braced list of
 * semicolon-ended entries. A NORMAL entry gives kind, ID, CDN path, install path and version, and
 * a DELETE entry leaves out the CDN path. The tests trace how the CDN base and the install root
 * are joined onto each entry's paths.
 */
using Xunit;

namespace Launcher.Tests
{
    public class ManifestTests
    {
        [Fact]
        public void DeserializeReadsVersionStartStateAndFiles()
        {
            DeploymentManifest m = ManifestDeserializer.Deserialize("1.2.3;\nCONTINUE;\n{\n NORMAL, 1, app.exe, app.exe, 1.0.0;\n NORMAL, 2, d/img/logo.png, data/img/logo.png, 2.5.1;\n DELETE, 3, old.txt, 1.0.0;\n}", "http://cdn/", "/pos/R/");
            Assert.Equal("1.2.3", m.SelfVersion.ToString());
            Assert.Equal(WaitStates.CONTINUE, m.StartState);
            Assert.Equal(3, m.Files.Count);
            vFile logo = m.getVFileByID(2);
            Assert.Equal(DownloadStates.NORMAL, logo.DownloadState);
            Assert.Equal("http://cdn/d/img/logo.png", logo.DownloadDirectory);
            Assert.Equal("/pos/R/data/img/logo.png", logo.CompleteInstallDirectory);
            Assert.Equal("data/img", logo.PartialInstallDirectory);
            Assert.Equal("2.5.1", logo.FileVersion.ToString());
            Assert.Equal("", m.getVFileByID(1).PartialInstallDirectory);
            Assert.Equal(DownloadStates.DELETE, m.getVFileByID(3).DownloadState);
            Assert.Equal("/pos/R/old.txt", m.getVFileByID(3).CompleteInstallDirectory);
        }

        [Theory]
        [InlineData("CONTINUE", "CONTINUE")]
        [InlineData("HALT", "HALT")]
        [InlineData("WAIT", "ERROR")]
        public void DeserializeReadsStartState(string word, string state)
        {
            Assert.Equal(state, ManifestDeserializer.Deserialize("1.0.0;" + word + ";{NORMAL, 1, app.exe, app.exe, 1.0.0;}", "", "").StartState.ToString());
        }

        [Fact]
        public void DeserializeSkipsEveryEmptyTokenAtTheStart()
        {
            // The leading brace and the CRLF breaks yield empty or stray tokens that are skipped
            // before the version is read.
            DeploymentManifest m = ManifestDeserializer.Deserialize("{\r\n1.2.3;\r\nHALT;\r\nNORMAL, 1, app.exe, app.exe, 1.0.0;\r\n}", "", "");
            Assert.Equal("1.2.3", m.SelfVersion.ToString());
            Assert.Equal(WaitStates.HALT, m.StartState);
            Assert.Single(m.Files);
        }

        [Fact]
        public void DeserializeGivesNullForAnEntryOfUnknownKind()
        {
            // A single unknown kind, here FORCE, nulls the whole manifest rather than dropping
            // that one entry.
            Assert.Null(ManifestDeserializer.Deserialize("1.0.0;CONTINUE;{NORMAL, 1, app.exe, app.exe, 1.0.0; FORCE, 2, a.txt, a.txt, 1.0.0;}", "", ""));
        }

        [Theory]
        [InlineData("2.0.0", "1.9.9")]
        [InlineData("1.3.0", "1.2.9")]
        [InlineData("1.2.4", "1.2.3")]
        public void VersionComparesMajorThenMinorThenPatch(string newer, string older)
        {
            // In each pair, the older version has larger lower parts, as in 1.9.9 against 2.0.0,
            // so a higher part must outrank them.
            Version n = new Version(newer), o = new Version(older);
            Assert.True(n > o && n >= o && o < n && o <= n);
            Assert.False(o > n || o >= n || n < o || n <= o);
        }

        [Fact]
        public void EqualVersionsAreNeitherNewerNorOlder()
        {
            // Two separate instances with the same text must compare as equal by value under all
            // four operators.
            Version a = new Version("1.2.3"), b = new Version("1.2.3");
            Assert.True(a >= b && a <= b);
            Assert.False(a > b || a < b);
        }
    }
}
