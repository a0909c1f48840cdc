/*
 * Stand-in for the repository server behind the COM gateway: a local sample repository read from
 * sample-repository.xml (or the file the DOCUSHARE_REPOSITORY variable names). Its address
 * attribute is the server address it answers to.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace DSGATEWAYLib
{
    public class SampleRepository
    {
        public const int StatusSuccess = 0;
        public const int StatusModuleNotFound = -203;
        public const int StatusServerNotFound = -500;

        private readonly XElement _root;

        private SampleRepository(XElement root)
        {
            _root = root;
        }

        public static string FilePath =>
            Environment.GetEnvironmentVariable("DOCUSHARE_REPOSITORY")
            ?? Path.Combine(Path.GetDirectoryName(typeof(SampleRepository).Assembly.Location), "sample-repository.xml");

        /// <summary>The repository answering at the address, or null when none does.</summary>
        public static SampleRepository Find(string address)
        {
            if (string.IsNullOrEmpty(address) || !File.Exists(FilePath))
                return null;
            var root = XElement.Load(FilePath);
            Uri wanted, own;
            if (!Uri.TryCreate(address, UriKind.Absolute, out wanted) || !Uri.TryCreate((string)root.Attribute("address"), UriKind.Absolute, out own))
                return null;
            return string.Equals(wanted.Host, own.Host, StringComparison.OrdinalIgnoreCase) && wanted.Port == own.Port
                ? new SampleRepository(root) : null;
        }

        public int Answer(string method, string uri, string body, ContentData response)
        {
            if (method == "POST" && uri == "PROPFIND/Server" && (body ?? "").Contains("<domains/>"))
            {
                var domains = _root.Elements("domain").Select(d => new XElement("domain", (string)d.Attribute("name")));
                response.Text = new XElement("multistatus", new XElement("response", new XElement("propstat",
                    new XElement("prop", new XElement("domains", domains))))).ToString();
                return StatusSuccess;
            }
            return StatusModuleNotFound;
        }
    }
}
