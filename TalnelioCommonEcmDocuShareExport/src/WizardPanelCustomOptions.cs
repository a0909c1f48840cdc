/*
 * Builds the exporter's settings panel, moves every choice between its controls and a
 * CustomOptions object, and keeps that object in an XML file under the user's local application
 * data folder. The constructor fills defaults, then either applies a passed-in object or reads the
 * saved file. SetExportParams copies an object into the controls and GetExportParams copies the
 * controls back out. IsValid checks the proxy, version count, server address and client install,
 * then saves GetExportParams' result with the password encrypted. Domain names are fetched off the
 * UI thread by a thread-pool item or the BackgroundWorker, and the auto-pause times are read from
 * and written to the shared Options members, not the saved object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
#region Usings
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using Talnelio.Common.DbHandler;
using Talnelio.Common.EcmDocuShareExporter;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.MessageBoxes;
using MessageBoxManager = Talnelio.Common.EcmExporter.MessageBoxes.MessageBoxManager;
using MessageIcon = System.Windows.Forms.MessageBoxIcon;
using TimeZoneInfo = System.TimeZoneInfo;
#endregion

namespace Talnelio.Common.EcmDocuShareExporter
{
	public class WizardPanelCustomOptions : EcmExporterWizard.CustomOptionsWizardPanel
	{
		#region fields

		/// <summary>
		/// Server text captured when the box gains focus; on leaving, a domain lookup starts only
		/// if the text differs from it.
		/// </summary>
		private string _previousServerAddress;
		/// <summary>
		/// Set while the BackgroundWorker lookup runs and cleared when domains are shown or the
		/// worker finishes. The refresh button and the server-box leave handler do not start
		/// another lookup while it is true.
		/// </summary>
		private bool _domainBeingFetched;
		/// <summary>
		/// Domain from the loaded settings, kept because the domain list is filled later by a
		/// lookup; DisplayDomains reselects it after filling.
		/// </summary>
		private string _savedDomainName;

		#endregion

		#region  Constructor

		/// <summary>
		/// Chains to the other constructor with null, so saved settings are read from disk there.
		/// The flag is assigned only afterwards, so during that load IsApiBasedExporter is still
		/// false and no domain lookup starts from it.
		/// </summary>
		public WizardPanelCustomOptions(bool isApiBasedExporter) : this(null)
		{
			IsApiBasedExporter = isApiBasedExporter;
			// The saved options were applied before the flag was set, so the domain lookup that
			// applying them starts for the API-based exporter starts here.
			if (IsApiBasedExporter && !string.IsNullOrEmpty(txtServerAddress.Text))
			{
				StartShowDomainThread();
			}
		}
		public WizardPanelCustomOptions(CustomOptions options)
		{
			InitializeComponent();
			// Zones are sorted by base UTC offset, so item 0, selected next, is the zone with the
			// most negative offset; SetTimeZoneInfo later moves the selection by display name.
			_comboBoxTimeZones.Items.AddRange(TimeZoneInfo.GetSystemTimeZones().OrderBy(tz => tz.BaseUtcOffset).ToArray());
			_comboBoxTimeZones.SelectedItem = _comboBoxTimeZones.Items[0];
			// Runs after InitializeComponent, so this mask replaces the one set by the designer.
			txtPassword.PasswordChar = '●';
			txtProxyAddress.Enabled = false;
			// Defaults for a fresh panel. The wiki, versions, documents and weblogs boxes start
			// unchecked in the designer, so checking them here fires their handlers, which enable
			// the dependent controls the designer left disabled.
			chkExportWikiPageAsAspx.Checked = true;
			chkExportCollections.Checked = true;
			chkExportCalendars.Checked = true;
			chkExportDiscussions.Checked = true;
			chkExportWeblogs.Checked = true;
			chkExportWiki.Checked = true;
			chkExportLink.Checked = true;
			chkExportDocuments.Checked = true;
			chkExportWorkspaces.Checked = true;
			chkExportMailMessages.Checked = true;
            chkShowDocuShareStatusUpdate.Checked = false;
			chkExportVersions.Checked = true;
			chkExportURLAsAspx.Checked = false;
			// "0" means no cap on versions, as the label beside the box states.
			txtMaxNosOfVersions.Text = "0";
			radioButtonLastVersion.Checked = true;
			chkExportDocumentComments.Checked = true;
			chkExportWeblogComments.Checked = true;
			chkExportExpireItems.Checked = true;
            chkExportCustomProperties.Checked = false;
			chkExportPersonalCollection.Checked = true;
		    chkExportSecurity.Checked = true;
			radioButtonFolderLocationsDuplicate.Checked = true;
		    radioButtonItemLocationsDuplicate.Checked = true;
			radioButtonNameFromFilename.Checked = true;
			// Each entry pairs a display name with a LibraryType; DisplayMember makes the combo
			// show LibraryName, and GetExportParams reads Type from the selected entry.
			var wikiPageLibraryList = new List<LibraryTypeValue>
			{
				new LibraryTypeValue {LibraryName = "Wiki Page Library", Type = LibraryType.WikiPageLibrary},
				new LibraryTypeValue {LibraryName = "Page Library",Type = LibraryType.PageLibrary}
			};
			cmbExportedLibraryList.Items.AddRange(wikiPageLibraryList.ToArray());
			cmbExportedLibraryList.DisplayMember = "LibraryName";
			cmbExportedLibraryList.SelectedItem = cmbExportedLibraryList.Items[0];
			// The wiki box was checked above, so its handler already enabled this combo; this line
			// runs later and leaves it disabled unless SetExportParams or the wiki box handler
			// enables it again.
			cmbExportedLibraryList.Enabled = false;

			// A null argument means no caller-supplied settings, so the last saved file, if any,
			// is applied; otherwise the given object is applied and the file is not read.
			if (options == null)
			{
				LoadCustomOptions();
			}
			else
			{
				SetExportParams(options);
			}
		}

		/// <summary>
		/// Used when content comes from the database rather than the live server: server
		/// credentials, the domain picker and the proxy group are hidden, and expired items are
		/// forced on and locked so the user cannot turn them off.
		/// </summary>
		public void HideNecessaryContentForDB()
		{
			lblUserName.Hide();
			txtUserName.Hide();
			lblPassword.Hide();
			txtPassword.Hide();
			btnRefreshDomainName.Hide();
			comboBoxDomains.Hide();
			lblDomains.Hide();
			groupBoxProxy.Hide();
			chkExportExpireItems.Checked = true;
			chkExportExpireItems.Enabled = false;
		}

		#endregion

		#region Custom Options methods

		/// <summary>
		/// Reads the settings saved by IsValid, decrypts the password when one is stored and
		/// applies the result. Any failure, such as malformed XML, is logged and leaves the
		/// constructor's defaults in place.
		/// </summary>
		private void LoadCustomOptions()
		{
			try
			{
				var deserializer = new XmlSerializer(typeof(CustomOptions));
				string filePath = Path.Combine(
					Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
								 Branding.Branding.CompanyName), "DocuShareOptions.xml");

				//Load the earlier options.
				if (File.Exists(filePath))
				{
					CustomOptions options;
					using (var stream = new FileStream(filePath, FileMode.Open))
					{
						options = (CustomOptions)(deserializer.Deserialize(stream));
						stream.Close();
					}
					if (options != null)
					{
						// Decryption is skipped for an empty password, so an empty stored value is
						// applied as is.
						if (!string.IsNullOrEmpty(options.Password))
						{
							options = (CustomOptions)options.GetPasswordDecryptedCustomOptions();
						}
						SetExportParams(options);
					}
				}

				// Auto-pause values come from the shared Options members whether or not a file was
				// found, since they are not part of the saved object.
				this.pauseTimePicker.Text = Options.OptionExporterOptionPause;
				this.ResumeTimePicker.Text = Options.OptionExporterOptionResume;
				this.chkUseAutoPause.Checked = Options.OptionExportOptionUseAutoPauseAndResume;
			}
			catch (Exception ex)
			{
				Log.WriteLine(this, "DocuShare CustomOptions", ex);
			}
		}

		#endregion

		#region Override methods

		/// <summary>
		/// Disposes the designer's component container, which owns the tooltip, before the base
		/// control cleanup.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Returns an intance of custom option defined by the panel
		/// This must be same type as that returns our panel and method: SetExportOption
		/// </summary>
		/// <returns></returns>
		public override object GetExportParams()
		{
			// Builds a new object from the current control state on each call; IsValid saves
			// exactly what this returns.
			var options = new CustomOptions();
			// Null when no zone is selected.
			options.TimeZoneInfoId = (_comboBoxTimeZones.SelectedItem as TimeZoneInfo)?.Id;

			// Reselects the combo item matching the id just read, so the displayed choice lines up
			// with the stored id; with no zone selected there is nothing to reselect.
			if (options.TimeZoneInfoId != null)
			{
				SetTimeZoneInfo(options.TimeZoneInfoId);
			}

			options.UseProxy = chkHasProxy.Checked;
			// The proxy address is copied only when the proxy box is checked, so an unchecked
			// proxy leaves ProxyAddress at the object's default.
			if (chkHasProxy.Checked)
			{
				options.ProxyAddress = txtProxyAddress.Text.Trim();
			}

			options.ExportCollections = chkExportCollections.Checked;

			options.ExportDocuments = chkExportDocuments.Checked;
			options.ExportCalendars = chkExportCalendars.Checked;
			options.ExportDiscussions = chkExportDiscussions.Checked;
			options.ExportWeblog = chkExportWeblogs.Checked;
			options.ExportWiki = chkExportWiki.Checked;
			options.ExportPersonalCollection = chkExportPersonalCollection.Checked;
			options.ExportLink = chkExportLink.Checked;
			options.ExportWorkspaces = chkExportWorkspaces.Checked;
			options.ExportMailMessages = chkExportMailMessages.Checked;
			options.ExportWikiPageAsAspx = chkExportWikiPageAsAspx.Checked;
			options.ExportUrlAsAspx = chkExportURLAsAspx.Checked;
			options.ExportMailAsMsgFile = chkExportMailAsMsgFile.Checked;
            options.ShowDocushareStatusUpdate = chkShowDocuShareStatusUpdate.Checked;
			options.ExportVersions = chkExportVersions.Checked;
			options.ExportRoutingInformation = chkExportRoutingInformation.Checked;
            options.ExportCustomProperties = chkExportCustomProperties.Checked;
			options.AddParentFolderNameProperty = chkAddParentFolderNameProperty.Checked;

			// Forward slashes become backslashes, so "dbhost/INST" is stored as dbhost\INST.
			options.DBServerInstance = this.textBoxDBServer.Text.Replace("/", "\\");
			options.DBDatabaseName = this.textBoxDBDatabaseName.Text;
			options.DBUsername = this.textBoxDBUsername.Text;
			options.DBPassword = this.textBoxDBPassword.Text;
			options.DBSchema = this.textBoxDBSchema.Text;
			options.ServiceNameOrSIDType = this.comboBoxServiceNameOrSIDType.Text;
			options.ServiceNameOrSIDValue = this.textBoxServiceNameOrSIDValue.Text;
			// A port that does not parse, including an empty box, is stored as 0, since TryParse
			// zeroes its out value on failure.
			Int32.TryParse(this.textBoxPort.Text, out options.Port);

			// The enum is cast from the item index, so the items' order must match the enum
			// values, and SetExportParams casts back the other way. With no item chosen (-1), the
			// object keeps its default.
			if (this.comboBoxDBAuthType.SelectedIndex != -1)
			{
				options.DBAuthenticationType = (AuthenticationType)this.comboBoxDBAuthType.SelectedIndex;
			}
			if (this.comboBoxDBProvider.SelectedIndex != -1)
			{
				options.DBProvider = (DbProviders)this.comboBoxDBProvider.SelectedIndex;
			}

			if (cmbExportedLibraryList.SelectedItem != null)
			{
				var selectedItem = cmbExportedLibraryList.SelectedItem as LibraryTypeValue;
				if (selectedItem != null)
					options.ExportedWikiPageLibraryList = selectedItem.Type;
			}
			// With versions on, non-numeric text resets both the box and the value to 0; with
			// versions off the count is always 0. IsValid rejects bad text before it calls this
			// method.
			if (options.ExportVersions)
			{
				try
				{
					options.MaxNosOfVersions = Int32.Parse(txtMaxNosOfVersions.Text);
				}
				catch
				{
					txtMaxNosOfVersions.Text = "0";
					options.MaxNosOfVersions = 0;
				}
			}
			else
			{
				options.MaxNosOfVersions = 0;
			}

			options.UseFilenNameForName = radioButtonNameFromFilename.Checked;
			options.UseTitleForName = radioButtonNameFromTitle.Checked;
			options.UseFirstVersionForName = radioButtonFirstVersion.Checked;
			options.UsePreferredVersionForName = radioButtonPreferredVersion.Checked;
			options.UseLastVersionForName = radioButtonLastVersion.Checked;
			options.ExportDocumentComments = chkExportDocumentComments.Checked;
			options.ExportWeblogComments = chkExportWeblogComments.Checked;
			options.ExportExpireItems = chkExportExpireItems.Checked;
			options.ExportSecurity = chkExportSecurity.Checked;

			// Duplicate is tested first, then first-location; when neither is checked the result
			// falls through to DuplicateAsLink. For example, with only the as-link button checked,
			// both tests fail and DuplicateAsLink is stored.
			options.DuplicateFoldersInLocations = radioButtonFolderLocationsDuplicate.Checked
													  ? DuplicateOption.Duplicate
													  : (radioButtonFolderLocationsFirst.Checked
															 ? DuplicateOption.OnlyOriginal
															 : DuplicateOption.DuplicateAsLink);

			options.DuplicateItemsInLocations = radioButtonItemLocationsDuplicate.Checked
													  ? DuplicateOption.Duplicate
													  : (radioButtonItemLocationsFirst.Checked
															 ? DuplicateOption.OnlyOriginal
															 : DuplicateOption.DuplicateAsLink);

            options.ServerAddress = txtServerAddress.Text;
            options.UserName = txtUserName.Text;
			options.Password = txtPassword.Text;
			// The domain is set only when the domain list has a selection, so an empty list leaves
			// DomainName at its default.
			if (this.comboBoxDomains.SelectedItem != null)
			{
				options.DomainName = this.comboBoxDomains.SelectedItem?.ToString();
			}

			options.DocumentsRepoPath = this.textBoxDocumentRepoPath.Text;
			var repoCount = 1024;
			if (Int32.TryParse(this.textBoxRepoFolderCountArchitecture.Text, out int parsedRepoCount))
				repoCount = parsedRepoCount;
			options.RepoFolderCountArchitecture = repoCount;

			options.DocushareVersion = comboBoxDocushareVersion.SelectedItem?.ToString();
			// The auto-pause choices are written to the shared Options members rather than the
			// returned object, so calling this method changes them as a side effect.
			Options.OptionExporterOptionPause = this.pauseTimePicker.Text;
			Options.OptionExporterOptionResume = this.ResumeTimePicker.Text;
			Options.OptionExportOptionUseAutoPauseAndResume = this.chkUseAutoPause.Checked;
			return options;
		}

        /// <summary>
		/// Set all parameters for export based on the custom-options passed.
		/// This must be same type as that returns our panel and method: GetExportParams
		/// This is called when options are intialized the first time (on wizard open/refresh).
		/// </summary>
		/// <param name="options"></param>
		public override void SetExportParams(object options)
		{
			// Accepts only a CustomOptions; anything else, including null, returns without
			// touching the controls.
			var customOptions = options as CustomOptions;
			if (customOptions == null) return;

			txtServerAddress.Text = customOptions.ServerAddress;
			// For the API-based exporter with a known server, domain names are fetched on a
			// thread-pool thread while the rest of the controls are filled.
			if (!string.IsNullOrEmpty(txtServerAddress.Text) && IsApiBasedExporter)
			{
				StartShowDomainThread();
			}
			chkHasProxy.Checked = customOptions.UseProxy;
			txtProxyAddress.Text = customOptions.ProxyAddress;
			chkExportCollections.Checked = customOptions.ExportCollections;
			// Documents is set before document comments further down because its CheckedChanged
			// handler overwrites the comments box; the later assignment restores the saved
			// comments value. Weblogs and weblog comments follow the same order.
			chkExportDocuments.Checked = customOptions.ExportDocuments;
			chkExportCalendars.Checked = customOptions.ExportCalendars;
			chkExportDiscussions.Checked = customOptions.ExportDiscussions;
			chkExportWeblogs.Checked = customOptions.ExportWeblog;
			chkExportWiki.Checked = customOptions.ExportWiki;
			chkExportPersonalCollection.Checked = customOptions.ExportPersonalCollection;
			chkExportLink.Checked = customOptions.ExportLink;
			chkExportWorkspaces.Checked = customOptions.ExportWorkspaces;
			chkExportMailMessages.Checked = customOptions.ExportMailMessages;
			chkExportMailAsMsgFile.Checked = customOptions.ExportMailAsMsgFile;
			chkExportWikiPageAsAspx.Checked = customOptions.ExportWikiPageAsAspx;
			// The library combo is enabled and set only when the wiki-as-ASPX box is checked;
			// otherwise it keeps its current state and selection.
			if (chkExportWikiPageAsAspx.Checked)
			{
				cmbExportedLibraryList.Enabled = chkExportWikiPageAsAspx.Checked;
				cmbExportedLibraryList.SelectedItem = cmbExportedLibraryList.Items.Cast<LibraryTypeValue>().First(l => l.Type == customOptions.ExportedWikiPageLibraryList);
			}
			chkExportURLAsAspx.Checked = customOptions.ExportUrlAsAspx;
			chkExportRoutingInformation.Checked = customOptions.ExportRoutingInformation;
            chkExportCustomProperties.Checked = customOptions.ExportCustomProperties;
		    chkAddParentFolderNameProperty.Checked = customOptions.AddParentFolderNameProperty;

			chkExportVersions.Checked = customOptions.ExportVersions;
			txtMaxNosOfVersions.Text = customOptions.MaxNosOfVersions.ToString();
			// Title is chosen whenever the filename flag is false.
			if (customOptions.UseFilenNameForName)
			{
				radioButtonNameFromFilename.Checked = true;
			}
			else
			{
				radioButtonNameFromTitle.Checked = true;
			}

			// First version takes priority over preferred, and last version is the fallback when
			// neither flag is set.
			if (customOptions.UseFirstVersionForName)
			{
				radioButtonFirstVersion.Checked = true;
			}
			else if (customOptions.UsePreferredVersionForName)
			{
				radioButtonPreferredVersion.Checked = true;
			}
			else
			{
				radioButtonLastVersion.Checked = true;
			}
			chkExportDocumentComments.Checked = customOptions.ExportDocumentComments;
			chkExportWeblogComments.Checked = customOptions.ExportWeblogComments;
			chkExportExpireItems.Checked = customOptions.ExportExpireItems;
			chkExportSecurity.Checked = customOptions.ExportSecurity;

			// Each radio button is set from its own comparison, and checking one in a group
			// unchecks its siblings, so the button matching the stored option ends up checked.
			radioButtonFolderLocationsDuplicate.Checked = customOptions.DuplicateFoldersInLocations == DuplicateOption.Duplicate;
			radioButtonItemLocationsDuplicate.Checked = customOptions.DuplicateItemsInLocations == DuplicateOption.Duplicate;
			radioButtonFolderLocationsFirst.Checked = customOptions.DuplicateFoldersInLocations == DuplicateOption.OnlyOriginal;
			radioButtonItemLocationsFirst.Checked = customOptions.DuplicateItemsInLocations == DuplicateOption.OnlyOriginal;
			radioButtonFolderLocationsDuplicateAsLink.Checked = customOptions.DuplicateFoldersInLocations == DuplicateOption.DuplicateAsLink;
			radioButtonItemLocationsDuplicateAsLink.Checked = customOptions.DuplicateItemsInLocations == DuplicateOption.DuplicateAsLink;

			txtUserName.Text = customOptions.UserName;
			txtPassword.Text = customOptions.Password;
			// Kept for DisplayDomains, because the domain list may still be empty when this runs.
			_savedDomainName = customOptions.DomainName;

			//DB Settings
			textBoxDBServer.Text = customOptions.DBServerInstance;
			textBoxDBDatabaseName.Text = customOptions.DBDatabaseName;
			textBoxDBUsername.Text = customOptions.DBUsername;
			textBoxDBPassword.Text = customOptions.DBPassword;
			textBoxDBSchema.Text = customOptions.DBSchema;
			textBoxServiceNameOrSIDValue.Text = customOptions.ServiceNameOrSIDValue;
			this.comboBoxServiceNameOrSIDType.SelectedItem = customOptions.ServiceNameOrSIDType;
			this.textBoxPort.Text = customOptions.Port.ToString();
			// These index casts mirror GetExportParams, so the enum values must line up with the
			// combo items' positions.
			comboBoxDBAuthType.SelectedIndex = (int)customOptions.DBAuthenticationType;
			comboBoxDBProvider.SelectedIndex = (int)customOptions.DBProvider;
			textBoxDocumentRepoPath.Text = customOptions.DocumentsRepoPath;
			this.textBoxRepoFolderCountArchitecture.Text = customOptions.RepoFolderCountArchitecture.ToString();

			comboBoxDocushareVersion.SelectedItem = customOptions.DocushareVersion;

			// With no stored zone id, the local time zone's id is used before the combo is
			// reselected.
			if (string.IsNullOrEmpty(customOptions.TimeZoneInfoId))
			{
				customOptions.TimeZoneInfoId = TimeZoneInfo.Local.Id;
			}
			SetTimeZoneInfo(customOptions.TimeZoneInfoId);

			// The auto-pause controls always show the shared Options values rather than anything
			// from the passed object, and CheckAndUnchecked then enables the time pickers to match
			// the checkbox.
			this.pauseTimePicker.Text = Options.OptionExporterOptionPause;
			this.ResumeTimePicker.Text = Options.OptionExporterOptionResume;
			this.chkUseAutoPause.Checked = Options.OptionExportOptionUseAutoPauseAndResume;

			CheckAndUnchecked();
		}

		/// <summary>
		/// Selects the first combo item whose text starts with the zone's display name, matched
		/// case-insensitively as ComboBox.FindString does, while "UTC" is matched through a fixed
		/// display text where the list has it. A zone the list lacks is added first. An id unknown
		/// to the system makes FindSystemTimeZoneById throw, and that reaches the caller.
		/// </summary>
		private void SetTimeZoneInfo(string timeZoneInfoId)
		{
			// Where no zone is displayed under that name (Mono's names are short), UTC is found by its id below.
			if (timeZoneInfoId == "UTC" && _comboBoxTimeZones.FindString("(UTC) Coordinated Universal Time") >= 0)
			{
				_comboBoxTimeZones.SelectedIndex = _comboBoxTimeZones.FindString("(UTC) Coordinated Universal Time");
				return;
			}

			var timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(timeZoneInfoId);
			// A system zone that the list leaves out (Mono lists no UTC) is added so that it can be selected.
			if (_comboBoxTimeZones.FindString(timeZoneInfo.DisplayName) < 0)
				_comboBoxTimeZones.Items.Add(timeZoneInfo);
			_comboBoxTimeZones.SelectedIndex = _comboBoxTimeZones.FindString(timeZoneInfo.DisplayName);
		}

		/// <summary>
		/// Queues ShowDomainNames on the thread pool and returns at once; it neither sets nor
		/// checks _domainBeingFetched.
		/// </summary>
		private void StartShowDomainThread()
		{
			System.Threading.ThreadPool.QueueUserWorkItem((o) => ShowDomainNames());
		}

		/// <summary>
		/// Re-posts itself to the UI thread when called from another thread, then empties the
		/// domain list there.
		/// </summary>
		private void ClearDomains()
		{
			if (InvokeRequired)
			{
				BeginInvoke(new MethodInvoker(ClearDomains));
				return;
			}

			comboBoxDomains.Items.Clear();
		}

		/// <summary>
		/// Runs on a thread-pool thread. It sets the wait cursor and disables the refresh button
		/// and domain list through the UI thread, looks up domains, and either shows them or clears
		/// the list and logs the error text. The finally block restores the default cursor and
		/// re-enables the controls whether the lookup succeeds or throws.
		/// </summary>
		private void ShowDomainNames()
		{
			try
			{
				if (InvokeRequired)
				{
					BeginInvoke(new MethodInvoker(() => Cursor = Cursors.WaitCursor));
				}
				else
				{
					Cursor = Cursors.WaitCursor;
				}

				UpdateGUIControls(false);
				string errorMessage = null;
				// Trailing spaces are trimmed from the server address before the lookup.
				var domains = GetDomains(txtServerAddress.Text.TrimEnd(), ref errorMessage);
				if (domains.Count > 0)
				{
					DisplayDomains(domains);
				}
				else
				{
					if (!string.IsNullOrEmpty(errorMessage))
					{
						Log.WriteLine(LogLevel.Error, this, errorMessage);
					}
					ClearDomains();
				}
			}
			catch (Exception ex)
			{
				Log.WriteLine(LogLevel.Error, this, "Failed looking up the domains of the server", ex);
			}
			finally
			{
				if (InvokeRequired)
				{
					BeginInvoke(new MethodInvoker(() => Cursor = Cursors.Default));
				}
				else
				{
					Cursor = Cursors.Default;
				}
				UpdateGUIControls(true);

			}
		}

		/// <summary>
		/// Fills the domain list on the UI thread, selects the first entry, then tries to select
		/// the saved domain by its text. It also clears _domainBeingFetched and re-enables the
		/// controls, so it ends a fetch on both lookup paths.
		/// </summary>
		private void DisplayDomains(IEnumerable<string> domains)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new MethodInvoker(() => DisplayDomains(domains)));
				return;
			}
			comboBoxDomains.Items.Clear();

			foreach (string domain in domains)
			{
				comboBoxDomains.Items.Add(domain);
			}

			if (comboBoxDomains.Items.Count > 0)
			{
				comboBoxDomains.SelectedIndex = 0;
			}

			Cursor = Cursors.Default;
			_domainBeingFetched = false;
			if (!string.IsNullOrEmpty(_savedDomainName))
			{
				comboBoxDomains.Text = _savedDomainName;
			}
			UpdateGUIControls(true);
		}

		/// <summary>
		/// Returns an empty list and a fixed message when the client install check fails; otherwise
		/// the list and any error text come from DocuShareUtils.
		/// </summary>
		private static List<string> GetDomains(string serverAddress, ref string errorMessage)
		{
			var result = true;
			if (DocuShareUtils.IsDSClientInstalled(ref result))
			{
				return DocuShareUtils.GetDocuShareDomainNames(serverAddress, ref errorMessage);
			}
			errorMessage = "DocuShare Client is either not installed in this system or is corrupted. Please setup the client before proceeding with the export.";
			return new List<string>(0);
		}


		public override void Start()
		{

		}

		/// <summary>
		/// Check if the panel is valid
		/// </summary>
		/// <returns></returns>
		public override bool IsValid()
		{
			// Checks run in a fixed order, and the first failure shows a warning and returns
			// false: empty proxy address, bad version count, invalid server URL, then missing
			// client. The settings are saved only after all of them pass.
			if (chkHasProxy.Checked)
			{
				// Trimming writes back to the box, so the saved proxy address has no surrounding
				// spaces.
				txtProxyAddress.Text = txtProxyAddress.Text.Trim();
				if (txtProxyAddress.Text.Length == 0)
				{
					ShowWarning("Proxy Address can't be empty. If you don't have proxy setting please uncheck [Use proxy] and try again.");
					return false;
				}
			}

			// For example, " 5 " becomes "5" and passes, while "abc" and "-1" are rejected; with
			// versions off, the box is reset to "0" without checks.
			if (chkExportVersions.Checked)
			{
				txtMaxNosOfVersions.Text = txtMaxNosOfVersions.Text.Trim();

				int maxNosOfVersions;
				if (!Int32.TryParse(txtMaxNosOfVersions.Text, out maxNosOfVersions))
				{
					ShowWarning("Invalid value provided for max nos of versions. Enter only integer value.");
					return false;
				}
				if (maxNosOfVersions < 0)
				{
					ShowWarning("Invalid value provided for max nos of versions. Value can't be negative.");
					return false;
				}
			}
			else
			{
				txtMaxNosOfVersions.Text = "0";
			}

			// A bad address also switches to the first tab and focuses the server box, so the user
			// lands on that field.
			if (!NetworkValidation.IsValidUrl(txtServerAddress.Text))
			{
				ShowWarning("Invalid Server address. Please check the Server Address in the Connection tab.");
				tabCustomOptions.SelectedIndex = 0;
				txtServerAddress.Focus();
				return false;
			}

			// The call returns whether the client is installed. Its ref flag comes back false when
			// the client is installed but not current, which only warns and lets validation
			// continue.
			var result = true;
			if (DocuShareUtils.IsDSClientInstalled(ref result))
			{
				if (!result)
				{
					ShowWarning("The DocuShare Client installed in this system is not of latest version. This may affect the export.");
				}
			}
			else
			{
				ShowWarning("DocuShare Client is either not installed in this system or is corrupted. Please setup the client before proceeding with the export.");
				return false;
			}


			// Saves the current settings for the next run: the password is encrypted first, the
			// folder is created if needed, and FileMode.Create replaces any earlier file. A
			// failure here is logged, and validation still returns true.
			try
			{
				var deserializer = new XmlSerializer(typeof(CustomOptions));
				var options = (CustomOptions)GetExportParams();
				var filePath = Path.Combine(
					Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
								 Branding.Branding.CompanyName), "DocuShareOptions.xml");
				options = (CustomOptions)options.GetPasswordEncryptedCustomOptions();
				if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(filePath)))
					System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(filePath));
				using (var stream = new FileStream(filePath, FileMode.Create))
				{
					deserializer.Serialize(stream, options);
					stream.Flush();
					stream.Close();
				}
			}
			catch (Exception ex)
			{
				Log.WriteLine(this, "DocuShare CustomOptions", ex);
			}
			return true;
		}

		/// <summary>
		/// Shows a warning box on the UI thread, posting it with BeginInvoke when called from
		/// another thread; in that case the call returns before the box appears.
		/// </summary>
		private void ShowWarning(string message)
		{
			if (InvokeRequired)
			{
				BeginInvoke(
					new MethodInvoker(
						() => MessageBoxManager.Instance.Show(this, message, "DocuShare Exporter",
															  MessageBoxButtons.OK,
															  MessageIcon.Exclamation)));
				return;
			}
			MessageBoxManager.Instance.Show(this, message, "DocuShare Exporter", MessageBoxButtons.OK,
											MessageIcon.Exclamation);
		}

		/// <summary>
		/// Document comments follow the documents box in both checked and enabled state, so
		/// unchecking documents also clears and locks comments; routing information is enabled only
		/// with documents.
		/// </summary>
		private void chkExportDocuments_CheckedChanged(object sender, EventArgs e)
		{
			chkExportDocumentComments.Checked = chkExportDocumentComments.Enabled = chkExportDocuments.Checked;
			if (chkExportDocuments.Checked)
			{
				chkExportRoutingInformation.Enabled = true;
			}
			else
			{
				chkExportRoutingInformation.Enabled = false;
			}
		}

		/// <summary>
		/// Weblog comments follow the weblogs box in both checked and enabled state.
		/// </summary>
		private void chkExportWeblogs_CheckedChanged(object sender, EventArgs e)
		{
			chkExportWeblogComments.Checked = chkExportWeblogComments.Enabled = chkExportWeblogs.Checked;
		}

		/// <summary>
		/// The proxy address box and its label are usable only while the proxy box is checked.
		/// </summary>
		private void chkHasProxy_CheckedChanged(object sender, EventArgs e)
		{
			var useProxy = chkHasProxy.Checked;
			txtProxyAddress.Enabled = useProxy;
			lblProxyAddress.Enabled = useProxy;
		}

		#endregion

		#region Component Designer

		/// <summary>
		/// Owns designer components such as the tooltip and is disposed in Dispose.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.CheckBox chkExportCalendars;
		private System.Windows.Forms.CheckBox chkExportCollections;
		private System.Windows.Forms.CheckBox chkExportDiscussions;
		private System.Windows.Forms.CheckBox chkExportDocumentComments;
		private System.Windows.Forms.CheckBox chkExportDocuments;
		private System.Windows.Forms.CheckBox chkExportVersions;
		private System.Windows.Forms.CheckBox chkExportWeblogComments;
		private System.Windows.Forms.CheckBox chkExportWeblogs;
		private System.Windows.Forms.CheckBox chkExportWiki;
		private System.Windows.Forms.CheckBox chkExportWorkspaces;
		private System.Windows.Forms.CheckBox chkHasProxy;
		private System.Windows.Forms.GroupBox gboxExportOnly;
		private System.Windows.Forms.GroupBox gboxVersionChoice;
		private System.Windows.Forms.GroupBox groupBoxProxy;
		private System.Windows.Forms.Label lblMaxNosOfVersions;
		private System.Windows.Forms.Label lblMaxNosOfVersions2;
		private System.Windows.Forms.Label lblProxyAddress;
		private System.Windows.Forms.TabPage tabCOGeneral;
		private System.Windows.Forms.TabControl tabCustomOptions;
		private System.Windows.Forms.TabPage tabPageCOConnection;
		private System.Windows.Forms.TextBox txtMaxNosOfVersions;
		private System.Windows.Forms.TextBox txtProxyAddress;
		private System.Windows.Forms.CheckBox chkExportMailMessages;
		private System.Windows.Forms.TabPage tabPageCOAdvanced;
		private System.Windows.Forms.GroupBox groupBoxLinksFolders;
		private System.Windows.Forms.RadioButton radioButtonFolderLocationsFirst;
		private System.Windows.Forms.RadioButton radioButtonFolderLocationsDuplicate;
		private System.Windows.Forms.GroupBox groupBoxLinksItems;
		private System.Windows.Forms.RadioButton radioButtonItemLocationsFirst;
		private System.Windows.Forms.RadioButton radioButtonItemLocationsDuplicate;
		private System.Windows.Forms.GroupBox groupBoxConnection;
		private System.Windows.Forms.Label lblUserName;
		private System.Windows.Forms.TextBox txtUserName;
		private System.Windows.Forms.ComboBox comboBoxDomains;
		private System.Windows.Forms.Label lblDomains;
		private System.Windows.Forms.TextBox txtPassword;
		private System.Windows.Forms.Label lblPassword;
		private System.Windows.Forms.TextBox txtServerAddress;
		private System.Windows.Forms.Label lblServerAddress;
		private System.Windows.Forms.Label _labelTimeZone;
		private System.Windows.Forms.ComboBox _comboBoxTimeZones;
		private System.Windows.Forms.Button btnRefreshDomainName;
		/// <summary>
		/// Runs backgroundWorker1_DoWork for the refresh button and the server-box leave handler.
		/// </summary>
		private System.ComponentModel.BackgroundWorker backgroundWorker;
		private System.Windows.Forms.CheckBox chkExportLink;
		private System.Windows.Forms.CheckBox chkExportCustomProperties;
		private System.Windows.Forms.ToolTip toolTip;
		private System.Windows.Forms.GroupBox groupBoxDocumentName;
		private System.Windows.Forms.RadioButton radioButtonLastVersion;
		private System.Windows.Forms.RadioButton radioButtonFirstVersion;
		private System.Windows.Forms.RadioButton radioButtonPreferredVersion;
		private System.Windows.Forms.TabPage tabPageDB;
		private System.Windows.Forms.TabPage tabPageCustom;
		private System.Windows.Forms.CheckBox chkAddParentFolderNameProperty;
		private System.Windows.Forms.GroupBox groupBoxProperties;
		private System.Windows.Forms.RadioButton radioButtonFolderLocationsDuplicateAsLink;
		private System.Windows.Forms.RadioButton radioButtonItemLocationsDuplicateAsLink;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Label labelDBServer;
		private System.Windows.Forms.Label labelDBDatabaseName;
		private System.Windows.Forms.Label labelDBSchema;
		private System.Windows.Forms.TextBox textBoxDBDatabaseName;
		private System.Windows.Forms.TextBox textBoxDBSchema;
		private System.Windows.Forms.ComboBox comboBoxDBProvider;
		private System.Windows.Forms.TextBox textBoxDBServer;
		private System.Windows.Forms.ComboBox comboBoxDBAuthType;
		private System.Windows.Forms.Label labelDBUsername;
		private System.Windows.Forms.Label labelDBProvider;
		private System.Windows.Forms.Label labelDBPassword;
		private System.Windows.Forms.Label labelDBAuthType;
		private System.Windows.Forms.TextBox textBoxDBUsername;
		private System.Windows.Forms.TextBox textBoxDBPassword;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.CheckBox chkExportExpireItems;
		private System.Windows.Forms.CheckBox chkExportURLAsAspx;
		private System.Windows.Forms.CheckBox chkExportSecurity;
		private System.Windows.Forms.CheckBox chkExportRoutingInformation;
		private System.Windows.Forms.CheckBox chkExportMailAsMsgFile;
		private System.Windows.Forms.ComboBox cmbExportedLibraryList;
		private System.Windows.Forms.CheckBox chkExportWikiPageAsAspx;
		private System.Windows.Forms.CheckBox chkShowDocuShareStatusUpdate;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.GroupBox groupBox5;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.DateTimePicker ResumeTimePicker;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.DateTimePicker pauseTimePicker;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.CheckBox chkUseAutoPause;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox textBoxPort;
		private System.Windows.Forms.TextBox textBoxServiceNameOrSIDValue;
		private System.Windows.Forms.Label labelServiceNameOrSid;
		private System.Windows.Forms.ComboBox comboBoxServiceNameOrSIDType;
		private System.Windows.Forms.TextBox textBoxRepoFolderCountArchitecture;
		private System.Windows.Forms.Label labelRepoFolderCountArchitecture;
		private System.Windows.Forms.Label labelDocumentReipoPath;
		private System.Windows.Forms.TextBox textBoxDocumentRepoPath;
		private System.Windows.Forms.GroupBox groupBoxForRepoPath;
		private System.Windows.Forms.RadioButton radioButtonNameFromTitle;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.RadioButton radioButtonNameFromFilename;
		private System.Windows.Forms.Label labelDocushareVersion;
		private System.Windows.Forms.ComboBox comboBoxDocushareVersion;
		private System.Windows.Forms.CheckBox chkExportPersonalCollection;
		/// <summary>
		/// True when the panel serves the API-based exporter; domain lookups run only when it is
		/// set.
		/// </summary>
		bool IsApiBasedExporter;

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.tabCustomOptions = new System.Windows.Forms.TabControl();
			this.tabPageCOConnection = new System.Windows.Forms.TabPage();
			this.groupBoxConnection = new System.Windows.Forms.GroupBox();
			this.btnRefreshDomainName = new System.Windows.Forms.Button();
			this.comboBoxDomains = new System.Windows.Forms.ComboBox();
			this.lblDomains = new System.Windows.Forms.Label();
			this.txtPassword = new System.Windows.Forms.TextBox();
			this.lblPassword = new System.Windows.Forms.Label();
			this.txtServerAddress = new System.Windows.Forms.TextBox();
			this.lblServerAddress = new System.Windows.Forms.Label();
			this.txtUserName = new System.Windows.Forms.TextBox();
			this.lblUserName = new System.Windows.Forms.Label();
			this._labelTimeZone = new System.Windows.Forms.Label();
			this._comboBoxTimeZones = new System.Windows.Forms.ComboBox();
			this.groupBoxProxy = new System.Windows.Forms.GroupBox();
			this.txtProxyAddress = new System.Windows.Forms.TextBox();
			this.chkHasProxy = new System.Windows.Forms.CheckBox();
			this.lblProxyAddress = new System.Windows.Forms.Label();
			this.tabCOGeneral = new System.Windows.Forms.TabPage();
			this.gboxVersionChoice = new System.Windows.Forms.GroupBox();
			this.groupBoxDocumentName = new System.Windows.Forms.GroupBox();
			this.radioButtonNameFromTitle = new System.Windows.Forms.RadioButton();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.radioButtonLastVersion = new System.Windows.Forms.RadioButton();
			this.radioButtonPreferredVersion = new System.Windows.Forms.RadioButton();
			this.radioButtonFirstVersion = new System.Windows.Forms.RadioButton();
			this.radioButtonNameFromFilename = new System.Windows.Forms.RadioButton();
			this.lblMaxNosOfVersions2 = new System.Windows.Forms.Label();
			this.txtMaxNosOfVersions = new System.Windows.Forms.TextBox();
			this.lblMaxNosOfVersions = new System.Windows.Forms.Label();
			this.chkExportVersions = new System.Windows.Forms.CheckBox();
			this.gboxExportOnly = new System.Windows.Forms.GroupBox();
			this.chkExportPersonalCollection = new System.Windows.Forms.CheckBox();
			this.chkExportCustomProperties = new System.Windows.Forms.CheckBox();
			this.chkExportLink = new System.Windows.Forms.CheckBox();
			this.chkExportMailMessages = new System.Windows.Forms.CheckBox();
			this.chkExportWorkspaces = new System.Windows.Forms.CheckBox();
			this.chkExportWiki = new System.Windows.Forms.CheckBox();
			this.chkExportWeblogComments = new System.Windows.Forms.CheckBox();
			this.chkExportDocumentComments = new System.Windows.Forms.CheckBox();
			this.chkExportDocuments = new System.Windows.Forms.CheckBox();
			this.chkExportWeblogs = new System.Windows.Forms.CheckBox();
			this.chkExportDiscussions = new System.Windows.Forms.CheckBox();
			this.chkExportCalendars = new System.Windows.Forms.CheckBox();
			this.chkExportCollections = new System.Windows.Forms.CheckBox();
			this.tabPageCOAdvanced = new System.Windows.Forms.TabPage();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.chkExportExpireItems = new System.Windows.Forms.CheckBox();
			this.chkExportURLAsAspx = new System.Windows.Forms.CheckBox();
			this.chkExportSecurity = new System.Windows.Forms.CheckBox();
			this.chkExportRoutingInformation = new System.Windows.Forms.CheckBox();
			this.chkExportMailAsMsgFile = new System.Windows.Forms.CheckBox();
			this.cmbExportedLibraryList = new System.Windows.Forms.ComboBox();
			this.chkExportWikiPageAsAspx = new System.Windows.Forms.CheckBox();
			this.chkShowDocuShareStatusUpdate = new System.Windows.Forms.CheckBox();
			this.groupBoxLinksFolders = new System.Windows.Forms.GroupBox();
			this.radioButtonFolderLocationsDuplicateAsLink = new System.Windows.Forms.RadioButton();
			this.radioButtonFolderLocationsFirst = new System.Windows.Forms.RadioButton();
			this.radioButtonFolderLocationsDuplicate = new System.Windows.Forms.RadioButton();
			this.groupBoxLinksItems = new System.Windows.Forms.GroupBox();
			this.radioButtonItemLocationsDuplicateAsLink = new System.Windows.Forms.RadioButton();
			this.radioButtonItemLocationsFirst = new System.Windows.Forms.RadioButton();
			this.radioButtonItemLocationsDuplicate = new System.Windows.Forms.RadioButton();
			this.tabPageDB = new System.Windows.Forms.TabPage();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.comboBoxDocushareVersion = new System.Windows.Forms.ComboBox();
			this.labelDocushareVersion = new System.Windows.Forms.Label();
			this.comboBoxServiceNameOrSIDType = new System.Windows.Forms.ComboBox();
			this.textBoxPort = new System.Windows.Forms.TextBox();
			this.textBoxServiceNameOrSIDValue = new System.Windows.Forms.TextBox();
			this.labelServiceNameOrSid = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.labelDBServer = new System.Windows.Forms.Label();
			this.labelDBDatabaseName = new System.Windows.Forms.Label();
			this.labelDBSchema = new System.Windows.Forms.Label();
			this.textBoxDBDatabaseName = new System.Windows.Forms.TextBox();
			this.textBoxDBSchema = new System.Windows.Forms.TextBox();
			this.comboBoxDBProvider = new System.Windows.Forms.ComboBox();
			this.textBoxDBServer = new System.Windows.Forms.TextBox();
			this.comboBoxDBAuthType = new System.Windows.Forms.ComboBox();
			this.labelDBUsername = new System.Windows.Forms.Label();
			this.labelDBProvider = new System.Windows.Forms.Label();
			this.labelDBPassword = new System.Windows.Forms.Label();
			this.labelDBAuthType = new System.Windows.Forms.Label();
			this.textBoxDBUsername = new System.Windows.Forms.TextBox();
			this.textBoxDBPassword = new System.Windows.Forms.TextBox();
			this.tabPageCustom = new System.Windows.Forms.TabPage();
			this.groupBoxProperties = new System.Windows.Forms.GroupBox();
			this.chkAddParentFolderNameProperty = new System.Windows.Forms.CheckBox();
			this.groupBoxForRepoPath = new System.Windows.Forms.GroupBox();
			this.textBoxRepoFolderCountArchitecture = new System.Windows.Forms.TextBox();
			this.labelRepoFolderCountArchitecture = new System.Windows.Forms.Label();
			this.labelDocumentReipoPath = new System.Windows.Forms.Label();
			this.textBoxDocumentRepoPath = new System.Windows.Forms.TextBox();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.groupBox5 = new System.Windows.Forms.GroupBox();
			this.label10 = new System.Windows.Forms.Label();
			this.label11 = new System.Windows.Forms.Label();
			this.ResumeTimePicker = new System.Windows.Forms.DateTimePicker();
			this.label12 = new System.Windows.Forms.Label();
			this.pauseTimePicker = new System.Windows.Forms.DateTimePicker();
			this.label13 = new System.Windows.Forms.Label();
			this.chkUseAutoPause = new System.Windows.Forms.CheckBox();
			this.backgroundWorker = new System.ComponentModel.BackgroundWorker();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.tabCustomOptions.SuspendLayout();
			this.tabPageCOConnection.SuspendLayout();
			this.groupBoxConnection.SuspendLayout();
			this.groupBoxProxy.SuspendLayout();
			this.tabCOGeneral.SuspendLayout();
			this.gboxVersionChoice.SuspendLayout();
			this.groupBoxDocumentName.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.gboxExportOnly.SuspendLayout();
			this.tabPageCOAdvanced.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.groupBoxLinksFolders.SuspendLayout();
			this.groupBoxLinksItems.SuspendLayout();
			this.tabPageDB.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.tabPageCustom.SuspendLayout();
			this.groupBoxProperties.SuspendLayout();
			this.groupBoxForRepoPath.SuspendLayout();
			this.tabPage1.SuspendLayout();
			this.groupBox5.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabCustomOptions
			// 
			this.tabCustomOptions.Controls.Add(this.tabPageCOConnection);
			this.tabCustomOptions.Controls.Add(this.tabCOGeneral);
			this.tabCustomOptions.Controls.Add(this.tabPageCOAdvanced);
			this.tabCustomOptions.Controls.Add(this.tabPageDB);
			this.tabCustomOptions.Controls.Add(this.tabPageCustom);
			this.tabCustomOptions.Controls.Add(this.tabPage1);
			this.tabCustomOptions.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabCustomOptions.Location = new System.Drawing.Point(0, 0);
			this.tabCustomOptions.Name = "tabCustomOptions";
			this.tabCustomOptions.SelectedIndex = 0;
			this.tabCustomOptions.Size = new System.Drawing.Size(527, 317);
			this.tabCustomOptions.TabIndex = 0;
			// 
			// tabPageCOConnection
			// 
			this.tabPageCOConnection.Controls.Add(this.groupBoxConnection);
			this.tabPageCOConnection.Controls.Add(this.groupBoxProxy);
			this.tabPageCOConnection.Location = new System.Drawing.Point(4, 22);
			this.tabPageCOConnection.Name = "tabPageCOConnection";
			this.tabPageCOConnection.Padding = new System.Windows.Forms.Padding(3);
			this.tabPageCOConnection.Size = new System.Drawing.Size(519, 291);
			this.tabPageCOConnection.TabIndex = 2;
			this.tabPageCOConnection.Text = "Connection";
			this.tabPageCOConnection.UseVisualStyleBackColor = true;
			// 
			// groupBoxConnection
			// 
			this.groupBoxConnection.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right));
			this.groupBoxConnection.Controls.Add(this.btnRefreshDomainName);
			this.groupBoxConnection.Controls.Add(this.comboBoxDomains);
			this.groupBoxConnection.Controls.Add(this.lblDomains);
			this.groupBoxConnection.Controls.Add(this.txtPassword);
			this.groupBoxConnection.Controls.Add(this.lblPassword);
			this.groupBoxConnection.Controls.Add(this.txtServerAddress);
			this.groupBoxConnection.Controls.Add(this.lblServerAddress);
			this.groupBoxConnection.Controls.Add(this.txtUserName);
			this.groupBoxConnection.Controls.Add(this.lblUserName);
			this.groupBoxConnection.Controls.Add(this._labelTimeZone);
			this.groupBoxConnection.Controls.Add(this._comboBoxTimeZones);
			this.groupBoxConnection.Location = new System.Drawing.Point(1, 4);
			this.groupBoxConnection.Name = "groupBoxConnection";
			this.groupBoxConnection.Size = new System.Drawing.Size(518, 153);
			this.groupBoxConnection.TabIndex = 43;
			this.groupBoxConnection.TabStop = false;
			this.groupBoxConnection.Text = "&Connection settings:";
			// 
			// btnRefreshDomainName
			// 
			this.btnRefreshDomainName.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnRefreshDomainName.Location = new System.Drawing.Point(399, 121);
			this.btnRefreshDomainName.Name = "btnRefreshDomainName";
			this.btnRefreshDomainName.Size = new System.Drawing.Size(113, 23);
			this.btnRefreshDomainName.TabIndex = 48;
			this.btnRefreshDomainName.Text = "&Refresh Domain";
			this.btnRefreshDomainName.UseVisualStyleBackColor = true;
			this.btnRefreshDomainName.Click += new System.EventHandler(this.btnRefreshDomainName_Click);
			// 
			// comboBoxDomains
			// 
			this.comboBoxDomains.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.comboBoxDomains.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxDomains.FormattingEnabled = true;
			this.comboBoxDomains.Location = new System.Drawing.Point(89, 123);
			this.comboBoxDomains.Name = "comboBoxDomains";
			this.comboBoxDomains.Size = new System.Drawing.Size(299, 21);
			this.comboBoxDomains.TabIndex = 47;
			// 
			// lblDomains
			// 
			this.lblDomains.AutoSize = true;
			this.lblDomains.Location = new System.Drawing.Point(6, 127);
			this.lblDomains.Name = "lblDomains";
			this.lblDomains.Size = new System.Drawing.Size(46, 13);
			this.lblDomains.TabIndex = 46;
			this.lblDomains.Text = "&Domain:";
			// 
			// txtPassword
			// 
			this.txtPassword.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.txtPassword.Location = new System.Drawing.Point(89, 98);
			this.txtPassword.Name = "txtPassword";
			this.txtPassword.PasswordChar = '*';
			this.txtPassword.Size = new System.Drawing.Size(299, 20);
			this.txtPassword.TabIndex = 45;
			// 
			// lblPassword
			// 
			this.lblPassword.AutoSize = true;
			this.lblPassword.Location = new System.Drawing.Point(6, 102);
			this.lblPassword.Name = "lblPassword";
			this.lblPassword.Size = new System.Drawing.Size(56, 13);
			this.lblPassword.TabIndex = 44;
			this.lblPassword.Text = "&Password:";
			// 
			// txtServerAddress
			// 
			this.txtServerAddress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.txtServerAddress.Location = new System.Drawing.Point(89, 19);
			this.txtServerAddress.Name = "txtServerAddress";
			this.txtServerAddress.Size = new System.Drawing.Size(423, 20);
			this.txtServerAddress.TabIndex = 39;
			this.txtServerAddress.Enter += new System.EventHandler(this.txtServerAddress_Enter);
			this.txtServerAddress.Leave += new System.EventHandler(this.txtServerAddress_Leave);
			// 
			// lblServerAddress
			// 
			this.lblServerAddress.AutoSize = true;
			this.lblServerAddress.Location = new System.Drawing.Point(6, 22);
			this.lblServerAddress.Name = "lblServerAddress";
			this.lblServerAddress.Size = new System.Drawing.Size(81, 13);
			this.lblServerAddress.TabIndex = 38;
			this.lblServerAddress.Text = "&Server address:";
			// 
			// txtUserName
			// 
			this.txtUserName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.txtUserName.Location = new System.Drawing.Point(89, 73);
			this.txtUserName.Name = "txtUserName";
			this.txtUserName.Size = new System.Drawing.Size(299, 20);
			this.txtUserName.TabIndex = 43;
			// 
			// lblUserName
			// 
			this.lblUserName.AutoSize = true;
			this.lblUserName.Location = new System.Drawing.Point(6, 77);
			this.lblUserName.Name = "lblUserName";
			this.lblUserName.Size = new System.Drawing.Size(58, 13);
			this.lblUserName.TabIndex = 42;
			this.lblUserName.Text = "&Username:";
			// 
			// _labelTimeZone
			// 
			this._labelTimeZone.AutoSize = true;
			this._labelTimeZone.Location = new System.Drawing.Point(6, 49);
			this._labelTimeZone.Name = "_labelTimeZone";
			this._labelTimeZone.Size = new System.Drawing.Size(61, 13);
			this._labelTimeZone.TabIndex = 40;
			this._labelTimeZone.Text = "&Time Zone:";
			// 
			// _comboBoxTimeZones
			// 
			this._comboBoxTimeZones.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this._comboBoxTimeZones.Location = new System.Drawing.Point(89, 45);
			this._comboBoxTimeZones.Name = "_comboBoxTimeZones";
			this._comboBoxTimeZones.Size = new System.Drawing.Size(299, 21);
			this._comboBoxTimeZones.TabIndex = 41;
			// 
			// groupBoxProxy
			// 
			this.groupBoxProxy.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBoxProxy.Controls.Add(this.txtProxyAddress);
			this.groupBoxProxy.Controls.Add(this.chkHasProxy);
			this.groupBoxProxy.Controls.Add(this.lblProxyAddress);
			this.groupBoxProxy.Location = new System.Drawing.Point(1, 160);
			this.groupBoxProxy.Name = "groupBoxProxy";
			this.groupBoxProxy.Size = new System.Drawing.Size(518, 78);
			this.groupBoxProxy.TabIndex = 45;
			this.groupBoxProxy.TabStop = false;
			this.groupBoxProxy.Text = "Prox&y settings:";
			// 
			// txtProxyAddress
			// 
			this.txtProxyAddress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.txtProxyAddress.Enabled = false;
			this.txtProxyAddress.Location = new System.Drawing.Point(89, 42);
			this.txtProxyAddress.Name = "txtProxyAddress";
			this.txtProxyAddress.Size = new System.Drawing.Size(423, 20);
			this.txtProxyAddress.TabIndex = 41;
			// 
			// chkHasProxy
			// 
			this.chkHasProxy.AutoSize = true;
			this.chkHasProxy.Location = new System.Drawing.Point(9, 19);
			this.chkHasProxy.Name = "chkHasProxy";
			this.chkHasProxy.Size = new System.Drawing.Size(74, 17);
			this.chkHasProxy.TabIndex = 45;
			this.chkHasProxy.Text = "Use Pro&xy";
			this.chkHasProxy.UseVisualStyleBackColor = true;
			this.chkHasProxy.CheckedChanged += new System.EventHandler(this.chkHasProxy_CheckedChanged);
			// 
			// lblProxyAddress
			// 
			this.lblProxyAddress.AutoSize = true;
			this.lblProxyAddress.Enabled = false;
			this.lblProxyAddress.Location = new System.Drawing.Point(6, 45);
			this.lblProxyAddress.Name = "lblProxyAddress";
			this.lblProxyAddress.Size = new System.Drawing.Size(48, 13);
			this.lblProxyAddress.TabIndex = 40;
			this.lblProxyAddress.Text = "Addr&ess:";
			// 
			// tabCOGeneral
			// 
			this.tabCOGeneral.Controls.Add(this.gboxVersionChoice);
			this.tabCOGeneral.Controls.Add(this.gboxExportOnly);
			this.tabCOGeneral.Location = new System.Drawing.Point(4, 22);
			this.tabCOGeneral.Name = "tabCOGeneral";
			this.tabCOGeneral.Padding = new System.Windows.Forms.Padding(3);
			this.tabCOGeneral.Size = new System.Drawing.Size(519, 291);
			this.tabCOGeneral.TabIndex = 0;
			this.tabCOGeneral.Text = "General";
			this.tabCOGeneral.UseVisualStyleBackColor = true;
			// 
			// gboxVersionChoice
			// 
			this.gboxVersionChoice.Controls.Add(this.groupBoxDocumentName);
			this.gboxVersionChoice.Controls.Add(this.lblMaxNosOfVersions2);
			this.gboxVersionChoice.Controls.Add(this.txtMaxNosOfVersions);
			this.gboxVersionChoice.Controls.Add(this.lblMaxNosOfVersions);
			this.gboxVersionChoice.Controls.Add(this.chkExportVersions);
			this.gboxVersionChoice.Location = new System.Drawing.Point(3, 6);
			this.gboxVersionChoice.Name = "gboxVersionChoice";
			this.gboxVersionChoice.Size = new System.Drawing.Size(518, 127);
			this.gboxVersionChoice.TabIndex = 0;
			this.gboxVersionChoice.TabStop = false;
			this.gboxVersionChoice.Text = "Versions ";
			// 
			// groupBoxDocumentName
			// 
			this.groupBoxDocumentName.Controls.Add(this.radioButtonNameFromTitle);
			this.groupBoxDocumentName.Controls.Add(this.groupBox1);
			this.groupBoxDocumentName.Controls.Add(this.radioButtonNameFromFilename);
			this.groupBoxDocumentName.Location = new System.Drawing.Point(4, 42);
			this.groupBoxDocumentName.Name = "groupBoxDocumentName";
			this.groupBoxDocumentName.Size = new System.Drawing.Size(509, 78);
			this.groupBoxDocumentName.TabIndex = 9;
			this.groupBoxDocumentName.TabStop = false;
			this.groupBoxDocumentName.Text = "Create Document name from: ";
			// 
			// radioButtonNameFromTitle
			// 
			this.radioButtonNameFromTitle.AutoSize = true;
			this.radioButtonNameFromTitle.Location = new System.Drawing.Point(92, 19);
			this.radioButtonNameFromTitle.Name = "radioButtonNameFromTitle";
			this.radioButtonNameFromTitle.Size = new System.Drawing.Size(45, 17);
			this.radioButtonNameFromTitle.TabIndex = 10;
			this.radioButtonNameFromTitle.TabStop = true;
			this.radioButtonNameFromTitle.Text = "Title";
			this.radioButtonNameFromTitle.UseVisualStyleBackColor = true;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.radioButtonLastVersion);
			this.groupBox1.Controls.Add(this.radioButtonPreferredVersion);
			this.groupBox1.Controls.Add(this.radioButtonFirstVersion);
			this.groupBox1.Location = new System.Drawing.Point(6, 36);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(394, 35);
			this.groupBox1.TabIndex = 9;
			this.groupBox1.TabStop = false;
			// 
			// radioButtonLastVersion
			// 
			this.radioButtonLastVersion.AutoSize = true;
			this.radioButtonLastVersion.Location = new System.Drawing.Point(254, 12);
			this.radioButtonLastVersion.Name = "radioButtonLastVersion";
			this.radioButtonLastVersion.Size = new System.Drawing.Size(121, 17);
			this.radioButtonLastVersion.TabIndex = 7;
			this.radioButtonLastVersion.TabStop = true;
			this.radioButtonLastVersion.Text = "Last Version (Latest)";
			this.radioButtonLastVersion.UseVisualStyleBackColor = true;
			// 
			// radioButtonPreferredVersion
			// 
			this.radioButtonPreferredVersion.AutoSize = true;
			this.radioButtonPreferredVersion.Location = new System.Drawing.Point(142, 12);
			this.radioButtonPreferredVersion.Name = "radioButtonPreferredVersion";
			this.radioButtonPreferredVersion.Size = new System.Drawing.Size(106, 17);
			this.radioButtonPreferredVersion.TabIndex = 6;
			this.radioButtonPreferredVersion.TabStop = true;
			this.radioButtonPreferredVersion.Text = "Preferred Version";
			this.radioButtonPreferredVersion.UseVisualStyleBackColor = true;
			// 
			// radioButtonFirstVersion
			// 
			this.radioButtonFirstVersion.AutoSize = true;
			this.radioButtonFirstVersion.Location = new System.Drawing.Point(8, 12);
			this.radioButtonFirstVersion.Name = "radioButtonFirstVersion";
			this.radioButtonFirstVersion.Size = new System.Drawing.Size(128, 17);
			this.radioButtonFirstVersion.TabIndex = 5;
			this.radioButtonFirstVersion.TabStop = true;
			this.radioButtonFirstVersion.Text = "Initial Version(Original)";
			this.radioButtonFirstVersion.UseVisualStyleBackColor = true;
			// 
			// radioButtonNameFromFilename
			// 
			this.radioButtonNameFromFilename.AutoSize = true;
			this.radioButtonNameFromFilename.Location = new System.Drawing.Point(5, 19);
			this.radioButtonNameFromFilename.Name = "radioButtonNameFromFilename";
			this.radioButtonNameFromFilename.Size = new System.Drawing.Size(67, 17);
			this.radioButtonNameFromFilename.TabIndex = 8;
			this.radioButtonNameFromFilename.TabStop = true;
			this.radioButtonNameFromFilename.Text = "Filename";
			this.radioButtonNameFromFilename.UseVisualStyleBackColor = true;
			// 
			// lblMaxNosOfVersions2
			// 
			this.lblMaxNosOfVersions2.AutoSize = true;
			this.lblMaxNosOfVersions2.Enabled = false;
			this.lblMaxNosOfVersions2.Location = new System.Drawing.Point(288, 20);
			this.lblMaxNosOfVersions2.Name = "lblMaxNosOfVersions2";
			this.lblMaxNosOfVersions2.Size = new System.Drawing.Size(116, 13);
			this.lblMaxNosOfVersions2.TabIndex = 3;
			this.lblMaxNosOfVersions2.Text = "\'0\' to export all versions";
			// 
			// txtMaxNosOfVersions
			// 
			this.txtMaxNosOfVersions.Enabled = false;
			this.txtMaxNosOfVersions.Location = new System.Drawing.Point(242, 17);
			this.txtMaxNosOfVersions.Name = "txtMaxNosOfVersions";
			this.txtMaxNosOfVersions.Size = new System.Drawing.Size(40, 20);
			this.txtMaxNosOfVersions.TabIndex = 2;
			// 
			// lblMaxNosOfVersions
			// 
			this.lblMaxNosOfVersions.AutoSize = true;
			this.lblMaxNosOfVersions.Enabled = false;
			this.lblMaxNosOfVersions.Location = new System.Drawing.Point(114, 20);
			this.lblMaxNosOfVersions.Name = "lblMaxNosOfVersions";
			this.lblMaxNosOfVersions.Size = new System.Drawing.Size(122, 13);
			this.lblMaxNosOfVersions.TabIndex = 1;
			this.lblMaxNosOfVersions.Text = "Max number of versions:";
			// 
			// chkExportVersions
			// 
			this.chkExportVersions.AutoSize = true;
			this.chkExportVersions.Location = new System.Drawing.Point(9, 19);
			this.chkExportVersions.Name = "chkExportVersions";
			this.chkExportVersions.Size = new System.Drawing.Size(99, 17);
			this.chkExportVersions.TabIndex = 0;
			this.chkExportVersions.Text = "Export Versions";
			this.chkExportVersions.UseVisualStyleBackColor = true;
			this.chkExportVersions.CheckedChanged += new System.EventHandler(this.chkExportVersions_CheckedChanged);
			// 
			// gboxExportOnly
			// 
			this.gboxExportOnly.Controls.Add(this.chkExportPersonalCollection);
			this.gboxExportOnly.Controls.Add(this.chkExportCustomProperties);
			this.gboxExportOnly.Controls.Add(this.chkExportLink);
			this.gboxExportOnly.Controls.Add(this.chkExportMailMessages);
			this.gboxExportOnly.Controls.Add(this.chkExportWorkspaces);
			this.gboxExportOnly.Controls.Add(this.chkExportWiki);
			this.gboxExportOnly.Controls.Add(this.chkExportWeblogComments);
			this.gboxExportOnly.Controls.Add(this.chkExportDocumentComments);
			this.gboxExportOnly.Controls.Add(this.chkExportDocuments);
			this.gboxExportOnly.Controls.Add(this.chkExportWeblogs);
			this.gboxExportOnly.Controls.Add(this.chkExportDiscussions);
			this.gboxExportOnly.Controls.Add(this.chkExportCalendars);
			this.gboxExportOnly.Controls.Add(this.chkExportCollections);
			this.gboxExportOnly.Location = new System.Drawing.Point(3, 136);
			this.gboxExportOnly.Name = "gboxExportOnly";
			this.gboxExportOnly.Size = new System.Drawing.Size(518, 117);
			this.gboxExportOnly.TabIndex = 1;
			this.gboxExportOnly.TabStop = false;
			this.gboxExportOnly.Text = "Export";
			// 
			// chkExportPersonalCollection
			// 
			this.chkExportPersonalCollection.AutoSize = true;
			this.chkExportPersonalCollection.Location = new System.Drawing.Point(9, 96);
			this.chkExportPersonalCollection.Name = "chkExportPersonalCollection";
			this.chkExportPersonalCollection.Size = new System.Drawing.Size(116, 17);
			this.chkExportPersonalCollection.TabIndex = 11;
			this.chkExportPersonalCollection.Text = "Personal Collection";
			this.chkExportPersonalCollection.UseVisualStyleBackColor = true;
			// 
			// chkExportCustomProperties
			// 
			this.chkExportCustomProperties.AutoSize = true;
			this.chkExportCustomProperties.Location = new System.Drawing.Point(331, 77);
			this.chkExportCustomProperties.Name = "chkExportCustomProperties";
			this.chkExportCustomProperties.Size = new System.Drawing.Size(111, 17);
			this.chkExportCustomProperties.TabIndex = 4;
			this.chkExportCustomProperties.Text = "Custom Properties";
			// 
			// chkExportLink
			// 
			this.chkExportLink.AutoSize = true;
			this.chkExportLink.Location = new System.Drawing.Point(331, 57);
			this.chkExportLink.Name = "chkExportLink";
			this.chkExportLink.Size = new System.Drawing.Size(48, 17);
			this.chkExportLink.TabIndex = 10;
			this.chkExportLink.Text = "URL";
			this.chkExportLink.UseVisualStyleBackColor = true;
			// 
			// chkExportMailMessages
			// 
			this.chkExportMailMessages.AutoSize = true;
			this.chkExportMailMessages.Location = new System.Drawing.Point(331, 19);
			this.chkExportMailMessages.Name = "chkExportMailMessages";
			this.chkExportMailMessages.Size = new System.Drawing.Size(96, 17);
			this.chkExportMailMessages.TabIndex = 8;
			this.chkExportMailMessages.Text = "Mail Messages";
			this.chkExportMailMessages.UseVisualStyleBackColor = true;
			// 
			// chkExportWorkspaces
			// 
			this.chkExportWorkspaces.AutoSize = true;
			this.chkExportWorkspaces.Location = new System.Drawing.Point(9, 19);
			this.chkExportWorkspaces.Name = "chkExportWorkspaces";
			this.chkExportWorkspaces.Size = new System.Drawing.Size(86, 17);
			this.chkExportWorkspaces.TabIndex = 0;
			this.chkExportWorkspaces.Text = "Workspaces";
			this.chkExportWorkspaces.UseVisualStyleBackColor = true;
			// 
			// chkExportWiki
			// 
			this.chkExportWiki.AutoSize = true;
			this.chkExportWiki.Location = new System.Drawing.Point(331, 38);
			this.chkExportWiki.Name = "chkExportWiki";
			this.chkExportWiki.Size = new System.Drawing.Size(47, 17);
			this.chkExportWiki.TabIndex = 9;
			this.chkExportWiki.Text = "Wiki";
			this.chkExportWiki.UseVisualStyleBackColor = true;
			// 
			// chkExportWeblogComments
			// 
			this.chkExportWeblogComments.AutoSize = true;
			this.chkExportWeblogComments.Enabled = false;
			this.chkExportWeblogComments.Location = new System.Drawing.Point(181, 38);
			this.chkExportWeblogComments.Name = "chkExportWeblogComments";
			this.chkExportWeblogComments.Size = new System.Drawing.Size(115, 17);
			this.chkExportWeblogComments.TabIndex = 5;
			this.chkExportWeblogComments.Text = "Weblog Comments";
			this.chkExportWeblogComments.UseVisualStyleBackColor = true;
			// 
			// chkExportDocumentComments
			// 
			this.chkExportDocumentComments.AutoSize = true;
			this.chkExportDocumentComments.Enabled = false;
			this.chkExportDocumentComments.Location = new System.Drawing.Point(9, 77);
			this.chkExportDocumentComments.Name = "chkExportDocumentComments";
			this.chkExportDocumentComments.Size = new System.Drawing.Size(132, 17);
			this.chkExportDocumentComments.TabIndex = 3;
			this.chkExportDocumentComments.Text = "Documents Comments";
			this.chkExportDocumentComments.UseVisualStyleBackColor = true;
			// 
			// chkExportDocuments
			// 
			this.chkExportDocuments.AutoSize = true;
			this.chkExportDocuments.Location = new System.Drawing.Point(9, 57);
			this.chkExportDocuments.Name = "chkExportDocuments";
			this.chkExportDocuments.Size = new System.Drawing.Size(80, 17);
			this.chkExportDocuments.TabIndex = 2;
			this.chkExportDocuments.Text = "Documents";
			this.chkExportDocuments.UseVisualStyleBackColor = true;
			this.chkExportDocuments.CheckedChanged += new System.EventHandler(this.chkExportDocuments_CheckedChanged);
			// 
			// chkExportWeblogs
			// 
			this.chkExportWeblogs.AutoSize = true;
			this.chkExportWeblogs.Location = new System.Drawing.Point(181, 19);
			this.chkExportWeblogs.Name = "chkExportWeblogs";
			this.chkExportWeblogs.Size = new System.Drawing.Size(68, 17);
			this.chkExportWeblogs.TabIndex = 4;
			this.chkExportWeblogs.Text = "Weblogs";
			this.chkExportWeblogs.UseVisualStyleBackColor = true;
			this.chkExportWeblogs.CheckedChanged += new System.EventHandler(this.chkExportWeblogs_CheckedChanged);
			// 
			// chkExportDiscussions
			// 
			this.chkExportDiscussions.AutoSize = true;
			this.chkExportDiscussions.Location = new System.Drawing.Point(181, 57);
			this.chkExportDiscussions.Name = "chkExportDiscussions";
			this.chkExportDiscussions.Size = new System.Drawing.Size(82, 17);
			this.chkExportDiscussions.TabIndex = 6;
			this.chkExportDiscussions.Text = "Discussions";
			this.chkExportDiscussions.UseVisualStyleBackColor = true;
			// 
			// chkExportCalendars
			// 
			this.chkExportCalendars.AutoSize = true;
			this.chkExportCalendars.Location = new System.Drawing.Point(181, 77);
			this.chkExportCalendars.Name = "chkExportCalendars";
			this.chkExportCalendars.Size = new System.Drawing.Size(73, 17);
			this.chkExportCalendars.TabIndex = 7;
			this.chkExportCalendars.Text = "Calendars";
			this.chkExportCalendars.UseVisualStyleBackColor = true;
			// 
			// chkExportCollections
			// 
			this.chkExportCollections.AutoSize = true;
			this.chkExportCollections.Location = new System.Drawing.Point(9, 38);
			this.chkExportCollections.Name = "chkExportCollections";
			this.chkExportCollections.Size = new System.Drawing.Size(77, 17);
			this.chkExportCollections.TabIndex = 1;
			this.chkExportCollections.Text = "Collections";
			this.chkExportCollections.UseVisualStyleBackColor = true;
			// 
			// tabPageCOAdvanced
			// 
			this.tabPageCOAdvanced.Controls.Add(this.groupBox3);
			this.tabPageCOAdvanced.Controls.Add(this.groupBoxLinksFolders);
			this.tabPageCOAdvanced.Controls.Add(this.groupBoxLinksItems);
			this.tabPageCOAdvanced.Location = new System.Drawing.Point(4, 22);
			this.tabPageCOAdvanced.Name = "tabPageCOAdvanced";
			this.tabPageCOAdvanced.Padding = new System.Windows.Forms.Padding(3);
			this.tabPageCOAdvanced.Size = new System.Drawing.Size(519, 291);
			this.tabPageCOAdvanced.TabIndex = 3;
			this.tabPageCOAdvanced.Text = "Advanced";
			this.tabPageCOAdvanced.UseVisualStyleBackColor = true;
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.chkExportExpireItems);
			this.groupBox3.Controls.Add(this.chkExportURLAsAspx);
			this.groupBox3.Controls.Add(this.chkExportSecurity);
			this.groupBox3.Controls.Add(this.chkExportRoutingInformation);
			this.groupBox3.Controls.Add(this.chkExportMailAsMsgFile);
			this.groupBox3.Controls.Add(this.cmbExportedLibraryList);
			this.groupBox3.Controls.Add(this.chkExportWikiPageAsAspx);
			this.groupBox3.Controls.Add(this.chkShowDocuShareStatusUpdate);
			this.groupBox3.Location = new System.Drawing.Point(4, 0);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(518, 100);
			this.groupBox3.TabIndex = 17;
			this.groupBox3.TabStop = false;
			// 
			// chkExportExpireItems
			// 
			this.chkExportExpireItems.AutoSize = true;
			this.chkExportExpireItems.Location = new System.Drawing.Point(7, 9);
			this.chkExportExpireItems.Margin = new System.Windows.Forms.Padding(3, 8, 3, 3);
			this.chkExportExpireItems.Name = "chkExportExpireItems";
			this.chkExportExpireItems.Size = new System.Drawing.Size(120, 17);
			this.chkExportExpireItems.TabIndex = 16;
			this.chkExportExpireItems.Text = "Export expired items";
			this.chkExportExpireItems.UseVisualStyleBackColor = true;
			// 
			// chkExportURLAsAspx
			// 
			this.chkExportURLAsAspx.AutoSize = true;
			this.chkExportURLAsAspx.Location = new System.Drawing.Point(230, 51);
			this.chkExportURLAsAspx.Name = "chkExportURLAsAspx";
			this.chkExportURLAsAspx.Size = new System.Drawing.Size(142, 17);
			this.chkExportURLAsAspx.TabIndex = 23;
			this.chkExportURLAsAspx.Text = "Export URL as ASPX file";
			this.chkExportURLAsAspx.UseVisualStyleBackColor = true;
			// 
			// chkExportSecurity
			// 
			this.chkExportSecurity.AutoSize = true;
			this.chkExportSecurity.Location = new System.Drawing.Point(7, 31);
			this.chkExportSecurity.Name = "chkExportSecurity";
			this.chkExportSecurity.Size = new System.Drawing.Size(95, 17);
			this.chkExportSecurity.TabIndex = 17;
			this.chkExportSecurity.Text = "Export security";
			this.chkExportSecurity.UseVisualStyleBackColor = true;
			// 
			// chkExportRoutingInformation
			// 
			this.chkExportRoutingInformation.AutoSize = true;
			this.chkExportRoutingInformation.Location = new System.Drawing.Point(7, 53);
			this.chkExportRoutingInformation.Name = "chkExportRoutingInformation";
			this.chkExportRoutingInformation.Size = new System.Drawing.Size(217, 17);
			this.chkExportRoutingInformation.TabIndex = 22;
			this.chkExportRoutingInformation.Text = "Export routing information for Documents\r\n";
			this.chkExportRoutingInformation.UseVisualStyleBackColor = true;
			// 
			// chkExportMailAsMsgFile
			// 
			this.chkExportMailAsMsgFile.AutoSize = true;
			this.chkExportMailAsMsgFile.Location = new System.Drawing.Point(230, 9);
			this.chkExportMailAsMsgFile.Name = "chkExportMailAsMsgFile";
			this.chkExportMailAsMsgFile.Size = new System.Drawing.Size(166, 17);
			this.chkExportMailAsMsgFile.TabIndex = 18;
			this.chkExportMailAsMsgFile.Text = "Export mail items as MSG files";
			this.chkExportMailAsMsgFile.UseVisualStyleBackColor = true;
			// 
			// cmbExportedLibraryList
			// 
			this.cmbExportedLibraryList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbExportedLibraryList.FormattingEnabled = true;
			this.cmbExportedLibraryList.Location = new System.Drawing.Point(175, 74);
			this.cmbExportedLibraryList.Name = "cmbExportedLibraryList";
			this.cmbExportedLibraryList.Size = new System.Drawing.Size(106, 21);
			this.cmbExportedLibraryList.TabIndex = 21;
			// 
			// chkExportWikiPageAsAspx
			// 
			this.chkExportWikiPageAsAspx.AutoSize = true;
			this.chkExportWikiPageAsAspx.Location = new System.Drawing.Point(7, 76);
			this.chkExportWikiPageAsAspx.Name = "chkExportWikiPageAsAspx";
			this.chkExportWikiPageAsAspx.Size = new System.Drawing.Size(168, 17);
			this.chkExportWikiPageAsAspx.TabIndex = 20;
			this.chkExportWikiPageAsAspx.Text = "Export WikiPage as ASPX  for";
			this.chkExportWikiPageAsAspx.UseVisualStyleBackColor = true;
			this.chkExportWikiPageAsAspx.CheckStateChanged += new System.EventHandler(this.chkExportWikiPageAsAspx_CheckStateChanged);
			// 
			// chkShowDocuShareStatusUpdate
			// 
			this.chkShowDocuShareStatusUpdate.AutoSize = true;
			this.chkShowDocuShareStatusUpdate.Location = new System.Drawing.Point(230, 30);
			this.chkShowDocuShareStatusUpdate.Name = "chkShowDocuShareStatusUpdate";
			this.chkShowDocuShareStatusUpdate.Size = new System.Drawing.Size(177, 17);
			this.chkShowDocuShareStatusUpdate.TabIndex = 19;
			this.chkShowDocuShareStatusUpdate.Text = "Show DocuShare status update";
			this.chkShowDocuShareStatusUpdate.UseVisualStyleBackColor = true;
			// 
			// groupBoxLinksFolders
			// 
			this.groupBoxLinksFolders.Controls.Add(this.radioButtonFolderLocationsDuplicateAsLink);
			this.groupBoxLinksFolders.Controls.Add(this.radioButtonFolderLocationsFirst);
			this.groupBoxLinksFolders.Controls.Add(this.radioButtonFolderLocationsDuplicate);
			this.groupBoxLinksFolders.Location = new System.Drawing.Point(2, 104);
			this.groupBoxLinksFolders.Name = "groupBoxLinksFolders";
			this.groupBoxLinksFolders.Size = new System.Drawing.Size(518, 69);
			this.groupBoxLinksFolders.TabIndex = 3;
			this.groupBoxLinksFolders.TabStop = false;
			this.groupBoxLinksFolders.Text = "Containers";
			// 
			// radioButtonFolderLocationsDuplicateAsLink
			// 
			this.radioButtonFolderLocationsDuplicateAsLink.AutoSize = true;
			this.radioButtonFolderLocationsDuplicateAsLink.Location = new System.Drawing.Point(6, 42);
			this.radioButtonFolderLocationsDuplicateAsLink.Name = "radioButtonFolderLocationsDuplicateAsLink";
			this.radioButtonFolderLocationsDuplicateAsLink.Size = new System.Drawing.Size(320, 17);
			this.radioButtonFolderLocationsDuplicateAsLink.TabIndex = 2;
			this.radioButtonFolderLocationsDuplicateAsLink.Text = "Duplicate containers as .aspx link in each location they appear";
			this.radioButtonFolderLocationsDuplicateAsLink.UseVisualStyleBackColor = true;
			// 
			// radioButtonFolderLocationsFirst
			// 
			this.radioButtonFolderLocationsFirst.AutoSize = true;
			this.radioButtonFolderLocationsFirst.Location = new System.Drawing.Point(296, 19);
			this.radioButtonFolderLocationsFirst.Name = "radioButtonFolderLocationsFirst";
			this.radioButtonFolderLocationsFirst.Size = new System.Drawing.Size(199, 17);
			this.radioButtonFolderLocationsFirst.TabIndex = 1;
			this.radioButtonFolderLocationsFirst.Text = "Export containers only in first location";
			this.radioButtonFolderLocationsFirst.UseVisualStyleBackColor = true;
			// 
			// radioButtonFolderLocationsDuplicate
			// 
			this.radioButtonFolderLocationsDuplicate.AutoSize = true;
			this.radioButtonFolderLocationsDuplicate.Checked = true;
			this.radioButtonFolderLocationsDuplicate.Location = new System.Drawing.Point(6, 19);
			this.radioButtonFolderLocationsDuplicate.Name = "radioButtonFolderLocationsDuplicate";
			this.radioButtonFolderLocationsDuplicate.Size = new System.Drawing.Size(259, 17);
			this.radioButtonFolderLocationsDuplicate.TabIndex = 0;
			this.radioButtonFolderLocationsDuplicate.TabStop = true;
			this.radioButtonFolderLocationsDuplicate.Text = "Duplicate containers in each location they appear";
			this.radioButtonFolderLocationsDuplicate.UseVisualStyleBackColor = true;
			// 
			// groupBoxLinksItems
			// 
			this.groupBoxLinksItems.Controls.Add(this.radioButtonItemLocationsDuplicateAsLink);
			this.groupBoxLinksItems.Controls.Add(this.radioButtonItemLocationsFirst);
			this.groupBoxLinksItems.Controls.Add(this.radioButtonItemLocationsDuplicate);
			this.groupBoxLinksItems.Location = new System.Drawing.Point(2, 173);
			this.groupBoxLinksItems.Name = "groupBoxLinksItems";
			this.groupBoxLinksItems.Size = new System.Drawing.Size(518, 69);
			this.groupBoxLinksItems.TabIndex = 4;
			this.groupBoxLinksItems.TabStop = false;
			this.groupBoxLinksItems.Text = "Items";
			// 
			// radioButtonItemLocationsDuplicateAsLink
			// 
			this.radioButtonItemLocationsDuplicateAsLink.AutoSize = true;
			this.radioButtonItemLocationsDuplicateAsLink.Location = new System.Drawing.Point(6, 43);
			this.radioButtonItemLocationsDuplicateAsLink.Name = "radioButtonItemLocationsDuplicateAsLink";
			this.radioButtonItemLocationsDuplicateAsLink.Size = new System.Drawing.Size(295, 17);
			this.radioButtonItemLocationsDuplicateAsLink.TabIndex = 2;
			this.radioButtonItemLocationsDuplicateAsLink.Text = "Duplicate items as .aspx link in each location they appear";
			this.radioButtonItemLocationsDuplicateAsLink.UseVisualStyleBackColor = true;
			// 
			// radioButtonItemLocationsFirst
			// 
			this.radioButtonItemLocationsFirst.AutoSize = true;
			this.radioButtonItemLocationsFirst.Location = new System.Drawing.Point(296, 19);
			this.radioButtonItemLocationsFirst.Name = "radioButtonItemLocationsFirst";
			this.radioButtonItemLocationsFirst.Size = new System.Drawing.Size(174, 17);
			this.radioButtonItemLocationsFirst.TabIndex = 1;
			this.radioButtonItemLocationsFirst.Text = "Export items only in first location\r\n";
			this.radioButtonItemLocationsFirst.UseVisualStyleBackColor = true;
			// 
			// radioButtonItemLocationsDuplicate
			// 
			this.radioButtonItemLocationsDuplicate.AutoSize = true;
			this.radioButtonItemLocationsDuplicate.Checked = true;
			this.radioButtonItemLocationsDuplicate.Location = new System.Drawing.Point(6, 19);
			this.radioButtonItemLocationsDuplicate.Name = "radioButtonItemLocationsDuplicate";
			this.radioButtonItemLocationsDuplicate.Size = new System.Drawing.Size(234, 17);
			this.radioButtonItemLocationsDuplicate.TabIndex = 0;
			this.radioButtonItemLocationsDuplicate.TabStop = true;
			this.radioButtonItemLocationsDuplicate.Text = "Duplicate items in each location they appear";
			this.radioButtonItemLocationsDuplicate.UseVisualStyleBackColor = true;
			// 
			// tabPageDB
			// 
			this.tabPageDB.Controls.Add(this.groupBox2);
			this.tabPageDB.Location = new System.Drawing.Point(4, 22);
			this.tabPageDB.Name = "tabPageDB";
			this.tabPageDB.Padding = new System.Windows.Forms.Padding(3);
			this.tabPageDB.Size = new System.Drawing.Size(519, 291);
			this.tabPageDB.TabIndex = 4;
			this.tabPageDB.Text = "DB Settings";
			this.tabPageDB.UseVisualStyleBackColor = true;
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.comboBoxDocushareVersion);
			this.groupBox2.Controls.Add(this.labelDocushareVersion);
			this.groupBox2.Controls.Add(this.comboBoxServiceNameOrSIDType);
			this.groupBox2.Controls.Add(this.textBoxPort);
			this.groupBox2.Controls.Add(this.textBoxServiceNameOrSIDValue);
			this.groupBox2.Controls.Add(this.labelServiceNameOrSid);
			this.groupBox2.Controls.Add(this.label1);
			this.groupBox2.Controls.Add(this.labelDBServer);
			this.groupBox2.Controls.Add(this.labelDBDatabaseName);
			this.groupBox2.Controls.Add(this.labelDBSchema);
			this.groupBox2.Controls.Add(this.textBoxDBDatabaseName);
			this.groupBox2.Controls.Add(this.textBoxDBSchema);
			this.groupBox2.Controls.Add(this.comboBoxDBProvider);
			this.groupBox2.Controls.Add(this.textBoxDBServer);
			this.groupBox2.Controls.Add(this.comboBoxDBAuthType);
			this.groupBox2.Controls.Add(this.labelDBUsername);
			this.groupBox2.Controls.Add(this.labelDBProvider);
			this.groupBox2.Controls.Add(this.labelDBPassword);
			this.groupBox2.Controls.Add(this.labelDBAuthType);
			this.groupBox2.Controls.Add(this.textBoxDBUsername);
			this.groupBox2.Controls.Add(this.textBoxDBPassword);
			this.groupBox2.Location = new System.Drawing.Point(0, -2);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(518, 252);
			this.groupBox2.TabIndex = 48;
			this.groupBox2.TabStop = false;
			// 
			// comboBoxDocushareVersion
			// 
			this.comboBoxDocushareVersion.FormattingEnabled = true;
			this.comboBoxDocushareVersion.Items.AddRange(new object[] {
            "6.0",
            "6.5",
            "7.0",
            "7.5"});
			this.comboBoxDocushareVersion.Location = new System.Drawing.Point(111, 9);
			this.comboBoxDocushareVersion.Name = "comboBoxDocushareVersion";
			this.comboBoxDocushareVersion.Size = new System.Drawing.Size(232, 21);
			this.comboBoxDocushareVersion.TabIndex = 67;
			// 
			// labelDocushareVersion
			// 
			this.labelDocushareVersion.AutoSize = true;
			this.labelDocushareVersion.Location = new System.Drawing.Point(8, 11);
			this.labelDocushareVersion.Name = "labelDocushareVersion";
			this.labelDocushareVersion.Size = new System.Drawing.Size(100, 13);
			this.labelDocushareVersion.TabIndex = 66;
			this.labelDocushareVersion.Text = "Docushare Version:";
			// 
			// comboBoxServiceNameOrSIDType
			// 
			this.comboBoxServiceNameOrSIDType.FormattingEnabled = true;
			this.comboBoxServiceNameOrSIDType.Items.AddRange(new object[] {
            "SERVICE_NAME",
            "SID"});
			this.comboBoxServiceNameOrSIDType.Location = new System.Drawing.Point(111, 220);
			this.comboBoxServiceNameOrSIDType.Name = "comboBoxServiceNameOrSIDType";
			this.comboBoxServiceNameOrSIDType.Size = new System.Drawing.Size(121, 21);
			this.comboBoxServiceNameOrSIDType.TabIndex = 65;
			// 
			// textBoxPort
			// 
			this.textBoxPort.Location = new System.Drawing.Point(111, 197);
			this.textBoxPort.Name = "textBoxPort";
			this.textBoxPort.Size = new System.Drawing.Size(232, 20);
			this.textBoxPort.TabIndex = 64;
			// 
			// textBoxServiceNameOrSIDValue
			// 
			this.textBoxServiceNameOrSIDValue.Location = new System.Drawing.Point(240, 221);
			this.textBoxServiceNameOrSIDValue.Name = "textBoxServiceNameOrSIDValue";
			this.textBoxServiceNameOrSIDValue.Size = new System.Drawing.Size(103, 20);
			this.textBoxServiceNameOrSIDValue.TabIndex = 63;
			// 
			// labelServiceNameOrSid
			// 
			this.labelServiceNameOrSid.AutoSize = true;
			this.labelServiceNameOrSid.Location = new System.Drawing.Point(6, 224);
			this.labelServiceNameOrSid.Name = "labelServiceNameOrSid";
			this.labelServiceNameOrSid.Size = new System.Drawing.Size(100, 13);
			this.labelServiceNameOrSid.TabIndex = 62;
			this.labelServiceNameOrSid.Text = "Service Name/SID:";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(8, 201);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(29, 13);
			this.label1.TabIndex = 61;
			this.label1.Text = "Port:";
			// 
			// labelDBServer
			// 
			this.labelDBServer.AutoSize = true;
			this.labelDBServer.Location = new System.Drawing.Point(7, 34);
			this.labelDBServer.Name = "labelDBServer";
			this.labelDBServer.Size = new System.Drawing.Size(85, 13);
			this.labelDBServer.TabIndex = 47;
			this.labelDBServer.Text = "Server Instance:";
			// 
			// labelDBDatabaseName
			// 
			this.labelDBDatabaseName.AutoSize = true;
			this.labelDBDatabaseName.Location = new System.Drawing.Point(7, 57);
			this.labelDBDatabaseName.Name = "labelDBDatabaseName";
			this.labelDBDatabaseName.Size = new System.Drawing.Size(87, 13);
			this.labelDBDatabaseName.TabIndex = 49;
			this.labelDBDatabaseName.Text = "Database Name:";
			// 
			// labelDBSchema
			// 
			this.labelDBSchema.AutoSize = true;
			this.labelDBSchema.Location = new System.Drawing.Point(7, 129);
			this.labelDBSchema.Name = "labelDBSchema";
			this.labelDBSchema.Size = new System.Drawing.Size(96, 13);
			this.labelDBSchema.TabIndex = 55;
			this.labelDBSchema.Text = "Database schema:";
			// 
			// textBoxDBDatabaseName
			// 
			this.textBoxDBDatabaseName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxDBDatabaseName.Location = new System.Drawing.Point(111, 55);
			this.textBoxDBDatabaseName.Name = "textBoxDBDatabaseName";
			this.textBoxDBDatabaseName.Size = new System.Drawing.Size(400, 20);
			this.textBoxDBDatabaseName.TabIndex = 50;
			// 
			// textBoxDBSchema
			// 
			this.textBoxDBSchema.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxDBSchema.Location = new System.Drawing.Point(111, 126);
			this.textBoxDBSchema.Name = "textBoxDBSchema";
			this.textBoxDBSchema.Size = new System.Drawing.Size(232, 20);
			this.textBoxDBSchema.TabIndex = 56;
			// 
			// comboBoxDBProvider
			// 
			this.comboBoxDBProvider.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.comboBoxDBProvider.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxDBProvider.Items.AddRange(new object[] {
            "Oracle",
            "Microsoft SQL Server"});
			this.comboBoxDBProvider.Location = new System.Drawing.Point(111, 148);
			this.comboBoxDBProvider.Name = "comboBoxDBProvider";
			this.comboBoxDBProvider.Size = new System.Drawing.Size(232, 21);
			this.comboBoxDBProvider.TabIndex = 58;
			this.comboBoxDBProvider.SelectedIndexChanged += new System.EventHandler(this.comboBoxDBProvider_SelectedIndexChanged);
			// 
			// textBoxDBServer
			// 
			this.textBoxDBServer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxDBServer.Location = new System.Drawing.Point(111, 32);
			this.textBoxDBServer.Name = "textBoxDBServer";
			this.textBoxDBServer.Size = new System.Drawing.Size(400, 20);
			this.textBoxDBServer.TabIndex = 48;
			// 
			// comboBoxDBAuthType
			// 
			this.comboBoxDBAuthType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.comboBoxDBAuthType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxDBAuthType.Items.AddRange(new object[] {
            "Windows Authentication",
            "SQL Server Authentication"});
			this.comboBoxDBAuthType.Location = new System.Drawing.Point(111, 171);
			this.comboBoxDBAuthType.Name = "comboBoxDBAuthType";
			this.comboBoxDBAuthType.Size = new System.Drawing.Size(232, 21);
			this.comboBoxDBAuthType.TabIndex = 60;
			// 
			// labelDBUsername
			// 
			this.labelDBUsername.AutoSize = true;
			this.labelDBUsername.Location = new System.Drawing.Point(7, 81);
			this.labelDBUsername.Name = "labelDBUsername";
			this.labelDBUsername.Size = new System.Drawing.Size(58, 13);
			this.labelDBUsername.TabIndex = 51;
			this.labelDBUsername.Text = "Username:";
			// 
			// labelDBProvider
			// 
			this.labelDBProvider.AutoSize = true;
			this.labelDBProvider.Location = new System.Drawing.Point(7, 152);
			this.labelDBProvider.Name = "labelDBProvider";
			this.labelDBProvider.Size = new System.Drawing.Size(67, 13);
			this.labelDBProvider.TabIndex = 57;
			this.labelDBProvider.Text = "DB Provider:";
			// 
			// labelDBPassword
			// 
			this.labelDBPassword.AutoSize = true;
			this.labelDBPassword.Location = new System.Drawing.Point(7, 106);
			this.labelDBPassword.Name = "labelDBPassword";
			this.labelDBPassword.Size = new System.Drawing.Size(56, 13);
			this.labelDBPassword.TabIndex = 53;
			this.labelDBPassword.Text = "Password:";
			// 
			// labelDBAuthType
			// 
			this.labelDBAuthType.AutoSize = true;
			this.labelDBAuthType.Location = new System.Drawing.Point(7, 175);
			this.labelDBAuthType.Name = "labelDBAuthType";
			this.labelDBAuthType.Size = new System.Drawing.Size(101, 13);
			this.labelDBAuthType.TabIndex = 59;
			this.labelDBAuthType.Text = "Authentication type:";
			// 
			// textBoxDBUsername
			// 
			this.textBoxDBUsername.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxDBUsername.Location = new System.Drawing.Point(111, 79);
			this.textBoxDBUsername.Name = "textBoxDBUsername";
			this.textBoxDBUsername.Size = new System.Drawing.Size(232, 20);
			this.textBoxDBUsername.TabIndex = 52;
			// 
			// textBoxDBPassword
			// 
			this.textBoxDBPassword.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxDBPassword.Location = new System.Drawing.Point(111, 102);
			this.textBoxDBPassword.Name = "textBoxDBPassword";
			this.textBoxDBPassword.PasswordChar = '*';
			this.textBoxDBPassword.Size = new System.Drawing.Size(232, 20);
			this.textBoxDBPassword.TabIndex = 54;
			// 
			// tabPageCustom
			// 
			this.tabPageCustom.Controls.Add(this.groupBoxProperties);
			this.tabPageCustom.Controls.Add(this.groupBoxForRepoPath);
			this.tabPageCustom.Location = new System.Drawing.Point(4, 22);
			this.tabPageCustom.Name = "tabPageCustom";
			this.tabPageCustom.Padding = new System.Windows.Forms.Padding(3);
			this.tabPageCustom.Size = new System.Drawing.Size(519, 291);
			this.tabPageCustom.TabIndex = 5;
			this.tabPageCustom.Text = "Custom";
			this.tabPageCustom.UseVisualStyleBackColor = true;
			// 
			// groupBoxProperties
			// 
			this.groupBoxProperties.Controls.Add(this.chkAddParentFolderNameProperty);
			this.groupBoxProperties.Location = new System.Drawing.Point(3, 6);
			this.groupBoxProperties.Name = "groupBoxProperties";
			this.groupBoxProperties.Size = new System.Drawing.Size(518, 60);
			this.groupBoxProperties.TabIndex = 2;
			this.groupBoxProperties.TabStop = false;
			this.groupBoxProperties.Text = "Properties";
			// 
			// chkAddParentFolderNameProperty
			// 
			this.chkAddParentFolderNameProperty.AutoSize = true;
			this.chkAddParentFolderNameProperty.Location = new System.Drawing.Point(11, 22);
			this.chkAddParentFolderNameProperty.Margin = new System.Windows.Forms.Padding(3, 8, 3, 3);
			this.chkAddParentFolderNameProperty.Name = "chkAddParentFolderNameProperty";
			this.chkAddParentFolderNameProperty.Size = new System.Drawing.Size(142, 17);
			this.chkAddParentFolderNameProperty.TabIndex = 1;
			this.chkAddParentFolderNameProperty.Text = "Add Parent Folder Name";
			this.toolTip.SetToolTip(this.chkAddParentFolderNameProperty, "When this option is checked, One additional property will be added on document an" +
					"d folders which holds immediate parent folder name. ");
			this.chkAddParentFolderNameProperty.UseVisualStyleBackColor = true;
			// 
			// groupBoxForRepoPath
			// 
			this.groupBoxForRepoPath.Controls.Add(this.textBoxRepoFolderCountArchitecture);
			this.groupBoxForRepoPath.Controls.Add(this.labelRepoFolderCountArchitecture);
			this.groupBoxForRepoPath.Controls.Add(this.labelDocumentReipoPath);
			this.groupBoxForRepoPath.Controls.Add(this.textBoxDocumentRepoPath);
			this.groupBoxForRepoPath.Location = new System.Drawing.Point(3, 68);
			this.groupBoxForRepoPath.Name = "groupBoxForRepoPath";
			this.groupBoxForRepoPath.Size = new System.Drawing.Size(518, 92);
			this.groupBoxForRepoPath.TabIndex = 3;
			this.groupBoxForRepoPath.TabStop = false;
			this.groupBoxForRepoPath.Text = "Repository Details";
			// 
			// textBoxRepoFolderCountArchitecture
			// 
			this.textBoxRepoFolderCountArchitecture.Location = new System.Drawing.Point(170, 50);
			this.textBoxRepoFolderCountArchitecture.Name = "textBoxRepoFolderCountArchitecture";
			this.textBoxRepoFolderCountArchitecture.ScrollBars = System.Windows.Forms.ScrollBars.Horizontal;
			this.textBoxRepoFolderCountArchitecture.Size = new System.Drawing.Size(100, 20);
			this.textBoxRepoFolderCountArchitecture.TabIndex = 5;
			this.textBoxRepoFolderCountArchitecture.Text = "64";
			// 
			// labelRepoFolderCountArchitecture
			// 
			this.labelRepoFolderCountArchitecture.AutoSize = true;
			this.labelRepoFolderCountArchitecture.Location = new System.Drawing.Point(8, 53);
			this.labelRepoFolderCountArchitecture.Name = "labelRepoFolderCountArchitecture";
			this.labelRepoFolderCountArchitecture.Size = new System.Drawing.Size(149, 13);
			this.labelRepoFolderCountArchitecture.TabIndex = 4;
			this.labelRepoFolderCountArchitecture.Text = "Repository Encryption Length:";
			// 
			// labelDocumentReipoPath
			// 
			this.labelDocumentReipoPath.AutoSize = true;
			this.labelDocumentReipoPath.Location = new System.Drawing.Point(8, 27);
			this.labelDocumentReipoPath.Name = "labelDocumentReipoPath";
			this.labelDocumentReipoPath.Size = new System.Drawing.Size(145, 13);
			this.labelDocumentReipoPath.TabIndex = 2;
			this.labelDocumentReipoPath.Text = "Documents Repository Path :";
			// 
			// textBoxDocumentRepoPath
			// 
			this.textBoxDocumentRepoPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxDocumentRepoPath.Location = new System.Drawing.Point(170, 26);
			this.textBoxDocumentRepoPath.Name = "textBoxDocumentRepoPath";
			this.textBoxDocumentRepoPath.Size = new System.Drawing.Size(339, 20);
			this.textBoxDocumentRepoPath.TabIndex = 1;
			// 
			// tabPage1
			// 
			this.tabPage1.Controls.Add(this.groupBox5);
			this.tabPage1.Location = new System.Drawing.Point(4, 22);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage1.Size = new System.Drawing.Size(519, 291);
			this.tabPage1.TabIndex = 6;
			this.tabPage1.Text = "Actions";
			this.tabPage1.UseVisualStyleBackColor = true;
			// 
			// groupBox5
			// 
			this.groupBox5.Controls.Add(this.label10);
			this.groupBox5.Controls.Add(this.label11);
			this.groupBox5.Controls.Add(this.ResumeTimePicker);
			this.groupBox5.Controls.Add(this.label12);
			this.groupBox5.Controls.Add(this.pauseTimePicker);
			this.groupBox5.Controls.Add(this.label13);
			this.groupBox5.Controls.Add(this.chkUseAutoPause);
			this.groupBox5.Location = new System.Drawing.Point(3, 1);
			this.groupBox5.Name = "groupBox5";
			this.groupBox5.Size = new System.Drawing.Size(473, 114);
			this.groupBox5.TabIndex = 10;
			this.groupBox5.TabStop = false;
			this.groupBox5.Text = "Auto Pause";
			// 
			// label10
			// 
			this.label10.AutoSize = true;
			this.label10.Location = new System.Drawing.Point(272, 63);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(112, 13);
			this.label10.TabIndex = 6;
			this.label10.Text = "(24 Hour Time Format)";
			// 
			// label11
			// 
			this.label11.AutoSize = true;
			this.label11.Location = new System.Drawing.Point(272, 37);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(112, 13);
			this.label11.TabIndex = 6;
			this.label11.Text = "(24 Hour Time Format)";
			// 
			// ResumeTimePicker
			// 
			this.ResumeTimePicker.CustomFormat = "HH:mm";
			this.ResumeTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.ResumeTimePicker.Location = new System.Drawing.Point(194, 59);
			this.ResumeTimePicker.Name = "ResumeTimePicker";
			this.ResumeTimePicker.ShowUpDown = true;
			this.ResumeTimePicker.Size = new System.Drawing.Size(69, 20);
			this.ResumeTimePicker.TabIndex = 5;
			this.ResumeTimePicker.Value = new System.DateTime(2023, 2, 21, 17, 0, 0, 0);
			// 
			// label12
			// 
			this.label12.AutoSize = true;
			this.label12.Location = new System.Drawing.Point(30, 63);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(142, 13);
			this.label12.TabIndex = 4;
			this.label12.Text = "Resume export everyday at :";
			// 
			// pauseTimePicker
			// 
			this.pauseTimePicker.CustomFormat = "HH:mm";
			this.pauseTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.pauseTimePicker.Location = new System.Drawing.Point(194, 34);
			this.pauseTimePicker.Name = "pauseTimePicker";
			this.pauseTimePicker.ShowUpDown = true;
			this.pauseTimePicker.Size = new System.Drawing.Size(69, 20);
			this.pauseTimePicker.TabIndex = 4;
			this.pauseTimePicker.Value = new System.DateTime(2022, 4, 12, 10, 0, 0, 0);
			// 
			// label13
			// 
			this.label13.AutoSize = true;
			this.label13.Location = new System.Drawing.Point(30, 39);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(133, 13);
			this.label13.TabIndex = 3;
			this.label13.Text = "Pause export everyday at :";
			// 
			// chkUseAutoPause
			// 
			this.chkUseAutoPause.AutoSize = true;
			this.chkUseAutoPause.Checked = true;
			this.chkUseAutoPause.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkUseAutoPause.Location = new System.Drawing.Point(8, 19);
			this.chkUseAutoPause.Name = "chkUseAutoPause";
			this.chkUseAutoPause.Size = new System.Drawing.Size(103, 17);
			this.chkUseAutoPause.TabIndex = 0;
			this.chkUseAutoPause.Text = "Use Auto Pause";
			this.chkUseAutoPause.UseVisualStyleBackColor = true;
			this.chkUseAutoPause.CheckedChanged += new System.EventHandler(this.chkUseAutoPause_CheckedChanged);
			// 
			// backgroundWorker
			// 
			this.backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
			// 
			// WizardPanelCustomOptions
			// 
			this.ClientSize = new System.Drawing.Size(527, 317);
			this.Controls.Add(this.tabCustomOptions);
			this.Name = "WizardPanelCustomOptions";
			this.tabCustomOptions.ResumeLayout(false);
			this.tabPageCOConnection.ResumeLayout(false);
			this.groupBoxConnection.ResumeLayout(false);
			this.groupBoxConnection.PerformLayout();
			this.groupBoxProxy.ResumeLayout(false);
			this.groupBoxProxy.PerformLayout();
			this.tabCOGeneral.ResumeLayout(false);
			this.gboxVersionChoice.ResumeLayout(false);
			this.gboxVersionChoice.PerformLayout();
			this.groupBoxDocumentName.ResumeLayout(false);
			this.groupBoxDocumentName.PerformLayout();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.gboxExportOnly.ResumeLayout(false);
			this.gboxExportOnly.PerformLayout();
			this.tabPageCOAdvanced.ResumeLayout(false);
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			this.groupBoxLinksFolders.ResumeLayout(false);
			this.groupBoxLinksFolders.PerformLayout();
			this.groupBoxLinksItems.ResumeLayout(false);
			this.groupBoxLinksItems.PerformLayout();
			this.tabPageDB.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.tabPageCustom.ResumeLayout(false);
			this.groupBoxProperties.ResumeLayout(false);
			this.groupBoxProperties.PerformLayout();
			this.groupBoxForRepoPath.ResumeLayout(false);
			this.groupBoxForRepoPath.PerformLayout();
			this.tabPage1.ResumeLayout(false);
			this.groupBox5.ResumeLayout(false);
			this.groupBox5.PerformLayout();
			this.ResumeLayout(false);

		}

		#endregion

		/// <summary>
		/// Enables the version count box, its labels and the document-name group only while
		/// versions are exported, marshalling to the UI thread when needed.
		/// </summary>
		private void chkExportVersions_CheckedChanged(object sender, EventArgs e)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new MethodInvoker(
								() => lblMaxNosOfVersions2.Enabled = groupBoxDocumentName.Enabled = lblMaxNosOfVersions.Enabled = txtMaxNosOfVersions.Enabled = chkExportVersions.Checked));
				return;
			}
			lblMaxNosOfVersions2.Enabled = groupBoxDocumentName.Enabled = lblMaxNosOfVersions.Enabled = txtMaxNosOfVersions.Enabled = chkExportVersions.Checked;
		}
		/// <summary>
		/// Hides some controls that does not apply for Wizard exporter (API based ) .
		/// </summary>
		public void HideControlsForAPI()
		{
			// Removes the database tab only if it is still present, so repeat calls do nothing
			// more, and hides the repository path group.
			if (tabCustomOptions.TabPages.Contains(tabPageDB))
			{
				tabCustomOptions.TabPages.Remove(tabPageDB);
			}
			groupBoxForRepoPath.Hide();
		}

		/// <summary>
		/// Refresh a list of domain names on servername provided.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnRefreshDomainName_Click(object sender, EventArgs e)
		{
			// The wait cursor is set before the in-progress check. The lookup runs on the worker,
			// while an empty address warns and restores the controls and cursor at once.
			Cursor = Cursors.WaitCursor;
			if (_domainBeingFetched)
			{
				return;
			}
			UpdateGUIControls(false);
			if (!string.IsNullOrEmpty(txtServerAddress.Text))
			{
				backgroundWorker.RunWorkerAsync(txtServerAddress.Text);
			}
			else
			{
				ShowWarning("Server address is not supplied. Please insert a Server Address.");
				UpdateGUIControls(true);
				Cursor = Cursors.Default;
			}
		}

		private void UpdateGUIControls(bool enabled)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new MethodInvoker(() => btnRefreshDomainName.Enabled = comboBoxDomains.Enabled = enabled));
				return;
			}
			btnRefreshDomainName.Enabled = comboBoxDomains.Enabled = enabled;
		}

		/// <summary>
		/// Does nothing for the non-API exporter. The lookup runs on the worker thread; the list
		/// update, warning, cursor and controls post themselves to the UI thread. The flag is set
		/// at the start and cleared at the end.
		/// </summary>
		private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
		{
			if (!IsApiBasedExporter)
			{
				return;
			}
			_domainBeingFetched = true;
			string message = null;
			// An empty result clears the list and shows the error text as a warning, rather than
			// logging it as ShowDomainNames does.
			e.Result = GetDomains(e.Argument.ToString(),ref message);
			if (e.Result is List<string>)
			{
				if ((e.Result as List<string>).Count > 0)
				{
					DisplayDomains(e.Result as List<string>);
				}
				else
				{
					ClearDomains();
					if (!string.IsNullOrEmpty(message))
					{
						ShowWarning(message);
					}
				}
			}
			if (InvokeRequired)
			{
				BeginInvoke(new MethodInvoker(() => Cursor = Cursors.Default));
			}
			else
			{
				Cursor = Cursors.Default;
			}
			_domainBeingFetched = false;
			UpdateGUIControls(true);
		}

		/// <summary>
		/// Compares against the text recorded on focus; any change clears the domain list and,
		/// unless a fetch is already running, starts a new lookup with the new address.
		/// </summary>
		private void txtServerAddress_Leave(object sender, EventArgs e)
		{
			//if server details has been changed since the last update
			if (string.Compare(_previousServerAddress, txtServerAddress.Text) != 0)
			{
				comboBoxDomains.Items.Clear();
				//if the domains are already being fetched, do not fetch again
				if (_domainBeingFetched)
				{
					return;
				}
				backgroundWorker.RunWorkerAsync(txtServerAddress.Text);
			}
		}
		/// <summary>
		/// Records the text on focus so the leave handler can detect edits.
		/// </summary>
		private void txtServerAddress_Enter(object sender, EventArgs e)
		{
			_previousServerAddress = txtServerAddress.Text;
		}

		/// <summary>
		/// Enables the library combo together with the box and shows a tooltip only while the box
		/// is unchecked, saying that wiki pages then go out as data items.
		/// </summary>
		private void chkExportWikiPageAsAspx_CheckStateChanged(object sender, EventArgs e)
		{
			cmbExportedLibraryList.Enabled = chkExportWikiPageAsAspx.Checked;
			if (!chkExportWikiPageAsAspx.Checked)
			{
				toolTip.SetToolTip(chkExportWikiPageAsAspx, "Unchecking this option will export wiki page as data item");
			}
			else
			{
				toolTip.SetToolTip(chkExportWikiPageAsAspx, null);
			}
		}

		private void radioButtonPreferredVersion_CheckedChanged(object sender, EventArgs e)
		{
		}
		#region Actions Tab

		private void chkUseAutoPause_CheckedChanged(object sender, EventArgs e)
		{
			CheckAndUnchecked();
		}

		/// <summary>
		/// Enables both time pickers, then disables them again when auto pause is off, so they are
		/// usable only while the box is checked.
		/// </summary>
		private void CheckAndUnchecked()
		{
			pauseTimePicker.Enabled = true;
			ResumeTimePicker.Enabled = true;

			if (!chkUseAutoPause.Checked)
			{
				pauseTimePicker.Enabled = false;
				ResumeTimePicker.Enabled = false;
			}
		}

		#endregion
		/// <summary>
		/// Hides the service name/SID row for the SQL Server provider text and shows it for any
		/// other provider.
		/// </summary>
		private void ShowHideServiceNameSID(string provider)
		{
			if (provider == "Microsoft SQL Server")
			{
				labelServiceNameOrSid.Visible = false;
				this.comboBoxServiceNameOrSIDType.Visible = false;
				this.textBoxServiceNameOrSIDValue.Visible = false;
			}
			else
			{
				labelServiceNameOrSid.Visible = true;
				this.comboBoxServiceNameOrSIDType.Visible = true;
				this.textBoxServiceNameOrSIDValue.Visible = true;
			}
		}
		/// <summary>
		/// Skips the event raised when the selection is cleared to -1.
		/// </summary>
		private void comboBoxDBProvider_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (this.comboBoxDBProvider.SelectedIndex != -1)
			{
				ShowHideServiceNameSID(this.comboBoxDBProvider.SelectedItem.ToString());
			}
		}
	}
}
