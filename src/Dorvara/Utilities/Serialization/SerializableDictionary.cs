/*
 * Implements a Dictionary that serializes itself to XML as a sequence of item elements. Each item
 * holds a key element and a value element, whose contents come from XmlSerializer instances built
 * per call for TKey and TValue. ReadXml adds to the existing entries, so a key that is already
 * present, or repeated in the XML, throws.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using Dorvara.Annotations;

namespace Dorvara.Utilities.Serialization
{
	[Serializable]
	class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
		public SerializableDictionary([NotNull] IEnumerable<KeyValuePair<TKey, TValue>> pairs)
		{
			if (pairs == null)
				throw new ArgumentNullException("pairs");
        
			foreach (var item in pairs)
				this.Add(item.Key, item.Value);
        }

		#region IXmlSerializable Members

		public System.Xml.Schema.XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(System.Xml.XmlReader reader)
		{
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

			// IsEmptyElement must be read before Read() moves past the start tag; an empty element
			// has no end tag, so the final ReadEndElement would fail.
			bool wasEmpty = reader.IsEmptyElement;
			reader.Read();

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
				// Skips whitespace so the loop test sees either the next item or the wrapper's end
				// tag.
				reader.MoveToContent();
			}
			reader.ReadEndElement();
		}

		public void WriteXml(System.Xml.XmlWriter writer)
		{
			XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
			XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

			// Writes only the item children; the caller writes the wrapping element.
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
