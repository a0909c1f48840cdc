/*
 * Covers the part of the exporter that pulls item content and container metadata from the server
 * and writes them to local files or Folder objects. The download methods share one pattern: create
 * a COM item from a handle with Server.CreateObject, bind it to the shared Gateway, set Name to
 * the target path, call DSDownload, and treat a nonzero result as an error for both the log and
 * _executionReport. URL items become generated redirect pages, and wiki pages may become page
 * files instead of being downloaded. The calendar, collection, discussion and weblog builders take
 * a valid name, create a Folder from the handle and type's property set, fill in the standard
 * properties, and then either load custom properties or mark the folder lite. UpdateMsgFile uses
 * attachment PhysicalPath values, such as those DownloadAttachments records, and deletes those
 * files afterwards.
 */
#region

using System;
using System.Data.OleDb;
using System.IO;
using System.Runtime.InteropServices;
using System.Web;
using System.Windows.Forms;
using DSGATEWAYLib;
using HtmlAgilityPack;
using Microsoft.Win32;
using Redemption;
using Talnelio.Common.Branding;
using Talnelio.Common.DbHandler;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.Interfaces;
using Talnelio.Common.ExecutionReport;
using Attachment = Talnelio.Common.EcmExporter.Attachment;
using Type = System.Type;

#endregion

