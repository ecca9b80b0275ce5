/*
 * Wraps one XmlDocument, either loaded from a file or handed over in memory, and reads and writes
 * settings stored as elements named by key, alongside raw XPath queries from the root. SetStringBy
 * marks the document changed. Saving to the loaded path clears that flag, and Dispose writes the
 * file back only while a change is unsaved and a load path exists. The static helpers at the end
 * are independent of any instance and read or write DataSet and DataTable XML with an embedded
 * schema.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;

namespace Core
{
    /// <summary>
    /// 設定ファイル(XML)を読み書きするクラスです。
    /// 形式はルート要素の下にキーごとの子要素を置き、その内容を値とします。
    /// 例: &lt;Settings&gt;&lt;GetDataUnit&gt;SELECT * FROM DATAUNIT&lt;/GetDataUnit&gt;&lt;/Settings&gt;
    /// </summary>
    public class XControler : IDisposable
    {
        private readonly string filePath;
        private readonly XmlDocument xmlDocument;
        /// <summary>
        /// Set by SetStringBy and cleared only by a save to filePath; Dispose checks it to decide
        /// whether to write.
        /// </summary>
        private bool changed = false;
        private bool disposed = false;

        /// <summary>
        /// ファイルを読み込みます。ファイルはメモリに読み込んだ後すぐに閉じるので、ロックは残りません。
        /// ファイルがなければFileNotFoundException、XMLとして読めなければXmlExceptionになります。
        /// </summary>
        public XControler(string filePath)
        {
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("設定ファイルが見つかりません。", filePath);
            }
            this.filePath = filePath;
            xmlDocument = new XmlDocument();
            // FileShare.ReadWrite lets the read succeed while another process holds the file open
            // for writing, and the stream is closed as soon as Load returns.
            using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                xmlDocument.Load(fs);
            }
        }

        /// <summary>
        /// メモリ上のXML文書(変換結果など)をそのまま扱います。ファイルを持たないので、保存は
        /// xmlSave(savePath)で行い、Disposeでは保存しません。
        /// </summary>
        public XControler(XmlDocument xmlDocument)
        {
            this.filePath = null;
            this.xmlDocument = xmlDocument ?? throw new ArgumentNullException(nameof(xmlDocument));
        }

        /// <summary>
        /// 文書中で最初に見つかったkey要素(XPath "//key")の内容を返します。なければdefaultValueを返します。
        /// </summary>
        public string GetStringBy(string key, string defaultValue = "")
        {
            XmlNode node = FindKeyNode(key);
            return node == null ? defaultValue : node.InnerText;
        }

        /// <summary>
        /// key要素の内容を書き換えます。なければルート要素の下に作ります。保存はxmlSaveかDisposeで行います。
        /// </summary>
        public void SetStringBy(string key, string value)
        {
            XmlNode node = FindKeyNode(key);
            if (node == null)
            {
                // The new element goes directly under the root, while lookup searches every depth;
                // a key that is not a valid XML name is reported missing by FindKeyNode, and
                // CreateElement then throws XmlException for it.
                node = xmlDocument.CreateElement(key);
                xmlDocument.DocumentElement.AppendChild(node);
            }
            // A null value is stored as empty element text, so a later GetStringBy returns ""
            // rather than the default.
            node.InnerText = value ?? "";
            changed = true;
        }

        /// <summary>
        /// ルート要素を起点にXPathで選んだノードの一覧を返します。
        /// </summary>
        public XmlNodeList getSelectNodes(string xpath)
        {
            return xmlDocument.DocumentElement.SelectNodes(xpath);
        }

        /// <summary>
        /// ルート要素を起点にXPathで選んだ最初のノードを返します。なければnullです。
        /// </summary>
        public XmlNode getTargetSingleNode(string xpath)
        {
            return xmlDocument.DocumentElement.SelectSingleNode(xpath);
        }

        /// <summary>
        /// 読み込んだファイルに上書き保存します。
        /// </summary>
        public void xmlSave()
        {
            xmlSave(filePath);
        }

        /// <summary>
        /// 指定したパスに保存します。
        /// </summary>
        public void xmlSave(string savePath)
        {
            // Output is UTF-8 without a byte order mark, and indented.
            var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true };
            using (var writer = XmlWriter.Create(savePath, settings))
            {
                xmlDocument.Save(writer);
            }
            // The paths are compared as plain strings, so only a save to exactly the loaded path
            // clears changed; saving to any other path leaves Dispose still due to write the
            // original file.
            if (savePath == filePath)
            {
                changed = false;
            }
        }

        private XmlNode FindKeyNode(string key)
        {
            if (string.IsNullOrEmpty(key) || xmlDocument.DocumentElement == null)
            {
                return null;
            }
            // キーは要素名として扱う。要素名にならない文字列は見つからない扱いにする。
            try
            {
                // VerifyName returns a valid name unchanged and throws for invalid ones, e.g.
                // "1st" or "a b", which are then treated as missing instead of being placed into
                // the XPath.
                key = XmlConvert.VerifyName(key);
            }
            catch (XmlException)
            {
                return null;
            }
            // The "//" prefix searches from the document node at any depth, so the first element
            // with that name anywhere wins, not only a direct child of the root.
            return xmlDocument.SelectSingleNode("//" + key);
        }

        /// <summary>
        /// SetStringByで変更があって未保存なら、ファイルに保存します。
        /// </summary>
        public void Dispose()
        {
            if (!disposed)
            {
                // Because disposed guards this block, a second Dispose never saves again, and an
                // in-memory document never saves here.
                if (changed && filePath != null)
                {
                    xmlSave();
                }
                disposed = true;
            }
        }

        #region DataSet / DataTable とXMLファイル

        public static DataSet XMLToDataSet(string filePath)
        {
            var ds = new DataSet();
            XMLToDataSet(ref ds, filePath);
            return ds;
        }

        public static void XMLToDataSet(ref DataSet ds, string filePath)
        {
            if (ds == null)
            {
                // ds is passed by ref, so a null argument is replaced by a new DataSet that the
                // caller receives.
                ds = new DataSet();
            }
            // スキーマ付きならそれを使い、なければ推論する
            ds.ReadXml(filePath, XmlReadMode.Auto);
        }

        public static DataTable XMLToDataTable(string filePath)
        {
            var ds = XMLToDataSet(filePath);
            // Only the first table is returned; a file yielding no tables gives a new empty
            // DataTable.
            return ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable();
        }

        public static void DataSetToXML(DataSet ds, string filePath)
        {
            // WriteSchema embeds the schema, so reading the file back with XMLToDataSet in Auto
            // mode keeps the column types.
            ds.WriteXml(filePath, XmlWriteMode.WriteSchema);
        }

        public static void DatatableToXML(DataTable dt, string filePath)
        {
            // An unnamed table is renamed "Table" before writing, which also changes the caller's
            // table object.
            if (string.IsNullOrEmpty(dt.TableName))
            {
                dt.TableName = "Table";
            }
            dt.WriteXml(filePath, XmlWriteMode.WriteSchema);
        }

        #endregion
    }
}
