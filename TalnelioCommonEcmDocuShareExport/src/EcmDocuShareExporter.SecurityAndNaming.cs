/*
 * Exports security and naming data from a DocuShare server for migration. It resolves user and
 * group handles into cached SecurityEntity objects. It reads an item's access list through a
 * PROPFIND request and turns each entry into a permission mask, then gives the item's owner the
 * manager role. Group resolution recurses through membership and relies on the _groups and _users
 * caches, which are filled before members are read. AddPropertyValue drops empty values, converts
 * dates to UTC and reduces user-or-group text to a handle. Other helpers compute recurrence end
 * dates, build unique length-limited names and hrefs, map top-level collection types to icon
 * indexes, and release COM wrappers after each call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using DSGATEWAYLib;
using DSITEMENUMLib;
using DSServerMap;
using HtmlAgilityPack;
using Microsoft.Win32;
using Redemption;
using Talnelio.Common.Branding;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.Interfaces;
using Talnelio.Common.ExecutionReport;

namespace Talnelio.Common.EcmDocuShareExporter
{
    public partial class EcmDocuShareExporter : PauseAndResume, IEcmXmlStoreExporter, IFolderByIdResolver, ISecurityExporter
    {
        /// <summary>
        /// Numbering of repeat kinds that is compared against the raw int repeat types passed to
        /// GetActualEndAtTime and GetRepeatType(int); GetRepeatType(string) returns these same
        /// numbers, so the values must stay as they are.
        /// </summary>
        private enum ComponentRepeatType
        {
            REPEAT_NONE = 0,
            REPEAT_DAILY = 1,
            REPEAT_WEEKLY = 2,
            REPEAT_FORTNIGHTLY = 3,
            REPEAT_MONTHLY = 4,
            REPEAT_YEARLY = 5
        }

        /// <summary>
        /// The static constructor runs once before the class is first used, so the patterns, the
        /// ACL property list and the shared permission, role, property and property-set tables are
        /// ready for every instance.
        /// </summary>
        static EcmDocuShareExporter()
        {
            // Shared patterns are built once for all instances: weblog entry comment title links,
            // value spans with a numbered id, paragraphs marked mce_keep="true", and {image:...}
            // tokens. The lazy .*? quantifiers make each match end at the nearest closing tag or
            // brace.
            WeblogEntryCommentTitleRegex = new Regex("<a class=\"weblog-entry-comment-title\" href=\"/docushare/dsweb/View/WeblogEntry-[0-9]*\"");
            FindValueInStringRegex = new Regex(@"(?<v1><span id=""C(\d)+-value"">)", RegexOptions.IgnoreCase);
            InteternalLink = new Regex(@"<p mce_keep=\""true\"">.*?</p>", RegexOptions.Singleline | RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.RightToLeft);
            ImageLink = new Regex(@"{image:.*?}", RegexOptions.Singleline | RegexOptions.Compiled | RegexOptions.Multiline);

            // Equals OLE Automation date zero; AddPropertyValue treats a date equal to it as no
            // value and skips it.
            DocuShareMinDateTime = new DateTime(1899, 12, 30);

            _mailPropsToLoad = "body, replyTo, received, cc, postedDate, from, to, children, originally_encrypted, originally_signed, signed_by";
            // Kept in a field rather than a constant because GetAclUsingIItemObj passes it by ref
            // to QueriedProperties.Load.
            _aclPropsToLoad = "acl";

            // Static and shared by all instances; IsCustomProperty searches every list in it.
            _customProperties = new Dictionary<string, List<Talnelio.Common.EcmExporter.Property>>();

            DocuSharePermissions.InitializePermissions();
            DocuShareRoles.InitializeRoles();
            DocuShareProperties.InitializeProperties();
            DocuSharePropertySets.InitializePropertySets();

            // Keys compare case-insensitively with the invariant culture, so ids that differ only
            // in case share one entry.
            _renamedCustomPropertiesIds = new Dictionary<string, string>(0, StringComparer.InvariantCultureIgnoreCase);
        }

        #region Security

        /// <summary>
        /// Gives the item's owner manager-role rights in acl. An existing entry for the owner's id
        /// has its mask raised to the manager mask; otherwise the owner is resolved through
        /// GetEntityDetails and added as a new entry. Nothing changes when security export is off,
        /// the property set has no owner property, or the owner value is null.
        /// </summary>
        private void AddOwnerToACL(Item item, AccessControlList acl)
        {
            if (!_customOptions.ExportSecurity)
                return;

            if (!item.PropertySet.Contains(DocuShareProperties.OwnerProperty))
                return;

            var ownerObject = item.GetPropertyValue(DocuShareProperties.OwnerProperty);
            if (ownerObject == null)
                return;

            var ownerValue = ownerObject.ToString();

            bool found = false;

            // The match is by exact, case-sensitive id string, and only the first matching entry
            // is raised.
            foreach (var existingAce in acl.Entries)
            {
                if (existingAce.EntityId == ownerValue)
                {
                    Log.WriteLine(LogLevel.Trace, "DocuShare Exporter", "Owner '{0}' of item '{1}' given permissions were increased to full permissions.", ownerValue, item.Href);
                    found = true;
                    existingAce.PermissionMask = DocuShareRoles.ManagerRole.Mask;
                    break;
                }
            }

            if (!found)
            {
                var securityEntity = GetEntityDetails(ownerValue);
                if (securityEntity != null)
                {
                    acl.AddEntry(new AccessControlEntry(DocuShareRoles.ManagerRole.Mask, securityEntity));
                }
                else
                {
                    Log.WriteLine(LogLevel.Trace, "DocuShare Exporter", "Owner '{0}' of item '{1}' was not found and therefore not given permissions.", ownerValue, item.Href);
                }
            }
        }

        /// <summary>
        /// Single entry point for resolving a handle into a user or group; GetAclUsingIItemObj,
        /// AddOwnerToACL and the recursive membership walk all go through it.
        /// </summary>
        public SecurityEntity GetEntityDetails(string id)
        {
            return GetEntityDetilsUsingAPI(id);
        }

        /// <summary>
        /// Chooses the kind of entity by the id's prefix, "group" or "user" in any case. A cached
        /// entity is returned at once; otherwise the server object is created, loaded and cached.
        /// Returns null when the prefix matches neither or the server object can't be created. Such
        /// failures are not cached, so a later call tries again.
        /// </summary>
        public SecurityEntity GetEntityDetilsUsingAPI(string id)
        {
            if (id.ToLower().StartsWith("group"))
            {
                if (_groups.ContainsKey(id))
                {
                    return _groups[id];
                }

                Log.WriteLine(LogLevel.Debug, "DocuShare Exporter", "Group not found in cache. Retrieving entity details. Id: {0}", id);

                Group group;
                IItemObj group_iobj = null;
                try
                {
                    try
                    {
                        // Creating the object or attaching the gateway is the only step whose
                        // failure returns null; later failures still return the group.
                        group_iobj = (IItemObj)Server.CreateObject(id);
                        group_iobj.AttachGateway(Gateway, true);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLine(LogLevel.Debug, "DocuShare Exporter", "Failed creating group {0}", id, ex);
                        this._executionReport.AddEntry(ExecutionReportEntryType.Error, "Failed creating group {0}. Error source: {1}. Descriptions: {2}.", id, ex.Source, ex.Message);
                        return null;
                    }

                    // Adds the Security flag to ExcludedCoreProps before DSLoadProps, so the load
                    // below runs with those core properties excluded.
                    group_iobj.ExcludedCoreProps |= (int)CoreProps.Security;

                    // The extra gateway mode bits are set only when status updates are not to be
                    // shown.
                    if (!_customOptions.ShowDocushareStatusUpdate)
                        group_iobj.DSGatewayMode |= 0x00010001;

                    group_iobj.DSLoadProps();

                    Log.WriteLine(LogLevel.Debug, "DocuShare Exporter", "Creating new group. Id: {0}", id);

                    // GetUniqueGroupTitle may return a different title; a change is logged and
                    // also reported as a warning, so the rename shows in the execution report.
                    var title = GetUniqueGroupTitle(group_iobj.Title);
                    if (string.Compare(title, group_iobj.Title) != 0)
                    {
                        Log.WriteLine(LogLevel.Debug, "DocuShare Exporter", "The group '{0}' having Group Id {1} is renamed to '{2}'", group_iobj.Title, id, title);
                        this._executionReport.AddEntry(ExecutionReportEntryType.Warning, "The group '{0}' having Id {1} is renamed to '{2}'", group_iobj.Title, id, title);
                    }

                    group = new Group(id, title, group_iobj.Description);
                    
                    // Adding a group to the cache must be done before adding any members.
                    // Reason: members are retrieved recursively, so a cycle of group membership would otherwise enter here again for the same group.
                    // Do not remove it!!!
                    try
                    {
                        _groups[id] = group;
                    }
                    catch { }

                    Log.WriteLine(LogLevel.Debug, "DocuShare Exporter", "Getting group's members. Id: {0}", id);

                    // A failure while loading children is only reported; the enumeration below
                    // still runs.
                    try
                    {
                        group_iobj.DSLoadChildren();
                    }
                    catch (Exception exception)
                    {
                        Log.WriteLine(LogLevel.Debug, "DocuShare Exporter", "Failed loading members of group {0}", id, exception);
                        this._executionReport.AddEntry(ExecutionReportEntryType.Error, "Failed loading members of group {0}. Error source: {1}. Descriptions: {2}.", id, exception.Source, exception.Message);
                    }

                    IEnumObj enum_objs = null;
                    try
                    {
                        // Members are walked with the enumerator's protocol: reset first, then
                        // read nextItem while NextPos is non-zero.
                        enum_objs = (IEnumObj)group_iobj.EnumObjects((uint)BaseTypeNumType.GROUP_TYPE);
                        enum_objs.reset();
                        while (enum_objs.NextPos != 0)
                        {
                            IItemObj item_obj = null;
                            try
                            {
                                item_obj = (IItemObj)enum_objs.nextItem;
                                item_obj.AttachGateway(Gateway, true);
                                item_obj.ExcludedCoreProps |= (int)CoreProps.Security;

								// Nested groups and users are resolved through GetEntityDetails,
								// which is where the recursion happens. A nested group already in
								// _groups, including one still being filled, comes back from the
								// cache. Other member types are logged and skipped.
								if (item_obj.TypeNum == (int)BaseTypeNumType.DSGROUP_TYPE)
								{
									var member = (Group)GetEntityDetails(item_obj.Handle);
                                    if (member != null)
                                    {
                                        Log.WriteLine(LogLevel.Debug, "DocuShare Exporter", "Adding group as member {0} to group {1}", member.Id, group.Id);
                                        group.AddGroup(member);
                                    }
									else
                                    {
                                        Log.WriteLine(LogLevel.Debug, "DocuShare Exporter", "Failed getting group {0} member: {1}", group.Id, item_obj.Handle);
                                    }
								}
                                else if (item_obj.TypeNum == (int)BaseTypeNumType.DSUSER_TYPE)
								{
									var member = (User)GetEntityDetails(item_obj.Handle);
                                    if (member != null)
                                    {
                                        Log.WriteLine(LogLevel.Debug, "DocuShare Exporter", "Adding user as member {0} to group {1}", member.Id, group.Id);
                                        group.AddUser(member);
                                    }
									else
                                    {
                                        Log.WriteLine(LogLevel.Debug, "DocuShare Exporter", "Failed getting group {0} member: {1}", group.Id, item_obj.Handle);
                                    }
								}
                                else
                                {
                                    Log.WriteLine(LogLevel.Debug, "DocuShare Exporter", "Skipping member {0} of group {1}: unknown member type: {2}", (object)item_obj.Handle, group.Id, item_obj.TypeNum);
                                }
							}
							catch (Exception e)
							{
                                Log.WriteLine(LogLevel.Debug, "DocuShare Exporter", "Failed getting group {0} member: {1}", group.Id, item_obj.Handle, (object)e);
                                this._executionReport.AddEntry(ExecutionReportEntryType.Error, "Failed getting group '{0}' member '{1}'. See logs for details.", group.Id, item_obj.Handle);
                            }
                            finally
                            {
                                // Each member's COM object is released here whether it was added,
                                // skipped or failed, and one failing member does not stop the
                                // rest.
                                NAR(item_obj);
                                item_obj = null;
                            }
						}
					}
					catch(Exception exception)
					{
                        Log.WriteLine(LogLevel.Debug, "DocuShare Exporter", "Failed getting members of group: {0}", group.Id, exception);
                        this._executionReport.AddEntry(ExecutionReportEntryType.Error, "Failed getting members of group '{0}'. See logs for details.", group.Id);
					}
                    finally
					{
                        Log.WriteLine(LogLevel.Debug, "DocuShare Exporter", "Finished getting group's members. Id: {0}", id);
                        NAR(enum_objs);
                        enum_objs = null;
                    }
                }
                finally
                {
                    NAR(group_iobj);
                    group_iobj = null;
                }
                // The group is returned even when some or all of its members failed to load, so
                // callers may get a partial membership.
                return group;
            }

            if (id.ToLower().StartsWith("user"))
            {
                if (_users.ContainsKey(id))
                {
                    return _users[id];
                }

                Log.WriteLine(LogLevel.Debug, "DocuShare Exporter", "User not found in cache. Retrieving entity details. Id: {0}", id);

                User user;
                IItemObj item_obj = null;
                try
                {
                    try
                    {
                        item_obj = (IItemObj)Server.CreateObject(id);
                        item_obj.AttachGateway(Gateway, true);
                    }
                    catch (Exception exception)
                    {
                        Log.WriteLine(LogLevel.Error, "DocuShare Exporter", "Failed creating user {0}", id, exception);
                        this._executionReport.AddEntry(ExecutionReportEntryType.Error, "Failed creating user {0}. Error source: {1}. Descriptions: {2}.", id, exception.Source, exception.Message);
                        return null;
                    }

                    // username and email are primed with an empty value before DSLoadProps and
                    // read back after it, so the two reads below come from the loaded item.
                    object unset = String.Empty;
                    item_obj.set_CustomProp("username", 1, ref unset);
                    item_obj.set_CustomProp("email", 1, ref unset);

                    item_obj.ExcludedCoreProps |= (int)CoreProps.Security;

                    if (!_customOptions.ShowDocushareStatusUpdate)
                        item_obj.DSGatewayMode |= 0x00010001;

                    item_obj.DSLoadProps();

                    var userName = (String)item_obj.get_CustomProp("username", 1);
                    var email = (String)item_obj.get_CustomProp("email", 1);

                    Log.WriteLine(LogLevel.Debug, "DocuShare Exporter", "Creating new user. Id: {0}", id);

                    // The user's display name comes from Title, while the login name and email
                    // come from the two custom properties.
                    user = new User(id, userName, item_obj.Title, email);
                    try
                    {
                        // Add throws on a duplicate key. The empty catch keeps the entry already
                        // cached, and this call still returns its own new User object.
                        _users.Add(id, user);
                    }
                    catch { }
                }
                finally
                {
                    NAR(item_obj);
                    item_obj = null;
                }
                return user;
            }

            // Ids with any other prefix are not resolved.
            return null;
        }

        /// <summary>Reads ACL of item.</summary>
        /// <param name="href">The href(handle) of item for which to read its ACL.</param>
        /// <returns>The ACL of item</returns>
        private AccessControlList GetACLUsingIItemObj(string href)
        {
            // When security export is off, an empty list is returned rather than null.
            if (!_customOptions.ExportSecurity)
                return new AccessControlList();

            Log.WriteLine(LogLevel.Trace, "DocuShare Exporter", "Getting ACL of item Handle: {0}", href);

            // Only the part before the first slash is used as the handle, so "X-5/y" becomes
            // "X-5".
            if (href.Contains("/")) href = href.Split(new char[] { '/' })[0];

            AccessControlList acl;
            IItemObj item = null;
            try
            {
                // The COM item exists only for this call and is released in finally even if
                // reading the ACL throws.
                item = (IItemObj)Server.CreateObject(href);
                item.AttachGateway(Gateway, true);
                acl = GetAclUsingIItemObj(item);
            }
            finally
            {
                NAR(item);
                item = null;
            }

            return acl;
        }

        /// <summary>
        /// Reads the acl property with a PROPFIND request at depth 0 through the gateway. Each ACE
        /// whose first child is a principal holding a dsref becomes an AccessControlEntry. Returns
        /// null when Submit reports a non-zero status. Other failures are logged and reported, and
        /// the entries already added are kept.
        /// </summary>
        private AccessControlList GetAclUsingIItemObj(IItemObj objItem)
        {
            var acl = new AccessControlList();

            ClientRequest request = null;
            PropertyIDs properties_cp = null;
            IXMLDOMDocument dom_doc = null;
            IXMLDOMNodeList n_list = null;
            IXMLDOMNode doc_elem = null;
            IXMLDOMNode child = null;
            try
            {
                request = new ClientRequest();
                request.Method = "POST";
                // Depth 0 limits the PROPFIND to the item itself, not its children.
                request.set_Header("Depth", 0);
                request.RequestURI = "PROPFIND/" + objItem.Handle;
                object unused = null;
                properties_cp = Gateway.GatewaySettings.QueriedProperties;
                // Loads the acl property name into the gateway's queried-property list, which is
                // then attached as the request body.
                properties_cp.Load(ref _aclPropsToLoad, ref unused);
                object tmp = properties_cp;
                request.ContentData.Add(ref tmp);
                int result = Gateway.Submit(request);
                if (result != 0)
                {
                    Log.WriteLine(LogLevel.Error, "DocuShare Exporter", "Failed reading ACL of item (Handle {0}). Status code = {1}", objItem.Handle, result);
                    this._executionReport.AddEntry(ExecutionReportEntryType.Error, "Failed reading ACL of item (Handle {0}). See logs for details.", objItem.Handle);
                    return null;
                }
                // Only the first prop element's first child is parsed. It is reloaded into a .NET
                // XmlDocument so XPath can be used on it.
                dom_doc = Gateway.ServerResponse.ContentData.XMLDOM;
                n_list = dom_doc.getElementsByTagName("prop");
                n_list.Reset();
                doc_elem = n_list.nextNode();
                child = doc_elem.firstChild;
                if (child != null)
                {
                    XmlDocument xDoc = new XmlDocument();
                    xDoc.LoadXml(child.xml);
                    var xmlNamespaceManager = new XmlNamespaceManager(xDoc.NameTable);
                    XmlAttribute xa = xDoc.DocumentElement.Attributes["xmlns"];
                    XmlNodeList aceNodeList = null;
                    // XPath has no syntax for a default namespace. When the acl element declares
                    // xmlns, that namespace is bound to the prefix "b" and both query steps use
                    // it; without xmlns the plain names are used.
                    if (xa != null)
                        xmlNamespaceManager.AddNamespace("b", xa.Value);

                    if (xa == null)
                        aceNodeList = xDoc.SelectNodes("acl/ace", xmlNamespaceManager);
                    else
                        aceNodeList = xDoc.SelectNodes("b:acl/b:ace", xmlNamespaceManager);

                    if (aceNodeList != null)
                    {
                        foreach (XmlNode aceNode in aceNodeList)
                        {
                            // An ACE is used only when its first child is named principal (any
                            // case) and that node's first child is named exactly dsref. ACEs of
                            // any other shape are skipped without a report.
                            if (aceNode.ChildNodes.Count > 0 && String.Compare(aceNode.ChildNodes[0].Name, "principal", true) == 0 && aceNode.ChildNodes[0].ChildNodes.Count > 0 && String.Compare(aceNode.ChildNodes[0].ChildNodes[0].Name, "dsref") == 0)
                            {
                                XmlNode nodes = aceNode.ChildNodes[0].ChildNodes[0];
                                if (nodes != null)
                                {
                                    string handle = XmlUtils.GetNodeAttrStr(nodes, "handle");

                                    var readers = XmlUtils.GetAllNodesByName(aceNode, "readers");
                                    var writers = XmlUtils.GetAllNodesByName(aceNode, "writers");
                                    var managers = XmlUtils.GetAllNodesByName(aceNode, "managers");

                                    // On servers of major version 3 or above, each right has a
                                    // second element name, which is tried when the first lookup
                                    // finds nothing.
                                    if (IsVersion3OrAbove)
                                    {
                                        if (readers.Capacity <= 0)
                                        {
                                            readers = XmlUtils.GetAllNodesByName(aceNode, "readobject");
                                        }

                                        if (writers.Capacity <= 0)
                                        {
                                            writers = XmlUtils.GetAllNodesByName(aceNode, "writeobject");
                                        }

                                        if (managers.Capacity <= 0)
                                        {
                                            managers = XmlUtils.GetAllNodesByName(aceNode, "manage");
                                        }
                                    }
                                    // The principal handle is resolved like any other id, which
                                    // may load and cache a whole group membership the first time
                                    // it is seen.
                                    SecurityEntity securityEntity = this.GetEntityDetails(handle);

                                    if (securityEntity != null)
                                    {
                                        // Each right that is present adds its bit. An ACE with
                                        // readers and managers but no writers gives Read | Manage,
                                        // and an ACE with none of them gives mask 0 but is still
                                        // added.
                                        ulong permissionMask = 0;
                                        if (readers.Capacity > 0)
                                        {
                                            permissionMask = permissionMask | (ulong)DocuSharePermission.DF_PERMIT_READER;
                                        }
                                        if (writers.Capacity > 0)
                                        {
                                            permissionMask = permissionMask | (ulong)DocuSharePermission.DF_PERMIT_WRITER;
                                        }
                                        if (managers.Capacity > 0)
                                        {
                                            permissionMask = permissionMask | (ulong)DocuSharePermission.DF_PERMIT_MANAGER;
                                        }

                                        AccessControlEntry ace = new AccessControlEntry(permissionMask, securityEntity);
                                        acl.AddEntry(ace);
                                    }
                                    else
                                    {
                                        Log.WriteLine(LogLevel.Error, "DocuShare Exporter", "Failed reading permissions of entity '{0}' in item (Handle {1})", handle, objItem.Handle);
                                        this._executionReport.AddEntry(ExecutionReportEntryType.Error, "Failed reading permissions of entity '{0}' in item (Handle {1}). See logs for details.", handle, objItem.Handle);
                                    }
                                }
                                else
                                {

                                    Log.WriteLine(LogLevel.Error, "DocuShare Exporter", "Failed reading ACL of item (Handle {0}). Pricipal name was null.", objItem.Handle);
                                    this._executionReport.AddEntry(ExecutionReportEntryType.Error, "Failed reading ACL of item (Handle {0}). See logs for details.", objItem.Handle);
                                }
                            }
                        }
                    }
                    else
                    {
                        Log.WriteLine(LogLevel.Error, "DocuShare Exporter", "Failed reading ACL of item (Handle {0}). ACE node was null.", objItem.Handle);
                        this._executionReport.AddEntry(ExecutionReportEntryType.Error, "Failed reading ACL of item (Handle {0}). See logs for details.", objItem.Handle);
                    }

                    // child is released here and set to null, so the release of it in the finally
                    // block does nothing.
                    NAR(child);
                    child = null;
                }
                else
                {
                    Log.WriteLine(LogLevel.Error, "DocuShare Exporter", "Failed reading ACL of item (Handle {0}). ACL was null.", objItem.Handle);
                    this._executionReport.AddEntry(ExecutionReportEntryType.Error, "Failed reading ACL of item (Handle {0}). See logs for details.", objItem.Handle);
                }
            }
            catch (Exception exception)
            {
                Log.WriteLine(LogLevel.Error, "DocuShare Exporter", "Failed reading ACL of item (Handle {0})", objItem.Handle, exception);
                this._executionReport.AddEntry(ExecutionReportEntryType.Error, "Failed reading ACL of item (Handle {0}). See logs for details.", objItem.Handle);
            }
            finally
            {
                // All COM wrappers created here are released on every path, including the early
                // return after a failed status.
                NAR(request);
                NAR(properties_cp);
                NAR(dom_doc);
                NAR(n_list);
                NAR(doc_elem);
                NAR(child);

                request = null;
                properties_cp = null;
                dom_doc = null;
                n_list = null;
                doc_elem = null;
                child = null;
            }

            return acl;
        }

        #endregion
        #region Property Sets

        /// <summary>
        /// Looks up a property set by profile first, then by the object type that
        /// GetDocuShareObjectType derives from profile. If typeId is given, the lookup is repeated
        /// with typeId as the profile. Returns null when no lookup matches.
        /// </summary>
        public PropertySet GetPropertySet(string profile, string typeId = null)
        {
            PropertySet ps;

            if (DocuSharePropertySets.AllPropertySets.TryGetValue(profile, out ps))
            {
                return ps;
            }
            profile = GetDocuShareObjectType(profile);

            if (DocuSharePropertySets.AllPropertySets.TryGetValue(profile, out ps))
            {
                return ps;
            }

            // Sometimes BaseTypeNumType.ITEM_TYPE is given as param which actually should be treated as Doc or URL    
            // In this case the params value will be null we will treat this Doc or URL accordingly
            if (!String.IsNullOrEmpty(typeId))
            {
                // The recursive call passes null as typeId, so the recursion stops after one
                // level.
                return GetPropertySet(typeId, null);
            }

            return null;
        }

        /// <summary>
        /// Linear search over every custom property list; Contains uses the Property type's own
        /// equality.
        /// </summary>
        private static bool IsCustomProperty(Property property)
        {
            foreach (var properties in _customProperties.Values)
            {
                if (properties.Contains(property))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Normalises value and stores it on item, or skips it when it carries no information. Any
        /// exception, for example from a value that can't be converted, is logged and reported with
        /// the item href and property title instead of being thrown.
        /// </summary>
        private void AddPropertyValue(Item item, Property property, object value)
        {
            try
            {
                if (value == null || value == DBNull.Value)
                    return;

                if (value is List<String> && ((List<String>)value).Count == 0)
                    return;

                // Dates equal to DocuShareMinDateTime count as unset. Other dates of non-custom
                // properties are converted to UTC by TimeZoneConverter, while dates of custom
                // properties are stored as read.
                if (property.PropertyType == PropertyType.Date && value is DateTime)
                {
                    if ((DateTime)value == DocuShareMinDateTime)
                        return;

                    if (!IsCustomProperty(property))
                        value = TimeZoneConverter.ConvertToUtc(Convert.ToDateTime(value));
                }

                // User-or-group text is reduced to what lies between the first "(" and the first
                // ")", then cut at the first comma. For example, "Name (User-7, extra)" gives
                // "User-7, extra" and then "User-7". Without ")", the whole text is only cut at
                // its first comma, and text without "(" is kept as is.
                if (property.PropertyType == PropertyType.UserOrGroup)
                {
                    if (string.IsNullOrEmpty(value.ToString().Trim()))
                        return;

                    if (value.ToString().Contains("("))
                    {
                        int startIndex = value.ToString().IndexOf("(") + 1;
                        int endIndex = value.ToString().IndexOf(")");
                        if (endIndex != -1)
                            value = value.ToString().Substring(startIndex, endIndex - startIndex);

                        int commaIndex = value.ToString().IndexOf(',');
                        if (commaIndex > -1)
                            value = value.ToString().Substring(0, commaIndex);
                    }
                }

                item.AddPropertyValue(property, value);
            }
            catch (Exception exception)
            {
                {
                    Log.WriteLine(LogLevel.Error, "DocuShare Exporter", string.Format("An error occurred at item {0} when setting property {1} to {2}", item.Href, property.Title, value ?? "(null)"), exception);
                    this._executionReport.AddEntry(ExecutionReportEntryType.Error, "An error occurred at item {0} when setting property {1} to {2}. See logs for details.", item.Href, property.Title, value ?? "(null)");
                }
            }
        }
        #endregion
    #region Icons

        /// <summary>List of 16x16 icons representing the type of top-level collection</summary>
        public ImageList IconsImageList { get { return _imageList; } }

        /// <summary>DocuShare - the default, Folder, Document, Image, Presentation, Video</summary>
        public int GetImageListIconIndex(Item item)
        {
            // Null items and anything that is not a Folder get index 0. For folders the base type
            // number is mapped, and a missing or non-int value also falls back to 0 through the
            // catch.
            if (item == null)
                return 0;

            int typeNum;
            int index;

            if (item is Folder)
            {
                try
                {
                    typeNum = (int)item.GetPropertyValue(DocuShareProperties.BaseTypeNumProperty);
                    index = GetImageListIconIndex(typeNum);
                }
                catch { index = 0; }
            }
            else
            {
                return 0;
            }

            return index;
        }

        /// <summary>
        /// Index positions follow the order in which InitImageList adds images: 0 DocuShare, 1
        /// Folder, 2 Calendar, 3 Discussion, 4 Weblog, 5 Wiki, 6 Workspace. The DocuShare
        /// collection type and any unlisted type share the default icon 0.
        /// </summary>
        public int GetImageListIconIndex(int itemType)
        {
            if (itemType == 0)
                return 0;

            switch (itemType)
            {
                default: return 0;
                case (int)BaseTypeNumType.DSCOLLECTION_TYPE: return 0;
                case (int)BaseTypeNumType.COLLECTION_TYPE: return 1;
                case (int)BaseTypeNumType.CALENDAR_TYPE: return 2;
                case (int)BaseTypeNumType.DSDISCUSSION_TYPE: return 3;
                case (int)BaseTypeNumType.WEBLOG_TYPE: return 4;
                case (int)BaseTypeNumType.WIKI_TYPE: return 5;
                case (int)BaseTypeNumType.WORKSPACE_TYPE: return 6;
            }
        }

        /// <summary>
        /// The add order fixes the indexes that GetImageListIconIndex returns, so a new icon must
        /// be appended here and mapped there. Fuchsia is passed as the transparent colour of each
        /// bitmap.
        /// </summary>
        private void InitImageList()
        {
            _imageList = new ImageList { ColorDepth = ColorDepth.Depth24Bit };

            var bit = EmbeddedResourcesManager.GetBitmap(typeof(EcmDocuShareExporter), "DocuShare");
            _imageList.Images.Add(bit, Color.Fuchsia);

            bit = EmbeddedResourcesManager.GetBitmap(typeof(EcmDocuShareExporter), "Folder");
            _imageList.Images.Add(bit, Color.Fuchsia);

            bit = EmbeddedResourcesManager.GetBitmap(typeof(EcmDocuShareExporter), "Calendar");
            _imageList.Images.Add(bit, Color.Fuchsia);

            bit = EmbeddedResourcesManager.GetBitmap(typeof(EcmDocuShareExporter), "Discussion");
            _imageList.Images.Add(bit, Color.Fuchsia);

            bit = EmbeddedResourcesManager.GetBitmap(typeof(EcmDocuShareExporter), "Weblog");
            _imageList.Images.Add(bit, Color.Fuchsia);

            bit = EmbeddedResourcesManager.GetBitmap(typeof(EcmDocuShareExporter), "Wiki");
            _imageList.Images.Add(bit, Color.Fuchsia);

            bit = EmbeddedResourcesManager.GetBitmap(typeof(EcmDocuShareExporter), "Workspace");
            _imageList.Images.Add(bit, Color.Fuchsia);
        }

        #endregion

        /// <summary>
        /// Decides which ACL element names are tried and whether the service-library lookup runs;
        /// while _majorVersion is still 0 this is false.
        /// </summary>
        private bool IsVersion3OrAbove { get { return _majorVersion > 2; } }


        #region COM Helper Methods

        /// <summary>
        /// Releases a runtime callable wrapper completely with FinalReleaseComObject. Null is
        /// ignored, and any exception, such as the one raised for a non-COM object, is swallowed.
        /// </summary>
        private static void NAR(object o)
        {
            try
            {
                if (o != null)
                    Marshal.FinalReleaseComObject(o);
            }
            catch { }
            finally
            {
                o = null;
            }
        }

        /// <summary>
        /// Serves the same purpose as NAR but calls ReleaseComObject in a loop until the count
        /// reaches zero; exceptions are swallowed here as well.
        /// </summary>
        private static void DisposeAndReleaseCom(object o)
        {
            try
            {
                if (o != null)
                    while (Marshal.ReleaseComObject(o) > 0) { }
            }
            catch { }
            finally
            {
                o = null;
            }
        }

        #endregion

        #region Calendar
        /// <summary>
        /// Returns the start of the last occurrence of a repeating entry. numRepeat counts
        /// occurrences, so the offset is numRepeat - 1 intervals. A weekly entry with numRepeat 3
        /// gives datetime plus 14 days, and a monthly entry with numRepeat 1 gives datetime itself.
        /// </summary>
        private static DateTime GetActualEndAtTime(DateTime datetime, int repeatType, int numRepeat)
        {
            try
            {
                numRepeat = numRepeat - 1;
                // REPEAT_NONE and unknown types return datetime unchanged. A result outside the
                // DateTime range makes the Add call throw, and the catch turns that into
                // DateTime.MaxValue.
                switch (repeatType)
                {
                    default: return datetime;
                    case (int)ComponentRepeatType.REPEAT_NONE: break;
                    case (int)ComponentRepeatType.REPEAT_DAILY: return datetime.AddDays(numRepeat);
                    case (int)ComponentRepeatType.REPEAT_WEEKLY: return datetime.AddDays(numRepeat * 7);
                    case (int)ComponentRepeatType.REPEAT_FORTNIGHTLY: return datetime.AddDays(numRepeat * 7 * 2);
                    case (int)ComponentRepeatType.REPEAT_MONTHLY: return datetime.AddMonths(numRepeat);
                    case (int)ComponentRepeatType.REPEAT_YEARLY: return datetime.AddYears(numRepeat);
                }
            }
            catch
            {
                return DateTime.MaxValue;
            }
            return datetime;
        }

        /// <summary>
        /// Gives the text label for a numeric repeat type, or "Unknown" for values outside the
        /// enum.
        /// </summary>
        private static string GetRepeatType(int type)
        {
            switch (type)
            {
                default: return "Unknown";
                case (int)ComponentRepeatType.REPEAT_NONE: return "None";
                case (int)ComponentRepeatType.REPEAT_DAILY: return "Daily";
                case (int)ComponentRepeatType.REPEAT_WEEKLY: return "Weekly";
                case (int)ComponentRepeatType.REPEAT_FORTNIGHTLY: return "Every 2 Weeks";
                case (int)ComponentRepeatType.REPEAT_MONTHLY: return "Monthly By Date";
                case (int)ComponentRepeatType.REPEAT_YEARLY: return "Yearly";
            }
        }

        /// <summary>
        /// Maps a repeat-interval name, compared in lower case, to the enum's numbers. Names not
        /// listed give 0 just like "none", and a null string throws.
        /// </summary>
        private static int GetRepeatType(string strRepeatInterval)
        {
            switch (strRepeatInterval.ToLower())
            {
                case "none": return 0;
                case "daily": return 1;
                case "weekly": return 2;
                case "every2weeks": return 3;
                case "monthlybydate": return 4;
                case "yearly": return 5;
                default: return 0;
            }
        }
        #endregion

        /// <summary>
        /// Builds an item name that is valid on the file system, free of HTML tags, within the
        /// length limit and not yet used under parent. For files, the extension is taken from the
        /// original title's last dot and passed separately to GetUnusedName. A dot at index 0 does
        /// not count as an extension.
        /// </summary>
        private static string GetValidName(string title, Folder parent, bool isFolder)
        {
            string validSystemName = FileUtil.GetValidFileSystemName(title);
            string validHtmlTagName = Utils.ClearHtmlTags(validSystemName);

            // A null result from ClearHtmlTags is passed on as null before any length or
            // uniqueness step runs.
            if (validHtmlTagName == null)
                return null;

            validSystemName = GetValidLengthName(validHtmlTagName,isFolder);
            if (isFolder)
            {
                validSystemName = parent.GetUnusedName(validSystemName, validSystemName, true);
            }
            else
            {
                int indexExtension = title.LastIndexOf('.');
                if (indexExtension > 0)
                {
                    var extension = title.Substring(indexExtension);
                    validSystemName = parent.GetUnusedName(validSystemName, title.Substring(0, indexExtension), false, extension);
                }
                else
                {
                    validSystemName = parent.GetUnusedName(validSystemName, title, false);
                }
            }
            return validSystemName;
        }

        /// <summary>
        /// Folder names are cut to SP_COLL_MAX_TITLE_LENGTH. Longer file names keep their extension
        /// and lose characters before it: with a limit of 10, "abcdefghijkl.txt" keeps ".txt" and
        /// its first 6 characters, giving "abcdef.txt".
        /// </summary>
        private static string GetValidLengthName(string name, bool isFolder)
        {
            if(isFolder)
            {
                if (name.Length > SP_COLL_MAX_TITLE_LENGTH)
                    return name.Substring(0, SP_COLL_MAX_TITLE_LENGTH);
            }
            else
            {
                if (name.Length > SP_FILE_MAX_TITLE_LENGTH)
                {
                    var extensionPosition = name.LastIndexOf('.');
                    var extension = string.Empty;
                    if (extensionPosition > 0)
                        extension = name.Substring(extensionPosition);
                    return name.Substring(0, (SP_FILE_MAX_TITLE_LENGTH - extension.Length)) + extension;
                }
            }
            return name;
        }

        /// <summary>
        /// Reserves a folder href in _foldersHref and returns it. The first request for a handle
        /// gets it unchanged, and later ones get "#1", "#2" and so on appended. The lock makes the
        /// check and the reservation one step across threads.
        /// </summary>
        private string GetFolderHref(string baseHandle)
        {
            lock (_foldersHref)
            {
                string href = baseHandle;
                int i = 1;
                while (_foldersHref.ContainsKey(href))
                {
                    href = baseHandle + "#" + (i++);
                }
                _foldersHref[href] = true;
                return href;
            }
        }

        /// <summary>
        /// Unlike GetFolderHref, the result always carries a suffix, starting at "#1", and it is
        /// reserved in the separate _duplicateItemsHref map.
        /// </summary>
        private string GetUniqueHrefForDuplicateItem(string baseHandle)
        {
            lock (_duplicateItemsHref)
            {
                int i = 1;
                string href = baseHandle + "#" + (i++);

                while (_duplicateItemsHref.ContainsKey(href))
                {
                    href = baseHandle + "#" + (i++);
                }
                _duplicateItemsHref[href] = true;
                return href;
            }
        }

        /// <summary>
        /// Returns -1 on servers below major version 3. Otherwise the service library is chosen on
        /// the first call only and kept in _serviceLibrary for later calls.
        /// </summary>
        private int SetServiceLibraryAndFindWeblogHandleNum(int documentHandleNum)
        {
            if (!IsVersion3OrAbove)
                return -1;

            if (_serviceLibrary == null)
            {
                SetServiceLibrary(documentHandleNum);
            }

            return FindWeblogHandleNumForDocument(documentHandleNum);
        }

        /// <summary>
        /// Tries "ServicesLib" and then "ServiceLib", and keeps the first one for which
        /// CheckIfUrlexists reports true for this document; when neither does, "ServicesLib" is
        /// used.
        /// </summary>
        private void SetServiceLibrary(int documentHandleNum)
        {
            foreach (string library in new[] { "ServicesLib", "ServiceLib" })
            {
                if (!CheckIfUrlexists(documentHandleNum, library))
                    continue;

                _serviceLibrary = library;
                Log.WriteLine(LogLevel.Debug, "DocuShare Exporter", "Setting Service Library '{0}'", _serviceLibrary);
                return;
            }

            //This should not happen
            _serviceLibrary = "ServicesLib";
            Log.WriteLine(LogLevel.Debug, "DocuShare Exporter", "This should not happen. Setting Default Service Library '{0}'", _serviceLibrary);
        }
    }
}