namespace Talnelio.Common.EcmDocuShareExporter
{
    public partial class EcmDocuShareExporter : PauseAndResume, IEcmXmlStoreExporter, IFolderByIdResolver, ISecurityExporter
    {
        /// <summary>
        /// Writes item metadata and attachments into an existing .msg file through the Redemption
        /// session. It does nothing when _rdoSession is null. Failures go to the execution report
        /// and the log and are not thrown to the caller.
        /// </summary>
        private void UpdateMsgFile(Item item, string msgFileName)
        {
            if (_rdoSession != null)
            {
                RDOMail msg = null;
                try
                {
                    // The false argument opens the existing message file rather than creating a
                    // new one, so msgFileName must already exist on disk.
                    msg = _rdoSession.GetMessageFromMsgFile(msgFileName, false);
                    // Each property is checked with Contains before it is read, so a property that
                    // is absent leaves the message field as it was.
                    if (item.PropertySet.Contains(DocuShareProperties.ToProperty))
                        msg.To = item.GetPropertyValue(DocuShareProperties.ToProperty).ToString();
                    // The cast assumes the posted date property holds a DateTime; any other value
                    // type throws and lands in the catch below.
                    if (item.PropertySet.Contains(DocuShareProperties.PostedDateProperty))
                        msg.SentOn = (DateTime)(item.GetPropertyValue(DocuShareProperties.PostedDateProperty));
                    // Each attachment is added from its PhysicalPath with Title as the display
                    // name, so every PhysicalPath must point to a file that can be read at this
                    // point.
                    foreach (Attachment msgAttachment in item.Attachments)
                        msg.Attachments.Add(msgAttachment.PhysicalPath, null, null, msgAttachment.Title);
                    // Save writes the changed To, SentOn and attachments back to the same .msg
                    // file.
                    msg.Save();
                    _executionReport.AddEntry(ExecutionReportEntryType.Success, "Succeeded to update the Msg file '{0}' (Id: {1})'.", item.Name, item.Href);
                    Log.WriteLine(LogLevel.Info, this, "Succeeded to update the Msg file '{0}' (Id: {1})'.", item.Name, item.Href);
                }
                catch (Exception ex)
                {
                    _executionReport.AddEntry(ExecutionReportEntryType.Error, "Failed to update the Msg file '{0}' (Id: {1}). See log for details.", item.Name, item.Href);
                    Log.WriteLine(LogLevel.Error, this, "Failed to update the Msg file '{0}' (Id: {1}).", item.Name, item.Href, ex);
                }
                finally
                {
                    // The finally block releases the COM message even when the update failed. It
                    // then deletes the attachment files whether or not the update succeeded, so a
                    // retry has to download them again.
                    DisposeAndReleaseCom(msg);
                    foreach (Attachment msgAttachment in item.Attachments)
                    {
                        // Errors are ignored for each file on its own, so one missing or locked
                        // attachment file does not stop the rest from being deleted.
                        try { File.Delete(msgAttachment.PhysicalPath); }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Downloads attachments for the given item
        /// </summary>
        /// <param name="item">The item</param>
        /// <param name="destinationBasePath">The base path</param>
        /// <param name="destinationFolder">The destination folder</param>
        /// <param name="useRealNames">If to Use real names</param>
        /// <returns>A bool value indicating downloading status</returns>
        public bool DownloadAttachments(Item item, string destinationBasePath, string destinationFolder, bool useRealNames)
        {
            // Downloads each attachment to a file with a GUID name under
            // destinationBasePath\destinationFolder and records the relative path in PhysicalPath.
            // A nonzero download code returns false at once and skips the attachments that follow.
            // An exception on one attachment is logged, and the loop moves on to the next. The
            // outer catch returns false when an error occurs outside any single attachment.
            try
            {
                // The full path is used only as the download target. PhysicalPath gets the path
                // relative to destinationBasePath.
                string fullPath = Path.Combine(destinationBasePath, destinationFolder);
                foreach (Attachment attachment in item.Attachments)
                {
                    DSITEMENUMLib.IItemObj pAttachItem = null;
                    try
                    {
                        // Zero means no download option flags are passed to DSDownload.
                        const DSITEMENUMLib.DSDownloadIOFlagsEnum downloadFlags = 0;
                        // A new GUID gives each download a unique file name, so two attachments
                        // with the same title cannot overwrite each other.
                        string attachName = Guid.NewGuid().ToString();
                        string destPath = Path.Combine(fullPath, attachName);
                        // The attachment Id is the handle used to create the COM item.
                        // AttachGateway binds it to the current server session before any
                        // download.
                        pAttachItem = (DSITEMENUMLib.IItemObj)Server.CreateObject(attachment.Id);
                        pAttachItem.AttachGateway(Gateway, true);
                        // The Name property is set to the local target path before DSDownload,
                        // which writes the attachment there.
                        pAttachItem.Name = destPath;
                        long result = pAttachItem.DSDownload((int)downloadFlags);
                        // On a nonzero code, this attachment's PhysicalPath is left as it was and
                        // no later attachment is tried. The finally block still releases the COM
                        // object before the return.
                        if (result != 0)
                        {
                            Log.WriteLine(LogLevel.Error, "DocuShare Exporter",
                                          "Failed to download attachment {0}. Error code: {1}", item.Name, result.ToString());
                            _executionReport.AddEntry(ExecutionReportEntryType.Error,
                                                      "Failed to download attachment {0}. Error code: {1}", item.Name,
                                                      result.ToString());
                            return false;
                        }
                        // For example, destinationFolder "Docs\A" and GUID g give the PhysicalPath
                        // "Docs\A\g", not the full path used for the download.
                        attachment.PhysicalPath = Path.Combine(destinationFolder, attachName);
                    }
                    catch (Exception ex)
                    {
                        // The item handle in this message is read from the item's property set.
                        // The report entry leaves the handle out and points to the log.
                        Log.WriteLine(LogLevel.Error, "DocuShare Exporter",
                                      "Failed to download attachment '{0}' for item '{1}' (Id: {2})", attachment.Title,
                                      item.Name, item.GetPropertyValue(DocuShareProperties.HandleProperty).ToString(),
                                      ex);
                        _executionReport.AddEntry(ExecutionReportEntryType.Error,
                                                  "Failed to download attachment '{0}' for item '{1}'. See log for details.",
                                                  attachment.Title, item.Name);
                    }
                    finally
                    {
                        // The COM item is released on every pass, including the early return, so
                        // no server object outlives its loop iteration.
                        NAR(pAttachItem);
                        pAttachItem = null;
                    }
                }
            }
            catch (Exception ex)
            {
                // This catch covers failures outside the per-attachment try, such as building the
                // path or enumerating item.Attachments.
                Log.WriteLine(LogLevel.Error, "DocuShare Exporter",
                              "Failed to download attachments for item '{0}' (Id: {1})", item.Name,
                              item.GetPropertyValue(DocuShareProperties.HandleProperty).ToString(), ex);
                _executionReport.AddEntry(ExecutionReportEntryType.Error,
                                          "Failed to download attachments for item '{0}'. See log for details.",
                                          item.Name);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Downloads a document
        /// </summary>
        /// <param name="uniqueId">The item to download</param>
        /// <param name="destinationPath">The base path</param>
        /// <param name="filename">The destination file name</param>
        /// <returns>A bool value indicating downloading status</returns>
        public bool DownloadItem(string uniqueId, string destinationPath,
                                 string filename)
        {
            // Exports one item by its handle in one of three ways. A URL item becomes a generated
            // link page, a wiki page becomes a page file when ExportWikiPageAsAspx is set, and any
            // other item is downloaded with DSDownload. The method returns false on a nonzero
            // download code or an exception. Both of those go to the log, and only the download
            // code also adds a report entry.
            DSITEMENUMLib.IItemObj pItem = null;
            const DSITEMENUMLib.DSDownloadIOFlagsEnum downloadFlags = 0;
            try
            {
                // The COM item is created from the handle and bound to the gateway before its type
                // is checked, because BaseType and Type are read from it.
                pItem = (DSITEMENUMLib.IItemObj)Server.CreateObject(uniqueId);
                pItem.AttachGateway(Gateway, true);
                // The comparison is ordinal, so it matches only the exact, case-sensitive base
                // type "URL".
                if (string.CompareOrdinal(pItem.BaseType, "URL") == 0)
                {
                    // DSLoadProps loads the item properties so that URL and the custom "url"
                    // property can be read.
                    pItem.DSLoadProps();
                    var fullURL = "";
                    // The custom "url" property is a fallback, used only when the URL property is
                    // null or empty.
                    if (string.IsNullOrEmpty(pItem.URL))
                    {
                        fullURL = pItem.get_CustomProp("url", 1).ToString();
                    }
                    else
                    {
                        fullURL = pItem.URL;
                    }
                    // File.Create replaces any existing file with the same name in
                    // destinationPath.
                    using (FileStream fileStream = File.Create(Path.Combine(destinationPath, filename)))
                    {
                        using (StreamWriter writer = new StreamWriter(fileStream))
                        {

                            // The page header declares the assembly, tag prefix and namespaces
                            // that the redirector control in the body needs.
                            writer.WriteLine("<%@ Assembly Name='Microsoft.SharePoint, Version=12.0.0.0, " +
                                         "Culture=neutral, PublicKeyToken=71e9bce111e9429c' %>");
                            writer.WriteLine("<%@ Register TagPrefix='SharePoint' " +
                                         "Namespace='Microsoft.SharePoint.WebControls' " +
                                         "Assembly='Microsoft.SharePoint' %>");
                            writer.WriteLine("<%@ Import Namespace='System.IO' %>");
                            writer.WriteLine("<%@ Import Namespace='Microsoft.SharePoint' %>");
                            writer.WriteLine("<%@ Import Namespace='Microsoft.SharePoint.Utilities' %>");
                            writer.WriteLine("<%@ Import Namespace='Microsoft.SharePoint.WebControls' %>");
                            writer.WriteLine("<html xmlns:mso=\"urn:schemas-microsoft-com:office:office\" " +
                                         "xmlns:msdt=\"uuid:C2F41010-65B3-11d1-A29F-00AA00C14882\">");
                            // The progid meta tag and the custom document properties block mark
                            // the page as a link item. The mso:URL value carries the target
                            // address.
                            writer.WriteLine("<Head> <META Name='progid' Content='SharePoint.Link'>");
                            writer.WriteLine("<!--[if gte mso 9]><xml><mso:CustomDocumentProperties>");
                            writer.WriteLine("<mso:ContentType msdt:dt=\"string\">Link to a Document</mso:ContentType>");
                            // HtmlEncode escapes the URL for the markup. For example, "a?b=1&c=2"
                            // is written as "a?b=1&amp;c=2".
                            writer.WriteLine("<mso:URL msdt:dt=\"string\">{0}</mso:URL>", HttpUtility.HtmlEncode(fullURL));
                            writer.WriteLine("</mso:CustomDocumentProperties></xml><![endif]-->");
                            writer.WriteLine("</head><body>");
                            writer.WriteLine("<form id='Form1' runat='server'>");
                            // The redirector control inside the server form sends the visitor to
                            // the URL stored in the properties block above.
                            writer.WriteLine("<SharePoint:UrlRedirector id='Redirector1' runat='server' />");
                            writer.WriteLine("</form>");
                            writer.WriteLine("</body>");
                            writer.WriteLine("</html>");
                            writer.Flush();
                            writer.Close();
                        }
                        fileStream.Close();
                    }
                }
                else if (pItem.Type == "WikiPage" && _customOptions.ExportWikiPageAsAspx)
                {
                    // The page layout depends on ExportedWikiPageLibraryList. The Library value
                    // calls CreatePageForWikiPageLibrary with the full path. Any other value calls
                    // CreatePageForPageLibrary, which also receives the bare file name.
                    try
                    {
                        string fullPath = Path.Combine(destinationPath, filename);
                        if (_customOptions.ExportedWikiPageLibraryList == LibraryType.WikiPageLibrary) CreatePageForWikiPageLibrary(fullPath);
                        else CreatePageForPageLibrary(fullPath, filename);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLine(LogLevel.Error, "DocuShare Exporter",
                                      "Failed to create .aspx file at location {0}", Path.Combine(destinationPath, filename), ex);
                        return false;
                    }
                }
                else
                {
                    // Any other item, including a wiki page when ExportWikiPageAsAspx is off, is
                    // downloaded directly to destinationPath\filename.
                    pItem.Name = Path.Combine(destinationPath, filename);
                    long result = pItem.DSDownload((int)downloadFlags);
                    // A nonzero code is logged with a new Exception so the log entry carries one,
                    // and it is also reported before the method returns false.
                    if (result != 0)
                    {
                        Log.WriteLine(LogLevel.Error, "DocuShare Exporter",
                                      "Failed downloading item {0}. Error code: {1}", filename, result.ToString(),
                                      new Exception("Failed to download an item."));
                        _executionReport.AddEntry(ExecutionReportEntryType.Error,
                                                  "Failed downloading item {0}. Error code: {1}",
                                                  filename, result.ToString());
                        return false;
                    }

                }

            }
            catch (Exception ex)
            {
                // An exception is logged with the handle and the method returns false. No
                // execution report entry is added on this path.
                Log.WriteLine(LogLevel.Error, "DocuShare Exporter",
                              "Failed downloading item '{0}' Handle: {1}", filename, uniqueId, ex);
                return false;
            }
            finally
            {
                // The COM item is released on every path, including the early false return.
                NAR(pItem);
                pItem = null;
            }
            return true;
        }

        /// <summary>
        /// Downloads an attachment
        /// </summary>
        /// <param name="itemId">The item id</param>
        /// <param name="attachmentId">The attachment id to download</param>
        /// <param name="destinationPath">The base path</param>
        /// <param name="filename">The destination file name</param>
        /// <returns>A bool value indicating downloading status</returns>
        public bool DownloadAttachment(string itemId, string attachmentId, string destinationPath, string filename)
        {
            // Downloads one attachment by its handle to destinationPath\filename. itemId appears
            // only in the log message. A nonzero download code and an exception both go to the log
            // and the execution report.
            const DSITEMENUMLib.DSDownloadIOFlagsEnum downloadFlags = 0;
            var destinationFile = Path.Combine(destinationPath, filename);
            DSITEMENUMLib.IItemObj pAttachItem = null;
            try
            {
                pAttachItem = (DSITEMENUMLib.IItemObj)Server.CreateObject(attachmentId);
                pAttachItem.AttachGateway(Gateway, true);
                // As in the other downloads, Name is set to the target file before DSDownload so
                // the content is written there.
                pAttachItem.Name = destinationFile;
                long result = pAttachItem.DSDownload((int)downloadFlags);
                if (result != 0)
                {
                    Log.WriteLine(LogLevel.Error, "DocuShare Exporter",
                                  "Failed to download attachment {0}. Error code: {1}", filename, result.ToString());
                    _executionReport.AddEntry(ExecutionReportEntryType.Error,
                                              "Failed to download attachment {0}. Error code: {1}",
                                              filename, result.ToString());
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, "DocuShare Exporter",
                              "Failed to download attachment '{0}' for item '{1}' (Id: {2})", attachmentId, filename,
                              itemId, ex);
                _executionReport.AddEntry(ExecutionReportEntryType.Error,
                                          "Failed to download attachment '{0}' for item '{1}'. See log for details.",
                                          attachmentId, filename);
                return false;
            }
            finally
            {
                // The finally block releases the attachment's COM object whether the download
                // succeeded, failed or threw.
                NAR(pAttachItem);
                pAttachItem = null;
            }
            return true;
        }

        /// <summary>
        /// Gets the exporter's execution report
        /// </summary>
        public IExecutionReport ExecutionReport
        {
            get
            {
                return _executionReport;
            }
        }

        /// <summary>
        /// Stops the execution, and returns execution report
        /// </summary>
        /// <returns></returns>
        public IExecutionReport Stop()
        {
            // Signals stop through _psi, records a warning, and returns the same report instance
            // that ExecutionReport exposes.
            _psi.SignalStop();
            _executionReport.AddEntry(ExecutionReportEntryType.Warning, "Execution stopped by user");
            return _executionReport;
        }

        /// <summary>
        /// Builds a Folder for a calendar container and fills it with the item's standard
        /// properties. Two properties whose read can throw fall back to "false". With getLite the
        /// folder is only marked lite. Otherwise custom properties are loaded for the item's typeId
        /// when it is a custom type, or for "Calendar" when it is not.
        /// </summary>
        private Folder CreateCalendar(DSITEMENUMLib.IItemObj objChildItem, Folder parent, bool getLite)
        {
            Log.WriteLine(LogLevel.Warning, "DocuShare Exporter",
                          "Creating calendar item Handle: {0}", objChildItem.Handle);

            // The OR adds these bits to the item's existing ExcludedProps mask without clearing
            // any that are already set. It happens before any property is read below.
            objChildItem.ExcludedProps = objChildItem.ExcludedProps 
                | 0x20000002 
                | 0x20000010;

            // The title is cleaned of HTML and passed to GetValidName with the parent. If that
            // yields null or empty, for example for a title made only of tags, GetValidFilename
            // derives the name from the item.
            var cleanTitle = GetValidName(Utils.ClearHtmlTags(objChildItem.Title),
                    parent, true);
                if(string.IsNullOrEmpty(cleanTitle))
                    cleanTitle = GetValidFilename(objChildItem,parent);
            
            // The href comes from the handle, and the property set is chosen by the item's Type
            // and typeId. The properties added below fill that set.
            Folder f = new Folder(parent,
                cleanTitle,
                GetFolderHref(objChildItem.Handle),
                GetPropertySet(objChildItem.Type, objChildItem.typeId));

            // The Title property keeps the cleaned title itself, not the folder name that
            // GetValidName may have changed.
            AddPropertyValue(f, DocuShareProperties.TitleProperty,
                             Utils.ClearHtmlTags(objChildItem.Title));

            #region Version Specific Item URL property values

            // Before version 3, the item URL is passed through FixURLForDocushare2. From version 3
            // on it is stored unchanged.
            if (!IsVersion3OrAbove)
            {
                AddPropertyValue(f, DocuShareProperties.ItemUrlProperty,
                     DocuShareUtils.FixURLForDocushare2(objChildItem.URL));
            }
            else
            {
                AddPropertyValue(f, DocuShareProperties.ItemUrlProperty,
                     objChildItem.URL);
            }

            #endregion

            AddPropertyValue(f, DocuShareProperties.HandleProperty,
                objChildItem.Handle);
            AddPropertyValue(f, DocuShareProperties.DescriptionProperty,
                Utils.ClearHtmlTags(objChildItem.Description));
            AddPropertyValue(f, DocuShareProperties.KeywordsProperty,
                objChildItem.Keywords);
            // An owner number of zero adds no owner property. A nonzero number is stored with a
            // prefix, so 42 becomes "User-42".
            if (objChildItem.OwnerNum != 0)
            {
                AddPropertyValue(f, DocuShareProperties.OwnerProperty,
                                 "User-" + objChildItem.OwnerNum);
            }
            AddPropertyValue(f, DocuShareProperties.SummaryProperty,
                objChildItem.Summary);
            AddPropertyValue(f, DocuShareProperties.TimeCreatedProperty,
                objChildItem.TimeCreated);
            // The modification time comes from GetItemTimeModified rather than being read straight
            // from the item.
            AddPropertyValue(f, DocuShareProperties.TimeModifiedProperty,
                GetItemTimeModified(objChildItem));
            // Reading IsDeclareReady can throw. The error is logged and the string "false" is
            // stored so the property always has a value.
            try
            {
                AddPropertyValue(f, DocuShareProperties.IsDeclareReadyProperty,
                    objChildItem.IsDeclareReady);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, "DocuShare Exporter",
                              "Failed to read IsDeclareReady property. Setting IsDeclaredReady property to 'false'", ex);
                AddPropertyValue(f, DocuShareProperties.IsDeclareReadyProperty,
                    "false");
            }
            // IsRecord uses the same fallback: a failed read is logged and "false" is stored.
            try
            {
                AddPropertyValue(f, DocuShareProperties.IsRecordProperty,
                    objChildItem.IsRecord);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, "DocuShare Exporter",
                              "Failed to read IsRecordProperty property. Setting IsRecordProperty property to 'false'", ex);
                AddPropertyValue(f, DocuShareProperties.IsRecordProperty,
                    "false");
            }

            AddPropertyValue(f, DocuShareProperties.TypeNumProperty,
                objChildItem.TypeNum);

            AddPropertyValue(f, DocuShareProperties.BaseTypeNumProperty,
                objChildItem.BaseTypeNum);

            // The fixed root type number 5 is set together with the root type name "Calendar"
            // below.
            AddPropertyValue(f, DocuShareProperties.RootTypeNumProperty,
                5);

            //kind of hack
            AddPropertyValue(f, DocuShareProperties.TdxFolderPath, string.Empty);
            // Type names go through AddTypePropertyValue, while the numeric forms above use
            // AddPropertyValue.
            AddTypePropertyValue(f, DocuShareProperties.TypeProperty,
                objChildItem.Type);
            AddTypePropertyValue(f, DocuShareProperties.BaseTypeProperty,
                objChildItem.BaseType);
            AddTypePropertyValue(f, DocuShareProperties.RootTypeProperty,
                "Calendar");
            // The modifier and the lock holder follow the same rule as the owner: a zero number is
            // skipped, and a nonzero one becomes "User-n".
            if (objChildItem.ModifiedByNum != 0)
            {
                AddPropertyValue(f, DocuShareProperties.ModifiedByProperty,
                                 "User-" + objChildItem.ModifiedByNum);
            }

            if (objChildItem.LockedByNum != 0)
            {
                AddPropertyValue(f, DocuShareProperties.LockedByProperty,
                                 "User-" + objChildItem.LockedByNum);
            }

            // Lite folders skip custom properties completely. A full folder loads them for typeId
            // when IsCustomType is true, or for "Calendar" when it is not.
            if (!getLite)
            {
                AddCustomProperties(f, objChildItem,
                    objChildItem.IsCustomType
                    ? objChildItem.typeId :
                    "Calendar"
                    );
            }
            else
                f.IsLite = true;
            return f;
        }

        /// <summary>
        /// Builds a Folder for a collection. Unlike the calendar and discussion builders, it takes
        /// its name straight from GetValidFilename. It can add the names of three ancestors, stores
        /// an expiration date, and uses root type number 2 with "Collection". Custom properties
        /// follow the same lite and custom-type rules.
        /// </summary>
        private Folder CreateCollection(DSITEMENUMLib.IItemObj objChildItem, Folder parent, bool getLite)
        {
            try
            {
                Log.WriteLine(LogLevel.Warning, "DocuShare Exporter",
                          "Creating collection item Handle: '{0}' , Name '{1}' ", objChildItem.Handle,
                          objChildItem.Title);
                PropertySet properties = GetPropertySet(objChildItem.Type, objChildItem.typeId);
                // The three ancestor properties are added to the set only when the option is on
                // and the set does not already hold the parent name property. Without them, the
                // values set below would have no matching property.
                if (_customOptions.AddParentFolderNameProperty && !properties.Contains(DocuShareProperties.ParentFolderNameProperty))
                {
                    properties.AddProperty(DocuShareProperties.ParentFolderNameProperty);
                    properties.AddProperty(DocuShareProperties.GrandParent);
                    properties.AddProperty(DocuShareProperties.GreatParent);
                }
                // The name is computed before ExcludedProps is changed.
                var validName = GetValidFilename(objChildItem, parent);

                // These bits are ORed into the existing ExcludedProps mask, as in the calendar
                // builder but with different values, before the properties are read.
                objChildItem.ExcludedProps = objChildItem.ExcludedProps
                    | 0x40000002
                    | 0x40000004 
                    | 0x40000008 
                    | 0x40000010;

                Folder f = new Folder(parent,
                    validName,
                    GetFolderHref(objChildItem.Handle),
                    properties);
                
                AddPropertyValue(f, DocuShareProperties.TitleProperty,
                                 Utils.ClearHtmlTags(objChildItem.Title));
                if(_customOptions.AddParentFolderNameProperty)
                {
                    // The null-conditional chain stores null for ancestors that do not exist. For
                    // a parent directly under the root, GrandParent gets the root's name and
                    // GreatParent gets null.
                    AddPropertyValue(f, DocuShareProperties.ParentFolderNameProperty, parent.Name);
                    AddPropertyValue(f, DocuShareProperties.GrandParent, parent.Parent?.Name);
                    AddPropertyValue(f, DocuShareProperties.GreatParent, parent.Parent?.Parent?.Name);
                }
                #region Version Specific Item URL property values 

                if (!IsVersion3OrAbove)
                {
                    AddPropertyValue(f, DocuShareProperties.ItemUrlProperty,
                         DocuShareUtils.FixURLForDocushare2(objChildItem.URL));
                }
                else
                {
                    AddPropertyValue(f, DocuShareProperties.ItemUrlProperty,
                         objChildItem.URL);
                }

                #endregion

                AddPropertyValue(f, DocuShareProperties.HandleProperty,
                    objChildItem.Handle);
                AddPropertyValue(f, DocuShareProperties.DescriptionProperty,
                    Utils.ClearHtmlTags(objChildItem.Description));
                AddPropertyValue(f, DocuShareProperties.KeywordsProperty,
                    objChildItem.Keywords);
                if (objChildItem.OwnerNum != 0)
                {
                    AddPropertyValue(f, DocuShareProperties.OwnerProperty,
                                     "User-" + objChildItem.OwnerNum);
                }
                AddPropertyValue(f, DocuShareProperties.SummaryProperty,
                    objChildItem.Summary);
                AddPropertyValue(f, DocuShareProperties.TimeCreatedProperty,
                    objChildItem.TimeCreated);
                AddPropertyValue(f, DocuShareProperties.TimeModifiedProperty,
                    GetItemTimeModified(objChildItem));
                // Collections also carry an expiration date, read through GetItemExpirationDate.
                AddPropertyValue(f, DocuShareProperties.ExpirationDateProperty,
                    GetItemExpirationDate(objChildItem));
                try
                {
                    AddPropertyValue(f, DocuShareProperties.IsDeclareReadyProperty,
                        objChildItem.IsDeclareReady);
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.Error, "DocuShare Exporter",
                                  "Failed to read IsDeclareReady property. Setting IsDeclaredReady property to 'false'", ex);
                    AddPropertyValue(f, DocuShareProperties.IsDeclareReadyProperty,
                        "false");
                }
                try
                {
                    AddPropertyValue(f, DocuShareProperties.IsRecordProperty,
                        objChildItem.IsRecord);
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.Error, "DocuShare Exporter",
                                  "Failed to read IsRecordProperty property. Setting IsRecordProperty property to 'false'", ex);
                    AddPropertyValue(f, DocuShareProperties.IsRecordProperty,
                        "false");
                }

                AddPropertyValue(f, DocuShareProperties.TypeNumProperty,
                    objChildItem.TypeNum);

                AddPropertyValue(f, DocuShareProperties.BaseTypeNumProperty,
                    objChildItem.BaseTypeNum);

                // The fixed root type number 2 is set together with the root type name
                // "Collection" below.
                AddPropertyValue(f, DocuShareProperties.RootTypeNumProperty,
                    2);

                AddTypePropertyValue(f, DocuShareProperties.TypeProperty,
                    objChildItem.Type);
                AddTypePropertyValue(f, DocuShareProperties.BaseTypeProperty,
                    objChildItem.BaseType);
                AddTypePropertyValue(f, DocuShareProperties.RootTypeProperty,
                    "Collection");
                // When there is a modifier number it is stored as ModifiedBy. If there is none but
                // the owner number is nonzero, the owner value is written again.
                if (objChildItem.ModifiedByNum != 0)
                {
                    AddPropertyValue(f, DocuShareProperties.ModifiedByProperty,
                                     "User-" + objChildItem.ModifiedByNum);
                }
                else if (objChildItem.OwnerNum != 0)
                {
                    AddPropertyValue(f, DocuShareProperties.OwnerProperty,
                                     "User-" + objChildItem.OwnerNum);
                }

                if (objChildItem.LockedByNum != 0)
                {
                    AddPropertyValue(f, DocuShareProperties.LockedByProperty,
                                     "User-" + objChildItem.LockedByNum);
                }
                // A full folder loads custom properties for typeId when the item is a custom type,
                // or for "Collection" when it is not. A lite folder is only flagged.
                if (!getLite)
                {
                    AddCustomProperties(f, objChildItem,
                        objChildItem.IsCustomType
                        ? objChildItem.typeId :
                        "Collection");
                }
                else
                    f.IsLite = true;
                return f;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds a Folder for a discussion with the same naming fallback and standard properties
        /// as the calendar builder, but without changing ExcludedProps. It uses root type number 6
        /// with root type name "BulletinBoard", and "Discussion" as the custom property type when
        /// the item is not a custom type.
        /// </summary>
        private Folder CreateDiscussion(DSITEMENUMLib.IItemObj objChildItem, Folder parent, bool getLite)
        {
            Log.WriteLine(LogLevel.Warning, "DocuShare Exporter",
                          "Creating discussion item Handle: {0}", objChildItem.Handle);

            // If the cleaned and validated title is empty, the name falls back to
            // GetValidFilename, as in the calendar builder.
            var cleanTitle = GetValidName(Utils.ClearHtmlTags(objChildItem.Title),
                    parent, true);
            if (string.IsNullOrEmpty(cleanTitle))
                cleanTitle = GetValidFilename(objChildItem, parent);
            
            Folder f = new Folder(parent,
                cleanTitle,
                GetFolderHref(objChildItem.Handle),
                GetPropertySet(objChildItem.Type, objChildItem.typeId));
            AddPropertyValue(f, DocuShareProperties.TitleProperty,
                             Utils.ClearHtmlTags(objChildItem.Title));

            #region Version Specific Item URL property values

            if (!IsVersion3OrAbove)
            {
                AddPropertyValue(f, DocuShareProperties.ItemUrlProperty,
                     DocuShareUtils.FixURLForDocushare2(objChildItem.URL));
            }
            else
            {
                AddPropertyValue(f, DocuShareProperties.ItemUrlProperty,
                     objChildItem.URL);
            }

            #endregion

            AddPropertyValue(f, DocuShareProperties.HandleProperty,
                objChildItem.Handle);
            AddPropertyValue(f, DocuShareProperties.DescriptionProperty,
                Utils.ClearHtmlTags(objChildItem.Description));
            AddPropertyValue(f, DocuShareProperties.KeywordsProperty,
                objChildItem.Keywords);
            if (objChildItem.OwnerNum != 0)
            {
                AddPropertyValue(f, DocuShareProperties.OwnerProperty,
                                 "User-" + objChildItem.OwnerNum);
            }
            AddPropertyValue(f, DocuShareProperties.SummaryProperty,
                objChildItem.Summary);
            AddPropertyValue(f, DocuShareProperties.TimeCreatedProperty,
                objChildItem.TimeCreated);
            AddPropertyValue(f, DocuShareProperties.TimeModifiedProperty,
                GetItemTimeModified(objChildItem));
            // IsDeclareReady and IsRecord are each read in their own try, so a failure on one
            // still lets the other be read. A failed read stores "false".
            try
            {
                AddPropertyValue(f, DocuShareProperties.IsDeclareReadyProperty,
                    objChildItem.IsDeclareReady);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, "DocuShare Exporter",
                              "Failed to read IsDeclareReady property. Setting IsDeclaredReady property to 'false'", ex);
                AddPropertyValue(f, DocuShareProperties.IsDeclareReadyProperty,
                    "false");
            }
            //kind of hack
            AddPropertyValue(f, DocuShareProperties.TdxFolderPath, string.Empty);
            try
            {
                AddPropertyValue(f, DocuShareProperties.IsRecordProperty,
                    objChildItem.IsRecord);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, "DocuShare Exporter",
                              "Failed to read IsRecordProperty property. Setting IsRecordProperty property to 'false'", ex);
                AddPropertyValue(f, DocuShareProperties.IsRecordProperty,
                    "false");
            }

            AddPropertyValue(f, DocuShareProperties.TypeNumProperty,
                objChildItem.TypeNum);

            AddPropertyValue(f, DocuShareProperties.BaseTypeNumProperty,
                objChildItem.BaseTypeNum);

            // The fixed root type number 6 is set together with the root type name "BulletinBoard"
            // below.
            AddPropertyValue(f, DocuShareProperties.RootTypeNumProperty,
                6);

            AddTypePropertyValue(f, DocuShareProperties.TypeProperty,
                objChildItem.Type);
            AddTypePropertyValue(f, DocuShareProperties.BaseTypeProperty,
                objChildItem.BaseType);
            AddTypePropertyValue(f, DocuShareProperties.RootTypeProperty,
                "BulletinBoard");
            if (objChildItem.ModifiedByNum != 0)
            {
                AddPropertyValue(f, DocuShareProperties.ModifiedByProperty,
                                 "User-" + objChildItem.ModifiedByNum);
            }

            if (objChildItem.LockedByNum != 0)
            {
                AddPropertyValue(f, DocuShareProperties.LockedByProperty,
                                 "User-" + objChildItem.LockedByNum);
            }
            // Custom properties for a full folder use typeId for custom types, or "Discussion"
            // otherwise.
            if (!getLite)
            {
                AddCustomProperties(f, objChildItem,
                    objChildItem.IsCustomType
                    ? objChildItem.typeId :
                    "Discussion"
                    );
            }
            else
                f.IsLite = true;
            return f;
        }

        /// <summary>
        /// Returns true when a direct child folder of parent has exactly the given name. The
        /// comparison is ordinal and case-sensitive, and grandchildren are not searched. A parent
        /// with no child folders returns false.
        /// </summary>
        private bool ifitemexist(Folder parent, string itemName)
        {
            if (parent.ChildFolders.Count > 0)
            {
                foreach (var childFolder in parent.ChildFolders)
                {
                    if (childFolder.Name == itemName)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds a Folder for a weblog, or for its comments when isCommentFolder is set. It stores
        /// the item URL unchanged whatever the server version, and uses root type number 22 with
        /// root type name "Weblog". A full folder always loads custom properties under "Weblog",
        /// even for custom types.
        /// </summary>
        private Folder CreateWeblog(DSITEMENUMLib.IItemObj objChildItem, Folder parent, bool getLite, bool isCommentFolder)
        {
            Log.WriteLine(LogLevel.Warning, "DocuShare Exporter",
                          "Creating weblog item Handle: {0}", objChildItem.Handle);

            string cleanTitle;
            // A comments folder appends " Comments" to both the name and the Title property, so
            // "Team Blog" becomes "Team Blog Comments". GetValidName therefore checks the suffixed
            // name in the parent.
            if (isCommentFolder)
            {
                cleanTitle = GetValidName(Utils.ClearHtmlTags(objChildItem.Title) + " Comments",
                   parent, true);
            }
            else
            {
                cleanTitle = GetValidName(Utils.ClearHtmlTags(objChildItem.Title),
                  parent, true);
            }
            // If the validated title is empty, the name falls back to GetValidFilename. That name
            // comes from the item and does not carry the " Comments" suffix.
            if (string.IsNullOrEmpty(cleanTitle))
                cleanTitle = GetValidFilename(objChildItem, parent);

            Folder f = new Folder(parent,
                cleanTitle,
                GetFolderHref(objChildItem.Handle),
                GetPropertySet(objChildItem.Type, objChildItem.typeId));
            if (isCommentFolder)
            {
                AddPropertyValue(f, DocuShareProperties.TitleProperty,
                    Utils.ClearHtmlTags(objChildItem.Title) + " Comments");
            }
            else
            {
                AddPropertyValue(f, DocuShareProperties.TitleProperty,
                    Utils.ClearHtmlTags(objChildItem.Title));
            }
            // Unlike the other builders, the URL is not passed through FixURLForDocushare2 for
            // servers before version 3.
            AddPropertyValue(f, DocuShareProperties.ItemUrlProperty,
                objChildItem.URL); 
            AddPropertyValue(f, DocuShareProperties.HandleProperty,
                objChildItem.Handle);
            AddPropertyValue(f, DocuShareProperties.DescriptionProperty,
                Utils.ClearHtmlTags(objChildItem.Description));
            AddPropertyValue(f, DocuShareProperties.KeywordsProperty,
                objChildItem.Keywords);
            if (objChildItem.OwnerNum != 0)
            {
                AddPropertyValue(f, DocuShareProperties.OwnerProperty,
                                 "User-" + objChildItem.OwnerNum);
            }
            AddPropertyValue(f, DocuShareProperties.SummaryProperty,
                objChildItem.Summary);
            AddPropertyValue(f, DocuShareProperties.TimeCreatedProperty,
                objChildItem.TimeCreated);
            AddPropertyValue(f, DocuShareProperties.TimeModifiedProperty,
                GetItemTimeModified(objChildItem));
            //kind of hack
            AddPropertyValue(f, DocuShareProperties.TdxFolderPath, string.Empty);
            try
            {
                AddPropertyValue(f, DocuShareProperties.IsDeclareReadyProperty,
                    objChildItem.IsDeclareReady);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, "DocuShare Exporter",
                              "Failed to read IsDeclareReady property. Setting IsDeclaredReady property to 'false'", ex);
                AddPropertyValue(f, DocuShareProperties.IsDeclareReadyProperty,
                    "false");
            }
            try
            {
                AddPropertyValue(f, DocuShareProperties.IsRecordProperty,
                    objChildItem.IsRecord);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, "DocuShare Exporter",
                              "Failed to read IsRecordProperty property. Setting IsRecordProperty property to 'false'", ex);
                AddPropertyValue(f, DocuShareProperties.IsRecordProperty,
                    "false");
            }

            AddPropertyValue(f, DocuShareProperties.TypeNumProperty,
                objChildItem.TypeNum);

            AddPropertyValue(f, DocuShareProperties.BaseTypeNumProperty,
                objChildItem.BaseTypeNum);

            // The fixed root type number 22 is set together with the root type name "Weblog"
            // below.
            AddPropertyValue(f, DocuShareProperties.RootTypeNumProperty,
                22);

            AddTypePropertyValue(f, DocuShareProperties.TypeProperty,
                objChildItem.Type);
            AddTypePropertyValue(f, DocuShareProperties.BaseTypeProperty,
                objChildItem.BaseType);
            AddTypePropertyValue(f, DocuShareProperties.RootTypeProperty,
                "Weblog");
            if (objChildItem.ModifiedByNum != 0)
            {
                AddPropertyValue(f, DocuShareProperties.ModifiedByProperty,
                                 "User-" + objChildItem.ModifiedByNum);
            }

            if (objChildItem.LockedByNum != 0)
            {
                AddPropertyValue(f, DocuShareProperties.LockedByProperty,
                                 "User-" + objChildItem.LockedByNum);
            }
            // Custom properties always use the "Weblog" type name, with no typeId branch. A lite
            // folder is only flagged.
            if (!getLite)
            {
                AddCustomProperties(f, objChildItem,
                    "Weblog"
                    );
            }
            else
                f.IsLite = true;
            return f;
        }
    }
}
