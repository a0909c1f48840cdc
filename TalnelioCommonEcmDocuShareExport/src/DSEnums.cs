namespace Talnelio.Common.EcmDocuShareExporter
{
    using System;

    /// <summary>
    /// The docushare permission.
    /// </summary>
	public enum DocuSharePermission
	{ 
        /// <summary>
        /// No rights.
        /// </summary>
		DF_PERMIT_NONE = 0,

        /// <summary>
        /// Reader rights.
        /// </summary>
		DF_PERMIT_READER =1,

        /// <summary>
        /// Author rights.
        /// </summary>
		DF_PERMIT_WRITER = 2,

        /// <summary>
        /// Editor rights.
        /// </summary>
		DF_PERMIT_MANAGER = 4 

	}

    /// <summary>
    /// Handle classes in DocuShare.
    /// </summary>
	public enum DocushareDefaultClasses
	{
        // available classes from the dsitemenum.h file
        /// <summary>
        /// The server.
        /// </summary>
		Server=-1,

        /// <summary>
        /// The object.
        /// </summary>
		Object = 0,

        /// <summary>
        /// The collection.
        /// </summary>
		Collection = 1,

        /// <summary>
        /// The document.
        /// </summary>
		Document = 2,

        /// <summary>
        /// The user.
        /// </summary>
		User = 3,

        /// <summary>
        /// The group.
        /// </summary>
		Group = 4,

        /// <summary>
        /// The version.
        /// </summary>
		Version = 5,

        /// <summary>
        /// The rendition.
        /// </summary>
		Rendition = 6,

        /// <summary>
        /// The subscription.
        /// </summary>
		Subscription = 7,

        /// <summary>
        /// The calendar.
        /// </summary>
		Calendar = 8,

        /// <summary>
        /// The event.
        /// </summary>
		Event = 9,

        /// <summary>
        /// The saved query.
        /// </summary>
		SavedQuery = 10,

        /// <summary>
        /// The bulletin board.
        /// </summary>
		BulletinBoard = 11,

        /// <summary>
        /// The bulletin.
        /// </summary>
		Bulletin = 12,

        /// <summary>
        /// The url.
        /// </summary>
		URL = 13,

        /// <summary>
        /// The mail message.
        /// </summary>
		MailMessage = 14,

        /// <summary>
        /// The workspace.
        /// </summary>
		Workspace = 15,

        /// <summary>
        /// The weblog.
        /// </summary>
        Weblog = 16,

        /// <summary>
        /// The weblog entry.
        /// </summary>
        WeblogEntry = 17,

        /// <summary>
        /// The wiki.
        /// </summary>
		Wiki = 18,

        /// <summary>
        /// The wiki page.
        /// </summary>
		WikiPage = 19,

        /// <summary>
        /// The access (subscribers) collection.
        /// </summary>
		Access = 20
	}

    /// <summary>
    /// Type numbers the repository's API reports as TypeNum and BaseTypeNum; the DB handler maps
    /// its class ids onto them so both exporters describe items alike.
    /// </summary>
    public enum DocushareApiTypes
    {
        User = 11,
        Folder = 2,
        File = 3,
        FileVersion = 4,
        Calendar = 5,
        BulletinBoard = 6,
        URL = 7,
        Bulletin = 8,
        Event = 10,
        CollectionOfSubscribers = 9,
        WeblogEntry = 14,
        Mail = 19,
        Workspace = 20,
        WikiLanding = 21,
        Weblog = 22,
        WikiPage = 34
    }

    /// <summary>
    /// Repeat intervals of calendar events, as GetRepeatType reads them from their stored text.
    /// </summary>
    public static class DocushareRepeatInterval
    {
        public const int None = 0;
        public const int Daily = 1;
        public const int Weekly = 2;
        public const int BiWeekly = 3;
        public const int Monthly = 4;
        public const int Yearly = 5;
    }

    /// <summary>
    /// DocuShare predefined global properties.
    /// </summary>
	public	enum DocushareGlobalPropeties
	{
        /// <summary>
        /// The handle.
        /// </summary>
        handle = 0, 
        
        /// <summary>
        /// The handle class name.
        /// </summary>
		handle_class_name, 

        /// <summary>
        /// The base class id.
        /// </summary>
		base_class_id, 

        /// <summary>
        /// The base class name.
        /// </summary>
		base_class_name, 

        /// <summary>
        /// The root class id.
        /// </summary>
		root_class_id, 

        /// <summary>
        /// The root class name.
        /// </summary>
		root_class_name, 

        /// <summary>
        /// The item url.
        /// </summary>
		item_url, 

        /// <summary>
        /// The version url.
        /// </summary>
		version_url, 

        /// <summary>
        /// The version handle.
        /// </summary>
		version_handle, 

        /// <summary>
        /// The version handle num.
        /// </summary>
		version_handle_num, 

        /// <summary>
        /// The is preferred.
        /// </summary>
		isPreferred, 

        /// <summary>
        /// The appears in.
        /// </summary>
		appears_in, 

        /// <summary>
        /// The parent.
        /// </summary>
		parent, 

        /// <summary>
        /// The grand parent.
        /// </summary>
		grand_parent, 

        /// <summary>
        /// The great parent.
        /// </summary>
		great_parent, 

        /// <summary>
        /// The comments.
        /// </summary>
		comments, 

        /// <summary>
        /// The isrecurring.
        /// </summary>
		isrecurring, 

        /// <summary>
        /// The recurrence pattern.
        /// </summary>
		recurrencePattern, 

        /// <summary>
        /// The routinginformation.
        /// </summary>
		routinginformation, 

        /// <summary>
        /// The wiki field.
        /// </summary>
		wikiField, 

        /// <summary>
        /// The page layout.
        /// </summary>
		pageLayout, 

        /// <summary>
        /// The handle id.
        /// </summary>
		handle_id, 

        /// <summary>
        /// The handle index.
        /// </summary>
		handle_index, 

        /// <summary>
        /// The handle class.
        /// </summary>
		handle_class, 

        /// <summary>
        /// The title.
        /// </summary>
		title, 

        /// <summary>
        /// The webdav title.
        /// </summary>
		webdav_title, 

        /// <summary>
        /// The description.
        /// </summary>
		description, 

        /// <summary>
        /// The summary.
        /// </summary>
		summary, 

        /// <summary>
        /// The is root.
        /// </summary>
		isRoot, 

        /// <summary>
        /// The is record.
        /// </summary>
		isRecord, 

        /// <summary>
        /// The ready for declare.
        /// </summary>
		readyForDeclare, 

        /// <summary>
        /// The rm instance handle.
        /// </summary>
		rm_instance_handle, 

        /// <summary>
        /// The keywords.
        /// </summary>
		keywords, 

        /// <summary>
        /// The create date.
        /// </summary>
		create_date, 

        /// <summary>
        /// The modified date.
        /// </summary>
		modified_date, 

        /// <summary>
        /// The expiration date.
        /// </summary>
		expiration_date, 

        /// <summary>
        /// The locale.
        /// </summary>
		locale, 

        /// <summary>
        /// The client data.
        /// </summary>
		client_data, 

        /// <summary>
        /// The routing template id.
        /// </summary>
		routing_template_id, 

        /// <summary>
        /// The copied from.
        /// </summary>
		copiedFrom, 

        /// <summary>
        /// The last synchronized.
        /// </summary>
		lastSynchronized, 

        /// <summary>
        /// The space.
        /// </summary>
		space, 

        /// <summary>
        /// The logo.
        /// </summary>
		logo, 

        /// <summary>
        /// The bg_image.
        /// </summary>
		bg_image, 

        /// <summary>
        /// The sort_order.
        /// </summary>
		sort_order, 

        /// <summary>
        /// The view_format.
        /// </summary>
		view_format, 

        /// <summary>
        /// The add_as_draft.
        /// </summary>
		add_as_draft, 

        /// <summary>
        /// The email alias.
        /// </summary>
		emailAlias, 

        /// <summary>
        /// The spam control.
        /// </summary>
		spamControl, 

        /// <summary>
        /// The content type.
        /// </summary>
		content_type, 

        /// <summary>
        /// The size.
        /// </summary>
		size, 

        /// <summary>
        /// The max versions.
        /// </summary>
		max_versions, 

        /// <summary>
        /// The highest version used.
        /// </summary>
		highest_version_used, 

        /// <summary>
        /// The original file name.
        /// </summary>
		original_file_name, 

        /// <summary>
        /// The can add versions.
        /// </summary>
		canAddVersions, 

        /// <summary>
        /// The is interact.
        /// </summary>
		isInteract, 

        /// <summary>
        /// The auto move preferred version.
        /// </summary>
		autoMovePreferredVersion, 

        /// <summary>
        /// The is placeholder.
        /// </summary>
		isPlaceholder, 

        /// <summary>
        /// The cf special words.
        /// </summary>
		cfSpecialWords, 

        /// <summary>
        /// The cf copy id.
        /// </summary>
		cfCopyID, 

        /// <summary>
        /// The version number.
        /// </summary>
		version_number, 

        /// <summary>
        /// The revision comments.
        /// </summary>
		revision_comments, 

        /// <summary>
        /// The url.
        /// </summary>
		url, 

        /// <summary>
        /// The display in new window.
        /// </summary>
		displayInNewWindow, 

        /// <summary>
        /// The year.
        /// </summary>
		year, 

        /// <summary>
        /// The month.
        /// </summary>
		month, 

        /// <summary>
        /// The day.
        /// </summary>
		day, 

        /// <summary>
        /// The has time.
        /// </summary>
		has_time, 

        /// <summary>
        /// The start time.
        /// </summary>
		start_time, 

        /// <summary>
        /// The end time.
        /// </summary>
		end_time, 

        /// <summary>
        /// The num repeat.
        /// </summary>
		num_repeat, 

        /// <summary>
        /// The repeat.
        /// </summary>
		repeat, 

        /// <summary>
        /// The exclusions.
        /// </summary>
		exclusions, 

        /// <summary>
        /// The export as msg.
        /// </summary>
		ExportAsMsg, 

        /// <summary>
        /// The from.
        /// </summary>
		from, 

        /// <summary>
        /// The subject.
        /// </summary>
		subject, 

        /// <summary>
        /// The body.
        /// </summary>
		body, 

        /// <summary>
        /// The posted date.
        /// </summary>
		postedDate, 

        /// <summary>
        /// The received.
        /// </summary>
		received, 

        /// <summary>
        /// The message id.
        /// </summary>
		messageID, 

        /// <summary>
        /// The content type.
        /// </summary>
		contentType, 

        /// <summary>
        /// The to.
        /// </summary>
		to, 

        /// <summary>
        /// The cc.
        /// </summary>
		cc, 

        /// <summary>
        /// The references.
        /// </summary>
		references, 

        /// <summary>
        /// The headers.
        /// </summary>
		headers, 

        /// <summary>
        /// The in reply to.
        /// </summary>
		inReplyTo, 

        /// <summary>
        /// The reply to.
        /// </summary>
		replyTo, 

        /// <summary>
        /// The originally signed.
        /// </summary>
		originally_signed, 

        /// <summary>
        /// The originally encrypted.
        /// </summary>
		originally_encrypted, 

        /// <summary>
        /// The abstract.
        /// </summary>
		@abstract, 

        /// <summary>
        /// The content size.
        /// </summary>		
		content_size, 

        /// <summary>
        /// The original name.
        /// </summary>
		originalName, 

        /// <summary>
        /// The content repo handle.
        /// </summary>
		contentRepoHandle,

        /// <summary>
        /// The author.
        /// </summary>
		author,

        /// <summary>
        /// The owner.
        /// </summary>
		owner,

        /// <summary>
        /// The modified by.
        /// </summary>
		modifiedBy,

        /// <summary>
        /// The locked by.
        /// </summary>
		lockedBy
	}

    /// <summary>
    /// Duplicate handling options.
    /// </summary>
	public enum DuplicateOption
	{
        /// <summary>
        /// Only link original collection.
        /// </summary>
		OnlyOriginal = 0,

        /// <summary>
        /// Duplicate the whole collection.
        /// </summary>
		Duplicate,

        /// <summary>
        /// Copy of the collection as link.
        /// </summary>
		DuplicateAsLink
	}

    /// <summary>
    /// DocuShare library types.
    /// </summary>
    public enum LibraryType
    {
        /// <summary>
        /// Wiki page library.
        /// </summary>
        WikiPageLibrary,

        /// <summary>
        /// Page library.
        /// </summary>
        PageLibrary
    }

    /// <summary>
    /// DocuShare link types.
    /// </summary>
	public enum LinkType
	{
        /// <summary>
        /// Links to all contained items.
        /// </summary>
		Containment = 1,

        /// <summary>
        /// Links to all bulletins of a board.
        /// </summary>
		Bulletin = 3,

        /// <summary>
        /// The membership.
        /// </summary>
		membership = 5,

        /// <summary>
        /// The version.
        /// </summary>
		Version = 8,

        /// <summary>
        /// The owner.
        /// </summary>
		owner = 11,

        /// <summary>
        /// The modified by.
        /// </summary>
		modifiedBy = 12,

        /// <summary>
        /// The locked by.
        /// </summary>
		lockedBy = 13,
        
        /// <summary>
        /// The preferred version.
        /// </summary>
		PreferredVersion = 14,

        /// <summary>
        /// The preferred rendition.
        /// </summary>
		PreferredRendition = 16,

        /// <summary>
        /// The associated collection.
        /// </summary>
		AssociatedCollection = 21,

        /// <summary>
        /// The weblog.
        /// </summary>
		weblog = 26,

        /// <summary>
        /// The annotation.
        /// </summary>
		annotation = 27,

        /// <summary>
        /// The wiki page.
        /// </summary>
		wikiPage = 28,

        /// <summary>
        /// The attach.
        /// </summary>
		attach = 30
	}
}
