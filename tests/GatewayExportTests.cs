/*
 * Runs the web-gateway exporter against a local test server, with settings from the host's gateway
 * options file plus per-test overrides. Each test silences message boxes, builds an exporter with
 * an event that starts set, connects, and walks from the single root server folder by name. The
 * checks cover the sample tree the database tests see, plus what is specific here: mail saved as a
 * message file, weblog comments and routing read from server pages, wiki pages saved as aspx
 * files, logon failure reasons, domain lookup and URL repair. Unlike the database helper, this
 * helper does not connect, so a test can inspect a refused Connect.
 */
using System.IO;
using System.Linq;
using System.Threading;
using Talnelio.Common.EcmDocuShareExporter;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.Interfaces;
using Talnelio.Host;
using Xunit;

namespace Talnelio.Tests
{
    /// <summary>Runs the gateway exporter on the sample repository of the gateway stand-in.</summary>
    public class GatewayExportTests
    {
        /// <summary>
        /// Silent is set before anything else so that a message box raised during connect or
        /// download cannot block the run; it is set on the shared Instance, so it stays set for the
        /// tests that follow.
        /// </summary>
        private static EcmDocuShareExporter Exporter(params string[] overrides)
        {
            Talnelio.Common.EcmExporter.MessageBoxes.MessageBoxManager.Instance.Silent = true;
            var exporter = new EcmDocuShareExporter();
            exporter.CustomOptions = Program.ReadOptions(Path.Combine(DbExportTests.Root, "host", "gateway-options.xml"), overrides);
            ((IEcmXmlStoreExporter)exporter).SetMRE(new ManualResetEvent(true));
            return exporter;
        }

        [Fact]
        public void ExportsFoldersVersionsCustomPropertiesContentAndPermissions()
        {
            var exporter = Exporter();
            Assert.True(exporter.Connect("", "", "", true));
            var server = exporter.GetRootFolders().Single();
            // The gateway shows a single folder under the server, whereas the database tests also
            // see a personal folder there.
            var projects = exporter.GetSubFolders(server).Single();
            var subFolders = exporter.GetSubFolders(projects);
            Assert.Equal(new[] { "Questions", "Specs", "Team calendar", "Team space" }, subFolders.Select(f => f.Name).OrderBy(n => n));
            var handbook = exporter.GetSubFolders(subFolders.Single(f => f.Name == "Team space")).Single(f => f.Name == "Handbook");
            // Without the aspx option the wiki page carries two attachments with the same title;
            // the aspx test below finds that title listed once.
            Assert.Equal(new[] { "checklist", "checklist" }, exporter.GetFolderItems(handbook, null, false, -1).Single().Attachments.Select(a => a.Title));
            var topic = exporter.GetFolderItems(subFolders.Single(f => f.Name == "Questions"), null, false, -1);
            // Here the names keep their question mark and colon, unlike the names the database
            // exporter returns.
            Assert.Equal(new[] { "Where is the kickoff?", "Re: Where is the kickoff?" }, topic.Select(i => i.Name));
            Assert.Equal("map", topic[0].Attachments.Single().Title);
            var weekly = exporter.GetFolderItems(subFolders.Single(f => f.Name == "Team calendar"), null, false, -1).Single();
            Assert.Equal(new System.DateTime(2024, 1, 22, 10, 0, 0), weekly.GetPropertyValue("EndAt"));
            Assert.Contains("<repeatInstances>3</repeatInstances>", weekly.GetPropertyValue("Recurrence Pattern").ToString());

            var items = exporter.GetFolderItems(projects, null, false, -1);
            var versions = items.OfType<Document>().Where(d => d.Name == "Plan.txt").OrderBy(d => d.Version).ToList();
            Assert.Equal(new[] { "1", "2" }, versions.Select(v => v.Version));
            Assert.Equal("Engineering", versions[1].GetPropertyValue("department"));
            // Exactly one of the two versions must carry comments: Single throws if both or
            // neither do.
            Assert.Contains("Ship it.", versions.Select(v => v.GetPropertyValue("Comments")?.ToString()).Single(c => c != null));
            Assert.Contains(items, i => i.Name == "Homepage");

            var output = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(output);
            string error;
            Assert.True(exporter.DownloadItem(projects, versions[0], output, "plan.txt", out error));
            Assert.Equal("Plan, first draft.\n\n", File.ReadAllText(Path.Combine(output, "plan.txt")));
            // Homepage is saved under an aspx name, and its link is written inside an mso:URL
            // element with the ampersand XML-escaped.
            Assert.True(exporter.DownloadItem(projects, items.Single(i => i.Name == "Homepage"), output, "Homepage.aspx", out error));
            Assert.Contains(">http://localhost/R&amp;D/</mso:URL>", File.ReadAllText(Path.Combine(output, "Homepage.aspx")));

            // Entries are keyed by entity title, so ToDictionary would throw if two entries shared
            // a title; the masks compared are 7 for the group and 1 for the user.
            var acl = exporter.GetFolderACL(projects).Entries.ToDictionary(e => e.Entity.Title, e => e.PermissionMask);
            Assert.Equal(7UL, acl["Editors"]);
            Assert.Equal(1UL, acl["Bob Brown"]);
            // Looks a folder up by its id and path within a list holding only the server folder;
            // the result must resolve back to Projects.
            Assert.Equal("Projects", exporter.GetFolderById("Collection-1", "Server/Projects", new[] { server }.ToList()).Name);
        }

