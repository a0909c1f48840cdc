/*
 * The export model's security: a Permission is one access bit, a Role a named set of them; users
 * and groups are the entities an access control list grants masks to.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Talnelio.Common.EcmExporter
{
    /// <summary>
    /// Each permission carries its own mask, which Role combines by bitwise OR.
    /// </summary>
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
        /// <summary>
        /// Recomputed on every read: permissions with masks 1, 2 and 4 give 7, and a role with no
        /// permissions gives 0.
        /// </summary>
        public ulong Mask => Permissions.Aggregate(0UL, (mask, p) => mask | p.Mask);

        public Role(string id, string name, string description, Permission[] permissions)
        {
            Id = id;
            Name = name;
            Description = description;
            // Null becomes an empty array, so Mask and WriteXml can loop without null checks.
            Permissions = permissions ?? new Permission[0];
        }

        /// <summary>
        /// Writes one role element whose mask attribute is the combined mask in decimal, with a
        /// permission child for each permission that holds only that permission's id.
        /// </summary>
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

// Users and groups sit in Talnelio.Common so that the exporters' files, which also use
// System.Text.RegularExpressions, find Group here first.
namespace Talnelio.Common
{
    /// <summary>
    /// The rights are separate bits, so they combine by OR: READER | WRITER is 3.
    /// </summary>
    public static class AccessRights
    {
        public const ulong READER = 1;
        public const ulong WRITER = 2;
        public const ulong MANAGER = 4;
    }

    /// <summary>
    /// Group membership tests compare entities by Id, not by reference.
    /// </summary>
    public abstract class SecurityEntity
    {
        public string Id { get; }
        public string Title { get; }

        protected SecurityEntity(string id, string title)
        {
            Id = id;
            Title = title;
        }

        public abstract void WriteXml(XmlWriter writer);
    }

    public class User : SecurityEntity
    {
        public string UserName { get; }
        public string Email { get; }

        public User(string id, string userName, string title, string email) : base(id, title)
        {
            UserName = userName;
            Email = email;
        }

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("user");
            writer.WriteAttributeString("id", Id);
            writer.WriteAttributeString("userName", UserName);
            writer.WriteAttributeString("title", Title);
            writer.WriteAttributeString("email", Email);
            writer.WriteEndElement();
        }
    }

    public class Group : SecurityEntity
    {
        public string Description { get; }
        public List<User> Users { get; } = new List<User>();
        public List<Group> Groups { get; } = new List<Group>();

        public Group(string id, string title, string description) : base(id, title)
        {
            Description = description;
        }

        public void AddUser(User user) { Users.Add(user); }

        public void AddGroup(Group group) { Groups.Add(group); }

        /// <summary>True when entity is a direct or nested member; visited guards cyclic membership.</summary>
        public bool ContainsMember(SecurityEntity entity, HashSet<Group> visited)
        {
            // The set is created on the first call and passed down the recursion, so one search
            // shares a single set.
            visited = visited ?? new HashSet<Group>();
            // A group already seen returns false, so a cycle such as A in B and B in A ends
            // instead of recursing forever, and a group reached by two paths is searched once.
            if (!visited.Add(this))
                return false;
            // Example: group A holds group B, and B holds user u. A.ContainsMember(u, null) finds
            // no u among A's users, and B's Id is not u's Id, so it recurses into B, finds u among
            // B's users and returns true.
            return Users.Any(u => u.Id == entity.Id) || Groups.Any(g => g.Id == entity.Id || g.ContainsMember(entity, visited));
        }

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("group");
            writer.WriteAttributeString("id", Id);
            writer.WriteAttributeString("title", Title);
            writer.WriteAttributeString("description", Description);
            // Users are written before groups, and each member is written only as an id reference,
            // so nested groups' members are not expanded here.
            foreach (SecurityEntity member in Users.Cast<SecurityEntity>().Concat(Groups))
            {
                writer.WriteStartElement("member");
                writer.WriteAttributeString("id", member.Id);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
    }

    public class AccessControlEntry
    {
        public ulong PermissionMask { get; set; }
        public SecurityEntity Entity { get; }
        public string EntityId => Entity.Id;

        public AccessControlEntry(ulong permissionMask, SecurityEntity entity)
        {
            PermissionMask = permissionMask;
            Entity = entity;
        }
    }

    public class AccessControlList
    {
        private readonly List<AccessControlEntry> _entries = new List<AccessControlEntry>();

        /// <summary>
        /// Exposes the live list, so entries added later show up to existing enumerables; entries
        /// keep the order of AddEntry, and duplicates are not merged.
        /// </summary>
        public IEnumerable<AccessControlEntry> Entries => _entries;

        public void AddEntry(AccessControlEntry entry) { _entries.Add(entry); }
    }
}
