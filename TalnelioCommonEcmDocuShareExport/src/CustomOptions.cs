/*
 * Holds the settings for one export job as public fields that Utils.SerializeToXml can turn into
 * XML, plus helpers that act on those fields. The constructor sets starting values, and
 * ConnectionString builds a SqlClient-style connection string from the DB fields. The three
 * password methods each serialize the whole object into a fresh XML document, then remove, encrypt
 * or decrypt its DBPassword and Password elements. They share GetListOfPassWordNode, which does
 * the serialize-and-locate step and hands back the document's navigator through an out parameter.
 * Edits go to that serialized copy, not to the fields of the object the methods are called on.
 */
namespace Talnelio.Common.EcmDocuShareExporter
{
    /// <summary>
    /// The Strongly Typed custom option class for DocuShare
    /// </summary>
    [System.Serializable]
    public class CustomOptions : Talnelio.Common.EcmExporter.ICustomOptions 
    {

        #region Properties
        /// <summary>
        /// Docushare Identifier for TimeZone
        /// </summary>
        public string TimeZoneInfoId;

        /// <summary>
        /// Specifies the Database type
        /// </summary>
        public Talnelio.Common.DbHandler.DbProviders DBProvider = Talnelio.Common.DbHandler.DbProviders.MicrosoftSqlServer;

        /// <summary>
        /// The Docushare Server Instance Name
        /// </summary>
        public string DBServerInstance;

        /// <summary>
        /// The Docushare Database Name
        /// </summary>
        public string DBDatabaseName;

        /// <summary>
        /// The database login name for DB connection
        /// </summary>
        public string DBUsername;

        /// <summary>
        /// The database login password for DB connection
        /// </summary>
        public string DBPassword;

        /// <summary>
        /// The Database Authentication Type specified is windows/custom
        /// </summary>
        public Talnelio.Common.DbHandler.AuthenticationType DBAuthenticationType;

        /// <summary>
        /// The Database schema
        /// </summary>
        public string DBSchema;
        
        /// <summary>
        /// UseDbToExportDocument option to use db instead of services or docushare
        /// </summary>
        public bool UseDbToExportDocument;

        /// <summary>
        /// UseProxy options
        /// </summary>
        public bool UseProxy;

        /// <summary>
        /// Proxy Address
        /// </summary>
        public string ProxyAddress;

        /// <summary>
        /// Exports Collection items in export.xml
        /// </summary>
        public bool ExportCollections;

        /// <summary>
        /// Exports Document items in export.xml
        /// </summary>
        public bool ExportDocuments;

        /// <summary>
        /// Exports Calendar items in export.xml
        /// </summary>
        public bool ExportCalendars;

        /// <summary>
        /// Exports Discussion items in export.xml
        /// </summary>
        public bool ExportDiscussions;

        /// <summary>
        /// Exports Weblog items in export.xml
        /// </summary>
        public bool ExportWeblog;

        /// <summary>
        /// Exports Wiki items in export.xml
        /// </summary>
        public bool ExportWiki;

        /// <summary>
        /// Exports PersonalCollection items in export.xml
        /// </summary>
        public bool ExportPersonalCollection;

        /// <summary>
        /// Exports Link items in export.xml
        /// </summary>
        public bool ExportLink;

        /// <summary>
        /// Exports Workspace items in export.xml
        /// </summary>
        public bool ExportWorkspaces;

        /// <summary>
        /// Exports Mail Messages items in export.xml
        /// </summary>
        public bool ExportMailMessages;

        /// <summary>
        /// Option to export Mail Messages as msg files.
        /// </summary>
        public bool ExportMailAsMsgFile;

        /// <summary>
        /// Option to show the export dialog showing progress.
        /// </summary>
        public bool ShowDocushareStatusUpdate;

        /// <summary>
        /// Changes the Docushare specific WikiPage extension to aspx.
        /// </summary>
        public bool ExportWikiPageAsAspx;

        /// <summary>
        /// Changes the Docushare specific URL extension to aspx.
        /// </summary>
        public bool ExportUrlAsAspx;

