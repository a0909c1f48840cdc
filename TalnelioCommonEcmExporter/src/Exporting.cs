/*
 * Defines the contracts and the small shared state that exporter plug-ins and the export host use
 * while an export runs. The host drives an exporter through IEcmXmlStoreExporter, and the exporter
 * records each event in a lock-guarded EcmExecutionReport. Crawl threads block in
 * PauseAndResume.WaitOne whenever the shared reset event is reset, and crawl loops poll
 * ProgressStatusIndicator's volatile stop and pause flags. MessageBoxManager logs each message as
 * a warning and then either shows it or, when Silent, prints it and answers OK.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.ExecutionReport;

namespace Talnelio.Common.ExecutionReport
{
    public enum ExecutionReportEntryType { Error, Warning, Information, Success, Verbose, Debug }

    public class ExecutionReportEntry
    {
        public DateTime Time { get; set; }
        public ExecutionReportEntryType Type { get; set; }
        public string Message { get; set; }

        public override string ToString()
        {
            // The u specifier gives a year-first sortable timestamp, so formatted entries sort as
            // text in time order.
            return string.Format("{0:u} {1}: {2}", Time, Type, Message);
        }
    }

    public interface IExecutionReport
    {
        List<ExecutionReportEntry> Entries { get; }
        int Count(ExecutionReportEntryType type);
        void AddEntry(ExecutionReportEntryType type, string format, params object[] args);
        void AddEntry(string message);
    }

    /// <summary>
    /// Collects what an export did: one entry per event, counted by type for the summary.
    /// </summary>
    public class EcmExecutionReport : IExecutionReport
    {
        /// <summary>
        /// Every member below locks this list, so entries can be added from one thread while
        /// another counts or reads them.
        /// </summary>
        private readonly List<ExecutionReportEntry> _entries = new List<ExecutionReportEntry>();

        public List<ExecutionReportEntry> Entries
        {
            // Callers get a copy, so they can iterate it without holding the lock, and adding to
            // or removing from it leaves the report unchanged; the entry objects themselves are
            // shared.
            get { lock (_entries) return new List<ExecutionReportEntry>(_entries); }
        }

        public int Count(ExecutionReportEntryType type)
        {
            // FindAll builds a filtered list and takes its size: three Error entries and one
            // Warning give Count(Error) == 3 and Count(Success) == 0.
            lock (_entries) return _entries.FindAll(e => e.Type == type).Count;
        }

        public void AddEntry(string message)
        {
            // The message goes in as a format with no arguments, so the check below keeps it
            // verbatim and braces in it are never parsed.
            AddEntry(ExecutionReportEntryType.Information, message);
        }

        public void AddEntry(ExecutionReportEntryType type, string format, params object[] args)
        {
            // With no arguments the text is stored as given, so "{x}" does not throw; with
            // arguments, a format that does not match them throws FormatException here and nothing
            // is added.
            string message = args == null || args.Length == 0 ? format : string.Format(format, args);
            // DateTime.Now is read inside the lock, so list order matches timestamp order unless
            // the system clock is changed.
            lock (_entries)
                _entries.Add(new ExecutionReportEntry { Time = DateTime.Now, Type = type, Message = message });
        }
    }
}

namespace Talnelio.Common.EcmExporter
{
    public delegate void PauseAndResumeDelegate();

    /// <summary>Thrown when the repository's records of an object are missing or inconsistent.</summary>
    public class DataCorruptException : Exception
    {
        public DataCorruptException(string message) : base(message) { }
    }

    /// <summary>
    /// Blocks the export threads that call WaitOne while paused. The host may hand in a shared
    /// reset event; otherwise the exporter keeps its own, which starts signaled (running).
    /// </summary>
    public abstract class PauseAndResume
    {
        /// <summary>
        /// Starts signaled, so WaitOne returns at once until PauseAll is called.
        /// </summary>
        private ManualResetEvent _mre = new ManualResetEvent(true);

        protected void SetMRE(ManualResetEvent mre)
        {
            // A null event falls back to a fresh signaled one, so the exporter runs unpaused.
            // WaitOne, PauseAll and ResumeAll all act on whichever event the field holds when they
            // are called.
            _mre = mre ?? new ManualResetEvent(true);
        }

        protected void WaitOne()
        {
            // Waits with no timeout while the event is reset, and returns immediately while it is
            // set.
            _mre.WaitOne();
        }

        protected void PauseAll()
        {
            // Only later WaitOne calls block; a thread already past its WaitOne keeps working
            // until its next call.
            _mre.Reset();
        }

        protected void ResumeAll()
        {
            // A manual reset event stays set, so this releases every waiting thread at once and
            // lets later callers through as well.
            _mre.Set();
        }
    }

    /// <summary>
    /// Stop and pause flags that the crawl loops poll.
    /// </summary>
    public class ProgressStatusIndicator
    {
        /// <summary>
        /// Volatile, so a flag written on the host's thread is seen by the polling crawl threads
        /// without a lock.
        /// </summary>
        private volatile bool _stop;
        private volatile bool _pause;

        public bool StopSignaled { get { return _stop; } }
        public bool PausedSignaled { get { return _pause; } }

        /// <summary>
        /// Clearing pause here means that PausedSignaled reads false after a stop, until
        /// SignalPause is called again.
        /// </summary>
        public void SignalStop() { _stop = true; _pause = false; }
        public void SignalPause() { _pause = true; }
        public void SignalResume() { _pause = false; }
    }

    /// <summary>
    /// Totals of a folder analysis, filled by GetFoldersize.
    /// </summary>
    public class AnalysisReport
    {
        public long FolderCount { get; set; }
        public long DataItemCount { get; set; }
        public long ItemCountWithoutVersion { get; set; }
        public double ItemCountWithVersion { get; set; }
        public long SizeWithOutVersion { get; set; }
        public long SizeWithVersion { get; set; }
    }
}

namespace Talnelio.Common.EcmExporter.GenericExporter
{
    /// <summary>
    /// Context the host passes along with a folder item request.
    /// </summary>
    public class ExporterContext
    {
    }
}

namespace Talnelio.Common.EcmExporter.Interfaces
{
    public interface IEcmXmlStoreExporter
    {
        string Name { get; }
        string Version { get; }
        bool SupportsPauseResume { get; }
        IExecutionReport ExecutionReport { get; }
        bool IsConnected { get; }
        object CustomOptions { get; set; }
        string CustomOptionsData { get; set; }
        void SetMRE(ManualResetEvent mre);
        bool Init();
        bool TestConnection(out string errorMessage);
        bool Connect(string connection, string username, string password, bool runAsCommandLine);
        void Close();
        IExecutionReport Stop();
        void Pause();
        void Resume();
        Folder[] GetRootFolders();
        void GetFolder(Folder folder);
        Folder[] GetSubFolders(Folder parent);
        Item[] GetFolderItems(Folder parent, PropertyValuePair[] filters, bool useORcondtion, int numberOfItems);
        bool DownloadItem(Folder parent, Item item, string destinationPath, string filename, out string errorMessage);
        bool DownloadAttachments(Item item, string destinationBasePath, string destinationFolder, bool useRealNames);
        PropertySet[] GetPropertiesSets();
        EcmExporterWizard.CustomOptionsWizardPanel[] GetCustomOptionsPanels(object options);
        void GetFoldersize(Folder folder, AnalysisReport analysisReport);
        void IsAnalyzableFolder(Folder[] folder);
    }

    public interface IFolderByIdResolver
    {
        Folder GetFolderById(string folderId, string folderPath, List<Folder> possibleParentFolders);
    }

    public interface ISecurityExporter
    {
        Role[] GetRoles();
        Permission[] GetPermissions();
        AccessControlList GetFolderACL(Folder folder);
        AccessControlList GetItemACL(Item item);
        SecurityEntity GetEntityDetails(string id);
        void ExportGlobalAcl(string filename);
        IEnumerable<SecurityEntity> GetAllSecurityEntities();
        IEnumerable<Role> GetAllRoles();
    }
}

namespace Talnelio.Common.EcmExporter.MessageBoxes
{
    public class MessageBoxManager
    {
        /// <summary>
        /// One shared instance, so setting Silent on it affects every caller.
        /// </summary>
        public static readonly MessageBoxManager Instance = new MessageBoxManager();

        /// <summary>Set by a host running without a user: messages are logged, printed and answered OK.</summary>
        public bool Silent { get; set; }

        public DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            // The message is logged at Warning level whatever the icon, before the Silent check,
            // so silent runs still leave it in the log.
            Log.WriteLine(LogLevel.Warning, this, "{0}: {1}", caption, text);
            if (Silent)
            {
                Console.WriteLine("{0}: {1}", caption, text);
                // OK is returned whatever buttons were requested; with YesNo, a caller that tests
                // for DialogResult.Yes sees false.
                return DialogResult.OK;
            }
            return owner == null ? MessageBox.Show(text, caption, buttons, icon) : MessageBox.Show(owner, text, caption, buttons, icon);
        }
    }
}

namespace Talnelio.Common.EcmExporterWizard
{
    /// <summary>
    /// A page of the export wizard that edits an exporter's custom options.
    /// </summary>
    public class CustomOptionsWizardPanel : UserControl
    {
        /// <summary>
        /// These defaults return no parameters, ignore the options given and report the panel
        /// valid, so a panel that does not override them adds no checks.
        /// </summary>
        public virtual object GetExportParams() { return null; }
        public virtual void SetExportParams(object options) { }
        public virtual void Start() { }
        public virtual bool IsValid() { return true; }
    }
}
