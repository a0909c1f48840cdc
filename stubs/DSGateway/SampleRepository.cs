/*
 * Stand-in for the repository server behind the COM gateway: a local sample repository read from
 * sample-repository.xml (or the file the DOCUSHARE_REPOSITORY variable names). Its address
 * attribute is the server address it answers to; its elements are the server's objects, each with
 * a handle such as Collection-1, and its users log on with their name and password.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace DSGATEWAYLib
{
    public class SampleRepository
    {
        public const int StatusSuccess = 0;
        public const int StatusLogonFailed = -101;
        public const int StatusNotLoggedOn = -102;
        public const int StatusModuleNotFound = -203;
        public const int StatusServerNotFound = -500;

        private static readonly Dictionary<string, int> TypeNums = new Dictionary<string, int>
        {
            { "repository", 1 }, { "collection", 2 }, { "document", 3 }, { "version", 4 }, { "url", 7 },
            { "calendar", 5 }, { "bulletinboard", 6 }, { "bulletin", 8 }, { "event", 10 },
            { "workspace", 20 }, { "wiki", 21 }, { "weblog", 22 }, { "wikipage", 34 },
            { "user", 11 }, { "group", 12 }, { "mailmessage", 19 }
        };

        private static readonly Dictionary<string, string> TypeNames = new Dictionary<string, string>
        {
            { "repository", "Server" }, { "url", "URL" }, { "mailmessage", "MailMessage" }, { "bulletinboard", "BulletinBoard" }, { "wikipage", "WikiPage" }
        };

        private readonly XElement _root;

        private SampleRepository(XElement root)
        {
            _root = root;
        }

        public string Address => (string)_root.Attribute("address");

        /// <summary>Major version in the high 16 bits, minor in the low ones, as the server reports it.</summary>
        public int Version
        {
            get
            {
                var parts = ((string)_root.Attribute("version") ?? "7.0").Split('.');
                return (int.Parse(parts[0]) << 16) | int.Parse(parts[1]);
            }
        }

        public static string FilePath =>
            Environment.GetEnvironmentVariable("DOCUSHARE_REPOSITORY")
            ?? Path.Combine(Path.GetDirectoryName(typeof(SampleRepository).Assembly.Location), "sample-repository.xml");

        /// <summary>The repository answering at the address, or null when none does.</summary>
        public static SampleRepository At(string address)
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

        public static bool IsObject(XElement element) => TypeNums.ContainsKey(element.Name.LocalName);

        public static int TypeNum(XElement element) => TypeNums[element.Name.LocalName];

        public static string TypeName(XElement element) =>
            TypeNames.TryGetValue(element.Name.LocalName, out var name) ? name : char.ToUpper(element.Name.LocalName[0]) + element.Name.LocalName.Substring(1);

        /// <summary>The object with the handle; "Server" is the repository itself.</summary>
        public XElement Find(string handle)
        {
            if (handle == "Server")
                return _root;
            var parts = handle.Split('/');
            var element = _root.Descendants().Where(IsObject).FirstOrDefault(e => (string)e.Attribute("handle") == parts[0]);
            if (element != null && parts.Length > 1)
                element = element.Elements("version").FirstOrDefault(v => (string)v.Attribute("num") == parts[1]);
            return element;
        }

        /// <summary>0 for a user of the repository with that password and a domain it has (or none), else the HTTP status.</summary>
        public int Logon(string userName, string password, string domain, out string user)
        {
            var match = _root.Elements("user").FirstOrDefault(u => (string)u.Attribute("username") == userName && (string)u.Attribute("password") == password);
            user = (string)match?.Attribute("handle");
            bool knownDomain = string.IsNullOrEmpty(domain) || _root.Elements("domain").Any(d => (string)d.Attribute("name") == domain);
            return match != null && knownDomain ? 0 : 401;
        }

        public int Answer(string method, string uri, string body, ContentData response, string authToken)
        {
            if (method == "POST" && uri == "PROPFIND/Server" && (body ?? "").Contains("<domains/>"))
            {
                var domains = _root.Elements("domain").Select(d => new XElement("domain", (string)d.Attribute("name")));
                response.Text = Multistatus(new XElement("domains", domains)).ToString();
                return StatusSuccess;
            }
            if (method == "POST" && uri.StartsWith("PROPFIND/"))
            {
                if (authToken == null)
                    return StatusNotLoggedOn;
                var element = Find(uri.Substring("PROPFIND/".Length));
                if (element == null)
                    return (int)DSITEMENUMLib.DSERRORCODE.NOT_FOUND;
                var asked = XElement.Parse(body).Descendants("prop").Elements().Select(e => e.Name.LocalName);
                response.Text = Multistatus(asked.Select(name => Property(element, name)).ToArray()).ToString();
                return StatusSuccess;
            }
            return StatusModuleNotFound;
        }

        private static XElement Multistatus(params object[] props) =>
            new XElement("multistatus", new XElement("response", new XElement("propstat", new XElement("prop", props))));

        /// <summary>
        /// The acl is built from the object's ace elements; other properties are its attributes or
        /// child elements, and a property the object does not have is left out.
        /// </summary>
        private static XElement Property(XElement element, string name)
        {
            if (name != "acl")
                return element.Element(name) == null && element.Attribute(name) == null ? null
                    : new XElement(name, element.Element(name)?.Nodes() ?? (object)(string)element.Attribute(name));
            return new XElement("acl", element.Elements("ace").Select(ace => new XElement("ace",
                new XElement("principal", new XElement("dsref", new XAttribute("handle", (string)ace.Attribute("principal")))),
                new[] { "readers", "writers", "managers" }.Where(r => (string)ace.Attribute(r) == "1").Select(r => new XElement(r)))));
        }
    }
}
