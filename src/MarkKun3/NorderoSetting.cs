/*
 * Reads the Nordero data kept under the data folder and uses it to build partner-test data units.
 * The version checks compare the "version" value of the local setting XML with a server key=value
 * text file. CreateNorderoSetting must run first, because it stores the chosen year, subject,
 * grade, publisher and round. It also resolves the round's display text from the setting XML and
 * the test's sheetType from the test tree. GetNorderoTestName, GetSheetType, CreatePropertyHt and
 * SetQuestionDataForDigitalScoring then read that stored state. The last of these walks the tree
 * again to hand the matched questions node to the importer.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Core;
using Definition;
using static Definition.Enums;

namespace MarkKun3
{
    /// <summary>
    /// 提携テスト（明治図書出版のプリント）のデータと、テスト作成時に選ばれた内容を扱う。
    /// データはデータ保存フォルダの Nordero フォルダに置かれる（ダウンロードした .zisp を展開したもの）。
    ///   NorderoSetting.xml : version / appMinVersion / year と、教科（name 属性）ごとの
    ///                        grade（number 属性, 子に times）・score・publisher（name 属性, 子に grade）
    ///   NorderoTests.xml   : テストの木（folder type="subject"/"grade", test times=..., その下の questions）。
    ///                        questions は ImportQuestionSettingXML が設問・画像として取り込む。
    /// サーバーの norderoInfo.txt は「キー=値」の行（version, appMinVersion, fileName）。
    /// </summary>
    public class NorderoSetting
    {
        /// <summary>データの置き場所（データ保存フォルダ\Nordero）</summary>
        public readonly string norderoDirectoryPath;

        /// <summary>サーバーから取得した更新情報の一時ファイル（データフォルダの削除・展開に巻き込まれない場所）</summary>
        public readonly string rootSaveNorderoTextFile;

        /// <summary>教科・学年・回数などの選択肢とバージョンを持つ設定XML</summary>
        public readonly string rootSaveElderaXmlFile;

        /// <summary>取り込んだデータのバージョンを確かめる設定XML（展開したデータの目印）</summary>
        public readonly string rootSaveMaeijitoshoXmlFile;

        /// <summary>テストの木（設問・画像）を持つXML</summary>
        public readonly string rootSaveTestsXmlFile;

        /// <summary>
        /// データの圧縮ファイル（.zisp）を展開するパスワード。作成元のパスワードは
        /// ソースに含まれていない（ImportQuestionSettingXML のプリインストール画像と同じ扱い）。
        /// </summary>
        public readonly string zipFilePassword = "ZIP_PASSWORD_PLACEHOLDER";

        // CreateNorderoSetting で選ばれた内容
        private long parentID;
        private string nendo = "";
        private PriderenSubject subject;
        private string publisher = "";
        private string gradeName = "";
        private string scoreOrQuestion = "";
        private string timesIndex = "";
        private string timesText = "";
        private string sheetType = "";

        public NorderoSetting()
        {
            // Every path comes from RootSaveDirectoryPath once, at construction, so a later change
            // to that setting needs a new instance. If the setting is empty, the paths become
            // relative ("Nordero\...").
            string root = ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
            norderoDirectoryPath = Path.Combine(root, "Nordero");
            // The info text file sits at the data-folder root, outside the Nordero folder.
            rootSaveNorderoTextFile = Path.Combine(root, "norderoInfo.txt");
            rootSaveElderaXmlFile = Path.Combine(norderoDirectoryPath, "NorderoSetting.xml");
            rootSaveMaeijitoshoXmlFile = Path.Combine(norderoDirectoryPath, "NorderoSetting.xml");
            rootSaveTestsXmlFile = Path.Combine(norderoDirectoryPath, "NorderoTests.xml");
        }

        /// <summary>
        /// 設定ファイルから値を取得する。XMLならルート直下の同名の要素、
        /// テキストなら「キー=値」の行。無ければ空文字。
        /// </summary>
        public string GetValueFromSettingFile(string filePath, string key)
        {
            // File.ReadAllText throws when the file is missing, so callers such as
            // QuestionList_Science check that the file exists first.
            string text = File.ReadAllText(filePath);
            // Text whose first non-blank character is "<" is treated as XML, and only direct
            // children of the root element are searched.
            if (text.TrimStart().StartsWith("<"))
            {
                XElement element = XDocument.Parse(text).Root.Element(key);
                return element == null ? "" : element.Value.Trim();
            }
            foreach (string line in text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Only the first "=" splits a line, so a value may itself contain "=". Lines
                // starting with "=" are skipped. For example, "version = 1.2" yields "1.2" for key
                // "version".
                int index = line.IndexOf('=');
                if (index > 0 && line.Substring(0, index).Trim() == key)
                {
                    return line.Substring(index + 1).Trim();
                }
            }
            return "";
        }

        /// <summary>
        /// バージョン（"." で区切った各部）を比べ、version が compareVersion より古ければ true。
        /// </summary>
        public bool CompairVersionString(string[] version, string[] compareVersion)
        {
            // Missing parts count as 0, so "1.2" and "1.2.0" are equal. Parts are compared as
            // numbers, so ["1","2"] vs ["1","10"] stops at index 1 with 2 < 10 and returns true.
            int count = Math.Max(version.Length, compareVersion.Length);
            for (int i = 0; i < count; i++)
            {
                int a = i < version.Length ? ParseVersionPart(version[i]) : 0;
                int b = i < compareVersion.Length ? ParseVersionPart(compareVersion[i]) : 0;
                if (a != b)
                {
                    return a < b;
                }
            }
            return false;
        }

        private static int ParseVersionPart(string part)
        {
            int value;
            // A part that isn't an integer, such as "beta", counts as 0.
            return int.TryParse(part.Trim(), out value) ? value : 0;
        }

        /// <summary>
        /// 手元のデータとサーバーのバージョンが違えば更新の案内を返す。同じなら空文字。
        /// </summary>
        public string updateMessage(string xmlFilePath, string txtFilePath)
        {
            // Both files must exist, because GetValueFromSettingFile reads them directly.
            string nowVersion = GetValueFromSettingFile(xmlFilePath, "version");
            string newVersion = GetValueFromSettingFile(txtFilePath, "version");
            // No message when the server gives no version or the strings match exactly. The
            // numeric check below also returns empty when the local data is newer. For example,
            // local "1.3" and server "1.2" give "".
            if (newVersion.Length == 0 || nowVersion == newVersion)
            {
                return "";
            }
            if (!CompairVersionString(nowVersion.Split('.'), newVersion.Split('.')))
            {
                return "";
            }
            return "新しいプリントデータ（バージョン" + newVersion + "）があります。";
        }

        /// <summary>
        /// テスト作成画面で選ばれた内容を覚え、使う型番をテストの木から探す。
        /// </summary>
        /// <param name="number_digit">数学は点数、理科は問題集の名前</param>
        /// <param name="str_number_digit">回数の選択位置（0から）</param>
        public void CreateNorderoSetting(long parentID, string nendo, PriderenSubject subject, string publisher, string gradeName, string number_digit, string str_number_digit)
        {
            // Order matters here. GetTimesText reads subject, publisher and gradeName, and
            // GetQuestionsNode matches on timesText, so these fields must be set before the two
            // calls.
            this.parentID = parentID;
            this.nendo = nendo;
            this.subject = subject;
            this.publisher = publisher ?? "";
            this.gradeName = gradeName;
            this.scoreOrQuestion = number_digit ?? "";
            this.timesIndex = str_number_digit;
            // int.Parse throws if the round index isn't a number.
            this.timesText = GetTimesText(int.Parse(str_number_digit));
            XmlNode questions = GetQuestionsNode();
            // When no matching test exists, sheetType stays empty instead of throwing.
            this.sheetType = questions == null ? "" : ((XmlElement)questions).GetAttribute("sheetType");
        }

        /// <summary>選んだ回の表示（設定XMLの times の並び）</summary>
        private string GetTimesText(int index)
        {
            // XDocument.Load throws if the setting XML is missing. The first element anywhere
            // whose name attribute equals the subject name becomes the subject scope.
            XDocument xdoc = XDocument.Load(rootSaveElderaXmlFile);
            // "3年生" becomes "3" to match a grade's number attribute.
            string grade = gradeName.Replace("年生", "");
            XElement subjectElement = xdoc.Descendants().FirstOrDefault(x => (string)x.Attribute("name") == GetSubjectName());
            if (subjectElement == null)
            {
                // With no subject, grade or times entry, the display falls back to the 1-based
                // index, so index 1 gives "2".
                return (index + 1).ToString();
            }
            XElement scope = subjectElement;
            if (publisher.Length > 0)
            {
                // For science with a publisher, the grade search narrows to the subject's direct
                // child carrying that name. If no child matches, it keeps the whole subject.
                scope = subjectElement.Elements().FirstOrDefault(x => (string)x.Attribute("name") == publisher) ?? subjectElement;
            }
            XElement gradeElement = scope.Descendants("grade").FirstOrDefault(x => (string)x.Attribute("number") == grade);
            if (gradeElement == null || gradeElement.Element("times") == null)
            {
                return (index + 1).ToString();
            }
            string[] times = gradeElement.Element("times").Value.Split(',');
            // times holds the comma-separated entries. With "1, 2, 3", index 1 gives "2", and
            // index 5 is out of range and falls back to "6".
            return index >= 0 && index < times.Length ? times[index].Trim() : (index + 1).ToString();
        }

        private string GetSubjectName()
        {
            // Any subject other than social or math maps to 理科.
            switch (subject)
            {
                case PriderenSubject.social:
                    return "社会";
                case PriderenSubject.math:
                    return "数学";
                default:
                    return "理科";
            }
        }

        /// <summary>テストの木から、教科・学年・回が一致するテストの questions を探す。</summary>
        private XmlNode GetQuestionsNode()
        {
            if (!File.Exists(rootSaveTestsXmlFile))
            {
                return null;
            }
            XmlDocument doc = new XmlDocument();
            doc.Load(rootSaveTestsXmlFile);
            // The search starts with empty subject and grade context, which the folders above a
            // test must fill in.
            XmlNode testNode = FindTestNode(doc.DocumentElement, GetSubjectName(), "", gradeName.Replace("年生", ""), "", timesText);
            return testNode == null ? null : testNode.SelectSingleNode("questions");
        }

        /// <summary>
        /// 木をたどり、上位の folder（type="subject"/"grade" の name）と test の times が一致するテストを返す。
        /// </summary>
        private static XmlNode FindTestNode(XmlNode parentNode, string targetSubjectName, string subjectName, string targetGrade, string grade, string times)
        {
            // Depth-first search in document order, so the first matching test wins. A subject or
            // grade folder sets the context its descendants inherit. Other elements pass the
            // context unchanged, and test elements are never searched inside.
            foreach (XmlNode node in parentNode.ChildNodes)
            {
                XmlElement element = node as XmlElement;
                if (element == null)
                {
                    continue;
                }
                if (element.Name == "test")
                {
                    // A test with no subject folder above it has subject "", so it never matches a
                    // real subject name.
                    if (targetSubjectName == subjectName && targetGrade == grade && element.GetAttribute("times") == times)
                    {
                        return element;
                    }
                    continue;
                }
                string childSubject = subjectName;
                string childGrade = grade;
                if (element.Name == "folder")
                {
                    if (element.GetAttribute("type") == "subject")
                    {
                        childSubject = element.GetAttribute("name");
                    }
                    else if (element.GetAttribute("type") == "grade")
                    {
                        childGrade = element.GetAttribute("name");
                    }
                }
                XmlNode found = FindTestNode(element, targetSubjectName, childSubject, targetGrade, childGrade, times);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// データユニットのオプションにする値。シート型番は作成日時を付けた、このテスト専用のもの。
        /// </summary>
        public Hashtable CreatePropertyHt(string nendo, PriderenSubject subject, string gradeName, string sheetType, string number_digit, string publisher, string question, string dateStr)
        {
            // Hashtable.Add throws on a duplicate key, and each key here is added once.
            Hashtable ht = new Hashtable();
            ht.Add("isPriderenTest", true);
            // The sheetType key uses the value stored by CreateNorderoSetting, not the sheetType
            // argument. The added date suffix keeps each created test's sheet type distinct.
            ht.Add("sheetType", GetSheetType() + "_" + dateStr);
            ht.Add("PriderenSubjectYear", nendo);
            ht.Add("PriderenSubject", ((int)subject).ToString());
            ht.Add("PriderenSubjectGrade", gradeName);
            ht.Add("PriderenSubjectTimes", this.timesIndex);
            ht.Add("PriderenSubjectTimesStr", sheetType);
            // Only math adds a score, and only science adds publisher and question; social adds
            // neither.
            switch (subject)
            {
                case PriderenSubject.math:
                    ht.Add("PriderenSubjectScore", number_digit);
                    break;
                case PriderenSubject.science:
                    ht.Add("PriderenSubjectPublisher", publisher);
                    ht.Add("PriderenSubjectQuestion", question);
                    break;
            }
            return ht;
        }

        /// <summary>テスト名（教科 学年 [問題集] 第〇回）</summary>
        public string GetNorderoTestName()
        {
            string name = GetSubjectName() + "　" + gradeName;
            if (subject == PriderenSubject.science && scoreOrQuestion.Length > 0)
            {
                name += "　" + scoreOrQuestion;
            }
            return name + "　第" + timesText + "回";
        }

        /// <summary>テストに使う型番（テストの木の questions の sheetType）</summary>
        public string GetSheetType()
        {
            return sheetType;
        }

        /// <summary>
        /// 作成したテストに、テストの木の設問・正解配点・プリント画像を取り込む。
        /// テストのシート型番は sheetType + "_" + dateStr になる。
        /// </summary>
        public void SetQuestionDataForDigitalScoring(string connectionString, long parentID, long dataunitID, SheetInfoEntity sheetInfoEntity, string sheetType, string nendo, string subjectName, string dateStr)
        {
            // The tree is read again from disk, so the match reflects the file as it is now. The
            // match depends on the fields stored by CreateNorderoSetting.
            XmlNode questions = GetQuestionsNode();
            if (questions == null)
            {
                throw new FileNotFoundException("明治図書出版のプリントデータに該当するテストがありません。", rootSaveTestsXmlFile);
            }
            DataunitEntity dataunitEntity = new DataunitEntity(connectionString, BaseDAO.DBType.SQLite);
            ImportQuestionSettingXML.SetQuestionDataForDigitalScoring(dataunitID, dateStr, questions, dataunitEntity, sheetInfoEntity, connectionString, connectionString);
        }
    }

    /// <summary>提携テストのデータの置き場所（ダウンロード先）</summary>
    public static class NorderoFile
    {
        /// <summary>
        /// Returns a fixed base location for downloading the data.
        /// </summary>
        public static string GetNorderoDataDownloadPath()
        {
            return @"https://content.example/DigiRaku_PP/Nordero/";
        }
    }

    /// <summary>提携テストの問題集の並び（設定XMLの scienceQuestionList、カンマ区切り）</summary>
    public static class NorderoQuestionList
    {
        public static string[] QuestionList_Science
        {
            get
            {
                // Each read builds a new NorderoSetting and rereads the XML.
                NorderoSetting setting = new NorderoSetting();
                if (!File.Exists(setting.rootSaveElderaXmlFile))
                {
                    return new string[0];
                }
                // If the XML has no scienceQuestionList element, the empty value splits into a
                // single empty entry, not an empty array.
                return setting.GetValueFromSettingFile(setting.rootSaveElderaXmlFile, "scienceQuestionList").Split(',').Select(s => s.Trim()).ToArray();
            }
        }
    }
}
