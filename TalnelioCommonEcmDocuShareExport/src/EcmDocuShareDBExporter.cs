/*
 * Walks a document server's database and file repository through a database handler and builds
 * Folder, Document and DataItem trees for an XML-store export, together with property sets,
 * permissions and downloaded files. Connect must run first: it picks a handler by server version
 * and checks the connection. GetRootFolders then registers the database's property definitions
 * into the shared static property sets and returns a synthetic server root, after which
 * GetSubFolders and GetFolderItems walk the tree and DownloadItem copies content. Containers this
 * class makes itself, such as weblog comment folders and wiki attachment folders, have their items
 * queued in _folderToItem and handed out once when GetFolderItems visits them. Long loops poll a
 * progress indicator for pause and stop, and Close releases the handler's impersonation and the
 * temporary mail folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Talnelio.Common;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.Interfaces;
using Talnelio.Common.ExecutionReport;
using Application = System.Windows.Forms.Application;
using File = System.IO.File;

namespace Talnelio.Common.EcmDocuShareExporter
{
    /// <summary>
    /// Implements the exporter, folder-by-id and security contracts on top of PauseAndResume. The
    /// crawl loops call the base class WaitOne whenever the progress indicator reports a pause, so
    /// a paused export blocks inside whichever loop was running.
    /// </summary>
    public class EcmDocuShareDBExporter : PauseAndResume, IEcmXmlStoreExporter, IFolderByIdResolver, ISecurityExporter
    {
        /// <summary>
        /// Used as the log source for every entry written here, and passed to the database handlers
        /// when ValidateConnection creates them. It is a constant so the static
        /// ComputeValidFileName can log with it too.
        /// </summary>
        protected const string LOG_NAME = "DocuShare DB Exporter";
        private static readonly Regex WeblogEntryCommentTitleRegex;
        private static readonly Regex FindValueInStringRegex;
        /// <summary>
        /// Matches whole paragraph elements carrying the mce_keep attribute, lazily and from right
        /// to left. ExportAsAspx rewrites the wiki-style [[...]] links found inside these
        /// paragraphs.
        /// </summary>
        private static readonly Regex InteternalLink;
        /// <summary>
        /// Matches {image:...} tokens in wiki page text. ExportAsAspx replaces each one with an img
        /// tag that points into the page's attachment folder.
        /// </summary>
        private static readonly Regex ImageLink;
        /// <summary>
        /// Sentinel date stored by the database for an unset date. AddPropertyFromDb and
        /// AddPropertyValue drop any value equal to it instead of exporting a meaningless date.
        /// </summary>
        private static readonly DateTime DocuShareMinDateTime;
        private readonly IExecutionReport _executionReport = new EcmExecutionReport();

        /// <summary>
        /// Hrefs already given to folders by GetFolderHref. When the same handle is reached again
        /// in another location, the new folder gets a numbered suffix so every Folder Href stays
        /// distinct.
        /// </summary>
        private readonly Dictionary<string, bool> _foldersHref = new Dictionary<string, bool>();
        /// <summary>
        /// Hrefs already given to duplicate-location link items by GetUniqueHrefForDuplicateItem,
        /// kept apart from folder hrefs.
        /// </summary>
        private readonly Dictionary<string, bool> _duplicateItemsHref = new Dictionary<string, bool>();
        /// <summary>
        /// Items waiting for folders that this class builds itself, such as weblog comment
        /// containers and wiki attachment folders. GetFolderItems returns a folder's list and
        /// removes the entry the first time it is asked, so each queued list is handed out once.
        /// </summary>
        private readonly Dictionary<Folder, List<Item>> _folderToItem = new Dictionary<Folder, List<Item>>();
        /// <summary>
        /// Maps a weblog folder to its sibling Comments container. CreateWeblogEntry uses it to
        /// find where comments go, and GetFolderItems drops the entry once the weblog's own items
        /// have been read, so entries must be read before the comments container is visited.
        /// </summary>
        private readonly Dictionary<Folder, Folder> _webLogToWebLogEntryComments = new Dictionary<Folder, Folder>();
        /// <summary>
        /// Set through CustomOptions or CustomOptionsData. Connect refuses to run without it, and
        /// almost every method reads export switches from it.
        /// </summary>
        private CustomOptions _customOptions;
        /// <summary>
        /// Major and minor parts of the configured server version, parsed in Connect. Version
        /// reports them and GetFoldersize passes the major part to the handler.
        /// </summary>
        private int _majorVersion;
        private int _minorVersion;
        private ImageList _imageList;
        private string _strDocuShareAddress;
        /// <summary>
        /// Temporary folder for mail attachments, created only when mail is exported as message
        /// files. It is empty otherwise.
        /// </summary>
        private string _tempMailAttachmentsFolder;
        /// <summary>
        /// Static list that GetRootFolders replaces with a new empty list on each call. Because it
        /// is static, every instance in the process shares it.
        /// </summary>
        public static List<string> ItemsForCheckingDuplicate;
        /// <summary>
        /// Progress indicator polled by the crawl loops for pause and stop. Connect swaps in a
        /// fresh instance, so a stop signaled before Connect does not carry into the next run.
        /// </summary>
        private ProgressStatusIndicator _psi = new ProgressStatusIndicator();

        public Dictionary<string, List<string>> SkippedGroupsWithTheirSubGroupCount { get; set; }
        public Dictionary<string, int> GroupWithMaximumUsers { get; set; }

        /// <summary>
        /// Custom database properties, meaning those not system-defined, grouped by display type
        /// name. AddCustomPropertyToPropertySets fills it, SetObjectProperties copies their values,
        /// and IsCustomProperty uses it to skip UTC conversion. Being static, it is shared by every
        /// instance and cleared on each GetRootFolders.
        /// </summary>
        private static readonly Dictionary<string, List<Property>> _customDbProperties = new Dictionary<string, List<Property>>();
        /// <summary>
        /// System-defined database properties that had no matching entry in the built-in property
        /// set, grouped by display type name. SetObjectProperties always copies these, whatever the
        /// custom-property option says.
        /// </summary>
        private static readonly Dictionary<string, List<Property>> _nonCustomDbProperties = new Dictionary<string, List<Property>>();

        /// <summary>
        /// Links each exported Property to its database definition. The definition supplies the
        /// column name to read, the choice table used to translate stored values, and the default
        /// value used when a row holds nothing.
        /// </summary>
        private static readonly Dictionary<Property, DocusharePropertyDefinition> _dbPropToPropDef = new Dictionary<Property, DocusharePropertyDefinition>();


        /// <summary>
        /// Only the icon list is built here. No database work happens until CustomOptions is set
        /// and Connect succeeds.
        /// </summary>
        public EcmDocuShareDBExporter()
        {
            InitImageList();
        }

        #region IEcmXmlStoreExporter Members

        public string Name
        {
            get { return "DocuShare"; }
        }

        public string Version
        {
            get
            {
                // Joins the parts and reparses them as a float, so major 6 and minor 5 give "6.5",
                // and minor 10 gives "6.10", which parses to 6.1. A string that fails to parse
                // yields 0.
                var version = string.Format("{0}.{1}", _majorVersion, _minorVersion);
                float returnValue = 0f;
                float.TryParse(version, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out returnValue);
                return returnValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        public bool RequiresAuthentication
        {
            get { return false; }
        }

        public bool RequiresOpenAuthentication
        {
            get { return false; }
        }

        public bool RequiresStaThreadModelExport
        {
            // With no options set this reports true. Once options exist it follows the
            // message-file mail option, which the host uses to decide whether export needs a
            // single-threaded apartment.
            get { return _customOptions == null ? true : _customOptions.ExportMailAsMsgFile; }
        }

        public bool SupportsRemoteAccess
        {
            get { return false; }
        }

        public bool SupportLiteExport
        {
            get { return true; }
        }

        public bool SupportFullExport
        {
            get { return true; }
        }

        public bool SupportsFiltering
        {
            get { return false; }
        }

        public bool SupplyFilters
        {
            get { return true; }
        }

        public bool SupportsCounting
        {
            get { return false; }
        }

        public bool SupportsThreads
        {
            get { return false; }
        }


        public bool AppsRunning
        {
            get { return false; }
        }

        public string[] RunningApps
        {
            get { return new string[0]; }
        }

        public string TypePropertyName
        {
            get { return "type"; }
        }

        public bool IsLite { get; set; }

        public bool HasUniqueVersionComments
        {
            get { return true; }
        }

        public bool IsWebLogin
        {
            get { throw new NotImplementedException(); }
        }

        public bool SupportOrFilteringCondition
        {
            get { return false; }
        }

        public bool SupportsPauseResume
        {
            get { return true; }
        }

        public IExecutionReport ExecutionReport
        {
            get { return _executionReport; }
        }

        /// <summary>
        /// Only raises the stop flag. GetFolderItems, its item loop and CreateAndAddFolderToParent
        /// check that flag and return early, so work already inside a create call finishes first.
        /// </summary>
        public IExecutionReport Stop()
        {
            _psi.SignalStop();

            _executionReport.AddEntry(ExecutionReportEntryType.Information, "Execution stopped by user");

            return _executionReport;
        }

        /// <summary>
        /// The indicator is locked while the flag changes, then the base class pauses its waiters.
        /// The loops see the flag on their next check and block in WaitOne.
        /// </summary>
        public void Pause()
        {
            lock (_psi)
                _psi.SignalPause();
            PauseAll();

        }

        /// <summary>
        /// Clears the pause flag under the same lock and then releases the base class waiters, in
        /// that order so a loop woken early does not see the old flag.
        /// </summary>
        public void Resume()
        {
            lock (_psi)
                _psi.SignalResume();
            ResumeAll();

        }

        /// <summary>
        /// Raised by PauseAndResumeDelegate when at least one handler is attached.
        /// </summary>
        public event PauseAndResumeDelegate pauseAndResumeEvent;

        public bool Init()
        {
            return true;
        }

        public bool IsConnected
        {
            get { return IsDBConnected; }
        }

        public bool IsDBConnected
        {
            // ValidateConnection clears the handler when validation reports any error text, so
            // this reads false after a failed check even if one had passed before.
            get { return (_dbHandler != null); }
        }

        public bool IsFolderAnalyzable
        {
            // Set by IsAnalyzableFolder from the base types of the folders last passed to it.
            get { return _analyzerShowStatus; }
        }

        public bool TestConnection(out string errorMessage)
        {
            errorMessage = "";
            // Passes true so the handler refreshes its cached class data, as Connect does.
            return ValidateConnection(true, out errorMessage);
        }

        /// <summary>
        /// Requires CustomOptions to be set first, and the version option must hold at least a
        /// major and a minor part separated by a dot; for example "6.5" gives major 6 and minor 5.
        /// The time zone, progress indicator and temporary folder are prepared before the
        /// connection is checked.
        /// </summary>
        public bool Connect(string connection, string username, string password, bool runAsCommandLine)
        {
            if (_customOptions == null)
            {
                Log.WriteLine(LogLevel.Normal, LOG_NAME, "No custom options were specified");
                _executionReport.AddEntry(ExecutionReportEntryType.Error,"No custom options were specified");
                return false;
            }

            // Must run before any date is exported, because AddPropertyValue converts non-custom
            // dates to UTC through TimeZoneConverter using the zone chosen here.
            SetTimeZoneConverterZoneName();
            _psi = new ProgressStatusIndicator();
            CreateTempFolder();

            _majorVersion = Convert.ToInt32(_customOptions.DocushareVersion.Split('.')[0]);
            _minorVersion = Convert.ToInt32(_customOptions.DocushareVersion.Split('.')[1]);

            string errorMessage = "";
            return ValidateConnection(true,out errorMessage);
        }

        private void SetTimeZoneConverterZoneName()
        {
            // Takes the first map whose Windows zone id equals the configured one and stops. If
            // none matches, the previously selected zone is left as it was.
            foreach (var mapZone in TimeZoneConverter.ZoneStandardMaps.Where(val => val.WindowsTimeZone == _customOptions.TimeZoneInfoId))
            {
                TimeZoneConverter.SelectedStandardTimeZone = mapZone.IANATimeZone;
                break;
            }
        }

        /// <summary>
        /// Builds the database handler that every later read goes through, choosing the class by
        /// server version. The repository check comes first because downloads cannot work without
        /// it.
        /// </summary>
        private bool ValidateConnection(bool updateCache, out string errorMessage)
        {
            errorMessage = "";
            try
            {
                // DownloadDocumentToGivenPhysicalPath uses the repository folder count as a
                // modulus, so a count of zero or less would make every download path fail. Such
                // settings stop validation before any database work.
                if (string.IsNullOrEmpty(_customOptions.DocumentsRepoPath) || _customOptions.RepoFolderCountArchitecture <= 0)
                {
                    errorMessage = "Download of documents requires valid Repo path with valid Repo count Architecture. Please make sure with valid settings.";
                    Log.WriteLine(LogLevel.Normal, LOG_NAME, errorMessage);
                    return false;
                }
                // Compares the version as a decimal: "6.5" is below 7.0 and gets the older
                // handler, while "7.0" or "7.5" gets the current one.
                if(Convert.ToDecimal(_customOptions.DocushareVersion, System.Globalization.CultureInfo.InvariantCulture)<new decimal(7.0))
                {
                    _dbHandler = new DocushareLessThen7DbHandler(_customOptions, LOG_NAME);
                }
                else
                {
                    _dbHandler = new DocushareDBhandler(_customOptions, LOG_NAME);
                }

                // When the handler reports any error text, the handler is discarded and
                // IsDBConnected becomes false. The handler's own true or false result is still
                // what this method returns.
                bool connected = _dbHandler.ValidateDBConnection(updateCache, out errorMessage);
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    Log.WriteLine(LogLevel.Normal, LOG_NAME, errorMessage);
                    _dbHandler = null;
                }
                return connected;
            }
            catch (Exception ex)
            {
                // Any exception while creating or checking the handler is logged and counted as a
                // failed connection rather than thrown.
                Log.WriteLine(LogLevel.Normal, LOG_NAME, "DB connection failed. Please verify DB connection parameters.", ex);
                return false;
            }
        }

        public void Close()
        {
            // Raises stop first so any loop still running returns, then releases resources.
            _psi.SignalStop();

            try {
                // The handler may be null before Connect, and so may its impersonator. Errors
                // while disposing are ignored so the temporary folder is still removed.
                _dbHandler?._impersonator?.Dispose();
            }
            catch (Exception) { }
            
            DeleteTempFolder();
        }

        private void CreateTempFolder()
        {
            if (_customOptions != null && _customOptions.ExportMailMessages && _customOptions.ExportMailAsMsgFile)
            {
                // The folder name is the system temp path plus the current day, month and time,
                // for example a name shaped like 05.11.14.30.12, so repeated runs in the same
                // second share one folder.
                _tempMailAttachmentsFolder = string.Format("{0}{1}", Path.GetTempPath(), DateTime.Now.ToString("dd.MM.HH.mm.ss"));
                Directory.CreateDirectory(_tempMailAttachmentsFolder);
                if (!Directory.Exists(_tempMailAttachmentsFolder))
                    Directory.CreateDirectory(_tempMailAttachmentsFolder);
            }
        }

        private void DeleteTempFolder()
        {
            // Uses the same option test as CreateTempFolder, so a folder is only deleted under the
            // settings that created it. Any delete error is swallowed.
            if (_customOptions != null && _customOptions.ExportMailMessages && _customOptions.ExportMailAsMsgFile)
            {
                try
                {
                    if (!string.IsNullOrEmpty(_tempMailAttachmentsFolder) && Directory.Exists(_tempMailAttachmentsFolder))
                        Directory.Delete(_tempMailAttachmentsFolder);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Must be the first crawl call after Connect: it loads database property definitions into
        /// the static property sets before any Folder is built, and it resets the duplicate-check
        /// list.
        /// </summary>
        public Folder[] GetRootFolders()
        {
            try
            {
                // A failure here is reported as a warning and the root is still returned, but
                // later objects then lack the database properties that failed to load.
                AddCustomPropertyToPropertySets();
            }
            catch (Exception exc)
            {
                Log.WriteLine(LogLevel.Error, LOG_NAME, "Failed reading custom properties", exc);
                _executionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed reading custom properties. Error source: {0} Descriptions: {1}", exc.Source, exc.Message);
            }

            ItemsForCheckingDuplicate = new List<string>();
            try
            {
                // The synthetic root uses the configured server address as its Href and the
                // collection property set, so it has no database row behind it.
                var root = new Folder(null,"Server", _customOptions.ServerAddress, DocuSharePropertySets.CollectionPropertySet, null);
                // The parent-name properties are added to the collection set only once, since the
                // set is static and survives across calls.
                if (_customOptions.AddParentFolderNameProperty && !DocuSharePropertySets.CollectionPropertySet.Contains(DocuShareProperties.ParentFolderNameProperty))
                {
                    DocuSharePropertySets.CollectionPropertySet.AddProperty(DocuShareProperties.ParentFolderNameProperty);
                    DocuSharePropertySets.CollectionPropertySet.AddProperty(DocuShareProperties.GrandParent);
                    DocuSharePropertySets.CollectionPropertySet.AddProperty(DocuShareProperties.GreatParent);
                }

                if (_customOptions.AddParentFolderNameProperty)
                    AddPropertyValue(root, DocuShareProperties.ParentFolderNameProperty, "DocuShare Server");

                AddPropertyValue(root, DocuShareProperties.TitleProperty, "DocuShare Server");
                AddPropertyValue(root, DocuShareProperties.HandleProperty, "Server");
                // An empty handle number tells GetFolderItems to skip the database query for the
                // root.
                AddPropertyValue(root, DocuShareProperties.HandleNum, "");
                // The value -1 marks the synthetic root. GetSubFolders, GetFolderItems and
                // GetFolderACL test for it to use root-level queries or empty results instead of
                // reading a row.
                AddPropertyValue(root, DocuShareProperties.TypeNumProperty, -1);
                AddPropertyValue(root, DocuShareProperties.BaseTypeNumProperty, -1);
                AddPropertyValue(root, DocuShareProperties.RootTypeNumProperty, -1);
                AddTypePropertyValue(root, DocuShareProperties.TypeProperty, "Server");
                AddTypePropertyValue(root, DocuShareProperties.BaseTypeProperty, "Server");
                AddTypePropertyValue(root, DocuShareProperties.RootTypeProperty, "Server");
                return new[] { root };
            }
            catch (Exception exc)
            {
                Log.WriteLine(LogLevel.Error, LOG_NAME,"Failed reading root site", exc);
                _executionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed reading root site. Error source: {0} Descriptions: {1}", exc.Source, exc.Message);
                // On failure the caller gets an array with one null element rather than an empty
                // array.
                return new Folder[1];
            }
        }

        public void GetFolder(Folder folder)
        {
            // Only lite folders are filled here. A folder built in full already has its
            // properties, so nothing is read again.
            if (folder.IsLite)
            {
                string folderHandle = folder.GetPropertyValue(DocuShareProperties.HandleProperty).ToString();
                string folderHandleId = folder.GetPropertyValue(DocuShareProperties.HandleNum).ToString();

                Dictionary<string, object> folderProperties = _dbHandler.GetObjectProperties(folder, null, folderHandle, folderHandleId);
                // Passing true lets custom properties be copied, which CreateContainer skipped
                // when it built the folder lite.
                SetObjectProperties(folder, folderProperties, true);
            }
        }

        public Folder[] GetSubFoldersLite(Folder parent)
        {
            return GetSubFolders(parent, true);
        }

        public Folder[] GetSubFolders(Folder parent)
        {
            return GetSubFolders(parent, false);
        }

        /// <summary>
        /// Returns the child containers of a folder, reading them from the database or, for a wiki,
        /// from folders already attached. Per-child failures are logged and skipped, while a
        /// failure before the loop is reported and rethrown.
        /// </summary>
        public Folder[] GetSubFolders(Folder parent, bool getLite)
        {
            Log.WriteLine(LogLevel.Verbose, LOG_NAME, "Retrieving sub folders of folder '{0}' Handle: {1}", parent.Name, parent.Href);
           
            var folders = new List<Folder>();

            try
            {
                int  parentType = Convert.ToInt32(parent.GetPropertyValue(DocuShareProperties.TypeNumProperty));
                Dictionary<string,string> folderHandleIds = new Dictionary<string, string>();
                // The synthetic root is recognized by its type number -1 and gets the server's
                // top-level container ids.
                if (parentType == -1)
                {
                    folderHandleIds = _dbHandler.GetRootFolderIds();
                }
                else
                {
                    string parentID = parent.GetPropertyValue(DocuShareProperties.HandleNum).ToString();
                    int parentBaseType = Convert.ToInt32(parent.GetPropertyValue(DocuShareProperties.BaseTypeNumProperty));
                    // A wiki's child folders are already attached to it, so they are returned as
                    // they are and the database is not queried.
                    if (_dbHandler.GetDBObjectTypeFromAPIBasedTypeId(parentBaseType) == DocushareDefaultClasses.Wiki)
                    {
                        folders.AddRange(parent.ChildFolders);
                        return folders.ToArray();
                    }
                    else
                    {
                        folderHandleIds = _dbHandler.GetFolderHandleIds(parentID);
                    }
                }
                // Each entry pairs a handle id, the key, with the folder title, the value. The
                // loop blocks here while the export is paused.
                foreach (var folderHandle in folderHandleIds)
                {
                    if (_psi.PausedSignaled)
                    {
                        WaitOne();
                    }
                    try
                    {
                        ReadFolder(parent, folders, folderHandle.Key, folderHandle.Value, getLite);
                    }
                    catch (Exception exc)
                    {
                        Log.WriteLine(LogLevel.Error, LOG_NAME,"Failed reading subfolder with  handle : '{0}' from parent: {1} ", folderHandle, parent.Href, exc);
                        _executionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed reading subfolder with  handle : '{0}' from parent: {1} ", folderHandle, parent.Href, exc);
                    }
                }
            }
            catch (Exception exc)
            {
                Log.WriteLine(LogLevel.Error, LOG_NAME,"Failed reading child collections of {0}", parent.Href, exc);
                _executionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed reading child collections of {0}. Error source: {1}. Descriptions: {2}.", parent.Href, exc.Source, exc.Message);
                // The error is rethrown after reporting, so the caller sees that the whole folder
                // listing failed.
                throw;
            }

            return folders.ToArray();
        }

        /// <summary>
        /// Adds at most one folder for a child container to outFolders, following the
        /// duplicate-location option, and for a weblog also adds its Comments container. A folder
        /// that is its own ancestor is skipped so multi-located containers cannot recurse forever.
        /// </summary>
        private void ReadFolder(Folder parent, List<Folder> outFolders, string handleId, string folderTitle, bool isLite)
        {
            try
            {
                // Stops here if the handle id already appears among the exported ancestors, which
                // would otherwise loop endlessly down a chain of multi-located containers.
                if (CheckFolderAncestors(parent, handleId)) 
                    return;
                
                string folderHandle = _dbHandler.GetHandleFromHandleId(handleId);
                // A subfolder already attached under this parent with the same handle is reused
                // instead of being created twice.
                var folder = parent.GetSubfolderByHref(folderHandle);
                if (folder != null)
                {
                    outFolders.Add(folder);
                    return;
                }

                // If an item under this parent already uses the handle, for example a link made
                // for a duplicate, no folder is made for it.
                if (parent.GetChildItemByHref(folderHandle) != null) // make sure not a child item
                    return;

                bool IsFirstLocation = true;
                // Children of the synthetic root always count as first locations. Deeper children
                // are first only when the database lists this parent as the container's first
                // location.
                if(parent.GetPropertyValue(DocuShareProperties.HandleProperty)?.ToString() != "Server")
                    IsFirstLocation = this.IsFirstLocation(handleId, parent.GetPropertyValue(DocuShareProperties.HandleNum).ToString());
                // OnlyOriginal drops every location but the first, Duplicate builds a full folder in
                // every location, and DuplicateAsLink builds the folder only in the first location
                // and a link item elsewhere.
                if(_customOptions.DuplicateFoldersInLocations ==  DuplicateOption.OnlyOriginal && !IsFirstLocation)
                {
                    return;
                }
                if (IsFirstLocation || _customOptions.DuplicateFoldersInLocations == DuplicateOption.Duplicate)
                {
                    folder = CreateAndAddFolderToParent(folderHandle, handleId, null, parent, folderTitle, isLite);
                }
                else if(!IsFirstLocation && _customOptions.DuplicateFoldersInLocations == DuplicateOption.DuplicateAsLink)
                {
                    Log.WriteLine(LogLevel.Verbose, LOG_NAME, "Same folder exist on current export. Hence creating folder as Aspx link file. '{0}'", handleId);
                    // The link is marked as made during the folder crawl, and folder stays null
                    // here, so nothing is added to outFolders for this location.
                    CreateUrl(handleId, folderHandle, parent, true).IsCreatedDuringFolderCrawl = true;
                }
                
                if (folder != null)
                {
                    outFolders.Add(folder);
                    // The folder's Id becomes its handle rather than its handle id. GetFoldersize
                    // later splits this Id on a dash.
                    folder.Id = folderHandle;
                }

                // Weblogs get a second container beside them to hold entry comments, but only when
                // both weblogs and weblog comments are exported.
                if (folder?.PropertySet == DocuSharePropertySets.WeblogPropertySet)
                {
                    if (_customOptions.ExportWeblog && _customOptions.ExportWeblogComments)
                    {
                        if (!_webLogToWebLogEntryComments.ContainsKey(folder))
                        {
                            // Built in full from the weblog's own handle, with "Comments" appended
                            // to the title, so a weblog titled Team Blog gives a container named
                            // Team Blog Comments before any clash is resolved.
                            Folder weblogEntryCommentContainer = CreateContainer(folderHandle, handleId, parent, folderTitle, false, "Comments");
                            _webLogToWebLogEntryComments.Add(folder, weblogEntryCommentContainer);
                            Talnelio.Common.EcmExporter.PropertyValuePair dataPair = weblogEntryCommentContainer.GetPropertyValuePair("Title");
                            // The Title property copied from the weblog row is overwritten with
                            // the container's own name so the two folders show different titles.
                            weblogEntryCommentContainer.AddPropertyValue(dataPair.Property, weblogEntryCommentContainer.Name);

                            outFolders.Add(weblogEntryCommentContainer);
                            // An empty queued list is registered now. CreateWeblogEntry adds
                            // comment items to it while the weblog's entries are read, and
                            // GetFolderItems hands it out when the container is visited.
                            _folderToItem.Add(weblogEntryCommentContainer, new List<Item>());
                        }

                    }


                }
            }
            catch (Exception)
            {   
                throw;
            }
        }

        private bool IsFirstLocation(string handleId, string parentHandleId)
        {
            // A null first location from the database is treated as first, so such objects are
            // never dropped or turned into links.
            string firstLocation = _dbHandler.GetFirstLocation(handleId);
            return firstLocation == null || firstLocation == parentHandleId;
        }

        /// <summary>
        /// Walks up through ancestors while they are marked exported and compares each one's handle
        /// number with the given handle id. The walk ends at the first ancestor not marked
        /// exported.
        /// </summary>
        private static bool CheckFolderAncestors(Folder parent, string handle)
        {
            for(var ancestor = parent; ancestor!=null && ancestor.Exported; ancestor = ancestor.Parent)
                if(ancestor.GetPropertyValue(DocuShareProperties.HandleNum).ToString()==handle)
                    return true;
            return false;
        }

        public PropertySet GetFilterFields()
        {
            // The returned set is static and shared, so changes to it affect every instance.
            return DocuSharePropertySets.FilterPropertySet;
        }

        public string GetFilterXmlForItem(Item item)
        {
            // Always empty: this exporter builds no filter XML.
            return string.Empty;
        }

        public int GetItemCount(Folder parent)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Returns the items of a folder, either from a queued list or from the database, one
        /// type-specific builder per child. Stop returns null before the read and the partial list
        /// during it; per-item failures are reported and skipped.
        /// </summary>
        public Item[] GetFolderItems(Folder parent, PropertyValuePair[] filters, bool useORcondtion, int numberOfItems)
        {
            if (_psi.StopSignaled)
                return null;
            Log.WriteLine(LogLevel.Verbose, LOG_NAME, "Retrieving items of folder '{0}' Handle: {1}", parent.Name, parent.Href);
            List<Item> items;
            // A queued list is returned once and removed, so a second call for the same folder
            // goes to the database instead.
            if (_folderToItem.ContainsKey(parent) && _folderToItem.TryGetValue(parent, out items))
            {
                _folderToItem.Remove(parent);
                return items.ToArray();
            }
            items = new List<Item>();
            try
            {
                string parentId = parent.GetPropertyValue(DocuShareProperties.HandleNum).ToString();

                // The synthetic root has an empty handle number and therefore yields no items.
                if (!string.IsNullOrEmpty(parentId))
                {
                    foreach (var handleId in _dbHandler.GetAllChildrenHandleIds(parentId, filters))
                    {
                        if (_psi.StopSignaled)
                            return items.ToArray();
                        if (_psi.PausedSignaled)
                            WaitOne();
                        try
                        {
                            bool IsFirstLocation = true;
                            Item item = null;
                            Item[] attachmentItems = null;
                            // The synthetic root's base type is -1, so its children are treated as
                            // first locations without asking the database.
                            if(Convert.ToInt32(parent.GetPropertyValue(DocuShareProperties.BaseTypeNumProperty)) != -1)
                                IsFirstLocation = this.IsFirstLocation(handleId, parent.GetPropertyValue(DocuShareProperties.HandleNum).ToString());
                            if (_customOptions.DuplicateItemsInLocations == DuplicateOption.OnlyOriginal && !IsFirstLocation)
                            {
                                continue;
                            }
                            string handle = _dbHandler.GetHandleFromHandleId(handleId);
                            if (IsFirstLocation || _customOptions.DuplicateItemsInLocations == DuplicateOption.Duplicate)
                            {
                                // Takes the text before the first dash of the handle, which is the
                                // class part used to look up the class.
                                string handleStrippedOfVersion = handle.Split('-')[0];
                                // Maps the class part to its original class name and then to a
                                // zero-padded id, trims the leading zeros and parses the rest; a
                                // lookup value of "002" becomes 2, which is compared with the
                                // DocushareClassIds values below.
                                var itemClass = Convert.ToInt32(_dbHandler.DocushareClassZeroCombinationIds[_dbHandler.DocushareClassOriginalName[handleStrippedOfVersion]].TrimStart('0'));
                                if (itemClass == (int)DocushareDefaultClasses.Document && _customOptions.ExportDocuments)
                                {
                                    // Documents can yield several items, one per exported version,
                                    // so they go into attachmentItems rather than item.
                                    attachmentItems = CreateDocuments(handleId, handle, parent);
                                }
                                else if (itemClass == (int) DocushareDefaultClasses.URL && _customOptions.ExportLink)
                                {
                                    item = CreateUrl(handleId, handle, parent);
                                }
                                else if (itemClass == (int)DocushareDefaultClasses.Bulletin && _customOptions.ExportDiscussions)
                                {
                                    // A bulletin yields the topic followed by its replies,
                                    // flattened into one array.
                                    attachmentItems = CreateBulletin(handleId, handle, parent);
                                }
                                else if (itemClass == (int) DocushareDefaultClasses.WikiPage && _customOptions.ExportWiki)
                                {
                                    // Wiki pages become either an aspx document with the page text
                                    // in properties, or a data item with attachments, depending on
                                    // the option.
                                    if (_customOptions.ExportWikiPageAsAspx)
                                    {
                                        item = ExportAsAspx(handleId, handle, parent);
                                    }
                                    else
                                    {
                                        item = CreateWikiPage(handleId, handle, parent);
                                    }
                                }
                                else if (itemClass == (int)DocushareDefaultClasses.WeblogEntry && _customOptions.ExportWeblog)
                                {
                                    item = CreateWeblogEntry(handleId, handle, parent);
                                }
                                else if (itemClass == (int)DocushareDefaultClasses.Event && _customOptions.ExportCalendars)
                                {
                                    item = CreateEvent(handleId, handle, parent);
                                }
                                else if (itemClass == (int)DocushareDefaultClasses.MailMessage && _customOptions.ExportMailMessages)
                                {
                                    item = CreateMailMessage(handleId, handle, parent);
                                }
                                else
                                {
                                    // Classes with no branch, or whose export option is off, are
                                    // only logged.
                                    Log.WriteLine(LogLevel.Normal, LOG_NAME, "Unhandled DocuShare object type: {0}",
                                        itemClass);
                                }
                            }
                            else if(!IsFirstLocation && _customOptions.DuplicateItemsInLocations ==  DuplicateOption.DuplicateAsLink)
                            {
                                Log.WriteLine(LogLevel.Verbose, LOG_NAME, "Same item exist on current export. Hence creating item as Aspx link file. '{0}'", handleId);
                                // Non-first locations under DuplicateAsLink become forced link
                                // items whose href gets a numbered suffix, so they do not collide
                                // with the original item.
                                item = CreateUrl(handleId, handle, parent, true);
                            }
                            if (item != null)
                            {
                                items.Add(item);
                            }
                            if (attachmentItems != null)
                            {
                                items.AddRange(attachmentItems);
                            }
                        }
                        catch (DataCorruptException dataExc)
                        {
                            // Data corruption is logged at detailed level and reported as an error
                            // with the exception's own message, then the loop goes on to the next
                            // child.
                            Log.WriteLine(LogLevel.Detailed, LOG_NAME, "Failed getting child item of Parent Item : '{0}' Item handle : {1}", parent.Href, handleId, dataExc);
                            _executionReport.AddEntry(ExecutionReportEntryType.Error,dataExc.Message);
                        }
                        catch (Exception exc)
                        {
                            Log.WriteLine(LogLevel.Error, LOG_NAME, "Failed getting child item of Parent Item : '{0}' Item handle : {1}", parent.Href, handleId, exc);
                            // Any other failure for one child is reported as a warning and the
                            // loop continues.
                            _executionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed reading item of collection '{0}' Item handle : {1}", parent.Href, handleId, exc.Message);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Log.WriteLine(LogLevel.Error, LOG_NAME,"Failed reading items of collection {0}", parent.Href, exc);
                _executionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed reading items of collection {0}. Error source: {1}. Descriptions: {2}.", parent.Href, exc.Source, exc.Message);
                // A failure outside the per-child handling still returns whatever was collected so
                // far.
                return items.ToArray();
            }
            // The weblog's comment mapping is dropped once its entries are done, because
            // CreateWeblogEntry only needs it while this weblog's items are read.
            if (_webLogToWebLogEntryComments.ContainsKey(parent))
                _webLogToWebLogEntryComments.Remove(parent);
            
            return items.ToArray();
        }

        public EcmView[] GetViews()
        {
            return null;
        }

        /// <summary>
        /// Writes one item's content to destinationPath\filename: an aspx redirect page for links,
        /// an empty page shell for wiki pages exported as aspx, or a repository copy for documents,
        /// wiki pages and weblog attachments. Other types are reported and return false, as do
        /// exceptions.
        /// </summary>
        public bool DownloadItem(Folder parent, Item item, string destinationPath, string filename, out string errorMessage)
        {
            errorMessage = string.Empty;
            try
            {
                var itemBaseType = Convert.ToInt32(item.GetPropertyValue(DocuShareProperties.BaseTypeNumProperty));
                var itemType = (int)_dbHandler.GetDBObjectTypeFromAPIBasedTypeId(itemBaseType);

                if (itemType == (int)DocushareDefaultClasses.URL)
                {
					string linkFile = Path.Combine(destinationPath, filename);
                    // Only the text before the first ", " is kept, so a value "A, B" writes A as
                    // the redirect target. CreateUrl builds forced links in that form, the item
                    // URL followed by the name.
                    var itemUrls = (item.GetPropertyValue(DocuShareProperties.UrlProperty) as string) ?? "";
                    itemUrls = itemUrls.Split(new[] {", "}, 2, StringSplitOptions.RemoveEmptyEntries)[0];
                    using (FileStream fileStream = File.Create(linkFile))
                    {
                        using (StreamWriter strmWriter = new StreamWriter(fileStream))
                        {
                            // The lines below write a page that redirects to the stored URL
                            // through SharePoint's link content type.
                            strmWriter.WriteLine("<%@ Assembly Name='Microsoft.SharePoint, Version=12.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c' %>");
                            strmWriter.WriteLine("<%@ Register TagPrefix='SharePoint' Namespace='Microsoft.SharePoint.WebControls' Assembly='Microsoft.SharePoint' %>");
                            strmWriter.WriteLine("<%@ Import Namespace='System.IO' %>");
                            strmWriter.WriteLine("<%@ Import Namespace='Microsoft.SharePoint' %>");
                            strmWriter.WriteLine("<%@ Import Namespace='Microsoft.SharePoint.Utilities' %>");
                            strmWriter.WriteLine("<%@ Import Namespace='Microsoft.SharePoint.WebControls' %>");
                            strmWriter.WriteLine("<html xmlns:mso=\"urn:schemas-microsoft-com:office:office\" xmlns:msdt=\"uuid:C2F41010-65B3-11d1-A29F-00AA00C14882\">");
                            strmWriter.WriteLine("<Head> <META Name='progid' Content='SharePoint.Link'>");
                            strmWriter.WriteLine("<!--[if gte mso 9]><xml><mso:CustomDocumentProperties>");
                            strmWriter.WriteLine("<mso:ContentType msdt:dt=\"string\">Link to a Document</mso:ContentType>");
                            strmWriter.WriteLine("<mso:URL msdt:dt=\"string\">{0}</mso:URL>", itemUrls);
                            strmWriter.WriteLine("</mso:CustomDocumentProperties></xml><![endif]-->");
                            strmWriter.WriteLine("</head><body>");
                            strmWriter.WriteLine("<form id='Form1' runat='server'>");
                            strmWriter.WriteLine("<SharePoint:UrlRedirector id='Redirector1' runat='server' />");
                            strmWriter.WriteLine("</form>");
                            strmWriter.WriteLine("</body>");
                            strmWriter.WriteLine("</html>");
                            strmWriter.Flush();
                            strmWriter.Close();
                        }
                        fileStream.Close();
                    }
                    return true;

                }

                // The wiki page text itself is not written to the file. ExportAsAspx stored it in
                // the WikiField or PageContent property, and the file only provides the page shell
                // for the chosen library type.
                if (itemType == (int)DocushareDefaultClasses.WikiPage && _customOptions.ExportWikiPageAsAspx)
                {
					string tempPath = Path.Combine(destinationPath, filename);
                    if (_customOptions.ExportedWikiPageLibraryList == LibraryType.WikiPageLibrary)
                        CreatePageForWikiPageLibrary(tempPath);
                    else
                        CreatePageForPageLibrary(tempPath, filename);
                    return true;
                }
                Log.WriteLine(LogLevel.Normal, LOG_NAME, "Downloading item '{0}' (Handle: {1}). Type: {2}.", item.Name, item.Href, itemType);
                switch (itemType)
                {
                    case (int)DocushareDefaultClasses.Document:
                    case (int)DocushareDefaultClasses.WikiPage:
                    case (int)DocushareDefaultClasses.WeblogEntry:
                        DownloadDocumentToGivenPhysicalPath(destinationPath, filename, item.Href);
                        return true;
                }
                // Reached for types with no download path, such as events or bulletins. The item
                // is reported as a warning and false is returned.
                Log.WriteLine(LogLevel.Normal, LOG_NAME, "Failed downloading item {0}.", item.Name, new Exception("Failed to download an item."));
                _executionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed downloading item {0}.", item.Name);
            }
            catch (Exception exc)
            {
                // Exceptions, including those rethrown from the repository copy, are logged here
                // and turn into a false result without a report entry.
                Log.WriteLine(LogLevel.Normal, LOG_NAME, "Failed downloading item '{0}' Handle: {1}", item.Name, item.Href, exc);
            }
            return false;
        }

        /// <summary>
        /// Works out where a document's content lives in the file repository and copies it to
        /// destinationPath\filename through the handler. A missing source is only logged; other
        /// failures are reported and rethrown.
        /// </summary>
        private void DownloadDocumentToGivenPhysicalPath(string destinationPath, string filename, string itemHandle)
        {
            string filePath = "";
            try
            {
                string filePhysicalPath = Path.Combine(destinationPath, filename);
                string folderPath = "";
                // Keeps the part before the first slash, removing the version suffix that
                // CreateDocumentWithDbProperties adds to versioned hrefs; "Document-42/3" gives
                // "Document-42".
                string handleId = _dbHandler.GetHandleIdFromHandle(itemHandle.Split('/')[0]);
                var handleIndex = _dbHandler.GetHandleIndexFromHandleId(handleId);
                // The subfolder is the handle index modulo the repository folder count, padded to
                // three digits: index 1234 with count 100 gives 34, so the path is the repo path
                // followed by \b034\File-1234.
                folderPath = string.Format(Path.Combine(_customOptions.DocumentsRepoPath, "b{0}", "File-{1}"), (Convert.ToInt32(handleIndex) % _customOptions.RepoFolderCountArchitecture).ToString("D3"), handleIndex);
                filePath = _dbHandler.CopyFileFromRepositoryToFileStore(itemHandle, filePhysicalPath, folderPath);
                // An empty result from the copy means the source file was not found; this is
                // logged but not thrown, so DownloadItem still returns true.
                if(!string.IsNullOrEmpty(filePath))
                {
                    Log.WriteLine(LogLevel.Normal, LOG_NAME, "Download succeeded item using Repo. Main Directory: '{0}', File Path: '{1}', Doc Handle: {2}", folderPath, filePath, itemHandle);
                }
                else
                {
                    Log.WriteLine(LogLevel.Normal, LOG_NAME, "Document Source file path doesnot exists. Main Directory: '{0}', File Path: '{1}', Doc Handle: {2}", folderPath, filePath, itemHandle);
                }
            }
            catch (Exception ex)
            {                                    
                Log.WriteLine(LogLevel.Normal, LOG_NAME, "Failed downloading item handle '{0}' using file path. File path : {1}", itemHandle, filePath, ex);
                _executionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed downloading item handle '{0}' using file path. File path: {1}", itemHandle, filePath);
                // Rethrown after reporting, so DownloadItem logs the failure and
                // DownloadAttachment returns false.
                throw;
            }           
        }

        public bool DownloadAttachments(Item item, string destinationBasePath, string destinationFolder, bool useRealNames)
        {
            // False when any attachment failed; the others are still downloaded.
            bool downloaded = true;
            try
            {
                string fullDestinationFolder = Path.Combine(destinationBasePath, destinationFolder);
                // Each attachment's Id holds the handle given to AddAttachment, which is what
                // DownloadAttachment passes on as the repository handle.
                foreach (Talnelio.Common.EcmExporter.Attachment attachment in item.Attachments)
                {
					if (_psi.PausedSignaled)
					{
						this.WaitOne();
					}
                    // Each attachment is saved under a new GUID, so attachments with the same
                    // title never overwrite one another on disk.
                    string attachmentName = Guid.NewGuid().ToString();
                    downloaded &= DownloadAttachment(item.Name, attachment.Id, fullDestinationFolder, attachmentName);
                }
            }
            catch (Exception exc)
            {
                // Failures are reported and return false. A single attachment failure does not
                // reach this block, because DownloadAttachment turns its own exceptions into
                // false.
                Log.WriteLine(LogLevel.Normal, LOG_NAME, "Failed to download attachments for item '{0}' (Id: {1})", item.Name,
                    item.GetPropertyValue(DocuShareProperties.HandleProperty).ToString(), exc);
                _executionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed to download attachments for item '{0}'. See log for details.", item.Name);
                return false;
            }
            return downloaded;
        }

        public bool DownloadItem(string uniqueId, string destinationPath, string filename)
        {
            throw new NotImplementedException("Download Item not implemented");
        }

        public bool DownloadAttachment(string itemId, string attachmentId, string destinationPath, string filename)
        {
            try
            {
                // The attachment id is a document handle, so this is the same repository copy used
                // for documents.
                DownloadDocumentToGivenPhysicalPath(destinationPath, filename, attachmentId);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Builds a folder for a container handle and gives it a unique name under parent. Full
        /// builds read every property; lite builds read only the class metadata, leaving the rest
        /// to GetFolder.
        /// </summary>
        private Folder CreateContainer(string handle, string handleId, Folder parent, string folderTitle, bool isLite, string postfixforFolder = null)
        {
            try
            {
                Dictionary<string, object> currentItemProperties = new Dictionary<string, object>();
                if (!isLite)
                {
                    currentItemProperties = _dbHandler.GetObjectProperties(parent, null, handle, handleId);
                }
                else
                {
                    string itemType, fileName;
                    // Fills only the class fields needed to choose a property set; the type and
                    // file name outputs are not used here.
                    _dbHandler.ComputeClassMetadata(currentItemProperties, handleId, out itemType, out fileName);
                }
                // The postfix is joined after a space, so title Team Blog with postfix Comments
                // gives Team Blog Comments, and ComputeValidFileName then makes it unique among
                // parent's entries without requiring an extension.
                string validFolderName = ComputeValidFileName(folderTitle + " " + postfixforFolder, null, handle, parent, true);
                // The property set comes from the handle's class, resolved through
                // GetPropertySet's three-step lookup.
                PropertySet propSet = GetPropertySet(_dbHandler.GetHandleClassFromHandle(handle).ToString());
                return CreateContainer(handle, validFolderName, parent, currentItemProperties, propSet, isLite);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private Folder CreateContainer(string handle, string validFolderName, Folder parent, Dictionary<string, object> currentItemProperties, PropertySet propSet, bool isLite)
        {
            try
            {
                // GetFolderHref adds a numbered suffix when the same handle was already used for
                // another folder.
                var folder = new Folder(parent, validFolderName, GetFolderHref(handle), propSet);
                folder.IsLite = isLite;
                // Custom properties are copied only for full builds. Lite folders get them later
                // when GetFolder reloads the row.
                SetObjectProperties(folder, currentItemProperties, !isLite);
                return folder;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds one Document per exported version of a document, or one Document when there are
        /// no versions or versions are off. Expired documents give an empty array,
        /// DataCorruptException is rethrown, and other failures give whatever was built.
        /// </summary>
        private Item[] CreateDocuments(string handleId, string handle, Folder parent)
        {
            var docs = new List<Item>();
            // The class part of the handle, the text before its first dash, picks the property set
            // for every version.
            string handleClass = handle.Split('-')[0];
            try
            {
                Dictionary<string, object> currentItemProperties = _dbHandler.GetObjectProperties(parent, handle, handleClass, handleId);
                if (IsExpired(currentItemProperties))
                    return docs.ToArray();
                // The title and original file name are read by key, so a row missing either throws
                // and lands in the warning handler below.
                string title = currentItemProperties[DocushareGlobalPropeties.title.ToString()].ToString();
                string originalFileName = currentItemProperties[DocushareGlobalPropeties.original_file_name.ToString()].ToString();
                string validDocName = ComputeValidFileName(GetFileNameUsingOptions(title,originalFileName), title, handle, parent, false);
                string versionId = "1";
                bool hasMultipleVersions = false;
                Dictionary<string, Dictionary<string, object>> versions = new Dictionary<string, Dictionary<string, object>>();
            
                // A non-empty preferred version id marks the document as versioned. The out value
                // is overwritten and not read afterwards.
                string prefferdVersionId = _dbHandler.GetPreferredVersionId(handleId, out versionId);
                if (!string.IsNullOrEmpty(prefferdVersionId))
                {
                    hasMultipleVersions = true;
                    versions = _dbHandler.GetChildrenProperties(parent, handle, handleId, DocushareDefaultClasses.Version.ToString(), LinkType.Version);
                    Dictionary<string, object> preferredVersionDictionary = _dbHandler.GetObjectProperties(parent, handle, DocushareDefaultClasses.Version.ToString(), prefferdVersionId);
                    Dictionary<string, object> itemBasedOnOption = currentItemProperties;
                  
                    string lastVersion = null, firstVersion = null;
                    // The code relies on the enumeration order of versions: the first key is kept
                    // as lastVersion and the final key as firstVersion, so the dictionary is
                    // treated as newest first.
                    foreach (string verionHandleID in versions.Keys)
                    {
                        if (lastVersion == null)
                            lastVersion = verionHandleID;
                        firstVersion = verionHandleID;
                        // Exactly the versions whose version handle matches the preferred
                        // version's are flagged preferred; all others are flagged false.
                        if (versions[verionHandleID][DocushareGlobalPropeties.version_handle.ToString()].ToString() == preferredVersionDictionary[DocushareGlobalPropeties.version_handle.ToString()].ToString())
                        {
                            versions[verionHandleID][DocushareGlobalPropeties.isPreferred.ToString()] = true;
                        }
                        else
                        {
                            versions[verionHandleID][DocushareGlobalPropeties.isPreferred.ToString()] = false;
                        }
                    }

                    // The name can come from the first, the last or the preferred version. With
                    // none of these options set, the item row keeps supplying the name.
                    if (_customOptions.UseFirstVersionForName)
                        itemBasedOnOption = versions[firstVersion];
                    else if (_customOptions.UseLastVersionForName)
                        itemBasedOnOption = versions[lastVersion];
                    else if (_customOptions.UsePreferredVersionForName)
                        itemBasedOnOption = preferredVersionDictionary;
                    
                    // The item row takes the version fields of the latest version, so the single
                    // document built below, or the first one in the loop, carries the latest
                    // version's handle, URL, number and comments.
                    currentItemProperties[DocushareGlobalPropeties.version_handle.ToString()] = versions[lastVersion][DocushareGlobalPropeties.version_handle.ToString()];
                    currentItemProperties[DocushareGlobalPropeties.version_handle_num.ToString()] = versions[lastVersion][DocushareGlobalPropeties.version_handle_num.ToString()];
                    currentItemProperties[DocushareGlobalPropeties.version_url.ToString()] = versions[lastVersion][DocushareGlobalPropeties.version_url.ToString()];
                    currentItemProperties[DocushareGlobalPropeties.version_number.ToString()] = versions[lastVersion][DocushareGlobalPropeties.version_number.ToString()];
                    currentItemProperties[DocushareGlobalPropeties.item_url.ToString()] = versions[lastVersion][DocushareGlobalPropeties.item_url.ToString()];
                    currentItemProperties[DocushareGlobalPropeties.revision_comments.ToString()] = versions[lastVersion][DocushareGlobalPropeties.revision_comments.ToString()];
                    title = FileUtil.GetValidFileSystemName(itemBasedOnOption[DocushareGlobalPropeties.title.ToString()].ToString());
                    originalFileName = itemBasedOnOption[DocushareGlobalPropeties.original_file_name.ToString()].ToString();
                    validDocName = ComputeValidFileName(GetFileNameUsingOptions(title,originalFileName), title, handle, parent, false);
                    hasMultipleVersions = true;
                }
                else
                {
                    currentItemProperties[DocushareGlobalPropeties.isPreferred.ToString()] = true;
                }
                // One Document is enough when there are no versions, versions are switched off, or
                // at most one version is wanted.
                if (!hasMultipleVersions || _customOptions.ExportVersions == false || _customOptions.MaxNosOfVersions == 1)
                {
                    Log.WriteLine(LogLevel.Detailed, LOG_NAME, "Creating Document (no versions) - DB. HanldleId: {0}", handleId);
                    var document = CreateDocumentWithDbProperties(parent,validDocName, handle, handleClass, currentItemProperties);
                    docs.Add(document);
                }
                else
                {
                    Log.WriteLine(LogLevel.Detailed, LOG_NAME, "Getting document versions - DB. Handle: " + handle);
                    int counter = 0;
                    for (int i = 0; i < versions.Keys.Count; i++)
                    {
                        if (_psi.PausedSignaled)
                            WaitOne();
                        // A maximum of 0 means no limit. With a maximum of 3 and five versions,
                        // only the first three keys in enumeration order are built.
                        if (_customOptions.MaxNosOfVersions == 0 || counter < _customOptions.MaxNosOfVersions)
                        {
                            string versionHandleId = versions.Keys.ToList()[i];
                            // Index 0 uses the item row, which now holds the latest version's
                            // fields, so the first document carries both item-level and version
                            // data.
                            Dictionary<string, object> versionProperty = i == 0 ? currentItemProperties : versions[versionHandleId];
                            try
                            {
                                var docVersion = CreateDocumentWithDbProperties(parent, validDocName, handle, handleClass, versionProperty);
                                docs.Add(docVersion);
                            }
                            catch (Exception ex)
                            {
                                string dictionaryString = "";
                                Log.WriteLine(LogLevel.Detailed, LOG_NAME, "Creating document (version) - DB.Handle: " + handle + ", version handle Id: " + versionHandleId);
                                dictionaryString = _dbHandler.GetResultStringOfDictionary(currentItemProperties,"CurrentItem Properties",dictionaryString);
                                dictionaryString = _dbHandler.GetResultStringOfDictionary(versionProperty,"Version Properties",dictionaryString);
                                Log.WriteLine(LogLevel.Detailed, LOG_NAME, "Doc Properties: {0}", dictionaryString, ex);
                            }
                            counter++;
                        }
                    }
                }

            }
            catch (DataCorruptException)
            {
                // Rethrown so GetFolderItems reports it as an error with its own message.
                throw;
            }
            catch (Exception exc)
            {
                Log.WriteLine(LogLevel.Error, LOG_NAME,"Failed creating document. Handle: " + handle, exc);
                _executionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed creating document. Handle: " + handle);
            }
            return docs.ToArray();
        }
        /// <summary>
        /// With the title option on, the title is used and the original extension is appended when
        /// the two extensions differ, ignoring case: title Report with report.PDF gives Report.PDF,
        /// while title Report.pdf keeps its name. Without the option, the original file name is
        /// used as it is.
        /// </summary>
        private string GetFileNameUsingOptions(string title, string orginalFileName)
        {
            string fileNameToUse = string.Empty;
            if (_customOptions.UseTitleForName)
            {
                fileNameToUse = title;
                string originalExtension = Path.GetExtension(orginalFileName);
                string currentExtension = Path.GetExtension(fileNameToUse);
                if (originalExtension.ToLower() != currentExtension.ToLower())
                    fileNameToUse = fileNameToUse + originalExtension;
            }
            else
            {
                fileNameToUse = orginalFileName;
            }

            return fileNameToUse;
        }

        /// <summary>
        /// Builds a link item. With force set, the row is made to look like a URL object whose url
        /// is the item's own URL followed by ", " and its name, which DownloadItem later splits;
        /// this is how duplicate locations become links.
        /// </summary>
        private Item CreateUrl(string handleId, string handle, Folder parent, bool force = false)
        {
            try
            {
                Log.WriteLine(LogLevel.Detailed, LOG_NAME, "Creating Url item Handle: '{0}'", handle);
                Item item;

                Dictionary<string, object> properties = _dbHandler.GetObjectProperties(parent, handle, handle, handleId);
                string name = DocuShareUtils.GetValidSPSFileName(properties[DocushareGlobalPropeties.title.ToString()].ToString());

                if(force)
                {
                    properties[DocushareGlobalPropeties.base_class_id.ToString()] = 7;   // DocushareApiTypes.URL
                    properties[DocushareGlobalPropeties.url.ToString()] = properties[DocushareGlobalPropeties.item_url.ToString()] + ", " + name;
                }

                // Forced links always use the URL property set. Other links use the set for the
                // row's class name.
                PropertySet propertySet = force
                    ? GetPropertySet(DocushareDefaultClasses.URL.ToString())
                    : GetPropertySet(properties[DocushareGlobalPropeties.handle_class_name.ToString()].ToString());

                // Either the aspx option or force makes the link a Document saved as an .aspx
                // file. Otherwise it stays a DataItem.
                if (_customOptions.ExportUrlAsAspx | force)
                {
					// GetUnusedName picks a free name in parent ending in .aspx, so a second link
					// named Home becomes a different name rather than a clash.
					name = parent.GetUnusedName(name + ".aspx", name, ".aspx");
                    // Forced links get a numbered href so they never share the original object's
                    // handle.
                    item = new Document(parent, name, force ? this.GetUniqueHrefForDuplicateItem(handle) : handle, propertySet, null, string.Empty, string.Empty,false, false);
                }
                else
                {
                    item = new DataItem(parent, name, handle, propertySet, handle, string.Empty);
                }

                SetObjectProperties(item, properties);
                return item;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reads the topic row and returns the topic followed by all its replies, flattened
        /// depth-first.
        /// </summary>
        private Item[] CreateBulletin(string handleId, string handle, Folder parent)
        {
            try
            {
                Log.WriteLine(LogLevel.Detailed, LOG_NAME, "Creating Bulletin item Handle: '{0}'", handle);
                Dictionary<string, object> properties = _dbHandler.GetObjectProperties(parent, null, handle, handleId);
                PropertySet propSet = GetPropertySet(properties[DocushareGlobalPropeties.handle_class_name.ToString()].ToString());
                return CreateBuletinItem(propSet, handle, parent, properties);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Builds a DataItem for one bulletin row, then recurses into each reply, passing this
        /// item's handle as the reply's last constructor argument. The result is this item followed
        /// by its replies depth-first.
        /// </summary>
        private Item[] CreateBuletinItem(PropertySet propset, string mainItemHandle, Folder parentFolder, Dictionary<string, object> currentItemProperties)
        {
            try
            {
                var discussions = new List<Item>();
                string name = DocuShareUtils.GetValidSPSFileName(currentItemProperties[DocushareGlobalPropeties.title.ToString()].ToString());
                var bulletinItem = new DataItem(parentFolder, name, currentItemProperties[DocushareGlobalPropeties.handle.ToString()].ToString(), propset, currentItemProperties[DocushareGlobalPropeties.handle.ToString()].ToString(), mainItemHandle);
                SetObjectProperties(bulletinItem, currentItemProperties);
                discussions.Add(bulletinItem);
                string prevHandle = currentItemProperties[DocushareGlobalPropeties.handle.ToString()].ToString();
                // Replies are read by this item's handle id, with the class part of its handle as
                // the class to read.
                foreach (var discussion in _dbHandler.GetChildrenProperties(parentFolder,null, currentItemProperties[DocushareGlobalPropeties.handle_id.ToString()].ToString(), prevHandle.Split('-')[0], LinkType.Bulletin).Values)
                {
                    discussions.AddRange(CreateBuletinItem(propset, prevHandle, parentFolder, discussion));
                }

                // Documents linked as attachments are added by title, with the document handle as
                // the attachment id that DownloadAttachments later copies.
                foreach (var document in _dbHandler.GetChildrenProperties(parentFolder, null, currentItemProperties[DocushareGlobalPropeties.handle_id.ToString()].ToString(), DocushareDefaultClasses.Document.ToString(), LinkType.attach).Values)
                {
                    bulletinItem.AddAttachment(document[DocushareGlobalPropeties.title.ToString()].ToString(), string.Empty, document[DocushareGlobalPropeties.handle.ToString()].ToString());
                }
                return discussions.ToArray();
            }
            catch (Exception)
            {
                throw;
            }


        }

        /// <summary>
        /// The page becomes a DataItem with its attached documents added as attachments.
        /// </summary>
        private DataItem CreateWikiPage(string handleId, string handle, Folder parent)
        {
            try
            {
                Log.WriteLine(LogLevel.Detailed, LOG_NAME, "Creating wiki page as data item. Handle: '{0}'", handle);
                return CreateDataItemBasedOnHandle(handleId, handle, parent, true);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds an aspx Document for a wiki page and stores the page text, rewritten for the
        /// target, in its WikiField or PageContent property. Attachments become Documents in a
        /// sibling folder whose items are queued for GetFolderItems, and [[title]] references to
        /// them turn into links.
        /// </summary>
        private Item ExportAsAspx(string handleId, string handle, Folder parent)
        {
            Log.WriteLine(LogLevel.Detailed, LOG_NAME, "Creating wiki page as Aspx. Handle: '{0}'", handle);
            Dictionary<string, object> properties = _dbHandler.GetObjectProperties(parent, null, handle, handleId);
            PropertySet propertySet = GetPropertySet(properties[DocushareGlobalPropeties.handle_class_name.ToString()].ToString());
            string title = DocuShareUtils.GetValidSPSFileName(properties[DocushareGlobalPropeties.title.ToString()].ToString());
			string name = parent.GetUnusedName(title + ".aspx", title, ".aspx");
            Document aspxDoc = new Document(parent, name, handle, propertySet, null, string.Empty, string.Empty, false, false);
            SetObjectProperties(aspxDoc, properties);
            string description = properties[DocushareGlobalPropeties.description.ToString()].ToString();
            // This folder name also forms the image paths written below, so the two must stay the
            // same.
            string attachmentParent = "Attachments of " + title;
            var attachments = _dbHandler.GetChildrenProperties(parent, null, handleId, DocushareDefaultClasses.Document.ToString(), LinkType.attach);
            if (attachments.Count > 0)
            {
				var attachmentTitles = new List<string>();
				bool isDuplicateAttachment = false;
				
                Folder attachmentParentfolder = null;
				var attachmentItems = new List<Item>();
				int counter = 1;
				var attachmentFileNameDictionary = new Dictionary<Item, string>();
				string prevAttachmentTitle = string.Empty;
                foreach (var attachment in attachments)
                {
                    if (_psi.PausedSignaled)
                        WaitOne();
                    // The attachment folder is made only when there is at least one attachment,
                    // from the page's own handle and property rows, using the parent's property
                    // set.
                    if (attachmentParentfolder == null)
                    {
                        attachmentParentfolder = CreateContainer(handle, attachmentParent, parent, properties, parent.PropertySet, false);
                        PropertyValuePair dataPair = attachmentParentfolder.GetPropertyValuePair("Title");
                        // Title is overwritten with the folder's name so it does not carry the
                        // wiki page's title.
                        attachmentParentfolder.AddPropertyValue(dataPair.Property, attachmentParent);
                    }
                    try
                    {
                        PropertySet docPropSet = GetPropertySet("Document");
						string attachmentHandle = attachment.Value[DocushareGlobalPropeties.handle.ToString()].ToString();
						// The repository row supplies the attachment's original file name, which
						// is used when titles clash.
						Dictionary<string, object> containerProperties =
						_dbHandler.GetDocRepo(attachmentHandle);
						string attachmentFileName = containerProperties[DocushareGlobalPropeties.originalName.ToString()].ToString();
						string attachmentTitle = attachment.Value[DocushareGlobalPropeties.title.ToString()].ToString();
						var attachmentDoc =
						   CreateDocumentWithDbProperties(attachmentParentfolder, attachmentTitle,attachmentHandle,
						   attachment.Value[DocushareGlobalPropeties.handle_class_name.ToString()].ToString(),
							  attachment.Value);
						// From the second attachment on, titles are compared with those already
						// kept. attachmentTitles runs in step with attachmentItems, so an index
						// found in one is removed from both.
						if (attachmentItems.Count > 0)
						{
							if (string.Compare(attachmentTitle, attachmentFileName) == 0)
							{
								//If title is attachment title file name then its previous duplicates needs to verified and settot filename instead of title
								int prevItemIndex = attachmentTitles.IndexOf(attachmentTitle);
								if (prevItemIndex > -1)
								{
												attachmentItems.RemoveAt(prevItemIndex);
												attachmentTitles.RemoveAt(prevItemIndex);
												attachmentDoc.Name = attachmentFileName;
												attachmentItems.Add(attachmentDoc);
												attachmentTitles.Add(attachmentTitle);
												isDuplicateAttachment = true;
								}
								else
								{
									isDuplicateAttachment = false;
								}
							}
							else
							{
								if (attachmentTitles.Contains(attachmentTitle))
								{
									if (prevAttachmentTitle == attachmentTitle)
									{
										int prevItemIndex = attachmentTitles.IndexOf(attachmentTitle);
										if (prevItemIndex > -1)
										{
											attachmentItems.RemoveAt(prevItemIndex);
											attachmentTitles.RemoveAt(prevItemIndex);
											attachmentDoc.Name = attachmentFileName;
											attachmentItems.Add(attachmentDoc);
											attachmentTitles.Add(attachmentTitle);
											this._executionReport.AddEntry(ExecutionReportEntryType.Error, "Duplicate title of attachments is found {0} and only one attachment is exported because both file has same content ", attachmentTitle);
											Talnelio.Common.Log.WriteLine(LogLevel.Normal, LOG_NAME, "Duplicate title is found {0}", attachmentTitle);
										}
										isDuplicateAttachment = false;
									} 
								}
								else if (attachmentTitles.Count > 0)
								{
									// When a new title's document name appears inside a name
									// already recorded, a counter goes before the extension: with
									// a.pdf already recorded, the new document becomes a1.pdf, and
									// the counter keeps rising for later clashes on this page.
									int  lastIndex = attachmentDoc.Name.LastIndexOf('.');
									string NewName = "";
									if (lastIndex > 0)
									{
										string extension = attachmentDoc.Name.Substring(lastIndex);
										foreach (string attachmentNameTitle in attachmentFileNameDictionary.Values)
										{
											if (attachmentNameTitle.Contains(attachmentDoc.Name))
											{
												NewName = attachmentDoc.Name.Substring(0, lastIndex) + counter.ToString() + extension;
												attachmentDoc.Name = NewName;
												counter++;
											}
										}
										if (counter > 1)
										{
											Talnelio.Common.Log.WriteLine(LogLevel.Normal, LOG_NAME, "Duplicate attachments  name count are {0}", counter);
											this._executionReport.AddEntry(ExecutionReportEntryType.Error, "Duplicate title of attachments is found {0}  with different filename  file has same content ", attachmentTitle);
										}
									}
								  
									isDuplicateAttachment = false;
								}
							}
						}
						// Each [[title]] reference in the page text becomes an anchor to the
						// attachment's item URL followed by a rule: [[spec.pdf]] becomes a link
						// reading spec.pdf.
						var attachmentLinkUrl = attachment.Value[DocushareGlobalPropeties.item_url.ToString()];
						var attachmentLink = "<a href =\"" + attachmentLinkUrl + "\"> " + attachmentTitle + " </a>";
                        description = description.Replace("[[" + attachmentTitle + "]]", attachmentLink + "<hr>");
						if (!attachmentTitles.Contains(attachmentTitle))
							prevAttachmentTitle = attachmentTitle;
						else
							_executionReport.AddEntry(ExecutionReportEntryType.Error, "Duplicate title of attachments is found {0} and only one attachment is exported because both file has same content", attachmentTitle);
						if (!isDuplicateAttachment)
						{
							attachmentItems.Add(attachmentDoc);
							attachmentTitles.Add(attachmentTitle);

						}
						// Every attachment's final name is recorded, including ones not kept, so
						// later renames check against all names seen.
						attachmentFileNameDictionary.Add(attachmentDoc, attachmentDoc.Name);
                        SetObjectProperties(aspxDoc, properties);
                    }
                    catch (Exception)
                    {
                        
                        throw;
                    }
                }
                // The attachments are handed to GetFolderItems through the queue when it visits
                // this folder.
                if (attachmentParentfolder != null)
                    _folderToItem.Add(attachmentParentfolder, attachmentItems);
            }
            StringBuilder descriptionBuilder = new StringBuilder();
            descriptionBuilder.Append("<p>" + title + "</p>");
            // Matches are taken from the text as it was before this loop, and each replacement
            // changes description in place.
            foreach (Match internalLinkMatch in InteternalLink.Matches(description))
            {
                if (internalLinkMatch.Groups[0].Value.Contains("[["))
                {
                    string curreMatchValue = internalLinkMatch.Groups[0].Value;
                    int counterStart = curreMatchValue.IndexOf("[[");
                    int counterEnd = curreMatchValue.IndexOf("]]");
                    if (counterStart > -1)
                    {
                        // Takes the text between the first [[ and ]] of the paragraph and doubles
                        // it around a pipe, so [[Home]] becomes [[Home|Home]]. Replace acts on
                        // every occurrence of that text within the paragraph.
                        string interalLinkValue = curreMatchValue.Substring(counterStart + 2, counterEnd - counterStart - 2);
                        curreMatchValue = curreMatchValue.Replace(interalLinkValue, interalLinkValue + "|" + interalLinkValue);
                        description = description.Replace(internalLinkMatch.Groups[0].Value, curreMatchValue);
                    }
                }
            }
            // Horizontal-rule markers of four dashes are removed from the page text.
            descriptionBuilder.Append(description.Replace("----", string.Empty));

            foreach (Match imageLinkMatch in ImageLink.Matches(descriptionBuilder.ToString()))
            {
                int counterStart = imageLinkMatch.Groups[0].Value.IndexOf(":");
                int counterEnd = imageLinkMatch.Groups[0].Value.IndexOf("}");
                if (counterStart > -1)
                {
                    // The name between the colon and the closing brace becomes an image path in
                    // the attachment folder: {image:pic.png} on a page titled Plan becomes an img
                    // tag with source {#LIST:URL}/Attachments of Plan/pic.png, followed by a rule.
                    string imageName = imageLinkMatch.Groups[0].Value.Substring(counterStart+1, counterEnd-counterStart-1);
                    descriptionBuilder = descriptionBuilder.Replace(imageLinkMatch.Groups[0].Value, "<Img Src=\"{#LIST:URL}/" + attachmentParent + "/" + imageName + "\"><hr>");
                }
            }

            // A wiki page library keeps the text in WikiField. A page library also needs a layout,
            // so it gets EnterpriseWiki.aspx plus PageContent. Any other library type gets
            // neither.
            if (_customOptions.ExportedWikiPageLibraryList == LibraryType.WikiPageLibrary)
            {
                AddPropertyValue(aspxDoc, DocuShareProperties.WikiField, descriptionBuilder);
            }
            else if(_customOptions.ExportedWikiPageLibraryList == LibraryType.PageLibrary)
            {
                AddPropertyValue(aspxDoc, DocuShareProperties.PageLayout, "EnterpriseWiki.aspx");
                AddPropertyValue(aspxDoc, DocuShareProperties.PageContent, descriptionBuilder);
            }
            return aspxDoc;
        }

        /// <summary>
        /// Builds the entry as a DataItem with attachments. When comments are exported and the
        /// weblog has a Comments container, each comment becomes a DataItem in a per-entry
        /// subfolder and is added to the container's queued items.
        /// </summary>
        private DataItem CreateWeblogEntry(string handleId, string handle, Folder parent)
        {
            Log.WriteLine(LogLevel.Detailed, LOG_NAME, "Creating web log entry as data item. Handle: '{0}'", handle);
            DataItem weblogEntryDI = CreateDataItemBasedOnHandle(handleId, handle, parent,true);
            if (_customOptions.ExportWeblogComments)
            {
                // Comments are the entry's annotation children, read by handle id.
                var weblogEntryComments = _dbHandler.GetChildrenProperties(null,null, handleId, DocushareDefaultClasses.WeblogEntry.ToString(), LinkType.annotation);
                if (weblogEntryComments.Count > 0)
                {
                    Folder weblogCommentFolder;
                    // The container is found from the weblog folder, the parent here. Without a
                    // container, for example when ReadFolder did not make one, comments are not
                    // exported.
                    _webLogToWebLogEntryComments.TryGetValue(parent, out weblogCommentFolder);
                    if (weblogCommentFolder != null)
                    {
                        string validItemName = ComputeValidFileName(weblogEntryDI.Name, null, handle, weblogCommentFolder, true);
                        Folder weblogNameFolder;
                        if (!ifitemexist(weblogCommentFolder, validItemName))
                        {
                            // A new per-entry folder is named with the entry's handle index
                            // appended, so entries with the same title get distinct folders. It is
                            // marked exported and placed under the container.
                            weblogNameFolder = new Folder(weblogCommentFolder, validItemName + "-" + _dbHandler.GetHandleIndexFromHandleId(handleId), weblogCommentFolder.Path + "/" + validItemName, weblogCommentFolder.PropertySet);
                            weblogNameFolder.Exported = true;
                        }
                        else
                        {
                            weblogNameFolder = weblogCommentFolder.GetSubfolderByName(validItemName);
                        }
                        
                        var items = new List<Item>();
                        foreach (var property in weblogEntryComments)
                        {
                            // Each comment is built from its own row, keeping its handle and
                            // placed in the per-entry folder, with its attachments.
                            items.Add(CreateDataItemBasedOnHandleAndProperties(property.Value[DocushareGlobalPropeties.handle.ToString()].ToString(), weblogNameFolder, true, property.Value));
                        }
                        List<Item> preItems;
                        // Comments are merged into the container's queued list, skipping items
                        // already in it, or start a new list when none is queued.
                        if (_folderToItem.TryGetValue(weblogCommentFolder, out preItems))
                        {
                            foreach (var item in items.ToArray())
                            {
                                if (!preItems.Contains(item))
                                { 
                                    preItems.Add(item); 
                                }
                            }
                        }
                        else
                        {
                            _folderToItem.Add(weblogCommentFolder, items);
                        }
                    }
                }
            }
            return weblogEntryDI;
        }

        private Item CreateEvent(string handleId, string handle, Folder parent)
        {
            try
            {
                Log.WriteLine(LogLevel.Detailed, LOG_NAME, "Creating event. Handle: '{0}'", handle);
                // Events take no attachments but allow recurrence, which the DataItem constructor
                // receives.
                return CreateDataItemBasedOnHandle(handleId, handle, parent, false, true);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private Item CreateMailMessage(string handleId, string handle, Folder parent)
        {
            Log.WriteLine(LogLevel.Detailed, LOG_NAME, "Creating Mail Message. Handle: '{0}'", handle);
            Item item;
            // As message files, mail becomes a Document named from its title; otherwise it becomes
            // a DataItem with attachments.
            if (_customOptions.ExportMailAsMsgFile)
            {
                Dictionary<string, object> properties = _dbHandler.GetObjectProperties(parent, null, handle, handleId);
                PropertySet profile =
                    GetPropertySet(properties[DocushareGlobalPropeties.handle_class_name.ToString()].ToString());

                var name = ComputeValidFileName(properties[DocushareGlobalPropeties.title.ToString()].ToString(), null, handle , parent, false);
                item = new Document(parent, name, handle, profile, string.Empty, string.Empty, string.Empty,
                                    false, false);
               
                SetObjectProperties(item, properties);
            }
            else
            {
                item = CreateDataItemBasedOnHandle(handleId, handle, parent, true);
            }


            // The Attachments property is set to true or false from the item's attachment count.
            if (item.Attachments.Count > 0)
                AddPropertyValue(item, DocuShareProperties.AttachmentsProperty, true);
            else
                AddPropertyValue(item, DocuShareProperties.AttachmentsProperty, false);

            return item;
        }

        /// <summary>
        /// Reads the full row for a handle and builds the DataItem from it.
        /// </summary>
        private DataItem CreateDataItemBasedOnHandle(string handleId,string handle, Folder parent, bool addAttachment, bool supportReccurring = false)
        {
            try
            {
                Dictionary<string, object> currentItemProperties = _dbHandler.GetObjectProperties(parent, null, handle, handleId);
                return CreateDataItemBasedOnHandleAndProperties(handle, parent, addAttachment, currentItemProperties, supportReccurring);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds a DataItem from a row already read: the row's class picks the property set, its
        /// title gives the name and its handle is the Href. The handle argument is passed on as the
        /// sixth constructor argument, which bulletin replies fill with their parent's handle.
        /// </summary>
        private DataItem CreateDataItemBasedOnHandleAndProperties(string handle, Folder parent, bool addAttachment, Dictionary<string, object> currentItemProperties, bool supportReccurring = false)
        {
            
            PropertySet propSet = GetPropertySet(currentItemProperties[DocushareGlobalPropeties.handle_class_name.ToString()].ToString());
            string name = DocuShareUtils.GetValidSPSFileName(currentItemProperties[DocushareGlobalPropeties.title.ToString()].ToString());
            
            var item = new DataItem(parent, name,currentItemProperties[DocushareGlobalPropeties.handle.ToString()].ToString(), propSet, currentItemProperties[DocushareGlobalPropeties.handle.ToString()].ToString(), handle, null, supportReccurring);
            SetObjectProperties(item, currentItemProperties);

            if (addAttachment)
            {
                // Attachment documents are found by this row's handle id and added by title, with
                // the document handle as the attachment id.
                foreach (var property in _dbHandler.GetChildrenProperties(parent, null, currentItemProperties[DocushareGlobalPropeties.handle_id.ToString()].ToString(), DocushareDefaultClasses.Document.ToString(), LinkType.attach).Values)
                {
                    item.AddAttachment(property[DocushareGlobalPropeties.title.ToString()].ToString(), string.Empty, property[DocushareGlobalPropeties.handle.ToString()].ToString());
                }

            }
            return item;
        }

        /// <summary>
        /// Builds one Document version. The href gets a version suffix when the row has a version
        /// number, and the revision comments become the version comment.
        /// </summary>
        private Document CreateDocumentWithDbProperties(Folder parent, string name, string handle, string handleClass, Dictionary<string, object> versionProperty)
        {
            try
            {
                PropertySet profile = GetPropertySet(handleClass);
                string docVersion = versionProperty.ContainsKey(DocushareGlobalPropeties.version_number.ToString()) 
					? versionProperty[DocushareGlobalPropeties.version_number.ToString()].ToString()
					: "";
                // A handle Document-42 with version 3 gives Document-42/3.
                // DownloadDocumentToGivenPhysicalPath removes the suffix before looking up the
                // repository file.
                string docName = handle + (!string.IsNullOrEmpty(docVersion) ? "/" + docVersion : "");
                Document doc = new Document(parent, name, docName, profile, string.Empty,
                    docVersion,
                    versionProperty.ContainsKey(DocushareGlobalPropeties.revision_comments.ToString()) ? versionProperty[DocushareGlobalPropeties.revision_comments.ToString()].ToString() : ""
                    , false, false, DocumentType.Version);
                SetObjectProperties(doc, versionProperty);
                return doc;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Writes the fixed aspx shell of a wiki page for a wiki page library. The page text is not
        /// in this file; the library shows it from WikiField.
        /// </summary>
        private void CreatePageForWikiPageLibrary(string tempPath)
        {
            try
            {
                using (FileStream fileStream = File.Create(tempPath))
                {
                    try
                    {
                        using (StreamWriter strmWriter = new StreamWriter(fileStream))
                        {
                            strmWriter.WriteLine("<%@ Assembly Name='Microsoft.SharePoint, Version=14.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c'%>");
                            strmWriter.WriteLine("<%@ Page Language='C#' Inherits='Microsoft.SharePoint.WebPartPages.WikiEditPage' MasterPageFile='~masterurl/default.master'%>");
                            strmWriter.WriteLine("<%@ Import Namespace='Microsoft.SharePoint.WebPartPages' %> ");
                            strmWriter.WriteLine("<%@ Register Tagprefix='SharePoint' Namespace='Microsoft.SharePoint.WebControls' Assembly='Microsoft.SharePoint, Version=14.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c' %>");
                            strmWriter.WriteLine("<%@ Register Tagprefix='Utilities' Namespace='Microsoft.SharePoint.Utilities' Assembly='Microsoft.SharePoint, Version=14.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c' %>");
                            strmWriter.WriteLine("<%@ Import Namespace='Microsoft.SharePoint' %>");
                            strmWriter.WriteLine("<%@ Assembly Name='Microsoft.Web.CommandUI, Version=14.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c' %>");
                            strmWriter.WriteLine("<%@ Register Tagprefix='WebPartPages' Namespace='Microsoft.SharePoint.WebPartPages' Assembly='Microsoft.SharePoint, Version=14.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c'%>");
                            strmWriter.WriteLine("<asp:Content ContentPlaceHolderId= 'PlaceHolderPageTitle' runat='server'>");
                            strmWriter.WriteLine("<SharePoint:ProjectProperty Property='Title' runat='server'/> - <SharePoint:ListItemProperty runat='server'/>");
                            strmWriter.WriteLine("</asp:Content><asp:Content ContentPlaceHolderId='PlaceHolderPageTitleInTitleArea' runat='server'>");
                            strmWriter.WriteLine("<span><SharePoint:DocumentFolderName runat='server' id='PageFolderName' AppendSeparatorArrow = 'true' />");
                            strmWriter.WriteLine("</span> <span class='ms-WikiPageNameEditor-Display' id='wikiPageNameDisplay' runat='server'>");
                            strmWriter.WriteLine("<SharePoint:ListItemProperty runat='server'/>");
                            strmWriter.WriteLine("</span><span class='ms-WikiPageNameEditor-Edit' style='display:none;' id='wikiPageNameEdit' runat='server'>");
                            strmWriter.WriteLine("<asp:TextBox id='wikiPageNameEditTextBox' runat='server' />");
                            strmWriter.WriteLine("</span></asp:Content><asp:Content ContentPlaceHolderId='PlaceHolderPageDescription' runat='server'>");
                            strmWriter.WriteLine("<SharePoint:UIVersionedContent runat='server' UIVersion='4'>");
                            strmWriter.WriteLine("<ContentTemplate><SharePoint:ProjectProperty Property='Description' runat='server'/>");
                            strmWriter.WriteLine("</ContentTemplate></SharePoint:UIVersionedContent>");
                            strmWriter.WriteLine("</asp:Content><asp:Content ContentPlaceHolderId='PlaceHolderPageImage' runat='server'><SharePoint:AlphaImage");
                            strmWriter.WriteLine("ID=onetidtpweb1 Src='/_layouts/images/wiki.png' Width=145 Height=54 Alt='' Runat='server' /></asp:Content>");
                            strmWriter.WriteLine("<asp:Content ContentPlaceHolderId='PlaceHolderAdditionalPageHead' runat='server'>");
                            strmWriter.WriteLine("<meta name='CollaborationServer' content='SharePoint Team Web Site' />");
                            strmWriter.WriteLine("<script type='text/javascript'>var navBarHelpOverrideKey = 'WSSEndUser';");
                            strmWriter.WriteLine("</script><SharePoint:RssLink runat='server' />");
                            strmWriter.WriteLine("<SharePoint:UIVersionedContent UIVersion='4' runat='server'><ContentTemplate>");
                            strmWriter.WriteLine("<SharePoint:CssRegistration runat='server' Name='wiki.css' />");
                            strmWriter.WriteLine("</ContentTemplate></SharePoint:UIVersionedContent>");
                            strmWriter.WriteLine("</asp:Content><asp:Content ContentPlaceHolderId='PlaceHolderMiniConsole' runat='server'>");
                            strmWriter.WriteLine("<SharePoint:FormComponent TemplateName='WikiMiniConsole' ControlMode='Display' runat='server' id='WikiMiniConsole'/>");
                            strmWriter.WriteLine("</asp:Content><asp:Content ContentPlaceHolderId='PlaceHolderLeftActions' runat='server'>");
                            strmWriter.WriteLine("<SharePoint:RecentChangesMenu runat='server' id='RecentChanges'/>");
                            strmWriter.WriteLine("</asp:Content><asp:Content ContentPlaceHolderId='PlaceHolderMain' runat='server'>");
                            strmWriter.WriteLine("<SharePoint:UIVersionedContent runat='server' UIVersion='3' Id='PlaceHolderWebDescription'>");
                            strmWriter.WriteLine("<ContentTemplate><div class='ms-webpartpagedescription'><SharePoint:ProjectProperty Property='Description' runat='server'/></div>");
                            strmWriter.WriteLine("</ContentTemplate></SharePoint:UIVersionedContent>");
                            strmWriter.WriteLine("<asp:UpdatePanel  id='updatePanel' runat='server'  UpdateMode='Conditional'");
                            strmWriter.WriteLine("ChildrenAsTriggers='false'> <ContentTemplate><SharePoint:VersionedPlaceHolder UIVersion='4' runat='server'>");
                            strmWriter.WriteLine("<SharePoint:SPRibbonButton id='btnWikiEdit' RibbonCommand='Ribbon.WikiPageTab.EditAndCheckout.SaveEdit.Menu.SaveEdit.Edit'");
                            strmWriter.WriteLine("runat='server' Text='edit'/><SharePoint:SPRibbonButton id='btnWikiSave'");
                            strmWriter.WriteLine("RibbonCommand='Ribbon.WikiPageTab.EditAndCheckout.SaveEdit.Menu.SaveEdit.SaveAndStop'");
                            strmWriter.WriteLine("runat='server' Text='edit'/ > <SharePoint:SPRibbonButton id='btnWikiRevert'");
                            strmWriter.WriteLine("RibbonCommand='Ribbon.WikiPageTab.EditAndCheckout.SaveEdit.Menu.SaveEdit.Revert'");
                            strmWriter.WriteLine(" runat='server' Text='Revert'/>  </SharePoint:VersionedPlaceHolder>");
                            strmWriter.WriteLine("<SharePoint:EmbeddedFormField id='WikiField' FieldName='WikiField' ControlMode='Display' runat='server'/>");
                            strmWriter.WriteLine("<WebPartPages:WebPartZone runat='server' ID='Bottom' Title='loc:Bottom' /> </ContentTemplate>");
                            strmWriter.WriteLine("<Triggers><asp:PostBackTrigger ControlID='WikiField' /> <asp:PostBackTrigger ControlID='btnWikiRevert' />");
                            strmWriter.WriteLine("<asp:PostBackTrigger ControlID='btnWikiSave' />\t</Triggers> </asp:UpdatePanel> </asp:Content>");
                            strmWriter.Flush();
                            strmWriter.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        // A write failure is logged and rethrown, so the caller returns false.
                        Log.WriteLine(LogLevel.Normal, LOG_NAME, "Failed to create .aspx file at location {0}", tempPath, ex);
                        throw;
                    }
                    fileStream.Close();
                }
            }
            catch (Exception)
            {
                
                throw;
            }
        }

        /// <summary>
        /// Writes a publishing redirection page for a page library, with the file name as the page
        /// title.
        /// </summary>
        private void CreatePageForPageLibrary(string tempPath, string pageName)
        {
            try
            {
                using (FileStream fileStream = File.Create(tempPath))
                {
                    try
                    {
                        using (StreamWriter strmWriter = new StreamWriter(fileStream))
                        {
                            strmWriter.WriteLine(" <%@ Page Inherits='Microsoft.SharePoint.Publishing.TemplateRedirectionPage,Microsoft.SharePoint.Publishing,");
                            strmWriter.WriteLine(" Version=14.0.0.0,Culture=neutral,PublicKeyToken=71e9bce111e9429c' %>");
                            strmWriter.WriteLine("<%@ Reference VirtualPath='~TemplatePageUrl'%> <%@ Reference VirtualPath='~masterurl/custom.master' %>");
                            strmWriter.WriteLine("<%@ Register Tagprefix='SharePoint' Namespace='Microsoft.SharePoint.WebControls' Assembly='Microsoft.SharePoint,");
                            strmWriter.WriteLine("Version=14.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c' %>");
                            strmWriter.WriteLine("<html xmlns:mso='urn:schemas-microsoft-com:office:office' xmlns:msdt='uuid:C2F41010-65B3-11d1-A29F-00AA00C14882'>");
                            strmWriter.WriteLine("<head><!--[if gte mso 9]><xml> <mso:CustomDocumentProperties>");
                            strmWriter.WriteLine("<mso:PublishingPageContent msdt:dt='string'>");
                            strmWriter.WriteLine("<mso:HeaderStyleDefinitions msdt:dt='string'></mso:HeaderStyleDefinitions>");
                            strmWriter.WriteLine("<mso:RedirectURL msdt:dt='string'></mso:RedirectURL>");
                            strmWriter.WriteLine("<mso:ContentType msdt:dt='string'>Enterprise Wiki Page</mso:ContentType>");
                            strmWriter.WriteLine("<mso:PublishingPageLayout msdt:dt='string'></mso:PublishingPageLayout>");
                            strmWriter.WriteLine("</mso:CustomDocumentProperties></xml><![endif]-->");
                            // The page name is written into the title element as it is, without
                            // escaping.
                            strmWriter.WriteLine("<title>" + pageName + "</title></head>");
                            strmWriter.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLine(LogLevel.Normal, LOG_NAME, "Failed to create .aspx file at location {0}", tempPath, ex);
                        throw;
                    }
                    fileStream.Close();
                }
            }
            catch (Exception)
            {

                throw;
            }
        }
        private bool IsExpired(Dictionary<string,object> properties)
        {
            // Expiry is checked only when expired items are not wanted. With that option on, every
            // document is kept.
            if (!_customOptions.ExportExpireItems)
            {
                var expireDate = DateTime.MaxValue;
                if (properties.ContainsKey(DocushareGlobalPropeties.expiration_date.ToString()))
                {
                    if (properties[DocushareGlobalPropeties.expiration_date.ToString()] != null)
                    {
                        if (properties[DocushareGlobalPropeties.expiration_date.ToString()].ToString() != "")
                        {
                            // An empty or missing expiration date never expires; a non-empty
                            // one is parsed and throws if it is not a date.
                            expireDate = Convert.ToDateTime(properties[DocushareGlobalPropeties.expiration_date.ToString()].ToString());
                        }
                    }
                }
                // A date earlier than now counts as expired, and CreateDocuments then returns no
                // documents for the item.
                if (DateTime.Now.Subtract(expireDate).Ticks > 0)
                    return true;
            }
            return false;
        }

        public PropertySet[] GetPropertiesSets()
        {
            // Returns a copy of the static set list, so the caller's array does not change when
            // sets are added later.
            return new List<PropertySet>(DocuSharePropertySets.AllPropertySets.Values).ToArray();
        }

        /// <summary>
        /// Loads the database's property definitions into the static property sets. For each class
        /// it creates a set when needed, registers the class as a type choice, and adds exported
        /// properties; a second pass adds wiki page fields and the parent-name fields.
        /// </summary>
        private void AddCustomPropertyToPropertySets()
        {
            Log.WriteLine(LogLevel.Normal, LOG_NAME, "Starting to get custom properties from the server.");
            // The static lists are cleared first, so each GetRootFolders rebuilds them from
            // scratch rather than adding to a previous run.
            _customDbProperties.Clear();
            _nonCustomDbProperties.Clear();
            // Shared across classes by database column, so a column defined for several classes
            // becomes one Property instance used in all their sets.
            var dbProperties = new Dictionary<string, Property>();
            
            foreach (var classProperties in _dbHandler.DocushareClassProperties)
            {
                try
                {
                    if (_psi.PausedSignaled)
                        WaitOne();
                    PropertySet propertySet;
                    // The class name is turned into its display name first, so a class called File
                    // is looked up as Document.
                    string folderType = GetDocuShareObjectType(classProperties.Key);
                    Log.WriteLine(LogLevel.Normal, LOG_NAME, "Preparing custom properties for Property Set: '{0}'", folderType);

                    // A class with no set gets a copy of its original class's set, carrying its
                    // properties, display-name property and folder flag. A class whose original
                    // class has no set is skipped.
                    if (!DocuSharePropertySets.AllPropertySets.TryGetValue(folderType, out propertySet))
                    {
                        string origininalClassName = GetDocuShareObjectType(_dbHandler.DocushareClassOriginalName[folderType].ToString());
                        PropertySet originalClassPropertyset;
                        if (!DocuSharePropertySets.AllPropertySets.TryGetValue(origininalClassName, out originalClassPropertyset))
                            continue;
                        propertySet = new PropertySet(folderType, "Properties for items of type " + folderType, originalClassPropertyset.IsFolderSet);
                        propertySet.AddProperties(originalClassPropertyset.Properties);
                        propertySet.DisplayNameProperty = originalClassPropertyset.DisplayNameProperty;
                        DocuSharePropertySets.AllPropertySets[folderType] = propertySet;
                        Log.WriteLine(LogLevel.Normal, LOG_NAME, "Successfully added custom properties for Property Set : '{0}'", folderType);

                    }
                    // The type is added as a choice of the type properties so items of this class
                    // can hold it.
                    AddObjectType(folderType);

                    var properties = classProperties.Value.ToList();
                    // Properties shared by every object are appended to each class's own list.
                    properties.AddRange(_dbHandler.DocushareClassProperties[DocushareDefaultClasses.Object.ToString()]);
                    foreach (var prop in properties)
                    {
                        // Custom properties are skipped entirely when custom properties are not
                        // exported; system properties always go on.
                        if (!prop.IsSystemDefined && _customOptions != null && _customOptions.ExportCustomProperties == false)
                            continue;
                        // A system property that already maps to a property in the set only has
                        // its database definition recorded, which gives SetObjectProperties its
                        // default value; no new Property is made.
                        var existingProp = _dbHandler.DefaultPropertyMapping.FirstOrDefault(d => d.Value == prop.PropertyName && propertySet.Properties.Any(f => f == d.Key));
                        if (prop.IsSystemDefined && existingProp.Key !=null)
                        {
                            _dbPropToPropDef[existingProp.Key] = prop;
                            continue;
                        }
                        Log.WriteLine(LogLevel.Normal, LOG_NAME, "Processing property. Name: '{0}' Label: '{1}', IsSystemDefined: '{2}' ", prop.PropertyName, prop.Label, prop.IsSystemDefined);
                        Property dbProperty;
                        // The column name identifies the Property, falling back to the property
                        // name when no column is given.
                        string dbPropertyId = prop.DbColumnName;
                        if (string.IsNullOrEmpty(dbPropertyId))
                            dbPropertyId = prop.PropertyName;
                        if (dbProperties.ContainsKey(dbPropertyId))
                        {
                            dbProperty = dbProperties[dbPropertyId];
                        }
                        else
                        {
                            int propType = prop.Type;
                            string propLabel = prop.Label;
                            var propertyType = GetPropertyType(propType);
                            // A single-choice type that allows several values becomes a
                            // multi-choice property.
                            if (propertyType == PropertyType.ChoiceSingle && prop.IsMultiValued)
                                propertyType = PropertyType.MultiChoiceMulti;
                            // A label equal to a built-in property title, compared in lower case,
                            // gets a numbered suffix such as Title(1) so it does not clash.
                            if (DocuShareProperties.PropertiesTitles.Contains(propLabel.ToLower()))
                                RenamePropertyId(propLabel, 0, ref propLabel);

                            Log.WriteLine(LogLevel.Normal, LOG_NAME, "Created DB property. ID: '{0}' Title: '{1}' System Defined: '{2}' ", dbPropertyId, propLabel, prop.IsSystemDefined);
                            dbProperty = new Property(dbPropertyId, propLabel, propertyType, prop.IsRequired,
                                                         propertyType == PropertyType.ChoiceSingle ||
                                                         propertyType == PropertyType.MultiChoiceMulti
                                                             ? prop.Choices.Values.ToArray()
                                                         : null);
                            dbProperties[dbPropertyId] = dbProperty;
                        }
                        if (dbProperty.PropertyType == PropertyType.ChoiceSingle || dbProperty.PropertyType == PropertyType.MultiChoiceMulti)
                        {
                            // For choice properties, the database's required flag also decides
                            // whether values are limited to the listed choices.
                            dbProperty.Restricted = prop.IsRequired;
                        }
                        // Custom properties go to the custom list and system ones to the other,
                        // each list holding a Property at most once per type.
                        if (!prop.IsSystemDefined)
                        {
                            List<Property> propList;
                            _customDbProperties.TryGetValue(folderType, out propList);
                            if (propList == null)
                                propList = new List<Property>();
                            if(!propList.Contains(dbProperty))
                                propList.Add(dbProperty);
                            _customDbProperties[folderType] = propList;
                        }
                        else
                        {
                            List<Property> propList;
                            _nonCustomDbProperties.TryGetValue(folderType, out propList);
                            if (propList == null)
                                propList = new List<Property>();
                            if (!propList.Contains(dbProperty))
                                propList.Add(dbProperty);
                            _nonCustomDbProperties[folderType] = propList;
                        }
                        // The definition is recorded even when the Property was shared from
                        // another class, so the last class processed supplies its definition.
                        _dbPropToPropDef[dbProperty] = prop;
                        propertySet.AddProperty(dbProperty);

                        Log.WriteLine(LogLevel.Normal, LOG_NAME, "Added DB property ID: '{0}' in the Property Set '{1}', ", dbPropertyId, folderType);
                    }
                }
                catch (Exception exc)
                {
                    // A failing class is logged and skipped, and the others still load.
                    Log.WriteLine(LogLevel.Detailed, LOG_NAME, "Failed to get item Type: {0}", classProperties.Key, exc);
                }

            }

            // A second pass over every set, including the ones added above, adds fields needed by
            // the export options.
            foreach (var allPropertySet in DocuSharePropertySets.AllPropertySets)
            {
                if (_psi.PausedSignaled)
                    WaitOne();
                string folderType = GetDocuShareObjectType(allPropertySet.Key);
                // The lookup is by key and throws for a type the database does not list. Outside
                // the per-class handler, that ends the pass, and GetRootFolders reports it as a
                // warning.
                var originalName =  _dbHandler.DocushareClassOriginalName[folderType];
                if (originalName == DocushareDefaultClasses.WikiPage.ToString())
                {
                    if (_customOptions.ExportedWikiPageLibraryList == LibraryType.PageLibrary)
                    {
                        if (!allPropertySet.Value.Contains(DocuShareProperties.PageLayout))
                            allPropertySet.Value.AddProperty(DocuShareProperties.PageLayout);
                        if (!allPropertySet.Value.Contains(DocuShareProperties.PageContent))
                            allPropertySet.Value.AddProperty(DocuShareProperties.PageContent);
                    }
                    else
                    {
                        if(!allPropertySet.Value.Contains(DocuShareProperties.WikiField))
                        { allPropertySet.Value.AddProperty(DocuShareProperties.WikiField); }
                    }
                }
                else if (_customOptions.AddParentFolderNameProperty)
                {
                    // With the parent-name option, only collection and document sets get the
                    // parent, grandparent and great-parent fields.
                    if (originalName != DocushareDefaultClasses.Collection.ToString() && originalName != DocushareDefaultClasses.Document.ToString())
                        continue;
                    if (!allPropertySet.Value.Contains(DocuShareProperties.ParentFolderNameProperty))
                        allPropertySet.Value.AddProperty(DocuShareProperties.ParentFolderNameProperty);
                    if (!allPropertySet.Value.Contains(DocuShareProperties.GrandParent))
                        allPropertySet.Value.AddProperty(DocuShareProperties.GrandParent);
                    if (!allPropertySet.Value.Contains(DocuShareProperties.GreatParent))
                        allPropertySet.Value.AddProperty(DocuShareProperties.GreatParent);
                }
            }
            Log.WriteLine(LogLevel.Normal, LOG_NAME, "Successfully retrieved custom properties");
            _executionReport.AddEntry(ExecutionReportEntryType.Verbose, "Successfully retrieved custom properties");
        }

        /// <summary>
        /// Adds the display name of a type to the choices of the type, base type and root type
        /// properties, each at most once. The properties are static, so the choices persist across
        /// instances.
        /// </summary>
        private static void AddObjectType(string objParentItemType)
        {
            objParentItemType = GetDocuShareObjectType(objParentItemType);
            if (!DocuShareProperties.TypeProperty.Choices.Contains(objParentItemType))
                DocuShareProperties.TypeProperty.Choices.Add(objParentItemType);
            if (!DocuShareProperties.BaseTypeProperty.Choices.Contains(objParentItemType))
                DocuShareProperties.BaseTypeProperty.Choices.Add(objParentItemType);
            if (!DocuShareProperties.RootTypeProperty.Choices.Contains(objParentItemType))
                DocuShareProperties.RootTypeProperty.Choices.Add(objParentItemType);

        }  
        /// <summary>
        /// Maps the database's names for four classes to the names used in property sets:
        /// BulletinBoard gives Discussion, File gives Document, Bulletin gives Topic and
        /// WeblogEntry gives Weblog Entry. Other names pass through and null gives an empty string.
        /// </summary>
        private static string GetDocuShareObjectType(string type)
        {
            if (type == null)
                return string.Empty;

            switch (type)
            {
                case "BulletinBoard":
                    return "Discussion";
                case "File":
                    return "Document";
                case "Bulletin":
                    return "Topic";
                case "WeblogEntry":
                    return "Weblog Entry";
            }
            return type;
        }

        /// <summary>
        /// Maps the database's numeric property type codes to PropertyType as listed; codes not
        /// listed give Unknown, and callers keep that type.
        /// </summary>
        private static PropertyType GetPropertyType(int type)
        {
            switch (type)
            {
                case 01:
                    return PropertyType.String;
                case 03:
                    return PropertyType.Boolean;
                case 4:
                    return PropertyType.DateTime;
                case 22:
                case 23:
                    return PropertyType.Double;
                case 11:
                    return PropertyType.Integer;
                case 15:
                    return PropertyType.StringMulti;
                case 20:
                    return PropertyType.ChoiceSingle;
                default:
                    return PropertyType.Unknown;
            }
        }

        /// <summary>
        /// Appends the next number in parentheses until the result is not yet taken, then records
        /// it with the original label: Title gives Title(1), or Title(2) if Title(1) is already
        /// recorded. The lookup ignores case.
        /// </summary>
        private static void RenamePropertyId(string propertyId, int count, ref string newPropertyId)
        {
            newPropertyId = string.Format("{0}({1})", propertyId, ++count);
            if (_renamedCustomPropertiesIds.ContainsKey(newPropertyId))
                RenamePropertyId(propertyId, count, ref newPropertyId);
            if (!_renamedCustomPropertiesIds.ContainsKey(newPropertyId))
                _renamedCustomPropertiesIds.Add(newPropertyId, propertyId);
        }

        #region Security

        /// <summary>
        /// Renamed labels mapped to their original labels, compared without regard to case. Static,
        /// so renames accumulate for the life of the process.
        /// </summary>
        private static readonly Dictionary<string, string> _renamedCustomPropertiesIds;
        /// <summary>
        /// Created in ValidateConnection and null until a connection validates. Every database read
        /// in this class goes through it.
        /// </summary>
        private DocushareDBhandler _dbHandler;
        public bool _analyzerShowStatus;
        /// <summary>
        /// Runs once per process before any instance exists. It builds the regular expressions and
        /// the sentinel date and initializes the static permission, role, property and property set
        /// catalogs that all instances then share and change.
        /// </summary>
        static EcmDocuShareDBExporter()
        {
            WeblogEntryCommentTitleRegex = new Regex("<a class=\"weblog-entry-comment-title\" href=\"/docushare/dsweb/View/WeblogEntry-[0-9]*\"");
            FindValueInStringRegex = new Regex("(?<v1><span id=\"C(\\d)+-value\">)", RegexOptions.IgnoreCase);
            InteternalLink = new Regex("<p mce_keep=\\\"true\\\">.*?</p>", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.RightToLeft);
            ImageLink = new Regex("{image:.*?}", RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.Singleline);
            DocuShareMinDateTime = new DateTime(1899, 12, 30, 0, 0, 0);
            DocuSharePermissions.InitializePermissions();
            DocuShareRoles.InitializeRoles();
            DocuShareProperties.InitializeProperties();
            DocuSharePropertySets.InitializePropertySets();
            _renamedCustomPropertiesIds = new Dictionary<string, string>(0, StringComparer.InvariantCultureIgnoreCase);
            
        }

        #endregion

        
        #region IEcmPropertySetResolver Members
        /// <summary>
        /// Looks a set up by the given name, then by its display name, then by the display name of
        /// its original class; BulletinBoard, for example, is found under Discussion. The last step
        /// needs a connected handler and throws for a class the database does not know.
        /// </summary>
        public PropertySet GetPropertySet(string profile)
        {
            PropertySet ps;
            if(DocuSharePropertySets.AllPropertySets.TryGetValue(profile, out ps))
            {
                return ps;
            }
            profile = GetDocuShareObjectType(profile);
            if(DocuSharePropertySets.AllPropertySets.TryGetValue(profile, out ps))
            {
                return ps;
            }
            profile = GetDocuShareObjectType(_dbHandler.DocushareClassOriginalName[profile]);
            if(DocuSharePropertySets.AllPropertySets.TryGetValue(profile, out ps))
            {
                return ps;
            }
            return null;

        }

        #endregion

        #region ICustomOptionsExporter Members

        public bool SupportsCustomOptions
        {
            get { return true; }
            // The setter always throws; the value is fixed.
            set { throw new Exception("The method or operation is not implemented."); }

        }

        public EcmExporterWizard.CustomOptionsWizardPanel[] GetCustomOptionsPanels(object options)
        {
           WizardPanelCustomOptions optionsPanel = new WizardPanelCustomOptions(false);
		   // The options panel hides the fields that do not apply to database access.
		   optionsPanel.HideNecessaryContentForDB();
			return new EcmExporterWizard.CustomOptionsWizardPanel[] { optionsPanel};
        }

        public object CustomOptions
        {
            get { return _customOptions; }
            set
            {
                // Anything other than a CustomOptions object is refused with an exception, and the
                // current options remain.
                if (!(value is CustomOptions))
                    throw new ArgumentException("Value is not of type CustomOptions", "CustomOptions");
                _customOptions = (CustomOptions)value;
            }
        }

        public string CustomOptionsData
        {
            get
            {
                // Options travel as their XML serialization, UTF-8 encoded and then Base64
                // encoded, so the setter below reverses these steps.
                string optionsXML = Utils.SerializeToXml(_customOptions);
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(optionsXML));
            }
            set
            {
                // Null is ignored, and so is data that fails to decode or deserialize; the
                // previous options stay in place.
                if (value == null)
                    return;

                try
                {
                    byte[] data = Convert.FromBase64String(value);
                    string optionsXML = Encoding.UTF8.GetString(data);
                    _customOptions = (CustomOptions)Utils.DeserializeFromXml(optionsXML, typeof(CustomOptions));
                }
                catch
                {
                }
            }
        }

        public string ExportSpecData { get; set; }

        #endregion

        #region ISecurityExporter Members

        public Role[] GetRoles()
        {
            return DocuShareRoles.AllRoles;
        }

        public Permission[] GetPermissions()
        {
            return DocuSharePermissions.AllPermissions;
        }

        public AccessControlList GetFolderACL(Folder folder)
        {
            // The synthetic root has no database row, so it gets an empty list.
            if (Convert.ToInt32(folder.GetPropertyValue(DocuShareProperties.TypeNumProperty)) == -1)
                return new AccessControlList();
            return _dbHandler.GetACL(folder);
        }

        public AccessControlList GetItemACL(Item item)
        {
            return _dbHandler.GetACL(item);
        }

        public SecurityEntity GetEntityDetails(string id)
        {
            return _dbHandler.GetEntityDetails(id);
        }

        /// <summary>
        /// Writes roles and security entities to an XML file: an exportData root with the export
        /// spec, an ecm element naming this exporter and the application version, then roles and
        /// entities. Any existing file is replaced.
        /// </summary>
        public void ExportGlobalAcl(string filename)
        {
            using (FileStream fs = File.Open(filename, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
            {
                // The writer uses Unicode encoding, so the file is written as UTF-16.
                XmlTextWriter writer = new XmlTextWriter(fs, Encoding.Unicode);
                writer.Formatting = Formatting.Indented;
                writer.WriteStartDocument();
                {
                    writer.WriteStartElement("exportData");      // <exportData>
                    writer.WriteAttributeString("exportSpec", this.ExportSpecData);
                    {
                        writer.WriteStartElement("ecm");        // <ecm>
                        writer.WriteAttributeString("type", this.Name);
                        writer.WriteAttributeString("version", Application.ProductVersion);
                        writer.WriteEndElement();
                    }

                    {
                        writer.WriteStartElement("roles");      // <roles>
                        // Roles come from the static catalog, and entities come from the database
                        // handler.
                        foreach (Role role in this.GetAllRoles())
                        {
                            role.WriteXml(writer);
                        }
                        writer.WriteEndElement();           // </roles>
                    }

                    {
                        writer.WriteStartElement("entities");      // <entities>
                        foreach (SecurityEntity se in this.GetAllSecurityEntities())
                        {
                            se.WriteXml(writer);
                        }
                        writer.WriteEndElement();           // </entities>
                    }

                    writer.WriteEndElement();               // </exportData>
                }
                writer.WriteEndDocument();
                writer.Close();
            }
        }

        public IEnumerable<SecurityEntity> GetAllSecurityEntities()
        {
            return _dbHandler.GetAllSecurityEntities();

        }

        public IEnumerable<Role> GetAllRoles()
        {
            return DocuShareRoles.AllRoles;

        }

        #endregion

        #region Utility methods
        /// <summary>
        /// Searches every type's custom list, so a Property counts as custom if any type lists it
        /// as custom. AddPropertyValue uses this to leave custom dates in their stored zone.
        /// </summary>
        private static bool IsCustomProperty(Property property)
        {
            foreach (List<Property> properties in _customDbProperties.Values)
            {
                if (properties.Contains(property))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Copies a row into an item's properties in three steps: values of properties already in
        /// the item's set through the default mapping, then the type's system database properties,
        /// then its custom ones if wanted.
        /// </summary>
        private void SetObjectProperties(Item item, Dictionary<string, object> currentItemProperties, bool checkAddCustomProperty=true)
        {
            try
            {
                // Add properties from the database
                foreach (var dbPropValue in currentItemProperties)
                {
                    // Finds the set property whose mapped column name is this row key and which
                    // belongs to the item's property set; keys with no such property are ignored
                    // here.
                    var prop = _dbHandler.DefaultPropertyMapping.FirstOrDefault(d => d.Value == dbPropValue.Key && item.PropertySet.Properties.Any(s => s == d.Key));
                    if(prop.Key !=null)
                    {
                        DocusharePropertyDefinition propInDB;
                        // A null or DBNull value is replaced by the definition's default value, if
                        // the definition has one, and converted like any database value. Otherwise
                        // the row value is added as it is.
                        if(IsNullOrEmptyValue(currentItemProperties[dbPropValue.Key]) && _dbPropToPropDef.TryGetValue(prop.Key, out propInDB) && !string.IsNullOrEmpty(propInDB.DefaultValue))
                        {
                            string valueToAdd = propInDB.DefaultValue;
                            AddPropertyFromDb(item, valueToAdd, prop.Key, propInDB);
                        }
                        else{
							AddPropertyValue(item, prop.Key, currentItemProperties[dbPropValue.Key]);
						}
                    }
                }
                // Types are keyed by display name, so the set id is converted before the lists are
                // looked up.
                string objParentItemType = GetDocuShareObjectType(item.PropertySet.Id);
                List<Property> dbPropertiesToAdd;
                if (_nonCustomDbProperties.TryGetValue(objParentItemType, out dbPropertiesToAdd))
                {
                    AddPropertiesFromDb(item, currentItemProperties, dbPropertiesToAdd);
                    dbPropertiesToAdd = null;
                }
                // Custom properties need the flag, options and the export option; lite folders
                // pass false and get them later.
                if (checkAddCustomProperty && _customOptions != null && _customOptions.ExportCustomProperties &&  _customDbProperties.TryGetValue(objParentItemType, out dbPropertiesToAdd))
                {
                    AddPropertiesFromDb(item, currentItemProperties, dbPropertiesToAdd);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Copies the listed database properties from a row into an item. Properties whose column
        /// is absent from the row are skipped, and a failure on one property is logged and the rest
        /// go on.
        /// </summary>
        private void AddPropertiesFromDb(Item item, Dictionary<string, object> dbProperties, List<Property> dbPropertiesToAdd)
        {
            foreach (Property propToAdd in dbPropertiesToAdd)
            {
                object dbValue = null;
                try
                {
                    if (_psi.PausedSignaled)
                        WaitOne();
                    string propId = propToAdd.Id;
                    string renamedPropId;
                    if (_renamedCustomPropertiesIds == null || !_renamedCustomPropertiesIds.TryGetValue(propToAdd.Id, out renamedPropId))
                        renamedPropId = propId;
                    // Every listed Property was recorded in _dbPropToPropDef when it was added; a
                    // missing entry throws and is logged by the handler below.
                    var propDefInDB = _dbPropToPropDef[propToAdd];
                    string propNameInDB = propDefInDB.PropertyName;
                    if (dbProperties.ContainsKey(propNameInDB))
                    {
                        dbValue = dbProperties[propNameInDB];
                        // Null and empty strings fall back to the definition's default when one
                        // exists.
                        if (dbValue == null || dbValue.ToString() == string.Empty)
                        {
                            if (!string.IsNullOrEmpty(propDefInDB.DefaultValue))
                                dbValue = propDefInDB.DefaultValue;
                        }
                        AddPropertyFromDb(item, dbValue, propToAdd, propDefInDB);
                    }
                }
                catch (Exception exc)
                {
                    Log.WriteLine(LogLevel.Error, LOG_NAME, string.Format("Failed processing DB property. Title: {0}, Property Id: {1} of item: {2}. Value: {3}", 
						propToAdd.Title, propToAdd.Id, item.Href, dbValue), exc);
                }
            }
        }

		/// <summary>
		/// Converts one database value to the form the Property expects and adds it. Null or empty
		/// values add nothing.
		/// </summary>
		private void AddPropertyFromDb(Item item, object dbValue, Property propToAdd,DocusharePropertyDefinition propDefInDB)
		{
			try
			{
				object value = null;
				if (dbValue != null && dbValue.ToString() != string.Empty)
				{
					if (propToAdd.PropertyType == PropertyType.ChoiceSingle || propToAdd.PropertyType == PropertyType.MultiChoiceMulti)
					{
						string strVal = dbValue.ToString();
						if (strVal.Contains(","))//if value contains ',' in value than its multi line column
						{
							// Empty entries are dropped, so "A,,B" gives two choices, A and B.
							string[] multiChoices = strVal.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
							var values = new List<string>();
							for (int i = 0; i < multiChoices.Length; i++)
							{
								string choice = multiChoices[i];
								object multiValue;
								// Each stored choice is translated through the definition's choice
								// table; a choice not in it is added to the property's choices so
								// the raw value can still be stored.
								if (!propDefInDB.Choices.TryGetValue(choice, out multiValue))
								{
									Talnelio.Common.Log.WriteLine(LogLevel.Normal, LOG_NAME, "Unable to find choice (multi choice) on property metadata on DB: '" + choice + "' for property: '" + propToAdd.Title + "' of item: '" + item.Href + ". Hence asigning as per the item value.");
									if (!item.PropertySet.GetPropertyById(propToAdd.Id).Choices.Contains(choice))
										item.PropertySet.GetPropertyById(propToAdd.Id).Choices.Add(choice);
									values.Add(choice);
								}
								else
								{
									values.Add(multiValue.ToString());
								}
							}
							if (values.Count == 0)
								return;
							// A value with commas turns the Property into a multi-choice one. The
							// Property is shared, so this holds for every later item too.
							propToAdd.PropertyType = PropertyType.MultiChoiceMulti;
							value = values;
						}
						else
						{
							// A known choice is stored as its translated value, and an unknown one
							// is stored as given after being added to the choices.
							if (!propDefInDB.Choices.TryGetValue(strVal, out value))
							{
								Talnelio.Common.Log.WriteLine(LogLevel.Normal, LOG_NAME, "Unable to find choice (single choice) on property metadata on DB: '" + strVal + "' for property: '" + propToAdd.Title + "' of item: '" + item.Href + ". Hence asigning as per the item value.");
								if (!item.PropertySet.GetPropertyById(propToAdd.Id).Choices.Contains(strVal))
									item.PropertySet.GetPropertyById(propToAdd.Id).Choices.Add(strVal);
								value = strVal;
							}
						}
					}
					else if (propToAdd.PropertyType == PropertyType.DateTime)
					{

						DateTime dt;
						// A parsed value equal to the sentinel date is dropped rather than
						// exported.
						if (DateTime.TryParse(dbValue.ToString(), out dt))
						{
							if (dt == DocuShareMinDateTime)
								return;
						}
						value = dt;
					}
					else if(propToAdd.PropertyType == PropertyType.Boolean)
					{
						int propValue;
						// Numeric text is stored as that number, so "1" gives 1. Other text gives
						// 1 only when it is exactly lower-case true, and 0 otherwise.
						// AddPropertyValue later turns 1 into true.
						if(int.TryParse(dbValue.ToString(),out propValue))
						{
							value = Convert.ToInt32(dbValue);
						}
						else
						{
							value = dbValue.ToString() == "true" ? 1 : 0;
						}
					}
					else
						value = dbValue;
					AddPropertyValue(item, propToAdd, value);
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

        /// <summary>
        /// Adds one value to an item after a final conversion by property type. Errors are logged
        /// and reported as warnings instead of thrown, so one bad value does not stop the item.
        /// </summary>
        private void AddPropertyValue(Item item, Property property, object value)
        {
            try
            {
                if (IsNullOrEmptyValue(value))
                    return;

                if (property.PropertyType == PropertyType.DateTime)
                {
                    // Dates equal to the sentinel are dropped. The cast assumes the value is
                    // already a DateTime.
                    if ((DateTime)value == DocuShareMinDateTime)
                        return;
                    // Only non-custom dates are converted to UTC, from the zone chosen in Connect.
                    if(!IsCustomProperty(property))
                        value = TimeZoneConverter.ConvertToUtc(Convert.ToDateTime(value));
                }
                else if (property.PropertyType == PropertyType.User)
                {
                    if (string.IsNullOrEmpty(value.ToString().Trim()))
                        return;
                    // A user written with parentheses keeps only the text inside them, cut at the
                    // first comma: "Display Name (login1, other)" gives "login1".
                    if (value.ToString().Contains("("))
                    {
                        int startIndex = value.ToString().IndexOf("(") + 1;
                        int endIndex = value.ToString().IndexOf(")");
                        if (endIndex != -1)
                        {
                            value = value.ToString().Substring(startIndex, endIndex - startIndex);
                        }
                        int index = value.ToString().IndexOf(',');
                        if (index > -1)
                        {
                            value = value.ToString().Substring(0, index);
                        }
                    }
                }
                else if (property.PropertyType == PropertyType.Boolean)
                {
                    // The value 1 becomes true, and any other number becomes false.
                    if (Convert.ToInt32(value) == 1)
                        value = true;
                    else
                        value = false;
                }
                item.AddPropertyValue(property, value);
            }
            catch (Exception exc)
            {
                Log.WriteLine(LogLevel.Error, LOG_NAME,  string.Format("An error occurred at item {0} when setting property {1} to {2}", item.Href, property.Title, value ?? "(null)"), exc);
                _executionReport.AddEntry(ExecutionReportEntryType.Warning, "An error occurred at item {0} when setting property {1} to {2}. See logs for details.", item.Href, property.Title, value ?? "(null)");
            }
        }

        private bool IsNullOrEmptyValue(Object value)
        {
            // An empty list counts as empty, but an empty string does not, so empty strings still
            // reach AddPropertyValue's conversions.
            return  (value == null || value == DBNull.Value || value is List<string> && ((List<string>)value).Count == 0);
        }
    

    #endregion

        
        public System.Windows.Forms.ImageList IconsImageList
        {
            get
            {
                // Built in InitImageList; its index order is the one GetImageListIconIndex
                // returns.
                return _imageList;
            }
        }

        public bool SuportsPartialMigration
        {
            get
            {
                return false;
            }
        }

        public string[] FoldersToExport
        {
            get;
            set;
        }

        public string PreviousRePortLoacation
        {
            get;
            set;
        }

        public bool IsPartialMigration
        {
            get;
            set;
        }

        public int GetImageListIconIndex(Item item)
        {
            // Only folders get a type icon. Items, null, and folders whose lookup fails all get
            // index 0.
            if (item == null)
                return 0;
            if (item is Folder)
            {
                try
                {
                    int folderImageType = Convert.ToInt32(item.GetPropertyValue(DocuShareProperties.BaseTypeNumProperty));
                    return GetImageListIconIndex(folderImageType);
                }
                catch { }
                return 0;
            }
            return 0;
        }

        public int GetImageListIconIndex(int itemType)
        {
            // Finds the class whose mapped type id equals itemType and parses its name as a class
            // enum. First throws when no class maps to the id.
            var objType = _dbHandler.TypeMappingWithAPI.First(s => s.Value == itemType);
            var itemTypeToCompare = Enum.Parse(typeof(DocushareDefaultClasses), objType.Key.ToString());
            if (itemTypeToCompare is DocushareDefaultClasses)
            {
                // Each index must match the order in which InitImageList adds the icons; classes
                // not listed get index 0.
                switch ((DocushareDefaultClasses)itemTypeToCompare)
                {
                    case DocushareDefaultClasses.Server :
                        return 0; //DocuShare
                    case DocushareDefaultClasses.Collection:
                        return 1; //Folder
                    case DocushareDefaultClasses.Calendar:
                        return 2; //Calendar
                    case DocushareDefaultClasses.BulletinBoard:
                        return 3; //Discussion
                    case DocushareDefaultClasses.Weblog:
                        return 4; //Weblog
                    case DocushareDefaultClasses.Wiki:
                        return 5; //Wiki
                    case DocushareDefaultClasses.Workspace:
                        return 6; //Workspace
                }
            }
            return 0;
        }

        /// <summary>
        /// Adds seven icons in a fixed order, so their positions 0 to 6 are the indexes returned by
        /// GetImageListIconIndex. Fuchsia is made transparent.
        /// </summary>
        private void InitImageList()
        {
            _imageList = new ImageList();
            _imageList.ColorDepth = ColorDepth.Depth24Bit;
            Bitmap bitmap = EmbeddedResourcesManager.GetBitmap(typeof(EcmDocuShareDBExporter), "DocuShare");
            _imageList.Images.Add(bitmap, Color.Fuchsia);
            bitmap = EmbeddedResourcesManager.GetBitmap(typeof(EcmDocuShareDBExporter), "Folder");
            _imageList.Images.Add(bitmap, Color.Fuchsia);
            bitmap = EmbeddedResourcesManager.GetBitmap(typeof(EcmDocuShareDBExporter), "Calendar");
            _imageList.Images.Add(bitmap, Color.Fuchsia);
            bitmap = EmbeddedResourcesManager.GetBitmap(typeof(EcmDocuShareDBExporter), "Discussion");
            _imageList.Images.Add(bitmap, Color.Fuchsia);
            bitmap = EmbeddedResourcesManager.GetBitmap(typeof(EcmDocuShareDBExporter), "Weblog");
            _imageList.Images.Add(bitmap, Color.Fuchsia);
            bitmap = EmbeddedResourcesManager.GetBitmap(typeof(EcmDocuShareDBExporter), "Wiki");
            _imageList.Images.Add(bitmap, Color.Fuchsia);
            bitmap = EmbeddedResourcesManager.GetBitmap(typeof(EcmDocuShareDBExporter), "Workspace");
            _imageList.Images.Add(bitmap, Color.Fuchsia);

        }
        private bool ifitemexist(Folder parent, string itemName)
        {
            // Compares child folder names exactly, including case.
            if (parent.ChildFolders.Count>0)
            {
                foreach (Folder fld in parent.ChildFolders)
                {
                    if (fld.Name==itemName)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Chooses a name for an object: the original name, then the title, then Untitled_ plus the
        /// handle. The chosen name is made unique among parent's entries, and unless
        /// excludeExtension is set a name needs a base and an extension to be accepted.
        /// </summary>
        public static string ComputeValidFileName(string itemOriginalname, string itemTitle, string handle, Folder parent, bool excludeExtension)
        {
            var fileName = FileUtil.GetValidFileSystemName(itemOriginalname);
            try
            {
                // With extensions required, an original name notes has no extension and is
                // rejected, so the title is tried next.
                if (!IsValidFileName(fileName, excludeExtension))
                {
                    fileName = FileUtil.GetValidFileSystemName(itemTitle);
                    if (!IsValidFileName(fileName, excludeExtension))
                    {
                        Log.WriteLine(LogLevel.Detailed, LOG_NAME, string.Format("No parameters found for creating valid name. Title: {0} Original Name : {1}. Generating title based on handle.", itemOriginalname, itemTitle, handle));
                        // With both names rejected, handle Document-5 gives Untitled_Document-5,
                        // plus whatever extension the title-based name had, which is empty when it
                        // had none.
                        fileName = "Untitled_" + handle + (excludeExtension ? string.Empty : Path.GetExtension(fileName));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Detailed, LOG_NAME, "Failed generating valid name for title: '{0}' with handle : '{1}'", itemOriginalname, handle, ex);
                fileName = "Untitled_" + handle + (excludeExtension ? string.Empty : Path.GetExtension(fileName));
                Log.WriteLine(LogLevel.Detailed, LOG_NAME, "Base name generated for  item '{0}' with handle '{1}' is '{2}'", itemOriginalname, handle, fileName, ex);
            }
            // GetUnusedName resolves clashes with names already used under parent.
            return parent.GetUnusedName(fileName,null, excludeExtension);
        }

        /// <summary>
        /// With excludeExtension set, any non-empty name passes. Otherwise a name must have a
        /// non-blank base and an extension: ".pdf" fails for its empty base, and "notes" fails for
        /// lacking an extension.
        /// </summary>
        private static bool IsValidFileName(string fileName, bool excludeExtension)
        {
            try
            {
                if (string.IsNullOrEmpty(fileName))
                    return false;
                if (!excludeExtension)
                {
                    var name = Path.GetFileNameWithoutExtension(fileName);
                    if (name == null || name.Trim().Length.Equals(0))
                        return false;
                    if (string.IsNullOrEmpty(Path.GetExtension(fileName)))
                        return false;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// The first folder for a handle uses the handle itself; later ones get #1, #2 and so on: a
        /// second folder for Collection-7 gets Collection-7#1. The lock keeps two callers from
        /// receiving the same href.
        /// </summary>
        private string GetFolderHref(string handle)
        {
            lock (_foldersHref)
            {
                var href = handle;
                var i = 1;
                while (_foldersHref.ContainsKey(href))
                {
                    href = handle + "#" + (i++);
                }
                _foldersHref[href] = true;
                return href;
            }
        }

        /// <summary>
        /// Always adds a suffix, starting at #1, so a duplicate link never has the bare handle that
        /// the original object uses.
        /// </summary>
        private string GetUniqueHrefForDuplicateItem(string baseHandle)
        {
            lock ( _duplicateItemsHref ) 
            {
                var i = 1;
                string uniqueHandle = baseHandle + "#" + (i++);

                while (_duplicateItemsHref.ContainsKey(uniqueHandle))
                {
                    uniqueHandle = baseHandle + "#" + (i++);
                }
                _duplicateItemsHref[uniqueHandle] = true;
                return uniqueHandle;
            }
        }

        private void AddTypePropertyValue(Item item, Property typeProperty, String type)
        {
            // A choice property gains the type as a choice before the value is added, so values
            // such as Server for the root are valid.
            if (typeProperty.PropertyType == PropertyType.ChoiceSingle && (!typeProperty.Choices.Contains(type)))
                typeProperty.Choices.Add(type);
            AddPropertyValue(item, typeProperty, type);
        }

        /// <summary>
        /// Builds a folder for a handle outside the crawl, using a throwaway Temp parent with its
        /// own property set, and with the handle as its title. An empty handle gives null.
        /// </summary>
        public Folder GetFolderById(string folderHandle, string folderPath,
                                                List<Folder> possibleParentFolders)
        {
            try
            {
                PropertySet propertySet = new PropertySet("1", "Temp", true);
                var parent = new Folder(null, "Temp", string.Empty, propertySet);
                if (string.IsNullOrEmpty(folderHandle))
                    return null;
                string handleId = _dbHandler.GetHandleIdFromHandle(folderHandle);
                return CreateAndAddFolderToParent(folderHandle, handleId, folderPath, parent, folderHandle,false);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds a full or lite container for a handle when its class is one the handler exports.
        /// Stop, an unknown class, and any failure all return null; failures are also reported as
        /// warnings.
        /// </summary>
        private Folder CreateAndAddFolderToParent(string folderHandle, string folderHandleId, string folderPath, Folder parent, string folderTitle, bool isLite)
        {
            if (_psi.StopSignaled)
                return null ;
            Folder folder = null;
            try
            {
                string handleClassId = _dbHandler.GetHandleClassIdFromHandleId(folderHandle);
                _executionReport.AddEntry(ExecutionReportEntryType.Verbose, "Reading folder. Handle Id : '{0}'. Handle Class : '{1}' Parent: {2} ", folderHandleId, handleClassId, parent.Href);
                // Only classes in the handler's export list become folders; others are logged and
                // skipped.
                if (_dbHandler.DocushareContainerClassToExport.Contains(handleClassId) )
                {
                    folder = CreateContainer(folderHandle, folderHandleId, parent, folderTitle, isLite);
                }
                else
                {
                    Log.WriteLine(LogLevel.Normal, LOG_NAME, "Folder is not a known type. handle : '{0}' by id '{1}'", folderPath, folderHandle);
                    return null;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Normal, LOG_NAME, "Failed getting folder {0} by id {1}", folderPath, folderHandle, ex);
                _executionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed getting folder {0} by id {1}", folderPath, folderHandle, ex);
            }
            return folder; 
        }

        public Item[] GetFolderItems(Folder parent, PropertyValuePair[] filters, bool useORcondtion, int numberOfItems, EcmExporter.GenericExporter.ExporterContext context = null)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Asks the handler to size a folder of one of its default folder classes and add the
        /// result to the analysis report. Errors are logged.
        /// </summary>
        public void GetFoldersize(Folder folder, AnalysisReport analysisReport)
        {
            try
            {
                string objTypeProperty = folder.GetPropertyValue("BaseType").ToString();
                // Reset on each call, so the handler's record of sized handles starts empty for
                // every folder.
                _dbHandler.FolderHandleIsCoumputedForAnalyze = new List<string>();
                if (DocushareDBhandler.DocushareDefaultFolderClasses.Contains(objTypeProperty))
                {
                    string objType = folder.GetPropertyValue("Type").ToString();
                    // Joins the part of the folder Id after its first dash with the type's
                    // zero-padded id, so Id Collection-12 and padded id 0002 give 120002.
                    string folderHandleId = folder.Id.Split('-')[1] + _dbHandler.DocushareClassZeroCombinationIds[objType];
                    // A folder without child folders is passed as small.
                    bool issmallfolderSize= (!folder.HasChildFolders);
                    _dbHandler.GetFoldersize(folderHandleId, analysisReport, this._majorVersion, issmallfolderSize);

                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, this, "Warning: Error while analyzing", ex);
            }
                
        }

        /// <summary>
        /// Turns the analyzer on when any given folder has one of the listed base type numbers and
        /// off otherwise; IsFolderAnalyzable reports the result. A failing conversion is logged and
        /// leaves the previous value.
        /// </summary>
        public void IsAnalyzableFolder(Folder[] folder)
        {
            try
            {
                var baseTypeObjs = from s in folder select Convert.ToInt32(s.GetPropertyValue("BaseTypeNum"));
                var checkIfObjNeedtoHided = baseTypeObjs.Contains(1) || baseTypeObjs.Contains(15) || baseTypeObjs.Contains(-1) || baseTypeObjs.Contains(16) || baseTypeObjs.Contains(18);
                if (checkIfObjNeedtoHided)
                    _analyzerShowStatus = true;
                else
                    _analyzerShowStatus = false;
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, this, "Warning: Error while choosing folder Show/Hide Analyzer Button", ex);
            }
        }
        /// <summary>
        /// Invokes the pause and resume event 
        /// </summary>
        public void PauseAndResumeDelegate()
        {
            // Nothing happens when no handler is attached.
            if (pauseAndResumeEvent != null)
            {
                pauseAndResumeEvent();
            }
        }

        #region IEcmXmlStoreExporter Members


        void IEcmXmlStoreExporter.SetMRE(ManualResetEvent mre)
        {
            // Hands the reset event to the PauseAndResume base class that the WaitOne calls in the
            // crawl loops block on.
            base.SetMRE(mre);
        }

        #endregion
    }
}
