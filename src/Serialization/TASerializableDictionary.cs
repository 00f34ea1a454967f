/*
 * Dictionary that XmlSerializer can write and read through IXmlSerializable, under a root element
 * named "dictionary". Each entry is an item element holding a key element and a value element, and
 * each of those contains the key or value serialized by an XmlSerializer for TKey or TValue. For
 * example, a string key "a" becomes <item><key><string>a</string></key>...</item>.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;

namespace Talvitra.Serialization
{
    [XmlRoot("dictionary")]
    public class TASerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        #region IXmlSerializable Members

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Expects the reader on the wrapping start element and consumes everything up to and
        /// including its end element. Entries are added to whatever the dictionary already holds,
        /// and a repeated key makes Add throw.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();

            // An empty element such as <dictionary /> has no separate end element. After the
            // single Read, there is nothing more to consume.
            if (wasEmpty)
                return;
            while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
            {
                reader.ReadStartElement("item");

                reader.ReadStartElement("key");
                TKey key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();

                reader.ReadStartElement("value");
                TValue value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();

                this.Add(key, value);

                reader.ReadEndElement();
                // Skips whitespace between items, so the loop test sees the next item or the
                // closing end element.
                reader.MoveToContent();
            }
            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes only the items. The surrounding root element is written by the caller, such as
        /// XmlSerializer, which matches what ReadXml expects to find around them.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer)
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

        #endregion
    }
}
