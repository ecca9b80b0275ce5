using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using Definition;
using Core;

namespace ReportCreatorBL
{
    public class OutputReport : IDisposable
    {

        ReportItemCreator reportItemCreator;
        private long DataUnitId;
        private string DataunitName;
        public string outPutFileName;
        public string customSheetInfoDirectoryPath;
        public string sheetName;
        public int qesnum;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="parentId"></param>
        public OutputReport(string connectionString_Master, long parentId, SheetInfoEntity sheetInfoEntity, Core.BaseDAO.DBType dbType_Master, Dictionary<long, string> directoryPathDictionary, long dataUnitId, string connectionString_SheetInfo, Core.BaseDAO.DBType dbType_SheetInfo, string customSheetInfoDirectoryPath, long FolderID, DataunitEntity dataUnitEntity, DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM)
        {
            this.reportItemCreator = new ReportItemCreator(connectionString_Master, parentId, sheetInfoEntity, dbType_Master, directoryPathDictionary, connectionString_SheetInfo, dbType_SheetInfo, customSheetInfoDirectoryPath, FolderID, dataUnitEntity, downloadDataEntity_GGLCLSRM);
            this.DataUnitId = dataUnitId;
            Object[] args = new object[] { };
            this.customSheetInfoDirectoryPath = customSheetInfoDirectoryPath;
            DataTable dt = new DataTable();
            dt.Columns.Add("DataunitId");
            DataRow dr = dt.NewRow();
            dr["DataunitId"] = this.DataUnitId;
            dt.Rows.Add(dr);
            args = new object[] { dt };
            this.outPutFileName = "";
            if (dataUnitEntity.GetDataunitType(dataUnitId) == DataunitType.type2 || dataUnitEntity.GetDataunitType(dataUnitId) == DataunitType.type3)
            {
                this.sheetName = dataUnitEntity.getSheetNum(dataUnitId);
                this.qesnum = sheetInfoEntity.getMarkCategoryRowsCountinSheetType(this.sheetName);
            }
            this.DataunitName = (string)this.callUpTargetMethod("GetDataunitName", args);
        }


        /// <summary>
        /// レポート出力
        /// </summary>
        /// <param name="settingXMLPath"></param>
        /// <param name="outputFileDir"></param>
        public void CreateReport(string settingXMLPath, string templateFileDir, string outputFileDir = "")
        {
            if (outputFileDir.Length == 0 && !Directory.Exists(outputFileDir))
            {
                FolderBrowserDialog fbd = new FolderBrowserDialog();
                fbd.Description = "出力先フォルダを指定してください。";
                fbd.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                if (fbd.ShowDialog() == DialogResult.OK)
                {
                    outputFileDir = fbd.SelectedPath;
                }
                else
                {
                    return;
                }
            }
            using (XControler xCon = new XControler(settingXMLPath))
            {
                string TransformXML = getHeaderNodeInnerText(xCon, "TransformXML");
                string OutputMethodName = getHeaderNodeInnerText(xCon, "OutputMethodName");
                if (OutputMethodName != "")
                {
                    this.OutputReport_Method(xCon, templateFileDir, outputFileDir, OutputMethodName);
                }
                else
                {
                    if (TransformXML != "" && TransformXML == "True")
                    {
                        string transformXSLTFileName = getHeaderNodeInnerText(xCon, "TransformXSLTFileName");
                        string xsltFilePath = Path.Combine(templateFileDir, transformXSLTFileName);
                        xmlTransformer xmlTransformer = new xmlTransformer(this.reportItemCreator, this.DataUnitId);
                        XmlDocument transformedXML = xmlTransformer.TransformXml(settingXMLPath, xsltFilePath);
                        using (XControler transformedXMLIncon = new XControler(transformedXML))
                        {
                            createReportFile(transformedXMLIncon, templateFileDir, outputFileDir);
                        }
                    }
                    else
                    {
                        createReportFile(xCon, templateFileDir, outputFileDir);
                    }
                }
            }
        }


        /// <summary>
        /// メソッドによる出力処理
        /// </summary>
        private void OutputReport_Method(XControler xCon, string templateFileDir, string outputFileDir, string OutputMethodName)
        {
            switch (OutputMethodName)
            {
                case "PersonReport_Test":
                    ReportCreator_PersonReport rcpr = new ReportCreator_PersonReport(this.reportItemCreator, this.DataUnitId, this.DataunitName, this.outPutFileName, this.customSheetInfoDirectoryPath, this.sheetName, this.qesnum);
                    System.Diagnostics.Stopwatch sw = new Stopwatch();
                    sw.Start();
                    rcpr.PersonReport_Test_iText(xCon, templateFileDir, outputFileDir, getTemplateFileNameFromXml(xCon), getTemplatePdfFileNameFromXml(xCon), getNamelistIdList(xCon, this.DataUnitId));
                    sw.Stop();
                    Console.WriteLine("PersonReport_Test : " + sw.ElapsedMilliseconds);
                    break;
            }
        }


