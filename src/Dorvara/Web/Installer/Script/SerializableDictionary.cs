/*
 * A Dictionary that XmlSerializer can write and read. Each entry is stored as an item element that
 * holds a key element and a value element, and their contents come from separate XmlSerializers
 * for TKey and TValue. The caller writes the enclosing element, and ReadXml consumes it, including
 * its end tag.
 */
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml;

namespace Dorvara.Web.Installer.Script {
	// A dictionary that is serializable
	[XmlRoot("dictionary")]
	public class SerializableDictionary<TKey, TValue>
		: Dictionary<TKey, TValue>, IXmlSerializable {
		public XmlSchema GetSchema() {
			return (null);
		}

		public void ReadXml(XmlReader reader) {
			XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
			XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

			// A self-closing element has no end tag, so reading must stop right after it.
			bool wasEmpty = reader.IsEmptyElement;
			reader.Read();

			if (wasEmpty)
				return;

			while (reader.NodeType != XmlNodeType.EndElement) {
				reader.ReadStartElement("item");

				reader.ReadStartElement("key");
				TKey key = (TKey)keySerializer.Deserialize(reader);
				reader.ReadEndElement();

				reader.ReadStartElement("value");
				TValue value = (TValue)valueSerializer.Deserialize(reader);
				reader.ReadEndElement();

				// Add throws on a duplicate key.
				Add(key, value);

				reader.ReadEndElement();
				// Skips whitespace between items so that the loop test sees either the next item
				// or the closing tag.
				reader.MoveToContent();
			}
			reader.ReadEndElement();
		}

		public void WriteXml(XmlWriter writer) {
			XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
			XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

			foreach (TKey key in this.Keys) {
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
