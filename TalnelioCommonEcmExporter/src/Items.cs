/*
 * The export model's tree: a Folder holds its sub folders and items, an Item carries property
 * values and attachments, a Document is a file (or one of its versions) and a DataItem a list
 * entry without content of its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talnelio.Common.EcmExporter
{
    public enum DocumentType { Document, Version }

    public enum ConditionOperator { Any, NotAny, IsNull, IsNotNull, Equal, NotEqual, GreaterThan, GreaterThanOrEqual, LessThan, LessThanOrEqual, Between }

    /// <summary>A filter's condition and the values it compares with, as the value of a PropertyValuePair.</summary>
    public class FilterValue
    {
        public ConditionOperator Condition { get; set; }
        public object ProcessesValues { get; set; }
    }

    public class PropertyValuePair
    {
        public Property Property { get; set; }
        public object Value { get; set; }
    }

    public class Attachment
    {
        public string Title { get; set; }
        public string FileName { get; set; }
        /// <summary>The repository handle the attachment is downloaded by.</summary>
        public string Id { get; set; }
        /// <summary>Set once the attachment has been downloaded.</summary>
        public string PhysicalPath { get; set; }
    }

    public class EcmView
    {
        public string Name { get; set; }
    }

    public abstract class Item
    {
        private readonly Dictionary<Property, object> _values = new Dictionary<Property, object>();

        protected Item(Folder parent, string name, string href, PropertySet propertySet)
        {
            Parent = parent;
            Name = name;
            Href = href;
            PropertySet = propertySet;
        }

        public Folder Parent { get; }
        public string Name { get; set; }
        public string Href { get; set; }
        private string _id;
        public string Id { get => _id ?? Href; set => _id = value; }
        public string Path => Parent == null ? Name : Parent.Path + "/" + Name;
        public PropertySet PropertySet { get; set; }
        public bool IsLite { get; set; }
        /// <summary>Set for items an exporter makes while it crawls folders rather than items.</summary>
        public bool IsCreatedDuringFolderCrawl { get; set; }
        public List<Attachment> Attachments { get; } = new List<Attachment>();
        public IDictionary<Property, object> PropertyValues => _values;

        public void AddPropertyValue(Property property, object value) => _values[property] = value;

        public void AddAttachment(string title, string fileName, string id) =>
            Attachments.Add(new Attachment { Title = title, FileName = fileName, Id = id });

        public PropertyValuePair GetPropertyValuePair(string idOrTitle) =>
            _values.Where(v => string.Equals(v.Key.Id, idOrTitle, StringComparison.OrdinalIgnoreCase)
                               || string.Equals(v.Key.Title, idOrTitle, StringComparison.OrdinalIgnoreCase))
                   .Select(v => new PropertyValuePair { Property = v.Key, Value = v.Value }).FirstOrDefault();

        public object GetPropertyValue(Property property) =>
            property != null && _values.TryGetValue(property, out var value) ? value : null;

        /// <summary>Finds the value by property id or title, ignoring case.</summary>
        public object GetPropertyValue(string idOrTitle) => GetPropertyValuePair(idOrTitle)?.Value;

        public override string ToString() => Path;
    }

    public class Folder : Item
    {
        public Folder(Folder parent, string name, string href, PropertySet propertySet, AccessControlList acl = null)
            : base(parent, name, href, propertySet)
        {
            Acl = acl;
            parent?.ChildFolders.Add(this);
        }

        public AccessControlList Acl { get; set; }
        /// <summary>Set once the folder has been exported; exporters walk exported ancestors to find cycles.</summary>
        public bool Exported { get; set; }
        public List<Folder> ChildFolders { get; } = new List<Folder>();
        public List<Item> ChildItems { get; } = new List<Item>();
        public bool HasChildFolders => ChildFolders.Count > 0;

        public Folder GetSubfolderByHref(string href) => ChildFolders.FirstOrDefault(f => f.Href == href);

        public Folder GetSubfolderByName(string name) =>
            ChildFolders.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));

        public Item GetChildItemByHref(string href) => ChildItems.FirstOrDefault(i => i.Href == href);

        private bool IsNameUsed(string name) =>
            ChildFolders.Any(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase))
            || ChildItems.Any(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase));

        /// <summary>Gives name when no child uses it, else baseName (n) extension with the first free n.</summary>
        public string GetUnusedName(string name, string baseName, string extension)
        {
            if (!IsNameUsed(name))
                return name;
            for (int n = 1; ; n++)
            {
                string candidate = string.Format("{0} ({1}){2}", baseName, n, extension);
                if (!IsNameUsed(candidate))
                    return candidate;
            }
        }

        /// <summary>Without a base name the extension of name is kept apart, unless excludeExtension says name has none.</summary>
        public string GetUnusedName(string name, string baseName, bool excludeExtension, string extension = null)
        {
            if (extension == null)
                extension = excludeExtension ? string.Empty : System.IO.Path.GetExtension(name);
            if (baseName == null)
                baseName = name.Substring(0, name.Length - extension.Length);
            return GetUnusedName(name, baseName, extension);
        }
    }

    public class Document : Item
    {
        public Document(Folder parent, string name, string href, PropertySet propertySet, string fileName,
            string version, string comment, bool isCheckedOut, bool isMajorVersion, DocumentType documentType = DocumentType.Document)
            : base(parent, name, href, propertySet)
        {
            FileName = fileName;
            Version = version;
            Comment = comment;
            IsCheckedOut = isCheckedOut;
            IsMajorVersion = isMajorVersion;
            DocumentType = documentType;
        }

        public string FileName { get; set; }
        public long Size { get; set; }
        public string Version { get; set; }
        public string Comment { get; set; }
        public bool IsCheckedOut { get; set; }
        public bool IsMajorVersion { get; set; }
        public DocumentType DocumentType { get; }
        public List<Document> Versions { get; } = new List<Document>();
    }

    public class DataItem : Item
    {
        public DataItem(Folder parent, string name, string href, PropertySet propertySet, string uniqueId,
            string parentItemHref, AccessControlList acl = null, bool supportsRecurrence = false)
            : base(parent, name, href, propertySet)
        {
            UniqueId = uniqueId;
            ParentItemHref = parentItemHref;
            Acl = acl;
            SupportsRecurrence = supportsRecurrence;
        }

        public string UniqueId { get; }
        public string ParentItemHref { get; }
        public AccessControlList Acl { get; set; }
        public bool SupportsRecurrence { get; }
    }
}
