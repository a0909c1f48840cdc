/*
 * The example host: does the export host's part for both exporters. It parses an options file,
 * connects, walks folders and items, downloads them, exports security, resolves a folder by id,
 * pauses and resumes the running walk and writes what came back, with the execution and analysis
 * reports, to an output folder. "wizard" shows the options panel in a Form instead.
 *
 *   Host.exe db|gateway <options.xml> <output folder> [Option=value ...]
 *   Host.exe wizard db|gateway <options.xml>|- [seconds before the form closes itself [Option=value ...]]
 * "-" shows the options the panel saved when it was last valid.
 * An Option=value argument overrides that attribute of the options file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Talnelio.Common;
using Talnelio.Common.EcmDocuShareExporter;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.Interfaces;
using Talnelio.Common.ExecutionReport;

namespace Talnelio.Host
{
    public static class Program
    {
        /// <summary>
        /// The wizard path runs a Windows Forms message loop, which needs the single-threaded
        /// apartment this attribute gives the main thread.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            // The wizard form is tested before the usage check because it also needs at least
            // three arguments: "wizard", the exporter kind, and the options path or "-". Its
            // Option=value overrides start at the fifth argument, after the seconds. For example,
            // "wizard db opts.xml 10 Silent=1" closes after 10 seconds and overrides Silent.
            if (args.Length >= 3 && args[0] == "wizard")
            {
                Talnelio.Common.EcmExporter.MessageBoxes.MessageBoxManager.Instance.Silent = true;
                DSServerMap.ClientInstallation.Register();
                // With exactly three arguments the seconds are 0, so the form stays open until the
                // user closes it. A seconds argument that is not an integer makes int.Parse throw.
                return ShowWizard(CreateExporter(args[1]), args[2] == "-" ? null : ReadOptions(args[2], args.Skip(4).ToArray()), args.Length > 3 ? int.Parse(args[3]) : 0);
            }
            // Exit codes: 2 means wrong usage, 1 means Init or Connect failed, and 0 means the
            // export ran to its end.
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: Host.exe db|gateway <options.xml> <output folder> [Option=value ...] | wizard db|gateway <options.xml> [seconds]");
                return 2;
            }
            var exporter = CreateExporter(args[0]);
            // Here the overrides start at the fourth argument, after the output folder. Run casts
            // CustomOptions back to CustomOptions, so it has to be set before Run.
            exporter.CustomOptions = ReadOptions(args[1], args.Skip(3).ToArray());
            Talnelio.Common.EcmExporter.MessageBoxes.MessageBoxManager.Instance.Silent = true;
            return new Export(exporter, args[2]).Run() ? 0 : 1;
        }

        /// <summary>
        /// Only the exact text "db" selects the database exporter; any other kind, including a
        /// mistyped one, gives the gateway exporter.
        /// </summary>
        public static IEcmXmlStoreExporter CreateExporter(string kind) =>
            kind == "db" ? (IEcmXmlStoreExporter)new EcmDocuShareDBExporter() : new EcmDocuShareExporter();

        /// <summary>Options files hold one CustomOptions element, read by the exporter's own parser.</summary>
        public static CustomOptions ReadOptions(string path, params string[] overrides)
        {
            var document = new XmlDocument();
            document.Load(path);
            // Each override is split at its first '=' only, so a value may itself contain '='.
            // Overrides are written as attributes of the root element before parsing, so they
            // replace the file's values and go through the same parser. An argument without '='
            // has no pair[1] and throws.
            foreach (var pair in overrides.Select(o => o.Split(new[] { '=' }, 2)))
                document.DocumentElement.SetAttribute(pair[0], pair[1]);
            var options = (CustomOptions)new CustomOptionsParser().GetCustomOptions(document.DocumentElement);
            // A relative or missing repository path is resolved against the options file's folder,
            // not the current directory. With C:\run\opts.xml, "repo" becomes C:\run\repo and a
            // missing path becomes C:\run itself, since combining with "" returns the folder.
            if (!Path.IsPathRooted(options.DocumentsRepoPath ?? ""))
                options.DocumentsRepoPath = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), options.DocumentsRepoPath ?? "");
            return options;
        }

        private static int ShowWizard(IEcmXmlStoreExporter exporter, CustomOptions options, int seconds)
        {
            // Only the first panel the exporter returns is shown.
            var panel = exporter.GetCustomOptionsPanels(options)[0];
            // Without an options file the panel shows the options it saved last.
            if (options != null)
                panel.SetExportParams(options);
            panel.Start();
            using (var form = new Form { Text = exporter.Name + " options", Width = 900, Height = 700 })
            {
                panel.Dock = DockStyle.Fill;
                form.Controls.Add(panel);
                // When seconds is 0 or negative no timer is made, and Application.Run returns only
                // when the user closes the form.
                if (seconds > 0)
                {
                    // Interval is in milliseconds, hence the factor of 1000. Tick runs on the UI
                    // thread, and closing the form ends Application.Run.
                    var timer = new System.Windows.Forms.Timer { Interval = seconds * 1000 };
                    timer.Tick += (s, e) => form.Close();
                    timer.Start();
                }
                Application.Run(form);
            }
            // A throwing IsValid is reported instead of ending the program, so the panel's
            // parameters are still printed and the exit code stays 0.
            try { Console.WriteLine("valid: " + panel.IsValid()); }
            catch (Exception e) { Console.WriteLine("validation failed: " + e.Message); }
            Console.WriteLine(Utils.SerializeToXml(panel.GetExportParams()));
            return 0;
        }
    }

    /// <summary>One export run: walks the tree on a worker thread while the caller pauses and resumes it.</summary>
    public class Export
    {
        private readonly IEcmXmlStoreExporter _exporter;
        private readonly string _output;
        /// <summary>
        /// tree.txt is written only by the walker thread until Run joins it and closes the writer.
        /// </summary>
        private readonly StreamWriter _tree;
        /// <summary>
        /// The folders are kept in walk order (depth-first, each folder before its children), so
        /// the first entry is the first root.
        /// </summary>
        private readonly List<Folder> _folders = new List<Folder>();
        private ISecurityExporter _security;
        /// <summary>
        /// Both counters are increased on the walker thread and read only after Join.
        /// </summary>
        private int _items, _downloaded;

        public Export(IEcmXmlStoreExporter exporter, string output)
        {
            _exporter = exporter;
            _output = Path.GetFullPath(output);
            // The content folder and tree.txt are created at construction, before any connection
            // is tried.
            Directory.CreateDirectory(Path.Combine(_output, "content"));
            _tree = new StreamWriter(Path.Combine(_output, "tree.txt"));
        }

        public bool Run()
        {
            var options = (CustomOptions)_exporter.CustomOptions;
            // The options, without passwords, are saved before connecting, so they are in the
            // output folder even when the connection fails.
            File.WriteAllText(Path.Combine(_output, "options.xml"), options.GetPasswordFreeCustomOptions());
            _exporter.SetMRE(new ManualResetEvent(true));
            string error;
            // Connect runs only when Init succeeds. On either failure, TestConnection supplies an
            // error text, and the report is still written.
            if (!_exporter.Init() || !_exporter.Connect(options.ServerAddress, options.UserName, options.Password, true))
            {
                Console.WriteLine("connect failed");
                _exporter.TestConnection(out error);
                Console.WriteLine("test connection: " + error);
                WriteReport();
                return false;
            }
            Console.WriteLine("connected to {0} {1}", _exporter.Name, _exporter.Version);

            // Security is exported only when the option is set and the exporter implements
            // ISecurityExporter. Otherwise _security is null, every ACL lookup in Walk yields
            // null, and Acl then adds nothing.
            _security = options.ExportSecurity ? _exporter as ISecurityExporter : null;
            // The roots are fetched on this thread before the walk starts and are reused below for
            // the folder-by-id lookup.
            var roots = _exporter.GetRootFolders();
            var walker = new Thread(() => { foreach (var root in roots) Walk(root, 0); });
            walker.Start();
            // Pause comes right after the thread starts and lasts 300 ms before Resume. With a
            // small tree the walk may already be over by then.
            if (_exporter.SupportsPauseResume)
            {
                _exporter.Pause();
                Console.WriteLine("paused");
                Thread.Sleep(300);
                _exporter.Resume();
                Console.WriteLine("resumed");
            }
            // Join must come before closing tree.txt and reading the counters and folder list,
            // because Walk writes them on the other thread.
            walker.Join();
            _tree.Close();
            Console.WriteLine("folders: {0}, items: {1}, downloaded: {2}", _folders.Count, _items, _downloaded);

            if (_security != null)
            {
                _security.ExportGlobalAcl(Path.Combine(_output, "security.xml"));
                Console.WriteLine("security entities: {0}, roles: {1}", _security.GetAllSecurityEntities().Count(), _security.GetAllRoles().Count());
            }

            var resolver = _exporter as IFolderByIdResolver;
            // The second folder in walk order is the first root's first subfolder, or the second
            // root if the first root has none. It is null when fewer than two folders were walked,
            // and then the lookup is skipped.
            var wanted = _folders.Skip(1).FirstOrDefault();
            if (resolver != null && wanted != null)
            {
                var found = resolver.GetFolderById(wanted.Id, wanted.Path, new List<Folder>(roots));
                Console.WriteLine("folder by id {0}: {1}", wanted.Id, found == null ? "not found" : found.Path);
            }

            var analysis = new AnalysisReport();
            _exporter.IsAnalyzableFolder(_folders.ToArray());
            // Sizes are added for every walked folder except the first one, which is the first
            // root.
            foreach (var folder in _folders.Skip(1))
                _exporter.GetFoldersize(folder, analysis);
            Console.WriteLine("analysis: folders {0}, items {1}, with versions {2}, data items {3}, size {4}, with versions {5}",
                analysis.FolderCount, analysis.ItemCountWithoutVersion, analysis.ItemCountWithVersion, analysis.DataItemCount,
                analysis.SizeWithOutVersion, analysis.SizeWithVersion);

            // The report is written after Close, so it also holds entries made while closing.
            _exporter.Close();
            WriteReport();
            return true;
        }

        /// <summary>
        /// Each folder's line comes first, then its items with their downloads, then its subfolders
        /// recursively. The recursion is as deep as the tree.
        /// </summary>
        private void Walk(Folder folder, int depth)
        {
            if (folder == null)
                return;
            _folders.Add(folder);
            folder.Exported = true;
            // Indentation is two spaces per level, and items get two more than their folder.
            _tree.WriteLine("{0}[{1}] {2}{3}", new string(' ', depth * 2), folder.Id, folder.Name, Acl(_security?.GetFolderACL(folder)));
            // Folder names are mirrored below content, starting under the root, so a root's own
            // items land directly in content. For example, root R > A > B uses content\A\B. Every
            // root maps to the same content folder.
            var content = Path.Combine(_output, "content", FolderPath(folder));
            Directory.CreateDirectory(content);
            // A null item list counts as empty.
            foreach (var item in _exporter.GetFolderItems(folder, null, false, -1) ?? new Item[0])
            {
                _items++;
                // Properties with a null value are left out, and the rest are joined as
                // "Title=value; Title=value".
                _tree.WriteLine("{0}  - [{1}] {2} ({3}){4}", new string(' ', depth * 2), item.Id, item.Name,
                    string.Join("; ", item.PropertyValues.Where(p => p.Value != null).Select(p => p.Key.Title + "=" + p.Value)),
                    Acl(_security?.GetItemACL(item)));
                string error;
                var document = item as Document;
                // A document with a version gets a "v<version>_" prefix; for example, plan.docx at
                // version 3 is saved as v3_plan.docx. Items that are not documents, or have no
                // version, keep their name. Only successful downloads are counted, and the error
                // text is not shown.
                string file = FileUtil.GetValidFileSystemName((!string.IsNullOrEmpty(document?.Version) ? "v" + document.Version + "_" : "") + item.Name);
                if (_exporter.DownloadItem(folder, item, content, file, out error))
                    _downloaded++;
                if (item.Attachments.Count > 0)
                {
                    // Attachments go into a sibling folder named "<item name>_attachments" inside
                    // the folder's content directory, created before the download.
                    string attachments = FileUtil.GetValidFileSystemName(item.Name) + "_attachments";
                    Directory.CreateDirectory(Path.Combine(content, attachments));
                    _exporter.DownloadAttachments(item, content, attachments, true);
                }
            }
            // A null subfolder list counts as none.
            foreach (var sub in _exporter.GetSubFolders(folder) ?? new Folder[0])
                Walk(sub, depth + 1);
        }

        /// <summary>
        /// Renders " acl: " and then entity=mask pairs separated by commas, for example " acl:
        /// Readers=1, Admins=255". A null list gives an empty suffix.
        /// </summary>
        private static string Acl(AccessControlList acl) =>
            acl == null ? "" : " acl: " + string.Join(", ", acl.Entries.Select(e => e.Entity.Title + "=" + e.PermissionMask));

        /// <summary>
        /// The path is built from the root down, with each name made valid for the file system. A
        /// folder without a parent yields "", so a root's own name never appears in the path.
        /// </summary>
        private static string FolderPath(Folder folder) =>
            folder.Parent == null ? "" : Path.Combine(FolderPath(folder.Parent), FileUtil.GetValidFileSystemName(folder.Name));

        /// <summary>
        /// Each entry's text goes on its own line in report.txt, and error and warning counts are
        /// printed. Run calls this both after a failed connection and after a finished export.
        /// </summary>
        private void WriteReport()
        {
            var report = _exporter.ExecutionReport;
            File.WriteAllLines(Path.Combine(_output, "report.txt"), report.Entries.Select(e => e.ToString()));
            Console.WriteLine("report: {0} errors, {1} warnings, {2} entries",
                report.Count(ExecutionReportEntryType.Error), report.Count(ExecutionReportEntryType.Warning), report.Entries.Count);
        }
    }
}
