/*
 * The export model's security: a Permission is one access bit, a Role a named set of them.
 */
using System.Linq;
using System.Xml;

namespace Talnelio.Common.EcmExporter
{
    public class Permission
    {
        public string Id { get; }
        public string Name { get; }
        public string Description { get; }
        public ulong Mask { get; }

        public Permission(string id, string name, string description, ulong mask)
        {
            Id = id;
            Name = name;
            Description = description;
            Mask = mask;
        }
    }

    public class Role
    {
        public string Id { get; }
        public string Name { get; }
        public string Description { get; }
        public Permission[] Permissions { get; }
        public ulong Mask => Permissions.Aggregate(0UL, (mask, p) => mask | p.Mask);

        public Role(string id, string name, string description, Permission[] permissions)
        {
            Id = id;
            Name = name;
            Description = description;
            Permissions = permissions ?? new Permission[0];
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("role");
            writer.WriteAttributeString("id", Id);
            writer.WriteAttributeString("name", Name);
            writer.WriteAttributeString("description", Description);
            writer.WriteAttributeString("mask", Mask.ToString());
            foreach (Permission permission in Permissions)
            {
                writer.WriteStartElement("permission");
                writer.WriteAttributeString("id", permission.Id);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
    }
}