        [Fact]
        public void MailIsSavedAsMessageFileWithItsRecipientsAndAttachments()
        {
            var exporter = Exporter();
            Assert.True(exporter.Connect("", "", "", true));
            var projects = exporter.GetSubFolders(exporter.GetRootFolders().Single()).Single();
            // The mail item is picked by its Href and must carry exactly one attachment.
            var mail = exporter.GetFolderItems(projects, null, false, -1).Single(i => i.Href == "MailMessage-1");
            Assert.Equal("agenda.txt", mail.Attachments.Single().Title);

            var output = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(output);
            string error;
            // The message file is plain text that starts with the recipient header and embeds each
            // attachment after a marker line, so reading it as text is enough to check both.
            Assert.True(exporter.DownloadItem(projects, mail, output, "kickoff.msg", out error));
            var message = File.ReadAllText(Path.Combine(output, "kickoff.msg"));
            Assert.StartsWith("To: bob@example.org", message);
            Assert.Contains("--attachment: agenda.txt", message);
            exporter.Close();
        }

        [Fact]
        public void WeblogCommentsAndRoutingAreReadFromTheServersPages()
        {
            // Routing and weblog comments are switched on through overrides for this test only.
            var exporter = Exporter("ExportRoutingInformation=true", "ExportWeblogComments=true");
            Assert.True(exporter.Connect("", "", "", true));
            var projects = exporter.GetSubFolders(exporter.GetRootFolders().Single()).Single();
            var subFolders = exporter.GetSubFolders(projects);
            var space = exporter.GetSubFolders(subFolders.Single(f => f.Name == "Team space"));
            exporter.GetFolderItems(space.Single(f => f.Name == "News"), null, false, -1);
            var comment = exporter.GetFolderItems(space.Single(f => f.Name == "News Comments"), null, false, -1).Single();
            Assert.Equal("Congratulations", comment.Name);
            // The body keeps a non-ASCII letter, so the page text must come back with that
            // character intact, and the owner is read from the page as well.
            Assert.Equal("Good luck to the team, Zoë.", comment.GetPropertyValue("Body"));
            Assert.Equal("Bob Brown", comment.GetPropertyValue("Owner"));

            var requirements = exporter.GetFolderItems(subFolders.Single(f => f.Name == "Specs"), null, false, -1).Single();
            // Routing is rendered as an HTML table with one row per step, holding name, state and
            // date cells.
            Assert.Contains("<tr><td >Bob Brown</td><td >Approved</td><td >2024-01-07</td></tr>", requirements.GetPropertyValue("Routing Information").ToString());
        }