        /// <summary>
        /// Export all the versions specified in the MaxNosOfVersions
        /// </summary>
        public bool ExportVersions;

        /// <summary>
        /// The value indicates how back should each document versions exported.
        /// </summary>
        /// <example>If the value is 1, it exports version 1.
        /// If you have 17 versions for That particular documents,
        /// the value 1 exports only version 1
        /// </example>
        /// <example>
        /// If the value is 2, it exports 1,17
        /// </example>
        /// <example>
        /// if the value is 3, it exports 1,16,17
        /// </example>
        public int MaxNosOfVersions;

        /// <summary>
        /// The option indicates to name the export document to use Docushare Backend value
        /// </summary>
        public bool UseFilenNameForName;

        /// <summary>
        /// The option indicates to name the export document to use Docushare Document Title
        /// </summary>
        public bool UseTitleForName;

        /// <summary>
        /// The options indicates to name the exported document to use exported first version name.
        /// </summary>
        public bool UseFirstVersionForName;

        /// <summary>
        /// The option indicates to name the exported document to use exported preferred version name.
        /// </summary>
        public bool UsePreferredVersionForName;

        /// <summary>
        /// The option indicates to name the exported document to use exported last version name.
        /// </summary>
        public bool UseLastVersionForName;

        /// <summary>
        /// Indicates to export the Weblog Comments
        /// </summary>
        public bool ExportWeblogComments;

        /// <summary>
        /// Indicates to export the Documnet Comments
        /// </summary>
        public bool ExportDocumentComments;

        /// <summary>
        /// Indicates to export the items that are expired.
        /// </summary>
        public bool ExportExpireItems;

        /// <summary>
        /// Indicates to export the Security associated with items to Share Enterprise standards
        /// </summary>
        public bool ExportSecurity;

        /// <summary>
        /// Indicates to export the routing information
        /// </summary>
        public bool ExportRoutingInformation;

        /// <summary>
        /// Specifies the Docushare server address
        /// </summary>
        /// <example>http://192.168.1.10:8080 or 192.168.1.10:8080 or http//docushareserver:8080</example>
        public string ServerAddress;

        /// <summary>
        /// Specifies the Docushare username to authenticate against Docushare Server
        /// </summary>
        public string UserName;

        /// <summary>
        /// Specifies the Docushare password to authenticate against Docushare Server
        /// </summary>
        public string Password;

        /// <summary>
        /// Specifies the Docushare Authentication Domain
        /// </summary>
        public string DomainName;

        /// <summary>
        /// Indicates whether the Wiki Home Page should be exported as a Page in teh list Pages.aspx
        /// or it should be exported as a document.
        /// </summary>
        public LibraryType ExportedWikiPageLibraryList;

        /// <summary>
        /// Indicates wether to Export custom properties
        /// </summary>
        public bool ExportCustomProperties;

        /// <summary>
        /// Indicates wether to Export an extra custom property with Parent Folder Name
        /// </summary>
        public bool AddParentFolderNameProperty;

        /// <summary>
        /// Indicates where the repository is located.
        /// </summary>
        public string DocumentsRepoPath;

        /// <summary>
        /// Indicates the folder architecture of the Docushare Repositories -  64, 256 or 512
        /// </summary>
        public int RepoFolderCountArchitecture;

        /// <summary>
        /// Specifies the docushare version - 6.6 or 7.5
        /// </summary>
        public string DocushareVersion;

        /// <summary>
        /// The database service name or SID value
        /// </summary>
        public string ServiceNameOrSIDValue;

        /// <summary>
        /// The database port
        /// </summary>
        public int Port;

        /// <summary>
        /// Specifies whether ServiceNameOrSIDValue is a service name or a SID
        /// </summary>
        public string ServiceNameOrSIDType;

        /// <summary>
        /// Indicates whether to export folders in multiple locations
        /// </summary>
        public DuplicateOption DuplicateFoldersInLocations = DuplicateOption.Duplicate;

