using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Daldevel.Utils
{
    /// <summary>
    /// A string dictionary that XmlSerializer writes as a list of item elements.
    /// </summary>
    public class SerializableDictionary : Dictionary<string, string>, IXmlSerializable
    {
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Read first: ReadStartElement moves past a self-closing element, leaving no end
            // element to read.
            var empty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (empty)
            {
                return;
            }

            while (reader.NodeType == XmlNodeType.Element)
            {
                // A repeated key keeps its last value; an item without a key attribute gives a
                // null key, which the indexer rejects.
                this[reader.GetAttribute("key")] = reader.GetAttribute("value");
                // Moves past the whole item, children included.
                reader.Skip();
            }

            reader.ReadEndElement();
        }

        /// <summary>
        /// The serializer writes the outer element; only the items go here.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            foreach (var pair in this)
            {
                writer.WriteStartElement("item");
                writer.WriteAttributeString("key", pair.Key);
                writer.WriteAttributeString("value", pair.Value);
                writer.WriteEndElement();
            }
        }
    }
}
