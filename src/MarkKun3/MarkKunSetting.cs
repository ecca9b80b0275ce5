/*
 * Reads a settings XML file once, in the constructor, and exposes which buttons are visible and
 * what captions they carry on each main and attendance screen. The constructor opens the file
 * through XControler and runs ten section readers in a fixed order, then disposes the reader. The
 * folder, exam, test and questionnaire readers fall back to a default caption for the screen
 * title, but a button with no element keeps its default of false or null. The attendance readers
 * set every flag of a section to true only when that section has no button elements at all. The
 * test and questionnaire readers both write the shared CSV-read button properties, so the call
 * order decides which value survives.
 */
using Core;
using System;
using System.Xml;

namespace MarkKun3
{
    /// <summary>
    /// All values are fixed once the constructor returns. Any XML error raised while reading makes
    /// the constructor throw, so no partially filled instance is returned to the caller.
    /// </summary>
    public class MarkKunSetting
    {
        #region ** メイン ** フォルダ ***
        /// <summary>
        /// Never left null after construction. It takes the folder node's text attribute, or the
        /// fixed caption when that node or attribute is absent.
        /// </summary>
        public string textFolderNameF { get; set; }
        /// <summary>
        /// Each visibility flag in this region stays false, and its caption stays null, unless a
        /// matching button element is read by SetFolderInfo.
        /// </summary>
        public bool isVisibleBtnFolderCreateF { get; set; }
        public string textBtnFolderCreateF { get; set; }
        public bool isVisibleBtnExamCreateF { get; set; }
        public string textBtnExamCreateF { get; set; }
        public bool isVisibleBtnTestCreateF { get; set; }
        public string textBtnTestCreateF { get; set; }
        public bool isVisibleBtnQuestionnaireCreateF { get; set; }
        public string textBtnQuestionnaireCreateF { get; set; }
        public bool isVisibleBtnCombineTestCreateF { get; set; }
        public string textBtnCombineTestCreateF { get; set; }
        /// <summary>
        /// A compile-time constant that is never read from the XML, so the settings file cannot
        /// change it.
        /// </summary>
        public const string textCombineTest = "採点結果合算用テスト";
        #endregion

        #region ** メイン ** 試験 ***
        public string textExamNameE { get; set; }
        public bool isVisibleBtnNameListE { get; set; }
        public string textBtnNameListE { get; set; }
        public bool isVisibleBtnTestCreateE { get; set; }
        public string textBtnTestCreateE { get; set; }
        public bool isVisibleBtnOutputE { get; set; }
        public string textBtnOutputE { get; set; }
        public bool isVisibleBtnReadMultiSheetE { get; set; }
        public string textBtnReadMultiSheetE { get; set; }
        public bool isVisibleBtnReadDataSortE { get; set; }
        public string textBtnReadDataSortE { get; set; }
        public bool isVisibleBtnCopyE { get; set; }
        public string textBtnCopyE { get; set; }
        public bool isVisibleBtnCombineTestCreateE { get; set; }
        public string textBtnCombineTestCreateE { get; set; }
        #endregion

        #region ** メイン ** テスト ***
        public string textTestNameT { get; set; }
        public bool isVisibleBtnNameListT { get; set; }
        public string textBtnNameListT { get; set; }
        public bool isVisibleBtnAnswerSettingT { get; set; }
        public string textBtnAnswerSettingT { get; set; }
        public bool isVisibleBtnReadT { get; set; }
        public string textBtnReadT { get; set; }
        public bool isVisibleBtnCorrectT { get; set; }
        public string textBtnCorrectT { get; set; }
        public bool isVisibleBtnScoreResultT { get; set; }
        public string textBtnScoreResultT { get; set; }
        public bool isVisibleBtnOutputT { get; set; }
        public string textBtnOutputT { get; set; }
        /// <summary>
        /// Written by both SetTestInfo and SetQuestionnaireInfo. Because the questionnaire reader
        /// runs later, its btnReadCsv element overrides the test one when both are present.
        /// </summary>
        public bool isVisibleBtnReadCsv { get; set; }
        public string textBtnReadCsv { get; set; }
        public bool isVisibleBtnImportCombineFileT { get; set; }
        public string textBtnImportCombineFileT { get; set; }
        #endregion

