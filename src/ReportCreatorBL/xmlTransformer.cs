/*
 * Fills computed counts and member lists into a report-definition XML file, then applies an XSLT
 * stylesheet to the result and returns the output as an XmlDocument. TransformXml first calls
 * setLoopCountReturnUri, which selects loop, count and size nodes and passes each group to
 * setMemberCount. For each node, CreateArugument turns the node's 引数 children into a DataTable,
 * and callUpTargetMethod dispatches the node's Method attribute to the ReportItemCreator held by
 * the instance. The result becomes a Count attribute, and for loop nodes AppnedChildToList
 * replaces the node's children with numbered member elements. The edited copy is saved to a
 * timestamp-named file beside the input, which TransformXml transforms and then deletes.
 */
using Core;
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Xsl;
using System.IO;
using System.Data;

using System.Windows;
using System.Linq;
using ReportCreatorBL;
using System.Data.SqlClient;
using CommonConfirmerBL;
using System.Windows.Forms;

using QuestionSettingBL;
using System.Xml.Serialization;

namespace ReportCreatorBL
{
    /// <summary>
    /// Holds its only state in two fields, both set once in the constructor. Every name dispatch
    /// goes to reportItemCreator, and every built-in id substitution in argument rows uses
    /// DataUnitId, so one instance serves one creator and one data unit.
    /// </summary>
    internal class xmlTransformer
    {
        /// <summary>
        /// Receiver of every name handled by callUpTargetMethod, including the fallback call
        /// through CallUpMember.
        /// </summary>
        private ReportItemCreator reportItemCreator;
        /// <summary>
        /// Written as text into argument columns named NamelistParentId or DataunitId, and into
        /// columns whose Method is NamelistParentId or GetThisDataUnitId.
        /// </summary>
        private Int64 DataUnitId;

        public xmlTransformer(ReportItemCreator ReportItemCreator, Int64 dataUnitId)
        {
            this.reportItemCreator = ReportItemCreator;
            this.DataUnitId = dataUnitId;
        }

        /// <summary>
        /// Returns the stylesheet applied to a prepared copy of inputUri that already carries Count
        /// attributes and member lists. The copy is deleted in the finally block whether the
        /// transform succeeds or throws, and the output is parsed only after that cleanup.
        /// </summary>
        public XmlDocument TransformXml(string inputUri, string styleSheetUri)
        {
            // Declared outside the try so the finally block can see it. It stays empty if
            // preparing the copy throws, and the existence check below then skips the delete.
            string tmpInputUri = "";
            StringBuilder sb = new StringBuilder();
            try
            {


                // Must run before the transform, because the stylesheet sees the computed counts
                // and member lists only in this prepared copy and never in the file at inputUri.
                tmpInputUri = setLoopCountReturnUri(inputUri);

                XsltSettings settings = new XsltSettings(); // 数量管理等でxslファイルを作る必要あり
                // Lets embedded script blocks in the stylesheet be compiled and run during the
                // transform.
                settings.EnableScript = true;

                // Used by Load to resolve xsl:import and xsl:include references relative to
                // styleSheetUri.
                XmlUrlResolver resolver = new XmlUrlResolver();
                XslCompiledTransform myXslTransform = new XslCompiledTransform();
                myXslTransform.Load(styleSheetUri, settings, resolver);

                // Output is buffered in sb as indented text that keeps its XML declaration, and is
                // not written to any file.
                XmlWriterSettings settings1 = new XmlWriterSettings();
                settings1.Indent = true;
                settings1.OmitXmlDeclaration = false;
                // The using block disposes the writer, which flushes all pending output into sb.
                // sb is read only after this block, so no trailing output is lost.
                using (XmlWriter writer = XmlWriter.Create(sb, settings1))
                {
                    // Reads the temporary copy by path, not inputUri, so the transform sees the
                    // values that setMemberCount wrote.
                    myXslTransform.Transform(tmpInputUri, writer);

                }
            }
            finally
            {

                // Runs on both success and failure, so a failed Load or Transform still removes
                // the temporary file.
                if (File.Exists(tmpInputUri))
                {
                    File.Delete(tmpInputUri);
                }
            }
            // LoadXml throws if the transform output is not a well-formed document with a single
            // root, for example when the stylesheet emits plain text or several top-level
            // elements.
            var doc = new XmlDocument();
            doc.LoadXml(sb.ToString());

            return doc;
        }

        /// <summary>
        /// Handles LoopCount nodes only and saves through the controller opened on inputUri. Unlike
        /// setMemberCount, it applies no diffValue offset and no zero floor, ignores DataTable
        /// results, and always writes member lists for list results.
        /// </summary>
        public void setLoopCount(string inputUri)
        {
            using (XControler ctrler = new XControler(inputUri))
            {

                var yStartTmpNodes = ctrler.getSelectNodes("//LoopCount");
                foreach (XmlNode node in yStartTmpNodes)
                {

                    XmlAttributeCollection atts = node.Attributes;
                    // Reads Method without the null check that setMemberCount makes, so every
                    // LoopCount node reached here must carry a Method attribute.
                    string method_name = atts["Method"].InnerText;

                    if (method_name != "")
                    {
                        // A node with no 引数 children gets a null args array. Dispatch entries that
                        // read args[0] then fail, while entries that take no parameters ignore
                        // args.
                        object[] param1 = new object[1];
                        DataTable dt = this.CreateArugument(node);
                        if (dt == null)
                        {
                            param1 = null;
                        }
                        else
                        {
                            param1[0] = dt;
                        }


                        object obj = this.callUpTargetMethod(method_name, param1);
                        double d;
                        // A list's ToString gives its type name, which does not parse as a number.
                        // Numeric results, such as 12 or the string "12", stop here with d = 12,
                        // and list results fall through to the branches below.
                        if (Double.TryParse(obj.ToString(), out d))
                        {
                            d = Double.Parse(obj.ToString());
                        }
                        else if (obj is List<string>)
                        {
                            List<string> strList = obj as List<string>;
                            d = strList.Count;
                            // Replaces every child of the node, including the 引数 elements, which
                            // were already read into the argument table above.
                            AppnedChildToList(strList, node);

                        }
                        else if (obj is List<Int64>)
                        {

                            List<Int64> intList = obj as List<Int64>;
                            d = intList.Count;

                            // Converts the ids to strings so that both list types share one member
                            // writer, e.g. [7, 9] becomes "7" and "9" with memId 0 and 1.
                            List<string> strList = intList.ConvertAll(x => x.ToString());
                            AppnedChildToList(strList, node);


                        }
                        else
                        {
                            // Other result types leave the node's existing Count attribute
                            // unchanged.
                            continue;
                        }

                        // The node must already have a Count attribute. The value is written in
                        // double format, so 3 becomes "3" and 2.5 stays "2.5".
                        node.Attributes["Count"].InnerText = d.ToString();


                    }

                }
                // Saves only after every LoopCount node has been processed, so all edits go out in
                // one write.
                ctrler.xmlSave();

            }

        }

