/*
 * Builds export items for wiki pages and weblog entries from server COM item objects, fills their
 * standard and custom properties, and reads access control lists for items and folders.
 * CreateWeblogEntry and CreateWikiPage both call AddCustomProperties, which gets values from
 * GetCustomPropertiesValues. That method first passes a typed placeholder for each configured
 * custom property to the item object, then loads the item's properties once, then reads each value
 * back and turns choice indexes into choice text. The _customOptions object, set through
 * CustomOptions or CustomOptionsData, decides whether comments, custom properties, expired items
 * and security are exported and whether status updates show. Weblog comment items are collected in
 * the shared _folderToItem map, and renamed property ids are resolved through the shared
 * _renamedCustomPropertiesIds map that RenamePropertyId fills.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Text;
using DSGATEWAYLib;
using DSITEMENUMLib;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.DbHandler;
using Talnelio.Common.EcmExporter.Interfaces;
using Talnelio.Common.EcmExporterWizard;
using Talnelio.Common.ExecutionReport;
using StringWriter = System.IO.StringWriter;
using File = System.IO.File;
using DSServerMap;

namespace Talnelio.Common.EcmDocuShareExporter
{
    public partial class EcmDocuShareExporter : PauseAndResume,  IEcmXmlStoreExporter, IFolderByIdResolver, ISecurityExporter
    {
        #region Create items methods

        /// <summary>
        /// Builds the item for one weblog entry under its weblog folder. The name is the title plus
        /// the handle number, and the reference id is "WeblogEntry-" plus the handle number, so
        /// entries with equal titles still get distinct names. GetACLUsingAPI later strips that
        /// prefix from the item's Href to find the entry again. For handle number 42 titled "News",
        /// the item is named "News-42" with reference id "WeblogEntry-42".
        /// </summary>
        private Item CreateWeblogEntry(IItemObj objChildItem, Folder parent, string handle)
        {
            Log.WriteLine(LogLevel.Info, "DocuShare Exporter", "Creating weblog entry item Handle: {0}", objChildItem.Handle);

            string refId = "WeblogEntry-" + objChildItem.HandleNum;
            DataItem weblogEntry = new DataItem(parent, objChildItem.Title + "-" + objChildItem.HandleNum, refId, GetPropertySet(objChildItem.Type, objChildItem.typeId), refId, handle);
            AddPropertyValue(weblogEntry, DocuShareProperties.BodyProperty, objChildItem.Description);
            // Owner, modifier and locker are stored as "User-" plus the user number, and only when
            // that number is nonzero. An entry without one gets no value for that property.
            if (objChildItem.OwnerNum != 0)
            {
                AddPropertyValue(weblogEntry, DocuShareProperties.OwnerProperty
                    , "User-" + objChildItem.OwnerNum);
            }
            AddPropertyValue(weblogEntry, DocuShareProperties.SummaryProperty, objChildItem.Summary);
            AddPropertyValue(weblogEntry, DocuShareProperties.TimeCreatedProperty, objChildItem.TimeCreated);
            AddPropertyValue(weblogEntry, DocuShareProperties.TimeModifiedProperty, GetItemTimeModified(objChildItem));
            AddPropertyValue(weblogEntry, DocuShareProperties.TitleProperty, Utils.ClearHtmlTags(objChildItem.Title) + "-" + objChildItem.HandleNum);
            // The URL segment "/Type16-<handle number>" is rewritten to the new reference id: for
            // handle number 42, ".../Type16-42" becomes ".../WeblogEntry-42". A URL without that
            // segment is kept as it is.
            AddPropertyValue(weblogEntry, DocuShareProperties.ItemUrlProperty, 
                objChildItem.URL.Replace("/Type16-" + objChildItem.HandleNum, "/" + refId));
            AddPropertyValue(weblogEntry, DocuShareProperties.HandleProperty, objChildItem.Handle);
            AddPropertyValue(weblogEntry, DocuShareProperties.TdxFolderPath, string.Empty);

            // Reading IsDeclareReady from the server object can throw. The entry is still exported
            // with "false" stored instead, and the failure is only logged. IsRecord below is
            // handled the same way.
            try
            {
                AddPropertyValue(weblogEntry, DocuShareProperties.IsDeclareReadyProperty, objChildItem.IsDeclareReady);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, "DocuShare Exporter", "Failed to read IsDeclareReady property. Setting IsDeclaredReady property to 'false'", ex);
                AddPropertyValue(weblogEntry, DocuShareProperties.IsDeclareReadyProperty, "false");
            }

            try
            {
                AddPropertyValue(weblogEntry, DocuShareProperties.IsRecordProperty, objChildItem.IsRecord);

            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, "DocuShare Exporter", "Failed to read IsRecordProperty property. Setting IsRecordProperty property to 'false'", ex);
                AddPropertyValue(weblogEntry, DocuShareProperties.IsRecordProperty, "false");
            }

            AddPropertyValue(weblogEntry, DocuShareProperties.TypeNumProperty,
                             objChildItem.TypeNum);
            AddPropertyValue(weblogEntry, DocuShareProperties.BaseTypeNumProperty,
                             objChildItem.BaseTypeNum);
            // Root type number 33 and root type "Weblog Entry" are fixed values for every weblog
            // entry and are not read from the server object.
            AddPropertyValue(weblogEntry, DocuShareProperties.RootTypeNumProperty,
                             33);
            AddTypePropertyValue(weblogEntry, DocuShareProperties.TypeProperty,
                             objChildItem.Type);
            AddTypePropertyValue(weblogEntry, DocuShareProperties.BaseTypeProperty,
                             objChildItem.BaseType);
            AddTypePropertyValue(weblogEntry, DocuShareProperties.RootTypeProperty,
                             "Weblog Entry");
            if (objChildItem.ModifiedByNum != 0)
            {
                AddPropertyValue(weblogEntry, DocuShareProperties.ModifiedByProperty,
                                 "User-" + objChildItem.ModifiedByNum);
            }
            if (objChildItem.LockedByNum != 0)
            {

                AddPropertyValue(weblogEntry, DocuShareProperties.LockedByProperty
                    , "User-" + objChildItem.LockedByNum);
            }

            // The id "Weblog Entry" selects which custom property list is used. It also makes
            // GetCustomPropertiesValues strip two extra characters from prefixed ids instead of
            // one.
            AddCustomProperties(weblogEntry, objChildItem, "Weblog Entry");

            // Comments are exported only when the option is on and the weblog folder has a
            // comments folder in _webLogToWebLogEntryComments. Otherwise the entry is returned
            // without them.
            if (_customOptions.ExportWeblogComments)
            {
                Folder weblogComments;
                _webLogToWebLogEntryComments.TryGetValue(parent, out weblogComments);

                if (weblogComments != null)
                {
                    // Each entry gets its own subfolder inside the comments folder, named from a
                    // valid form of the entry's name. An existing subfolder with that name is
                    // reused, so repeated calls for the same entry don't add a second folder.
                    string title = GetValidName(weblogEntry.Name, parent, true);
                    Folder newWeblogcomments;
                    if (!ifitemexist(weblogComments, title))
                    {
                        newWeblogcomments = new Folder(weblogComments, title, weblogComments.Path + "/" + title, weblogComments.PropertySet);
                        newWeblogcomments.Exported = true;
                    }
                    else
                    {
                        newWeblogcomments = weblogComments.GetSubfolderByName(title);
                    }
                    // Every comment handle number found for the entry becomes a data item in that
                    // subfolder, created with the entry passed alongside.
                    var commentsHandles = FindCommentHandleNumbersOfWebLogEntry(objChildItem.HandleNum);
                    var comentsItmes = new List<Item>();
                    foreach (var commentsHandle in commentsHandles)
                    {
                        comentsItmes.Add(CreateDataItemFromWebLogEntryNum(commentsHandle, newWeblogcomments, weblogEntry));

                    }
                    List<Item> relatedItems;
                    // The comment items are merged into the list kept for the comments folder
                    // itself, not the per-entry subfolder. Items already in the list are skipped,
                    // and a new list is stored if the folder has none yet.
                    if (_folderToItem.TryGetValue(weblogComments, out relatedItems))
                    {
                        foreach (var comentsItme in comentsItmes.ToArray())
                        {
                            if (!relatedItems.Contains(comentsItme))
                            {
                                relatedItems.Add(comentsItme);
                            }
                        }
                    }
                    else
                    {
                        _folderToItem.Add(weblogComments, comentsItmes);
                    }
                }
            }

            return weblogEntry;
        }

        /// <summary>
        /// Builds the data item for a wiki page, with the server handle as its reference id. It
        /// adds standard and custom properties, then adds each child whose base type number is 3 as
        /// an attachment.
        /// </summary>
        private DataItem CreateWikiPage(IItemObj objChildItem, Folder parent, string handle)
        {
            var properties = GetPropertySet(objChildItem.Type, objChildItem.typeId);
            // The parent folder name property is added to the page's property set only when the
            // option is on and the set doesn't hold it yet, so it is never added twice. Its value
            // is set further down under the same option.
            if (_customOptions.AddParentFolderNameProperty && !properties.Contains(DocuShareProperties.ParentFolderNameProperty))
            {
                properties.AddProperty(DocuShareProperties.ParentFolderNameProperty);
            }

            DataItem wikipage = new DataItem(parent, objChildItem.Title, objChildItem.Handle, properties, objChildItem.Handle, handle);
            AddPropertyValue(wikipage, DocuShareProperties.TdxFolderPath, string.Empty);
            AddPropertyValue(wikipage, DocuShareProperties.DescriptionProperty, objChildItem.Description);
            AddPropertyValue(wikipage, DocuShareProperties.KeywordsProperty, objChildItem.Keywords);
            // Unlike weblog entries, owner and modified-by hold the values read from the server
            // object directly, not "User-" numbers.
            AddPropertyValue(wikipage, DocuShareProperties.OwnerProperty, objChildItem.Owner);
            AddPropertyValue(wikipage, DocuShareProperties.SummaryProperty, objChildItem.Summary);
            AddPropertyValue(wikipage, DocuShareProperties.TimeCreatedProperty, objChildItem.TimeCreated);
            AddPropertyValue(wikipage, DocuShareProperties.TimeModifiedProperty, GetItemTimeModified(objChildItem));
            AddPropertyValue(wikipage, DocuShareProperties.TitleProperty, Utils.ClearHtmlTags(objChildItem.Title));
            AddPropertyValue(wikipage, DocuShareProperties.ItemUrlProperty, objChildItem.URL);

            try
            {
                AddPropertyValue(wikipage, DocuShareProperties.IsDeclareReadyProperty, objChildItem.IsDeclareReady);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, "DocuShare Exporter", "Failed to read IsDeclareReady property. Setting IsDeclaredReady property to 'false'", ex);
                AddPropertyValue(wikipage, DocuShareProperties.IsDeclareReadyProperty, "false");
            }

            try
            {
                AddPropertyValue(wikipage, DocuShareProperties.IsRecordProperty, objChildItem.IsRecord);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, "DocuShare Exporter", "Failed to read IsRecordProperty property. Setting IsRecordProperty property to 'false'", ex);
                AddPropertyValue(wikipage, DocuShareProperties.IsRecordProperty, "false");
            }

            AddPropertyValue(wikipage, DocuShareProperties.TypeNumProperty, objChildItem.TypeNum);
            AddPropertyValue(wikipage, DocuShareProperties.BaseTypeNumProperty, objChildItem.BaseTypeNum);
            // Root type number 34 and root type "WikiPage" are fixed for all wiki pages.
            AddPropertyValue(wikipage, DocuShareProperties.RootTypeNumProperty, (int)DocushareApiTypes.WikiPage);
            AddTypePropertyValue(wikipage, DocuShareProperties.TypeProperty, objChildItem.Type);
            AddTypePropertyValue(wikipage, DocuShareProperties.BaseTypeProperty, objChildItem.BaseType);
            AddTypePropertyValue(wikipage, DocuShareProperties.RootTypeProperty, "WikiPage");
            if (_customOptions.AddParentFolderNameProperty)
            {
                AddTypePropertyValue(wikipage, DocuShareProperties.ParentFolderNameProperty, parent.Name);
            }
            AddPropertyValue(wikipage, DocuShareProperties.ModifiedByProperty, objChildItem.ModifiedBy);
            if (objChildItem.LockedByNum != 0)
            {
                AddPropertyValue(wikipage, DocuShareProperties.LockedByProperty, "User-" + objChildItem.LockedByNum);
            }

            AddCustomProperties(wikipage, objChildItem, "WikiPage");

            // Children are enumerated only when DSLoadChildren returns 0. Any other result leaves
            // the page without attachments.
            if (objChildItem.DSLoadChildren() == 0)
            {
                IEnumObj imgEnum = (IEnumObj)objChildItem.EnumObjects(14);
                imgEnum.reset();
                while (imgEnum.NextPos != 0)
                {
                    IItemObj itemObj = null;
                    // Each child is attached to the gateway before its properties are read. NAR
                    // sits in finally, so it is reached for every child even when reading the
                    // child throws; that exception then leaves the method, since nothing here
                    // catches it.
                    try
                    {
                        itemObj = imgEnum.nextItem;
                        itemObj.AttachGateway(Gateway, true);
                        itemObj.ExcludedCoreProps |= 8192;
                        if (itemObj.BaseTypeNum == (int)DocushareApiTypes.File)
                        {
                            // Unless status updates are to be shown, the gateway mode flags are
                            // widened before the child's properties are loaded. The same step
                            // comes before the load in GetCustomPropertiesValues.
                            if (!_customOptions.ShowDocushareStatusUpdate)
                            {
                                itemObj.DSGatewayMode |= 65537;
                            }
                            itemObj.DSLoadProps();
                            wikipage.AddAttachment(itemObj.Title, string.Empty,
                                                    itemObj.Handle);
                        }
                    }
                    finally
                    {
                        NAR(itemObj);
                        itemObj = null;
                    }
                }
                NAR(imgEnum);
            }

            return wikipage;
        }




        /// <summary>
        /// Resolves a server object from a full item address by splitting it on DocuShareAddress;
        /// the address must contain that text exactly once, or null is returned. The first path
        /// segment after it gives the object id with any "v_" removed, and a third segment gives
        /// the name. For the path "/v_Document-5/report.txt", the id is "Document-5" and the name
        /// is "report.txt".
        /// </summary>
        private IItemObj GetItemAndPropFromURL(string url)
        {
            string type = string.Empty;
            string name = string.Empty;

            var splitted = url.Split(new string[] { DocuShareAddress }, StringSplitOptions.None);
            if (splitted.Length == 2)
            {

                var urlPath = splitted[1];
                if (urlPath.Contains("/"))
                {
                    string[] urlparts = urlPath.Split('/');
                    type = urlparts[1];

                    if (type.Contains("v_"))
                    {
                        type = type.Replace("v_", "");

                    }
                    if (urlparts.Length == 3)
                    {
                        name = urlparts[2];
                    }
                    // For addresses containing "ds.py" with at least three segments, the last
                    // segment replaces the id taken above.
                    if (urlPath.Contains("ds.py") && urlparts.Length >= 3)
                    {
                        type = urlparts[urlparts.Length - 1];
                    }

                }

            }
            // An empty id yields null. Otherwise the object is created and its properties are
            // loaded, and the name from the address is applied only to objects whose base type
            // number is 12.
            if (!string.IsNullOrEmpty(type))
            {
                var objItem = (IItemObj)Server.CreateObject(type);
                objItem.DSLoadProps();
                if (objItem.BaseTypeNum == 12)
                {
                    objItem.Name = name;
                }
                return objItem;
            }

            return null;
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Reads the expiration date and tries a second time if the first read throws. Null is
        /// returned only when both reads fail.
        /// </summary>
        private DateTime? GetItemExpirationDate(IItemObj objChildItem)
        {
            try
            {
                return objChildItem.ExpirationDate;
            }
            catch
            {
                try
                {
                    return objChildItem.ExpirationDate;
                }
                catch
                {

                }
            }
            return null;
        }
        /// <summary>
        /// Decides whether an item is exported based on its expiration date: true exports it, false
        /// skips it. If the date can't be read on either of two tries, the item is exported. It is
        /// skipped only when expired items are excluded, the date's ticks differ from
        /// DEFAULT_DOCUSHARE_DATE_TICK, and the date lies before now. For a date one day ago, the
        /// difference from now is positive and the result is false.
        /// </summary>
        private bool CheckExpirationDate(IItemObj objChildItem)
        {
            DateTime expiryDate;
            try
            {
                expiryDate = objChildItem.ExpirationDate;
            }
            catch
            {
                try
                {
                    expiryDate = objChildItem.ExpirationDate;
                }
                catch
                {
                    return true;
                }
            }
            if (!_customOptions.ExportExpireItems && DEFAULT_DOCUSHARE_DATE_TICK != expiryDate.Ticks)
            {
                TimeSpan timeFormNow = DateTime.Now.Subtract(expiryDate);
                if (timeFormNow.Ticks > 0)
                {
                    return false;
                }

            }

            return true;
        }



        /// <summary>
        /// Returns null instead of throwing when the modified time can't be read, so the item
        /// builders above pass null for it rather than fail.
        /// </summary>
        private DateTime? GetItemTimeModified(IItemObj objChildItem)
        {
            try
            {
                return objChildItem.TimeModified;
            }
            catch
            {

            }


            return null;

        }
        /// <summary>
        /// Parses with DateTime.TryParse under the current culture. Null or unparsable input gives
        /// null.
        /// </summary>
        private DateTime? ConvertToDateTime(string dateTime)
        {
            DateTime value;
            if (DateTime.TryParse(dateTime, out value))
            {
                return value;
            }
            return null;
        }
        /// <summary>
        /// Adds the display form of a server type name to the choice lists of the type, base type
        /// and root type properties, skipping lists that already hold it. The lists are reached
        /// through the DocuShareProperties class, so one call affects every later item.
        /// </summary>
        private static void AddObjectType(string objParentItemType)
        {

            objParentItemType = GetDocuShareObjectType(objParentItemType);

            if (!DocuShareProperties.TypeProperty.Choices.Contains(objParentItemType))
            {
                DocuShareProperties.TypeProperty.Choices.Add(objParentItemType);
            }

            if (!DocuShareProperties.BaseTypeProperty.Choices.Contains(objParentItemType))
            {
                DocuShareProperties.BaseTypeProperty.Choices.Add(objParentItemType);
            }

            if (!DocuShareProperties.RootTypeProperty.Choices.Contains(objParentItemType))
            {
                DocuShareProperties.RootTypeProperty.Choices.Add(objParentItemType);
            }
        }
        /// <summary>
        /// Maps server type ids to display names, for example "File" to "Document" and
        /// "WeblogEntry" to "Weblog Entry". Null gives an empty string, and unknown ids pass
        /// through unchanged.
        /// </summary>
        private static string GetDocuShareObjectType(string type)
        {
            if (type == null)
            {
                return string.Empty;
            }

            switch (type)
            {
                case "BulletinBoard":
                    return "Discussion";
                case "File":
                    return "Document";
                case "SavedQuery":
                    return "Saved Query";
                case "Bulletin":
                    return "Topic";
                case "WeblogEntry":
                    return "Weblog Entry";

                default:
                    return type;
            }
        }


        /// <summary>
        /// Codes 1 and 9 and any unknown code map to String, so a file size value is handled as
        /// text.
        /// </summary>
        private static PropertyType GetPropertyType(int type)
        {
            //8 - Date/Time
            //9 - FileSize
            //6 - Float
            // 5 - Integer
            //  4 - MultipleChoice (Yes/No)
            //  7 - SingleChoice

            switch (type)
            {
                case 4:
                    return PropertyType.Boolean;
                case 8:
                    return PropertyType.DateTime;
                case 9:
                    return PropertyType.String;
                case 6:
                    return PropertyType.Decimal;
                case 5:
                    return PropertyType.Long;
                case 7:
                    return PropertyType.Choice;
                case 1:
                    return PropertyType.String;
                case 2:
                    return PropertyType.Text;
                case 3:
                    return PropertyType.User;
                default:
                    return PropertyType.String;
            }
        }

        /// <summary>
        /// Supplies a placeholder value of the type expected for a custom property code; it is
        /// passed to set_CustomProp before the properties are loaded. Multi-valued properties get a
        /// new ItemEnumClass whatever their code. Floats get 0f (a Single), integers get 0 (an
        /// Int32), Boolean gets true, date/time gets DocuShareMinDateTime, and every other code
        /// gets an empty string.
        /// </summary>
        private static object GetPropertyTypeObject(int type, bool isMultiValued)
        {
            if (isMultiValued)
            {
                return new ItemEnumClass();
            }

            switch (type)
            {
                case 4:
                    return true;
                case 8:
                    return DocuShareMinDateTime;
                case 9:
                    return string.Empty;
                case 6:
                    return 0f;
                case 5:
                    return 0;
                case 7:
                    return string.Empty;
                case 1:
                case 2:
                case 3:
                    return string.Empty;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Renders the item's custom property values as a run of "&lt;p&gt;" elements, one per
        /// value, in the dictionary's order. Decimal values are kept only when above zero, so 0 and
        /// negatives are dropped, while values of every other type are kept. Each value is appended
        /// as its ToString text.
        /// </summary>
        /// <summary>
        /// Reads the server's custom property definitions (PROPFIND of customprops on the Server
        /// object) and adds each one to the property set of its type, recording its type code for
        /// set_CustomProp. An id equal to a built-in property title is renamed with RenamePropertyId.
        /// </summary>
        private void AddCustomPropertyToPropertySets()
        {
            _customProperties.Clear();
            _customPropertyTypeId.Clear();
            var request = new ClientRequest();
            request.Method = "POST";
            request.RequestURI = "PROPFIND/Server";
            object propfind = "<propfind><prop><customprops/></prop></propfind>";
            request.ContentData.Add(ref propfind);
            int result = Gateway.Submit(request);
            if (result != 0)
                throw new Exception("Reading custom properties failed. Status code = " + result);

            var definitions = new System.Xml.XmlDocument();
            definitions.LoadXml(Gateway.ServerResponse.ContentData.XMLDOM.xml);
            foreach (System.Xml.XmlNode definition in XmlUtils.GetAllNodesByName(definitions.DocumentElement, "property"))
            {
                string type = GetDocuShareObjectType(XmlUtils.GetNodeAttrStr(definition, "type"));
                string id = XmlUtils.GetNodeAttrStr(definition, "id");
                string title = XmlUtils.GetNodeAttrStr(definition, "title");
                int typeId = Convert.ToInt32(XmlUtils.GetNodeAttrStr(definition, "datatype"));
                if (DocuShareProperties.PropertiesTitles.Contains(title.ToLower()))
                    RenamePropertyId(id, 0, ref id);
                var property = new Property(id, title, XmlUtils.GetNodeAttrStr(definition, "multivalued") == "1" ? PropertyType.Choices : GetPropertyType(typeId));
                List<Property> properties;
                if (!_customProperties.TryGetValue(type, out properties))
                    _customProperties[type] = properties = new List<Property>();
                properties.Add(property);
                _customPropertyTypeId[id] = typeId;
                PropertySet propertySet;
                if (DocuSharePropertySets.AllPropertySets.TryGetValue(type, out propertySet))
                    propertySet.AddProperty(property);
                AddObjectType(type);
            }
        }

        private string GetCustomProperties(IItemObj objChildItem)
        {
            var customProperties = new StringBuilder();
            foreach (KeyValuePair<Property, object> keyValuePair in GetCustomPropertiesValues(objChildItem.Handle, objChildItem, GetDocuShareObjectType(objChildItem.typeId)))
            {
                if (keyValuePair.Key.PropertyType != PropertyType.Decimal || keyValuePair.Key.PropertyType == PropertyType.Decimal && Convert.ToSingle(keyValuePair.Value) > 0.0f)
                {
                    customProperties.Append("<p>" + keyValuePair.Value + "</p>");
                }
            }
            return customProperties.ToString();
        }

        /// <summary>
        /// Does nothing when options are missing or custom property export is off. Otherwise each
        /// returned property is added to the item's property set if it is absent and its value is
        /// then set. A custom property therefore enters the set only when this item has a value for
        /// it.
        /// </summary>
        private void AddCustomProperties(Item item, IItemObj objItem, string id)
        {
            if (_customOptions == null || !_customOptions.ExportCustomProperties)
            {
                return;
            }

            foreach (KeyValuePair<Property, object> keyValuePair in GetCustomPropertiesValues(item.Href, objItem, id))
            {
                if (!item.PropertySet.Contains(keyValuePair.Key))
                {
                    item.PropertySet.AddProperty(keyValuePair.Key);
                }

                AddPropertyValue(item, keyValuePair.Key, keyValuePair.Value);
            }
        }

        /// <summary>
        /// Reads an item's custom property values in two passes over the properties configured for
        /// id, and returns an empty dictionary when id has none. The first pass gives each
        /// property's placeholder to set_CustomProp, DSLoadProps is then called once, and the
        /// second pass reads each value with get_CustomProp and converts it. The result holds only
        /// usable values: null, empty, unmatched-choice and minimum-date values are left out. A
        /// property that throws is logged and reported as a warning, and the rest are still read.
        /// </summary>
        private Dictionary<Property, object> GetCustomPropertiesValues(string itemHref, IItemObj objItem, string id)
        {
            var customPropertiesValues = new Dictionary<Property, object>();
            List<Property> properties;
            if (!_customProperties.TryGetValue(id, out properties))
            {
                return customPropertiesValues;
            }

            Log.WriteLine(LogLevel.Info, "DocuShare Exporter", "Getting custom properties of item Handle: {0}", objItem.Handle);
            IEnumerator iterator = properties.GetEnumerator();
            object propertyValue = null;
            // Weblog entry ids need two characters stripped past the type id instead of one; see
            // the id trimming below.
            var customPropertyTypeId = 1;
            if (string.CompareOrdinal(id, "Weblog Entry") == 0)
            {
                customPropertyTypeId = 2;
            }
            while (iterator.MoveNext())
            {
                var property = (Property)iterator.Current;
                try
                {
                    // A property whose type is Choices is treated as multi-valued and gets a list
                    // placeholder.
                    propertyValue = GetPropertyTypeObject(_customPropertyTypeId[property.Id], property.PropertyType == PropertyType.Choices);
                    long propertyTypeId = _customPropertyTypeId[property.Id];
                    // When the flagged type code makes set_CustomProp throw ArgumentException, the
                    // call is retried once with the plain code. If no flag was added, the
                    // exception is swallowed and the property is left unset.
                    if (IsVersion3OrAbove)
                    {
                        // If property is multichoice add the multi-valued flag
                        if (property.PropertyType == PropertyType.Choices)
                        {
                            propertyTypeId |= 0x80000000L;
                        }
                        if (property.PropertyType == PropertyType.String)
                        {
                            propertyTypeId |= 1L;
                        }
                    }
                    //custom property are not renamed so we need to fix custom Id
                    //Default (ANY) Properties are attached to all DocuShare types so property.Id has been concatenated to type id

                    string customPropertyId = objItem.IsCustomType && property.Id.StartsWith(GetDocuShareObjectType(objItem.typeId)) ? property.Id.Substring(objItem.typeId.Length + customPropertyTypeId) : property.Id;
                    // The id computed above drops the type prefix for custom-type items. With
                    // typeId "Report", property id "Report_Code" gives "Code" (6 + 1 characters
                    // removed). With typeId "WeblogEntry", id "Weblog Entry_x" gives "x" (11 + 2),
                    // because the display name is one character longer. A rename entry for
                    // property.Id, mapping for example "Code(2)" back to the server id, takes
                    // precedence.
                    string renamedCustomPropertyId;
                    if (_renamedCustomPropertiesIds == null ||
                        !_renamedCustomPropertiesIds.TryGetValue(property.Id, out renamedCustomPropertyId))
                    {
                        renamedCustomPropertyId = customPropertyId;
                    }
                    try
                    {
                        objItem.set_CustomProp(renamedCustomPropertyId, (int)propertyTypeId, ref propertyValue);
                    }
                    catch (ArgumentException)
                    {
                        if (propertyTypeId != _customPropertyTypeId[property.Id])
                        {
                            propertyTypeId = _customPropertyTypeId[property.Id];
                            objItem.set_CustomProp(renamedCustomPropertyId, (int)propertyTypeId, ref propertyValue);
                        }
                    }
                }
                catch (Exception ex)
                {
                    //////////////////////////////////////////////////////////////////////////////
                    // For some reason it throw an exceptoin from time to time.
                    // Continuing, cause this issue is not consistent, and my lead to other problems.
                    //////////////////////////////////////////////////////////////////////////////
                    Log.WriteLine(LogLevel.Info, "DocuShare Exporter", "Failed retreiving value of custom property '{0}' (Id: '{1}')", property.Title, property.Id, ex);
                    _executionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed retreiving value of custom property '{0}' for item '{1}'. See logs for details.", property.Title, itemHref);
                }
            }
            // This single DSLoadProps runs after every set_CustomProp call of the first pass, and
            // all get_CustomProp reads below come after it.
            if (!_customOptions.ShowDocushareStatusUpdate)
            {
                objItem.DSGatewayMode |= 65537;
            }

            objItem.DSLoadProps();
            iterator.Reset();
            while (iterator.MoveNext())
            {
                var property = (Property)iterator.Current;
                try
                {
                    // The same type code flags as in the first pass are applied here, but with no
                    // ArgumentException retry.
                    long propertyTypeId = _customPropertyTypeId[property.Id];
                    if (IsVersion3OrAbove)
                    {
                        // If property is multichoise add the multi-valued flag
                        if (property.PropertyType == PropertyType.Choices)
                        {
                            propertyTypeId |= 0x80000000L;
                        }

                        if (property.PropertyType == PropertyType.String)
                        {
                            propertyTypeId |= 1L;
                        }
                    }

                    //custom property are not renamed so we need to fix custom Id
                    //Default (ANY) Properties are attached to all DocuShare types so property.Id has been concatenated to type id

                    string customPropertyId = objItem.IsCustomType && property.Id.StartsWith(GetDocuShareObjectType(objItem.typeId)) ? property.Id.Substring(objItem.typeId.Length + customPropertyTypeId) : property.Id;
                    string renamedCustomPropertyId;
                    // Reads use the server id from the rename map when there is one, and the
                    // trimmed id otherwise.
                    if (_renamedCustomPropertiesIds != null && _renamedCustomPropertiesIds.TryGetValue(property.Id, out renamedCustomPropertyId))
                    {
                        propertyValue = objItem.get_CustomProp(renamedCustomPropertyId, (int)propertyTypeId);
                    }
                    else
                    {
                        propertyValue = objItem.get_CustomProp(customPropertyId, (int)propertyTypeId);
                    }
                    // Null values here and empty strings below are skipped, so the property is
                    // simply absent from the result.
                    if (propertyValue == null)
                    {
                        continue;
                    }
                    // Multi-valued results arrive as a list of choice indexes, and each parsable
                    // index is replaced by the choice at that position. One that doesn't parse is
                    // logged and skipped. An index outside Choices throws, and the outer catch
                    // then drops the whole property.
                    var choiceIndexes = propertyValue as IEnumPropValues;
                    if (choiceIndexes != null && property.PropertyType == PropertyType.Choices)
                    {
                        //need to take the values back as int and parse it to the right choice
                        var choiceValues = new List<string>();
                        for (var i = 0; i < choiceIndexes.Length; i++)
                        {
                            var v = choiceIndexes.get_item(i);
                            int valueId;
                            if (int.TryParse(v.value.ToString(), out valueId))
                            {
                                choiceValues.Add(property.Choices[valueId].ToString());
                            }
                            else
                            {
                                Log.WriteLine(LogLevel.Error, "DocuShare Exporter", "Failed parsing choice ID '{0}' for property '{1}' of item '{2}", v.value, property.Title, itemHref);
                            }
                        }
                        if (choiceValues.Count == 0)
                        {
                            continue;
                        }
                        propertyValue = choiceValues;
                    }
                    else if (string.IsNullOrEmpty(propertyValue.ToString()))
                    {
                        continue;
                    }
                    else if (property.PropertyType == PropertyType.Choices || property.PropertyType == PropertyType.Choice)
                    {
                        string value = propertyValue.ToString();
                        int valueId;
                        if (int.TryParse(value, out valueId))
                        {
                            propertyValue = property.Choices[valueId];
                        }
                        else if (value.Contains(","))
                        {
                            try
                            {
                                var values = value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                var choiceValues = new List<string>();
                                for (var i = 0; i < values.Length; i++)
                                {
                                    if (int.TryParse(values[i], out valueId))
                                    {
                                        choiceValues.Add(property.Choices[valueId].ToString());
                                    }
                                    else
                                    {
                                        Log.WriteLine(LogLevel.Error, "DocuShare Exporter", "Failed parsing choice ID '{0}' for property '{1}' of item '{2}", value, property.Title, itemHref);
                                    }
                                }
                                if (choiceValues.Count == 0)
                                {
                                    continue;
                                }
                                property.PropertyType = PropertyType.Choices;
                                propertyValue = choiceValues;
                            }
                            catch (Exception ex)
                            {
                                Log.WriteLine(LogLevel.Error, "DocuShare Exporter", "Failed parsing choice ID '{0}' for property '{1}' of item '{2}", value, property.Title, itemHref, ex);
                                continue;
                            }
                        }
                        else
                        {
                            Log.WriteLine(LogLevel.Error, "DocuShare Exporter", "Failed parsing choice ID '{0}' for property '{1}' of item '{2}", value, property.Title, itemHref);
                            continue;// we will fail getting the value, so skipping this property
                        }
                    }
                    DateTime temp;
                    // The value is compared after a round trip through its text, so it must parse
                    // back under the current culture to be recognised here.
                    if (property.PropertyType == PropertyType.DateTime &&
                        DateTime.TryParse(propertyValue.ToString(), out temp) && temp == DocuShareMinDateTime)
                    {
                        continue; // No need to add it we will set default min date later
                    }
                    // Assigned through the indexer, so a property listed twice keeps the last
                    // value read.
                    customPropertiesValues[property] = propertyValue;
                }
                catch (Exception ex)
                {
                    //////////////////////////////////////////////////////////////////////////////
                    // For some reason it throw an exceptoin from time to time.
                    // Continuing, cause this issue is not consistent, and my lead to other problems.
                    //////////////////////////////////////////////////////////////////////////////
                    Log.WriteLine(LogLevel.Info, "DocuShare Exporter", "Failed retreiving value of custom property '{0}' (Id: '{1}')", property.Title, property.Id, ex);
                    _executionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed retreiving value of custom property '{0}' for item '{1}'. See logs for details.", property.Title, itemHref);
                }
            }

            return customPropertiesValues;
        }

        /// <summary>
        /// Builds a unique id of the form "id(n)" and records it in _renamedCustomPropertiesIds,
        /// mapped back to the original id. count is incremented before use, so "Code" with count 1
        /// yields "Code(2)"; if that is taken, the method recurses with 2 and tries "Code(3)".
        /// After a recursive call returns, the check below finds the deeper id already recorded, so
        /// one top-level call adds exactly one entry.
        /// </summary>
        private static void RenamePropertyId(string propertyId, int count, ref string newPropertyId)
        {
            newPropertyId = string.Format("{0}({1})", propertyId, ++count);
            if (_renamedCustomPropertiesIds.ContainsKey(newPropertyId))
            {
                RenamePropertyId(propertyId, count, ref newPropertyId);
            }

            if (!_renamedCustomPropertiesIds.ContainsKey(newPropertyId))
            {
                _renamedCustomPropertiesIds.Add(newPropertyId, propertyId);
            }
        }
        #endregion




        #region ICustomizableExporter Members

        /// <summary>
        /// Custom options are always supported, and assigning this property throws.
        /// </summary>
        public bool SupportsCustomOptions
        {
            get { return true; }
            set { throw new Exception("The method or operation is not implemented."); }
        }

        /// <summary>
        /// Returns a single options panel, created with true and with HideControlsForAPI called on
        /// it.
        /// </summary>
        public CustomOptionsWizardPanel[] GetCustomOptionsPanels(object options)
        {
            var wizardPanel = new WizardPanelCustomOptions(true);
            wizardPanel.HideControlsForAPI();
            return new CustomOptionsWizardPanel[] { wizardPanel };
        }

        public object CustomOptions
        {
            get { return _customOptions; }
            // Anything that isn't a CustomOptions, null included, is rejected with
            // ArgumentException, and the current options are kept.
            set
            {
                if (!(value is CustomOptions))
                {
                    throw new ArgumentException("Value is not of type CustomOptions", "CustomOptions");
                }
                _customOptions = (CustomOptions)value;
            }
        }

        /// <summary>
        /// Serializes the options to XML, encodes that as UTF-8 and then as Base64, so the stored
        /// form is one ASCII string. The setter reverses these steps.
        /// </summary>
        public string CustomOptionsData
        {
            get
            {
                string customOptions = Utils.SerializeToXml(_customOptions);
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(customOptions));
            }
            set
            {
                // A null value, or text that fails Base64 decoding or XML deserialization, leaves
                // the current options unchanged.
                if (value == null)
                {
                    return;
                }

                try
                {
                    byte[] data = Convert.FromBase64String(value);
                    _customOptions = (CustomOptions)Utils.DeserializeFromXml(Encoding.UTF8.GetString(data), typeof(CustomOptions));
                }
                catch
                {
                    //skipped - invalid input
                }
            }
        }

        #endregion

        public string ExportSpecData { get; set; }

        #region ISecurityExporter Members

        public Role[] GetRoles()
        {
            return DocuShareRoles.AllRoles;
        }

        public Permission[] GetPermissions()
        {
            return DocuSharePermissions.AllPermissions;
        }

        /// <summary>
        /// Folders whose type number is 1 get an empty list without a server call. All other
        /// folders go through GetACLUsingAPI.
        /// </summary>
        public AccessControlList GetFolderACL(Folder folder)
        {
            if ((int)folder.GetPropertyValue(DocuShareProperties.TypeNumProperty) == 1)
            {
                return new AccessControlList();
            }
            return GetACLUsingAPI(folder);
        }

        public AccessControlList GetItemACL(Item item)
        {
            return GetACLUsingAPI(item);
        }

        /// <summary>
        /// Gets the ACL for the item or folder using DocuShare API
        /// </summary>
        /// <param name="item">The item or folder</param>
        /// <returns>The ACL for the item or folder</returns>
        private AccessControlList GetACLUsingAPI(Item item)
        {
            // With security export off, an empty list is returned before the null check, so even a
            // null item gets one.
            if (!_customOptions.ExportSecurity)
            {
                return new AccessControlList();
            }

            if (item == null)
            {
                throw new ArgumentNullException("item/folder");
            }

            try
            {
                // Items with type number 33, whose Href carries the "WeblogEntry-" prefix, are not
                // looked up by Href. Instead the parent's children are enumerated, and the child
                // whose handle number equals the Href without the prefix supplies the list. For
                // Href "WeblogEntry-42", the child with handle number 42 is used.
                if ((int)item.GetPropertyValue(DocuShareProperties.TypeNumProperty) == 33)
                {
                    string itemHandle = item.Href.Replace("WeblogEntry-", string.Empty);
                    Log.WriteLine(LogLevel.Info, "DocuShare Exporter", "Getting ACL of weblog entry item Handle: {0}", itemHandle);
                    IItemObj iItemObj = null;
                    IEnumObj childrenEnum = null;
                    try
                    {
                        var typeValue = item.Parent.GetPropertyValue(DocuShareProperties.TypeNumProperty);
                        var handleValue = item.Parent.GetPropertyValue(DocuShareProperties.HandleProperty);
                        // A parent missing its type number or handle yields null instead of a
                        // list.
                        if (typeValue == null || handleValue == null)
                        {
                            return null;
                        }
                        var type = (int)typeValue;
                        var handle = handleValue.ToString();
                        // A parent with type number 1 is opened as the "Server" object, and any
                        // other parent by its handle.
                        if (type == 1)
                        {
                            iItemObj = (IItemObj)Server.CreateObject("Server");
                        }
                        else
                        {
                            iItemObj = (IItemObj)Server.CreateObject(handle);
                        }
                        iItemObj.AttachGateway(Gateway, true);
                        if (iItemObj.DSLoadChildren() == 0)
                        {
                            childrenEnum = (IEnumObj)iItemObj.EnumObjects(14);
                            childrenEnum.reset();

                            while (childrenEnum.NextPos != 0)
                            {
                                // A stop request ends the search with an empty list. A pause
                                // request calls WaitOne, and the search goes on after it returns.
                                if (_psi.StopSignaled)
                                {
                                    return new AccessControlList();
                                }
                                if (_psi.PausedSignaled)
                                {
                                    WaitOne();
                                }
                                IItemObj objChildItem = null;
                                try
                                {
                                    objChildItem = childrenEnum.nextItem;
                                    objChildItem.AttachGateway(Gateway, true);
                                    // Handle numbers are compared as decimal text.
                                    if (itemHandle == objChildItem.HandleNum.ToString())
                                    {
                                        return GetAclUsingIItemObj(objChildItem);
                                    }
                                }
                                finally
                                {
                                    NAR(objChildItem);
                                    objChildItem = null;
                                }
                            }
                        }

                        // Null results when loading the children fails or no child matches. The
                        // finally block runs NAR on the enumerator and the parent object on every
                        // exit path, including the early returns.
                        return null;
                    }
                    finally
                    {
                        NAR(childrenEnum);
                        childrenEnum = null;
                        NAR(iItemObj);
                        iItemObj = null;
                    }
                }

                // All other items get their list from the Href, and the owner is then added to it.
                AccessControlList aclEveryOne = GetACLUsingIItemObj(item.Href);
                AddOwnerToACL(item, aclEveryOne);
                return aclEveryOne;
            }
            catch (Exception ex)
            {
                // Any failure is logged, reported as an error with its source and message, and
                // yields null. This includes a missing type number, which makes the cast throw.
                Log.WriteLine(LogLevel.Error, "DocuShare Exporter", "Failed reading ACL of item/folder {0}", item.Href, ex);
                _executionReport.AddEntry(ExecutionReportEntryType.Error,
                                        "Failed reading ACL of item/folder {0}. Error source: {1}. Descriptions: {2}.",
                                        item.Href, ex.Source, ex.Message);
                return null;
            }
        }

        #endregion
    }
}