        #region ** メイン ** アンケート ***
        public string textQuestionnaireNameQ { get; set; }
        public bool isVisibleBtnNameListQ { get; set; }
        public string textBtnNameListQ { get; set; }
        public bool isVisibleBtnAnswerSettingQ { get; set; }
        public string textBtnAnswerSettingQ { get; set; }
        public bool isVisibleBtnReadQ { get; set; }
        public string textBtnReadQ { get; set; }
        public bool isVisibleBtnCorrectQ { get; set; }
        public string textBtnCorrectQ { get; set; }
        public bool isVisibleBtnScoreResultQ { get; set; }
        public string textBtnScoreResultQ { get; set; }
        public bool isVisibleBtnOutputQ { get; set; }
        public string textBtnOutputQ { get; set; }
        #endregion

        #region ** メイン ** その他 ***
        /// <summary>
        /// Although it sits in this region, it is filled from a btnFrameLessSheetSort element under
        /// the test section.
        /// </summary>
        public bool isVisibleBtnFrameLessSheetSort { get; set; }
        public string textFrameLessSheetSort { get; set; }
        /// <summary>
        /// Backing field with no setter outside this class; only setCopyNamelist assigns it. It
        /// stays false when no exam target is listed.
        /// </summary>
        private bool _copyNamelist_Exam;
        /// <summary>
        /// Read-only view of _copyNamelist_Exam.
        /// </summary>
        public bool copyNamelist_Exam { get { return _copyNamelist_Exam; }}
        /// <summary>
        /// Same rule as the exam field, for the test target.
        /// </summary>
        private bool _copyNamelist_Test;
        public bool copyNamelist_Test { get { return _copyNamelist_Test; } }
        #endregion

        #region ** 出席 ** フォルダ ***
        /// <summary>
        /// Unlike the main-screen flags, these become true when the attFolder section lists no
        /// buttons. They stay false only when at least one button is listed and this one is not.
        /// </summary>
        public bool isVisibleBtnFolderCreateAttF { get; set; }
        public bool isVisibleBtnYearCreateAttF { get; set; }
        #endregion

        #region ** 出席 ** 年 ***
        /// <summary>
        /// Filled by SetYearInfo, which uses the same all-or-nothing default as the attendance
        /// folder flags.
        /// </summary>
        public bool isVisibleBtnSubjectCreateY { get; set; }
        public bool isVisibleBtnAttendanceCreateY { get; set; }
        public bool isVisibleBtnDetailCreateY { get; set; }
        public bool isVisibleBtnAlartCreateY { get; set; }
        public bool isVisibleSubjectFillterWeekY { get; set; }
        public bool isVisibleSubjectFillterHourY { get; set; }
        #endregion

        #region ** 出席 ** 科目 ***
        /// <summary>
        /// Filled by SetSubjectInfo; all four become true when the attSubject section has no
        /// buttons.
        /// </summary>
        public bool isVisibleBtnNameListS { get; set; }
        public bool isVisibleBtnWorkCreateS { get; set; }
        public bool isVisibleBtnAttendanceSettingS { get; set; }
        public bool isVisibleBtnSubjectOutputS { get; set; }
        #endregion

        #region ** 出席 ** 課題 ***
        /// <summary>
        /// Filled by SetWorkInfo; all six become true when the attWork section has no buttons.
        /// </summary>
        public bool isVisibleBtnAnswerSettingW { get; set; }
        public bool isVisibleBtnReadW { get; set; }
        public bool isVisibleBtnReadCsvW { get; set; }
        public bool isVisibleBtnCorrectW { get; set; }
        public bool isVisibleBtnScoreResultW { get; set; }
        public bool isVisibleBtnOutoputW { get; set; }
        #endregion

        #region ** その他 **

        /// <summary>
        /// True only when the all node and its SetDataunitVisiblity child both exist and the
        /// child's visible attribute parses as true.
        /// </summary>
        public bool IsVisible_SetDataunitVisiblity { get; set; }
        #endregion

