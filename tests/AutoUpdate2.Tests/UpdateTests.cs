/*
 * Runs AutoUpdateHelper.StartCheck end to end against update XML from the harness, then inspects
 * the boxes shown, the paths requested, the version file, the package's marker file and whether
 * the check ended the loop itself.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace AutoUpdate2.Tests
{
    public class UpdateTests : Harness
    {
        /// <summary>A version file as an update writes it: the Base64 of the XML text's UTF-16 bytes.</summary>
        private static string VersionFile(string xml) => Convert.ToBase64String(Encoding.Unicode.GetBytes(xml));

        [Fact]
        public void Update_AsksDownloadsStartsPackageRecordsVersionAndCloses()
        {
            // The checksum is the package's real MD5, so the download passes the stub's check and
            // is started.
            var xml = Xml("99.0", ServePackage(out var ran), $"<Checksum>{PackageMd5}</Checksum>");
            var options = new AutoUpdateOptions("Title", Serve("/update.xml", xml));
            var exits = 0;
            options.ApplicationExitEvent += () => exits++;

            Check(() => AutoUpdateHelper.StartCheck(options));

            var box = Assert.Single(Boxes);
            Assert.Equal("Title", box.Caption);
            // Default options and no Mandatory element give a box with only OK.
            Assert.Equal(MessageBoxButtons.OK, box.Buttons);
            Assert.True(Appears(ran));
            // After the update the served XML itself is recorded as the version file.
            Assert.Equal(VersionFile(xml), File.ReadAllText("version", Encoding.Unicode));
            Assert.True(exits > 0);
            Assert.True(ExitedByItself);
        }

        [Fact]
        public void NoUpdate_WhenServedVersionIsNotNewer()
        {
            // 0.1 is not newer, so only the XML is fetched and no box appears.
            var url = Serve("/update.xml", Xml("0.1", ServePackage(out _)));

            Check(() => AutoUpdateHelper.StartCheck(new AutoUpdateOptions("Title", url)));

            Assert.Empty(Boxes);
            Assert.Equal(new[] { "/update.xml" }, Requests);
            Assert.False(ExitedByItself);
        }

        [Fact]
        public void InstalledVersion_ComesFromVersionFileBeforeEncryptedVersionXml()
        {
            var url = Serve("/update.xml", Xml("99.0"));
            var options = new AutoUpdateOptions("Title", url) { IsMandatory = false };
            // The DES-sealed version.xml says 100.0, above the served 99.0, so the first check
            // offers nothing.
            File.WriteAllText("version.xml", Encrypt.DesEncrypt("<VersionInfo><Version>100.0</Version></VersionInfo>"));

            Check(() => AutoUpdateHelper.StartCheck(options), accept: false);
            Assert.Empty(Boxes);

            File.WriteAllText("version", VersionFile(Xml("98.0")), Encoding.Unicode);
            Check(() => AutoUpdateHelper.StartCheck(options), accept: false);
            // The version file's 98.0 now wins over version.xml's 100.0, so 99.0 is offered and
            // the box names 98.0 as installed.
            Assert.Contains("98.0", Assert.Single(Boxes).Text);
        }

        [Fact]
        public void UseAssemblyVersion_ComparesWithNamedAssemblyAndRecordsNoVersion()
        {
            var url = Serve("/update.xml", Xml("1.0.0.1", ServePackage(out var ran)));
            File.WriteAllText("version", VersionFile(Xml("100.0")), Encoding.Unicode);
            var options = new AutoUpdateOptions("Title", url)
            {
                UseAssemblyVersion = true,
                AssemblyVersionName = typeof(Encrypt).Assembly.Location, // version 1.0.0.0
            };

            Check(() => AutoUpdateHelper.StartCheck(options));

            Assert.Single(Boxes);
            Assert.True(Appears(ran));
            Assert.True(ExitedByItself);
            Assert.Equal(VersionFile(Xml("100.0")), File.ReadAllText("version", Encoding.Unicode));
        }

        [Fact]
        public void Env_SuffixesUrlAndVersionFileAndTurnsOffAssemblyVersion()
        {
            File.WriteAllText("env", "sit\n");
            File.WriteAllText("sit.version", VersionFile(Xml("100.0")), Encoding.Unicode);
            File.WriteAllText("version", VersionFile(Xml("1.0")), Encoding.Unicode);
            Serve("/app_sit/update.xml", Xml("99.0"));
            var options = new AutoUpdateOptions("Title", Root + "/app/update.xml")
            {
                IsMandatory = false,
                UseAssemblyVersion = true,
                AssemblyVersionName = typeof(Encrypt).Assembly.Location,
            };

            Check(() => AutoUpdateHelper.StartCheck(options), accept: false);

            // The folder app became app_sit: /app/update.xml was never asked for.
            Assert.Equal(new[] { "/app_sit/update.xml" }, Requests);
            Assert.Empty(Boxes);
        }

        [Fact]
        public void Mandatory_FromXmlOverridesOptionsAndNoDownloadsNothing()
        {
            var url = Serve("/update.xml", Xml("99.0", ServePackage(out _), "<Mandatory>false</Mandatory>"));

            // The XML's false beats IsMandatory = true, giving a YesNo box; declining means the
            // package is never requested.
            Check(() => AutoUpdateHelper.StartCheck(new AutoUpdateOptions("Title", url) { IsMandatory = true }), accept: false);

            Assert.Equal(MessageBoxButtons.YesNo, Assert.Single(Boxes).Buttons);
            Assert.Equal(new[] { "/update.xml" }, Requests);
        }

#pragma warning disable CS0618 // the old entry point is the one under test
        [Fact]
        public void OldStartCheck_RejectsEmptyUrlAndAddsTimeToQuery()
        {
            Assert.Throws<ArgumentException>(() => AutoUpdateHelper.StartCheck("Title", ""));
            var url = Serve("/update.xml", Xml("0.1"));

            Check(() => AutoUpdateHelper.StartCheck("Title", url, false, true));
            Check(() => AutoUpdateHelper.StartCheck("Title", url + "?a=1", false, true));

            // Each check appended t and digits to the query, with ? when there was none and &
            // after a=1.
            Assert.Matches(@"^/update\.xml\?t=\d+$", Requests[0]);
            Assert.Matches(@"^/update\.xml\?a=1&t=\d+$", Requests[1]);
        }
#pragma warning restore CS0618

        [Fact]
        public void MalformedXml_ShowsErrorAndOffersNoUpdate()
        {
            var url = Serve("/update.xml", "<UpdateInfo><Version>99.0</Version>");

            Check(() => AutoUpdateHelper.StartCheck(new AutoUpdateOptions("Title", url)));

            Assert.NotEmpty(Boxes);
            Assert.All(Boxes, box => Assert.StartsWith("获取更新文件异常,", box.Text));
        }

        [Fact]
        public void FailedDownload_WarnsAndStartsNothing()
        {
            // /missing.exe is not in Files, so the download gets a 404 and the stub never
            // installs.
            var url = Serve("/update.xml", Xml("99.0", Root + "/missing.exe"));

            Check(() => AutoUpdateHelper.StartCheck(new AutoUpdateOptions("Title", url)));

            // The update box, then a warning box whose caption is a fixed message; the harness
            // then closes the loop.
            Assert.Equal(new[] { "Title", "网络繁忙,请稍后重试" }, Boxes.Select(box => box.Caption));
            Assert.False(ExitedByItself);
        }

        [Fact]
        public void ChecksumMismatch_StartsNothing()
        {
            // Checksum 00 never equals the package's digest, so Install shows its mismatch box and
            // returns before starting the file: two boxes, no marker, no exit.
            var url = Serve("/update.xml", Xml("99.0", ServePackage(out var ran), "<Checksum>00</Checksum>"));

            Check(() => AutoUpdateHelper.StartCheck(new AutoUpdateOptions("Title", url)));

            Assert.Equal(2, Boxes.Count);
            Assert.False(ExitedByItself);
            Assert.False(File.Exists(ran));
        }
    }
}