        [Fact]
        public void WikiPageAsAspxListsASameTitledAttachmentOnceAndFailsWhereItCantBeWritten()
        {
            // With wiki pages saved as aspx, the page's attachments move into a child folder of
            // the page's folder, where the shared title appears only once.
            var exporter = Exporter("ExportWikiPageAsAspx=true");
            Assert.True(exporter.Connect("", "", "", true));
            var projects = exporter.GetSubFolders(exporter.GetRootFolders().Single()).Single();
            var handbook = exporter.GetSubFolders(exporter.GetSubFolders(projects).Single(f => f.Name == "Team space")).Single(f => f.Name == "Handbook");
            var page = exporter.GetFolderItems(handbook, null, false, -1).Single();
            var attachments = exporter.GetSubFolders(handbook).Single();
            Assert.Equal(new[] { "checklist-v2.txt" }, exporter.GetFolderItems(attachments, null, false, -1).Select(i => i.Name));

            // The path is never created, so every write must fail; all three download calls must
            // return false rather than throw.
            var missing = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string error;
            Assert.False(exporter.DownloadItem(handbook, page, missing, page.Name, out error));
            Assert.False(exporter.DownloadItem(page.Href, missing, page.Name));
            Assert.False(exporter.DownloadAttachment(page.Href, "Document-6", missing, "checklist-v2.txt"));
        }

        [Fact]
        public void WithoutVersionsEachDocumentIsExportedOnceWithItsContent()
        {
            // With versions switched off each document appears once; the plan document is picked
            // by its Document- Href prefix because other items share the Projects folder.
            var exporter = Exporter("ExportVersions=false");
            Assert.True(exporter.Connect("", "", "", true));
            var projects = exporter.GetSubFolders(exporter.GetRootFolders().Single()).Single();
            var specs = exporter.GetSubFolders(projects).Single(f => f.Name == "Specs");
            var plan = exporter.GetFolderItems(projects, null, false, -1).OfType<Document>().Single(d => d.Href.StartsWith("Document-"));
            var requirements = exporter.GetFolderItems(specs, null, false, -1).OfType<Document>().Single();
            Assert.Equal(new[] { "Plan.txt", "Requirements.txt" }, new[] { plan.Name, requirements.Name });

            var output = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(output);
            string error;
            Assert.True(exporter.DownloadItem(projects, plan, output, plan.Name, out error));
            // The single exported copy must hold the later version's content, not the first draft.
            Assert.Equal("Plan, second version.\n", File.ReadAllText(Path.Combine(output, plan.Name)));
        }

        /// <summary>
        /// Each case breaks one part of the logon: a wrong password, or a server address that
        /// cannot be resolved.
        /// </summary>
        [Theory]
        [InlineData("Password=wrong", "Login failed. Please check the username and password. Verify that proper domain is selected.")]
        [InlineData("ServerAddress=http://nowhere.invalid/docushare/", "Login failed. Please check the Server Address.")]
        public void RefusedLogonGivesTheReasonThroughTestConnection(string option, string reason)
        {
            var exporter = Exporter(option);
            // A refused Connect only returns false; the reason is read afterwards from
            // TestConnection, and EndsWith leaves room for a prefix before it.
            Assert.False(exporter.Connect("", "", "", true));
            string error;
            Assert.False(exporter.TestConnection(out error));
            Assert.EndsWith(reason, error);
        }
    
        [Fact]
        public void DomainLookupListsTheServersDomainsOrSaysTheServerWasNotFound()
        {
            string error = null;
            // Problems come back through the ref string: it stays null when the lookup succeeds,
            // while for a server that cannot be reached the method returns an empty list and fills
            // in the message.
            Assert.Equal(new[] { "DocuShare", "Sales" }, DocuShareUtils.GetDocuShareDomainNames("http://localhost:8080/docushare", ref error));
            Assert.Null(error);
            Assert.Empty(DocuShareUtils.GetDocuShareDomainNames("http://nowhere.invalid/docushare/", ref error));
            Assert.Contains("could not connect to the server at the given URL and port", error);
        }

        [Fact]
        public void UrlForVersion2KeepsItsPortAndQuery()
        {
            // The repair collapses the doubled path segment and leaves the port and the version
            // query as they were.
            Assert.Equal("http://localhost:8080/docushare/dsweb/Get/Document-1?version=2",
                DocuShareUtils.FixURLForDocushare2("http://localhost:8080/docushare/dsweb/dsweb/Get/Document-1?version=2"));
        }
    }
}