        /// <summary>
        /// Runs setMemberCount over each counted node type in turn, then saves the edited document
        /// to a new file in the input's directory. Returns that path so TransformXml can transform
        /// the file and delete it.
        /// </summary>
        public string setLoopCountReturnUri(string inputUri)
        {

            string resultUri = "";

            using (XControler ctrler = new XControler(inputUri))
            {
                // Only LoopCount, LoopStart and LoopStep pass true, so only they get member lists
                // from list results. The count types below receive a Count attribute alone and
                // keep their children.
                var LoopCountNodes = ctrler.getSelectNodes("//LoopCount");
                this.setMemberCount(LoopCountNodes, true);

                var LoopStartNodes = ctrler.getSelectNodes("//LoopStart");
                this.setMemberCount(LoopStartNodes, true);

                var LoopStepNodes = ctrler.getSelectNodes("//LoopStep");
                this.setMemberCount(LoopStepNodes, true);

                var RowAddValueNodes = ctrler.getSelectNodes("//RowAddValue");
                // From here on, list results give only a length. DataTable results with an
                // InsertAngle attribute count rows or columns for any node type, including these.
                this.setMemberCount(RowAddValueNodes);

                var ColumnAddValueNodes = ctrler.getSelectNodes("//ColumnAddValue");
                this.setMemberCount(ColumnAddValueNodes);

                var RowCountNodes = ctrler.getSelectNodes("//RowCount");
                this.setMemberCount(RowCountNodes);

                var ColumnCountNodes = ctrler.getSelectNodes("//ColumnCount");
                this.setMemberCount(ColumnCountNodes);

                var WidthCountNodes = ctrler.getSelectNodes("//WidthCount");
                this.setMemberCount(WidthCountNodes);

                var HeightCountNodes = ctrler.getSelectNodes("//HeightCount");
                this.setMemberCount(HeightCountNodes);

                var InsertRowCountNodes = ctrler.getSelectNodes("//InsertRowCount");
                this.setMemberCount(InsertRowCountNodes);

                var InsertColumnCountNodes = ctrler.getSelectNodes("//InsertColumnCount");
                this.setMemberCount(InsertColumnCountNodes);

                var InsertWidthCountNodes = ctrler.getSelectNodes("//InsertWidthCount");
                this.setMemberCount(InsertWidthCountNodes);

                var InsertHeightCountNodes = ctrler.getSelectNodes("//InsertHeightCount");
                this.setMemberCount(InsertHeightCountNodes);
                
                // The file name is the local time formatted down to milliseconds, with no
                // extension. TransformXml finds the file by the returned path, not by its name.
                string strTime = System.DateTime.Now.ToString("yyyyMMddHHmmmssfff");

                // For an inputUri without a directory part, GetDirectoryName returns an empty
                // string, and Combine then yields the bare time name, relative to the working
                // directory.
                string FileDirName = Path.GetDirectoryName(inputUri);

                resultUri = Path.Combine(FileDirName, strTime);

                // The path handed to xmlSave is the same path returned to TransformXml, which
                // reads the file back and deletes it.
                ctrler.xmlSave(resultUri);
            }
            return resultUri;
        }

        /// <summary>
        /// For each node with a non-empty Method, calls that method with the node's 引数 arguments
        /// and reduces the result to a number. That number, plus an optional diffValue and floored
        /// at zero, goes into the node's Count attribute. With setMemberFlag set, list results also
        /// become member children.
        /// </summary>
        public void setMemberCount(XmlNodeList nodes, bool setMemberFlag = false)
        {
            foreach (XmlNode node in nodes)
            {

                XmlAttributeCollection atts = node.Attributes;
                // Nodes with no Method attribute, or an empty one, are skipped entirely. Any Count
                // they already have stays as written in the file.
                if (atts["Method"] != null)
                {
                    string method_name = atts["Method"].InnerText;

                    if (method_name != "")
                    {
                        object[] param1 = new object[1];
                        DataTable dt = this.CreateArugument(node);
                        if (dt == null)
                        {
                            param1 = null;
                        }
                        else
                        {
                            param1[0] = dt;
                        }


                        object obj = this.callUpTargetMethod(method_name, param1);
                        double count;
                        // Numbers and numeric strings stop here. On failure, TryParse sets count
                        // to 0, which is the value a DataTable result keeps when InsertAngle is
                        // neither Column nor Row.
                        if (Double.TryParse(obj.ToString(), out count))
                        {
                            count = Double.Parse(obj.ToString());
                        }
                        else if (obj is List<string>)
                        {
                            List<string> strList = obj as List<string>;
                            count = strList.Count;
                            // Without the flag, a list adds only its length, and the node's
                            // children, including its 引数 arguments, stay in place.
                            if (setMemberFlag)
                            {
                                AppnedChildToList(strList, node);
                            }


                        }
                        else if (obj is List<Int64>)
                        {

                            List<Int64> intList = obj as List<Int64>;
                            count = intList.Count;

                            List<string> strList = intList.ConvertAll(x => x.ToString());
                            if (setMemberFlag)
                            {
                                AppnedChildToList(strList, node);
                            }


                        }
                        else if (obj is DataTable)
                        {
                            DataTable selectTable = obj as DataTable;
                            // A DataTable result requires an InsertAngle attribute. A table with 3
                            // rows and 5 columns gives 5 for "Column" and 3 for "Row", and any
                            // other value leaves count at 0.
                            string targetDir = atts["InsertAngle"].InnerText;

                            switch (targetDir)
                            {
                                case "Column":
                                    count = selectTable.Columns.Count;
                                    break;
                                case "Row":
                                    count = selectTable.Rows.Count;
                                    break;
                            }
                        }
                        else
                        {
                            // Unsupported result types leave Count untouched, and no diffValue is
                            // applied.
                            continue;
                        }
                        // diffValue is an optional integer offset. If the attribute is missing or
                        // holds a non-integer text such as "1.5", it adds nothing, because
                        // TryParse leaves diffValueInt at 0 on failure.
                        int diffValueInt = 0;
                        if (atts["diffValue"] != null)
                        {
                            if (int.TryParse(atts["diffValue"].InnerText.ToString(), out diffValueInt))
                            {
                                diffValueInt = int.Parse(atts["diffValue"].InnerText.ToString());

                            }
                        }
                        // The adjusted count is floored at zero. Five members with diffValue -2
                        // give 3; with -7 the sum is -2, so 0 is written instead.
                        if (count + diffValueInt > 0)
                        {
                            count = count + diffValueInt;
                        }
                        else
                        {
                            count = 0;
                        }

                        // The node must already have a Count attribute. A fractional numeric
                        // result such as 2.5 is written as is, not rounded, and diffValue is added
                        // to it unchanged.
                        node.Attributes["Count"].InnerText = count.ToString();


                    }


                }

            }


        }

        /// <summary>
        /// Replaces every child of st with one member element per string, numbering them from 0 in
        /// memId in list order. An empty list leaves st with no children at all, so its previous
        /// content and arguments are gone.
        /// </summary>
        public void AppnedChildToList(List<string> tmpList, XmlNode st)
        {
            // Removes children from last to first because ChildNodes is a live list. A forward
            // loop would shift the remaining nodes down after each removal and skip every other
            // one.
            for (int i = st.ChildNodes.Count - 1; i >= 0; i--)
            {
                XmlNode childNode = st.ChildNodes[i];
                st.RemoveChild(childNode);
            }

            for (int i = 0; i < tmpList.Count; i++)
            {
                // New nodes must come from st's own document, because AppendChild rejects nodes
                // created by a different XmlDocument.
                XmlDocument document = st.OwnerDocument;
                XmlNode element = document.CreateElement("member");
                element.InnerText = tmpList[i].ToString();
                XmlAttribute att = document.CreateAttribute("memId");
                // For ["A", "B"] the result is <member memId="0">A</member><member
                // memId="1">B</member>, so the stylesheet can address members by position.
                att.Value = i.ToString();
                element.Attributes.Append(att);
                st.AppendChild(element);
            }
        }

