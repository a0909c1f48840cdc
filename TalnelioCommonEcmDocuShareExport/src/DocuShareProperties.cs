/*
 * Declares the item properties the exporter recognises as shared static Property objects, each
 * built from an id, a display title and a PropertyType. They cover titles, dates, owners, mail
 * headers, recurrence and type information. InitializeProperties creates all of them, and until it
 * runs every Property field is null. StoreHardcodedPropertiesIdTitle then reads every property of
 * every set in DocuSharePropertySets.AllPropertySets and keeps lowercased titles and ids in two
 * lookup lists. That dictionary has to be filled before the call: a null dictionary throws, and an
 * empty one leaves both lists empty.
 */
using System;
using System.Collections.Generic;
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmDocuShareExporter
{
	internal static class DocuShareProperties
	{
		/// <summary>
		/// Each field below stays null until InitializeProperties assigns it, and nothing stops
		/// other code in the assembly from replacing it later.
		/// </summary>
		internal static Property AbstractProperty;

		internal static Property AuthorProperty;

		internal static Property CommentsProperty;

		internal static Property PostTitle;

		internal static Property DescriptionProperty;

		internal static Property EndAtProperty;

		internal static Property ExpirationDateProperty;

		internal static Property MaximumVersionsProperty;

		internal static Property FileNameProperty;

		internal static Property HasTimeProperty;

		internal static Property ItemUrlProperty;

        /// <summary>
        /// Handle, HandleNum and VersionHandleNum are all typed as String, so handle numbers are
        /// carried as text rather than as Number.
        /// </summary>
        internal static Property HandleProperty;

        internal static Property HandleNum;

        internal static Property VersionHandleNum;

		internal static Property KeywordsProperty;

		internal static Property ContentTypeProperty;

		internal static Property ModifiedByProperty;

		internal static Property NumRepeatProperty;

		internal static Property OwnerProperty;

		/// <summary>
		/// Repeat, NumRepeat, IsReccuring, Recurrence, StartAt and EndAt together describe
		/// repeating events, and of these only Repeat has a fixed list of values.
		/// </summary>
		internal static Property RepeatProperty;

		internal static Property IsReccuringProperty;

		internal static Property RecurrenceProperty;

		internal static Property StartAtProperty;

		internal static Property SummaryProperty;

		internal static Property TimeCreatedProperty;

		internal static Property TimeModifiedProperty;

		internal static Property ValidateFileNameProperty;

		internal static Property IsPreferredProperty;

		internal static Property IsDeclareReadyProperty;

		internal static Property LockedByProperty;

		internal static Property IsRecordProperty;

		internal static Property TitleProperty;

		internal static Property AppearsInProperty;

		internal static Property AppearsOnHomePage;

		internal static Property IsPlaceHolder;

		internal static Property AddVersions;

		/// <summary>
		/// The three type pairs each hold a numeric code (TypeNum, BaseTypeNum, RootTypeNum) beside
		/// a value-list form (Type, BaseType, RootType).
		/// </summary>
		internal static Property TypeNumProperty;

		internal static Property TypeProperty;

		internal static Property BaseTypeNumProperty;

		internal static Property BaseTypeProperty;

		internal static Property RootTypeNumProperty;

		internal static Property RootTypeProperty;

		internal static Property UrlProperty;

		/// <summary>
		/// Body through AttachmentsProperty cover mail items: headers as strings, dates as
		/// DateTime, and signing, encryption and attachment flags as Boolean.
		/// </summary>
		internal static Property BodyProperty;

		internal static Property ReplyToProperty;

		internal static Property ReceivedProperty;

		internal static Property CCProperty;

		internal static Property PostedDateProperty;

		internal static Property FromProperty;

		internal static Property ToProperty;

		internal static Property OriginallyEncryptedProperty;

		internal static Property OriginallySignedProperty;

		internal static Property SignedByProperty;

		internal static Property AttachmentsProperty;

		internal static Property ExportAsMsg;

		internal static Property WikiField;

		internal static Property PageLayout;

		internal static Property PageContent;

		internal static Property RoutingInformation;

		internal static Property VersionUrlProperty;

		internal static Property FileSizeProperty;

		internal static Property ParentFolderNameProperty;

		internal static Property DisplayNameProperty;

        /// <summary>
        /// Lowercased titles of every property found in the property sets, each kept once, and null
        /// until StoreHardcodedPropertiesIdTitle runs.
        /// </summary>
        internal static List<string> PropertiesTitles;

        /// <summary>
        /// Lowercased ids are gathered the same way. Titles and ids are deduplicated separately, so
        /// position i here need not belong to the same property as position i in PropertiesTitles.
        /// </summary>
        internal static List<string> PropertiesIDs;

        /// <summary>
        /// GrandParent and GreatParent carry folder names as plain strings, like
        /// ParentFolderNameProperty.
        /// </summary>
        internal static Property GrandParent;

        internal static Property GreatParent;

        /// <summary>
        /// Unlike the other fields this is a public property with a private setter, so outside code
        /// can read it but only this class assigns it, once in InitializeProperties.
        /// </summary>
        public static Property TdxFolderPath { get; private set; }

		internal static void InitializeProperties()
		{
			// Every call builds fresh Property objects, so a second call replaces each field, and
			// anything that captured the earlier objects keeps the old instances.
			DocuShareProperties.AbstractProperty = new Property("abstract", "Abstract", PropertyType.XML);
			DocuShareProperties.AuthorProperty = new Property("author", "Author", PropertyType.String);
			DocuShareProperties.CommentsProperty = new Property("comments", "Comments", PropertyType.WebText);
			DocuShareProperties.PostTitle = new Property("PostTitle", "Post Title", PropertyType.String);
			DocuShareProperties.DescriptionProperty = new Property("description", "Description", PropertyType.WebText);
			DocuShareProperties.KeywordsProperty = new Property("keyWords", "Keywords", PropertyType.String);
			DocuShareProperties.ContentTypeProperty = new Property("contentType", "Content Type", PropertyType.String);
			DocuShareProperties.OwnerProperty = new Property("owner", "Owner", PropertyType.Owner);
			DocuShareProperties.SummaryProperty = new Property("summary", "Summary", PropertyType.String);
			// The titles Created and Modified are the keys of
			// DocushareColumnType.coulmnReplacement. That dictionary compares keys
			// case-sensitively, so only the title spelling matches, not these lowercase ids.
			DocuShareProperties.TimeCreatedProperty = new Property("created", "Created", PropertyType.DateTime);
			DocuShareProperties.TimeModifiedProperty = new Property("modified", "Modified", PropertyType.DateTime);
			DocuShareProperties.TitleProperty = new Property("title", "Title", PropertyType.String);
			DocuShareProperties.AppearsInProperty = new Property("appearsIn", "Appears In", PropertyType.String);
			DocuShareProperties.AppearsOnHomePage = new Property("appearsOnHomePage", "Appears on Home Page", PropertyType.Boolean);
			DocuShareProperties.IsPlaceHolder = new Property("isPlaceholder", "Is Placeholder", PropertyType.Boolean);
			DocuShareProperties.AddVersions = new Property("addVersions", "Add Versions", PropertyType.Boolean);
			DocuShareProperties.ItemUrlProperty = new Property("itemURL", "ItemURL", PropertyType.String);
			DocuShareProperties.HandleProperty = new Property("handle", "Handle", PropertyType.String);
            DocuShareProperties.HandleNum = new Property("handleNum", "Handle Number", PropertyType.String);
            DocuShareProperties.VersionHandleNum = new Property("versionHandleNum", "Version Handle Number", PropertyType.String);
            DocuShareProperties.TypeNumProperty = new Property("typeNum", "TypeNum", PropertyType.Number);
			DocuShareProperties.BaseTypeNumProperty = new Property("baseTypeNum", "BaseTypeNum", PropertyType.Number);
			DocuShareProperties.RootTypeNumProperty = new Property("rootTypeNum", "RootTypeNum", PropertyType.Number);
			// Type, BaseType and RootType start with an empty choice array and are then set
			// unrestricted, unlike Repeat below, which is restricted to its six listed entries.
			DocuShareProperties.TypeProperty = new Property("type", "Type", PropertyType.VList, new string[0]);
			DocuShareProperties.BaseTypeProperty = new Property("baseType", "BaseType", PropertyType.VList, new string[0]);
			DocuShareProperties.RootTypeProperty = new Property("rootType", "RootType", PropertyType.VList, new string[0]);
			DocuShareProperties.TypeProperty.Restricted = false;
			DocuShareProperties.BaseTypeProperty.Restricted = false;
			DocuShareProperties.RootTypeProperty.Restricted = false;
			DocuShareProperties.UrlProperty = new Property("url", "URL", PropertyType.Url);
			DocuShareProperties.ValidateFileNameProperty = new Property("validateFileName", "Validate File Name", PropertyType.String);
			DocuShareProperties.ModifiedByProperty = new Property("modifiedBy", "Modified By", PropertyType.Owner);
			DocuShareProperties.LockedByProperty = new Property("lockedBy", "Locked By", PropertyType.Owner);
			DocuShareProperties.FileNameProperty = new Property("fileName", "File Name", PropertyType.String);
			DocuShareProperties.IsPreferredProperty = new Property("isPreferred", "IsPreferred", PropertyType.Boolean);
			DocuShareProperties.ExpirationDateProperty = new Property("expirationDate", "Expiration Date", PropertyType.DateTime);
			// The id keeps the Property suffix, so any lookup by id must use
			// maximumVersionsProperty exactly as written.
			DocuShareProperties.MaximumVersionsProperty = new Property("maximumVersionsProperty", "Maximum Versions Property", PropertyType.Number);
			DocuShareProperties.IsDeclareReadyProperty = new Property("isDeclareReady", "Ready for Declare", PropertyType.Boolean);
			DocuShareProperties.IsRecordProperty = new Property("isRecord", "IsRecord", PropertyType.Boolean);
			DocuShareProperties.StartAtProperty = new Property("startAt", "StartAt", PropertyType.DateTime);
			DocuShareProperties.EndAtProperty = new Property("endAt", "EndAt", PropertyType.DateTime);
			DocuShareProperties.NumRepeatProperty = new Property("numRepeat", "NumRepeat", PropertyType.Number);
			// The object initializer sets Restricted after the constructor runs, with the same
			// result as the separate assignments used for the type lists.
			DocuShareProperties.RepeatProperty = new Property("repeat", "Repeat", PropertyType.VList, new string[] { "None", "Daily", "Weekly", "Every 2 Weeks", "Monthly By Date", "Yearly" })
			{
				Restricted = true
			};
			// The id isReccuring is spelled this way, and matching by id must use the same
			// spelling. Its type is WebApplication rather than Boolean.
			DocuShareProperties.IsReccuringProperty = new Property("isReccuring", "IsReccuring", PropertyType.WebApplication);
			DocuShareProperties.RecurrenceProperty = new Property("recurrencePattern", "Recurrence Pattern", PropertyType.Custom);
			DocuShareProperties.HasTimeProperty = new Property("hasTime", "HasTime", PropertyType.Boolean);
			DocuShareProperties.BodyProperty = new Property("body", "Body", PropertyType.WebText);
			DocuShareProperties.ReplyToProperty = new Property("replyTo", "Reply To", PropertyType.String);
			DocuShareProperties.ReceivedProperty = new Property("received", "Received", PropertyType.DateTime);
			DocuShareProperties.CCProperty = new Property("cc", "CC", PropertyType.String);
			DocuShareProperties.PostedDateProperty = new Property("postedDate", "Posted Date", PropertyType.DateTime);
			DocuShareProperties.FromProperty = new Property("from", "From", PropertyType.String);
			DocuShareProperties.ToProperty = new Property("to", "To", PropertyType.String);
			DocuShareProperties.OriginallyEncryptedProperty = new Property("originallyEncrypted", "Originally Encrypted", PropertyType.Boolean);
			DocuShareProperties.OriginallySignedProperty = new Property("originallySigned", "Originally Signed", PropertyType.Boolean);
			DocuShareProperties.SignedByProperty = new Property("signedBy", "SignedBy", PropertyType.String);
			DocuShareProperties.AttachmentsProperty = new Property("attachments", "Attachments", PropertyType.Boolean);
			DocuShareProperties.ExportAsMsg = new Property("exportAsMsg", "ExportAsMsg", PropertyType.Boolean);
			DocuShareProperties.WikiField = new Property("wikiField", "WikiField", PropertyType.WebText);
			// PageLayout uses the constructor without a choice array, unlike the other VList
			// properties.
			DocuShareProperties.PageLayout = new Property("pageLayout", "Page Layout", PropertyType.VList);
			DocuShareProperties.PageContent = new Property("pageContent", "Page Content", PropertyType.WebText);
			DocuShareProperties.RoutingInformation = new Property("routingInformation", "Routing Information", PropertyType.WebText);
			DocuShareProperties.VersionUrlProperty = new Property("versionUrl", "VersionUrl", PropertyType.Url);
			DocuShareProperties.FileSizeProperty = new Property("fileSize", "FileSize", PropertyType.Integer);
			DocuShareProperties.ParentFolderNameProperty = new Property("parentFolderName", "Parent Folder Name", PropertyType.String);
			// The id displayname is all lowercase, unlike the camelCase ids around it.
			DocuShareProperties.DisplayNameProperty = new Property("displayname", "Display Name", PropertyType.String);
			DocuShareProperties.GrandParent = new Property("grandParent", "Grand Parent", PropertyType.String);
			DocuShareProperties.GreatParent = new Property("greatParent", "Great Parent", PropertyType.String);
            TdxFolderPath = new Property("tztdxfolderpath", "TDX Folder Path", PropertyType.XML);
		}

        public static void StoreHardcodedPropertiesIdTitle()
        {
            // Fresh lists are created on every call, so running it again rebuilds both from the
            // current sets instead of adding to the old ones.
            PropertiesTitles = new List<string>();
            PropertiesIDs = new List<string>();
            foreach (PropertySet propertySet in DocuSharePropertySets.AllPropertySets.Values)
            {
                foreach (Property property in propertySet.Properties)
                {
                    // ToLowerInvariant folds case without regard to culture, so Title and title
                    // count as one entry. A property whose Title is null would throw here.
                    string title = property.Title.ToLowerInvariant();
                    // List.Contains scans the whole list, so the time to build grows with the
                    // square of the number of distinct names. For example, TitleProperty appearing
                    // in five sets is added once and skipped four times.
                    if (!PropertiesTitles.Contains(title))
                    {
                        PropertiesTitles.Add(title);
                    }
                    string id = property.Id.ToLowerInvariant();
                    if (!PropertiesIDs.Contains(id))
                    {
                        PropertiesIDs.Add(id);
                    }
                }
            }
        }
	}
}
