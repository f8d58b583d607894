namespace SqlAudit {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Xml.Serialization;

    /// <summary>
    /// Serializable version of a System.Collections.Generic.SortedDictionary object
    /// </summary>
    /// <typeparam name="TKey">Specifies the type used as the object's key</typeparam>
    /// <typeparam name="TValue">Specifies the type used as the object's value</typeparam>
    [Browsable(true)]
    [Localizable(true)]
    [XmlRoot("dictionary")]
    public class SerializableDictionary<TKey, TValue>
        : SortedDictionary<TKey, TValue>, IXmlSerializable {
        #region IXmlSerializable Members
        /// <summary>
        /// Gets an System.Xml.Schema.XmlSchema used to describe an object. This method is reserved and should not be used.
        /// </summary>
        /// <returns>An System.Xml.Schema.XmlSchema that describes the XML representation of the object that is produced by the System.Xml.Serialization.IXmlSerializable.WriteXml(System.Xml.XmlWriter) method and consumed by the System.Xml.Serialization.IXmlSerializable.ReadXml(System.Xml.XmlReader) method
        /// </returns>
        public System.Xml.Schema.XmlSchema GetSchema() {
            return null;
        }

        /// <summary>
        /// Generates an object from its XML representation.
        /// </summary>
        /// <param name="reader">System.Xml.XmlReader stream from which the object is deserialized.</param>
        public void ReadXml(System.Xml.XmlReader reader) {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            // IsEmptyElement must be read before Read() moves past the start tag; an empty
            // "<dictionary/>" has no end tag, so the method returns before any ReadEndElement.
            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();

            if (wasEmpty) {
                return;
            }

            // Each pass reads one "<item><key>..</key><value>..</value></item>" group, ending at
            // the dictionary's closing tag.
            while (reader.NodeType != System.Xml.XmlNodeType.EndElement) {
                reader.ReadStartElement("item");

                reader.ReadStartElement("key");
                TKey key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();

                reader.ReadStartElement("value");
                TValue value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();

                // Add throws ArgumentException on a duplicate key, so XML that repeats a key fails
                // partway through reading.
                this.Add(key, value);

                reader.ReadEndElement();
                // MoveToContent skips whitespace between items so the EndElement check sees the
                // next real node.
                reader.MoveToContent();
            }
            // Consumes the wrapper end tag so the reader is left after this element for the
            // enclosing serializer.
            reader.ReadEndElement();
        }

        /// <summary>
        /// Converts an object into its XML representation.
        /// </summary>
        /// <param name="writer">System.Xml.XmlWriter stream to which the object is serialized.</param>
        public void WriteXml(System.Xml.XmlWriter writer) {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            // Keys come out in SortedDictionary order, so the written items are always sorted by
            // key whatever the insertion order was.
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
        #endregion
    }

    /// <summary>
    /// Collection to hold AuditIndex objects. 
    /// The AuditIndex.IndexName is the collection key
    /// </summary>
    [Serializable]
    public class AuditIndexCollection :
        SerializableDictionary<String, AuditIndex> {
    }
}
