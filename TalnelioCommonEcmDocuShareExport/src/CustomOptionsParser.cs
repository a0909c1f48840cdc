/*
 * Builds a CustomOptions object from an XML element by reading each setting by name, first as an
 * attribute of that element and otherwise as a child element. GetCustomOptions starts from a
 * default-constructed CustomOptions and overwrites most fields through three private readers for
 * string, int and bool values. Each reader takes a fallback that applies when the value is
 * missing, and the int and bool readers also use it when the text does not parse. Four enum fields
 * go through Enum.Parse: the two duplicate options each inside a try that swallows failures, the
 * two database enums outside it, falling back to the constructor's values when missing.
 */
namespace Talnelio.Common.EcmDocuShareExporter
{
    /// <summary>
    /// Parses the Custom Option Xml and constructs the Strongly typed CustomOption for DocuShare Exporter.
    /// </summary>
    public class CustomOptionsParser : Talnelio.Common.EcmExporter.ICustomOptionsParser
    {
        /// <summary>
        /// This method parses the Export Custom Option. 
        /// </summary>
        /// <param name="node">The XML Node which is equivalent to CustomOptions</param>
        /// <returns>Returns the parsed CustomOption.</returns>
        public object GetCustomOptions(System.Xml.XmlNode node)
        {
            // Starting from the constructor's values matters only for fields this method never
            // assigns. Every other field is overwritten, and the fallbacks passed below, not the
            // constructor's values, decide what a missing setting becomes.
            Talnelio.Common.EcmDocuShareExporter.CustomOptions result = new Talnelio.Common.EcmDocuShareExporter.CustomOptions();
            try
            {
                // If DuplicateFoldersInLocations is absent, GetStringValue returns an empty string
                // and Enum.Parse throws ArgumentException, which the empty catch swallows, so it
                // keeps the Duplicate initializer; DuplicateItemsInLocations is read in a try of
                // its own. Enum.Parse here is case-sensitive and also accepts a numeric string.
                result.DuplicateFoldersInLocations = (DuplicateOption)System.Enum.Parse(typeof(DuplicateOption), GetStringValue(node, "DuplicateFoldersInLocations", string.Empty));
            }
            catch (System.Exception )
            {}
            try
            {
                result.DuplicateItemsInLocations = (DuplicateOption)System.Enum.Parse(typeof(DuplicateOption), GetStringValue(node, "DuplicateItemsInLocations", string.Empty));
            }
            catch (System.Exception )
            {}
            // Most export flags fall back to true when missing, the opposite of the constructor's
            // false, so an element that names none of them turns each of these flags on.
            result.ExportCalendars = GetBoolValue(node, "ExportCalendars", true);
            result.ExportCollections = GetBoolValue(node, "ExportCollections", true);
            result.ExportDiscussions = GetBoolValue(node, "ExportDiscussions", true);
            result.ExportDocumentComments = GetBoolValue(node, "ExportDocumentComments", true);
            result.ExportDocuments = GetBoolValue(node, "ExportDocuments", true);
            result.ExportExpireItems = GetBoolValue(node, "ExportExpireItems", true);
            result.ExportMailMessages = GetBoolValue(node, "ExportMailMessages", true);
            result.ExportMailAsMsgFile = GetBoolValue(node, "ExportMailAsMsgFile", true);
            result.ExportSecurity = GetBoolValue(node, "ExportSecurity", true);
            result.ExportVersions = GetBoolValue(node, "ExportVersions", true);
            result.ExportWeblog = GetBoolValue(node, "ExportWeblog", true);
            result.ExportWeblogComments = GetBoolValue(node, "ExportWeblogComments", true);
            result.ExportWikiPageAsAspx = GetBoolValue(node, "ExportWikiPageAsAspx", false);
            result.ExportUrlAsAspx = GetBoolValue(node, "ExportUrlAsAspx", false);
            result.ExportWiki = GetBoolValue(node, "ExportWiki", true);
            result.ExportPersonalCollection = GetBoolValue(node, "ExportPersonalCollection", true);
            result.ExportLink = GetBoolValue(node, "ExportLink", true);
            result.ExportWorkspaces = GetBoolValue(node, "ExportWorkspaces", true);
            result.MaxNosOfVersions = GetIntValue(node, "MaxNosOfVersions", 0);
            result.ProxyAddress = GetStringValue(node, "ProxyAddress", string.Empty);
            result.UseProxy = GetBoolValue(node, "UseProxy", false);
            result.UserName = GetStringValue(node, "UserName", string.Empty);
            result.Password = GetStringValue(node, "Password", string.Empty);
            result.DomainName = GetStringValue(node, "DomainName", string.Empty);
            result.ServerAddress = GetStringValue(node, "ServerAddress", string.Empty);
            result.ExportRoutingInformation = GetBoolValue(node, "ExportRoutingInformation", false);
            result.ExportCustomProperties = GetBoolValue(node, "ExportCustomProperties", false);
            result.UseFirstVersionForName = GetBoolValue(node, "UseFirstVersionForName", false);
            result.UsePreferredVersionForName = GetBoolValue(node, "UsePreferredVersionForName", false);
            result.UseLastVersionForName = GetBoolValue(node, "UseLastVersionForName", true);
            // The XML name ExportParentNameProperty differs from the field name, so a value stored
            // under AddParentFolderNameProperty is not read here.
            result.AddParentFolderNameProperty = GetBoolValue(node, "ExportParentNameProperty", false);
            result.DBServerInstance = GetStringValue(node, "DBServerInstance", string.Empty);
            // These two Enum.Parse calls are outside the try. A missing DBAuthenticationType or
            // DBProvider keeps the constructor's value; an unrecognised one gives Enum.Parse an
            // unmatched string, and the resulting ArgumentException propagates out of
            // GetCustomOptions, so no options object is returned.
            result.DBAuthenticationType = (Talnelio.Common.DbHandler.AuthenticationType)System.Enum.Parse(typeof(Talnelio.Common.DbHandler.AuthenticationType), GetStringValue(node, "DBAuthenticationType", result.DBAuthenticationType.ToString()));
            result.DBProvider = (Talnelio.Common.DbHandler.DbProviders)System.Enum.Parse(typeof(Talnelio.Common.DbHandler.DbProviders), GetStringValue(node, "DBProvider", result.DBProvider.ToString()));
            result.DBDatabaseName = GetStringValue(node, "DBDatabaseName", string.Empty);
            result.DBPassword = GetStringValue(node, "DBPassword", string.Empty);
            result.DBSchema = GetStringValue(node, "DBSchema", string.Empty);
            result.DBUsername = GetStringValue(node, "DBUsername", string.Empty);
            result.ServiceNameOrSIDValue = GetStringValue(node, "ServiceNameOrSIDValue", string.Empty);
            result.ServiceNameOrSIDType = GetStringValue(node, "ServiceNameOrSIDType", string.Empty);
            result.Port = GetIntValue(node, "Port", 0);
            result.DocumentsRepoPath = GetStringValue(node, "DocumentsRepoPath", string.Empty);
            result.RepoFolderCountArchitecture = GetIntValue(node, "RepoFolderCountArchitecture", 512);
            result.TimeZoneInfoId = GetStringValue(node, "TimeZoneInfoId", string.Empty);
            result.DocushareVersion = GetStringValue(node, "DocushareVersion", "7.5");
            // UseDbToExportDocument, ShowDocushareStatusUpdate, UseFilenNameForName,
            // UseTitleForName and ExportedWikiPageLibraryList are not read from the XML, so they
            // come back with the values from the constructor and field initializers.
            return result;
        }