        /// <summary>
        /// 帳票雛形Excel読込～xml設定から帳票作成や出力を行う
        /// </summary>
        /// <param name="xCon"></param>
        private void createReportFile(XControler xCon, string templateFileDir, string outputFileDir)
        {
            string templateFileName = getTemplateFileNameFromXml(xCon);
            string templateFilePath = Path.Combine(templateFileDir, templateFileName);
            if (templateFilePath.Length > 0 && File.Exists(templateFilePath) && Path.GetExtension(templateFilePath) == ".xlsx")
            {
                string tmpFileName = "";
                using (ExcelDealer xDlr = new ExcelDealer())
                {
                    try
                    {
                        xDlr.StartupExcelProcess(false, false);
                        tmpFileName = Path.GetTempFileName();
                        File.Copy(templateFilePath, tmpFileName, true);
                        string opExtension = getHeaderNodeInnerText(xCon, "OutputFileExtension");    // 出力拡張子
                        string outputFileType = getHeaderNodeInnerText(xCon, "OutputFileType").ToString();    // 出力方式
                        if (outputFileType == "")
                        {
                            outputFileType = "files";    // 未指定なら"files"で
                        }

                        List<long> tmpList = new List<long>();  // 名簿のIDリスト
                        if ((outputFileType != "oneFile"))
                        {
                            tmpList = getNamelistIdList(xCon, DataUnitId);    // 名簿のIDリスト
                        }
                        xDlr.OpenExcelFile(tmpFileName);
                        setValueToAnyTypeNodes(xCon, "Group", xDlr);
                        if (outputFileType == "files")
                        {   // 名簿の人毎にファイルを作成
                            outputFiles_files(xDlr, tmpList, tmpFileName, xCon, outputFileDir, opExtension);
                        }
                        else if (outputFileType == "sheets")
                        {   // 名簿の人毎に帳票に名簿をシートを分けて1つのファイルを作成
                            outputFiles_sheets(xDlr, tmpList, tmpFileName, xCon, outputFileDir, opExtension);
                        }
                        else if (outputFileType == "oneFile")
                        {
                            string exportedFileName = "";
                            exportedFileName = getFileName_HeaderNodeInnerText(xCon, "OutputFileName");
                            if (exportedFileName == "" || exportedFileName.Length == 0)
                            {
                                exportedFileName = DateTime.Now.ToString("yyyyMMddHHmmssfff") + "_" + this.DataunitName;
                            }
                            if (DataunitName.Contains("_"))
                            {
                                string oldStr = this.DataunitName;
                                string str = "";
                                string[] check = { oldStr };
                                string[] words = exportedFileName.Split(check, System.StringSplitOptions.None);
                                oldStr = oldStr.Replace('_', '＿');
                                for (int i = 0; i < words.Length; i++)
                                {
                                    if ((words.Length - 1) == i)
                                    {
                                        str = str + words[i];
                                    }
                                    else
                                    {
                                        str = str + words[i] + oldStr;
                                    }
                                }
                                exportedFileName = str;
                            }
                            exportedFileName = exportedFileName.Replace("[", "(");
                            exportedFileName = exportedFileName.Replace("]", ")");
                            exportedFileName = exportedFileName.Replace(":", "");
                            string outputFilePath = Path.Combine(outputFileDir, exportedFileName + opExtension);
                            this.outPutFileName = outputFilePath;
                            string outputFileDirName = Path.GetDirectoryName(outputFilePath);
                            if (outputFileDirName.Length > 0 && !Directory.Exists(outputFileDirName))
                            {
                                Directory.CreateDirectory(outputFileDirName);
                            }
                            switch (opExtension)
                            {
                                case ".xlsx":
                                    xDlr.SelectCell("", 1, "A");
                                    xDlr.PreserveBook(outputFilePath);
                                    break;
                                case ".pdf":
                                    string sheetName = getHeaderNodeInnerText(xCon, "originalSheetName");
                                    xDlr.ExportPDF(outputFilePath, sheetName);
                                    break;
                                case ".csv":
                                    xDlr.SelectCell("", 1, "A");
                                    xDlr.PreserveBook(outputFilePath, ExcelDealer.FileFormat.Csv);
                                    break;
                            }
                        }
                    }
                    finally
                    {
                        xDlr.CloseExcelBook();
                        xDlr.QuitExcelApplication();
                        if (File.Exists(tmpFileName))
                        {
                            File.Delete(tmpFileName);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// parentIDで指定した名簿の人毎にファイルを作成
        /// </summary>
        /// <param name="xDlr"></param>
        /// <param name="tmpList"></param>
        /// <param name="xCon"></param>
        /// <param name="outputFileDir"></param>
        /// <param name="opExtension"></param>
        private void outputFiles_files(ExcelDealer xDlr, List<long> tmpList, string tmpFileName, XControler xCon, string outputFileDir, string opExtension)
        {
            for (int i = 0; i < tmpList.Count; i++)
            {
                long examineeId = long.Parse(tmpList[i].ToString());
                System.Console.WriteLine("OutputStart ExamineeID : " + examineeId.ToString());
                Stopwatch sw = new Stopwatch();
                sw.Start();
                System.Data.DataTable odt = new DataTable();
                odt.ReadXml(Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(customSheetInfoDirectoryPath)), "outPutsetting.xml"));
                DataRow[] dr = odt.Select("checkCol = 'true' AND NAMELISTID = '" + examineeId.ToString() + "'");
                if (dr.Length == 0)
                {
                    continue;
                }
                SelectTemplateSheet(xDlr, examineeId, xCon);
                
                setValueToAnyTypeNodes(xCon, "Individual", xDlr, examineeId);

                
                string exportedFileName = "";
                exportedFileName = getFileName_HeaderNodeInnerText(xCon, "OutputFileName", examineeId);
                if (exportedFileName.Length == 0 || exportedFileName == "")
                {
                    exportedFileName = DateTime.Now.ToString("yyyyMMddHHmmssfff") + "_" + this.DataunitName;
                }
                if (DataunitName.Contains("_"))
                {
                    string oldStr = this.DataunitName;
                    string str = "";
                    string[] check = { oldStr };
                    string[] words = exportedFileName.Split(check, System.StringSplitOptions.None);
                    oldStr = oldStr.Replace('_', '＿');
                    for (int j = 0; j < words.Length; j++)
                    {
                        if ((words.Length - 1) == j)
                        {
                            str = str + words[j];
                        }
                        else
                        {
                            str = str + words[j] + oldStr;
                        }
                    }
                    exportedFileName = str;
                }
                string outputFilePath = Path.Combine(outputFileDir, exportedFileName + opExtension);
                string outputFileDirName = Path.GetDirectoryName(outputFilePath);
                if (outputFileDirName.Length > 0 && !Directory.Exists(outputFileDirName))
                {
                    Directory.CreateDirectory(outputFileDirName);
                }
                switch (opExtension)
                {
                    case ".xlsx":
                        xDlr.SelectCell("", 1, "A");
                        xDlr.PreserveBook(outputFilePath);
                        break;
                    case ".pdf":
                        string sheetName = getHeaderNodeInnerText(xCon, "originalSheetName");
                        xDlr.ExportPDF(outputFilePath, sheetName);
                        System.Threading.Thread.Sleep(100);
                        break;
                }
                sw.Stop();
                System.Console.WriteLine("ExamineeID : " + examineeId.ToString() + " time[ms] : " + sw.ElapsedMilliseconds.ToString());
            }
        }


        /// <summary>
        /// 帳票に別シートをコピペ&SelectTemplateSheetTagに記述した条件に該当する成績情報を取得し
        /// テンプレート置き場にあるsheet内の成績情報が、選択対象の成績情報と一致しているかを判定しテンプレートsheetを貼り付け
        /// </summary>
        /// <param name="xDlr"></param>
        /// <param name="ExamineeId"></param>
        /// <param name="xCon"></param>
        private void SelectTemplateSheet(ExcelDealer xDlr, long ExamineeId, XControler xCon)
        {
            string tmpXpath = "//Header/SelectTemplateSheet/GetValue";
            XmlNodeList tmpNode = xCon.getSelectNodes(tmpXpath);
            if (tmpNode != null && tmpNode.Count == 1)
            {
                double tmpValue = double.Parse(getArrStr(tmpNode[0], ExamineeId).ToString());
                DataTable dt = new DataTable();
                dt.Columns.Add("value1");
                DataRow row1 = dt.NewRow();
                row1["value1"] = tmpValue;
                dt.Rows.Add(row1);
                string selectTargetTmpSheetXpath = "//Header/SelectTemplateSheet/conditional";
                XmlNodeList selectTargetTmpNode = xCon.getSelectNodes(selectTargetTmpSheetXpath);
                string selectedsheetName = "";

                foreach (XmlNode node in selectTargetTmpNode)
                {
                    string targetCondition = node.SelectSingleNode("con").InnerText.ToString();
                    DataRow[] dr = dt.Select(targetCondition);
                    if (dr != null && dr.Length != 0)
                    {
                        selectedsheetName = node.SelectSingleNode("originalSheetName").InnerText.ToString();
                        break;
                    }
                }
                string selectWorkSheetName = "";
                string selectNodeOfSelectWorkSheetName = "//Header/SelectTemplateSheet/selectedSheetName";
                XmlNodeList selectWorkSheetNameNode = xCon.getSelectNodes(selectNodeOfSelectWorkSheetName);
                selectWorkSheetName = selectWorkSheetNameNode[0].InnerText;
                selectWorkSheetName = editExcelWorkSheetName(selectWorkSheetName);
                if (selectWorkSheetName.Length > 31)
                {
                    selectWorkSheetName = selectWorkSheetName.Substring(0, 31);
                }
                List<string> existSheetList = xDlr.GetSheetNameList();
                for (int i = 0; i < existSheetList.Count; i++)
                {
                    if (existSheetList[i] == selectWorkSheetName)
                    {
                        xDlr.DeleteSheet(selectWorkSheetName, 1, "", "");
                        break;
                    }
                }
                xDlr.CopySheet(selectedsheetName, selectWorkSheetName);
            }
        }


        /// <summary>
        /// 名簿毎にシートをコピペした一つのExcelを作成
        /// </summary>
        /// <param name="xDlr"></param>
        /// <param name="tmpList"></param>
        /// <param name="xCon"></param>
        /// <param name="outputFileDir"></param>
        /// <param name="opExtension"></param>
        private void outputFiles_sheets(ExcelDealer xDlr, List<long> tmpList, string tmpFileName, XControler xCon, string outputFileDir, string opExtension)
        {
            string exportedFileName = "";
            exportedFileName = getFileName_HeaderNodeInnerText(xCon, "OutputFileName");
            if (exportedFileName.Length == 0 || exportedFileName == "")
            {
                exportedFileName = DateTime.Now.ToString("yyyyMMddHHmmssfff") + "_" + this.DataunitName;
            }
            string outputFilePath = Path.Combine(outputFileDir, exportedFileName + opExtension);
            string originalSheetName = getHeaderNodeInnerText(xCon, "originalSheetName").ToString();
            for (int i = 0; i < tmpList.Count; i++)
            {
                string newSheetName = "";
                long examineeId = long.Parse(tmpList[i].ToString());
                newSheetName = getMethodValue_FromHeaderNodeInnerText(xCon, "newSheetName", examineeId);
                if (newSheetName == "")
                {
                    newSheetName = tmpList[i].ToString();
                }
                newSheetName = editExcelWorkSheetName(newSheetName);
                if (newSheetName.Length > 31)
                {
                    newSheetName = newSheetName.Substring(0, 31);
                }
                xDlr.CopySheet(originalSheetName, newSheetName);
                setValueToAnyTypeNodes(xCon, "Individual", xDlr, examineeId, newSheetName);
            }
            xDlr.DeleteSheet(originalSheetName, 1, "", "");
            string outputFileDirName = Path.GetDirectoryName(outputFilePath);
            if (outputFileDirName.Length > 0 && !Directory.Exists(outputFileDirName))
            {
                Directory.CreateDirectory(outputFileDirName);
            }
            switch (opExtension)
            {
                case ".xlsx":
                    xDlr.SelectCell("", 1, "A");
                    xDlr.PreserveBook(outputFilePath);
                    break;
                case ".pdf":
                    xDlr.selectSheetAll();
                    xDlr.ExportPDF(outputFilePath, "");
                    break;
            }
        }


        /// <summary>
        /// Excelのシート名に使用できない文字列を除いた文字列を返す
        /// </summary>
        /// <param name="WorkSheetname"></param>
        /// <returns></returns>
        private string editExcelWorkSheetName(string WorkSheetname)
        {
            return WorkSheetname.Replace(":", "").Replace("：", "").Replace("\\", "").Replace("￥", "")
                .Replace("?", "").Replace("？", "").Replace("[", "").Replace("]", "").Replace("［", "")
                .Replace("］", "").Replace("*", "").Replace("＊", "").Replace("/", "").Replace("／", "");
        }

        private string getHeaderNodeInnerText(XControler xCon, string selectNodeName)
        {
            string innerText = "";
            string selectNode = "//Header/" + selectNodeName;
            XmlNodeList nodeList = xCon.getSelectNodes(selectNode);
            if (nodeList != null && nodeList.Count > 0)
            {
                if (nodeList[0].FirstChild != null)
                {
                    innerText = nodeList[0].FirstChild.InnerText;
                }
            }
            return innerText;
        }


        /// <summary>
        /// ExcelのファイルやシートのName用文字列をXMLから取得
        /// </summary>
        /// <param name="xCon"></param>
        /// <param name="selectNodeName"></param>
        /// <param name="?"></param>
        /// <returns></returns>
        private string getFileName_HeaderNodeInnerText(XControler xCon, string selectNodeName, long ExamineeId = -1)
        {
            string innerText = "";
            string selectNode = "//Header/" + selectNodeName;
            XmlNodeList nodeList = xCon.getSelectNodes(selectNode);
            if (nodeList != null && nodeList.Count > 0)
            {
                if (nodeList[0].FirstChild != null)
                {
                    nodeList = nodeList[0].ChildNodes;
                    foreach (XmlNode node in nodeList)
                    {
                        string strOrGetvalue = node.Name;
                        switch (strOrGetvalue)
                        {
                            case "Str":
                                innerText += node.InnerText;
                                break;
                            case "GetValue":
                                innerText += replaceImvalidFileNameChars(getArrStr(node, ExamineeId).ToString());
                                break;
                        }
                    }
                }
            }
            return trimFileNameSpace(innerText);
        }


        /// <summary>
        /// ExcelのシートのName用文字列をXMLから取得
        /// </summary>
        /// <param name="xCon"></param>
        /// <param name="selectNodeName"></param>
        /// <param name="?"></param>
        /// <returns></returns>
        private string getMethodValue_FromHeaderNodeInnerText(XControler xCon, string selectNodeName, long ExamineeId = -1)
        {
            string innerText = "";
            string selectNode = "//Header/" + selectNodeName;
            XmlNodeList nodeList = xCon.getSelectNodes(selectNode);
            if (nodeList != null && nodeList.Count > 0)
            {
                if (nodeList[0].FirstChild != null)
                {
                    nodeList = nodeList[0].ChildNodes;
                    foreach (XmlNode node in nodeList)
                    {
                        string strOrGetvalue = node.Name;
                        switch (strOrGetvalue)
                        {
                            case "Str":
                                innerText += node.InnerText;
                                break;
                            case "GetValue":
                                innerText += getArrStr(node, ExamineeId).ToString();
                                break;
                        }
                    }
                }
            }
            return innerText;
        }



        private string trimFileNameSpace(string filePath)
        {
            string retValue = "";
            retValue = filePath;
            List<string> value = new List<string>();
            string tStr = retValue;
            value.Add(tStr.Trim());
            if (string.IsNullOrEmpty(retValue))
            {
                return retValue;
            }
            string DirName = Path.GetDirectoryName(retValue);
            while (DirName.Length > 0)
            {
                string dNstr = Path.GetFileName(DirName);
                value.Add(dNstr.Trim());
                DirName = Path.GetDirectoryName(DirName);
            }
            string returnStr = "";
            for (int i = (value.Count - 1); i >= 0; i--)
            {
                returnStr = Path.Combine(returnStr, value[i]);
            }
            return returnStr;
        }


        /// <summary>
        /// ファイル名で使用できない文字を除く
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private string replaceImvalidFileNameChars(string fileName)
        {
            string retStr = fileName;
            char[] invalidChars = System.IO.Path.GetInvalidFileNameChars();

            foreach (var c in invalidChars)
            {
                retStr = retStr.Replace(c.ToString(), "");
            }
            return retStr;
        }


        /// <summary>
        /// 帳票定型ファイルのファイル名を取得する
        /// </summary>
        /// <param name="xCon"></param>
        /// <returns></returns>
        private string getTemplateFileNameFromXml(XControler xCon)
        {
            string retStr = "";
            string tmpXpath = "//Header/TemplateFileName";
            XmlNodeList nodeList = xCon.getSelectNodes(tmpXpath);
            if (nodeList.Count > 0)
            {
                retStr = nodeList[0].FirstChild.InnerText;
            }
            return retStr;
        }

        private string getTemplatePdfFileNameFromXml(XControler xCon)
        {
            string retStr = "";
            string tmpXpath = "//Header/TemplatePdfFileName";
            XmlNodeList nodeList = xCon.getSelectNodes(tmpXpath);
            if (nodeList.Count > 0)
            {
                retStr = nodeList[0].FirstChild.InnerText;
            }
            return retStr;
        }


        /// <summary>
        /// xmlから出力名簿のIDリストを返す
        /// </summary>
        /// <param name="xCon"></param>
        /// <returns>xmlから出力名簿のIDリスト</returns>
        private List<long> getNamelistIdList(XControler xCon, long parentId)
        {
            object ret;
            string tmpXpath = "//Header/OutputList";
            XmlNodeList nodeList = xCon.getSelectNodes(tmpXpath);
            string tmpMethod = nodeList[0].Attributes["Method"].Value;

            DataTable tmpDT = new DataTable();
            tmpDT = CreateArugument(nodeList[0], parentId);
            object[] tmpArry = { tmpDT, };
            if (tmpDT == null)
            {
                tmpArry = null;
            }
            else
            {
                tmpArry[0] = tmpDT;
            }

            ret = this.callUpTargetMethod(tmpMethod, tmpArry);
            List<long> retList = null;
            double tmpCount;
            if (double.TryParse(ret.ToString(), out tmpCount))
            {     // 数値が返ってきたら
                retList = new List<long>();
                for (int i = 1; i <= double.Parse(ret.ToString()); i++)
                {
                    retList.Add(i);
                }
            }
            else if (ret is List<long>)
            {       // 「List<long>型」で返ってくるはず
                retList = (ret as List<long>);
            }
            return retList;
        }

        /// <summary>
        /// 指定メソッドをargs引数で呼び出す
        /// </summary>
        /// <param name="MethodName"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public object callUpTargetMethod(string MethodName, object[] args = null)
        {
            switch (MethodName)
            {
                case "GetDataunitName":
                    return reportItemCreator.GetDataunitName((DataTable)args[0]);

                case "GetTestID":
                    return reportItemCreator.GetTestID((DataTable)args[0]);
                case "GetExamineeIdList":
                    return reportItemCreator.GetExamineeIdList();
                case "GetExamineeIdList_Attending":
                    return reportItemCreator.GetExamineeIdList_Attending();
                case "GetExamineeTestIdList_Attending":
                    return reportItemCreator.GetExamineeTestIdList_Attending();
                case "GetExamineeIdList_NoAttending":
                    return reportItemCreator.GetExamineeIdList_NoAttending();
                case "GetExamineeIdList_Property":
                    return reportItemCreator.GetExamineeIdList_Property((DataTable)args[0]);
                case "GetExamineeExamIdList_Attending":
                    return reportItemCreator.GetExamineeExamIdList_Attending();
                case "GetExamineeKeyValueString":
                    return reportItemCreator.GetExamineeKeyValueString((DataTable)args[0]);
                case "getExamineeYear":
                    return reportItemCreator.getExamineeYear((DataTable)args[0]);
                case "getExamineeClass":
                    return reportItemCreator.getExamineeClass((DataTable)args[0]);

                case "getExamineeNum":
                    return reportItemCreator.getExamineeNum((DataTable)args[0]);

                case "GetExamineeName":
                    return reportItemCreator.GetExamineeName((DataTable)args[0]);
                case "GetExamineePropertyValue":
                    return reportItemCreator.GetExamineePropertyValue((DataTable)args[0]);

                case "GetPropertyValueCount":
                    return reportItemCreator.GetPropertyValueCount((DataTable)args[0]);
                case "GetPropertyValue":
                    return reportItemCreator.GetPropertyValue((DataTable)args[0]);
                case "GetPropertyValueExamineeCount":
                    return reportItemCreator.GetPropertyValueExamineeCount((DataTable)args[0]);

                case "GetTestName":
                    return reportItemCreator.GetTestName((DataTable)args[0]);
                case "GetExamName":
                    return reportItemCreator.GetExamName((DataTable)args[0]);
                case "GetTestPropertyValue":
                    return reportItemCreator.GetTestPropertyValue((DataTable)args[0]);

                case "GetSchoolName":
                    return reportItemCreator.GetSchoolName((DataTable)args[0]);

                case "GetTestDateTimePropertyValueAndFormat":
                    return reportItemCreator.GetTestDateTimePropertyValueAndFormat((DataTable)args[0]);

                case "GetPointAllocation_Test":
                    return reportItemCreator.GetPointAllocation_Test((DataTable)args[0]);

                case "GetExamineeScore_Test":
                    return reportItemCreator.GetExamineeScore_Test((DataTable)args[0]);
                case "GetExamineeScore_Test_id":
                    return reportItemCreator.GetExamineeScore_Test_id((DataTable)args[0], (long)args[1]);

                case "GetExamineeScoreRate_Test":
                    return reportItemCreator.GetExamineeScoreRate_Test((DataTable)args[0]);

                case "GetExamineeScorePercentage_Test":
                    return reportItemCreator.GetExamineeScorePercentage_Test((DataTable)args[0]);

                case "GetAverage_Test":
                    return reportItemCreator.GetAverage_Test((DataTable)args[0]);
                case "GetAverage_Exam":
                    return reportItemCreator.GetAverage_Exam((DataTable)args[0]);
                case "GetAverage_TestxExamineeProperty":
                    return reportItemCreator.GetAverage_TestxExamineeProperty((DataTable)args[0]);
                case "GetAverage_TestPropertyValue":
                    return reportItemCreator.GetAverage_TestPropertyValue((DataTable)args[0]);

                case "GetPointAllocation_Category":
                    return reportItemCreator.GetPointAllocation_Category((DataTable)args[0]);

                case "GetExamineeScore_Category":
                    return reportItemCreator.GetExamineeScore_Category((DataTable)args[0]);

                case "GetExamineeScore_Category_id":
                    return reportItemCreator.GetExamineeScore_Category_id((DataTable)args[0], (long)args[1]);

                case "GetExamineeScoreRate_Category":
                    return reportItemCreator.GetExamineeScoreRate_Category((DataTable)args[0]);

                case "GetExamineeScorePercentage_Category":
                    return reportItemCreator.GetExamineeScorePercentage_Category((DataTable)args[0]);

                case "GetAverage_Category":
                    return reportItemCreator.GetAverage_Category((DataTable)args[0]);
                case "GetAverage_Category_Exam":
                    return reportItemCreator.GetAverage_Category_Exam((DataTable)args[0]);
                case "GetAverage_CategoryxExamineeProperty":
                    return reportItemCreator.GetAverage_CategoryxExamineeProperty((DataTable)args[0]);
                case "GetAverage_CategoryxPropertyValue":
                    return reportItemCreator.GetAverage_CategoryxPropertyValue((DataTable)args[0]);

                case "GetExamineeRank_Test":
                    return reportItemCreator.GetExamineeRank_Test((DataTable)args[0]);
                case "GetExamineeRank_Exam":
                    return reportItemCreator.GetExamineeRank_Exam((DataTable)args[0]);

                case "GetExamineeRank_Category":
                    return reportItemCreator.GetExamineeRank_Category((DataTable)args[0]);
                case "GetExamineeRank_Category_Exam":
                    return reportItemCreator.GetExamineeRank_Category_Exam((DataTable)args[0]);

                case "GetFrequencyCount_Test":
                    return reportItemCreator.GetFrequencyCount_Test((DataTable)args[0]);
                case "GetFrequencyPercentage_Test":
                    return reportItemCreator.GetFrequencyPercentage_Test((DataTable)args[0]);

                case "GetCategoryName":
                    return reportItemCreator.GetCategoryName((DataTable)args[0]);


                case "GetCategoryItemName":
                    return reportItemCreator.GetCategoryItemName((DataTable)args[0]);

                case "GetCategoryItemCount":
                    return reportItemCreator.GetCategoryItemCount((DataTable)args[0]);

                case "GetNamelistPropertyName":
                    return reportItemCreator.GetNamelistPropertyName((DataTable)args[0]);

                case "GetQuestionCategoryItemName":
                    return reportItemCreator.GetQuestionCategoryItemName((DataTable)args[0]);

                case "GetStandardDiviation_Test":
                    return reportItemCreator.GetStandardDiviation_Test((DataTable)args[0]);
                case "GetStandardDiviation_Exam":
                    return reportItemCreator.GetStandardDiviation_Exam((DataTable)args[0]);
                case "GetStandardDiviation_Exam_Category":
                    return reportItemCreator.GetStandardDiviation_Exam_Category((DataTable)args[0]);
                case "GetStandardDiviation_TestxPropertyValue":
                    return reportItemCreator.GetStandardDiviation_TestxPropertyValue((DataTable)args[0]);

                case "GetExamineeAttendance_Test":
                    return reportItemCreator.GetExamineeAttendance_Test((DataTable)args[0]);

                case "GetExamineeAttendance_Test_id":
                    return reportItemCreator.GetExamineeAttendance_Test_id((DataTable)args[0], (long)args[1]);

                case "GetExamineeAttendance_Tests":
                    return reportItemCreator.GetExamineeAttendance_Tests((DataTable)args[0]);

                case "GetExamineeAttendance_ExamType":
                    return reportItemCreator.GetExamineeAttendance_ExamType((string)args[0]);

                case "GetExamineeDeviation_Test":
                    return reportItemCreator.GetExamineeDeviation_Test((DataTable)args[0]);
                case "GetExamineeDeviation_Exam":
                    return reportItemCreator.GetExamineeDeviation_Exam((DataTable)args[0]);
                case "GetExamineeDeviation_Exam_Category":
                    return reportItemCreator.GetExamineeDeviation_Exam_Category((DataTable)args[0]);

                case "GetMaximumScore_Test":
                    return reportItemCreator.GetMaximumScore_Test((DataTable)args[0]);
                case "GetMaximumScore_TestxPropertyValue":
                    return reportItemCreator.GetMaximumScore_TestxPropertyValue((DataTable)args[0]);

                case "GetMinimumScore_Test":
                    return reportItemCreator.GetMinimumScore_Test((DataTable)args[0]);
                case "GetMinimumScore_TestxPropertyValue":
                    return reportItemCreator.GetMinimumScore_TestxPropertyValue((DataTable)args[0]);

                case "GetMinimumScore_Test_SameFolder_SameTestName":
                    return reportItemCreator.GetMinimumScore_Test_SameFolder_SameTestName((DataTable)args[0]);

                case "GetExamineeCount_Test":
                    return reportItemCreator.GetExamineeCount_Test((DataTable)args[0]);
                case "GetExamineeCount_TestxPropertyValue":
                    return reportItemCreator.GetExamineeCount_TestxPropertyValue((DataTable)args[0]);

                case "GetExamineeIdList_OrderByScore":
                    return reportItemCreator.GetExamineeIdList_OrderByScore((DataTable)args[0]);
                case "GetExamineeIdList_Attending_OrderByScore":
                    return reportItemCreator.GetExamineeIdList_Attending_OrderByScore((DataTable)args[0]);
                case "GetExamineeIdList_Attending_NoSort":
                    return reportItemCreator.GetExamineeIdList_Attending_NoSort();
                case "GetExamineeTextIdList_Attending":
                    return reportItemCreator.GetExamineeTextIdList_Attending();

                case "GetExamineeIdList_Attending_OrderByScoreAndExamineePropertyValue":
                    return reportItemCreator.GetExamineeIdList_Attending_OrderByScoreAndExamineePropertyValue((DataTable)args[0]);

                case "GetExamineeKeyPropertyNameList":
                    return reportItemCreator.GetExamineeKeyPropertyNameList();

                case "GetQuestionErrata":
                    return reportItemCreator.GetQuestionErrata((DataTable)args[0]);
                case "GetQuestionNomark":
                    return reportItemCreator.GetQuestionNomark((DataTable)args[0]);
                case "GetQuestionAnswer":
                    return reportItemCreator.GetQuestionAnswer((DataTable)args[0]);
                case "GetExamineeJpgfilepath":
                    return reportItemCreator.GetExamineeJpgfilepath((DataTable)args[0]);

                case "GetQuestionAnswerByQuestionName":
                    return reportItemCreator.GetQuestionAnswerByQuestionName((DataTable)args[0]);
                case "GetQuestionName":
                    return reportItemCreator.GetQuestionName((DataTable)args[0]);

                case "GetExamineeCount_Test_SameFolder_SameTestName":
                    return reportItemCreator.GetExamineeCount_Test_SameFolder_SameTestName((DataTable)args[0]);

                case "GetAverage_Test_SameFolder_SameTestName":
                    return reportItemCreator.GetAverage_Test_SameFolder_SameTestName((DataTable)args[0]);

                case "GetAverage_Category_SameFolder_SameTestName":
                    return reportItemCreator.GetAverage_Category_SameFolder_SameTestName((DataTable)args[0]);

                case "GetMaximumScore_Test_SameFolder_SameTestName":
                    return reportItemCreator.GetMaximumScore_Test_SameFolder_SameTestName((DataTable)args[0]);

                case "GetQuestionNumberListForErrata":
                    return reportItemCreator.GetQuestionNumberListForErrata((DataTable)args[0]);
                case "GetErrataValueListForErrata":
                    return reportItemCreator.GetErrataValueListForErrata((DataTable)args[0]);
                case "GetCorrectAnswerCountListForErrata":
                    return reportItemCreator.GetCorrectAnswerCountListForErrata((DataTable)args[0]);

                case "GetQuestionNumberListForSP":
                    return reportItemCreator.GetQuestionNumberListForSP((DataTable)args[0]);
                case "GetErrataValueListForSP":
                    return reportItemCreator.GetErrataValueListForSP((DataTable)args[0]);

                case "GetExamineeIdList_OrderByCorrectQuestionCount":
                    return reportItemCreator.GetExamineeIdList_OrderByCorrectQuestionCount((DataTable)args[0]);

                case "GetFrequencyCount_TestxPropertyValue":
                    return reportItemCreator.GetFrequencyCount_TestxPropertyValue((DataTable)args[0]);

                case "GetPercentageOfQuestionsAnsweredCorrectlyAndDiscriminationIndex_Test":
                    return reportItemCreator.GetPercentageOfQuestionsAnsweredCorrectlyAndDiscriminationIndex_Test((DataTable)args[0]);

                case "GetAnswerRateByQuestionAndChoice_Test":
                    return reportItemCreator.GetAnswerRateByQuestionAndChoice_Test((DataTable)args[0]);

                case "GetAnswerRateByQuestionAndChoice_TestxProperty":
                    return reportItemCreator.GetAnswerRateByQuestionAndChoice_TestxProperty((DataTable)args[0]);

                case "GetQuestionCategoryNumberForIndividualReport":
                    return reportItemCreator.GetQuestionCategoryNumberForIndividualReport((DataTable)args[0]);
                case "GetCorrectAnswerForIndividualReport":
                    return reportItemCreator.GetCorrectAnswerForIndividualReport((DataTable)args[0]);
                case "GetCorrectAnswerForIndividualReport2":
                    return reportItemCreator.GetCorrectAnswerForIndividualReport2((DataTable)args[0]);
                case "GetCorrectAnswerForIndividualReport_exam":
                    return reportItemCreator.GetCorrectAnswerForIndividualReport_exam((DataTable)args[0]);
                case "GetExamineeAnswerForIndividualReport":
                    return reportItemCreator.GetExamineeAnswerForIndividualReport((DataTable)args[0]);
                case "ort_exam":
                    return reportItemCreator.GetExamineeAnswerForIndividualReport_exam((DataTable)args[0]);
                case "GetAnswerPointForIndividualReport":
                    return reportItemCreator.GetAnswerPointForIndividualReport((DataTable)args[0]);
                case "GetAnswerPointForIndividualReport2":
                    return reportItemCreator.GetAnswerPointForIndividualReport2((DataTable)args[0]);
                case "GetCorrectAnswerRateForIndividualReport":
                    return reportItemCreator.GetCorrectAnswerRateForIndividualReport((DataTable)args[0]);
                case "GetPointForIndividualReport":
                    return reportItemCreator.GetPointForIndividualReport((DataTable)args[0]);

                case "GetDrawBackColorForIndividualReport_Answer":
                    return reportItemCreator.GetDrawBackColorForIndividualReport_Answer((DataTable)args[0]);
                case "GetDrawBackColorForIndividualReport_CorrectAnswerRate":
                    return reportItemCreator.GetDrawBackColorForIndividualReport_CorrectAnswerRate((DataTable)args[0]);

                case "GetScoreRateFrequencyPercentage_Test":
                    return reportItemCreator.GetScoreRateFrequencyPercentage_Test((DataTable)args[0]);

                case "GetQuestionCorrectAnswerCount":
                    return reportItemCreator.GetQuestionCorrectAnswerCount((DataTable)args[0]);
                case "GetQuestionCorrectAnswerCount_SameFolder_SameTestName":
                    return reportItemCreator.GetQuestionCorrectAnswerCount_SameFolder_SameTestName((DataTable)args[0]);


                case "GetQuestionCorrectAnswerRate":
                    return reportItemCreator.GetQuestionCorrectAnswerRate((DataTable)args[0]);
                case "GetQuestionCorrectAnswerRate_SameFolder_SameTestName":
                    return reportItemCreator.GetQuestionCorrectAnswerRate_SameFolder_SameTestName((DataTable)args[0]);

                case "GetQuestionCorrectAnswerPercentage_SameFolder_SameTestName":
                    return reportItemCreator.GetQuestionCorrectAnswerPercentage_SameFolder_SameTestName((DataTable)args[0]);

                case "GetQuestionIncorrectAnswerCount":
                    return reportItemCreator.GetQuestionIncorrectAnswerCount((DataTable)args[0]);
                case "GetQuestionIncorrectAnswerCount_SameFolder_SameTestName":
                    return reportItemCreator.GetQuestionIncorrectAnswerCount_SameFolder_SameTestName((DataTable)args[0]);


                case "GetQuestionIncorrectAnswerCountRemoveNomarkAnswerCount":
                    return reportItemCreator.GetQuestionIncorrectAnswerCountRemoveNomarkAnswerCount((DataTable)args[0]);
                case "GetQuestionIncorrectAnswerCountRemoveNomarkAnswerCount_SameFolder_SameTestName":
                    return reportItemCreator.GetQuestionIncorrectAnswerCountRemoveNomarkAnswerCount_SameFolder_SameTestName((DataTable)args[0]);


                case "GetQuestionIncorrectAnswerRate":
                    return reportItemCreator.GetQuestionIncorrectAnswerRate((DataTable)args[0]);
                case "GetQuestionIncorrectAnswerRate_SameFolder_SameTestName":
                    return reportItemCreator.GetQuestionIncorrectAnswerRate_SameFolder_SameTestName((DataTable)args[0]);


                case "GetQuestionIncorrectAnswerRateRemoveNomarkAnswerRate":
                    return reportItemCreator.GetQuestionIncorrectAnswerRateRemoveNomarkAnswerRate((DataTable)args[0]);
                case "GetQuestionIncorrectAnswerRateRemoveNomarkAnswerRate_SameFolder_SameTestName":
                    return reportItemCreator.GetQuestionIncorrectAnswerRateRemoveNomarkAnswerRate_SameFolder_SameTestName((DataTable)args[0]);

                case "GetQuestionNoAnswerCount":
                    return reportItemCreator.GetQuestionNoAnswerCount((DataTable)args[0]);
                case "GetQuestionNoAnswerCount_SameFolder_SameTestName":
                    return reportItemCreator.GetQuestionNoAnswerCount_SameFolder_SameTestName((DataTable)args[0]);


                case "GetQuestionNoAnswerRate":
                    return reportItemCreator.GetQuestionNoAnswerRate((DataTable)args[0]);
                case "GetQuestionNoAnswerRate_SameFolder_SameTestName":
                    return reportItemCreator.GetQuestionNoAnswerRate_SameFolder_SameTestName((DataTable)args[0]);

                case "GetExamineeRank_Test_SameFolder_SameTestName":
                    return reportItemCreator.GetExamineeRank_Test_SameFolder_SameTestName((DataTable)args[0]);

                case "GetFrequencyCount_Test_SameFolder_SameTestName":
                    return reportItemCreator.GetFrequencyCount_Test_SameFolder_SameTestName((DataTable)args[0]);
                case "GetFrequencyPercentage_Test_SameFolder_SameTestName":
                    return reportItemCreator.GetFrequencyPercentage_Test_SameFolder_SameTestName((DataTable)args[0]);

                case "GetStandardDiviation_Test_SameFolder_SameTestName":
                    return reportItemCreator.GetStandardDiviation_Test_SameFolder_SameTestName((DataTable)args[0]);

                case "GetExamineeDeviation_Test_SameFolder_SameTestName":
                    return reportItemCreator.GetExamineeDeviation_Test_SameFolder_SameTestName((DataTable)args[0]);

                case "GetStandardDiviation_Category":
                    return reportItemCreator.GetStandardDiviation_Category((DataTable)args[0]);
                case "GetStandardDiviation_CategoryxPropertyValue":
                    return reportItemCreator.GetStandardDiviation_CategoryxPropertyValue((DataTable)args[0]);
                case "GetStandardDiviation_Category_SameFolder_SameTestName":
                    return reportItemCreator.GetStandardDiviation_Category_SameFolder_SameTestName((DataTable)args[0]);

                case "GetExamineeDeviation_Category":
                    return reportItemCreator.GetExamineeDeviation_Category((DataTable)args[0]);
                case "GetExamineeDeviation_Category_SameFolder_SameTestName":
                    return reportItemCreator.GetExamineeDeviation_Category_SameFolder_SameTestName((DataTable)args[0]);
                case "GetDiscriminationIndex_Test_SameFolder_SameTestName":
                    return reportItemCreator.GetDiscriminationIndex_Test_SameFolder_SameTestName((DataTable)args[0]);

                case "getSchoolName":
                    return reportItemCreator.getSchoolName();

                case "returnNumOnly":
                    return reportItemCreator.returnNumOnly((string)args[0]);

                case "returnNumOnly2":
                    return reportItemCreator.returnNumOnly2((string)args[0]);

                case "getExamIDlist":
                    return reportItemCreator.getExamIDlist((long)args[0]);

                case "getExamIDCount":
                    return reportItemCreator.getExamIDCount((DataTable)args[0]);

                case "getSubjectCount":
                    return reportItemCreator.getSubjectCount((long)args[0],(int)args[1]);

                case "getExamAttId":
                    return reportItemCreator.getExamAttId((string)args[0],(DataTable)args[1],(int)args[2]);

                case "getExamId":
                    return reportItemCreator.getExamId((long)args[0], (int)args[1]);

                case "getExamNum":
                    return reportItemCreator.getExamNum((long)args[0], (long)args[1]);

                case "getTestCount":
                    return reportItemCreator.getTestCount((DataTable)args[0]);

                case "getExamineeTestIdList_AttendingCount":
                    return reportItemCreator.getExamineeTestIdList_AttendingCount((DataTable)args[0]);

                case "getTestGroupName":
                    return reportItemCreator.getTestGroupName((DataTable)args[0],-100);

                case "GetTestsName":
                    return reportItemCreator.GetTestsName((DataTable)args[0],-100);
                case "GetPointAllocation_Tests":
                    return reportItemCreator.GetPointAllocation_Tests((DataTable)args[0],-100);

                case "GetExamineeScore_Tests":
                    return reportItemCreator.GetExamineeScore_Tests((DataTable)args[0],-100);

                case "GetExamineeScore_IDTests":
                    return reportItemCreator.GetExamineeScore_IDTests((DataTable)args[0],(long)args[1]);

                case "GetExamineeDeviation_Tests":
                    return reportItemCreator.GetExamineeDeviation_Tests((DataTable)args[0],-100);
                case "GetStandardDiviation_Tests":
                    return reportItemCreator.GetStandardDiviation_Tests((DataTable)args[0],-100);
                case "GetAverage_Tests":
                    return reportItemCreator.GetAverage_Tests((DataTable)args[0],-100);
                case "GetMaximumScore_Tests":
                    return reportItemCreator.GetMaximumScore_Tests((DataTable)args[0],-100);
                case "GetMinimumScore_Tests":
                    return reportItemCreator.GetMinimumScore_Tests((DataTable)args[0],-100);
                case "GetExamineeRankCount_Tests":
                    return reportItemCreator.GetExamineeRankCount_Tests((DataTable)args[0],-100);
                case "GetExamineeCount_Tests":
                    return reportItemCreator.GetExamineeCount_Tests((DataTable)args[0],-100);
                case "GetExamineeRank_Tests":
                    return reportItemCreator.GetExamineeRank_Tests((DataTable)args[0],-100);
                case "CheckAttendance_Tests":
                    return reportItemCreator.CheckAttendance_Tests((DataTable)args[0],(long)args[1],-100);
                case "GetJikoSaitenScore":
                    return reportItemCreator.GetJikoSaitenScore((DataTable)args[0]);

                case "getExamTypeName":
                    return reportItemCreator.getExamTypeName((DataTable)args[0]);
                case "getSubjectName":
                    return reportItemCreator.getSubjectName((DataTable)args[0]);
                case "getMaxScore":
                    return reportItemCreator.getMaxScore((DataTable)args[0]);
                case "getKyoukaIDs":
                    return reportItemCreator.getKyoukaIDs((DataTable)args[0]);
                case "getKokugoKtyokaScore":
                    return reportItemCreator.getKokugoKtyokaScore((string)args[0],(long)args[1],(int)args[2],(string)args[3]);
                case "getKokugoKtyokaAve":
                    return reportItemCreator.getKokugoKtyokaAve((string)args[0],(int)args[1],(string)args[2]);
                case "GetExamineeScore_Kyouka":
                    return reportItemCreator.GetExamineeScore_Kyouka((DataTable)args[0]);

                case "GetExamineeScore_Exam_selectID":
                    return reportItemCreator.GetExamineeScore_Exam_selectID((long)args[0],(long)args[1],(string)args[2],(DataTable)args[3],(long)args[4]);

                case "GetAverage_Kyouka":
                    return reportItemCreator.GetAverage_Kyouka((DataTable)args[0]);

                case "GetAverage_Kyouka_selectID":
                    return reportItemCreator.GetAverage_Kyouka_selectID((long)args[0],(long)args[1],(int)args[2],(DataTable)args[3]);

                case "GetDeviation_jyukengata":
                    return reportItemCreator.GetDeviation_jyukengata((DataTable)args[0]);
                case "getExamTypeScorePercentage_ave":
                    return reportItemCreator.getExamTypeScorePercentage_ave((DataTable)args[0]);
                case "getExamTypeScorePercentage":
                    return reportItemCreator.getExamTypeScorePercentage((DataTable)args[0]);
                case "oldKamokuAve":
                    return reportItemCreator.oldKamokuAve((DataTable)args[0]);
                case "oldKamokuScore":
                    return reportItemCreator.oldKamokuScore((DataTable)args[0]);

                case "GetExamineeScore_oldTest":
                    return reportItemCreator.GetExamineeScore_oldTest((DataTable)args[0],(long)args[1],(long)args[2],(long)args[3]);

                case "GetAverage_0ldTest":
                    return reportItemCreator.GetAverage_0ldTest((DataTable)args[0],(long)args[1],(long)args[2]);

                case "GetPoint_0ldTest":
                    return reportItemCreator.GetPoint_0ldTest((DataTable)args[0],(long)args[1],(long)args[2]);

                case "GetCategoryItemCount_SelID":
                    return reportItemCreator.GetCategoryItemCount_SelID((DataTable)args[0],(long)args[1]);

                case "checkSetBunya":
                    return reportItemCreator.checkSetBunya((long)args[0]);
                case "setBunyaNum":
                    return reportItemCreator.setBunyaNum((DataTable)args[0],(long)args[1]);

                case "GetTestID_Sougou":
                    return reportItemCreator.GetTestID_Sougou((DataTable)args[0]);
                case "GetTestID_Sougou_re":
                    return reportItemCreator.GetTestID_Sougou_re((DataTable)args[0]);
                case "GetPointAllocation_Tests_sougou":
                    return reportItemCreator.GetPointAllocation_Tests_sougou((DataTable)args[0]);

                case "GetAverage_Tests_Sougou":
                    return reportItemCreator.GetAverage_Tests_Sougou((DataTable)args[0]);
                case "GetMaximumScore_Tests_Sougou":
                    return reportItemCreator.GetMaximumScore_Tests_Sougou((DataTable)args[0]);
                case "GetMinimumScore_Tests_Sougou":
                    return reportItemCreator.GetMinimumScore_Tests_Sougou((DataTable)args[0]);
                case "GetStandardDiviation_Tests_Sougou":
                    return reportItemCreator.GetStandardDiviation_Tests_Sougou((DataTable)args[0]);
                case "GetExamineeCount_Tests_Sougou":
                    return reportItemCreator.GetExamineeCount_Tests_Sougou((DataTable)args[0]);
                case "GetExamineeScore_Tests_Sougou":
                    return reportItemCreator.GetExamineeScore_Tests_Sougou((DataTable)args[0]);
                case "GetExamineeScore_Tests_Sougou_jikosaiten":
                    return reportItemCreator.GetExamineeScore_Tests_Sougou_jikosaiten((DataTable)args[0]);

                case "jikosaitenScore":
                    return reportItemCreator.jikosaitenScore((string)args[0], (string)args[1],(long)args[2]);
                case "GetExamineeRank_Tests_Sougou":
                    return reportItemCreator.GetExamineeRank_Tests_Sougou((DataTable)args[0]);
                case "GetExamineeRank_Tests_Sougou_jikosaiten":
                    return reportItemCreator.GetExamineeRank_Tests_Sougou_jikosaiten((DataTable)args[0]);

                case "GetExamineeDeviation_Tests_Sougou":
                    return reportItemCreator.GetExamineeDeviation_Tests_Sougou((DataTable)args[0]);

                case "GetExamineeDeviation_Tests_Sougou_jikosaiten":
                    return reportItemCreator.GetExamineeDeviation_Tests_Sougou_jikosaiten((DataTable)args[0]);

                case "GetAve_Tests_Sougou_jikosaiten":
                    return reportItemCreator.GetAve_Tests_Sougou_jikosaiten((DataTable)args[0]);

                case "GetMaxpoint_Tests_Sougou_jikosaiten":
                    return reportItemCreator.GetMaxpoint_Tests_Sougou_jikosaiten((DataTable)args[0]);

                case "GetMinipoint_Tests_Sougou_jikosaiten":
                    return reportItemCreator.GetMinipoint_Tests_Sougou_jikosaiten((DataTable)args[0]);

                case "GetDev_Tests_Sougou_jikosaiten":
                    return reportItemCreator.GetDev_Tests_Sougou_jikosaiten((DataTable)args[0]);

                case "getKamokuArry":
                    return reportItemCreator.getKamokuArry();


                case "getExamTypeName_Sougou":
                    return reportItemCreator.getExamTypeName_Sougou((DataTable)args[0]);
                case "getMaxScore_Sougou":
                    return reportItemCreator.getMaxScore_Sougou((DataTable)args[0]);
                case "GetExamineeScore_Kyouka_Sougou":
                    return reportItemCreator.GetExamineeScore_Kyouka_Sougou((DataTable)args[0]);

                case "GetExamineeScore_Kyouka_Sougou_jikosaiten":
                    return reportItemCreator.GetExamineeScore_Kyouka_Sougou_jikosaiten((DataTable)args[0]);

                case "GetExamRank_Tests_Sougou":
                    return reportItemCreator.GetExamRank_Tests_Sougou((DataTable)args[0]);
                case "GetExamRank_Tests_Sougou_jikosaiten":
                    return reportItemCreator.GetExamRank_Tests_Sougou_jikosaiten((DataTable)args[0]);

                case "GetDeviation_jyukengata_Sougou":
                    return reportItemCreator.GetDeviation_jyukengata_Sougou((DataTable)args[0]);

                case "GetDeviation_jyukengata_Sougou_jikosaiten":
                    return reportItemCreator.GetDeviation_jyukengata_Sougou_jikosaiten((DataTable)args[0]);

                case "GetAve_jyukengata_Sougou_jikosaiten":
                    return reportItemCreator.GetAve_jyukengata_Sougou_jikosaiten((DataTable)args[0]);

                case "GetMaxpoint_jyukengata_Sougou_jikosaiten":
                    return reportItemCreator.GetMaxpoint_jyukengata_Sougou_jikosaiten((DataTable)args[0]);

                case "GetMinipoint_jyukengata_Sougou_jikosaiten":
                    return reportItemCreator.GetMinipoint_jyukengata_Sougou_jikosaiten((DataTable)args[0]);

                case "GetDev_jyukengata_Sougou_jikosaiten":
                    return reportItemCreator.GetDev_jyukengata_Sougou_jikosaiten((DataTable)args[0]);

                case "setExamNum":
                    return reportItemCreator.setExamNum((DataTable)args[0], (long)args[1]);
                case "ExamAve_kojinChohyo":
                    return reportItemCreator.ExamAve_kojinChohyo((DataTable)args[0]);

                case "ExamDev_kojinChohyo":
                    return reportItemCreator.ExamDev_kojinChohyo((DataTable)args[0]);
                case "setJikosaitenDt":
                    return reportItemCreator.setJikosaitenDt((DataTable)args[0]);

                case "GetExamineeIdList_Attending_Exam":
                    return reportItemCreator.GetExamineeIdList_Attending_Exam((DataTable)args[0]);

                case "GetExamineeIdList_Attending_Exam_SelectID":
                    return reportItemCreator.GetExamineeIdList_Attending_Exam_SelectID((long)args[0],(long)args[1]);

                case "GetExamineeAve_Tests_Sougou":
                    return reportItemCreator.GetExamineeAve_Tests_Sougou((DataTable)args[0]);

                case "GetExamineeMax_Tests_Sougou":
                    return reportItemCreator.GetExamineeMax_Tests_Sougou((DataTable)args[0]);

                case "GetExamineeMin_Tests_Sougou":
                    return reportItemCreator.GetExamineeMin_Tests_Sougou((DataTable)args[0]);

                case "Get_TestsDev_Sougou":
                    return reportItemCreator.Get_TestsDev_Sougou((DataTable)args[0]);

                case "GetExamineeIdList_Attending_Exam_Count":
                    return reportItemCreator.GetExamineeIdList_Attending_Exam_Count((DataTable)args[0]);
                case "getExamList":
                    return reportItemCreator.getExamList();
                case "getExamCount":
                    return reportItemCreator.getExamCount();

                case "bunyaHaiten":
                    return reportItemCreator.bunyaHaiten((DataTable)args[0]);
                case "bunyaAve":
                    return reportItemCreator.bunyaAve((DataTable)args[0]);
                case "bunyaMax":
                    return reportItemCreator.bunyaMax((DataTable)args[0]);
                case "bunyaMin":
                    return reportItemCreator.bunyaMin((DataTable)args[0]);
                case "bunyaDev":
                    return reportItemCreator.bunyaDev((DataTable)args[0]);
                case "bunyaAtt":
                    return reportItemCreator.bunyaAtt((DataTable)args[0]);

                case "bunyaAttList":
                    return reportItemCreator.bunyaAttList((List<long>)args[0], (string)args[1],(string)args[2]);
                case "bunyaAttIDList":
                    return reportItemCreator.bunyaAttIDList((List<long>)args[0], (string)args[1],(string)args[2]);
                case "bunyaPoint_kojin":
                    return reportItemCreator.bunyaPoint_kojin((DataTable)args[0]);
                case "bunyaRank_kojin":
                    return reportItemCreator.bunyaRank_kojin((DataTable)args[0]);
                case "bunyaDev_kojin":
                    return reportItemCreator.bunyaDev_kojin((DataTable)args[0]);
                case "getKamokuBunya":
                    return reportItemCreator.getKamokuBunya((long)args[0]);
                case "checkTestUsed":
                    return reportItemCreator.checkTestUsed((long)args[0]);

                default:
                    CallUpMember member = new CallUpMember();
                    return member.CallUpMethodAndReturnValue(this.reportItemCreator, MethodName, args);
            }
        }

        /// <summary>
        /// xmlのValue設定:シートに値を設定
        /// </summary>
        /// <param name="Array"></param>
        /// <param name="ArrayNode"></param>
        /// <param name="examineeId"></param>
        /// <returns></returns>
        private void setValue(XControler xCon, string targetNodeStr, ExcelDealer xDlr, long ExamineeId = -1, string copySheetName = "")
        {
            string selectNodeStr = "//" + targetNodeStr + "/Array";
            XmlNodeList nodeList = xCon.getSelectNodes(selectNodeStr);
            if (nodeList != null && nodeList.Count > 0)
            {
                for (int i = 0; i < nodeList.Count; i++)
                {
                    XmlNode ArrayNode = nodeList[i];
                    XmlAttribute RowAtt = ArrayNode.Attributes["Row"];
                    XmlAttribute ColumnAtt = ArrayNode.Attributes["Column"];
                    XmlAttribute WidthAtt = ArrayNode.Attributes["Width"];
                    XmlAttribute HeightAtt = ArrayNode.Attributes["Height"];
                    XmlAttribute SheetAtt = ArrayNode.Attributes["SheetName"];
                    int row = int.Parse(RowAtt.Value);
                    int column = int.Parse(ColumnAtt.Value);
                    int width = int.Parse(WidthAtt.Value);
                    int height = int.Parse(HeightAtt.Value);
                    string sheetName = "";
                    if (copySheetName != "")
                    {
                        sheetName = copySheetName;
                    }
                    else if (SheetAtt != null)
                    {
                        sheetName = SheetAtt.Value.ToString();
                    }
                    Object[,] baseArray = xDlr.GetCellValue(sheetName, row, column, height, width);
                    baseArray = CreateArray(baseArray, ArrayNode, ExamineeId);
                    xDlr.SetValueToExcelRange(baseArray, sheetName, row, column);
                }
            }
        }

        /// <summary>
        /// xmlのValue設定:シートに値を設定
        /// </summary>
        /// <param name="Array"></param>
        /// <param name="ArrayNode"></param>
        /// <param name="examineeId"></param>
        /// <returns></returns>
        private void setValueToAnyTypeNodes(XControler xCon, string targetNodeStr, ExcelDealer xDlr, long ExamineeId = -1, string copySheetName = "")
        {
            string selectNodeStr = "//" + targetNodeStr + "/*";
            XmlNodeList nodeList = xCon.getSelectNodes(selectNodeStr);
            if (nodeList != null && nodeList.Count > 0)
            {
                List<Node> tmpList = new List<Node>();
                for (int i = 0; i < nodeList.Count; i++)
                {
                    XmlNode ArrayNode = nodeList[i];
                    int id = int.Parse(ArrayNode.Attributes["id"].Value);
                    Node node = new Node() { id = id, targetNode = ArrayNode, index = i };
                    tmpList.Add(node);
                }
                var ret = tmpList.OrderBy(n => n.id).ThenBy(n => n.index);
                
                foreach (Node node in ret)
                {
                    XmlNode ArrayNode = node.targetNode;
                    Stopwatch sw = new Stopwatch();
                    sw.Start();
                    switch (ArrayNode.Name.ToString())
                    {
                        case "Array":
                            takeArray(ArrayNode, xDlr, ExamineeId, copySheetName);
                            break;
                        case "InsertCells":
                            takeInsertCells(ArrayNode, xDlr, copySheetName);
                            break;
                        case "DeleateCells":
                            takeDeleateCells(ArrayNode, xDlr, copySheetName);
                            break;
                        case "DrawLine":
                            takeDrawLine(ArrayNode, xDlr, copySheetName);
                            break;
                        case "AddPicture":
                            takeAddPicture(ArrayNode, xDlr, ExamineeId, copySheetName);
                            break;
                        case "FitRange":
                            takeFitRange(ArrayNode, xDlr, copySheetName);
                            break;
                    }
                    sw.Stop();
                    System.Console.WriteLine(ArrayNode.Name + " : " + sw.ElapsedMilliseconds);
                }
            }
        }

        private void takeFitRange(XmlNode ArrayNode, ExcelDealer xDlr, string copySheetName = "")
        {
            string sheetName = "";
            int Row = 1;
            int Column = 1;
            int Height = 1;
            int Width = 1;
            if (copySheetName != "")
            {
                sheetName = copySheetName;
            }
            else if (!String.IsNullOrEmpty(ArrayNode.SelectSingleNode("SheetName").InnerText.ToString()))
            {
                sheetName = ArrayNode.SelectSingleNode("SheetName").InnerText.ToString();
            }
            Row = int.Parse(ArrayNode.SelectSingleNode("Row").InnerText.ToString());
            Column = int.Parse(ArrayNode.SelectSingleNode("Column").InnerText.ToString());
            Height = int.Parse(ArrayNode.SelectSingleNode("Height").InnerText.ToString());
            Width = int.Parse(ArrayNode.SelectSingleNode("Width").InnerText.ToString());
            xDlr.FitRange(sheetName, Row, Column, Height, Width);
        }

        private void takeAddPicture(XmlNode ArrayNode, ExcelDealer xDlr, long ExamineeId = -1, string copySheetName = "")
        {
            string replaceImgPath = "";
            XmlNodeList childNodes = ArrayNode.SelectNodes("GetValue");
            replaceImgPath = (string)this.getArrStr(childNodes[0], ExamineeId);
            if (File.Exists(replaceImgPath))
            {
                Bitmap img = new Bitmap(replaceImgPath);
                double trimLeft = 0;
                double trimTop = 0;
                double trimWidth = 0;
                double trimHeight = 0;
                trimLeft = double.Parse(ArrayNode.SelectSingleNode("trimLeft").InnerText.ToString());
                trimTop = double.Parse(ArrayNode.SelectSingleNode("trimTop").InnerText.ToString());
                trimWidth = double.Parse(ArrayNode.SelectSingleNode("trimWidth").InnerText.ToString());
                trimHeight = double.Parse(ArrayNode.SelectSingleNode("trimHeight").InnerText.ToString());

                float dpiX = img.HorizontalResolution;
                float dpiY = img.VerticalResolution;
                trimLeft = ImageControler.ConvertMillimeterToPixel(trimLeft, dpiX);
                trimTop = ImageControler.ConvertMillimeterToPixel(trimTop, dpiY);
                trimWidth = ImageControler.ConvertMillimeterToPixel(trimWidth, dpiX);
                trimHeight = ImageControler.ConvertMillimeterToPixel(trimHeight, dpiY);

                Rectangle trimRectangle = new Rectangle((int)trimLeft, (int)trimTop, (int)trimWidth, (int)trimHeight);
                Bitmap trimedImg = img.Clone(trimRectangle, img.PixelFormat);

                bool RotateFlag = bool.Parse(ArrayNode.SelectSingleNode("RotateFlag").InnerText.ToString());
                if (RotateFlag)
                {
                    trimedImg.RotateFlip(System.Drawing.RotateFlipType.Rotate270FlipNone);
                }

                int Row = 1;
                int Column = 1;
                int Width = 1;
                int Height = 1;
                string SheetName = "";
                Row = int.Parse(ArrayNode.SelectSingleNode("Row").InnerText.ToString());
                Column = int.Parse(ArrayNode.SelectSingleNode("Column").InnerText.ToString());
                Width = int.Parse(ArrayNode.SelectSingleNode("Width").InnerText.ToString());
                Height = int.Parse(ArrayNode.SelectSingleNode("Height").InnerText.ToString());
                SheetName = ArrayNode.SelectSingleNode("SheetName").InnerText.ToString();
                ExcelDealer.xyDouble xy1 = xDlr.GetCellLoc(SheetName, Row, Column);
                ExcelDealer.xyDouble xy2 = xDlr.GetCellLoc(SheetName, Height, Width);
                string tmpFilePath = Path.GetTempFileName();
                try
                {
                    trimedImg.Save(tmpFilePath);

                    img.Dispose();
                    trimedImg.Dispose();

                    xDlr.AddPicture(tmpFilePath, (float)xy1.y, (float)xy1.x, (float)(xy2.x - xy1.x), (float)(xy2.y - xy1.y), SheetName);
                }
                finally
                {
                    if (File.Exists(tmpFilePath))
                    {
                        File.Delete(tmpFilePath);
                    }
                }
            }
        }

        private void takeInsertCells(XmlNode ArrayNode, ExcelDealer xDlr, string copySheetName = "")
        {
            XmlNode copyAreaNode = ArrayNode.SelectSingleNode("copyArea");
            XmlNode insertAreaNode = ArrayNode.SelectSingleNode("InsertArea");

            ExcelDealer.NsExArea copyAreaStruct;
            copyAreaStruct = new ExcelDealer.NsExArea();
            if (copySheetName != "")
            {
                copyAreaStruct.sheetName = copySheetName;
            }
            else if (!String.IsNullOrEmpty(copyAreaNode.SelectSingleNode("SheetName").InnerText.ToString()))
            {
                copyAreaStruct.sheetName = copyAreaNode.SelectSingleNode("SheetName").InnerText.ToString();
            }
            copyAreaStruct.rNum = int.Parse(copyAreaNode.SelectSingleNode("Row").InnerText.ToString());
            copyAreaStruct.cNum = int.Parse(copyAreaNode.SelectSingleNode("Column").InnerText.ToString());
            copyAreaStruct.rCount = int.Parse(copyAreaNode.SelectSingleNode("Height").InnerText.ToString());
            copyAreaStruct.cCount = int.Parse(copyAreaNode.SelectSingleNode("Width").InnerText.ToString());
            
            ExcelDealer.NsExArea insertAreaStruct;
            insertAreaStruct = new ExcelDealer.NsExArea();
            if (copySheetName != "")
            {
                insertAreaStruct.sheetName = copySheetName;
            }
            else if (!String.IsNullOrEmpty(insertAreaNode.SelectSingleNode("SheetName").InnerText.ToString()))
            {
                insertAreaStruct.sheetName = insertAreaNode.SelectSingleNode("SheetName").InnerText.ToString();
            }
            insertAreaStruct.rNum = int.Parse(insertAreaNode.SelectSingleNode("Row").InnerText.ToString());
            insertAreaStruct.cNum = int.Parse(insertAreaNode.SelectSingleNode("Column").InnerText.ToString());
            insertAreaStruct.rCount = int.Parse(insertAreaNode.SelectSingleNode("Height").InnerText.ToString());
            insertAreaStruct.cCount = int.Parse(insertAreaNode.SelectSingleNode("Width").InnerText.ToString());

            string directionType = ArrayNode.SelectSingleNode("挿入方向").InnerText.ToString();
            ExcelDealer.xlDirection direction = ExcelDealer.xlDirection.xlDown;
            if (directionType == Enums.cellDirection.下.ToString()) {
                direction = ExcelDealer.xlDirection.xlDown;
            } else if (directionType == Enums.cellDirection.右.ToString()) {
                direction = ExcelDealer.xlDirection.xlToRight;
            } else if (directionType == Enums.cellDirection.左.ToString()) {
                direction = ExcelDealer.xlDirection.xlToLeft;
            } else if (directionType == Enums.cellDirection.上.ToString()) {
                direction = ExcelDealer.xlDirection.xlUp;
            }

            string originType = ArrayNode.SelectSingleNode("書式").InnerText.ToString();
            ExcelDealer.xlInsertFormatOrigin origin = ExcelDealer.xlInsertFormatOrigin.xlFormatFromLeftOrAbove;
            if (originType == Enums.InsertFormatOrigin.左上.ToString())
            {
                origin = ExcelDealer.xlInsertFormatOrigin.xlFormatFromLeftOrAbove;
            }
            else if (originType == Enums.InsertFormatOrigin.右下.ToString())
            {
                origin = ExcelDealer.xlInsertFormatOrigin.xlFormatFromRightOrBelow;
            }
            xDlr.CopyToInsertCells(copyAreaStruct, insertAreaStruct, direction, origin);              
        }

        private void takeDeleateCells(XmlNode ArrayNode, ExcelDealer xDlr, string copySheetName = "")
        {
            XmlNode deleateAreaNode = ArrayNode.SelectSingleNode("deleateArea");

            ExcelDealer.NsExArea deleateAreaStruct;
            deleateAreaStruct = new ExcelDealer.NsExArea();
            if (copySheetName != "")
            {
                deleateAreaStruct.sheetName = copySheetName;
            }
            else if (!String.IsNullOrEmpty(deleateAreaNode.SelectSingleNode("SheetName").InnerText.ToString()))
            {
                deleateAreaStruct.sheetName = deleateAreaNode.SelectSingleNode("SheetName").InnerText.ToString();
            }
            deleateAreaStruct.rNum = int.Parse(deleateAreaNode.SelectSingleNode("Row").InnerText.ToString());
            deleateAreaStruct.cNum = int.Parse(deleateAreaNode.SelectSingleNode("Column").InnerText.ToString());
            deleateAreaStruct.rCount = int.Parse(deleateAreaNode.SelectSingleNode("Height").InnerText.ToString());
            deleateAreaStruct.cCount = int.Parse(deleateAreaNode.SelectSingleNode("Width").InnerText.ToString());

            string directionType = ArrayNode.SelectSingleNode("挿入方向").InnerText.ToString();
            ExcelDealer.xlDirection direction = ExcelDealer.xlDirection.xlDown;
            if (directionType == Enums.cellDirection.下.ToString())
            {
                direction = ExcelDealer.xlDirection.xlDown;
            }
            else if (directionType == Enums.cellDirection.右.ToString())
            {
                direction = ExcelDealer.xlDirection.xlToRight;
            }
            else if (directionType == Enums.cellDirection.左.ToString())
            {
                direction = ExcelDealer.xlDirection.xlToLeft;
            }
            else if (directionType == Enums.cellDirection.上.ToString())
            {
                direction = ExcelDealer.xlDirection.xlUp;
            }

            xDlr.DeleateToTargetCells(deleateAreaStruct, direction);
        }

        private void takeArray(XmlNode ArrayNode, ExcelDealer xDlr, long ExamineeId = -1, string copySheetName = "")
        {
            Console.WriteLine("takeArray00 : " + System.DateTime.Now.ToString("HH:mm:ss:fff"));
            XmlAttribute RowAtt = ArrayNode.Attributes["Row"];
            XmlAttribute ColumnAtt = ArrayNode.Attributes["Column"];
            XmlAttribute WidthAtt = ArrayNode.Attributes["Width"];
            XmlAttribute HeightAtt = ArrayNode.Attributes["Height"];
            XmlAttribute SheetAtt = ArrayNode.Attributes["SheetName"];
            int row = int.Parse(RowAtt.Value);
            int column = int.Parse(ColumnAtt.Value);
            int width = int.Parse(WidthAtt.Value);
            int height = int.Parse(HeightAtt.Value);
            string sheetName = "";
            if (copySheetName != "")
            {
                sheetName = copySheetName;
            }
            else if (SheetAtt != null)
            {
                sheetName = SheetAtt.Value.ToString();
            }
            Console.WriteLine("takeArray01 : " + System.DateTime.Now.ToString("HH:mm:ss:fff") + " W : " + width + " H : " + height);
            object[,] baseArray = xDlr.GetCellValue(sheetName, row, column, height, width);
            Console.WriteLine("takeArray02 : " + System.DateTime.Now.ToString("HH:mm:ss:fff") + " W : " + width + " H : " + height);
            baseArray = CreateArray(baseArray, ArrayNode, ExamineeId);
            Console.WriteLine("takeArray03 : " + System.DateTime.Now.ToString("HH:mm:ss:fff") + " W : " + width + " H : " + height);
            xDlr.SetValueToExcelRange(baseArray, sheetName, row, column);
            Console.WriteLine("takeArray04 : " + System.DateTime.Now.ToString("HH:mm:ss:fff") + " W : " + width + " H : " + height);
        }

        private void takeDrawLine(XmlNode ArrayNode, ExcelDealer xDlr, string copySheetName = "")
        {
            string sheetName = "";


            if (copySheetName != "")
            {
                sheetName = copySheetName;
            }
            else if (!String.IsNullOrEmpty(ArrayNode.SelectSingleNode("SheetName").InnerText.ToString()))
            {
                sheetName = ArrayNode.SelectSingleNode("SheetName").InnerText.ToString();
            }

            ExcelDealer.xlBordersInfo bordersInfo;
            bordersInfo = new ExcelDealer.xlBordersInfo();
            bordersInfo.edgeTop = getTargetNodeValueToBool(ArrayNode, "edgeTop");
            bordersInfo.edgeBottom = getTargetNodeValueToBool(ArrayNode, "edgeBottom");
            bordersInfo.edgeRight = getTargetNodeValueToBool(ArrayNode, "edgeRight");
            bordersInfo.edgeLeft = getTargetNodeValueToBool(ArrayNode, "edgeLeft");
            bordersInfo.insideHorizontal = getTargetNodeValueToBool(ArrayNode, "insideHorizontal");
            bordersInfo.insideVertical = getTargetNodeValueToBool(ArrayNode, "insideVertical");
            bordersInfo.xlDiagonalUp = getTargetNodeValueToBool(ArrayNode, "xlDiagonalUp");
            bordersInfo.xlDiagonalDown = getTargetNodeValueToBool(ArrayNode, "xlDiagonalDown");
            string boderColorStr = ArrayNode.SelectSingleNode("borderCorlor").InnerText.ToString();
            bordersInfo.boderColor = System.Convert.ToInt32(boderColorStr, 16);
            string boderLineStyleStr = ArrayNode.SelectSingleNode("borderLineStyle").InnerText.ToString();
            ExcelDealer.NsExBoderLineStyle boderLineStyle = ExcelDealer.NsExBoderLineStyle.lsLineStyleNone;
            if (boderLineStyleStr == Enums.borderStyle.実線.ToString())
            {
                boderLineStyle = ExcelDealer.NsExBoderLineStyle.lsContinuous;
            }
            else if (boderLineStyleStr == Enums.borderStyle.波線.ToString())
            {
                boderLineStyle = ExcelDealer.NsExBoderLineStyle.lsDash;
            }
            else if (boderLineStyleStr == Enums.borderStyle.一点鎖線.ToString())
            {
                boderLineStyle = ExcelDealer.NsExBoderLineStyle.lsDashDot;
            }
            else if (boderLineStyleStr == Enums.borderStyle.二点鎖線.ToString())
            {
                boderLineStyle = ExcelDealer.NsExBoderLineStyle.lsDashDotDot;
            }
            else if (boderLineStyleStr == Enums.borderStyle.点線.ToString())
            {
                boderLineStyle = ExcelDealer.NsExBoderLineStyle.lsDot;
            }
            else if (boderLineStyleStr == Enums.borderStyle.二重線.ToString())
            {
                boderLineStyle = ExcelDealer.NsExBoderLineStyle.lsDouble;
            }
            else if (boderLineStyleStr == Enums.borderStyle.斜め一点鎖線.ToString())
            {
                boderLineStyle = ExcelDealer.NsExBoderLineStyle.lsSlantDashDot;
            }
            else if (boderLineStyleStr == Enums.borderStyle.線なし.ToString())
            {
                boderLineStyle = ExcelDealer.NsExBoderLineStyle.lsLineStyleNone;
            }
            bordersInfo.boderLineStyle = boderLineStyle;
            string boderWeightStr = ArrayNode.SelectSingleNode("borderWeight").InnerText.ToString();
            ExcelDealer.NsExBoderWeight boderWeight = ExcelDealer.NsExBoderWeight.bwThin;
            if (boderWeightStr == Enums.borderWeight.極細線.ToString())
            {
                boderWeight = ExcelDealer.NsExBoderWeight.bwHairLine;
            }
            else if (boderWeightStr == Enums.borderWeight.細線.ToString())
            {
                boderWeight = ExcelDealer.NsExBoderWeight.bwThin;
            }
            else if (boderWeightStr == Enums.borderWeight.中太線.ToString())
            {
                boderWeight = ExcelDealer.NsExBoderWeight.bwMedium;
            }
            else if (boderWeightStr == Enums.borderWeight.太線.ToString())
            {
                boderWeight = ExcelDealer.NsExBoderWeight.bwThick;
            }
            bordersInfo.boderWeight = boderWeight;

            int row = int.Parse(ArrayNode.SelectSingleNode("Row").InnerText.ToString());
            int column = int.Parse(ArrayNode.SelectSingleNode("Column").InnerText.ToString());
            int height = int.Parse(ArrayNode.SelectSingleNode("Height").InnerText.ToString());
            int width = int.Parse(ArrayNode.SelectSingleNode("Width").InnerText.ToString());

            xDlr.DrawBordersOfExcelRange(bordersInfo, sheetName, row, column, height, width);
        }

        /// <summary>
        /// xMLのtargetNodeNameの値をブール値化する
        /// </summary>
        public bool getTargetNodeValueToBool(XmlNode xNode, string targetNodeName)
        {
            bool retBool = false;
            XmlNode tNode = xNode.SelectSingleNode(targetNodeName);
            string tStr = tNode.InnerText;
            bool ctStr = false;
            bool.TryParse(tStr, out ctStr);
            if (ctStr)
            {
                retBool = bool.Parse(tNode.InnerText);
            }

            return retBool;
        }

        /// <summary>
        /// ExcelRangeの配列を作る
        /// </summary>
        /// <param name="Array"></param>
        /// <param name="ArrayNode"></param>
        /// <param name="examineeId"></param>
        /// <returns></returns>
        private object[,] CreateArray(object[,] Array, XmlNode ArrayNode, long ExamineeId)
        {
            XmlNodeList textNodeList = ArrayNode.SelectNodes("Text");
            if (textNodeList != null)
            {
                for (int i = 0; i < textNodeList.Count; i++)
                {
                    Console.WriteLine("takeArray0201 : " + System.DateTime.Now.ToString("HH:mm:ss:fff"));
                    XmlNode textNode = textNodeList[i];
                    object oTxt = "";
                    int row = -1;
                    int column = -1;
                    if (textNode.Attributes["X"] != null && textNode.Attributes["Y"] != null
                        && int.Parse(textNode.Attributes["X"].Value) >= 0
                        && int.Parse(textNode.Attributes["Y"].Value) >= 0)
                    {
                        row = int.Parse(textNode.Attributes["X"].Value);
                        column = int.Parse(textNode.Attributes["Y"].Value);
                    }
                    else if (textNode.Attributes["R"] != null && textNode.Attributes["C"] != null
                        && int.Parse(textNode.Attributes["R"].Value) >= 0
                        && int.Parse(textNode.Attributes["C"].Value) >= 0)
                    {
                        row = int.Parse(textNode.Attributes["R"].Value);
                        column = int.Parse(textNode.Attributes["C"].Value);
                    }
                    XmlNodeList SubNodeList = textNode.SelectNodes("GetValue");

                    Console.WriteLine("takeArray0202 : " + System.DateTime.Now.ToString("HH:mm:ss:fff"));
                    string insertAngle = "";
                    if (SubNodeList != null && SubNodeList.Count > 0)
                    {
                        for (int j = 0; j < SubNodeList.Count; j++)
                        {
                            XmlNode SubNode = SubNodeList[j];
                            oTxt = getArrStr(SubNode, ExamineeId);
                            if (SubNode.Attributes["InsertAngle"] != null)
                            {
                                insertAngle = SubNode.Attributes["InsertAngle"].Value;
                            }
                        }
                    }
                    else
                    {
                        XmlNodeList strList = textNode.SelectNodes("Str");

                        XmlNodeList fstrList = textNode.SelectNodes("frontStr");
                        XmlNodeList bstrList = textNode.SelectNodes("backStr");
                        string tmpStr = strList[0].InnerText.ToString();
                        if (fstrList != null && fstrList.Count > 0)
                        {
                            tmpStr = fstrList[0].InnerText.ToString() + tmpStr;
                        }
                        if (bstrList != null && bstrList.Count > 0)
                        {
                            tmpStr = tmpStr + bstrList[0].InnerText.ToString();
                        }
                        oTxt = tmpStr;
                    }
                    
                    Console.WriteLine("takeArray0203 : " + System.DateTime.Now.ToString("HH:mm:ss:fff"));
                    int row1 = row + 1;
                    int column1 = column + 1;
                    if (oTxt is List<string>)
                    {      // 「List<string>型」の場合
                        List<string> tListStr = oTxt as List<string>;
                        for (int j = 0; j < tListStr.Count; j++)
                        {
                            if (insertAngle == "Column")
                            {
                                Array[row1, column1 + j] = tListStr[j];
                            }
                            else if (insertAngle == "Row")
                            {
                                Array[row1 + j, column1] = tListStr[j];
                            }
                        }
                    }
                    else if (oTxt is DataTable)
                    {      // 「DataTable型」の場合
                        System.Data.DataTable dt = oTxt as System.Data.DataTable;
                        for (int c = 0; c < dt.Columns.Count; c++)
                        {
                            int columnNo1 = column1 + c;
                            for (int r = 0; r < dt.Rows.Count; r++)
                            {
                                Array[row1 + r, columnNo1] = dt.Rows[r].Field<string>(c);
                            }
                        }
                    }
                    else if (oTxt.ToString().Length > 0
                        || !string.IsNullOrEmpty(oTxt.ToString()))
                    {      // 上記以外
                        Array[row1, column1] = oTxt;
                    }
                    else
                    {
                        Array[row1, column1] = "";
                    }
                    Console.WriteLine("takeArray0204 : " + System.DateTime.Now.ToString("HH:mm:ss:fff"));
                }
            }
            return Array;
        }

        /// <summary>
        /// valueNode(②…「Array」と「①」の間にあるノード)のメソッドと、
        /// valueNodeの子孫(③…引数や値の指定)から、値を文字列で返す
        /// </summary>
        /// <param name="valueNode"></param>
        /// <param name="examineeId"></param>
        /// <returns></returns>
        private object getArrStr(XmlNode valueNode, long ExamineeId = -1)
        {
            object cellStr = "";
            int argsNum = 1;
            string eachTargetValueMethod = valueNode.Attributes["Method"].Value;	// 取得する値の為のメソッド名

            // 引数がDataTable型のArgumentよりargsを作る
            DataTable argDT = new DataTable();
            object[] args = new object[argsNum];
            argDT = CreateArugument(valueNode, ExamineeId);
            if (argDT == null)
            {
                args = null;
            }
            else
            {
                args[argsNum - 1] = argDT;
            }

            cellStr = this.callUpTargetMethod(eachTargetValueMethod, args);	// 指定メソッドで値を取得し文字列に変換する
            return cellStr;
        }

        /// <summary>
        /// 引数指定のXmlより、DataTable型にして返す
        /// </summary>
        /// <returns></returns>
        private DataTable CreateArugument(XmlNode valueNode, long ExamineeId = -1)
        {
            System.Data.DataTable retDT = new DataTable();
            XmlNodeList argumentChildList = valueNode.SelectNodes("引数");

            if (argumentChildList != null && argumentChildList.Count > 0)
            {
                for (int j = 0; j < argumentChildList.Count; j++)
                {
                    XmlNode argumentChild = argumentChildList[j];
                    XmlNodeList ChildList = argumentChild.ChildNodes;
                    if (j == 0)
                    {
                        retDT = addColumnFromXml(retDT, ChildList);
                    }
                    DataRow argRow = createRowFromXml(retDT, ChildList, ExamineeId);
                    retDT.Rows.Add(argRow);
                }
            }
            else
            {
                retDT = null;
            }
            return retDT;
        }

        /// <summary>
        /// 指定DataTableに引数指定のXmlよりノード(根)の数だけNameをカラムに追加
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="ChildNodeList"></param>
        /// <returns></returns>
        private DataTable addColumnFromXml(DataTable dt, XmlNodeList ChildNodeList)
        {
            if (ChildNodeList != null && ChildNodeList.Count > 0)
            {
                for (int i = 0; i < ChildNodeList.Count; i++)
                {
                    XmlNode ChildNode = ChildNodeList[i];
                    string colName = ChildNode.Name;
                    dt.Columns.Add(colName, Type.GetType("System.String"));
                }
            }
            return dt;
        }

        /// <summary>
        /// 指定DataTableに引数指定のXmlよりノード(根)の数だけ引数から値を取得しDataTableに一行追加
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="ChildNodeList"></param>
        /// <param name="ExamineeId"></param>
        /// <returns></returns>
        private DataRow createRowFromXml(DataTable dt, XmlNodeList ChildNodeList, long ExamineeId = -1)
        {
            DataRow retRow = dt.NewRow();
            if (ChildNodeList != null && ChildNodeList.Count > 0)
            {
                for (int k = 0; k < ChildNodeList.Count; k++)
                {
                    XmlNode ChildNode = ChildNodeList[k];
                    string colName = ChildNode.Name;
                    string valStr = "";
                    XmlAttribute MethodAtt = ChildNode.Attributes["Method"];
                    if (MethodAtt != null)
                    {
                        switch (MethodAtt.Value.ToString())
                        {
                            case "NamelistParentId":
                                valStr = this.DataUnitId.ToString();
                                break;
                            case "ExamineeId":
                                valStr = ExamineeId.ToString();
                                break;
                            case "GetThisDataUnitId":
                                valStr = this.DataUnitId.ToString();
                                break;
                            default:
                                Object[] tmpArry = new object[1];
                                DataTable tmpDT = new DataTable();
                                tmpDT = this.CreateArugument(ChildNode, ExamineeId);
                                if (tmpDT == null)
                                {
                                    tmpArry = null;
                                }
                                else
                                {
                                    tmpArry[0] = tmpDT;
                                }
                                valStr = this.callUpTargetMethod(MethodAtt.Value.ToString(), tmpArry).ToString();
                                break;
                        }
                    }
                    else
                    {
                        switch (colName)
                        {
                            case "NamelistParentId":
                                valStr = this.DataUnitId.ToString();
                                break;
                            case "ExamineeId":
                                if (ChildNode.InnerText.ToString() == "GetExamineeId")
                                {
                                    valStr = ExamineeId.ToString();
                                }
                                else
                                {
                                    valStr = ChildNode.InnerText.ToString();
                                }
                                break;
                            case "DataunitId":
                                valStr = this.DataUnitId.ToString();
                                break;
                            case "ExamineePropertyValue":
                                if (ExamineeId > -1)
                                {
                                    if (ChildNode.InnerText.ToString() == "属性値")
                                    {
                                        valStr = "属性値" + ExamineeId.ToString();
                                    }
                                    else
                                    {
                                        valStr = ChildNode.InnerText.ToString();
                                    }
                                }
                                else
                                {
                                    valStr = ChildNode.InnerText.ToString();
                                }
                                break;
                            default:
                                valStr = ChildNode.InnerText.ToString();
                                break;
                        }
                    }

                    retRow[colName] = valStr;
                }
            }
            return retRow;
        }

        private DataRow createRowFromXml_examName(DataTable dt, XmlNodeList ChildNodeList,string examName)
        {
            DataRow retRow = dt.NewRow();
            retRow["テスト名"] = examName;
            if (ChildNodeList != null && ChildNodeList.Count > 0)
            {
                for (int k = 0; k < ChildNodeList.Count; k++)
                {
                    XmlNode ChildNode = ChildNodeList[k];
                    string colName = ChildNode.Name;
                    string valStr = "";
                    valStr = ChildNode.Value.ToString();

                    retRow[colName] = valStr;
                }
            }
            return retRow;
        }



        #region "Dispose処理（追加）"
        /// <summary>
        /// Dispose-IDisposable インターフェースの実装
        /// （アンマネージドリソースを開放する）
        /// </summary>
        public void Dispose()
        {
            //このオブジェクトによって使用されている
            //アンマネージドリソースをすべて解放する
            Dispose(true);
            //ガベージコレクションから、Finalizeメソッド
            //を呼ばれないようにする
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// アンマネージドリソースを解放するDispose(bool disposing)の実装
        /// </summary>
        /// <param name="disposing">明示的に呼ばれたらtrue,GCから呼ばれたらfalse</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            if (disposing)
            {
                if (reportItemCreator != null)
                    reportItemCreator.Dispose();
            }

            disposed = true;
        }
        #endregion


        private bool disposed = false;

    }

}