        /// <summary>
        /// Runs every section reader against one open XControler. The readers write to separate
        /// properties, except for the shared CSV button properties, so moving SetTestInfo after
        /// SetQuestionnaireInfo would change which value wins.
        /// </summary>
        public MarkKunSetting(string settingXmlFilePath)
        {
            // The using block disposes the reader even when a section reader throws, for example
            // on a malformed boolean or an unknown copy target.
            using(var c = new XControler(settingXmlFilePath))
            {
                SetFolderInfo(c);
                SetExamInfo(c);
                SetTestInfo(c);
                SetQuestionnaireInfo(c);
                // An unknown target name here throws, which aborts construction before any of the
                // attendance sections are read.
                setCopyNamelist(c);
                SetAttFolderInfo(c);
                SetYearInfo(c);
                SetSubjectInfo(c);
                SetWorkInfo(c);
                SetAllInfo(c);
            }
        }

        /// <summary>
        /// The screen caption always gets a value. Button flags are filled only for the five known
        /// names; any other name is skipped silently.
        /// </summary>
        private void SetFolderInfo(XControler xCon)
        {
            string selectPath = "//mainInfo/folder";
            XmlNode folderInfoNode = xCon.getTargetSingleNode(selectPath);

            //テキスト取得。なければ適当な文言。
            if(folderInfoNode != null && folderInfoNode.Attributes["text"] != null)
            {
                // Reached only when both the node and its text attribute exist. An empty attribute
                // value is kept as an empty caption rather than replaced by the fixed default.
                textFolderNameF = folderInfoNode.Attributes["text"].Value;
            }
            else
            {
                textFolderNameF = "フォルダ";
            }


            //ボタン取得。ない項目についてはデフォルト表示となる。
            selectPath = "//mainInfo/folder/button";
            // If no button elements match, the loop does not run and every folder flag keeps its
            // default of false.
            XmlNodeList folderButtons = xCon.getSelectNodes(selectPath);
            foreach (XmlNode b in folderButtons)
            {
                // A button element without a name attribute makes this lookup return null and
                // throws NullReferenceException. When two elements share a name, the later one
                // overwrites the earlier one.
                switch (b.Attributes["name"].Value)
                {
                    case "btnFolderCreate":
                        // Boolean.Parse accepts "true" or "false" in any letter case, with
                        // surrounding whitespace; any other value throws FormatException. A
                        // missing visible or text attribute throws NullReferenceException.
                        isVisibleBtnFolderCreateF = Boolean.Parse(b.Attributes["visible"].Value);
                        textBtnFolderCreateF = b.Attributes["text"].Value;
                        break;
                    case "btnExamCreate":
                        isVisibleBtnExamCreateF = Boolean.Parse(b.Attributes["visible"].Value);
                        textBtnExamCreateF = b.Attributes["text"].Value;
                        break;
                    case "btnTestCreate":
                        isVisibleBtnTestCreateF = Boolean.Parse(b.Attributes["visible"].Value);
                        textBtnTestCreateF = b.Attributes["text"].Value;
                        break;
                    case "btnQuestionnaireCreate":
                        isVisibleBtnQuestionnaireCreateF = Boolean.Parse(b.Attributes["visible"].Value);
                        textBtnQuestionnaireCreateF = b.Attributes["text"].Value;
                        break;
                    case "btnCombineTestCreate":
                        isVisibleBtnCombineTestCreateF = Boolean.Parse(b.Attributes["visible"].Value);
                        textBtnCombineTestCreateF = b.Attributes["text"].Value;
                        break;
                }
            }
        }

