/*
 * Builds the error checks for one sheet column by registering them on an IGetSetMarkErrorSetting.
 * Each public MarkErrorSettingConvert overload first reads the column's mark group flags from
 * SheetInfoEntity and asks UseMarkCategoryChecker whether that category is in use. Only then does
 * it test the flags in a fixed order and hand the column to Namelist, QuestionSetting or one of
 * the private converters below. Those converters read correct types, digit limits and formats from
 * the same SheetInfoEntity, and the mismatch and election cases also read option values from the
 * dataunit option table. Any flag combination that a chain does not recognise ends in
 * NotImplementedException.
 */
using Definition;
using static Definition.Enums;
using Definition.QuestionSetting;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace CommonConfirmerBL
{
	/// <summary>
	/// Every member is static and takes all its state from its arguments, so no set-up call or call
	/// order is needed between uses.
	/// </summary>
	public class MarkErrorSettingConverter
	{

		/// <summary>
		/// MarkErrorSettingを変換する。
		/// </summary>
		public static void MarkErrorSettingConvert(Namelist nameList, QuestionSetting questionSetting, string columnName,
													IGetSetMarkErrorSetting iMarkErrorSetting, SheetInfoEntity sheetInfoEntity,
													DataTable dataunitOptionDt, Enums.useErrorSettingMode UseErrorSettingMode = Enums.useErrorSettingMode.normal)
		{
			// MarkGroupTypeを取得する
			var markGroupType = sheetInfoEntity.GetMarkGroupType(columnName);

			// マーク分類設定のユーザー毎設定を確認する。
			var useMark = UseMarkCategoryChecker.CheckUseMarkCategory(nameList.namelistEntity,
																		questionSetting.questionSettingEntity,
																		columnName, markGroupType);
			// When the category is not in use, nothing is registered for the column. Flags are
			// tested with bitwise AND in this order, so a group that carries several flags goes
			// only to the first match. For example, electionMark is handled before digitalScoring,
			// and answer takes priority over kana, number and the later flags.
			if (useMark)
			{
				// 選挙名簿管理システム作成の場合
				if ((markGroupType & MarkGroupType.electionMark)
						== MarkGroupType.electionMark)
				{
					// 手書きの場合
					if ((markGroupType & MarkGroupType.digitalScoring)
						== MarkGroupType.digitalScoring)
					{
						// 名簿を使用していなければ処理を分岐する。
						if (nameList.CheckContainsNamelistProperty(columnName))
						{
							// 名簿番号の場合
							nameList.ConvertMarkErrorSetting_electionManager(columnName, iMarkErrorSetting);
						}
						else
						{
							// 　名簿以外の手書き
							ConvertMarkErrorSetting_NotContainsNamelistNumber(columnName, iMarkErrorSetting,
																	sheetInfoEntity);
						}
					}
					else
					{
						//dataunit_option.datafolderuser_id = XXX and dataunit_option.name = 'isUsedNamelist'
						DataunitEntity dataunitEntity = new DataunitEntity(nameList.namelistEntity.ConnectionString, Core.BaseDAO.DBType.SQLite);
						// The option value is converted to text and read by bool.Parse. That
						// accepts only "True" or "False", in any letter case and with surrounding
						// spaces; any other text throws FormatException.
						string dataunitDt = dataunitEntity.GetOptionValue(nameList.namelistEntity.ParentID, "isUsedNamelist").ToString();
						// The 1 is only a starting value, because both branches below replace it
						// before it is passed on.
						int maximumMarkCount = 1;
						// When no name list is used, the limit comes from the pollingValue option
						// instead. It is read with int.Parse, so non-numeric text throws
						// FormatException.
						if (bool.Parse(dataunitDt))
						{
							// With a name list in use, the allowed vote count is the number of
							// rows in the election setting table. For example, five rows allow one
							// to five marks. The count check is also linked to the voter number
							// column named in the call.
							ElectionSettingEntity electionSettingEntity = new ElectionSettingEntity(nameList.namelistEntity.ConnectionString, nameList.namelistEntity.ParentID, null, Core.BaseDAO.DBType.SQLite);
							// 有効票数
							maximumMarkCount = electionSettingEntity.DisplayElectionSettingDt.Rows.Count;

							// 選挙のマーク分類の場合
							ConvertMarkErrorSetting_Answer_ElectionManager_UsedNameList(columnName, iMarkErrorSetting,
																	sheetInfoEntity, maximumMarkCount, "投票者番号");
						}
						else
						{
							// [dataunit_option.option_value]から有効票数を取得
							maximumMarkCount = int.Parse(dataunitEntity.GetOptionValue(nameList.namelistEntity.ParentID, "pollingValue").ToString());

							// 選挙のマーク分類の場合
							ConvertMarkErrorSetting_Answer_ElectionManager(columnName, iMarkErrorSetting,
																	sheetInfoEntity, maximumMarkCount);
						}
					}
				}
				// 名簿リストの処理
				else if ((markGroupType & MarkGroupType.digitalScoring)
						== MarkGroupType.digitalScoring)
				{
					// 名簿を使用していなければ処理を分岐する。
					if (nameList.CheckContainsNamelistProperty(columnName))
					{
						// 名簿番号の場合
						nameList.ConvertMarkErrorSetting(columnName, iMarkErrorSetting);
					}
					else
					{
						// 　名簿以外の手書き
						ConvertMarkErrorSetting_NotContainsNamelistNumber(columnName, iMarkErrorSetting,
																sheetInfoEntity);
					}
				}
				else if ((markGroupType & MarkGroupType.answer)
					== MarkGroupType.answer)
				{
					// 設問の場合
					questionSetting.ConvertMarkErrorSetting(columnName, iMarkErrorSetting, UseErrorSettingMode);
				}
				else if ((markGroupType & MarkGroupType.kana)
					== MarkGroupType.kana)
				{
					// カナ分類の場合
					ConvertMarkErrorSetting_Kana(columnName, iMarkErrorSetting, sheetInfoEntity, UseErrorSettingMode);
				}
				else if ((markGroupType & MarkGroupType.markMissmach)
					== MarkGroupType.markMissmach)
				{
					// マーク不一致分類の場合
					ConvertMarkErrorSetting_MarkMissmach(columnName, iMarkErrorSetting, sheetInfoEntity, dataunitOptionDt, UseErrorSettingMode);
				}
				else if ((markGroupType & MarkGroupType.attendance)
					== MarkGroupType.attendance)
				{
					// 出欠分類の場合
					ConvertMarkErrorSetting_Attendance(columnName, iMarkErrorSetting, UseErrorSettingMode);
				}
				else if ((markGroupType & MarkGroupType.number)
					== MarkGroupType.number)
				{
					// マーク分類の場合
					ConvertMarkErrorSetting_Answer(columnName, iMarkErrorSetting, sheetInfoEntity, UseErrorSettingMode);
				}
				else if ((markGroupType & MarkGroupType.schoolCode)
					== MarkGroupType.schoolCode)
				{
					//処理なし
				}
				else if ((markGroupType & MarkGroupType.freeField)
					== MarkGroupType.freeField)
				{
					//記述欄の場合
					ConvertMarkErrorSetting_FreeField(columnName, iMarkErrorSetting, sheetInfoEntity);
				}
				else
				{
					// ありえない。
					throw new NotImplementedException();
				}
			}
		}

		/// <summary>
		/// This overload adds a data folder user to the use check. Unlike the first overload,
		/// digitalScoring columns always go to the name list, without the name list property test.
		/// It has no election, attendance or free-field branches, and every converter runs in
		/// normal mode.
		/// </summary>
		public static void MarkErrorSettingConvert(Namelist nameList, QuestionSetting questionSetting, 
													DataFolderUserEntity dataFolderUserEntity, string columnName,
													IGetSetMarkErrorSetting iMarkErrorSetting, SheetInfoEntity sheetInfoEntity,
													DataTable dataunitOptionDt)
        {
			// MarkGroupTypeを取得する
			var markGroupType = sheetInfoEntity.GetMarkGroupType(columnName);

			// マーク分類設定のユーザー毎設定を確認する。
			var useMark = UseMarkCategoryChecker.CheckUseMarkCategory(nameList.namelistEntity,
																		questionSetting.questionSettingEntity as Definition.QuestionSetting.QuestionSettingEntityWithScorer,
																		dataFolderUserEntity,
																		columnName, markGroupType);
			// As in the first overload, the earliest matching flag wins. A group that matches none
			// of the listed flags throws once the category is in use.
			if (useMark)
			{
				// 名簿リストの処理
				if ((markGroupType & MarkGroupType.digitalScoring)
						== MarkGroupType.digitalScoring)
				{
					nameList.ConvertMarkErrorSetting(columnName, iMarkErrorSetting);
				}
				else if ((markGroupType & MarkGroupType.answer)
					== MarkGroupType.answer)
				{
					// 設問の場合
					questionSetting.ConvertMarkErrorSetting(columnName, iMarkErrorSetting, Enums.useErrorSettingMode.normal);
				}
				else if ((markGroupType & MarkGroupType.kana)
					== MarkGroupType.kana)
				{
					// カナ分類の場合
					ConvertMarkErrorSetting_Kana(columnName, iMarkErrorSetting, sheetInfoEntity);
				}
				else if ((markGroupType & MarkGroupType.markMissmach)
					== MarkGroupType.markMissmach)
				{
					// マーク不一致分類の場合
					ConvertMarkErrorSetting_MarkMissmach(columnName, iMarkErrorSetting, sheetInfoEntity, dataunitOptionDt);
				}
				else if ((markGroupType & MarkGroupType.number)
					== MarkGroupType.number)
				{
					// マーク分類の場合
					ConvertMarkErrorSetting_Answer(columnName, iMarkErrorSetting, sheetInfoEntity);
				}
				else if ((markGroupType & MarkGroupType.schoolCode)
					== MarkGroupType.schoolCode)
				{
					//処理なし
				}
				else
				{
					// ありえない。
					throw new NotImplementedException();
				}
			}
		}

		/// <summary>
		/// This overload has no name list and uses CheckUseMarkCategory_GCR for the use check. It
		/// handles only answer, kana, mark mismatch and school code groups. Any other group throws
		/// once the category is in use.
		/// </summary>
		public static void MarkErrorSettingConvert(QuestionSetting questionSetting,
													DataFolderUserEntity dataFolderUserEntity, string columnName,
													IGetSetMarkErrorSetting iMarkErrorSetting, SheetInfoEntity sheetInfoEntity,
													DataTable dataunitOptionDt)
		{
			// MarkGroupTypeを取得する
			var markGroupType = sheetInfoEntity.GetMarkGroupType(columnName);

			// マーク分類設定のユーザー毎設定を確認する。
			var useMark = UseMarkCategoryChecker.CheckUseMarkCategory_GCR(
																		questionSetting.questionSettingEntity as Definition.QuestionSetting.QuestionSettingEntityWithScorer,
																		dataFolderUserEntity,
																		columnName, markGroupType);
			// School code groups pass the check but register nothing.
			if (useMark)
			{
				if ((markGroupType & MarkGroupType.answer)
					== MarkGroupType.answer)
				{
					// 設問の場合
					questionSetting.ConvertMarkErrorSetting(columnName, iMarkErrorSetting, Enums.useErrorSettingMode.normal);
				}
				else if ((markGroupType & MarkGroupType.kana)
					== MarkGroupType.kana)
				{
					// カナ分類の場合
					ConvertMarkErrorSetting_Kana(columnName, iMarkErrorSetting, sheetInfoEntity, Enums.useErrorSettingMode.normal);
				}
				else if ((markGroupType & MarkGroupType.markMissmach)
					== MarkGroupType.markMissmach)
				{
					// マーク不一致分類の場合
					ConvertMarkErrorSetting_MarkMissmach(columnName, iMarkErrorSetting, sheetInfoEntity, 
															dataunitOptionDt, Enums.useErrorSettingMode.normal);
				}
				else if ((markGroupType & MarkGroupType.answer)
					== MarkGroupType.answer)
				{
					// マーク分類の場合
					ConvertMarkErrorSetting_Answer(columnName, iMarkErrorSetting, sheetInfoEntity, Enums.useErrorSettingMode.normal);
				}
				else if ((markGroupType & MarkGroupType.schoolCode)
					== MarkGroupType.schoolCode)
				{
					//処理なし
				}
				else
				{
					// ありえない。
					throw new NotImplementedException();
				}
			}
		}
		/// <summary>
		///  GoogleClassroom重複エラー設定を変換する
		/// </summary>
		/// <param name="questionName"></param>
		/// <param name="iMarkErrorSetting"></param>
		public static void ConvertMarkErrorSetting_GoogleClassroomDuplication(string questionName, IGetSetMarkErrorSetting iMarkErrorSetting)
		{
			// The duplication check is always switched on for the given question.
			bool duplicatError = true;

			// SetDuplicationError takes a list of column names, so the single question name is
			// wrapped in a new one-element list.
			var colNameDupicate = new List<string>();

			colNameDupicate.Add(questionName);

			iMarkErrorSetting.SetDuplicationError(colNameDupicate, duplicatError, "重複エラー");
		}

		/// <summary>
		/// This overload needs only the column name for the use check. numMark is tested before
		/// answer, so a group flagged as both gets the number registration checks. Any group
		/// outside numMark, answer and kana throws.
		/// </summary>
		public static void MarkErrorSettingConvert(QuestionSetting questionSetting, string columnName,
													IGetSetMarkErrorSetting iMarkErrorSetting, SheetInfoEntity sheetInfoEntity)
		{
			// MarkGroupTypeを取得する
			var markGroupType = sheetInfoEntity.GetMarkGroupType(columnName);

			// マーク分類設定のユーザー毎設定を確認する。
			var useMark = UseMarkCategoryChecker.CheckUseMarkCategory(columnName, markGroupType);
			if (useMark)
			{
				// 数字登録の場合
				if ((markGroupType & MarkGroupType.numMark)
					== MarkGroupType.numMark)
				{
					// This branch registers a fixed format, a digit range taken from all of the
					// column's mark categories, and the multiple-candidate check.
					ConvertMarkErrorSetting_numMark(columnName, iMarkErrorSetting, sheetInfoEntity);
				}
				else if ((markGroupType & MarkGroupType.answer)
					== MarkGroupType.answer)
				{
					// マーク分類の場合
					ConvertMarkErrorSetting_Answer(columnName, iMarkErrorSetting, sheetInfoEntity, Enums.useErrorSettingMode.normal);
				}
				else if ((markGroupType & MarkGroupType.kana)
					== MarkGroupType.kana)
				{
					// カナ分類の場合
					ConvertMarkErrorSetting_Kana(columnName, iMarkErrorSetting, sheetInfoEntity, Enums.useErrorSettingMode.normal);
				}
				else
				{
					// ありえない。
					throw new NotImplementedException();
				}
			}
		}

		/// <summary>
		/// カナ項目のエラー設定を変換する
		/// </summary>
		/// <param name="columnName"></param>
		/// <param name="iMarkErrorSetting"></param>
		private static void ConvertMarkErrorSetting_Kana(string columnName, IGetSetMarkErrorSetting iMarkErrorSetting, 
											SheetInfoEntity sheetInfoEntity, Enums.useErrorSettingMode UseErrorSettingMode = Enums.useErrorSettingMode.normal)
		{
			// All three kana checks are registered only in normal mode; any other mode leaves the
			// column with no kana checks at all. The format pattern is read from the column's mark
			// category.
			if(UseErrorSettingMode == Enums.useErrorSettingMode.normal)
			{ 
				// 空欄エラー
				iMarkErrorSetting.SetNoMarkError(columnName, true, "空欄エラー");

				// カナ読み上げ変換エラー
				iMarkErrorSetting.SetKanaConversionError(columnName, true, "カナ変換エラー");

				// フォーマットエラー
				var Format = sheetInfoEntity.GetMarkCategoryMarkFormat(columnName);
				iMarkErrorSetting.SetFormatError(columnName, Format, "フォーマットエラー");
			}
		}

		/// <summary>
		/// マーク項目のエラー設定を変換する
		/// </summary>
		/// <param name="columnName"></param>
		/// <param name="iMarkErrorSetting"></param>
		private static void ConvertMarkErrorSetting_Answer(string columnName, IGetSetMarkErrorSetting iMarkErrorSetting,
													SheetInfoEntity sheetInfoEntity, Enums.useErrorSettingMode UseErrorSettingMode = Enums.useErrorSettingMode.normal)
		{
			// textBox gets all four checks and checkBox only blank and multi-mark. noCorrect gets
			// none, and any other value throws.
			var correctType = sheetInfoEntity.GetMarkCategoryCorrectType(columnName);
			switch (correctType)
			{
				case CorrectType.textBox:
					// 　自動読取項目の場合

					if (UseErrorSettingMode == Enums.useErrorSettingMode.normal)
					{
						// 	空欄エラー
						iMarkErrorSetting.SetNoMarkError(columnName, true, "空欄エラー");

						// 	マルチマークエラー
						iMarkErrorSetting.SetMultiMarkError(columnName, true, "マルチマークエラー");

						// 桁数エラー
						int digit = sheetInfoEntity.GetMarkAreaCountInMarkCategory(columnName);
						// Min and max are both set to the mark area count, so only an answer of
						// exactly that many digits passes. For example, four mark areas give a
						// range of 4 to 4.
						iMarkErrorSetting.SetMarkDigitError(columnName, digit, digit, "桁数エラー");

						// フォーマットエラー
						var Format = sheetInfoEntity.GetMarkCategoryMarkFormat(columnName);
						iMarkErrorSetting.SetFormatError(columnName, Format, "フォーマットエラー");
					}

					break;

				// In normal mode, checkBox columns get only the blank and multi-mark checks. No
				// digit range or format is set for them.
				case CorrectType.checkBox:
					// 全国共通の場合
					if (UseErrorSettingMode == Enums.useErrorSettingMode.normal)
					{
						// 	空欄エラー
						iMarkErrorSetting.SetNoMarkError(columnName, true, "空欄エラー");

						// 	マルチマークエラー
						iMarkErrorSetting.SetMultiMarkError(columnName, true, "マルチマークエラー");
					}

					break;

				// This is the only case that sets nothing without throwing.
				case CorrectType.noCorrect:
					// 安全委の場合の処理はなし

					break;
				default:
					throw new NotImplementedException();
			}
		}

		/// <summary>
		/// 記述欄項目のエラー設定を変換する
		/// </summary>
		/// <param name="columnName"></param>
		/// <param name="iMarkErrorSetting"></param>
		private static void ConvertMarkErrorSetting_FreeField(string columnName, IGetSetMarkErrorSetting iMarkErrorSetting,
													SheetInfoEntity sheetInfoEntity)
		{
			// Only textBox registers a blank check on the free-text field, tied to its parent
			// column. noCorrect sets nothing and any other value throws.
			var correctType = sheetInfoEntity.GetMarkCategoryCorrectType(columnName);
			switch (correctType)
			{
				// The parent column is read from SheetInfoEntity and passed with the free-field
				// column, so the blank check relates the two.
				case CorrectType.textBox:
					// 　非照合確認項目の場合
					var parent = sheetInfoEntity.GetParentColumnNameForFreeField(columnName);
					// 記述欄未入力
					iMarkErrorSetting.SetBlankFreeField(columnName, parent, true, "記述欄未入力エラー");

					break;

				case CorrectType.noCorrect:
					// (何もしない)
					break;
				default:
					throw new NotImplementedException();
			}
		}
		/// <summary>
		/// マーク項目のエラー設定を変換する
		/// </summary>
		/// <param name="columnName"></param>
		/// <param name="iMarkErrorSetting"></param>
		private static void ConvertMarkErrorSetting_Answer_ElectionManager(string columnName, IGetSetMarkErrorSetting iMarkErrorSetting,
													SheetInfoEntity sheetInfoEntity, int maximumMarkCount)
		{
			// Only checkBox columns are valid for an election count; any other correct type
			// throws.
			var correctType = sheetInfoEntity.GetMarkCategoryCorrectType(columnName);

			switch (correctType)
			{
				// A blank ballot is registered as an error, and the number of marks must lie from
				// 1 up to maximumMarkCount. For example, a pollingValue of 3 accepts one, two or
				// three marks and rejects four.
				case CorrectType.checkBox:
					// 白票
					iMarkErrorSetting.SetNoMarkError(columnName, true, "白票");

					// 有効投票数エラー
					iMarkErrorSetting.SetMarkCountError(columnName, 1, maximumMarkCount, "有効投票数エラー");

					break;

				default:
					throw new NotImplementedException();
			}
		}

		/// <summary>
		/// マーク項目のエラー設定を変換する
		/// </summary>
		/// <param name="columnName"></param>
		/// <param name="iMarkErrorSetting"></param>
		private static void ConvertMarkErrorSetting_Answer_ElectionManager_UsedNameList(string columnName, IGetSetMarkErrorSetting iMarkErrorSetting,
													SheetInfoEntity sheetInfoEntity, int maximumMarkCount, string namelistColumnName)
		{
			// Apart from the name list column, this works the same as the converter above. Only
			// checkBox is accepted, and the limits are 1 to maximumMarkCount.
			var correctType = sheetInfoEntity.GetMarkCategoryCorrectType(columnName);

			switch (correctType)
			{
				// The count check goes through SetMarkCountError_ElectionManagement, which also
				// receives the name list column supplied by the caller.
				case CorrectType.checkBox:
					// 白票
					iMarkErrorSetting.SetNoMarkError(columnName, true, "白票");

					// 有効投票数エラー
					// 名簿名項目
					iMarkErrorSetting.SetMarkCountError_ElectionManagement(columnName, 1, maximumMarkCount, "有効投票数エラー", namelistColumnName);

					break;

				default:
					throw new NotImplementedException();
			}
		}

		/// <summary>
		/// マーク項目のエラー設定を変換する(マーク不一致)
		/// </summary>
		/// <param name="columnName"></param>
		/// <param name="iMarkErrorSetting"></param>
		private static void ConvertMarkErrorSetting_MarkMissmach(string columnName, IGetSetMarkErrorSetting iMarkErrorSetting,
													SheetInfoEntity sheetInfoEntity, DataTable dataunitOptionDt, Enums.useErrorSettingMode UseErrorSettingMode = Enums.useErrorSettingMode.normal)
		{
			// Nothing is registered outside normal mode.
			if (UseErrorSettingMode == Enums.useErrorSettingMode.normal)
			{
				// An empty result means no option row names this column.
				string matchValue = GetMatchValue(dataunitOptionDt, columnName);
				// マーク不一致エラー
				if (matchValue.Length > 0)
				{
					// When a match value exists, only the mismatch check is registered. The blank
					// and multi-mark checks are not added alongside it.
					iMarkErrorSetting.SetMatchValueError(columnName, matchValue, "マーク不一致エラー");
				}
				// 空欄エラー
				else
				{
					// When there is no match value, the column is treated like an ordinary single
					// mark and gets the blank and multi-mark checks.
					iMarkErrorSetting.SetNoMarkError(columnName, true, "空欄エラー");

					// マルチマークエラー
					iMarkErrorSetting.SetMultiMarkError(columnName, true, "マルチマークエラー");
				}
			}
		}

		/// <summary>
		/// マーク項目のエラー設定を変換する(出欠)
		/// </summary>
		/// <param name="columnName"></param>
		/// <param name="iMarkErrorSetting"></param>
		private static void ConvertMarkErrorSetting_Attendance(string columnName, IGetSetMarkErrorSetting iMarkErrorSetting, Enums.useErrorSettingMode UseErrorSettingMode = Enums.useErrorSettingMode.normal)
		{
			// マルチマークエラー
			iMarkErrorSetting.SetMultiMarkError(columnName, true, "マルチマークエラー");
		}

		/// <summary>
		/// 数字登録項目のエラー設定を変換する
		/// </summary>
		/// <param name="iMarkErrorSetting"></param>
		private static void ConvertMarkErrorSetting_numMark(string questionName, IGetSetMarkErrorSetting iMarkErrorSetting, SheetInfoEntity sheetInfoEntity)
		{
			// フォーマットエラー
			iMarkErrorSetting.SetFormatError(questionName, @"^[0-9０-９./]+$", "フォーマットエラー");

			// 桁数
			long[] MarkCategoryIDs = sheetInfoEntity.getMarkCategoryIDs(questionName);
			// The format check above accepts only half-width and full-width digits, dots and
			// slashes. maxDigit starts at 0 and keeps the largest per-category maximum. For
			// example, categories with maxima 3 and 5 give 5. An empty ID array leaves it at 0.
			int maxDigit = 0;
			foreach (var ID in MarkCategoryIDs)
			{
				var itemDigit = sheetInfoEntity.GetMaxDigit(ID);
				if (maxDigit < itemDigit)
				{
					maxDigit = itemDigit;
				}
			}


			// The minimum is fixed at 1, so any length from one digit up to maxDigit passes the
			// digit check.
			int minDigit = 1;

			// For example, with maxDigit 5, entries of one to five digits pass the digit check.
			iMarkErrorSetting.SetMarkDigitError(questionName, minDigit, maxDigit, "桁数エラー");

			// エラー設定:「複数候補エラー」⇒ 数字マークで複数誤入力＆OFF
			iMarkErrorSetting.SetDigitalMarkMultiSelectionError(questionName, true, "複数候補エラー");
		}

		/// <summary>
		/// 名簿以外の手書き項目のエラー設定を変換する
		/// </summary>
		/// <param name="columnName"></param>
		/// <param name="iMarkErrorSetting"></param>
		private static void ConvertMarkErrorSetting_NotContainsNamelistNumber(string columnName, IGetSetMarkErrorSetting iMarkErrorSetting, SheetInfoEntity sheetInfoEntity)
		{
			// 桁数
			long[] MarkCategoryIDs = sheetInfoEntity.getMarkCategoryIDs(columnName);
			// Only the first mark category ID is read, so the column's other categories do not
			// affect the digit range. An empty ID array throws IndexOutOfRangeException here.
			var minDigit = sheetInfoEntity.GetMinDigit(MarkCategoryIDs[0]);
			var maxDigit = sheetInfoEntity.GetMaxDigit(MarkCategoryIDs[0]);

			// The range comes straight from the category and is not widened. For example, a
			// minimum of 2 and a maximum of 4 reject both one-digit and five-digit entries.
			iMarkErrorSetting.SetMarkDigitError(columnName, minDigit, maxDigit, "桁数エラー");

			// フォーマットエラー

			var Format = sheetInfoEntity.GetMarkCategoryMarkFormat(columnName);
			iMarkErrorSetting.SetFormatError(columnName, Format, "フォーマットエラー");
		}

		/// <summary>
		/// 指定した設問名に一致する設問名が存在するかチェックする。
		/// </summary>
		/// <param name="questionSettingEntity"></param>
		/// <param name="markCategoryName"></param>
		/// <returns></returns>
		public static bool CheckContainsQuestion(QuestionSettingEntity questionSettingEntity, string markCategoryName)
		{
			var containsQuestion = false;

			// Builds a DataView row filter on the question name column. Single quotes in the name
			// are doubled so the filter expression stays valid. For example, A'B becomes [column]
			// = 'A''B'.
			var rowFilter = "[" + QuestionSettingEntity.GetColumnName_displayTable_QuestionName() + "] = '" +
							markCategoryName.Replace("'", "''") + "'";
			// CurrentRows leaves out deleted rows. The view is disposed as soon as its count is
			// read.
			using (var dataView = new DataView(questionSettingEntity.DisplayQuestionSettingDt, rowFilter, null, DataViewRowState.CurrentRows))
			{
				// Any number of matching rows above zero gives true, so duplicate question names
				// still count as a match.
				containsQuestion = dataView.Count > 0;
			}

			return containsQuestion;
		}

		public static string GetMatchValue(DataTable dataunitOptionDt, string columnName)
		{
			string ret = "";

			// Pairs each option row with its option name and keeps only the rows whose name equals
			// the column name exactly, with case counted. A DBNull name is read as null and never
			// matches.
			var matchValDate = dataunitOptionDt.AsEnumerable().Select(row => new { row, optionName = row.Field<string>(DataunitEntity.GetColumnName_OptionTable_OptionName()) }).
												Where(g => g.optionName == columnName).
												Select(g => g.row).ToArray();

			// With no matching row, the method returns the empty string. Callers such as the
			// mismatch converter treat that the same as having no match value.
			if (matchValDate.Count() > 0)
			{
				// With several matching rows, the first one in table order wins. A DBNull option
				// value gives an empty string through ToString, so it behaves the same as a
				// missing row.
				ret = matchValDate[0][DataunitEntity.GetColumnName_OptionTable_OptionValue()].ToString();
			}

			return ret;
		}

	}
}