        /// <summary>
        /// Maps a method name taken from the XML to a call on reportItemCreator, unpacking args by
        /// position with casts. Names match case-sensitively, so GetSchoolName and getSchoolName
        /// are separate entries with different parameters. Names not listed fall through to
        /// CallUpMember, with the same creator, name and args.
        /// </summary>
        public object callUpTargetMethod(string MethodName, object[] args = null)
        {
            switch (MethodName)
            {
                // Most entries take one DataTable in args[0], which is what CreateArugument builds
                // from a node's 引数 children. They throw if args is null.
                case "GetDataunitName":
                    return this.reportItemCreator.GetDataunitName((DataTable)args[0]);
                case "GetTestID":
                    return this.reportItemCreator.GetTestID((DataTable)args[0]);
                case "GetExamineeIdList":
                    // Entries like this one take no parameters and never touch args, so they work
                    // for nodes that have no 引数 children.
                    return this.reportItemCreator.GetExamineeIdList();
                case "GetExamineeIdList_Attending":
                    return this.reportItemCreator.GetExamineeIdList_Attending();
                case "GetExamineeTestIdList_Attending":
                    return this.reportItemCreator.GetExamineeTestIdList_Attending();
                case "GetExamineeIdList_NoAttending":
                    return this.reportItemCreator.GetExamineeIdList_NoAttending();
                case "GetExamineeIdList_Property":
                    return this.reportItemCreator.GetExamineeIdList_Property((DataTable)args[0]);
                case "GetExamineeExamIdList_Attending":
                    return this.reportItemCreator.GetExamineeExamIdList_Attending();

                case "GetExamineeKeyValueString":
                    return this.reportItemCreator.GetExamineeKeyValueString((DataTable)args[0]);
                case "getExamineeYear":
                    return this.reportItemCreator.getExamineeYear((DataTable)args[0]);
                case "getExamineeClass":
                    return this.reportItemCreator.getExamineeClass((DataTable)args[0]);
                case "getExamineeNum":
                    return this.reportItemCreator.getExamineeNum((DataTable)args[0]);
                case "GetExamineeName":
                    return this.reportItemCreator.GetExamineeName((DataTable)args[0]);
                case "GetExamineePropertyValue":
                    return this.reportItemCreator.GetExamineePropertyValue((DataTable)args[0]);
                case "GetPropertyValueCount":
                    return this.reportItemCreator.GetPropertyValueCount((DataTable)args[0]);
                case "GetPropertyValue":
                    return this.reportItemCreator.GetPropertyValue((DataTable)args[0]);
                case "GetPropertyValueExamineeCount":
                    return this.reportItemCreator.GetPropertyValueExamineeCount((DataTable)args[0]);
                case "GetTestName":
                    return this.reportItemCreator.GetTestName((DataTable)args[0]);
                case "GetExamName":
                    return this.reportItemCreator.GetExamName((DataTable)args[0]);
                case "GetTestPropertyValue":
                    return this.reportItemCreator.GetTestPropertyValue((DataTable)args[0]);
                case "GetSchoolName":
                    return this.reportItemCreator.GetSchoolName((DataTable)args[0]);
                case "GetTestDateTimePropertyValueAndFormat":
                    return this.reportItemCreator.GetTestDateTimePropertyValueAndFormat((DataTable)args[0]);
                case "GetPointAllocation_Test":
                    return this.reportItemCreator.GetPointAllocation_Test((DataTable)args[0]);
                case "GetExamineeScore_Test":
                    return this.reportItemCreator.GetExamineeScore_Test((DataTable)args[0]);
                case "GetExamineeScore_Test_id":
                    // Entries that read args[1] or later need a caller that passes a longer array.
                    // setMemberCount, setLoopCount and createRowFromXml pass at most one element.
                    return this.reportItemCreator.GetExamineeScore_Test_id((DataTable)args[0], (Int64)args[1]);
                case "GetExamineeScoreRate_Test":
                    return this.reportItemCreator.GetExamineeScoreRate_Test((DataTable)args[0]);
                case "GetExamineeScorePercentage_Test":
                    return this.reportItemCreator.GetExamineeScorePercentage_Test((DataTable)args[0]);
                case "GetAverage_Test":
                    return this.reportItemCreator.GetAverage_Test((DataTable)args[0]);
                case "GetAverage_Exam":
                    return this.reportItemCreator.GetAverage_Exam((DataTable)args[0]);
                case "GetAverage_TestxExamineeProperty":
                    return this.reportItemCreator.GetAverage_TestxExamineeProperty((DataTable)args[0]);
                case "GetAverage_TestPropertyValue":
                    return this.reportItemCreator.GetAverage_TestPropertyValue((DataTable)args[0]);
                case "GetPointAllocation_Category":
                    return this.reportItemCreator.GetPointAllocation_Category((DataTable)args[0]);
                case "GetExamineeScore_Category":
                    return this.reportItemCreator.GetExamineeScore_Category((DataTable)args[0]);
                case "GetExamineeScore_Category_id":
                    return this.reportItemCreator.GetExamineeScore_Category_id((DataTable)args[0], (Int64)args[1]);
                case "GetExamineeScoreRate_Category":
                    return this.reportItemCreator.GetExamineeScoreRate_Category((DataTable)args[0]);
                case "GetExamineeScorePercentage_Category":
                    return this.reportItemCreator.GetExamineeScorePercentage_Category((DataTable)args[0]);
                case "GetAverage_Category":
                    return this.reportItemCreator.GetAverage_Category((DataTable)args[0]);
                case "GetAverage_Category_Exam":
                    return this.reportItemCreator.GetAverage_Category_Exam((DataTable)args[0]);
                case "GetAverage_CategoryxExamineeProperty":
                    return this.reportItemCreator.GetAverage_CategoryxExamineeProperty((DataTable)args[0]);
                case "GetAverage_CategoryxPropertyValue":
                    return this.reportItemCreator.GetAverage_CategoryxPropertyValue((DataTable)args[0]);
                case "GetExamineeRank_Test":
                    return this.reportItemCreator.GetExamineeRank_Test((DataTable)args[0]);
                case "GetExamineeRank_Exam":
                    return this.reportItemCreator.GetExamineeRank_Exam((DataTable)args[0]);
                case "GetExamineeRank_Category":
                    return this.reportItemCreator.GetExamineeRank_Category((DataTable)args[0]);
                case "GetExamineeRank_Category_Exam":
                    return this.reportItemCreator.GetExamineeRank_Category_Exam((DataTable)args[0]);
                case "GetFrequencyCount_Test":
                    return this.reportItemCreator.GetFrequencyCount_Test((DataTable)args[0]);
                case "GetFrequencyPercentage_Test":
                    return this.reportItemCreator.GetFrequencyPercentage_Test((DataTable)args[0]);
                case "GetCategoryName":
                    return this.reportItemCreator.GetCategoryName((DataTable)args[0]);
                case "GetCategoryItemName":
                    return this.reportItemCreator.GetCategoryItemName((DataTable)args[0]);
                case "GetCategoryItemCount":
                    return this.reportItemCreator.GetCategoryItemCount((DataTable)args[0]);
                case "GetNamelistPropertyName":
                    return this.reportItemCreator.GetNamelistPropertyName((DataTable)args[0]);
                case "GetQuestionCategoryItemName":
                    return this.reportItemCreator.GetQuestionCategoryItemName((DataTable)args[0]);
                case "GetStandardDiviation_Test":
                    return this.reportItemCreator.GetStandardDiviation_Test((DataTable)args[0]);
                case "GetStandardDiviation_Exam":
                    return this.reportItemCreator.GetStandardDiviation_Exam((DataTable)args[0]);
                case "GetStandardDiviation_Exam_Category":
                    return this.reportItemCreator.GetStandardDiviation_Exam_Category((DataTable)args[0]);
                case "GetStandardDiviation_TestxPropertyValue":
                    return this.reportItemCreator.GetStandardDiviation_TestxPropertyValue((DataTable)args[0]);
                case "GetExamineeAttendance_Test":
                    return this.reportItemCreator.GetExamineeAttendance_Test((DataTable)args[0]);
                case "GetExamineeAttendance_Test_id":
                    return this.reportItemCreator.GetExamineeAttendance_Test_id((DataTable)args[0], (Int64)args[1]);
                case "GetExamineeAttendance_Tests":
                    return this.reportItemCreator.GetExamineeAttendance_Tests((DataTable)args[0]);
                case "GetExamineeAttendance_ExamType":
                    // Here args[0] must be a string. A DataTable in that slot fails the cast with
                    // InvalidCastException.
                    return this.reportItemCreator.GetExamineeAttendance_ExamType((string)args[0]);
                case "GetExamineeDeviation_Test":
                    return this.reportItemCreator.GetExamineeDeviation_Test((DataTable)args[0]);
                case "GetExamineeDeviation_Exam":
                    return this.reportItemCreator.GetExamineeDeviation_Exam((DataTable)args[0]);
                case "GetExamineeDeviation_Exam_Category":
                    return this.reportItemCreator.GetExamineeDeviation_Exam_Category((DataTable)args[0]);
                case "GetMaximumScore_Test":
                    return this.reportItemCreator.GetMaximumScore_Test((DataTable)args[0]);
                case "GetMaximumScore_TestxPropertyValue":
                    return this.reportItemCreator.GetMaximumScore_TestxPropertyValue((DataTable)args[0]);
                case "GetMinimumScore_Test":
                    return this.reportItemCreator.GetMinimumScore_Test((DataTable)args[0]);
                case "GetMinimumScore_TestxPropertyValue":
                    return this.reportItemCreator.GetMinimumScore_TestxPropertyValue((DataTable)args[0]);
                case "GetMinimumScore_Test_SameFolder_SameTestName":
                    return this.reportItemCreator.GetMinimumScore_Test_SameFolder_SameTestName((DataTable)args[0]);
                case "GetExamineeCount_Test":
                    return this.reportItemCreator.GetExamineeCount_Test((DataTable)args[0]);
                case "GetExamineeCount_TestxPropertyValue":
                    return this.reportItemCreator.GetExamineeCount_TestxPropertyValue((DataTable)args[0]);
                case "GetExamineeIdList_OrderByScore":
                    return this.reportItemCreator.GetExamineeIdList_OrderByScore((DataTable)args[0]);

                case "GetExamineeIdList_Attending_OrderByScore":
                    return this.reportItemCreator.GetExamineeIdList_Attending_OrderByScore((DataTable)args[0]);

                case "GetExamineeIdList_Attending_NoSort":
                    return this.reportItemCreator.GetExamineeIdList_Attending_NoSort();

                case "GetExamineeTextIdList_Attending":
                    return this.reportItemCreator.GetExamineeTextIdList_Attending();


                case "GetExamineeIdList_Attending_OrderByScoreAndExamineePropertyValue":
                    return this.reportItemCreator.GetExamineeIdList_Attending_OrderByScoreAndExamineePropertyValue((DataTable)args[0]);

                case "GetExamineeKeyPropertyNameList":
                    return this.reportItemCreator.GetExamineeKeyPropertyNameList();

                case "GetQuestionErrata":
                    return this.reportItemCreator.GetQuestionErrata((DataTable)args[0]);
                case "GetQuestionNomark":
                    return this.reportItemCreator.GetQuestionNomark((DataTable)args[0]);
                case "GetQuestionAnswer":
                    return this.reportItemCreator.GetQuestionAnswer((DataTable)args[0]);
                case "GetExamineeJpgfilepath":
                    return this.reportItemCreator.GetExamineeJpgfilepath((DataTable)args[0]);
                case "GetQuestionAnswerByQuestionName":
                    return this.reportItemCreator.GetQuestionAnswerByQuestionName((DataTable)args[0]);
                case "GetQuestionName":
                    return this.reportItemCreator.GetQuestionName((DataTable)args[0]);

                case "GetExamineeCount_Test_SameFolder_SameTestName":
                    return this.reportItemCreator.GetExamineeCount_Test_SameFolder_SameTestName((DataTable)args[0]);

                case "GetAverage_Test_SameFolder_SameTestName":
                    return this.reportItemCreator.GetAverage_Test_SameFolder_SameTestName((DataTable)args[0]);

                case "GetAverage_Category_SameFolder_SameTestName":
                    return this.reportItemCreator.GetAverage_Category_SameFolder_SameTestName((DataTable)args[0]);

                case "GetMaximumScore_Test_SameFolder_SameTestName":
                    return this.reportItemCreator.GetMaximumScore_Test_SameFolder_SameTestName((DataTable)args[0]);

                case "GetQuestionNumberListForErrata":
                    return this.reportItemCreator.GetQuestionNumberListForErrata((DataTable)args[0]);

                case "GetErrataValueListForErrata":
                    return this.reportItemCreator.GetErrataValueListForErrata((DataTable)args[0]);

                case "GetCorrectAnswerCountListForErrata":
                    return this.reportItemCreator.GetCorrectAnswerCountListForErrata((DataTable)args[0]);

                case "GetQuestionNumberListForSP":
                    return this.reportItemCreator.GetQuestionNumberListForSP((DataTable)args[0]);

                case "GetErrataValueListForSP":
                    return this.reportItemCreator.GetErrataValueListForSP((DataTable)args[0]);

                case "GetExamineeIdList_OrderByCorrectQuestionCount":
                    return this.reportItemCreator.GetExamineeIdList_OrderByCorrectQuestionCount((DataTable)args[0]);

                case "GetFrequencyCount_TestxPropertyValue":
                    return this.reportItemCreator.GetFrequencyCount_TestxPropertyValue((DataTable)args[0]);

                case "GetPercentageOfQuestionsAnsweredCorrectlyAndDiscriminationIndex_Test":
                    return this.reportItemCreator.GetPercentageOfQuestionsAnsweredCorrectlyAndDiscriminationIndex_Test((DataTable)args[0]);

                case "GetAnswerRateByQuestionAndChoice_Test":
                    return this.reportItemCreator.GetAnswerRateByQuestionAndChoice_Test((DataTable)args[0]);

                case "GetAnswerRateByQuestionAndChoice_TestxProperty":
                    return this.reportItemCreator.GetAnswerRateByQuestionAndChoice_TestxProperty((DataTable)args[0]);

                case "GetQuestionCategoryNumberForIndividualReport":
                    return this.reportItemCreator.GetQuestionCategoryNumberForIndividualReport((DataTable)args[0]);

                case "GetCorrectAnswerForIndividualReport":
                    return this.reportItemCreator.GetCorrectAnswerForIndividualReport((DataTable)args[0]);

                case "GetCorrectAnswerForIndividualReport2":
                    return this.reportItemCreator.GetCorrectAnswerForIndividualReport2((DataTable)args[0]);

                case "GetCorrectAnswerForIndividualReport_exam":
                    return this.reportItemCreator.GetCorrectAnswerForIndividualReport_exam((DataTable)args[0]);

                case "GetExamineeAnswerForIndividualReport":
                    return this.reportItemCreator.GetExamineeAnswerForIndividualReport((DataTable)args[0]);

                case "GetExamineeAnswerForIndividualReport_exam":
                    return this.reportItemCreator.GetExamineeAnswerForIndividualReport_exam((DataTable)args[0]);

                case "GetAnswerPointForIndividualReport":
                    return this.reportItemCreator.GetAnswerPointForIndividualReport((DataTable)args[0]);

                case "GetAnswerPointForIndividualReport2":
                    return this.reportItemCreator.GetAnswerPointForIndividualReport2((DataTable)args[0]);

                case "GetCorrectAnswerRateForIndividualReport":
                    return this.reportItemCreator.GetCorrectAnswerRateForIndividualReport((DataTable)args[0]);

                case "GetPointForIndividualReport":
                    return this.reportItemCreator.GetPointForIndividualReport((DataTable)args[0]);

                case "GetDrawBackColorForIndividualReport_Answer":
                    return this.reportItemCreator.GetDrawBackColorForIndividualReport_Answer((DataTable)args[0]);

                case "GetDrawBackColorForIndividualReport_CorrectAnswerRate":
                    return this.reportItemCreator.GetDrawBackColorForIndividualReport_CorrectAnswerRate((DataTable)args[0]);

                case "GetScoreRateFrequencyPercentage_Test":
                    return this.reportItemCreator.GetScoreRateFrequencyPercentage_Test((DataTable)args[0]);

                case "GetQuestionCorrectAnswerCount":
                    return this.reportItemCreator.GetQuestionCorrectAnswerCount((DataTable)args[0]);

                case "GetQuestionCorrectAnswerCount_SameFolder_SameTestName":
                    return this.reportItemCreator.GetQuestionCorrectAnswerCount_SameFolder_SameTestName((DataTable)args[0]);

                case "GetQuestionCorrectAnswerRate":
                    return this.reportItemCreator.GetQuestionCorrectAnswerRate((DataTable)args[0]);

                case "GetQuestionCorrectAnswerRate_SameFolder_SameTestName":
                    return this.reportItemCreator.GetQuestionCorrectAnswerRate_SameFolder_SameTestName((DataTable)args[0]);
                case "GetQuestionCorrectAnswerPercentage_SameFolder_SameTestName":
                    return this.reportItemCreator.GetQuestionCorrectAnswerPercentage_SameFolder_SameTestName((DataTable)args[0]);



                case "GetQuestionIncorrectAnswerCount":
                    return this.reportItemCreator.GetQuestionIncorrectAnswerCount((DataTable)args[0]);

                case "GetQuestionIncorrectAnswerCount_SameFolder_SameTestName":
                    return this.reportItemCreator.GetQuestionIncorrectAnswerCount_SameFolder_SameTestName((DataTable)args[0]);

                case "GetQuestionIncorrectAnswerCountRemoveNomarkAnswerCount":
                    return this.reportItemCreator.GetQuestionIncorrectAnswerCountRemoveNomarkAnswerCount((DataTable)args[0]);

                case "GetQuestionIncorrectAnswerCountRemoveNomarkAnswerCount_SameFolder_SameTestName":
                    return this.reportItemCreator.GetQuestionIncorrectAnswerCountRemoveNomarkAnswerCount_SameFolder_SameTestName((DataTable)args[0]);


                case "GetQuestionIncorrectAnswerRate":
                    return this.reportItemCreator.GetQuestionIncorrectAnswerRate((DataTable)args[0]);
                case "GetQuestionIncorrectAnswerRate_SameFolder_SameTestName":
                    return this.reportItemCreator.GetQuestionIncorrectAnswerRate_SameFolder_SameTestName((DataTable)args[0]);

                case "GetQuestionIncorrectAnswerRateRemoveNomarkAnswerRate":
                    return this.reportItemCreator.GetQuestionIncorrectAnswerRateRemoveNomarkAnswerRate((DataTable)args[0]);

                case "GetQuestionIncorrectAnswerRateRemoveNomarkAnswerRate_SameFolder_SameTestName":
                    return this.reportItemCreator.GetQuestionIncorrectAnswerRateRemoveNomarkAnswerRate_SameFolder_SameTestName((DataTable)args[0]);

                case "GetQuestionNoAnswerCount":
                    return this.reportItemCreator.GetQuestionNoAnswerCount((DataTable)args[0]);
                case "GetQuestionNoAnswerCount_SameFolder_SameTestName":
                    return this.reportItemCreator.GetQuestionNoAnswerCount_SameFolder_SameTestName((DataTable)args[0]);
                case "GetQuestionNoAnswerRate":
                    return this.reportItemCreator.GetQuestionNoAnswerRate((DataTable)args[0]);
                case "GetQuestionNoAnswerRate_SameFolder_SameTestName":
                    return this.reportItemCreator.GetQuestionNoAnswerRate_SameFolder_SameTestName((DataTable)args[0]);

                case "GetExamineeRank_Test_SameFolder_SameTestName":
                    return this.reportItemCreator.GetExamineeRank_Test_SameFolder_SameTestName((DataTable)args[0]);

                case "GetFrequencyCount_Test_SameFolder_SameTestName":
                    return this.reportItemCreator.GetFrequencyCount_Test_SameFolder_SameTestName((DataTable)args[0]);

                case "GetFrequencyPercentage_Test_SameFolder_SameTestName":
                    return this.reportItemCreator.GetFrequencyPercentage_Test_SameFolder_SameTestName((DataTable)args[0]);

                case "GetStandardDiviation_Test_SameFolder_SameTestName":
                    return this.reportItemCreator.GetStandardDiviation_Test_SameFolder_SameTestName((DataTable)args[0]);

                case "GetExamineeDeviation_Test_SameFolder_SameTestName":
                    return this.reportItemCreator.GetExamineeDeviation_Test_SameFolder_SameTestName((DataTable)args[0]);

                case "GetStandardDiviation_Category":
                    return this.reportItemCreator.GetStandardDiviation_Category((DataTable)args[0]);

                case "GetStandardDiviation_CategoryxPropertyValue":
                    return this.reportItemCreator.GetStandardDiviation_CategoryxPropertyValue((DataTable)args[0]);

                case "GetStandardDiviation_Category_SameFolder_SameTestName":
                    return this.reportItemCreator.GetStandardDiviation_Category_SameFolder_SameTestName((DataTable)args[0]);

                case "GetExamineeDeviation_Category":
                    return this.reportItemCreator.GetExamineeDeviation_Category((DataTable)args[0]);

                case "GetExamineeDeviation_Category_SameFolder_SameTestName":
                    return this.reportItemCreator.GetExamineeDeviation_Category_SameFolder_SameTestName((DataTable)args[0]);

                case "GetDiscriminationIndex_Test_SameFolder_SameTestName":
                    return this.reportItemCreator.GetDiscriminationIndex_Test_SameFolder_SameTestName((DataTable)args[0]);

                // Takes no arguments, unlike GetSchoolName above, which reads a DataTable from
                // args[0].
                case "getSchoolName":

                    return this.reportItemCreator.getSchoolName();

                case "returnNumOnly":
                    return this.reportItemCreator.returnNumOnly((string)args[0]);
                case "returnNumOnly2":
                    return this.reportItemCreator.returnNumOnly2((string)args[0]);
                // Casts such as (Int64) and (int) unbox, so each element must be boxed as exactly
                // that type. A boxed int in a slot read as (Int64) throws InvalidCastException;
                // long and Int64 are the same type.
                case "getExamIDlist":
                    return this.reportItemCreator.getExamIDlist((Int64)args[0]);
                case "getExamIDCount":
                    return this.reportItemCreator.getExamIDCount((DataTable)args[0]);
                case "getSubjectCount":
                    return this.reportItemCreator.getSubjectCount((Int64)args[0], (int)args[1]);
                case "getExamAttId":
                    return this.reportItemCreator.getExamAttId((string)args[0], (DataTable)args[1], (int)args[2]);
                case "getExamId":
                    return this.reportItemCreator.getExamId((long)args[0], (int)args[1]);
                case "getExamNum":
                    return this.reportItemCreator.getExamNum((Int64)args[0], (Int64)args[1]);

                case "getTestCount":
                    return this.reportItemCreator.getTestCount((DataTable)args[0]);
                case "getExamineeTestIdList_AttendingCount":
                    return this.reportItemCreator.getExamineeTestIdList_AttendingCount((DataTable)args[0]);
                case "getTestGroupName":
                    return reportItemCreator.getTestGroupName((DataTable)args[0]);

                case "GetTestsName":
                    return this.reportItemCreator.GetTestsName((DataTable)args[0]);

                case "GetPointAllocation_Tests": //配点一覧
                    return this.reportItemCreator.GetPointAllocation_Tests((DataTable)args[0]);

                case "GetExamineeScore_Tests": //個人の得点のリスト
                    return this.reportItemCreator.GetExamineeScore_Tests((DataTable)args[0]);
                

                case "GetExamineeScore_IDTests": //個人の得点
                    return this.reportItemCreator.GetExamineeScore_IDTests((DataTable)args[0], (Int64)args[1]);


                case "GetExamineeDeviation_Tests": //個人の偏差値
                    return this.reportItemCreator.GetExamineeDeviation_Tests((DataTable)args[0]);

                case "GetStandardDiviation_Tests": //標準偏差リスト
                    return this.reportItemCreator.GetStandardDiviation_Tests((DataTable)args[0]);

                case "GetAverage_Tests": //平均リスト
                    return this.reportItemCreator.GetAverage_Tests((DataTable)args[0]);

                case "GetMaximumScore_Tests": //最高点リスト
                    return this.reportItemCreator.GetMaximumScore_Tests((DataTable)args[0]);

                case "GetMinimumScore_Tests": //最低点リスト
                    return this.reportItemCreator.GetMinimumScore_Tests((DataTable)args[0]);

                case "GetExamineeRankCount_Tests":
                    return this.reportItemCreator.GetExamineeRankCount_Tests((DataTable)args[0]);

                case "GetExamineeCount_Tests": //人数リスト
                    return this.reportItemCreator.GetExamineeCount_Tests((DataTable)args[0]);

                case "GetExamineeRank_Tests": //個人の順位リスト
                    return this.reportItemCreator.GetExamineeRank_Tests((DataTable)args[0]);

                case "CheckAttendance_Tests":
                    return this.reportItemCreator.CheckAttendance_Tests((DataTable)args[0], (Int64)args[1]);

                case "GetJikoSaitenScore":
                    return this.reportItemCreator.GetJikoSaitenScore((DataTable)args[0]);

                case "getExamTypeName":
                    return this.reportItemCreator.getExamTypeName((DataTable)args[0]);

                case "getSubjectName":
                    return this.reportItemCreator.getSubjectName((DataTable)args[0]);

                case "getMaxScore":
                    return this.reportItemCreator.getMaxScore((DataTable)args[0]);

                case "getKyoukaIDs":
                    return this.reportItemCreator.getKyoukaIDs((DataTable)args[0]);

                case "getKokugoKtyokaScore":
                    // Four positional arguments of mixed types. The array must match this order
                    // and these exact types, or the casts throw.
                    return this.reportItemCreator.getKokugoKtyokaScore((string)args[0], (long)args[1], (int)args[2], (string)args[3]);

                case "getKokugoKtyokaAve":
                    return this.reportItemCreator.getKokugoKtyokaAve((string)args[0], (int)args[1], (string)args[2]);

                case "GetExamineeScore_Kyouka":
                    return this.reportItemCreator.GetExamineeScore_Kyouka((DataTable)args[0]);
                case "GetExamineeScore_Exam_selectID":
                    return this.reportItemCreator.GetExamineeScore_Exam_selectID((Int64)args[0], (Int64)args[1], (string)args[2], (DataTable)args[3], (Int64)args[4]);
                case "GetAverage_Kyouka":
                    return this.reportItemCreator.GetAverage_Kyouka((DataTable)args[0]);
                case "GetAverage_Kyouka_selectID":
                    return this.reportItemCreator.GetAverage_Kyouka_selectID((Int64)args[0], (Int64)args[1], (int)args[2], (DataTable)args[3]);

                case "GetDeviation_jyukengata":
                    return this.reportItemCreator.GetDeviation_jyukengata((DataTable)args[0]);
                case "getExamTypeScorePercentage_ave":
                    return this.reportItemCreator.getExamTypeScorePercentage_ave((DataTable)args[0]);


                case "getExamTypeScorePercentage":
                    return this.reportItemCreator.getExamTypeScorePercentage((DataTable)args[0]);
                case "oldKamokuAve":
                    return this.reportItemCreator.oldKamokuAve((DataTable)args[0]);
                case "oldKamokuScore":
                    return this.reportItemCreator.oldKamokuScore((DataTable)args[0]);
                case "GetExamineeScore_oldTest":
                    return this.reportItemCreator.GetExamineeScore_oldTest((DataTable)args[0], (long)args[1], (long)args[2], (long)args[3]);
                case "GetAverage_0ldTest":
                    return this.reportItemCreator.GetAverage_0ldTest((DataTable)args[0], (long)args[1], (long)args[2]);
                case "GetPoint_0ldTest":
                    return this.reportItemCreator.GetPoint_0ldTest((DataTable)args[0], (long)args[1], (long)args[2]);

                case "GetCategoryItemCount_SelID":
                    return this.reportItemCreator.GetCategoryItemCount_SelID((DataTable)args[0], (long)args[1]);
                case "checkSetBunya":
                    return this.reportItemCreator.checkSetBunya((long)args[0]);

                case "setBunyaNum":
                    return this.reportItemCreator.setBunyaNum((DataTable)args[0], (long)args[1]);


                case "GetTestID_Sougou":
                    return this.reportItemCreator.GetTestID_Sougou((DataTable)args[0]);

                case "GetTestID_Sougou_re":
                    return this.reportItemCreator.GetTestID_Sougou_re((DataTable)args[0]);


                case "GetPointAllocation_Tests_sougou": //配点一覧
                    return this.reportItemCreator.GetPointAllocation_Tests_sougou((DataTable)args[0]);

                case "GetAverage_Tests_Sougou":
                    return this.reportItemCreator.GetAverage_Tests_Sougou((DataTable)args[0]);


                case "GetMaximumScore_Tests_Sougou": //最高点リスト
                    return this.reportItemCreator.GetMaximumScore_Tests_Sougou((DataTable)args[0]);

                case "GetMinimumScore_Tests_Sougou": //最低点リスト
                    return this.reportItemCreator.GetMinimumScore_Tests_Sougou((DataTable)args[0]);

                case "GetStandardDiviation_Tests_Sougou": //標準偏差リスト
                    return this.reportItemCreator.GetStandardDiviation_Tests_Sougou((DataTable)args[0]);

                case "GetExamineeCount_Tests_Sougou": //人数リスト
                    return this.reportItemCreator.GetExamineeCount_Tests_Sougou((DataTable)args[0]);

                case "GetExamineeScore_Tests_Sougou": //個人の得点のリスト
                    return this.reportItemCreator.GetExamineeScore_Tests_Sougou((DataTable)args[0]);


                case "GetExamineeScore_Tests_Sougou_jikosaiten": //個人の得点のリスト
                    return this.reportItemCreator.GetExamineeScore_Tests_Sougou_jikosaiten((DataTable)args[0]);

                case "jikosaitenScore":
                    return this.reportItemCreator.jikosaitenScore((string)args[0], (string)args[1], (long)args[2]);


                case "GetExamineeRank_Tests_Sougou": //個人の順位
                    return this.reportItemCreator.GetExamineeRank_Tests_Sougou((DataTable)args[0]);


                case "GetExamineeRank_Tests_Sougou_jikosaiten": //個人の順位
                    return this.reportItemCreator.GetExamineeRank_Tests_Sougou_jikosaiten((DataTable)args[0]);

                case "GetExamineeDeviation_Tests_Sougou": //個人の偏差値
                    return this.reportItemCreator.GetExamineeDeviation_Tests_Sougou((DataTable)args[0]);

                case "GetExamineeDeviation_Tests_Sougou_jikosaiten": //個人の偏差値
                    return this.reportItemCreator.GetExamineeDeviation_Tests_Sougou_jikosaiten((DataTable)args[0]);

                case "GetAve_Tests_Sougou_jikosaiten":
                    return this.reportItemCreator.GetAve_Tests_Sougou_jikosaiten((DataTable)args[0]);

                case "GetMaxpoint_Tests_Sougou_jikosaiten": 
                    return this.reportItemCreator.GetMaxpoint_Tests_Sougou_jikosaiten((DataTable)args[0]);

                case "GetMinipoint_Tests_Sougou_jikosaiten":
                    return this.reportItemCreator.GetMinipoint_Tests_Sougou_jikosaiten((DataTable)args[0]);

                case "GetDev_Tests_Sougou_jikosaiten":
                    return this.reportItemCreator.GetDev_Tests_Sougou_jikosaiten((DataTable)args[0]);
                case "getKamokuArry":
                    return this.reportItemCreator.getKamokuArry();


                case "getExamTypeName_Sougou":
                    return this.reportItemCreator.getExamTypeName_Sougou((DataTable)args[0]);

                case "getMaxScore_Sougou":
                    return this.reportItemCreator.getMaxScore_Sougou((DataTable)args[0]);



                case "GetExamineeScore_Kyouka_Sougou":
                    return this.reportItemCreator.GetExamineeScore_Kyouka_Sougou((DataTable)args[0]);

                case "GetExamineeScore_Kyouka_Sougou_jikosaiten":
                    return this.reportItemCreator.GetExamineeScore_Kyouka_Sougou_jikosaiten((DataTable)args[0]);

                case "GetExamRank_Tests_Sougou":
                    return this.reportItemCreator.GetExamRank_Tests_Sougou((DataTable)args[0]);

                case "GetExamRank_Tests_Sougou_jikosaiten":
                    return this.reportItemCreator.GetExamRank_Tests_Sougou_jikosaiten((DataTable)args[0]);

                case "GetDeviation_jyukengata_Sougou":
                    return this.reportItemCreator.GetDeviation_jyukengata_Sougou((DataTable)args[0]);

                case "GetDeviation_jyukengata_Sougou_jikosaiten":
                    return this.reportItemCreator.GetDeviation_jyukengata_Sougou_jikosaiten((DataTable)args[0]);

                case "GetAve_jyukengata_Sougou_jikosaiten":
                    return this.reportItemCreator.GetAve_jyukengata_Sougou_jikosaiten((DataTable)args[0]);

                case "GetMaxpoint_jyukengata_Sougou_jikosaiten":
                    return this.reportItemCreator.GetMaxpoint_jyukengata_Sougou_jikosaiten((DataTable)args[0]);

                case "GetMinipoint_jyukengata_Sougou_jikosaiten":
                    return this.reportItemCreator.GetMinipoint_jyukengata_Sougou_jikosaiten((DataTable)args[0]);

                case "GetDev_jyukengata_Sougou_jikosaiten":
                    return this.reportItemCreator.GetDev_jyukengata_Sougou_jikosaiten((DataTable)args[0]);

                case "setExamNum":
                    return this.reportItemCreator.setExamNum((DataTable)args[0], (long)args[1]);

                case "ExamAve_kojinChohyo":
                    return this.reportItemCreator.ExamAve_kojinChohyo((DataTable)args[0]);

                case "ExamDev_kojinChohyo":
                    return this.reportItemCreator.ExamDev_kojinChohyo((DataTable)args[0]);

                case "setJikosaitenDt":
                    return this.reportItemCreator.setJikosaitenDt((DataTable)args[0]);
                case "GetExamineeIdList_Attending_Exam":
                    return this.reportItemCreator.GetExamineeIdList_Attending_Exam((DataTable)args[0]);


                case "GetExamineeIdList_Attending_Exam_SelectID":
                    return this.reportItemCreator.GetExamineeIdList_Attending_Exam_SelectID((long)args[0], (long)args[1]);
                    
                case "GetExamineeAve_Tests_Sougou":
                    return this.reportItemCreator.GetExamineeAve_Tests_Sougou((DataTable)args[0]);
                case "GetExamineeMax_Tests_Sougou":
                    return this.reportItemCreator.GetExamineeMax_Tests_Sougou((DataTable)args[0]);

                case "GetExamineeMin_Tests_Sougou":
                    return this.reportItemCreator.GetExamineeMin_Tests_Sougou((DataTable)args[0]);

                case "Get_TestsDev_Sougou":
                    return this.reportItemCreator.Get_TestsDev_Sougou((DataTable)args[0]);

                case "GetExamineeIdList_Attending_Exam_Count":
                    return this.reportItemCreator.GetExamineeIdList_Attending_Exam_Count((DataTable)args[0]);

                case "getExamList":
                    return this.reportItemCreator.getExamList();

                case "getExamCount":
                    return this.reportItemCreator.getExamCount();

                case "bunyaHaiten":
                    return this.reportItemCreator.bunyaHaiten((DataTable)args[0]);

                case "bunyaAve":
                    return this.reportItemCreator.bunyaAve((DataTable)args[0]);

                case "bunyaMax":
                    return this.reportItemCreator.bunyaMax((DataTable)args[0]);

                case "bunyaMin":
                    return this.reportItemCreator.bunyaMin((DataTable)args[0]);

                case "bunyaDev":
                    return this.reportItemCreator.bunyaDev((DataTable)args[0]);

                case "bunyaAtt":
                    return this.reportItemCreator.bunyaAtt((DataTable)args[0]);

                case "bunyaAttList":
                    // args[0] must be a List<long> instance, followed by two strings; a list of
                    // another element type fails the cast.
                    return this.reportItemCreator.bunyaAttList((List<long>)args[0], (string)args[1], (string)args[2]);

                case "bunyaAttIDList":
                    return this.reportItemCreator.bunyaAttIDList((List<long>)args[0], (string)args[1], (string)args[2]);

                case "bunyaPoint_kojin":
                    return this.reportItemCreator.bunyaPoint_kojin((DataTable)args[0]);

                case "bunyaRank_kojin":
                    return this.reportItemCreator.bunyaRank_kojin((DataTable)args[0]);

                case "bunyaDev_kojin":
                    return this.reportItemCreator.bunyaDev_kojin((DataTable)args[0]);

                case "getKamokuBunya":
                    return this.reportItemCreator.getKamokuBunya((long)args[0]);

                case "checkTestUsed":
                    return this.reportItemCreator.checkTestUsed((Int64)args[0]);

                // Any name not matched above, including misspelled or wrongly cased ones, is
                // passed on unchanged, with the same args, to CallUpMember.
                default:
                    return new CallUpMember().CallUpMethodAndReturnValue(reportItemCreator, MethodName, args);
            }

        }

