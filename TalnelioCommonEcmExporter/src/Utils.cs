/*
 * Shared helpers of the export host: XML (de)serialization of option objects and the protection
 * of the passwords kept in them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;

namespace Talnelio.Common
{
    public static class Utils
    {
        public static string SerializeToXml(object value)
        {
            var namespaces = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace stops XmlSerializer from adding its
            // xsi and xsd declarations to the root element.
            namespaces.Add(string.Empty, string.Empty);
            using (var writer = new StringWriter())
            {
                // The XmlWriter is disposed before writer.ToString is read, which flushes its
                // buffered output into the StringWriter.
                using (var xml = XmlWriter.Create(writer, new XmlWriterSettings { OmitXmlDeclaration = true, Indent = true }))
                {
                    // Uses the runtime type, so a derived options class serializes its own
                    // members; a null value throws at GetType.
                    new XmlSerializer(value.GetType()).Serialize(xml, value, namespaces);
                }
                return writer.ToString();
            }
        }

        public static object DeserializeFromXml(string xml, Type type)
        {
            using (var reader = new StringReader(xml))
            {
                // The root element must match the type; otherwise XmlSerializer throws
                // InvalidOperationException.
                return new XmlSerializer(type).Deserialize(reader);
            }
        }

        public static string UrlDecode(string text)
        {
            return System.Net.WebUtility.UrlDecode(text);
        }

        public static string ClearHtmlTags(string text)
        {
            // Deletes each run from < to the next >: "a <b>bold</b> word" becomes "a bold word";
            // entities such as &amp; are left undecoded.
            return text == null ? null : Regex.Replace(text, "<[^>]*>", string.Empty);
        }

        /// <summary>Protects the text for the current user; DecryptString gives it back.</summary>
        public static string EncryptString(string text)
        {
            // DPAPI in current-user scope means only the same Windows account can unprotect the
            // text; null is protected as the empty string, and the result is Base64.
            byte[] data = ProtectedData.Protect(Encoding.UTF8.GetBytes(text ?? string.Empty), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(data);
        }

        public static string DecryptString(string text)
        {
            // Input that is not Base64 throws FormatException; data protected by another account
            // throws CryptographicException.
            byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(text ?? string.Empty), null, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(data);
        }
    }

    public static class FileUtil
    {
        /// <summary>
        /// The separators and wildcards are added to the platform's list explicitly, so they are
        /// replaced even where that list lacks them.
        /// </summary>
        private static readonly char[] InvalidChars = Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).ToArray();

        /// <summary>Replaces the characters a file name may not hold with underscores.</summary>
        public static string GetValidFileSystemName(string name)
        {
            // Trimming happens after replacement: " a:b " becomes "a_b", and null gives an empty
            // string.
            return new string((name ?? string.Empty).Select(c => InvalidChars.Contains(c) ? '_' : c).ToArray()).Trim();
        }
    }

    public static class XmlUtils
    {
        /// <summary>The descendants of the node with the name, in document order.</summary>
        public static List<XmlNode> GetAllNodesByName(XmlNode node, string name)
        {
            var nodes = new List<XmlNode>();
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.Name == name)
                    nodes.Add(child);
                // Depth-first in document order; the children of a matching node are searched too,
                // so nested nodes with the same name are all returned, but the starting node
                // itself never is.
                nodes.AddRange(GetAllNodesByName(child, name));
            }
            return nodes;
        }

        public static string GetNodeAttrStr(XmlNode node, string attribute)
        {
            // Gives null when the node has no attribute collection, as with a text node, or when
            // the attribute is missing.
            return node.Attributes?[attribute]?.Value;
        }
    }

    public static class MIMEHelper
    {
        public static string GetMimeTypeFromExtension(string extension)
        {
            // A dummy base name is put in front so the mapping depends only on the extension,
            // which must include its dot, as in ".pdf".
            return System.Web.MimeMapping.GetMimeMapping("file" + extension);
        }
    }

    public static class NetworkValidation
    {
        public static bool IsValidUrl(string url)
        {
            Uri uri;
            // Only absolute http and https addresses pass; relative paths and other schemes such
            // as ftp give false.
            return Uri.TryCreate(url, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }
    }

    /// <summary>Loads the bitmaps embedded in the assembly of a type, by file name without extension.</summary>
    public static class EmbeddedResourcesManager
    {
        public static Bitmap GetBitmap(Type type, string name)
        {
            var assembly = type.Assembly;
            // For "Root.Icons.Save.png" the name without extension is "Root.Icons.Save", which
            // ends with ".Save", so GetBitmap(type, "Save") finds it; the comparison is
            // case-sensitive, and the first match wins.
            string resource = assembly.GetManifestResourceNames()
                .FirstOrDefault(r => Path.GetFileNameWithoutExtension(r).EndsWith("." + name) || Path.GetFileNameWithoutExtension(r) == name);
            if (resource == null)
                throw new FileNotFoundException("No embedded bitmap " + name + " in " + assembly.GetName().Name);
            using (var stream = assembly.GetManifestResourceStream(resource))
                return new Bitmap(stream);
        }
    }

    /// <summary>Export options the host shares between its pages: the daily auto pause and resume times.</summary>
    public static class Options
    {
        public static string OptionExporterOptionPause { get; set; }
        public static string OptionExporterOptionResume { get; set; }
        public static bool OptionExportOptionUseAutoPauseAndResume { get; set; }
    }
}

namespace Talnelio.Common.Branding
{
    public static class Branding
    {
        public const string CompanyName = "Talnelio";
    }
}
