/*
 * Wraps a Dictionary so XmlSerializer can write and read it. WriteXml emits one KeyValueItem
 * element per entry, with Key and Value child elements and the namespace declarations suppressed.
 * ReadXml reads those elements back in order until the wrapper's end element, adding each pair.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;

// ディクショナリに見えるシリアライザブル
public class SerializableDictionary<T, U>
: Dictionary<T, U>, IXmlSerializable
{
  public SerializableDictionary() { }

  XmlSchema IXmlSerializable.GetSchema() {
    return null;
  }

  void IXmlSerializable.ReadXml( XmlReader reader ) {
    var serializer = new XmlSerializer( typeof( KeyValueItem ) );
    var isEmpty = reader.IsEmptyElement;
    reader.ReadStartElement();
    // An empty wrapper element has no end element, so returning here keeps ReadEndElement from
    // running.
    if ( isEmpty ) return;
    try {
      while ( reader.NodeType != XmlNodeType.EndElement ) {
        var kv = ( KeyValueItem )serializer.Deserialize( reader );
        // Add throws on a repeated key, so XML with duplicate keys fails to load.
        this.Add( kv.Key, kv.Value );
      }
    } finally {
      reader.ReadEndElement();
    }
  }

  void IXmlSerializable.WriteXml( XmlWriter writer ) {
    var namespaces = new XmlSerializerNamespaces();
    namespaces.Add( string.Empty, string.Empty );
    var serializer = new XmlSerializer( typeof( KeyValueItem ) );
    foreach ( var k in this.Keys ) {
      var kv = new KeyValueItem();
      kv.Key = k;
      kv.Value = this[k];
      serializer.Serialize( writer, kv, namespaces );
    }
  }

  [XmlRoot( "KeyValueItem" )]
  public class KeyValueItem {
    [XmlElement( "Key" )]
    public T Key;
    [XmlElement( "Value" )]
    public U Value;
  }
}
