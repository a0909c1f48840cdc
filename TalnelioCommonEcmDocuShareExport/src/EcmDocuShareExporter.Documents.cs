/*
 * Turns one DocuShare document into exportable Document items, each filled with metadata
 * properties. When version export is on, that is one item per stored version, capped by a
 * configured maximum; otherwise, or when no versions are found or loading them fails, it is a
 * single item for the current document. CreateDocuments drives the work: it gets routing history
 * from CreateRouting, names via GetPreferredVersionItemObj, and download links via GetVersionUrl.
 * CreateRouting scrapes the server's web pages through ExtractHtml, which sends authenticated GET
 * requests using the gateway's auth token as cookies. The methods share _customOptions, Gateway,
 * the lazily set _serviceLibrary and the _psi stop and pause signals, which are checked before
 * each version.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.XPath;
using DSGATEWAYLib;
using DSITEMENUMLib;
using DSServerMap;
using HtmlAgilityPack;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.Interfaces;
using Talnelio.Common.ExecutionReport;

namespace Talnelio.Common.EcmDocuShareExporter
{
    public partial class EcmDocuShareExporter : PauseAndResume, IEcmXmlStoreExporter, IFolderByIdResolver, ISecurityExporter
    {
        /// <summary>
        /// Create the routing for the document.
        /// </summary>
        /// <param name="docuItem">Document.</param>
        /// <returns>Routing information as html table.</returns>
        private string CreateRouting(IItemObj docuItem)
        {
            // The routing URL embeds the service library, so it is resolved from this document's
            // handle number the first time any document needs it and reused afterwards.
            if (_serviceLibrary == null)
            {
                SetServiceLibrary(docuItem.HandleNum);
            }

            // Only the {0} slot takes _serviceLibrary; the handle number is concatenated directly,
            // so handle 17 in library L gives DocuShareAddress + "L/Document-17/Routing".
            string urlAddress =
                string.Format(DocuShareAddress + "{0}/Document-" + docuItem.HandleNum.ToString() + "/Routing",
                    _serviceLibrary); // Appends items to location url.

            // Any exception in here, including from the regex or substring steps, is caught below,
            // logged and turned into an empty string.
            try
            {
                string html = ExtractHtml(urlAddress);

                // Matches each report link cell on the routing page; the lazy .*? keeps cells
                // apart, and because Multiline does not let . cross line breaks, each cell must
                // sit on one line to match.
                string regexPattern =
                    @"<td\ class='name'><a\ href=""javascript:openTaskWindow\('/docushare/','report_base\.jsp\?reportType=.*?;""\ class='taskWindowReport'>.*?</a></td>";
                var regexOptions = RegexOptions.Multiline;
                MatchCollection routingLinkCollection = Regex.Matches(html, regexPattern, regexOptions);
                var routingHtmlString = new StringBuilder();

                // collecting routing values
                foreach (Match rHrefMatch in routingLinkCollection)
                {
                    routingHtmlString.Append("<table border=\"1\">");
                    // The link argument is cut out by position: for
                    // ...openTaskWindow('/docushare/','report_base.jsp?r=1')... the first comma is
                    // followed by a quote, so startIndex + 2 is the first letter, and the length
                    // stops one short of the quote before the first ')', giving
                    // report_base.jsp?r=1.
                    int startIndex = rHrefMatch.Groups[0].Value.IndexOf(",");

                    int endIndex = rHrefMatch.Groups[0].Value.IndexOf(")");
                    string rHrefLink = rHrefMatch.Groups[0].Value.Substring(startIndex + 2, endIndex - startIndex - 3)
                        .Replace("&amp;", "&");

                    // The report link is relative, so it is resolved under the routing path and
                    // fetched; a failed fetch yields an empty string, which simply matches no
                    // tables.
                    string url = DocuShareAddress + "routing/" + rHrefLink;
                    string extractedHtml = ExtractHtml(url);

                    // each routing table
                    foreach (Match routingTableMatch in Regex.Matches(extractedHtml,
                        "Status.*?<table\\ class=\"colltable\">.*?<th class=\"name\">Recipient</th>.*?</table>",
                        RegexOptions.Singleline))
                    {
                        // each table field value
                        MatchCollection routingTableMatches = Regex.Matches(routingTableMatch.Groups[0].Value,
                            "<th class=\"name\">.*?</th>|<td class=\"name\">.*?</td>", RegexOptions.Singleline);

                        // Each routing table match runs from a "Status" label to the first closing
                        // table tag after a Recipient header, using Singleline so . spans line
                        // breaks; inside it, header and data cells of class name are collected in
                        // document order.
                        int index = 0;
                        int trTag = 0;
                        int tableStart = routingHtmlString.Length;
                        foreach (Match routingMatch in routingTableMatches)
                        {
                            // Cells are grouped three to a row, except the fourth cell (index 3),
                            // which gets a row of its own padded with two empty cells; so cells
                            // 0-2 form one row, cell 3 its own row, and cells 4-6 the next row.
                            if (index == 3)
                            {
                                routingHtmlString.Append("<tr>" +
                                                          routingMatch.Groups[0].Value.Replace("class=\"name\"",
                                                              string.Empty) +
                                                          "<td></td><td></td></tr>");
                            }
                            else
                            {
                                // trTag counts cells in the row being filled and ignores the
                                // index-3 cell, so the grouping after it starts fresh at cell 4.
                                if (trTag == 0)
                                {
                                    routingHtmlString.Append("<tr>");
                                    routingHtmlString.Append(
                                        routingMatch.Groups[0].Value.Replace("class=\"name\"", string.Empty));
                                    trTag++;
                                }
                                else
                                {
                                    trTag++;
                                    routingHtmlString.Append(
                                        routingMatch.Groups[0].Value.Replace("class=\"name\"", string.Empty));
                                }

                                // Closing after the third cell and resetting trTag starts the next
                                // row on the following match.
                                if (trTag == 3)
                                {
                                    routingHtmlString.Append("</tr>");
                                    trTag = 0;
                                }
                            }

                            index++;
                        }

                        // Both replacements act on everything built so far, turning the header
                        // cells into plain data cells after class="name" was removed and leaving
                        // "<th >".
                        routingHtmlString.Append("</table>").Replace("<th >", "<td>").Replace("</th>", "</td>");
                        // Indents this table's Date label with non-breaking spaces and adds a line
                        // break so consecutive tables do not run together.
                        routingHtmlString.Replace("Date", "&nbsp;&nbsp;&nbsp;Date", tableStart, routingHtmlString.Length - tableStart).Append("<br/>");
                    }
                }

                // An empty result falls through to return null, so callers see null when no
                // routing was found and an empty string when fetching failed; CreateDocuments
                // treats both the same.
                if (!string.IsNullOrEmpty(routingHtmlString.ToString()))
                {
                    return routingHtmlString.ToString();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, "DocuShare Exporter", "Failed to export routing information of document '{0}'", urlAddress, ex);
                return string.Empty;
            }

            return null;
        }

        ///<summary>
        ///  Extracts html content of the passed url.
        ///</summary>
        ///<param name="url"> url whose html needs to be extracted</param>
        ///<returns> html code of the passed url</returns>
        private string ExtractHtml(string url)
        {
            try
            {
                // Each call builds a fresh request and cookie container, so no session state
                // carries over between pages.
                var webReq = (HttpWebRequest)WebRequest.Create(url);
                webReq.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1; SV1; .NET CLR 1.1.4322)";
                webReq.Method = "GET";
                webReq.KeepAlive = true;
                webReq.Timeout = _docushareTimeOutValue; // Timeout in ms.
                // Basic credentials come from the export options, while the server session comes
                // from the cookies added below.
                webReq.Credentials = new NetworkCredential(_customOptions.UserName, _customOptions.Password);
                webReq.CookieContainer = new CookieContainer();
                // The gateway's auth token holds several cookies separated by ';'; each is
                // registered for the gateway's DocuShare address so the web pages see the same
                // logged-in session as the API.
                string[] cookies = ((IDSAccessData)Gateway.DSAccessData).AuthToken.Split(new[] { ';' },
                    StringSplitOptions.RemoveEmptyEntries);
                foreach (string cookie in cookies)
                    webReq.CookieContainer.SetCookies(new Uri(((IDSAccessData)Gateway.DSAccessData).DocuShareAddress), cookie);

                // GetResponse throws WebException for most error statuses, so those end in the
                // catch below and return an empty string rather than null.
                using (var resp = (HttpWebResponse)webReq.GetResponse())
                using (Stream streams = resp.GetResponseStream())
                {
                    // Only a successful response that is not exactly 200 OK reaches this branch
                    // and returns null.
                    if (resp.StatusCode != HttpStatusCode.OK)
                    {
                        return null;
                    }

                    using (var readStream = new StreamReader(streams))
                    {
                        string resultString = readStream.ReadToEnd();

                        // The page is parsed so that only the body's inner HTML is returned, which
                        // is what the routing regexes search; a page without a body is returned as
                        // raw text.
                        var html = new HtmlDocument();
                        html.LoadHtml(resultString);
                        var node = html.DocumentNode.SelectSingleNode("//body");
                        if (node != null)
                        {
                            return node.InnerHtml;
                        }

                        return resultString;
                    }
                }
            }
            catch (WebException ex)
            {
                // Only web errors are handled here; other exceptions propagate to the caller, and
                // CreateRouting catches them.
                Log.WriteLine(LogLevel.Error, "DocuShare Exporter", "ExtractHTML(): Failed to extract HTML of following url '{0}'", url, ex);
            }

            return string.Empty;
        }

        /// <summary>
        /// Creates the DocuShare documents.
        /// </summary>
        /// <param name="objChildItem">The Docushare IItemObj object.</param>
        /// <param name="parent">The parent folder.</param>
        /// <returns>List of items.</returns>
        private Item[] CreateDocuments(IItemObj objChildItem, Folder parent)
        {
            // Collects every Document built for this item: one per exported version, or a single
            // one from the fallback path below.
            var childrenItems = new List<Item>();

            // Set once versions are found, so the single-document path at the end does not export
            // the same document again.
            bool created = false;

            PropertySet documentPropertySet;

            // Uses the registered "Document" property set when present and falls back to the
            // built-in one otherwise.
            if (!DocuSharePropertySets.AllPropertySets.TryGetValue("Document",
                out documentPropertySet))
            {
                documentPropertySet = DocuSharePropertySets.DocumentPropertySet;
            }

            string presentationName = string.Empty;

            // Create routing info
            string routingInformation = null;
            // Routing is fetched once per document and the same HTML is attached to every version
            // item.
            if (_customOptions.ExportRoutingInformation)
            {
                routingInformation = CreateRouting(objChildItem);
            }

            // The routing property is added to the property set only when there is routing to
            // store and only once, since Contains guards against adding it twice.
            if (!string.IsNullOrEmpty(routingInformation)
                && !documentPropertySet.Contains(DocuShareProperties.RoutingInformation))
            {
                documentPropertySet.AddProperty(DocuShareProperties.RoutingInformation);
            }

            // The set chosen here by type name and type id is the one the Document items are built
            // with.
            PropertySet objPropertySet = GetPropertySet(objChildItem.Type, objChildItem.typeId);

            // Only the parent-folder property is checked, so the three ancestor properties are
            // always added together, and adding them once is enough for later documents of the
            // same set.
            if (_customOptions.AddParentFolderNameProperty && !objPropertySet.Contains(DocuShareProperties.ParentFolderNameProperty))
            {
                objPropertySet.AddProperty(DocuShareProperties.ParentFolderNameProperty);
                objPropertySet.AddProperty(DocuShareProperties.GrandParent);
                objPropertySet.AddProperty(DocuShareProperties.GreatParent);
            }

            if (objPropertySet == null)
            {
                Log.WriteLine(LogLevel.Warning, "DocuShare Exporter", "Failed to get property set for type : {0} or typeid : {1}", objChildItem.Type, objChildItem.typeId);
            }

            // A non-zero error code from loading children skips version export, and created stays
            // false, so the document is still exported once by the single-document path.
            if (_customOptions.ExportVersions)
            {
                long errorCode = objChildItem.DSLoadChildren();
                if (errorCode == 0)
                {
                    IEnumObj enumObject = objChildItem.EnumObjects(16); // This gets us old versions

                    // EnumObjects returns the preferred version as well.
                    if (objChildItem.HighestVersionUsed > 0 || enumObject.Length > 0)
                    {
                        created = true; // Old versions were found, no need to export it twice
                        try
                        {
                            // When both the first-version and last-version naming options are set,
                            // the last-version name wins because it is assigned later; with no
                            // naming option set, the name stays an empty string.
                            if (_customOptions.UseFirstVersionForName)
                            {
                                enumObject.Sort(32768, 0); // Let's get the original by sorting
                                enumObject.reset();
                                presentationName = GenerateDocumentFilename(enumObject.nextItem, parent);
                            }
                            else if (_customOptions.UsePreferredVersionForName)
                            {
                                presentationName = GenerateDocumentFilename(GetPreferredVersionItemObj(objChildItem), parent);
                            }

                            // The enumeration is re-sorted and reset so the loop below, and the
                            // last-version name, read the versions in this order.
                            enumObject.Sort(32768, 1); //Let's get back to normality
                            enumObject.reset();

                            if (_customOptions.UseLastVersionForName)
                            {
                                presentationName = GenerateDocumentFilename(enumObject.nextItem, parent);
                            }

                            // The reset is needed because reading the last-version name has
                            // already advanced past the first item.
                            enumObject.reset();

                            // loop through all versions of the document
                            int counter = 0;
                            // NextPos is 0 once the enumeration is exhausted; MaxNosOfVersions 0
                            // means no cap, so with a cap of 3 and 5 versions only the first 3 in
                            // this order are exported.
                            while (enumObject.NextPos != 0 && (_customOptions.MaxNosOfVersions == 0 || counter < _customOptions.MaxNosOfVersions))
                            {
                                // On stop, the versions built so far are returned at once; the
                                // finally blocks still run for the current enumeration.
                                if (_psi.StopSignaled)
                                {
                                    return childrenItems.ToArray();
                                }

                                // A pause blocks here through WaitOne from the pause-and-resume
                                // base before this version is read.
                                if (_psi.PausedSignaled)
                                {
                                    WaitOne();
                                }

                                IItemObj item = null;
                                try
                                {
                                    // The version is attached to the gateway before any of its
                                    // properties are read.
                                    item = enumObject.nextItem;
                                    item.AttachGateway(Gateway, true);
                                    Log.WriteLine(LogLevel.Warning, "DocuShare Exporter", "Creating document item version Handle: {0}", item.Handle);

                                    // create document version item
                                    var document = new Document(parent, presentationName, item.Handle, objPropertySet, String.Empty, item.VersionNum.ToString(), item.Comment, false, false, DocumentType.Document)
                                    {
                                        Size = item.Length
                                    };

                                    // Type, description, keyword and summary values come from the
                                    // parent document, so every version carries the same values,
                                    // while size, version number and comment come from the version
                                    // itself.
                                    AddPropertyValue(document, DocuShareProperties.TypeNumProperty, objChildItem.TypeNum);
                                    AddPropertyValue(document, DocuShareProperties.BaseTypeNumProperty, objChildItem.BaseTypeNum);
                                    AddPropertyValue(document, DocuShareProperties.RootTypeNumProperty, (int)DocushareApiTypes.File);
                                    AddTypePropertyValue(document, DocuShareProperties.TypeProperty, objChildItem.Type);
                                    AddTypePropertyValue(document, DocuShareProperties.BaseTypeProperty, objChildItem.BaseType);
                                    AddTypePropertyValue(document, DocuShareProperties.RootTypeProperty, "File");
                                    AddPropertyValue(document, DocuShareProperties.AuthorProperty, objChildItem.Author);
                                    AddPropertyValue(document, DocuShareProperties.DescriptionProperty, Utils.ClearHtmlTags(objChildItem.Description));
                                    AddPropertyValue(document, DocuShareProperties.KeywordsProperty, objChildItem.Keywords);

                                    // The extension includes the dot, so report.pdf looks up .pdf;
                                    // a name without a dot makes Substring throw, and the catch
                                    // falls back to the MIME type reported by the API.
                                    try
                                    {
                                        // try to get the mime type from the file extension. The API might return
                                        // a placeholder mime-type (i.e. application/unknown) in some cases.
                                        var mimeType = MIMEHelper.GetMimeTypeFromExtension(item.Name.Substring(item.Name.LastIndexOf('.')));
                                        AddPropertyValue(document, DocuShareProperties.ContentTypeProperty, mimeType);
                                    }
                                    catch (Exception mimetypeException)
                                    {
                                        Log.WriteLine(LogLevel.Error, "DocuShare Exporter",
                                            "Unable to generate MIME type from Object and asigning it from API result. Name: " + item.Name, mimetypeException);
                                        AddPropertyValue(document, DocuShareProperties.ContentTypeProperty, item.MimeType);
                                    }

                                    AddPropertyValue(document, DocuShareProperties.SummaryProperty, objChildItem.Summary);

                                    // Reading IsDeclareReady or IsRecord can throw, so each
                                    // failure is logged and the property is set to the string
                                    // "false".
                                    try
                                    {
                                        AddPropertyValue(document, DocuShareProperties.IsDeclareReadyProperty, objChildItem.IsDeclareReady);
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.WriteLine(LogLevel.Error, "DocuShare Exporter", "Failed to read IsDeclareReady property. Setting IsDeclaredReady property to 'false'", ex);
                                        AddPropertyValue(document, DocuShareProperties.IsDeclareReadyProperty, "false");
                                    }

                                    AddPropertyValue(document, DocuShareProperties.TdxFolderPath, string.Empty);

                                    try
                                    {
                                        AddPropertyValue(document, DocuShareProperties.IsRecordProperty, objChildItem.IsRecord);
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.WriteLine(LogLevel.Error, "DocuShare Exporter", "Failed to read IsRecordProperty property. Setting IsRecordProperty property to 'false'", ex);
                                        AddPropertyValue(document, DocuShareProperties.IsRecordProperty, "false");
                                    }

                                    // Skipped when routing was null or empty, so such documents
                                    // carry no routing property.
                                    if (!string.IsNullOrEmpty(routingInformation))
                                    {
                                        AddPropertyValue(document, DocuShareProperties.RoutingInformation, routingInformation);
                                    }

                                    // A version counts as preferred only when its XML holds
                                    // exactly one ispreferred element; with no XML it is stored as
                                    // not preferred.
                                    if (item.XMLDOM != null && item.XMLDOM.getElementsByTagName("ispreferred").Length == 1)// For some reason XMLDOM is not always set.
                                    {
                                        AddPropertyValue(document, DocuShareProperties.IsPreferredProperty, true);
                                    }
                                    else
                                    {
                                        AddPropertyValue(document, DocuShareProperties.IsPreferredProperty, false);
                                    }

                                    // The first version in the export order gets the
                                    // document-level times and users; later versions get their own
                                    // values.
                                    bool firstItem = counter == 0;
                                    if (firstItem)
                                    {
                                        AddPropertyValue(document, DocuShareProperties.TimeModifiedProperty, GetItemTimeModified(objChildItem));
                                        AddPropertyValue(document, DocuShareProperties.TimeCreatedProperty, objChildItem.TimeCreated);

                                        // ModifiedBy falls back to the owner: ModifiedByNum 0 with
                                        // OwnerNum 42 stores "User-42"; with both 0 no ModifiedBy
                                        // is written.
                                        if (objChildItem.ModifiedByNum != 0)
                                        {
                                            AddPropertyValue(document, DocuShareProperties.ModifiedByProperty, "User-" + objChildItem.ModifiedByNum);
                                        }
                                        else if (objChildItem.OwnerNum != 0)
                                        {
                                            AddPropertyValue(document, DocuShareProperties.ModifiedByProperty, "User-" + objChildItem.OwnerNum);
                                        }

                                        if (objChildItem.LockedByNum != 0)
                                        {
                                            AddPropertyValue(document, DocuShareProperties.LockedByProperty, "User-" + objChildItem.LockedByNum);
                                        }

                                        if (objChildItem.OwnerNum != 0)
                                        {
                                            AddPropertyValue(document, DocuShareProperties.OwnerProperty, "User-" + objChildItem.OwnerNum);
                                        }
                                    }
                                    else
                                    {
                                        // A later version has no separate modified time here, so
                                        // its creation time fills both properties.
                                        AddPropertyValue(document, DocuShareProperties.TimeModifiedProperty, item.TimeCreated);
                                        AddPropertyValue(document, DocuShareProperties.TimeCreatedProperty, item.TimeCreated);

                                        // Only when the version has no modifier but has an owner
                                        // is the owner used; otherwise the version's ModifiedByNum
                                        // is stored as is.
                                        if (item.ModifiedByNum == 0 && item.OwnerNum != 0)
                                        {
                                            AddPropertyValue(document, DocuShareProperties.ModifiedByProperty, "User-" + item.OwnerNum);
                                        }
                                        else
                                        {
                                            AddPropertyValue(document, DocuShareProperties.ModifiedByProperty, "User-" + item.ModifiedByNum);
                                        }

                                        // On version 3 or above the owner of each version is used;
                                        // older servers use the document's owner.
                                        if (IsVersion3OrAbove)
                                        {
                                            if (item.OwnerNum != 0)
                                            {
                                                AddPropertyValue(document, DocuShareProperties.OwnerProperty, "User-" + item.OwnerNum);
                                            }
                                        }
                                        else
                                        {
                                            if (objChildItem.OwnerNum != 0)
                                            {
                                                AddPropertyValue(document, DocuShareProperties.OwnerProperty, "User-" + objChildItem.OwnerNum);
                                            }
                                        }
                                    }

                                    // Every version carries the same display name chosen before
                                    // the loop.
                                    AddPropertyValue(document, DocuShareProperties.DisplayNameProperty, presentationName);

                                    string titleProperty = string.Empty;
                                    // On version 3 or above the title comes from the version and
                                    // AppearsIn from the parent's validated file name, falling
                                    // back to the document title; older servers use the document
                                    // title and set no AppearsIn.
                                    if (IsVersion3OrAbove)
                                    {
                                        titleProperty = FileUtil.GetValidFileSystemName(item.Title);
                                        AddPropertyValue(document, DocuShareProperties.TitleProperty,
                                            Utils.ClearHtmlTags(titleProperty));

                                        string parentTitle = objChildItem?.ParentItemObject?.ValidatedFileName;

                                        if (!string.IsNullOrEmpty(parentTitle))
                                        {
                                            AddPropertyValue(document, DocuShareProperties.AppearsInProperty,
                                            Utils.ClearHtmlTags(parentTitle));
                                        }
                                        else
                                        {
                                            AddPropertyValue(document, DocuShareProperties.AppearsInProperty,
                                            Utils.ClearHtmlTags(objChildItem.Title));
                                        }
                                    }
                                    else
                                    {
                                        titleProperty = FileUtil.GetValidFileSystemName(objChildItem.Title);
                                        AddPropertyValue(document, DocuShareProperties.TitleProperty,
                                            Utils.ClearHtmlTags(titleProperty));
                                    }

                                    AddPropertyValue(document, DocuShareProperties.HandleProperty, objChildItem.Handle);
                                    AddPropertyValue(document, DocuShareProperties.HandleNum, objChildItem.HandleNum);

                                    string objFilename;

                                    // The file name falls back step by step: on version 3 or above
                                    // version Filename, version Name, document Filename, document
                                    // ValidatedFileName; on older servers document Filename,
                                    // ValidatedFileName, Name.
                                    if (IsVersion3OrAbove)
                                    {
                                        objFilename = item.Filename;

                                        if (string.IsNullOrEmpty(objFilename))
                                        {
                                            objFilename = item.Name;

                                            if (string.IsNullOrEmpty(objFilename))
                                            {
                                                objFilename = objChildItem.Filename;

                                                if (string.IsNullOrEmpty(objFilename))
                                                {
                                                    objFilename = objChildItem.ValidatedFileName;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        objFilename = objChildItem.Filename;

                                        if (string.IsNullOrEmpty(objFilename))
                                        {
                                            objFilename = objChildItem.ValidatedFileName;

                                            if (string.IsNullOrEmpty(objFilename))
                                            {
                                                objFilename = objChildItem.Name;
                                            }
                                        }
                                    }

                                    AddPropertyValue(document, DocuShareProperties.FileNameProperty, objFilename);

                                    // The item URL points at the document with the chosen file
                                    // name appended; older servers need their URL adjusted first.
                                    if (!IsVersion3OrAbove)
                                    {
                                        AddPropertyValue(document, DocuShareProperties.ItemUrlProperty, DocuShareUtils.FixURLForDocushare2(objChildItem.URL) + "/" + objFilename);
                                    }
                                    else
                                    {
                                        AddPropertyValue(document, DocuShareProperties.ItemUrlProperty, objChildItem.URL + "/" + objFilename);
                                    }

                                    // On version 3 or above the URL is built from the version's
                                    // own XML; older servers get the adjusted version URL with the
                                    // display name appended.
                                    if (IsVersion3OrAbove)
                                    {
                                        GetVersionUrl(item, document, true);
                                    }
                                    else
                                    {
                                        string tempFoldPath = DocuShareUtils.FixURLForDocushare2(item.URL);
                                        tempFoldPath = tempFoldPath.Replace("dsweb/", ""); // otherwise documents command is interpreted as "/dsweb/documents" which is not right and does not exist.
                                        tempFoldPath = tempFoldPath + "/" + presentationName;

                                        AddPropertyValue(document, DocuShareProperties.VersionUrlProperty, tempFoldPath);
                                    }

                                    // Expiration, maximum versions and abstract are document-level
                                    // values repeated on every version.
                                    AddPropertyValue(document, DocuShareProperties.ExpirationDateProperty, GetItemExpirationDate(objChildItem));
                                    AddPropertyValue(document, DocuShareProperties.MaximumVersionsProperty, objChildItem.MaxVersions);
                                    AddPropertyValue(document, DocuShareProperties.AbstractProperty, objChildItem.Abstract);
                                    AddPropertyValue(document, DocuShareProperties.FileSizeProperty, document.Size);

                                    // This property value is used to generate the folder name of all the exported documents
                                    if (_customOptions.AddParentFolderNameProperty)
                                    {
                                        AddPropertyValue(document, DocuShareProperties.ParentFolderNameProperty, parent.Name);
                                        AddPropertyValue(document, DocuShareProperties.GrandParent, parent.Parent?.Name); // This is to get the 'grand' parent
                                        AddPropertyValue(document, DocuShareProperties.GreatParent, parent.Parent?.Parent?.Name); // This is to get the 'great' parent
                                    }

                                    // Comments are attached only to the first version and only on
                                    // version 3 or above; a weblog handle of 0 or less means none
                                    // is stored.
                                    if ((IsVersion3OrAbove && _customOptions.ExportDocumentComments) & firstItem)
                                    {
                                        int weblogHandleNum = SetServiceLibraryAndFindWeblogHandleNum(objChildItem.HandleNum);

                                        if (weblogHandleNum > 0)
                                        {
                                            AddPropertyValue(document, DocuShareProperties.CommentsProperty, GetDocumentComments(weblogHandleNum));
                                        }
                                    }

                                    // Custom types use their type id for the custom property
                                    // lookup; others use "Document".
                                    AddCustomProperties(document, objChildItem, objChildItem.IsCustomType ? objChildItem.typeId : "Document");
                                    childrenItems.Add(document);
                                    counter++;
                                }
                                finally
                                {
                                    // The version is released in finally, so it happens on
                                    // success, on the early return for stop and when an exception
                                    // leaves the loop.
                                    NAR(item);
                                    item = null;
                                }
                            }
                        }
                        finally
                        {
                            // The enumeration is released even when an exception or stop leaves
                            // the version loop.
                            NAR(enumObject);
                            enumObject = null;
                        }
                    }
                }
                else if (errorCode != 259) // Document from History folder has no versions so don't log it as error
                {
                    // Hard to figure out the whether or not the item is in history folder. Thats why we decided to avoid logging it as error.
                    Log.WriteLine(LogLevel.Error, "DocuShare Exporter", "Failed loading all versions of document {0}. Error code: {1}", presentationName, errorCode.ToString());
                    // The error also goes to the execution report; presentationName is still empty
                    // here, so the message carries no name.
                    this._executionReport.AddEntry(ExecutionReportEntryType.Error, "Failed loading all versions of document {0}. Error code: {1}", presentationName, errorCode.ToString());
                }
            }

            // Runs when versions are off, or when the document had no versions or loading them
            // failed.
            if (!_customOptions.ExportVersions || !created) // Only create the document if we've not yet created it.
            {
                Log.WriteLine(LogLevel.Warning, "DocuShare Exporter", "Creating document item Handle: {0}", objChildItem.Handle);

                // The name always comes from the preferred version here, or from the item itself
                // if that cannot be created.
                presentationName = GenerateDocumentFilename(GetPreferredVersionItemObj(objChildItem), parent);

                // The version label is HighestVersionUsed, formatted with the current culture.
                Document document = new Document(parent, presentationName, objChildItem.Handle, objPropertySet, string.Empty, objChildItem.HighestVersionUsed.ToString(CultureInfo.CurrentCulture), objChildItem.Comment, false, false, DocumentType.Document)
                {
                    Size = objChildItem.Length
                };

                AddPropertyValue(document, DocuShareProperties.AuthorProperty, objChildItem.Author);

                // Unlike the version path, comments here are not limited to a first item because
                // only one item is built.
                if (IsVersion3OrAbove
                    && _customOptions.ExportDocumentComments)
                {
                    int weblogHandleNum = SetServiceLibraryAndFindWeblogHandleNum(objChildItem.HandleNum);

                    if (weblogHandleNum > 0)
                    {
                        AddPropertyValue(document, DocuShareProperties.CommentsProperty, GetDocumentComments(weblogHandleNum));
                    }
                }

                // Description is stored without removing HTML tags, and the content type is the
                // one reported by the API, unlike the version path.
                AddPropertyValue(document, DocuShareProperties.DescriptionProperty, objChildItem.Description);
                AddPropertyValue(document, DocuShareProperties.KeywordsProperty, objChildItem.Keywords);
                AddPropertyValue(document, DocuShareProperties.ContentTypeProperty, objChildItem.MimeType);
                if (objChildItem.OwnerNum != 0)
                {
                    AddPropertyValue(document, DocuShareProperties.OwnerProperty, "User-" + objChildItem.OwnerNum);
                }

                AddPropertyValue(document, DocuShareProperties.SummaryProperty, objChildItem.Summary);
                AddPropertyValue(document, DocuShareProperties.TimeCreatedProperty, objChildItem.TimeCreated);
                AddPropertyValue(document, DocuShareProperties.TimeModifiedProperty, GetItemTimeModified(objChildItem));

                // The same "false" fallback as in the version path applies when these flags cannot
                // be read.
                try
                {
                    AddPropertyValue(document, DocuShareProperties.IsDeclareReadyProperty, objChildItem.IsDeclareReady);
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.Error, "DocuShare Exporter", "Failed to read IsDeclareReady property. Setting IsDeclaredReady property to 'false'", ex);
                    AddPropertyValue(document, DocuShareProperties.IsDeclareReadyProperty, "false");
                }

                try
                {
                    AddPropertyValue(document, DocuShareProperties.IsRecordProperty, objChildItem.IsRecord);
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.Error, "DocuShare Exporter", "Failed to read IsRecordProperty property. Setting IsRecordProperty property to 'false'", ex);
                    AddPropertyValue(document, DocuShareProperties.IsRecordProperty, "false");
                }

                if (!string.IsNullOrEmpty(routingInformation))
                {
                    AddPropertyValue(document, DocuShareProperties.RoutingInformation, routingInformation);
                }

                AddPropertyValue(document, DocuShareProperties.DisplayNameProperty, presentationName);

                // On version 3 or above the title comes from the document and AppearsIn from the
                // parent or the title; older servers use the display name as the title.
                if (IsVersion3OrAbove)
                {
                    AddPropertyValue(document, DocuShareProperties.TitleProperty,
                        Utils.ClearHtmlTags(objChildItem.Title));
                    string parentTitle = objChildItem?.ParentItemObject?.ValidatedFileName;

                    if (!string.IsNullOrEmpty(parentTitle))
                    {
                        AddPropertyValue(document, DocuShareProperties.AppearsInProperty,
                        Utils.ClearHtmlTags(parentTitle));
                    }
                    else
                    {
                        AddPropertyValue(document, DocuShareProperties.AppearsInProperty,
                        Utils.ClearHtmlTags(objChildItem.Title));
                    }
                }
                else
                {
                    AddPropertyValue(document, DocuShareProperties.TitleProperty, presentationName);
                }
                
                // The item URL is stored as the API returns it, with no file name appended.
                AddPropertyValue(document, DocuShareProperties.ItemUrlProperty, objChildItem.URL);

                // GetVersionUrl is called with isVersion false so it loads the document's versions
                // and takes its version URL from one of them.
                if (IsVersion3OrAbove)
                {
                    GetVersionUrl(objChildItem, document, false);
                }
                else
                {
                    AddPropertyValue(document, DocuShareProperties.VersionUrlProperty, DocuShareUtils.FixURLForDocushare2(objChildItem.URL));
                }

                AddPropertyValue(document, DocuShareProperties.HandleProperty, objChildItem.Handle);
                AddPropertyValue(document, DocuShareProperties.HandleNum, objChildItem.HandleNum);
                AddPropertyValue(document, DocuShareProperties.TypeNumProperty, objChildItem.TypeNum);
                AddPropertyValue(document, DocuShareProperties.BaseTypeNumProperty, objChildItem.BaseTypeNum);
                AddPropertyValue(document, DocuShareProperties.RootTypeNumProperty, (int)DocushareApiTypes.File);
                AddTypePropertyValue(document, DocuShareProperties.TypeProperty, objChildItem.Type);
                AddTypePropertyValue(document, DocuShareProperties.BaseTypeProperty, objChildItem.BaseType);
                AddTypePropertyValue(document, DocuShareProperties.RootTypeProperty, "File");

                // Unlike the version path, ModifiedBy has no owner fallback here; it is written
                // only when a modifier is set.
                if (objChildItem.ModifiedByNum != 0)
                {
                    AddPropertyValue(document, DocuShareProperties.ModifiedByProperty, "User-" + objChildItem.ModifiedByNum);
                }

                if (objChildItem.LockedByNum != 0)
                {
                    AddPropertyValue(document, DocuShareProperties.LockedByProperty, "User-" + objChildItem.LockedByNum);
                }

                // Only two sources are tried here: Filename, then ValidatedFileName.
                string objFilename = objChildItem.Filename;
                if (string.IsNullOrEmpty(objFilename))
                {
                    objFilename = objChildItem.ValidatedFileName;
                }

                AddPropertyValue(document, DocuShareProperties.FileNameProperty, objFilename);
                AddPropertyValue(document, DocuShareProperties.FileSizeProperty, objChildItem.Length);

                // This property value is used to generate the folder name of all the exported documents
                if (_customOptions.AddParentFolderNameProperty)
                {
                    AddPropertyValue(document, DocuShareProperties.ParentFolderNameProperty, parent.Name);
                    AddPropertyValue(document, DocuShareProperties.GrandParent, parent.Parent?.Name); // This is to get the 'grand' parent
                    AddPropertyValue(document, DocuShareProperties.GreatParent, parent.Parent?.Parent?.Name); // This is to get the 'great' parent
                }

                // The same custom property rule as for versions applies, so both paths fill custom
                // properties alike.
                AddCustomProperties(document, objChildItem, objChildItem.IsCustomType ? objChildItem.typeId : "Document");
                childrenItems.Add(document);
            }

            // Either path yields an array, which is empty when stop is signalled before the first
            // version.
            return childrenItems.ToArray();
        }

        /// <summary>
        /// Gets the preferred version of the item, or the item itself if it cannot be created.
        /// </summary>
        private IItemObj GetPreferredVersionItemObj(IItemObj objChildItem)
        {
            try
            {
                // A fresh object is created from the handle and its properties loaded, with
                // Type.Missing passed for the optional version argument; any failure is logged at
                // Info level and the original item is returned, so callers always get an item.
                var item = (IItemObj)Server.CreateObject(objChildItem.Handle);
                object version = System.Type.Missing;
                item.DSLoadProps2(ref version);
                return item;
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Info, "DocuShare Exporter", "Fail to create preferred item from Handle: {0} of item : {1}", objChildItem.Handle, objChildItem.ValidatedFileName);
                return objChildItem;
            }
        }

        /// <summary>
        /// Extract the VersionHandleNum and url.
        /// </summary>
        /// <param name="objChildItem">child item.</param>
        /// <param name="document">document to add property url and handlenum.</param>
        private void GetVersionUrl(IItemObj objChildItem, Document document, bool isVersion)
        {
            // With isVersion true the passed item is used as it is; otherwise the version picked
            // below supplies the XML and URL.
            var objXmlChildItem = objChildItem;
            // If loading the versions fails, the document itself is used.
            if (!isVersion && objChildItem.DSLoadChildren() == 0)
            {
                // first version seems to be the default version, while the file public access url directly points to the last version.
                IEnumObj enumObject = objChildItem.EnumObjects(16);
                enumObject.Sort(2, 1);
                enumObject.reset();
                // After Sort(2, 1) and reset, the first item in the enumeration is the one whose
                // URL and XML are used.
                objXmlChildItem = enumObject.nextItem;
            }

            // Without XML the handle is stored in place of a version URL.
            if (objXmlChildItem.XMLDOM != null)
            {
                var xmlDocument = new XmlDocument();
                // The COM XML is re-parsed into an XmlDocument so XPath can search it.
                xmlDocument.LoadXml(objXmlChildItem.XMLDOM.xml);
                // The dsref attribute holds the reference that goes into the Get URL; if it is
                // missing, neither version property is written.
                XPathNavigator xmlNav = xmlDocument.CreateNavigator().SelectSingleNode("//multistatus//response//propstat//prop//DSCLIENT_DSXAttrib_dsref");
                if (xmlNav != null)
                {
                    string versionNum = xmlNav.Value;

                    // Extracting and building Url
                    String versionUrlFromLatestDoc = objXmlChildItem.URL;
                    // The base is cut at the last "dsweb", or at "dscgi/ds.py" when there is none,
                    // both matched case-insensitively.
                    var Index = versionUrlFromLatestDoc.LastIndexOf("dsweb", StringComparison.InvariantCultureIgnoreCase);
                    if (Index < 0)
                    {
                        Index = versionUrlFromLatestDoc.LastIndexOf("dscgi/ds.py", StringComparison.InvariantCultureIgnoreCase);
                    }
                    // Index - 1 also drops the slash before the marker: for "a/b/dsweb/c" the
                    // marker is at 4, the base is "a/b", and with dsref R and name n the URL is
                    // "a/b/Get/R/n".
                    var versionUrl = versionUrlFromLatestDoc.Substring(0, Index - 1) + "/Get/" + versionNum + "/" + objXmlChildItem.Name;

                    AddPropertyValue(document, DocuShareProperties.VersionUrlProperty, versionUrl);
                    AddPropertyValue(document, DocuShareProperties.VersionHandleNum, versionNum);
                }
            }
            else
            {
                // The handle is stored in place of a URL so the version property is never left
                // empty for this item.
                AddPropertyValue(document, DocuShareProperties.VersionUrlProperty, objXmlChildItem.Handle);
            }
        }
    }
}
