/*
 * A Dictionary that XmlSerializer can handle through IXmlSerializable. WriteXml emits one item
 * element per entry, with nested key and value elements holding the XmlSerializer output for TKey
 * and TValue. ReadXml reads that same layout back and adds each pair.
 */
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Talnelio.Common.EcmDocuShareExporter
{
  [XmlRoot("dictionary")]
  public class SerializableDictionary<TKey, TValue> 
      : Dictionary<TKey, TValue>, IXmlSerializable

  {
    public XmlSchema GetSchema() { return (null); }

    public void ReadXml(XmlReader reader)
    {
      XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
      XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

      // The wrapper's start tag is consumed first; an empty wrapper such as <dictionary/> has no
      // end tag, so returning here avoids reading past it.
      bool wasEmpty = reader.IsEmptyElement;
      reader.Read();

      if (wasEmpty) return;

      while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
      {
        reader.ReadStartElement("item");

        reader.ReadStartElement("key");
        TKey key = (TKey)keySerializer.Deserialize(reader);
        reader.ReadEndElement();

        reader.ReadStartElement("value");
        TValue value = (TValue)valueSerializer.Deserialize(reader);
        reader.ReadEndElement();

        // Add throws on a repeated key, and entries already in the dictionary are kept, since
        // nothing is cleared before reading.
        this.Add(key, value);

        reader.ReadEndElement();
        reader.MoveToContent();
      }
      reader.ReadEndElement();
    }
    
    public void WriteXml(XmlWriter writer)
    {
      XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
      XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

      foreach (TKey key in this.Keys)
      {
        writer.WriteStartElement("item");

        writer.WriteStartElement("key");
        keySerializer.Serialize(writer, key);
        writer.WriteEndElement();

        writer.WriteStartElement("value");
        TValue value = this[key];
        valueSerializer.Serialize(writer, value);
        writer.WriteEndElement();

        writer.WriteEndElement();
      }
    }
  }
}
