/*
 * Reads items from a DocuShare server through its COM gateway and turns them into exporter
 * folders, weblog comment HTML and a global role XML file. The Server property picks, on first
 * use, a mapped server from the client store whose address matches the configured one and logs on
 * to it. If none logs on, it falls back to CreateDSServer. GetFolderById and both comment builders
 * create their items through that property. Their loops poll the shared _psi signals, returning
 * null on stop and blocking in WaitOne on pause; Pause and Resume set those signals under a lock
 * on _psi.
 */
namespace Talnelio.Common.EcmDocuShareExporter
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows.Forms;
    using System.Xml;

    using DSGATEWAYLib;
    using DSITEMENUMLib;
    using mshtml;
    using DSServerMap;

    using Talnelio.Common.EcmExporter;
    using Talnelio.Common.EcmExporter.MessageBoxes;
    using Talnelio.Common.EcmExporter.Interfaces;
    using Talnelio.Common.ExecutionReport;

    /// <summary>
    /// The ecm docu share exporter.
    /// </summary>
    public partial class EcmDocuShareExporter : PauseAndResume, IEcmXmlStoreExporter, IFolderByIdResolver, ISecurityExporter
    {
        /// <summary>
        /// Base type numbers that items report through BaseTypeNum; GetFolderById dispatches on
        /// these values, and IsKnownObjectType accepts them along with further raw numbers.
        /// </summary>
        private const int CollectionTypeNum = 2;

        private const int CalendarTypeNum = 5;

        private const int BulletinBoardTypeNum = 6;

        /// <summary>
        /// Passed to EnumObjects to list the entries under a weblog and the items under an entry.
        /// </summary>
        private const int WeblogEntryTypeNum = 14;

        private const int WorkspaceTypeNum = 20;

        private const int WikiTypeNum = 21;

        private const int WeblogTypeNum = 22;

        private const int CustomCalendarBaseTypeNum = 33;

        /// <summary>
        /// Fills eventProperties from an event page's HTML by reading label and value rows of the
        /// third table in the document. Fields whose label row is absent keep the values they had
        /// on entry. Because the struct is passed by ref, the caller sees the changes.
        /// </summary>
        private static void ParseHtmlDocToGetEventProps(
           StringBuilder sbHtmlDoc,
           ref MissingEventProperties eventProperties)
        {
            // MSHTML parses the markup written into the document; close ends the write, so body
            // and its elements can be queried.
            IHTMLDocument2 htmlDoc2 = new HTMLDocumentClass();
            htmlDoc2.write(new object[] { sbHtmlDoc.ToString() });

            htmlDoc2.close();



            // Collects every table element in the body. The loop below keeps the one at index 2,
            // so with fewer than three tables t stays null and nothing is filled.
            var tables =
                (IHTMLElementCollection)
                ((IHTMLElementCollection)htmlDoc2.body.all).tags("table");
            HTMLTable t = null;

            int cnt = 0;
            foreach (HTMLTable tbl in tables)
            {
                if (cnt == 2)
                {
                    t = tbl;
                    break;
                }

                cnt++;
            }

            if (t == null)
            {
                return;
            }

            // Rows are read from the table's first child node, which MSHTML normally creates as
            // the tbody. A table without child nodes leaves the properties untouched.
            var tableBodies = (IHTMLDOMChildrenCollection)((DispHTMLTable)t).childNodes;
            if (tableBodies.length < 1)
            {
                return;
            }

            var trs = (IHTMLDOMChildrenCollection)((IHTMLDOMNode)tableBodies.item(0)).childNodes;
            for (int i = 0; i < trs.length; ++i)
            {
                // A row's child nodes are its cells. Only rows with at least two cells are
                // matched, with the first cell holding the label and the second the value.
                var o = (IHTMLDOMChildrenCollection)((IHTMLDOMNode)trs.item(i)).childNodes;

                if (o.length >= 2)
                {
                    var labelCell = (IHTMLElement)o.item(0);
                    var valueCell = (IHTMLElement)o.item(1);

                    if (labelCell != null && valueCell != null && labelCell.innerHTML != null && valueCell.innerHTML != null)
                    {
                        // Labels are compared after trimming and ignoring case, so " Title: "
                        // matches. The title is the inner text of the value cell's first child
                        // node, not of the cell itself, and a cell without children leaves Title
                        // unchanged.
                        if (string.Compare(labelCell.innerText.Trim(), "title:", CultureInfo.CurrentCulture, CompareOptions.IgnoreCase)
                            == 0)
                        {
                            var valueChildren = (IHTMLDOMChildrenCollection)((IHTMLDOMNode)valueCell).childNodes;
                            if (valueChildren.length >= 1)
                            {
                                var valueFirstChild = (IHTMLElement)valueChildren.item(0);
                                eventProperties.Title = valueFirstChild.innerText;
                            }
                        }
                        else if (
                            string.Compare(
                                labelCell.innerText.Trim(), "description:", CultureInfo.CurrentCulture, CompareOptions.IgnoreCase) == 0)
                        {
                            // The description keeps the cell's raw inner HTML, so formatting
                            // markup inside it survives.
                            eventProperties.Description = valueCell.innerHTML;
                        }
                        else if (
                            string.Compare(
                                labelCell.innerText.Trim(), "repeat interval:", CultureInfo.CurrentCulture, CompareOptions.IgnoreCase)
                            == 0)
                        {
                            eventProperties.RepeatType = valueCell.innerText;
                            // The repeat interval row ends the scan, so any later rows, including
                            // a later title or description, are not read.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks if the given file name is valid. Excludes empty names.
        /// </summary>
        /// <param name="fileName">
        /// The file name to check
        /// </param>
        /// <param name="excludeExtension">
        /// <c>true</c> to exclude the file extension.
        /// </param>
        /// <returns>
        /// True if file name is valid.
        /// </returns>
        private static bool IsValidFileName(string fileName, bool excludeExtension)
        {
            try
            {
                if (string.IsNullOrEmpty(fileName))
                {
                    return false;
                }

                // With excludeExtension true, any non-empty name passes. Otherwise the name needs
                // a non-blank part before the extension and a non-empty extension: "report.pdf"
                // passes, ".pdf" fails on the blank base name, and "report" fails on the missing
                // extension.
                if (!excludeExtension)
                {
                    var fileOnlyName = Path.GetFileNameWithoutExtension(fileName);
                    if (fileOnlyName == null || fileOnlyName.Trim().Length.Equals(0))
                    {
                        return false;
                    }

                    if (string.IsNullOrEmpty(Path.GetExtension(fileName)))
                    {
                        return false;
                    }
                }

                return true;
            }

            catch
            {
                // In .NET Framework 4.0 the Path methods throw for names with invalid path
                // characters, so any exception reports the name as invalid.
                return false;
            }
        }

        /// <summary>
        /// Accepts the named base type numbers plus several raw type numbers; every other value
        /// returns false.
        /// </summary>
        private static bool IsKnownObjectType(int objItemType)
        {
            switch (objItemType)
            {
                case CollectionTypeNum:
                case 3:
                case CalendarTypeNum:
                case BulletinBoardTypeNum:
                case 7:
                case 8:
                case 10:
                case 19:
                case WorkspaceTypeNum:
                case WikiTypeNum:
                case WeblogTypeNum:
                case CustomCalendarBaseTypeNum:
                case 34:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The get document comments.
        /// </summary>
        /// <param name="weblogHandleNum">
        /// The weblog handle num.
        /// </param>
        /// <returns>
        /// The get document comments.
        /// </returns>
        private StringBuilder GetDocumentComments(int weblogHandleNum)
        {
            var sbComments = new StringBuilder();
            // Entries are gathered under their handle numbers so the output order depends on the
            // handles, not on the order of enumeration.
            var sortedComments = new SortedDictionary<int, StringBuilder>();
            IItemObj objItem = null;
            try
            {
                // The object id is built from the handle number; for example, handle 42 gives
                // "Weblog-42".
                string odsid = "Weblog-" + weblogHandleNum;

                objItem = Server.CreateObject(odsid) as IItemObj;

                objItem.AttachGateway(Gateway, false);

                // A zero return means the children loaded. NOT_SUPPORTED_ON_OBJTYPE is passed over
                // silently, and any other code is logged and reported as a warning; in both cases
                // the method returns an empty builder.
                long lRet = objItem.DSLoadChildren();
                if (lRet == 0)
                {
                    IEnumObj objEnumObj = objItem.EnumObjects(WeblogEntryTypeNum) as IEnumObj;
                    objEnumObj.reset();
                    while (objEnumObj.NextPos != 0)
                    {
                        // A stop request abandons the weblog and returns null instead of a
                        // builder, so no partial text reaches the caller.
                        if (_psi.StopSignaled)
                        {
                            return null;
                        }

                        if (_psi.PausedSignaled)
                        {
                            WaitOne();
                        }

                        IItemObj objCommentItem = null;
                        try
                        {
                            objCommentItem = objEnumObj.nextItem;
                            // Unless DocuShare status updates are shown, each entry is loaded with
                            // admin access and with default exclusions ignored.
                            if (!_customOptions.ShowDocushareStatusUpdate)
                                objCommentItem.DSGatewayMode = objCommentItem.DSGatewayMode | (int)DSGATEWAYMODE.ADMIN_ACCESS
                                                               | (int)DSGATEWAYMODE.IGNORE_DEFAULT_EXCLUSIONS;
                            objCommentItem.DSLoadProps();

                            // Each entry becomes one HTML block: the title as a heading, then the
                            // summary, the description, any custom properties, the comments on the
                            // entry and a closing rule.
                            var commentData = new StringBuilder();
                            commentData.Append("<H3>");
                            commentData.Append(objCommentItem.Title);
                            commentData.Append("</H3>");
                            commentData.Append(objCommentItem.Summary + "</br>");
                            commentData.Append(objCommentItem.Description);
                            var customProperties = GetCustomProperties(objCommentItem);
                            if (!string.IsNullOrEmpty(customProperties))
                            {
                                commentData.Append("</br>");
                                commentData.Append(customProperties);
                                commentData.Append("</br>");
                            }

                            // Comments on the entry are looked up by its handle, and each one is
                            // rendered by GetDocumentCommentsonComment. A null list adds nothing.
                            var commentsHandle = FindCommentHandleNumbersOfWebLogEntry(objCommentItem.HandleNum);
                            if (commentsHandle != null)
                            {
                                foreach (int comment in commentsHandle)
                                {
                                    commentData.Append(GetDocumentCommentsonComment(comment));
                                }
                            }

                            commentData.Append("<hr>");

                            // A handle number seen twice makes Add throw. The outer catch then
                            // logs a warning, and the method returns an empty builder, because
                            // entries are copied out only after the loop.
                            sortedComments.Add(objCommentItem.HandleNum, commentData);
                        }
                        finally
                        {
                            // Runs even when building the block throws, before the exception
                            // reaches the outer catch.
                            NAR(objCommentItem);
                            objCommentItem = null;
                        }
                    }

                    NAR(objEnumObj);
                    objEnumObj = null;

                    // The dictionary yields handle numbers in ascending order, and each block is
                    // inserted at the front. The text therefore runs from the highest handle to
                    // the lowest: handles 10, 12 and 11 come out as 12, 11, 10.
                    foreach (var sortedComment in sortedComments)
                    {
                        sbComments.Insert(0, sortedComment.Value);
                    }
                }
                else if (lRet != (long)DSERRORCODE.NOT_SUPPORTED_ON_OBJTYPE)
                {
                    Log.WriteLine(
                        LogLevel.Warning,
                        "DocuShare Exporter",
                        "Failed loading of children of  {0}. Error code: {1}",
                        objItem.Title,
                        lRet.ToString());
                    _executionReport.AddEntry(
                        ExecutionReportEntryType.Warning,
                        "Failed loading children of {0}. Error code: {1}",
                        objItem.Title,
                        lRet.ToString());
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(
                    LogLevel.Warning, "DocuShare Exporter", "Failed reading child of Weblog-{0}", weblogHandleNum, ex);
                _executionReport.AddEntry(
                    ExecutionReportEntryType.Warning,
                    "Failed reading child of Weblog-{0}. See logs for details.",
                    weblogHandleNum);
            }
            finally
            {
                NAR(objItem);
            }
            return sbComments;
        }

        /// <summary>
        /// Renders one item as an indented, preformatted HTML block. The block holds a bold title,
        /// the summary, the description with tags removed by Utils.ClearHtmlTags, and any custom
        /// properties.
        /// </summary>
        private StringBuilder GetDocumentCommentsonComment(int weblogHandleNum)
        {
            var sbComments = new StringBuilder();
            IItemObj objItem = null;
            IEnumObj objEnumObj = null;
            try
            {
                // Ids here use the "WeblogEntry-" prefix; for example, 7 gives "WeblogEntry-7".
                string odsid = "WeblogEntry-" + weblogHandleNum;

                objItem = Server.CreateObject(odsid) as IItemObj;

                objItem.AttachGateway(Gateway, false);

                long lRet = objItem.DSLoadChildren();
                if (lRet == 0)
                {
                    objEnumObj = objItem.EnumObjects(WeblogEntryTypeNum) as IEnumObj;
                    objEnumObj.reset();

                    // On stop this returns null. In .NET Framework 4.0, StringBuilder.Append takes
                    // a null StringBuilder through its object overload and adds nothing, so the
                    // caller's text just lacks this comment.
                    if (_psi.StopSignaled)
                    {
                        return null;
                    }

                    if (_psi.PausedSignaled)
                    {
                        WaitOne();
                    }
                    sbComments.Append("\r\n--------------------\r\n</br>");
                    sbComments.Append("<pre style='margin-left:25px'>");
                    sbComments.Append("<b>" + objItem.Title + "</b></br>");
                    sbComments.Append(objItem.Summary + "<p>");
                    sbComments.Append(Utils.ClearHtmlTags(objItem.Description));
                    sbComments.Append("</p>");
                    var customProperties = GetCustomProperties(objItem);
                    if (!string.IsNullOrEmpty(customProperties))
                    {
                        sbComments.Append("<p>");
                        sbComments.Append(customProperties);
                        sbComments.Append("</p>");
                    }

                    sbComments.Append("</pre>");
                }
                else
                {
                    // Unlike GetDocumentComments, every non-zero load code,
                    // NOT_SUPPORTED_ON_OBJTYPE included, is logged and reported, and the builder
                    // is returned empty.
                    Log.WriteLine(
                        LogLevel.Warning,
                        "DocuShare Exporter",
                        "Failed of reading comment of comment {0}. Error code: {1}",
                        objItem.Title,
                        lRet);
                    _executionReport.AddEntry(
                        ExecutionReportEntryType.Warning,
                        "Failed of reading comment of comment of {0}. Error code: {1}",
                        objItem.Title,
                        lRet);
                }
            }
            catch (Exception ex)
            {
                // Failures are reported with the weblog message and the entry's handle number, and
                // the method returns whatever the builder already held.
                Log.WriteLine(
                    LogLevel.Warning, "DocuShare Exporter", "Failed reading child of Weblog-{0}", weblogHandleNum, ex);
                _executionReport.AddEntry(
                    ExecutionReportEntryType.Warning,
                    "Failed reading child of Weblog-{0}. See logs for details.",
                    weblogHandleNum);
            }
            finally
            {
                NAR(objEnumObj);
                NAR(objItem);
            }

            return sbComments;
        }

        /// <summary>
        /// Gets the server.
        /// </summary>
        private IServer Server
        {
            get
            {


                // A cached server is reused, and it logs on again first when IsLoggedOn is not 1.
                if (_server != null)
                {
                    if (_server.IsLoggedOn != 1)
                    {
                        _server.Logon();
                    }

                    return _server;
                }

                Store objStore = null;
                try
                {
                    // Searches the mapped servers saved in the DocuShare client store. If the
                    // store fails to load, CreateDSServer supplies the server and the method
                    // returns before the mail warning below.
                    objStore = new StoreClass();
                    if (objStore.Load() != 0)
                    {
                        CreateDSServer();
                        return _server;
                    }

                    objStore.Reset();
                    while (objStore.NextPos != 0)
                    {
                        IServer server = objStore.NextItem;

                        try
                        {
                            Log.WriteLine(
                                LogLevel.Info,
                                "DocuShare Exporter",
                                "Testing mapped server '{0}'.",
                                server.DocuShareAddress);
                            // Only a mapped server whose address matches the configured one, by
                            // DocuShareUtils.CompareUrls, gets the configured credentials and
                            // fixed options. The first such server whose Logon returns 0 is cached
                            // and returned.
                            if (DocuShareUtils.CompareUrls(server.DocuShareAddress, _customOptions.ServerAddress))
                            {
                                server.UserName = _customOptions.UserName;
                                server.Password = _customOptions.Password;
                                server.Domain = _customOptions.DomainName;
                                server.Options = 181216;
                                if (server.Logon() == 0)
                                {
                                    _server = server;

                                    _executionReport.AddEntry(
                                        ExecutionReportEntryType.Debug,
                                        "Successfully retrieved mapped server '{0}'.",
                                        server.DocuShareAddress);
                                    Log.WriteLine(
                                        LogLevel.Info,
                                        "DocuShare Exporter",
                                        "Successfully retrieved mapped server '{0}'.",
                                        server.DocuShareAddress);

                                    return _server;
                                }

                                _executionReport.AddEntry(
                                    ExecutionReportEntryType.Debug,
                                    "Failed to log on to the retrieved mapped server '{0}'.",
                                    server.DocuShareAddress);

                                Log.WriteLine(
                                    LogLevel.Warning,
                                    "DocuShare Exporter",
                                    "Failed to log on to the retrieved mapped server '{0}'.",
                                    server.DocuShareAddress);
                            }

                            // Servers that do not match or fail to log on are passed to NAR before
                            // the next one is tried.
                            NAR(server);
                            server = null;
                        }
                        catch (Exception ex)
                        {
                            // An error while testing one server is reported, and the loop goes on
                            // to the next entry.
                            _executionReport.AddEntry(
                                ExecutionReportEntryType.Information,
                                "Could not test mapped server '{0}'. See logs for details",
                                server.DocuShareAddress);
                            Log.WriteLine(
                                LogLevel.Warning,
                                "DocuShare Exporter",
                                "Could not test mapped server '{0}'",
                                server.DocuShareAddress,
                                ex);
                        }
                    }

                    // When no mapped server logs on, or reading the store throws, CreateDSServer
                    // is called, and control then falls through to the MSG warning.
                    CreateDSServer();
                }
                catch (Exception ex)
                {
                    _executionReport.AddEntry(
                        ExecutionReportEntryType.Warning,
                        "Failed to get mapped server. Mail messages cannot be extracted in MSG format. See logs for details.");
                    Log.WriteLine(
                        LogLevel.Warning,
                        "DocuShare Exporter",
                        "Failed to get mapped server. Mail messages cannot be extracted in MSG format.",
                        ex);
                    CreateDSServer();
                }
                finally
                {
                    NAR(objStore);
                    objStore = null;
                }

                // The dialog appears only when mail export in MSG format is turned on, and the
                // exporter continues with whatever CreateDSServer stored in _server.
                if (_customOptions.ExportMailMessages && _customOptions.ExportMailAsMsgFile)
                {
                    MessageBoxManager.Instance.Show(
                        null,
                        "Unable to get mapped server from DocuShare Client settings. A mapped server is required "
                        +
                        " to export DocuShare mail messages in MSG format. Refer to DocuShare Exporter Guide for more detail.",
                        "DocuShare Exporter",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                }

                return _server;
            }
        }

        /// <summary>
        /// Reports custom types, except those whose base type number is CustomCalendarBaseTypeNum,
        /// which count as not custom.
        /// </summary>
        public bool ItemIsCustomType(IItemObj objParentItem)
        {
            return (objParentItem.IsCustomType && objParentItem.BaseTypeNum != CustomCalendarBaseTypeNum);
        }

        /// <summary>
        /// Returns a title not yet in _usedGroupTitles and records it, appending an increasing
        /// counter to the original title. With "Team" and "Team1" already used, the result is
        /// "Team2", and "Team2" is then taken for later calls.
        /// </summary>
        private string GetUniqueGroupTitle(string groupTitle)
        {
            var title = groupTitle;
            int x = 1;

            while (_usedGroupTitles.Contains(title))
            {
                title = groupTitle + x++;
            }

            _usedGroupTitles.Add(title);

            return title;
        }

        /// <summary>
        /// Gets the folder Item object of the given id.
        /// </summary>
        /// <returns>
        /// The folder Item.
        /// </returns>
        public Folder GetFolderById(string folderId, string folderPath, List<Folder> possibleParentFolders)
        {
            // A null or empty id yields null without touching the server.
            if (string.IsNullOrEmpty(folderId))
            {
                return null;
            }

            Folder folder = null;
            Log.WriteLine(
                LogLevel.Debug, "DocuShare Exporter", "Retrieving folder '{0}' by id '{1}'", folderPath, folderId);
            IItemObj discovery = null;
            try
            {
                // Locks on the object the Server property returns, so calls here that share it run
                // one at a time; the first access may log on or search the store.
                lock (Server)
                {
                    string odsid = folderId;
                    discovery = Server.CreateObject(odsid) as IItemObj;

                    discovery.AttachGateway(Gateway, true);

                    // Partial results and admin access are requested, and both children and
                    // properties are loaded before the Create methods run.
                    discovery.Options = discovery.Options | (int)DSCALLOPTIONS.ALLOW_PARTIAL2
                                        | (int)DSCALLOPTIONS.ALLOW_PARTIAL | (int)DSCALLOPTIONS.ADMIN_ACCESS;

                    discovery.DSLoadChildren();
                    discovery.DSLoadProps();

                    // Created items are attached to a placeholder parent folder titled "Temp".
                    var propSet = new PropertySet("1", "Temp", true);

                    var parentFolder = new Folder(null, "Temp", string.Empty, propSet);

                    if (_psi.StopSignaled)
                    {
                        return null;
                    }

                    if (_psi.PausedSignaled)
                    {
                        WaitOne();
                    }

                    try
                    {
                        // get item status
                        if (!CheckExpirationDate(discovery))
                        {
                            // Items that fail CheckExpirationDate are skipped with a null result.
                            return null;
                        }

                        // Dispatches on the base type and the matching export option. A known type
                        // whose option is off, such as a collection with ExportCollections false,
                        // falls to the final branch and is logged as an unknown type.
                        if (discovery.BaseTypeNum == CollectionTypeNum
                            && _customOptions.ExportCollections)
                        {
                            folder = CreateCollection(discovery, parentFolder, true);
                        }
                        else if (
                            discovery.BaseTypeNum == CalendarTypeNum
                            && _customOptions.ExportCalendars)
                        {
                            folder = CreateCalendar(discovery, parentFolder, true);
                        }
                        else if (
                            discovery.BaseTypeNum == BulletinBoardTypeNum
                            && _customOptions.ExportDiscussions)
                        {
                            folder = CreateDiscussion(discovery, parentFolder, true);
                        }
                        else if (
                            discovery.BaseTypeNum == WeblogTypeNum && _customOptions.ExportWeblog)
                        {
                              // Weblogs can produce two folders: the weblog itself and, when
                              // comment export is on, a second folder built with the last argument
                              // true. The pair is stored in _webLogToWebLogEntryComments once per
                              // folder key, so a folder already present keeps its first comments
                              // folder.
                              folder = CreateWeblog(discovery, parentFolder, true, false);
                            if (!_webLogToWebLogEntryComments.ContainsKey(folder) && _customOptions.ExportWeblogComments)
                            {
                                Folder weblogComments = CreateWeblog(discovery, parentFolder, true, true);
                                _webLogToWebLogEntryComments.Add(folder, weblogComments);
                            }
                        }
                        else if (
                            discovery.BaseTypeNum == WikiTypeNum && _customOptions.ExportWiki)
                        {
                            folder = CreateWiki(discovery, parentFolder, true);
                        }
                        else if (
                            discovery.BaseTypeNum == WorkspaceTypeNum
                            && _customOptions.ExportWorkspaces)
                        {
                            folder = CreateWorkspace(discovery, parentFolder, true);
                        }
                        else if (
                            discovery.BaseTypeNum == BulletinBoardTypeNum
                            && _customOptions.ExportDiscussions)
                        {
                            folder = CreateDiscussion(discovery, parentFolder, true);
                        }
                        else
                        {
                            // Logs type details. The base type number and base type name lines are
                            // added only when they differ from the item's own type.
                            var sb = new StringBuilder();
                            sb.AppendLine(
                                string.Format(
                                    "Unknown object type:\r\nTypeNum: {0}\r\nType: {1}\r\nTypeId: {2}",
                                    discovery.TypeNum,
                                    discovery.Type,
                                    discovery.typeId));
                            if (discovery.TypeNum != discovery.BaseTypeNum)
                            {
                                sb.AppendLine("BaseTypeNum: " + discovery.BaseTypeNum);
                            }

                            if (discovery.Type != discovery.BaseType)
                            {
                                sb.AppendLine("BaseType: " + discovery.BaseType);
                            }

                            sb.AppendLine("Handle: " + discovery.Handle);

                            Log.WriteLine(LogLevel.Warning, "DocuShare Exporter", sb.ToString());

                            return null;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors while creating the folder are only logged, and the method goes on
                        // to return folder. It is still null unless the failure came after the
                        // assignment, as in the weblog branch.
                        Log.WriteLine(
                            LogLevel.Warning,
                            "DocuShare Exporter",
                            "Failed getting folder {0} by id {1}",
                            folderPath,
                            folderId,
                            ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(
                    LogLevel.Error,
                    "DocuShare Exporter",
                    "Failed getting folder '{0}' by id '{1}'",
                    folderPath,
                    folderId,
                    ex);
                // Errors outside the inner try, such as creating, attaching or loading the item,
                // give null.
                return null;
            }
            finally
            {
                // Runs on every exit path, including the null returns inside the lock.
                NAR(discovery);
                discovery = null;
            }

            return folder;
        }

        public void GetFoldersize(Folder folder, AnalysisReport analysisReport)
        {
        }

        public void IsAnalyzableFolder(Folder[] folder)
        {
        }


        /// <summary>
        /// Writes a UTF-16, indented XML file, replacing any existing one. The root exportData
        /// carries ExportSpecData and holds an ecm element with the exporter name and application
        /// version, followed by the roles and entities lists.
        /// </summary>
        public void ExportGlobalAcl(string filename)
        {
            using (FileStream fs = File.Open(filename, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
            {
                var xw = new XmlTextWriter(fs, Encoding.Unicode);

                xw.Formatting = Formatting.Indented;

                xw.WriteStartDocument();

                xw.WriteStartElement("exportData");
                xw.WriteAttributeString("exportSpec", ExportSpecData);
                xw.WriteStartElement("ecm");
                xw.WriteAttributeString("type", Name);
                xw.WriteAttributeString("version", Application.ProductVersion);
                xw.WriteEndElement(); // end ecm tag

                xw.WriteStartElement("roles");

                // Each role from GetAllRoles writes its own XML inside roles. The entities element
                // stays empty here because GetAllSecurityEntities returns an empty list.
                foreach (Role role in GetAllRoles())
                {
                    role.WriteXml(xw);
                }

                xw.WriteEndElement(); // end roles tag

                xw.WriteStartElement("entities");

                foreach (SecurityEntity entity in GetAllSecurityEntities())
                {
                    entity.WriteXml(xw);
                }

                xw.WriteEndElement(); // end entities tag

                xw.WriteEndElement(); // end exportData tag

                xw.WriteEndDocument();

                // Closing the writer flushes the XML before the using block disposes the stream.
                xw.Close();
            }
        }

        public IEnumerable<SecurityEntity> GetAllSecurityEntities()
        {
            // returning empty, getting all groups and users will be too many and not worth exporting all.
            // Users and groups exported with folder's security anyways.
            return new List<SecurityEntity>();
        }

        public IEnumerable<Role> GetAllRoles()
        {
            return DocuShareRoles.AllRoles;
        }

        /// <summary>
        /// Sets the pause flag under a lock on _psi, then calls PauseAll; the loops in this class
        /// poll that flag and call WaitOne.
        /// </summary>
        public void Pause()
        {
            lock (_psi) { _psi.SignalPause(); }
            PauseAll();
        }

        /// <summary>
        /// Clears the pause through _psi in the same way, then calls ResumeAll.
        /// </summary>
        public void Resume()
        {
            lock (_psi) { _psi.SignalResume(); }
            ResumeAll();
        }

        /// <summary>
        /// Raises pauseAndResumeEvent when it has subscribers; with none it does nothing.
        /// </summary>
        public void PauseAndResumeDelegate()
        {
            if (pauseAndResumeEvent != null)
            {
                pauseAndResumeEvent();
            }
        }

        public event PauseAndResumeDelegate pauseAndResumeEvent;


        /// <summary>
        /// Capability flags: no OR filtering, pause and resume supported, and no partial migration.
        /// </summary>
        public bool SupportOrFilteringCondition
        {
            get { return false; }
        }

        public bool SupportsPauseResume
        {
            get { return true; }
        }

        public bool SuportsPartialMigration
        {
            get { return false; }
        }

        public string[] FoldersToExport { get; set; }
        public string PreviousRePortLoacation { get; set ; }
        public bool IsPartialMigration { get; set; }


        #region IEcmXmlStoreExporter Members

        /// <summary>
        /// Explicit interface member that forwards the reset event to the base SetMRE.
        /// </summary>
        void IEcmXmlStoreExporter.SetMRE(System.Threading.ManualResetEvent mre)
        {
            base.SetMRE(mre);
        }

        #endregion
    }
}