        /// <summary>
        /// Same pattern as SetFolderInfo: the title falls back to the fixed caption, and only the
        /// six known button names are read.
        /// </summary>
        private void SetExamInfo(XControler xCon)
        {
            string selectPath = "//mainInfo/exam";
            XmlNode examInfoNode = xCon.getTargetSingleNode(selectPath);

            //テキスト取得。なければ適当な文言。
            if(examInfoNode != null && examInfoNode.Attributes["text"] != null)
            {
                textExamNameE = examInfoNode.Attributes["text"].Value;
            }
            else
            {
                textExamNameE = "試験";
            }

            //ボタン取得。ない項目についてはデフォルト表示となる。
            selectPath = "//mainInfo/exam/button";
            XmlNodeList examButtons = xCon.getSelectNodes(selectPath);
            foreach(XmlNode b in examButtons)
            {
                switch(b.Attributes["name"].Value)
                {
                    case "btnNameList":
                        isVisibleBtnNameListE = Boolean.Parse(b.Attributes["visible"].Value);
                        textBtnNameListE = b.Attributes["text"].Value;
                        break;
                    case "btnTestCreate":
                        isVisibleBtnTestCreateE = Boolean.Parse(b.Attributes["visible"].Value);
                        textBtnTestCreateE = b.Attributes["text"].Value;
                        break;
                    // For this button only the visible attribute is read, so a text attribute on
                    // the element has no effect and is not required.
                    case "btnOutput":
                        isVisibleBtnOutputE = Boolean.Parse(b.Attributes["visible"].Value);
                        break;
                    case "btnReadMultiSheet":
                        isVisibleBtnReadMultiSheetE = Boolean.Parse(b.Attributes["visible"].Value);
                        textBtnReadMultiSheetE = b.Attributes["text"].Value;
                        break;
                    case "btnReadDataSort":
                        isVisibleBtnReadDataSortE = Boolean.Parse(b.Attributes["visible"].Value);
                        textBtnReadDataSortE = b.Attributes["text"].Value;
                        break;
                    case "btnCombineTestCreate":
                        isVisibleBtnCombineTestCreateE = Boolean.Parse(b.Attributes["visible"].Value);
                        textBtnCombineTestCreateE = b.Attributes["text"].Value;
                        break;
                }
            }
        }

        /// <summary>
        /// Follows the same pattern, but also fills the frameless-sort and shared CSV-read
        /// properties, which belong to other regions.
        /// </summary>
        private void SetTestInfo(XControler xCon)
        {
            string selectPath = "//mainInfo/test";
            XmlNode testInfoNode = xCon.getTargetSingleNode(selectPath);

            //テキスト取得。なければ適当な文言。
            if (testInfoNode != null && testInfoNode.Attributes["text"] != null)
            {
                textTestNameT = testInfoNode.Attributes["text"].Value;
            }
            else
            {
                textTestNameT = "テスト";
            }

            //ボタン取得。ない項目についてはデフォルト表示となる。
            selectPath = "//mainInfo/test/button";
            // Elements are handled in document order, so a later duplicate replaces earlier
            // values.
            XmlNodeList testButtons = xCon.getSelectNodes(selectPath);
            foreach (XmlNode b in testButtons)
            {
                switch (b.Attributes["name"].Value)
                {
                    case "btnNameList":
                        isVisibleBtnNameListT = Boolean.Parse(b.Attributes["visible"].Value);
                        textBtnNameListT = b.Attributes["text"].Value;
                        break;
                    case "btnAnswerSetting":
                        isVisibleBtnAnswerSettingT = Boolean.Parse(b.Attributes["visible"].Value);
                        textBtnAnswerSettingT = b.Attributes["text"].Value;
                        break;
                    case "btnRead":
                        isVisibleBtnReadT = Boolean.Parse(b.Attributes["visible"].Value);
                        break;
                    // This value is kept only if the questionnaire section does not also list
                    // btnReadCsv, because SetQuestionnaireInfo runs after this method.
                    case "btnReadCsv":
                        isVisibleBtnReadCsv = Boolean.Parse(b.Attributes["visible"].Value);
                        textBtnReadCsv = b.Attributes["text"].Value;
                        break;
                    case "btnCorrect":
                        isVisibleBtnCorrectT = Boolean.Parse(b.Attributes["visible"].Value);
                        textBtnCorrectT = b.Attributes["text"].Value;
                        break;
                    case "btnScoreResult":
                        isVisibleBtnScoreResultT = Boolean.Parse(b.Attributes["visible"].Value);
                        textBtnScoreResultT = b.Attributes["text"].Value;
                        break;
                    // Both spellings map to the same two properties. If both appear, whichever
                    // element comes later in the document sets the final value.
                    case "btnOutput":
                    case "btnOutoput":
                        // For btnRead above, only visibility is read; here both visibility and the
                        // caption are read.
                        isVisibleBtnOutputT = Boolean.Parse(b.Attributes["visible"].Value);
                        textBtnOutputT = b.Attributes["text"].Value;
                        break;
                    // Only an element placed under the test section sets these properties; the
                    // same name elsewhere is not read.
                    case "btnFrameLessSheetSort":
                        isVisibleBtnFrameLessSheetSort = Boolean.Parse(b.Attributes["visible"].Value);
                        textFrameLessSheetSort = b.Attributes["text"].Value;
                        break;
                    case "btnImportCombineFile":
                        isVisibleBtnImportCombineFileT = Boolean.Parse(b.Attributes["visible"].Value);
                        textBtnImportCombineFileT = b.Attributes["text"].Value;
                        break;
                }
            }
        }

