/*
 * Loads one parent's question settings into a DataSet of named tables (questions, categories,
 * category items, groups, mark categories, big-question options, ScoringCriteria{i} and a display
 * table), then derives the total score and the score-row flag. Callers edit these tables in
 * memory, snapshot, compare, restore or import them, and save scoring criteria back. Many methods
 * pair rows by position: row i of the question, display and mark category tables goes with
 * ScoringCriteria{i}, so row order matters. Other members compute per-question maxima, offer
 * scoring types and read group membership. Static Copy helpers duplicate rows to another parent,
 * renumbering IDs from the database maximum plus one and remapping references.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CommonXDAO;
using Core;
using Definition.License;
using System.IO;

namespace Definition.QuestionSetting
{
    // ReSharper disable once InconsistentNaming
    // ReSharper disable once ClassWithVirtualMembersNeverInherited.Global
    public class QuestionSettingEntity : IDisposable
    {

        /// <summary>
        /// 採点項目の区切り文字(表示欄用)
        /// </summary>
        public static readonly string scorersSeparatorStringForDisplay = "\t";

        /// <summary>
        /// 採点項目の区切り文字(ファイル出力用)
        /// </summary>
        public static readonly string scorersSeparatorStringForFile = "\r\n";

        /// <summary>
        /// Holds every table this entity works on. The properties below look a table up by name on
        /// each call, so a table replaced through setRecoveryData, setInportData or
        /// SetCategroyChoicesDt is picked up as long as it carries the expected name. Dispose
        /// disposes it.
        /// </summary>
        protected System.Data.DataSet dataset;

        /// <summary>
        /// 採点タイプを表す列挙子
        /// </summary>
        public enum ScoringTypeEnum
        {
            /// <summary>
            /// Stored scoring types are cast straight to this enum from integers
            /// (QUESTIONTABLE.SCORINGTYPE, the display table's 採点タイプ text and the custom settings
            /// file), so each member's number is the persisted value. -1 is what
            /// ResetCorrectAnswerAndScoreAndScoringType writes, and GetPointAllocationPart gives it
            /// zero points.
            /// </summary>
            none = -1,

            /// <summary>
            /// 完全一致
            /// </summary>
            normal = 0,

            /// <summary>
            /// 完全一致(不正解は半点)
            /// </summary>
            MatchFull = 1,

            /// <summary>
            /// 部分一致OR
            /// </summary>
            MatchPartial = 2,

            /// <summary>
            /// 部分一致AND
            /// </summary>
            MatchConsecution = 3,

            /// <summary>
            /// 完全一致(不正解は部分一致)
            /// </summary>
            MatchPartialCorrectAnswers = 4,

            /// <summary>
            /// 複数選択肢 部分一致OR
            /// </summary>
            MatchConsecutionOR = 5,

            /// <summary>
            /// 複数選択肢 複数マークの合算(完全一致)
            /// </summary>
            PluralMarkChoice = 6,

            /// <summary>
            /// 複数選択肢 複数マークの合算(完全一致半点)
            /// </summary>
            PluralMarkMatchFull = 7,

            /// <summary>
            /// 複数選択肢 複数マークの合算(部分一致)
            /// </summary>
            PluralMarkMatchPartial = 8,

            /// <summary>
            /// 部分一致OR正解
            /// </summary>        
            AllCorrectAnswers = 9,

            /// <summary>
            /// 部分一致AND正解
            /// </summary>
            AnswerningCorrectAnswers = 10,

            /// <summary>
            /// 設問かずの対象外とする
            /// </summary>
            Skip = 11,

            /// <summary>
            /// 一括選択式OR採点
            /// </summary>
            MarkMatchOR = 12,

            /// <summary>
            /// KFS式
            /// </summary>
            blankCorrect = 13,

            /// <summary>
            /// 数字採点
            /// </summary>
            markScore = 14,

            /// <summary>
            /// 繰り返し採点
            /// </summary>
            repeat = 15,

            /// <summary>
            /// 記述採点
            /// </summary>
            judgeByUser = 16,

            /// <summary>
            /// 採点計算結果の加点による採点
            /// </summary>
            pointAddition = 17,

            /// <summary>
            /// 採点計算結果の減点による採点
            /// </summary>
            pointDeduction = 18,

            /// <summary>
            /// QUESTIONTABLE.SCORETYPEと読替えているので各勝手に変更を厳禁
            /// </summary>
            numMark = 19,

            /// <summary>
            /// 書き込み欄加算
            /// </summary>
            markScoreAdd = 20,

            /// <summary>
            /// アンケート選択式
            /// </summary>
            digiRakuQuestionnaireSelection = 21,

            /// <summary>
            /// アンケート文字記述式
            /// </summary>
            digiRakuQuestionnaireFreeWord = 22,

            /// <summary>
            /// アンケート数値単一式
            /// </summary>
            digiRakuQuestionnaireMarkNomal = 23,

            /// <summary>
            /// アンケート数値複数式
            /// </summary>
            digiRakuQuestionnaireMarkMulti = 24,

            /// <summary>
            /// アンケート採点なし式
            /// </summary>
            digiRakuQuestionnaireNotUse = 25,

            /// <summary>
            /// グループで採点
            /// </summary>
            // ReSharper disable once UnusedMember.Global
            group = 26,

            /// <summary>
            /// 複数選択肢複数マーク合算(記述)
            /// </summary>
            judgeByUser_PluralMarkChoice = 27,

            /// <summary>
            /// 一括選択式OR採点
            /// </summary>
            judgeByUser_MarkMatchOR = 28,

            /// <summary>
            /// 完全一致(不正解は半点)(記述)
            /// </summary>
            judgeByUser_MatchFull = 29,
            /// <summary>
            /// 完全一致(不正解は半点)(記述)
            /// </summary>
            judgeByUser_MatchPartial = 30,
            /// <summary>
            /// 完全一致(不正解は半点)(記述)
            /// </summary>
            judgeByUser_MatchConsecution = 31,
            /// <summary>
            /// 完全一致(不正解は半点)(記述)
            /// </summary>
            judgeByUser_MatchPartialCorrectAnswers = 32,
            /// <summary>
            /// ABC採点(記述)
            /// </summary>
            judgeByUser_ABCScoring = 33,
        }

        /// <summary>
        /// Set by setIsCreateScoreColumnAndRow at the end of the constructor: true only when the
        /// display table has at least one row. It does not follow later changes to the display
        /// table's rows on its own; calling setIsCreateScoreColumnAndRow recomputes it.
        /// </summary>
        public bool isCreateScoreColumnAndRow = true;
        //公開
        public long ParentID { get; private set; }

        /// <summary>
        /// Rows are the QUESTIONTABLE rows for ParentID. SaveScoringCriteriaDataTable pairs row i
        /// with the table ScoringCriteria{i}, so reordering or removing rows changes which criteria
        /// belong to which question.
        /// </summary>
        public DataTable QuestionDt
        {
            get
            {
                return dataset.Tables[tableName_QUESTIONTABLE];
            }
        }

        /// <summary>
        /// Category rows. Each category name is also the name of a display-table column holding the
        /// question's item for that category, which is why ResetCategory removes that column when
        /// it deletes the row.
        /// </summary>
        public DataTable QuestionCategoryDt
        {
            get
            {
                return dataset.Tables[tableName_QuestionCategory];
            }
        }

        /// <summary>
        /// Links questions to category items through QUESTIONID and QUESTIONCATEGORYID; the copy
        /// helpers remap both IDs when they renumber questions and categories.
        /// </summary>
        public DataTable QuestionCategoryItemDt
        {
            get
            {
                return dataset.Tables[tableName_QUESTIONCATEGORYITEMTABLE];
            }
        }

        /// <summary>
        /// Group membership rows with QUESTIONNAME, QUESTIONID, GROUPID and GROUPOWNERID; rows
        /// sharing a GROUPOWNERID form one group. The group lookups below match questions by name,
        /// except the checkExistGroup(long) overload, which matches by ID.
        /// </summary>
        public DataTable QuestionTableGroupOwner
        {
            get
            {
                return dataset.Tables[tableName_QUESTIONTABLE_GROUPOWNER];
            }
        }

        /// <summary>
        /// 設問設定の表示に使用するテーブルを取得する
        /// </summary>
        public DataTable DisplayQuestionSettingDt
        {
            get
            {
                // Built last in the constructor by questionSettingDisplayDtCreator. Its row i is
                // used together with row i of CategoryChoicesDt and the table ScoringCriteria{i},
                // and it has one column per category name, so row order and column names must stay
                // in step with those tables.
                return dataset.Tables[tableName_displayTable];
            }
        }

        /// <summary>
        /// カテゴリ項目マスタ
        /// </summary>
        public DataTable QuestionCategoryItemMaster
        {
            get
            {
                // The constructor adds a QUESTIONCATEGORYNAME column to these rows and fills it
                // from the category table, so the filter in
                // GetDataRowsFromQuestionCategoryItemMaster and the name check in
                // GetQuestionCategoryItemNamelist work without a join.
                return dataset.Tables["QUESTIONCATEGORYITEMMASTER"];
            }
        }

        /// <summary>
        /// カテゴリと用紙記述の設定
        /// </summary>
        public DataTable CategoryChoicesDt
        {
            get
            {
                // Comes from SheetInfoEntity.GetMarkCategoryAndChoicesDt for the sheet type. Its
                // markGroupType column is read as a set of bit flags by the Check...MarkCategory
                // methods, and its row positions are what the big-question ranges in
                // SetBigQuestionSettingTable index into.
                return dataset.Tables[tableName_MarkCategoryTable];
            }
        }

        /// <summary>
        /// Built once in SetBigQuestionSettingTable from the big-question table and the mark
        /// category table; none of the methods here that replace those tables rebuild it.
        /// </summary>
        public BigQuestionSetting BigQuestionSetting { get; private set; }

        /// <summary>
        /// Read from the 'questionNameType' data unit option by SetQuestionNameType, falling back
        /// to 番号 when the option is absent.
        /// </summary>
        public QuestionNameConverter.QuestionNameTypeEnum questionNameType { get; private set; }

        /// <summary>
        /// Total maximum points. SetPointAllocation adds to the current value, so
        /// ResetPointAllocation zeroes it first; when the big-question table has a perfectScore
        /// row, that value is used as the total instead of a sum.
        /// </summary>
        public decimal PointAllocation { get; private set; }

        /// <summary>
        /// Stored as given; the constructor passes Core.BaseDAO.DBType.SQLite to its DataunitEntity
        /// and Question DAO rather than the DbType value.
        /// </summary>
        public string ConnectionString { get; private set; }

        public Core.BaseDAO.DBType DbType { get; private set; }

        /// <summary>
        /// The DB type question settings are kept in. Every data file is SQLite, so the windows
        /// that open a subject pass this.
        /// </summary>
        public static readonly Core.BaseDAO.DBType DBType = Core.BaseDAO.DBType.SQLite;

        /// <summary>
        /// Separates several scores in one text cell. The display table's 配点 column may hold "5,2",
        /// for which GetDecisionTypeScore_Correct returns 5 and GetDecisionTypeScore_Partial
        /// returns 2, and digital-scoring rows are reset to "0,0". GetPointAllocationPart also
        /// splits score0 with it for the user-judged types.
        /// </summary>
        protected const string delimiter_Comma = ",";

        /// <summary>
        /// 区切り文字(選択肢の正解採点用)
        /// </summary>
        private const string delimiter_Pipe = "|";

        //定数
        //Dataset
        private const string DatasetName = "QuestionSetting";
        //DataTable
        //QuestionTable
        private const string tableName_QUESTIONTABLE = "QUESTIONTABLE";
        /// <summary>
        /// Name given to the scorer table read during question copies; exposed through
        /// GettableName_QUESTIONSCORERTABLE.
        /// </summary>
        private const string tableName_QUESTIONSCORERTABLE = "QUESTIONSCORERTABLE";
        //QuestionCategoryItemTable
        private const string columnName_QUESTIONTABLE_QUESTIONID = "QUESTIONID";
        /// <summary>
        /// Column names of QUESTIONTABLE. The copy helpers match group rows to copied questions
        /// through QUESTIONNAME, so question names serve as keys within one parent.
        /// </summary>
        private const string columnName_QUESTIONTABLE_PARENTID = "PARENTID";
        private const string columnName_QUESTIONTABLE_QUESTIONNAME = "QUESTIONNAME";
        private const string columnName_QUESTIONTABLE_CORRECT = "CORRECT";
        private const string columnName_QUESTIONTABLE_SCORE = "SCORE";
        private const string columnName_QUESTIONTABLE_SCOREDOWN = "SCOREDOWN";
        private const string columnName_QUESTIONTABLE_SCORINGTYPE = "SCORINGTYPE";

        //QuestionCategoryItemTable
        protected const string tableName_QUESTIONCATEGORYITEMTABLE = "QUESTIONCATEGORYITEMTABLE";
        private const string columnName_QUESTIONCATEGORYITEMTABLE_QUESTIONID = "QUESTIONID";
        private const string columnName_QUESTIONCATEGORYITEMTABLE_QUESTIONCATEGORYID = "QUESTIONCATEGORYID";
        private const string columnName_QUESTIONCATEGORYITEMTABLE_PARENTID = "PARENTID";
        private const string columnName_QUESTIONCATEGORYITEMTABLE_QUESTIONCATEGORYITEMNAME = "QUESTIONCATEGORYITEMNAME";

        //   displayTable
        private const string tableName_displayTable = "displayTable";
        /// <summary>
        /// The display table reuses the question table's QUESTIONID and PARENTID names;
        /// GetQuestionNamelist leaves out display rows whose QUESTIONID is 0.
        /// </summary>
        private const string columnName_displayTable_Id = "QUESTIONID";
        private const string columnName_displayTable_Parent = "PARENTID";
        /// <summary>
        /// GetCategoryItemName filters with the literal 設問 in a Select expression, so that text
        /// must match this column name.
        /// </summary>
        protected const string columnName_displayTable_QuestionName = "設問";
        protected const string columnName_displayTable_QuestionNameKatakana = "設 問";

        /// <summary>
        /// 選択肢記述欄作成(VBSheetSettingでの参照用)
        /// </summary>
        private const string columnName_displayTable_Choices = "選択肢";
        /// <summary>
        /// 正解記述欄作成(VBSheetSettingでの参照用)
        /// </summary>
        private const string columnName_displayTable_CorrectAnswer = "正解";
        /// <summary>
        /// Holds text rather than a number: one value, or two comma-separated values for
        /// digital-scoring rows.
        /// </summary>
        protected const string columnName_displayTable_Score = "配点";

        /// <summary>
        /// 減点記述欄作成(VBSheetSettingでの参照用)
        /// </summary>
        private const string columnName_displayTable_ScoreDown = "減点";

        /// <summary>
        /// 部分点記述欄作成(VBSheetSettingでの参照用)
        /// </summary>
        private const string columnName_displayTable_PartialScore = "部分点";

        /// <summary>
        /// 採点タイプ記述欄作成(VBSheetSettingでの参照用)
        /// </summary>
        private const string columnName_displayTable_ScoringType = "採点タイプ";

        /// <summary>
        /// グループ記述欄作成(VBSheetSettingでの参照用)
        /// </summary>
        private const string columnName_displayTable_GroupSetting = "グループ設定";

        /// <summary>
        /// 使用採点タイプ記述欄作成(VBSheetSettingでの参照用)
        /// </summary>
        private const string columnName_displayTable_UsableScoringTypes = "使用採点タイプ";

        /// <summary>
        /// 判定記号のテーブル(VBSheetSettingでの参照用)
        /// </summary>
        private const string columnName_displayTable_DecisionSymbols = "DecisionSymbols";

        //QuestionCategory
        private const string tableName_QuestionCategory = "questionCategory";
        /// <summary>
        /// QUESTIONCATEGORYNAME is also the column the constructor adds to the category item
        /// master, so the same constant serves both tables.
        /// </summary>
        private const string columnName_QuestionCategory_Id = "QUESTIONCATEGORYID";
        private const string columnName_QuestionCategory_Parent = "PARENTID";
        private const string columnName_QuestionCategory_CategoryName = "QUESTIONCATEGORYNAME";

        //CategoryChoicesTable
        protected const string tableName_MarkCategoryTable = "MarkCategory";

        /// <summary>
        /// Columns read when copying scoring criteria. OrderNumber holds text and is parsed as a
        /// long when SetScoringCriteriaDataTable sorts the rows.
        /// </summary>
        private const string columnName_ScoringCriteriaTable_ScoringCriteriaID = "ScoringCriteriaID";
        private const string columnName_ScoringCriteriaTable_Text = "Text";
        /// <summary>
        /// Score also names the per-question table that GetPointAllocationPart reads from each
        /// DataSet built by QuestionSettingDsListGetter.
        /// </summary>
        private const string columnName_ScoringCriteriaTable_Score = "Score";
        private const string columnName_ScoringCriteriaTable_OrderNumber = "OrderNumber";

        //BigQuestionSetting
        private const string tableName_BigQuestionSetting = "bigQuestionSetting";
        /// <summary>
        /// The big-question table is a clone of the data unit option table, so these four names
        /// must exist among its columns; only the start and end category columns are added on top.
        /// </summary>
        private const string columnName_bigQuestionSetting_ID = "DATAUNITOPTIONID";
        private const string columnName_bigQuestionSetting_ParentID = "DATAUNITID";
        private const string columnName_bigQuestionSetting_optionName = "DATAUNITOPTIONNAME";
        private const string columnName_bigQuestionSetting_optionValue = "DATAUNITOPTIONTYPE";
        /// <summary>
        /// Prefix of the numbered big-question options: bigQuestion1 pairs with the first range
        /// string from the sheet's bigQuestion settings, bigQuestion2 with the second, and so on.
        /// The same text is the key used to read those settings.
        /// </summary>
        public const string bigQuestion = "bigQuestion";
        private const string columnName_bigQuestionSetting_startCategoryColumnName = "startCategoryColumnName";
        private const string columnName_bigQuestionSetting_endCategoryColumnName = "endCategoryColumnName";
        /// <summary>
        /// Assigned in the constructor before SetPointAllocation runs, which reads it. It is a
        /// public writable field, so replacing it changes the sheet used by later point
        /// calculations.
        /// </summary>
        public SheetInfoEntity sheetInfoEntity;

        //グループ
        private const string tableName_QUESTIONTABLE_GROUPOWNER = "QUESTIONTABLEGROUPOWNER";

        //複数枚時のディスプレイ非表示セッティング
        private const string tableName_MapFrameLessPart = "MapFrameLessPart";

        /// <summary>
        /// Lets Dispose run its work only once.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// The steps run in a fixed order: the raw tables first, then the scoring criteria and
        /// big-question settings that read them, then the item master enriched with category names,
        /// then the display table built from all of these, and last the total score and the
        /// score-row flag, which read the display table and sheetInfoEntity. A query or parse
        /// failure in any step propagates out of the constructor.
        /// </summary>
        public QuestionSettingEntity(string connectionString, long parentId, SheetInfoEntity sheetInfoEntity, string sheetType, Core.BaseDAO.DBType dbType)
        {
            ParentID = parentId;
            ConnectionString = connectionString;
            DbType = dbType;
            PointAllocation = 0;

            // The result only feeds the display table creator at the end of the using block.
            var dataunitEntity = new DataunitEntity(connectionString, Core.BaseDAO.DBType.SQLite);
            bool kamokuIsJikosaiten = dataunitEntity.KamokuIsJikosaitenn(parentId);

            // One Question DAO serves every read below and is disposed when the block ends.
            using (var qDao = new CommonXDAO.Question(connectionString, Core.BaseDAO.DBType.SQLite))
            {
                dataset = new DataSet(GetTableName_displayTable());
                // Each table gets a fixed name so the properties can find it, and CaseSensitive =
                // true makes string comparisons in Select and DataView filters on it
                // case-sensitive.
                var questionCategoryDt = qDao.GetQUESTIONCATEGORY("PARENTID = " + ParentID);
                questionCategoryDt.TableName = tableName_QuestionCategory;
                questionCategoryDt.CaseSensitive = true;
                dataset.Tables.Add(questionCategoryDt);

                var questionDt = qDao.GetQUESTION("PARENTID = " + parentId);
                questionDt.TableName = tableName_QUESTIONTABLE;
                questionDt.CaseSensitive = true;
                dataset.Tables.Add(questionDt);

                // Takes the parent ID as text, unlike the filter strings used for the other
                // tables.
                var questionTableGroupOwnerTable = qDao.GetQUESTIONTABLEGROUPOWNER(parentId.ToString());
                questionTableGroupOwnerTable.TableName = tableName_QUESTIONTABLE_GROUPOWNER;
                questionTableGroupOwnerTable.CaseSensitive = true;
                dataset.Tables.Add(questionTableGroupOwnerTable);

                var questionCategoryItemDt = qDao.GetQUESTIONCATEGORYITEM("PARENTID = " + parentId);
                questionCategoryItemDt.TableName = tableName_QUESTIONCATEGORYITEMTABLE;
                questionCategoryItemDt.CaseSensitive = true;
                dataset.Tables.Add(questionCategoryItemDt);
                
                // The mark category table comes from the sheet info for sheetType rather than from
                // the Question DAO; its rows are what the big-question ranges and the
                // Check...MarkCategory methods look up.
                var categroyChoicesDt = sheetInfoEntity.GetMarkCategoryAndChoicesDt(sheetType, delimiter_Pipe);
                categroyChoicesDt.TableName = tableName_MarkCategoryTable;
                categroyChoicesDt.CaseSensitive = true;
                dataset.Tables.Add(categroyChoicesDt);

                // Needs the question table's SCORINGTYPE and QUESTIONID, so it runs after that
                // table is loaded; it adds one ScoringCriteria{i} table per point-addition or
                // point-deduction question.
                this.SetScoringCriteriaDataTable(questionDt,connectionString);

                // Needs the mark category table already loaded, because the big-question ranges
                // are turned into mark category names.
                this.SetBigQuestionSettingTable(qDao, sheetInfoEntity, sheetType, categroyChoicesDt);

                this.SetQuestionNameType(qDao);

                this.sheetInfoEntity = sheetInfoEntity;

                //カテゴリ項目マスタ
                var questionCategoryItemMaster = qDao.GetQUESTIONCATEGORYITEMMASTER("PARENTID = " + parentId, "QUESTIONCATEGORYID, QUESTIONCATEGORYITEMORDER");
                // Named explicitly because the QuestionCategoryItemMaster property looks it up by
                // this same literal.
                questionCategoryItemMaster.TableName = "QUESTIONCATEGORYITEMMASTER";
                questionCategoryItemMaster.Columns.Add(columnName_QuestionCategory_CategoryName, typeof(string));
                // Copies each category's name onto every master row with that QUESTIONCATEGORYID.
                // Example: category 12 named A gives all master rows with ID 12 the name A; master
                // rows whose ID matches no category keep DBNull. Both IDs go through ToString and
                // long.Parse, so a DBNull ID throws.
                foreach (DataRow dr in this.QuestionCategoryDt.Rows)
                {
                    long catID = long.Parse(dr[GetColumnName_QuestionCategory_Id()].ToString());
                    string catName = dr[GetColumnName_QuestionCategory_CategoryName()].ToString();

                    foreach (DataRow itemDr in questionCategoryItemMaster.Rows)
                    {
                        if (long.Parse(itemDr["QUESTIONCATEGORYID"].ToString()) == catID)
                        {
                            itemDr[columnName_QuestionCategory_CategoryName] = catName;
                        }
                    }
                }
                questionCategoryItemMaster.CaseSensitive = true;
                this.dataset.Tables.Add(questionCategoryItemMaster);

                // Created last, from the tables held in the DataSet, and added under the display
                // table name that DisplayQuestionSettingDt reads.
                this.dataset.Tables.Add(new questionSettingDisplayDtCreator().CreateDisplayDt(this.QuestionDt, categroyChoicesDt, this.QuestionCategoryDt, this.QuestionCategoryItemDt, this.ParentID, sheetType, questionCategoryItemMaster, kamokuIsJikosaiten, sheetInfoEntity));
            }

            // Runs after the using block so it reads the finished display table and big-question
            // table.
            this.SetPointAllocation();
            setIsCreateScoreColumnAndRow();
        }

        /// <summary>
        /// 設問設定の表示テーブルに行があるかで配点の列と行を作成するかを設定する
        /// </summary>
        public void setIsCreateScoreColumnAndRow()
        {
            if (this.DisplayQuestionSettingDt.Rows.Count > 0)
            {
                isCreateScoreColumnAndRow = true;
            }
            else
            {
                isCreateScoreColumnAndRow = false;
            }
        }

        /// <summary>
        /// 採点基準のテーブルを作成する
        /// </summary>
        private void SetScoringCriteriaDataTable(DataTable questionDt, string connectionStringScoringCriteria)
        {
            // Opens its own ScoringCriteriaDAO on the given connection string, separate from the
            // constructor's Question DAO.
            using (CommonXDAO.ScoringCriteriaDAO dao = new CommonXDAO.ScoringCriteriaDAO(connectionStringScoringCriteria))
            {
                foreach (DataRow questionDr in questionDt.Rows)
                {
                    // SCORINGTYPE is read through ToString and int.Parse, so any integer storage
                    // works, but DBNull or empty text throws.
                    ScoringTypeEnum scoringType = (ScoringTypeEnum)int.Parse(questionDr[GetColumnName_QUESTIONTABLE_SCORINGTYPE()].ToString());

                    // Only point-addition and point-deduction questions get a criteria table; for
                    // other types no ScoringCriteria{i} exists and CheckScoringCriteriaTable(i) is
                    // false.
                    if (scoringType == ScoringTypeEnum.pointAddition || scoringType == ScoringTypeEnum.pointDeduction)
                    {
                        // The table name uses the row's position in the question table, not its
                        // QUESTIONID. Example: the third question row gets ScoringCriteria2.
                        int index = questionDt.Rows.IndexOf(questionDr);
                        long questionID = (long)questionDr[GetColumnName_QUESTIONTABLE_QUESTIONID()];
                        var dt = dao.GetScoringCriteria(questionID);
                        if (dt.Rows.Count > 0)
                        {
                            // Sorts numerically on the text OrderNumber column: "1", "10", "2"
                            // become 1, 2, 10, where a text sort would give 1, 10, 2. A
                            // non-numeric or null OrderNumber throws here.
                            DataRow[] rows = dt.AsEnumerable().OrderBy(r => long.Parse(r.Field<string>(GetColumnName_ScoringCriteriaTable_OrderNumber()))).ToArray();
                            // CopyToDataTable returns a new table holding the sorted rows, which
                            // replaces dt.
                            dt = rows.CopyToDataTable();
                            dt.TableName = "ScoringCriteria" + index;
                        }
                        // An empty result is still added under its name, so every question of
                        // these types has a criteria table, possibly with no rows.
                        dt.TableName = "ScoringCriteria" + index;
                        this.dataset.Tables.Add(dt);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the isBigQuestionChoice, answerQuestionCount and perfectScore options as they are,
        /// and keeps bigQuestionN only when the sheet has at least N range settings, adding the
        /// range's first and last mark category names. Any other option row is dropped. The table
        /// is added even when empty, and BigQuestionSetting is built from it.
        /// </summary>
        private void SetBigQuestionSettingTable(CommonXDAO.Question dao, SheetInfoEntity sheetInfoEntity, string sheetType, DataTable categroyChoicesDt)
        {
            var dtOption = dao.GetDataunitOption("DATAUNITID = " + ParentID);
            // Clone copies the option table's schema without rows; only matching options are added
            // below.
            var dt = dtOption.Clone();
            dt.TableName = tableName_BigQuestionSetting;
            dt.Columns.Add(columnName_bigQuestionSetting_startCategoryColumnName);
            dt.Columns.Add(columnName_bigQuestionSetting_endCategoryColumnName);

            // 「大問の設定」の値を取得
            var sheetRow = sheetInfoEntity.GetSheet(sheetType);
            // The sheet row's ID is narrowed to int for the lookup; element i of the returned
            // settings pairs with option bigQuestion(i+1).
            long maxID = sheetRow.Field<long>("ID");
            string[] bigQuestionSetting = sheetInfoEntity.GetOptionValueOrderByOptionValueID(Enums.Attribute.Sheet, (int)maxID, bigQuestion);

            foreach (DataRow optionDr in dtOption.Rows)
            {
                // A row is created for every option but added only when one of the branches below
                // matches.
                DataRow destDr = dt.NewRow();

                string optionName = (string)optionDr[DataunitEntity.GetColumnName_OptionTable_OptionName()];
                switch (optionName)
                {
                    case "isBigQuestionChoice":
                    case "answerQuestionCount":
                    case "perfectScore":
                        destDr[columnName_bigQuestionSetting_ID] = optionDr[DataunitEntity.GetColumnName_OptionTable_ID()];
                        destDr[columnName_bigQuestionSetting_optionName] = optionDr[DataunitEntity.GetColumnName_OptionTable_OptionName()];
                        destDr[columnName_bigQuestionSetting_optionValue] = optionDr[DataunitEntity.GetColumnName_OptionTable_OptionValue()];
                        destDr[columnName_bigQuestionSetting_ParentID] = optionDr[DataunitEntity.GetColumnName_OptionTable_ParentID()];
                        dt.Rows.Add(destDr);
                        break;
                    default:
                        for (int iSetting = 0; iSetting < bigQuestionSetting.Length; iSetting++)
                        {
                            // Example: with three range strings, bigQuestion1 to bigQuestion3 are
                            // kept and bigQuestion4 is dropped.
                            if (optionName == bigQuestion + (iSetting + 1))
                            {
                                destDr[columnName_bigQuestionSetting_ID] = optionDr[DataunitEntity.GetColumnName_OptionTable_ID()];
                                destDr[columnName_bigQuestionSetting_optionName] = optionDr[DataunitEntity.GetColumnName_OptionTable_OptionName()];
                                destDr[columnName_bigQuestionSetting_optionValue] = optionDr[DataunitEntity.GetColumnName_OptionTable_OptionValue()];
                                destDr[columnName_bigQuestionSetting_ParentID] = optionDr[DataunitEntity.GetColumnName_OptionTable_ParentID()];
                                // A range string is "start-end" with 1-based mark category
                                // numbers; a string without '-' or with non-numeric parts throws.
                                var startEndCategoryNumbers = bigQuestionSetting[iSetting].Split('-');

                                // Converts to 0-based row indexes. Example: "3-5" reads rows 2 and
                                // 4 of the mark category table and stores their category names; a
                                // number beyond the table's rows throws.
                                int startCategoryNumber = int.Parse(startEndCategoryNumbers[0]) - 1;
                                int endCategoryNumber = int.Parse(startEndCategoryNumbers[1]) - 1;

                                destDr[columnName_bigQuestionSetting_startCategoryColumnName] = categroyChoicesDt.Rows[startCategoryNumber][SheetInfoEntity.GetColumnName_MarkCategoryAndChoicesDt_MarkCategoryName()];
                                destDr[columnName_bigQuestionSetting_endCategoryColumnName] = categroyChoicesDt.Rows[endCategoryNumber][SheetInfoEntity.GetColumnName_MarkCategoryAndChoicesDt_MarkCategoryName()];

                                dt.Rows.Add(destDr);
                                // Stops at the first match; the outer break then leaves the
                                // switch.
                                break;
                            }
                        }
                        break;
                }
            }


            this.dataset.Tables.Add(dt);

            BigQuestionSetting = new BigQuestionSetting(dt, categroyChoicesDt);
        }

        /// <summary>
        /// Public and takes the caller's DAO, so it can be rerun on its own. The option value must
        /// parse as an int, and the first matching row wins.
        /// </summary>
        public void SetQuestionNameType(CommonXDAO.Question dao)
        {
            var dtOption = dao.GetDataunitOption("DATAUNITID = " + ParentID + " AND DATAUNITOPTIONNAME = 'questionNameType'");
            if (dtOption.Rows.Count > 0)
            {
                this.questionNameType = (QuestionNameConverter.QuestionNameTypeEnum)int.Parse(dtOption.Rows[0][DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString());
            }
            else
            {
                this.questionNameType = QuestionNameConverter.QuestionNameTypeEnum.番号;
            }
        }

        /// <summary>
        /// 採点基準のテーブルを保存する
        /// </summary>
        /// <param name="connectionString">接続文字列</param>
        public void SaveScoringCriteriaDataTable(string connectionString)
        {
            // Saves only criteria tables whose index matches a current question row: row i's
            // QUESTIONID is paired with ScoringCriteria{i}. Each table is passed as it is,
            // including rows marked Deleted.
            DataTable questionDt = this.dataset.Tables[tableName_QUESTIONTABLE];
            using (CommonXDAO.ScoringCriteriaDAO dao = new CommonXDAO.ScoringCriteriaDAO(connectionString))
            {
                foreach (DataRow questionDr in questionDt.Rows)
                {
                    int index = questionDt.Rows.IndexOf(questionDr);
                    long questionID = (long)questionDr[GetColumnName_QUESTIONTABLE_QUESTIONID()];
                    string tableName = GetTableName_ScoringCriteriaTable(index);
                    if (this.dataset.Tables.Contains(tableName))
                    {
                        DataTable dt = this.dataset.Tables[tableName];
                        dao.SaveScoringCriteria(dt, questionID, false);
                    }
                }
            }
        }

        /// <summary>
        /// カテゴリ、カテゴリ項目、設問を他教科情報からコピーする
        /// </summary>
        public static void Copy(string connectionString, long sourceParentID, Core.BaseDAO.DBType dbType, long destParentID, bool copyCategory, bool copyQuestion)
        {
            // With both flags, copyCategoryAndQuestion runs so category links can take both new
            // category IDs and new question IDs; with a single flag only that helper runs and
            // QUESTIONCATEGORYITEMTABLE rows are not copied. With neither flag nothing is written.
            // The dbType argument is not used; the DAO is opened with SQLite.
            using (var dao = new CommonXDAO.Question(connectionString, Core.BaseDAO.DBType.SQLite))
            {
                if (copyCategory & copyQuestion)
                {
                    copyCategoryAndQuestion(sourceParentID, destParentID, dao, connectionString);
                    return;
                }
                if (copyCategory)
                {
                    QuestionSettingEntity.copyCategory(sourceParentID, destParentID, dao);
                }
                if (copyQuestion)
                {
                    QuestionSettingEntity.copyQuestion(sourceParentID, destParentID, dao, connectionString);
                }
            }
        }

        /// <summary>
        /// カテゴリ、カテゴリ項目、設問を他教科情報からコピーする
        /// </summary>
        public static void Copy(string connectionString, long sourceParentID, Core.BaseDAO.DBType dbType, long destParentID)
        {
            // Copies categories, questions and the question-to-item links in one pass, but not the
            // category item master, scoring criteria, scorers or groups. Rows are copied field by
            // field with PARENTID set to destParentID, then category and question IDs are
            // renumbered, the links remapped, and the three tables written.
            using (var dao = new CommonXDAO.Question(connectionString, Core.BaseDAO.DBType.SQLite))
            {
                var categoryItemDt = dao.GetQUESTIONCATEGORYITEM("PARENTID = " + sourceParentID);
                categoryItemDt.TableName = tableName_QUESTIONCATEGORYITEMTABLE;
                var qrowDt = dao.GetQUESTIONCATEGORY("PARENTID = " + sourceParentID);
                qrowDt.TableName = tableName_QuestionCategory;
                var questionDt = dao.GetQUESTION("PARENTID = " + sourceParentID);
                questionDt.TableName = tableName_QUESTIONTABLE;

                // Clone gives empty tables with the source schema, so the source rows stay
                // unchanged and the copies are new rows.
                var copiedCategoryItemDt = categoryItemDt.Clone();
                var copiedQrowDt = qrowDt.Clone();
                var copiedquestionDt = questionDt.Clone();

                foreach (DataRow dr in categoryItemDt.Rows)
                {
                    DataRow copiedDr = copiedCategoryItemDt.NewRow();
                    foreach (DataColumn dc in categoryItemDt.Columns)
                    {
                        copiedDr[dc.ColumnName] = dr[dc.ColumnName];
                    }
                    copiedDr["PARENTID"] = destParentID;
                    // The link row's own ID is cleared rather than renumbered, unlike category and
                    // question IDs.
                    copiedDr["QUESTIONCATEGORYITEMID"] = DBNull.Value;

                    copiedCategoryItemDt.Rows.Add(copiedDr);
                }

                foreach (DataRow dr in qrowDt.Rows)
                {
                    DataRow copiedDr = copiedQrowDt.NewRow();
                    foreach (DataColumn dc in qrowDt.Columns)
                    {
                        copiedDr[dc.ColumnName] = dr[dc.ColumnName];
                    }
                    copiedDr["PARENTID"] = destParentID;

                    copiedQrowDt.Rows.Add(copiedDr);
                }

                foreach (DataRow dr in questionDt.Rows)
                {
                    DataRow copiedDr = copiedquestionDt.NewRow();
                    foreach (DataColumn dc in questionDt.Columns)
                    {
                        copiedDr[dc.ColumnName] = dr[dc.ColumnName];
                    }
                    copiedDr["PARENTID"] = destParentID;

                    copiedquestionDt.Rows.Add(copiedDr);
                }

                //Max +1を反映					
                long maxQrowID = dao.GetMaxIDQUESTIONCATEGORY() + 1;
                // New IDs start one past the database maximum and rise by one per row. Example:
                // maximum 40 and source categories 7 and 9 give 41 and 42, and every link row that
                // pointed at 7 now points at 41.
                foreach (DataRow copiedDr in copiedQrowDt.Rows)
                {
                    // The old ID is read before it is overwritten, because it is the key for
                    // finding the link rows to remap.
                    long qrowID = long.Parse(copiedDr["QUESTIONCATEGORYID"].ToString());
                    //3.QRowIdテーブル
                    copiedDr["QUESTIONCATEGORYID"] = maxQrowID;

                    //2.QRowItemtable
                    foreach (DataRow subItemDr in copiedCategoryItemDt.Rows)
                    {
                        long subQrowID = long.Parse(subItemDr["QUESTIONCATEGORYID"].ToString());
                        if (qrowID == subQrowID)
                        {
                            subItemDr["QUESTIONCATEGORYID"] = maxQrowID;
                        }
                    }

                    maxQrowID++;
                }

                //Max +1を反映
                long maxQuestionID = dao.GetMaxIDQUESTION() + 1;
                // Same scheme for questions. Example: maximum 300 and source questions 5 and 6
                // become 301 and 302, and link rows follow them.
                foreach (DataRow copiedDr in copiedquestionDt.Rows)
                {
                    long questionID = long.Parse(copiedDr["QUESTIONID"].ToString());
                    //1.設問テーブル
                    copiedDr["QUESTIONID"] = maxQuestionID;

                    //2.QRowItemtable
                    foreach (DataRow itemDr in copiedCategoryItemDt.Rows)
                    {
                        long itemQuestionID = long.Parse(itemDr["QUESTIONID"].ToString());
                        if (questionID == itemQuestionID)
                        {
                            itemDr["QUESTIONID"] = maxQuestionID;
                        }
                    }

                    maxQuestionID++;
                }

                // Categories and questions are written before the link rows that refer to their
                // new IDs.
                dao.UpdateQUESTIONCATEGORY(copiedQrowDt);
                dao.UpdateQUESTION(copiedquestionDt);
                dao.UpdateQUESTIONCATEGORYITEM(copiedCategoryItemDt);
            }
        }

        /// <summary>
        /// Copies categories and the category item master to destParentID. Category IDs are
        /// renumbered from the database maximum plus one and master rows follow their category;
        /// master IDs are then renumbered on their own. Question links are not copied.
        /// </summary>
        private static void copyCategory(long sourceParentID, long destParentID, CommonXDAO.Question dao)
        {
            var qrowDt = dao.GetQUESTIONCATEGORY("PARENTID = " + sourceParentID);
            qrowDt.TableName = tableName_QuestionCategory;
            // カテゴリ項目マスタ
            DataTable categoryItemMaster = dao.GetQUESTIONCATEGORYITEMMASTER("PARENTID = " + sourceParentID);
            categoryItemMaster.TableName = "QUESTIONCATEGORYITEMMASTER";

            var copiedQrowDt = qrowDt.Clone();
            var copiedCategoryItemMaster = categoryItemMaster.Clone();

            foreach (DataRow dr in qrowDt.Rows)
            {
                DataRow copiedDr = copiedQrowDt.NewRow();
                foreach (DataColumn dc in qrowDt.Columns)
                {
                    copiedDr[dc.ColumnName] = dr[dc.ColumnName];
                }
                copiedDr["PARENTID"] = destParentID;

                copiedQrowDt.Rows.Add(copiedDr);
            }
            foreach (DataRow dr in categoryItemMaster.Rows)
            {
                DataRow copiedDr = copiedCategoryItemMaster.NewRow();
                foreach (DataColumn dc in categoryItemMaster.Columns)
                {
                    copiedDr[dc.ColumnName] = dr[dc.ColumnName];
                }
                copiedDr["PARENTID"] = destParentID;

                copiedCategoryItemMaster.Rows.Add(copiedDr);
            }

            //Max +1を反映					
            long maxCategoryID = dao.GetMaxIDQUESTIONCATEGORY() + 1;
            foreach (DataRow copiedDr in copiedQrowDt.Rows)
            {
                long ID = long.Parse(copiedDr["QUESTIONCATEGORYID"].ToString());
                //3.QRowIdテーブル
                copiedDr["QUESTIONCATEGORYID"] = maxCategoryID;

                //2.CategoryItemMaster
                foreach (DataRow masterDr in copiedCategoryItemMaster.Rows)
                {
                    long masterID = long.Parse(masterDr["QUESTIONCATEGORYID"].ToString());
                    if (ID == masterID)
                    {
                        masterDr["QUESTIONCATEGORYID"] = maxCategoryID;
                    }
                }

                maxCategoryID++;
            }

            //Max +1を反映
            long maxCategoryMasterID = dao.GetMaxIDQUESTIONCATEGORYITEMMASTER() + 1;
            // Master IDs are assigned in row order. Example: maximum 80 and three master rows give
            // 81, 82 and 83.
            foreach (DataRow masterDr in copiedCategoryItemMaster.Rows)
            {
                masterDr["QUESTIONCATEGORYITEMMASTERID"] = maxCategoryMasterID;
                maxCategoryMasterID++;
            }

            dao.UpdateQUESTIONCATEGORY(copiedQrowDt);
            dao.UpdateQUESTIONCATEGORYITEMMASTER(copiedCategoryItemMaster);
        }

        /// <summary>
        /// Copies questions to destParentID with new IDs from the database maximum plus one, then
        /// their scoring criteria, scorer rows and groups, which all need the new question IDs, and
        /// writes the questions last. Category links are not touched.
        /// </summary>
        private static void copyQuestion(long sourceParentID, long destParentID, CommonXDAO.Question dao, string connectionString)
        {
            var questionDt = dao.GetQUESTION("PARENTID = " + sourceParentID);
            questionDt.TableName = tableName_QUESTIONTABLE;
            var copiedquestionDt = questionDt.Clone();

            foreach (DataRow dr in questionDt.Rows)
            {
                DataRow copiedDr = copiedquestionDt.NewRow();
                foreach (DataColumn dc in questionDt.Columns)
                {
                    copiedDr[dc.ColumnName] = dr[dc.ColumnName];
                }
                copiedDr["PARENTID"] = destParentID;

                copiedquestionDt.Rows.Add(copiedDr);
            }

            //Max +1を反映
            long maxQuestionID = dao.GetMaxIDQUESTION() + 1;
            // Rows keep source order while their IDs are replaced; copyScoringCriteria and the
            // scorer loop rely on that to pair source row i with copied row i.
            foreach (DataRow copiedDr in copiedquestionDt.Rows)
            {
                long questionID = long.Parse(copiedDr["QUESTIONID"].ToString());

                //1.設問テーブル
                copiedDr["QUESTIONID"] = maxQuestionID;

                maxQuestionID++;
            }

            //採点基準
            copyScoringCriteria(questionDt, copiedquestionDt, connectionString);

            // 判定希望
            var questionScorerTable = dao.GetQUESTIONSCORER(sourceParentID);
            // Only the table name is changed; the scorer rows are copied whole with the new
            // parent.
            questionScorerTable.TableName = tableName_QUESTIONSCORERTABLE;
            if (questionScorerTable.Rows.Count > 0)
            {
                var copiedquestionScorerTable = questionScorerTable.Clone();
                foreach (DataRow dr in questionScorerTable.Rows)
                {
                    DataRow copiedDr = copiedquestionScorerTable.NewRow();
                    foreach (DataColumn dc in questionScorerTable.Columns)
                    {
                        copiedDr[dc.ColumnName] = dr[dc.ColumnName];
                    }
                    copiedDr["PARENTID"] = destParentID;

                    copiedquestionScorerTable.Rows.Add(copiedDr);
                }
                // Each copied scorer row gets a fresh QUESTIONSCORERID and the QUESTIONID of the
                // copied question at the same position. Example: maximum 10 gives scorer IDs 11,
                // 12 and so on, and scorer row 0 points to copied question row 0.
                long maxScorerID = dao.GetMaxIDQUESTIONSCORER() + 1;
                for (int ii = 0; ii < copiedquestionScorerTable.Rows.Count; ii++)
                {
                    copiedquestionScorerTable.Rows[ii]["QUESTIONSCORERID"] = maxScorerID;
                    copiedquestionScorerTable.Rows[ii]["QUESTIONID"] = copiedquestionDt.Rows[ii]["QUESTIONID"].ToString();
                    maxScorerID++;
                }
                dao.UpdateQUESTIONSCORER(copiedquestionScorerTable);
            }

            // グループ
            var questionTableGroupOwnerTable = dao.GetQUESTIONTABLEGROUPOWNER(sourceParentID.ToString());
            // Each copied group row gets a new GROUPID from the maximum plus one; a run of
            // adjacent rows with the same source GROUPOWNERID shares the GROUPID of the run's
            // first row as its new GROUPOWNERID.
            if (questionTableGroupOwnerTable.Rows.Count > 0)
            {
                var copiedquestionTableGroupOwnerTable = questionTableGroupOwnerTable.Clone();
                copiedquestionTableGroupOwnerTable.TableName = tableName_QUESTIONTABLE_GROUPOWNER;

                // Example: maximum 100 and source owners 5, 5, 8 give GROUPIDs 101, 102, 103 and
                // GROUPOWNERIDs 101, 101, 103. An owner that reappears after a different one
                // starts a new group.
                var maxGroupOwnerID = dao.GetMaxIDQUESTIONTABLEGROUPOWNER() + 1;
                var newGroupID = maxGroupOwnerID;
                var groupOwnerID = int.Parse(questionTableGroupOwnerTable.Rows[0]["GROUPOWNERID"].ToString());

                foreach (DataRow dr in questionTableGroupOwnerTable.Rows)
                {
                    var copiedDr = copiedquestionTableGroupOwnerTable.NewRow();
                    foreach (DataColumn dc in questionTableGroupOwnerTable.Columns)
                    {
                        copiedDr[dc.ColumnName] = dr[dc.ColumnName];
                    }
                    copiedDr["PARENTID"] = destParentID;
                    copiedDr["GROUPID"] = maxGroupOwnerID;
                    if (groupOwnerID != int.Parse(dr["GROUPOWNERID"].ToString()))
                    {
                        newGroupID = maxGroupOwnerID;
                        groupOwnerID = int.Parse(dr["GROUPOWNERID"].ToString());
                    }
                    copiedDr["GROUPOWNERID"] = newGroupID;

                    // GroupOwner
                    DataRow ownerQuestionDr = copiedquestionDt.AsEnumerable().Where(r => r.Field<string>(columnName_QUESTIONTABLE_QUESTIONNAME) == copiedDr.Field<string>(columnName_QUESTIONTABLE_QUESTIONNAME)).FirstOrDefault();
                    // The group row is linked to the copied question with the same QUESTIONNAME;
                    // the first such question is taken.
                    copiedDr["QUESTIONID"] = ownerQuestionDr["QUESTIONID"];

                    copiedquestionTableGroupOwnerTable.Rows.Add(copiedDr);

                    maxGroupOwnerID++;
                }

                dao.UpdateQUESTIONTABLEGROUPOWNER(copiedquestionTableGroupOwnerTable);
            }

            // Questions are written after the scorer and group rows that refer to their new IDs.
            dao.UpdateQUESTION(copiedquestionDt);
        }

        /// <summary>
        /// Pairs source question row i with copied question row i, so both tables must be in the
        /// same order. Only point-addition and point-deduction questions have criteria copied; each
        /// criterion's text, score and order go into a new row, leaving its ID column unset, and
        /// are saved under the new question ID.
        /// </summary>
        private static void copyScoringCriteria(DataTable sourceQuestionDt, DataTable destQuestionDt, string connectionString)
        {
            using (CommonXDAO.ScoringCriteriaDAO dao = new CommonXDAO.ScoringCriteriaDAO(connectionString))
            {
                for (int i = 0; i < sourceQuestionDt.Rows.Count; i++)
                {
                    ScoringTypeEnum scoringType = (ScoringTypeEnum)int.Parse(sourceQuestionDt.Rows[i][GetColumnName_QUESTIONTABLE_SCORINGTYPE()].ToString());

                    if (scoringType == ScoringTypeEnum.pointAddition || scoringType == ScoringTypeEnum.pointDeduction)
                    {
                        long sourceQuestionID = (long)sourceQuestionDt.Rows[i][GetColumnName_QUESTIONTABLE_QUESTIONID()];
                        var sourceScoringCriteriaTable = dao.GetScoringCriteria(sourceQuestionID);

                        // コピー用テーブルを新たに作ることによって、コピー元とコピー先が連動しないようにする
                        var copiedScoringCriteriaTable = sourceScoringCriteriaTable.Clone();
                        foreach (DataRow sourceRow in sourceScoringCriteriaTable.Rows)
                        {
                            DataRow copiedRow = copiedScoringCriteriaTable.NewRow();
                            copiedRow[columnName_ScoringCriteriaTable_Text] = sourceRow[columnName_ScoringCriteriaTable_Text];
                            copiedRow[columnName_ScoringCriteriaTable_Score] = sourceRow[columnName_ScoringCriteriaTable_Score];
                            copiedRow[columnName_ScoringCriteriaTable_OrderNumber] = sourceRow[columnName_ScoringCriteriaTable_OrderNumber];
                            copiedScoringCriteriaTable.Rows.Add(copiedRow);
                        }

                        long destQuestionID = (long)destQuestionDt.Rows[i][GetColumnName_QUESTIONTABLE_QUESTIONID()];
                        dao.SaveScoringCriteria(copiedScoringCriteriaTable, destQuestionID, false);
                    }
                }
            }
        }

        /// <summary>
        /// Does what copyCategory and copyQuestion do together and also copies the question-to-item
        /// links, so a link row gets both its new category ID and its new question ID. Category IDs
        /// are remapped in the master and the links before master IDs and question IDs are
        /// renumbered; scoring criteria, scorers and groups are copied as in copyQuestion.
        /// </summary>
        private static void copyCategoryAndQuestion(long sourceParentID, long destParentID, CommonXDAO.Question dao, string connectionString)
        {
            var categoryItemDt = dao.GetQUESTIONCATEGORYITEM("PARENTID = " + sourceParentID);
            categoryItemDt.TableName = tableName_QUESTIONCATEGORYITEMTABLE;
            var qrowDt = dao.GetQUESTIONCATEGORY("PARENTID = " + sourceParentID);
            qrowDt.TableName = tableName_QuestionCategory;
            var questionDt = dao.GetQUESTION("PARENTID = " + sourceParentID);
            questionDt.TableName = tableName_QUESTIONTABLE;
            // カテゴリ項目マスタ
            DataTable categoryItemMaster = dao.GetQUESTIONCATEGORYITEMMASTER("PARENTID = " + sourceParentID);
            categoryItemMaster.TableName = "QUESTIONCATEGORYITEMMASTER";

            var copiedCategoryItemDt = categoryItemDt.Clone();
            var copiedQrowDt = qrowDt.Clone();
            var copiedquestionDt = questionDt.Clone();
            var copiedCategoryItemMaster = categoryItemMaster.Clone();

            foreach (DataRow dr in qrowDt.Rows)
            {
                DataRow copiedDr = copiedQrowDt.NewRow();
                foreach (DataColumn dc in qrowDt.Columns)
                {
                    copiedDr[dc.ColumnName] = dr[dc.ColumnName];
                }
                copiedDr["PARENTID"] = destParentID;

                copiedQrowDt.Rows.Add(copiedDr);
            }
            foreach (DataRow dr in categoryItemMaster.Rows)
            {
                DataRow copiedDr = copiedCategoryItemMaster.NewRow();
                foreach (DataColumn dc in categoryItemMaster.Columns)
                {
                    copiedDr[dc.ColumnName] = dr[dc.ColumnName];
                }
                copiedDr["PARENTID"] = destParentID;

                copiedCategoryItemMaster.Rows.Add(copiedDr);
            }

            foreach (DataRow dr in categoryItemDt.Rows)
            {
                DataRow copiedDr = copiedCategoryItemDt.NewRow();
                foreach (DataColumn dc in categoryItemDt.Columns)
                {
                    copiedDr[dc.ColumnName] = dr[dc.ColumnName];
                }
                copiedDr["PARENTID"] = destParentID;
                copiedDr["QUESTIONCATEGORYITEMID"] = DBNull.Value;

                copiedCategoryItemDt.Rows.Add(copiedDr);
            }

            foreach (DataRow dr in questionDt.Rows)
            {
                DataRow copiedDr = copiedquestionDt.NewRow();
                foreach (DataColumn dc in questionDt.Columns)
                {
                    copiedDr[dc.ColumnName] = dr[dc.ColumnName];
                }
                copiedDr["PARENTID"] = destParentID;

                copiedquestionDt.Rows.Add(copiedDr);
            }

            //カテゴリ：Max +1を反映					
            long maxQrowID = dao.GetMaxIDQUESTIONCATEGORY() + 1;
            // The old category ID is read first, then every master row and link row carrying it is
            // moved to the new ID. Example: maximum 40 with source category 7 first gives 41 in
            // the category, master and link rows.
            foreach (DataRow copiedDr in copiedQrowDt.Rows)
            {
                long qrowID = long.Parse(copiedDr["QUESTIONCATEGORYID"].ToString());

                //3.QRowIdテーブル
                copiedDr["QUESTIONCATEGORYID"] = maxQrowID;

                //2.CategoryItemMaster
                foreach (DataRow masterDr in copiedCategoryItemMaster.Rows)
                {
                    long masterID = long.Parse(masterDr["QUESTIONCATEGORYID"].ToString());
                    if (qrowID == masterID)
                    {
                        masterDr["QUESTIONCATEGORYID"] = maxQrowID;
                    }
                }

                //4.QRowItemtable
                foreach (DataRow subItemDr in copiedCategoryItemDt.Rows)
                {
                    long subQrowID = long.Parse(subItemDr["QUESTIONCATEGORYID"].ToString());
                    if (qrowID == subQrowID)
                    {
                        subItemDr["QUESTIONCATEGORYID"] = maxQrowID;
                    }
                }

                maxQrowID++;
            }

            //カテゴリ項目：Max +1を反映
            long maxCategoryMasterID = dao.GetMaxIDQUESTIONCATEGORYITEMMASTER() + 1;
            foreach (DataRow masterDr in copiedCategoryItemMaster.Rows)
            {
                masterDr["QUESTIONCATEGORYITEMMASTERID"] = maxCategoryMasterID;
                maxCategoryMasterID++;
            }


            //設問：Max +1を反映
            long maxQuestionID = dao.GetMaxIDQUESTION() + 1;
            // Example: maximum 300 gives the first copied question 301, and each link row pointing
            // at its old ID now points at 301.
            foreach (DataRow copiedDr in copiedquestionDt.Rows)
            {
                long questionID = long.Parse(copiedDr["QUESTIONID"].ToString());
                //1.設問テーブル
                copiedDr["QUESTIONID"] = maxQuestionID;

                //2.QRowItemtable
                foreach (DataRow itemDr in copiedCategoryItemDt.Rows)
                {
                    long itemQuestionID = long.Parse(itemDr["QUESTIONID"].ToString());
                    if (questionID == itemQuestionID)
                    {
                        itemDr["QUESTIONID"] = maxQuestionID;
                    }
                }
                maxQuestionID++;
            }

            copyScoringCriteria(questionDt, copiedquestionDt, connectionString);

            // 判定希望
            var questionScorerTable = dao.GetQUESTIONSCORER(sourceParentID);
            questionScorerTable.TableName = tableName_QUESTIONSCORERTABLE;
            if (questionScorerTable.Rows.Count > 0)
            {
                var copiedquestionScorerTable = questionScorerTable.Clone();
                foreach (DataRow dr in questionScorerTable.Rows)
                {
                    DataRow copiedDr = copiedquestionScorerTable.NewRow();
                    foreach (DataColumn dc in questionScorerTable.Columns)
                    {
                        copiedDr[dc.ColumnName] = dr[dc.ColumnName];
                    }
                    copiedDr["PARENTID"] = destParentID;

                    copiedquestionScorerTable.Rows.Add(copiedDr);
                }
                long maxScorerID = dao.GetMaxIDQUESTIONSCORER() + 1;
                for (int index = 0; index < copiedquestionScorerTable.Rows.Count; index++)
                {
                    copiedquestionScorerTable.Rows[index]["QUESTIONSCORERID"] = maxScorerID;
                    copiedquestionScorerTable.Rows[index]["QUESTIONID"] = copiedquestionDt.Rows[index]["QUESTIONID"].ToString();
                    maxScorerID++;
                }
                dao.UpdateQUESTIONSCORER(copiedquestionScorerTable);
            }

            // グループ
            var questionTableGroupOwnerTable = dao.GetQUESTIONTABLEGROUPOWNER(sourceParentID.ToString());
            if (questionTableGroupOwnerTable.Rows.Count > 0)
            {
                var copiedquestionTableGroupOwnerTable = questionTableGroupOwnerTable.Clone();
                copiedquestionTableGroupOwnerTable.TableName = tableName_QUESTIONTABLE_GROUPOWNER;

                var maxGroupOwnerID = dao.GetMaxIDQUESTIONTABLEGROUPOWNER() + 1;
                var newGroupOwnerID = maxGroupOwnerID;
                var groupOwnerID = int.Parse(questionTableGroupOwnerTable.Rows[0]["GROUPOWNERID"].ToString());
                
                foreach (DataRow dr in questionTableGroupOwnerTable.Rows)
                {
                    var copiedDr = copiedquestionTableGroupOwnerTable.NewRow();
                    foreach (DataColumn dc in questionTableGroupOwnerTable.Columns)
                    {
                        copiedDr[dc.ColumnName] = dr[dc.ColumnName];
                    }
                    copiedDr["PARENTID"] = destParentID;
                    copiedDr["GROUPID"] = maxGroupOwnerID;
                    if (groupOwnerID != int.Parse(dr["GROUPOWNERID"].ToString()))
                    {
                        newGroupOwnerID = maxGroupOwnerID;
                        groupOwnerID = int.Parse(dr["GROUPOWNERID"].ToString());
                    }
                    copiedDr["GROUPOWNERID"] = newGroupOwnerID;

                    // GroupOwner
                    DataRow ownerQuestionDr = null;
                    foreach (DataRow r in copiedquestionDt.Rows)
                    {
                        if (r[columnName_QUESTIONTABLE_QUESTIONNAME].ToString() == copiedDr[columnName_QUESTIONTABLE_QUESTIONNAME].ToString())
                        {
                            ownerQuestionDr = r;
                            break;
                        }
                    }

                    copiedDr["QUESTIONID"] = ownerQuestionDr["QUESTIONID"];
                    copiedquestionTableGroupOwnerTable.Rows.Add(copiedDr);

                    maxGroupOwnerID++;
                }

                dao.UpdateQUESTIONTABLEGROUPOWNER(copiedquestionTableGroupOwnerTable);
            }

            // Written last, after scorers and groups: categories, then the master, then questions,
            // then the links that refer to both.
            dao.UpdateQUESTIONCATEGORY(copiedQrowDt);
            dao.UpdateQUESTIONCATEGORYITEMMASTER(copiedCategoryItemMaster);
            dao.UpdateQUESTION(copiedquestionDt);
            dao.UpdateQUESTIONCATEGORYITEM(copiedCategoryItemDt);
        }


        /// <summary>
        /// カテゴリ項目としてユーザーが入力した項目名のリストを取得する
        /// </summary>
        public List<string> GetQuestionCategoryNameList()
        {
            // Rows marked Deleted are skipped because reading their fields throws; they stay in
            // Rows until changes are accepted.
            var categoryNameList = new List<string>();
            for (int i = 0; i < this.QuestionCategoryDt.Rows.Count; i++)
            {
                var qRow = this.QuestionCategoryDt.Rows[i];
                if (qRow.RowState == DataRowState.Deleted) continue;
                categoryNameList.Add(qRow[columnName_QuestionCategory_CategoryName].ToString());
            }
            return categoryNameList;
        }

        /// <summary>
        /// 指定したカテゴリのカテゴリ項目リストを取得する
        /// </summary>
        /// <param name="questionCategoryName">カテゴリ名</param>
        /// <returns></returns>
        public List<string> GetQuestionCategoryItemNamelist(string questionCategoryName)
        {
            // Lists the master's non-empty, trimmed item names for the category and keeps only
            // those some display row uses in the category's column. Example: items A, B, C with
            // display rows using A and C give [A, C]. The display table must have a column named
            // after the category.
            var categoryItemNameList = new List<string>();
            foreach (DataRow dr in this.QuestionCategoryItemMaster.Rows)
            {
                var qCategoryName = dr[columnName_QuestionCategory_CategoryName].ToString();
                string cItemName = dr[columnName_QUESTIONCATEGORYITEMTABLE_QUESTIONCATEGORYITEMNAME].ToString().Trim();
                if (!String.IsNullOrEmpty(cItemName) && qCategoryName == questionCategoryName)
                {
                    if (this.DisplayQuestionSettingDt.AsEnumerable().Any<DataRow>(row => row[questionCategoryName].ToString() == cItemName))
                    {
                        categoryItemNameList.Add(cItemName);
                    }
                }
            }

            return categoryItemNameList;
        }


        public DataTable GetCategoryDtByCategoryName(string categoryName)
        {
            // Returns a clone holding at most the first current row with that name; quotes are
            // doubled for the filter, so A'B becomes 'A''B'. An unknown name gives an empty table
            // with the category schema.
            var dt = this.QuestionCategoryDt.Clone();
            using (DataView dv = new DataView(this.QuestionCategoryDt, "[QUESTIONCATEGORYNAME] = '" + categoryName.Replace("'", "''") + "'", "", DataViewRowState.CurrentRows))
            {
                if (dv.Count > 0)
                {
                    dt.ImportRow(dv[0].Row);
                }
            }

            return dt;
        }

        /// <summary>
        /// 合計点を再計算する
        /// </summary>
        public void ResetPointAllocation()
        {
            this.PointAllocation = 0;
            this.SetPointAllocation();
        }

        /// <summary>
        /// 合計点を計算する
        /// </summary>
        private void SetPointAllocation()
        {
            // Gets one DataSet per question from QuestionSettingDsListGetter. When the
            // big-question table has a perfectScore row its value becomes the total and nothing is
            // summed; otherwise each question's maximum from GetPointAllocationPart is added
            // unless its first mark category has a 免除科目 option. Example: questions worth 5 and 3,
            // the second exempt, give 5.
            var list = new QuestionSettingDsListGetter().GetQuestionSettingDsList(this.DisplayQuestionSettingDt, this.GetQuestionCategoryNameList());

            // The sheet's DataSet is copied and only its OptionValue table is read.
            var appliedSheetDs = this.sheetInfoEntity.CopyDataSet();
            var optionValueDt = appliedSheetDs.Tables["OptionValue"];

            // The constructor always adds the big-question table, so in practice this branch turns
            // on whether a perfectScore row exists; without one the loop finds nothing and the sum
            // below runs.
            if (dataset.Tables.Contains(tableName_BigQuestionSetting))
            {
                // 大問点モードがONなら満点を大問の設定から取得する

                var bigQuestionSettingDt = dataset.Tables[tableName_BigQuestionSetting];
                foreach (DataRow optionDr in bigQuestionSettingDt.Rows)
                {
                    var optionName = (string)optionDr[DataunitEntity.GetColumnName_OptionTable_OptionName()];
                    if (optionName == "perfectScore")
                    {
                        this.PointAllocation = decimal.Parse(optionDr[DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString());
                        return;
                    }
                }
            }
            foreach (var qSetDs in list)
            {
                // 免除科目の設問はスキップ
                DataTable dt = qSetDs.Tables["設問名"];
                // The first cell of the 設問名 table is the name used to look up the question's mark
                // category IDs.
                string categoryQuestionName = dt.Rows[0][0].ToString();
                var categoryIDs = this.sheetInfoEntity.getMarkCategoryIDs(categoryQuestionName);
                // Select("false") yields an empty array, so a question with no mark category IDs
                // counts as not exempt.
                DataRow[] drow = optionValueDt.Select("false");
                if (categoryIDs.Count() > 0)
                {
                    // Only the first mark category ID is checked for the 免除科目 option.
                    drow = optionValueDt.Select("targetID = '" + categoryIDs[0] + "' AND optionName = '免除科目'");
                }
                if (drow.Length == 0)
                {
                    // Each per-question DataSet counted here is disposed after use.
                    this.PointAllocation += this.GetPointAllocationPart(qSetDs);
                    qSetDs.Dispose();
                }
            }
        }

        /// <summary>
        /// 指定した設問群から合計点を取得する
        /// </summary>
        /// <returns></returns>
        public decimal GetPointAllocationFromQuestions(List<string> questionNameList)
        {
            // Sums maxima only for the named questions, matched by the 設問名 cell; unlike
            // SetPointAllocation it ignores perfectScore and 免除科目. Every per-question DataSet is
            // disposed. Example: names Q1 and Q3 with maxima 4 and 6 give 10.
            decimal result = 0;
            var list = new QuestionSettingDsListGetter().GetQuestionSettingDsList(this.DisplayQuestionSettingDt, this.GetQuestionCategoryNameList());
            foreach (var qSetDs in list)
            {
                var qName = qSetDs.Tables["設問名"].Rows[0]["設問名"].ToString();
                if (questionNameList.Contains(qName))
                {
                    result += this.GetPointAllocationPart(qSetDs);
                }
                qSetDs.Dispose();
            }
            return result;
        }

        /// <summary>
        /// 設問の最大点を求める
        /// </summary>
        /// <param name="ds"></param>
        /// <returns></returns>
        public decimal GetPointAllocationPart(DataSet ds)
        {
            // Returns the most points a question can earn from the DataSet's Score table, whose
            // cells hold text. The scoring type picks the rule: one fixed value, the largest
            // across rows, the largest across score columns, or the largest in a comma list.
            decimal result = 0;

            var dtScore = ds.Tables[columnName_ScoringCriteriaTable_Score];

            // The cell is unboxed straight to the enum, so it must hold an int or a
            // ScoringTypeEnum; a boxed long would fail this cast.
            var st = (ScoringTypeEnum)ds.Tables["ScoringType"].Rows[0]["scoringType"];
            switch (st)
            {
                case ScoringTypeEnum.normal:
                case ScoringTypeEnum.MatchFull:
                case ScoringTypeEnum.MatchConsecution:
                case ScoringTypeEnum.PluralMarkMatchFull:
                case ScoringTypeEnum.AllCorrectAnswers:
                case ScoringTypeEnum.AnswerningCorrectAnswers:
                case ScoringTypeEnum.blankCorrect:
                case ScoringTypeEnum.markScore:
                case ScoringTypeEnum.pointAddition:
                case ScoringTypeEnum.pointDeduction:
                case ScoringTypeEnum.numMark:
                case ScoringTypeEnum.markScoreAdd:
                case ScoringTypeEnum.digiRakuQuestionnaireMarkNomal:
                case ScoringTypeEnum.digiRakuQuestionnaireMarkMulti:
                case ScoringTypeEnum.judgeByUser_MatchFull:
                    // These types have one score: score0 of the first row. Example: "5" gives 5.
                    result = decimal.Parse(dtScore.Rows[0]["score0"].ToString());
                    break;
                case ScoringTypeEnum.MatchPartial://0-1
                case ScoringTypeEnum.MatchPartialCorrectAnswers://0-1
                case ScoringTypeEnum.PluralMarkMatchPartial://0-1
                case ScoringTypeEnum.judgeByUser_MatchPartial://0-1
                case ScoringTypeEnum.judgeByUser_MatchConsecution://0-1
                case ScoringTypeEnum.judgeByUser_MatchPartialCorrectAnswers://0-1
                    // The maximum over score0 of every row. Example: rows "2", "5", "3" give 5.
                    foreach (DataRow dr in dtScore.Rows)
                    {
                        result = Math.Max(result, decimal.Parse(dr["score0"].ToString()));
                    }
                    break;
                case ScoringTypeEnum.MatchConsecutionOR://1-0チェック形式
                case ScoringTypeEnum.PluralMarkChoice://1-0チェック形式
                case ScoringTypeEnum.MarkMatchOR:
                    // Walks score0, score1 and so on across the first row until a column is absent
                    // and keeps the maximum. Example: score0 "1", score1 "4" and no score2 give 4.
                    int i = 0;
                    string columnName = "score" + i;
                    while (dtScore.Columns.Contains(columnName))
                    {
                        result = Math.Max(result, decimal.Parse(dtScore.Rows[0][columnName].ToString()));
                        i++;
                        columnName = "score" + i;
                    }
                    break;
                case ScoringTypeEnum.judgeByUser:
                case ScoringTypeEnum.digiRakuQuestionnaireSelection:
                case ScoringTypeEnum.digiRakuQuestionnaireFreeWord:
                case ScoringTypeEnum.judgeByUser_PluralMarkChoice:
                case ScoringTypeEnum.judgeByUser_ABCScoring:
                    // score0 holds a comma list and the largest entry wins. Example: "3,1,0" gives
                    // 3. An empty entry, as in "3,,1", makes decimal.Parse throw.
                    string[] scores = dtScore.Rows[0]["score0"].ToString().Split(Convert.ToChar(delimiter_Comma));
                    foreach (string score in scores)
                    {
                        result = Math.Max(result, decimal.Parse(score));
                    }
                    break;
                // なし
                case ScoringTypeEnum.none:
                // スキップ
                case ScoringTypeEnum.Skip:
                // アンケートで数値を取り込まない
                case ScoringTypeEnum.digiRakuQuestionnaireNotUse:
                    // Types that never add points count as zero.
                    result = 0;
                    break;
                // 繰り返し
                case ScoringTypeEnum.repeat:
                    // A repeat row is not accepted here and throws.
                    throw new Exception("不正な採点タイプです。");

                default:
                    // Every other value, such as group or judgeByUser_MarkMatchOR, throws.
                    throw new ArgumentOutOfRangeException();
            }

            return result;
        }

        /// <summary>
        /// カテゴリ項目毎の合計点数を返す
        /// </summary>
        /// <param name="categoryName">カテゴリ名</param>
        /// <param name="categoryItemName">カテゴリ項目名（カテゴリ名に対して）</param>
        /// <returns></returns>
        public decimal GetCategoryItemPointAllocation(string categoryName, string categoryItemName)
        {
            // Adds the maximum of each question whose 分野 table has a column named categoryName
            // holding categoryItemName; questions without that column are skipped. No exemption or
            // perfectScore rule applies here.
            decimal result = 0;
            var list = new QuestionSettingDsListGetter().GetQuestionSettingDsList(this.DisplayQuestionSettingDt, this.GetQuestionCategoryNameList());
            foreach (var qSetDs in list)
            {
                DataTable dt = qSetDs.Tables["分野"];
                if (dt.Columns.Contains(categoryName) && dt.Rows[0][categoryName].ToString() == categoryItemName)
                {
                    result = result + this.GetPointAllocationPart(qSetDs);
                }
            }
            return result;
        }

        /// <summary>
        /// 設問名のリストを取得する
        /// </summary>
        /// <returns></returns>
        public List<string> GetQuestionNamelist()
        {
            var questionNamelist = new List<string>();

            // Field<long> requires a non-null long in QUESTIONID. Names come from the 設問 column in
            // display order.
            for (int i = 0; i < this.DisplayQuestionSettingDt.Rows.Count; i++)
            {
                var dr = this.DisplayQuestionSettingDt.Rows[i];
                if (dr.Field<long>(GetColumnName_displayTable_Id()) == 0) continue;
                questionNamelist.Add(dr[columnName_displayTable_QuestionName].ToString());
            }

            return questionNamelist;
        }

        /// <summary>
        /// 使用採点タイプ設問名のリストを取得する
        /// 「不使用」の次の「単一式」は除く
        /// 「スキップ単一」の次の「単一式」は含む
        /// </summary>
        /// <returns></returns>
        public List<string> GetUsesQuestionNameList()
        {
            var result = new List<string>();

            // A repeat row follows the last non-repeat row: it is left out after none and kept
            // after Skip or any other type. before is not updated on repeat, so a chain of repeats
            // after a none is all left out. Example: normal, Skip, repeat, repeat, none, repeat
            // lists rows 0, 2 and 3.
            var before = ScoringTypeEnum.normal;
            foreach (DataRow dr in this.QuestionDt.Rows)
            {
                // The cell is unboxed as long, so SCORINGTYPE must hold a 64-bit integer here,
                // while SetScoringCriteriaDataTable parses the same column from text.
                ScoringTypeEnum current = (ScoringTypeEnum)(long)dr[GetColumnName_QUESTIONTABLE_SCORINGTYPE()];
                switch (current)
                {
                    case ScoringTypeEnum.none:
                    case ScoringTypeEnum.Skip:
                        before = current;
                        break;
                    case ScoringTypeEnum.repeat:
                        if (before != ScoringTypeEnum.none)
                        {
                            result.Add(dr[GetColumnName_QUESTIONTABLE_QUESTIONNAME()].ToString());
                        }
                        break;
                    default:
                        result.Add(dr[GetColumnName_QUESTIONTABLE_QUESTIONNAME()].ToString());
                        before = current;
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// 指定したカテゴリのカテゴリ項目リストが属する設問名リストを取得する
        /// </summary>
        public List<string> GetQuestionNamelist(string categoryName, string categoryItemName)
        {
            // Exact text match on the category's column, which must exist in the display table.
            // Example: column values A, B, A give the first and third question names for A.
            var questionNamelist = new List<string>();

            for (int i = 0; i < this.DisplayQuestionSettingDt.Rows.Count; i++)
            {
                var dr = this.DisplayQuestionSettingDt.Rows[i];
                if (dr[categoryName].ToString() == categoryItemName)
                    questionNamelist.Add(dr[columnName_displayTable_QuestionName].ToString());
            }

            return questionNamelist;
        }

        /// <summary>
        /// 正解と配点、採点タイプを上書きナシに初期化する
        /// </summary>
        public virtual void ResetCorrectAnswerAndScoreAndScoringType()
        {
            // Walks the mark category rows and resets display row i together with row i, so the
            // display table needs at least as many rows. Correct answers become empty, scores
            // "0,0" for digital-scoring rows (a correct and a partial value) or "0" otherwise,
            // score-down 0 and scoring type -1, and the total is then recomputed.
            for (int i = 0; i < this.CategoryChoicesDt.Rows.Count; i++)
            {
                DataRow cRow = this.CategoryChoicesDt.Rows[i];

                DataRow dr = DisplayQuestionSettingDt.Rows[i];
                // ReSharper disable once StringLiteralTypo
                dr[columnName_displayTable_CorrectAnswer] = "";

                var markGroupType = int.Parse(cRow[SheetInfoEntity.GetColumnName_MarkCategoryAndChoicesDt_MarkGroupType()].ToString());
                // Bitwise test: true when markGroupType has every bit of the digitalScoring flag,
                // whatever other flags it also carries.
                bool isDigi = (markGroupType & (int)Enums.MarkGroupType.digitalScoring) == (int)Enums.MarkGroupType.digitalScoring;
                if (isDigi)
                {
                    dr[columnName_displayTable_Score] = "0,0";
                }
                else
                {
                    dr[columnName_displayTable_Score] = "0";
                }
                dr[columnName_displayTable_ScoreDown] = 0;

                dr[columnName_displayTable_ScoringType] = -1;//=不使用時の初期値。

                // 採点基準がある場合は削除する
                if (this.dataset.Tables.Contains(GetTableName_ScoringCriteriaTable(i)))
                {
                    // Rows are deleted from the end because Delete on an Added row removes it from
                    // the collection at once, which would shift later indexes; other rows stay as
                    // Deleted.
                    for (int j = dataset.Tables[GetTableName_ScoringCriteriaTable(i)].Rows.Count - 1; j >= 0; j--)
                    {
                        this.dataset.Tables[GetTableName_ScoringCriteriaTable(i)].Rows[j].Delete();
                    }
                }

            }

            ResetPointAllocation();
        }

        /// <summary>
        /// デジタル採点の設問かどうかが採点情報の入力において、存在する記述欄を判断して返します。
        /// </summary>
        /// <param name="questionName">判定する設問名</param>
        /// <returns>処理結果</returns>
        public bool isDigitalScoringQuestion(string questionName)
        {
            // Unlike CheckDegitalScoringMarkCategory, an unknown name returns false instead of
            // throwing; the mark category is matched on its カテゴリ名 column and only the first match
            // is tested.
            var result = false;
            var markGroups = this.CategoryChoicesDt.AsEnumerable().Where(c => c.Field<string>("カテゴリ名") == questionName).Select(c => c[SheetInfoEntity.GetColumnName_MarkCategoryAndChoicesDt_MarkGroupType()].ToString());
            if (markGroups.Any())
            {
                var markGroup = int.Parse(markGroups.First());
                result = (markGroup & (int)Enums.MarkGroupType.digitalScoring) == (int)Enums.MarkGroupType.digitalScoring ? true : false;
            }
            return result;
        }

        /// <summary>
        /// カテゴリ項目以外をリセットする
        /// </summary>
        public void ResetAll()
        {
            //正解と配点、採点タイプをリセット
            ResetCorrectAnswerAndScoreAndScoringType();

            //カテゴリをリセット
            ResetCategory();
        }

        /// <summary>
        /// カテゴリをリセットする
        /// </summary>
        public void ResetCategory()
        {

            //新しく設問テーブルカラム追加に伴い、カテゴリ項目の管理ができないので全てリセットする。
            for (int i = this.QuestionCategoryDt.Rows.Count - 1; i >= 0; i--)
            {
                // Iterates backwards because Delete on an Added row removes it from Rows. Each
                // live category's display column is removed first, which throws if the display
                // table has no column of that name, and the row is then marked deleted.
                DataRow dr = this.QuestionCategoryDt.Rows[i];
                if (dr.RowState == DataRowState.Deleted) continue;
                var s = dr[columnName_QuestionCategory_CategoryName].ToString();
                this.DisplayQuestionSettingDt.Columns.Remove(s);
                dr.Delete();
            }
        }

        /// <summary>
        /// 指定した教科情報が登録済みかどうかを調べる
        /// </summary>
        /// <param name="connectionString">接続文字列</param>
        /// <param name="parentId">教科情報ＩＤ</param>
        /// <param name="dbType">DBタイプ</param>
        /// <returns></returns>
        public static bool CheckRegistedQuestionSetting(string connectionString, long parentId, Core.BaseDAO.DBType dbType)
        {
            // Counts question rows for the parent using the given dbType; true when at least one
            // exists. The DAO is opened and disposed here.
            var returnval = false;
            using (CommonXDAO.Question q_dao = new CommonXDAO.Question(connectionString, dbType))
            {
                returnval = q_dao.GetCountIDQUESTION(GetColumnName_QUESTIONTABLE_PARENTID() + " = " + parentId) > 0;
            }
            return returnval;
        }

        /// <summary>
        /// 指定した教科情報が登録済みかどうかを調べる
        /// </summary>
        /// <param name="parentId">教科情報ＩＤ</param>
        /// <returns></returns>
        public static bool CheckRegistedQuestionSetting(long parentId, CommonXDAO.Question dao)
        {
            var returnval = false;
            // Same check through the caller's DAO, which stays open.
            returnval = dao.GetCountIDQUESTION(GetColumnName_QUESTIONTABLE_PARENTID() + " = " + parentId) > 0;
            return returnval;
        }

        /// <summary>
        /// 指定した設問名・カテゴリ名のカテゴリ項目名を返す
        /// </summary>
        /// <param name="questionName">設問名</param>
        /// <param name="categoryName">カテゴリ名</param>       
        /// <returns></returns>
        public string GetCategoryItemName(string questionName, string categoryName)
        {
            // Returns the item only when exactly one display row has this name; no match or
            // duplicate names give an empty string. Quotes in the name are doubled for the filter.
            var dr = this.DisplayQuestionSettingDt.Select("設問 = '" + questionName.Replace("'", "''") + "'");
            if (dr.Length == 1)
            {
                return dr[0][categoryName].ToString();
            }
            else
                return "";
        }

        /// <summary>
        /// 指定した名前のカテゴリのIDを取得する
        /// </summary>
        /// <param name="categoryName">カテゴリ名</param>
        /// <returns></returns>
        public long GetCategoryID(string categoryName)
        {
            // Returns the first live category with this exact name; deleted rows are skipped and
            // no match throws ArgumentOutOfRangeException.
            foreach (DataRow question in this.QuestionCategoryDt.Rows)
            {
                if (question.RowState == DataRowState.Deleted)
                    continue;

                var qName = question[columnName_QuestionCategory_CategoryName].ToString();
                if (qName == categoryName)
                {
                    return long.Parse(question["QUESTIONCATEGORYID"].ToString());
                }
            }
            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// 正解の判定記号を取得
        /// </summary>
        /// <param name="questionName"></param>
        /// <returns></returns>
        public string GetDecisionSymbol_Correct(string questionName)
        {
            // The symbol is fixed and questionName does not change it; the partial and incorrect
            // symbols below behave the same way.
            return "○";
        }

        /// <summary>
        /// 部分点の判定記号を取得
        /// </summary>
        /// <param name="questionName"></param>
        /// <returns></returns>
        public string GetDecisionSymbol_Partial(string questionName)
        {
            return "△";
        }

        /// <summary>
        /// 不正解の判定記号を取得
        /// </summary>
        /// <param name="questionName"></param>
        /// <returns></returns>
        public string GetDecisionSymbol_Incorrect(string questionName)
        {
            return "×";
        }

        /// <summary>
        /// 正解の配点を取得
        /// </summary>
        /// <param name="questionName"></param>
        /// <returns></returns>
        public decimal GetDecisionTypeScore_Correct(string questionName)
        {
            // Takes the first comma part of the question's 配点 cell. Example: "5,2" gives 5; a part
            // that does not parse gives 0; a name not in the display table throws
            // ArgumentOutOfRangeException.
            foreach (DataRow dr in this.DisplayQuestionSettingDt.Rows)
            {
                var qName = dr[columnName_displayTable_QuestionName].ToString();
                if (qName == questionName)
                {
                    var qScore = dr[columnName_displayTable_Score].ToString();
                    var qScores = qScore.Split(Convert.ToChar(delimiter_Comma));
                    decimal result;
                    if (decimal.TryParse(qScores[0], out result))
                    {
                        return result;
                    }
                    return 0;
                }
            }
            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// 部分点の配点を取得
        /// </summary>
        /// <param name="questionName"></param>
        /// <returns></returns>
        public decimal GetDecisionTypeScore_Partial(string questionName)
        {
            // Takes the second comma part: "5,2" gives 2 and "5" gives 0. Unlike the correct
            // score, a second part that is not a number throws, because decimal.Parse is used
            // here.
            foreach (DataRow dr in this.DisplayQuestionSettingDt.Rows)
            {
                var qName = dr[columnName_displayTable_QuestionName].ToString();
                if (qName == questionName)
                {
                    var qScore = dr[columnName_displayTable_Score].ToString();
                    var qScores = qScore.Split(Convert.ToChar(delimiter_Comma));
                    if (qScores.Length >= 2)
                    {
                        return decimal.Parse(qScores[1]);
                    }
                    return 0;
                }
            }
            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// 選択中の設問の記述タイプリストを取得
        /// </summary>
        /// <param name="questionName"></param>
        /// <returns></returns>
        public List<ScoringTypeEnum> GetSingleQuestionScoringTypeList(string questionName, string answerStr)
        {
            // Picks the types offered for one question by its mark category kind, tested in order:
            // digital scoring, score-writing, number-writing, otherwise the custom settings file
            // or a fixed default list. All three kind checks run first and throw if the question
            // has no mark category row.
            List<ScoringTypeEnum> result = new List<ScoringTypeEnum>();

            var checkDigiScoringMarkCategory = this.CheckDegitalScoringMarkCategory(questionName);
            var checkWritingScoreMarkCategory = this.CheckWritingScoreMarkCategory(questionName);
            var checkWritingNumMarkCategory = this.CheckWritingNumMarkCategory(questionName);
            var checkExistGroup = this.checkExistGroup(questionName);

            if (checkDigiScoringMarkCategory)
            {
                var checkDigiScoringCorrect = this.CheckDegitalScoringCorrect(questionName);

                // Point addition and deduction are offered only with a registered license and
                // while the question has no correct answer set.
                if (License.License.GetLicense().IsRegistedLicense && !checkDigiScoringCorrect)
                {
                    result.Add(ScoringTypeEnum.pointAddition);
                    result.Add(ScoringTypeEnum.pointDeduction);
                }
                // Any non-empty answer string adds the user-judged plural-mark type.
                if (answerStr != "" && answerStr.Length > 0)
                {
                    result.Add(ScoringTypeEnum.judgeByUser_PluralMarkChoice);
                }
                // In this branch Skip is offered only to questions outside any group.
                if (!checkExistGroup)
                {
                    result.Add(ScoringTypeEnum.Skip);
                }
            }
            else if (checkWritingScoreMarkCategory)
            {
                result.Add(ScoringTypeEnum.Skip);
            }
            else if (checkWritingNumMarkCategory)
            {
                result.Add(ScoringTypeEnum.AllCorrectAnswers);
                result.Add(ScoringTypeEnum.Skip);
            }
            else
            {
                // The settings file lives under the user's RootSaveDirectoryPath; with the default
                // empty value the path is just CustomSetting\DisplayScoringTypeSetting.sssetting.
                // When the file exists, its rows for selectedRow 1 replace the default list
                // entirely.
                var settingFileDir = Path.Combine(ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", ""), "CustomSetting");
                var settingFilePath = Path.Combine(settingFileDir, "DisplayScoringTypeSetting.sssetting");
                if (File.Exists(settingFilePath))
                {
                    result = this.GetCustomQuestionScoringTypeList(settingFilePath, 1);
                }
                else
                {
                    // Default list when no settings file exists, in the order offered.
                    result.Add(ScoringTypeEnum.PluralMarkChoice);
                    result.Add(ScoringTypeEnum.PluralMarkMatchFull);
                    result.Add(ScoringTypeEnum.PluralMarkMatchPartial);
                    result.Add(ScoringTypeEnum.MarkMatchOR);
                    result.Add(ScoringTypeEnum.AllCorrectAnswers);
                    result.Add(ScoringTypeEnum.AnswerningCorrectAnswers);
                    result.Add(ScoringTypeEnum.blankCorrect);
                    result.Add(ScoringTypeEnum.Skip);
                }
            }
            return result;
        }

        /// <summary>
        /// 選択中の複数設問の記述タイプリストを取得
        /// </summary>
        /// <param name="questionName"></param>
        /// <returns></returns>
        public List<ScoringTypeEnum> GetMultiQuestionScoringTypeList(List<string> questionNameList, List<string> questionAnswerList )
        {
            //1.同種かどうかの確認
            var checkDigiScoringMarkCategory = this.CheckDegitalScoringMarkCategory(questionNameList[0]);
            // Returns null as soon as any selected question differs from the first in
            // digital-scoring, score-writing or number-writing kind. questionAnswerList must have
            // an entry for each name, paired by position; a single name skips the loop, so Skip is
            // never removed then.
            var checkWritingScoreMarkCategory = this.CheckWritingScoreMarkCategory(questionNameList[0]);
            var checkWritingNumMarkCategory = this.CheckWritingNumMarkCategory(questionNameList[0]);

            //1.1グループ確認
            var groupBoolean = false;
            long firstGroupOwnerID = 0;
            bool skipDisable = false;

            // A nonzero owner ID means the first question is grouped; the group-based judge types
            // stay possible only while every other selected question has that same owner.
            firstGroupOwnerID = this.getGroupOwnerID(questionNameList[0]);

            if (firstGroupOwnerID != 0)
            {
                groupBoolean = true;
            }

            var isMatchAnswer = true; // 全てマッチしている回答か?
            var isConsecutionAnswer = true; // 全てだいたいマッチしている回答か?

            // isMatchAnswer stays true only while every answer has the first answer's recognition
            // type; isConsecutionAnswer stays true while no answer's type is None. A first answer
            // of type None clears both.
            var answerType = CharacterRecognition.GetCharacterRecognitionType(questionAnswerList[0]);
            if (answerType == CharacterRecognition.CharacterRecognitionTypeEnum.None)
            {
                isMatchAnswer = false;
            }
            if (answerType == CharacterRecognition.CharacterRecognitionTypeEnum.None)
            {
                isConsecutionAnswer = false;
            }

            for (int i = 1; i < questionNameList.Count; i++)
            {
                var questionName = questionNameList[i];
                //マークカテゴリ情報を作成        
                DataRow cRow = GetDataRowFromMarkCategoryDt(questionName);

                var checkDigiScoringMarkCategory2 = this.CheckDegitalScoringMarkCategory(questionName);
                if (checkDigiScoringMarkCategory != checkDigiScoringMarkCategory2)
                {
                    return null;
                }

                //グループ
                if (groupBoolean && firstGroupOwnerID != this.getGroupOwnerID(questionName))
                {
                    // A question with a different owner ends the group path and removes Skip from
                    // the result.
                    groupBoolean = false;
                    skipDisable = true;
                }
                else
                {
                    // Otherwise the question's group size is compared with the selection size, and
                    // a mismatch also removes Skip. Example: three questions chosen from a
                    // four-member group give 4 against 3, so Skip is dropped; all three members of
                    // a three-member group keep it.
                    var groupCount = this.getGroupCountForQeustionName(questionName);

                    //グループにチェック問題が含まれている場合
                    if (groupCount > 0 && groupCount != questionNameList.Count)
                    {
                        skipDisable = true;
                    }
                }

                if (isMatchAnswer)
                {
                    if (answerType != CharacterRecognition.GetCharacterRecognitionType(questionAnswerList[i]))
                    {
                        isMatchAnswer = false;
                    }
                }

                if (isConsecutionAnswer)
                {
                    if (CharacterRecognition.GetCharacterRecognitionType(questionAnswerList[i]) == CharacterRecognition.CharacterRecognitionTypeEnum.None)
                    {
                        isConsecutionAnswer = false;
                    }
                }

                var checkWritingScoreMarkCategory2 = this.CheckWritingScoreMarkCategory(questionName);
                if (checkWritingScoreMarkCategory != checkWritingScoreMarkCategory2)
                {
                    return null;
                }
                var checkWritingNumMarkCategory2 = this.CheckWritingNumMarkCategory(questionName);
                if (checkWritingNumMarkCategory != checkWritingNumMarkCategory2)
                {
                    return null;
                }
            }

            //2.同種ならば、待遇タイプリストを作成
            var result = new List<ScoringTypeEnum>();
            // Digital-scoring and score-writing selections offer the judge types only on the group
            // path: full and partial match when all answers share a type, consecution when none is
            // None, then Skip.
            if (checkDigiScoringMarkCategory || checkWritingScoreMarkCategory)
            {
                if (groupBoolean)
                {
                    if (isMatchAnswer)
                    {
                        result.Add(ScoringTypeEnum.judgeByUser_MatchFull);
                        result.Add(ScoringTypeEnum.judgeByUser_MatchPartial);
                    }
                    if (isConsecutionAnswer)
                    {
                        result.Add(ScoringTypeEnum.judgeByUser_MatchConsecution);
                    }
                }
                result.Add(ScoringTypeEnum.Skip);
            }
            else if (checkWritingNumMarkCategory)
            {
                result.Add(ScoringTypeEnum.AllCorrectAnswers);
                result.Add(ScoringTypeEnum.Skip);
            }
            else
            {
                // Custom settings rows for selectedRow 2 apply to multi-question selections and
                // replace the default list.
                var settingFileDir = Path.Combine(ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", ""), "CustomSetting");
                var settingFilePath = Path.Combine(settingFileDir, "DisplayScoringTypeSetting.sssetting");
                if (File.Exists(settingFilePath))
                {
                    result = this.GetCustomQuestionScoringTypeList(settingFilePath, 2);
                }
                else
                {
                    result.Add(ScoringTypeEnum.MatchFull);
                    result.Add(ScoringTypeEnum.MatchPartial);
                    result.Add(ScoringTypeEnum.MatchConsecution);
                    result.Add(ScoringTypeEnum.MatchConsecutionOR);
                    result.Add(ScoringTypeEnum.MatchPartialCorrectAnswers);
                    result.Add(ScoringTypeEnum.AllCorrectAnswers);
                    result.Add(ScoringTypeEnum.AnswerningCorrectAnswers);
                    result.Add(ScoringTypeEnum.blankCorrect);
                    result.Add(ScoringTypeEnum.Skip);
                }
            }
            // Removal runs after every branch, so it also takes Skip out of a custom list.
            if (skipDisable)
            {
                result.Remove(ScoringTypeEnum.Skip); 
            }
            return result;
        }

        /// <summary>
        /// 設定ファイルから取得する。
        /// </summary>
        /// <param name="displayScoringTypeSettingFilePath">DisplayScoringTypeSetting.sssettingのファイルパス</param>
        /// <returns>有効な採点タイプの一覧</returns>
        private List<ScoringTypeEnum> GetCustomQuestionScoringTypeList(string displayScoringTypeSettingFilePath, int selectedRow)
        {
            // Reads the settings file as XML into a DataTable and returns, in file order, the
            // types of rows whose selectedRow equals the argument and whose displays is true. Each
            // field goes through ToString and int.Parse or bool.Parse, so a malformed value
            // throws.
            var result = new List<ScoringTypeEnum>();

            var settingData = new DataTable();
            settingData.ReadXml(displayScoringTypeSettingFilePath);

            foreach (DataRow item in settingData.Rows)
            {
                if (int.Parse(item["selectedRow"].ToString()) == selectedRow && bool.Parse(item["displays"].ToString()))
                {
                    result.Add((ScoringTypeEnum)int.Parse(item["scoringTypeEnum"].ToString()));
                }
            }
            return result;
        }

        /// <param name="questionName">設問名</param>
        /// <returns>マークカテゴリ情報を基にした教科情報の設問要素</returns>
        private DataRow GetDataRowFromMarkCategoryDt(string questionName)
        {
            // First mark category row whose category name equals questionName; no match throws
            // ArgumentOutOfRangeException, which every Check...MarkCategory method passes on.
            var cDt = this.dataset.Tables[tableName_MarkCategoryTable];
            foreach (DataRow dr in cDt.Rows)
            {
                if (dr[SheetInfoEntity.GetColumnName_MarkCategoryAndChoicesDt_MarkCategoryName()].ToString() == questionName)
                {
                    return dr;
                }
            }
            throw new ArgumentOutOfRangeException();
        }

        public bool CheckDegitalScoringMarkCategory(string questionName)
        {
            // Each of these methods tests one flag of markGroupType with a bitwise AND, so a
            // category carrying several flags passes more than one check;
            // GetSingleQuestionScoringTypeList tests them in priority order.
            DataRow cRow = this.GetDataRowFromMarkCategoryDt(questionName);
            var groupType = int.Parse(cRow[SheetInfoEntity.GetColumnName_MarkCategoryAndChoicesDt_MarkGroupType()].ToString());

            return (groupType & (int)Enums.MarkGroupType.digitalScoring) == (int)Enums.MarkGroupType.digitalScoring;
        }

        public bool CheckWritingScoreMarkCategory(string questionName)
        {
            DataRow cRow = this.GetDataRowFromMarkCategoryDt(questionName);
            var groupType = int.Parse(cRow[SheetInfoEntity.GetColumnName_MarkCategoryAndChoicesDt_MarkGroupType()].ToString());

            return (groupType & (int)Enums.MarkGroupType.scoreMark) == (int)Enums.MarkGroupType.scoreMark;
        }

        public bool CheckWritingScoreMarkAddCategory(string questionName)
        {
            DataRow cRow = this.GetDataRowFromMarkCategoryDt(questionName);
            var groupType = int.Parse(cRow[SheetInfoEntity.GetColumnName_MarkCategoryAndChoicesDt_MarkGroupType()].ToString());

            return (groupType & (int)Enums.MarkGroupType.scoreMarkAdd) == (int)Enums.MarkGroupType.scoreMarkAdd;
        }

        public bool CheckWritingNumMarkCategory(string questionName)
        {
            DataRow cRow = this.GetDataRowFromMarkCategoryDt(questionName);
            var groupType = int.Parse(cRow[SheetInfoEntity.GetColumnName_MarkCategoryAndChoicesDt_MarkGroupType()].ToString());

            return (groupType & (int)Enums.MarkGroupType.numMark) == (int)Enums.MarkGroupType.numMark;
        }

        /// <summary>
        /// カテゴリ名が存在しているか
        /// </summary>
        /// <returns></returns>
        public Boolean CheckExistsQuestionCategoryName(long parentID, string questionCategoryName)
        {
            // Matches live categories of parentID with this exact name, quotes doubled, and
            // returns true at the first one.
            using (DataView dv = new DataView(this.QuestionCategoryDt, "PARENTID = " + parentID + "AND QUESTIONCATEGORYNAME = '" + questionCategoryName.Replace("'", "''") + "'", "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView dr in dv)
                {
                    if (dr.Row.RowState == DataRowState.Deleted)
                        continue;

                    return true;
                }
                return false;
            }
        }

        public bool CheckDegitalScoringCorrect(string questionName)
        {

            // First throws InvalidOperationException when no display row has this name. A null
            // correct answer counts as set, since only the empty string returns false.
            var correct = this.DisplayQuestionSettingDt.AsEnumerable()
                .Where(r => r[columnName_displayTable_QuestionName].ToString() == questionName)
                .Select(r => r.Field<string>(columnName_displayTable_CorrectAnswer)).First();
            return correct != "";
        }

        /// <summary>
        /// 指定した設問にグループがあるか確認する。
        /// </summary>
        /// <param name="questionName">設問名</param>
        /// <returns>グループがある時はtrue、ない時はfalseを返す。</returns>
        public bool checkExistGroup(string questionName)
        {
            //設問に紐づくグループリストを作成
            var existGroup = false;
            // True when any group-owner row carries this question name; the self-join on
            // GROUPOWNERID only multiplies matches and cannot remove them.
            var gList = this.QuestionTableGroupOwner.AsEnumerable().Where(questionRow => questionRow.Field<string>(columnName_QUESTIONTABLE_QUESTIONNAME) == questionName).Join(
                this.QuestionTableGroupOwner.AsEnumerable(),
                questionRow => questionRow.Field<long>("GROUPOWNERID"),
                groupRow => groupRow.Field<long>("GROUPOWNERID"),
                (questionRow, groupRow) => groupRow.Field<long>("GROUPOWNERID")).ToArray();

            if (gList.Any()) {
                existGroup = true;
            }

            return existGroup;

        }

        /// <summary>
        /// 指定した設問からグループを探し、グループIDを取得する
        /// </summary>
        /// <param name="questionName">設問名</param>
        /// <returns>指定した設問からグループが見つかればグループID、見つからなければ0</returns>
        public long getGroupOwnerID(string questionName)
        {
            // First owner ID recorded for the name, or 0 when it belongs to no group;
            // GetMultiQuestionScoringTypeList treats 0 as ungrouped.
            long ret = 0;

            //設問に紐づくグループリストを作成
            var gList = this.QuestionTableGroupOwner.AsEnumerable()
                .Where(questionRow => questionRow.Field<string>(columnName_QUESTIONTABLE_QUESTIONNAME) == questionName)
                .Select(questionRow => questionRow.Field<long>("GROUPOWNERID")).ToArray();

            if (gList.Any())
            {
                ret = gList.First();
            }
            return ret;
        }

        /// <summary>
        /// 指定した設問が含まれるグループの数を取得
        /// 複数設問数と一致するなら、全て同じグループが作られている。
        /// </summary>
        /// <param name="questionName">設問名</param>
        /// <returns>指定した設問が含まれるグループの数。取得できない場合は0。</returns>
        public int getGroupCountForQeustionName(string questionName)
        {
            //設問に紐づくグループリストを作成
            var gCount = 0;
            // Counts every pairing of this question's rows with rows sharing their GROUPOWNERID.
            // With the question listed once, that is its group's size. Example: a question in a
            // three-member group gives 3.
            gCount = this.QuestionTableGroupOwner.AsEnumerable()
                .Where(r => r.Field<string>(columnName_QUESTIONTABLE_QUESTIONNAME) == questionName).Join(
                                 this.QuestionTableGroupOwner.AsEnumerable(),
                                 r => r.Field<long>("GROUPOWNERID"),
                                 groupRow => groupRow.Field<long>("GROUPOWNERID"),
                                 (r, groupRow) => groupRow).Count();
            return gCount;
        }

        /// <summary>
        /// 全てのグループがskipになっているかどうかを判定する
        /// 単一式の中に、グループに含まれていない時にskipになっている事はおかしいので判定する
        /// </summary>
        public bool checkGroupSkip()
        {
            // Finds group rows whose question is Skip ("11") in the display table, then for each
            // such group checks whether some member is neither Skip nor repeat ("15"); the first
            // such group returns true. Example: A (Skip) with B (normal) gives true, A (Skip) with
            // B (repeat) gives false. The 採点タイプ column is read with Field<string>, so it must hold
            // text.
            var filterResult = this.QuestionTableGroupOwner.AsEnumerable().Join(
                this.DisplayQuestionSettingDt.AsEnumerable(),
                groupRow => groupRow.Field<string>(columnName_QUESTIONTABLE_QUESTIONNAME),
                displayRow => displayRow.Field<string>(columnName_displayTable_QuestionName),
                (groupRow, displayRow) => { return new { groupRow, displayRow }; })
                .Where(c => c.displayRow.Field<string>(GetColumnName_displayTable_ScoringType()) == "11")
                .Select(c => c.groupRow).ToArray();

            if (filterResult.Length > 0)
            {
                var lst = filterResult.CopyToDataTable();
                foreach (DataRow tmpDr in lst.Rows)
                {
                    //グループの中でskipでないものが一つでもあれば、グループに単一式ではskipでないものが含まれているのでOK
                    var lst2 = this.QuestionTableGroupOwner.AsEnumerable().Where(dr => dr.Field<long>("GROUPOWNERID") == tmpDr.Field<long>("GROUPOWNERID")).CopyToDataTable();
                    // A member without a display row drops out of this join, so it also counts as
                    // neither Skip nor repeat.
                    var lst3 = lst2.AsEnumerable().Join(
                        this.DisplayQuestionSettingDt.AsEnumerable(),
                        r => r.Field<string>(columnName_QUESTIONTABLE_QUESTIONNAME),
                        displayRow => displayRow.Field<string>(columnName_displayTable_QuestionName),
                        (r, displayRow) => new { r, displayRow })
                        .Where(c => c.displayRow.Field<string>(GetColumnName_displayTable_ScoringType()) == "11" || c.displayRow.Field<string>(GetColumnName_displayTable_ScoringType()) == "15").Select(c => c.displayRow);
                    if (lst2.Rows.Count != lst3.Count())
                    {
                        //グループ内の単一式でskip意外があれば。OK、
                        return true;
                    }
                }
            }
            //グループが無い、もしくはグループの登録が怪しい場合でも落とす。
            return false;
        }

        /// <summary>
        /// 指定した設問にグループ情報があるか確認する
        /// </summary>
        /// <param name="questionID">設問ID</param>
        /// <returns>グループがある時はtrue、ない時はfalseを返す。</returns>
        public bool checkExistGroup(long questionID)
        {
            //設問に紐づくグループリストを作成
            var existGroup = false;
            // Same test by QUESTIONID: true when any group-owner row carries this ID.
            var gList = this.QuestionTableGroupOwner.AsEnumerable().Where(questionRow => questionRow.Field<long>("QUESTIONID") == questionID).Join(
                this.QuestionTableGroupOwner.AsEnumerable(),
                questionRow => questionRow.Field<long>("GROUPOWNERID"),
                groupRow => groupRow.Field<long>("GROUPOWNERID"),
                (questionRow, groupRow) => groupRow.Field<long>("GROUPOWNERID")).ToArray(); ;

            if (gList.Any())
            {
                existGroup = true;
            }

            return existGroup;

        }

        /// <summary>
        /// 指定した設問が含まれているグループの行Indexを配列で取得する
        /// </summary>
        /// <param name="questionName">設問名</param>
        /// <returns>並び</returns>
        public List<int> getGroupRowIndex(string questionName)
        {
            // Collects the names of every member of the question's group, then the display row
            // indexes holding those names, in display order without repeats. Example: members B
            // and D at display rows 1 and 3 give [1, 3]; a question outside any group gives an
            // empty list.
            List<int> result = new List<int>();
            //設問に紐づくグループリストを作成
            string[] questionNames = this.QuestionTableGroupOwner.AsEnumerable()
                .Where(questionRow => questionRow.Field<string>(columnName_QUESTIONTABLE_QUESTIONNAME) == questionName).Join(
                                 this.QuestionTableGroupOwner.AsEnumerable(),
                                 questionRow => questionRow.Field<long>("GROUPOWNERID"),
                                 groupRow => groupRow.Field<long>("GROUPOWNERID"),
                                 (questionRow, groupRow) => groupRow.Field<string>(columnName_QUESTIONTABLE_QUESTIONNAME)).ToArray();

            foreach (var row in this.DisplayQuestionSettingDt.Rows)
            {
                if (questionNames.Contains(((DataRow)row).Field<string>(columnName_displayTable_QuestionName)))
                {
                    var settingRowIndex = this.DisplayQuestionSettingDt.Rows.IndexOf(((DataRow)row));
                    if (!result.Contains(settingRowIndex))
                    {
                        result.Add(settingRowIndex);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// 特別な採点と計算結果のIndexリスト
        /// </summary>
        public List<List<int>> getRowIndexLists_SpecialScoring_DigitalScoring()
        {
            // Each user-judged plural-mark or user-judged match row becomes its own one-element
            // list holding its display index. Example: types 0, 27, 29, 0 give [[1], [2]]. The
            // type is parsed from the cell's text, so a non-numeric cell throws.
            var result = new List<List<int>>();
            List<int> checkList = new List<int>();
            //特別な採点は全て連続した項目で登録されるので、上の行から取得しながら特別な採点であるかで判定する
            foreach (var row in this.DisplayQuestionSettingDt.Rows)
            {
                var settingRow = ((DataRow)row);
                var type = (ScoringTypeEnum)int.Parse(settingRow[columnName_displayTable_ScoringType].ToString());
                switch (type)
                {
                    case ScoringTypeEnum.judgeByUser_PluralMarkChoice:
                        checkList = new List<int>();
                        checkList.Add(this.DisplayQuestionSettingDt.Rows.IndexOf(settingRow));
                        result.Add(checkList);
                        break;
                    case ScoringTypeEnum.judgeByUser_MatchFull:
                    case ScoringTypeEnum.judgeByUser_MatchPartial:
                    case ScoringTypeEnum.judgeByUser_MatchConsecution:
                        checkList = new List<int>();
                        checkList.Add(this.DisplayQuestionSettingDt.Rows.IndexOf(settingRow));
                        result.Add(checkList);
                        break;
                    default:
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// 指定したカテゴリのカテゴリ項目をリストで返す
        /// </summary>
        /// <param name="parentID">教科ID</param>
        /// <param name="categoryName">カテゴリ名</param>        
        /// <returns></returns>
        public List<DataRow> GetDataRowsFromQuestionCategoryItemMaster(long parentID, string categoryName)
        {
            //カテゴリ名
            List<DataRow> categoryItems = new List<DataRow>();
            // Live master rows for this parent and category, ordered by QUESTIONCATEGORYITEMORDER.
            // The filter uses the QUESTIONCATEGORYNAME column the constructor added, and a null
            // category name is treated as empty.
            using (DataView dv = new DataView(this.QuestionCategoryItemMaster, "PARENTID = " + parentID + "AND QUESTIONCATEGORYNAME = '" + (categoryName ?? "").Replace("'", "''") + "'", "QUESTIONCATEGORYITEMORDER", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView dr in dv)
                {
                    if (dr.Row.RowState == DataRowState.Deleted)
                        continue;

                    categoryItems.Add(dr.Row);
                }
            }
            return categoryItems;
        }
        #region スコアリング

        /// <summary>
        /// スコアリング基準のテーブルを取得
        /// </summary>
        /// <param name="index">インデックス</param>
        /// <returns></returns>
        public DataTable GetScoringCriteriaTable(int index)
        {
            // Returns the live criteria table when one exists, so edits go straight into the
            // DataSet. Otherwise returns a new empty table with the right name and four columns
            // that is not yet in the DataSet; SetScoringCriteriaTable adds it.
            DataTable dt = new DataTable();
            if (CheckScoringCriteriaTable(index))
            {
                dt = this.dataset.Tables[GetTableName_ScoringCriteriaTable(index)];
            }
            else
            {
                dt.TableName = GetTableName_ScoringCriteriaTable(index);
                dt.Columns.Add("scoringCriteriaID", typeof(Int64));
                dt.Columns.Add("text", typeof(string));
                dt.Columns.Add("score", typeof(string));
                dt.Columns.Add("orderNumber", typeof(string));
            }
            return dt;
        }

        /// <summary>
        /// スコアリング基準のテーブルの変更を確定する
        /// 再起動すると削除できるので、ここで一応削除してしまう
        /// </summary>
        /// <param name="index">インデックス</param>
        public void AcceptChange_ScoringCriteriaTable(int index)
        {
            // Commits the table: after AcceptChanges, Deleted rows are gone and the rest are
            // Unchanged. An index without a table throws ArgumentOutOfRangeException.
            if (CheckScoringCriteriaTable(index))
            {
                DataTable dt = dataset.Tables[GetTableName_ScoringCriteriaTable(index)];
                foreach (DataRow row in dt.Rows)
                {
                    switch (row.RowState)
                    {
                        case DataRowState.Added:
                            break;
                        case DataRowState.Deleted:
                            row.Delete();
                            break;
                        default:
                            break;
                    }
                }
                dt.AcceptChanges();
            }
            else
            {
                throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// 指定したインデックスのスコアリング基準テーブルが存在しているか
        /// </summary>
        /// <param name="index">インデックス</param>
        /// <returns></returns>
        public bool CheckScoringCriteriaTable(int index)
        {
            if (dataset.Tables.Contains(GetTableName_ScoringCriteriaTable(index)))
                return true;
            else return false;
        }

        /// <summary>
        /// 指定したインデックスのスコアリング基準テーブルの中身をクリアする
        /// </summary>
        /// <param name="index">インデックス</param>
        public void CrearScoringCriteriaTable(int index)
        {
            // Marks every row deleted, from the end because Added rows vanish on Delete. The table
            // must exist; for an unknown name the lookup gives null and this fails.
            for (int i = this.dataset.Tables[GetTableName_ScoringCriteriaTable(index)].Rows.Count - 1; i >= 0; i--)
            {
                this.dataset.Tables[GetTableName_ScoringCriteriaTable(index)].Rows[i].Delete();
            }
        }

        /// <summary>
        /// スコアリング基準テーブルを削除する
        /// </summary>
        /// <param name="dt">スコアリング基準テーブル</param>
        public void RemoveScoringCriteriaTable(DataTable dt)
        {
            // Removes by name, so whichever table has dt's name goes, even when it is a different
            // instance.
            if (dataset.Tables.Contains(dt.TableName))
            {
                dataset.Tables.Remove(dt.TableName);
            }
        }

        /// <summary>
        /// スコアリング基準テーブルを追加する
        /// </summary>
        /// <param name="dt">スコアリング基準テーブル</param>
        public void SetScoringCriteriaTable(DataTable dt)
        {
            // Adds dt only when no table has its name yet; otherwise the existing table is kept
            // and dt is not added.
            if (!dataset.Tables.Contains(dt.TableName))
            {
                dataset.Tables.Add(dt);
            }
        }

        #endregion

        #region 大問設定

        /// <summary>
        /// 大問設定テーブルの存在をチェック
        /// </summary>
        /// <returns>テーブルの存在</returns>
        public bool CheckBigQuestionSetting()
        {
            // The constructor always adds this table, so this is true unless setRecoveryData
            // restored tables without it.
            if (dataset.Tables.Contains(tableName_BigQuestionSetting))
                return true;
            else return false;
        }

        #endregion

        #region コピー

        /// <summary>
        /// スコアリング基準テーブルのリストを取得
        /// </summary>
        /// <returns></returns>
        public List<DataTable> GetCopyScoringCriteriaTableList()
        {
            // Deep copies of the criteria tables for display rows 0 to n-1, keeping their names;
            // CheckChangesData compares the live tables with such a snapshot.
            List<DataTable> result = new List<DataTable>();
            for (int i = 0; i < DisplayQuestionSettingDt.Rows.Count; i++)
            {
                if (CheckScoringCriteriaTable(i))
                {
                    result.Add(GetScoringCriteriaTable(i).Copy());
                }
            }
            return result;
        }

        /// <summary>
        /// 指定したtableNameのスコアリング基準のテーブルが存在するかどうかを調べる
        /// </summary>
        /// <param name="scoringCriteriaTableList">スコアリング基準テーブルのリスト</param>
        /// <param name="targetIndex">探したいスコアリング基準テーブルのインデックス</param>
        /// <returns></returns>
        private bool CheckScoringCriteriaTableOfTableList(List<DataTable> scoringCriteriaTableList, int targetIndex)
        {
            // Finds a snapshot table by its ScoringCriteria{i} name.
            var targetTableName = GetTableName_ScoringCriteriaTable(targetIndex);
            foreach (var dt in scoringCriteriaTableList)
            {
                if (targetTableName == dt.TableName)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 指定したtableNameのスコアリング基準のテーブルを取得する
        /// </summary>
        /// <param name="scoringCriteriaTableList">スコアリング基準テーブルのリスト</param>
        /// <param name="targetIndex">探したいスコアリング基準テーブルのインデックス</param>
        /// <returns></returns>
        private DataTable GetScoringCriteriaTableOfTableList(List<DataTable> scoringCriteriaTableList, int targetIndex)
        {
            // Returns null when the snapshot has no table for the index; CheckChangesData calls it
            // only after the existence check.
            var targetTableName = GetTableName_ScoringCriteriaTable(targetIndex);
            foreach (var dt in scoringCriteriaTableList)
            {
                if (targetTableName == dt.TableName)
                {
                    return dt;
                }
            }
            return null;
        }

        #endregion

        #region 判定者

        /// <summary>
        /// 判定者を削除
        /// </summary>
        /// <param name="scorerIDList">判定者IDのリスト</param>
        /// <param name="connectionString">接続文字列</param>
        /// <param name="dbTyp">DBタイプ</param>
        public static void RemoveQuestionScorer(List<long> scorerIDList, string connectionString, Core.BaseDAO.DBType dbTyp)
        {
            // Three statements per scorer, in order: rows with no SHEETORDERNUMBER move to scorer
            // -1, the scorer's remaining rows are deleted, and IndividualCellValue rows get the
            // 'ScorerDeleted_' prefix when userSerialNumber equals five characters from position 7
            // of the license code of the DATAFOLDERUSER whose ID is the scorer ID. Since the
            // update runs first, the moved rows survive the delete. scorerID is a long, so the
            // formatted SQL holds only its digits.
            using (var q_dao = new CommonXDAO.Question(connectionString, dbTyp))
            {
                foreach (long scorerID in scorerIDList)
                {
                    q_dao.DeleteScorerQUESTIONSCORERTABLE(string.Format(@"UPDATE [QUESTIONSCORERTABLE] SET [SCORERID] = -1 WHERE [SCORERID] = {0} AND [SHEETORDERNUMBER] IS NULL", scorerID));
                    q_dao.DeleteScorerQUESTIONSCORERTABLE(string.Format(@"DELETE FROM [QUESTIONSCORERTABLE] WHERE [SCORERID] = {0}", scorerID));
                    q_dao.DeleteScorerQUESTIONSCORERTABLE(string.Format(@"UPDATE [IndividualCellValue] SET [userSerialNumber] = 'ScorerDeleted_' || [userSerialNumber] WHERE [userSerialNumber] IN (SELECT SUBSTR([DATAFOLDERUSERLICENSECODE], 7, 5) FROM [DATAFOLDERUSER] WHERE [DATAFOLDERUSERID] = {0})", scorerID));
                }
            }
        }

        #endregion

        public void SetCategroyChoicesDt(DataTable categroyChoicesDt)
        {
            // Removes the current mark category table, renames the incoming one to the same name
            // and adds it. Remove throws when no such table is present, and the incoming table
            // must not already belong to another DataSet.
            this.dataset.Tables.Remove(tableName_MarkCategoryTable);
            categroyChoicesDt.TableName = tableName_MarkCategoryTable;
            this.dataset.Tables.Add(categroyChoicesDt);
        }

        public static bool CheckUserIsScorer(string connectionString, long userID, long testID, Core.BaseDAO.DBType dbTyp)
        {
            using (CommonXDAO.Question q_dao = new CommonXDAO.Question(connectionString, dbTyp))
            {
                // True when the DAO counts at least one scorer entry for the user and test.
                return q_dao.GetScorerCount(userID, testID) > 0;
            }
        }

        /// <summary>
        /// データセットに変更があるか否か
        /// </summary>
        /// <param name="defaultDataset">元のデータセット</param>
        public bool CheckChangesData(DataTable defaultDisplayQuestionSettingDt, List<DataTable> defaultScoringCriteriaTableList)
        {
            //カラム数
            if (this.DisplayQuestionSettingDt.Columns.Count != defaultDisplayQuestionSettingDt.Columns.Count)
            {
                // Returns true at the first difference found, checking the display table's shape,
                // then its cells, then the criteria tables.
                return true;
            }

            //行数
            if (this.DisplayQuestionSettingDt.Rows.Count != defaultDisplayQuestionSettingDt.Rows.Count)
            {
                return true;
            }

            //データの整合
            for (int i = 0; i < this.DisplayQuestionSettingDt.Rows.Count; i++)
            {
                // Cells are compared by position and as text, so 5 and "5" are equal, while a
                // reordered column counts as a change.
                for (int j = 0; j < this.DisplayQuestionSettingDt.Columns.Count; j++)
                {
                    if (this.DisplayQuestionSettingDt.Rows[i][j].ToString() != defaultDisplayQuestionSettingDt.Rows[i][j].ToString())
                    {
                        return true;
                    }
                }
            }

            //採点基準の整合
            for (int i = 0; i < this.DisplayQuestionSettingDt.Rows.Count; i++)
            {
                // Criteria tables are compared for each display index: a table on only one side, a
                // different row count, a row marked Deleted, or differing cell text counts as a
                // change.
                var checkNewTableExist = this.CheckScoringCriteriaTable(i);
                var checkOldTableExist = this.CheckScoringCriteriaTableOfTableList(defaultScoringCriteriaTableList, i);

                //存在チェック
                if (checkNewTableExist && checkOldTableExist)
                {
                    //存在する場合
                    DataTable newTable = this.GetScoringCriteriaTable(i);
                    DataTable oldTable = this.GetScoringCriteriaTableOfTableList(defaultScoringCriteriaTableList, i);

                    //行数
                    if (newTable.Rows.Count != oldTable.Rows.Count)
                    {
                        return true;
                    }

                    //データの整合
                    for (int j = 0; j < newTable.Rows.Count; j++)
                    {
                        // Rows.Count still includes Deleted rows, so deleting one of three leaves
                        // the counts equal; this check catches it before the row's fields are
                        // read, which would throw.
                        if (newTable.Rows[j].RowState == DataRowState.Deleted)
                        {
                            return true;
                        }
                        for (int k = 0; k < newTable.Columns.Count; k++)
                        {
                            if (newTable.Rows[j][k].ToString() != oldTable.Rows[j][k].ToString())
                            {
                                return true;
                            }
                        }

                    }

                }
                else if (!checkNewTableExist && checkOldTableExist || checkNewTableExist && !checkOldTableExist)
                {
                    //存在が異なる場合
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 「デジタル採点」の種類の採点方式で、書き込み欄の変更、採点タイプの変更があったら、
        /// 書き込み欄をリセットを促すためのメッセージを表示しているが、
        /// 現状、表示されるメッセージだけでは、どのような変更を行なった部分の問題で、リセットを促してるのかがわからないという問題が見つかった。
        /// 書き込み欄の変更があった時は、変更した問題かどうかが判断できて、
        /// 採点タイプの変更があった時は、記述印が入っているという条件を行ったが返す教科情報を取得するようにした。
        /// </summary>
        /// <param name="defaultDataset">歌詞の設定テーブル</param>
        /// <param name="defaultScoringCriteriaTableList">元の採点タイプのテーブル</param>
        /// <returns>変更のあった「デジタル採点」のリスト</returns>
        public List<string> CheckChangesDigitalScoringQuestionData(DataTable defaultDisplayQuestionSettingDt, List<DataTable> defaultScoringCriteriaTableList)
        {
            // For each digital-scoring display row, compares its correct answer and scoring type
            // text with the default row at the same index; at the first difference the name is
            // listed once, unless the current type is point addition or deduction. Example: a
            // changed answer under type 27 lists the question; a change to type 17 does not. The
            // default table needs at least as many rows.
            var alreadyNameList = new List<string>();
            var compareColumnNames = new string[] { columnName_displayTable_CorrectAnswer, columnName_displayTable_ScoringType };
            for (int i = 0; i < this.DisplayQuestionSettingDt.Rows.Count; i++)
            {
                var qName = this.DisplayQuestionSettingDt.Rows[i][columnName_displayTable_QuestionName].ToString();
                if (this.CheckDegitalScoringMarkCategory(qName))
                {
                    foreach (var columnName in compareColumnNames)
                    {
                        if (this.DisplayQuestionSettingDt.Rows[i][columnName].ToString() != defaultDisplayQuestionSettingDt.Rows[i][columnName].ToString() && !alreadyNameList.Contains(qName))
                        {
                            // Enum.Parse accepts numeric text, including numbers with no member,
                            // or a member name; empty or other text throws.
                            ScoringTypeEnum scoringType = (ScoringTypeEnum)Enum.Parse(typeof(ScoringTypeEnum), this.DisplayQuestionSettingDt.Rows[i][columnName_displayTable_ScoringType].ToString());
                            switch (scoringType)
                            {
                                case ScoringTypeEnum.pointAddition:
                                case ScoringTypeEnum.pointDeduction:
                                    break;
                                default:
                                    alreadyNameList.Add(this.DisplayQuestionSettingDt.Rows[i][columnName_displayTable_QuestionName].ToString());
                                    break;
                            }
                            // Leaves the column loop after the first differing column, whether or
                            // not the name was added.
                            break;
                        }
                    }
                }
            }

            return alreadyNameList;
        }
        #region Layout更新

        /// <summary>
        /// スキャンデータの設問から画像ファイル名を取得する
        /// </summary>
        /// <param name="connStringScannedData">接続文字列</param>
        /// <param name="dataUnitID">データ単位ID</param>
        /// <returns>画像ファイル名</returns>
        public static string GetImageSourceFileName(string connStringScannedData, long dataUnitID)
        {
            // Returns the last file name among rows without a read error, or an empty string when
            // there is none; null rows are skipped. Example: a (no error), b (error), c (no error)
            // gives c.
            var scannedDataEntity = ScannedDataEntityUseDataUnit.CreateScannedDataEntity(connStringScannedData, dataUnitID,
                Core.BaseDAO.DBType.SQLite, true, false, false);

            var rows = (scannedDataEntity as ScannedDataEntityUseDataUnit).GetCorrectAnswerImageFileNames();

            var fileName = "";
            foreach (var row in rows)
            {
                if (row != null && row.Field<long>("readErrorType") == (long)Enums.ReadErrorType.NoError)
                {
                    fileName = row.Field<string>("fileName");
                }
            }
            return fileName;
        }

        /// <summary>
        /// スキャンデータの設問から画像ファイル名を取得する
        /// </summary>
        /// <param name="connStringScannedData">接続文字列</param>
        /// <param name="dataUnitID">データ単位ID</param>
        /// <returns>画像ファイル名</returns>
        public static List<string> GetImageSourceFileNames(string connStringScannedData, long dataUnitID)
        {
            // Same rows, but every error-free file name is returned, in row order.
            var scannedDataEntity = ScannedDataEntityUseDataUnit.CreateScannedDataEntity(connStringScannedData, dataUnitID,
                Core.BaseDAO.DBType.SQLite, true, false, false);

            var rows = (scannedDataEntity as ScannedDataEntityUseDataUnit).GetCorrectAnswerImageFileNames();

            var fileNames = new List<string>();
            foreach (var row in rows)
            {
                if (row != null && row.Field<long>("readErrorType") == (long)Enums.ReadErrorType.NoError)
                {
                    fileNames.Add(row.Field<string>("fileName"));
                }
            }
            return fileNames;
        }

        public double GetTestPoint(long dataUnitID)
        {
            // Sums SCORE of question rows whose PARENTID text equals dataUnitID, skipping empty
            // scores. Example: "3", "" and "2.5" give 5.5. It reads the question table, not the
            // display table, so edits made only in the display table are not counted; a
            // non-numeric score throws.
            DataTable q_dt = this.dataset.Tables[GettableName_QUESTIONTABLE()];
            double result = 0;
            foreach (DataRow dr in q_dt.Rows)
            {
                if (dr[GetColumnName_QUESTIONTABLE_PARENTID()].ToString() == dataUnitID.ToString() && dr[GetColumnName_QUESTIONTABLE_SCORE()].ToString() != "")
                {
                    result = result + double.Parse(dr[GetColumnName_QUESTIONTABLE_SCORE()].ToString());
                }
            }

            return result;
        }

        #endregion

        /// <summary>
        /// 設問設定で削除された設問のQuestionTableの行を削除する
        /// </summary>
        public void DeleteQuestionTableRowIfNotExistDisplayTable()
        {
            // Walks backwards so removals do not shift rows still to be checked. RemoveAt drops
            // the row outright rather than marking it Deleted, so it leaves no pending change in
            // the table.
            for (int i = this.QuestionDt.Rows.Count - 1; i >= 0; i--)
            {
                string qName = this.QuestionDt.Rows[i][columnName_QUESTIONTABLE_QUESTIONNAME].ToString();
                if (!this.DisplayQuestionSettingDt.AsEnumerable().Any(r => r[columnName_displayTable_QuestionName].ToString() == qName))
                {
                    this.QuestionDt.Rows.RemoveAt(i);
                }
            }
        }

        #region フリーフォーマットのスキャン用正解データ登録対象問題チェック


        /// <summary>
        /// フリーフォーマットの設問で正解・選択肢を登録するかどうか
        /// </summary>
        /// <param name="row">教科情報テーブル(displayTable)の1行データ</param>
        /// <returns></returns>
        public static bool AddFreeFormatQuestionCorrectAnswer_Choices(DataRow row)
        {
            // Parses the display cell's text. Empty text throws, and a number with no member or a
            // member not listed, such as group or judgeByUser_ABCScoring, reaches the default and
            // throws. The user-judged and questionnaire selection or free-word types return true;
            // the other listed types return false.
            ScoringTypeEnum type = (ScoringTypeEnum)Enum.Parse(typeof(ScoringTypeEnum), row[GetColumnName_displayTable_ScoringType()].ToString());
            switch (type)
            {
                case ScoringTypeEnum.judgeByUser_PluralMarkChoice:
                case ScoringTypeEnum.judgeByUser:
                case ScoringTypeEnum.digiRakuQuestionnaireSelection:
                case ScoringTypeEnum.digiRakuQuestionnaireFreeWord:
                case ScoringTypeEnum.judgeByUser_MatchFull:
                case ScoringTypeEnum.judgeByUser_MatchPartial:
                case ScoringTypeEnum.judgeByUser_MatchConsecution:
                case ScoringTypeEnum.judgeByUser_MatchPartialCorrectAnswers:
                    return true;
                case ScoringTypeEnum.none:
                case ScoringTypeEnum.normal:
                case ScoringTypeEnum.MatchFull:
                case ScoringTypeEnum.MatchPartial:
                case ScoringTypeEnum.MatchConsecution:
                case ScoringTypeEnum.MatchPartialCorrectAnswers:
                case ScoringTypeEnum.MatchConsecutionOR:
                case ScoringTypeEnum.PluralMarkChoice:
                case ScoringTypeEnum.PluralMarkMatchFull:
                case ScoringTypeEnum.PluralMarkMatchPartial:
                case ScoringTypeEnum.AllCorrectAnswers:
                case ScoringTypeEnum.AnswerningCorrectAnswers:
                case ScoringTypeEnum.Skip:
                case ScoringTypeEnum.MarkMatchOR:
                case ScoringTypeEnum.blankCorrect:
                case ScoringTypeEnum.markScore:
                case ScoringTypeEnum.repeat:
                case ScoringTypeEnum.pointAddition:
                case ScoringTypeEnum.pointDeduction:
                case ScoringTypeEnum.numMark:
                case ScoringTypeEnum.markScoreAdd:
                case ScoringTypeEnum.digiRakuQuestionnaireMarkNomal:
                case ScoringTypeEnum.digiRakuQuestionnaireMarkMulti:
                case ScoringTypeEnum.digiRakuQuestionnaireNotUse:
                    return false;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// フリーフォーマットの設問で正解・選択肢を登録するかどうか
        /// </summary>
        /// <param name="markCategoryDisplayName">マークカテゴリ表示名</param>
        /// <returns></returns>
        public static bool AddFreeFormatQuestionCorrectAnswer_Choices(SheetInfoEntity sheetInfoEntity, string markCategoryDisplayName)
        {
            // True only when a mark category is found for the display name and its group type has
            // the digitalScoring flag; an unknown name gives false.
            bool result = false;
            DataRow categoryItem = sheetInfoEntity.getMarkCategory(markCategoryDisplayName);
            if (categoryItem != null)
            {
                int groupType = int.Parse(categoryItem["markGroupType"].ToString());
                if ((groupType & (int)Enums.MarkGroupType.digitalScoring) == (int)Enums.MarkGroupType.digitalScoring)
                {
                    result = true;
                }
            }
            return result;
        }

        #endregion

        public System.Data.DataSet getdatasetCopy()
        {
            // Deep copy of every table's schema and data; setRecoveryData restores from such a
            // copy.
            return this.dataset.Copy();
        }

        public void setRecoveryData(System.Data.DataSet dsBackup)
        {
            // Clears the DataSet and adds copies of the backup's tables, so the backup stays
            // usable for another restore. Properties find the restored tables by name;
            // PointAllocation, BigQuestionSetting and isCreateScoreColumnAndRow are not
            // recomputed.
            this.dataset.Tables.Clear();
            foreach (DataTable dt in dsBackup.Tables)
            {
                this.dataset.Tables.Add(dt.Copy());
            }
        }

        public void setInportData(System.Data.DataTable dtDisplayQuestionSetting, List<System.Data.DataTable> lstScoringCriteriaTable, System.Data.DataTable dtQuestionCategory, System.Data.DataTable dtQuestionCategoryItem, System.Data.DataTable dtQuestionCategoryItemMaster, System.Data.DataTable dtCategoryChoices, System.Data.DataTable dtQuestion)
        {
            // Criteria tables are removed for the current display row count before the display
            // table is replaced, so the old count decides which go; imported criteria tables are
            // added unless their name is taken. The other six tables are replaced by name and not
            // renamed, so each must carry the name its property looks up, and Remove throws if one
            // is absent.
            for (int i = 0; i < DisplayQuestionSettingDt.Rows.Count; i++)
            {
                if (this.CheckScoringCriteriaTable(i))
                {
                    this.dataset.Tables.Remove(GetTableName_ScoringCriteriaTable(i));
                }
            }

            foreach (DataTable csvScoringCriteriaTable in lstScoringCriteriaTable)
            {
                if (!this.dataset.Tables.Contains(csvScoringCriteriaTable.TableName))
                {
                    this.dataset.Tables.Add(csvScoringCriteriaTable);
                }
            }

            this.dataset.Tables.Remove(tableName_displayTable);
            this.dataset.Tables.Add(dtDisplayQuestionSetting);

            this.dataset.Tables.Remove(tableName_QuestionCategory);
            this.dataset.Tables.Add(dtQuestionCategory);

            this.dataset.Tables.Remove(tableName_QUESTIONCATEGORYITEMTABLE);
            this.dataset.Tables.Add(dtQuestionCategoryItem);

            this.dataset.Tables.Remove("QUESTIONCATEGORYITEMMASTER");
            this.dataset.Tables.Add(dtQuestionCategoryItemMaster);

            this.dataset.Tables.Remove(tableName_MarkCategoryTable);
            this.dataset.Tables.Add(dtCategoryChoices);

            this.dataset.Tables.Remove(tableName_QUESTIONTABLE);
            this.dataset.Tables.Add(dtQuestion);


        }

        public static void CreateDbTable(string connectionString, Core.BaseDAO.DBType dbType)
        {
            // Creates the group owner and MapFrameLessPart tables, and adds the area face-side
            // column only when the DAO reports it absent.
            using (var dao = new CommonXDAO.Question(connectionString, dbType))
            {
                dao.CreateTableQUESTIONTABLEGROUPOWNER();
                dao.CreateTableMapFrameLessPart();
                if (!dao.ExistAreaIsFaceSideColumn())
                {
                    dao.AddColumnAreaIsFaceSide();
                }
            }
        }

        public static void deleteQUESTIONTABLEGROUPOWNER(string connectionString, Core.BaseDAO.DBType dbType, long parentID)
        {
            using (var dao = new CommonXDAO.Question(connectionString, dbType))
            {
                dao.DeleteQUESTIONTABLEGROUPOWNER(parentID);
            }
        }

        public static DataTable getMapFrameLessPart(string connectionString, Core.BaseDAO.DBType dbType, long parentID)
        {
            DataTable result;
            using (var dao = new CommonXDAO.Question(connectionString, dbType))
            {
                result = dao.GetMapFrameLessPart(parentID);
            }
            return result;
        }

        public static void deleteMapFrameLessPart(string connectionString, Core.BaseDAO.DBType dbType, long parentID)
        {
            using (var dao = new CommonXDAO.Question(connectionString, dbType))
            {
                dao.DeleteMapFrameLessPart(parentID);
            }
        }

        #region IndividualCellValueの重要な情報を持っている列の削除


        /// <summary>
        /// 指定の教科情報にスキャンデータが登録されている場合、
        /// そのスキャンデータにおけるIndividualCellValueの指定した設問の情報を判別不能にする。
        /// </summary>
        /// <param name="parentID">教科情報ID</param>
        /// <param name="questionName">設問名</param>
        public static void updateScannedDataCell(CommonXDAO.Question dao, long parentID, string questionName)
        {
            // Passes straight to the caller's DAO.
            dao.updateScannedDataCell(parentID, questionName);
        }

        /// <summary>
        /// 指定の教科情報にスキャンデータがない場合、
        /// IndividualCellValue_Administratorの関連データを削除する
        /// </summary>
        /// <param name="parentID">教科情報ID</param>
        /// <param name="questionName">設問名</param>
        public static void RemoveIndividualCellValue(CommonXDAO.Question dao, long parentID, string questionName)
        {
            // Removes from IndividualCellValue first, then through
            // RemoveIndividualCellValueAdministrator, both on the caller's DAO.
            dao.RemoveIndividualCellValue(parentID, questionName);
            dao.RemoveIndividualCellValueAdministrator(parentID, questionName);
        }
        #endregion

        #region 色んな定数を返すやつら 複数箇所で
        /// <summary>
        /// 区切り文字(配点・設問)
        /// </summary>
        public static string GetDelimiter_Comma()
        {
            return delimiter_Comma;
        }

        /// <summary>
        /// 区切り文字(設問)
        /// </summary>
        public static string GetDelimiter_Pipe()
        {
            return delimiter_Pipe;
        }

        /// <summary>
        /// データセット名
        /// </summary>
        public static string GetDatasetName()
        {
            return DatasetName;
        }

        /// <summary>
        /// テーブル名(設問)
        /// </summary>
        public static string GettableName_QUESTIONTABLE()
        {
            return tableName_QUESTIONTABLE;
        }

        public static string GettableName_QUESTIONSCORERTABLE()
        {
            return tableName_QUESTIONSCORERTABLE;
        }

        /// <summary>
        /// カラム名(設問)(PRIMARYKEY・整理番号)
        /// </summary>
        public static string GetColumnName_QUESTIONTABLE_QUESTIONID()
        {
            return columnName_QUESTIONTABLE_QUESTIONID;
        }

        /// <summary>
        /// カラム名(設問)(教科情報番号)
        /// </summary>
        public static string GetColumnName_QUESTIONTABLE_PARENTID()
        {
            return columnName_QUESTIONTABLE_PARENTID;
        }

        /// <summary>
        /// カラム名(設問)(名前)
        /// </summary>
        public static string GetColumnName_QUESTIONTABLE_QUESTIONNAME()
        {
            return columnName_QUESTIONTABLE_QUESTIONNAME;
        }

        /// <summary>
        /// カラム名(設問)(正解)
        /// </summary>
        public static string GetColumnName_QUESTIONTABLE_CORRECT()
        {
            return columnName_QUESTIONTABLE_CORRECT;
        }

        /// <summary>
        /// カラム名(設問)(配点)
        /// </summary>
        public static string GetColumnName_QUESTIONTABLE_SCORE()
        {
            return columnName_QUESTIONTABLE_SCORE;
        }

        /// <summary>
        /// カラム名(設問)(減点)
        /// </summary>
        public static string GetColumnName_QUESTIONTABLE_SCOREDOWN()
        {
            return columnName_QUESTIONTABLE_SCOREDOWN;
        }

        /// <summary>
        /// カラム名(設問)(正解の判定方法)
        /// </summary>
        public static string GetColumnName_QUESTIONTABLE_SCORINGTYPE()
        {
            return columnName_QUESTIONTABLE_SCORINGTYPE;
        }

        /// <summary>
        /// テーブル名(カテゴリ項目)
        /// </summary>
        public static string GetTableName_QUESTIONCATEGORYITEMTABLE()
        {
            return tableName_QUESTIONCATEGORYITEMTABLE;
        }

        /// <summary>
        /// カラム名(カテゴリ項目)(設問情報(biggeneration)Table・整理番号)
        /// </summary>
        public static string GetColumnName_QUESTIONCATEGORYITEMTABLE_QUESTIONID()
        {
            return columnName_QUESTIONCATEGORYITEMTABLE_QUESTIONID;
        }

        /// <summary>
        /// カラム名(カテゴリ項目)(カテゴリTable・整理番号)
        /// </summary>
        public static string GetColumnName_QUESTIONCATEGORYITEMTABLE_QUESTIONCATEGORYID()
        {
            return columnName_QUESTIONCATEGORYITEMTABLE_QUESTIONCATEGORYID;
        }

        /// <summary>
        /// カラム名(カテゴリ項目)(教科情報番号)
        /// </summary>
        public static string GetColumnName_QUESTIONCATEGORYITEMTABLE_PARENTID()
        {
            return columnName_QUESTIONCATEGORYITEMTABLE_PARENTID;
        }

        /// <summary>
        /// カラム名(カテゴリ項目)(名前)
        /// </summary>
        public static string GetColumnName_QUESTIONCATEGORYITEMTABLE_QUESTIONCATEGORYITEMNAME()
        {
            return columnName_QUESTIONCATEGORYITEMTABLE_QUESTIONCATEGORYITEMNAME;
        }

        /// <summary>
        /// 設問情報入力画面で使用するテーブル名(カテゴリ項目)
        /// </summary>
        public static string GetTableName_displayTable()
        {
            return tableName_displayTable;
        }

        /// <summary>
        /// 設問情報入力画面で使用するカラム名(PRIMARYKEY・整理番号、類似処理あり)
        /// </summary>
        public static string GetColumnName_displayTable_Id()
        {
            return columnName_displayTable_Id;
        }

        /// <summary>
        /// 設問情報入力画面で使用するテーブル名・カラム名(教科情報番号、類似処理あり)
        /// </summary>
        public static string GetColumnName_displayTable_Parent()
        {
            return columnName_displayTable_Parent;
        }

        /// <summary>
        /// 設問情報入力画面で使用するカラム名(設問)
        /// </summary>
        public static string GetColumnName_displayTable_QuestionName()
        {
            return columnName_displayTable_QuestionName;
        }

        /// <summary>
        /// 設問情報入力画面で使用するカラム名(設問)(カタカナ対応版)
        /// </summary>
        public static string GetColumnName_displayTable_QuestionNameKatakana()
        {
            return columnName_displayTable_QuestionNameKatakana;
        }

        /// <summary>
        /// 設問情報入力画面で使用するカラム名(正解判定用。choicesRowで使用。)
        /// </summary>
        public static string GetColumnName_displayTable_Choices()
        {
            return columnName_displayTable_Choices;
        }

        /// <summary>
        /// 設問情報入力画面で使用するカラム名(正解CorrectRow)
        /// </summary>
        public static string GetColumnName_displayTable_CorrectAnswer()
        {
            return columnName_displayTable_CorrectAnswer;
        }

        /// <summary>
        /// 設問情報入力画面で使用するカラム名(配点scoreRow)
        /// </summary>
        public static string GetColumnName_displayTable_Score()
        {
            return columnName_displayTable_Score;
        }

        /// <summary>
        /// 設問情報入力画面で使用するカラム名(減点)
        /// </summary>
        public static string GetColumnName_displayTable_ScoreDown()
        {
            return columnName_displayTable_ScoreDown;
        }

        /// <summary>
        /// 設問情報入力画面で使用するカラム名(部分点)
        /// </summary>
        public static string GetColumnName_displayTable_PartialScore()
        {
            return columnName_displayTable_PartialScore;
        }

        /// <summary>
        /// 設問情報入力画面で使用するカラム名(合否コードSetting)
        /// </summary>
        public static string GetColumnName_displayTable_ScoringType()
        {
            return columnName_displayTable_ScoringType;
        }

        /// <summary>
        /// 設問情報入力画面で使用するカラム名(グループ設定)
        /// </summary>
        public static string GetColumnName_displayTable_GroupSetting()
        {
            return columnName_displayTable_GroupSetting;
        }

        public static string GetColumnName_displayTable_UsableScoringTypes()
        {
            return columnName_displayTable_UsableScoringTypes;
        }


        /// <summary>
        /// 設問情報入力画面で使用するカラム名(判定結果シンボル)
        /// </summary>
        public static string GetColumnName_displayTable_DecisionSymbols()
        {
            return columnName_displayTable_DecisionSymbols;
        }

        /// <summary>
        /// テーブル名(カテゴリ)
        /// </summary>
        public static string GetTableName_QuestionCategory()
        {
            return tableName_QuestionCategory;
        }

        /// <summary>
        /// カラム名(カテゴリ)(PRIMARYKEY・整理番号)
        /// </summary>
        public static string GetColumnName_QuestionCategory_Id()
        {
            return columnName_QuestionCategory_Id;
        }

        /// <summary>
        /// カラム名(カテゴリ)(教科情報番号)
        /// </summary>
        public static string GetColumnName_QuestionCategory_Parent()
        {
            return columnName_QuestionCategory_Parent;
        }

        /// <summary>
        /// カラム名(カテゴリ)(カテゴリ名)
        /// </summary>
        public static string GetColumnName_QuestionCategory_CategoryName()
        {
            return columnName_QuestionCategory_CategoryName;
        }

        /// <summary>
        /// テーブル名(カテゴリと用紙記述の設定)
        /// </summary>
        public static string GetTableName_MarkCategoryTable()
        {
            return tableName_MarkCategoryTable;
        }

        /// <summary>
        /// テーブル名(採点基準)
        /// </summary>
        public static string GetTableName_ScoringCriteriaTable(int index)
        {
            // The index is the question or display row position. Example: 3 gives
            // ScoringCriteria3. SetScoringCriteriaDataTable builds the same name by concatenation,
            // so both must change together.
            return "ScoringCriteria" + index;
        }

        /// <summary>
        /// カラム名(採点基準)(PRIMARYKEY・整理番号)
        /// </summary>
        public static string GetColumnName_ScoringCriteriaTable_ScoringCriteriaID()
        {
            return columnName_ScoringCriteriaTable_ScoringCriteriaID;
        }

        /// <summary>
        /// カラム名(採点基準)(項目, 配点)
        /// </summary>
        public static string GetColumnName_ScoringCriteriaTable_Text()
        {
            return columnName_ScoringCriteriaTable_Text;
        }

        /// <summary>
        /// カラム名(採点基準)(点数)
        /// </summary>
        public static string GetColumnName_ScoringCriteriaTable_Score()
        {
            return columnName_ScoringCriteriaTable_Score;
        }

        /// <summary>
        /// カラム名(採点基準)(判定方法)
        /// </summary>
        public static string GetColumnName_ScoringCriteriaTable_OrderNumber()
        {
            return columnName_ScoringCriteriaTable_OrderNumber;
        }

        /// <summary>
        /// 大問の設定テーブルを取得する
        /// </summary>
        public DataTable BigQuestionSettingDt
        {
            get
            {
                // Null when no table of that name is present, as DataTableCollection's name lookup
                // returns for an unknown name.
                return this.dataset.Tables[tableName_BigQuestionSetting];
            }
        }

        /// <summary>
        /// テーブル名「大問の設定」
        /// </summary>
        public static string GetTableName_BigQuestionSetting()
        {
            return tableName_BigQuestionSetting;
        }

        /// <summary>
        /// カラム名「大問の設定(ID)」
        /// </summary>
        public static string GetColumnName_BigQuestionSetting_ID()
        {
            return columnName_bigQuestionSetting_ID;
        }

        /// <summary>
        /// カラム名「大問の設定(親ID)」
        /// </summary>
        public static string GetColumnName_BigQuestionSetting_ParentID()
        {
            return columnName_bigQuestionSetting_ParentID;
        }

        /// <summary>
        /// カラム名「大問の設定(オプション名)」
        /// </summary>
        public static string GetColumnName_BigQuestionSetting_OptionName()
        {
            return columnName_bigQuestionSetting_optionName;
        }

        /// <summary>
        /// カラム名「大問の設定(設定値)」
        /// </summary>
        public static string GetColumnName_BigQuestionSetting_OptionValue()
        {
            return columnName_bigQuestionSetting_optionValue;
        }

        /// <summary>
        /// カラム名「大問の設定(大問範囲開始)
        /// </summary>
        public static string GetColumnName_BigQuestionSetting_StartCategoryColumnName()
        {
            return columnName_bigQuestionSetting_startCategoryColumnName;
        }

        /// <summary>
        /// カラム名「大問の設定(大問範囲終了)
        /// </summary>
        public static string GetColumnName_BigQuestionSetting_EndCategoryColumnName()
        {
            return columnName_bigQuestionSetting_endCategoryColumnName;
        }

        /// <summary>
        /// テーブル名(グループ)
        /// </summary>
        public static string GetTableName_QUESTIONTABLE_GROUPOWNER()
        {
            return tableName_QUESTIONTABLE_GROUPOWNER;
        }

        public static string GetTableName_MapFrameLessPart()
        {
            return tableName_MapFrameLessPart;
        }
        #endregion

        #region IDisposable Support

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Repeat calls return at once. With disposing true the DataSet is disposed; the flag is
        /// set either way.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed)
                return;

            if (disposing)
            {
                // マネージリソースの解放
                this.dataset.Dispose();
            }

            this.disposed = true;
        }
        #endregion
    }
}
