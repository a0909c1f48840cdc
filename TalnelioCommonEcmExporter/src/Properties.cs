/*
 * The export model's properties: a Property carries an id, a title, a type and, for list types,
 * its choices; a PropertySet groups the properties that items of one type carry.
 */
using System.Collections.Generic;
using System.Linq;

namespace Talnelio.Common.EcmExporter
{
    public enum PropertyType
    {
        Unknown, String, StringMulti, Text, WebText, Number, Integer, Long, Decimal, Double, Boolean,
        Date, DateTime, Choice, Choices, ChoiceSingle, MultiChoiceMulti, VList, Owner, User,
        UserOrGroup, Url, XML, WebApplication, Custom
    }

    public class Property
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public PropertyType PropertyType { get; set; }
        public bool IsRequired { get; set; }
        public bool Restricted { get; set; }
        public List<object> Choices { get; }

        /// <summary>
        /// A property built with choices is restricted to them; this overload always passes
        /// isRequired as false.
        /// </summary>
        public Property(string id, string title, PropertyType propertyType, object[] choices = null)
            : this(id, title, propertyType, false, choices)
        {
        }

        public Property(string id, string title, PropertyType propertyType, bool isRequired, object[] choices)
        {
            Id = id;
            Title = title;
            PropertyType = propertyType;
            IsRequired = isRequired;
            // The choices are copied into a new list, so later changes to the passed array do not
            // reach Choices; null gives an empty list.
            Choices = new List<object>(choices ?? new object[0]);
            // Restriction depends only on an array being passed: new object[0] gives Restricted
            // true with no choices, while null gives false.
            Restricted = choices != null;
        }

        public override string ToString() => Title;
    }

    public class PropertySet
    {
        /// <summary>
        /// Keeps the properties in the order they were first added.
        /// </summary>
        private readonly List<Property> _properties = new List<Property>();

        public string Id { get; }
        public string Title { get; }
        /// <summary>True for the sets of containers (folders), false for the sets of items.</summary>
        public bool IsFolderSet { get; }
        public Property DisplayNameProperty { get; set; }
        public IList<Property> Properties => _properties;

        public PropertySet(string id, string title, bool isFolderSet)
        {
            Id = id;
            Title = title;
            IsFolderSet = isFolderSet;
        }

        public void AddProperty(Property property)
        {
            // Duplicates are found by Id ignoring case and the first one is kept: adding "title"
            // after "Title" changes nothing. A null property is ignored.
            if (property != null && !Contains(property.Id))
            {
                _properties.Add(property);
            }
        }

        /// <summary>
        /// Null elements are skipped by AddProperty, but a null sequence throws when foreach
        /// starts.
        /// </summary>
        public void AddProperties(IEnumerable<Property> properties)
        {
            foreach (var property in properties)
                AddProperty(property);
        }

        public bool Contains(string propertyId) => GetPropertyById(propertyId) != null;

        public bool Contains(Property property) => property != null && Contains(property.Id);

        /// <summary>
        /// Returns the first match by Id ignoring case. Because string.Equals treats two nulls as
        /// equal, a null id finds a property whose Id is null.
        /// </summary>
        public Property GetPropertyById(string propertyId) =>
            _properties.FirstOrDefault(p => string.Equals(p.Id, propertyId, System.StringComparison.OrdinalIgnoreCase));
    }
}