        /// <summary>
        /// Same pattern for the questionnaire screen. Its btnReadCsv case writes the properties
        /// shared with the test screen.
        /// </summary>
        private void SetQuestionnaireInfo(XControler xCon)
        {
            string selectPath = "//mainInfo/questionnaire";
            XmlNode questionnaireInfoNode = xCon.getTargetSingleNode(selectPath);

            //テキスト取得。なければ適当な文言。
            if (questionnaireInfoNode != null && questionnaireInfoNode.Attributes["text"] != null)
            {
                textQuestionnaireNameQ = questionnaireInfoNode.Attributes["text"].Value;
            }
            else
            {
                // The fallback applies both when the node is absent and when it lacks a text
                // attribute.
                textQuestionnaireNameQ = "アンケート";
            }

            //ボタン取得。ない項目についてはデフォルト表示となる。
            selectPath = "//mainInfo/questionnaire/button";
            XmlNodeList questionnaireButtons = xCon.getSelectNodes(selectPath);
            foreach (XmlNode b in questionnaireButtons)
            {
                switch (b.Attributes["name"].Value)
                {
                    case "btnNameList":
                        isVisibleBtnNameListQ = Boolean.Parse(b.Attributes["visible"].Value);
                        textBtnNameListQ = b.Attributes["text"].Value;
                        break;
                    case "btnAnswerSetting":
                        isVisibleBtnAnswerSettingQ = Boolean.Parse(b.Attributes["visible"].Value);
                        textBtnAnswerSettingQ = b.Attributes["text"].Value;
                        break;
                    case "btnRead":
                        isVisibleBtnReadQ = Boolean.Parse(b.Attributes["visible"].Value);
                        textBtnReadQ = b.Attributes["text"].Value;
                        break;
                    // Overwrites whatever SetTestInfo stored for btnReadCsv, because this method
                    // is called after it.
                    case "btnReadCsv":
                        isVisibleBtnReadCsv = Boolean.Parse(b.Attributes["visible"].Value);
                        textBtnReadCsv = b.Attributes["text"].Value;
                        break;
                    case "btnCorrect":
                        isVisibleBtnCorrectQ = Boolean.Parse(b.Attributes["visible"].Value);
                        textBtnCorrectQ = b.Attributes["text"].Value;
                        break;
                    case "btnScoreResult":
                        isVisibleBtnScoreResultQ = Boolean.Parse(b.Attributes["visible"].Value);
                        textBtnScoreResultQ = b.Attributes["text"].Value;
                        break;
                    case "btnOutput":
                        isVisibleBtnOutputQ = Boolean.Parse(b.Attributes["visible"].Value);
                        textBtnOutputQ = b.Attributes["text"].Value;
                        break;
                }
            }
        }

        /// <summary>
        /// With no target elements, both copy flags stay false. Each target must be named exam or
        /// test and carry an isCopy attribute.
        /// </summary>
        private void setCopyNamelist(XControler xCon)
        {
            string selectPath = "//copyNamelist/target";
            XmlNodeList testTargets = xCon.getSelectNodes(selectPath);
            foreach (XmlNode t in testTargets)
            {
                // A missing name or isCopy attribute throws NullReferenceException before the
                // switch can match a case.
                switch (t.Attributes["name"].Value)
                {
                    case "exam":
                        _copyNamelist_Exam = Boolean.Parse(t.Attributes["isCopy"].Value);
                        break;
                    case "test":
                        _copyNamelist_Test = Boolean.Parse(t.Attributes["isCopy"].Value);
                        break;
                    default:
                        // Any other target name fails the whole load. For example, a target named
                        // questionnaire throws here, and the attendance sections are never read.
                        throw new ArgumentOutOfRangeException();
                }
            }

        }

