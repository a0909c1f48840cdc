/*
 * Walks a DocuShare server through Gateway COM objects. Child containers become Folder objects,
 * child leaf objects become Item objects, and item content is later downloaded to disk.
 * GetChildSubFolders and GetChildItems share a locked set of handles, ItemsForCheckingDuplicate,
 * so the first location that registers a handle becomes its primary location; later sightings are
 * dropped, copied again or turned into link items, as the duplicate options decide. GetFolderItems
 * first serves a list cached in _folderToItem if one exists; otherwise it loads and enumerates a
 * container's children and hands each one to GetChildItems, stopping or pausing on the shared
 * signals. DownloadItem writes a redirect page for URLs, writes a page for wiki pages when set to,
 * or calls DSDownload for documents and mail, and then ProcessMsgFile fetches mail attachments
 * into a temporary folder before calling UpdateMsgFile. COM objects are released through NAR in
 * finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Web.Security;
using DSITEMENUMLib;
using DSServerMap;
using HtmlAgilityPack;
using Redemption;
using File = System.IO.File;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.Interfaces;
using Talnelio.Common.Branding;
using Talnelio.Common.ExecutionReport;

namespace Talnelio.Common.EcmDocuShareExporter
{
	#region Ecm Xml Store Exporter

	/// <summary>
	/// DocuShare implementation of IEcmXmlStoreExporter
	/// </summary>
	public partial class EcmDocuShareExporter : PauseAndResume, IEcmXmlStoreExporter, IFolderByIdResolver, ISecurityExporter
	{
		/// <summary>
		/// OR'd into DSGatewayMode of each child in GetChildSubFolders and GetChildItems when
		/// ShowDocushareStatusUpdate is off.
		/// </summary>
		private const int QuietGatewayMode = 65537;
		/// <summary>
		/// OR'd into the container's Options before each DSLoadChildren call in GetFolderItems,
		/// including the retry.
		/// </summary>
		private const int LoadAllChildrenOptions = 262467;
		/// <summary>
		/// Passed to EnumObjects to obtain the enumerator over the loaded children.
		/// </summary>
		private const int EnumAllObjects = 14;

		#region Folders And Items

		/// <summary>
		/// Get the container's child containers
		/// </summary>
		/// <param name="parent">The container from which to get the child containers</param>
		/// <param name="outFolders">Child containers found for container</param>
		private void GetChildSubFolders(Folder parent, bool getLite, List<Folder> outFolders, IItemObj objParentItem, IItemObj objChildItem)
		{
			// The gateway is attached before anything else so that Handle and the loaded
			// properties can be read from the child.
			objChildItem.AttachGateway(Gateway, true);
			// A child whose handle matches an exported ancestor of parent would lead the crawl
			// back up the tree, so it is dropped here.
			if (CheckFolderAncestors(parent, objChildItem))
			{
				return;
			}
			if (!_customOptions.ShowDocushareStatusUpdate)
			{
				objChildItem.DSGatewayMode |= QuietGatewayMode;
			}
			// Only after this load can CheckExpirationDate and the BaseTypeNum dispatch below read
			// the child's properties.
			objChildItem.DSLoadProps(); //This call populates the objects properties in-memory but does not actually go to the database to retrieve this data
			// An expired child yields no folder, and its handle is never registered in the shared
			// duplicate set, because that check comes later.
			if (!CheckExpirationDate(objChildItem))
			{
				return;
			}
			// A subfolder of parent whose href equals this handle is reused instead of being
			// created again; for a weblog, its comments folder is taken from
			// _webLogToWebLogEntryComments or created once and cached, so repeated calls return
			// the same pair.
			var newFolder = parent.GetSubfolderByHref(objChildItem.Handle);
			Folder weblogComments = null;
			if (newFolder != null)
			{
				outFolders.Add(newFolder);
				_executionReport.AddEntry("Created a container '" + newFolder.Name + "'");
                if (objChildItem.BaseTypeNum == (int)DocushareApiTypes.Weblog && _customOptions.ExportWeblog)
                {
                    if (!_webLogToWebLogEntryComments.TryGetValue(newFolder, out weblogComments))
                    {
                        weblogComments = CreateWeblog(objChildItem, parent, false, true);
                        _webLogToWebLogEntryComments.Add(newFolder, weblogComments);
                        outFolders.Add(weblogComments);
                    }
                    else
                    {
                        outFolders.Add(weblogComments);
                    }
                    _executionReport.AddEntry("Created a container '" + weblogComments.Name + "'");
                }
				return;
			}

			//Check if folder already processed, Show only those folders which are explicitly processing in same location 
			if (parent.GetChildItemByHref(objChildItem.Handle) != null)
				return;

			// Records whether this call put the handle into the shared set, so that only this call
			// may take it out again.
			var isAddedOnUniqueList = false;

			var isFirstOrSecondLocation = true;

			// Children of the root (parent handle "Server") skip the duplicate check and count as
			// first locations without being registered; a parent with no handle value still goes
			// through the check.
			if(parent.GetPropertyValue(DocuShareProperties.HandleProperty)?.ToString() != "Server")
				isFirstOrSecondLocation = IsFirstLocation(objChildItem.Handle, parent.Href, ref isAddedOnUniqueList);
			
			// With the Single option, every location after the first is skipped silently.
			if (_customOptions.DuplicateFoldersInLocations == DuplicateOption.OnlyOriginal && !isFirstOrSecondLocation)
			{
				return;
			}

			// Reached for a first location, or for every location under the Duplicate option; the
			// BaseTypeNum together with that type's export flag picks the factory method.
			if (isFirstOrSecondLocation || _customOptions.DuplicateFoldersInLocations == DuplicateOption.Duplicate)
			{
				if (objChildItem.BaseTypeNum == (int)DocushareApiTypes.Folder && _customOptions.ExportCollections)
				{
					newFolder = CreateCollection(objChildItem, parent, getLite);
				}
				else if (objChildItem.BaseTypeNum == (int)DocushareApiTypes.Calendar && _customOptions.ExportCalendars)
				{
					newFolder = CreateCalendar(objChildItem, parent, getLite);
				}
				else if (objChildItem.BaseTypeNum == (int)DocushareApiTypes.BulletinBoard && _customOptions.ExportDiscussions)
				{
					newFolder = CreateDiscussion(objChildItem, parent, getLite);
				}
				else if (objChildItem.BaseTypeNum == (int)DocushareApiTypes.Weblog && _customOptions.ExportWeblog)
				{
					newFolder = CreateWeblog(objChildItem, parent, getLite,false);
					// The comments folder is made only when ExportWeblogComments is on and only
					// once per weblog folder; GetFolderItems drops the cached pair after it lists
					// that weblog's items.
					if (!_webLogToWebLogEntryComments.ContainsKey(newFolder) && _customOptions.ExportWeblogComments)
					{
						weblogComments = CreateWeblog(objChildItem, parent, getLite,true);
						_webLogToWebLogEntryComments.Add(newFolder, weblogComments);
					}
				}
				else if (objChildItem.BaseTypeNum == (int)DocushareApiTypes.WikiLanding && _customOptions.ExportWiki)
				{
					newFolder = CreateWiki(objChildItem, parent, getLite);
				}
				else if (objChildItem.BaseTypeNum == (int)DocushareApiTypes.Workspace && _customOptions.ExportWorkspaces)
				{
					newFolder = CreateWorkspace(objChildItem, parent, getLite);
				}
				else if (!IsKnownObjectType(objChildItem.BaseTypeNum))
				{
					var msg = new StringBuilder();
					msg.AppendLine(string.Format("Unknown object type:\r\nTypeNum: {0}\r\nType: {1}\r\nTypeId: {2}", objChildItem.TypeNum, objChildItem.Type, objChildItem.typeId));
					if (objChildItem.TypeNum != objChildItem.BaseTypeNum)
					{
						msg.AppendLine("BaseTypeNum: " + objChildItem.BaseTypeNum);
						msg.AppendLine("BaseType: " + objChildItem.BaseType);
					}
					msg.AppendLine("Handle: " + objChildItem.Handle);
					Log.WriteLine(LogLevel.Info, "DocuShare Exporter", msg.ToString());
					return;//Avoid creating links of unknown TypeNums
				}
				else if (isAddedOnUniqueList)// only remove for folders or entires where it's set to true initially
				{
					//Removing of items added in uniqeorder List
					RemoveFromUniqueList(objChildItem.Handle);
				}
			}//Creating link for same folder on single location, Same as DuplicateAsLink option.
			else if (!isFirstOrSecondLocation && _customOptions.DuplicateFoldersInLocations == DuplicateOption.DuplicateAsLink)
			{
				if (objChildItem.BaseTypeNum == (int)DocushareApiTypes.Folder && _customOptions.ExportCollections ||
					objChildItem.BaseTypeNum == (int)DocushareApiTypes.Calendar && _customOptions.ExportCalendars ||
					objChildItem.BaseTypeNum == (int)DocushareApiTypes.BulletinBoard && _customOptions.ExportDiscussions ||
					objChildItem.BaseTypeNum == (int)DocushareApiTypes.Weblog && _customOptions.ExportWeblog ||
					objChildItem.BaseTypeNum == (int)DocushareApiTypes.WikiLanding && _customOptions.ExportWiki ||
					objChildItem.BaseTypeNum == (int)DocushareApiTypes.Workspace && _customOptions.ExportWorkspaces)
				{
					Log.WriteLine(LogLevel.UserAction, "DocuShare Exporter", "Same folder exists on current export. Hence creating folder as aspx link file. '{0}'", objChildItem.Handle);
					_executionReport.AddEntry("Same folder exists on current export. Hence creating folder '" + objChildItem.Handle + "' as aspx link file.");
					var url = CreateUrl(objChildItem, parent, true);
					// Marks the link as coming from the folder crawl rather than from the item
					// listing.
					url.IsCreatedDuringFolderCrawl = true;
				}
			}

			// newFolder is null when the type was disabled, unknown, or written as a link;
			// otherwise its Id is set to the DocuShare handle.
			if (newFolder != null)
			{
				outFolders.Add(newFolder);
			_executionReport.AddEntry("Created a container '" + newFolder.Name + "'");

				newFolder.Id = objChildItem.Handle;
			}

			// Added after its weblog folder, so in outFolders the comments folder follows the
			// weblog it belongs to.
			if (weblogComments != null)
			{
				_executionReport.AddEntry("Created a container '" + weblogComments.Name + "'");
				outFolders.Add(weblogComments);
			}
		}

		/// <summary>
		/// Check and add happen under one lock, so when two threads meet the same handle, exactly
		/// one gets true and has isAddedOnUniqueList set; the flag is never reset here, so callers
		/// pass it in as false.
		/// </summary>
		private bool IsFirstLocation(string handle, string parentHandle, ref bool isAddedOnUniqueList)
		{
			lock (ItemsForCheckingDuplicate)
			{
				if (!ItemsForCheckingDuplicate.Contains(handle))
				{
					isAddedOnUniqueList = true;
					ItemsForCheckingDuplicate.Add(handle);
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Uses the same lock as IsFirstLocation and undoes a registration, so a later location can
		/// claim the handle.
		/// </summary>
		private void RemoveFromUniqueList(string handle)
		{
			lock (ItemsForCheckingDuplicate)
			{
				ItemsForCheckingDuplicate.Remove(handle);
			}
		}

		/// <summary>
		/// This condition is added to prevent Recursive folder call back to same ancestor folder 
		/// </summary>
		private static bool CheckFolderAncestors(Folder parent, IItemObj objChildItem)
		{
			var outer = parent;
			// The walk goes up through Exported folders only and stops at the first non-exported
			// folder or at the root; for example, with parent C and its parent B both exported, a
			// child whose handle equals B's returns true.
			while (outer != null && outer.Exported)
			{
				if (outer.GetPropertyValue(DocuShareProperties.HandleProperty).ToString() == objChildItem.Handle)
				{
					return true;
				}
				outer = outer.Parent;
			}
			return false;
		}

		#endregion
		/// <summary>
		/// All filtering uses the one shared FilterPropertySet from DocuSharePropertySets.
		/// </summary>
		public PropertySet GetFilterFields()
		{
			return DocuSharePropertySets.FilterPropertySet;
		}


		/// <summary>
		/// No per-item filter XML is produced; callers always get an empty string.
		/// </summary>
		public string GetFilterXmlForItem(Item item)
		{
			return string.Empty;
		}

		public int GetItemCount(Folder parent)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// Signal that we are paused, so stop whatever we are doing until we get a signal to start again.
		/// </summary>
		private void PausedSignaled()
		{
			// Blocks on the base class wait only while the pause flag is set; execution resumes
			// when the wait is released.
			if (_psi.PausedSignaled)
			{
				base.WaitOne();
			}
		}

		public Item[] GetFolderItems(Folder parent, PropertyValuePair[] filters, bool useORcondtion, int numberOfItems)
		{
			// numberOfItems of -1 means no limit; stop, limit and exception paths all return
			// whatever was collected so far.
			Log.WriteLine(LogLevel.UserAction, "DocuShare Exporter", "Retrieving items of folder '{0}' Handle: {1}", parent.Name, parent.Href);
			List<Item> outItems = new List<Item>();
			IItemObj parentContainer = null;
			IEnumObj childrenEnum = null;
			List<Item> inOutItems;
			// A list cached for this folder is handed out once and then removed, so the next call
			// for the same folder goes to the server.
			if (_folderToItem.ContainsKey(parent) && _folderToItem.TryGetValue(parent, out inOutItems))
			{
				_folderToItem.Remove(parent);
				return inOutItems.ToArray();
			}
			try
			{
				var parentTypeNum = (int)parent.GetPropertyValue(DocuShareProperties.TypeNumProperty);
				var handle = parent.GetPropertyValue(DocuShareProperties.HandleProperty).ToString();
				// A parent whose TypeNum is 1 is opened as the "Server" object; every other
				// container is opened by its handle.
				if (parentTypeNum == 1)
				{
					parentContainer = (IItemObj)Server.CreateObject("Server");
				}
				else
				{
					parentContainer = (IItemObj)Server.CreateObject(handle);
				}
				parentContainer.AttachGateway(Gateway, true);
				parentContainer.Options |= LoadAllChildrenOptions;
				var errorCode = parentContainer.DSLoadChildren();
				// On a nonzero load result, the container object is released, recreated with the
				// same options, and loaded once more; a second failure is only logged and falls to
				// the warning branch below.
				if (errorCode != 0)
				{
					Log.WriteLine(LogLevel.Info, "DocuShare Exporter", "Error Code = " + errorCode);
					//The problem is inherient with DocuShare source, but in here we could solve it by restarting the gateway object, and get children for the problematic folder again 
					Log.WriteLine(LogLevel.Info, "DocuShare Exporter", "Re-initializing gateway object...");
					NAR(parentContainer);
					if (parentTypeNum == 1)
					{
						parentContainer = (IItemObj)Server.CreateObject("Server");
					}
					else
					{
						parentContainer = (IItemObj)Server.CreateObject(handle);
					}
					parentContainer.AttachGateway(Gateway, true);
					parentContainer.Options |= LoadAllChildrenOptions;
					errorCode = parentContainer.DSLoadChildren();
					if (errorCode != 0)
					{
						Log.WriteLine(LogLevel.Info, "DocuShare Exporter", "Failed re-initializing gateway with error code = " + errorCode);
					}
				}
				if (errorCode == 0)
				{
					childrenEnum = (IEnumObj)parentContainer.EnumObjects(EnumAllObjects);
					childrenEnum.reset();

					// The limit is checked against outItems before each child, but one child can
					// add several items; for example, a limit of 2 with a child that yields 3
					// documents returns 3 items.
					while (childrenEnum.NextPos != 0)
					{
						if (numberOfItems != -1 && outItems.Count >= numberOfItems)
						{
							return outItems.ToArray();
						}
						if(_psi.StopSignaled)
						{
							return outItems.ToArray();
						}
						// Pausing happens between children, so the child being processed always
						// finishes first.
						if (_psi.PausedSignaled)
							WaitOne();

						// Each child object is released by GetChildItems in its finally block.
						var childItem = childrenEnum.nextItem;
						GetChildItems(parent, outItems, parentContainer, childItem);
					}
				}
				else if (errorCode != 259)	//Warn incase of other errors codes
				{
					Log.WriteLine(LogLevel.Info, "DocuShare Exporter", "Failed reading child items of {0}. Error code: {1}", parent.Href, errorCode);
					_executionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed reading child items of {0}. Error code: {1}", parent.Href, errorCode);
				}
			}
			catch (Exception e)
			{
				Log.WriteLine(LogLevel.Error, "DocuShare Exporter", "Failed reading items of collection {0}", parent.Href, e);

				_executionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed reading items of collection {0}. Error source: {1}. Descriptions: {2}.", parent.Href, e.Source, e.Message);
				return outItems.ToArray();
			}
			finally
			{
				// Runs on every exit path, early returns included, so the enumerator and the
				// container are always released.
				NAR(childrenEnum);
				childrenEnum = null;
				NAR(parentContainer);
				parentContainer = null;
			}
			//Finally Clearing the weblogentrycomments container
			if (_webLogToWebLogEntryComments.ContainsKey(parent))
			{
				_webLogToWebLogEntryComments.Remove(parent);
			}
			return outItems.ToArray();

		}

		/// <summary>
		/// Process a single DocuShare child item
		/// </summary>
		/// <param name="parent">DocuShare Folder</param>
		/// <param name="outItems">DoccuShare items</param>
		/// <param name="objParentItem">DocuShare Collection</param>
		/// <param name="objChildItem">Docushare Child item</param>
		private void GetChildItems(Folder parent, List<Item> outItems, IItemObj objParentItem, IItemObj objChildItem)
		{
			try
			{
				// Attaching the gateway comes first because IsFirstLocation below reads the
				// child's Handle.
				objChildItem.AttachGateway(Gateway, true);

				var isAddedOnUniqueList = false;

				var isFirstOrSecondLocation = true;

				// Unlike the folder path, the handle is registered before the expiration check, so
				// an expired item at its first location still holds the handle.
				if(parent.GetPropertyValue(DocuShareProperties.HandleProperty)?.ToString() != "Server")
				isFirstOrSecondLocation = IsFirstLocation(objChildItem.Handle, parent.Href, ref isAddedOnUniqueList);
				// Items follow DuplicateItemsInLocations, which is set apart from the folder
				// option.
				if (_customOptions.DuplicateItemsInLocations == DuplicateOption.OnlyOriginal && !isFirstOrSecondLocation)
				{
					return;
				}

				if (!_customOptions.ShowDocushareStatusUpdate)
				{
					objChildItem.DSGatewayMode |= QuietGatewayMode;
				}

				objChildItem.DSLoadProps(); //This call populates the objects properties in-memory but does not actually go to the database to retrieve this data
				if (!CheckExpirationDate(objChildItem))
				{
					return;
				}
				Item item = null;
				Item[] multipleItems = null;

				if (isFirstOrSecondLocation || _customOptions.DuplicateItemsInLocations == DuplicateOption.Duplicate)
				{
					// Events and bulletins are created here without checking any export flag,
					// whereas the link branch below gates them by ExportCalendars and
					// ExportDiscussions.
					switch (objChildItem.BaseTypeNum)
					{
						case (int)DocushareApiTypes.File:
							if (!_customOptions.ExportDocuments)
							{
								return;
							}
							// A single document can yield several items, so the result goes to
							// multipleItems rather than item.
							multipleItems = CreateDocuments(objChildItem, parent);
							break;
						case (int)DocushareApiTypes.Event:
							item = CreateEvent(objChildItem, parent);
							break;
						case (int)DocushareApiTypes.URL:
							if (!_customOptions.ExportLink)
							{
								return;
							}
							item = CreateUrl(objChildItem, parent, false);
							break;
						case (int)DocushareApiTypes.Mail:
							if (!_customOptions.ExportMailMessages)
							{
								return;
							}
							item = CreateMailMessage(objChildItem, parent);
							break;
						case (int)DocushareApiTypes.Bulletin:
							multipleItems = CreateBulletin(objChildItem, parent, string.Empty);
							break;
						case (int)DocushareApiTypes.WikiPage:
							// The parent's type decides what a WikiPage becomes: a Wiki gives a
							// page or an aspx item, a Weblog gives an entry, and any other parent
							// gives nothing while the handle stays registered.
							if (objChildItem.ParentTypeNum == (int)DocushareApiTypes.WikiLanding)
							{
								if (_customOptions.ExportWikiPageAsAspx)
								{
									item = ExportAsAspx(objChildItem, parent);
								}
								else
								{
									item = CreateWikiPage(objChildItem, parent, string.Empty);
								}
							}
							else if (objChildItem.ParentTypeNum == (int)DocushareApiTypes.Weblog)
							{
								item = CreateWeblogEntry(objChildItem, parent, string.Empty);
							}
							break;
						default:
							// Known but unhandled types, such as containers met during item
							// listing, release their registration; a disabled document, link or
							// mail returns earlier and keeps it.
							if (isAddedOnUniqueList)// only remove for folders or entires where it's set to true initially
							{
								//Removing of items added in uniqeorder List
								RemoveFromUniqueList(objChildItem.Handle);
							}
							if (!IsKnownObjectType(objChildItem.BaseTypeNum))
							{
								Log.WriteLine(LogLevel.Info, "DocuShare Exporter", "Unhandled DocuShare object type: {0}", objChildItem.BaseTypeNum);
							}
							return;
					}
				}//Creating link for same folder on single location, Same as DuplicateAsLink option.
				// Under DuplicateAsLink, a later location of an enabled item type becomes a link
				// item created by CreateUrl with its last argument true.
				if (!isFirstOrSecondLocation && _customOptions.DuplicateItemsInLocations == DuplicateOption.DuplicateAsLink)
				{
					if (objChildItem.BaseTypeNum == (int)DocushareApiTypes.File && _customOptions.ExportDocuments ||
						objChildItem.BaseTypeNum == (int)DocushareApiTypes.Event && _customOptions.ExportCalendars ||
						objChildItem.BaseTypeNum == (int)DocushareApiTypes.URL && _customOptions.ExportLink ||
						objChildItem.BaseTypeNum == (int)DocushareApiTypes.Mail && _customOptions.ExportMailMessages ||
						objChildItem.BaseTypeNum == (int)DocushareApiTypes.Bulletin && _customOptions.ExportDiscussions ||
						objChildItem.BaseTypeNum == (int)DocushareApiTypes.WikiPage && (objChildItem.ParentTypeNum == (int)DocushareApiTypes.WikiLanding || objChildItem.ParentTypeNum == (int)DocushareApiTypes.Weblog))
					{
						Log.WriteLine(LogLevel.UserAction, "DocuShare Exporter", "Same item exist on current export. Hence creating item as Aspx link file. '{0}'", objChildItem.Handle);
						item = CreateUrl(objChildItem, parent, true);
					}
				}
				// Both values may be null, for example a wiki page under a parent that is neither
				// a wiki nor a weblog, and then nothing is added.
				if (item != null) outItems.Add(item);
				if (multipleItems != null) outItems.AddRange(multipleItems);
			}
			catch (Exception e)
			{

				// Failures are reported for this child alone, so the enumeration in GetFolderItems
				// carries on with the next child.
				Log.WriteLine(LogLevel.Error, "DocuShare Exporter", "Failed reading item (Handle {0}) '{1}' of collection {2}", objChildItem.Handle, objChildItem.Title, parent.Href, e);
				_executionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed reading item of collection {0}. See logs for details.", parent.Href, e.Source, e.Message);
			}
			finally
			{
				// The child COM object is released on every path, the early returns included.
				NAR(objChildItem);
				objChildItem = null;
			}
		}

		/// <summary>
		/// Get a valid name for an object
		/// </summary>
		/// <param name="parent">Used to determine whether name is unique in the parent</param>
		private static string GetValidFilename(IItemObj objChildItem, Folder parent)
		{
			// Same naming chain as GenerateDocumentFilename, but the extension is excluded when
			// the name is validated and made unique.
			return GenerateDocumentFilename(objChildItem, parent, true);
		}

		private static string GenerateDocumentFilename(IItemObj objChildItem, Folder parent)
		{
			return GenerateDocumentFilename(objChildItem, parent, false);
		}

		private static string GenerateDocumentFilename(IItemObj objChildItem, Folder parent, bool excludeExtension)
		{
			string itemFileName = string.Empty;
			if (_customOptions.UseFilenNameForName)
			{
				// With UseFilenNameForName, the stored filename is used as it is; otherwise the
				// title is cleaned and given the extension of the filename, or of Name if the
				// filename has none.
				itemFileName = objChildItem.Filename;
			}
			else
			{
				itemFileName = FileUtil.GetValidFileSystemName(objChildItem.Title);
				var itemExtension = Path.GetExtension(objChildItem.Filename);
				if (string.IsNullOrEmpty(itemExtension))
				{
					itemExtension = Path.GetExtension(objChildItem.Name);
				}
				var fileExistingExtension = Path.GetExtension(itemFileName);
				// The compare ignores case, so for title "Budget.pdf" and filename "x.PDF" nothing
				// is appended, while for title "Budget" the result is "Budget.PDF".
				if (!string.IsNullOrEmpty(itemExtension) && !string.Equals(itemExtension, fileExistingExtension, StringComparison.OrdinalIgnoreCase))
					itemFileName = itemFileName + "." + itemExtension.TrimStart(new char[] { '.' });
			}
			return ComputeValidFileName(itemFileName, objChildItem.Name, objChildItem.ValidatedFileName, objChildItem.Title, objChildItem.Handle, parent, excludeExtension);
		}
		public static string ComputeValidFileName(string itemFileName, string itemName, string itemValidatedFileName, string itemTitle, string handle, Folder parent, bool excludeExtension)
		{
			// Candidates are tried in order: the derived filename, Name, ValidatedFileName and
			// Title; the first that passes IsValidFileName is kept.
			string baseName = FileUtil.GetValidFileSystemName(itemFileName);
			try
			{
				if (!IsValidFileName(baseName, excludeExtension))
				{
					baseName = FileUtil.GetValidFileSystemName(itemName);
					if (!IsValidFileName(baseName, excludeExtension))
					{
						baseName = FileUtil.GetValidFileSystemName(itemValidatedFileName);
						if (!IsValidFileName(baseName, excludeExtension))
						{
							baseName = FileUtil.GetValidFileSystemName(itemTitle);
							if (!IsValidFileName(baseName, excludeExtension))
							{
								Log.WriteLine(LogLevel.Warning, "DocuShare Exporter", string.Format("No parameters found for creating valid name. Filename: {0} Name: {1} ValidateFileName:{2} Title:{3}. Generating title based on handle.", itemFileName, itemName, itemValidatedFileName, itemTitle));
								// The extension comes from the last candidate tried; for example,
								// handle "H1" with an invalid title candidate "x.docx" and
								// excludeExtension false gives "Untitled_H1.docx".
								baseName = "Untitled_" + handle + (excludeExtension ? String.Empty : Path.GetExtension(baseName));
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				Log.WriteLine(LogLevel.Warning, "DocuShare Exporter", "Failed generating valid name for title: '{0}' with handle : '{1}'", itemTitle, handle, e);
				// An exception anywhere in the chain gives the same handle-based fallback.
				baseName = "Untitled_" + handle + (excludeExtension ? String.Empty : Path.GetExtension(baseName));
				Log.WriteLine(LogLevel.Warning, "DocuShare Exporter", "Base name generated for  item '{0}' with handle '{1}' is '{2}'", itemTitle, handle, baseName, e);
			}

			// The chosen base goes through GetValidName, and GetUnusedName then keeps it from
			// clashing with names already used in parent.
			baseName = GetValidName(baseName, parent, false);
			return parent.GetUnusedName(baseName, null, excludeExtension);
		}
		public PropertySet[] GetPropertiesSets()
		{
			// The values of AllPropertySets are copied into a new array on each call.
			return new List<PropertySet>(DocuSharePropertySets.AllPropertySets.Values).ToArray();
		}


		public EcmView[] GetViews()
		{
			// The exporter offers no views, so callers receive null.
			return null;
		}

		//This is called indirectly by the OnExport method on the IFolder and also on the IItem object
		public bool DownloadItem(Folder parent, Item item, string destinationPath, string filename, out string errorMessage)
		{
			errorMessage = string.Empty;
			IItemObj itemCopy = null;
			try
			{
				var baseType = item.GetPropertyValue(DocuShareProperties.BaseTypeProperty).ToString();
				var rootType = item.GetPropertyValue(DocuShareProperties.RootTypeProperty).ToString();
				// Every branch below writes to this one path, built from destinationPath and
				// filename.
				var finalPath = Path.Combine(destinationPath, filename);

				// URL objects are not downloaded; an aspx redirect page holding the link is
				// written at finalPath instead.
				if (string.CompareOrdinal(rootType, "URL") == 0)
				{
					string link = item.GetPropertyValue(DocuShareProperties.UrlProperty) as string ?? "";
					// Only the first of several links joined by ", " is kept, so "A, B" becomes
					// "A"; an empty link leaves no entries, so the indexing throws and the outer
					// catch returns false.
					link = link.Split(new[] { ", " }, 2, StringSplitOptions.RemoveEmptyEntries)[0];

					using (FileStream downloadFile = File.Create(finalPath))
					{
						using (StreamWriter sw = new StreamWriter(downloadFile))
						{
							sw.WriteLine("<%@ Assembly Name='Microsoft.SharePoint, Version=12.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c' %>");
							sw.WriteLine("<%@ Register TagPrefix='SharePoint' Namespace='Microsoft.SharePoint.WebControls' Assembly='Microsoft.SharePoint' %>");
							sw.WriteLine("<%@ Import Namespace='System.IO' %>");
							sw.WriteLine("<%@ Import Namespace='Microsoft.SharePoint' %>");
							sw.WriteLine("<%@ Import Namespace='Microsoft.SharePoint.Utilities' %>");
							sw.WriteLine("<%@ Import Namespace='Microsoft.SharePoint.WebControls' %>");
							sw.WriteLine("<html xmlns:mso=\"urn:schemas-microsoft-com:office:office\" xmlns:msdt=\"uuid:C2F41010-65B3-11d1-A29F-00AA00C14882\">");
							sw.WriteLine("<Head> <META Name='progid' Content='SharePoint.Link'>");
							sw.WriteLine("<!--[if gte mso 9]><xml><mso:CustomDocumentProperties>");
							sw.WriteLine("<mso:ContentType msdt:dt=\"string\">Link to a Document</mso:ContentType>");
							// The target is carried in the mso:URL document property; the
							// UrlRedirector control further down is the part that sends a visitor
							// to it.
							sw.WriteLine("<mso:URL msdt:dt=\"string\">{0}</mso:URL>", System.Web.HttpUtility.HtmlEncode(link));
							sw.WriteLine("</mso:CustomDocumentProperties></xml><![endif]-->");
							sw.WriteLine("</head><body>");
							sw.WriteLine("<form id='Form1' runat='server'>");
							sw.WriteLine("<SharePoint:UrlRedirector id='Redirector1' runat='server' />");
							sw.WriteLine("</form>");
							sw.WriteLine("</body>");
							sw.WriteLine("</html>");

							sw.Flush();
							sw.Close();
						}
						downloadFile.Close();
						return true;
					}

				}
				// Wiki pages get an aspx page only when ExportWikiPageAsAspx is set; otherwise
				// they fall through to the root type check below.
				if (String.Compare(baseType, "WikiPage") == 0)
				{
					if (_customOptions.ExportWikiPageAsAspx)
					{
						try
						{
							// A value of 0 selects a wiki page library page; any other value
							// builds a page for a page library using filename; an exception from
							// either one is logged and returns false.
							if (_customOptions.ExportedWikiPageLibraryList == 0)
							{
								CreatePageForWikiPageLibrary(finalPath);
							}
							else
							{
								CreatePageForPageLibrary(finalPath, filename);
							}
							return true;
						}
						catch (Exception e)
						{
							Log.WriteLine(LogLevel.Error, "DocuShare Exporter", "Failed to create .aspx file at location {0}", finalPath, e);
							return false;
						}
					}
				}
				int typeNum = (int)item.GetPropertyValue(DocuShareProperties.TypeNumProperty);
				int rootTypeNum = (int)item.GetPropertyValue(DocuShareProperties.RootTypeNumProperty);
				Log.WriteLine(LogLevel.Info, "DocuShare Exporter", @"Downloading item '{0}' (Handle: {1}). Type: {2}. RootType: {3}. ", item.Name, item.Href, typeNum, rootTypeNum);

				// Only Document and MailMessage root types are downloaded; any other root type
				// gets a warning, but the method still returns true at the end.
				if (rootTypeNum == (int)DocushareApiTypes.File || rootTypeNum == (int)DocushareApiTypes.Mail)
				{
					// A fresh COM object is opened by the item's handle, and its Name is set to
					// the target path so that DSDownload writes the content there.
					itemCopy = (IItemObj)Server.CreateObject(item.Href);
					itemCopy.AttachGateway(Gateway, true);
					itemCopy.Name = finalPath;

					var ret = itemCopy.DSDownload(0);

					if (ret != 0)
					{
						Log.WriteLine(LogLevel.Info, "DocuShare Exporter", "Failed downloading item {0}. Error code: {1}", item.Name, ret, new Exception("Failed to download an item."));
						_executionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed downloading item {0}. Error code: {1}", item.Name, ret);
						return false;
					}

					//After the item content is downloaded to the file system, we do additional processing
					//1. Adding FileSize property
					try
					{
						// FileSize is taken from the bytes written to disk; a failure here is only
						// logged and does not fail the download.
						AddPropertyValue(item, DocuShareProperties.FileSizeProperty, new FileInfo(finalPath).Length);
					}
					catch (Exception e)
					{
						Log.WriteLine(LogLevel.Info, "DocuShare Exporter", "Failed Adding File Size property for item '{0}'.", item.Name, e);
					}
					//2. Process msg emails differently, MSG is only msg email format which has a root type Document,others have root type MailMessage (Ex: EML)
					if (rootTypeNum == (int)DocushareApiTypes.Mail)
					{
						//Note: On DownLoad Failure we get item.Name as Null 
						if (!File.Exists(itemCopy.Name))
						{
							_executionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed downloading item '{0}'. File was not downloaded", item.Name);
							Log.WriteLine(LogLevel.Info, "DocuShare Exporter", "Failed downloading item '{0}' (Handle: {1}). File was not downloaded. Trying Gateway download.", item.Name, item.Href,
								new Exception("Failed to download an item."));
							return false;
						}
						ProcessMsgFile(item, itemCopy.Name);
					}
				}
				else
				{
					Log.WriteLine(LogLevel.Info, "DocuShare Exporter", "Failed downloading item {0}. Unknown root type: {1}", item.Name, rootTypeNum, new Exception("Failed to download an item."));
					_executionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed downloading item {0}.", item.Name);
				}

			}
			catch (Exception ex)
			{
				Log.WriteLine(LogLevel.Info, "DocuShare Exporter", "Failed downloading item '{0}' Handle: {1}", item.Name, item.Href, ex);
				return false;
			}
			finally
			{
				NAR(itemCopy);
				itemCopy = null;
			}
			return true;
		}

		/// <summary>
		/// This method downloads the attachments of a mail item and then updates the msg file with them.
		///	Note: We do not modify the attachments if the mails are not in MSG or EML format
		/// </summary>
		/// <param name="item"></param>
		/// <param name="msgFileName">Destination of the msg file on export</param>
		private void ProcessMsgFile(Item item, string msgFileName)
		{
			try
			{
				// Items without attachments leave the downloaded file untouched.
				if (item.Attachments.Count == 0)
				{
					return;
				}
				Log.WriteLine(LogLevel.Info, this, "Downloading attachment file(s) of item '{0}'.", item.Href);
				_executionReport.AddEntry(ExecutionReportEntryType.Information, "Downloading attachment file(s) of item '{0}'.", item.Href);

				// The GUID is appended straight onto _tempMailAttachmentsFolder, so that path must
				// end with a directory separator for the new folder to sit inside it.
				var mailAttachmentsFolder = string.Format("{0}{1}", _tempMailAttachmentsFolder, Guid.NewGuid());
				Directory.CreateDirectory(mailAttachmentsFolder);

				foreach (var attachement in item.Attachments)
				{
					IItemObj attachmentCopy = null;
					// Each attachment is downloaded on its own, and a failure is reported without
					// stopping the others.
					try
					{
						var validFileName = FileUtil.GetValidFileSystemName(attachement.Title);
						var filePath = Path.Combine(mailAttachmentsFolder, validFileName);
						// The attachment's Id is used as the DocuShare handle when its COM object
						// is opened.
						attachmentCopy = (IItemObj)Server.CreateObject(attachement.Id);
						attachmentCopy.AttachGateway(Gateway, true);
						attachmentCopy.Name = filePath;
						var ret = attachmentCopy.DSDownload(0);
						if (ret != 0)
						{
							Log.WriteLine(LogLevel.Info, "DocuShare Exporter", "Failed to download attachment '{0}' of item {1}. Error code: {2}", attachement.Title, item.Href, ret);
							_executionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed to download attachment '{0}' of item {1}. Error code: {2}", attachement.Title, item.Href, ret);
						}
						else
						{
							// Only successful downloads receive a PhysicalPath.
							attachement.PhysicalPath = filePath;
							Log.WriteLine(LogLevel.Info, "DocuShare Exporter", "Succeeded to download attachment '{0}' of item {1}.", attachement.Title, item.Href);
							_executionReport.AddEntry(ExecutionReportEntryType.Information, "Succeeded to download attachment '{0}' of item {1}.", attachement.Title, item.Href);
						}
					}
					catch (Exception e)
					{
						Log.WriteLine(LogLevel.Info, "DocuShare Exporter", "Failed to download attachment '{0}' of item {1}.", attachement.Title, item.Href, e);
						_executionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed to download attachment '{0}' of item {1}. See log for details.", attachement.Title, item.Href);
					}
					finally
					{
						NAR(attachmentCopy);
						attachmentCopy = null;
					}
				}

				// Runs after every download attempt; the attachment list is then cleared.
				UpdateMsgFile(item, msgFileName);

				item.Attachments.Clear();

				try
				{
					if (!string.IsNullOrEmpty(mailAttachmentsFolder))
					{
						// Directory.Delete without the recursive flag only removes an empty
						// folder, and any exception here is ignored.
						Directory.Delete(mailAttachmentsFolder);
					}
				}
				catch { } //ignore if cannot delete

			}
			catch (Exception e)
			{
				// Any failure in listing, downloading or merging is logged and reported as a
				// warning; nothing is rethrown to DownloadItem.
				Log.WriteLine(LogLevel.Info, "DocuShare Exporter", "Failed to download attachment(s) for item '{0}' (Id: {1})", item.Name, item.GetPropertyValue(DocuShareProperties.HandleProperty).ToString(), e);
				_executionReport.AddEntry(ExecutionReportEntryType.Warning, "Failed to download attachment(s) for item '{0}'. See log for details.", item.Name);
			}
		}
	}
	#endregion
}