        /// <summary>
        /// Builds the argument table for one node: one row per 引数 child, with string columns named
        /// after the first 引数 child's elements. Returns null when the node has no 引数 children, and
        /// callers turn that into a null argument array.
        /// </summary>
        private DataTable CreateArugument(XmlNode valueNode, Int64 ExamineeId = -1)
        {

            DataTable dt = new DataTable();
            // Selects only direct children named 引数. Deeper ones belong to nested Method elements
            // and are read by that element's own recursive call.
            XmlNodeList inputChildNodeList = valueNode.SelectNodes("引数");
            if (inputChildNodeList != null && inputChildNodeList.Count > 0)
            {
                for (int i = 0; i < inputChildNodeList.Count; i++)
                {
                    XmlNode childNode = inputChildNodeList[i];
                    XmlNodeList ChildNodeList = childNode.ChildNodes;

                    // Columns come from the first 引数 child alone, so later ones must use a subset
                    // of its element names. An unknown name throws when the row is filled, and a
                    // missing name leaves that cell DBNull.
                    if (i == 0)
                    {
                        dt = this.addColumnFromXml(dt, ChildNodeList);
                    }
                    //テーブルの作成と追加
                    DataRow dr = this.createRowFromXml(dt, ChildNodeList, ExamineeId);
                    dt.Rows.Add(dr);


                }
            }
            else
            {
                // Lets callers tell "no arguments" apart from an empty table, so that
                // parameterless entries can be dispatched with null.
                dt = null;
            }
            return dt;

        }

