/*
 * Runs the database exporter against the sample database, reading its settings from the host's
 * options file plus per-test name=value overrides. Each test gets a connected exporter from one
 * helper, finds the single root server folder, walks down by folder name, and checks listed items,
 * versions, properties, downloaded content, permissions and the global access list. The content
 * tests run once for each of two server version settings, and both must yield the same tree and
 * content. The last test drives one exporter from a background thread to show that pausing blocks
 * a listing until it is resumed, and that stopping ends further listings.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using Talnelio.Common.EcmDocuShareExporter;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.Interfaces;
using Talnelio.Common.ExecutionReport;
using Talnelio.Host;
using Xunit;

// The exporters keep their property sets in static fields, as a host runs one export at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Talnelio.Tests
{
    /// <summary>Runs the DB exporter on the sample database that sample/load.sh loads.</summary>
    public class DbExportTests
    {
        /// <summary>
        /// Resolved once, when the class is first used; the gateway and wizard tests also locate
        /// the host option files through this value.
        /// </summary>
        internal static readonly string Root = FindRoot();

        /// <summary>
        /// Climbs from the test assembly's folder until a directory holding the solution file turns
        /// up. Trimming a trailing separator first keeps GetDirectoryName from handing back the
        /// same directory; if no ancestor holds the file, the climb reaches a null directory and
        /// Path.Combine throws.
        /// </summary>
        private static string FindRoot()
        {
            var dir = Path.GetDirectoryName(typeof(DbExportTests).Assembly.Location);
            while (!File.Exists(Path.Combine(dir, "Talnelio.slnx")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            return dir;
        }

        /// <summary>
        /// Builds an exporter from the shared options file with the given overrides, hands it an
        /// event that starts set, and asserts the connection succeeds. Connect gets empty strings
        /// and still connects, so the options file must carry what the connection needs.
        /// </summary>
        private static EcmDocuShareDBExporter Connected(params string[] overrides)
        {
            var exporter = new EcmDocuShareDBExporter();
            exporter.CustomOptions = Program.ReadOptions(Path.Combine(Root, "host", "db-options.xml"), overrides);
            ((IEcmXmlStoreExporter)exporter).SetMRE(new ManualResetEvent(true));
            Assert.True(exporter.Connect("", "", "", true));
            return exporter;
        }

        [Theory]
        [InlineData("7.5")]
        [InlineData("6.5")]
        public void ExportsFoldersItemsVersionsAndContent(string version)
        {
            // Both version settings must produce the same folders, items and content.
            var exporter = Connected("DocushareVersion=" + version);
            var server = exporter.GetRootFolders().Single();
            var roots = exporter.GetSubFolders(server);
            // Names are sorted before comparing so the check does not depend on the order in which
            // folders are returned.
            Assert.Equal(new[] { "Bob's notes", "Projects" }, roots.Select(f => f.Name).OrderBy(n => n));
            var projects = roots.Single(f => f.Name == "Projects");
            var personal = roots.Single(f => f.Name == "Bob's notes");
            // The personal folder must hold exactly one document; it is kept for the download
            // check at the end.
            var notes = exporter.GetFolderItems(personal, null, false, -1).OfType<Document>().Single();
            var subFolders = exporter.GetSubFolders(projects);
            Assert.Equal(new[] { "Questions", "Specs", "Team calendar", "Team space" }, subFolders.Select(f => f.Name).OrderBy(n => n));
            var topic = exporter.GetFolderItems(subFolders.Single(f => f.Name == "Questions"), null, false, -1);
            // Names come back with the question mark and colon replaced by underscores, whereas
            // the gateway tests expect the original characters; no sort is applied, so the reply
            // must follow its topic in listing order.
            Assert.Equal(new[] { "Where is the kickoff_", "Re_ Where is the kickoff_" }, topic.Select(i => i.Name));
            Assert.Equal("map", topic[0].Attachments.Single().Title);

            // The calendar folder holds two events: a recurring one whose rule carries a repeat
            // count of 3 and a one-off event, each with its own end time.
            var events = exporter.GetFolderItems(subFolders.Single(f => f.Name == "Team calendar"), null, false, -1);
            Assert.Equal(2, events.Length);
            var weekly = events.Single(e => e.Name == "Weekly review");
            Assert.Equal(new DateTime(2024, 1, 22, 10, 0, 0), weekly.GetPropertyValue("EndAt"));
            Assert.Contains("<repeatInstances>3</repeatInstances>", weekly.GetPropertyValue("Recurrence Pattern").ToString());
            Assert.Equal(new DateTime(2025, 3, 1, 10, 0, 0), events.Single(e => e.Name == "Founding day").GetPropertyValue("EndAt"));

            var items = exporter.GetFolderItems(projects, null, false, -1);
            // Each stored version appears as its own document with the same name; ordering by
            // Version puts version 1 first, and the custom property is checked on the later
            // version.
            var versions = items.OfType<Document>().Where(d => d.Name == "plan.txt").OrderBy(d => d.Version).ToList();
            Assert.Equal(new[] { "1", "2" }, versions.Select(v => v.Version));
            Assert.Equal("Engineering", versions[1].GetPropertyValue("department"));
            Assert.Contains(items, i => i.Name == "Homepage");
            // The mail message is matched by its Href rather than its name, and it must come back
            // as a Document.
            Assert.Contains(items, i => i.Href == "MailMessage-1" && i is Document);

            // A new directory under the temp path for each run keeps downloads from meeting files
            // left by earlier runs.
            var output = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(output);
            string error;
            // Downloading the first version must give that version's text rather than the latest,
            // trailing blank line included.
            Assert.True(exporter.DownloadItem(projects, versions[0], output, "plan.txt", out error));
            Assert.Equal("Plan, first draft.\n\n", File.ReadAllText(Path.Combine(output, "plan.txt")));
            Assert.True(exporter.DownloadItem(personal, notes, output, "notes.txt", out error));
            Assert.Equal("Ask about the map.\n", File.ReadAllText(Path.Combine(output, "notes.txt")));
        }

        [Theory]
        [InlineData("7.5")]
        [InlineData("6.5")]
        public void ExportsDocumentAndWeblogEntryComments(string version)
        {
            var exporter = Connected("DocushareVersion=" + version);
            var projects = exporter.GetSubFolders(exporter.GetRootFolders().Single()).Single(f => f.Name == "Projects");
            var plan = exporter.GetFolderItems(projects, null, false, -1).First(i => i.Name == "plan.txt");
            // A document's comments come back flattened into one HTML string: the title as a
            // heading, then the body and a posted-by line each closed by a break tag, and a rule
            // after each comment.
            Assert.Equal("<H3>Looks good</H3>Reviewed</br>Ship it.</br>Posted By: Bob Brown Date: 02/04/2024 00:00:00</br><hr>", plan.GetPropertyValue("Comments"));

            var space = exporter.GetSubFolders(exporter.GetSubFolders(projects).Single(f => f.Name == "Team space"));
            // The result is discarded; the entries folder is listed before its comments folder,
            // here and in the gateway weblog test alike.
            exporter.GetFolderItems(space.Single(f => f.Name == "News"), null, false, -1);
            var comment = exporter.GetFolderItems(space.Single(f => f.Name == "News Comments"), null, false, -1).Single();
            Assert.Equal("Congratulations", comment.Name);
            Assert.Equal("Good luck to the team.", comment.GetPropertyValue("Body"));
        }

        /// <summary>
        /// Each option decides what the Specs folder shows for the document that also sits in
        /// Projects: a second copy under its own name, nothing at all, or a link page with an aspx
        /// name.
        /// </summary>
        [Theory]
        [InlineData("Duplicate", "requirements.txt")]
        [InlineData("OnlyOriginal", null)]
        [InlineData("DuplicateAsLink", "Requirements.aspx")]
        public void ItemInASecondLocationFollowsTheDuplicateOption(string option, string expected)
        {
            var exporter = Connected("DuplicateItemsInLocations=" + option);
            var projects = exporter.GetSubFolders(exporter.GetRootFolders().Single()).Single(f => f.Name == "Projects");
            // The original location is checked under every option, so only the second location
            // varies between cases.
            Assert.Contains(exporter.GetFolderItems(projects, null, false, -1), i => i.Name == "requirements.txt");
            var specs = exporter.GetSubFolders(projects).Single(f => f.Name == "Specs");
            Assert.Equal(expected, exporter.GetFolderItems(specs, null, false, -1).SingleOrDefault()?.Name);
        }

        [Fact]
        public void WithoutExpiredItemsADocumentWithNoExpirationDateIsKept()
        {
            // Going by the test name, plan.txt has no expiration date; with expired items switched
            // off it must still be listed.
            var exporter = Connected("ExportExpireItems=false");
            var projects = exporter.GetSubFolders(exporter.GetRootFolders().Single()).Single(f => f.Name == "Projects");
            Assert.Contains(exporter.GetFolderItems(projects, null, false, -1), i => i.Name == "plan.txt");
        }

        [Fact]
        public void ExportsFolderPermissionsAndTheGlobalAcl()
        {
            var exporter = Connected();
            var projects = exporter.GetSubFolders(exporter.GetRootFolders().Single()).Single(f => f.Name == "Projects");
            // The Projects folder is expected to carry exactly two access entries.
            var acl = exporter.GetFolderACL(projects);
            Assert.Equal(2, acl.Entries.Count());

            // The global list is written to a file and loaded as XML, so the export must be
            // well-formed; a user name and a group name from the sample data must both appear in
            // it.
            var file = Path.GetTempFileName();
            exporter.ExportGlobalAcl(file);
            var xml = new XmlDocument();
            xml.Load(file);
            Assert.Contains("alice", xml.OuterXml);
            Assert.Contains("Editors", xml.OuterXml);
        }

        [Fact]
        public void UnreachableServerGivesTheConnectionMessage()
        {
            // Port 1 points the connection where no database answers; there is no SetMRE or
            // Connect call here because TestConnection makes its own attempt, and afterwards the
            // exporter must still report itself disconnected.
            var exporter = new EcmDocuShareDBExporter();
            exporter.CustomOptions = Program.ReadOptions(Path.Combine(Root, "host", "db-options.xml"), "Port=1");
            string error;
            Assert.False(exporter.TestConnection(out error));
            // StartsWith leaves room for details of the underlying failure after the fixed
            // message.
            Assert.StartsWith("DB connection failed. Please verify DB connection parameters.", error);
            Assert.False(exporter.IsConnected);
        }

        [Fact]
        public void PauseBlocksTheWalkUntilResumeAndStopEndsIt()
        {
            var exporter = Connected();
            var projects = exporter.GetSubFolders(exporter.GetRootFolders().Single()).Single(f => f.Name == "Projects");
            // Pausing before the walk starts makes the background listing block: a 500 ms join
            // that times out shows it is waiting, and after Resume it must finish within 10
            // seconds with items in hand.
            exporter.Pause();
            Item[] items = null;
            var walker = new Thread(() => items = exporter.GetFolderItems(projects, null, false, -1));
            walker.Start();
            Assert.False(walker.Join(500));
            exporter.Resume();
            Assert.True(walker.Join(10000));
            Assert.NotEmpty(items);

            // After Stop, listing returns null instead of throwing, and the report that Stop
            // returns holds exactly one information entry.
            var report = exporter.Stop();
            Assert.Null(exporter.GetFolderItems(projects, null, false, -1));
            Assert.Equal(1, report.Count(ExecutionReportEntryType.Information));
        }
    }
}
