/*
 * Holds one stamp as a StampType plus a string-to-string property map, and reads and writes it as
 * a StampData XML element. ReadXml advances the reader until the StampData end tag and stores each
 * child element's text under that element's name. WriteXml emits the type as an integer attribute
 * and each property as a child element. ReadXml does not read StampType back, so StampDataEntity
 * reads that attribute itself. The FilePath property is handled differently: GetProperty rebuilds
 * it under the configured RootSaveDirectoryPath instead of returning the stored text.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Core;

namespace DigiRakuCore
{
    public class StampData : IXmlSerializable
    {
        private Dictionary<string, string> properties;
        const string TABLE_NAME = "StampData";

        const string key_filepath = "FilePath";
        
        public StampTypeEnum StampType { set; get; }
        public StampData()
        {
            // A new stamp is Text until StampType is set, which LoadStampData does from the XML
            // attribute.
            this.StampType = StampTypeEnum.Text;
            this.properties = new Dictionary<string, string>();
            return;
        }

        public bool ContainsKey(string key)
        {
            return properties.ContainsKey(key);
        }

        public string GetProperty(string key)
        {
            // FilePath never comes back as stored; every read goes through getFilePath, which
            // relocates it under the configured root.
            if (key == key_filepath)
            {
                return getFilePath();
            }
            else
            {
                if (properties.ContainsKey(key))
                {
                    return this.properties[key];
                }
                else
                {
                    // A missing key gives an empty string rather than null or an exception, so
                    // callers that compare values treat absent and empty alike.
                    return string.Empty ;
                }
            }
        }

        /// <summary>
        /// FilePathを返す
        /// </summary>
        /// <returns></returns>
        string getFilePath()
        {
            if (this.properties.ContainsKey(key_filepath))
            {
                //タブレット用のスタンプのフォルダを変換したいので，読み込み先を再設定(Excel出力ファイル名_用途|使用者)
                var fullPath = new FileInfo(properties[key_filepath]);

                //フルパスからファイル名を抜き取る
                string fileName = fullPath.Name;

                // Only the last three folder names and the file name are kept. Example: a stored
                // C:\a\b\c\d\x.png with root R becomes R\b\c\d\x.png.
                string userName_Category_operation_ExcelName_sheetName = fullPath.Directory.Name;
                string userName_Category_operation_ExcelName = fullPath.Directory.Parent.Name;
                string userName_Category_Operation = fullPath.Directory.Parent.Parent.Name;

                //新しくファイルパスを作成
                string exStampFolderPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                
                // Path.Combine skips an empty root, so when the setting is unset the result is the
                // relative path b\c\d\x.png.
                return Path.Combine(exStampFolderPath, userName_Category_Operation,
                    userName_Category_operation_ExcelName, userName_Category_operation_ExcelName_sheetName, fileName);
            }
            return string.Empty;
        }

        public void AddProperty(string key, string value)
        {
            // Dictionary.Add throws ArgumentException if the key already exists, so each key can
            // be added only once.
            properties.Add(key, value);
            return;
        }

        #region IXmlSerializable メンバ
        /// <summary>
        /// XMLから読み込むのに使うメソッド
        /// </summary>
        /// <returns>常にnull</returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// XMLから読み込むのに使うメソッド
        /// </summary>
        /// <param name="reader"></param>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            //---属性の読み込み---
            string propertyLocalName = "";

            // Reads node by node instead of with ReadElementContentAsString, so nested or unknown
            // elements never stop the loop; only the closing StampData tag or the end of input
            // does.
            while (reader.Read())
            {
                bool breakFlag = false;
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        propertyLocalName = reader.LocalName;
                        break;
                    case XmlNodeType.EndElement:
                        // Stopping at the StampData end tag keeps the reader from running into the
                        // next stamp or the parent element.
                        if (reader.LocalName == TABLE_NAME)
                        {
                            breakFlag = true;
                        }
                        break;
                    case XmlNodeType.Text:
                        // Text is filed under the most recent start tag, so an element with no
                        // text adds no key. A repeated element name throws, because Dictionary.Add
                        // rejects duplicates.
                        properties.Add(propertyLocalName, reader.Value);
                        break;
                    default:
                        break;
                }
                if (breakFlag)
                {
                    break;
                }
            }
        }


        /// <summary>
        /// XMLにして書き出すメソッド
        /// </summary>
        /// <param name="writer"></param>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement(TABLE_NAME);
            // The enum is written as its integer, which LoadStampData turns back with
            // Convert.ToInt32.
            writer.WriteAttributeString("StampType", ((int)this.StampType).ToString());
            writer.WriteWhitespace("\n");
            foreach (string key in properties.Keys)
            {
                writer.WriteElementString(key, properties[key]);
                writer.WriteWhitespace("\n");
            }
            writer.WriteEndElement();
            writer.WriteWhitespace("\n");

            return;
        }
        #endregion
    
        public void WriteXml(StringBuilder strBld)
        {
            // The writer is disposed before anyone reads the builder, and disposing flushes its
            // buffered output into strBld, so ToXmlString sees the whole element.
            using (XmlWriter writer = XmlWriter.Create(strBld))
            {
                WriteXml(writer);
            }
        }

        public string ToXmlString()
        {
            StringBuilder builder = new StringBuilder();
            WriteXml(builder);

            return builder.ToString();
        }
    }
}
