/*
 * Shared helpers of the export host: XML (de)serialization of option objects and the protection
 * of the passwords kept in them.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Talnelio.Common
{
    public static class Utils
    {
        public static string SerializeToXml(object value)
        {
            var namespaces = new XmlSerializerNamespaces();
            namespaces.Add(string.Empty, string.Empty);
            using (var writer = new StringWriter())
            {
                using (var xml = XmlWriter.Create(writer, new XmlWriterSettings { OmitXmlDeclaration = true, Indent = true }))
                {
                    new XmlSerializer(value.GetType()).Serialize(xml, value, namespaces);
                }
                return writer.ToString();
            }
        }

        public static object DeserializeFromXml(string xml, Type type)
        {
            using (var reader = new StringReader(xml))
            {
                return new XmlSerializer(type).Deserialize(reader);
            }
        }

        /// <summary>Protects the text for the current user; DecryptString gives it back.</summary>
        public static string EncryptString(string text)
        {
            byte[] data = ProtectedData.Protect(Encoding.UTF8.GetBytes(text ?? string.Empty), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(data);
        }

        public static string DecryptString(string text)
        {
            byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(text ?? string.Empty), null, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(data);
        }
    }
}