        /// <summary>
        /// Indicates whether to export items in multiple locations
        /// </summary>
        public DuplicateOption DuplicateItemsInLocations = DuplicateOption.Duplicate;

        #endregion

        #region Constructor
        /// <summary>
        /// Customoption constructor
        /// assigns default value
        /// </summary>
        public CustomOptions()
        {
            // Only some fields are assigned here; the rest keep their declared initializers or CLR
            // defaults. After construction every bool field is false, DBProvider is MicrosoftSqlServer and
            // both duplicate options are Duplicate. Strings not assigned here, such as DBPassword,
            // DBServerInstance and TimeZoneInfoId, are null rather than empty.
            this.UseProxy = false;
            this.ProxyAddress = string.Empty;
            this.ExportCollections = false;
            this.ExportDocuments = false;
            this.ExportCalendars = false;
            this.ExportDiscussions = false;
            this.ExportWeblog = false;
            this.ExportWiki = false;
            this.ExportPersonalCollection = false;
            this.ExportWorkspaces = false;
            this.ExportMailMessages = false;
            this.ExportWikiPageAsAspx = false;
            this.ExportMailAsMsgFile = false;
            this.ShowDocushareStatusUpdate = false;
            this.ExportUrlAsAspx = false;
            this.ExportVersions = false;
            this.MaxNosOfVersions = 0;
            this.ExportDocumentComments = false;
            this.ExportWeblogComments = false;
            this.ExportExpireItems = false;
            this.ExportRoutingInformation = false;
            // The server login fields start as empty strings, not null, so code that reads a fresh
            // instance without a null check gets empty text.
            this.ServerAddress = string.Empty;
            this.UserName = string.Empty;
            this.Password = string.Empty;
            this.DomainName = string.Empty;
            this.ExportCustomProperties = false;
            this.AddParentFolderNameProperty = false;
            this.DocumentsRepoPath = string.Empty;
            // A fresh instance starts at 64, but CustomOptionsParser falls back to 512 when the
            // XML has no RepoFolderCountArchitecture value, so the two ways of building options
            // differ on this field.
            this.RepoFolderCountArchitecture = 64;
            // Matches the fallback CustomOptionsParser uses when DocushareVersion is absent.
            this.DocushareVersion = "7.5";
        }
        #endregion

        #region Methos
        /// <summary>
        /// Returns the connection string based on the windows or custom authetication type
        /// Currently supports only sqlserver
        /// </summary>
        /// <returns>the connection string</returns>
        public string ConnectionString()
        {
            string connectionString;
            // Only SQL switches to SQL login; any other AuthenticationType value takes the
            // integrated-security branch. DBProvider is not consulted, so the same keyword format
            // is produced whatever provider is set.
            if (this.DBAuthenticationType == Talnelio.Common.DbHandler.AuthenticationType.SQL)
            {
                // The user name and password are escaped, the other fields joined as they are. With
                // DBServerInstance "srv01", DBDatabaseName "dsdb", DBUsername "exporter" and
                // DBPassword "pw" the result is "Data Source=srv01;Initial Catalog=dsdb;Integrated
                // Security=False;User ID=exporter;Password=pw;". A null field contributes nothing.
                connectionString = "Data Source=" + this.DBServerInstance + ";Initial Catalog=" + this.DBDatabaseName + ";Integrated Security=False;" + Talnelio.Common.DbHandler.ConnectionUtils.EscapedKeyValue("User ID", this.DBUsername) + Talnelio.Common.DbHandler.ConnectionUtils.EscapedKeyValue("Password", this.DBPassword);
            }
            else
            {
                // Integrated Security=SSPI makes the connection use the Windows identity of the
                // running process, so DBUsername and DBPassword are left out entirely.
                connectionString = "Data Source=" + this.DBServerInstance + ";Initial Catalog=" + this.DBDatabaseName + ";Integrated Security=SSPI;";
            }
            return connectionString;
        }

