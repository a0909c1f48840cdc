/*
 * Builds fourteen named field lists for the exporter: one for each repository item kind, plus a
 * filter list. Each list is filled through AddProperty with shared entries from
 * DocuShareProperties. InitializePropertySets creates the sets in turn and gives twelve of them
 * Title as their display field. It registers thirteen of them in a case-insensitive dictionary
 * keyed by Id, then calls DocuShareProperties.StoreHardcodedPropertiesIdTitle, and only after that
 * builds the filter set, which stays out of the dictionary. The static fields are null until that
 * method runs, so it must be called before any of them, or the dictionary's contents, are read.
 */
namespace Talnelio.Common.EcmDocuShareExporter
{
    using System;
    using System.Collections.Generic;
    using EcmExporter;

    /// <summary>
    /// All state lives in static fields, so there is one shared copy of every set per application
    /// domain. Nothing here clears or rebuilds a set once it is built. Any later AddProperty call
    /// or DisplayNameProperty assignment made by a caller is therefore seen by every other reader
    /// of the same field.
    /// </summary>
    internal static class DocuSharePropertySets
    {
        /// <summary>
        /// Each of these fields stays null until InitializePropertySets assigns it, so reading one
        /// earlier yields null rather than an empty set. Six of them are constructed with true as
        /// the third argument: Calendar, Collection, Discussion, Weblog, Workspace and Wiki. Every
        /// other set, the filter set included, passes false.
        /// </summary>
        internal static PropertySet CalendarPropertySet;
        internal static PropertySet CollectionPropertySet;
        internal static PropertySet DiscussionPropertySet;
        internal static PropertySet DocumentPropertySet;
        internal static PropertySet EventPropertySet;
        internal static PropertySet TopicPropertySet;
        internal static PropertySet UrlPropertySet;
        internal static PropertySet MailMessagePropertySet;
        internal static PropertySet WeblogEntryPropertySet;
        internal static PropertySet WeblogPropertySet;
        internal static PropertySet WikiPropertySet;
        internal static PropertySet WikiPagePropertySet;
        internal static PropertySet WorkspacePropertySet;
        /// <summary>
        /// Assigned last, after StoreHardcodedPropertiesIdTitle has run, and never added to
        /// AllPropertySets. A dictionary lookup cannot reach it, so callers have to read this field
        /// directly.
        /// </summary>
        internal static PropertySet FilterPropertySet;
        /// <summary>
        /// Lookup table of the thirteen item-kind sets, keyed by each set's Id.
        /// InvariantCultureIgnoreCase makes keys match regardless of case and of the machine's
        /// culture: for a set whose Id is "Calendar", the keys "calendar" and "CALENDAR" both find
        /// it. Two sets whose Ids differ only in case cannot both be added. InitializePropertySets
        /// clears and refills it.
        /// </summary>
        internal static Dictionary<string, Talnelio.Common.EcmExporter.PropertySet> AllPropertySets =
            new Dictionary<string, Talnelio.Common.EcmExporter.PropertySet>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary> 
        /// Initializes our property sets before creating our dataset.
        /// </summary>
        internal static void InitializePropertySets()
        {
            /// CALENDAR
            CalendarPropertySet = new PropertySet("Calendar", "Properties of a Calendar", true);
            // Calendar takes the 21 fields that later sets are measured against, referred to below
            // as the base list. They are description, keywords, owner, summary, both timestamps,
            // title, item URL, handle, handle number, the three type/number pairs, modified-by,
            // declare-ready, locked-by, record flag and TdxFolderPath. Weblog, Workspace and Wiki
            // add exactly this list in this order.
            CalendarPropertySet.AddProperty(DocuShareProperties.DescriptionProperty);
            CalendarPropertySet.AddProperty(DocuShareProperties.KeywordsProperty);
            CalendarPropertySet.AddProperty(DocuShareProperties.OwnerProperty);
            CalendarPropertySet.AddProperty(DocuShareProperties.SummaryProperty);
            CalendarPropertySet.AddProperty(DocuShareProperties.TimeCreatedProperty);
            CalendarPropertySet.AddProperty(DocuShareProperties.TimeModifiedProperty);
            CalendarPropertySet.AddProperty(DocuShareProperties.TitleProperty);
            CalendarPropertySet.AddProperty(DocuShareProperties.ItemUrlProperty);
            CalendarPropertySet.AddProperty(DocuShareProperties.HandleProperty);
            // HandleNum is in this set and in Collection, Discussion, Weblog, Workspace, Wiki and
            // Document only. The other six item-kind sets, and the filter set, carry
            // HandleProperty without it.
            CalendarPropertySet.AddProperty(DocuShareProperties.HandleNum);
            // Type, TypeNum and the base-type and root-type pairs are added to all thirteen
            // item-kind sets. The filter set keeps only Type and TypeNum.
            CalendarPropertySet.AddProperty(DocuShareProperties.TypeProperty);
            CalendarPropertySet.AddProperty(DocuShareProperties.TypeNumProperty);
            CalendarPropertySet.AddProperty(DocuShareProperties.BaseTypeProperty);
            CalendarPropertySet.AddProperty(DocuShareProperties.BaseTypeNumProperty);
            CalendarPropertySet.AddProperty(DocuShareProperties.RootTypeProperty);
            CalendarPropertySet.AddProperty(DocuShareProperties.RootTypeNumProperty);
            CalendarPropertySet.AddProperty(DocuShareProperties.ModifiedByProperty);
            // Declare-ready, locked-by and record flag appear in every item-kind set, whatever
            // else that set adds or leaves out.
            CalendarPropertySet.AddProperty(DocuShareProperties.IsDeclareReadyProperty);
            CalendarPropertySet.AddProperty(DocuShareProperties.LockedByProperty);
            CalendarPropertySet.AddProperty(DocuShareProperties.IsRecordProperty);
            // TdxFolderPath is the one field that every item-kind set adds, including the sets
            // that drop Description, Keywords, Summary or HandleNum. The filter set does not
            // include it.
            CalendarPropertySet.AddProperty(DocuShareProperties.TdxFolderPath);
			// TitleProperty was already added above, so the display field is one of the set's own
			// members. The same assignment is made for every set except Document and the filter
			// set.
			CalendarPropertySet.DisplayNameProperty = DocuShareProperties.TitleProperty;

            /// COLLECTION
            CollectionPropertySet = new PropertySet("Collection", "Properties of a Collection", true);
            // Collection has the 21 base fields plus AppearsOnHomePage, ExpirationDateProperty and
            // AppearsInProperty, 24 in total.
            CollectionPropertySet.AddProperty(DocuShareProperties.DescriptionProperty);
            CollectionPropertySet.AddProperty(DocuShareProperties.KeywordsProperty);
            CollectionPropertySet.AddProperty(DocuShareProperties.OwnerProperty);
            CollectionPropertySet.AddProperty(DocuShareProperties.SummaryProperty);
            CollectionPropertySet.AddProperty(DocuShareProperties.TimeCreatedProperty);
            CollectionPropertySet.AddProperty(DocuShareProperties.TimeModifiedProperty);
            CollectionPropertySet.AddProperty(DocuShareProperties.TitleProperty);
            CollectionPropertySet.AddProperty(DocuShareProperties.ItemUrlProperty);
            CollectionPropertySet.AddProperty(DocuShareProperties.HandleProperty);
            CollectionPropertySet.AddProperty(DocuShareProperties.HandleNum);
            CollectionPropertySet.AddProperty(DocuShareProperties.TypeProperty);
            CollectionPropertySet.AddProperty(DocuShareProperties.TypeNumProperty);
            CollectionPropertySet.AddProperty(DocuShareProperties.BaseTypeProperty);
            CollectionPropertySet.AddProperty(DocuShareProperties.BaseTypeNumProperty);
            CollectionPropertySet.AddProperty(DocuShareProperties.RootTypeProperty);
            CollectionPropertySet.AddProperty(DocuShareProperties.RootTypeNumProperty);
            CollectionPropertySet.AddProperty(DocuShareProperties.ModifiedByProperty);
            CollectionPropertySet.AddProperty(DocuShareProperties.IsDeclareReadyProperty);
            CollectionPropertySet.AddProperty(DocuShareProperties.AppearsOnHomePage);
            CollectionPropertySet.AddProperty(DocuShareProperties.LockedByProperty);
            CollectionPropertySet.AddProperty(DocuShareProperties.IsRecordProperty);
            CollectionPropertySet.AddProperty(DocuShareProperties.ExpirationDateProperty);
            CollectionPropertySet.AddProperty(DocuShareProperties.TdxFolderPath);
			CollectionPropertySet.DisplayNameProperty = DocuShareProperties.TitleProperty;
            // AppearsInProperty is added after the display field is assigned, as in Discussion and
            // Event. Both steps are plain calls on the same object, and the display field stays
            // Title whatever is added afterwards.
            CollectionPropertySet.AddProperty(DocuShareProperties.AppearsInProperty);

            /// DISCUSSION
            DiscussionPropertySet = new PropertySet("Discussion", "Properties of a Discussion", true);
            // Discussion holds the same 24 fields as Collection, in a different add order. The 21
            // base fields come first, and AppearsOnHomePage, ExpirationDateProperty and
            // AppearsInProperty follow after the display field.
            DiscussionPropertySet.AddProperty(DocuShareProperties.DescriptionProperty);
            DiscussionPropertySet.AddProperty(DocuShareProperties.KeywordsProperty);
            DiscussionPropertySet.AddProperty(DocuShareProperties.OwnerProperty);
            DiscussionPropertySet.AddProperty(DocuShareProperties.SummaryProperty);
            DiscussionPropertySet.AddProperty(DocuShareProperties.TimeCreatedProperty);
            DiscussionPropertySet.AddProperty(DocuShareProperties.TimeModifiedProperty);
            DiscussionPropertySet.AddProperty(DocuShareProperties.TitleProperty);
            DiscussionPropertySet.AddProperty(DocuShareProperties.ItemUrlProperty);
            DiscussionPropertySet.AddProperty(DocuShareProperties.HandleProperty);
            DiscussionPropertySet.AddProperty(DocuShareProperties.HandleNum);
            DiscussionPropertySet.AddProperty(DocuShareProperties.TypeProperty);
            DiscussionPropertySet.AddProperty(DocuShareProperties.TypeNumProperty);
            DiscussionPropertySet.AddProperty(DocuShareProperties.BaseTypeProperty);
            DiscussionPropertySet.AddProperty(DocuShareProperties.BaseTypeNumProperty);
            DiscussionPropertySet.AddProperty(DocuShareProperties.RootTypeProperty);
            DiscussionPropertySet.AddProperty(DocuShareProperties.RootTypeNumProperty);
            DiscussionPropertySet.AddProperty(DocuShareProperties.ModifiedByProperty);
            DiscussionPropertySet.AddProperty(DocuShareProperties.IsDeclareReadyProperty);
            DiscussionPropertySet.AddProperty(DocuShareProperties.LockedByProperty);
            DiscussionPropertySet.AddProperty(DocuShareProperties.IsRecordProperty);
            DiscussionPropertySet.AddProperty(DocuShareProperties.TdxFolderPath);
			DiscussionPropertySet.DisplayNameProperty = DocuShareProperties.TitleProperty;
            DiscussionPropertySet.AddProperty(DocuShareProperties.AppearsOnHomePage);
            DiscussionPropertySet.AddProperty(DocuShareProperties.ExpirationDateProperty);
            DiscussionPropertySet.AddProperty(DocuShareProperties.AppearsInProperty);

            /// WEBLOG
            WeblogPropertySet = new PropertySet("Weblog", "Properties of a Weblog", true);
            // Weblog repeats the 21-field base list unchanged and in the same order, with nothing
            // added or left out.
            WeblogPropertySet.AddProperty(DocuShareProperties.DescriptionProperty);
            WeblogPropertySet.AddProperty(DocuShareProperties.KeywordsProperty);
            WeblogPropertySet.AddProperty(DocuShareProperties.OwnerProperty);
            WeblogPropertySet.AddProperty(DocuShareProperties.SummaryProperty);
            WeblogPropertySet.AddProperty(DocuShareProperties.TimeCreatedProperty);
            WeblogPropertySet.AddProperty(DocuShareProperties.TimeModifiedProperty);
            WeblogPropertySet.AddProperty(DocuShareProperties.TitleProperty);
            WeblogPropertySet.AddProperty(DocuShareProperties.ItemUrlProperty);
            WeblogPropertySet.AddProperty(DocuShareProperties.HandleProperty);
            WeblogPropertySet.AddProperty(DocuShareProperties.HandleNum);
            WeblogPropertySet.AddProperty(DocuShareProperties.TypeProperty);
            WeblogPropertySet.AddProperty(DocuShareProperties.TypeNumProperty);
            WeblogPropertySet.AddProperty(DocuShareProperties.BaseTypeProperty);
            WeblogPropertySet.AddProperty(DocuShareProperties.BaseTypeNumProperty);
            WeblogPropertySet.AddProperty(DocuShareProperties.RootTypeProperty);
            WeblogPropertySet.AddProperty(DocuShareProperties.RootTypeNumProperty);
            WeblogPropertySet.AddProperty(DocuShareProperties.ModifiedByProperty);
            WeblogPropertySet.AddProperty(DocuShareProperties.IsDeclareReadyProperty);
            WeblogPropertySet.AddProperty(DocuShareProperties.LockedByProperty);
            WeblogPropertySet.AddProperty(DocuShareProperties.IsRecordProperty);
            WeblogPropertySet.AddProperty(DocuShareProperties.TdxFolderPath);
			WeblogPropertySet.DisplayNameProperty = DocuShareProperties.TitleProperty;

            /// WORKSPACE
            WorkspacePropertySet = new PropertySet("Workspace", "Properties of a Workspace", true);
            // Workspace is again exactly the 21-field base list, so changing the base list here
            // without also changing Calendar, Weblog and Wiki would make these sets diverge.
            WorkspacePropertySet.AddProperty(DocuShareProperties.DescriptionProperty);
            WorkspacePropertySet.AddProperty(DocuShareProperties.KeywordsProperty);
            WorkspacePropertySet.AddProperty(DocuShareProperties.OwnerProperty);
            WorkspacePropertySet.AddProperty(DocuShareProperties.SummaryProperty);
            WorkspacePropertySet.AddProperty(DocuShareProperties.TimeCreatedProperty);
            WorkspacePropertySet.AddProperty(DocuShareProperties.TimeModifiedProperty);
            WorkspacePropertySet.AddProperty(DocuShareProperties.TitleProperty);
            WorkspacePropertySet.AddProperty(DocuShareProperties.ItemUrlProperty);
            WorkspacePropertySet.AddProperty(DocuShareProperties.HandleProperty);
            WorkspacePropertySet.AddProperty(DocuShareProperties.HandleNum);
            WorkspacePropertySet.AddProperty(DocuShareProperties.TypeProperty);
            WorkspacePropertySet.AddProperty(DocuShareProperties.TypeNumProperty);
            WorkspacePropertySet.AddProperty(DocuShareProperties.BaseTypeProperty);
            WorkspacePropertySet.AddProperty(DocuShareProperties.BaseTypeNumProperty);
            WorkspacePropertySet.AddProperty(DocuShareProperties.RootTypeProperty);
            WorkspacePropertySet.AddProperty(DocuShareProperties.RootTypeNumProperty);
            WorkspacePropertySet.AddProperty(DocuShareProperties.ModifiedByProperty);
            WorkspacePropertySet.AddProperty(DocuShareProperties.IsDeclareReadyProperty);
            WorkspacePropertySet.AddProperty(DocuShareProperties.LockedByProperty);
            WorkspacePropertySet.AddProperty(DocuShareProperties.IsRecordProperty);
            WorkspacePropertySet.AddProperty(DocuShareProperties.TdxFolderPath);
			WorkspacePropertySet.DisplayNameProperty = DocuShareProperties.TitleProperty;

            /// WIKI
            WikiPropertySet = new PropertySet("Wiki", "Properties of a Wiki", true);
            // Wiki is also the plain 21-field base list. WikiPagePropertySet, built later, is a
            // separate set that adds Author and FileSize and leaves out HandleNum.
            WikiPropertySet.AddProperty(DocuShareProperties.DescriptionProperty);
            WikiPropertySet.AddProperty(DocuShareProperties.KeywordsProperty);
            WikiPropertySet.AddProperty(DocuShareProperties.OwnerProperty);
            WikiPropertySet.AddProperty(DocuShareProperties.SummaryProperty);
            WikiPropertySet.AddProperty(DocuShareProperties.TimeCreatedProperty);
            WikiPropertySet.AddProperty(DocuShareProperties.TimeModifiedProperty);
            WikiPropertySet.AddProperty(DocuShareProperties.TitleProperty);
            WikiPropertySet.AddProperty(DocuShareProperties.ItemUrlProperty);
            WikiPropertySet.AddProperty(DocuShareProperties.HandleProperty);
            WikiPropertySet.AddProperty(DocuShareProperties.HandleNum);
            WikiPropertySet.AddProperty(DocuShareProperties.TypeProperty);
            WikiPropertySet.AddProperty(DocuShareProperties.TypeNumProperty);
            WikiPropertySet.AddProperty(DocuShareProperties.BaseTypeProperty);
            WikiPropertySet.AddProperty(DocuShareProperties.BaseTypeNumProperty);
            WikiPropertySet.AddProperty(DocuShareProperties.RootTypeProperty);
            WikiPropertySet.AddProperty(DocuShareProperties.RootTypeNumProperty);
            WikiPropertySet.AddProperty(DocuShareProperties.ModifiedByProperty);
            WikiPropertySet.AddProperty(DocuShareProperties.IsDeclareReadyProperty);
            WikiPropertySet.AddProperty(DocuShareProperties.LockedByProperty);
            WikiPropertySet.AddProperty(DocuShareProperties.IsRecordProperty);
            WikiPropertySet.AddProperty(DocuShareProperties.TdxFolderPath);
			WikiPropertySet.DisplayNameProperty = DocuShareProperties.TitleProperty;

            /// DOCUMENT
            DocumentPropertySet = new PropertySet("Document", "Properties of a File", false);
            // Document is the largest set, with 38 fields. It has the 21 base fields plus author,
            // comments, content type, appears-in, home-page flag, IsPlaceHolder, AddVersions,
            // VersionHandleNum, ValidateFileNameProperty, file name, IsPreferredProperty,
            // expiration date, MaximumVersionsProperty, abstract, version URL, file size and
            // DisplayNameProperty. VersionHandleNum and VersionUrlProperty appear in no other set.
            // It is the only set built with false as the third constructor argument that still
            // includes HandleNum.
            DocumentPropertySet.AddProperty(DocuShareProperties.AuthorProperty);
            DocumentPropertySet.AddProperty(DocuShareProperties.CommentsProperty);
            DocumentPropertySet.AddProperty(DocuShareProperties.DescriptionProperty);
            DocumentPropertySet.AddProperty(DocuShareProperties.KeywordsProperty);
            DocumentPropertySet.AddProperty(DocuShareProperties.ContentTypeProperty);
            DocumentPropertySet.AddProperty(DocuShareProperties.OwnerProperty);
            DocumentPropertySet.AddProperty(DocuShareProperties.SummaryProperty);
            DocumentPropertySet.AddProperty(DocuShareProperties.TimeCreatedProperty);
            DocumentPropertySet.AddProperty(DocuShareProperties.TimeModifiedProperty);
            DocumentPropertySet.AddProperty(DocuShareProperties.TitleProperty);
            DocumentPropertySet.AddProperty(DocuShareProperties.AppearsInProperty);
            DocumentPropertySet.AddProperty(DocuShareProperties.AppearsOnHomePage);
            DocumentPropertySet.AddProperty(DocuShareProperties.IsPlaceHolder);
            DocumentPropertySet.AddProperty(DocuShareProperties.AddVersions);
            DocumentPropertySet.AddProperty(DocuShareProperties.ItemUrlProperty);
            DocumentPropertySet.AddProperty(DocuShareProperties.HandleProperty);
            DocumentPropertySet.AddProperty(DocuShareProperties.HandleNum);
            DocumentPropertySet.AddProperty(DocuShareProperties.VersionHandleNum);
            DocumentPropertySet.AddProperty(DocuShareProperties.TypeProperty);
            DocumentPropertySet.AddProperty(DocuShareProperties.TypeNumProperty);
            DocumentPropertySet.AddProperty(DocuShareProperties.BaseTypeProperty);
            DocumentPropertySet.AddProperty(DocuShareProperties.BaseTypeNumProperty);
            DocumentPropertySet.AddProperty(DocuShareProperties.RootTypeProperty);
            DocumentPropertySet.AddProperty(DocuShareProperties.RootTypeNumProperty);
            DocumentPropertySet.AddProperty(DocuShareProperties.ValidateFileNameProperty);
            DocumentPropertySet.AddProperty(DocuShareProperties.ModifiedByProperty);
            DocumentPropertySet.AddProperty(DocuShareProperties.FileNameProperty);
            DocumentPropertySet.AddProperty(DocuShareProperties.IsPreferredProperty);
            DocumentPropertySet.AddProperty(DocuShareProperties.ExpirationDateProperty);
            DocumentPropertySet.AddProperty(DocuShareProperties.MaximumVersionsProperty);
            DocumentPropertySet.AddProperty(DocuShareProperties.AbstractProperty);
            DocumentPropertySet.AddProperty(DocuShareProperties.IsDeclareReadyProperty);
            DocumentPropertySet.AddProperty(DocuShareProperties.LockedByProperty);
            DocumentPropertySet.AddProperty(DocuShareProperties.IsRecordProperty);
            DocumentPropertySet.AddProperty(DocuShareProperties.VersionUrlProperty);
            DocumentPropertySet.AddProperty(DocuShareProperties.FileSizeProperty);
            // Here DisplayNameProperty is added as a member; the set's DisplayNameProperty is not
            // assigned. Document is the one item-kind set this method never assigns a display
            // field to, so that property keeps whatever default PropertySet gives it.
            DocumentPropertySet.AddProperty(DocuShareProperties.DisplayNameProperty);
            DocumentPropertySet.AddProperty(DocuShareProperties.TdxFolderPath);


            /// MAILMESSAGE
            MailMessagePropertySet = new PropertySet("MailMessage", "Properties of a MailMessage", false);
            // MailMessage has 34 fields: the base list without HandleNum, plus 14 mail fields.
            // These are author, content type, body, reply-to, received, CC, posted date, from, to,
            // the originally-encrypted and originally-signed flags, signed-by, attachments and
            // ExportAsMsg.
            MailMessagePropertySet.AddProperty(DocuShareProperties.AuthorProperty);
            MailMessagePropertySet.AddProperty(DocuShareProperties.DescriptionProperty);
            MailMessagePropertySet.AddProperty(DocuShareProperties.KeywordsProperty);
            MailMessagePropertySet.AddProperty(DocuShareProperties.ContentTypeProperty);
            MailMessagePropertySet.AddProperty(DocuShareProperties.OwnerProperty);
            MailMessagePropertySet.AddProperty(DocuShareProperties.SummaryProperty);
            MailMessagePropertySet.AddProperty(DocuShareProperties.TimeCreatedProperty);
            MailMessagePropertySet.AddProperty(DocuShareProperties.TimeModifiedProperty);
            MailMessagePropertySet.AddProperty(DocuShareProperties.TitleProperty);
            MailMessagePropertySet.AddProperty(DocuShareProperties.ItemUrlProperty);
            MailMessagePropertySet.AddProperty(DocuShareProperties.HandleProperty);
            MailMessagePropertySet.AddProperty(DocuShareProperties.TypeProperty);
            MailMessagePropertySet.AddProperty(DocuShareProperties.TypeNumProperty);
            MailMessagePropertySet.AddProperty(DocuShareProperties.BaseTypeProperty);
            MailMessagePropertySet.AddProperty(DocuShareProperties.BaseTypeNumProperty);
            MailMessagePropertySet.AddProperty(DocuShareProperties.RootTypeProperty);
            MailMessagePropertySet.AddProperty(DocuShareProperties.RootTypeNumProperty);
            MailMessagePropertySet.AddProperty(DocuShareProperties.ModifiedByProperty);
            MailMessagePropertySet.AddProperty(DocuShareProperties.BodyProperty);
            MailMessagePropertySet.AddProperty(DocuShareProperties.ReplyToProperty);
            MailMessagePropertySet.AddProperty(DocuShareProperties.ReceivedProperty);
            MailMessagePropertySet.AddProperty(DocuShareProperties.CCProperty);
            MailMessagePropertySet.AddProperty(DocuShareProperties.PostedDateProperty);
            MailMessagePropertySet.AddProperty(DocuShareProperties.FromProperty);
            MailMessagePropertySet.AddProperty(DocuShareProperties.ToProperty);
            MailMessagePropertySet.AddProperty(DocuShareProperties.OriginallyEncryptedProperty);
            MailMessagePropertySet.AddProperty(DocuShareProperties.OriginallySignedProperty);
            MailMessagePropertySet.AddProperty(DocuShareProperties.SignedByProperty);
            MailMessagePropertySet.AddProperty(DocuShareProperties.AttachmentsProperty);
            // ExportAsMsg is added to this set and no other in this method.
            MailMessagePropertySet.AddProperty(DocuShareProperties.ExportAsMsg);
            MailMessagePropertySet.AddProperty(DocuShareProperties.IsDeclareReadyProperty);
            MailMessagePropertySet.AddProperty(DocuShareProperties.LockedByProperty);
            MailMessagePropertySet.AddProperty(DocuShareProperties.IsRecordProperty);
            MailMessagePropertySet.AddProperty(DocuShareProperties.TdxFolderPath);
			MailMessagePropertySet.DisplayNameProperty = DocuShareProperties.TitleProperty;

            /// URL
            UrlPropertySet = new PropertySet("URL", "Properties of a URL", false);
            // URL has 22 fields: the base list without HandleNum, plus UrlProperty and
            // FileSizeProperty. Its first constructor argument is the upper-case "URL", and the
            // case-insensitive dictionary matches it whatever casing a caller uses.
            UrlPropertySet.AddProperty(DocuShareProperties.DescriptionProperty);
            UrlPropertySet.AddProperty(DocuShareProperties.KeywordsProperty);
            UrlPropertySet.AddProperty(DocuShareProperties.OwnerProperty);
            UrlPropertySet.AddProperty(DocuShareProperties.SummaryProperty);
            UrlPropertySet.AddProperty(DocuShareProperties.TimeCreatedProperty);
            UrlPropertySet.AddProperty(DocuShareProperties.TimeModifiedProperty);
            UrlPropertySet.AddProperty(DocuShareProperties.TitleProperty);
            UrlPropertySet.AddProperty(DocuShareProperties.ItemUrlProperty);
            UrlPropertySet.AddProperty(DocuShareProperties.HandleProperty);
            UrlPropertySet.AddProperty(DocuShareProperties.TypeProperty);
            UrlPropertySet.AddProperty(DocuShareProperties.TypeNumProperty);
            UrlPropertySet.AddProperty(DocuShareProperties.BaseTypeProperty);
            UrlPropertySet.AddProperty(DocuShareProperties.BaseTypeNumProperty);
            UrlPropertySet.AddProperty(DocuShareProperties.RootTypeProperty);
            UrlPropertySet.AddProperty(DocuShareProperties.RootTypeNumProperty);
            // UrlProperty sits alongside ItemUrlProperty, which was added above. The set carries
            // both, and only this set has UrlProperty.
            UrlPropertySet.AddProperty(DocuShareProperties.UrlProperty);
            UrlPropertySet.AddProperty(DocuShareProperties.ModifiedByProperty);
            UrlPropertySet.AddProperty(DocuShareProperties.IsDeclareReadyProperty);
            UrlPropertySet.AddProperty(DocuShareProperties.LockedByProperty);
            UrlPropertySet.AddProperty(DocuShareProperties.IsRecordProperty);
            UrlPropertySet.AddProperty(DocuShareProperties.FileSizeProperty);
            UrlPropertySet.AddProperty(DocuShareProperties.TdxFolderPath);
			UrlPropertySet.DisplayNameProperty = DocuShareProperties.TitleProperty;

            /// EVENT
            EventPropertySet = new PropertySet("Event", "Properties of a Calendar", false);
            // Event has 27 fields: the base list without KeywordsProperty and HandleNum, plus
            // StartAt, EndAt, NumRepeat, Repeat, Recurrence, IsReccuring, HasTime and
            // ExpirationDateProperty. Because Keywords is missing, the filter set's
            // KeywordsProperty has no counterpart in this set.
            EventPropertySet.AddProperty(DocuShareProperties.DescriptionProperty);
            EventPropertySet.AddProperty(DocuShareProperties.OwnerProperty);
            EventPropertySet.AddProperty(DocuShareProperties.TimeCreatedProperty);
            EventPropertySet.AddProperty(DocuShareProperties.TimeModifiedProperty);
            EventPropertySet.AddProperty(DocuShareProperties.TitleProperty);
            EventPropertySet.AddProperty(DocuShareProperties.ItemUrlProperty);
            EventPropertySet.AddProperty(DocuShareProperties.HandleProperty);
            EventPropertySet.AddProperty(DocuShareProperties.TypeProperty);
            EventPropertySet.AddProperty(DocuShareProperties.TypeNumProperty);
            EventPropertySet.AddProperty(DocuShareProperties.BaseTypeProperty);
            EventPropertySet.AddProperty(DocuShareProperties.BaseTypeNumProperty);
            EventPropertySet.AddProperty(DocuShareProperties.RootTypeProperty);
            EventPropertySet.AddProperty(DocuShareProperties.RootTypeNumProperty);
            EventPropertySet.AddProperty(DocuShareProperties.ModifiedByProperty);
            EventPropertySet.AddProperty(DocuShareProperties.StartAtProperty);
            EventPropertySet.AddProperty(DocuShareProperties.EndAtProperty);
            EventPropertySet.AddProperty(DocuShareProperties.NumRepeatProperty);
            EventPropertySet.AddProperty(DocuShareProperties.RepeatProperty);
            EventPropertySet.AddProperty(DocuShareProperties.RecurrenceProperty);
            EventPropertySet.AddProperty(DocuShareProperties.IsReccuringProperty);
            EventPropertySet.AddProperty(DocuShareProperties.HasTimeProperty);
            EventPropertySet.AddProperty(DocuShareProperties.IsDeclareReadyProperty);
            EventPropertySet.AddProperty(DocuShareProperties.LockedByProperty);
            EventPropertySet.AddProperty(DocuShareProperties.IsRecordProperty);
            EventPropertySet.AddProperty(DocuShareProperties.ExpirationDateProperty);
			EventPropertySet.DisplayNameProperty = DocuShareProperties.TitleProperty;
            // TdxFolderPath and SummaryProperty come after the display-field assignment but still
            // belong to the set. That gives the 27 members counted above, and Summary is still in
            // the base list for Event.
            EventPropertySet.AddProperty(DocuShareProperties.TdxFolderPath);
            EventPropertySet.AddProperty(DocuShareProperties.SummaryProperty);

            /// BulletinBoard(Topic)
            TopicPropertySet = new PropertySet("Topic", "Properties of a Bulletin Board", false);
            // Topic has 19 fields: the base list without SummaryProperty and HandleNum, with
            // nothing added. KeywordsProperty comes late in the order but is present, unlike in
            // Event.
            TopicPropertySet.AddProperty(DocuShareProperties.DescriptionProperty);
            TopicPropertySet.AddProperty(DocuShareProperties.OwnerProperty);
            TopicPropertySet.AddProperty(DocuShareProperties.TimeCreatedProperty);
            TopicPropertySet.AddProperty(DocuShareProperties.TimeModifiedProperty);
            TopicPropertySet.AddProperty(DocuShareProperties.TitleProperty);
            TopicPropertySet.AddProperty(DocuShareProperties.ItemUrlProperty);
            TopicPropertySet.AddProperty(DocuShareProperties.HandleProperty);
            TopicPropertySet.AddProperty(DocuShareProperties.TypeProperty);
            TopicPropertySet.AddProperty(DocuShareProperties.TypeNumProperty);
            TopicPropertySet.AddProperty(DocuShareProperties.BaseTypeProperty);
            TopicPropertySet.AddProperty(DocuShareProperties.BaseTypeNumProperty);
            TopicPropertySet.AddProperty(DocuShareProperties.RootTypeProperty);
            TopicPropertySet.AddProperty(DocuShareProperties.RootTypeNumProperty);
            TopicPropertySet.AddProperty(DocuShareProperties.ModifiedByProperty);
            TopicPropertySet.AddProperty(DocuShareProperties.IsDeclareReadyProperty);
            TopicPropertySet.AddProperty(DocuShareProperties.LockedByProperty);
            TopicPropertySet.AddProperty(DocuShareProperties.IsRecordProperty);
            TopicPropertySet.AddProperty(DocuShareProperties.KeywordsProperty);
            TopicPropertySet.AddProperty(DocuShareProperties.TdxFolderPath);
			TopicPropertySet.DisplayNameProperty = DocuShareProperties.TitleProperty;

            /// WeblogEntry
            WeblogEntryPropertySet = new PropertySet("Weblog Entry", "Properties of a Weblog", false);
            // Weblog Entry has 20 fields: PostTitle and BodyProperty first, then the base list
            // without DescriptionProperty, KeywordsProperty and HandleNum. Its first constructor
            // argument is the two words "Weblog Entry", with a space, unlike the single-word names
            // of the other sets.
            WeblogEntryPropertySet.AddProperty(DocuShareProperties.PostTitle);
            WeblogEntryPropertySet.AddProperty(DocuShareProperties.BodyProperty);
            WeblogEntryPropertySet.AddProperty(DocuShareProperties.OwnerProperty);
            WeblogEntryPropertySet.AddProperty(DocuShareProperties.SummaryProperty);
            WeblogEntryPropertySet.AddProperty(DocuShareProperties.TimeCreatedProperty);
            WeblogEntryPropertySet.AddProperty(DocuShareProperties.TimeModifiedProperty);
            WeblogEntryPropertySet.AddProperty(DocuShareProperties.TitleProperty);
            WeblogEntryPropertySet.AddProperty(DocuShareProperties.ItemUrlProperty);
            WeblogEntryPropertySet.AddProperty(DocuShareProperties.HandleProperty);
            WeblogEntryPropertySet.AddProperty(DocuShareProperties.TypeProperty);
            WeblogEntryPropertySet.AddProperty(DocuShareProperties.TypeNumProperty);
            WeblogEntryPropertySet.AddProperty(DocuShareProperties.BaseTypeProperty);
            WeblogEntryPropertySet.AddProperty(DocuShareProperties.BaseTypeNumProperty);
            WeblogEntryPropertySet.AddProperty(DocuShareProperties.RootTypeProperty);
            WeblogEntryPropertySet.AddProperty(DocuShareProperties.RootTypeNumProperty);
            WeblogEntryPropertySet.AddProperty(DocuShareProperties.ModifiedByProperty);
            WeblogEntryPropertySet.AddProperty(DocuShareProperties.IsDeclareReadyProperty);
            WeblogEntryPropertySet.AddProperty(DocuShareProperties.LockedByProperty);
            WeblogEntryPropertySet.AddProperty(DocuShareProperties.IsRecordProperty);
            WeblogEntryPropertySet.AddProperty(DocuShareProperties.TdxFolderPath);
			WeblogEntryPropertySet.DisplayNameProperty = DocuShareProperties.TitleProperty;

            /// WIKIPAGE 
            WikiPagePropertySet = new PropertySet("WikiPage", "Properties of a Wiki Page", false);
            // WikiPage has 22 fields: the base list without HandleNum, plus AuthorProperty and
            // FileSizeProperty.
            WikiPagePropertySet.AddProperty(DocuShareProperties.DescriptionProperty);
            WikiPagePropertySet.AddProperty(DocuShareProperties.KeywordsProperty);
            WikiPagePropertySet.AddProperty(DocuShareProperties.OwnerProperty);
            WikiPagePropertySet.AddProperty(DocuShareProperties.SummaryProperty);
            WikiPagePropertySet.AddProperty(DocuShareProperties.TimeCreatedProperty);
            WikiPagePropertySet.AddProperty(DocuShareProperties.TimeModifiedProperty);
            WikiPagePropertySet.AddProperty(DocuShareProperties.TitleProperty);
            WikiPagePropertySet.AddProperty(DocuShareProperties.ItemUrlProperty);
            WikiPagePropertySet.AddProperty(DocuShareProperties.HandleProperty);
            WikiPagePropertySet.AddProperty(DocuShareProperties.TypeProperty);
            WikiPagePropertySet.AddProperty(DocuShareProperties.TypeNumProperty);
            WikiPagePropertySet.AddProperty(DocuShareProperties.BaseTypeProperty);
            WikiPagePropertySet.AddProperty(DocuShareProperties.BaseTypeNumProperty);
            WikiPagePropertySet.AddProperty(DocuShareProperties.RootTypeProperty);
            WikiPagePropertySet.AddProperty(DocuShareProperties.RootTypeNumProperty);
            WikiPagePropertySet.AddProperty(DocuShareProperties.ModifiedByProperty);
            WikiPagePropertySet.AddProperty(DocuShareProperties.IsDeclareReadyProperty);
            WikiPagePropertySet.AddProperty(DocuShareProperties.LockedByProperty);
            WikiPagePropertySet.AddProperty(DocuShareProperties.IsRecordProperty);
            WikiPagePropertySet.AddProperty(DocuShareProperties.AuthorProperty);
            WikiPagePropertySet.AddProperty(DocuShareProperties.FileSizeProperty);
            WikiPagePropertySet.AddProperty(DocuShareProperties.TdxFolderPath);
			WikiPagePropertySet.DisplayNameProperty = DocuShareProperties.TitleProperty;

            /// Adding our sets to the dictionary; both exporters initialize it, so a second call starts it anew
            AllPropertySets.Clear();
            AllPropertySets.Add(CalendarPropertySet.Id, CalendarPropertySet);
            AllPropertySets.Add(CollectionPropertySet.Id, CollectionPropertySet);
            AllPropertySets.Add(DiscussionPropertySet.Id, DiscussionPropertySet);
            AllPropertySets.Add(DocumentPropertySet.Id, DocumentPropertySet);
            AllPropertySets.Add(MailMessagePropertySet.Id, MailMessagePropertySet);
            AllPropertySets.Add(EventPropertySet.Id, EventPropertySet);
            AllPropertySets.Add(TopicPropertySet.Id, TopicPropertySet);
            AllPropertySets.Add(UrlPropertySet.Id, UrlPropertySet);
            AllPropertySets.Add(WeblogPropertySet.Id, WeblogPropertySet);
            AllPropertySets.Add(WeblogEntryPropertySet.Id, WeblogEntryPropertySet);
            AllPropertySets.Add(WorkspacePropertySet.Id, WorkspacePropertySet);
            AllPropertySets.Add(WikiPropertySet.Id, WikiPropertySet);
            AllPropertySets.Add(WikiPagePropertySet.Id, WikiPagePropertySet);

            /// Store mapping between ID number and title
            DocuShareProperties.StoreHardcodedPropertiesIdTitle();

            // The filter set is built after the dictionary is filled and after
            // StoreHardcodedPropertiesIdTitle has run, so during that call FilterPropertySet still
            // holds its earlier value, null on a first run. It has nine fields and no display
            // field. Handle, modified-by, owner, both timestamps, title, type and type number
            // belong to all thirteen item-kind sets. KeywordsProperty is absent from Event and
            // Weblog Entry.
            FilterPropertySet = new PropertySet("filter", "Filter", false);
            FilterPropertySet.AddProperty(DocuShareProperties.HandleProperty);
            FilterPropertySet.AddProperty(DocuShareProperties.KeywordsProperty);
            FilterPropertySet.AddProperty(DocuShareProperties.ModifiedByProperty);
            FilterPropertySet.AddProperty(DocuShareProperties.OwnerProperty);
            FilterPropertySet.AddProperty(DocuShareProperties.TimeCreatedProperty);
            FilterPropertySet.AddProperty(DocuShareProperties.TimeModifiedProperty);
            FilterPropertySet.AddProperty(DocuShareProperties.TitleProperty);
            FilterPropertySet.AddProperty(DocuShareProperties.TypeNumProperty);
            FilterPropertySet.AddProperty(DocuShareProperties.TypeProperty);


        }
    }
}
