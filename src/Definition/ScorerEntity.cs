/*
 * Builds and saves a scorer-assignment grid for one analyser unit. Each row is a sheet keyed by
 * its sheet order number, with key-number text columns and one ScorerDataList column per scored
 * question. The constructor makes sure the schema has the sheet order number column and the
 * display-control view. CreateScorerTable then fills the grid through ScorerDAO in four reader
 * passes, closing the connection after each one. UpdateData collects individual cell value inserts
 * and scorer inserts, then replaces the unit's scorer rows in one ScorerDAO transaction. Target
 * checks cache one scorer's questions, sheets and cells, and the legacy section merges old
 * range-based settings into the grid.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.Common;
using System.ComponentModel;
using CommonXDAO;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using Definition.QuestionSetting;
using Core;

namespace Definition
{
	/// <summary>
	/// 採点エンティティ
	/// </summary>
	public class ScorerEntity
	{
		#region 拡張プロパティキー
		/// <summary>質問ID</summary>
		public const string EXTENDED_PROPERTY_KEY_QUESTIONID = "QUESTIONID";
		/// <summary>採点種別</summary>
		public const string EXTENDED_PROPERTY_KEY_SCORINGTYPE = "SCORINGTYPE";
		/// <summary>配点</summary>
		public const string EXTENDED_PROPERTY_KEY_SCORE = "SCORE";
		#endregion

		#region カラム名
		/// <summary>シート通し番号カラム</summary>
		public const string COLUMN_NAME_SHEETORDERNUMBER = "SHEETORDERNUMBER";
		/// <summary>解析器ユニットIDカラム</summary>
		public const string columnName_DATAUNITID = "DATAUNITID";
		/// <summary>採点者IDカラム</summary>
		public const string columnName_SCORERID = "SCORERID";
		/// <summary>並び順カラム</summary>
		public const string columnName_orderNumber = "orderNumber";
		/// <summary>範囲種別カラム</summary>
		public const string columnName_rangeType = "rangeType";
		/// <summary>範囲値カラム</summary>
		public const string columnName_rangeValue = "rangeValue";
		#endregion

		#region プロパティ
		/// <summary>データベース接続文字列</summary>
		public string ConnectionString { get; private set; }

		/// <summary>解析器ユニットID</summary>
		public long DataUnitID { get; private set; }
		#endregion

		#region コンストラクタ
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="connectionString">データベース接続文字列</param>
		/// <param name="dataUnitID">解析器ユニットID</param>
		public ScorerEntity(string connectionString, long dataUnitID)
		{
			// Both values have private setters, so every later query made by this instance targets
			// the same database and the same unit.
			this.ConnectionString = connectionString;
			this.DataUnitID = dataUnitID;

			// フィールドの存在確認と、存在しない場合にフィールド追加
			using (ScorerDAO dao = new ScorerDAO(connectionString))
			{
				// The schema check runs before any caller can use the instance, so
				// CreateScorerTable and UpdateData can rely on the sheet order number column and
				// the view being present.
				this.CheckAndAddSheetOrderNumberColumn(dao);
			}
		}

		/// <summary>
		/// シート通し番号列があるかチェックし、なければ追加する。
		/// </summary>
		/// <param name="dao"></param>
		private void CheckAndAddSheetOrderNumberColumn(ScorerDAO dao)
		{
			// The column is added only when it is missing, so constructing several entities
			// against the same database does not try to add it twice.
			bool result = dao.ExistSheetOrderNumberColumn();
			if (result == false)
			{
				dao.AddSheetOrderNumberColumn();
			}

			// 表示制御ビュー
			if (dao.ExistAdvancedQuestionScorerView() == false)
			{
				// The view is checked on its own, whether or not the column had to be added in the
				// step above.
				dao.CreateAdvancedQuestionScorerView();
			}
		}

		/// <summary>
		/// シート通し番号列があるかチェックし、なければ追加する。
		/// </summary>
		/// <param name="connectionString"></param>
		public static void CheckAndAddSheetOrderNumberColumn(string connectionString)
		{
			// Static counterpart of the private check, for callers that need the schema prepared
			// without building an entity. It does the same two steps in the same order, using its
			// own DAO scope.
			using (ScorerDAO dao = new ScorerDAO(connectionString))
			{
				bool result = dao.ExistSheetOrderNumberColumn();
				if (result == false)
				{
					dao.AddSheetOrderNumberColumn();
				}

				// 表示制御ビュー
				if (dao.ExistAdvancedQuestionScorerView() == false)
				{
					dao.CreateAdvancedQuestionScorerView();
				}
			}
		}
		#endregion

		#region メソッド

		#region 採点表作成

		/// <summary>
		/// 採点表作成
		/// </summary>
		/// <returns></returns>
		public DataTable CreateScorerTable()
		{
			// The key-number column names are thrown away, for callers that only need the table.
			List<string> keyNumberColumnNameList;
			return this.CreateScorerTable(out keyNumberColumnNameList);
		}

		/// <summary>
		/// 採点表作成
		/// </summary>
		/// <param name="keyNumberColumnNameList">キー番号カラム名のリスト</param>
		/// <returns></returns>
		public DataTable CreateScorerTable(out List<string> keyNumberColumnNameList)
		{
			DataTable scorerTable;

			// The DAO is disposed once the table is built; the returned DataTable is a standalone
			// in-memory object.
			using (ScorerDAO dao = new ScorerDAO(this.ConnectionString))
			{
				scorerTable = this.CreateScorerTable(dao, this.DataUnitID, out keyNumberColumnNameList);
			}

			return scorerTable;
		}

		/// <summary>
		/// 採点表作成
		/// </summary>
		/// <param name="dao">DAO</param>
		/// <param name="dataUnitID">解析器ユニットID</param>
		/// <param name="keyNumberColumnNameList">キー番号カラム名のリスト</param>
		/// <returns></returns>
		private DataTable CreateScorerTable(ScorerDAO dao, long dataUnitID, out List<string> keyNumberColumnNameList)
		{
			// Rows are created only for sheets that have key-number values. A sheet with scorer
			// assignments but no key-number values is therefore missing from the result.
			DataTable resultTable = new DataTable();

			// Key-number IDs are kept in reader order so that the second query fetches values only
			// for these columns.
			List<long> keyNumberColumnIDList = new List<long>();

			// シート通し番号
			resultTable.Columns.Add(ScorerEntity.COLUMN_NAME_SHEETORDERNUMBER, typeof(long));

			// キー番号項目を追加
			keyNumberColumnNameList = new List<string>();
			using (DbDataReader reader = dao.GetKeyNumberList(dataUnitID))
			{
				while (reader.Read())
				{
					keyNumberColumnIDList.Add(Convert.ToInt64(reader[0]));
					// The reader's second field becomes the column name. A repeated name would
					// make Columns.Add throw DuplicateNameException.
					resultTable.Columns.Add(reader[1].ToString(), typeof(string));
					keyNumberColumnNameList.Add(reader[1].ToString());
				}
			}
			// The reader is disposed by the using block first, and only then is the connection
			// closed before the next query is issued.
			dao.ConnectionClose();

			Dictionary<long, DataRow> rowDictionary = new Dictionary<long, DataRow>();

			// キー番号項目をセット
			using (DbDataReader reader = dao.GetCellValue(keyNumberColumnIDList))
			{
				// Records are grouped by comparing each one with the previous record only, so
				// consecutive records for one sheet fill one row. The -1 makes the first record
				// always start a new row. If a sheet number came back again after a different one,
				// rowDictionary.Add would throw for the repeated key.
				long oldSheetOrderNumber = -1;
				DataRow oldRow = null;

				while (reader.Read())
				{
					long sheetOrderNumber = Convert.ToInt64(reader[0]);
					string columnName = reader[1].ToString();
					string cellValue = reader[2].ToString();

					DataRow row;

					if (sheetOrderNumber == oldSheetOrderNumber)
					{
						row = oldRow;
					}
					else
					{
						row = resultTable.NewRow();
						resultTable.Rows.Add(row);
						// Maps each sheet order number to its row so the scorer pass can find the
						// row without scanning.
						rowDictionary.Add(sheetOrderNumber, row);
					}

					// Only leading and trailing '?' characters are removed, so "??12?" becomes
					// "12" while inner '?' characters stay.
					row[columnName] = cellValue.Trim('?');
					// This is rewritten on every record of a sheet, always with the same value.
					row[ScorerEntity.COLUMN_NAME_SHEETORDERNUMBER] = sheetOrderNumber;

					oldSheetOrderNumber = sheetOrderNumber;
					oldRow = row;
				}
			}
			dao.ConnectionClose();

			// 設問項目を追加
			using (DbDataReader reader = dao.GetQuestionList2(dataUnitID))
			{
				// skipFlg lives outside the loop, so a repeat-type question takes the previous
				// question's decision. After a Skip or NotUse question a repeat is skipped too,
				// and after any other type it is added. A repeat that comes first is added,
				// because the flag starts false.
				bool skipFlg = false;
				while (reader.Read())
				{
					QuestionSettingEntity.ScoringTypeEnum scoringType = (QuestionSettingEntity.ScoringTypeEnum)Convert.ToInt32(reader[2]);
					switch (scoringType)
					{
						case QuestionSettingEntity.ScoringTypeEnum.Skip:
						case QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireNotUse:
							skipFlg = true;
							break;
						case QuestionSettingEntity.ScoringTypeEnum.repeat:
							break;
						default:
							skipFlg = false;
							break;
					}

					if (skipFlg == false)
					{
						// The three extended properties keep the question ID, scoring type and
						// score as strings. UpdateData uses QUESTIONID to tell question columns
						// apart from the sheet and key-number columns.
						DataColumn column = new DataColumn(reader[1].ToString(), typeof(ScorerDataList));
						column.ExtendedProperties.Add(ScorerEntity.EXTENDED_PROPERTY_KEY_QUESTIONID, reader[0].ToString());
						column.ExtendedProperties.Add(ScorerEntity.EXTENDED_PROPERTY_KEY_SCORINGTYPE, reader[2].ToString());
						column.ExtendedProperties.Add(ScorerEntity.EXTENDED_PROPERTY_KEY_SCORE, reader[3].ToString());

						resultTable.Columns.Add(column);
					}
				}
			}
			dao.ConnectionClose();

			// 採点内容セット
			using (DbDataReader reader = dao.GetScorer(dataUnitID))
			{
				while (reader.Read())
				{
					// Each record assigns one scorer to one sheet and question column. Several
					// records for the same cell build its list in reader order.
					long sheetOrderNumber = Convert.ToInt64(reader[0]);
					string columnName = reader[1].ToString();
					long userID = Convert.ToInt64(reader[2]);
					string licenseCode = reader[3].ToString();
					string userName = reader[4].ToString();
					// The user level comes from the query here, whereas the sub-user lists below
					// always set it to subuser.
					Enums.DataFolderUserLevel userLevel = (Enums.DataFolderUserLevel)Convert.ToInt32(reader[5]);

					ScorerData scorerData = new ScorerData(userID, licenseCode, userName, userLevel);

					// 生徒がいない場合の例外回避
					if (!rowDictionary.ContainsKey(sheetOrderNumber))
					{
						// Sheets that got no row in the key-number pass are dropped here.
						continue;
					}

					// 列を持っているかを確認し、持っていなければ例外回避
					if (!resultTable.Columns.Cast<DataColumn>().Select(x => x.ColumnName).Contains(columnName))
					{
						// Drops assignments for questions whose column was skipped in the question
						// pass. The name lookup scans every column for each record.
						continue;
					}

					DataRow row = rowDictionary[sheetOrderNumber];
					ScorerDataList scorerDataList;

					// A cell starts as DBNull. The first scorer for it creates and stores a list,
					// and later scorers are appended to that same list object held in the row.
					if (row[columnName] is ScorerDataList)
					{
						scorerDataList = row[columnName] as ScorerDataList;
					}
					else
					{
						scorerDataList = new ScorerDataList();
						row[columnName] = scorerDataList;
					}

					scorerDataList.Add(scorerData);
				}
			}
			dao.ConnectionClose();

			return resultTable;
		}

		/// <summary>
		/// 表示用のテーブル作成
		/// </summary>
		/// <param name="sourcerTable">採点内容</param>
		/// <returns></returns>
		public DataTable CreateDisplayTable(DataTable sourcerTable)
		{
			// 表示用のテーブル作成
			DataTable displayTable = new DataTable();
			// Every column except the sheet order number is copied as a string, in the same order.
			// ScorerDataList cells become whatever their ToString returns, and DBNull becomes an
			// empty string. Source and display rows then line up only by position.
			foreach (DataColumn column in sourcerTable.Columns)
			{
				if (column.ColumnName != ScorerEntity.COLUMN_NAME_SHEETORDERNUMBER)
				{
					displayTable.Columns.Add(column.ColumnName, typeof(string));
				}
			}

			foreach (DataRow row in sourcerTable.Rows)
			{
				DataRow newRow = displayTable.NewRow();
				foreach (DataColumn column in sourcerTable.Columns)
				{
					if (column.ColumnName != ScorerEntity.COLUMN_NAME_SHEETORDERNUMBER)
					{
						newRow[column.ColumnName] = row[column].ToString();
					}
				}

				displayTable.Rows.Add(newRow);
			}

			return displayTable;
		}

		#endregion

		#region ユーザ一覧取得

		/// <summary>
		/// ユーザ一覧取得
		/// </summary>
		/// <returns></returns>
		public List<ScorerData> GetSubUser()
		{
			// Reader fields 0 to 2 give ID, license code and name, and every user returned is
			// marked subuser.
			List<ScorerData> list = new List<ScorerData>();

			using (ScorerDAO dao = new ScorerDAO(this.ConnectionString))
			{
				using (DbDataReader reader = dao.GetSubUser())
				{
					while (reader.Read())
					{
						long userID = Convert.ToInt64(reader[0]);
						string licenseCode = reader[1].ToString();
						string userName = reader[2].ToString();
						Enums.DataFolderUserLevel userLevel = Enums.DataFolderUserLevel.subuser;

						ScorerData scorerData = new ScorerData(userID, licenseCode, userName, userLevel);

						list.Add(scorerData);
					}
				}
				dao.ConnectionClose();
			}

			return list;
		}

		/// <summary>
		/// ユーザ一覧取得（テスト内）
		/// </summary>
		/// <param name="dataUnitID"></param>
		/// <returns></returns>
		public List<ScorerData> GetSubUserInTest(long dataUnitID)
		{
			// Works like GetSubUser but filtered by the dataUnitID argument rather than
			// this.DataUnitID.
			List<ScorerData> list = new List<ScorerData>();

			using (ScorerDAO dao = new ScorerDAO(this.ConnectionString))
			{
				using (DbDataReader reader = dao.GetSubUserInTest(dataUnitID))
				{
					while (reader.Read())
					{
						long userID = Convert.ToInt64(reader[0]);
						string licenseCode = reader[1].ToString();
						string userName = reader[2].ToString();
						Enums.DataFolderUserLevel userLevel = Enums.DataFolderUserLevel.subuser;

						ScorerData scorerData = new ScorerData(userID, licenseCode, userName, userLevel);

						list.Add(scorerData);
					}
				}
				dao.ConnectionClose();
			}

			return list;
		}
		#endregion

		#region データ更新

		/// <summary>
		/// データ更新
		/// </summary>
		/// <param name="scorerTable">更新用データ</param>
		public void UpdateData(DataTable scorerTable, BackgroundWorkerCustom bgWorker = null)
		{
			// Becomes true once any question cell holds a non-empty list. It decides whether the
			// second transaction runs the collected statements or only deletes.
			bool isExistScorerData = false;

			// Collects scorer inserts and, at the end, the individual cell value inserts too, so
			// that both run together in the ScorerDAO transaction.
			List<string> sqlScorer = new List<string>();

			// 個別セル値の追加
			using (ScannedDataDAO dao = new ScannedDataDAO(ConnectionString, BaseDAO.DBType.SQLite, false))
			{
				dao.ConnectionOpen();
				dao.BeginTransaction();

				// パフォーマンス対応 - すべてのセル値をメモリ上に保存しておくようにする
				Dictionary<string, CommonXDAO.ScannedDataDAO.DictValue> cellValueList = dao.GetCellValue_StringKey(this.DataUnitID);
				// パフォーマンス対応 - すべての個別セル値をメモリ上に保存しておくようにする
				Dictionary<string, int> individualCellValueList2 = dao.ExistIndividualCellValue2_StringKey(this.DataUnitID);

				// Built from a settings file that sits beside the executing assembly, and passed
				// to each MakeInsertScorerQuery call.
				using (XControler crtl = new XControler(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ScorerQuery.sssetting")))
				{
					List<string> sqlIndividualCellInsertList = new List<string>();

					// 更新
					for (int i = 0; i < scorerTable.Rows.Count; i++)
					{
						DataRow row = scorerTable.Rows[i];
						// Every row must carry a sheet order number. A table made by
						// CreateDisplayTable lacks that column and cannot be passed in here.
						long sheetOrderNumber = Convert.ToInt64(row[ScorerEntity.COLUMN_NAME_SHEETORDERNUMBER]);

						if (bgWorker != null)
						{
							// Progress is the row index (0 to Rows.Count-1) during the loop, then
							// 100 once all rows are done.
							bgWorker.ReportProgress_SetValue(i);
						}

						foreach (DataColumn column in scorerTable.Columns)
						{
							// Sheet and key-number columns have no QUESTIONID property.
							// Convert.ToInt64 turns that null into 0, so the check below skips
							// them.
							long questionID = Convert.ToInt64(column.ExtendedProperties[ScorerEntity.EXTENDED_PROPERTY_KEY_QUESTIONID]);
							if (questionID == 0)
							{
								continue;
							}

							// セルの情報取得
							long imageFileOrderNumber;
							long groupID;
							string cellValue;
							Enums.CorrectStateType cellState;
							// The lookup uses column.Caption, which equals the column name unless
							// it has been set. The in-memory key is sheet order number, a comma,
							// then that name.
							bool isExistCellValue = GetCellValue(cellValueList, sheetOrderNumber, column.Caption, out imageFileOrderNumber, out groupID, out cellValue, out cellState);

							// セル情報が存在していたなら、親採点者用の個別セル値を登録しておく
							if (isExistCellValue == false)
							{
								// With no scanned cell for this sheet and question, no individual
								// values and no scorer rows are produced, so assignments in such a
								// cell are not saved. Otherwise the parent, and then each assigned
								// scorer, gets an individual cell value insert when the in-memory
								// set lacks their serial,image,group key. The scanned value is
								// copied only if it is non-empty and the corrected flag is clear;
								// otherwise an empty value is stored.
								continue;
							}

							// 親採点
							string parentUserSerialNumber = "";
							// The parent serial number depends on the configured application
							// display name, read again for every cell. Any name other than the two
							// listed throws ArgumentOutOfRangeException, which ends UpdateData
							// before the second transaction.
							switch (ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""))
							{
								case "デジらく採点2":
									parentUserSerialNumber = License.License.GetLicense().SerialNumber;
									break;
								case "デジらく採点2 普通紙対応版":
									// The second recognised display name uses a fixed serial
									// string instead of the license's serial number.
									parentUserSerialNumber = "0000000";
									break;
								default:
									throw new ArgumentOutOfRangeException();
							}
							// 個別値存在確認
							if (ExistIndividualCellValue_StringKey(individualCellValueList2, parentUserSerialNumber, imageFileOrderNumber, groupID) == false)
							{
								// 存在していないなら、個別セル値追加（親） ※値を持っているかのケースがあるので、それを判定する
								if (string.IsNullOrEmpty(cellValue) == false && (cellState & Enums.CorrectStateType.corrected) == 0)
								{
									// AD相違判定あり、ただし訂正値がない
									sqlIndividualCellInsertList.Add(dao.MakeQuery_InsertIndividualCellValue(parentUserSerialNumber, imageFileOrderNumber, groupID, cellValue, 0L, "", false, false));
								}
								else
								{
									// AD相違判定なし、訂正値なし
									sqlIndividualCellInsertList.Add(dao.MakeQuery_InsertIndividualCellValue(parentUserSerialNumber, imageFileOrderNumber, groupID, "", 0L, "", false, false));
								}
							}

							// A cell still holding DBNull, where no scorer was ever assigned,
							// writes no scorer row. An empty list instead writes the placeholder
							// row below.
							object value = row[column];
							if (!(value is ScorerDataList))
							{
								continue;
							}

							ScorerDataList scorerDataList = (ScorerDataList)value;
							if (scorerDataList.Count > 0)
							{
								isExistScorerData = true;

								for (int j = 0; j < scorerDataList.Count; j++)
								{
									ScorerData data = scorerDataList[j];
									// j + 1 gives each scorer's 1-based position in the list as
									// its order, so the third scorer gets 3.
									sqlScorer.Add(ScorerDAO.MakeInsertScorerQuery(crtl, questionID, this.DataUnitID, j + 1, data.DataFolderUserID, sheetOrderNumber));

									string userSerialNumber;
									// For the plain-paper license type, the serial is the user ID
									// padded to seven digits, so ID 42 becomes "0000042".
									// Otherwise it is derived from the scorer's license code.
									if (License.License.GetLicense() is DigiRakuCore.LicenseForPP)
									{
										// 普通紙版
										userSerialNumber = data.DataFolderUserID.ToString("0000000");
									}
									else
									{
										// デジらく採点版
										userSerialNumber = License.License.GetSerialNumber(data.LicenseCode);
									}

									// 個別値存在確認
									if (ExistIndividualCellValue_StringKey(individualCellValueList2, userSerialNumber, imageFileOrderNumber, groupID) == false)
									{
										// 存在していないなら、個別セル値追加（確定者）
										if (string.IsNullOrEmpty(cellValue) == false && (cellState & Enums.CorrectStateType.corrected) == 0)
										{
											// AD相違判定あり、ただし訂正値なし
											sqlIndividualCellInsertList.Add(dao.MakeQuery_InsertIndividualCellValue(userSerialNumber, imageFileOrderNumber, groupID, cellValue, 0L, "", false, false));
										}
										else
										{
											// AD相違判定なし、訂正値なし
											sqlIndividualCellInsertList.Add(dao.MakeQuery_InsertIndividualCellValue(userSerialNumber, imageFileOrderNumber, groupID, "", 0L, "", false, false));
										}
									}
								}
							}
							else
							{
								// An empty list writes one row with order 1 and scorer ID 0,
								// marking the cell as having no scorer.
								sqlScorer.Add(ScorerDAO.MakeInsertScorerQuery(crtl, questionID, this.DataUnitID, 1, 0, sheetOrderNumber));
							}
						}
					}

					// 進捗
					if (bgWorker != null)
					{
						bgWorker.ReportProgress(100);
					}

					// 個別セル値の処理を採点者の処理と同一トランザクションにする
					sqlScorer.AddRange(sqlIndividualCellInsertList);

					// The statements collected above are executed in the ScorerDAO transaction
					// that follows, not in this one.
					dao.TransactionCommit();
					dao.ConnectionClose();
				}
			}

			// 採点データの追加
			using (ScorerDAO dao = new ScorerDAO(this.ConnectionString))
			{
				dao.ConnectionOpen();
				// Deletion and reinsertion share one transaction, so the unit's scorer rows are
				// replaced as a whole when it commits.
				dao.BeginTransaction();

				// 採点表内容削除
				dao.DeleteSheetScorer_TransactionNotCommit(this.DataUnitID);

				// 採点者が存在すれば、追加
				if (isExistScorerData == true)
				{
					// 採点データ追加
					dao.ExecuteQueries_TransactionNotCommit(sqlScorer);
				}

				// If no cell held a non-empty list, the delete is still committed. In that case
				// neither the placeholder rows nor the individual cell value inserts are executed.
				dao.TransactionCommit();
				dao.ConnectionClose();
			}
		}

		/// <summary>
		/// Builds the key from the sheet order number and the display name, so sheet 12 and "Q1"
		/// give "12,Q1". On a miss, every out value gets a default, cellState becomes notFind, and
		/// the method returns false.
		/// </summary>
		private bool GetCellValue(Dictionary<string, ScannedDataDAO.DictValue> dict, long sheetOrderNumber, string displayName, out long imageFileOrderNumber, out long groupID, out string cellValue, out Enums.CorrectStateType cellState)
		{
			// KEY：シート通し番号 + カンマ + 表示名
			string key = sheetOrderNumber + "," + displayName;
			if (dict.ContainsKey(key))
			{
				ScannedDataDAO.DictValue value = dict[key];
				imageFileOrderNumber = value.ImageFileOrderNumber;
				groupID = value.GroupID;
				cellValue = value.CellValue;
				cellState = (Enums.CorrectStateType)value.CellState;
				return true;
			}
			else
			{
				imageFileOrderNumber = 0L;
				groupID = 0L;
				cellValue = "";
				cellState = Enums.CorrectStateType.notFind;
				return false;
			}
		}

		/// <summary>
		/// Scans the table row by row for the first match on sheetOrderNumber and displayName. With
		/// no match it returns an empty string and zero IDs.
		/// </summary>
		private string GetCellValue2(DataTable dt, long sheetOrderNumber, string displayName, out long imageFileOrderNumber, out long groupID)
		{
			foreach (DataRow r in dt.Rows)
			{
				if (Convert.ToInt64(r["sheetOrderNumber"]) == sheetOrderNumber &&
					r["displayName"].ToString() == displayName)
				{
					imageFileOrderNumber = Convert.ToInt64(r["ImageFileOrderNumber"]);
					groupID = Convert.ToInt64(r["groupID"]);
					return r["CellValue"].ToString();
				}
			}

			imageFileOrderNumber = 0L;
			groupID = 0L;
			return "";
		}

		/// <summary>
		/// 個別セル値表上に、インスタンス個別セル値情報リスト上にすでに存在しているか
		/// </summary>
		/// <param name="individualCellValueList"></param>
		/// <param name="userSerialNumber"></param>
		/// <param name="imageFileOrderNumber"></param>
		/// <param name="groupID"></param>
		/// <returns></returns>
		public bool ExistIndividualCellValue(Dictionary<ScannedDataDAO.st_seriNum_imgOrder_grpID, int> individualCellValueList, string userSerialNumber, long imageFileOrderNumber, long groupID)
		{
			// パフォーマンス対応を行ったので、ここからの呼び出しはしないようにした。

			// キー存在判定
			foreach (ScannedDataDAO.st_seriNum_imgOrder_grpID p in individualCellValueList.Keys)
			{
				// シリアルナンバー
				if (p.UserSerialNumber == userSerialNumber)
				{
					// 解析器内通し番号
					if (p.ImageFileOrderNumber == imageFileOrderNumber)
					{
						// グループID
						if (p.GroupID == groupID)
						{
							// 判定OK
							return true;
						}
					}
				}
			}

			// Reached only when no key matches all three fields. The search walks every key and
			// compares field by field, instead of doing a hash lookup.
			return false;
		}

		/// <summary>
		/// 個別セル値表上に、インスタンス個別セル値情報リスト上にすでに存在しているか
		/// </summary>
		/// <param name="individualCellValueList"></param>
		/// <param name="userSerialNumber"></param>
		/// <param name="imageFileOrderNumber"></param>
		/// <param name="groupID"></param>
		/// <returns></returns>
		public bool ExistIndividualCellValue_StringKey(Dictionary<string, int> individualCellValueList, string userSerialNumber, long imageFileOrderNumber, long groupID)
		{
			// Builds keys like "0000042,5,3". A hit happens only if the dictionary's keys were
			// built in the same comma-joined form.
			string key = string.Join(",", new object[] { userSerialNumber, imageFileOrderNumber, groupID });

			if (individualCellValueList.ContainsKey(key))
				return true;

			return false;
		}
		#endregion

		#region 採点表の判定

		/// <summary>
		/// 採点対象の設問か？
		/// </summary>
		/// <param name="questionName">設問名</param>
		/// <param name="scorerID">採点者ID</param>
		/// <returns></returns>
		public bool CheckTargetQuestionName(string questionName, long scorerID)
		{
			// The first call loads all three target sets for the given scorer. Later calls reuse
			// the cached sets even if another scorerID is passed, because loading happens only
			// while the field is null.
			if (targetQuestionName == null)
			{
				GetTarget(scorerID);
			}

			return targetQuestionName.Contains(questionName);
		}

		/// <summary>
		/// 採点対象のシートか？
		/// </summary>
		/// <param name="sheetOrderNumber">シート通し番号</param>
		/// <param name="scorerID">採点者ID</param>
		/// <returns></returns>
		public bool CheckTargetSheetOrderNumber(long sheetOrderNumber, long scorerID)
		{
			// Uses the same cache as the question check: whichever check runs first loads all
			// three sets.
			if (targetSheetOrderNumber == null)
			{
				GetTarget(scorerID);
			}

			return targetSheetOrderNumber.Contains(sheetOrderNumber);
		}

		/// <summary>
		/// 採点対象のセルか？
		/// </summary>
		/// <param name="questionName">設問名</param>
		/// <param name="sheetOrderNumber">シート通し番号</param>
		/// <param name="scorerID">採点者ID</param>
		/// <returns></returns>
		public bool CheckTargetCell(string questionName, long sheetOrderNumber, long scorerID)
		{
			// Loading is decided by targetSheetOrderNumber, but targetCell is read. This works
			// because GetTarget fills all three fields together.
			if (targetSheetOrderNumber == null)
			{
				GetTarget(scorerID);
			}

			// A match needs both the question name and the sheet order number to agree on the same
			// target row.
			return targetCell.AsEnumerable().Any(r => r["QUESTIONNAME"].ToString() == questionName && Convert.ToInt64(r[ScorerEntity.COLUMN_NAME_SHEETORDERNUMBER]) == sheetOrderNumber);
		}

		private void GetTarget(long scorerID)
		{
			using (ScorerDAO dao = new ScorerDAO(this.ConnectionString))
			{
				// All three queries use this.DataUnitID and the same scorer, so the cached sets
				// always describe one scorer.
				targetQuestionName = dao.GetTargetQuestionName(this.DataUnitID, scorerID);
				targetSheetOrderNumber = dao.GetTargetSheetOrderNumber(this.DataUnitID, scorerID);
				targetCell = dao.GetTargetCell(this.DataUnitID, scorerID);
			}
		}

		/// <summary>
		/// A null value here means the targets have not been loaded yet.
		/// </summary>
		private List<string> targetQuestionName = null;
		private List<long> targetSheetOrderNumber = null;
		private DataTable targetCell;
		#endregion

		#region 採点表再作成の必要性

		/// <summary>
		/// 確定された設定があるか？
		/// </summary>
		/// <returns></returns>
		public bool ExistCorrected()
		{
			using (ScorerDAO dao = new ScorerDAO(this.ConnectionString))
			{
				return dao.ExistCorrected(this.DataUnitID);
			}
		}

		#endregion
		#endregion

		#region 採点設定クラス 旧仕様 (プレ版採点者設定)
		/// <summary>
		/// テーブル作成
		/// </summary>
		/// <param name="connectionString">接続文字列</param>
		/// <param name="dbType">DB種別</param>
		public static void CreateDbTable(string connectionString, BaseDAO.DBType dbType)
		{
			// Creates the legacy pre-scorer table through ScorerDAO.
			using (ScorerDAO dao = new ScorerDAO(connectionString))
			{
				dao.CreatePreScorerTable();
			}
		}

		/// <summary>
		/// 旧仕様の採点情報を、新仕様の情報へ変換する処理
		/// </summary>
		/// <param name="questionSettingEntity">設問情報のエンティティクラス</param>
		/// <param name="dataSource">採点設定の表示用データテーブル</param>
		/// <param name="scorerDataList">採点者の一覧</param>
		/// <returns>採点設定のデータテーブル</returns>
		public DataTable PreScorerSettingConvertToScorerSetting(QuestionSettingEntity questionSettingEntity, DataTable dataSource, IEnumerable<ScorerData> scorerDataList)
		{
			// For each scorer with legacy rows, expands the question ranges and sheet ranges into
			// every sheet and question pair. It adds the scorer to the matching dataSource cells,
			// changing dataSource in place.
			DataTable preScorerTable = new DataTable();
			DataTable questionGrouoTable = new DataTable();

			DataTable questionGroupOwnerTable = questionSettingEntity.QuestionTableGroupOwner;

			using (ScorerDAO dao = new ScorerDAO(questionSettingEntity.ConnectionString))
			{
				// Legacy rows are fetched by the entity's parent ID.
				preScorerTable = dao.GetPreScorerTable(questionSettingEntity.ParentID.ToString());
				dao.Dispose();
			}

			using (Question dao = new Question(questionSettingEntity.ConnectionString, BaseDAO.DBType.SQLite))
			{
				// Rows with QUESTIONNAME and GROUPOWNERID, used below to find questions that
				// belong to the same group.
				questionGrouoTable = dao.GetQUESTIONTABLEGROUPOWNER(questionSettingEntity.ParentID.ToString());
			}

			foreach (ScorerData scorerData in scorerDataList)
			{
				var preScorerRow = from x in preScorerTable.AsEnumerable()
								   where (x[ScorerEntity.columnName_SCORERID].ToString() == scorerData.DataFolderUserID.ToString())
								   select x;

				// Scorers with no legacy rows leave dataSource unchanged.
				if (preScorerRow.Any())
				{
					// 設問のdataSource格納値
					List<int[,]> questionList = new List<int[,]>();

					#region 質問の格納
					// Question ranges are read in orderNumber order. rangeValue is "all", "a,b" or
					// a single "a"; "3,7" becomes the pair {3,7} and "5" becomes {5,5}.
					var questionSql = from p in preScorerTable.AsEnumerable()
									  where (p[ScorerEntity.columnName_DATAUNITID].ToString() == questionSettingEntity.ParentID.ToString()) && (p[ScorerEntity.columnName_SCORERID].ToString() == scorerData.DataFolderUserID.ToString()) && (p[ScorerEntity.columnName_rangeType].ToString() == "QuestionRange")
									  orderby p[ScorerEntity.columnName_orderNumber]
									  select p;

					// A scorer with no question range is skipped completely, even if sheet ranges
					// exist.
					if (!questionSql.Any())
					{
						continue;
					}

					if (questionSql.First()[ScorerEntity.columnName_rangeValue].ToString() == "all")
					{
						// "all" covers question IDs from the first to the last row of
						// DisplayQuestionSettingDt, and only the first range row is looked at. IDs
						// in that span without a matching row are skipped later.
						questionList.Add(new int[,] { { int.Parse(questionSettingEntity.DisplayQuestionSettingDt.Rows[0][ScorerEntity.EXTENDED_PROPERTY_KEY_QUESTIONID].ToString()), int.Parse(questionSettingEntity.DisplayQuestionSettingDt.Rows[questionSettingEntity.DisplayQuestionSettingDt.Rows.Count - 1][ScorerEntity.EXTENDED_PROPERTY_KEY_QUESTIONID].ToString()) } });
					}
					else
					{
						foreach (var row in questionSql)
						{
							if (row[ScorerEntity.columnName_rangeValue].ToString().Contains(','))
							{
								string[] range = row[ScorerEntity.columnName_rangeValue].ToString().Split(',');
								questionList.Add(new int[,] { { int.Parse(range[0]), int.Parse(range[1]) } });
							}
							else
							{
								questionList.Add(new int[,] { { int.Parse(row[ScorerEntity.columnName_rangeValue].ToString()), int.Parse(row[ScorerEntity.columnName_rangeValue].ToString()) } });
							}
						}
					}

					#endregion

					#region 生徒範囲の格納
					// 生徒のdataSource格納値
					List<int[,]> studentList = new List<int[,]>();

					// Sheet ranges use the same value format under the SheetSerialNumberRange
					// type.
					var studentSql = from s in preScorerTable.AsEnumerable()
									 where (s[ScorerEntity.columnName_DATAUNITID].ToString() == questionSettingEntity.ParentID.ToString()) && (s[ScorerEntity.columnName_SCORERID].ToString() == scorerData.DataFolderUserID.ToString()) && (s[ScorerEntity.columnName_rangeType].ToString() == "SheetSerialNumberRange")
									 orderby s[ScorerEntity.columnName_orderNumber]
									 select s;

					if (!studentSql.Any())
					{
						continue;
					}

					if (studentSql.First()[ScorerEntity.columnName_rangeValue].ToString() == "all")
					{
						// "all" means sheet positions 1 through the number of rows in dataSource.
						studentList.Add(new int[,] { { 1, dataSource.Rows.Count } });
					}
					else
					{
						foreach (var row in studentSql)
						{
							if (row[ScorerEntity.columnName_rangeValue].ToString().Contains(','))
							{
								string[] range = row[ScorerEntity.columnName_rangeValue].ToString().Split(',');
								studentList.Add(new int[,] { { int.Parse(range[0]), int.Parse(range[1]) } });
							}
							else
							{
								studentList.Add(new int[,] { { int.Parse(row[ScorerEntity.columnName_rangeValue].ToString()), int.Parse(row[ScorerEntity.columnName_rangeValue].ToString()) } });
							}
						}
					}

					#endregion

					// 生徒単位でループ作成
					foreach (var studentData in studentList)
					{
						// 生徒のループ
						for (int i = studentData[0, 0]; i <= studentData[0, 1]; i++)
						{
							// シート通し番号の超過判定
							if (i > dataSource.Rows.Count)
							{
								// Sheet numbers past the table's last row are skipped. Number i is
								// written to row i-1, so the numbers are 1-based row positions,
								// not values of the sheet order number column.
								continue;
							}

							// 採点情報の格納
							foreach (var questionData in questionList)
							{
								// Both ends of the range are inclusive, as the loop below uses <=.
								int startQuestion = questionData[0, 0];
								int endQuestion = questionData[0, 1];

								// 設問のループ
								for (int j = startQuestion; j <= endQuestion; j++)
								{
									// Finds the display name in the 設問 column for question ID j.
									var displayQuestion = from x in questionSettingEntity.DisplayQuestionSettingDt.AsEnumerable()
														  where (x[ScorerEntity.EXTENDED_PROPERTY_KEY_QUESTIONID].ToString() == j.ToString())
														  select x["設問"].ToString();

									// displayQuestionは官僚時に必ず1件になるはずだが、念のため存在チェックをしている。
									if (displayQuestion.Any())
									{
										// 項目名(設問名)
										string columnName = displayQuestion.First();

										// Questions whose name is not a column of dataSource are
										// skipped.
										if (dataSource.Columns.Cast<DataColumn>().Select(x => x.ColumnName).Contains(columnName))
										{
											int columnIndex = dataSource.Columns.IndexOf(columnName);

											// Collects every group-table row that shares a
											// GROUPOWNERID with a row named columnName, which is
											// the whole group including this question. It is empty
											// when the question is in no group.
											var groupTarget = (from groupRow in questionGrouoTable.AsEnumerable()
															   where groupRow.Field<string>("QUESTIONNAME") == columnName
															   join childGroupRow in questionGrouoTable.AsEnumerable()
															   on groupRow.Field<long>("GROUPOWNERID") equals childGroupRow.Field<long>("GROUPOWNERID")
															   select childGroupRow).ToArray();

											if (groupTarget.Length != 0)
											{
												// For grouped questions, only the group owner's
												// column does the assignment. When columnName is a
												// member but not the owner, this pass over it
												// changes nothing.
												if (questionSettingEntity.checkExistGroup(columnName))
												{
													var Target = (from x in questionGroupOwnerTable.AsEnumerable()
																  where (long.Parse(x["GROUPID"].ToString()) == questionSettingEntity.getGroupOwnerID(columnName))
																  select x["QUESTIONNAME"].ToString());

													if (Target.Any())
													{
														string groupOwnerName = Target.First();

														if (groupOwnerName == columnName)
														{
															// A DBNull cell gets a new list. Otherwise the
															// existing list is reused and changed.
															ScorerDataList preScorerList = DBNull.Value.Equals(dataSource.Rows[i - 1][columnName]) ? new ScorerDataList() : (ScorerDataList)dataSource.Rows[i - 1][columnName];

															// ★スコアの重複判定
															bool scorerExist = (from x in preScorerList.AsEnumerable()
																				where (x.DataFolderUserID == scorerData.DataFolderUserID) && (x.LicenseCode == scorerData.LicenseCode) && (x.UserLevel == scorerData.UserLevel) && (x.UserName == scorerData.UserName)
																				select x).Any();

															// The duplicate check compares ID, license code,
															// level and name, so a scorer reached through
															// overlapping ranges is added only once.
															if (!scorerExist)
															{
																preScorerList.Add(scorerData);
															}

															string questionGroupName = groupTarget[0]["QUESTIONNAME"].ToString();
															// The fill starts at the column ordinal of the first
															// group row's question name.
															int questionGroupOrdinal = dataSource.Columns[questionGroupName].Ordinal;

															for (int k = 0; k < groupTarget.Count(); k++)
															{
																int questionGroupIndex = (k) + questionGroupOrdinal;
																// The same list object is written into as many
																// consecutive columns as the group has members. A
																// three-member group starting at ordinal 5 fills 5,
																// 6 and 7, and all of them share one list.
																dataSource.Rows[i - 1][questionGroupIndex] = preScorerList;
															}
														}
													}
												}
											}
											else
											{
												// Questions outside any group follow the same
												// pattern for a single cell.
												ScorerDataList preScorerList = DBNull.Value.Equals(dataSource.Rows[i - 1][columnName]) ? new ScorerDataList() : (ScorerDataList)dataSource.Rows[i - 1][columnName];

												// ★スコアの重複判定
												bool scorerExist = (from x in preScorerList.AsEnumerable()
																	where (x.DataFolderUserID == scorerData.DataFolderUserID) && (x.LicenseCode == scorerData.LicenseCode) && (x.UserLevel == scorerData.UserLevel) && (x.UserName == scorerData.UserName)
																	select x).Any();

												if (!scorerExist)
												{
													preScorerList.Add(scorerData);
												}

												// Writing the list back also stores a newly created
												// list for a cell that was DBNull.
												dataSource.Rows[i - 1][columnName] = preScorerList;
											}
										}
									}
								}
							}
						}
					}
				}
			}

			// Returns the same dataSource instance that was passed in, now updated.
			return dataSource;
		}

		/// <summary>
		/// 旧仕様の採点情報を削除する処理
		/// </summary>
		/// <param name="connectionString">データベース接続文字列</param>
		/// <param name="parentID">親のID</param>
		public static void RemovePreScorerSetting(string connectionString, long parentID)
		{
			using (ScorerDAO dao = new ScorerDAO(connectionString))
			{
				DataTable preScorerTable = dao.GetPreScorerTable(parentID.ToString());
				if (preScorerTable.Rows.Count > 0)
				{
					// Legacy rows for parentID are deleted only when the fetch returned at least
					// one of them.
					dao.DeletePreScorerTableDataUnitID(parentID);
				}
				dao.Dispose();
			}
		}
		#endregion
	}
}
