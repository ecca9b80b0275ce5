/*
 * Loads and saves a list of StampData as a NewDataSet document whose children are StampData
 * elements. LoadStampData reads each element's StampType attribute and child properties, then
 * appends the stamp unless one with the same type and GroupControlAddTime is already listed. It
 * never clears stampDataList, so a second load merges into what is already there. SaveStampData
 * overwrites the file with the whole list, writing one StampData element per item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace DigiRakuCore
{
    public class StampDataEntity
    {
        const string TABLE_NAME = "StampData";
        
        public List<StampData> stampDataList;
        
        public StampDataEntity()
        {
            stampDataList = new List<StampData>();
            return;
        }
        public void LoadStampData(string filePath)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(filePath);

            // Only StampData elements directly under a NewDataSet root are read; a file with
            // another layout yields no stamps and no error.
            foreach (XmlNode xmlNode in xmlDoc.SelectNodes("/NewDataSet/StampData"))
            {
                StampData stampData = new StampData();
                foreach (XmlAttribute xmlAttribute in xmlNode.Attributes)
                {
                    if (xmlAttribute.Name == "StampType")
                    {
                        // Convert.ToInt32 throws on a non-numeric value. An integer outside the
                        // enum is cast without a check and falls to the default branch below.
                        stampData.StampType = (StampTypeEnum)Convert.ToInt32(xmlAttribute.Value);
                    }
                }

                // XmlNodeReader walks only this node, so ReadXml cannot read past the current
                // stamp.
                using (XmlReader nodeReader = new XmlNodeReader(xmlNode))
                {
                    stampData.ReadXml(nodeReader);
                }
                switch (stampData.StampType)
                {
                    case StampTypeEnum.Text:
                    case StampTypeEnum.Image:
                    case StampTypeEnum.Tategaki:
                    default:
                        // Duplicate check: GetProperty returns an empty string for a missing key,
                        // so two stamps of the same type that both lack GroupControlAddTime count
                        // as duplicates and only the first one is kept.
                        var dataList = stampDataList
                            .AsEnumerable()
                            .Where(r => r.StampType == stampData.StampType && r.GetProperty("GroupControlAddTime") == stampData.GetProperty("GroupControlAddTime")).ToList();
                        if(dataList.Count == 0)
                        {
                            stampDataList.Add(stampData);
                        }
                            
                        break;
                }
            }
            return;
        }

        public void SaveStampData(string filePath)
        {
            // Makes up to six attempts. After a failure the partial file is deleted before the
            // next try. If every attempt fails, the file is deleted and the last exception is
            // rethrown to the caller.
            for (int i = 0; i <= 5; i++)
            {
                try
                {
                    // Passing append false truncates any existing file, so each attempt starts
                    // from an empty file.
                    using (System.IO.StreamWriter dstWriter = new System.IO.StreamWriter(filePath, false, System.Text.Encoding.UTF8))
                    {
                        using (XmlWriter writer = new System.Xml.XmlTextWriter(dstWriter))
                        {
                            writer.WriteStartDocument();
                            writer.WriteWhitespace("\n");//これを加えることで次の行が TABLE_NAME で書き込まれる
                            writer.WriteStartElement("NewDataSet");
                            writer.WriteWhitespace("\n");
                            foreach (StampData stampData in stampDataList)
                            {
                                stampData.WriteXml(writer);
                                writer.Flush();
                            }
                            writer.WriteEndElement();
                            writer.WriteWhitespace("\n");
                            writer.WriteEndDocument();
                        }
                        
                    }
                    break;
                }
                catch
                {
                    // FileInfo.Delete does nothing when the file does not exist, so this step also
                    // works when the writer failed before creating it.
                    new FileInfo(filePath).Delete();
                    if (i == 5)
                    {
                        throw;
                    }
                    continue;
                }
            }

            return;
        }
    }
}