        /// <summary>
        /// Defaults differ from the main-screen readers. No buttons at all means every flag is
        /// true, while a partial list leaves unlisted buttons false.
        /// </summary>
        private void SetAttFolderInfo(XControler xCon)
        {
            string selectPath = "//mainInfo/attFolder/button";
            XmlNodeList folderButtons = xCon.getSelectNodes(selectPath);

            // Example: if only btnYearCreate is listed with visible="true", the year flag is true
            // and the folder-create flag stays false; with no elements, both are true.
            if (folderButtons.Count > 0)
            {
                //ボタン取得。ない項目についてはデフォルト表示となる。
                foreach (XmlNode b in folderButtons)
                {
                    switch (b.Attributes["name"].Value)
                    {
                        case "btnFolderCreate":
                            isVisibleBtnFolderCreateAttF = Boolean.Parse(b.Attributes["visible"].Value);
                            break;
                        case "btnYearCreate":
                            isVisibleBtnYearCreateAttF = Boolean.Parse(b.Attributes["visible"].Value);
                            break;
                    }
                }
            }
            else
            {
                // Fallback used only when the attFolder section has zero button elements or does
                // not exist.
                isVisibleBtnFolderCreateAttF = true;
                isVisibleBtnYearCreateAttF = true;
            }
        }

        /// <summary>
        /// Reads six flags for the attendance year screen under the same all-or-nothing default
        /// rule. Only the visible attribute is used, never text.
        /// </summary>
        private void SetYearInfo(XControler xCon)
        {
            string selectPath = "//mainInfo/attYear/button";
            XmlNodeList yearButtons = xCon.getSelectNodes(selectPath);

            // The count covers every matched element, including ones with unrecognised names.
            // Listing only an unknown name therefore leaves all six flags false instead of true.
            if (yearButtons.Count > 0)
            {
                //ボタン取得。ない項目についてはデフォルト表示となる。
                foreach (XmlNode b in yearButtons)
                {
                    switch (b.Attributes["name"].Value)
                    {
                        case "btnSubjectCreate":
                            isVisibleBtnSubjectCreateY = Boolean.Parse(b.Attributes["visible"].Value);
                            break;
                        case "btnAttendance":
                            isVisibleBtnAttendanceCreateY = Boolean.Parse(b.Attributes["visible"].Value);
                            break;
                        case "btnDetail":
                            isVisibleBtnDetailCreateY = Boolean.Parse(b.Attributes["visible"].Value);
                            break;
                        case "btnAlart":
                            isVisibleBtnAlartCreateY = Boolean.Parse(b.Attributes["visible"].Value);
                            break;
                        case "subjectFillterWeek":
                            isVisibleSubjectFillterWeekY = Boolean.Parse(b.Attributes["visible"].Value);
                            break;
                        case "subjectFillterHour":
                            isVisibleSubjectFillterHourY = Boolean.Parse(b.Attributes["visible"].Value);
                            break;
                    }
                }
            }
            else
            {
                // Used when no attYear buttons exist; every year-screen control is then shown.
                isVisibleBtnSubjectCreateY = true;
                isVisibleBtnAttendanceCreateY = true;
                isVisibleBtnDetailCreateY = true;
                isVisibleBtnAlartCreateY = true;
                isVisibleSubjectFillterWeekY = true;
                isVisibleSubjectFillterHourY = true;
            }
        }

