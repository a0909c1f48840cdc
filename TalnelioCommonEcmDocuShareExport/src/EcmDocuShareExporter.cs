/*
 * Connects to a document management server through COM server and gateway objects, reads its
 * collection tree, and reports each outcome to both a log and an execution report. Connect needs
 * the static custom options to be set first. It then sets the time zone and a fresh progress
 * indicator, creates the optional RDO session and temp folder, reads the packed server version and
 * opens a gateway. GetRootFolders builds a synthetic root node, and GetSubFolders loads a parent's
 * children, retrying once with a fresh object, while checking for stop and pause between children.
 * Close signals stop, clears the user and group caches, releases the RDO session and deletes the
 * temp folder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Security;
using System.Windows.Forms;
using DSGATEWAYLib;
using DSITEMENUMLib;
using DSServerMap;
using HtmlAgilityPack;
using Redemption;
using Talnelio.Common;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.Interfaces;
using Talnelio.Common.ExecutionReport;
using Encoding = System.Text.Encoding;
using File = System.IO.File;
using Path = System.IO.Path;

namespace Talnelio.Common.EcmDocuShareExporter
{
    public partial class EcmDocuShareExporter : PauseAndResume, IEcmXmlStoreExporter, IFolderByIdResolver, ISecurityExporter
    {
        protected const string LOG_NAME = "DocuShare Exporter";
        private const long DEFAULT_DOCUSHARE_DATE_TICK = 599264352000000000;
        private const int SP_COLL_MAX_TITLE_LENGTH = 126;
        private const int SP_FILE_MAX_TITLE_LENGTH = 123;
        /// <summary>
        /// Group 1 captures whatever follows "Comment on "; Singleline lets it run across line
        /// breaks, and the match ignores case.
        /// </summary>
        private static readonly Regex WeblogEntryCommentTitleRegex = new Regex(@"Comment on (.*)", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnoreCase);
        /// <summary>
        /// Matches a single '&lt;' or '&gt;' character anywhere in the input.
        /// </summary>
        private static readonly Regex FindValueInStringRegex = new Regex("[><]", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Singleline | RegexOptions.Compiled);
        private static readonly Regex InteternalLink = new Regex(@"(\w|/):(/){0,2}(\w+)(:(\d+))?(/?|(/([\w#!:.?+=&%@!\-/]))?)\w");
        private static readonly Regex ImageLink = new Regex("(http|ftp|https)?(:)?(//)?([\\w-]+\\.)?[\\w-]+[.][a-zA-Z]{0,10}(:\\/)?(\\/\\S*)?(.png|.jpg|.jpeg|.gif|.PNG|.JPG|.JPEG|.GIF)$");
        private readonly Dictionary<string, int> _customPropertyTypeId = new Dictionary<string, int>();
        private readonly int _docushareTimeOutValue;
        private readonly IExecutionReport _executionReport = new EcmExecutionReport();
        private readonly Dictionary<string, bool> _foldersHref = new Dictionary<string, bool>();
        private readonly Dictionary<string, bool> _duplicateItemsHref = new Dictionary<string, bool>();
        private readonly Dictionary<string, Group> _groups = new Dictionary<string, Group>();
        private readonly Dictionary<string, User> _users = new Dictionary<string, User>();
        private readonly Dictionary<Folder, List<Item>> _folderToItem = new Dictionary<Folder, List<Item>>();
        private readonly Dictionary<Folder, Folder> _webLogToWebLogEntryComments = new Dictionary<Folder, Folder>();
        /// <summary>
        /// Set once by the static constructor and never reassigned afterwards.
        /// </summary>
        private static readonly DateTime DocuShareMinDateTime;
        /// <summary>
        /// Static, so every instance shares one options object; Connect refuses to run while it is
        /// null, and RequiresStaThreadModelExport reads it.
        /// </summary>
        private static CustomOptions _customOptions;
        private DSGATEWAYLib.IGatewayHandler _gateway;
        /// <summary>
        /// Both parts stay 0 until Connect unpacks the server's version number into them.
        /// </summary>
        private int _majorVersion = 0;
        private int _minorVersion = 0;
        private ImageList _imageList;
        private string _lastError;
        private long _lastErrorCode;
        private DSServerMap.IServer _server;
        /// <summary>
        /// Replaced on every Connect; Close signals stop through it and GetSubFolders checks it
        /// between children.
        /// </summary>
        private ProgressStatusIndicator _psi = new ProgressStatusIndicator();
        private string _strDocuShareAddress;
        private readonly bool _hideDocumentCommentsWebExceptions;
        private string _tempMailAttachmentsFolder;
        private IRDOSession _rdoSession;
        private List<string> _usedGroupTitles;
        private string _serviceLibrary;
        private const string LogName = "DocuShare Exporter";
        private string version = "0.9";

        /// <summary>
        /// Static and recreated empty on each GetRootFolders call, so its contents last for one
        /// tree walk.
        /// </summary>
        public static List<string> ItemsForCheckingDuplicate;
        public Dictionary<string, List<string>> SkippedGroupsWithTheirSubGroupCount { get; set; }
        public Dictionary<string, int> GroupWithMaximumUsers { get; set; }
        public string Name => "DocuShare";
        public string Version
        {
            get
            {
                // For example, major 4 and minor 2 give "4.2", which parses to 4.2 and returns
                // "4.2"; if parsing fails, the value stays 0 and "0" is returned.
                string versionText = $"{_majorVersion}.{_minorVersion}";
                float versionNumber = 0f;
                float.TryParse(versionText, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out versionNumber);
                return versionNumber.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
        }
        public bool RequiresAuthentication => false;
        public bool RequiresOpenAuthentication => false;
        public bool RequiresStaThreadModelExport
        {
            get
            {
                // Before options exist, the STA model is requested; afterwards it is needed only
                // when mail is exported as msg files.
                if (_customOptions == null)
                {
                   return true;
                }
               return _customOptions.ExportMailAsMsgFile;                
            }
        }
        public bool SupportsRemoteAccess => false;
        public bool SupportLiteExport => true;
        public bool SupportFullExport { get { return true; } }
        public bool SupportsFiltering { get { return false; } }
        public bool SupplyFilters { get { return true; } }
        public bool SupportsCounting { get { return false; } }
        public bool SupportsThreads { get { return false; } }
        public bool AppsRunning { get { return false; } }
        public string[] RunningApps
        {
            get { return new string[0]; }
        }
        public string TypePropertyName
        {
            get { return "type"; }
        }
        public bool IsLite { get; set; }
        public bool HasUniqueVersionComments => true;
        private static object _mailPropsToLoad;
        private static object _aclPropsToLoad;
        private static readonly Dictionary<string, List<Property>> _customProperties = new Dictionary<string, List<Property>>();
        private static readonly Dictionary<string, string> _renamedCustomPropertiesIds = new Dictionary<string, string>();
        public bool Init()
        {
            return true;
        }
        public bool IsConnected
        {
            get
            {
                // Only an existing server whose IsLoggedOn equals 1 counts as connected; any other
                // value, including null, gives false.
                if (Server != null && Server.IsLoggedOn == 1)
                    return true;
                else
                    return false;
            }
        }
        public bool IsDBConnected
        {
            get
            {
                return false;
            }
        }
        public bool IsFolderAnalyzable { get { return false; } }

        /// <summary>
        /// Succeeds only for a logged-on server. Otherwise it builds the message from the error
        /// code and text that the logon path recorded, and both failure branches fall through to
        /// the final return false.
        /// </summary>
        public bool TestConnection(out string errorMessage)
        {
            try
            {
                if (Server != null && Server.IsLoggedOn == 1)
                {
                    errorMessage = string.Empty;
                    return true;
                }
                else
                {
                    // A code of 0 together with empty text means no specific error was recorded,
                    // so a generic message is used.
                    if (_lastErrorCode != 0 || !string.IsNullOrEmpty(_lastError))
                    {
                        errorMessage = $"Failed connecting to DocuShare. Error ({_lastErrorCode}):\r\n{_lastError}";
                    }
                    else
                    {
                        errorMessage = "Failed connecting to DocuShare";
                    }
                }
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
            }
            return false;
        }
        
        /// <summary>
        /// Order matters: the options check comes first because the time zone, RDO session and temp
        /// folder steps all read _customOptions. The version is read only after Server is known to
        /// be non-null.
        /// </summary>
        public bool Connect(string connection, string username, string password, bool runAsCommandLine)
        {
            if (_customOptions == null)
            {
                Log.WriteLine(LogLevel.Error, LOG_NAME, "No custom options were specified");
                _executionReport.AddEntry(ExecutionReportEntryType.Warning, "No custom options were specified");
                return false;
            }

            // Each connection starts with an empty list of used group titles, and Close sets it to
            // null again.
            _usedGroupTitles = new List<string>();
            SetTimeZoneConverterZoneName();
            _psi = new ProgressStatusIndicator();
            InitRDOSession();
            CreateTempFolder();            
            // A null Server ends the attempt with false before _server.Version is touched.
            if (Server == null)
                return false;
            
            // The version packs major into the high 16 bits and minor into the low 16 bits; for
            // example, 393221 (0x60005) gives major 6 and minor 5.
            _majorVersion = _server.Version >> 16;
            _minorVersion = _server.Version & 0xFFFF;

            return CreateMappedServer();
        }

        /// <summary>
        /// Picks the first standard-zone mapping whose Windows id equals the configured one and
        /// selects its IANA name. If nothing matches, the current selection is left as it was.
        /// </summary>
        private void SetTimeZoneConverterZoneName()
        {
            foreach (var stdTimeZone in TimeZoneConverter.ZoneStandardMaps.Where(val => val.WindowsTimeZone == _customOptions.TimeZoneInfoId))
            {
                TimeZoneConverter.SelectedStandardTimeZone = stdTimeZone.IANATimeZone;
                break;
            }
        }

        /// <summary>
        /// Writes the connected message, clears the last error text and fetches the gateway through
        /// the Gateway property, which opens one when none exists. Any exception makes the
        /// connection fail with false.
        /// </summary>
        private bool CreateMappedServer()
        {
            try
            {
                _executionReport.AddEntry(ExecutionReportEntryType.Information, "Connected to DocuShare {0}.{1} server '{2}'", _majorVersion, _minorVersion, _server.DocuShareAddress);
                Log.WriteLine(LogLevel.Info, LOG_NAME, "Connected to DocuShare {0}.{1} server '{2}'", _majorVersion, _minorVersion, _server.DocuShareAddress);

                _lastError = null;
                _gateway = Gateway;
            }
            catch (System.Exception ex)
            {
                Log.WriteLine(LogLevel.Info, LOG_NAME, "Error Creating new Server object", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Closes any earlier server, then builds and configures a new one from the custom options.
        /// Setup errors close the server again and return early, so _server is null afterwards.
        /// </summary>
        private void CreateDSServer()
        {
            try
            {
                CloseServer();
                Log.WriteLine(LogLevel.Error, LOG_NAME, "Creating new Server object");
                _server = new ServerClass();
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("Connection settings:");
                if (_customOptions.ServerAddress != null)
                {
                    if (_customOptions.ServerAddress.EndsWith("/"))
                        _server.DocuShareAddress = _customOptions.ServerAddress;
                    else
                        _server.DocuShareAddress = _customOptions.ServerAddress + "/";
                    sb.AppendLine("DocuShareAddress: " + _customOptions.ServerAddress);
                }
                if (_customOptions.UserName != null)
                {
                    // The credential is built with an empty password and used only for its
                    // UserName and Domain parts; a non-empty DomainName option then overrides any
                    // domain taken from the user name.
                    NetworkCredential cred = UserImpersonation.CreateCredential(_customOptions.UserName, string.Empty);
                    _server.UserName = cred.UserName;
                    if (!string.IsNullOrEmpty(cred.Domain))
                        _server.Domain = cred.Domain;
                    if (!string.IsNullOrEmpty(_customOptions.DomainName))
                        _server.Domain = _customOptions.DomainName;

                    sb.AppendLine("UserName: " + _server.UserName);
                    sb.AppendLine("Domain: " + _server.Domain);
                }
                if (_customOptions.Password != null)
                {
                    _server.Password = _customOptions.Password;
                    // The password itself is never written to the log, only a mask.
                    sb.AppendLine("Password: ****");
                }
                if (_customOptions.UseProxy)
                {
                    _server.UseProxy = 1;
                    _server.ProxyAddress = _customOptions.ProxyAddress;
                    sb.AppendLine("ProxyAddress: " + _customOptions.ProxyAddress);
                }
                // The settings summary is written at ERROR level, as is the "Creating new Server
                // object" line above.
                Log.WriteLine(LogLevel.Error, LOG_NAME, sb.ToString());
            }
            catch (System.Exception ex)
            {
                Log.WriteLine(LogLevel.Error, LOG_NAME, ex);
                _executionReport.AddEntry(ExecutionReportEntryType.Error, ex.Message);
                CloseServer();
                return;
            }

            try
            {
                _server.Options = 181216;
                Log.WriteLine(LogLevel.Info, LOG_NAME, "Connecting to DocuShare server '{0}' using user '{1}'", _server.DocuShareAddress, _server.UserName);
                // A result of 0 means the logon worked and leaves the server open; every other
                // code is turned into an error message and the server is closed.
                _lastErrorCode = _server.Logon();
                if (_lastErrorCode == 0)
                    return;

                // Code -101 combined with a LastError of 401, 0, 183, 500 or 503 is reported as a
                // credentials or domain problem. Any other -101 is reported as an address problem,
                // and all remaining codes use the server's own description.
                if (_lastErrorCode == -101 &&
                    (_server.LastError == (int)System.Net.HttpStatusCode.Unauthorized || _server.LastError == 0 ||
                     _server.LastError == 183 || _server.LastError == (int)System.Net.HttpStatusCode.InternalServerError ||
                     _server.LastError == (int)System.Net.HttpStatusCode.ServiceUnavailable))
                {
                    _lastError = "Login failed. Please check the username and password. Verify that proper domain is selected.";
                    Log.WriteLine(LogLevel.Info, LOG_NAME, "Login failed. Server last Error {0}", _server.LastError);
                }
                else if (_lastErrorCode == -101)
                {
                    _lastError = "Login failed. Please check the Server Address.";
                    Log.WriteLine(LogLevel.Info, LOG_NAME, "Login failed. Server last Error {0}", _server.LastError);
                }
                else
                {
                    _lastError = _server.ErrorDescription;
                }

                Log.WriteLine(LogLevel.Error, LOG_NAME, "Failed connecting to DocuShare. Error ({0}): {1}", _lastErrorCode, _lastError);
                _executionReport.AddEntry(ExecutionReportEntryType.Error, "Failed connecting to DocuShare. Error ({0}): {1}", _lastErrorCode, _lastError);
                // After a failed logon _server ends up null, so TestConnection later reports the
                // stored _lastErrorCode and _lastError.
                CloseServer();
            }
            catch (System.Exception ex)
            {
                // Error details are read from the server before CloseServer releases and clears
                // it.
                if (_server != null)
                {
                    _lastError = _server.ErrorDescription;
                    _lastErrorCode = _server.LastError;
                }
                Log.WriteLine(LogLevel.Error, LOG_NAME, "Failed connecting to DocuShare", ex);
                _executionReport.AddEntry(ExecutionReportEntryType.Error, "Failed connecting to DocuShare: {0}", ex.Message);
                CloseServer();
            }
        }

        /// <summary>
        /// Waits for pending gateway work and releases it, then logs off only if logged on, and
        /// finally releases the server. Errors at each step are swallowed so cleanup continues, and
        /// both fields end up null.
        /// </summary>
        private void CloseServer()
        {
            try
            {
                if (_gateway != null)
                    _gateway.AwaitCompletion();
            }
            catch { }
            NAR(_gateway);
            _gateway = null;

            try
            {
                if (_server != null && _server.IsLoggedOn == 1)
                    _server.Logoff();
            }
            catch { }
            NAR(_server);
            _server = null;
        }

        public void Close()
        {
            // A paused export is resumed before stop is signalled, so a caller paused in WaitOne
            // is not left waiting.
            if (_psi.PausedSignaled)
                Resume();
            lock (_psi)
                _psi.SignalStop();
            
            // Completes and releases the gateway, logs off and releases the server; both end null.
            CloseServer();

            // Each clear has its own try block, so a failure in one does not skip the cleanup that
            // follows.
            try { _users.Clear(); }
            catch { }
            try { _groups.Clear(); }
            catch { }

            CloseRDOSession();
            DeleteTempFolder();

            if (_usedGroupTitles != null)
            {
                _usedGroupTitles.Clear();
                _usedGroupTitles = null;
            }
        }

        /// <summary>
        /// A gateway that reports a non-zero status is drained, released and replaced by a newly
        /// opened one, and a missing gateway is opened. Both replacements need a non-null Server,
        /// so the result can be null.
        /// </summary>
        protected IGatewayHandler Gateway
        {
            get
            {
                if (_gateway != null && _gateway.GetStatus() != 0)
                {
                    try
                    {
                        _gateway.AwaitCompletion();
                    }
                    catch { }
                    NAR(_gateway);
                    if (Server != null)
                        _gateway = (GatewayHandler)Server.Open();
                }
                else if (_gateway == null)
                {
                    if (Server != null)
                        _gateway = (GatewayHandler)Server.Open();
                }
                return _gateway;
            }
        }

        /// <summary>
        /// Reads two optional app settings and builds the image list; a bad or missing setting only
        /// produces a debug log entry and a default value.
        /// </summary>
        public EcmDocuShareExporter()
        {
            Log.SetSeparateLogFile(LogName, "DocuShare Exporter");
            Log.WriteLine(LogLevel.Error, LogName, "Initialize DocuShare Exporter");
            try
            {
                string hideWebExceptions = System.Configuration.ConfigurationManager.AppSettings["DocuShareHideWebExceptions"];
                _hideDocumentCommentsWebExceptions = false;
                // TryParse sets the out field to false when the setting is missing or not a
                // boolean.
                bool.TryParse(hideWebExceptions, out _hideDocumentCommentsWebExceptions);
                Log.WriteLine(LogLevel.Debug, LogName, "DocuShareHideWebExceptions: {0}", _hideDocumentCommentsWebExceptions);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Debug, LogName, "Warning: Error reading configuration parameter 'DocuShareHideWebExceptions'", ex);
            }
            try
            {
                // A missing setting makes ToString throw on null, which the catch below turns into
                // the 30000 default; a non-numeric value such as "abc" reaches the same default
                // through TryParse.
                if (!int.TryParse(System.Configuration.ConfigurationManager.AppSettings["DocuShareRequestTimeOut"].ToString(), out this._docushareTimeOutValue))
                    _docushareTimeOutValue = 30000;
                Log.WriteLine(LogLevel.Debug, LogName, "DocuShareRequestTimeOut: {0}", _docushareTimeOutValue);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Debug, LogName, "Warning: Error reading configuration parameter 'DocuShareRequestTimeOut'", ex);
                _docushareTimeOutValue = 30000;
            }

            InitImageList();
        }

        /// <summary>
        /// A session is created only when mail is exported and saved as msg files. On failure the
        /// error is logged and _rdoSession keeps its previous value.
        /// </summary>
        private void InitRDOSession()
        {
            if (_customOptions != null && (_customOptions.ExportMailMessages && _customOptions.ExportMailAsMsgFile))
            {
                try
                {
                    _rdoSession = new RDOSessionClass();
                    _executionReport.AddEntry(ExecutionReportEntryType.Information, "Initialized RDOSession successfully.");
                    Log.WriteLine(LogLevel.Error, LOG_NAME, "Initialized RDOSession successfully.");
                }
                catch (Exception ex)
                {
                    _executionReport.AddEntry(ExecutionReportEntryType.Error, "Failed to initialize RDOSession. See log for details.");
                    Log.WriteLine(LogLevel.Error, LOG_NAME, "Failed to initialize RDOSession.", ex);
                }
            }
        }
        
        private void CloseRDOSession()
        {
            // The same option check as InitRDOSession decides whether there is a session to
            // release.
            if (_customOptions != null && (_customOptions.ExportMailMessages && _customOptions.ExportMailAsMsgFile))
            {
                try
                {
                    if (_rdoSession != null)
                    {
                        DisposeAndReleaseCom(_rdoSession);
                        _rdoSession = null;
                    }
                }
                catch { }
            }
        }

        private void CreateTempFolder()
        {
            if (_customOptions != null && (_customOptions.ExportMailMessages && _customOptions.ExportMailAsMsgFile))
            {
                // The folder name is the system temp path followed by the current time in the
                // given format, so each Connect normally gets its own folder.
                _tempMailAttachmentsFolder = $"{Path.GetTempPath()}{DateTime.Now:dd.MM.HH.mm.ss}";                
                Directory.CreateDirectory(_tempMailAttachmentsFolder);
                if (!Directory.Exists(_tempMailAttachmentsFolder))
                    Directory.CreateDirectory(_tempMailAttachmentsFolder);
            }
        }

        /// <summary>
        /// Directory.Delete without the recursive flag throws when the folder still holds files;
        /// that exception is swallowed and the folder is left in place.
        /// </summary>
        private void DeleteTempFolder()
        {
            if (_customOptions != null && (_customOptions.ExportMailMessages && _customOptions.ExportMailAsMsgFile))
            {
                try
                {
                    if (!string.IsNullOrEmpty(_tempMailAttachmentsFolder) && Directory.Exists(_tempMailAttachmentsFolder))
                        Directory.Delete(_tempMailAttachmentsFolder);
                }
                catch { }
            }
        }

        #region IExporter
        public Folder[] GetRootFolders()
        {
            // A failure while loading custom properties is reported, but the root folder is still
            // built.
            try
            {
                AddCustomPropertyToPropertySets();
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Debug, LOG_NAME, "Failed reading custom properties", ex);
                _executionReport.AddEntry(ExecutionReportEntryType.Error, "Failed reading custom properties. Error source: {0} Descriptions: {1}", ex.Source, ex.Message);
            }

            ItemsForCheckingDuplicate = new List<string>();
            try
            {
                // The root is a synthetic "Server" folder whose Href is the server address and
                // which uses the shared collection property set.
                Folder ret = new Folder(null, "Server", Server.DocuShareAddress, DocuSharePropertySets.CollectionPropertySet, null);
                // The property set is static and shared, so the Contains check keeps repeated
                // calls from adding the three parent-name properties again.
                if (_customOptions.AddParentFolderNameProperty && !DocuSharePropertySets.CollectionPropertySet.Contains(DocuShareProperties.ParentFolderNameProperty))
                {
                    DocuSharePropertySets.CollectionPropertySet.AddProperty(DocuShareProperties.ParentFolderNameProperty);
                    DocuSharePropertySets.CollectionPropertySet.AddProperty(DocuShareProperties.GrandParent);
                    DocuSharePropertySets.CollectionPropertySet.AddProperty(DocuShareProperties.GreatParent);
                }

                if (_customOptions.AddParentFolderNameProperty)
                {
                    AddPropertyValue(ret, DocuShareProperties.ParentFolderNameProperty, "DocuShare Server");
                }
                AddPropertyValue(ret, DocuShareProperties.TitleProperty, "DocuShare Server");
                AddPropertyValue(ret, DocuShareProperties.HandleProperty, "Server");
                // The type, base type and root type numbers are all 1, and GetSubFolders compares
                // the type number when it decides which handle to open.
                AddPropertyValue(ret, DocuShareProperties.TypeNumProperty, 1);
                AddPropertyValue(ret, DocuShareProperties.BaseTypeNumProperty, 1);
                AddPropertyValue(ret, DocuShareProperties.RootTypeNumProperty, 1);
                AddTypePropertyValue(ret, DocuShareProperties.TypeProperty, "Server");
                AddTypePropertyValue(ret, DocuShareProperties.BaseTypeProperty, "Server");
                AddTypePropertyValue(ret, DocuShareProperties.RootTypeProperty, "Server");

                return new[] { ret };
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Debug, LOG_NAME, "Failed reading root site", ex);
                _executionReport.AddEntry(ExecutionReportEntryType.Error, "Failed reading root site. Error source: {0} Descriptions: {1}", ex.Source, ex.Message);
                // On failure this returns an array holding one null element, not an empty array.
                return new Folder[1];
            }
        }

        /// <summary>
        /// Runs only for lite folders. It opens the server object, attaches the gateway and adds
        /// custom properties only when the base type matches an export option that is turned on,
        /// then clears IsLite so later calls do nothing.
        /// </summary>
        public void GetFolder(Folder folder)
        {
            if (folder.IsLite == true)
            {
                Log.WriteLine(LogLevel.Verbose, LOG_NAME, "Retrieving custom properties of folder '{0}' Handle: {1}", folder.Name, folder.Href);

                int type = (int)folder.GetPropertyValue(DocuShareProperties.TypeNumProperty);
                string handle = folder.GetPropertyValue(DocuShareProperties.HandleProperty).ToString();
                IItemObj folderObject = null;
                try
                {
                    // Folders typed as documents are opened through the "Server" handle; every
                    // other folder is opened by its own handle.
                    if (type == (int)DocushareApiTypes.File)
                    {
                        folderObject = (IItemObj)Server.CreateObject("Server");
                    }
                    else
                    {
                        folderObject = (IItemObj)Server.CreateObject(handle);
                    }
                    folderObject.AttachGateway(Gateway, true);
                    folderObject.Options = folderObject.Options | 262467;
                    if (folderObject.BaseTypeNum == (int)DocushareApiTypes.Folder && _customOptions.ExportCollections)
                    {
                        AddCustomProperties(folder, folderObject, GetDocuShareObjectType(folderObject.Type));
                    }
                    else if (folderObject.BaseTypeNum == (int)DocushareApiTypes.Calendar && _customOptions.ExportCalendars)
                    {
                        AddCustomProperties(folder, folderObject, GetDocuShareObjectType(folderObject.Type));
                    }
                    else if (folderObject.BaseTypeNum == (int)DocushareApiTypes.BulletinBoard && _customOptions.ExportDiscussions)
                    {
                        AddCustomProperties(folder, folderObject, GetDocuShareObjectType(folderObject.Type));
                    }
                    else if (folderObject.BaseTypeNum == (int)DocushareApiTypes.Weblog && _customOptions.ExportWeblog)
                    {
                        AddCustomProperties(folder, folderObject, GetDocuShareObjectType(folderObject.Type));
                    }
                    else if (folderObject.BaseTypeNum == (int)DocushareApiTypes.Workspace && _customOptions.ExportWorkspaces)
                    {
                        AddCustomProperties(folder, folderObject, GetDocuShareObjectType(folderObject.Type));
                    }
                    else if (folderObject.BaseTypeNum == (int)DocushareApiTypes.WikiLanding && _customOptions.ExportWiki)
                    {
                        AddCustomProperties(folder, folderObject, GetDocuShareObjectType(folderObject.Type));
                    }
                }
                finally
                {
                    // The COM object is released even on error. An exception still propagates, and
                    // it leaves IsLite true because the line that clears it is never reached.
                    NAR(folderObject);
                    folderObject = null;
                }
                folder.IsLite = false;

            }
        }

        /// <summary>
        /// Same walk as GetSubFolders, with the lite flag passed on to GetChildSubFolders.
        /// </summary>
        public Folder[] GetSubFoldersLite(Folder parent)
        {
            return GetSubFolders(parent, true);
        }
        public Folder[] GetSubFolders(Folder parent)
        {
            return GetSubFolders(parent, false);
        }

        /// <summary>
        /// Opens the parent's server object, loads its children and passes each enumerated child to
        /// GetChildSubFolders, which appends to ret. All server calls run under a lock on Server,
        /// so only one thread at a time uses these COM objects.
        /// </summary>
        public Folder[] GetSubFolders(Folder parent, bool getLite)
        {
            Log.WriteLine(LogLevel.Verbose, LOG_NAME, "Retrieving sub folders of folder '{0}' Handle: {1}", parent.Name, parent.Href);

            List<Folder> ret = new List<Folder>();
            IItemObj folderObject = null;
            IEnumObj enumerator = null;

            try
            {
                int type = (int)parent.GetPropertyValue(DocuShareProperties.TypeNumProperty);
                lock (Server)
                {
                    string handle = parent.GetPropertyValue(DocuShareProperties.HandleProperty).ToString();
                    if (type == (int)DocushareApiTypes.File)
                    {
                        folderObject = (IItemObj)Server.CreateObject("Server");
                    }
                    else
                    {
                        folderObject = (IItemObj)Server.CreateObject(handle);
                    }

                    folderObject.AttachGateway(Gateway, true);
                    folderObject.Options = folderObject.Options | 262467;
                    // A non-zero result triggers exactly one retry with a freshly created object
                    // and a gateway fetched again through Gateway.
                    long retval = folderObject.DSLoadChildren();
                    if (retval != 0)
                    {
                        Log.WriteLine(LogLevel.Error, LOG_NAME, "Error Code = " + retval);
                        Log.WriteLine(LogLevel.Error, LOG_NAME, "Re-initializing gateway object...");
                        NAR(folderObject);
                        // Try getting a fresh copy of the object
                        if (type == (int)DocushareApiTypes.File)
                        {
                            folderObject = (IItemObj)Server.CreateObject("Server");
                        }
                        else
                        {
                            folderObject = (IItemObj)Server.CreateObject(handle);
                        }

                        folderObject.AttachGateway(Gateway, true);
                        folderObject.Options = folderObject.Options | 262467;

                        retval = folderObject.DSLoadChildren();

                        if (retval != 0)
                        {
                            Log.WriteLine(LogLevel.Error, LOG_NAME, "Failed re-initializing gateway with error code = " + retval);
                        }
                    }
                    if (retval != 0)
                    {
                        // A final code of 259 is not reported and nothing is enumerated, so the
                        // method returns an empty array; any other non-zero code is logged and
                        // thrown.
                        if (retval != 259)
                        {
                            Log.WriteLine(LogLevel.Error, LOG_NAME, "Failed reading child collections of {0}. Error code: {1}", parent.Href, retval);
                            _executionReport.AddEntry(ExecutionReportEntryType.Error, "Failed reading child collections of {0}. Error code: {1}", parent.Href, retval);
                            // This exception is caught by the outer handler, which logs it a
                            // second time and rethrows it to the caller.
                            throw new Exception("Error: " + Server.ErrorDescription);
                        }
                    }
                    else
                    {
                        enumerator = (IEnumObj)folderObject.EnumObjects(14);
                        enumerator.reset();
                        while (enumerator.NextPos != 0)
                        {
                            // A stop request returns the folders collected so far, and the finally
                            // block still releases the enumerator and the object.
                            if (_psi.StopSignaled)
                                return ret.ToArray();
                            if (_psi.PausedSignaled)
                                WaitOne();
                            IItemObj child = null;
                            try
                            {
                                child = enumerator.nextItem;
                                GetChildSubFolders(parent, getLite, ret, folderObject, child);
                            }
                            catch (Exception ex)
                            {
                                Log.WriteLine(LogLevel.Error, LOG_NAME, "Failed reading child {0} of {1}", enumerator.NextPos, parent.Href, ex);
                                _executionReport.AddEntry(ExecutionReportEntryType.Error, "Failed reading child of {0}. See logs for details.", parent.Name);
                            }
                            finally
                            {
                                NAR(child);
                                child = null;
                            }
                        }//while
                    }//else
                }//lock(Server)
            }//try
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Debug, LOG_NAME, "Failed reading child collections of {0}", parent.Href, ex);
                _executionReport.AddEntry(ExecutionReportEntryType.Error, "Failed reading child collections of {0}. Error source: {1}. Descriptions: {2}.", parent.Href, ex.Source, ex.Message);
                throw;
            }
            finally
            {
                NAR(enumerator);
                enumerator = null;
                NAR(folderObject);
                folderObject = null;
            }
            return ret.ToArray();
        }
        #endregion
    }
}