        /// <summary>
        /// Gets the Password Free CustomOptions
        /// </summary>
        /// <returns></returns>
        public string GetPasswordFreeCustomOptions()
        {
            // GetListOfPassWordNode fills in the navigator, which points into a private
            // XmlDocument built from a fresh serialization, so deleting nodes there leaves this
            // object's Password and DBPassword fields as they are.
            System.Xml.XPath.XPathNavigator xmlNav;
            foreach (System.Xml.XPath.XPathNavigator inn in GetListOfPassWordNode(out xmlNav))
            {
                // SelectSingleNode returns null when an element is absent, so a password field the
                // serializer did not write shows up as a null entry and is skipped.
                if (inn != null)
                {
                    // DeleteSelf removes the whole element, tags included, so the returned XML has
                    // no DBPassword or Password element at all rather than empty ones.
                    inn.DeleteSelf();
                }
            }
            // Returns the root element's markup as a string, whereas the two sibling methods
            // deserialize their edited XML into a new object. If the serialized root is not named
            // CustomOptions, SelectSingleNode returns null and reading OuterXml throws
            // NullReferenceException.
            return xmlNav.SelectSingleNode("CustomOptions").OuterXml;
        }

        /// <summary>
        /// Gets the Password Encrypted CustomOptions
        /// </summary>
        /// <returns></returns>
        public object GetPasswordEncryptedCustomOptions()
        {
            System.Xml.XPath.XPathNavigator xmlNav;
            foreach (System.Xml.XPath.XPathNavigator inn in GetListOfPassWordNode(out xmlNav))
            {
                if (inn != null)
                {
                    // Setting InnerXml keeps the element and its tag, so the deserialized copy
                    // still has both password fields, now holding the text returned by
                    // Utils.EncryptString.
                    inn.InnerXml = Utils.EncryptString(inn.InnerXml);
                }
            }

            // The result is a new instance typed as object and must be cast to CustomOptions to be
            // used as one. This instance keeps its own password values.
            return Utils.DeserializeFromXml(xmlNav.SelectSingleNode("CustomOptions").OuterXml, typeof(CustomOptions));
        }

        /// <summary>
        /// Gets the Password Decrypted CustomOptions
        /// </summary>
        /// <returns></returns>
        public object GetPasswordDecryptedCustomOptions()
        {
            System.Xml.XPath.XPathNavigator xmlNav;
            foreach (System.Xml.XPath.XPathNavigator inn in GetListOfPassWordNode(out xmlNav))
            {
                if (inn != null)
                {
                    // Each password element found has its text passed through Utils.DecryptString
                    // before the XML is deserialized into a new instance; as with encryption, this
                    // object's fields are not touched.
                    inn.InnerXml = Utils.DecryptString(inn.InnerXml);
                }
            }

            return Utils.DeserializeFromXml(xmlNav.SelectSingleNode("CustomOptions").OuterXml, typeof(CustomOptions));
        }
        #endregion

        /// <summary>
        /// Serializes the current field values, loads them into a new XmlDocument and returns
        /// navigators on CustomOptions/DBPassword and CustomOptions/Password, in that order. The
        /// document's navigator goes out through xmlNav so the caller can read the edited XML
        /// afterwards. The list always has two entries, and either may be null.
        /// </summary>
        private System.Collections.Generic.IEnumerable<System.Xml.XPath.XPathNavigator> GetListOfPassWordNode(out System.Xml.XPath.XPathNavigator xmlNav)
        {
            string xml = Utils.SerializeToXml(this);

            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.LoadXml(xml);
            // CreateNavigator on an XmlDocument gives an editable navigator, which is what allows
            // DeleteSelf and InnerXml assignment on the nodes returned to the callers.
            xmlNav = doc.CreateNavigator();
            // The paths are relative to the document root. They match only if the serialized root
            // element is named CustomOptions and the two fields are written as child elements with
            // the same names.
            return new System.Collections.Generic.List<System.Xml.XPath.XPathNavigator>()
            { 
              xmlNav.SelectSingleNode("CustomOptions/DBPassword"),
              xmlNav.SelectSingleNode("CustomOptions/Password"),
            };
        }
    }
}
