/*
 * Lazily builds and caches the report data for one parent data unit, creating each piece on first
 * request through a creator class and keeping it in a field for later calls. The getters chain:
 * the result dataset pulls in the scanned data list, examinee table, key property names, question
 * settings and data unit entity, and the examinee table in turn pulls in the namelist entity list.
 * Per-test and per-category lookups turn their arguments into a table name and fetch that table
 * from the cached result dataset, returning null when it is absent. Rank tables are built on
 * demand and kept in a separate in-memory DataSet keyed by name, so a repeated request with the
 * same arguments reuses the table. Dispose releases the cached datasets and entity lists and nulls
 * their fields.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Core;
using Definition;
using Definition.QuestionSetting;

namespace ReportCreatorBL
{
	/// <summary>
	/// Holds the constructor inputs plus one cache field per derived object; a null field means
	/// "not built yet", and each getter fills it on its first call.
	/// </summary>
	public class ResultDataFactory : IDisposable
	{

		[Obsolete("我が名はアシタカ、")]
		string connectionString;
		[Obsolete("東の果てよりこの地へ来た。")]
		long parentDataunitId;
		[Obsolete("そなたはたちは//")]
		SheetInfoEntity sheetInfoEntity;
		[Obsolete("黙れ小僧!!")]
		BaseDAO.DBType dbType;
		[Obsolete("バルス!!")]
		Dictionary<long, string> directoryPathDictionary;
		[Obsolete("兄様!!")]
		DataSet rankDataset;
		[Obsolete("俺だぁ")]
		List<QuestionSettingEntity> questionSettingEntityList;
		[Obsolete("牛飼いの")]
		DataunitEntity dataunitEntity;
		[Obsolete("こうろくだぁ")]
		DataTable examineeDt;
		[Obsolete("待ってよ")]
		List<NamelistEntity> namelistEntityList;
		[Obsolete("魔女子さん")]
		List<string> namelistskeyPropertyNameList;
		[Obsolete("今のあの人の孫？べっ、べっ")]
		List<string> namelistPropertyNameListRemoveKeyPropertAndShimei;
		[Obsolete("ぼくあそこんちの猫きらいだよ。やたら気取ってんだもん")]
		Dictionary<string, List<string>> namelistPropertyValueDictionary;
		[Obsolete("トンボー!!")]
		List<ScannedDataEntityUseDataUnit> scannedDataEntityList;
		[Obsolete("朝からナンパかよ")]
		DataSet resultDataset;
		DataSet ExamTypeDs;
		/// <summary>
		/// Passed through unchanged to the namelist and result dataset creators.
		/// </summary>
		DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM;
		[Obsolete("小堺")]
		DataFolderUserEntity dataFolderUserEntity;
		/// <summary>
		/// Set at the end of Dispose(bool) so that a second Dispose call does nothing.
		/// </summary>
		bool disposed = false;

		/// <summary>
		/// Only stores the arguments; nothing is loaded until one of the getters runs.
		/// </summary>
		public ResultDataFactory(string connectionString, long parentDataunitId, SheetInfoEntity sheetInfoEntity, BaseDAO.DBType dbType, Dictionary<long, string> directoryPathDictionary, DownloadDataEntity_GGLCLSRM downloadDataEntity_GGLCLSRM)
		{
			this.connectionString = connectionString;
			this.parentDataunitId = parentDataunitId;
			this.sheetInfoEntity = sheetInfoEntity;
			this.dbType = dbType;
			this.directoryPathDictionary = directoryPathDictionary;
			this.downloadDataEntity_GGLCLSRM = downloadDataEntity_GGLCLSRM;
		}
		string GetConnectionString()
		{
			return connectionString;
		}
		public long GetParentDataunitId()
		{
			return parentDataunitId;
		}
		SheetInfoEntity GetSheetInfoEntity()
		{
			return sheetInfoEntity;
		}
		BaseDAO.DBType GetDbType()
		{
			return dbType;
		}
		Dictionary<long, string> GetDirectoryPathDictionary()
		{
			return directoryPathDictionary;
		}
		/// <summary>
		/// Returns an empty string for a test id with no entry, so callers must treat "" as "no
		/// directory".
		/// </summary>
		public string GetTestDirectoryPath(long testID)
		{
			if (directoryPathDictionary.ContainsKey(testID))
			{
				return directoryPathDictionary[testID];
			}
			else
				return "";
		}

		/// <summary>
		/// Cached on first call. It always passes the SQLite type here, not the dbType given to the
		/// constructor.
		/// </summary>
		public DataFolderUserEntity GetDataFolderUserEntity()
		{
			if(dataFolderUserEntity == null)
				dataFolderUserEntity = DataFolderUserEntity.GetDataFolderUserEntity(GetConnectionString(), BaseDAO.DBType.SQLite, false);
			return dataFolderUserEntity;


		}

		/// <summary>
		/// Shared by the namelist, question setting, scanned data and result dataset creators, so
		/// all of them receive the same instance.
		/// </summary>
		public DataunitEntity GetDataunitEntity()
		{
			if (dataunitEntity == null) dataunitEntity = new DataunitEntity(GetConnectionString(), GetDbType());
			return dataunitEntity;
		}

		/// <summary>
		/// The first call also creates the namelist entity list and the key property name list,
		/// since both feed ExamineeDtCreator.
		/// </summary>
		public DataTable GetExamineeDt()
		{
			if (examineeDt == null) examineeDt = new ExamineeDtCreator().CreateExamineeDt(GetNamelistEntityList(), GetNamelistsKeyPropertyNameList());
			return examineeDt;
		}

		/// <summary>
		/// Derived from the same cached namelist entity list that the examinee table is built from.
		/// </summary>
		public List<string> GetNamelistsKeyPropertyNameList()
		{
			if (namelistskeyPropertyNameList == null) namelistskeyPropertyNameList = new NamelistsKeyPropertyNamelistCreator().Create_Namelist_KeyPropertyNameList(GetNamelistEntityList());
			return namelistskeyPropertyNameList;
		}

		/// <summary>
		/// Collects the property names of every column to the right of the 氏名 column. For columns
		/// [k1, k2, 氏名col, A, B], IndexOf gives 2, so the names come from A and B. If the 氏名 column
		/// is missing, IndexOf returns -1 and the loop starts at 0, taking every column. A null
		/// table leaves the cached list empty.
		/// </summary>
		public List<string> GetNamelistPropertyNameListRemoveKeyPropertAndShimei()
		{
			if (namelistPropertyNameListRemoveKeyPropertAndShimei == null)
			{
				namelistPropertyNameListRemoveKeyPropertAndShimei = new List<string>();

				DataTable dt = GetExamineeDt();
				if (dt != null)
				{
					string shimeiProertyColumnName = ExamineeDtCreator.GetPropertyColumnName("氏名");
					int tmp = dt.Columns.IndexOf(shimeiProertyColumnName);

					for (int i = tmp + 1; i < dt.Columns.Count; i++)
					{
						string propertyColumnName = dt.Columns[i].ColumnName;
						// Turns the column name back into the plain property name, the reverse of
						// GetPropertyColumnName.
						string peopertyName = ExamineeDtCreator.GetPropertyName(propertyColumnName);
						namelistPropertyNameListRemoveKeyPropertAndShimei.Add(peopertyName);
					}
				}
			}
			return namelistPropertyNameListRemoveKeyPropertAndShimei;
		}

		/// <summary>
		/// Maps each non-key, non-name property to its distinct values across all examinee rows,
		/// trimmed, with blanks dropped, in first-seen order. Example: cells " 1A", "1B", "1A", ""
		/// become ["1A", "1B"].
		/// </summary>
		public Dictionary<string, List<string>> GetNamelistPropertyValueDictionary()
		{
			if (namelistPropertyValueDictionary == null)
			{
				namelistPropertyValueDictionary = new Dictionary<string, List<string>>();

				DataTable dt = GetExamineeDt();
				if (dt != null)
				{
					List<string> propertyNameList = GetNamelistPropertyNameListRemoveKeyPropertAndShimei();

					foreach (string propertyName in propertyNameList)
					{
						List<string> valueList = new List<string>();

						string columnName = ExamineeDtCreator.GetPropertyColumnName(propertyName);

						// A property whose column is missing still gets an entry, with an empty
						// list.
						if (dt.Columns.Contains(columnName))
						{
							for (int rowIndex = 0; rowIndex < dt.Rows.Count; rowIndex++)
							{
								string value = dt.Rows[rowIndex][columnName].ToString().Trim();

								// List.Contains is a linear scan, which is enough to keep values
								// unique per column while preserving row order.
								if (value.Length > 0 && !valueList.Contains(value))
								{
									valueList.Add(value);
								}
							}
						}

						namelistPropertyValueDictionary.Add(propertyName, valueList);
					}
				}
			}
			return namelistPropertyValueDictionary;
		}

		/// <summary>
		/// The first call loads the list using the parent id, the data unit entity and the download
		/// entity; Dispose later disposes each element.
		/// </summary>
		public List<NamelistEntity> GetNamelistEntityList()
		{
			if (namelistEntityList == null)
				namelistEntityList =
				new NamelistEntityListCreator().CreateNamelistEntityList(GetParentDataunitId(), GetDataunitEntity(), GetConnectionString(), GetDbType(), downloadDataEntity_GGLCLSRM);
			return namelistEntityList;
		}

		/// <summary>
		/// Takes dbType from the field directly; the value is the same one GetDbType returns.
		/// </summary>
		public List<QuestionSettingEntity> GetQuestionSettingEntityList()
		{
			if (questionSettingEntityList == null)
				questionSettingEntityList =
					new QuestionSettingEntityListCreator().CreateQuestionSettingEntityList(GetConnectionString(), GetParentDataunitId(), GetSheetInfoEntity(), GetDataunitEntity(), dbType
						);
			return questionSettingEntityList;
		}

		public List<ScannedDataEntityUseDataUnit> GetScannedDataEntityList()
		{
			if (scannedDataEntityList == null)
			{
				scannedDataEntityList = new ScannedDataEntityListCreator().CreateScannedDataEntityList(GetParentDataunitId(), GetDataunitEntity(), GetConnectionString(), GetDbType());
			}
			return scannedDataEntityList;
		}
		/// <summary>
		/// Linear search of the cached scanned list for the first entry whose parentDataUnitID
		/// equals testID; returns null when none matches.
		/// </summary>
		public ScannedDataEntity GetScannedDataEntity(long testID)
		{
			List<ScannedDataEntityUseDataUnit> scannedDataEntityList = GetScannedDataEntityList();

			foreach (ScannedDataEntityUseDataUnit scannedDataEntity in scannedDataEntityList)
			{
				if (scannedDataEntity.parentDataUnitID == testID)
				{
					return scannedDataEntity;
				}
			}
			return null;
		}

		/// <summary>
		/// The most expensive object. Its first call forces creation of the scanned data, examinee
		/// table, key names, question settings and data unit entity, then caches the whole dataset.
		/// </summary>
		public DataSet GetResultDataset()
		{
			if (resultDataset == null)
				resultDataset =
					new ResultDatasetCreator().CreateResultDataset(
						GetScannedDataEntityList(), GetExamineeDt(), GetNamelistsKeyPropertyNameList(), GetQuestionSettingEntityList(), directoryPathDictionary, sheetInfoEntity, GetDataunitEntity(),
						downloadDataEntity_GGLCLSRM
						);
			return resultDataset;
		}

		/// <summary>
		/// Table names come from ResultDatasetCreator's name builders, so a lookup finds a table
		/// only if the dataset was built with the same naming. Returns null when the test has no
		/// table.
		/// </summary>
		public DataTable GetTestScoreDataTable(long testId)
		{
			DataSet ds = GetResultDataset();

			string testScoreTableName = ResultDatasetCreator.CreateTestScoreTableName(testId);

			if (ds.Tables.Contains(testScoreTableName))
			{
				return ds.Tables[testScoreTableName];
			}
			else
			{
				return null;
			}
		}
		/// <summary>
		/// Same lookup pattern as the test score table, using the first-answer table name.
		/// </summary>
		public DataTable GetfirstAnsDataTable(long testId)
		{
            DataSet ds = GetResultDataset();

            string testfitstAns = ResultDatasetCreator.CreateMfirstAnsDtName(testId);

            if (ds.Tables.Contains(testfitstAns))
            {
                return ds.Tables[testfitstAns];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Same lookup pattern, using the per-test score table name.
        /// </summary>
        public DataTable GetScoreDataTable(long testId)
		{
			DataSet ds = GetResultDataset();

			string scoreTableName = ResultDatasetCreator.CreateScoreTableName(testId);

			if (ds.Tables.Contains(scoreTableName))
			{
				return ds.Tables[scoreTableName];
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// The key combines the data unit id and the category name; returns null when that pair has
		/// no table.
		/// </summary>
		public DataTable GetCategoryScoreDt(long dataunitId, string categoryName)
		{
			DataSet ds = GetResultDataset();

			string categoryScoreDtName = ResultDatasetCreator.CreateCategoryScoreTableName(dataunitId, categoryName);

			if (ds.Tables.Contains(categoryScoreDtName))
			{
				return ds.Tables[categoryScoreDtName];
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Starts empty and is filled only by the rank getters below; it is a cache, not data
		/// loaded from elsewhere.
		/// </summary>
		DataSet GetRankDataset()
		{
			if (rankDataset == null)
				rankDataset = new System.Data.DataSet();
			return rankDataset;
		}

		/// <summary>
		/// Builds the rank table for a set of tests once and then reuses it. The name is computed
		/// first; if no table has it, one is created and added. The created table's TableName must
		/// equal rankDtName: otherwise each later call rebuilds it, and adding a second table with
		/// the same TableName makes DataTableCollection throw.
		/// </summary>
		public DataTable GetTestRankDt(List<long> testIdList)
		{
			DataSet ds = GetRankDataset();

			string rankDtName = new RankDtNameCreator().CreateRankDtName(testIdList);

			if (!ds.Tables.Contains(rankDtName))
			{
				DataTable rankDt = new RankDtCreator().CreateRankDt(GetExamineeDt(), testIdList, GetResultDataset());

				if (rankDt != null)
				{
					ds.Tables.Add(rankDt);
				}
			}

			// Checked again because the creator may return null or a table under another name; in
			// either case null is returned.
			if (ds.Tables.Contains(rankDtName))
			{
				return ds.Tables[rankDtName];
			}
			else
			{
				return null;
			}
		}
		/// <summary>
		/// The cache key includes the property name list and the year and class values, so each
		/// combination gets its own cached table.
		/// </summary>
		public DataTable GetTestRankDt_YearClass(List<long> testIdList, List<string> pNameList, string YearValue, string ClassValue)
		{
			DataSet ds = GetRankDataset();

			string rankDtName = new RankDtNameCreator().CreateRankDtName_YearClass(testIdList, pNameList, YearValue, ClassValue);

			if (!ds.Tables.Contains(rankDtName))
			{
				DataTable rankDt = new RankDtCreator().CreateRankDt_YearClass(GetExamineeDt(), testIdList, GetResultDataset(), pNameList, YearValue, ClassValue);

				if (rankDt != null)
				{
					ds.Tables.Add(rankDt);
				}
			}

			if (ds.Tables.Contains(rankDtName))
			{
				return ds.Tables[rankDtName];
			}
			else
			{
				return null;
			}
		}

        /// <summary>
        /// Ranks within the examinees whose given property equals the given value; the name and the
        /// cache entry include both.
        /// </summary>
        public DataTable GetTestRankDt(List<long> testIdList, string examineePropertyName, string examineePropertyValue)
		{
			DataSet ds = GetRankDataset();

			string rankDtName = new RankDtNameCreator().CreateRankDtName(testIdList, examineePropertyName, examineePropertyValue);

			if (!ds.Tables.Contains(rankDtName))
			{
				DataTable rankDt =
					new RankDtCreator().CreateRankDt(GetExamineeDt(),
					testIdList,
					GetResultDataset(),
					examineePropertyName,
					examineePropertyValue
					);

				if (rankDt != null)
				{
					ds.Tables.Add(rankDt);
				}
			}

			if (ds.Tables.Contains(rankDtName))
			{
				return ds.Tables[rankDtName];
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Category ranking for a single test; the list overload below handles several tests
		/// together.
		/// </summary>
		public DataTable GetCategoryRankDt(long testID, string categoryName, List<string> categoryItemNameList)
		{
			DataSet ds = GetRankDataset();

			string rankDtName = new RankDtNameCreator().CreateRankDtName(testID, categoryName, categoryItemNameList);

			if (!ds.Tables.Contains(rankDtName))
			{
				DataTable rankDt =
					new RankDtCreator().CreateRankDt(GetExamineeDt(), testID, categoryName, categoryItemNameList, GetResultDataset());

				if (rankDt != null)
				{
					ds.Tables.Add(rankDt);
				}
			}

			if (ds.Tables.Contains(rankDtName))
			{
				return ds.Tables[rankDtName];
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// The name creator overload is chosen by the List&lt;long&gt; type, so single-test and
		/// multi-test keys are built separately.
		/// </summary>
		public DataTable GetCategoryRankDt(List<long> testID, string categoryName, List<string> categoryItemNameList)
		{
			DataSet ds = GetRankDataset();

			string rankDtName = new RankDtNameCreator().CreateRankDtName(testID, categoryName, categoryItemNameList);

			if (!ds.Tables.Contains(rankDtName))
			{
				DataTable rankDt =
					new RankDtCreator().CreateRankDt(GetExamineeDt(),
					testID,
					categoryName,
					categoryItemNameList,
					GetResultDataset());

				if (rankDt != null)
				{
					ds.Tables.Add(rankDt);
				}
			}

			if (ds.Tables.Contains(rankDtName))
			{
				return ds.Tables[rankDtName];
			}
			else
			{
				return null;
			}
		}


		/// <summary>
		/// Category ranking limited to examinees with one property value, for a single test.
		/// </summary>
		public DataTable GetCategoryRankDt(long testID, string categoryName, List<string> categoryItemNameList, string examineePropertyName, string examineePropertyValue)
		{
			DataSet ds = GetRankDataset();

			string rankDtName = new RankDtNameCreator().CreateRankDtName(testID, categoryName, categoryItemNameList, examineePropertyName, examineePropertyValue);

			if (!ds.Tables.Contains(rankDtName))
			{
				DataTable rankDt = new RankDtCreator().CreateRankDt(GetExamineeDt(), testID, categoryName, categoryItemNameList, GetResultDataset(), examineePropertyName, examineePropertyValue);

				if (rankDt != null)
				{
					ds.Tables.Add(rankDt);
				}
			}

			if (ds.Tables.Contains(rankDtName))
			{
				return ds.Tables[rankDtName];
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Multi-test form of the filtered category ranking; otherwise the same cache-then-lookup
		/// steps.
		/// </summary>
		public DataTable GetCategoryRankDt(List<long> testID, string categoryName, List<string> categoryItemNameList, string examineePropertyName, string examineePropertyValue)
		{
			DataSet ds = GetRankDataset();

			string rankDtName = new RankDtNameCreator().CreateRankDtName(testID, categoryName, categoryItemNameList, examineePropertyName, examineePropertyValue);

			if (!ds.Tables.Contains(rankDtName))
			{
				DataTable rankDt = new RankDtCreator().CreateRankDt(GetExamineeDt(), testID, categoryName, categoryItemNameList, GetResultDataset(), examineePropertyName, examineePropertyValue);

				if (rankDt != null)
				{
					ds.Tables.Add(rankDt);
				}
			}

			if (ds.Tables.Contains(rankDtName))
			{
				return ds.Tables[rankDtName];
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Returns the per-test errata table from the result dataset, or null.
		/// </summary>
		public DataTable GetTestErrataDataTable(long testId)
		{
			DataSet ds = GetResultDataset();

			string testErrataTableName = ResultDatasetCreator.CreateErrataTableName(testId);

			if (ds.Tables.Contains(testErrataTableName))
			{
				return ds.Tables[testErrataTableName];
			}
			else
			{
				return null;
			}
		}
		/// <summary>
		/// Uses the mark value table name, though the local variable is named after errata.
		/// </summary>
		public DataTable GetTestMarkValueDataTable(long testId)
		{
			DataSet ds = GetResultDataset();

			string testErrataTableName = ResultDatasetCreator.CreateMarkValueTableName(testId);

			if (ds.Tables.Contains(testErrataTableName))
			{
				return ds.Tables[testErrataTableName];
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Disposes managed state, then tells the GC not to run finalization for this object.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The cleanup runs only when called from Dispose() (disposing true); with false, only the
		/// flag is set.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposed)
				return;

			if (disposing)
			{
				// マネージドなリソースを解放する処理を記述する。
				// ここに記述する処理は、Disposeが明示的に呼び出された時に実行される
				if (rankDataset != null)
				{
					// Disposing the rank DataSet also drops every cached rank table; later rank
					// requests would rebuild them in a new DataSet.
					rankDataset.Dispose();
					rankDataset = null;
				}
				if (questionSettingEntityList != null)
				{
					// Each entity is disposed before the list is cleared so no element is left
					// undisposed once references are dropped.
					for (int i = 0; i < questionSettingEntityList.Count; i++)
					{
						questionSettingEntityList[i].Dispose();
					}
					questionSettingEntityList.Clear();
					questionSettingEntityList = null;
				}
				if (dataunitEntity != null)
				{
					dataunitEntity.Dispose();
					dataunitEntity = null;
				}
				if (namelistEntityList != null)
				{
					for (int i = 0; i < namelistEntityList.Count; i++)
					{
						namelistEntityList[i].Dispose();
					}
					namelistEntityList.Clear();
					namelistEntityList = null;
				}
				if (scannedDataEntityList != null)
				{
					// Scanned entries are only cleared, not disposed one by one, unlike the two
					// entity lists above.
					scannedDataEntityList.Clear();
					scannedDataEntityList = null;
				}
				if (resultDataset != null)
				{
					// Releases the result dataset; rank tables built from it were already released
					// above.
					resultDataset.Dispose();
					resultDataset = null;
				}
			}

			disposed = true;
		}
	}
}
