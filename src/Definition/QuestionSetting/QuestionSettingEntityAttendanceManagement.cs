/*
 * Builds the in-memory DataSet behind the attendance-management question settings for one parent
 * ID. The constructor fetches question categories, questions, category items, mark categories and
 * the category item master through DAOs, renames each table and adds it to the dataset. It also
 * adds one scoring-criteria table for each point-addition or point-deduction question. The last
 * table added is the display table, built from the earlier tables plus the self-grading flag, and
 * point allocation is then reset.
 */
using System;
using System.Data;
using CommonXDAO;
using static Core.BaseDAO;
using static Definition.QuestionSetting.questionSettingDisplayDtCreator;
namespace Definition.QuestionSetting {
	/// <summary>
	/// 研修点呼＿出欠管理用です
	/// </summary>
	public class QuestionSettingEntityAttendanceManagement : QuestionSettingEntity {

		public QuestionSettingEntityAttendanceManagement(string connectionString, long parentId, SheetInfoEntity sheetInfoEntity, string sheetType, DBType dbType) : base(connectionString, parentId, sheetInfoEntity, sheetType, dbType) {

			DataunitEntity dataunitEntity = new DataunitEntity(connectionString, DBType.SQLite);
			// The self-grading flag is read before the DAO block because only the display-table
			// builder at the end uses it.
			bool kamokuIsJikosaitenn = dataunitEntity.KamokuIsJikosaitenn(parentId);//自己採点かどうか受け取る

			using(Question questionDAO = new Question(connectionString, DBType.SQLite)) {
				dataset = new DataSet(GetTableName_displayTable());
				//設問カテゴリテーブル
				DataTable questionCategoryDt = questionDAO.GetQUESTIONCATEGORY("PARENTID = " + ParentID.ToString());
				// Each table is renamed before it is added, so it carries the name from the shared
				// helpers rather than the DAO's default name.
				questionCategoryDt.TableName = GetTableName_QuestionCategory();
				dataset.Tables.Add(questionCategoryDt);
				//設問テーブル
				DataTable questionDt = questionDAO.GetQUESTION($"{GetColumnName_QUESTIONCATEGORYITEMTABLE_PARENTID()} = {parentId.ToString()}");
				questionDt.TableName = GettableName_QUESTIONTABLE();
				dataset.Tables.Add(questionDt);
				//設問カテゴリ項目テーブル
				DataTable questionCategoryItemTable = questionDAO.GetQUESTIONCATEGORYITEM($"{GetColumnName_QUESTIONCATEGORYITEMTABLE_PARENTID()} = {parentId.ToString()}");
				questionCategoryItemTable.TableName = tableName_QUESTIONCATEGORYITEMTABLE;
				dataset.Tables.Add(questionCategoryItemTable);
				//採点項目テーブル
				DataTable categroyChoicesDt = sheetInfoEntity.GetMarkCategoryAndChoicesDt(sheetType, GetDelimiter_Pipe());
				categroyChoicesDt.TableName = tableName_MarkCategoryTable;
				dataset.Tables.Add(categroyChoicesDt);
				//配点テーブルをセット
				SetScoringCriteriaDataTable(questionDt, connectionString);
				
				//大問別入力設定テーブルをセット
				SetBigQuestionSettingTable(questionDAO, sheetInfoEntity, sheetType, categroyChoicesDt);
				//設問の名称系をセット
				SetQuestionNameType(questionDAO);

				//接続先を保持（Save時も使う）
				this.sheetInfoEntity = sheetInfoEntity;
				// Rows are sorted by category ID, then item order. The added name column is filled
				// below by matching category IDs, so master rows with no matching category keep a
				// null name.
				DataTable qCIMDatatable = questionDAO.GetQUESTIONCATEGORYITEMMASTER("PARENTID = " + parentId.ToString(), "QUESTIONCATEGORYID, QUESTIONCATEGORYITEMORDER");
				qCIMDatatable.TableName = "QUESTIONCATEGORYITEMMASTER";
				qCIMDatatable.Columns.Add("QUESTIONCATEGORYNAME", typeof(string));
				//設問カテゴリIDから設問カテゴリ名をセット
				foreach (DataRow row in this.QuestionCategoryDt.Rows) {
					long questionCategoryId = long.Parse(row[GetColumnName_QuestionCategory_Id()].ToString());
					string questionCategoryName = row[GetColumnName_QuestionCategory_CategoryName()].ToString();
					foreach (DataRow qCIMRow in qCIMDatatable.Rows) {
						// Both sides are parsed as long, so a non-numeric ID throws
						// FormatException and aborts construction.
						if (long.Parse(qCIMRow["QUESTIONCATEGORYID"].ToString()) == questionCategoryId) {
							qCIMRow["QUESTIONCATEGORYNAME"] = questionCategoryName;
						}
					}
				}
				//設問カテゴリ項目マスター
				dataset.Tables.Add(qCIMDatatable);


				//表示用DataTableを作成
				dataset.Tables.Add(new questionSettingDisplayDtCreator().CreateDisplayDt_Notcommit(QuestionDt, categroyChoicesDt, QuestionCategoryDt, questionCategoryItemTable, ParentID, sheetType, qCIMDatatable, kamokuIsJikosaitenn, this.sheetInfoEntity));
			}

			//配点は必ずリセットして、次ページなどに行かれないようにする
			ResetPointAllocation();
			//スコア列と行を作っていないので初期化状態でセット
			isCreateScoreColumnAndRow = false;
		}

		/// <summary>
		/// 配点テーブルをセット
		/// </summary>
		void SetScoringCriteriaDataTable(DataTable questionDt, string connectionStringScoringCriteria) {
			using(CommonXDAO.ScoringCriteriaDAO scoringCriteriaDAO = new CommonXDAO.ScoringCriteriaDAO(connectionStringScoringCriteria)) {
				foreach (DataRow row in questionDt.Rows) {
					// The parsed integer is cast to the enum without a range check. Values that
					// are neither addition nor deduction are skipped.
					QuestionSettingEntity.ScoringTypeEnum scoringType = (ScoringTypeEnum)int.Parse(row[GetColumnName_QUESTIONTABLE_SCORINGTYPE()].ToString());
					if (scoringType == QuestionSettingEntity.ScoringTypeEnum.pointAddition || scoringType == QuestionSettingEntity.ScoringTypeEnum.pointDeduction) {
						// The row position becomes the table suffix. A qualifying question at
						// index 2 yields ScoringCriteria2, so the suffixes skip the indexes of
						// questions with other scoring types.
						int count = questionDt.Rows.IndexOf(row);
						// This is a direct unboxing cast, so the column value must already be a
						// long or an InvalidCastException is thrown.
						long questionId = (long)row[GetColumnName_QUESTIONTABLE_QUESTIONID()];
						DataTable dt = scoringCriteriaDAO.GetScoringCriteria(questionId);
						dt.TableName = "ScoringCriteria" + count.ToString();
						dataset.Tables.Add(dt);
					}
				}
			}
		}
		/// <summary>
		/// 大問設定テーブルを挿入する
		/// </summary>
		void SetBigQuestionSettingTable(Question dao, SheetInfoEntity sheetInfoEntity, string sheetType, DataTable categroyChoicesDt) {
			DataTable dataunitOption = dao.GetDataunitOption("DATAUNITID = " + ParentID.ToString());
		}
	}
}
