/*
 * Reads the repository's relational tables through ADO.NET to feed a migration export and size
 * analysis. ValidateDBConnection with updateCache must run first: it loads class ids, base class
 * names, property definitions and API type maps that most later methods read. Listing methods
 * return numeric handle ids, which end in a padded class code and convert to and from Class-index
 * handles through DocushareClassZeroCombinationIds. ExtractAndComputeObjectProperties turns object
 * rows into property dictionaries with content details from the RepoDetail cache, comments and
 * user links; users and groups are cached and their memberships expanded recursively. Each method
 * opens and disposes its own connections.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Talnelio.Common.DbHandler;
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmDocuShareExporter
{
    /// <summary>
    /// Apart from the class maps that SetDocuShareClassDefination clears and refills, the caches
    /// held in fields here (RepoDetail, _usersGroups, _usedGroupTitles, CacheAllColumnForClass,
    /// CacheNonColumnForClass, FolderHandleIsCoumputedForAnalyze) only grow for the lifetime of an
    /// instance, so a new instance is needed to start from empty state.
    /// </summary>
    public class DocushareDBhandler
    {
        /// <summary>
        /// Holds the connection settings, the provider choice and the export switches read
        /// throughout; the constructor stores it and nothing here replaces it afterwards.
        /// </summary>
        protected CustomOptions _customOptions;
        /// <summary>
        /// Base class names compared with Class_Def_Table.originalName: ChildrenItemsHandleIdsQuery
        /// excludes these containers when listing items, and SubFolderCountQuery uses them to pick
        /// the subfolders the analyzer descends into.
        /// </summary>
        static public List<String> DocushareDefaultFolderClasses = new List<String>() { DocushareDefaultClasses.Collection.ToString(), DocushareDefaultClasses.BulletinBoard.ToString(),
                                                                                        DocushareDefaultClasses.Weblog.ToString(), DocushareDefaultClasses.Wiki.ToString(),
                                                                                        DocushareDefaultClasses.Calendar.ToString(), DocushareDefaultClasses.Workspace.ToString()};
        /// <summary>
        /// Base class names treated as documents by FolderWithOutVersionQuery when the analyzer
        /// totals content sizes.
        /// </summary>
        static List<String> DocushareDefaultDocumentClasses = new List<String>() { DocushareDefaultClasses.Document.ToString() };
        /// <summary>
        /// Base class names counted by DataItemCountQuery; each matching non-deleted child adds one
        /// to AnalysisReport.DataItemCount.
        /// </summary>
        static List<String> DocushareDefaultDataItemClasses = new List<String>() { DocushareDefaultClasses.Rendition.ToString(), DocushareDefaultClasses.Subscription.ToString(),
                                                                                   DocushareDefaultClasses.Event.ToString(), DocushareDefaultClasses.SavedQuery.ToString(),
                                                                                   DocushareDefaultClasses.Bulletin.ToString(), DocushareDefaultClasses.URL.ToString(),
                                                                                   DocushareDefaultClasses.MailMessage.ToString(), DocushareDefaultClasses.WeblogEntry.ToString(),
                                                                                   DocushareDefaultClasses.WikiPage.ToString(), DocushareDefaultClasses.Wiki.ToString() };
        /// <summary>
        /// Takes {0} as the schema prefix and yields the same handle_id and title pair as
        /// RootCollectionQuery, so GetRootFolderIds can join the two with Union when personal
        /// collections are exported.
        /// </summary>
        static string PersonalCollectionQuery = "select handle_id, Object_Title from {0}DSObject_table  left join {0}link_table  on handle_id = destination_id where Object_isDeleted = 0  and linktype = 21 and destination_isdeleted = 0";
        /// <summary>
        /// Built once in the constructor from the custom options and passed to every
        /// ConnectionUtils.GetDbConnection call.
        /// </summary>
        public string ConnectionString { get; set; }
        public string LogName;
        /// <summary>
        /// Created on first use in ValidateDBConnection when Windows authentication is chosen; the
        /// same instance is reused on later validations.
        /// </summary>
        public UserImpersonation _impersonator;
        /// <summary>
        /// Set true when the last ValidateDBConnection succeeded and false when it failed.
        /// </summary>
        public bool _analyzerShowHideStatus;
        /// <summary>
        /// Class name to its class id padded with zeros, e.g. class id 7 becomes 0007 and 12
        /// becomes 0012; GetHandleFromHandleId matches the last four characters of a numeric handle
        /// id against these values, and a File entry is added after loading so rewritten File-
        /// handles still convert.
        /// </summary>
        public Dictionary<string, string> DocushareClassZeroCombinationIds = new Dictionary<string, string>();
        /// <summary>
        /// Unpadded class id, as read from the database, to class name;
        /// ExtractAndComputeObjectProperties uses it to name the class of a row from its
        /// handle_class column.
        /// </summary>
        public Dictionary<string, string> DocushareClassIds = new Dictionary<string, string>();
        /// <summary>
        /// Class name to base class name from originalName; the base name must parse as a
        /// DocushareDefaultClasses member wherever Enum.Parse is applied to it, and three display
        /// names are seeded before loading.
        /// </summary>
        public Dictionary<string, string> DocushareClassOriginalName = new Dictionary<string, string>();
        /// <summary>
        /// Class ids of the container classes whose export switch is on, joined into the IN lists
        /// of RootCollectionQuery and ChildrenFoldersHandleIdsQuery.
        /// </summary>
        public List<string> DocushareContainerClassToExport = new List<string>(0);
        /// <summary>
        /// Class name to its property definitions, each list extended with handle_id, handle_index
        /// and handle_class; a definition with no DbColumnName is read from DSProp_table rather
        /// than from a column of DSObject_table.
        /// </summary>
        public Dictionary<string, List<DocusharePropertyDefinition>> DocushareClassProperties = new Dictionary<string, List<DocusharePropertyDefinition>>();
        /// <summary>
        /// Column names holding the size property across all classes, selected together by
        /// FolderWithOutVersionQuery so each row can read the column of its own class.
        /// </summary>
        private List<String> DocushareContentSizeColumns = new List<string>();
        /// <summary>
        /// Column names of the highest_version_used property across all classes; the analyzer
        /// compares the value with 1 to decide whether a document's versions are counted
        /// separately.
        /// </summary>
        private List<String> DocushareHighestVersionUsedColumns = new List<string>();
        /// <summary>
        /// Content details keyed by handle, or by handle/version for versioned rows, e.g.
        /// Document-45/3; filled by SetDocRepoBasedOnQuery and checked first by GetDocRepo.
        /// </summary>
        public Dictionary<string, Dictionary<string, object>> RepoDetail = new Dictionary<string, Dictionary<string, object>>();
        /// <summary>
        /// Group titles handed out so far, so GetUniqueGroupTitle can number repeats.
        /// </summary>
        List<String> _usedGroupTitles = new List<String>();
        /// <summary>
        /// Users and groups already built, keyed User-index or Group-index, so each entity is
        /// created once and each group's membership loaded once.
        /// </summary>
        private readonly Dictionary<String, SecurityEntity> _usersGroups = new Dictionary<String, SecurityEntity>();
        /// <summary>
        /// Per class name, the column-backed definitions from GetPropertiesColumnForClass, computed
        /// on first request and reused afterwards.
        /// </summary>
        public Dictionary<string, List<DocusharePropertyDefinition>> CacheAllColumnForClass = new Dictionary<string, List<DocusharePropertyDefinition>>();
        /// <summary>
        /// Per class name, the names of properties without a column, computed on first request and
        /// reused afterwards.
        /// </summary>
        public Dictionary<string, List<string>> CacheNonColumnForClass = new Dictionary<string, List<string>>();
        /// <summary>
        /// Export property to the key under which the property dictionaries built here store its
        /// value; several export properties can share one key, such as title or description.
        /// </summary>
        public Dictionary<Property, string> DefaultPropertyMapping = new Dictionary<Property, string>();
        /// <summary>
        /// Class id text to export API type number; ComputeClassMetadata uses it for handle_class
        /// and falls back to the numeric class id when a class is absent.
        /// </summary>
        public Dictionary<string, int> TypeMappingWithAPI = new Dictionary<string, int>();
        /// <summary>
        /// Same shape, indexed by the base class id for base_class_id; a base class missing here
        /// makes ComputeClassMetadata throw.
        /// </summary>
        private Dictionary<string, int> BaseTypeMappingWithAPI = new Dictionary<string, int>();
        /// <summary>
        /// Same shape, indexed by the base class id for root_class_id.
        /// </summary>
        private Dictionary<string, int> RootTypeMappingWithAPI = new Dictionary<string, int>();
        /// <summary>
        /// Cleared when connection validation fails and set again when it succeeds.
        /// </summary>
        public bool ContinueExport = true;
        /// <summary>
        /// Folder handle ids already analysed, so a folder reached through more than one link is
        /// sized once.
        /// </summary>
        public List<string> FolderHandleIsCoumputedForAnalyze = new List<string>();
        #region Query building

        // class_name -> Object_TYPE, CLass_id -> OBJECT_TYPE_NUM, and originalName -> Base_type
        string ClassQuery = "select class_name, class_id, originalName from {0}Class_Def_Table";

        /// <summary>
        /// {0} is the schema prefix and {1} the provider's concatenation operator, so stringKey is
        /// matched against ClassName.PropertyName followed by anything; a key with a further
        /// segment after that prefix is a choice entry, otherwise the row carries the property's
        /// label.
        /// </summary>
        string ClassPropertiesQuery = "select pd.className as ClassName, pd.name as PropertyName, pc.columnName as DbColumnName, st.stringKey as ChoiceColumnId,  st.stringValue as Label, pd.type as Type, pd.system IsSystemDefined, pd.required as IsRequired,  pd.multiValued as IsMultiValued, pd.possibleValues as ChoiceValues, pd.DefaultValue as DefaultValue from {0}stringTable  st left join {0}Propdesc_table  pd on st.applicableClass = pd.className left join  {0}propColumnMap  pc on pd.name= pc.propDescName and pd.className = pc.className where st.stringType ='property name' and st.locale='en' and st.stringKey like pd.className {1}'.'{1} pd.name {1} '%'";

        /// <summary>
        /// Built with interpolation, so the doubled braces survive as {0} and {1} for
        /// string.Format; sorting by creation date makes the first row the oldest folder that links
        /// to the item.
        /// </summary>
        string InitialParentQuery = $"select (handle_id)  from {{0}}DSObject_table where handle_id in (select source_id from {{0}}Link_table where destination_id = {{1}} and linkType = {(int)LinkType.Containment}) order by Object_create_date";

        // List of columns
        //Handle(just_number&class_id) = Handle_id
        // Handle_NUM = Handle_id
        // Prefer Version = If ID of the Version is in Prefer Version table
        // Date Created = Object_create_date
        // Modified Date =Object_modified_date
        // Checked Out By = Link_table[linkType == 7 and source_id == Handle_id] destination_id == User(Handle_id)[DSObject_table.just_number&class_id = User(Handle_num) - Handle_id] 
        // Size = CE_table[Contentrepohandle == Link_table.destination_id[linkType == 14 (destination_isDeleted == 0)] and source_id==Handle_id and highest_version_used !=1]
        // Highest Ver. Used = CE_table[Contentrepohandle == Link_table.destination_id[linkType == 14 (destination_isDeleted == 0)] and source_id==Handle_id and highest_version_used !=1]
        // Owner = Link_table.destination_id[linkType == 11 and source_id == Handle_id] == User(Handle_id) 
        // Title = Object_Title, 
        // Note = description
        // Object Name = original_file_Name == null ? Object.title
        // Keywords = keywords in (exist)
        // Object Type = CLass_name (Document)
        // Parent Folder = Link_Table.just_number[linkType == 1 AND Destination_Id == Handle_ID] AND Handle_NUM -> Item Name
        string ObjectPropertiesQuery = "select {1} from {0}DSObject_table where handle_id = {2}";
        /// <summary>
        /// {1} is a numeric handle id; each row carries one property name and its value in
        /// whichever typed column is filled.
        /// </summary>
        string NonColumnPropertiesQuery = "select propName, dateVal, intBoolVal, textVal, floatVal, stringVal from {0}DSProp_table where handle_id = {1}";

        // o.Object_Title = full Name, Description(largePropVal) = description
        public String ChildrenItemsHandleIdsQuery = "select o.handle_id from {0}DSObject_table o inner join {0}link_table l on o.handle_Id = l.destination_Id inner join {0}Class_Def_Table c on c.class_id = o.handle_class where originalName not in (" + string.Join(",", DocushareDefaultFolderClasses.ToArray().Select(d => " '" + d + "' "))
                                                          + ") and handle_class != 3 and Object_isDeleted = 0 and l.source_id = {1}";
        /// <summary>
        /// {1} is the column list, {2} the link type number and {3} the parent handle id; the right
        /// join keeps one row per live link of that type, highest handle id first.
        /// </summary>
        String ChildrenPropertiesQuery = "select {1} from {0}DSObject_table ds right join (select destination_id from {0}Link_table where source_id = {3} and linkType = {2} and destination_isDeleted = 0 ) lnk" +
                                         " on ds.handle_id = lnk.destination_id  order by handle_id desc";

        /// <summary>
        /// Returns the Version-class objects linked from the handle id in {1} with their version
        /// numbers; GetPreferredVersionId reads only the first row.
        /// </summary>
        protected string PreferredVersionQuery = "select destination_id, d.Version_version_number from {0}Link_table l inner join {0}DSObject_table d on l.destination_id = d.handle_id" +
                                                   " where source_id = {1} and destination_class = " + (int)DocushareDefaultClasses.Version + " and linkType = 14 and destination_isDeleted = 0";

        // CE_Key = Destination_id
        // content type  = contenttype
        // content url
        // modified_date = content_date
        // content length = content_size
        // original file name = contentrepo
        string DocRepoForContainerQuery = "select  c.originalName, c.content_size, c.contentRepoHandle, version_id, version_number, handle_id" +
                                          " from {0}CE_table c right join (select version_id,prefVerLink.destination_id as prefer_version_id, version_number, handle_id " +
                                          " from {0}Link_table prefVerLink right join (select versLink.destination_id as version_id, ob.Version_version_number as version_number, versLink.source_id as handle_id from {0}Link_table versLink" +
                                          " right join {0}DSObject_table ob on versLink.destination_id = ob.handle_id inner join (select destination_id from {0}Link_table parentLink where parentLink.linkType = " + (int)LinkType.Containment +
                                          " and parentLink.source_id = {1}) childLinkTable on childLinkTable.destination_id = versLink.source_id and versLink.linkType = " + (int)LinkType.Version +
                                          ") versionLinkTable on  prefVerLink.source_id = versionLinkTable.version_id and prefVerLink.linkType = " + (int)LinkType.PreferredVersion +
                                          ") preferVersionTable on c.ce_key = preferVersionTable.prefer_version_id" +
                                          " union all select  c.originalName, c.content_size, c.contentRepoHandle, null as version_id, null as version_number, childLinkTable.destination_id as handle_id" +
                                          "  from {0}CE_table  c inner join (select destination_id from {0}Link_table parentLink where parentLink.linkType = " + (int)LinkType.Containment +
                                          " and parentLink.source_id = {1}) childLinkTable on c.ce_key = childLinkTable.destination_id";

        /// <summary>
        /// Returns one row per owner, modifier or lock link of the item with the linked object's
        /// handle_index; {0} is the schema prefix and {1} the item's handle id.
        /// </summary>
        string ItemUsersQuery = "select lt.linkType, dt.handle_index from {0}Link_table lt left join {0}DSObject_table dt on lt.destination_id = dt.handle_id where lt.linkType in ("
                                + $"{(int)LinkType.owner},{(int)LinkType.modifiedBy},{(int)LinkType.lockedBy}) and lt.source_id = {{1}}";


        // Security data Queries
        string ItemACLQuery = "select obj.user_username, prop.stringval as email, obj.object_title, obj.object_description, obj.handle_index, reader, writer, manager from {0}ACL_table acl inner join {0}DSObject_table obj on acl.user_group_class = obj.handle_class and" +
                                " acl.user_group_index = obj.handle_index left join {0}dsprop_table prop on  prop.handle_class = acl.user_group_class and prop.handle_index = acl.user_group_index and prop.propname = 'email' where acl.handle_id =  {1}";

        /// <summary>
        /// Reads every user and group object with its email when one exists; as an interpolated
        /// string, the doubled braces leave {0} for the schema prefix.
        /// </summary>
        string AllSecurityQuery = $"select obj.user_username, prop.stringval as email, obj.object_title, obj.object_description, obj.handle_index from {{0}}DSObject_table obj left join {{0}}dsprop_table prop on  prop.handle_class = obj.handle_class" +
            $" and prop.handle_index = obj.handle_index and prop.propname = 'email' where obj.handle_class = {(int)DocushareDefaultClasses.User} or obj.handle_class = {(int)DocushareDefaultClasses.Group}";

        /// <summary>
        /// All security queries here return username, email, title, description and handle_index in
        /// that order, because ReadUserGroupFromReader reads them by position; this one reads the
        /// single object with handle id {1}.
        /// </summary>
        string SecurityEntityDetailQuery = "select user_username as username, (select stringval from {0}dsprop_table where propname = 'email' and  handle_id = a.handle_id) as email, object_title, object_description, a.handle_index from {0}DSObject_table a where handle_id = {1}";

        /// <summary>
        /// Direct members of one group, users or groups, reached through containment links from the
        /// group's handle id in {1}.
        /// </summary>
        string GroupUsersQuery = $"select user_username as username, (select stringval from {{0}}dsprop_table where propname = 'email' and  handle_id = a.handle_id) as email, object_title, object_description, a.handle_index" +
                                 $" from {{0}}DSObject_table a right join {{0}}Link_table b on b.destination_id = a.handle_id where (a.handle_class = {(int)DocushareDefaultClasses.Group} or a.handle_class = {(int)DocushareDefaultClasses.User})" +
                                 $" and b.source_id = {{1}} and b.linkType = {(int)LinkType.Containment}";
        #endregion

        /// <summary>
        /// Only stores the options and builds the connection string; the class maps stay empty
        /// until ValidateDBConnection is called with updateCache set.
        /// </summary>
        public DocushareDBhandler(CustomOptions customOptions, string logName)
        {
            LogName = logName;
            _customOptions = customOptions;
            ConnectionString = ConnectionUtils.CreateDbConnectionString(customOptions.DBServerInstance, customOptions.DBDatabaseName, customOptions.DBSchema,
                customOptions.ServiceNameOrSIDType, customOptions.ServiceNameOrSIDValue, customOptions.DBProvider, customOptions.DBAuthenticationType,
                customOptions.DBUsername, customOptions.DBPassword, customOptions.Port);
        }

        #region Properties
        /// <summary>
        /// Oracle joins strings with ||, other providers with +; ClassPropertiesQuery receives this
        /// as {1}.
        /// </summary>
        private string ConcatString
        {
            get
            { 
                if (this._customOptions.DBProvider == DbProviders.Oracle)
                    return "||"; 
                else 
                    return "+";
            }
        }

        /// <summary>
        /// Schema name plus a dot, substituted as {0} so every table name in the queries is
        /// qualified.
        /// </summary>
        protected string SchemaString
        {
            get
            {
                return _customOptions.DBSchema + ".";
            }
        }

        /// <summary>
        /// Recomputed on each read, so it reflects DocushareContainerClassToExport as last loaded;
        /// root elements are non-system, non-deleted objects of the selected container classes.
        /// </summary>
        private string RootCollectionQuery => "select handle_id, Object_Title from {0}DSObject_table where handle_class in (" + string.Join(",", DocushareContainerClassToExport.ToArray().Select(d => d ?? string.Empty)) + ") and " +
                                              "Object_isSystemObj < 1 and Object_isDeleted = 0 and Object_isRootElement = 1";

        /// <summary>
        /// {1} is the parent handle id; only directly linked children of the selected container
        /// classes come back, each with its title.
        /// </summary>
        public string ChildrenFoldersHandleIdsQuery => "select o.handle_id, o.Object_Title from {0}DSObject_table o inner join {0}link_table l on o.handle_Id = l.destination_Id" +
                                                        " where o.handle_class in (" + string.Join(",", DocushareContainerClassToExport.ToArray().Select(d => d ?? string.Empty)) + ") and " +
                                                        "Object_isSystemObj < 1 and Object_isDeleted = 0 and l.source_id = {1}";

        /// <summary>
        /// {1} is the document's handle id and {2} the version number; the inner joins find the
        /// version object with that number and its preferred-version link, and the outer right join
        /// brings the matching content row from CE_table.
        /// </summary>
        protected virtual string DocRepoForVersionDoc =>
            "select  c.originalName, c.content_size, c.contentRepoHandle, version_id, version_number, handle_id" +
            " from {0}CE_table c right join (select version_id, prefVerLink.destination_id as prefer_version_id, version_number, handle_id " +
            " from {0}Link_table prefVerLink inner join (select versLink.destination_id as version_id, ob.Version_version_number as version_number, versLink.source_id as handle_id from {0}Link_table versLink" +
            " inner join {0}DSObject_table ob on versLink.destination_id = ob.handle_id and versLink.linkType = " + (int)LinkType.Version + " and versLink.source_id = {1} and ob.Version_version_number = {2}" +
            ") versionLinkTable on  prefVerLink.source_id = versionLinkTable.version_id and prefVerLink.linkType = " + (int)LinkType.PreferredVersion +
            ") preferVersionTable on c.ce_key = preferVersionTable.prefer_version_id";

        /// <summary>
        /// {1} is one handle id or a comma-separated list; the content row is keyed directly by
        /// ce_key, and the null version columns make SetDocRepoBasedOnQuery key the result by the
        /// bare handle.
        /// </summary>
        protected virtual string DocRepoForNonVersionDoc => "select originalName,content_size, contentRepoHandle, null as version_id, null as version_number, ce_key as handle_id" +
                                                          " from {0}CE_table where ce_key in ( {1} )";

        /// <summary>
        /// Reads every collected size and highest-version column for document-class objects linked
        /// from {1}, since which column applies depends on each row's class.
        /// </summary>
        private string FolderWithOutVersionQuery => "select d.handle_index as handle_index, c.class_name as class_name, " +
                                                     string.Join(",", DocushareContentSizeColumns.ToArray()) + "," + string.Join(",", DocushareHighestVersionUsedColumns.ToArray()) + " from {0}DSObject_table d left join {0}Class_Def_Table c on d.handle_class = c.class_id" +
                                                     " where c.originalName in ('" + string.Join("','", DocushareDefaultDocumentClasses.ToArray()) + "') " +
                                                     "and d.handle_id in (select destination_id from {0}Link_table where source_id={1}) " +
                                                     "and d.Object_isDeleted = 0";

        /// <summary>
        /// Counts the non-deleted children of {1} whose base class is in the data item list; a
        /// single row with the count comes back.
        /// </summary>
        private string DataItemCountQuery => "select count(*) as count from {0}DSObject_table d left join {0}Class_Def_Table c on d.handle_class = c.class_id" +
                                              " where c.originalName in ('" + string.Join("','", DocushareDefaultDataItemClasses.ToArray()) + "') " +
                                              "and d.handle_id in (select destination_id from {0}Link_table where source_id = {1}) " +
                                              "and d.Object_isDeleted = 0";

        /// <summary>
        /// Returns the handle ids of the non-deleted children of {1} whose base class is one of the
        /// folder classes.
        /// </summary>
        private string SubFolderCountQuery => "select d.handle_id from {0}DSObject_table d left join {0}Class_Def_Table c on d.handle_class = c.class_id" +
                                               " where c.originalName in ('" + string.Join("','", DocushareDefaultFolderClasses.ToArray()) + "') " +
                                               "and d.handle_id in (select destination_id from {0}Link_table where source_id = {1}) " +
                                               "and d.Object_isDeleted = 0";

        #endregion

        #region Export

        #region DB Handler

        /// <summary>
        /// Opens and closes a test connection, impersonating first under Windows authentication,
        /// and with updateCache reloads all class maps; it must succeed with updateCache before
        /// handle conversion or property reading works, since those read the maps. Any exception
        /// returns false, with the exception message appended to errorMessage.
        /// </summary>
        public bool ValidateDBConnection(bool updateCache, out string errorMessage)
        {
            errorMessage = "";
            try
            {
                Log.WriteLine(LogLevel.Error, LogName, "DB connection parameters:\r\nServer Instance: {0}\r\nDatabase Name: {1}\r\nUsername: {2}" +
                                                   "\r\nDatabase Scheme: {3}\r\nDB Provider: {4}\r\nAuthentication Type: {5}",
                                                   _customOptions.DBServerInstance, _customOptions.DBDatabaseName, _customOptions.DBUsername,
                                                   _customOptions.DBSchema, _customOptions.DBProvider,
                                                   _customOptions.DBAuthenticationType);
                using (var connection = ConnectionUtils.GetDbConnection(ConnectionString, _customOptions.DBProvider))
                {
                    // Impersonation starts before Open so the connection is opened under the
                    // configured Windows account.
                    if (_customOptions.DBAuthenticationType == AuthenticationType.Windows)
                    {
                        if (_impersonator == null)
                            _impersonator = new UserImpersonation();
                        _impersonator.ImpersonateUser(_customOptions.DBServerInstance, _customOptions.DBUsername,
                                                      _customOptions.DBPassword);
                    }
                    connection.Open();
                }
                // Loading happens after the test connection is disposed; a failure inside it also
                // lands in the catch and marks the connection invalid.
                if (updateCache)
                    SetDocuShareClassDefination();
                _analyzerShowHideStatus = true;
                Log.WriteLine(LogLevel.Info, LogName, "DB connection successfull");
                ContinueExport = true;
                return true;
            }
            catch (Exception e)
            {
                errorMessage = "DB connection failed. Please verify DB connection parameters." + e.Message;
                Log.WriteLine(LogLevel.Info, LogName, "DB connection failed. Please verify DB connection parameters.", e);
                _analyzerShowHideStatus = false;
                ContinueExport = false;
            }
            return false;
        }

        /// <summary>
        /// Returns handle id to title for each root collection; Union also drops rows repeated
        /// across both parts, and a handle id read twice keeps the later title. A failing query is
        /// logged and yields whatever was read; with no container class selected the IN list is
        /// empty, the query fails, and the result is empty.
        /// </summary>
        public Dictionary<string, string> GetRootFolderIds()
        {
            Dictionary<string, string> rootFolderIds = new Dictionary<string, string>();
            string query = string.Format(_customOptions.ExportPersonalCollection ? PersonalCollectionQuery + " Union " + RootCollectionQuery : RootCollectionQuery, SchemaString);
            try
            {
                using (var connection = ConnectionUtils.GetDbConnection(ConnectionString, _customOptions.DBProvider))
                {
                    connection.Open();
                    using (var comm = connection.CreateCommand())
                    {
                        comm.CommandText = query;
                        using (var dataReader = comm.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                rootFolderIds[dataReader.GetValue(0).ToString()] = dataReader.GetValue(1).ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Warning, this, "Failed running query.GetRootFolderIds(). Query: {0}", query, ex);
            }
            return rootFolderIds;
        }

        /// <summary>
        /// handleId is numeric, e.g. 450007, and is turned into a handle to find its class; only
        /// Collection and Workspace base classes are queried, other containers get an empty
        /// dictionary. An unknown class throws before the try is reached.
        /// </summary>
        public Dictionary<string, string> GetFolderHandleIds(string handleId)
        {
            Dictionary<string, string> childrenFolderIds = new Dictionary<string, string>();
            string handle = GetHandleFromHandleId(handleId), handleClass = GetHandleClassFromHandle(handle);
            var className = DocushareClassOriginalName[handleClass];
            if ((className == DocushareDefaultClasses.Collection.ToString()) || (className == DocushareDefaultClasses.Workspace.ToString()))
            {
                var query = string.Format(ChildrenFoldersHandleIdsQuery, SchemaString, handleId);
                try
                {
                    using (var connection = ConnectionUtils.GetDbConnection(ConnectionString, _customOptions.DBProvider))
                    {
                        connection.Open();
                        using (var comm = connection.CreateCommand())
                        {
                            comm.CommandText = query;
                            using (var dataReader = comm.ExecuteReader())
                            {
                                while (dataReader.Read())
                                {
                                    childrenFolderIds[dataReader.GetValue(0).ToString()] = dataReader.GetValue(1).ToString();
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.Warning, this, "Failed running query. GetFolderHandleIds(). Query: {0}", query, ex);
                }
            }
            return childrenFolderIds;
        }

        /// <summary>
        /// Returns the ids of non-container children of handleId; a failing query is logged and
        /// returns the ids read so far.
        /// </summary>
        public List<String> GetAllChildrenHandleIds(string handleId, PropertyValuePair[] filters)
        {
            var children = new List<String>();
            // Each applicable filter is appended as another and clause after the base conditions,
            // so filters only narrow the same result set.
            var query = CreateQueryStructure(string.Format(ChildrenItemsHandleIdsQuery, SchemaString, handleId), filters, _customOptions.DBProvider);
            try
            {
                using (var connection = ConnectionUtils.GetDbConnection(ConnectionString, _customOptions.DBProvider))
                {
                    connection.Open();
                    using (var comm = connection.CreateCommand())
                    {
                        comm.CommandText = query;
                        using (var dataReader = comm.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                children.Add(dataReader.GetValue(0).ToString());
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Warning, this, "Failed running query. GetAllChildrenHandleIds(). Query: {0}", query, ex);
            }
            return children;
        }

        /// <summary>
        /// handle supplies the class name before the dash and handleId the numeric id. Non-column
        /// property names are seeded with null, DSProp_table values overwrite them, and then the
        /// object row is merged in by ExtractAndComputeObjectProperties, which skips empty column
        /// values for keys already set, so a filled non-column value is not replaced by an empty
        /// column.
        /// </summary>
        public virtual Dictionary<string, object> GetObjectProperties(Item parent, string docMainHandle, string handle, string handleId)
        {
            var handleClass = handle.Split('-')[0];
            var columns = GetAvailableColumnsOnClass(handleClass, false);

            var properties = new Dictionary<string, object>();

            //Get non-column properties
            var nonColumnProperties = GetAllNonColumnProperties(handleClass);
            foreach (var property in nonColumnProperties)
            {
                properties[property] = null;
            }
            var query = string.Format(NonColumnPropertiesQuery, SchemaString, handleId);
            try
            {
                using (var connection = ConnectionUtils.GetDbConnection(ConnectionString, _customOptions.DBProvider))
                {
                    connection.Open();
                    // DSProp_table is only queried when the class has properties without a column.
                    if (nonColumnProperties.Count > 0)
                    {
                        using (var command = connection.CreateCommand())
                        {
                            command.CommandText = query;
                            using (var dataReader = command.ExecuteReader())
                            {
                                while (dataReader.Read())
                                {
                                    // dateVal wins over intBoolVal, then textVal, floatVal and
                                    // stringVal each override what came before; e.g. a row with
                                    // intBoolVal 1 and stringVal x stores x, and a row with every
                                    // value column null stores null.
                                    object value = null;
                                    var key = dataReader.GetValue(0).ToString();
                                    if (!dataReader.IsDBNull(1))
                                        value = dataReader.GetValue(1);
                                    else if (!dataReader.IsDBNull(2))
                                        value = dataReader.GetValue(2);
                                    if (!dataReader.IsDBNull(3))
                                        value = dataReader.GetValue(3);
                                    if (!dataReader.IsDBNull(4))
                                        value = dataReader.GetValue(4);
                                    if (!dataReader.IsDBNull(5))
                                        value = dataReader.GetValue(5);
                                    properties[key] = value;
                                }
                            }
                        }
                    }
                    //Get base properties and rest of all properties that has column
                    query = string.Format(ObjectPropertiesQuery, SchemaString, string.Join(",", columns.Select(d => d.DbColumnName).Distinct().ToArray()),
                                                    handleId);
                    // Normally one row for the handle id; with none, only the null-seeded
                    // non-column values are returned.
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = query;
                        using (var dataReader = command.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                ExtractAndComputeObjectProperties(parent, docMainHandle, columns, properties, dataReader);
                            }
                        }
                    }
                }
                return properties;
            }
            catch (DataCorruptException)
            {
                // DataCorruptException from GetDocRepo is passed on without another warning, since
                // GetDocRepo has already logged it.
                throw;
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Warning, this, "Failed running query. GetObjectProperties(). Query: {0}", query, ex);
                throw;
            }
        }

        /// <summary>
        /// Reads every live child linked from parentHandleId with the given link type, using
        /// columnClass's column set for all rows, and keys each child's dictionary by its
        /// handle_id; for attachments it then preloads their content rows into RepoDetail with one
        /// query.
        /// </summary>
        public Dictionary<string, Dictionary<string, object>> GetChildrenProperties(Item parent, string docMainHandle, string parentHandleId, string columnClass, LinkType type)
        {
            var columns = GetAvailableColumnsOnClass(columnClass, false);
            var properties = new Dictionary<string, Dictionary<string, object>>();
            var propertiesList = string.Format(ChildrenPropertiesQuery, SchemaString, string.Join(",", columns.Select(d => d.DbColumnName).Distinct().ToArray()), (int)type, parentHandleId);
            try
            {
                using (var connection = ConnectionUtils.GetDbConnection(ConnectionString, _customOptions.DBProvider))
                {
                    connection.Open();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = propertiesList;
                        using (var dataReader = command.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                Dictionary<string, object> property = new Dictionary<string, object>();
                                ExtractAndComputeObjectProperties(parent, docMainHandle, columns, property, dataReader);
                                // handle_id is present here because ComputeClassMetadata writes it
                                // back for every row it processes.
                                properties[property[DocushareGlobalPropeties.handle_id.ToString()].ToString()] = property;
                            }
                        }
                    }
                }
                // SetDocRepoForListOfAttachment fills RepoDetail for all attachments at once, so
                // later GetDocRepo calls with an attachment's handle are answered from the cache.
                if (type == LinkType.attach)
                {
                    SetDocRepoForListOfAttachment(properties.Keys.ToList());
                }
                return properties;
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Warning, this, "Failed running query. GetChildrenProperties(). Query: {0}", propertiesList, ex);
                throw;
            }
        }

        /// <summary>
        /// Returns the id of the first Version-class object linked from handleId and sets
        /// versionNumber to its number; with no such link both stay null. Query errors are logged
        /// and rethrown.
        /// </summary>
        public string GetPreferredVersionId(string handleId, out string versionNumber)
        {
            versionNumber = null;
            var preferredVersionQuery = string.Format(PreferredVersionQuery, SchemaString, handleId);
            try
            {
                using (var connection = ConnectionUtils.GetDbConnection(ConnectionString, _customOptions.DBProvider))
                {
                    connection.Open();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = preferredVersionQuery;
                        using (var dataReader = command.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                versionNumber = dataReader.GetValue(1).ToString();
                                return dataReader.GetValue(0).ToString();
                            }
                        }
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Warning, this, "Failed running query. GetPreferredVersionId(). Query: {0}", preferredVersionQuery, ex);
                throw;
            }
        }

        /// <summary>
        /// Turns one object row into property values: column values are stored by property name,
        /// the title is cleaned, class metadata and parent names are added, then the base class
        /// selects extra work such as content lookup for documents and versions, sizes for URLs and
        /// wiki pages, event timing and mail flags; owner, lock and modifier links come last. Keys
        /// added with Add must not already be present, so the same dictionary cannot be passed
        /// twice.
        /// </summary>
        private void ExtractAndComputeObjectProperties(Item parent, string docMainHandle, List<DocusharePropertyDefinition> columns, Dictionary<string, object> properties, DbDataReader dataReader)
        {
            try
            {
                // Values come back keyed by DbColumnName, with DBNull kept for empty columns.
                var fullProperties = ReadDataReaderPropValue(dataReader, columns.Select(d => d.DbColumnName).ToList());
                string objClassName = DocushareClassIds[fullProperties[DocushareGlobalPropeties.handle_class.ToString()].ToString()].ToString();
                var availableProp = GetAvailableColumnsOnClass(objClassName, false);
                foreach (var prop in fullProperties)
                {
                    // Several definitions can share a column name, and Object's definitions come
                    // first in the list, so First picks Object's property name for a column shared
                    // with a subclass.
                    DocusharePropertyDefinition col = columns.First(d => d.DbColumnName == prop.Key);
                    if (col != null)
                    {
                        // A value already in the dictionary, from DSProp_table or from an earlier
                        // definition, is kept when this column is null or empty; DBNull turns into
                        // an empty string here.
                        if (properties.ContainsKey(col.PropertyName))
                        {
                            if (string.IsNullOrEmpty(prop.Value?.ToString()))
                                continue;
                        }
                        properties[col.PropertyName] = prop.Value;
                    }
                }
                // A title value is required; it is made a valid file-system name and then stripped
                // of HTML tags.
                properties[DocushareGlobalPropeties.title.ToString()] = Utils.ClearHtmlTags(FileUtil.GetValidFileSystemName(properties[DocushareGlobalPropeties.title.ToString()].ToString()));
                var itemHandleId = properties[DocushareGlobalPropeties.handle_id.ToString()].ToString();
                String itemHandle, baseClassName;
                // Writes handle_id, handle and the class id and name keys, and yields the
                // Class-index handle and base class name that drive the switch below; the
                // handle_class value written there replaces the raw column value under that key.
                ComputeClassMetadata(properties, itemHandleId, out itemHandle, out baseClassName);

                // A null parent, as used for comment lookups, adds no location keys.
                if (parent != null)
                {
                    properties.Add(DocushareGlobalPropeties.appears_in.ToString(), parent.Name);
                    if (_customOptions.AddParentFolderNameProperty)
                    {
                        properties.Add(DocushareGlobalPropeties.parent.ToString(), parent.Name);
                        // The casts require the parent chain to hold Item objects; at the top of
                        // the chain the names come out null instead of throwing.
                        properties.Add(DocushareGlobalPropeties.grand_parent.ToString(), ((Item)(parent.Parent))?.Name);
                        properties.Add(DocushareGlobalPropeties.great_parent.ToString(), ((Item)(parent.Parent))?.Parent?.Name);
                    }
                }

                // Enum.Parse throws for a base class name that is not a DocushareDefaultClasses
                // member, so every class reaching here needs a known base name.
                var typeOfObj = Enum.Parse(typeof(DocushareDefaultClasses), baseClassName);
                if (typeOfObj is DocushareDefaultClasses)
                {
                    switch ((DocushareDefaultClasses)typeOfObj)
                    {
                        case DocushareDefaultClasses.Collection:
                            properties.Add(DocushareGlobalPropeties.item_url.ToString(), ComputeItemUrl(baseClassName, itemHandleId));
                            break;
                        case DocushareDefaultClasses.Document:
                            // A document read on its own is its own main handle; a caller passing
                            // docMainHandle gets content for that main document instead.
                            docMainHandle = docMainHandle ?? itemHandle;
                            properties.Add(DocushareGlobalPropeties.version_handle.ToString(), itemHandle);
                            properties.Add(DocushareGlobalPropeties.version_handle_num.ToString(), itemHandleId);
                            if (_customOptions.ExportDocumentComments)
                            {
                                properties.Add(DocushareGlobalPropeties.comments.ToString(), GetDocumentComments(itemHandle, itemHandleId).ToString());
                            }
                            // Without a version suffix GetDocRepo resolves the preferred version's
                            // content, falling back to the content row keyed by the document
                            // itself; a missing row raises DataCorruptException.
                            var docRepo = GetDocRepo(docMainHandle);
                            var originalName = docRepo[DocushareGlobalPropeties.originalName.ToString()].ToString();
                            properties[DocushareGlobalPropeties.size.ToString()] = docRepo[DocushareGlobalPropeties.content_size.ToString()].ToString();
                            properties[DocushareGlobalPropeties.original_file_name.ToString()] = originalName;
                            // version_number must be present; documents get it from the Version
                            // columns that GetPropertiesColumnForClass adds for classes based on
                            // Document.
                            var itemUrl = ComputeItemUrl(baseClassName, docMainHandle, originalName, properties[DocushareGlobalPropeties.version_number.ToString()].ToString());
                            properties.Add(DocushareGlobalPropeties.version_url.ToString(), itemUrl);
                            properties[DocushareGlobalPropeties.item_url.ToString()] = itemUrl;
                            properties[DocushareGlobalPropeties.handle_class_name.ToString()] = "File";
                            properties[DocushareGlobalPropeties.base_class_name.ToString()] = "File";
                            properties[DocushareGlobalPropeties.root_class_name.ToString()] = "File";
                            // Documents are reported as File items, e.g. handle Document-45
                            // becomes File-45, and the File entry added to
                            // DocushareClassZeroCombinationIds lets that handle convert back to an
                            // id.
                            properties[DocushareGlobalPropeties.handle.ToString()] = itemHandle.Replace("Document-", "File-");
                            properties[DocushareGlobalPropeties.isPreferred.ToString()] = false;
                            break;
                        case DocushareDefaultClasses.Version:
                            // Versions take the main document's handle below; the key built here,
                            // e.g. Document-45/3, asks GetDocRepo for that exact version's content
                            // rather than the preferred one.
                            docMainHandle = docMainHandle ?? itemHandle;
                            var verDocRepo = GetDocRepo(docMainHandle + "/" + properties[DocushareGlobalPropeties.version_number.ToString()]?.ToString());
                            var verOriginalName = verDocRepo[DocushareGlobalPropeties.originalName.ToString()].ToString();
                            properties.Add(DocushareGlobalPropeties.version_handle.ToString(), itemHandle);
                            properties.Add(DocushareGlobalPropeties.version_handle_num.ToString(), itemHandleId);
                            properties.Add(DocushareGlobalPropeties.size.ToString(), verDocRepo[DocushareGlobalPropeties.content_size.ToString()]);
                            properties.Add(DocushareGlobalPropeties.original_file_name.ToString(), verOriginalName);
                            var verItemUrl = ComputeItemUrl(baseClassName, docMainHandle, verOriginalName, properties[DocushareGlobalPropeties.version_number.ToString()].ToString());
                            properties.Add(DocushareGlobalPropeties.version_url.ToString(), verItemUrl);
                            properties[DocushareGlobalPropeties.item_url.ToString()] = verItemUrl;
                            properties[DocushareGlobalPropeties.handle_class_name.ToString()] = "File";
                            properties[DocushareGlobalPropeties.base_class_name.ToString()] = "File";
                            properties[DocushareGlobalPropeties.root_class_name.ToString()] = "File";
                            properties[DocushareGlobalPropeties.handle.ToString()] = docMainHandle.Replace("Document-", "File-");
                            properties[DocushareGlobalPropeties.isPreferred.ToString()] = false;
                            break;
                        case DocushareDefaultClasses.URL:
                            properties.Add(DocushareGlobalPropeties.item_url.ToString(), ComputeItemUrl(baseClassName, itemHandleId));
                            // Size is the ASCII byte count of the bare URL, taken before the title
                            // is appended on the next line; e.g. a 20-character URL gives 20.
                            properties.Add(DocushareGlobalPropeties.size.ToString(), Encoding.ASCII.GetBytes(properties[DocushareGlobalPropeties.url.ToString()].ToString()).Length);
                            properties[DocushareGlobalPropeties.url.ToString()] = properties[DocushareGlobalPropeties.url.ToString()] + ", " + properties[DocushareGlobalPropeties.title.ToString()];
                            break;
                        case DocushareDefaultClasses.WikiPage:
                            properties.Add(DocushareGlobalPropeties.item_url.ToString(), ComputeItemUrl(baseClassName, itemHandleId));
                            // The body copies description, which must be present; its ASCII byte
                            // count becomes the size.
                            properties.Add(DocushareGlobalPropeties.body.ToString(), properties[DocushareGlobalPropeties.description.ToString()].ToString());
                            if (_customOptions.ExportedWikiPageLibraryList == LibraryType.PageLibrary)
                                properties.Add(DocushareGlobalPropeties.pageLayout.ToString(), "EnterpriseWiki.aspx");
                            properties.Add(DocushareGlobalPropeties.size.ToString(), Encoding.ASCII.GetBytes(properties[DocushareGlobalPropeties.body.ToString()].ToString()).Length);
                            break;
                        case DocushareDefaultClasses.Event:
                            {
                                properties.Add(DocushareGlobalPropeties.item_url.ToString(), ComputeItemUrl(baseClassName, itemHandleId));

                                // The repeat text maps to an interval code; unrecognised text
                                // counts as no repeat.
                                var repeatInterval = GetRepeatType(properties[DocushareGlobalPropeties.repeat.ToString()].ToString());
                                int day = Convert.ToInt32(properties[DocushareGlobalPropeties.day.ToString()]), month = Convert.ToInt32(properties[DocushareGlobalPropeties.month.ToString()]),
                                    year = Convert.ToInt32(properties[DocushareGlobalPropeties.year.ToString()]);
                                // day, month and year must form a valid date; the time starts at
                                // midnight of that day.
                                DateTime time = new DateTime(year, month, day);
                                bool hasTime = Convert.ToBoolean(properties[DocushareGlobalPropeties.has_time.ToString()]);
                                var numRepeat = Convert.ToInt32(properties[DocushareGlobalPropeties.num_repeat.ToString()]);
                                if (hasTime)
                                {
                                    // start_time and end_time are minutes from midnight: e.g. 540
                                    // and 600 give 09:00 and 10:00 on the event day, and with a
                                    // daily repeat count of 3 the stored end moves two days later
                                    // to 10:00.
                                    int startTime = Convert.ToInt32(properties[DocushareGlobalPropeties.start_time.ToString()]), endTime = Convert.ToInt32(properties[DocushareGlobalPropeties.end_time.ToString()]);
                                    time = time.AddMinutes(startTime);
                                    properties[DocushareGlobalPropeties.start_time.ToString()] = time;
                                    time = time.AddMinutes(endTime - startTime);
                                    properties[DocushareGlobalPropeties.end_time.ToString()] = numRepeat > 1 ? GetActualEndAtTime(time, repeatInterval, numRepeat) : time;
                                }
                                else
                                {
                                    properties[DocushareGlobalPropeties.start_time.ToString()] = time;
                                    properties[DocushareGlobalPropeties.end_time.ToString()] = time;
                                }

                                // Compute Recurrence note
                                bool isReccuring = false;
                                // time now holds the first occurrence's end, or midnight for
                                // events without a time, and the recurrence text is built from it;
                                // events without a time keep start and end at midnight of the
                                // first day whatever the repeat count.
                                if (numRepeat > 1 && repeatInterval > 0)
                                {
                                    isReccuring = true;
                                    var recurrence = RecurrenceUtil.GetRecurrenceStr(time, repeatInterval, numRepeat);
                                    properties[DocushareGlobalPropeties.recurrencePattern.ToString()] = recurrence;
                                }
                                properties[DocushareGlobalPropeties.isrecurring.ToString()] = isReccuring;
                                break;
                            }
                        case DocushareDefaultClasses.MailMessage:
                            properties.Add(DocushareGlobalPropeties.item_url.ToString(), ComputeItemUrl(baseClassName, itemHandleId));
                            if (_customOptions.ExportMailAsMsgFile)
                                properties[DocushareGlobalPropeties.ExportAsMsg.ToString()] = true;
                            else
                                properties[DocushareGlobalPropeties.ExportAsMsg.ToString()] = false;
                            break;
                        default:
                            properties.Add(DocushareGlobalPropeties.item_url.ToString(), ComputeItemUrl(baseClassName, itemHandleId));
                            break;
                    }
                }
                // Adds owner, lockedBy and modifiedBy, each a User-index value or null.
                GetDocumentUsers(itemHandleId).ToList().ForEach(x => { properties.Add(x.Key, x.Value); });
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// itemHandleId such as 450007 gives the class name, the padded class id and the index; the
        /// base class's padded id with zeros trimmed indexes the base and root API maps, so the
        /// base class must be one of the classes SetBaseTypeMapping lists.
        /// </summary>
        public void ComputeClassMetadata(Dictionary<string, object> properties, string itemHandleId, out string itemHandle, out string baseClassName)
        {
            try
            {
                string handleClass = GetHandleFromHandleId(itemHandleId).Split('-')[0];
                // TrimStart turns 0007 into 7, matching the unpadded keys of TypeMappingWithAPI.
                var itemHandleClass = DocushareClassZeroCombinationIds[handleClass].TrimStart('0');
                itemHandle = handleClass + "-" + GetHandleIndexFromHandleId(itemHandleId);
                baseClassName = DocushareClassOriginalName[handleClass];
                // The base class name must itself be a loaded class name, since it is looked up in
                // the same map.
                var baseTypeId = DocushareClassZeroCombinationIds[baseClassName].TrimStart('0');

                properties[DocushareGlobalPropeties.handle_id.ToString()] = itemHandleId;
                // A class outside the type map keeps its numeric class id as handle_class.
                properties[DocushareGlobalPropeties.handle_class.ToString()] = TypeMappingWithAPI.ContainsKey(itemHandleClass) ? TypeMappingWithAPI[itemHandleClass] : Convert.ToInt32(itemHandleClass);
                properties.Add(DocushareGlobalPropeties.handle.ToString(), itemHandle);
                properties.Add(DocushareGlobalPropeties.base_class_id.ToString(), BaseTypeMappingWithAPI[baseTypeId]);
                properties.Add(DocushareGlobalPropeties.root_class_id.ToString(), RootTypeMappingWithAPI[baseTypeId]);
                // Root class name is set to the base class name; the File override for documents
                // and versions comes later in the switch of the caller.
                properties.Add(DocushareGlobalPropeties.handle_class_name.ToString(), handleClass);
                properties.Add(DocushareGlobalPropeties.base_class_name.ToString(), baseClassName);
                properties.Add(DocushareGlobalPropeties.root_class_name.ToString(), baseClassName);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// An empty list sends no query, which also avoids building an empty IN list.
        /// </summary>
        public virtual void SetDocRepoForListOfAttachment(List<string> handleIds)
        {
            try
            {
                if (handleIds.Count > 0)
                {
                    var query = string.Format(DocRepoForNonVersionDoc, SchemaString, string.Join(",", handleIds.ToArray()));
                    SetDocRepoBasedOnQuery(query);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Content details for a handle: RepoDetail is checked first, then a query chosen by the
        /// handle's form. Document-45/3 reads version 3; Document-45 reads its preferred version
        /// or, without one, the content row keyed by the handle id itself. Only the first row is
        /// used and no row raises DataCorruptException; the cache is only filled by
        /// SetDocRepoBasedOnQuery, so a result read here is returned without being stored.
        /// </summary>
        public virtual Dictionary<string, object> GetDocRepo(string handle)
        {
            string query = "";
            try
            {
                if (!RepoDetail.ContainsKey(handle))
                {
                    var validParams = new List<string>() { DocushareGlobalPropeties.content_size.ToString(), DocushareGlobalPropeties.originalName.ToString(),
                                                           DocushareGlobalPropeties.contentRepoHandle.ToString(), DocushareGlobalPropeties.version_number.ToString(),
                                                           DocushareGlobalPropeties.handle_id.ToString() };

                    // Splitting on / gives the base handle and the version number; any # suffix of
                    // the handle is cut by GetHandleIdFromHandle.
                    if (handle.Contains('/'))
                    {
                        var versionNumber = handle.Split(new String[] { "/" }, StringSplitOptions.None)[1];
                        var handleId = GetHandleIdFromHandle(handle.Split('/')[0]);
                        query = string.Format(DocRepoForVersionDoc, SchemaString, handleId, versionNumber);
                    }
                    else
                    {
                        var handleId = GetHandleIdFromHandle(handle);
                        var preferedVerId = "";
                        // The out value is the preferred version's number, which
                        // DocRepoForVersionDoc compares with Version_version_number.
                        if (GetPreferredVersionId(handleId, out preferedVerId) == null)
                        {
                            query = string.Format(DocRepoForNonVersionDoc, SchemaString, handleId);
                        }
                        else
                        {
                            query = string.Format(DocRepoForVersionDoc, SchemaString, handleId, preferedVerId);
                        }
                    }
                    // The first row read is returned at once; any further rows are ignored.
                    using (var connection = ConnectionUtils.GetDbConnection(ConnectionString, _customOptions.DBProvider))
                    {
                        connection.Open();
                        using (var command = connection.CreateCommand())
                        {
                            command.CommandText = query;
                            using (var dataReader = command.ExecuteReader())
                            {
                                while (dataReader.Read())
                                {
                                    return ReadDataReaderPropValue(dataReader, validParams);
                                }
                            }
                        }
                    }
                    // Reached only when the query returned no row.
                    throw new DataCorruptException("Repo detail not available on DB. Confirm on front end browser. Handle: " + handle + ".");
                }
                else
                    return RepoDetail[handle];
            }
            catch (DataCorruptException)
            {
                Log.WriteLine(LogLevel.Debug, this, "Repo Detail not available for item. Handle:" + handle + " Sql: " + query);
                throw;
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Warning, this, "Failed running query. GetDocRepo(). Query: {0}", query, ex);
                throw;
            }

        }


        /// <summary>
        /// Reads content rows from any query shaped like the DocRepo queries and caches each under
        /// its handle key: with 0007 mapped to Document, handle id 450007 with version number 3 is
        /// stored as Document-45/3, and with a null version as Document-45. The first row for a key
        /// is kept; a failure is logged and rethrown.
        /// </summary>
        protected void SetDocRepoBasedOnQuery(string sql)
        {
            var validParams = new List<string>() { DocushareGlobalPropeties.content_size.ToString(), DocushareGlobalPropeties.originalName.ToString(), DocushareGlobalPropeties.contentRepoHandle.ToString(),
                                                   DocushareGlobalPropeties.version_number.ToString(), DocushareGlobalPropeties.handle_id.ToString() };
            try
            {
                using (var connection = ConnectionUtils.GetDbConnection(ConnectionString, _customOptions.DBProvider))
                {
                    connection.Open();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = sql;
                        using (var dataReader = command.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                var detail = ReadDataReaderPropValue(dataReader, validParams);
                                var handle = GetHandleFromHandleId(detail[DocushareGlobalPropeties.handle_id.ToString()].ToString()) + ((detail[DocushareGlobalPropeties.version_number.ToString()].ToString() != string.Empty) ?
                                             "/" + detail[DocushareGlobalPropeties.version_number.ToString()]?.ToString() : "");
                                if (!RepoDetail.ContainsKey(handle))
                                {
                                    RepoDetail.Add(handle, detail);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Warning, this, "Failed running query. SetDocRepoForFolder(). Query: {0}", sql, ex);
                throw;
            }
        }

        /// <summary>
        /// Finds the stored file by searching documentMainDirectory and all subdirectories for a
        /// name equal to the content's contentRepoHandle, copies the first match to physicalPath
        /// and returns its path; with no match nothing is copied and null is returned. File.Copy
        /// does not overwrite, so an existing target throws, which is logged and rethrown.
        /// </summary>
        public virtual string CopyFileFromRepositoryToFileStore(string itemHandle, string physicalPath, string documentMainDirectory)
        {
            string stagingDirectoryName = "";
            try
            {
                var repoDetail = GetDocRepo(itemHandle);
                stagingDirectoryName = Directory.GetFiles(documentMainDirectory, repoDetail[DocushareGlobalPropeties.contentRepoHandle.ToString()].ToString(), SearchOption.AllDirectories).FirstOrDefault();

                if (!string.IsNullOrEmpty(stagingDirectoryName))
                {
                    Log.WriteLine(LogLevel.Info, LogName, "Downloading item using Repo. Main Directory: '{0}', File Path: '{1}',  Doc HandleNum: {2}",
                                  documentMainDirectory, stagingDirectoryName, itemHandle);
                    File.Copy(stagingDirectoryName, physicalPath);
                }
                return stagingDirectoryName;
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Warning, LogName, "Downloading failed for file '{0}', Doc HandleNum: {1}", stagingDirectoryName, itemHandle, ex);
                throw;
            }
        }
        #endregion

        #region Common Properties

        /// <summary>
        /// Builds HTML from the weblog entries under the document's first annotation: each entry
        /// adds its title as a heading, its summary, description, poster name and modified date,
        /// then a horizontal rule. A document without annotations yields an empty string.
        /// </summary>
        private string GetDocumentComments(string handle, string handleId)
        {
            try
            {
                var comments = GetChildrenProperties(null, null, handleId, GetHandleClassFromHandle(handle), LinkType.annotation);

                if (comments.Keys.Count > 0)
                {
                    var annotationString = new StringBuilder();
                    // Here Key is handleId/Number string, we can directly get the LinkType.weblog type properties.
                    string annotationHandleId = comments.First().Key;
                    // Only the first annotation is rendered; any others are ignored.
                    var annotationProperty = comments.First().Value;
                    #region Weblog Inside Annotation

                    // The annotation's class is taken from the handle ComputeClassMetadata wrote,
                    // and its entries are read with that class's columns.
                    foreach (var weblogProperty in GetChildrenProperties(null, null, annotationHandleId, GetHandleClassFromHandle(annotationProperty[DocushareGlobalPropeties.handle.ToString()].ToString()), LinkType.weblog).Values)
                    {
                        annotationString.Append("<H3>");
                        annotationString.Append(weblogProperty[DocushareGlobalPropeties.title.ToString()]);
                        annotationString.Append("</H3>");
                        annotationString.Append(weblogProperty[DocushareGlobalPropeties.summary.ToString()]?.ToString() + "</br>");
                        annotationString.Append(weblogProperty[DocushareGlobalPropeties.description.ToString()]?.ToString() + "</br>");
                        // owner holds a User-index value from GetDocumentUsers, resolved through
                        // GetEntityDetails; the cast requires the result to be a user.
                        annotationString.Append(string.Format("Posted By: {0} Date: {1}</br>", ((User)GetEntityDetails(weblogProperty[DocushareGlobalPropeties.owner.ToString()].ToString())).Title, weblogProperty[DocushareGlobalPropeties.modified_date.ToString()]));
                        annotationString.Append("<hr>");
                    }
                    #endregion
                    return annotationString.ToString();
                }
                else
                    return string.Empty;
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region Class Details

        /// <summary>
        /// Rebuilds the class maps from Class_Def_Table, then in order the property definitions,
        /// the default property mapping and the three API type maps; SetClassProperties depends on
        /// DocushareClassOriginalName being filled first. A query failure is logged and rethrown so
        /// ValidateDBConnection reports it.
        /// </summary>
        private void SetDocuShareClassDefination()
        {
            var query = string.Format(ClassQuery, SchemaString);
            try
            {
                string classDetails = null;
                // The column caches CacheAllColumnForClass and CacheNonColumnForClass are not
                // cleared here, so lists built from an earlier load stay in use.
                DocushareClassZeroCombinationIds.Clear();
                DocushareClassIds.Clear();
                DocushareContainerClassToExport.Clear();
                DocushareClassOriginalName.Clear();
                // Seeded before loading so these names parse as enum members; if the table lists
                // the same class name, the Add below throws, the inner catch logs it and the
                // seeded value stays, while the two earlier Adds for that row have already taken
                // effect.
                DocushareClassOriginalName["Discussion"] = "BulletinBoard";
                DocushareClassOriginalName["Topic"] = "Bulletin";
                DocushareClassOriginalName["Weblog Entry"] = "WeblogEntry";

                using (var connection = ConnectionUtils.GetDbConnection(ConnectionString, _customOptions.DBProvider))
                {
                    connection.Open();
                    using (var comm = connection.CreateCommand())
                    {
                        comm.CommandText = query;
                        var dataReader = comm.ExecuteReader();
                        while (dataReader.Read())
                        {
                            var className = dataReader.GetValue(0).ToString();
                            var classId = dataReader.GetValue(1).ToString();
                            var originalName = dataReader.GetValue(2).ToString();
                            // Runs before the Adds, so a class is marked for export even when
                            // adding it to the maps fails.
                            CheckSetClassToExport(classId, originalName);
                            try
                            {
                                //Ensure resulted zerocombinationid to be 4 digit, required in getting ID
                                var dbClassZeroCombinationId = (classId.Length == 1) ? "000" + classId : "00" + classId;
                                DocushareClassZeroCombinationIds.Add(className, dbClassZeroCombinationId);
                                DocushareClassIds.Add(classId, className);
                                classDetails += Environment.NewLine + className + " : " + dbClassZeroCombinationId;
                                DocushareClassOriginalName.Add(className, originalName);
                            }
                            catch (Exception ex)
                            {
                                Log.WriteLine(LogLevel.Warning, LogName, "Failed adding class type on dictionary.Name:{0}, Id:{1}", className, classId, ex);
                            }
                        }
                        connection.Close();
                    }
                }
                // Lets File- handles, produced for documents and versions, convert back to numeric
                // ids.
                DocushareClassZeroCombinationIds.Add("File", "0002");
                Log.WriteLine(LogLevel.Debug, LogName, "Available Classes:{0} ", classDetails);

                Log.WriteLine(LogLevel.Debug, LogName, "Preparing for setting class schema.");
                SetClassProperties();
                SetDefaultPropertyMapping();
                SetTypeMapping();
                SetBaseTypeMapping();
                SetRootTypeMapping();
                Log.WriteLine(LogLevel.Debug, LogName, "Succeeded setting Class and their schema defination");
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Warning, this, "Failed running query.SetDocuShareClassDefination(). Query: {0}", query, ex);
                throw;
            }
        }

        /// <summary>
        /// Adds the class id to DocushareContainerClassToExport only when originalName is one of
        /// the six container base classes and its export switch is on; every other class is
        /// ignored.
        /// </summary>
        private void CheckSetClassToExport(string class_Id, string originalName) // By default only base calss to be exported
        {
            DocushareDefaultClasses docushareClass;
            if (Enum.TryParse(originalName, out docushareClass))
            {
                switch (docushareClass)
                {
                    case DocushareDefaultClasses.Collection:
                    {
                        if (_customOptions.ExportCollections)
                            DocushareContainerClassToExport.Add(class_Id);
                        break;
                    }
                    case DocushareDefaultClasses.Calendar:
                    {
                        if (_customOptions.ExportCalendars)
                            DocushareContainerClassToExport.Add(class_Id);
                        break;
                    }
                    case DocushareDefaultClasses.BulletinBoard:
                    {
                        if (_customOptions.ExportDiscussions)
                            DocushareContainerClassToExport.Add(class_Id);
                        break;
                    }
                    case DocushareDefaultClasses.Weblog:
                    {
                        if (_customOptions.ExportWeblog)
                            DocushareContainerClassToExport.Add(class_Id);
                        break;
                    }
                    case DocushareDefaultClasses.Wiki:
                    {
                        if (_customOptions.ExportWiki)
                            DocushareContainerClassToExport.Add(class_Id);
                        break;
                    }
                    case DocushareDefaultClasses.Workspace:
                    {
                        if (_customOptions.ExportWorkspaces)
                            DocushareContainerClassToExport.Add(class_Id);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Loads every property definition per class: the first row for a class and property
        /// creates the definition, choice rows add id and label pairs, plain rows set the label.
        /// Properties with possible values but no id and label choices get each value as both.
        /// Afterwards every class in DocushareClassOriginalName has a list, and each list gets
        /// handle_id, handle_index and handle_class definitions. A bad row is logged and skipped; a
        /// query failure is logged and rethrown.
        /// </summary>
        private void SetClassProperties()
        {
            string query = string.Format(ClassPropertiesQuery, SchemaString, ConcatString);
            try
            {
                Dictionary<DocusharePropertyDefinition, List<string>> notSetValuepossibleValues = new Dictionary<DocusharePropertyDefinition, List<string>>();
                using (var connection = ConnectionUtils.GetDbConnection(ConnectionString, _customOptions.DBProvider))
                {
                    connection.Open();
                    using (var comm = connection.CreateCommand())
                    {
                        comm.CommandText = query;
                        using (var dataReader = comm.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                var isSystemDefined = Convert.ToInt32(dataReader.GetValue(dataReader.GetOrdinal("IsSystemDefined"))) == 1;
                                string className = dataReader.GetValue(dataReader.GetOrdinal("ClassName")).ToString(),
                                       columnName = dataReader.GetValue(dataReader.GetOrdinal("DbColumnName"))?.ToString(),
                                       propertyName = dataReader.GetValue(dataReader.GetOrdinal("PropertyName")).ToString(),
                                       label = dataReader.GetValue(dataReader.GetOrdinal("Label")).ToString();
                                var type = Convert.ToInt32(dataReader.GetValue(dataReader.GetOrdinal("Type")));
                                var isRequired = Convert.ToInt32(dataReader.GetValue(dataReader.GetOrdinal("IsRequired"))) == 1;
                                var isMultiValued = Convert.ToInt32(dataReader.GetValue(dataReader.GetOrdinal("IsMultiValued"))) == 1;
                                var choiceValues = dataReader.GetValue(dataReader.GetOrdinal("ChoiceValues")).ToString();
                                string defaultValue = dataReader.GetValue(dataReader.GetOrdinal("DefaultValue"))?.ToString();

                                try
                                {
                                    if (!DocushareClassProperties.ContainsKey(className))
                                    {
                                        DocushareClassProperties.Add(className, new List<DocusharePropertyDefinition>());
                                    }
                                    // Later rows for the same class and property reuse the
                                    // existing definition instead of adding another.
                                    DocusharePropertyDefinition prop = DocushareClassProperties[className].Find(d => d.PropertyName == propertyName);
                                    if (prop == null)
                                    {
                                        prop = new DocusharePropertyDefinition()
                                        {
                                            DbColumnName = columnName,
                                            Type = type,
                                            PropertyName = propertyName,
                                            Label = label,
                                            IsSystemDefined = isSystemDefined,
                                            IsRequired = isRequired,
                                            IsMultiValued = isMultiValued,
                                            DefaultValue = defaultValue
                                        };
                                        DocushareClassProperties[className].Add(prop);
                                    }
                                    var choiceId = dataReader.GetValue(dataReader.GetOrdinal("ChoiceColumnId")).ToString();
                                    // Splitting on ClassName.PropertyName. leaves the choice id as
                                    // the second part: e.g. Document.status.2 with label Approved
                                    // adds choice 2 labelled Approved, while Document.status alone
                                    // stays one part and only sets the label.
                                    var splittedValue = choiceId.Split(new string[] { className + "." + propertyName + "." }, StringSplitOptions.None);
                                    if (splittedValue.Length > 1)
                                    {
                                        //key denotes choice id and stores only the choice id if the property has a meaningful choice value and label.
                                        try
                                        {
                                            // A repeated choice id throws from Add and is logged
                                            // together with the choices already held.
                                            prop.Choices.Add(splittedValue[1], label);
                                        }
                                        catch (Exception e)
                                        {
                                            Log.WriteLine(LogLevel.Info, LogName, "Failed to add choice. Class: " + className + ", PropertyName: " + propertyName + ", Columnname: " + columnName + " Choice column Id: " + choiceId + " "
                                                + GetResultStringOfDictionary(prop.Choices, "Existing choices", ""), e);
                                        }
                                    }
                                    else
                                    {
                                        prop.Label = label;
                                    }
                                    // The possible values are kept per definition as a comma-split
                                    // list and applied after the loop only where no id and label
                                    // choices were found.
                                    if (!string.IsNullOrEmpty(choiceValues))// This value may not be in proper format retrived from DocushareAPI.cs
                                        notSetValuepossibleValues[prop] = choiceValues != null ? choiceValues.Split(',').ToList() : null;
                                    // Each size and highest-version column name is collected once
                                    // for the analyzer queries.
                                    if (propertyName == DocushareGlobalPropeties.size.ToString() && !string.IsNullOrEmpty(columnName) &&
                                        !DocushareContentSizeColumns.Contains(columnName))
                                    {
                                        DocushareContentSizeColumns.Add(columnName);
                                    }
                                    if (propertyName == DocushareGlobalPropeties.highest_version_used.ToString() && !string.IsNullOrEmpty(columnName) &&
                                        !DocushareHighestVersionUsedColumns.Contains(columnName))
                                    {
                                        DocushareHighestVersionUsedColumns.Add(columnName);
                                    }
                                }
                                catch (Exception e)
                                {
                                    Log.WriteLine(LogLevel.Warning, LogName, "Failed to add choice. Class: " + className + ", PropertyName: " + propertyName + ", Columnname: " + columnName, e);
                                }
                            }
                        }
                    }
                }

                // e.g. possible values Draft,Final with no choice rows give the choices Draft
                // labelled Draft and Final labelled Final.
                foreach (var clp in notSetValuepossibleValues)
                {
                    if (clp.Key.Choices.Count == 0)
                    {
                        Log.WriteLine(LogLevel.Warning, LogName, "Choice values are not in the Form of Id/Label on DB for choice property " + clp.Key.PropertyName + ". Thus Id and Label are maintained based on Possible values.");
                        foreach (string v in clp.Value)
                        {
                            clp.Key.Choices[v] = v;
                        }
                    }
                }

                // Classes without property rows still get an empty list, so lookups by class name
                // in DocushareClassProperties find a key.
                foreach (var docushareClassOrgName in DocushareClassOriginalName)
                {
                    if (!DocushareClassProperties.ContainsKey(docushareClassOrgName.Key))
                    {
                        DocushareClassProperties[docushareClassOrgName.Key] = new List<DocusharePropertyDefinition>();
                    }
                }

                foreach (var prop in DocushareClassProperties)
                {
                    // The first definition with this column anywhere is reused; only when none
                    // exists is a new one made, and once the first class has it the later classes
                    // find and share that same object.
                    DocusharePropertyDefinition objProp = DocushareClassProperties.SelectMany(d => d.Value).FirstOrDefault(d => d.DbColumnName == "handle_id");
                    if (objProp != null)
                        DocushareClassProperties[prop.Key].Add(objProp);
                    else
                        prop.Value.Add(new DocusharePropertyDefinition()
                        {
                            DbColumnName = "handle_id",
                            Type = 1,
                            PropertyName = "handle_id",
                            Label = "handle_id",
                            IsSystemDefined = true,
                            IsRequired = true,
                            IsMultiValued = false
                        });
                    objProp = DocushareClassProperties.SelectMany(d => d.Value).FirstOrDefault(d => d.DbColumnName == "handle_index");
                    if (objProp != null)
                        DocushareClassProperties[prop.Key].Add(objProp);
                    else
                        prop.Value.Add(new DocusharePropertyDefinition()
                        {
                            DbColumnName = "handle_index",
                            Type = 1,
                            PropertyName = "handle_index",
                            Label = "handle_index",
                            IsSystemDefined = true,
                            IsRequired = true,
                            IsMultiValued = false
                        });
                    objProp = DocushareClassProperties.SelectMany(d => d.Value).FirstOrDefault(d => d.DbColumnName == "handle_class");
                    if (objProp != null)
                        DocushareClassProperties[prop.Key].Add(objProp);
                    else
                        prop.Value.Add(new DocusharePropertyDefinition()
                        {
                            DbColumnName = "handle_class",
                            Type = 1,
                            PropertyName = "handle_class",
                            Label = "handle_class",
                            IsSystemDefined = true,
                            IsRequired = true,
                            IsMultiValued = false
                        });
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Warning, this, "Failed running query. SetClassProperties(). Query: {0}", query, ex);
                throw;
            }
        }

        /// <summary>
        /// Column-backed definitions for a class name: Object's, then the class's own, and for
        /// classes whose base is Document also Version's, so a document row carries version columns
        /// such as version_number. The class must be in DocushareClassOriginalName, or the lookup
        /// throws.
        /// </summary>
        public List<DocusharePropertyDefinition> GetPropertiesColumnForClass(string handleClass)
        {
            try
            {
                var resultList = new List<DocusharePropertyDefinition>();
                var objProperties = DocushareClassProperties[DocushareDefaultClasses.Object.ToString()].Where(d => !string.IsNullOrEmpty(d.DbColumnName)).ToList();
                resultList.AddRange(objProperties);
                if (DocushareClassProperties.ContainsKey(handleClass))
                {
                    var classProperties = DocushareClassProperties[handleClass].Where(d => !string.IsNullOrEmpty(d.DbColumnName)).ToList();
                    resultList.AddRange(classProperties);
                }
                // handleClass is replaced by its base name here, so the Document check applies to
                // every class whose base is Document.
                handleClass = DocushareClassOriginalName[handleClass];
                if (handleClass == "Document")
                {
                    var verProperties = DocushareClassProperties["Version"].Where(d => !string.IsNullOrEmpty(d.DbColumnName)).ToList();
                    resultList.AddRange(verProperties);
                }
                return resultList;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Object's column-less property names plus the class's own, cached per class name on the
        /// first call.
        /// </summary>
        private List<string> GetAllNonColumnProperties(string className)
        {
            List<string> props = new List<string>();
            if (!CacheNonColumnForClass.TryGetValue(className, out props))
            {
                props = DocushareClassProperties[DocushareDefaultClasses.Object.ToString()].Where(d => string.IsNullOrEmpty(d.DbColumnName)).ToList().Select(d => d.PropertyName).ToList();
                if (DocushareClassProperties.ContainsKey(className))
                {
                    var objProperties = DocushareClassProperties[className].Where(d => string.IsNullOrEmpty(d.DbColumnName)).ToList();
                    props.AddRange(objProperties.Select(d => d.PropertyName));
                }
                CacheNonColumnForClass[className] = props;
            }
            return props;
        }

        /// <summary>
        /// Returns the cached list for the class, building it from GetPropertiesColumnForClass on
        /// first request.
        /// </summary>
        public List<DocusharePropertyDefinition> GetAvailableColumnsOnClass(string handleClass, bool justCustomProperties)
        {
            List<DocusharePropertyDefinition> availableColumns = null;
            if (!CacheAllColumnForClass.TryGetValue(handleClass, out availableColumns))
            {
                List<DocusharePropertyDefinition> properties = GetPropertiesColumnForClass(handleClass);
                availableColumns = new List<DocusharePropertyDefinition>(properties.ToList());
                CacheAllColumnForClass.Add(handleClass, availableColumns);
            }
            return availableColumns;
        }

        /// <summary>
        /// Returns the column of a named property in a class; the property must be in that class's
        /// list, or the null result of Find throws.
        /// </summary>
        public string GetDbColumnNameForClassAndProperty(string className, string property)
        {
            return DocushareClassProperties[className].Find(d => d.PropertyName == property).DbColumnName;
        }

        /// <summary>
        /// Returns the numeric id of the oldest folder that links to the item, or null when none
        /// does; the argument is placed as destination_id, so it must be the numeric handle id.
        /// </summary>
        public string GetFirstLocation(string handle)
        {
            string parentId = null;
            string query = string.Format(InitialParentQuery, SchemaString, handle);
            try
            {
                using (var connection = ConnectionUtils.GetDbConnection(ConnectionString, _customOptions.DBProvider))
                {
                    connection.Open();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = query;
                        using (var dataReader = command.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                parentId = dataReader.GetValue(dataReader.GetOrdinal(DocushareGlobalPropeties.handle_id.ToString())).ToString();
                                break;
                            }
                        }
                    }
                }
                return parentId;
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Warning, this, "Failed running query. GetFirstLocation(). Query: {0}", query, ex);
                throw;
            }
        }

        /// <summary>
        /// Replaces the map with a new one on each call, so reloading does not meet duplicate keys.
        /// </summary>
        public void SetDefaultPropertyMapping()
        {
            DefaultPropertyMapping = new Dictionary<Property, string>();
            DefaultPropertyMapping.Add(DocuShareProperties.AbstractProperty, DocushareGlobalPropeties.@abstract.ToString());
            DefaultPropertyMapping.Add(DocuShareProperties.AuthorProperty, DocushareGlobalPropeties.author.ToString());
            DefaultPropertyMapping.Add(DocuShareProperties.CommentsProperty, DocushareGlobalPropeties.comments.ToString());
            DefaultPropertyMapping.Add(DocuShareProperties.PostTitle, DocushareGlobalPropeties.title.ToString());

            // From Properties
            DefaultPropertyMapping.Add(DocuShareProperties.DescriptionProperty, DocushareGlobalPropeties.description.ToString());
            DefaultPropertyMapping.Add(DocuShareProperties.KeywordsProperty, DocushareGlobalPropeties.keywords.ToString());
            DefaultPropertyMapping.Add(DocuShareProperties.ContentTypeProperty, DocushareGlobalPropeties.content_type.ToString());
            DefaultPropertyMapping.Add(DocuShareProperties.OwnerProperty, DocushareGlobalPropeties.owner.ToString());
            DefaultPropertyMapping.Add(DocuShareProperties.SummaryProperty, DocushareGlobalPropeties.summary.ToString());
            DefaultPropertyMapping.Add(DocuShareProperties.TimeCreatedProperty, DocushareGlobalPropeties.create_date.ToString());
            DefaultPropertyMapping.Add(DocuShareProperties.TimeModifiedProperty, DocushareGlobalPropeties.modified_date.ToString());
            DefaultPropertyMapping.Add(DocuShareProperties.TitleProperty, DocushareGlobalPropeties.title.ToString());
            DefaultPropertyMapping.Add(DocuShareProperties.AppearsInProperty, DocushareGlobalPropeties.appears_in.ToString());
            DefaultPropertyMapping.Add(DocuShareProperties.AppearsOnHomePage, DocushareGlobalPropeties.isRoot.ToString());
            DefaultPropertyMapping.Add(DocuShareProperties.IsPlaceHolder, DocushareGlobalPropeties.isPlaceholder.ToString());
            DefaultPropertyMapping.Add(DocuShareProperties.AddVersions, DocushareGlobalPropeties.canAddVersions.ToString());
            DefaultPropertyMapping.Add(DocuShareProperties.ItemUrlProperty, DocushareGlobalPropeties.item_url.ToString());
            DefaultPropertyMapping.Add(DocuShareProperties.HandleProperty, DocushareGlobalPropeties.handle.ToString());
            DefaultPropertyMapping.Add(DocuShareProperties.HandleNum, DocushareGlobalPropeties.handle_id.ToString());
            DefaultPropertyMapping.Add(DocuShareProperties.VersionHandleNum, DocushareGlobalPropeties.version_handle_num.ToString());
            DefaultPropertyMapping.Add(DocuShareProperties.TypeNumProperty, DocushareGlobalPropeties.handle_class.ToString());
            DefaultPropertyMapping.Add(DocuShareProperties.BaseTypeNumProperty, DocushareGlobalPropeties.base_class_id.ToString());
            DefaultPropertyMapping.Add(DocuShareProperties.RootTypeNumProperty, DocushareGlobalPropeties.root_class_id.ToString());
            DefaultPropertyMapping.Add(DocuShareProperties.TypeProperty, DocushareGlobalPropeties.handle_class_name.ToString());
            DefaultPropertyMapping.Add(DocuShareProperties.BaseTypeProperty, DocushareGlobalPropeties.base_class_name.ToString());
            DefaultPropertyMapping.Add(DocuShareProperties.RootTypeProperty, DocushareGlobalPropeties.root_class_name.ToString());
            DefaultPropertyMapping.Add(DocuShareProperties.UrlProperty, DocushareGlobalPropeties.url.ToString());
            DefaultPropertyMapping.Add(DocuShareProperties.ModifiedByProperty, DocushareGlobalPropeties.modifiedBy.ToString());
            DefaultPropertyMapping.Add(DocuShareProperties.LockedByProperty, DocushareGlobalPropeties.lockedBy.ToString());
            DefaultPropertyMapping.Add(DocuShareProperties.FileNameProperty, DocushareGlobalPropeties.original_file_name.ToString());
            DefaultPropertyMapping.Add(DocuShareProperties.IsPreferredProperty, DocushareGlobalPropeties.isPreferred.ToString());
            // Compliance properties
            DefaultPropertyMapping.Add(DocuShareProperties.ExpirationDateProperty, DocushareGlobalPropeties.expiration_date.ToString());
            DefaultPropertyMapping.Add(DocuShareProperties.MaximumVersionsProperty, DocushareGlobalPropeties.max_versions.ToString());
            DefaultPropertyMapping.Add(DocuShareProperties.IsDeclareReadyProperty, DocushareGlobalPropeties.readyForDeclare.ToString());
            DefaultPropertyMapping.Add(DocuShareProperties.IsRecordProperty, DocushareGlobalPropeties.isRecord.ToString());

            // From Call
            DefaultPropertyMapping.Add(DocuShareProperties.StartAtProperty, DocushareGlobalPropeties.start_time.ToString());
            DefaultPropertyMapping.Add(DocuShareProperties.EndAtProperty, DocushareGlobalPropeties.end_time.ToString());
            DefaultPropertyMapping.Add(DocuShareProperties.NumRepeatProperty, DocushareGlobalPropeties.num_repeat.ToString());
            DefaultPropertyMapping.Add(DocuShareProperties.RepeatProperty, DocushareGlobalPropeties.repeat.ToString());
            DefaultPropertyMapping.Add(DocuShareProperties.IsReccuringProperty, DocushareGlobalPropeties.isrecurring.ToString());
            DefaultPropertyMapping.Add(DocuShareProperties.RecurrenceProperty, DocushareGlobalPropeties.recurrencePattern.ToString());
            DefaultPropertyMapping.Add(DocuShareProperties.HasTimeProperty, DocushareGlobalPropeties.has_time.ToString());

            // For Mail
            DefaultPropertyMapping.Add(DocuShareProperties.BodyProperty, DocushareGlobalPropeties.description.ToString());
            DefaultPropertyMapping.Add(DocuShareProperties.ReplyToProperty, DocushareGlobalPropeties.replyTo.ToString());
            DefaultPropertyMapping.Add(DocuShareProperties.ReceivedProperty, DocushareGlobalPropeties.received.ToString());
            DefaultPropertyMapping.Add(DocuShareProperties.CCProperty, DocushareGlobalPropeties.cc.ToString());
            DefaultPropertyMapping.Add(DocuShareProperties.PostedDateProperty, DocushareGlobalPropeties.postedDate.ToString());
            DefaultPropertyMapping.Add(DocuShareProperties.FromProperty, DocushareGlobalPropeties.from.ToString());
            DefaultPropertyMapping.Add(DocuShareProperties.ToProperty, DocushareGlobalPropeties.to.ToString());
            DefaultPropertyMapping.Add(DocuShareProperties.OriginallyEncryptedProperty, DocushareGlobalPropeties.originally_encrypted.ToString());
            DefaultPropertyMapping.Add(DocuShareProperties.OriginallySignedProperty, DocushareGlobalPropeties.originally_signed.ToString());

            DefaultPropertyMapping.Add(DocuShareProperties.VersionUrlProperty, DocushareGlobalPropeties.version_url.ToString());
            DefaultPropertyMapping.Add(DocuShareProperties.FileSizeProperty, DocushareGlobalPropeties.size.ToString());
            DefaultPropertyMapping.Add(DocuShareProperties.DisplayNameProperty, DocushareGlobalPropeties.title.ToString());

            #region Custom Properties
            DefaultPropertyMapping.Add(DocuShareProperties.ParentFolderNameProperty, DocushareGlobalPropeties.parent.ToString());
            DefaultPropertyMapping.Add(DocuShareProperties.GrandParent, DocushareGlobalPropeties.grand_parent.ToString());
            DefaultPropertyMapping.Add(DocuShareProperties.GreatParent, DocushareGlobalPropeties.great_parent.ToString());
            #endregion
        }

        /// <summary>
        /// Maps class ids, written as the text of the enum values, to API type numbers, so lookups
        /// by database class id match only where those ids equal the enum values; Document,
        /// BulletinBoard, Event and Version all share the File type.
        /// </summary>
        public void SetTypeMapping()
        {
            TypeMappingWithAPI = new Dictionary<string, int>();
            TypeMappingWithAPI.Add(((int)DocushareDefaultClasses.Collection).ToString(), (int)DocushareApiTypes.Folder);
            TypeMappingWithAPI.Add(((int)DocushareDefaultClasses.Calendar).ToString(), (int)DocushareApiTypes.Calendar);
            TypeMappingWithAPI.Add(((int)DocushareDefaultClasses.Workspace).ToString(), (int)DocushareApiTypes.Workspace);
            TypeMappingWithAPI.Add(((int)DocushareDefaultClasses.Document).ToString(), (int)DocushareApiTypes.File);
            TypeMappingWithAPI.Add(((int)DocushareDefaultClasses.URL).ToString(), (int)DocushareApiTypes.URL);
            TypeMappingWithAPI.Add(((int)DocushareDefaultClasses.WikiPage).ToString(), (int)DocushareApiTypes.WikiPage);
            TypeMappingWithAPI.Add(((int)DocushareDefaultClasses.BulletinBoard).ToString(), (int)DocushareApiTypes.File);
            TypeMappingWithAPI.Add(((int)DocushareDefaultClasses.Bulletin).ToString(), (int)DocushareApiTypes.Bulletin);
            TypeMappingWithAPI.Add(((int)DocushareDefaultClasses.WeblogEntry).ToString(), (int)DocushareApiTypes.WeblogEntry);
            TypeMappingWithAPI.Add(((int)DocushareDefaultClasses.Weblog).ToString(), (int)DocushareApiTypes.Weblog);
            TypeMappingWithAPI.Add(((int)DocushareDefaultClasses.Event).ToString(), (int)DocushareApiTypes.File);
            TypeMappingWithAPI.Add(((int)DocushareDefaultClasses.Access).ToString(), (int)DocushareApiTypes.CollectionOfSubscribers);
            TypeMappingWithAPI.Add(((int)DocushareDefaultClasses.Rendition).ToString(), (int)DocushareApiTypes.FileVersion);
            TypeMappingWithAPI.Add(((int)DocushareDefaultClasses.User).ToString(), (int)DocushareApiTypes.User);
            TypeMappingWithAPI.Add(((int)DocushareDefaultClasses.MailMessage).ToString(), (int)DocushareApiTypes.Mail);
            TypeMappingWithAPI.Add(((int)DocushareDefaultClasses.Wiki).ToString(), (int)DocushareApiTypes.WikiLanding);
            TypeMappingWithAPI.Add(((int)DocushareDefaultClasses.Version).ToString(), (int)DocushareApiTypes.File);
        }
        /// <summary>
        /// Same entries as SetTypeMapping, indexed by base class id;
        /// GetDBObjectTypeFromAPIBasedTypeId searches it in reverse.
        /// </summary>
        public void SetBaseTypeMapping()
        {
            BaseTypeMappingWithAPI = new Dictionary<string, int>();
            BaseTypeMappingWithAPI.Add(((int)DocushareDefaultClasses.Collection).ToString(), (int)DocushareApiTypes.Folder);
            BaseTypeMappingWithAPI.Add(((int)DocushareDefaultClasses.Calendar).ToString(), (int)DocushareApiTypes.Calendar);
            BaseTypeMappingWithAPI.Add(((int)DocushareDefaultClasses.Workspace).ToString(), (int)DocushareApiTypes.Workspace);
            BaseTypeMappingWithAPI.Add(((int)DocushareDefaultClasses.Document).ToString(), (int)DocushareApiTypes.File);
            BaseTypeMappingWithAPI.Add(((int)DocushareDefaultClasses.URL).ToString(), (int)DocushareApiTypes.URL);
            BaseTypeMappingWithAPI.Add(((int)DocushareDefaultClasses.WikiPage).ToString(), (int)DocushareApiTypes.WikiPage);
            BaseTypeMappingWithAPI.Add(((int)DocushareDefaultClasses.BulletinBoard).ToString(), (int)DocushareApiTypes.File);
            BaseTypeMappingWithAPI.Add(((int)DocushareDefaultClasses.Bulletin).ToString(), (int)DocushareApiTypes.Bulletin);
            BaseTypeMappingWithAPI.Add(((int)DocushareDefaultClasses.WeblogEntry).ToString(), (int)DocushareApiTypes.WeblogEntry);
            BaseTypeMappingWithAPI.Add(((int)DocushareDefaultClasses.Weblog).ToString(), (int)DocushareApiTypes.Weblog);
            BaseTypeMappingWithAPI.Add(((int)DocushareDefaultClasses.Event).ToString(), (int)DocushareApiTypes.File);
            BaseTypeMappingWithAPI.Add(((int)DocushareDefaultClasses.Access).ToString(), (int)DocushareApiTypes.CollectionOfSubscribers);
            BaseTypeMappingWithAPI.Add(((int)DocushareDefaultClasses.Rendition).ToString(), (int)DocushareApiTypes.FileVersion);
            BaseTypeMappingWithAPI.Add(((int)DocushareDefaultClasses.User).ToString(), (int)DocushareApiTypes.User);
            BaseTypeMappingWithAPI.Add(((int)DocushareDefaultClasses.MailMessage).ToString(), (int)DocushareApiTypes.Mail);
            BaseTypeMappingWithAPI.Add(((int)DocushareDefaultClasses.Wiki).ToString(), (int)DocushareApiTypes.WikiLanding);
            BaseTypeMappingWithAPI.Add(((int)DocushareDefaultClasses.Version).ToString(), (int)DocushareApiTypes.File);
        }
        /// <summary>
        /// Same entries again, used for root_class_id.
        /// </summary>
        public void SetRootTypeMapping()
        {
            RootTypeMappingWithAPI = new Dictionary<string, int>();
            RootTypeMappingWithAPI.Add(((int)DocushareDefaultClasses.Collection).ToString(), (int)DocushareApiTypes.Folder);
            RootTypeMappingWithAPI.Add(((int)DocushareDefaultClasses.Calendar).ToString(), (int)DocushareApiTypes.Calendar);
            RootTypeMappingWithAPI.Add(((int)DocushareDefaultClasses.Workspace).ToString(), (int)DocushareApiTypes.Workspace);
            RootTypeMappingWithAPI.Add(((int)DocushareDefaultClasses.Document).ToString(), (int)DocushareApiTypes.File);
            RootTypeMappingWithAPI.Add(((int)DocushareDefaultClasses.URL).ToString(), (int)DocushareApiTypes.URL);
            RootTypeMappingWithAPI.Add(((int)DocushareDefaultClasses.WikiPage).ToString(), (int)DocushareApiTypes.WikiPage);
            RootTypeMappingWithAPI.Add(((int)DocushareDefaultClasses.BulletinBoard).ToString(), (int)DocushareApiTypes.File);
            RootTypeMappingWithAPI.Add(((int)DocushareDefaultClasses.Bulletin).ToString(), (int)DocushareApiTypes.Bulletin);
            RootTypeMappingWithAPI.Add(((int)DocushareDefaultClasses.WeblogEntry).ToString(), (int)DocushareApiTypes.WeblogEntry);
            RootTypeMappingWithAPI.Add(((int)DocushareDefaultClasses.Weblog).ToString(), (int)DocushareApiTypes.Weblog);
            RootTypeMappingWithAPI.Add(((int)DocushareDefaultClasses.Event).ToString(), (int)DocushareApiTypes.File);
            RootTypeMappingWithAPI.Add(((int)DocushareDefaultClasses.Access).ToString(), (int)DocushareApiTypes.CollectionOfSubscribers);
            RootTypeMappingWithAPI.Add(((int)DocushareDefaultClasses.Rendition).ToString(), (int)DocushareApiTypes.FileVersion);
            RootTypeMappingWithAPI.Add(((int)DocushareDefaultClasses.User).ToString(), (int)DocushareApiTypes.User);
            RootTypeMappingWithAPI.Add(((int)DocushareDefaultClasses.MailMessage).ToString(), (int)DocushareApiTypes.Mail);
            RootTypeMappingWithAPI.Add(((int)DocushareDefaultClasses.Wiki).ToString(), (int)DocushareApiTypes.WikiLanding);
            RootTypeMappingWithAPI.Add(((int)DocushareDefaultClasses.Version).ToString(), (int)DocushareApiTypes.File);
        }
        #endregion

        #region Analyzer

        /// <summary>
        /// Adds one folder's totals to the report: document sizes with and without versions, the
        /// version content of documents that have several, the data item count, then recursively
        /// its subfolders unless iterateFolder is false. Errors are logged, not thrown.
        /// </summary>
        public void GetFoldersize(string folderHandleId, AnalysisReport analysisReport, int docushareMajorVersion, bool iterateFolder = true)
        {
            try
            {
                FolderHandleIsCoumputedForAnalyze.Add(folderHandleId); // to check whether folder is computed or not 
                List<string> handleNums = GetFolderWithOutVersion(folderHandleId, analysisReport, docushareMajorVersion);
                GetFileVersionSizeCount(handleNums, analysisReport, docushareMajorVersion);
                GetDataItemCount(folderHandleId, analysisReport);
                if (iterateFolder)
                {
                    GetSubFolderCount(folderHandleId, analysisReport, docushareMajorVersion);
                }
            }
            catch (Exception e)
            {
                Log.WriteLine(LogLevel.Warning, this, "Warning: Error while analyzing", e);
            }
        }

        /// <summary>
        /// Sums size and count of a folder's documents. A document whose highest version used
        /// exceeds 1 goes into the returned list as Class-index for version counting; otherwise its
        /// size also counts as its size with versions. E.g. sizes 1000 with highest 1 and 500 with
        /// highest 3 give 1500 without versions, 1000 with versions and one listed handle. An
        /// exception on any row ends the loop, keeping what was added.
        /// </summary>
        private List<string> GetFolderWithOutVersion(string sourceHandleId, AnalysisReport analysisReport, int docushareMajorVersion)
        {
            List<String> sharedItems = new List<String>();
            try
            {
                var query = string.Format(FolderWithOutVersionQuery, SchemaString, sourceHandleId);
                using (var connection = ConnectionUtils.GetDbConnection(ConnectionString, _customOptions.DBProvider))
                {
                    connection.Open();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = query;
                        using (var dataReader = command.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                try
                                {
                                    var className = dataReader.GetValue(dataReader.GetOrdinal("class_name")).ToString();
                                    // Each row's class decides which of the selected columns holds
                                    // its size.
                                    string contentSize = GetDbColumnNameForClassAndProperty(className, DocushareGlobalPropeties.size.ToString());
                                    // AllowDecimalPoint accepts a decimal text whose fraction is
                                    // zero, e.g. 1024.00 gives 1024; a non-zero fraction throws.
                                    var size = long.Parse(dataReader.GetValue(dataReader.GetOrdinal(contentSize)).ToString(), System.Globalization.NumberStyles.AllowDecimalPoint);
                                    analysisReport.SizeWithOutVersion += size;
                                    analysisReport.ItemCountWithoutVersion++;

                                    string highestVerUsedColumn = GetDbColumnNameForClassAndProperty(className, DocushareGlobalPropeties.highest_version_used.ToString());
                                    if (Convert.ToInt32(dataReader.GetValue(dataReader.GetOrdinal(highestVerUsedColumn)).ToString()) > 1)
                                        sharedItems.Add(className + "-" + dataReader.GetValue(dataReader.GetOrdinal(DocushareGlobalPropeties.handle_index.ToString())));
                                    else
                                    {
                                        analysisReport.ItemCountWithVersion++;
                                        analysisReport.SizeWithVersion += size;
                                    }
                                }
                                catch (Exception)
                                {

                                    throw;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLine(LogLevel.Warning, this, "Warning: Error while analyzing folder size without version", e);
            }
            return sharedItems;
        }

        /// <summary>
        /// Counts and sums the content rows whose contentRepoHandle starts with one of the listed
        /// Class-index prefixes followed by the [_] pattern, leaving out names ending in
        /// thumbnail_0, and adds both to the with-version totals; e.g. Document-45 adds
        /// Document-45[_]%. When nothing matches the sum is null, its conversion throws before
        /// anything is added, and the error is logged.
        /// </summary>
        private void GetFileVersionSizeCount(List<String> fileHandleNums, AnalysisReport analysisReport, int docushareMajorVersion)
        {
            try
            {
                if (fileHandleNums.Count > 0)
                {
                    string contentRepoString = " and (";
                    for (int i = 0; i < fileHandleNums.Count; i++)
                    {
                        contentRepoString += ((i > 0) ? " or " : string.Empty) + " contentRepoHandle like  '" + fileHandleNums[i] + "[_]%'";
                    }
                    contentRepoString += ")";
                    string query = "select count(*) as count, sum(content_size) as size from " + SchemaString + "CE_table where contentRepoHandle not like '%thumbnail[_]0' " + contentRepoString;

                    using (var connection = ConnectionUtils.GetDbConnection(ConnectionString, _customOptions.DBProvider))
                    {
                        connection.Open();
                        using (var command = connection.CreateCommand())
                        {
                            command.CommandText = query;
                            using (var dataReader = command.ExecuteReader())
                            {
                                while (dataReader.Read())
                                {
                                    double count = Convert.ToDouble(dataReader.GetValue(dataReader.GetOrdinal("count")));
                                    long size = Convert.ToInt64(dataReader.GetValue(dataReader.GetOrdinal(DocushareGlobalPropeties.size.ToString())));
                                    analysisReport.ItemCountWithVersion += count;
                                    analysisReport.SizeWithVersion += size;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLine(LogLevel.Warning, this, "Warning: Error while finding version id", e);
            }
        }

        /// <summary>
        /// Adds the folder's data item count to DataItemCount; errors are logged and leave the
        /// total unchanged.
        /// </summary>
        private void GetDataItemCount(string handleId, AnalysisReport analysisReport)
        {
            try
            {
                string query = string.Format(DataItemCountQuery, SchemaString, handleId);
                using (var connection = ConnectionUtils.GetDbConnection(ConnectionString, _customOptions.DBProvider))
                {
                    connection.Open();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = query;
                        using (var dataReader = command.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                string count = dataReader.GetValue(0).ToString();
                                if (!string.IsNullOrEmpty(count))
                                {
                                    analysisReport.DataItemCount += Convert.ToInt64(count);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLine(LogLevel.Warning, this, "Warning: Error while getting data item", e);
            }
        }

        /// <summary>
        /// Each folder-class child adds one to FolderCount, even one already sized; only children
        /// not yet in FolderHandleIsCoumputedForAnalyze are sized, after the reader is closed,
        /// through GetFoldersize, which recurses into their own subfolders.
        /// </summary>
        private void GetSubFolderCount(string folderHandleId, AnalysisReport analysisReport, int docushareMajorVersion)
        {
            try
            {
                List<string> lstHandleIds = new List<string>();
                string query = string.Format(SubFolderCountQuery, SchemaString, folderHandleId);
                using (var connection = ConnectionUtils.GetDbConnection(ConnectionString, _customOptions.DBProvider))
                {
                    connection.Open();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = query;
                        using (var dataReader = command.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                // Despite its name, count holds the child's handle id.
                                string count = dataReader.GetValue(0).ToString();
                                //Handle folder computed twice
                                if (!FolderHandleIsCoumputedForAnalyze.Contains(count))
                                    lstHandleIds.Add(count);
                                analysisReport.FolderCount++;
                            }
                        }
                    }
                }
                foreach (var handle in lstHandleIds)
                {
                    GetFoldersize(handle, analysisReport, docushareMajorVersion);
                }
            }
            catch (Exception e)
            {
                Log.WriteLine(LogLevel.Warning, this, "Warning: Error while analyzing the sub folder count", e);
            }
        }
        #endregion

        #region Users and Groups

        /// <summary>
        /// For all groups and users
        /// </summary>
        /// <returns></returns>
        public IEnumerable<SecurityEntity> GetAllSecurityEntities()
        {
            // Every user and group row becomes a cached entity; groups created during the read
            // have their members loaded afterwards by ReadGroupUsers. Any failure returns null
            // rather than a partial list.
            var entities = new List<SecurityEntity>();
            var newlyAddedGroups = new Dictionary<Group, long>();
            try
            {
                string query = string.Format(AllSecurityQuery, SchemaString);
                using (var connection = ConnectionUtils.GetDbConnection(ConnectionString, _customOptions.DBProvider))
                {
                    connection.Open();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = query;
                        using (var dataReader = command.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                var entity = ReadUserGroupFromReader(dataReader, newlyAddedGroups);
                                if (entity != null)
                                {
                                    entities.Add(entity);
                                }
                                else
                                {
                                    Log.WriteLine(LogLevel.Warning, this, "Failed reading permissions of entity.");
                                }
                            }
                        }
                    }
                }
                ReadGroupUsers(newlyAddedGroups);
            }
            catch (Exception)
            {
                Log.WriteLine(LogLevel.Warning, this, "Failed reading global ACL. GetAllSecurityEntities()");
                return null;
            }
            return entities;
        }

        /// <summary>
        /// Get document info
        /// </summary>
        /// <param name="handleId"></param>
        /// <returns></returns>
        private Dictionary<string, object> GetDocumentUsers(string handleId)
        {
            // The three keys are seeded with null so each is present even without links; each link
            // row then sets User-index under its type name, and a later row of the same type
            // replaces an earlier one.
            try
            {
                var users = new Dictionary<string, object>();
                users.Add(LinkType.owner.ToString(), null);
                users.Add(LinkType.lockedBy.ToString(), null);
                users.Add(LinkType.modifiedBy.ToString(), null);
                string query = string.Format(ItemUsersQuery, SchemaString, handleId);
                using (var connection = ConnectionUtils.GetDbConnection(ConnectionString, _customOptions.DBProvider))
                {
                    connection.Open();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = query;
                        using (var dataReader = command.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                string linkType = Enum.GetName(typeof(LinkType), Convert.ToInt32(dataReader.GetValue(0)));
                                int dstId = Convert.ToInt32(dataReader.GetValue(1));
                                users[linkType] = "User-" + dstId;
                            }
                        }
                    }
                }
                // An item with no modifier link reports its owner as modifier, which may itself be
                // null.
                if (users[LinkType.modifiedBy.ToString()] == null)
                    users[LinkType.modifiedBy.ToString()] = users[LinkType.owner.ToString()];
                return users;
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Warning, this, "Failed reading Document users. GetDocumentUsers()", ex);
                throw;
            }
        }

        /// <summary>
        /// Get document access
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public AccessControlList GetACL(Item item)
        {
            var list = new AccessControlList();
            var newlyAddedGroups = new Dictionary<Group, long>();

            // Href may carry a version suffix, e.g. Document-45/3; only the part before / is
            // converted to the numeric id. Conversion happens before the try, so an unknown class
            // throws to the caller.
            string handleId = item.Href;
            if (item.Href.Contains("/"))
                handleId = item.Href.Split('/')[0];
            handleId = GetHandleIdFromHandle(handleId);
            string query = string.Format(ItemACLQuery, SchemaString, handleId);
            try
            {
                using (var connection = ConnectionUtils.GetDbConnection(ConnectionString, _customOptions.DBProvider))
                {
                    connection.Open();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = query;
                        using (var dataReader = command.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                var entity = ReadUserGroupFromReader(dataReader, newlyAddedGroups);
                                long reader = Convert.ToInt64(dataReader.GetValue(5));
                                long writer = Convert.ToInt64(dataReader.GetValue(6));
                                long manager = Convert.ToInt64(dataReader.GetValue(7));
                                // Each flag equal to 1 sets its right: reader 1, writer 0, manager
                                // 1 gives READER and MANAGER.
                                ulong permissions = 0;
                                if (reader == 1)
                                    permissions |= (permissions | AccessRights.READER);
                                if (writer == 1)
                                    permissions |= (permissions | AccessRights.WRITER);
                                if (manager == 1)
                                    permissions |= (permissions | AccessRights.MANAGER);

                                var entry = new AccessControlEntry(permissions, entity);
                                list.AddEntry(entry);
                            }
                        }
                    }
                }
                // Groups first met in this ACL get their members loaded before returning; on
                // failure the error is logged and the entries read so far are returned.
                ReadGroupUsers(newlyAddedGroups);
            }
            catch (Exception)
            {
                Log.WriteLine(LogLevel.Warning, this, "Failed reading permissions of entity '{0}'. DB:GetACL()", item.Href);
            }

            return list;
        }

        /// <summary>
        /// Return user or group entity with details from DB. For given handle.
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>
        public SecurityEntity GetEntityDetails(string handle)
        {
            SecurityEntity userGroup = null;
            var newlyAddedGroups = new Dictionary<Group, long>();
            // Returns the cached entity or loads it: handles containing Group become index, 000
            // and the Group class number, others the same with the User class number, e.g. User-12
            // becomes 12000 followed by that number. Null comes back when no row exists or the
            // read fails.
            if (!_usersGroups.TryGetValue(handle, out userGroup))
            {
                string handleId = (handle.Contains("Group")) ? handle.Replace("Group-", string.Empty) + "000" + (int)DocushareDefaultClasses.Group :
                                  handle.Replace("User-", string.Empty) + "000" + (int)DocushareDefaultClasses.User;
                string query = string.Format(SecurityEntityDetailQuery, SchemaString, handleId);
                try
                {
                    using (var connection = ConnectionUtils.GetDbConnection(ConnectionString, _customOptions.DBProvider))
                    {
                        connection.Open();
                        using (var command = connection.CreateCommand())
                        {
                            command.CommandText = query;
                            using (var dataReader = command.ExecuteReader())
                            {
                                while (dataReader.Read())
                                {
                                    // Only the first row is read.
                                    userGroup = ReadUserGroupFromReader(dataReader, newlyAddedGroups);
                                    break;
                                }
                            }
                        }
                    }
                    ReadGroupUsers(newlyAddedGroups);
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.Warning, this, "Error reading User/Group for group: " + handle + ". DB: GetEntityDetails()", ex);
                }
            }
            return userGroup;
        }

        /// <summary>
        /// Builds or reuses the entity for one row: an empty username means a group keyed
        /// Group-index, otherwise a user keyed User-index. Only groups created here are recorded in
        /// newlyAddedGroups with their index, so each group's members are loaded once.
        /// </summary>
        private SecurityEntity ReadUserGroupFromReader(DbDataReader dataReader, Dictionary<Group, long> newlyAddedGroups)
        {
            try
            {
                string username = dataReader.GetValue(0).ToString();

                long groupHandleIndex = Convert.ToInt64(dataReader.GetValue(4));
                string entityHandleId = !string.IsNullOrEmpty(username) ? "User-" + groupHandleIndex : "Group-" + groupHandleIndex;
                SecurityEntity userGroup = null;
                // User already retrieved. No need to call DB again.
                if (!_usersGroups.TryGetValue(entityHandleId, out userGroup))
                {
                    string email = dataReader.GetValue(1).ToString();
                    string objectTitle = dataReader.GetValue(2).ToString();
                    string objectDescription = dataReader.GetValue(3).ToString();

                    if (string.IsNullOrEmpty(username))
                    {
                        string uniqueGroupTitle = GetUniqueGroupTitle(objectTitle);
                        if (string.Compare(uniqueGroupTitle, objectTitle) != 0)
                        {
                            Log.WriteLine(LogLevel.Info, this, "The group '{0}' having Group Id {1} is renamed to '{2}'", objectTitle, entityHandleId, uniqueGroupTitle);
                        }

                        userGroup = new Group(entityHandleId, uniqueGroupTitle, objectDescription);
                        newlyAddedGroups[(Group)userGroup] = groupHandleIndex;
                    }
                    else
                    {
                        userGroup = new User(entityHandleId, username, objectTitle, email);
                    }
                    _usersGroups[entityHandleId] = userGroup;
                }
                return userGroup;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Adds all users and groups of the given group
        /// </summary>
        /// <param name="group"></param>
        /// <param name="groupHandleIndex"></param>
        /// <param name="newlyAddedGroups"></param>
        private void AddUserGroupToSelectedGroup(Group group, long groupHandleIndex, Dictionary<Group, long> newlyAddedGroups)
        {
            // Reads the group's direct members, using index, 000 and the Group class number as its
            // handle id, and adds each one not already a member; subgroups created while reading
            // are recorded in newlyAddedGroups for the caller to expand. Errors are logged and
            // members added so far stay.
            try
            {
                string handleId = groupHandleIndex.ToString() + "000" + (int)DocushareDefaultClasses.Group;
                string query = string.Format(GroupUsersQuery, SchemaString, handleId);
                using (var connection = ConnectionUtils.GetDbConnection(ConnectionString, _customOptions.DBProvider))
                {
                    connection.Open();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = query;
                        using (var dataReader = command.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                var entity = ReadUserGroupFromReader(dataReader, newlyAddedGroups);
                                if (!group.ContainsMember(entity, null))
                                {
                                    if (entity is User)
                                        group.AddUser((User)entity);
                                    else
                                        group.AddGroup((Group)entity);
                                }
                                else
                                {
                                    Log.WriteLine(LogLevel.Warning, this, group.Id + " contains duplicate user/group: " + entity.Id + "."
                                                  + Environment.NewLine + " SQL : " + query);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Warning, this, "Error reading User/Group for group: " + group.Id + ". DB: AddUserGroupToSelectedGroup()", ex);
            }
        }

        /// <summary>
        /// Get groups from DB
        /// </summary>
        private void ReadGroupUsers(Dictionary<Group, long> newlyAddedGroups)
        {
            // Expands each group in turn and recurses on the subgroups created during that step
            // that are not in the current dictionary; because only first-seen groups are ever
            // reported, each group is expanded once and cyclic membership stops.
            try
            {
                foreach (var pair in newlyAddedGroups)
                {
                    var newlyAddedSubGroups = new Dictionary<Group, long>();
                    AddUserGroupToSelectedGroup(pair.Key, pair.Value, newlyAddedSubGroups);
                    ReadGroupUsers(newlyAddedSubGroups.Where(s => !newlyAddedGroups.Any(d => d.Key == s.Key)).ToDictionary(i => i.Key, i => i.Value));
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the title unchanged the first time and a numbered variant after that: a second
        /// Sales becomes Sales1 and a third Sales2; if Sales1 was already taken by a real group,
        /// the second Sales becomes Sales2.
        /// </summary>
        private string GetUniqueGroupTitle(string groupTitle)
        {
            string result = groupTitle;
            int i = 1;
            while (_usedGroupTitles.Contains(result))
            {
                result = groupTitle + i++;
            }
            _usedGroupTitles.Add(result);
            return result;
        }
        #endregion

        /// <summary>
        /// Returns the class of the first base-map entry with the given API type; several classes
        /// share File, so that type resolves to whichever of them comes first in enumeration. The
        /// key is numeric text, which Enum.Parse turns into the enum value.
        /// </summary>
        public DocushareDefaultClasses GetDBObjectTypeFromAPIBasedTypeId(int apiType)
        {
            var mapping = BaseTypeMappingWithAPI.First(s => s.Value == apiType);
            return (DocushareDefaultClasses)Enum.Parse(typeof(DocushareDefaultClasses), mapping.Key);
        }

        #region Utils
        /// <summary>
        /// Handle to numeric id: the index before any # suffix plus the class's padded id, e.g.
        /// Document-45#x with Document mapped to 0007 gives 450007.
        /// </summary>
        public string GetHandleIdFromHandle(string handle)
        {
            try
            {
                return handle.Split('-')[1].Split('#')[0] + DocushareClassZeroCombinationIds[handle.Split('-')[0]];
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Text before the first dash, i.e. the class name part of a handle.
        /// </summary>
        public string GetHandleClassFromHandle(string handle)
        {
            return handle.Split('-')[0];
        }
        /// <summary>
        /// Reverses GetHandleIdFromHandle: the last four characters pick the first class whose
        /// padded id equals them, and the rest is the index, e.g. 450007 gives Document-45 when
        /// 0007 is Document's; no match throws.
        /// </summary>
        public string GetHandleFromHandleId(string handleId)
        {
            return DocushareClassZeroCombinationIds.First(d => d.Value == handleId.Substring(handleId.Length - 4)).Key + "-" + handleId.Substring(0, handleId.Length - 4);
        }

        /// <summary>
        /// Takes a handle, despite its name: e.g. Document-45 gives 7 when Document maps to 0007.
        /// </summary>
        public string GetHandleClassIdFromHandleId(string handleId)
        {
            string handleClass = GetHandleClassFromHandle(handleId);
            return DocushareClassZeroCombinationIds[handleClass].TrimStart('0');
        }

        /// <summary>
        /// All but the last four characters as an integer, e.g. 450007 gives 45.
        /// </summary>
        public int GetHandleIndexFromHandleId(string handleId)
        {
            return Convert.ToInt32(handleId.Substring(0, handleId.Length - 4));
        }

        /// <summary>
        /// Reads the named columns by name into a dictionary, keeping DBNull for empty ones; a
        /// column missing from the result throws from GetOrdinal.
        /// </summary>
        protected Dictionary<string, object> ReadDataReaderPropValue(DbDataReader dataReader, List<string> properties)
        {
            try
            {
                Dictionary<string, object> objectProperties = new Dictionary<string, object>();
                foreach (var prop in properties)
                {
                    objectProperties[prop] = dataReader.GetValue(dataReader.GetOrdinal(prop));
                }
                return objectProperties;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Appends the title line, one key : value line per entry and a final blank line to result;
        /// a null dictionary gives only the title and blank line.
        /// </summary>
        public string GetResultStringOfDictionary(Dictionary<String, Object> data, String title, String result)
        {
            result += title + Environment.NewLine;
            if (data != null)
            {
                foreach (string key in data.Keys)
                {
                    result += key + " : " + data[key] + Environment.NewLine;
                }
            }
            return result + Environment.NewLine;
        }

        /// <summary>
        /// Appends an and clause for each filter whose property title is in
        /// DocushareColumnType.coulmnReplacement; its value must be a FilterValue whose
        /// ProcessesValues is an object array starting with a date text. Oracle compares through
        /// TO_DATE in DD-MON-YY form, other providers convert the column with style 100. Between
        /// excludes both ends. The start date is parsed before the condition is checked, so Any,
        /// NotAny, IsNull and IsNotNull add nothing yet still need a parseable first value.
        /// </summary>
        private static string CreateQueryStructure(String queryStr, IEnumerable<PropertyValuePair> filters, DbProviders dbProvider)
        {

            var sqlQueryString = new StringBuilder(queryStr);
            if (filters == null)
                return sqlQueryString.ToString();
            foreach (var filterValue in filters)
            {
                string coulmnName = filterValue.Property.Title;
                if (DocushareColumnType.coulmnReplacement.ContainsKey(coulmnName))
                {

                    var currFilterValue = (FilterValue)filterValue.Value;
                    string columnDataName = dbProvider == DbProviders.Oracle ? ("TO_DATE(" + DocushareColumnType.coulmnReplacement[coulmnName] + ", 'DD-MON-YY')") :
                                                                               string.Format("CONVERT(DATETIME, CONVERT({0}, {1}, {2}), 100)", "varchar", DocushareColumnType.coulmnReplacement[coulmnName], 100);

                    // ToString uses the current culture, so month abbreviations in these texts
                    // follow it.
                    var filterStartDate = dbProvider == DbProviders.Oracle ? (DateTime.Parse(((object[])currFilterValue.ProcessesValues)[0].ToString()).ToString("dd-MMM-yy")) :
                                                                             (DateTime.Parse(((object[])currFilterValue.ProcessesValues)[0].ToString()).ToString("MMM dd yyyy h:mm tt"));
                    string parsedFilterValue = dbProvider == DbProviders.Oracle ? ("TO_DATE('" + filterStartDate + "', 'DD-MON-YY')") :
                                                                                  (String.Format("CONVERT(DATETIME, '{0}', {1})", filterStartDate, 100));

                    switch (currFilterValue.Condition)
                    {
                        case ConditionOperator.Any:
                            break;
                        case ConditionOperator.NotAny:
                            break;
                        case ConditionOperator.IsNull:
                            break;
                        case ConditionOperator.IsNotNull:
                            break;
                        case ConditionOperator.Equal:
                            sqlQueryString.Append(" and " + columnDataName + " = " + parsedFilterValue);
                            break;
                        case ConditionOperator.Between:
                            var filterEndDate = dbProvider == DbProviders.Oracle ? (DateTime.Parse(((object[])currFilterValue.ProcessesValues)[1].ToString()).ToString("dd-MMM-yy")) :
                                        (DateTime.Parse(((object[])currFilterValue.ProcessesValues)[1].ToString()).ToString("MMM dd yyyy h:mm tt"));
                            string parsedFilterEndDate = dbProvider == DbProviders.Oracle ? ("TO_DATE('" + filterEndDate + "', 'DD-MON-YY')") :
                                                                                    (String.Format("CONVERT(DATETIME, '{0}', {1})", filterEndDate, 100));

                            sqlQueryString.Append(" and " + columnDataName + " > " + parsedFilterValue + " and " + columnDataName + " < " + parsedFilterEndDate);
                            break;
                        case ConditionOperator.NotEqual:
                            sqlQueryString.Append(" and " + columnDataName + " != " + parsedFilterValue);
                            break;
                        case ConditionOperator.GreaterThan:
                            sqlQueryString.Append(" and " + columnDataName + " > " + parsedFilterValue);
                            break;
                        case ConditionOperator.GreaterThanOrEqual:
                            sqlQueryString.Append(" and " + columnDataName + " >= " + parsedFilterValue);
                            break;
                        case ConditionOperator.LessThan:
                            sqlQueryString.Append(" and " + columnDataName + " < " + parsedFilterValue);
                            break;
                        case ConditionOperator.LessThanOrEqual:
                            sqlQueryString.Append(" and " + columnDataName + " <= " + parsedFilterValue);
                            break;
                        default:
                            break;
                    }
                }
            }
            return sqlQueryString.ToString();
        }

        /// <summary>
        /// Builds item links from the part of ServerAddress before dsweb: documents and versions
        /// use a Get path such as File-45/V3_report.pdf, with V1 when no version number is given;
        /// containers use View, calendars viewmonth, URLs and wiki pages Services, events
        /// ViewProps. Callers pass the numeric id for non-document classes, so those paths end in
        /// the id; renditions, mail and other classes get the handle back unchanged.
        /// </summary>
        private string ComputeItemUrl(string handleBaseClass, string handle, string name = null, string versionNumber = null)
        {
            var typeOfObj = Enum.Parse(typeof(DocushareDefaultClasses), handleBaseClass);
            if (typeOfObj is DocushareDefaultClasses)
            {
                switch ((DocushareDefaultClasses)typeOfObj)
                {
                    case DocushareDefaultClasses.Document:
                    case DocushareDefaultClasses.Version:
                        return _customOptions.ServerAddress.Split(new string[] { "dsweb" }, StringSplitOptions.None)[0] + "dsweb/Get/" + handle.Replace("Document", "File") + "/V" +
                               (string.IsNullOrEmpty(versionNumber) ? "1" : versionNumber) + "_" + name;
                    case DocushareDefaultClasses.Collection:
                    case DocushareDefaultClasses.BulletinBoard:
                    case DocushareDefaultClasses.Bulletin:
                    case DocushareDefaultClasses.Workspace:
                    case DocushareDefaultClasses.Weblog:
                    case DocushareDefaultClasses.WeblogEntry:
                    case DocushareDefaultClasses.Wiki:
                        return _customOptions.ServerAddress.Split(new string[] { "dsweb" }, StringSplitOptions.None)[0] + "dsweb/View/" + handle;
                    case DocushareDefaultClasses.Rendition:
                        return handle;
                    case DocushareDefaultClasses.Calendar:
                        return _customOptions.ServerAddress.Split(new string[] { "dsweb" }, StringSplitOptions.None)[0] + "dsweb/viewmonth/" + handle;
                    case DocushareDefaultClasses.URL:
                    case DocushareDefaultClasses.WikiPage:
                        return _customOptions.ServerAddress.Split(new string[] { "dsweb" }, StringSplitOptions.None)[0] + "dsweb/Services/" + handle;
                    case DocushareDefaultClasses.MailMessage:
                        return handle;
                    case DocushareDefaultClasses.Event:
                        return _customOptions.ServerAddress.Split(new string[] { "dsweb" }, StringSplitOptions.None)[0] + "dsweb/ViewProps/" + handle;
                }
            }
            return handle;
        }

        /// <summary>
        /// Moves the first occurrence's end to the last occurrence by numRepeat minus one intervals
        /// of days, weeks, two weeks, months or years; e.g. weekly with 3 repeats adds 14 days. A
        /// result beyond DateTime's range throws inside and yields DateTime.MaxValue.
        /// </summary>
        private static DateTime GetActualEndAtTime(DateTime datetime, int repeatType, int numRepeat)
        {
            try
            {
                numRepeat = numRepeat - 1;
                switch (repeatType)
                {
                    case DocushareRepeatInterval.None:
                        return datetime;
                    case DocushareRepeatInterval.Daily:
                        return datetime.AddDays(numRepeat);
                    case DocushareRepeatInterval.Weekly:
                        return datetime.AddDays(numRepeat * 7);
                    case DocushareRepeatInterval.BiWeekly:
                        return datetime.AddDays(numRepeat * 7 * 2);
                    case DocushareRepeatInterval.Monthly:
                        return datetime.AddMonths(numRepeat);
                    case DocushareRepeatInterval.Yearly:
                        return datetime.AddYears(numRepeat);
                    default:
                        return datetime;
                }
            }
            catch
            {
                return DateTime.MaxValue;
            }
        }

        /// <summary>
        /// Lower-cases the stored repeat text before matching; every2weeks gives the two-week
        /// interval, monthlybydate the monthly one, yearly the yearly one, and any other text no
        /// repeat.
        /// </summary>
        private static int GetRepeatType(string strRepeatInterval)//used in GetActualEndAtTime()
        {

            switch (strRepeatInterval.ToLower())
            {
                case "none": return DocushareRepeatInterval.None;
                case "daily": return DocushareRepeatInterval.Daily;
                case "weekly": return DocushareRepeatInterval.Weekly;
                case "every2weeks": return DocushareRepeatInterval.BiWeekly;
                case "monthlybydate": return DocushareRepeatInterval.Monthly;
                case "yearly": return DocushareRepeatInterval.Yearly;
                default: return DocushareRepeatInterval.None;
            }
        }
        #endregion
        #endregion
    }
}