        /// <summary>
        /// Same rule for the four subject-screen flags: any listed element turns off the all-true
        /// default.
        /// </summary>
        private void SetSubjectInfo(XControler xCon)
        {
            string selectPath = "//mainInfo/attSubject/button";
            XmlNodeList subjectButtons = xCon.getSelectNodes(selectPath);

            // An element with an unrecognised name still counts here and cancels the all-true
            // fallback.
            if(subjectButtons.Count > 0)
            {
                //ボタン取得。ない項目についてはデフォルト表示となる。
                foreach(XmlNode b in subjectButtons)
                {
                    switch(b.Attributes["name"].Value)
                    {
                        case "btnNameList":
                            isVisibleBtnNameListS = Boolean.Parse(b.Attributes["visible"].Value);
                            break;
                        case "btnWorkCreate":
                            isVisibleBtnWorkCreateS = Boolean.Parse(b.Attributes["visible"].Value);
                            break;
                        case "btnAttendanceSetting":
                            isVisibleBtnAttendanceSettingS = Boolean.Parse(b.Attributes["visible"].Value);
                            break;
                        case "btnSubjectOutput":
                            isVisibleBtnSubjectOutputS = Boolean.Parse(b.Attributes["visible"].Value);
                            break;
                    }
                }
            }
            else
            {
                isVisibleBtnNameListS = true;
                isVisibleBtnWorkCreateS = true;
                isVisibleBtnAttendanceSettingS = true;
                isVisibleBtnSubjectOutputS = true;
            }
        }

        /// <summary>
        /// Same rule for the six work-screen flags.
        /// </summary>
        private void SetWorkInfo(XControler xCon)
        {
            string selectPath = "//mainInfo/attWork/button";
            XmlNodeList workButtons = xCon.getSelectNodes(selectPath);

            if (workButtons.Count > 0)
            {
                //ボタン取得。ない項目についてはデフォルト表示となる。
                foreach (XmlNode b in workButtons)
                {
                    switch (b.Attributes["name"].Value)
                    {
                        case "btnAnswerSetting":
                            isVisibleBtnAnswerSettingW = Boolean.Parse(b.Attributes["visible"].Value);
                            break;
                        case "btnRead":
                            isVisibleBtnReadW = Boolean.Parse(b.Attributes["visible"].Value);
                            break;
                        case "btnReadCsv":
                            isVisibleBtnReadCsvW = Boolean.Parse(b.Attributes["visible"].Value);
                            break;
                        case "btnCorrect":
                            isVisibleBtnCorrectW = Boolean.Parse(b.Attributes["visible"].Value);
                            break;
                        case "btnScoreResult":
                            isVisibleBtnScoreResultW = Boolean.Parse(b.Attributes["visible"].Value);
                            break;
                        // Only this spelling is matched in this section, so a work button named
                        // btnOutput is ignored and its flag stays false.
                        case "btnOutoput":
                            isVisibleBtnOutoputW = Boolean.Parse(b.Attributes["visible"].Value);
                            break;
                    }
                }
            }
            else
            {
                // Applied only when the attWork section has zero button elements.
                isVisibleBtnAnswerSettingW = true;
                isVisibleBtnReadW = true;
                isVisibleBtnReadCsvW = true;
                isVisibleBtnCorrectW = true;
                isVisibleBtnScoreResultW = true;
                isVisibleBtnOutoputW = true;
            }
        }

        /// <summary>
        /// Unlike the attendance readers, this defaults to false. The flag is true only when the
        /// SetDataunitVisiblity node exists and its visible attribute is "true".
        /// </summary>
        private void SetAllInfo(XControler xCon)
        {
            string selectPath = "//mainInfo/all";
            XmlNode allNode = xCon.getTargetSingleNode(selectPath);
            // Without the all node, the child query is skipped and the flag stays false.
            if (allNode == null)
            {
                IsVisible_SetDataunitVisiblity = false;
                return;
            }
            // Queries by an absolute path rather than relative to allNode, so a matching node is
            // found anywhere under the first all node that the path reaches.
            XmlNode setDataunitVisiblityNode = xCon.getTargetSingleNode("//mainInfo/all/SetDataunitVisiblity");
            if(setDataunitVisiblityNode == null)
            {
                IsVisible_SetDataunitVisiblity = false;
                return;
            }
            // The node must carry a visible attribute; if it is missing, this throws
            // NullReferenceException, and a non-boolean value throws FormatException.
            IsVisible_SetDataunitVisiblity = Boolean.Parse(setDataunitVisiblityNode.Attributes["visible"].Value);
        }
    }
}