        /// <summary>
        /// Gets the string value from xmlNode
        /// </summary>
        /// <param name="node">xmlnode</param>
        /// <param name="name">name attribute</param>
        /// <param name="defaultVal">default value incase if the name does not exists</param>
        /// <returns></returns>
        private static string GetStringValue(System.Xml.XmlNode node, string name, string defaultVal)
        {
            // node.Attributes is null for nodes that are not elements, so node must be an element.
            // An attribute takes precedence over a child element of the same name even when its
            // value is empty, and in that case an empty string is returned.
            System.Xml.XmlAttribute attribute = node.Attributes[name];
            if (attribute != null)
            {
                return attribute.Value;
            }
            // The name is used as a relative XPath, so it matches the first direct child element
            // with that name. InnerText joins all the text beneath it, so <Port>8080</Port> gives
            // "8080".
            System.Xml.XmlNode xmlNode = node.SelectSingleNode(name); 
            if (xmlNode != null)
            {
                return xmlNode.InnerText;
            }
            return defaultVal;
        }

        /// <summary>
        /// Gets the int value from xmlNode
        /// </summary>
        /// <param name="node">xmlnode</param>
        /// <param name="name">name attribute</param>
        /// <param name="defaultVal">default value incase if the name does not exists</param>
        /// <returns></returns>
        private static int GetIntValue(System.Xml.XmlNode node, string name, int defaultVal)
        {
            int result;
            System.Xml.XmlAttribute attr = node.Attributes[name];
            if (attr != null)
            {
                string str = attr.Value;
                // Unlike GetStringValue, an empty attribute counts as missing and the child
                // element is tried next. A non-empty attribute that fails to parse returns
                // defaultVal without looking at the child element.
                if (!string.IsNullOrEmpty(str))
                {
                    return int.TryParse(str, out result) ? result : defaultVal;
                }
            }
            System.Xml.XmlNode childNode = node.SelectSingleNode(name);
            if (childNode != null)
            {
                // int.TryParse uses the current culture and allows surrounding white space, so "
                // 42 " yields 42. "42.0", "abc" or a value above Int32.MaxValue yields defaultVal.
                return int.TryParse(childNode.InnerText, out result) ? result : defaultVal;
            }
            return defaultVal;
        }

        /// <summary>
        /// Gets the boolean value from xmlNode
        /// </summary>
        /// <param name="node">xmlnode</param>
        /// <param name="name">name attribute</param>
        /// <param name="defaultVal">default value incase if the name does not exists</param>
        /// <returns></returns>
        private static bool GetBoolValue(System.Xml.XmlNode node, string name, bool defaultVal)
        {
            bool result;
            System.Xml.XmlAttribute attr = node.Attributes[name];
            if (attr != null)
            {
                string str = attr.Value;
                if (!string.IsNullOrEmpty(str))
                {
                    // bool.TryParse ignores case and surrounding white space, so "TRUE" and "
                    // false " parse, but "1", "0" and "yes" do not and give defaultVal. For
                    // ExportCalendars="1" the result is therefore true, the fallback passed for
                    // that flag.
                    return bool.TryParse(str, out result) ? result : defaultVal;
                }
            }
            System.Xml.XmlNode childNode = node.SelectSingleNode(name);
            if (childNode != null)
            {
                return bool.TryParse(childNode.InnerText, out result) ? result : defaultVal;
            }
            return defaultVal;
        }
    }
}
