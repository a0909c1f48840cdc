/*
 * Turns DocuShare workspace, wiki and wiki page items, read through the COM item interfaces, into
 * the exporter's Folder and Document objects with their properties, and writes two SharePoint page
 * templates. CreateWorkspace and CreateWiki copy an item's core properties onto a new folder under
 * the given parent, and add custom properties unless a lite folder is requested. ExportAsAspx
 * builds a document for a wiki page whose content property holds the page title plus the
 * description, with attachment, internal and image links rewritten. It gathers the page's file
 * attachments into a sibling "Attachments of" folder, which it records in _folderToItem. Which
 * content properties it writes depends on _customOptions.ExportedWikiPageLibraryList;
 * CreatePageForWikiPageLibrary writes a wiki page that displays the WikiField field, and
 * CreatePageForPageLibrary writes a publishing page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.XPath;
using DSGATEWAYLib;
using DSITEMENUMLib;
using Talnelio.Common.Branding;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.Interfaces;
using Talnelio.Common.ExecutionReport;
using HtmlAgilityPack;

namespace Talnelio.Common.EcmDocuShareExporter
{
    public partial class EcmDocuShareExporter : PauseAndResume, IEcmXmlStoreExporter, IFolderByIdResolver, ISecurityExporter
    {
        /// <summary>
        /// Returns a new Folder item of workspace specifying its name, values and assigns it to a parent object.
        /// </summary>
        private Folder CreateWorkspace(IItemObj objChildItem, Folder parent, bool getLite)
        {
            // Builds the folder for a workspace item. The name comes from the title after
            // Utils.ClearHtmlTags, checked by GetValidName against the parent. The same cleaned
            // title is stored as the Title property, so the folder name and the Title value start
            // from one text.
            Log.WriteLine(LogLevel.Debug, "DocuShare Exporter", "Creating workspace item Handle: {0}", objChildItem.Handle);
            var name = GetValidName(Utils.ClearHtmlTags(objChildItem.Title), parent, true);
            if (string.IsNullOrEmpty(name))
            {
                // Failed to get name from title, get from property or name
                name = GetValidFilename(objChildItem, parent);
            }
            // The href is derived from the item handle and the property set from the type name
            // plus typeId; both are fixed before any value is added.
            var newFolder = new Folder(parent, name, GetFolderHref(objChildItem.Handle), GetPropertySet(objChildItem.Type,objChildItem.typeId));
            AddPropertyValue(newFolder, DocuShareProperties.TitleProperty, Utils.ClearHtmlTags(objChildItem.Title));
            AddPropertyValue(newFolder, DocuShareProperties.ItemUrlProperty, objChildItem.URL);
            AddPropertyValue(newFolder, DocuShareProperties.HandleProperty, objChildItem.Handle);
            // TdxFolderPath is recorded as an empty string rather than left out.
            AddPropertyValue(newFolder, DocuShareProperties.TdxFolderPath, string.Empty);
            AddPropertyValue(newFolder, DocuShareProperties.DescriptionProperty, Utils.ClearHtmlTags(objChildItem.Description));
            AddPropertyValue(newFolder, DocuShareProperties.KeywordsProperty, objChildItem.Keywords);
            // When OwnerNum is 0 the owner property is skipped; any other number is written as
            // 'User-' plus the number, so 42 gives 'User-42'.
            if (objChildItem.OwnerNum != 0)
            {
                AddPropertyValue(newFolder, DocuShareProperties.OwnerProperty, "User-" + objChildItem.OwnerNum);
            }
            AddPropertyValue(newFolder, DocuShareProperties.SummaryProperty, objChildItem.Summary);
            AddPropertyValue(newFolder, DocuShareProperties.TimeCreatedProperty, objChildItem.TimeCreated);
             // The modified time goes through GetItemTimeModified instead of being read straight
             // off the item.
             AddPropertyValue(newFolder, DocuShareProperties.TimeModifiedProperty, GetItemTimeModified(objChildItem));
            // Reading IsDeclareReady can throw. The catch logs the failure and stores the string
            // 'false', so the folder still gets a value for it. The try also covers the
            // AddPropertyValue call.
            try
            {
                AddPropertyValue(newFolder, DocuShareProperties.IsDeclareReadyProperty, objChildItem.IsDeclareReady);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, "DocuShare Exporter", "Failed to read IsDeclareReady property. Setting IsDeclaredReady property to 'false'", ex);
                AddPropertyValue(newFolder, DocuShareProperties.IsDeclareReadyProperty, "false");
            }
            // IsRecord is guarded the same way, with the same 'false' fallback, so one failing
            // read does not stop the folder from being built.
            try
            {
                AddPropertyValue(newFolder, DocuShareProperties.IsRecordProperty, objChildItem.IsRecord);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, "DocuShare Exporter", "Failed to read IsRecordProperty property. Setting IsRecordProperty property to 'false'", ex);
                AddPropertyValue(newFolder, DocuShareProperties.IsRecordProperty, "false");
            }
            AddPropertyValue(newFolder, DocuShareProperties.TypeNumProperty, objChildItem.TypeNum);
            AddPropertyValue(newFolder, DocuShareProperties.BaseTypeNumProperty, objChildItem.BaseTypeNum);
            // This constant root type number is written next to the 'Workspace' root type name
            // below; CreateWiki uses 21 with 'Wiki' in the same place.
            AddPropertyValue(newFolder, DocuShareProperties.RootTypeNumProperty, (int)DocushareApiTypes.Workspace);
            // Type names go through AddTypePropertyValue, not AddPropertyValue.
            AddTypePropertyValue(newFolder, DocuShareProperties.TypeProperty, objChildItem.Type);
            AddTypePropertyValue(newFolder, DocuShareProperties.BaseTypeProperty, objChildItem.BaseType);
            AddTypePropertyValue(newFolder, DocuShareProperties.RootTypeProperty, "Workspace");
            // Modifier and lock holder follow the owner rule: a number of 0 is skipped, and any
            // other number becomes 'User-' plus the number.
            if (objChildItem.ModifiedByNum != 0)
            {
                AddPropertyValue(newFolder, DocuShareProperties.ModifiedByProperty, "User-" + objChildItem.ModifiedByNum);
            }
            if (objChildItem.LockedByNum != 0)
            {
                AddPropertyValue(newFolder, DocuShareProperties.LockedByProperty, "User-" + objChildItem.LockedByNum);
            }
            // A lite folder gets only the core properties above and is flagged IsLite; a full
            // folder also gets the custom properties of the 'Workspace' type.
            if (!getLite)
            {
                AddCustomProperties(newFolder, objChildItem, "Workspace");
            }
            else
            {
                newFolder.IsLite = true;
            }
            return newFolder;
        }
        /// <summary>
        /// Returns a new Folder item of wiki specifying its name, values and assigns it to a parent object.
        /// </summary>
        private Folder CreateWiki(IItemObj objChildItem, Folder parent, bool getLite)
        {
            // Builds the folder for a wiki item in the same steps as CreateWorkspace. Only the
            // root type number 21, the root type name 'Wiki' and the type name passed to
            // AddCustomProperties differ, so changes to the shared steps must be made in both
            // methods to keep wiki and workspace folders alike.
            Log.WriteLine(LogLevel.Debug, "DocuShare Exporter", "Creating Wiki item Handle: {0}", objChildItem.Handle);
            var name = GetValidName(Utils.ClearHtmlTags(objChildItem.Title), parent, true);
            if (string.IsNullOrEmpty(name))
            {
                // Failed to get name from title, get from property or name
                name = GetValidFilename(objChildItem, parent);
            }
            // The href and property set are derived exactly as for workspaces.
            var newFolder = new Folder(parent, name, GetFolderHref(objChildItem.Handle), GetPropertySet(objChildItem.Type, objChildItem.typeId));
            AddPropertyValue(newFolder, DocuShareProperties.TitleProperty, Utils.ClearHtmlTags(objChildItem.Title));
            AddPropertyValue(newFolder, DocuShareProperties.ItemUrlProperty, objChildItem.URL);
            AddPropertyValue(newFolder, DocuShareProperties.HandleProperty, objChildItem.Handle);
            AddPropertyValue(newFolder, DocuShareProperties.TdxFolderPath, string.Empty);
            AddPropertyValue(newFolder, DocuShareProperties.DescriptionProperty, Utils.ClearHtmlTags(objChildItem.Description));
            AddPropertyValue(newFolder, DocuShareProperties.KeywordsProperty, objChildItem.Keywords);
            // As for workspaces, an owner number of 0 writes nothing and other numbers become
            // 'User-' plus the number.
            if (objChildItem.OwnerNum != 0)
            {
                AddPropertyValue(newFolder, DocuShareProperties.OwnerProperty, "User-" + objChildItem.OwnerNum);
            }
            AddPropertyValue(newFolder, DocuShareProperties.SummaryProperty, objChildItem.Summary);
            AddPropertyValue(newFolder, DocuShareProperties.TimeCreatedProperty, objChildItem.TimeCreated);
            AddPropertyValue(newFolder, DocuShareProperties.TimeModifiedProperty, GetItemTimeModified(objChildItem));
            // Both flag reads are guarded; a failure stores 'false' and is logged, and folder
            // creation goes on.
            try
            {
                AddPropertyValue(newFolder, DocuShareProperties.IsDeclareReadyProperty, objChildItem.IsDeclareReady);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, "DocuShare Exporter", "Failed to read IsDeclareReady property. Setting IsDeclaredReady property to 'false'", ex);
                AddPropertyValue(newFolder, DocuShareProperties.IsDeclareReadyProperty, "false");
            }
            try
            {
                AddPropertyValue(newFolder, DocuShareProperties.IsRecordProperty, objChildItem.IsRecord);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, "DocuShare Exporter", "Failed to read IsRecordProperty property. Setting IsRecordProperty property to 'false'", ex);
                AddPropertyValue(newFolder, DocuShareProperties.IsRecordProperty, "false");
            }
            AddPropertyValue(newFolder, DocuShareProperties.TypeNumProperty, objChildItem.TypeNum);
            AddPropertyValue(newFolder, DocuShareProperties.BaseTypeNumProperty, objChildItem.BaseTypeNum);
            // Root number 21 pairs with the 'Wiki' root type name set below.
            AddPropertyValue(newFolder, DocuShareProperties.RootTypeNumProperty, (int)DocushareApiTypes.WikiLanding);
            AddTypePropertyValue(newFolder, DocuShareProperties.TypeProperty, objChildItem.Type);
            AddTypePropertyValue(newFolder, DocuShareProperties.BaseTypeProperty, objChildItem.BaseType);
            AddTypePropertyValue(newFolder, DocuShareProperties.RootTypeProperty, "Wiki");
            if (objChildItem.ModifiedByNum != 0)
            {
                AddPropertyValue(newFolder, DocuShareProperties.ModifiedByProperty, "User-" + objChildItem.ModifiedByNum);
            }
            if (objChildItem.LockedByNum != 0)
            {
                AddPropertyValue(newFolder, DocuShareProperties.LockedByProperty, "User-" + objChildItem.LockedByNum);
            }
            // A getLite value of true skips the custom properties and marks the folder IsLite.
            if (!getLite)
            {
                AddCustomProperties(newFolder, objChildItem, "Wiki");
            }
            else
            {
                newFolder.IsLite = true;
            }
            return newFolder;
        }
        /// <summary>
        /// Exports aspx file according to parent and child selected.
        /// </summary>
        private Item ExportAsAspx(IItemObj objChildItem, Folder parent)
        {
            // Builds one document for a wiki page and, along the way, the documents for its file
            // attachments. The page body starts as the HTML-encoded title in a paragraph. The page
            // description follows, after links to attachments, internal wiki links and image
            // references have been rewritten. The body then goes into WikiField, or into
            // PageLayout and PageContent, depending on the library option, and its ASCII byte
            // length is stored as the file size.
            StringBuilder WikiFieldcontent=new StringBuilder();
            // Create the document first and add all the custom properties from the wiki page
            string filename = parent.GetUnusedName(objChildItem.Title + ".aspx", objChildItem.Title, ".aspx");
            PropertySet propertySet;
            // Types with no registered property set fall back to the general document set.
            if (!DocuSharePropertySets.AllPropertySets.TryGetValue(objChildItem.Type, out propertySet))
            {
                propertySet = DocuSharePropertySets.DocumentPropertySet;
            }
            // The page-library option needs PageLayout and PageContent in the set, and every other
            // option needs WikiField. Each is added only when it is missing, so the set never
            // holds it twice.
            if (_customOptions.ExportedWikiPageLibraryList == LibraryType.PageLibrary)
            {
                if (!propertySet.Contains(DocuShareProperties.PageLayout))
                {
                    propertySet.AddProperty(DocuShareProperties.PageLayout);
                }
                if (!propertySet.Contains(DocuShareProperties.PageContent))
                {
                    propertySet.AddProperty(DocuShareProperties.PageContent);
                }
            }
            else if (!propertySet.Contains(DocuShareProperties.WikiField))
            {
                propertySet.AddProperty(DocuShareProperties.WikiField);
            }
            // The document itself is built with the set from GetPropertySet, which gains the
            // parent folder name field when that option is on.
            var props = GetPropertySet(objChildItem.Type,objChildItem.typeId);
            if (_customOptions.AddParentFolderNameProperty && !props.Contains(DocuShareProperties.ParentFolderNameProperty))
            {
                props.AddProperty(DocuShareProperties.ParentFolderNameProperty);
            }
            // The page's handle goes into the document, and it also goes into the attachment
            // folder's href below.
            var newDocument = new Document(parent, filename, objChildItem.Handle, props, null, string.Empty, string.Empty, false, false);

            // Update WikiField property and all the wiki properties
            string paraContnet = objChildItem.Title;
            // DSLoadChildren is called before EnumObjects, and its result gates the attachment
            // step. Only a result of 0 lets attachments be read. Any other value leaves the page
            // without an attachment folder, but the description is still rewritten.
            long wikiLoadResult = objChildItem.DSLoadChildren();

            AddPropertyValue(newDocument, DocuShareProperties.TypeNumProperty, objChildItem.TypeNum);
            AddPropertyValue(newDocument, DocuShareProperties.BaseTypeNumProperty, objChildItem.BaseTypeNum);
            // The page is recorded with base type 'WikiPage' and root type 'File' beside the fixed
            // root number 3, the same root pair that attachments get below.
            AddPropertyValue(newDocument, DocuShareProperties.RootTypeNumProperty, (int)DocushareApiTypes.File);
            AddTypePropertyValue(newDocument, DocuShareProperties.TypeProperty, objChildItem.Type);
            AddTypePropertyValue(newDocument, DocuShareProperties.BaseTypeProperty, "WikiPage");
            AddTypePropertyValue(newDocument, DocuShareProperties.RootTypeProperty, "File");
            // Unlike the folders, author and owner are copied as the item reports them, with no
            // 'User-' prefix and no zero check.
            AddPropertyValue(newDocument, DocuShareProperties.AuthorProperty, objChildItem.Author);
            AddPropertyValue(newDocument, DocuShareProperties.OwnerProperty, objChildItem.Owner);
            AddPropertyValue(newDocument, DocuShareProperties.KeywordsProperty, objChildItem.Keywords);
            AddPropertyValue(newDocument, DocuShareProperties.SummaryProperty, objChildItem.Summary);
            AddPropertyValue(newDocument, DocuShareProperties.TdxFolderPath, String.Empty);
            if (_customOptions.AddParentFolderNameProperty)
            {
                AddPropertyValue(newDocument, DocuShareProperties.ParentFolderNameProperty, parent.Name);
            }
            // description is a working copy of the page description. Each rewrite below assigns a
            // new string to it, and only the final text joins the body.
            string description = objChildItem.Description;
            // The folder name is built from the raw title; it is HTML-encoded only where it
            // appears inside image links.
            string attachmentFolder = "Attachments of " + paraContnet;
            List<string> attURL = new List<string>();
            Folder attachmentFold = null;
            // The body always begins with the title as an encoded paragraph; for example, the
            // title 'Q&A' gives '<p>Q&amp;A</p>'.
            WikiFieldcontent.Append("<p>" + WebUtility.HtmlEncode(paraContnet) + "</p>");
            // childItems and attURL are parallel lists: position n of attURL holds the title of
            // the document at position n of childItems, and every add or remove below touches
            // both.
            List<Item> childItems = new List<Item>();
            if(wikiLoadResult==0)
            {              
                // i numbers renamed attachments across the whole page and is not reset per
                // attachment, so successive name clashes get suffixes 1, 2, 3 and so on.
                int i = 1;
                // The filter value 14 is passed to EnumObjects as given, and reset is called
                // before NextPos is first read.
                IEnumObj enumObj = (IEnumObj)objChildItem.EnumObjects(14);
                enumObj.reset();
                // itemDictionary maps each attachment document to the name it had when it was
                // added. It is read only by the rename step.
                Dictionary<Item, string> itemDictionary = new Dictionary<Item, string>();
                // titlecheck holds the last title that was new to attURL when it was seen. A later
                // attachment with a different name but the same title is treated as a replacement
                // only when its title matches this value.
                string titlecheck=string.Empty;                
                bool isExists = false;                
                while (enumObj.NextPos != 0)
                {
                    // The attachment folder is created on the first pass, before the child's type
                    // is known, so a page whose children are all skipped still gets an empty
                    // folder. The folder shares the page handle for its href and uses the parent's
                    // property set.
                    if (attachmentFold == null)
                    {
                        attachmentFold = new Folder(parent, attachmentFolder, GetFolderHref(objChildItem.Handle), parent.PropertySet);
                        AddPropertyValue(attachmentFold, DocuShareProperties.TypeNumProperty, objChildItem.TypeNum);
                        AddPropertyValue(attachmentFold, DocuShareProperties.BaseTypeNumProperty, objChildItem.BaseTypeNum);
                        AddPropertyValue(attachmentFold, DocuShareProperties.RootTypeNumProperty, (int)DocushareApiTypes.WikiPage);
                        AddPropertyValue(attachmentFold, DocuShareProperties.HandleProperty, objChildItem.Handle);
                        AddTypePropertyValue(attachmentFold, DocuShareProperties.TypeProperty, objChildItem.Type);
                        AddTypePropertyValue(attachmentFold, DocuShareProperties.BaseTypeProperty, objChildItem.BaseType);
                        AddTypePropertyValue(attachmentFold, DocuShareProperties.RootTypeProperty, "WikiPage");
                        AddPropertyValue(attachmentFold, DocuShareProperties.TdxFolderPath, string.Empty);
                    }
                    try
                    {
                        // All per-child work is inside this try, so a failing child is logged and
                        // the loop moves on to the next one.
                        IItemObj childObject = enumObj.nextItem;                        
                        // The child is attached to the exporter's Gateway, and the 0x2000 bit is
                        // ORed into its excluded core properties without clearing bits already
                        // set.
                        childObject.AttachGateway(Gateway, true);                        
                        childObject.ExcludedCoreProps = childObject.ExcludedCoreProps | 0x2000;
                        // Only children with base type number 3 become attachment documents; other
                        // children are passed over without a log entry.
                        if (childObject.BaseTypeNum == (int)DocushareApiTypes.File)
                        {
                            /*
                             *  Bugfix:IDSMIGUTIL::ExportDocument() works with this value. DSGatewayMode connection to work mode is set.
                             */
                            childObject.DSGatewayMode |= 65537;
                            // DSLoadProps comes after the gateway mode change.
                            childObject.DSLoadProps();
                            // Attachments always use the 'Document' property set, whatever their
                            // own type, plus the parent folder name field when that option is on.
                            var attachmentProps = GetPropertySet("Document", null);
                            if (_customOptions.AddParentFolderNameProperty && !attachmentProps.Contains(DocuShareProperties.ParentFolderNameProperty))
                            {
                                attachmentProps.AddProperty(DocuShareProperties.ParentFolderNameProperty);
                            }
                            // The attachment name comes from GetValidName, checked against the
                            // attachment folder. The duplicate handling below may overwrite it
                            // with the child's raw Name.
                            var attachmentDocument = new Document(attachmentFold, GetValidName(childObject.Name, attachmentFold, true), childObject.Handle, attachmentProps, null, string.Empty, string.Empty, true, true);
                            // The first attachment skips all duplicate checks and is added
                            // directly below.
                            if (childItems.Count > 0)
                            {
                                // When title and name are equal (String.Compare, case-sensitive
                                // and culture-aware), an earlier attachment with the same title is
                                // replaced. Its entries leave both lists, the new document is
                                // appended, and isExists stops the later step from adding it
                                // again.
                                if (String.Compare(childObject.Title, childObject.Name) == 0)
                                {
                                    #region Duplicate
                                    int index = attURL.IndexOf(childObject.Title);
                                    if (index > -1)
                                    {
                                        childItems.RemoveAt(index);
                                        attURL.RemoveAt(index);
                                        string name = childObject.Name;
                                        attachmentDocument.Name = name;
                                        childItems.Add(attachmentDocument);
                                        attURL.Add(childObject.Title);
                                        isExists = true;
                                    }                                
                                    else
                                    {
                                        // No earlier title match means the attachment is new and
                                        // will be added below.
                                        isExists = false;
                                    }
                                    #endregion
                                }
                                else
                                {
                                    // The title differs from the name and is already listed. It is
                                    // replaced only if it equals titlecheck; otherwise nothing
                                    // changes here, and isExists keeps its value from the previous
                                    // attachment.
                                    if (attURL.Contains(childObject.Title))
                                    {
                                        if (titlecheck == childObject.Title)
                                        {
                                            #region Duplicate
                                            int index = attURL.IndexOf(childObject.Title);
                                            if (index > -1)
                                            {
                                                childItems.RemoveAt(index);
                                                attURL.RemoveAt(index);
                                                string name = childObject.Name;
                                                attachmentDocument.Name = name;
                                                childItems.Add(attachmentDocument);
                                                attURL.Add(childObject.Title);
                                                // Both the execution report and the log record that
                                                // only one of the same-titled attachments is kept.
                                                _executionReport.AddEntry(ExecutionReportEntryType.Warning, "Duplicate title of attachments is found {0} and only one attachment is exported because both file has same content ", childObject.Title);
                                                Log.WriteLine(LogLevel.Error, "DocuShare Exporter", "Duplicate title is found {0}", childObject.Title);
                                            }
                                            isExists = true;
                                            #endregion
                                        }
                                    }
                                    else
                                    {
                                        // For a new title, the name is checked against the names
                                        // of all earlier attachments.
                                        if (attURL.Count > 0)
                                        {
                                            // Names without a dot, or starting with one, give a
                                            // position of -1 or 0 and are never renumbered.
                                            int position = attachmentDocument.Name.LastIndexOf('.');
                                            string iCount = string.Empty;
                                            if (position > 0)
                                            {
                                                string exten = attachmentDocument.Name.Substring(position);
                                                #region :ForDuplicate
                                                // Each stored name that contains the current name as
                                                // a substring triggers a rename to base + i +
                                                // extension. For example, with i at 1, 'report.pdf'
                                                // found among earlier names becomes 'report1.pdf'
                                                // and i becomes 2. Later stored names are compared
                                                // with the renamed value.
                                                foreach (string item in itemDictionary.Values)
                                                {
                                                    if (item.Contains(attachmentDocument.Name))
                                                    {
                                                        iCount = attachmentDocument.Name.Substring(0, position);
                                                        iCount = iCount + i + exten;
                                                        attachmentDocument.Name = iCount;
                                                        i++;
                                                    }
                                                }
                                                #endregion
                                                // The test uses the page-wide counter, so it is true
                                                // once any attachment of this page has been renamed.
                                                if (i > 1)
                                                {
                                                    Log.WriteLine(LogLevel.Error, "DocuShare Exporter", "Duplicate attachments  name count are {0}", i);
                                                    _executionReport.AddEntry(ExecutionReportEntryType.Warning, "Duplicate title of attachments is found {0}  with different filename  file has same content ", childObject.Title);
                                                }
                                            }
                                            isExists = false;
                                        }
                                    }
                                }
                            }
                            // This attachment's '[[Title]]' marker in the description becomes an
                            // anchor to its URL followed by '<hr>', with URL and title
                            // HTML-encoded. For example, '[[a.pdf]]' becomes <a href ="URL"> a.pdf
                            // </a><hr>.
                            string itemURL = childObject.URL;
                            string url = "<a href =\"" + WebUtility.HtmlEncode(itemURL) + "\"> " + WebUtility.HtmlEncode(childObject.Title) + " </a>";
                            description = description.Replace("[[" + childObject.Title + "]]", url + "<hr>");
                            // A title not yet in attURL becomes the new titlecheck. A title
                            // already listed, including one just re-added by a replacement above,
                            // only adds a report warning.
                            if (!attURL.Contains(childObject.Title))
                            {
                                titlecheck = childObject.Title;
                            }
                            else
                            {
                                _executionReport.AddEntry(ExecutionReportEntryType.Warning, "Duplicate title of attachments is found {0} and only one attachment is exported because both file has same content ", childObject.Title);
                            }
                            // isExists is set true only by the two replacements, which have
                            // already appended the document; when no branch above sets it, it
                            // keeps the previous attachment's value.
                            if (!isExists)
                            {
                                childItems.Add(attachmentDocument);
                                attURL.Add(childObject.Title);
                            }
                            // Every processed attachment, kept or not, is recorded with its name
                            // after any rename, so later attachments are compared against it.
                            itemDictionary.Add(attachmentDocument, attachmentDocument.Name);                            
                            AddPropertyValue(attachmentDocument, DocuShareProperties.ItemUrlProperty, childObject.URL);
                            // The child URL serves as both item URL and version URL.
                            AddPropertyValue(attachmentDocument, DocuShareProperties.VersionUrlProperty, childObject.URL);
                            AddPropertyValue(attachmentDocument, DocuShareProperties.TypeNumProperty, childObject.TypeNum);
                            AddPropertyValue(attachmentDocument, DocuShareProperties.BaseTypeNumProperty, childObject.BaseTypeNum);
                            AddPropertyValue(attachmentDocument, DocuShareProperties.RootTypeNumProperty, (int)DocushareApiTypes.File);
                            AddTypePropertyValue(attachmentDocument, DocuShareProperties.TypeProperty, childObject.Type);
                            AddTypePropertyValue(attachmentDocument, DocuShareProperties.BaseTypeProperty, childObject.BaseType);
                            AddTypePropertyValue(attachmentDocument, DocuShareProperties.RootTypeProperty, "File");
                            // File size comes from the child's Length, and HandleNum comes from
                            // the wiki page rather than the child.
                            AddPropertyValue(attachmentDocument, DocuShareProperties.FileSizeProperty, childObject.Length);
                            AddPropertyValue(attachmentDocument, DocuShareProperties.HandleNum, objChildItem.HandleNum);
                            AddPropertyValue(attachmentDocument, DocuShareProperties.TimeCreatedProperty, childObject.TimeCreated);
                            AddPropertyValue(attachmentDocument, DocuShareProperties.TimeModifiedProperty, childObject.TimeModified);
                            AddPropertyValue(attachmentDocument, DocuShareProperties.TdxFolderPath, String.Empty);
                            if (_customOptions.AddParentFolderNameProperty)
                            {
                                AddPropertyValue(attachmentDocument, DocuShareProperties.ParentFolderNameProperty, parent.Name);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure for one child is logged with the page title and the load
                        // result, and enumeration continues.
                        Log.WriteLine(LogLevel.Error, "DocuShare Exporter", "Failed loading attachment file of {0}. Error code: {1}", paraContnet, wikiLoadResult.ToString(), ex);
                    }
                }                                
            }            
            // The folder is registered with its list of kept attachments only when it was created,
            // that is, when the enumeration had at least one item.
            if (attachmentFold != null)
            {
                _folderToItem.Add(attachmentFold,childItems);
            }            
            // Internal wiki links found by InteternalLink are given an explicit label equal to
            // their target; for example, '[[Home]]' becomes '[[Home|Home]]'. Matches come from the
            // description as it was when the loop began. Each replacement changes every equal
            // occurrence in the current text, and attachment markers replaced above are no longer
            // there.
            foreach (Match match in InteternalLink.Matches(description))
            {
                if (match.Groups[0].Value.Contains("[["))
                {
                    string replace = match.Groups[0].Value;
                    // The match must have ']]' after '[['. If ']]' is missing, position1 is -1 and
                    // Substring throws, and nothing here catches it.
                    int position = replace.IndexOf("[[");
                    int position1 = replace.IndexOf("]]");
                    if (position > -1)
                    {
                        string link = replace.Substring(position + 2, position1 - position - 2);
                        replace = replace.Replace(link, link + "|" + link);
                        description = description.Replace(match.Groups[0].Value, replace);
                    }
                }
            }

            // The rewritten description follows the title paragraph, with every '----' removed.
            WikiFieldcontent.Append(description.Replace("----", string.Empty));            
            
            // Image references found by ImageLink anywhere in the body, title paragraph included,
            // each become an <Img> tag under the attachment folder, followed by '<hr>'. The file
            // name is the text between the first ':' and the first '}' of the match. For example,
            // '{{Image:chart.png}}' on a page titled 'Plan' yields the source
            // '{#LIST:URL}/Attachments of Plan/chart.png'. Only the folder part is HTML-encoded,
            // and a match without ':' is left unchanged.
            foreach (Match match in ImageLink.Matches(WikiFieldcontent.ToString()))
            {
                int position1=match.Groups[0].Value.IndexOf(":");
                int position=match.Groups[0].Value.IndexOf("}");
                if (position1 > -1)
                {
                    string content = match.Groups[0].Value.Substring(position1+1,position-position1-1);
                    WikiFieldcontent = WikiFieldcontent.Replace(match.Groups[0].Value, "<Img Src=\"{#LIST:URL}/"+WebUtility.HtmlEncode(attachmentFolder)+"/"+content+"\"><hr>");
                }
            }
            // The body goes to WikiField when the library option is 0, and to PageContent with the
            // fixed layout 'EnterpriseWiki.aspx' for page libraries. Any other option value gets
            // neither, only the size and the custom properties.
            if (_customOptions.ExportedWikiPageLibraryList == 0)
            {
                AddPropertyValue(newDocument, DocuShareProperties.WikiField,WikiFieldcontent);
            }
            if (_customOptions.ExportedWikiPageLibraryList == LibraryType.PageLibrary)
            {
                AddPropertyValue(newDocument, DocuShareProperties.PageLayout, "EnterpriseWiki.aspx");
                AddPropertyValue(newDocument, DocuShareProperties.PageContent, WikiFieldcontent);
            }
            // Size is the ASCII byte count of the body, which equals its character count because
            // ASCII encoding writes one byte per character; for example, '<p>Home</p>' gives 11.
            AddPropertyValue(newDocument, DocuShareProperties.FileSizeProperty, Encoding.ASCII.GetBytes(WikiFieldcontent.ToString()).Length);
            // Custom properties are read under the item's typeId for custom types and under
            // 'Document' otherwise.
            AddCustomProperties(newDocument, objChildItem, objChildItem.IsCustomType ? objChildItem.typeId : "Document");
            return newDocument;
        }

        /// <summary>
        /// Creates .aspx page for Wiki Page library.
        /// </summary>
        /// <param name="tempPath"></param>
        private void CreatePageForWikiPageLibrary(string tempPath)
        {
            // Writes a fixed SharePoint wiki page to tempPath, creating the file or overwriting an
            // existing one. The page holds no content of its own; it shows the item's WikiField
            // field, which ExportAsAspx fills when the library option is 0. Errors while writing
            // are logged and rethrown, and a failure of File.Create itself happens outside the try
            // and reaches the caller too.
            using (FileStream fs = File.Create(tempPath))
            {
                try
                {
                    // The writer uses its default UTF-8 encoding. Disposing the writer also closes
                    // fs, so the later fs.Close call finds the stream already closed, which Close
                    // tolerates.
                    using (StreamWriter sw = new StreamWriter(fs))
                    {
                        sw.WriteLine("<%@ Assembly Name='Microsoft.SharePoint, Version=14.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c'%>");
                        sw.WriteLine("<%@ Page Language='C#' Inherits='Microsoft.SharePoint.WebPartPages.WikiEditPage' MasterPageFile='~masterurl/default.master'%>");
                        sw.WriteLine("<%@ Import Namespace='Microsoft.SharePoint.WebPartPages' %> ");
                        sw.WriteLine("<%@ Register Tagprefix='SharePoint' Namespace='Microsoft.SharePoint.WebControls' Assembly='Microsoft.SharePoint, Version=14.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c' %>");
                        sw.WriteLine("<%@ Register Tagprefix='Utilities' Namespace='Microsoft.SharePoint.Utilities' Assembly='Microsoft.SharePoint, Version=14.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c' %>");
                        sw.WriteLine("<%@ Import Namespace='Microsoft.SharePoint' %>");
                        sw.WriteLine("<%@ Assembly Name='Microsoft.Web.CommandUI, Version=14.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c' %>");
                        sw.WriteLine("<%@ Register Tagprefix='WebPartPages' Namespace='Microsoft.SharePoint.WebPartPages' Assembly='Microsoft.SharePoint, Version=14.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c'%>");
                        sw.WriteLine("<asp:Content ContentPlaceHolderId= 'PlaceHolderPageTitle' runat='server'>");
                        sw.WriteLine("<SharePoint:ProjectProperty Property='Title' runat='server'/> - <SharePoint:ListItemProperty runat='server'/>");
                        sw.WriteLine("</asp:Content><asp:Content ContentPlaceHolderId='PlaceHolderPageTitleInTitleArea' runat='server'>");
                        sw.WriteLine("<span><SharePoint:DocumentFolderName runat='server' id='PageFolderName' AppendSeparatorArrow = 'true' />");
                        sw.WriteLine("</span> <span class='ms-WikiPageNameEditor-Display' id='wikiPageNameDisplay' runat='server'>");
                        sw.WriteLine("<SharePoint:ListItemProperty runat='server'/>");
                        sw.WriteLine("</span><span class='ms-WikiPageNameEditor-Edit' style='display:none;' id='wikiPageNameEdit' runat='server'>");
                        sw.WriteLine("<asp:TextBox id='wikiPageNameEditTextBox' runat='server' />");
                        sw.WriteLine("</span></asp:Content><asp:Content ContentPlaceHolderId='PlaceHolderPageDescription' runat='server'>");
                        sw.WriteLine("<SharePoint:UIVersionedContent runat='server' UIVersion='4'>");
                        sw.WriteLine("<ContentTemplate><SharePoint:ProjectProperty Property='Description' runat='server'/>");
                        sw.WriteLine("</ContentTemplate></SharePoint:UIVersionedContent>");
                        sw.WriteLine("</asp:Content><asp:Content ContentPlaceHolderId='PlaceHolderPageImage' runat='server'><SharePoint:AlphaImage");
                        sw.WriteLine("ID=onetidtpweb1 Src='/_layouts/images/wiki.png' Width=145 Height=54 Alt='' Runat='server' /></asp:Content>");
                        sw.WriteLine("<asp:Content ContentPlaceHolderId='PlaceHolderAdditionalPageHead' runat='server'>");
                        sw.WriteLine("<meta name='CollaborationServer' content='SharePoint Team Web Site' />");
                        sw.WriteLine("<script type='text/javascript'>var navBarHelpOverrideKey = 'WSSEndUser';");
                        sw.WriteLine("</script><SharePoint:RssLink runat='server' />");
                        sw.WriteLine("<SharePoint:UIVersionedContent UIVersion='4' runat='server'><ContentTemplate>");
                        sw.WriteLine("<SharePoint:CssRegistration runat='server' Name='wiki.css' />");
                        sw.WriteLine("</ContentTemplate></SharePoint:UIVersionedContent>");
                        sw.WriteLine("</asp:Content><asp:Content ContentPlaceHolderId='PlaceHolderMiniConsole' runat='server'>");
                        sw.WriteLine("<SharePoint:FormComponent TemplateName='WikiMiniConsole' ControlMode='Display' runat='server' id='WikiMiniConsole'/>");
                        sw.WriteLine("</asp:Content><asp:Content ContentPlaceHolderId='PlaceHolderLeftActions' runat='server'>");
                        sw.WriteLine("<SharePoint:RecentChangesMenu runat='server' id='RecentChanges'/>");
                        sw.WriteLine("</asp:Content><asp:Content ContentPlaceHolderId='PlaceHolderMain' runat='server'>");
                        sw.WriteLine("<SharePoint:UIVersionedContent runat='server' UIVersion='3' Id='PlaceHolderWebDescription'>");
                        sw.WriteLine("<ContentTemplate><div class='ms-webpartpagedescription'><SharePoint:ProjectProperty Property='Description' runat='server'/></div>");
                        sw.WriteLine("</ContentTemplate></SharePoint:UIVersionedContent>");
                        sw.WriteLine("<asp:UpdatePanel  id='updatePanel' runat='server'  UpdateMode='Conditional'");
                        sw.WriteLine("ChildrenAsTriggers='false'> <ContentTemplate><SharePoint:VersionedPlaceHolder UIVersion='4' runat='server'>");
                        sw.WriteLine("<SharePoint:SPRibbonButton id='btnWikiEdit' RibbonCommand='Ribbon.WikiPageTab.EditAndCheckout.SaveEdit.Menu.SaveEdit.Edit'");
                        sw.WriteLine("runat='server' Text='edit'/><SharePoint:SPRibbonButton id='btnWikiSave'");
                        sw.WriteLine("RibbonCommand='Ribbon.WikiPageTab.EditAndCheckout.SaveEdit.Menu.SaveEdit.SaveAndStop'");
                        sw.WriteLine("runat='server' Text='edit'/ > <SharePoint:SPRibbonButton id='btnWikiRevert'");
                        sw.WriteLine("RibbonCommand='Ribbon.WikiPageTab.EditAndCheckout.SaveEdit.Menu.SaveEdit.Revert'");
                        sw.WriteLine(" runat='server' Text='Revert'/>  </SharePoint:VersionedPlaceHolder>");
                        // This field binding ties the page to the WikiField property.
                        sw.WriteLine("<SharePoint:EmbeddedFormField id='WikiField' FieldName='WikiField' ControlMode='Display' runat='server'/>");
                        sw.WriteLine("<WebPartPages:WebPartZone runat='server' ID='Bottom' Title='loc:Bottom' /> </ContentTemplate>");
                        sw.WriteLine("<Triggers><asp:PostBackTrigger ControlID='WikiField' /> <asp:PostBackTrigger ControlID='btnWikiRevert' />");
                        sw.WriteLine("<asp:PostBackTrigger ControlID='btnWikiSave' />	</Triggers> </asp:UpdatePanel> </asp:Content>");
                        sw.Flush();
                        sw.Close();
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.Error, "DocuShare Exporter", "Failed to create .aspx file at location {0}", tempPath, ex);
                    throw;
                }
                fs.Close();
            }
        }
       
        /// <summary>
        /// Creates page .aspx for page library.
        /// </summary>
        /// <param name="tempPath"></param>
        public void CreatePageForPageLibrary(string tempPath,string pageName)
        {
            // Writes a publishing page to tempPath, overwriting any existing file, with the
            // content type 'Enterprise Wiki Page' and the page name as its title. pageName is
            // HTML-encoded, so 'R&D' is written as 'R&amp;D', and a null name leaves the title
            // empty. As in CreatePageForWikiPageLibrary, writing errors are logged and rethrown,
            // and a failing File.Create reaches the caller too.
            using (FileStream fs = File.Create(tempPath))
            {
                try
                {
                    using (StreamWriter sw = new StreamWriter(fs))
                    {

                        sw.WriteLine(" <%@ Page Inherits='Microsoft.SharePoint.Publishing.TemplateRedirectionPage,Microsoft.SharePoint.Publishing,");
                        sw.WriteLine(" Version=14.0.0.0,Culture=neutral,PublicKeyToken=71e9bce111e9429c' %>");
                        sw.WriteLine("<%@ Reference VirtualPath='~TemplatePageUrl'%> <%@ Reference VirtualPath='~masterurl/custom.master' %>");
                        sw.WriteLine("<%@ Register Tagprefix='SharePoint' Namespace='Microsoft.SharePoint.WebControls' Assembly='Microsoft.SharePoint,");
                        sw.WriteLine("Version=14.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c' %>");
                        sw.WriteLine("<html xmlns:mso='urn:schemas-microsoft-com:office:office' xmlns:msdt='uuid:C2F41010-65B3-11d1-A29F-00AA00C14882'>");
                        sw.WriteLine("<head><!--[if gte mso 9]><xml> <mso:CustomDocumentProperties>");
                        sw.WriteLine("<mso:PublishingPageContent msdt:dt='string'>");
                        sw.WriteLine("<mso:HeaderStyleDefinitions msdt:dt='string'></mso:HeaderStyleDefinitions>");
                        sw.WriteLine("<mso:RedirectURL msdt:dt='string'></mso:RedirectURL>");
                        sw.WriteLine("<mso:ContentType msdt:dt='string'>Enterprise Wiki Page</mso:ContentType>");
                        // The layout element is left empty; in page library mode ExportAsAspx
                        // supplies 'EnterpriseWiki.aspx' through the PageLayout property.
                        sw.WriteLine("<mso:PublishingPageLayout msdt:dt='string'></mso:PublishingPageLayout>");
                        sw.WriteLine("</mso:CustomDocumentProperties></xml><![endif]-->");
                        sw.WriteLine("<title>"+WebUtility.HtmlEncode(pageName)+"</title></head>");
                        // Close flushes the writer before closing it, and it closes fs as well.
                        sw.Close();
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.Error, "DocuShare Exporter", "Failed to create .aspx file at location {0}", tempPath, ex);
                    throw;
                }
                fs.Close();
            }
        }
    }
};
