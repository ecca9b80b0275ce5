/*
 * A List<T> that XmlSerializer writes as one <value> element per item, holding the item's ToString
 * text. Reading clears the list and adds each text node converted to T. ToString joins the items
 * with commas.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace Core
{
    public class ListXmlSerializable<T> : List<T>, IXmlSerializable
    {
        #region IXmlSerializable メンバ

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            this.Clear();
            XmlReader innerReader = reader.ReadSubtree();
            while (innerReader.Read())
            {
                if (innerReader.NodeType == XmlNodeType.Text)
                {
                    this.Add((T) Convert.ChangeType(reader.Value, typeof(T)));
                }
            }
            innerReader.Close();
            // After the subtree reader is closed, the outer reader sits on the end element; this
            // Read moves past it so the enclosing deserializer continues at the next node.
            reader.Read();
        }

        public void WriteXml(XmlWriter writer)
        {
            foreach (T item in this)
            {
                writer.WriteStartElement("value");
                writer.WriteString(item.ToString());
                writer.WriteEndElement();
            }
        }

        #endregion

        public override string ToString()
        {
            string ret = "";
            foreach (var item in this)
            {
                ret += item.ToString() + ", ";
            }

            if (ret.Length > 0)
            {
                // Drops the final separator: items 1 and 2 build "1, 2, " and return "1, 2", while
                // an empty list returns "".
                ret = ret.Remove(ret.Length - 2);
            }

            return ret;
        }
    }
}
