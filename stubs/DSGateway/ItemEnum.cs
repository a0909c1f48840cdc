/*
 * Stand-in for the repository's COM item library (DSITEMENUMLib): an item object is one element
 * of the local sample repository (see SampleRepository). Loading reads its attributes, loading
 * children lists its child elements, downloading writes its content to the path given as Name.
 * Only the members the exporter calls are here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using DSGATEWAYLib;

namespace DSITEMENUMLib
{
    public enum DSDownloadIOFlagsEnum { dsDownloadDefault = 0 }

    /// <summary>Type numbers an item reports; the names are the library's own.</summary>
    public enum BaseTypeNumType
    {
        DSCOLLECTION_TYPE = 1, COLLECTION_TYPE = 2, ITEM_TYPE = 3, CALENDAR_TYPE = 5, DSDISCUSSION_TYPE = 6,
        DSUSER_TYPE = 11, DSGROUP_TYPE = 12, GROUP_TYPE = 13, WORKSPACE_TYPE = 20, WIKI_TYPE = 21, WEBLOG_TYPE = 22
    }

    [Flags]
    public enum CoreProps { Security = 0x2000 }

    public enum DSCALLOPTIONS { ALLOW_PARTIAL = 0x40, ALLOW_PARTIAL2 = 0x80, ADMIN_ACCESS = 0x10000 }

    public enum DSGATEWAYMODE { ADMIN_ACCESS = 0x10000, IGNORE_DEFAULT_EXCLUSIONS = 0x20000 }

    public enum _DSGatewayMode { dsgwNoStatus = 1, dsgwReportStructureMetadata = 0x100 }

    public enum _EnumChildrenConstants { dsEnumChildrenAll = 14 }

    public enum DSERRORCODE { NOT_FOUND = -404, NOT_SUPPORTED_ON_OBJTYPE = -405 }

    public interface IEnumObj
    {
        int Length { get; }
        int NextPos { get; }
        IItemObj nextItem { get; }
        void reset();
        void Sort(int field, int descending);
    }

    public interface IPropValue
    {
        object value { get; }
    }

    public interface IEnumPropValues : IEnumerable
    {
        int Length { get; }
        IPropValue get_item(int index);
    }

    public interface IItemObj
    {
        string Handle { get; }
        int HandleNum { get; }
        string Name { get; set; }
        string Title { get; }
        string Type { get; }
        string typeId { get; }
        int TypeNum { get; }
        string BaseType { get; }
        int BaseTypeNum { get; }
        int ParentTypeNum { get; }
        bool IsCustomType { get; }
        string Description { get; }
        string Summary { get; }
        string Abstract { get; }
        string Keywords { get; }
        string Author { get; }
        string Owner { get; }
        int OwnerNum { get; }
        string ModifiedBy { get; }
        int ModifiedByNum { get; }
        int LockedByNum { get; }
        DateTime TimeCreated { get; }
        DateTime TimeModified { get; }
        DateTime ExpirationDate { get; }
        string Filename { get; }
        string ValidatedFileName { get; }
        int Length { get; }
        string MimeType { get; }
        int VersionNum { get; }
        int HighestVersionUsed { get; }
        int MaxVersions { get; }
        string URL { get; }
        string Comment { get; }
        int IsRecord { get; }
        int IsDeclareReady { get; }
        int Options { get; set; }
        int DSGatewayMode { get; set; }
        int ExcludedProps { get; set; }
        int ExcludedCoreProps { get; set; }
        IItemObj ParentItemObject { get; }
        IXMLDOMDocument XMLDOM { get; }
        void AttachGateway(IGatewayHandler gateway, bool shared);
        int DSLoadProps();
        int DSLoadProps2(ref object version);
        int DSLoadChildren();
        IEnumObj EnumObjects(uint filter);
        int DSDownload(int flags);
        object get_CustomProp(string name, int type);
        void set_CustomProp(string name, int type, ref object value);
    }

    /// <summary>One repository object; its data is read when it is loaded through an attached gateway.</summary>
    public class ItemObj : IItemObj
    {
        private readonly SampleRepository _repository;
        private readonly XElement _element;
        private readonly Dictionary<string, object> _customProps = new Dictionary<string, object>();
        private List<IItemObj> _children;
        private bool _attached, _loaded;
        private string _name;

        internal ItemObj(SampleRepository repository, XElement element)
        {
            _repository = repository;
            _element = element;
        }

        private string Attr(string name) => (string)_element.Attribute(name);

        private string Loaded(string name)
        {
            if (!_loaded)
                throw new InvalidOperationException("Properties of " + Handle + " are not loaded.");
            return Attr(name);
        }

        public string Handle => Attr("handle") ?? "Server";
        public int HandleNum => Number(Handle);
        public string Name { get => _name ?? Filename ?? Title; set => _name = value; }
        public string Title => Loaded("title");
        public string Type => SampleRepository.TypeName(_element);
        public string typeId => Type;
        public int TypeNum => SampleRepository.TypeNum(_element);
        public string BaseType => Type;
        public int BaseTypeNum => TypeNum;
        public int ParentTypeNum => _element.Parent == null ? 0 : SampleRepository.TypeNum(_element.Parent);
        public bool IsCustomType => false;
        public string Description => Loaded("description");
        public string Summary => Loaded("summary");
        public string Abstract => Loaded("abstract");
        public string Keywords => Loaded("keywords");
        public string Author => Loaded("author");
        public string Owner => Loaded("owner");
        public int OwnerNum => Number(Loaded("owner"));
        public string ModifiedBy => Loaded("modifiedBy");
        public int ModifiedByNum => Number(Loaded("modifiedBy"));
        public int LockedByNum => Number(Loaded("lockedBy"));
        public DateTime TimeCreated => DateTime.Parse(Loaded("created") ?? "1970-01-01");
        public DateTime TimeModified => Date(Loaded("modified"));
        /// <summary>The server's unset date, 30 December 1899, when the object does not expire.</summary>
        public DateTime ExpirationDate => Date(Loaded("expires"));
        public string Filename => Loaded("filename") ?? (_element.Name == "version" ? (string)_element.Parent.Attribute("filename") : null);
        public string ValidatedFileName => Filename ?? Title;
        public int Length => Encoding.UTF8.GetByteCount(Content ?? "");
        public string MimeType => Filename == null ? null : System.Web.MimeMapping.GetMimeMapping(Filename);
        public int VersionNum => _element.Name == "version" ? (int)_element.Attribute("num") : HighestVersionUsed;
        public int HighestVersionUsed => _element.Elements("version").Select(v => (int)v.Attribute("num")).DefaultIfEmpty(0).Max();
        public int MaxVersions => (int?)_element.Attribute("maxVersions") ?? 0;
        public string URL => Attr("url") ?? _repository.Address + "dsweb/View/" + Handle;
        public string Comment => Loaded("comment");
        public int IsRecord => 0;
        public int IsDeclareReady => 0;
        public int Options { get; set; }
        public int DSGatewayMode { get; set; }
        public int ExcludedProps { get; set; }
        public int ExcludedCoreProps { get; set; }
        public IItemObj ParentItemObject => _element.Parent == null ? null : Related(_element.Parent, true);

        /// <summary>Versions carry their properties as XML, as the server hands them out.</summary>
        public IXMLDOMDocument XMLDOM => _element.Name != "version" ? null : new XMLDOMDocument(
            new XElement("props", new XElement("version_number", VersionNum),
                (string)_element.Parent.Attribute("preferred") == (string)_element.Attribute("num") ? new XElement("ispreferred", 1) : null).ToString());

        private string Content => _element.Name == "version" ? _element.Value
            : _element.Elements("version").OrderBy(v => (int)v.Attribute("num")).Select(v => v.Value).LastOrDefault();

        /// <summary>An object reached from this one, attached to the same gateway.</summary>
        private IItemObj Related(XElement element, bool loaded) => new ItemObj(_repository, element) { _attached = true, _loaded = loaded };

        private static int Number(string handle) => string.IsNullOrEmpty(handle) ? 0 : int.Parse(handle.Substring(handle.LastIndexOf('-') + 1));

        private static DateTime Date(string text) => string.IsNullOrEmpty(text) ? new DateTime(1899, 12, 30) : DateTime.Parse(text);

        public void AttachGateway(IGatewayHandler gateway, bool shared)
        {
            _attached = gateway != null && gateway.DSAccessData.AuthToken != null;
        }

        public int DSLoadProps()
        {
            if (!_attached)
                return SampleRepository.StatusNotLoggedOn;
            _loaded = true;
            foreach (var name in _customProps.Keys.ToList())
                _customProps[name] = _customProps[name] is ItemEnumClass && Attr(name) != null ? new ItemEnumClass(Attr(name)) : (object)Attr(name);
            return 0;
        }

        public int DSLoadProps2(ref object version)
        {
            return DSLoadProps();
        }

        public int DSLoadChildren()
        {
            if (!_attached)
                return SampleRepository.StatusNotLoggedOn;
            _children = _element.Elements().Where(e => SampleRepository.IsObject(e) && e.Name != "user" && e.Name != "group")
                .Select(e => Related(e, false)).ToList();
            return 0;
        }

        /// <summary>16 lists the versions, the group type a group's members, any other filter all children.</summary>
        public IEnumObj EnumObjects(uint filter)
        {
            if (filter == 16)
                return new EnumObj(_element.Elements("version").Select(e => Related(e, true)).ToList());
            if (filter == (uint)BaseTypeNumType.GROUP_TYPE)
                return new EnumObj(_element.Elements("member").Select(m => _repository.Find((string)m.Attribute("handle")))
                    .Where(e => e != null).Select(e => Related(e, true)).ToList());
            if (_children == null)
                DSLoadChildren();
            return new EnumObj(_children ?? new List<IItemObj>());
        }

        /// <summary>Writes the content to the path set as Name.</summary>
        public int DSDownload(int flags)
        {
            if (!_attached)
                return SampleRepository.StatusNotLoggedOn;
            string content = Content;
            if (content == null || _name == null)
                return (int)DSERRORCODE.NOT_SUPPORTED_ON_OBJTYPE;
            File.WriteAllText(_name, content);
            return 0;
        }

        /// <summary>A loaded value, as an int for the long type code 5 and as text otherwise.</summary>
        public object get_CustomProp(string name, int type)
        {
            object value;
            if (!_customProps.TryGetValue(name, out value))
                value = _loaded ? Attr(name) : null;
            return type == 5 && value is string text ? int.Parse(text) : value;
        }

        public void set_CustomProp(string name, int type, ref object value)
        {
            _customProps[name] = value;
        }
    }

    public class EnumObj : IEnumObj
    {
        private List<IItemObj> _items;
        private int _position;

        public EnumObj(List<IItemObj> items)
        {
            _items = items;
        }

        public int Length => _items.Count;
        public int NextPos => _position < _items.Count ? _position + 1 : 0;
        public IItemObj nextItem => _position < _items.Count ? _items[_position++] : null;
        public void reset() { _position = 0; }

        /// <summary>Sorts by version number (32768) or handle number (other fields), descending when asked.</summary>
        public void Sort(int field, int descending)
        {
            Func<IItemObj, int> key = field == 32768 ? (Func<IItemObj, int>)(i => i.VersionNum) : i => i.HandleNum;
            _items = descending != 0 ? _items.OrderByDescending(key).ToList() : _items.OrderBy(key).ToList();
        }
    }

    /// <summary>Holds a value of a property type before it is loaded.</summary>
    public class ItemEnumClass : IEnumPropValues
    {
        private readonly List<IPropValue> _values = new List<IPropValue>();

        public ItemEnumClass() { }

        /// <summary>The values of a multi-valued property, stored comma separated.</summary>
        internal ItemEnumClass(string values)
        {
            _values.AddRange(values.Split(',').Select(v => (IPropValue)new PropValue(v.Trim())));
        }

        public int Length => _values.Count;
        public IPropValue get_item(int index) => _values[index];
        public IEnumerator GetEnumerator() => _values.GetEnumerator();

        private class PropValue : IPropValue
        {
            public PropValue(object value) { this.value = value; }
            public object value { get; }
        }
    }
}