        /// <summary>
        /// Adds one string column per child node, named after that node, and returns the same
        /// table. Two children with the same name make Columns.Add throw, so argument element names
        /// must be unique within a 引数 element.
        /// </summary>
        private DataTable addColumnFromXml(DataTable dt, XmlNodeList ChildNodeList)
        {

            if (ChildNodeList != null && ChildNodeList.Count > 0)
            {
                for (int j = 0; j < ChildNodeList.Count; j++)
                {
                    //擬似テーブルの作成
                    XmlNode grandChildNode = ChildNodeList[j];
                    string columnName = grandChildNode.Name;
                    // Every argument value is stored as text, so the called methods receive
                    // strings such as "42" and must convert them themselves.
                    dt.Columns.Add(columnName, System.Type.GetType("System.String"));
                }
            }

            return dt;
        }

        /// <summary>
        /// Fills a new row of dt from one 引数 element. Each child supplies its column's value from a
        /// built-in id, a nested method call or its own inner text. The row is returned unattached,
        /// and CreateArugument adds it to the table.
        /// </summary>
        private DataRow createRowFromXml(DataTable dt, XmlNodeList ChildNodeList, Int64 ExamineeId = -1)
        {
            DataRow dr = dt.NewRow();
            if (ChildNodeList != null && ChildNodeList.Count > 0)
            {
                for (int j = 0; j < ChildNodeList.Count; j++)
                {
                    XmlNode grandChildNode = ChildNodeList[j];
                    string columnName = grandChildNode.Name;
                    string columnValue = "";

                    // Each child must be an element, because its Attributes collection is read
                    // here.
                    if (grandChildNode.Attributes["Method"] != null)
                    {
                        XmlAttribute attributeOfNode = grandChildNode.Attributes["Method"];
                        // A few Method values are reserved and resolved locally, without any
                        // dispatch: NamelistParentId and GetThisDataUnitId give DataUnitId, and
                        // ExamineeId gives the ExamineeId parameter.
                        switch (attributeOfNode.Value.ToString())
                        {
                            case "NamelistParentId":
                                columnValue = this.DataUnitId.ToString();
                                break;
                            case "ExamineeId":
                                // The top-level calls in this class never pass ExamineeId, and the
                                // recursion only forwards it, so within this class the column
                                // holds "-1".
                                columnValue = ExamineeId.ToString();
                                break;
                            case "GetThisDataUnitId":
                                columnValue = this.DataUnitId.ToString();
                                break;
                            default:
                                // Any other Method makes this child a nested call. Its own 引数
                                // children become its argument table, ExamineeId is passed
                                // through, and the returned value is stored as its ToString text.
                                // The same steps repeat at every level of nesting.
                                object[] param2 = new object[1];
                                DataTable dt2 = new DataTable();
                                dt2 = this.CreateArugument(grandChildNode, ExamineeId);
                                if (dt2 == null)
                                {
                                    param2 = null;
                                }
                                else
                                {

                                    param2[0] = dt2;
                                }

                                // The ToString call throws if the dispatched method returns null.
                                columnValue = this.callUpTargetMethod(attributeOfNode.Value.ToString(), param2).ToString();
                                break;

                        }



                    }
                    else
                    {
                        // Without a Method, the element name alone can request an id. For example,
                        // <DataunitId/> becomes DataUnitId as text, such as "42" for 42, and any
                        // other element contributes its inner text. This branch accepts
                        // DataunitId, whereas the Method branch uses GetThisDataUnitId.
                        switch (columnName.ToString())
                        {
                            case "NamelistParentId":
                                columnValue = this.DataUnitId.ToString();
                                break;
                            case "ExamineeId":
                                columnValue = ExamineeId.ToString();
                                break;

                            case "DataunitId":
                                columnValue = this.DataUnitId.ToString();
                                break;

                            default:
                                columnValue = grandChildNode.InnerText.ToString();
                                break;


                        }
                    }


                    // Assignment by column name throws if this 引数 element has a child that is not
                    // among the first element's columns.
                    dr[columnName] = columnValue;

                }
            }

            return dr;
        }

    }
}
