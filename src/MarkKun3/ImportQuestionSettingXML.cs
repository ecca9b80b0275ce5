/*
 * Imports preinstalled answer-and-score definitions from Components/ImportQuestionSetting.xml into
 * the data-unit tree and keeps them matched to the "qVersion" option stored on the imported top
 * unit. CheckImport compares that stored version with the file's and asks the user first.
 * SetQuestionSettingXML then builds the whole tree on first use, or on later runs applies build
 * corrections, major additions and minor additions and writes the new version back. Recursive
 * builders turn folder, exam, subject and test elements into units and pass each questions element
 * to a question writer. New exam IDs feed SetOutputSetting, and a digital-scoring path also
 * imports page images and generates a free-format sheet.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Xml;
using CommonSettingIF;
using CommonXDAO;
using Core;
using static Core.BaseDAO;
using DataunitIF;
using Definition;
using Definition.QuestionSetting;
using DigiRakuFreeFormatIF;
using QuestionSettingIF;
using ZipFileManager;

namespace MarkKun3
{
    /// <summary>
    /// Every member is static and each entry point reloads the XML file itself, so calls share
    /// nothing except the data-unit entity, the sheet info and the databases passed in.
    /// </summary>
    class ImportQuestionSettingXML
    {
        //qVersionを確認し、メッセージ表示可否を返す
        public static bool CheckImport(DataunitEntity dataunitEntity, MainWindow w, bool isLoaded = true)
        {
            // Returns true only when the bundled file exists, its version differs from the stored
            // one, and the user presses OK in the single dialog shown; each prompting branch
            // returns, so at most one dialog appears per call.
            var exeFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var iQuestionN = Path.Combine(exeFolder, "Components", "ImportQuestionSetting.xml");

            // Without the bundled file there is nothing to import, so no prompt is shown.
            if (!File.Exists(iQuestionN))
            {
                return false;
            }
            var xmlDocument = new XmlDocument();
            xmlDocument.Load(iQuestionN);
            var docNode = xmlDocument.DocumentElement;
            //xmlファイルにある一番上のバージョン情報（Zの正解配点のバージョン情報）
            var topEle = (XmlElement)docNode.ChildNodes[0];
            // GetAttribute returns "" when the attribute is absent, so a file without qVersion
            // compares as an empty version.
            var newQVersion = topEle.GetAttribute("qVersion");

            // GetOptionValue gives "" unless exactly one option row is named qVersion, and an
            // empty result is treated as a first run below.
            var mnowQuestionVersion = GetOptionValue(dataunitEntity.OptionDt, "qVersion");

            // Any difference, not only an increase, enters the comparison; equal strings go
            // straight to the final false.
            if (newQVersion != mnowQuestionVersion)
            {

                //以前の「正解配点」のバージョンが無い時（初めての場合）
                if (mnowQuestionVersion.Length == 0)
                {
                    MessageBoxResult result =
                        MessageBox.Show("Ｚ会とセンター試験用の正解配点の登録を\r\n始めてもよろしいでしょうか？\r\nこの処理には数分かかる場合があります。", ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                            MessageBoxButton.OKCancel,
                            MessageBoxImage.Question);
                    // First run: OK returns true, while Cancel leaves the branch and reaches the
                    // final false.
                    if (result == MessageBoxResult.OK)
                    {
                        return true;
                    }
                }
                else
                {
                    // Versions are dot-separated numbers read as Int16, such as "2.1.0"; a part
                    // that is not numeric makes Convert.ToInt16 throw, and each part that is read
                    // must exist.
                    var newQVersionSpits = newQVersion.Split('.');
                    var nowQVersionSpits = mnowQuestionVersion.Split('.');
                    var nowMajorVersion = Convert.ToInt16(nowQVersionSpits[0]);
                    var newMajorVersion = Convert.ToInt16(newQVersionSpits[0]);


                    //メジャーバージョンが増えていた時
                    if (nowMajorVersion < newMajorVersion)
                    {
                        MessageBoxResult result =
                                    MessageBox.Show(
                                        "Ｚ会またはセンター試験の新しい年度の正解配点の登録を\r\n始めてもよろしいでしょうか？\r\nこの処理には数分かかる場合があります。",
                                        ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                                        MessageBoxButton.OKCancel,
                                        MessageBoxImage.Question);
                        if (result == MessageBoxResult.OK)
                        {
                            return true;
                        }
                        return false;
                    }

                    //マイナーバージョンが増えていた時
                    var nowMinorVersion = Convert.ToInt16(nowQVersionSpits[1]);
                    var newMinorVersion = Convert.ToInt16(newQVersionSpits[1]);
                    //xmlファイルに一個目以外のノードがもうすでに記載されているかどうか
                    if (newMajorVersion == nowMajorVersion && nowMinorVersion < newMinorVersion && docNode.ChildNodes.Count > 1)
                    {
                        MessageBoxResult result =
                            MessageBox.Show(
                                "Ｚ会の正解配点の追加登録を始めてもよろしいでしょうか？\r\nこの処理には数分かかる場合があります。",
                                ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                                MessageBoxButton.OKCancel,
                                MessageBoxImage.Question);
                        if (result == MessageBoxResult.OK)
                        {
                            return true;
                        }
                        return false;
                    }

                    //ビルドバージョンが増えていた時
                    var nowBuildVersion = Convert.ToInt16(nowQVersionSpits[2]);
                    var newBuildVersion = Convert.ToInt16(newQVersionSpits[2]);

                    //xmlファイルに二個目のノードがもうすでに記載されているかどうか
                    if (nowBuildVersion < newBuildVersion && docNode.ChildNodes.Count > 2)
                    {
                        MessageBoxResult result =
                            MessageBox.Show("Ｚ会またはセンター試験の正解配点に間違いが見つかりました。\r\n" +
                                            "修正を行ってもよろしいでしょうか。"
                                            , ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                                            MessageBoxButton.OKCancel,
                                            MessageBoxImage.Question);
                        if (result == MessageBoxResult.OK)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Applies the bundled data without asking. Root children are used by position: index 0 is
        /// the answer tree whose top element carries qVersion, 1 holds minor additions, 2 holds
        /// build corrections and 3 holds output settings.
        /// </summary>
        public static void SetQuestionSettingXML(DataunitEntity dataunitEntity, string sheetInfoConnectionString)
        {
            var exeFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var iQuestionN = Path.Combine(exeFolder, "Components", "ImportQuestionSetting.xml");
            if (!File.Exists(iQuestionN))
            {
                return;
            }
            // The SheetInfoEntity is limited to these sheet types, and that same entity is handed
            // to every question writer below.
            var targetSheetType = new string[]
            {
                "SN-0088","SN-0430","SN-0431","SN-0431L","SN-0431R","SN-0432","SN-0432F","SN-0450"
            };

            SheetInfoEntity sheetInfoEntity = SheetInfoEntity.CreateSheetInfoEntity(sheetInfoConnectionString, "",
                targetSheetType, DBType.SQLite);

            //xmlドキュメント作成
            var xmlDocument = new XmlDocument();
            // The file is read again here; it must have the same root layout that CheckImport
            // relied on.
            xmlDocument.Load(iQuestionN);
            var docNode = xmlDocument.DocumentElement;
            var topEle = (XmlElement)docNode.ChildNodes[0];
            var newQVersion = topEle.GetAttribute("qVersion"); //xmlから読み込んだZ会の正解配点のバージョン情報
            // Collects the IDs of exam units created during this call, for the output-setting step
            // at the end.
            var addExamIDList = new List<long>();
            var nowqVersion = GetOptionValue(dataunitEntity.OptionDt, "qVersion");
            //以前の「正解配点」のバージョンが無い時（初めての場合）
            if (nowqVersion.Length == 0)
            {
                // First run: the whole root is walked under data unit ID 1, so every recognised
                // element becomes a new unit and every new exam ID lands in addExamIDList.
                RecursiveShowToTreeNode(docNode, 1, dataunitEntity, sheetInfoEntity, ref addExamIDList);
            }
            //以前の「正解配点」のバージョンが有れば（2回目以降起動）システムのバージョン番号(mQVersion)とxmlから読み込んだバージョン番号(mNQVersion)を比較
            else
            {
                // Equal versions mean nothing to apply; only a differing stored version continues.
                if (newQVersion != nowqVersion)
                {
                    //Ｚ会の正解配点のデータユニットのID
                    var correctQID = GetDataUnitID(dataunitEntity.OptionDt, "qVersion", nowqVersion);

                    // nowQVersionSpits holds the file's parts and newQVersionSpits the stored
                    // parts, so below every variable named now…Version is read from the stored
                    // version and every new…Version from the file.
                    var nowQVersionSpits = newQVersion.Split('.');
                    var newQVersionSpits = nowqVersion.Split('.');

                    //nodeの第一引数:Ｚ会の正解配点
                    var correctNode = docNode.ChildNodes[0];

                    //ビルドバージョンが増えていた時
                    var nowBuildVersion = Convert.ToInt16(newQVersionSpits[2]);
                    var newBuildVersion = Convert.ToInt16(nowQVersionSpits[2]);

                    //xmlファイルに二個目のノードがあるか
                    if (nowBuildVersion < newBuildVersion)
                    {
                        // Corrections run before any additions and only overwrite question data of
                        // tests that already exist; for example, stored build 0 against file build
                        // 1 applies every correction entry whose buildVersion exceeds 0.
                        if (docNode.ChildNodes.Count > 2)
                        {
                            SetCorrectQuestionSetting(correctNode, dataunitEntity, sheetInfoEntity, nowBuildVersion, docNode.ChildNodes[2]);
                        }
                    }

                    //メジャーバージョンが増えていた時
                    var nowMajorVersion = Convert.ToInt16(newQVersionSpits[0]);
                    var newMajorVersion = Convert.ToInt16(nowQVersionSpits[0]);
                    // A higher major number adds masters, folders and exams whose codes are not
                    // yet in the option table, placing new masters under the unit that holds
                    // qVersion.
                    if (nowMajorVersion < newMajorVersion)
                    {
                        SetQuestionSettingForMajor(correctQID, correctNode, dataunitEntity, sheetInfoEntity, ref addExamIDList);
                    }

                    //マイナーバージョンが増えていた時
                    var nowMinorVersion = Convert.ToInt16(newQVersionSpits[1]);
                    var newMinorVersion = Convert.ToInt16(nowQVersionSpits[1]);
                    //xmlファイルに一個目以外のノードがもうすでに記載されているかどうか
                    if (nowMinorVersion < newMinorVersion && docNode.ChildNodes.Count > 1)
                    {
                        SetQuestionSettingForMinor(correctNode, dataunitEntity, sheetInfoEntity, nowMinorVersion, docNode.ChildNodes[1], ref addExamIDList);
                    }
                    //更新した所の「バージョン番号」をXMLに保存した「バージョン番号」に置き換える
                    var mds = dataunitEntity.GetDataunitDs(correctQID);
                    // Only the qVersion option of the top unit is rewritten, so a later call with
                    // the same file finds the versions equal and applies nothing again.
                    foreach (DataRow dr in mds.Tables[DataunitEntity.GetTableName_OptionTable()].Rows)
                    {
                        var optionNameStr = (string)dr[DataunitEntity.GetColumnName_OptionTable_OptionName()];
                        if (optionNameStr == "qVersion")
                        {
                            dr[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = newQVersion;
                        }
                    }
                    DataunitManager.EditDataunit(mds, ref dataunitEntity);

                }
            }
            // Exam IDs exist only when new exam units were created, on a first run or by major or
            // minor additions; build corrections add none. The output settings come from the
            // fourth root child.
            if (addExamIDList.Count > 0)
            {
                SetOutputSetting(addExamIDList, docNode.ChildNodes[3], dataunitEntity);
            }
        }
        /// <summary>
        /// Digital-scoring counterpart for the frame-less sheet types below; it also takes the
        /// setting and read-setting connection strings used for scanned-data defaults and group
        /// IDs. On first use it builds the whole tree; on later runs with a different version it
        /// only rewrites the stored qVersion, and it does not call SetOutputSetting.
        /// </summary>
        public static void SetQuestionSettingXMLForDigitalScoring(DataunitEntity dataunitEntity,
			string sheetInfoConnectionString,string settingConnectionString,string readSettingConnectionString)
        {
            var exeFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var iQuestionN = Path.Combine(exeFolder, "Components", "ImportQuestionSetting.xml");
            if (!File.Exists(iQuestionN))
            {
                return;
            }
            var targetSheetType = new string[] {
                "SN-PFLA5S","SN-PFLA5D","SN-PFLA4S", "SN-PFLA4D","SN-PFLA3S","SN-PFLA3D",
                "SN-PFLB5S","SN-PFLB5D","SN-PFLB4S", "SN-PFLB4D"
            };
            var sheetInfoEntity = SheetInfoEntity.CreateSheetInfoEntity(sheetInfoConnectionString, "",targetSheetType, DBType.SQLite);
             //xmlドキュメント作成
            var xmlDocument = new XmlDocument();
            xmlDocument.Load(iQuestionN);
            var docNode = xmlDocument.DocumentElement;
            var topEle = (XmlElement)docNode.ChildNodes[0];
            var newQVersion = topEle.GetAttribute("qVersion"); //xmlから読み込んだＺ会の正解配点のバージョン情報
            var addExamIDList = new List<long>();

            var nowqVersion = GetOptionValue(dataunitEntity.OptionDt, "qVersion");
            //以前の「正解配点」のバージョンが無い時（初めての場合）
            if (nowqVersion.Length == 0)
            {
                // Returns right after the first build, so the version comparison below only
                // concerns later runs.
                RecursiveShowToTreeNodeForDigitalScoring(docNode, 1, dataunitEntity, sheetInfoEntity, ref addExamIDList,
                    settingConnectionString, readSettingConnectionString);

                return;
            }
            //以前の「正解配点」のバージョンが有れば（2回目以降起動）システムのバージョン番号(mQVersion)とxmlから読み込んだバージョン番号(mNQVersion)を比較
            if (newQVersion != nowqVersion)
            {
                //Ｚ会の正解配点のデータユニットのID
                var correctQID = GetDataUnitID(dataunitEntity.OptionDt, "qVersion", nowqVersion);

                // The parts are split in the same arrangement as in SetQuestionSettingXML; each
                // one read must be numeric, or Convert.ToInt16 throws before the stored version is
                // rewritten.
                var nowQVersionSpits = newQVersion.Split('.');
                var newQVersionSpits = nowqVersion.Split('.');

                var nowBuildVersion = Convert.ToInt16(newQVersionSpits[2]);
                var newBuildVersion = Convert.ToInt16(nowQVersionSpits[2]);

                var nowMajorVersion = Convert.ToInt16(newQVersionSpits[0]);
                var newMajorVersion = Convert.ToInt16(nowQVersionSpits[0]);

                var nowMinorVersion = Convert.ToInt16(newQVersionSpits[1]);
                var newMinorVersion = Convert.ToInt16(nowQVersionSpits[1]);

                //更新した所の「バージョン番号」をXMLに保存した「バージョン番号」に置き換える
                var mds = dataunitEntity.GetDataunitDs(correctQID);
                // The stored qVersion is replaced with the file's, so the next comparison finds
                // them equal.
                foreach (DataRow dr in mds.Tables[DataunitEntity.GetTableName_OptionTable()].Rows)
                {
                    var optionNameStr = (string)dr[DataunitEntity.GetColumnName_OptionTable_OptionName()];
                    if (optionNameStr == "qVersion")
                    {
                        dr[DataunitEntity.GetColumnName_OptionTable_OptionValue()] = newQVersion;
                    }
                }
                DataunitManager.EditDataunit(mds, ref dataunitEntity);
            }
		}
        /// <summary>
        /// Walks the master elements under the answer tree and adds whatever has an unknown code. A
        /// master missing from the option table is added whole under topDataID; for a known master
        /// only its direct folder and exam children are checked, and unknown ones are added under
        /// that master's unit. Existing units are not changed here, and elements deeper inside a
        /// known folder are not examined.
        /// </summary>
        private static void SetQuestionSettingForMajor(long topDataID, XmlNode topNode, DataunitEntity dataunitEntity, SheetInfoEntity sheetInfoEntity, ref List<long> addExamIDList)
        {
            var addNodeNum = 0;

            //topNodeにある子ノードの列挙
            IEnumerator ienumTopNode = topNode.ChildNodes.GetEnumerator();
            while (ienumTopNode.MoveNext())
            {
                XmlNode nowNode = (XmlNode)ienumTopNode.Current;//nowNodeは子ノードの初期地点

                // Each child is cast to XmlElement, so the answer tree may hold only element
                // children at this level.
                var qMasterCode = ((XmlElement)nowNode).GetAttribute("qMasterCode");
                // GetDataUnitID returns -1 when no option row, or more than one, has this code and
                // value, so a code shared by two units is also handled as absent.
                var nowMasterId = GetDataUnitID(dataunitEntity.OptionDt, "qMasterCode", qMasterCode);
                //もし、XMLファイル上に記載された,masterノードが無ければ
                //前のバージョンから追加されたmasterノードと判断する
                if (nowMasterId < 0)
                {
                    // The clone is wrapped in an empty copy of the top element because
                    // RecursiveShowToTreeNode only walks the children of the node it is given;
                    // cloning leaves the loaded answer tree intact for later lookups.
                    var addXmlNode = GetParetChildNode(topNode, nowNode.CloneNode(true));
                    RecursiveShowToTreeNode(addXmlNode, topDataID, dataunitEntity, sheetInfoEntity, ref addExamIDList);
                    addNodeNum += 1;
                }
                //前のバージョンにもあって、大幅な変更がなかったmasterノードの場合
                else
                {
                    int forNum = 0;
                    //masterノードの下の子ノードが、見つからなかったフォルダは正解配点に追加、見つかったフォルダは同様に子ノードを調べる
                    IEnumerator ienumMaster = nowNode.ChildNodes.GetEnumerator();

                    while (ienumMaster.MoveNext())
                    {
                        XmlNode nowMasterNode = (XmlNode)ienumMaster.Current;
                        var mcode = nowMasterNode.Name;
                        switch (mcode)
                        {
                            case "folder":
                                var qFolderCode = ((XmlElement)nowMasterNode).GetAttribute("qFolderCode");
                                var nowFolderId = GetDataUnitID(dataunitEntity.OptionDt, "qFolderCode", qFolderCode);
                                if (nowFolderId < 0)
                                {
                                    // A new folder is wrapped in a shell of its master element and
                                    // created, with all its descendants, under the master's unit.
                                    var addXmlNode = GetParetChildNode(nowNode, nowMasterNode.CloneNode(true));
                                    RecursiveShowToTreeNode(addXmlNode, nowMasterId, dataunitEntity, sheetInfoEntity, ref addExamIDList);
                                }
                                break;
                            case "exam":
                                var qExamCode = ((XmlElement)nowMasterNode).GetAttribute("qExamCode");
                                var nowExamIdl = GetDataUnitID(dataunitEntity.OptionDt, "qExamCode", qExamCode);
                                if (nowExamIdl < 0)
                                {
                                    // The shell is built from the exam's parent, which is the
                                    // master element itself, so this matches the folder case.
                                    var addXmlNode = GetParetChildNode(nowMasterNode.ParentNode, nowMasterNode.CloneNode(true));
                                    RecursiveShowToTreeNode(addXmlNode, nowMasterId, dataunitEntity, sheetInfoEntity, ref addExamIDList);
                                }
                                break;
                            // Elements other than folder and exam below a known master are left
                            // alone.
                            default:

                                break;
                        }
                        forNum += 1;
                    }


                }

            }


        }

        /// <summary>
        /// Applies the entries of the additions list whose minorVersion exceeds the stored minor
        /// number; for example, with stored minor 1, entries marked 2 and 3 are applied and entries
        /// marked 1 are skipped. Each entry names a parent by an option code type and value and a
        /// child by another. The parent must already exist and the child must not; the matching
        /// element is then found in the answer tree and built under the parent unit.
        /// </summary>
        private static void SetQuestionSettingForMinor(XmlNode topNode, DataunitEntity dataunitEntity, SheetInfoEntity sheetInfoEntity, int nowMinorVersion, XmlNode addNode, ref List<long> addExamIDList)
        {
            foreach (XmlNode node in addNode.ChildNodes)
            {
                // minorVersion must be an integer attribute on every entry, or Convert.ToInt32
                // throws.
                int addMiNowVersion = Convert.ToInt32(((XmlElement)node).GetAttribute("minorVersion"));

                //現バージョンより、xmlに記載されているminor指定の値が多かったら
                if (nowMinorVersion < addMiNowVersion)
                {
                    var parentCodeType = ((XmlElement)node).GetAttribute("parentCodeType");
                    var parentCode = ((XmlElement)node).GetAttribute("parentCode");
                    // The parent lookup returns -1 when the code is missing or not unique, and a 0
                    // result is rejected along with it.
                    var parentID = GetDataUnitID(dataunitEntity.OptionDt, parentCodeType, parentCode);

                    //親の試験が見つからない場合、データ反映しない
                    if (parentID <= 0)
                    {
                        continue;
                    }

                    var codeType = ((XmlElement)node).GetAttribute("codeType");
                    var code = ((XmlElement)node).GetAttribute("code");
                    // The child lookup only searches direct children of the parent unit in the key
                    // table, so the same code under another parent does not count.
                    var targetId = GetDataUnitID(dataunitEntity.KeyDt, dataunitEntity.OptionDt, codeType, code, parentID);

                    //見つからなかったものは新規データとして追加
                    if (targetId < 0)
                    {
                        //xmlから、親NodeのExamを見つけて、それのみのノードを作る
                        var targetNode = GetTargetNode(topNode, parentCodeType, parentCode, codeType, code);
                        // The shell lets RecursiveShowToTreeNode create the found element and its
                        // descendants under the parent unit.
                        var addParentNode = GetParetChildNode(targetNode.ParentNode, targetNode);
                        //ノードを使用して、データベースをアップデートする
                        RecursiveShowToTreeNode(addParentNode, parentID, dataunitEntity, sheetInfoEntity, ref addExamIDList);
                    }
                }
            }
        }

        /// <summary>
        /// Clone copies the parent deeply, RemoveAll then strips all of its attributes and
        /// children, and the target becomes the only child. The result keeps the parent's element
        /// name but has no attributes, which is enough for callers that only walk its children.
        /// Because AppendChild moves a node that already sits in a document, passing the node
        /// itself rather than a clone takes it out of its original place.
        /// </summary>
        public static XmlNode GetParetChildNode(XmlNode parentXMlNode, XmlNode targetNode)
        {
            var newNode = parentXMlNode.Clone();
            newNode.RemoveAll();
            newNode.AppendChild(targetNode);
            return newNode;
        }
        /// <summary>
        /// Applies the correction entries whose buildVersion exceeds the stored build number. Each
        /// entry names an existing parent and child by code; when both exist, the child's element
        /// is located in the answer tree and its first questions element is written over the stored
        /// questions through SetQuestionData. Entries for units not yet present are skipped, so
        /// corrections never create units.
        /// </summary>
        private static void SetCorrectQuestionSetting(XmlNode topNode, DataunitEntity dataunitEntity, SheetInfoEntity sheetInfoEntity, int nowbuildVersion, XmlNode correctNode)
        {
            foreach (XmlNode node in correctNode.ChildNodes)
            {
                // buildVersion must be an integer attribute on every entry, or Convert.ToInt32
                // throws.
                int addBuildVersion = Convert.ToInt32(((XmlElement)node).GetAttribute("buildVersion"));

                //現バージョンより、xmlに記載されているBuild指定の値が多かったら
                if (nowbuildVersion < addBuildVersion)
                {
                    var parentCodeType = ((XmlElement)node).GetAttribute("parentCodeType");
                    var parentCode = ((XmlElement)node).GetAttribute("parentCode");
                    var parentID = GetDataUnitID(dataunitEntity.OptionDt, parentCodeType, parentCode);

                    //親の試験が見つからない場合、データ反映しない
                    if (parentID <= 0)
                    {
                        continue;
                    }

                    var codeType = ((XmlElement)node).GetAttribute("codeType");
                    var code = ((XmlElement)node).GetAttribute("code");
                    // This is the same scoped lookup as in the minor path: only direct children of
                    // the parent unit are searched.
                    var targetId = GetDataUnitID(dataunitEntity.KeyDt, dataunitEntity.OptionDt, codeType, code, parentID);

                    //見つかったものは新規データとして更新
                    if (targetId > 0)
                    {
                        //xmlから、親NodeのExamを見つけて、それのみのノードを作る
                        var targetNode = GetTargetNode(topNode, parentCodeType, parentCode, codeType, code);
                        // Only the first questions child is used; the loop breaks after one
                        // update.
                        foreach (XmlNode childNode in targetNode.ChildNodes)
                        {
                            if (childNode.Name == "questions")
                            {
                                //一つの設問データを更新する
                                SetQuestionData(targetId, childNode, dataunitEntity, sheetInfoEntity);
                                break;
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Depth-first search for a child element whose codeType attribute equals code, directly
        /// under an element whose parentCodeType attribute equals parentCode. Meeting a questions
        /// or bigQuestion element ends the search at that level with null, and the caller's level
        /// goes on with its next sibling. An element matching the parent code but lacking the child
        /// is not descended into, and null comes back when nothing matches.
        /// </summary>
        private static XmlNode GetTargetNode(XmlNode topNode, string parentCodeType, string parentCode, string codeType, string code)
        {
            foreach (XmlNode node in topNode)
            {
                if (node.Name == "questions" || node.Name == "bigQuestion")
                {
                    return null;
                }

                if (((XmlElement)node).HasAttribute(parentCodeType) &&
                    ((XmlElement)node).GetAttribute(parentCodeType) == parentCode)
                {
                    foreach (XmlNode nowNode in node)
                    {
                        if (((XmlElement)nowNode).HasAttribute(codeType) &&
                            ((XmlElement)nowNode).GetAttribute(codeType) == code)
                        {
                            return nowNode;
                        }
                    }
                }
                else
                {
                    var xmlNode = GetTargetNode(node, parentCodeType, parentCode, codeType, code);
                    if (xmlNode != null)
                    {
                        return xmlNode;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the value of the option row whose name equals optionName, or "" when there are
        /// none or several. The name is quote-escaped for the DataView filter; for example, O'x is
        /// filtered as 'O''x'.
        /// </summary>
        public static string GetOptionValue(DataTable optionDt, string optionName)
        {
            var optionValue = "";
            using (DataView dv = new DataView(optionDt,
                string.Format("[{0}] = '{1}'", DataunitEntity.GetColumnName_OptionTable_OptionName(), EscapeFilterValue(optionName)), "",
                DataViewRowState.CurrentRows))
            {
                if (dv.Count == 1)
                {
                    optionValue = dv[0][DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString();
                }
            }
            return optionValue;
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted DataView row-filter literal;
        /// null passes through as null.
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Searches the whole option table for an option with this name and value and returns the
        /// owning unit's ID from the option table's parent-ID column. The result is -1 unless
        /// exactly one row matches, so a code must be unique across the tree for this lookup to
        /// find it.
        /// </summary>
        private static long GetDataUnitID(DataTable optionDt, string optionName, string optionValue)
        {
            long unitID = -1;
            using (DataView dv = new DataView(optionDt,
                string.Format("[{0}] = '{1}' AND [{2}] = '{3}'",
                            DataunitEntity.GetColumnName_OptionTable_OptionName(), EscapeFilterValue(optionName),
                            DataunitEntity.GetColumnName_OptionTable_OptionValue(), EscapeFilterValue(optionValue)),
                "", DataViewRowState.CurrentRows))
            {
                if (dv.Count == 1)
                {
                    unitID = (long)dv[0][DataunitEntity.GetColumnName_OptionTable_ParentID()];
                }

            }
            return unitID;
        }
        //次XMLの親のQCODEの時点で呼び出し、QCODE以下にある名前登録できる物をデータベースと照らし合わせてしてExamのIDを取得する
        private static long GetDataUnitID(DataTable datanitDt, DataTable optionDt, string optionName, string optionValue, long parentID)
        {
            // Lists the key-table rows whose parent is parentID. For each child in that order, it
            // checks whether the child owns exactly one option row with the given name and value,
            // and returns the first such child's ID, or -1 when none does. Example: parent 10 with
            // children 11 and 12, where only 12 has qExamCode E1, yields 12.
            long unitID = -1;

            using (DataView dv = new DataView(datanitDt,
                string.Format("[{0}] = {1}",
                            DataunitEntity.GetColumnName_KeyTable_ParentID(), parentID.ToString()),
                "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView dr in dv)
                {
                    long dataUnitID = (long)dr[DataunitEntity.GetColumnName_KeyTable_ID()];

                    using (DataView ddv = new DataView(optionDt,
                        string.Format("[{0}] = '{1}' AND [{2}] = '{3}' AND [{4}] = {5}",
                                DataunitEntity.GetColumnName_OptionTable_OptionName(), EscapeFilterValue(optionName),
                                DataunitEntity.GetColumnName_OptionTable_OptionValue(), EscapeFilterValue(optionValue),
                                DataunitEntity.GetColumnName_OptionTable_ParentID(), dataUnitID.ToString()),
                        "", DataViewRowState.CurrentRows))
                    {
                        if (ddv.Count == 1)
                        {
                            return (long)ddv[0][DataunitEntity.GetColumnName_OptionTable_ParentID()];
                        }
                    }
                }
            }
            return unitID;
        }
        //既存Xmlと照らし合わせ
        private static void RecursiveShowToTreeNode(XmlNode Parentnode, long parentID, DataunitEntity dataunitEntity, SheetInfoEntity sheetInfoEntity, ref List<long> addExamIDList)
        {
            // Builds one data unit per folder, exam, subject or test child of Parentnode under
            // parentID, then recurses with the new unit as parent. A questions child writes its
            // question data onto parentID and ends the loop, and any other element name also ends
            // it, so such elements must come after the unit elements of their level.
            foreach (XmlNode node in Parentnode.ChildNodes)
            {
                // A fresh dataset is taken for every child because the new unit's ID is read back
                // from it after AddDataunit.
                DataSet ds = dataunitEntity.GetDataunitDs(-1);
                TestData.EnumTestType testType = TestData.EnumTestType.folder;

                string nodeName = node.Name;
                switch (nodeName)
                {
                    case "folder":
                        testType = TestData.EnumTestType.folder;
                        break;
                    case "exam":
                        testType = TestData.EnumTestType.exam;
                        break;
                    case "subject":
                        testType = TestData.EnumTestType.subject;
                        break;
                    case "test":
                        testType = TestData.EnumTestType.test;
                        break;
                    case "questions":
                        SetQuestionData(parentID, node, dataunitEntity, sheetInfoEntity);
                        return;
                    default:
                        return;
                }

                // GetProperty adds dates and number settings only for exam, subject and test
                // nodes; folders receive just the attributes it copies.
                Hashtable property = GetProperty(node, testType);
                string unitName = ((XmlElement)node).GetAttribute("name");
                MainModel.SetDatataTable(ref ds, parentID, testType, unitName, property);

                DataunitManager.AddDataunit(ds, ref dataunitEntity);
                // The new unit's ID is read from the first key-table row of the dataset once
                // AddDataunit has run.
                long newParentID = long.Parse(ds.Tables[DataunitEntity.GetTableName_KeyTable()]
                    .Rows[0][DataunitEntity.GetColumnName_KeyTable_ID()].ToString());
                RecursiveShowToTreeNode(node, newParentID, dataunitEntity, sheetInfoEntity, ref addExamIDList);

				// An exam's ID is recorded only after its subjects, tests and questions have been
				// built.
				if (node.Name == "exam")
				{
                    addExamIDList.Add(newParentID);
				}
            }
        }
        //既存Xmlと照らし合わせのデジタル採点版
        private static void RecursiveShowToTreeNodeForDigitalScoring(XmlNode Parentnode, long parentID, DataunitEntity dataunitEntity, SheetInfoEntity sheetInfoEntity,
			ref List<long> addExamIDList,string settingConnectionString,string readSettingConnectionString)
        {
            // Follows the same walk as RecursiveShowToTreeNode, but questions elements go to
            // SetQuestionDataForDigitalScoring with the setting connection strings, and unit
            // properties are built in digital-scoring mode.
            foreach (XmlNode node in Parentnode.ChildNodes)
            {
                DataSet ds = dataunitEntity.GetDataunitDs(-1);
                TestData.EnumTestType testType = TestData.EnumTestType.folder;

                string nodeName = node.Name;
                switch (nodeName)
                {
                    case "folder":
                        testType = TestData.EnumTestType.folder;
                        break;
                    case "exam":
                        testType = TestData.EnumTestType.exam;
                        break;
                    case "subject":
                        testType = TestData.EnumTestType.subject;
                        break;
                    case "test":
                        testType = TestData.EnumTestType.test;
                        break;
                    case "questions":
                        // With "" as the date-time suffix, the generated sheet type is the sheet
                        // type plus a trailing underscore; for example, SN-PFLA5S becomes
                        // SN-PFLA5S_.
                        SetQuestionDataForDigitalScoring(parentID, "",node, dataunitEntity, sheetInfoEntity,
							settingConnectionString, readSettingConnectionString);
                        return;
                    default:
                        return;
                }

                Hashtable property = GetProperty(node, testType, true);
                string unitName = ((XmlElement)node).GetAttribute("name");
                MainModel.SetDatataTable(ref ds, parentID, testType, unitName, property);

                DataunitManager.AddDataunit(ds, ref dataunitEntity);
                long newParentID = long.Parse(ds.Tables[DataunitEntity.GetTableName_KeyTable()]
                    .Rows[0][DataunitEntity.GetColumnName_KeyTable_ID()].ToString());
                RecursiveShowToTreeNodeForDigitalScoring(node, newParentID, dataunitEntity, sheetInfoEntity, ref addExamIDList,
					settingConnectionString, readSettingConnectionString);

                if (node.Name == "exam")
                {
                    addExamIDList.Add(newParentID);
                }
            }
        }
        /// <summary>
        /// Schema for position rows of sheet areas: a display number, a label, the area rectangle
        /// as doubles, an old group name, and areaIsFaceSide, which later serves as the page key
        /// when group settings are matched to a page. SetQuestionDataForDigitalScoring clones it
        /// for the frame-less tables and extends the clones with part and display-size columns.
        /// </summary>
        public static DataTable createQuestionSettingDt()
        {
            var tb = new DataTable();

            tb.Columns.Add("No", typeof(string));
            tb.Columns.Add("category_displayCategoryName", typeof(string));

            tb.Columns.Add("part_X", typeof(double));
            tb.Columns.Add("part_Y", typeof(double));
            tb.Columns.Add("part_Width", typeof(double));
            tb.Columns.Add("part_Height", typeof(double));

            tb.Columns.Add("oldGroupName", typeof(string));

            tb.Columns.Add("areaIsFaceSide", typeof(long));

            return tb;
        }

        /// <summary>
        /// Returns the mark categories of one page of the given sheet type. The sheet's ID gives
        /// its pages, and the first page whose pageNumber matches supplies the page ID. When no
        /// page matches, the ID stays 0 and GetMarkCategories is asked for page 0.
        /// </summary>
        private static DataRow[] getFreeFormatCategoryDrArray(SheetInfoEntity sheetInfoEntity,
            string sheetType,int pageNumber)
        {
            var pageid = 0;
            var drSheet = sheetInfoEntity.GetSheet(sheetType);
            var freeSheetID = drSheet.Field<long>("ID");
            var drSheetPages = sheetInfoEntity.GetSheetPages((int)freeSheetID);
            foreach (var drPage in drSheetPages)
            {
                if (drPage != null && drPage.Field<long>("pageNumber") == pageNumber)
                {
                    pageid = (int)drPage.Field<long>("ID");
                    break;
                }
            }
            return sheetInfoEntity.GetMarkCategories(pageid);
        }

        //科目、学年、時限まで一致するテストノードを探して戻す

        public static XmlNode GetTreeNodeForDigitalScoringForPrideren(XmlNode Parentnode, DataunitEntity dataunitEntity, long parentID, string targetSubjectName, string subjectName,string targetGrade,string grade,string times)
        {
            // The walk begins with an empty current subject and grade, which only folder elements
            // of type subject and grade fill in as it descends.
            var endflag = false;
            return RecursiveShowToTreeNodeForDigitalScoringForPrideren(Parentnode, dataunitEntity, parentID, targetSubjectName, "", targetGrade, "", times, ref endflag);
        }

        /// <summary>
        /// Depth-first search for the first test whose times attribute equals times while the
        /// latest subject folder name seen at this level or above equals targetSubjectName and the
        /// latest grade folder name equals targetGrade. subjectName and grade are parameters, so a
        /// value set by a folder holds for that folder's later siblings and everything below, but
        /// not for the caller's level. endflag, shared by ref, stops every level once a match is
        /// found; otherwise null comes back.
        /// </summary>
        public static XmlNode RecursiveShowToTreeNodeForDigitalScoringForPrideren(XmlNode Parentnode, DataunitEntity dataunitEntity, long parentID, string targetSubjectName, string subjectName, string targetGrade, string grade, string times,ref bool endflag)
        {
            XmlNode targetNode = null;
            foreach (XmlNode node in Parentnode.ChildNodes)
            {
                DataSet ds = dataunitEntity.GetDataunitDs(-1);
                string nodeName = node.Name;
                switch (nodeName)
                {
                    case "folder":
                        string mode = ((XmlElement)node).GetAttribute("type");
                        switch (mode)
                        {
                            case "subject":
                                subjectName = ((XmlElement)node).GetAttribute("name");
                                break;
                            case "grade":
                                grade = ((XmlElement)node).GetAttribute("name");
                                break;
                        }
                       
                        break;
                    // Test elements are compared but not searched inside; a non-matching test goes
                    // straight to the next sibling.
                    case "test":
                        string gTimes = ((XmlElement)node).GetAttribute("times");
                        //テストまでたどり着いたら科目、分類名、時限まで一致しているか確認する
                        if (targetSubjectName == subjectName && targetGrade == grade && gTimes == times)
                        {
                            targetNode = node;
                            endflag = true;
                            return targetNode;
                        }
                        continue;
                }

                // Each recursive result overwrites targetNode and is only non-null when endflag
                // has been set, so the loop breaks exactly on a match.
                targetNode = RecursiveShowToTreeNodeForDigitalScoringForPrideren(node, dataunitEntity, parentID, targetSubjectName, subjectName, targetGrade, grade, times, ref endflag);
                if (endflag)
                {
                    break;
                }
            }
            return targetNode;
        }

        /// <summary>
        /// Imports one questions element of a digital-scoring test into unit parentID and generates
        /// the sheet it is scored on. All the work runs inside the FormLoadingRing callback, and
        /// ShowDialog keeps the caller waiting until it ends. The grandchildren of the element are
        /// read in document order into in-memory tables; then question settings, scanned data and
        /// scoring criteria are saved, a free-format sheet named sheetType_dateTimeforSheetType is
        /// created, and its categories are saved back.
        /// </summary>
        public static void SetQuestionDataForDigitalScoring(long parentID, string dateTimeforSheetType,XmlNode childXmlNode, DataunitEntity dataunitEntity, SheetInfoEntity sheetInfoEntity,
			string settingConnectionString,string readSettingConnectionString)
        {
	        const string imageFileFolderName = "Image";
			using (var flc = new FormLoadingRing(delegate (object sender2, DoWorkEventArgs e2) 
            {

                // sheetType is read from the questions element itself, whereas SetQuestionData
                // reads it from the parent element.
                var sheetType = ((XmlElement)childXmlNode).GetAttribute("sheetType");

                // Sheet settings live under CustomSetting/sheet and page images under
                // Tests/<parentID>/Image, both below the user's RootSaveDirectoryPath.
                var settingFolderPath = Path.Combine(ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", ""), "CustomSetting", "sheet");

                var imageFileParentFolderPath = Path.Combine(ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", ""), "Tests");


                List<long> picPageAngle = new List<long>();
                List<string> freeFormatMarkCategories = new List<string>();

                var displayQuestionSettingDt = ImportQuestionSettingXML.createQuestionSettingDt();
                // frameLessDt collects number, name, total-score and category-score areas,
                // iFrePreDt (cloned from it below) collects scoreArea_AbcScoring areas, and
                // displayQuestionSettingDt keeps each question's rectangle.
                var frameLessDt = displayQuestionSettingDt.Clone();
                frameLessDt.Columns.Add("partID", typeof(long));
                frameLessDt.Columns.Add("dispX", typeof(long));
                frameLessDt.Columns.Add("dispY", typeof(long));
                frameLessDt.Columns.Add("dispwidth", typeof(long));
                frameLessDt.Columns.Add("dispheight", typeof(long));
                ScannedDataEntity se = null;

                var questionSettingEntity = new QuestionSettingEntity(dataunitEntity.ConnectionString, parentID, sheetInfoEntity, sheetType, DBType.SQLite);

                // Fills se by ref with scanned-data defaults for the sheet type under parentID; se
                // must be non-null afterwards, because its members are used right away.
                CommonSettingIF.ScannedDataDefaultValueSetterIF.SetDefaultValueUseDataUnitForPreInstall(new string[]
                {sheetType}, settingConnectionString, parentID, sheetInfoEntity.connectionString,
                    settingFolderPath, DBType.SQLite,
                    DBType.SQLite, ref se, true);

                string exeFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                se.isFrameLess = true;
                var iFrePreDt = frameLessDt.Clone();
                // Buffers GroupSetting entries (question, owner question, page) until every
                // question row is known.
                var notFreeFormatDataTable = new DataTable();
                notFreeFormatDataTable.Columns.Add("QUESTIONNAME", typeof(string));
                notFreeFormatDataTable.Columns.Add("OWNERQUESTIONNAME", typeof(string));
                notFreeFormatDataTable.Columns.Add("PAGENUMBER", typeof(long));
                var concentratedQuestionSettingDt = se.GetNewOptionValueRow().Table.Clone();
                concentratedQuestionSettingDt.Columns.Add("QUESTIONNAME", typeof(string));

                // Gathers one criteria table per question, keyed by table name, so several
                // ScoringCriteria entries for the same question accumulate in one table.
                DataSet scoringCriteriaDs = new DataSet();
                var juyakuCategoryName = "分類";
                // Adds the 分類 column to the display table so each question row can carry its
                // category text.
                questionSettingEntity.DisplayQuestionSettingDt.Columns.Add(juyakuCategoryName);
                var questionCategoryList = new List<string>();


                // i numbers frame-less rows, k is shared by scoreArea_AbcScoring rows and question
                // position rows, and j counts question rows.
                var i = 0;
                var j = 0;
                var k = 0;

                // Display origin of the number area; the name area is placed below it using tempY.
                double tempX = 5;
                double tempY = 30;

                var iscategoryNameListContains = true;

                //プリインストール画像の圧縮ファイルを展開する際のパスワード
				var zipPassword = "ZIP_PASSWORD_PLACEHOLDER";

                foreach (XmlNode childNode in childXmlNode.ChildNodes)
                {
                    foreach (XmlNode grandChildNode in childNode.ChildNodes)
                    {
                        DataRow markDisplaySettingRow = null;

                        switch (grandChildNode.Name)
                        {
                            case "sheetPage":
                                // Every sheetPage must hold angle, pageNumber and fileName
                                // elements; the angles are collected in page order for the sheet
                                // generator.
                                picPageAngle.Add(long.Parse(((XmlElement)grandChildNode).GetElementsByTagName("angle").Item(0).InnerText));
                                int pageNumber = int.Parse(((XmlElement)grandChildNode).GetElementsByTagName("pageNumber").Item(0).InnerText);
                                DataRow[] midFreeFormatCategories = ImportQuestionSettingXML.getFreeFormatCategoryDrArray(sheetInfoEntity, sheetType, pageNumber);

                                // Categories other than free-descriptive ones on this page are
                                // collected by display name for the generated sheet.
                                foreach (DataRow drMarkCategory in midFreeFormatCategories)
                                {
                                    if (drMarkCategory == null ||
                                        drMarkCategory.Field<long>("markGroupType") !=
                                        (long)Enums.MarkGroupType.FreeDescriptive)
                                    {
                                        freeFormatMarkCategories.Add(drMarkCategory.Field<string>("displayName"));
                                    }
                                }

                                //ページ画像を圧縮ファイルから展開して取り込む
                                var imageFileBaseName = ((XmlElement)grandChildNode).GetElementsByTagName("fileName").Item(0).InnerText;
                                // A temporary folder named after the current time, to the second,
                                // receives the extracted archive and is deleted once the image has
                                // been copied out.
                                var tempFolderPath = Path.Combine(ConfigControler.GetUserConfigDirectoryPath(), "temp", DateTime.Now.ToString("yyyyMMdd_HHmmss"));
                                Directory.CreateDirectory(tempFolderPath);
                                // The archive is Components/PreInstall/<fileName>.zisp and must
                                // contain <fileName>.jpg.
                                var zipFilePath = Path.Combine(exeFolder, "Components", "PreInstall", imageFileBaseName + ".zisp");
                                ZipFileManagerSeven.OpenZip(zipFilePath, tempFolderPath, zipPassword);
                                var imageFileName = imageFileBaseName + ".jpg";
                                var imageFilePath = Path.Combine(tempFolderPath, imageFileName);
                                DataRow imageFileRow = se.GetNewImageFileRow();
                                // se must already contain a scanned-data page with this page
                                // number; its ID links the image row to that page.
                                var scannedDataPageRow = se.GetScannedDataPages().AsEnumerable()
                                    .Where(x => int.Parse(x["pageNumber"].ToString()) == pageNumber).FirstOrDefault();
                                // The image row describes the first sheet's page with image type
                                // 13; its fileName is replaced by the name MoveImageFile copies it
                                // to.
                                imageFileRow["imageFileOrderNumber"] = se.GenerateImageFileOrderNumber();
                                imageFileRow["scannedDataPageID"] = scannedDataPageRow.Field<long>("scannedDataPageID");
                                imageFileRow["sheetOrderNumber"] = 1;
                                imageFileRow["pageNumber"] = pageNumber;
                                imageFileRow["readImageMode"] = 0;
                                imageFileRow["readErrorType"] = 0;
                                imageFileRow["fileName"] = imageFileName;
                                imageFileRow["originalFileName"] = imageFileName;
                                imageFileRow["sheetImageType"] = 13L;
                                se.AddImageFileRow(imageFileRow);
                                se.isExistNotEnoughSheet = true;
                                var imageFolderPath = Path.Combine(imageFileParentFolderPath, parentID.ToString(), imageFileFolderName);
                                // Copies the extracted image into the test's Image folder without
                                // overwriting and updates the row's fileName before the temporary
                                // folder is removed.
                                ImportQuestionSettingXML.MoveImageFile(ref imageFileRow, Path.GetDirectoryName(imageFilePath), imageFolderPath, false);
                                Directory.Delete(tempFolderPath, true);
                                break;

                            case "NumberRec":
                                // NumberRec gives the number area; its rectangle and face side
                                // come from child elements, and it is displayed at (5, 30) at four
                                // times its size, so a width of 40 shows as 160.
                                markDisplaySettingRow = frameLessDt.NewRow();
                                markDisplaySettingRow["No"] = i;
                                markDisplaySettingRow["category_displayCategoryName"] = "①番号欄を設定する";

                                markDisplaySettingRow["part_X"] =
                                    double.Parse(((XmlElement)grandChildNode).GetElementsByTagName("x").Item(0).InnerText);
                                markDisplaySettingRow["part_Y"] =
                                    double.Parse(((XmlElement)grandChildNode).GetElementsByTagName("y").Item(0).InnerText);
                                markDisplaySettingRow["part_Width"] =
                                    double.Parse(((XmlElement)grandChildNode).GetElementsByTagName("width").Item(0).InnerText);
                                markDisplaySettingRow["part_Height"] =
                                    double.Parse(((XmlElement)grandChildNode).GetElementsByTagName("height").Item(0).InnerText);
                                markDisplaySettingRow["oldGroupName"] = "";

                                markDisplaySettingRow["areaIsFaceSide"] =
                                    ((XmlElement)grandChildNode).GetElementsByTagName("areaIsFaceSide").Item(0).InnerText;

                                markDisplaySettingRow["dispX"] = tempX;
                                markDisplaySettingRow["dispY"] = tempY;

                                markDisplaySettingRow["dispwidth"] =
                                    double.Parse(((XmlElement)grandChildNode).GetElementsByTagName("width").Item(0).InnerText) * 4;
                                markDisplaySettingRow["dispheight"] =
                                    double.Parse(((XmlElement)grandChildNode).GetElementsByTagName("height").Item(0).InnerText) * 4;
                                frameLessDt.Rows.Add(markDisplaySettingRow);
                                i++;
                                break;

                            case "NameRec":
                                markDisplaySettingRow = frameLessDt.NewRow();
                                markDisplaySettingRow["No"] = i;
                                markDisplaySettingRow["category_displayCategoryName"] = "②氏名欄を設定する";

                                markDisplaySettingRow["part_X"] =
                                            double.Parse(((XmlElement)grandChildNode).GetElementsByTagName("x").Item(0).InnerText);
                                markDisplaySettingRow["part_Y"] =
                                    double.Parse(((XmlElement)grandChildNode).GetElementsByTagName("y").Item(0).InnerText);
                                markDisplaySettingRow["part_Width"] =
                                        double.Parse(((XmlElement)grandChildNode).GetElementsByTagName("width").Item(0).InnerText);
                                markDisplaySettingRow["part_Height"] =
                                        double.Parse(((XmlElement)grandChildNode).GetElementsByTagName("height").Item(0).InnerText);
                                markDisplaySettingRow["oldGroupName"] = "";

                                markDisplaySettingRow["areaIsFaceSide"] =
                                    ((XmlElement)grandChildNode).GetElementsByTagName("areaIsFaceSide").Item(0).InnerText;

                                markDisplaySettingRow["dispX"] = 5;
                                // The name area is shown at x 5 below the number area, using its
                                // own height: with height 20 the top is 30 + 20 × 4 + 10 = 120.
                                markDisplaySettingRow["dispY"] = tempY + double.Parse(
                                    ((XmlElement)grandChildNode).GetElementsByTagName("height").Item(0).InnerText) * 4 + 10;

                                markDisplaySettingRow["dispwidth"] = double.Parse(((XmlElement)grandChildNode).GetElementsByTagName("width").Item(0).InnerText) * 4;
                                markDisplaySettingRow["dispheight"] = double.Parse(((XmlElement)grandChildNode).GetElementsByTagName("height").Item(0).InnerText) * 4;
                                frameLessDt.Rows.Add(markDisplaySettingRow);
                                i++;
                                break;

                            case "ScoreRec":
                                markDisplaySettingRow = frameLessDt.NewRow();
                                markDisplaySettingRow["No"] = i;
                                markDisplaySettingRow["category_displayCategoryName"] = "③合計得点欄を設定する";

                                markDisplaySettingRow["part_X"] =
                                    double.Parse(((XmlElement)grandChildNode).GetElementsByTagName("x").Item(0).InnerText);
                                markDisplaySettingRow["part_Y"] =
                                    double.Parse(((XmlElement)grandChildNode).GetElementsByTagName("y").Item(0).InnerText);
                                markDisplaySettingRow["part_Width"] =
                                    double.Parse(((XmlElement)grandChildNode).GetElementsByTagName("width").Item(0).InnerText);
                                markDisplaySettingRow["part_Height"] =
                                    double.Parse(((XmlElement)grandChildNode).GetElementsByTagName("height").Item(0).InnerText);
                                markDisplaySettingRow["oldGroupName"] = "";

                                markDisplaySettingRow["areaIsFaceSide"] =
                                    ((XmlElement)grandChildNode).GetElementsByTagName("areaIsFaceSide").Item(0).InnerText;

                                // The total-score area gets a 1 by 1 display box at the origin.
                                markDisplaySettingRow["dispX"] = 0;
                                markDisplaySettingRow["dispY"] = 0;
                                markDisplaySettingRow["dispwidth"] = 1;
                                markDisplaySettingRow["dispheight"] = 1;
                                frameLessDt.Rows.Add(markDisplaySettingRow);
                                i++;
                                break;

                            case "scoreArea_Category":   //分類得点欄の場合
                                markDisplaySettingRow = frameLessDt.NewRow();
                                markDisplaySettingRow["No"] = i;
                                markDisplaySettingRow["category_displayCategoryName"] = "④分類項目得点欄を設定する";

                                markDisplaySettingRow["part_X"] =
                                    double.Parse(((XmlElement)grandChildNode).GetElementsByTagName("x").Item(0).InnerText);
                                markDisplaySettingRow["part_Y"] =
                                    double.Parse(((XmlElement)grandChildNode).GetElementsByTagName("y").Item(0).InnerText);
                                markDisplaySettingRow["part_Width"] =
                                    double.Parse(((XmlElement)grandChildNode).GetElementsByTagName("width").Item(0).InnerText);
                                markDisplaySettingRow["part_Height"] =
                                    double.Parse(((XmlElement)grandChildNode).GetElementsByTagName("height").Item(0).InnerText);
                                markDisplaySettingRow["oldGroupName"] = "";

                                markDisplaySettingRow["areaIsFaceSide"] =
                                    ((XmlElement)grandChildNode).GetElementsByTagName("areaIsFaceSide").Item(0).InnerText;

                                // Category score areas are shown at (5, 5) at four times their
                                // size.
                                markDisplaySettingRow["dispX"] = 5;
                                markDisplaySettingRow["dispY"] = 5;
                                markDisplaySettingRow["dispwidth"] =
                                    double.Parse(((XmlElement)grandChildNode).GetElementsByTagName("width").Item(0).InnerText) * 4;
                                markDisplaySettingRow["dispheight"] =
                                    double.Parse(((XmlElement)grandChildNode).GetElementsByTagName("height").Item(0).InnerText) * 4;
                                frameLessDt.Rows.Add(markDisplaySettingRow);
                                i++;
                                break;

                            case "scoreArea_AbcScoring"://ｚ会枠付きシート用　　現場だとこのパターンもあるかもしれないので、残只くおく

                                // These rows go to iFrePreDt, the table handed to the sheet
                                // generator as PreInstallDt, and share the k counter with question
                                // position rows.
                                markDisplaySettingRow = iFrePreDt.NewRow();
                                markDisplaySettingRow["No"] = k;
                                markDisplaySettingRow["category_displayCategoryName"] = "scoreArea_AbcScoring";

                                markDisplaySettingRow["part_X"] =
                                    double.Parse(((XmlElement)grandChildNode).GetElementsByTagName("x").Item(0).InnerText);
                                markDisplaySettingRow["part_Y"] =
                                    double.Parse(((XmlElement)grandChildNode).GetElementsByTagName("y").Item(0).InnerText);
                                markDisplaySettingRow["part_Width"] =
                                    double.Parse(((XmlElement)grandChildNode).GetElementsByTagName("width").Item(0).InnerText);
                                markDisplaySettingRow["part_Height"] =
                                    double.Parse(((XmlElement)grandChildNode).GetElementsByTagName("height").Item(0).InnerText);
                                markDisplaySettingRow["oldGroupName"] = "";

                                markDisplaySettingRow["areaIsFaceSide"] =
                                    ((XmlElement)grandChildNode).GetElementsByTagName("areaIsFaceSide").Item(0).InnerText;

                                markDisplaySettingRow["dispX"] = 5;
                                markDisplaySettingRow["dispY"] = 5;
                                markDisplaySettingRow["dispwidth"] =
                                    double.Parse(((XmlElement)grandChildNode).GetElementsByTagName("width").Item(0).InnerText) * 4;
                                markDisplaySettingRow["dispheight"] =
                                    double.Parse(((XmlElement)grandChildNode).GetElementsByTagName("height").Item(0).InnerText) * 4;
                                iFrePreDt.Rows.Add(markDisplaySettingRow);
                                k++;
                                break;
                            case "question":

                                // Each question adds a content row to the entity's display table
                                // and a matching position row to displayQuestionSettingDt, in the
                                // same order.
                                markDisplaySettingRow = questionSettingEntity.DisplayQuestionSettingDt.NewRow();
                                var questionName = ((XmlElement)grandChildNode)
                                    .GetElementsByTagName("questionName").Item(0).InnerText;

                                markDisplaySettingRow[QuestionSettingEntity.GetColumnName_displayTable_Parent()] = parentID;
                                markDisplaySettingRow[QuestionSettingEntity.GetColumnName_displayTable_QuestionName()] = questionName;
                                markDisplaySettingRow[QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()] =
                                    ((XmlElement)grandChildNode).GetElementsByTagName("correct").Item(0).InnerText;
                                var score = ((XmlElement)grandChildNode).GetElementsByTagName("score").Item(0).InnerText;
                                // An empty score text is stored as 0.
                                if (score.Length > 0)
                                {
                                    markDisplaySettingRow[QuestionSettingEntity.GetColumnName_displayTable_Score()] =
                                        ((XmlElement)grandChildNode).GetElementsByTagName("score").Item(0).InnerText;
                                }
                                else
                                {
                                    markDisplaySettingRow[QuestionSettingEntity.GetColumnName_displayTable_Score()] = 0;
                                }
                                markDisplaySettingRow[QuestionSettingEntity.GetColumnName_displayTable_ScoringType()] =
                                    ((XmlElement)grandChildNode).GetElementsByTagName("scoringType").Item(0).InnerText;

                                if (((XmlElement)grandChildNode).LastChild.Name == "categoryName" &&
                                    ((XmlElement)grandChildNode).GetElementsByTagName("categoryName") != null &&
                                    ((XmlElement)grandChildNode).GetElementsByTagName("categoryName").Item(0).InnerText.Length > 0)
                                {
                                    iscategoryNameListContains = true;
                                }

                                // Every question must carry a categoryName element, because its
                                // text is read unconditionally. Trimmed non-empty names are kept
                                // once each in order of first appearance; for example, A, B, A
                                // gives A then B.
                                var juyakuCategoryData = ((XmlElement)grandChildNode).GetElementsByTagName("categoryName").Item(0).InnerText.Trim();
                                markDisplaySettingRow[juyakuCategoryName] = juyakuCategoryData;
                                if (juyakuCategoryData.Length > 0 && !questionCategoryList.Contains(juyakuCategoryData))
                                {
                                    questionCategoryList.Add(juyakuCategoryData);
                                }

                                questionSettingEntity.DisplayQuestionSettingDt.Rows.Add(markDisplaySettingRow);


                                j++;

                                // The position row's label is the question name, which the group
                                // step later uses to find the owner question on its page.
                                markDisplaySettingRow = displayQuestionSettingDt.NewRow();
                                markDisplaySettingRow["No"] = k;
                                markDisplaySettingRow["category_displayCategoryName"] =
                                    ((XmlElement)grandChildNode).GetElementsByTagName("questionName").Item(0).InnerText;
                                markDisplaySettingRow["part_X"] =
                                    double.Parse(((XmlElement)grandChildNode).GetElementsByTagName("x").Item(0).InnerText);
                                markDisplaySettingRow["part_Y"] =
                                    double.Parse(((XmlElement)grandChildNode).GetElementsByTagName("y").Item(0).InnerText);
                                markDisplaySettingRow["part_Width"] =
                                    double.Parse(((XmlElement)grandChildNode).GetElementsByTagName("width").Item(0).InnerText);
                                markDisplaySettingRow["part_Height"] =
                                    double.Parse(((XmlElement)grandChildNode).GetElementsByTagName("height").Item(0).InnerText);
                                markDisplaySettingRow["oldGroupName"] = "";

                                markDisplaySettingRow["areaIsFaceSide"] =
                                    ((XmlElement)grandChildNode).GetElementsByTagName("areaIsFaceSide").Item(0).InnerText;

                                displayQuestionSettingDt.Rows.Add(markDisplaySettingRow);

                                k++;
                                break;

                            case "GroupSetting":
                                // Group entries are only buffered here and resolved after all
                                // questions have been read.
                                var groupRow = notFreeFormatDataTable.NewRow();
                                groupRow["QUESTIONNAME"] =
                                    ((XmlElement)grandChildNode).GetElementsByTagName("questionName").Item(0).InnerText;
                                groupRow["OWNERQUESTIONNAME"] =
                                    ((XmlElement)grandChildNode).GetElementsByTagName("groupOwnerQuestionName").Item(0).InnerText;
                                groupRow["PAGENUMBER"] =
                                    long.Parse(((XmlElement)grandChildNode).GetElementsByTagName("pageNumber").Item(0).InnerText);
                                notFreeFormatDataTable.Rows.Add(groupRow);
                                break;
                            case "ScoringCriteria":
                                var mQuestionName =
                                    ((XmlElement)grandChildNode).GetElementsByTagName("questionName").Item(0).InnerText;
                                // A ScoringCriteria entry attaches to the first earlier question
                                // row with the same name; an entry whose question has not appeared
                                // yet is dropped.
                                var mQuestionRow = questionSettingEntity.DisplayQuestionSettingDt.AsEnumerable().Where(x =>
                                    x[QuestionSettingEntity.GetColumnName_displayTable_QuestionName()].ToString() == mQuestionName).FirstOrDefault();

                                if (mQuestionRow != null)
                                {
                                    var index = questionSettingEntity.DisplayQuestionSettingDt.Rows.IndexOf(mQuestionRow);
                                    // When a table of the same name is already in
                                    // scoringCriteriaDs, the collected table replaces the one
                                    // returned for this row index, so entries accumulate.
                                    var dt = questionSettingEntity.GetScoringCriteriaTable(index);
                                    if (scoringCriteriaDs.Tables.Contains(dt.TableName))
                                    {
                                        dt = scoringCriteriaDs.Tables[dt.TableName];
                                    }
                                    var row = dt.NewRow();
                                    // Criteria rows get ID "0" and take their text, score and
                                    // order number from the entry; score and orderNumber must
                                    // parse as integers.
                                    row[QuestionSettingEntity.GetColumnName_ScoringCriteriaTable_ScoringCriteriaID()] = "0";
                                    row[QuestionSettingEntity.GetColumnName_ScoringCriteriaTable_Text()] =
                                    ((XmlElement)grandChildNode).GetElementsByTagName("text").Item(0).InnerText;
                                    row[QuestionSettingEntity.GetColumnName_ScoringCriteriaTable_Score()] =
                                    int.Parse(((XmlElement)grandChildNode).GetElementsByTagName("score").Item(0).InnerText);
                                    row[QuestionSettingEntity.GetColumnName_ScoringCriteriaTable_OrderNumber()] =
                                    int.Parse(((XmlElement)grandChildNode).GetElementsByTagName("orderNumber").Item(0).InnerText);
                                    dt.Rows.Add(row);

                                    if (!scoringCriteriaDs.Tables.Contains(dt.TableName))
                                    {
                                        scoringCriteriaDs.Tables.Add(dt);
                                    }
                                }
                                break;
                        }


                    }
                }

                if (j < questionSettingEntity.DisplayQuestionSettingDt.Rows.Count)
                {
                    for (; j > questionSettingEntity.DisplayQuestionSettingDt.Rows.Count; j++)
                    {
                        var markDisplaySettingRow = questionSettingEntity.DisplayQuestionSettingDt.Rows[j];
                        markDisplaySettingRow[QuestionSettingEntity.GetColumnName_displayTable_Score()] = 0;
                        markDisplaySettingRow[QuestionSettingEntity.GetColumnName_displayTable_ScoringType()] = -1;
                    }
                }

                iscategoryNameListContains = true;
                if (iscategoryNameListContains)
                {
                    // The 分類 header row is always added, then one item per collected category with
                    // 1-based order numbers; all IDs are 0 at this point.
                    var row = questionSettingEntity.QuestionCategoryDt.NewRow();
                    row[QuestionSettingEntity.GetColumnName_QuestionCategory_Id()] = 0;
                    row[QuestionSettingEntity.GetColumnName_QuestionCategory_CategoryName()] = juyakuCategoryName;
                    row[QuestionSettingEntity.GetColumnName_QuestionCategory_Parent()] = parentID;
                    questionSettingEntity.QuestionCategoryDt.Rows.Add(row);

                    for (int p = 0; p < questionCategoryList.Count; p++)
                    {
                        var categoryItemName = questionCategoryList[p];
                        var itemRow = questionSettingEntity.QuestionCategoryItemMaster.NewRow();
                        itemRow["QUESTIONCATEGORYITEMMASTERID"] = 0;
                        itemRow["PARENTID"] = questionSettingEntity.ParentID;
                        itemRow["QUESTIONCATEGORYID"] = 0;
                        itemRow["QUESTIONCATEGORYNAME"] = juyakuCategoryName;
                        itemRow["QUESTIONCATEGORYITEMNAME"] = categoryItemName;
                        itemRow["QUESTIONCATEGORYITEMORDER"] = p + 1;
                        questionSettingEntity.QuestionCategoryItemMaster.Rows.Add(itemRow);
                    }
                }

                if (notFreeFormatDataTable.Rows.Count > 0)
                {
                    // Group IDs continue after the largest existing group-owner ID in the setting
                    // database, and each added row takes the next number.
                    var setOwnerID = (long)0;
                    using (var questionModel = new Question(settingConnectionString, DBType.SQLite))
                    {
                        setOwnerID = questionModel.GetMaxIDQUESTIONTABLEGROUPOWNER() + 1;
                    }
                    foreach (DataRow row in notFreeFormatDataTable.Rows)
                    {
                        var ownerRow = questionSettingEntity.QuestionTableGroupOwner.NewRow();
                        ownerRow["groupID"] = setOwnerID;
                        ownerRow["QUESTIONNAME"] = row["QUESTIONNAME"].ToString();
                        ownerRow["PARENTID"] = parentID;
                        ownerRow["pageNumber"] = row["pageNumber"];
                        var questionName = row["QUESTIONNAME"].ToString();
                        ownerRow["QUESTIONNAME"] = questionName;
                        // The question is matched on the 設問 column of the display table; unmatched
                        // group entries are skipped.
                        var questionNameTable = questionSettingEntity.DisplayQuestionSettingDt.AsEnumerable().Where(r => r.Field<string>("設問") == questionName).FirstOrDefault();

                        if (questionNameTable != null)
                        {
                            ownerRow["QUESTIONID"] = questionNameTable["QUESTIONID"];

                            // A question that is its own owner uses its own new group ID as owner
                            // ID. Other members copy the GROUPID of an owner row already added, so
                            // owners must come before their members in the XML, or the member is
                            // skipped.
                            if (questionName == row["OWNERQUESTIONNAME"].ToString())
                            {
                                ownerRow["GROUPOWNERID"] = setOwnerID;
                            }
                            else
                            {
                                var ownerGroupRow = questionSettingEntity.QuestionTableGroupOwner.AsEnumerable().Where(r => r.Field<string>("QUESTIONNAME") == row["OWNERQUESTIONNAME"].ToString()).FirstOrDefault();
                                if (ownerGroupRow == null)
                                {
                                    continue;
                                }
                                ownerRow["GROUPOWNERID"] = ownerGroupRow.Field<long>("GROUPID");
                            }

                            // Position rows whose areaIsFaceSide equals the entry's page number
                            // form that page's list, and LISTNUMBER is the owner question's index
                            // in it. Example: next ID 8, page 1 with positions Q1 and Q2, and Q1
                            // owning both: Q1 gets group 8, owner 8 and list 0; Q2 gets group 9,
                            // owner 8 and list 0.
                            var specificPage = displayQuestionSettingDt.AsEnumerable().Where(x => x["areaIsFaceSide"].ToString() == row["pageNumber"].ToString());
                            if (!specificPage.Any()) continue;

                            var pageSettingDt = specificPage.CopyToDataTable();
                            var ownerQuestionSearch = pageSettingDt.AsEnumerable().Where(x => x["category_displayCategoryName"].ToString() == row["OWNERQUESTIONNAME"].ToString()).FirstOrDefault();
                            if (ownerQuestionSearch == null)
                            {
                                continue;
                            }
                            ownerRow["LISTNUMBER"] = pageSettingDt.Rows.IndexOf(ownerQuestionSearch);
                            // The ID advances only when a row is actually added.
                            setOwnerID++;
                            questionSettingEntity.QuestionTableGroupOwner.Rows.Add(ownerRow);
                        }
                    }
                }

                // The first save stores the question settings; the criteria loop below reads each
                // display row's Id column after it.
                QuestionSettingManager.SaveQuestionSetting(ref questionSettingEntity, parentID, false);

                // Writes the image rows collected in se.
                se.UpdateDataBase();
                foreach (DataTable dt in scoringCriteriaDs.Tables)
                {

                    questionSettingEntity.SetScoringCriteriaTable(dt.Copy());
                }
                using (var scoringCriteriaModel = new ScoringCriteriaDAO(questionSettingEntity.ConnectionString))
                {
                    for (int idx = 0; idx < questionSettingEntity.DisplayQuestionSettingDt.Rows.Count; idx++)
                    {
                        // Criteria are saved only for rows that CheckScoringCriteriaTable accepts,
                        // each against that display row's Id.
                        if (questionSettingEntity.CheckScoringCriteriaTable(idx))
                        {
                            scoringCriteriaModel.SaveScoringCriteria(
                                questionSettingEntity.GetScoringCriteriaTable(idx),
                                (long)questionSettingEntity.DisplayQuestionSettingDt.Rows[idx][QuestionSettingEntity.GetColumnName_displayTable_Id()],
                                false);
                        }
                    }
                }


                // The free-format generator receives the frame-less and pre-install area tables,
                // and OutputCustomFreeSheetInfo creates a sheet from the question positions, page
                // categories and page angles, named with the date-time suffix.
                var freeFormatIfNode = new DigiRakuFreeFormatIF.IF(sheetInfoEntity.connectionString, settingFolderPath,
                    new string[]
                    {
                    sheetType
                    }, DBType.SQLite, settingConnectionString, parentID, true);

                freeFormatIfNode.isFrameLess = true;
                freeFormatIfNode.FrameLessDt = frameLessDt;
                freeFormatIfNode.isPreInstall = true;
                freeFormatIfNode.PreInstallDt = iFrePreDt;

                //自由記述シートの作成　罫線なしの条件
                freeFormatIfNode.OutputCustomFreeSheetInfo(dateTimeforSheetType, displayQuestionSettingDt, freeFormatMarkCategories, picPageAngle, false);
                var scannedDataForSheetTypeToUse = sheetType + "_" + dateTimeforSheetType;  //sheetTypeにdateTimeを付与させた後の値

                // Scanned data and sheet info are reloaded for the generated sheet type so its
                // mark categories and choices can be read, joined with the pipe delimiter.
                freeFormatIfNode.reSetScannedDataEntity(new string[] { scannedDataForSheetTypeToUse });

                sheetInfoEntity = SheetInfoEntity.CreateSheetInfoEntity(sheetInfoEntity.connectionString, settingFolderPath,
                    new string[] { scannedDataForSheetTypeToUse }, DBType.SQLite);

                var markCategoriesDt =
                    sheetInfoEntity.GetMarkCategoryAndChoicesDt(scannedDataForSheetTypeToUse,
                        QuestionSettingEntity.GetDelimiter_Pipe());

                questionSettingEntity.SetCategroyChoicesDt(markCategoriesDt);

                // Second save, now that the category choices of the generated sheet are set on the
                // entity.
                QuestionSettingIF.QuestionSettingManager.SaveQuestionSetting(ref questionSettingEntity, parentID, false);
            }, null))
			{
				flc.ShowDialog();
			}
		}
        /// <summary>
        /// Builds the property table for a new unit. Exams, subjects and tests get a start date,
        /// the gradeClassNumber number type and a number_digit pattern, and exams also get an end
        /// date. Code, version, frame-less size and question-name attributes are copied when
        /// present, and subjectMark goes under the key 科目. Hashtable.Add throws on a repeated key,
        /// so names from the bigQuestion section must not collide with these keys or with each
        /// other.
        /// </summary>
        private static Hashtable GetProperty(XmlNode childXmlNode, TestData.EnumTestType testType, bool isDigiraku = false)
        {
            var property = new Hashtable();

            if (testType == TestData.EnumTestType.subject ||
               testType == TestData.EnumTestType.test || testType == TestData.EnumTestType.exam)
            {
                property.Add("startDate", DateTime.Now);

                property.Add("numberType",
                    (int)MainModel.numberType.gradeClassNumber);

                var nowNumType = ConfigControler.GetUserConfigValue("NumberType",
                    MainModel.numberType.gradeClassNumber.ToString());

                var numberDigitStr = "";

                // Digital-scoring units always use "1|1|2" and turn off the four display options.
                // Otherwise the user's DigitNumber setting applies only when the user's NumberType
                // is gradeClassNumber, and "1|2|2" is used in every other case.
                if (isDigiraku)
                {
                    numberDigitStr = "1|1|2";
                    property.Add("useDistributedScoring", false);
                    property.Add("HiddenExamineeData", false);
                    property.Add("HideNamePart", false);
                    property.Add("VisibleStudentInfo", false);
                }
                //プロパティを書き換える
                else if (nowNumType == MainModel.numberType.gradeClassNumber.ToString())
                {
                    numberDigitStr = ConfigControler.GetUserConfigValue("DigitNumber", "1|2|2");
                }
                else
                {
                    numberDigitStr = "1|2|2";
                }

                property.Add("number_digit", numberDigitStr);

                if (testType == TestData.EnumTestType.exam)
                {
                    property.Add("endDate", DateTime.Now);
                }
            }
            if (((XmlElement)childXmlNode).HasAttribute("qVersion"))
            {
                property.Add("qVersion", ((XmlElement)childXmlNode).GetAttribute("qVersion"));
            }
            //Zの配点結果シートの追加データ

            if (((XmlElement)childXmlNode).HasAttribute("size") && ((XmlElement)childXmlNode).HasAttribute("pageCount"))
            {
                property.Add("isUsed_FrameLessSheet", true);
                property.Add("FrameLessSheetSize", ((XmlElement)childXmlNode).GetAttribute("size"));
                property.Add("FrameLessSheetSide", ((XmlElement)childXmlNode).GetAttribute("pageCount"));
            }

            if (((XmlElement)childXmlNode).HasAttribute("qCode"))
            {
                property.Add("qCode", ((XmlElement)childXmlNode).GetAttribute("qCode"));
            }
            if (((XmlElement)childXmlNode).HasAttribute("qTopCode"))
            {
                property.Add("qTopCode", ((XmlElement)childXmlNode).GetAttribute("qTopCode"));
            }
            if (((XmlElement)childXmlNode).HasAttribute("qMasterCode"))
            {
                property.Add("qMasterCode", ((XmlElement)childXmlNode).GetAttribute("qMasterCode"));
            }
            if (((XmlElement)childXmlNode).HasAttribute("qFolderCode"))
            {
                property.Add("qFolderCode", ((XmlElement)childXmlNode).GetAttribute("qFolderCode"));
            }
            if (((XmlElement)childXmlNode).HasAttribute("qExamCode"))
            {
                property.Add("qExamCode", ((XmlElement)childXmlNode).GetAttribute("qExamCode"));
            }
            if (((XmlElement)childXmlNode).HasAttribute("subjectMark"))
            {
                property.Add("科目", ((XmlElement)childXmlNode).GetAttribute("subjectMark"));
            }
            if (((XmlElement)childXmlNode).HasAttribute("questionNameType"))
            {
                property.Add("questionNameType", ((XmlElement)childXmlNode).GetAttribute("questionNameType"));
            }
            switch (childXmlNode.Name)
            {
                case "subject":
                case "test":

                    // A subject or test whose second child is bigQuestion enables big-question
                    // choice. Each child of that element's first element adds its name mapped to
                    // its selected value, and its second and third elements add their own name
                    // mapped to their inner text.
                    if (childXmlNode.ChildNodes.Count > 1 && childXmlNode.ChildNodes[1].Name == "bigQuestion")
                    {
                        property.Add("isBigQuestionChoice", true);
                        XmlNode bigQuestionNode = childXmlNode.ChildNodes[1].ChildNodes[0];

                        foreach (XmlNode bigQuestionNodeChild in bigQuestionNode.ChildNodes)
                        {
                            string attrName = ((XmlElement)bigQuestionNodeChild).GetAttribute("name");
                            string selected = ((XmlElement)bigQuestionNodeChild).GetAttribute("selected");
                            property.Add(attrName, selected);
                        }
                        XmlNode bigQuestionAdd = childXmlNode.ChildNodes[1].ChildNodes[1];
                        property.Add(bigQuestionAdd.Name, bigQuestionAdd.InnerText);

                        XmlNode bigQuestionAddItem = childXmlNode.ChildNodes[1].ChildNodes[2];
                        property.Add(bigQuestionAddItem.Name, bigQuestionAddItem.InnerText);
                    }
                    break;
            }
            return property;
        }

        /// <summary>
        /// Copies the file named in the row's fileName from sourceDirectoryPath into
        /// destinationDirectoryPath, creating the folder if needed, and writes the name of the path
        /// returned by FileControler.CopyFile back to the row. A missing source file throws an
        /// Exception with a Japanese message.
        /// </summary>
        public static void MoveImageFile(ref DataRow imageFileRow, string sourceDirectoryPath, string destinationDirectoryPath, bool overwrite)
        {
            var cmMethod = new FileControler();
            var sourceFilePath = Path.Combine(sourceDirectoryPath, imageFileRow.Field<string>("fileName"));
            if (File.Exists(sourceFilePath))
            {
                if (!Directory.Exists(destinationDirectoryPath))
                {
                    Directory.CreateDirectory(destinationDirectoryPath);
                }
                string destinationFilePath = cmMethod.CopyFile(sourceFilePath, destinationDirectoryPath, overwrite);

                imageFileRow.SetField("fileName", Path.GetFileName(destinationFilePath));

            }
            else
            {
                throw new Exception("正解シートがありませんでした。");
            }
        }

        /// <summary>
        /// Writes one questions element over the question rows already loaded for parentID; the
        /// n-th question element updates the n-th row, so the stored rows must be at least as many
        /// as the XML questions. Correct answers are converted to narrow characters with the
        /// Japanese locale 1041, so full-width "１" becomes "1". Rows beyond the XML get score 0 and
        /// scoring type -1, category data is added when it qualifies, and the entity is saved.
        /// </summary>
        private static void SetQuestionData(long parentID, XmlNode childXmlNode, DataunitEntity dataunitEntity, SheetInfoEntity sheetInfoEntity)
        {
            var exfolderName = ((XmlElement)childXmlNode.ParentNode).GetAttribute("sheetType");
            // SN-0431 settings are loaded under SN-0431L.
            if (exfolderName == "SN-0431")
            {
                exfolderName = "SN-0431L";
            }
            QuestionSettingEntity entity =
                new QuestionSettingEntity(dataunitEntity.ConnectionString, parentID, sheetInfoEntity, exfolderName, DBType.SQLite);
            var n = 0;
            var iscy = false;
            foreach (XmlNode jugyoshiNode in childXmlNode.ChildNodes)
            {
                DataRow dr = entity.DisplayQuestionSettingDt.Rows[n];
                dr[QuestionSettingEntity.GetColumnName_displayTable_CorrectAnswer()] = Microsoft.VisualBasic.Strings.StrConv(((XmlElement)jugyoshiNode).GetElementsByTagName("correct").Item(0).InnerText, Microsoft.VisualBasic.VbStrConv.Narrow, 1041);
                var score = ((XmlElement)jugyoshiNode).GetElementsByTagName("score").Item(0).InnerText;
                if (score.Length > 0)
                {
                    dr[QuestionSettingEntity.GetColumnName_displayTable_Score()] = ((XmlElement)jugyoshiNode).GetElementsByTagName("score").Item(0).InnerText;
                }
                else
                {
                    dr[QuestionSettingEntity.GetColumnName_displayTable_Score()] = 0;
                }
                dr[QuestionSettingEntity.GetColumnName_displayTable_ScoringType()] = ((XmlElement)jugyoshiNode).GetElementsByTagName("scoringType").Item(0).InnerText;
                // Categories are enabled only when some question's last child is a non-empty
                // categoryName element.
                if (((XmlElement)jugyoshiNode).LastChild.Name == "categoryName" && ((XmlElement)jugyoshiNode).GetElementsByTagName("categoryName") != null && ((XmlElement)jugyoshiNode).GetElementsByTagName("categoryName").Item(0).InnerText.Length > 0)
                {
                    iscy = true;
                }

                n++;
            }
            //xmlの中身が既存のDBより少なかったら、0と-1にしておく（画面表示しかしてません…）　どうやらoutput画面も触ると、データベース側も追加されたことを確認
            if (n < entity.DisplayQuestionSettingDt.Rows.Count)
            {
                for (; n < entity.DisplayQuestionSettingDt.Rows.Count; n++)
                {
                    DataRow dr = entity.DisplayQuestionSettingDt.Rows[n];
                    dr[QuestionSettingEntity.GetColumnName_displayTable_Score()] = 0;
                    dr[QuestionSettingEntity.GetColumnName_displayTable_ScoringType()] = -1;
                }
            }

            string juyakuCategoryName = "分類";

            if (iscy)
            {
                // categoryName is read here for every question, so all questions must carry the
                // element once any of them qualifies; the header row and items follow the same
                // pattern as the digital path.
                entity.DisplayQuestionSettingDt.Columns.Add(juyakuCategoryName);
                n = 0;
                List<string> aitemnamelist = new List<string>();
                foreach (XmlNode jugyoshiNode in childXmlNode.ChildNodes)
                {
                    DataRow dr = entity.DisplayQuestionSettingDt.Rows[n];
                    var categoryName = ((XmlElement)jugyoshiNode).GetElementsByTagName("categoryName").Item(0).InnerText.Trim();
                    dr[juyakuCategoryName] = categoryName;
                    if (categoryName.Length > 0 && !aitemnamelist.Contains(categoryName))
                    {
                        aitemnamelist.Add(categoryName);
                    }
                    n++;
                }
                var row = entity.QuestionCategoryDt.NewRow();
                row[QuestionSettingEntity.GetColumnName_QuestionCategory_Id()] = 0;
                row[QuestionSettingEntity.GetColumnName_QuestionCategory_CategoryName()] = juyakuCategoryName;
                row[QuestionSettingEntity.GetColumnName_QuestionCategory_Parent()] = parentID;
                entity.QuestionCategoryDt.Rows.Add(row);

                for (int i = 0; i < aitemnamelist.Count; i++)
                {
                    var categoryItemName = aitemnamelist[i];
                    var itemRow = entity.QuestionCategoryItemMaster.NewRow();
                    itemRow["QUESTIONCATEGORYITEMMASTERID"] = 0;
                    itemRow["PARENTID"] = entity.ParentID;
                    itemRow["QUESTIONCATEGORYID"] = 0;
                    itemRow["QUESTIONCATEGORYNAME"] = juyakuCategoryName;
                    itemRow["QUESTIONCATEGORYITEMNAME"] = categoryItemName;
                    itemRow["QUESTIONCATEGORYITEMORDER"] = i + 1;
                    entity.QuestionCategoryItemMaster.Rows.Add(itemRow);
                }
            }
            QuestionSettingManager.SaveQuestionSetting(ref entity, parentID, false);
        }

        //出力設定の自動チェックを行う
        private static void SetOutputSetting(List<long> examIdList, XmlNode outputSettingXmlNode, DataunitEntity dataunitEntity)
        {
            // Appends output-setting rows for newly created exams to outputSettingMrk.xmsl under
            // RootSaveDirectoryPath. The schema is copied from Components when absent and loaded
            // first so the four named tables exist; existing data is then read if present, and
            // both files are rewritten at the end. For each exam whose qExamCode matches an
            // element of outputSettingXmlNode, that element's first four children fill the exam,
            // subject-group, exam-type and output-pattern tables, in that fixed order.
            var exeFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var rootPath = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
            var outputSettingXmlPath = Path.Combine(rootPath, "outputSettingMrk.xmsl");
            var outputSettingSchemaPath = Path.Combine(rootPath, "outputSettingMrk.xssd");

            if (!File.Exists(outputSettingSchemaPath))
            {
                var outputSettingSchemaPathFromComponent = Path.Combine(exeFolder, "Components", "outputSettingMrk.xssd");
                // File.Copy throws if the bundled schema is missing as well.
                File.Copy(outputSettingSchemaPathFromComponent, outputSettingSchemaPath);
            }

            DataSet outputSettingDataSet = new DataSet();
            outputSettingDataSet.ReadXmlSchema(outputSettingSchemaPath);

            if (File.Exists(outputSettingXmlPath))
            {
                outputSettingDataSet.ReadXml(outputSettingXmlPath);
            }

            foreach (long examId in examIdList)
            {
                //そのExamIdの試験名のノードを得る
                var examTypeNode = GetExamTypeNode(examId, dataunitEntity, outputSettingXmlNode);
                if (examTypeNode != null)
                {
                    //codeと、新システムでの識別番号のDictを得る
                    var dicCodeId = GetDicCodeId(examId, dataunitEntity);
                    SetExamOfOutputSetting(examId, examTypeNode.ChildNodes[0], dicCodeId, outputSettingDataSet);
                    SetSubjectGroupOfOutputSetting(examId, examTypeNode.ChildNodes[1], dicCodeId, outputSettingDataSet);
                    SetExamTypeOfOutputSetting(examId, examTypeNode.ChildNodes[2], dicCodeId, outputSettingDataSet);
                    SetOutPutPatternOfOutputSetting(examId, examTypeNode.ChildNodes[3], dicCodeId, outputSettingDataSet);
                }
            }

            // Both schema and data are written back so the next call can read them in the same
            // way.
            outputSettingDataSet.WriteXmlSchema(outputSettingSchemaPath);
            outputSettingDataSet.WriteXml(outputSettingXmlPath);
        }
        //出力設定で使用する、codeとIdのDictを作成する
        private static Dictionary<string, long> GetDicCodeId(long examId, DataunitEntity dataunitEntity)
        {
            // Maps the qCode option of each ID that GetChildDataunitIdList returns to that ID;
            // Dictionary.Add throws if two of them share a qCode.
            Dictionary<string, long> dicCodeId = new Dictionary<string, long>();
            //examの下にある全folderを得る
            List<long> ids = dataunitEntity.GetChildDataunitIdList(examId);

            foreach (long id in ids)
            {
                dicCodeId.Add(dataunitEntity.GetOptionValue(id, "qCode"), id);
            }
            return dicCodeId;
        }
        //目的試験名のノードを得る
        private static XmlNode GetExamTypeNode(long examId, DataunitEntity dataunitEntity, XmlNode outputSettingXmlNode)
        {
            // Returns the first element whose qExamCode attribute equals the exam's qExamCode
            // option, or null, in which case the exam is skipped.
            var qExamCode = dataunitEntity.GetOptionValue(examId, "qExamCode");
            foreach (XmlNode testTypeXmlNode in outputSettingXmlNode.ChildNodes)
            {
                if (qExamCode == ((XmlElement)testTypeXmlNode).GetAttribute("qExamCode"))
                {
                    return testTypeXmlNode;
                }
            }
            return null;
        }
        //出力設定　試験に値を設定する
        private static void SetExamOfOutputSetting(long examID, XmlNode examNode, Dictionary<string, long> dicCodeId, DataSet dataset)
        {
            // Adds one row per child element; qCode becomes the unit ID as a string, or "" when no
            // unit under the exam has that code, and the other fields are copied as text.
            foreach (XmlNode node in examNode)
            {
                DataRow row = dataset.Tables["tableName_exam"].NewRow();
                row["unitID"] = examID;
                row["ID"] = GetDataUnitIdFromQCode(((XmlElement)node).GetElementsByTagName("qCode").Item(0).InnerText, dicCodeId);
                row["IsSelect"] = ((XmlElement)node).GetElementsByTagName("IsSelect").Item(0).InnerText;
                row["試験名"] = ((XmlElement)node).GetElementsByTagName("試験名").Item(0).InnerText;
                row["点数"] = ((XmlElement)node).GetElementsByTagName("点数").Item(0).InnerText;
                row["シート型番"] = ((XmlElement)node).GetElementsByTagName("シート型番").Item(0).InnerText;

                dataset.Tables["tableName_exam"].Rows.Add(row);
            }
        }
        //出力設定　教科グループに値を設定する
        private static void SetSubjectGroupOfOutputSetting(long examID, XmlNode subjectGroupNode, Dictionary<string, long> dicCodeId, DataSet dataset)
        {
            // The group's ID list is built from its comma-separated qCodeGroup.
            foreach (XmlNode node in subjectGroupNode)
            {
                DataRow row = dataset.Tables["tableName_subjectGroup"].NewRow();
                row["unitID"] = examID;
                row["教科グループID"] = GetDataUnitIdGroupFromQCodeGroup(((XmlElement)node).GetElementsByTagName("qCodeGroup").Item(0).InnerText, dicCodeId);
                row["教科グループ名"] = ((XmlElement)node).GetElementsByTagName("教科グループ名").Item(0).InnerText;
                row["点数"] = ((XmlElement)node).GetElementsByTagName("点数").Item(0).InnerText;
                row["テスト名一覧"] = ((XmlElement)node).GetElementsByTagName("テスト名一覧").Item(0).InnerText;
                row["満点の処理の方法"] = ((XmlElement)node).GetElementsByTagName("満点の処理の方法").Item(0).InnerText;

                dataset.Tables["tableName_subjectGroup"].Rows.Add(row);
            }
        }
        //出力設定　受験型に値を設定する
        private static void SetExamTypeOfOutputSetting(long examID, XmlNode examTypeGroupNode, Dictionary<string, long> dicCodeId, DataSet dataset)
        {
            // Element names here carry XmlConvert-encoded characters that match the 科目・教科 column
            // name; test and group codes are turned into IDs as in the other tables.
            foreach (XmlNode node in examTypeGroupNode)
            {
                DataRow row = dataset.Tables["tableName_examType"].NewRow();
                row["unitID"] = examID;
                row["受験型ID"] = ((XmlElement)node).GetElementsByTagName("受験型ID").Item(0).InnerText;
                row["受験型名"] = ((XmlElement)node).GetElementsByTagName("受験型名").Item(0).InnerText;
                row["テストID"] = GetDataUnitIdFromQCode(((XmlElement)node).GetElementsByTagName("qCode").Item(0).InnerText, dicCodeId);
                row["テスト名"] = ((XmlElement)node).GetElementsByTagName("テスト名").Item(0).InnerText;
                row["教科グループID"] = GetDataUnitIdGroupFromQCodeGroup(((XmlElement)node).GetElementsByTagName("qCodeGroup").Item(0).InnerText, dicCodeId);
                row["教科グループ名"] = ((XmlElement)node).GetElementsByTagName("教科グループ名").Item(0).InnerText;
                row["科目・教科"] = ((XmlElement)node).GetElementsByTagName("科目_x30FB_教科").Item(0).InnerText;
                row["選択数"] = ((XmlElement)node).GetElementsByTagName("選択数").Item(0).InnerText;
                row["加重"] = ((XmlElement)node).GetElementsByTagName("加重").Item(0).InnerText;
                row["点数"] = ((XmlElement)node).GetElementsByTagName("点数").Item(0).InnerText;

                dataset.Tables["tableName_examType"].Rows.Add(row);
            }
        }
        //出力設定　出力パターンに値を設定する
        private static void SetOutPutPatternOfOutputSetting(long examID, XmlNode outPutPatternNode, Dictionary<string, long> dicCodeId, DataSet dataset)
        {
            // Output-pattern rows link a test by qCode and keep the exam-type ID, group, subject
            // or exam-type name and full marks as text.
            foreach (XmlNode node in outPutPatternNode)
            {
                DataRow row = dataset.Tables["tableName_outPutPattern"].NewRow();
                row["unitID"] = examID;
                row["テストID"] = GetDataUnitIdFromQCode(((XmlElement)node).GetElementsByTagName("qCode").Item(0).InnerText, dicCodeId);
                row["受験型ID"] = ((XmlElement)node).GetElementsByTagName("受験型ID").Item(0).InnerText;
                row["グループ"] = ((XmlElement)node).GetElementsByTagName("グループ").Item(0).InnerText;
                row["科目、受験型"] = ((XmlElement)node).GetElementsByTagName("科目_x3001_受験型").Item(0).InnerText;
                row["満点"] = ((XmlElement)node).GetElementsByTagName("満点").Item(0).InnerText;

                dataset.Tables["tableName_outPutPattern"].Rows.Add(row);
            }
        }
        //出力設定のcodeとIdのDictを使って、codeのIdを得る
        private static string GetDataUnitIdFromQCode(string qCode, Dictionary<string, long> dicCodeId)
        {
            // An unknown code gives "" rather than an error.
            if (dicCodeId.ContainsKey(qCode))
            {
                return dicCodeId[qCode].ToString();
            }
            return "";
        }
        //出力設定のcodeとIdのDictを使って、codeGroupのIdを得る
        private static string GetDataUnitIdGroupFromQCodeGroup(string qCodeGroup, Dictionary<string, long> dicCodeId)
        {
            // Converts a comma-separated code list into a comma-separated ID list in the same
            // order; for example, codes "A,B" with A→15 and B→16 give "15,16". An empty list gives
            // "", and a code missing from the dictionary makes the indexer throw
            // KeyNotFoundException.
            string dataUnitIdGroup = "";
            string[] qCodeGroupArray = qCodeGroup.Split(',');

            if (qCodeGroup.Length > 0)
            {
                foreach (string qCodeElement in qCodeGroupArray)
                {
                    if (dataUnitIdGroup.Length > 0)
                    {
                        dataUnitIdGroup += ",";
                    }
                    dataUnitIdGroup += dicCodeId[qCodeElement].ToString();
                }

            }

            return dataUnitIdGroup;

        }

    }
}
