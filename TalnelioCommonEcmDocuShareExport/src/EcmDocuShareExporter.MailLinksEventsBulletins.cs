/*
 * Turns server items of four kinds (mail messages, web links, calendar events and discussion
 * bulletins) into export items under a given parent folder. Each Create method builds a Document
 * or DataItem and stamps shared metadata: type numbers, owner, modifier and locker as "User-" plus
 * a number, times, and declare-ready and record flags that fall back to "false" when reading them
 * fails. Each then adds the fields of its kind. For mail, GetMailProperties sends a PROPFIND
 * request and fills in mail fields and attachments through GetMailAttachments and GetNodeValue.
 * Events derive start, end and recurrence from custom properties. Bulletins recurse into child
 * bulletins and attachments, returning a flat array. COM wrappers are handed to NAR in finally
 * blocks once the code is done with them.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Data;
using DSITEMENUMLib;
using System.Linq;
using DSGATEWAYLib;
using System.Security.Cryptography;
using System.Collections.Generic;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.Interfaces;
using Talnelio.Common.ExecutionReport;

namespace Talnelio.Common.EcmDocuShareExporter
{
    public partial class EcmDocuShareExporter : PauseAndResume, IEcmXmlStoreExporter, IFolderByIdResolver, ISecurityExporter
    {
        /// <summary>
        /// Fetches the mail fields of one message with a PROPFIND request through the gateway and
        /// copies them onto the item; it is also where the mail's attachments get added. Nothing is
        /// thrown to the caller: a non-OK submit returns with no mail fields added, and any
        /// exception is logged and recorded as an execution report error, keeping whatever
        /// properties were added before it failed.
        /// </summary>
        private void GetMailProperties(EcmExporter.Item mail, IItemObj objChildItem)
        {
            // Declared outside the try so the finally block can pass every COM wrapper to NAR,
            // including ones still set when the walk stops early.
            ClientRequest request = null;
            PropertyIDs ids = null;
            IXMLDOMDocument xmlResponse = null;
            IXMLDOMNodeList xmlChidren = null;
            IXMLDOMNode xmlProp = null;
            IXMLDOMNode xmlChild = null;

            try
            {
                request = new ClientRequestClass();
                request.Method = "POST";
                // As in WebDAV, Depth 0 limits the request to the item addressed by the handle
                // rather than its children.
                request.set_Header("Depth", 0);
                request.RequestURI = "PROPFIND/" + objChildItem.Handle;

                // create the Property ID object
                object missing = null;
                // The property list comes from the gateway settings and is loaded with
                // _mailPropsToLoad; both arguments go by ref as the COM signature requires, with
                // null for the second.
                ids = Gateway.GatewaySettings.QueriedProperties as PropertyIDs;
                ids.Load(ref _mailPropsToLoad, ref missing);

                // add the Property IDs object as content to the client request
                object contentData = ids;
                // ContentData.Add takes its argument by ref, hence the object local.
                request.ContentData.Add(ref contentData);

                // submit the request
                if (Gateway.Submit(request) != (int)GatewayHandlerReturnCode.GwReturnCode_OK)
                    return;

                xmlResponse = Gateway.ServerResponse.ContentData.XMLDOM;
                // Only the first "prop" element of the response is read; its direct children are
                // matched by node name, and any name not listed below is skipped.
                xmlChidren = xmlResponse.getElementsByTagName("prop");
                xmlChidren.Reset();
                xmlProp = xmlChidren.nextNode();

                // Each sibling is passed to NAR once the loop has moved on to the next one, so
                // only the current node is still held when the loop ends or throws.
                xmlChild = (IXMLDOMNode)xmlProp.firstChild;
                while (xmlChild != null)
                {
                    if (xmlChild.nodeName == "body")
                    {
                        AddPropertyValue(mail, DocuShareProperties.BodyProperty, (xmlChild.nodeTypedValue));
                    }
                    else if (xmlChild.nodeName == "replyTo")
                    {
                        AddPropertyValue(mail, DocuShareProperties.ReplyToProperty, (xmlChild.nodeTypedValue));
                    }
                    else if (xmlChild.nodeName == "received")
                    {
                        // The text must match the pattern exactly: four-digit year, month, day, a
                        // literal T, hours, minutes, seconds and a trailing Z. Any other form
                        // throws, ending the walk in the catch below with later properties left
                        // unread.
                        DateTime dateValue = DateTime.ParseExact(xmlChild.nodeTypedValue.ToString(), "yyyy-MM-ddTHH:mm:ssZ", null);
                        AddPropertyValue(mail, DocuShareProperties.ReceivedProperty, (dateValue));
                    }
                    else if (xmlChild.nodeName == "cc")
                    {
                        // Recipient lists arrive as child nodes and are flattened into one
                        // semicolon-separated string by GetNodeValue.
                        AddPropertyValue(mail, DocuShareProperties.CCProperty, (GetNodeValue(xmlChild)));
                    }
                    else if (xmlChild.nodeName == "postedDate")
                    {
                        DateTime dateValue = DateTime.ParseExact(xmlChild.nodeTypedValue.ToString(), "yyyy-MM-ddTHH:mm:ssZ", null);
                        AddPropertyValue(mail, DocuShareProperties.PostedDateProperty, (dateValue));
                    }
                    else if (xmlChild.nodeName == "from")
                    {
                        AddPropertyValue(mail, DocuShareProperties.FromProperty, (xmlChild.nodeTypedValue));
                    }
                    else if (xmlChild.nodeName == "to")
                    {
                        AddPropertyValue(mail, DocuShareProperties.ToProperty, (GetNodeValue(xmlChild)));
                    }
                    else if (xmlChild.nodeName == "children")
                    {
                        // CreateMailMessage reads the attachment count only after this method
                        // returns, so attachments added here decide its attachments flag.
                        GetMailAttachments(mail, xmlChild);
                    }
                    else if (xmlChild.nodeName == "originally_encrypted")
                    {
                        // True only for the exact text "1"; any other value, including "true",
                        // stores false.
                        AddPropertyValue(mail, DocuShareProperties.OriginallyEncryptedProperty, (xmlChild.nodeTypedValue.ToString() == "1"));
                    }
                    else if (xmlChild.nodeName == "originally_signed")
                    {
                        AddPropertyValue(mail, DocuShareProperties.OriginallySignedProperty, (xmlChild.nodeTypedValue.ToString() == "1"));
                    }
                    else if (xmlChild.nodeName == "signed_by")
                    {
                        AddPropertyValue(mail, DocuShareProperties.SignedByProperty, (xmlChild.nodeTypedValue));
                    }

                    IXMLDOMNode temp = xmlChild;
                    xmlChild = xmlChild.nextSibling;
                    NAR(temp);
                }
            }
            catch (Exception e)
            {
                Log.WriteLine(LogLevel.Error, "DocuShare Exporter", "Failed reading mail item (Handle {0}) properties", objChildItem.Handle, e);
                _executionReport.AddEntry(ExecutionReportEntryType.Error, "Failed reading mail item properties. See logs for details.");
            }
            finally
            {
                NAR(request);
                NAR(ids);
                NAR(xmlResponse);
                NAR(xmlChidren);
                NAR(xmlProp);
                NAR(xmlChild);

                request = null;
                ids = null;
                xmlResponse = null;
                xmlChidren = null;
                xmlProp = null;
                xmlChild = null;
            }
        }

        /// <summary>
        /// Adds one attachment to the mail for each child element of the "children" node, using the
        /// element's handle attribute as the reference and its displayname text as the title. There
        /// is no catch here, so a failure such as a child without a handle attribute propagates to
        /// GetMailProperties and is reported there, with earlier attachments kept.
        /// </summary>
        private static void GetMailAttachments(EcmExporter.Item mail, IXMLDOMNode xmlProp)
        {
            IXMLDOMNode xmlChild = null;
            IXMLDOMNode xmlChild2 = null;

            try
            {
                xmlChild = (IXMLDOMNode)xmlProp.firstChild;
                while (xmlChild != null)
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    // The node's outer XML is parsed again into a System.Xml document only to read
                    // the handle attribute of its root element.
                    xmlDoc.LoadXml(xmlChild.xml);
                    string handle = xmlDoc.DocumentElement.Attributes["handle"].Value;
                    // An entry without a displayname child is added with an empty title; if there
                    // are several, the last one wins.
                    string title = string.Empty;
                    xmlChild2 = (IXMLDOMNode)xmlChild.firstChild;
                    while (xmlChild2 != null)
                    {
                        // Walks the entry's own children, releasing each one after stepping past
                        // it, the same way as the outer loop.
                        if (xmlChild2.nodeName == "displayname")
                            title = xmlChild2.nodeTypedValue.ToString();

                        IXMLDOMNode temp = xmlChild2;
                        xmlChild2 = xmlChild2.nextSibling;

                        NAR(temp);
                        temp = null;
                    }
                    mail.AddAttachment(title, string.Empty, handle);

                    IXMLDOMNode temp2 = xmlChild;
                    xmlChild = xmlChild.nextSibling;
                    NAR(temp2);
                }
            }
            finally
            {
                NAR(xmlChild);
                xmlChild = null;
                NAR(xmlChild2);
                xmlChild2 = null;
            }
        }

        /// <summary>
        /// Joins the typed values of a node's direct children with "; " and trims the trailing
        /// separator. For children "a" and "b" the builder holds "a; b; " and the result is "a; b".
        /// A node with no children gives an empty string. TrimEnd removes every trailing space and
        /// semicolon, so any such characters at the end of the last value are dropped too.
        /// </summary>
        private static string GetNodeValue(IXMLDOMNode xmlProp)
        {
            StringBuilder sb = new StringBuilder();
            IXMLDOMNode xmlChild = null;
            try
            {
                xmlChild = (IXMLDOMNode)xmlProp.firstChild;
                while (xmlChild != null)
                {
                    sb.AppendFormat("{0}; ", xmlChild.nodeTypedValue);
                    IXMLDOMNode temp = xmlChild;
                    xmlChild = xmlChild.nextSibling;
                    NAR(temp);
                }
                return sb.ToString().TrimEnd(' ', ';');
            }
            finally
            {
                NAR(xmlChild);
                xmlChild = null;
            }
        }

        /// <summary>
        /// Builds the export item for a mail message: a Document when mail is exported as a .msg
        /// file, otherwise a DataItem, with ExportAsMsg recording which. Common metadata comes
        /// first. GetMailProperties then adds the mail fields and attachments, and only after that
        /// are the attachments flag and custom properties set.
        /// </summary>
        private EcmExporter.Item CreateMailMessage(IItemObj objChildItem, EcmExporter.Folder parent)
        {
            Log.WriteLine(LogLevel.Debug, "DocuShare Exporter", "Creating MailMessage item Handle: {0}", objChildItem.Handle);

            string filename;
            if (_customOptions.ExportMailAsMsgFile)
            {
                filename = GenerateDocumentFilename(objChildItem, parent);
            }
            else
            {
                // The DataItem name comes from the HTML-cleaned title; when that yields no usable
                // name, GetValidFilename derives one from the item instead.
                filename = GetValidName(Utils.ClearHtmlTags(objChildItem.Title), parent, false);
                if (String.IsNullOrEmpty(filename))
                {
                    filename = GetValidFilename(objChildItem, parent);
                }
            }

            EcmExporter.Item item;
            if (_customOptions.ExportMailAsMsgFile)
            {
                item = new Document(parent, filename, objChildItem.Handle, GetPropertySet(objChildItem.Type, objChildItem.typeId), string.Empty,
                    string.Empty, string.Empty, false, false);

                AddPropertyValue(item, DocuShareProperties.ExportAsMsg, true);
            }
            else
            {
                item = new DataItem(parent, filename, objChildItem.Handle, GetPropertySet(objChildItem.Type, objChildItem.typeId), string.Empty, string.Empty);

                AddPropertyValue(item, DocuShareProperties.ExportAsMsg, false);
            }

            AddTypePropertyValue(item, DocuShareProperties.RootTypeProperty, "MailMessage");
            AddPropertyValue(item, DocuShareProperties.RootTypeNumProperty, (int)DocushareApiTypes.Mail);
            AddPropertyValue(item, DocuShareProperties.TypeNumProperty, objChildItem.TypeNum);
            AddPropertyValue(item, DocuShareProperties.BaseTypeNumProperty, objChildItem.BaseTypeNum);
            AddTypePropertyValue(item, DocuShareProperties.TypeProperty, objChildItem.Type);
            AddTypePropertyValue(item, DocuShareProperties.BaseTypeProperty, objChildItem.BaseType);
            AddPropertyValue(item, DocuShareProperties.AuthorProperty, (objChildItem.Author));
            AddPropertyValue(item, DocuShareProperties.DescriptionProperty, (objChildItem.Description));
            AddPropertyValue(item, DocuShareProperties.KeywordsProperty, (objChildItem.Keywords));
            AddPropertyValue(item, DocuShareProperties.ContentTypeProperty, (objChildItem.MimeType));
            // Owner is written only for a non-zero owner number, as "User-" plus the number, so
            // owner 42 gives "User-42"; modified-by and locked-by below use the same form.
            if (objChildItem.OwnerNum != 0)
            {
                AddPropertyValue(item, DocuShareProperties.OwnerProperty, (@"User-" + objChildItem.OwnerNum.ToString()));
            }

            AddPropertyValue(item, DocuShareProperties.SummaryProperty, (objChildItem.Summary));
            AddPropertyValue(item, DocuShareProperties.TimeCreatedProperty, (objChildItem.TimeCreated));
            AddPropertyValue(item, DocuShareProperties.TimeModifiedProperty, GetItemTimeModified(objChildItem));
            // Each flag is read in its own try so a failing read only logs a warning and stores
            // the string "false" instead of aborting the item; a successful read stores the
            // property's own value.
            try
            {
                AddPropertyValue(item, DocuShareProperties.IsDeclareReadyProperty, objChildItem.IsDeclareReady);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Warning, "DocuShare Exporter", "Failed to read IsDeclareReady property. Setting IsDeclaredReady property to 'false'", ex);
                AddPropertyValue(item, DocuShareProperties.IsDeclareReadyProperty, "false");
            }

            try
            {
                AddPropertyValue(item, DocuShareProperties.IsRecordProperty, objChildItem.IsRecord);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Warning, "DocuShare Exporter", "Failed to read IsRecordProperty property. Setting IsRecordProperty property to 'false'", ex);
                AddPropertyValue(item, DocuShareProperties.IsRecordProperty, "false");
            }

            if (IsVersion3OrAbove)
            {
                // From version 3 on, the title property is the cleaned title ending in .msg.
                // "Weekly notes" becomes "Weekly notes.msg", "Notes.MSG" is kept because the check
                // is case-insensitive, and a blank title becomes "Untitled_" plus the handle plus
                // ".msg". Earlier versions store the export filename chosen above.
                string title = Utils.ClearHtmlTags(objChildItem.Title);
                if (title == null || title.Trim().Length.Equals(0))
                {
                    title = "Untitled_" + objChildItem.Handle;
                }

                if (!title.ToLower().EndsWith(".msg"))
                {
                    title = title + ".msg";
                }

                AddPropertyValue(item, DocuShareProperties.TitleProperty, (title));
            }
            else
            {
                AddPropertyValue(item, DocuShareProperties.TitleProperty, (filename));
            }

            AddPropertyValue(item, DocuShareProperties.ItemUrlProperty, (objChildItem.URL));
            AddPropertyValue(item, DocuShareProperties.HandleProperty, (objChildItem.Handle));

            // Modified-by falls back to the owner when no modifier number is set; when both
            // numbers are zero the value is "User-0".
            if (objChildItem.ModifiedByNum == 0 && objChildItem.OwnerNum != 0)
            {
                AddPropertyValue(item, DocuShareProperties.ModifiedByProperty, (@"User-" + objChildItem.OwnerNum.ToString()));
            }
            else
                AddPropertyValue(item, DocuShareProperties.ModifiedByProperty, (@"User-" + objChildItem.ModifiedByNum.ToString()));

            if (objChildItem.LockedByNum != 0)
            {
                AddPropertyValue(item, DocuShareProperties.LockedByProperty, (@"User-" + objChildItem.LockedByNum.ToString()));
            }

            AddPropertyValue(item, DocuShareProperties.TdxFolderPath, string.Empty);

            // Must come after the common metadata and before the attachments flag below, since
            // this call adds the attachments that Attachments.Count counts; it logs its failures
            // instead of throwing, so the item is still returned.
            GetMailProperties(item, objChildItem);

            if (item.Attachments.Count > 0)
            {
                AddPropertyValue(item, DocuShareProperties.AttachmentsProperty, true);
            }
            else
            {
                AddPropertyValue(item, DocuShareProperties.AttachmentsProperty, false);
            }

            AddCustomProperties(item, objChildItem, "MailMessage");

            return item;
        }

        /// <summary>
        /// Builds the export item for a web link. When links are exported as .aspx pages, or force
        /// is set, it becomes a Document named with the .aspx extension; otherwise it is a DataItem
        /// named by the cleaned title. With force, the href comes from
        /// GetUniqueHrefForDuplicateItem and both the property set name and type id are "URL",
        /// whatever the item's own type.
        /// </summary>
        private EcmExporter.Item CreateUrl(IItemObj objChildItem, EcmExporter.Folder parent, bool force = false)
        {
            Log.WriteLine(LogLevel.Debug, "DocuShare Exporter", "Creating url item Handle: {0}", objChildItem.Handle);

            string filename = Utils.ClearHtmlTags(objChildItem.Title);
            EcmExporter.Item item;
            string t;
            if ((_customOptions.ExportLink && _customOptions.ExportUrlAsAspx) || force)
            {
                // The title is first made a valid file name, then the parent is asked for an
                // unused name, with the base name and the ".aspx" extension passed separately.
                filename = DocuShareUtils.GetValidSPSFileName(filename);
                string suggestedName = parent.GetUnusedName(filename + ".aspx", filename, ".aspx");
                item = new Document(parent, suggestedName, (force ? GetUniqueHrefForDuplicateItem(objChildItem.Handle) : objChildItem.Handle), GetPropertySet((force ? "URL" : objChildItem.Type), (force ? "URL" : objChildItem.typeId)), null, string.Empty, string.Empty, false, false);
            }
            else
            {
                item = new DataItem(parent, filename, objChildItem.Handle, GetPropertySet(objChildItem.Type, objChildItem.typeId), objChildItem.Handle, string.Empty);
            }

            AddPropertyValue(item, DocuShareProperties.TypeNumProperty, objChildItem.TypeNum);
            AddPropertyValue(item, DocuShareProperties.BaseTypeNumProperty, objChildItem.BaseTypeNum);
            AddPropertyValue(item, DocuShareProperties.RootTypeNumProperty, (int)DocushareApiTypes.URL);
            AddTypePropertyValue(item, DocuShareProperties.TypeProperty, objChildItem.Type);
            AddTypePropertyValue(item, DocuShareProperties.BaseTypeProperty, objChildItem.BaseType);
            AddTypePropertyValue(item, DocuShareProperties.RootTypeProperty, "URL");

            AddPropertyValue(item, DocuShareProperties.TdxFolderPath, string.Empty);

            // The file size is the URL's length in ASCII bytes, one per character, so a
            // 40-character URL records 40.
            AddPropertyValue(item, DocuShareProperties.FileSizeProperty, Encoding.ASCII.GetBytes(objChildItem.URL).Length);
            AddPropertyValue(item, DocuShareProperties.TitleProperty, (Utils.ClearHtmlTags(objChildItem.Title)));
            // The item URL is built from the server address, "Services/" and the handle rather
            // than read from the item.
            AddPropertyValue(item, DocuShareProperties.ItemUrlProperty, string.Format("{0}Services/{1}", DocuShareAddress, objChildItem.Handle));
            AddPropertyValue(item, DocuShareProperties.HandleProperty, (objChildItem.Handle));
            AddPropertyValue(item, DocuShareProperties.DescriptionProperty, (objChildItem.Description));
            AddPropertyValue(item, DocuShareProperties.KeywordsProperty, (objChildItem.Keywords));
            if (objChildItem.OwnerNum != 0)
            {
                AddPropertyValue(item, DocuShareProperties.OwnerProperty, @"User-" + objChildItem.OwnerNum.ToString());
            }

            AddPropertyValue(item, DocuShareProperties.SummaryProperty, (objChildItem.Summary));
            AddPropertyValue(item, DocuShareProperties.TimeCreatedProperty, (objChildItem.TimeCreated));
            AddPropertyValue(item, DocuShareProperties.TimeModifiedProperty, GetItemTimeModified(objChildItem));
            try
            {
                AddPropertyValue(item, DocuShareProperties.IsDeclareReadyProperty, objChildItem.IsDeclareReady);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Warning, "DocuShare Exporter", "Failed to read IsDeclareReady property. Setting IsDeclaredReady property to 'false'", ex);
                AddPropertyValue(item, DocuShareProperties.IsDeclareReadyProperty, "false");
            }

            try
            {
                AddPropertyValue(item, DocuShareProperties.IsRecordProperty, objChildItem.IsRecord);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Warning, "DocuShare Exporter", "Failed to read IsRecordProperty property. Setting IsRecordProperty property to 'false'", ex);
                AddPropertyValue(item, DocuShareProperties.IsRecordProperty, "false");
            }

            // The link target is the item's URL, or the "url" custom property when that is empty,
            // and GetItemURL then rewrites it. If the rewrite leaves it unchanged and the type id
            // is "File", the raw title is appended as a last path segment.
            if (!string.IsNullOrEmpty(objChildItem.URL))
            {
                t = objChildItem.URL;
            }
            else
            {
                t = objChildItem.get_CustomProp("url", 1).ToString();
            }
            string copy = t;
            t = GetItemURL(t);
            if (copy.Equals(t) && objChildItem.typeId == "File")
            {
                t = t + '/' + objChildItem.Title;
            }

            // For type id "URL", a target not containing "/view/collection" (in any case) is cut
            // to end just after its last slash, so "x/y/page" becomes "x/y/"; a target with no
            // slash becomes empty because LastIndexOf returns -1.
            if (objChildItem.typeId == "URL" && !t.ToLower().Contains("/view/collection"))
            {
                t = t.Substring(0, t.LastIndexOf('/') + 1);
            }

            // Stored as the target, a comma and space, then the raw title, for example "x/y/, Home
            // page".
            AddPropertyValue(item, DocuShareProperties.UrlProperty, (t + ", " + objChildItem.Title));

            if (objChildItem.ModifiedByNum == 0 && objChildItem.OwnerNum != 0)
            {
                AddPropertyValue(item, DocuShareProperties.ModifiedByProperty, (@"User-" + objChildItem.OwnerNum.ToString()));
            }
            else
                AddPropertyValue(item, DocuShareProperties.ModifiedByProperty, (@"User-" + objChildItem.ModifiedByNum.ToString()));

            if (objChildItem.LockedByNum != 0)
            {
                AddPropertyValue(item, DocuShareProperties.LockedByProperty, (@"User-" + objChildItem.LockedByNum.ToString()));
            }

            AddCustomProperties(item, objChildItem, (objChildItem.IsCustomType ? objChildItem.typeId : "URL"));

            return item;
        }

        /// <summary>
        /// Builds a DataItem for a calendar event with its date, optional start and end times,
        /// repeat count, repeat type and recurrence string. From version 3 on, title, description
        /// and repeat type are read from the item. Earlier versions take them from
        /// GetMissingEventProperties by handle and map the repeat type through GetRepeatType. Date,
        /// time and repeat values are read from custom properties whose names may be wrapped in
        /// double underscores.
        /// </summary>
        private EcmExporter.Item CreateEvent(IItemObj objChildItem, EcmExporter.Folder parent)
        {
            Log.WriteLine(LogLevel.Debug, "DocuShare Exporter", "Creating event item Handle: {0}", objChildItem.Handle);

            string title, description;
            int repeatType;
            string startRegionName = string.Empty;
            string endRegionName = string.Empty;
            // For a custom type, or any type number other than 10, a null "start" property
            // switches the date, time and repeat property names to the wrapped form, such as
            // "__day__" or "__repeat__". Otherwise bare names are used, and "has_time" is always
            // read by its bare name.
            if (objChildItem.IsCustomType || objChildItem.TypeNum != (int)DocushareApiTypes.Event)
            {
                if (objChildItem.get_CustomProp("start", 1) == null)
                {
                    startRegionName = "__";
                    endRegionName = "__";
                }
            }

            if (IsVersion3OrAbove)
            {
                title = objChildItem.Title;
                description = objChildItem.Description;
                // Parsed with Int32.Parse, so a repeat value that is not a number throws out of
                // this method.
                repeatType = Int32.Parse((objChildItem.get_CustomProp(startRegionName + "repeat" + endRegionName, 1)).ToString());
            }

            else
            {
                MissingEventProperties missingEventProps = new MissingEventProperties();
                GetMissingEventProperties(objChildItem.Handle, ref missingEventProps);
                title = missingEventProps.Title;
                description = missingEventProps.Description;
                repeatType = GetRepeatType(missingEventProps.RepeatType);
            }

            // The item is named by the raw title; only the title property below is HTML-cleaned.
            var item = new DataItem(parent, title, objChildItem.Handle, GetPropertySet(objChildItem.Type, objChildItem.typeId),
                          objChildItem.Handle, string.Empty, (AccessControlList)null, true);

            AddPropertyValue(item, DocuShareProperties.DescriptionProperty, description);
            if (objChildItem.OwnerNum != 0)
            {
                AddPropertyValue(item, DocuShareProperties.OwnerProperty, @"User-" + objChildItem.OwnerNum.ToString());
            }

            AddPropertyValue(item, DocuShareProperties.ExpirationDateProperty, ((objChildItem.ExpirationDate)));
            AddPropertyValue(item, DocuShareProperties.TimeCreatedProperty, ((objChildItem.TimeCreated)));
            AddPropertyValue(item, DocuShareProperties.TimeModifiedProperty, GetItemTimeModified(objChildItem));
            AddPropertyValue(item, DocuShareProperties.TitleProperty, (Utils.ClearHtmlTags(title)));

            // Before version 3 the item URL is passed through FixURLForDocushare2; from version 3
            // on it is stored as read.
            if (!IsVersion3OrAbove)
            {
                AddPropertyValue(item, DocuShareProperties.ItemUrlProperty, (DocuShareUtils.FixURLForDocushare2(objChildItem.URL)));
            }
            else
            {
                AddPropertyValue(item, DocuShareProperties.ItemUrlProperty, (objChildItem.URL));
            }

            AddPropertyValue(item, DocuShareProperties.HandleProperty, (objChildItem.Handle));
            try
            {
                AddPropertyValue(item, DocuShareProperties.IsDeclareReadyProperty, objChildItem.IsDeclareReady);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Warning, "DocuShare Exporter", "Failed to read IsDeclareReady property. Setting IsDeclaredReady property to 'false'", ex);
                AddPropertyValue(item, DocuShareProperties.IsDeclareReadyProperty, "false");
            }

            AddPropertyValue(item, DocuShareProperties.TdxFolderPath, string.Empty);

            try
            {
                AddPropertyValue(item, DocuShareProperties.IsRecordProperty, objChildItem.IsRecord);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Warning, "DocuShare Exporter", "Failed to read IsRecordProperty property. Setting IsRecordProperty property to 'false'", ex);
                AddPropertyValue(item, DocuShareProperties.IsRecordProperty, "false");
            }

            AddPropertyValue(item, DocuShareProperties.TypeNumProperty, objChildItem.TypeNum);
            AddPropertyValue(item, DocuShareProperties.BaseTypeNumProperty, objChildItem.BaseTypeNum);
            AddPropertyValue(item, DocuShareProperties.RootTypeNumProperty, (int)DocushareApiTypes.Event);
            AddTypePropertyValue(item, DocuShareProperties.TypeProperty, objChildItem.Type);
            AddTypePropertyValue(item, DocuShareProperties.BaseTypeProperty, objChildItem.BaseType);
            AddTypePropertyValue(item, DocuShareProperties.RootTypeProperty, "Event");
            if (objChildItem.ModifiedByNum == 0 && objChildItem.OwnerNum != 0)
            {
                AddPropertyValue(item, DocuShareProperties.ModifiedByProperty, @"User-" + objChildItem.OwnerNum.ToString());
            }
            else
                AddPropertyValue(item, DocuShareProperties.ModifiedByProperty, @"User-" + objChildItem.ModifiedByNum.ToString());

            if (objChildItem.LockedByNum != 0)
            {
                AddPropertyValue(item, DocuShareProperties.LockedByProperty, @"User-" + objChildItem.LockedByNum.ToString());
            }

            AddPropertyValue(item, DocuShareProperties.HasTimeProperty, (objChildItem.get_CustomProp("has_time", 1)).ToString());

            string day = (objChildItem.get_CustomProp(startRegionName + "day" + endRegionName, 1)).ToString();
            string month = (objChildItem.get_CustomProp(startRegionName + "month" + endRegionName, 1)).ToString();
            string year = (objChildItem.get_CustomProp(startRegionName + "year" + endRegionName, 1)).ToString();

            int iDay = 0;
            int iMonth = 0;
            int iYear = 0;

            // Each date part is parsed as a number, so "7" gives 7. A non-numeric value falls back
            // to the numeric code of its first character, and an empty one stays 0.
            if (!String.IsNullOrEmpty(day))
                if (!Int32.TryParse(day, out iDay))
                    iDay = day[0];

            if (!String.IsNullOrEmpty(month))
                if (!Int32.TryParse(month, out iMonth))
                    iMonth = month[0];

            if (!String.IsNullOrEmpty(year))
                if (!Int32.TryParse(year, out iYear))
                    iYear = year[0];

            // The three parts must form a valid calendar date, otherwise the DateTime constructor
            // throws out of the method; the result is midnight of that day.
            var defaultStartDateTime = new DateTime(iYear, iMonth, iDay);

            string haveTime = (objChildItem.get_CustomProp("has_time", 1)).ToString();
            // A time is present when has_time reads "1" or its first character has code 1.
            bool hasTime = haveTime == "1" || haveTime[0] == 1;
            // Read through a cast to int, so the property value must come back as a boxed int or
            // the cast throws.
            int numRepeat = (int)objChildItem.get_CustomProp(startRegionName + "num_repeat" + endRegionName, 5);

            // Start and end are minute offsets from midnight of the date. Start 540 and end 600
            // give a start of 09:00; adding end minus start (60) gives 10:00 as the end. With more
            // than one repetition, the end property comes from GetActualEndAtTime instead. Without
            // a time, both properties are midnight of the date.
            if (hasTime)
            {
                int start, end;
                string sStart = (objChildItem.get_CustomProp(startRegionName + "start" + endRegionName, 1)).ToString();
                string sEnd = (objChildItem.get_CustomProp(startRegionName + "end" + endRegionName, 1)).ToString();
                // Same fallback as the date parts: a non-numeric value is read through the code of
                // its first character.
                if (!Int32.TryParse(sStart, out start))
                    start = sStart[0];
                if (!Int32.TryParse(sEnd, out end))
                    end = sEnd[0];

                defaultStartDateTime = defaultStartDateTime.AddMinutes(start);
                AddPropertyValue(item, DocuShareProperties.StartAtProperty, defaultStartDateTime);
                // From here on defaultStartDateTime holds the end of the first occurrence (10:00
                // in the example), and that value is what the recurrence builder below receives.
                defaultStartDateTime = defaultStartDateTime.AddMinutes(end - start);
                if (numRepeat > 1)
                {
                    AddPropertyValue(item, DocuShareProperties.EndAtProperty, GetActualEndAtTime(defaultStartDateTime, repeatType, numRepeat));
                }
                else
                {
                    AddPropertyValue(item, DocuShareProperties.EndAtProperty, defaultStartDateTime);
                }
            }
            else
            {
                AddPropertyValue(item, DocuShareProperties.StartAtProperty, defaultStartDateTime);
                AddPropertyValue(item, DocuShareProperties.EndAtProperty, defaultStartDateTime);
            }

            // An event counts as recurring only with more than one repetition and a repeat type
            // above 0, and only then is a recurrence string built. The repeat count and the mapped
            // repeat type are stored either way.
            bool isReoccuring = false;
            if (numRepeat > 1 && repeatType > 0)
            {
                isReoccuring = true;
                string recurrenceStr = RecurrenceUtil.GetRecurrenceStr(defaultStartDateTime, repeatType, numRepeat);
                AddPropertyValue(item, DocuShareProperties.RecurrenceProperty, recurrenceStr);
            }

            AddPropertyValue(item, DocuShareProperties.NumRepeatProperty, numRepeat);
            AddPropertyValue(item, DocuShareProperties.RepeatProperty, GetRepeatType(repeatType));
            AddPropertyValue(item, DocuShareProperties.IsReccuringProperty, isReoccuring);

            AddCustomProperties(item, objChildItem, (objChildItem.IsCustomType ? objChildItem.typeId : "Event"));

            return item;
        }

        /// <summary>
        /// Returns a bulletin item followed by every nested bulletin below it, depth first in
        /// enumeration order, all placed in the same parent folder. Attachments found among a
        /// bulletin's children are added to that bulletin. For a topic A whose reply B has reply C,
        /// the result is [A, B, C]; B is built with A's handle as the last constructor argument and
        /// C with B's.
        /// </summary>
        private EcmExporter.Item[] CreateBulletin(IItemObj objChildItem, EcmExporter.Folder parent, string handle)
        {
            Log.WriteLine(LogLevel.Debug, "DocuShare Exporter", "Creating bulletin item Handle: {0}", objChildItem.Handle);

            List<EcmExporter.Item> list = new List<EcmExporter.Item>();

            // A stop before any work gives an empty array; a pause calls WaitOne before the item
            // is built.
            if (_psi.StopSignaled)
            {
                return list.ToArray();
            }
            if (_psi.PausedSignaled)
            {
                WaitOne();
            }

            var item = new DataItem(parent, objChildItem.Title, objChildItem.Handle, GetPropertySet(objChildItem.Type, objChildItem.typeId), objChildItem.Handle, handle);

            AddPropertyValue(item, DocuShareProperties.DescriptionProperty, (objChildItem.Description));
            if (objChildItem.OwnerNum != 0)
            {
                AddPropertyValue(item, DocuShareProperties.OwnerProperty, @"User-" + objChildItem.OwnerNum.ToString());
            }

            AddPropertyValue(item, DocuShareProperties.TimeCreatedProperty, (objChildItem.TimeCreated));
            AddPropertyValue(item, DocuShareProperties.TimeModifiedProperty, GetItemTimeModified(objChildItem));
            AddPropertyValue(item, DocuShareProperties.TitleProperty, (Utils.ClearHtmlTags(objChildItem.Title)));

            AddPropertyValue(item, DocuShareProperties.TdxFolderPath, string.Empty);

            if (!IsVersion3OrAbove)
            {
                AddPropertyValue(item, DocuShareProperties.ItemUrlProperty, (DocuShareUtils.FixURLForDocushare2(objChildItem.URL)));
            }
            else
            {
                AddPropertyValue(item, DocuShareProperties.ItemUrlProperty, (objChildItem.URL));
            }

            AddPropertyValue(item, DocuShareProperties.HandleProperty, (objChildItem.Handle));
            try
            {
                AddPropertyValue(item, DocuShareProperties.IsDeclareReadyProperty, objChildItem.IsDeclareReady);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Warning, "DocuShare Exporter", "Failed to read IsDeclareReady property. Setting IsDeclaredReady property to 'false'", ex);
                AddPropertyValue(item, DocuShareProperties.IsDeclareReadyProperty, "false");
            }

            try
            {
                AddPropertyValue(item, DocuShareProperties.IsRecordProperty, objChildItem.IsRecord);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Warning, "DocuShare Exporter", "Failed to read IsRecordProperty property. Setting IsRecordProperty property to 'false'", ex);
                AddPropertyValue(item, DocuShareProperties.IsRecordProperty, "false");
            }

            AddPropertyValue(item, DocuShareProperties.TypeNumProperty, objChildItem.TypeNum);
            AddPropertyValue(item, DocuShareProperties.BaseTypeNumProperty, objChildItem.BaseTypeNum);
            AddPropertyValue(item, DocuShareProperties.RootTypeNumProperty, (int)DocushareApiTypes.Bulletin);
            AddTypePropertyValue(item, DocuShareProperties.TypeProperty, objChildItem.Type);
            AddTypePropertyValue(item, DocuShareProperties.BaseTypeProperty, objChildItem.BaseType);
            AddTypePropertyValue(item, DocuShareProperties.RootTypeProperty, "Bulletin");
            AddTypePropertyValue(item, DocuShareProperties.KeywordsProperty, objChildItem.Keywords);
            if (objChildItem.ModifiedByNum == 0 && objChildItem.OwnerNum != 0)
            {
                AddPropertyValue(item, DocuShareProperties.ModifiedByProperty, @"User-" + objChildItem.OwnerNum.ToString());
            }
            else
                AddPropertyValue(item, DocuShareProperties.ModifiedByProperty, @"User-" + objChildItem.ModifiedByNum.ToString());

            if (objChildItem.LockedByNum != 0)
            {
                AddPropertyValue(item, DocuShareProperties.LockedByProperty, @"User-" + objChildItem.LockedByNum.ToString());
            }

            AddCustomProperties(item, objChildItem, (objChildItem.IsCustomType ? objChildItem.typeId : "Topic"));

            list.Add(item);

            // Children are walked only when loading them returns OK; otherwise the array holds
            // just this bulletin.
            if (objChildItem.DSLoadChildren() == (int)GatewayHandlerReturnCode.GwReturnCode_OK)
            {
                IEnumObj enumObj = null;
                try
                {
                    enumObj = (IEnumObj)objChildItem.EnumObjects((int)_EnumChildrenConstants.dsEnumChildrenAll);
                    enumObj.reset();
                    while ((enumObj.NextPos != 0))
                    {
                        // Checked before each child: a stop here returns null rather than the
                        // items gathered so far, and a pause calls WaitOne.
                        if (_psi.StopSignaled)
                        {
                            return null;
                        }
                        if (_psi.PausedSignaled)
                        {
                            WaitOne();
                        }
                        IItemObj child = null;
                        try
                        {
                            child = (IItemObj)enumObj.nextItem;
                            child.AttachGateway(Gateway, true);
                            // The two checks are independent, not else-branches, so a child is
                            // handled by whichever tests it passes.
                            if (child.TypeNum == (int)DocushareApiTypes.Bulletin) // docushare bulletin
                            {
                                // When status updates are off, the no-status and
                                // structure-metadata flags are OR-ed into the child's gateway mode
                                // before its properties load, leaving its other mode bits
                                // unchanged.
                                if (!_customOptions.ShowDocushareStatusUpdate)
                                    child.DSGatewayMode |= (int)(_DSGatewayMode.dsgwNoStatus | _DSGatewayMode.dsgwReportStructureMetadata);
                                child.DSLoadProps();
                                // The nested call uses the same parent folder and this bulletin's
                                // handle, and its whole subtree is appended after the subtrees of
                                // earlier siblings.
                                EcmExporter.Item[] sub = CreateBulletin(child, parent, objChildItem.Handle);
                                // A stop inside the nested call gives null, which ends this one too.
                                if (sub == null)
                                {
                                    return null;
                                }
                                list.AddRange(sub);
                            }
                            if (child.BaseTypeNum == (int)DocushareApiTypes.File) // attachment
                            {
                                if (!_customOptions.ShowDocushareStatusUpdate)
                                    child.DSGatewayMode |= (int)(_DSGatewayMode.dsgwNoStatus | _DSGatewayMode.dsgwReportStructureMetadata);

                                child.DSLoadProps();
                                // The attachment title is the child's raw title, with an empty
                                // second argument and the child's handle as the reference.
                                item.AddAttachment(child.Title, string.Empty, child.Handle);
                            }
                        }
                        finally
                        {
                            // Each child is passed to NAR even when handling it throws; the
                            // exception itself is not caught here and leaves the method.
                            NAR(child);
                            child = null;
                        }
                    }
                }
                finally
                {
                    NAR(enumObj);
                    enumObj = null;
                }
            }

            return list.ToArray();
        }

    }
}
