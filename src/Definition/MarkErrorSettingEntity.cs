/*
 * Keeps a catalogue of per-column mark error checks in two in-memory DataTables: one row per
 * check, holding its target columns and an error number, and any number of string option rows tied
 * to it by a generated setting ID. Each public Set method first gets an error number from
 * markErrorDifinitionEntity by error name and judge type. It then adds or reuses a setting row
 * through AddMarkErrorSetting and writes options with SetOptionValue. Requirement-style setters
 * build small trees, where child settings with no target columns are linked from a parent by
 * storing their IDs as option text. The Get methods join both tables back into MarkErrorSetting
 * objects, and SaveToXml/LoadFromXml persist both tables together with the definition entity in
 * the same directory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.IO;
using CommonXDAO;
using System.Data.SqlClient;
using System.Drawing;
using Core;
using System.Xml;

namespace Definition
{
	/// <summary>
	/// State lives only in the two private tables and the definition entity, and no method here
	/// removes rows. IDs therefore only grow and settings accumulate until LoadFromXml replaces
	/// both tables.
	/// </summary>
	public class MarkErrorSettingEntity : IGetSetMarkErrorSetting
	{
		private const string tableName_MarkErrorSettingTable = "MarkErrorSettingTable";
		private const string tableName_MarkErrorOptionValueTable = "MarkErrorOptionValueTable";

		private const string columnName_MarkErrorSettingId = "markErrorSettingID";
		private const string columnName_TargetColumnNames = "targetColumnNames";
		private const string columnName_ErrorNumber = "errorNumber";

		private const string columnName_OptionKey = "optionKey";
		private const string columnName_OptionValue = "optionValue";

		/// <summary>
		/// One row per setting: ID, target column list and error number; markErrorSettingID is the
		/// key that option rows point to.
		/// </summary>
		private DataTable markErrorSettingTable;
		/// <summary>
		/// Option rows of (markErrorSettingID, optionKey, optionValue); SetOptionValue keeps each
		/// ID/key pair to a single row.
		/// </summary>
		private DataTable markErrorOptionValueTable;
		/// <summary>
		/// LoadFromXml replaces this with a fresh instance, so a reference taken before loading
		/// will not see the loaded definitions.
		/// </summary>
		public MarkErrorDifinitionEntity markErrorDifinitionEntity
		{
			get;
			private set;
		}

		/// <summary>
		/// Starts with a new definition entity and two empty tables; LoadFromXml can later replace
		/// all three.
		/// </summary>
		public MarkErrorSettingEntity()
		{
			this.markErrorDifinitionEntity = new MarkErrorDifinitionEntity();

			this.markErrorSettingTable = InitializeMarkErrorSettingTable();
			this.markErrorOptionValueTable = InitializeMarkErrorOptionValueTable();
		}

		private DataTable InitializeMarkErrorSettingTable()
		{
			var table = new DataTable(tableName_MarkErrorSettingTable);
			table.Columns.Add(columnName_MarkErrorSettingId, typeof(long));
			// Each cell holds a list object rather than a string; AddMarkErrorSetting stores a
			// ListXmlSerializable copy there.
			table.Columns.Add(columnName_TargetColumnNames, typeof(IEnumerable<string>));
			table.Columns.Add(columnName_ErrorNumber, typeof(long));

			return table;
		}

		private DataTable InitializeMarkErrorOptionValueTable()
		{
			var table = new DataTable(tableName_MarkErrorOptionValueTable);
			table.Columns.Add(columnName_MarkErrorSettingId, typeof(long));
			table.Columns.Add(columnName_OptionKey, typeof(string));
			table.Columns.Add(columnName_OptionValue, typeof(string));

			return table;
		}

		private long GenerateMarkErrorSettingID()
		{
			// The next ID is one more than the largest in use: IDs 1, 2 and 5 give 6, and an empty
			// table gives 0 + 1 = 1 through DefaultIfEmpty(0).
			var markErrorSettingIds = this.markErrorSettingTable.AsEnumerable().Select(row => row.Field<long>(columnName_MarkErrorSettingId));
			return markErrorSettingIds.DefaultIfEmpty(0).Max() + 1;
		}

		/// <summary>
		/// Wraps a single column name in a one-element list so the single-column setters share the
		/// list-based matching below.
		/// </summary>
		private long AddMarkErrorSetting(string targetColumnName, long markErrorNumber)
		{
			var targetColumnNames = new ListXmlSerializable<string>();
			targetColumnNames.Add(targetColumnName);

			return AddMarkErrorSetting(targetColumnNames, markErrorNumber);
		}

		/// <summary>
		/// Returns the ID of an existing row whose column set and error number both match, so a
		/// repeated setter call updates that row's options instead of adding a twin. Otherwise it
		/// appends a row with the next ID.
		/// </summary>
		private long AddMarkErrorSetting(IEnumerable<string> targetColumnNames, long markErrorNumber)
		{
			// Matching uses CheckSameList, so column order does not matter: ["A","B"] matches
			// ["B","A"]. Two rows with empty column lists match whenever their error numbers are
			// equal.
			var alreadyMarkErrorSettings = this.markErrorSettingTable.AsEnumerable().Where(
				row => (CheckSameList(row.Field<IEnumerable<string>>(columnName_TargetColumnNames), targetColumnNames) &&
				row.Field<long>(columnName_ErrorNumber) == markErrorNumber));

			if (alreadyMarkErrorSettings.Count() > 0)
			{
				var alreadyMarkErrorSetting = alreadyMarkErrorSettings.First();

				return alreadyMarkErrorSetting.Field<long>(columnName_MarkErrorSettingId);
			}

			var newMarkErrorSettingId = GenerateMarkErrorSettingID();

			var markErrorSettingRow = this.markErrorSettingTable.NewRow();

			// Copies the caller's sequence into a fresh list, so later changes to the caller's
			// collection do not reach the stored row, and a lazy sequence is enumerated here once.
			var newTargetColumnNames = new ListXmlSerializable<string>();
			newTargetColumnNames.AddRange(targetColumnNames);

			markErrorSettingRow.SetField(columnName_MarkErrorSettingId, newMarkErrorSettingId);
			markErrorSettingRow.SetField<IEnumerable<string>>(columnName_TargetColumnNames, newTargetColumnNames);
			markErrorSettingRow.SetField(columnName_ErrorNumber, markErrorNumber);

			this.markErrorSettingTable.Rows.Add(markErrorSettingRow);

			return newMarkErrorSettingId;
		}

		/// <summary>
		/// Works as an upsert: an existing row for the same setting ID and key gets its value
		/// overwritten, otherwise a new option row is added. This keeps each ID/key pair unique,
		/// which the Get methods rely on when they fill dictionaries with Add.
		/// </summary>
		private void SetOptionValue(long markErrorSettingID, string columnErrorOptionKey, string columnErrorOptionValue)
		{
			var optionValues = this.markErrorOptionValueTable.AsEnumerable().Where(row => 
				row.Field<long>(columnName_MarkErrorSettingId) == markErrorSettingID &&
				row.Field<string>(columnName_OptionKey) == columnErrorOptionKey);

			if (optionValues.Count() > 0)
			{
				var optionValue = optionValues.First();

				optionValue.SetField(columnName_OptionValue, columnErrorOptionValue);
			}
			else
			{
				var row = this.markErrorOptionValueTable.NewRow();

				row.SetField(columnName_MarkErrorSettingId, markErrorSettingID);
				row.SetField(columnName_OptionKey, columnErrorOptionKey);
				row.SetField(columnName_OptionValue, columnErrorOptionValue);

				this.markErrorOptionValueTable.Rows.Add(row);
			}
		}

		public void SetNoMarkError(string columnName, bool setValue, string errorName)
		{
			var markErrorNumber = this.markErrorDifinitionEntity.GetMarkErrorNumberAndSetMarkErrorInfoIfNotExist(errorName, Enums.ErrorJudgeType.noMarkError, true);

			AddMarkErrorSetting(columnName, markErrorNumber);
		}

		/// <summary>
		/// Uses the same setting row as the shorter overload for the same column and error number,
		/// plus three range options. Numbers are stored as text through ToString, so 3 becomes "3".
		/// </summary>
		public void SetNoMarkError(string columnName, bool setValue, string errorName, int answerCount, string startRange, string endRange)
		{
			var markErrorNumber = this.markErrorDifinitionEntity.GetMarkErrorNumberAndSetMarkErrorInfoIfNotExist(errorName, Enums.ErrorJudgeType.noMarkError, true);
			var markErrorSettingId = AddMarkErrorSetting(columnName, markErrorNumber);

			SetOptionValue(markErrorSettingId, "answerBigQuestionCount", answerCount.ToString());
			SetOptionValue(markErrorSettingId, "startQuestionName", startRange);
			SetOptionValue(markErrorSettingId, "endQuestionName", endRange);
		}

		public void SetMultiMarkError(string columnName, bool setValue, string errorName)
		{
			var markErrorNumber = this.markErrorDifinitionEntity.GetMarkErrorNumberAndSetMarkErrorInfoIfNotExist(errorName, Enums.ErrorJudgeType.multiMarkError, true);

			AddMarkErrorSetting(columnName, markErrorNumber);
		}

		/// <summary>
		/// Calling this again for the same column and error number reuses the row and overwrites
		/// MinMarkCount and MaxMarkCount rather than adding a second setting.
		/// </summary>
		public void SetMarkCountError(string columnName, int minMarkCount, int maxMarkCount, string errorName)
		{
			var markErrorNumber = this.markErrorDifinitionEntity.GetMarkErrorNumberAndSetMarkErrorInfoIfNotExist(errorName, Enums.ErrorJudgeType.markCountError, true);
			var markErrorSettingId = AddMarkErrorSetting(columnName, markErrorNumber);

			SetOptionValue(markErrorSettingId, "MinMarkCount", minMarkCount.ToString());
			SetOptionValue(markErrorSettingId, "MaxMarkCount", maxMarkCount.ToString());
		}

		/// <summary>
		/// Writes the same row and count options as SetMarkCountError, plus namelistColumnName
		/// under RequirementTargetColumnName.
		/// </summary>
		public void SetMarkCountError_ElectionManagement(string columnName, int minMarkCount, int maxMarkCount, string errorName, string namelistColumnName)
		{
			var markErrorNumber = this.markErrorDifinitionEntity.GetMarkErrorNumberAndSetMarkErrorInfoIfNotExist(errorName, Enums.ErrorJudgeType.markCountError, true);
			var markErrorSettingId = AddMarkErrorSetting(columnName, markErrorNumber);

			SetOptionValue(markErrorSettingId, "MinMarkCount", minMarkCount.ToString());
			SetOptionValue(markErrorSettingId, "MaxMarkCount", maxMarkCount.ToString());
			SetOptionValue(markErrorSettingId, "RequirementTargetColumnName", namelistColumnName);

		}

		public void SetMarkDigitError(string columnName, int minDigit, int maxDigit, string errorName)
		{
			var markErrorNumber = this.markErrorDifinitionEntity.GetMarkErrorNumberAndSetMarkErrorInfoIfNotExist(errorName, Enums.ErrorJudgeType.markDigitError, true);
			var markErrorSettingId = AddMarkErrorSetting(columnName, markErrorNumber);

			SetOptionValue(markErrorSettingId, "MinMarkDigit", minDigit.ToString());
			SetOptionValue(markErrorSettingId, "MaxMarkDigit", maxDigit.ToString());
		}

		public void SetMarkRangeError(string columnName, int minRange, int maxRange, string errorName)
		{
			var markErrorNumber = this.markErrorDifinitionEntity.GetMarkErrorNumberAndSetMarkErrorInfoIfNotExist(errorName, Enums.ErrorJudgeType.markRangeError, true);
			var markErrorSettingId = AddMarkErrorSetting(columnName, markErrorNumber);

			SetOptionValue(markErrorSettingId, "MinMarkRange", minRange.ToString());
			SetOptionValue(markErrorSettingId, "MaxMarkRange", maxRange.ToString());
		}

		public void SetKanaConversionError(string columnName, bool setValue, string errorName)
		{
			var markErrorNumber = this.markErrorDifinitionEntity.GetMarkErrorNumberAndSetMarkErrorInfoIfNotExist(errorName, Enums.ErrorJudgeType.kanaConversionError, true);

			AddMarkErrorSetting(columnName, markErrorNumber);
		}

		public void SetFormatError(string columnName, string regexPattern, string errorName)
		{
			var markErrorNumber = this.markErrorDifinitionEntity.GetMarkErrorNumberAndSetMarkErrorInfoIfNotExist(errorName, Enums.ErrorJudgeType.markFormatError, true);
			var markErrorSettingId = AddMarkErrorSetting(columnName, markErrorNumber);

			SetOptionValue(markErrorSettingId, "RegexPattern", regexPattern);
		}

		/// <summary>
		/// Uses the same judge type as SetFormatError. If both resolve to the same error number for
		/// one column, they share a row, and isCheckNull stays set on it.
		/// </summary>
		public void SetFormatAndNoMarkError(string columnName, string regexPattern, string errorName)
		{
			var markErrorNumber = this.markErrorDifinitionEntity.GetMarkErrorNumberAndSetMarkErrorInfoIfNotExist(errorName, Enums.ErrorJudgeType.markFormatError, true);
			var markErrorSettingId = AddMarkErrorSetting(columnName, markErrorNumber);

			SetOptionValue(markErrorSettingId, "RegexPattern", regexPattern);
			SetOptionValue(markErrorSettingId, "isCheckNull", "True");
		}

		public void SetMatchValueError(string columnName, string matchValue, string errorName)
		{
			var markErrorNumber = this.markErrorDifinitionEntity.GetMarkErrorNumberAndSetMarkErrorInfoIfNotExist(errorName, Enums.ErrorJudgeType.matchValueError, true);
			var markErrorSettingId = AddMarkErrorSetting(columnName, markErrorNumber);

			SetOptionValue(markErrorSettingId, "MatchValue", matchValue);
		}

		public void SetDuplicationError(IEnumerable<string> columnNames, bool setValue, string errorName)
		{
			// The only setter here that checks setValue: when it is false, nothing is registered
			// and no error number is requested.
			if (setValue)
			{
				var markErrorNumber = this.markErrorDifinitionEntity.GetMarkErrorNumberAndSetMarkErrorInfoIfNotExist(errorName, Enums.ErrorJudgeType.duplicationError, true);

				AddMarkErrorSetting(columnNames, markErrorNumber);

			}
		}

		/// <summary>
		/// Multi-column setting: the row's column list is the whole set, and later matching ignores
		/// its order.
		/// </summary>
		public void SetNameListError(IEnumerable<string> columnNames, bool setValue, string errorName)
		{
			var markErrorNumber = this.markErrorDifinitionEntity.GetMarkErrorNumberAndSetMarkErrorInfoIfNotExist(errorName, Enums.ErrorJudgeType.nameListError, true);

			AddMarkErrorSetting(columnNames, markErrorNumber);
		}

		public void SetDigitalMarkMultiSelectionError(string columnName, bool setValue, string errorName)
		{
			var markErrorNumber = this.markErrorDifinitionEntity.GetMarkErrorNumberAndSetMarkErrorInfoIfNotExist(errorName, Enums.ErrorJudgeType.multiSelectionForDigitalMark, true);

			AddMarkErrorSetting(columnName, markErrorNumber);
		}

		public void SetNotScoringError(string columnName, bool setValue, string errorName)
		{
			var markErrorNumber = this.markErrorDifinitionEntity.GetMarkErrorNumberAndSetMarkErrorInfoIfNotExist(errorName, Enums.ErrorJudgeType.notScoring, true);

			AddMarkErrorSetting(columnName, markErrorNumber);
		}

		public void SetNoAnswerError(string columnName, bool setValue, string errorName)
		{
			var markErrorNumber = this.markErrorDifinitionEntity.GetMarkErrorNumberAndSetMarkErrorInfoIfNotExist(errorName, Enums.ErrorJudgeType.digiRakuQuestionnaireNoAnswer, true);

			AddMarkErrorSetting(columnName, markErrorNumber);
		}

		/// <summary>
		/// Builds a two-node chain. The parent is a requirement setting on columnName that names
		/// schoolCodeColumnName with target value "". The child is a digit check reached only
		/// through the parent's RequirementMarkErrorID_False option.
		/// </summary>
		public void SetFutureCourseMarkError0(string columnName, string errorName, string schoolCodeColumnName, int minDigit, int maxDigit)
		{
			// The FutureCourse parents all pass RGB (255,255,0) and (255,255,183);
			// SetBlankFreeField passes (255,0,0) and (255,128,128) instead.
			var requirementErrorNumber = this.markErrorDifinitionEntity.GetMarkErrorNumberAndSetMarkErrorInfoIfNotExist(errorName, Enums.ErrorJudgeType.markErrorRequirement, Color.FromArgb(255, 255, 0), Color.FromArgb(255, 255, 183), true);
			var requirementMarkErrorSettingId = AddMarkErrorSetting(columnName, requirementErrorNumber);
			SetOptionValue(requirementMarkErrorSettingId, "RequirementTargetColumnName", schoolCodeColumnName);
			SetOptionValue(requirementMarkErrorSettingId, "RequirementTargetValue", "");

			// The child name embeds the column: errorName "E" and column "Q1" give "E_Q1_0-2", so
			// each column gets its own child name.
			var markErrorNumber_False = this.markErrorDifinitionEntity.GetMarkErrorNumberAndSetMarkErrorInfoIfNotExist(errorName + "_" + columnName + "_0-2", Enums.ErrorJudgeType.markDigitError, false);
			// The child has no target columns, so GetMarkErrorSettings(columnName) and
			// GetCheckErrorType never return it; it is reached by ID through GetMarkErrorSetting.
			var markErrorSettingId_False = AddMarkErrorSetting(new string[] { }, markErrorNumber_False);
			// The link is the child's ID as decimal text, so 7 becomes "7"; a reader must parse it
			// back to long before calling GetMarkErrorSetting.
			SetOptionValue(requirementMarkErrorSettingId, "RequirementMarkErrorID_False", markErrorSettingId_False.ToString());
			SetOptionValue(markErrorSettingId_False, "MinMarkDigit", minDigit.ToString());
			SetOptionValue(markErrorSettingId_False, "MaxMarkDigit", maxDigit.ToString());
		}

		/// <summary>
		/// Parent requirement with both branches: True leads to a mark count check limited to 0..0,
		/// and False leads to a no-mark check.
		/// </summary>
		public void SetFutureCourseMarkError1(string columnName, string errorName, string schoolCodeColumnName)
		{
			var requirementErrorNumber = this.markErrorDifinitionEntity.GetMarkErrorNumberAndSetMarkErrorInfoIfNotExist(errorName, Enums.ErrorJudgeType.markErrorRequirement, Color.FromArgb(255, 255, 0), Color.FromArgb(255, 255, 183), true);
			var requirementMarkErrorSettingId = AddMarkErrorSetting(columnName, requirementErrorNumber);
			SetOptionValue(requirementMarkErrorSettingId, "RequirementTargetColumnName", schoolCodeColumnName);
			SetOptionValue(requirementMarkErrorSettingId, "RequirementTargetValue", "");

			// These child names append "1-1" and "1-2" without the column, so calls for different
			// columns with the same errorName produce equal names. If those names resolve to one
			// error number, the empty-column child row is reused and shared by both parents.
			var markErrorNumber_True = this.markErrorDifinitionEntity.GetMarkErrorNumberAndSetMarkErrorInfoIfNotExist(errorName + "1-1", Enums.ErrorJudgeType.markCountError, false);
			var markErrorSettingId_True = AddMarkErrorSetting(new string[] { }, markErrorNumber_True);
			SetOptionValue(requirementMarkErrorSettingId, "RequirementMarkErrorID_True", markErrorSettingId_True.ToString());
			SetOptionValue(markErrorSettingId_True, "MinMarkCount", "0");
			SetOptionValue(markErrorSettingId_True, "MaxMarkCount", "0");

			var markErrorNumber_False = this.markErrorDifinitionEntity.GetMarkErrorNumberAndSetMarkErrorInfoIfNotExist(errorName + "1-2", Enums.ErrorJudgeType.noMarkError, false);
			var markErrorSettingId_False = AddMarkErrorSetting(new string[] { }, markErrorNumber_False);
			SetOptionValue(requirementMarkErrorSettingId, "RequirementMarkErrorID_False", markErrorSettingId_False.ToString());
		}

		/// <summary>
		/// Builds a three-level tree. The parent points at schoolCodeColumnName, and its True
		/// branch is a 0..0 count check. Its False branch is a second requirement on
		/// succesOrFailureColumnName with value "2", whose own True branch is another 0..0 count
		/// check; the nested requirement has no False link.
		/// </summary>
		public void SetFutureCourseMarkError2(string columnName, string errorName, string schoolCodeColumnName, string succesOrFailureColumnName)
		{
			var requirementErrorNumber = this.markErrorDifinitionEntity.GetMarkErrorNumberAndSetMarkErrorInfoIfNotExist(errorName, Enums.ErrorJudgeType.markErrorRequirement, Color.FromArgb(255, 255, 0), Color.FromArgb(255, 255, 183), true);
			var requirementMarkErrorSettingId = AddMarkErrorSetting(columnName, requirementErrorNumber);
			SetOptionValue(requirementMarkErrorSettingId, "RequirementTargetColumnName", schoolCodeColumnName);
			SetOptionValue(requirementMarkErrorSettingId, "RequirementTargetValue", "");

			var markErrorNumber_True = this.markErrorDifinitionEntity.GetMarkErrorNumberAndSetMarkErrorInfoIfNotExist(errorName + "2-1", Enums.ErrorJudgeType.markCountError, false);
			var markErrorSettingId_True = AddMarkErrorSetting(new string[] { }, markErrorNumber_True);
			SetOptionValue(requirementMarkErrorSettingId, "RequirementMarkErrorID_True", markErrorSettingId_True.ToString());
			SetOptionValue(markErrorSettingId_True, "MinMarkCount", "0");
			SetOptionValue(markErrorSettingId_True, "MaxMarkCount", "0");

			// The nested requirement's name includes the column, like the 0-2 child, while the 2-1
			// and 2-2-1 names do not.
			var markErrorNumber_False = this.markErrorDifinitionEntity.GetMarkErrorNumberAndSetMarkErrorInfoIfNotExist(errorName + "_" + columnName + "_2-2", Enums.ErrorJudgeType.markErrorRequirement, false);
			var markErrorSettingId_False = AddMarkErrorSetting(new string[] { }, markErrorNumber_False);
			SetOptionValue(requirementMarkErrorSettingId, "RequirementMarkErrorID_False", markErrorSettingId_False.ToString());
			SetOptionValue(markErrorSettingId_False, "RequirementTargetColumnName", succesOrFailureColumnName);
			SetOptionValue(markErrorSettingId_False, "RequirementTargetValue", "2");

			var markErrorNumber_SubTrue = this.markErrorDifinitionEntity.GetMarkErrorNumberAndSetMarkErrorInfoIfNotExist(errorName + "2-2-1", Enums.ErrorJudgeType.markCountError, false);
			var markErrorSettingId_SubTrue = AddMarkErrorSetting(new string[] { }, markErrorNumber_SubTrue);
			// This link is stored on the nested requirement, not on the top parent.
			SetOptionValue(markErrorSettingId_False, "RequirementMarkErrorID_True", markErrorSettingId_SubTrue.ToString());
			SetOptionValue(markErrorSettingId_SubTrue, "MinMarkCount", "0");
			SetOptionValue(markErrorSettingId_SubTrue, "MaxMarkCount", "0");
		}

		/// <summary>
		/// Parent requirement on parentColumnName with target value "true"; only its True branch is
		/// linked, to a blankFreeField check.
		/// </summary>
		public void SetBlankFreeField(string columnName, string parentColumnName, bool setValue, string errorName)
		{
			var requirementErrorNumber = this.markErrorDifinitionEntity.GetMarkErrorNumberAndSetMarkErrorInfoIfNotExist(errorName, Enums.ErrorJudgeType.markErrorRequirement, Color.FromArgb(255, 0, 0), Color.FromArgb(255, 128, 128), true);
			var requirementMarkErrorSettingId = AddMarkErrorSetting(columnName, requirementErrorNumber);
			SetOptionValue(requirementMarkErrorSettingId, "RequirementTargetColumnName", parentColumnName);
			SetOptionValue(requirementMarkErrorSettingId, "RequirementTargetValue", "true");

			var markErrorNumber_True = this.markErrorDifinitionEntity.GetMarkErrorNumberAndSetMarkErrorInfoIfNotExist(errorName + "1-1", Enums.ErrorJudgeType.blankFreeField, false);
			var markErrorSettingId_True = AddMarkErrorSetting(new string[] { }, markErrorNumber_True);
			SetOptionValue(requirementMarkErrorSettingId, "RequirementMarkErrorID_True", markErrorSettingId_True.ToString());
		}

		/// <summary>
		/// Returns the bitwise OR of the error numbers of every setting whose columns include
		/// columnName, or 0 when none do. Numbers 1 and 4 give 5, while 3 and 1 give 3, so the
		/// result keeps the numbers apart only when each is a separate bit.
		/// </summary>
		public long GetCheckErrorType(string columnName)
		{
			var markErrorSettingNumbers = this.markErrorSettingTable.AsEnumerable().Where(row =>
			row.Field<IList<string>>(columnName_TargetColumnNames).Contains(columnName)).Select(row => row.Field<long>(columnName_ErrorNumber));

			long markErrorSettingNumber = 0;
			foreach (var number in markErrorSettingNumbers)
			{
				markErrorSettingNumber |= number;
			}

			return markErrorSettingNumber;
		}

		/// <summary>
		/// Returns the settings whose column list contains columnName, in table order, each with
		/// its options collected into a dictionary keyed by optionKey. Empty-column child settings
		/// are never included.
		/// </summary>
		public MarkErrorSetting[] GetMarkErrorSettings(string columnName)
		{
			var markErrorSettings = new List<MarkErrorSetting>();

			var rows = this.markErrorSettingTable.AsEnumerable().Where(row1 => row1.Field<IList<string>>(columnName_TargetColumnNames).Contains(columnName));

			foreach (var row1 in rows)
			{
				var dic = new Dictionary<string, string>();
				// The whole option table is scanned for each setting, so cost grows with the
				// number of settings times the number of options.
				var rows2 = this.markErrorOptionValueTable.AsEnumerable().Where(row2 => row2.Field<long>(columnName_MarkErrorSettingId) == row1.Field<long>(columnName_MarkErrorSettingId));

				foreach (var row2 in rows2)
				{
					dic.Add(row2.Field<string>(columnName_OptionKey), row2.Field<string>(columnName_OptionValue));
				}

				var setting = new MarkErrorSetting(row1.Field<IEnumerable<string>>(columnName_TargetColumnNames), row1.Field<long>(columnName_ErrorNumber), dic);

				markErrorSettings.Add(setting);
			}

			return markErrorSettings.ToArray();
		}

		public MarkErrorSetting[] GetMarkErrorSettings()
		{
			var markErrorSettings = new List<MarkErrorSetting>();

			// Returns all settings sorted by error number; OrderBy is stable, so rows with equal
			// numbers keep their insertion order.
			var rows = this.markErrorSettingTable.AsEnumerable().OrderBy(row1 => row1.Field<long>(columnName_ErrorNumber));

			foreach (var row1 in rows)
			{
				var dic = new Dictionary<string, string>();
				var rows2 = this.markErrorOptionValueTable.AsEnumerable().Where(row2 => row2.Field<long>(columnName_MarkErrorSettingId) == row1.Field<long>(columnName_MarkErrorSettingId));

				foreach (var row2 in rows2)
				{
					dic.Add(row2.Field<string>(columnName_OptionKey), row2.Field<string>(columnName_OptionValue));
				}

				var setting = new MarkErrorSetting(row1.Field<IEnumerable<string>>(columnName_TargetColumnNames), row1.Field<long>(columnName_ErrorNumber), dic);

				markErrorSettings.Add(setting);
			}

			return markErrorSettings.ToArray();
		}

		/// <summary>
		/// Looks up a setting by ID, which is how RequirementMarkErrorID links are followed;
		/// returns null when no row has that ID.
		/// </summary>
		public MarkErrorSetting GetMarkErrorSetting(long markErrorSettingID)
		{
			// Convert.ToInt64 on the raw cell accepts whatever numeric type sits in the ID column,
			// not only long.
			var row1 = this.markErrorSettingTable.AsEnumerable().FirstOrDefault(r => (Convert.ToInt64(r.Field<object>(columnName_MarkErrorSettingId)) == markErrorSettingID));

			if (row1 != null)
			{
				var dic = new Dictionary<string, string>();
				var rows2 = this.markErrorOptionValueTable.AsEnumerable().Where(row2 => row2.Field<long>(columnName_MarkErrorSettingId) == row1.Field<long>(columnName_MarkErrorSettingId));

				foreach (var row2 in rows2)
				{
					dic.Add(row2.Field<string>(columnName_OptionKey), row2.Field<string>(columnName_OptionValue));
				}

				return new MarkErrorSetting(row1.Field<IEnumerable<string>>(columnName_TargetColumnNames), row1.Field<long>(columnName_ErrorNumber), dic);
			}

			return null;
		}

		/// <summary>
		/// Compares the two lists as sets: their counts must be equal and each element must appear
		/// in the other list. Order is ignored, and with repeats ["a","a","b"] and ["a","b","b"]
		/// count as the same.
		/// </summary>
		private bool CheckSameList(IEnumerable<string> list1, IEnumerable<string> list2)
		{
			// Checking the count first makes ["a"] and ["a","a"] unequal, even though each
			// contains the other's elements.
			if (list1.Count() == list2.Count())
			{
				foreach (var data1 in list1)
				{
					if (!(list2.Contains(data1)))
					{
						return false;
					}
				}

				foreach (var data2 in list2)
				{
					if (!(list1.Contains(data2)))
					{
						return false;
					}
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Writes both tables, with an inline schema, to the configured file in
		/// currentDirectoryPath, then has the definition entity save itself to the same directory.
		/// </summary>
		public void SaveToXml(string currentDirectoryPath)
		{
			var fileName = GetXmlFilePath(currentDirectoryPath);


			using (var dataSet = new DataSet("MarkErrorSettingSet"))
			{
				// A DataTable can belong to only one DataSet at a time, so the tables are borrowed
				// here and removed in finally. Otherwise, after a save or a failed write they
				// would stay attached, and adding them to another DataSet would throw.
				dataSet.Tables.Add(markErrorSettingTable);
				dataSet.Tables.Add(markErrorOptionValueTable);

				XmlWriterSettings settings = new XmlWriterSettings();
				settings.Indent = true;
				settings.Encoding = Encoding.UTF8;

				try
				{
					using (var writer = XmlWriter.Create(fileName, settings))
					{
						// WriteSchema stores the table and column definitions next to the rows, so
						// ReadXml can rebuild them with their column types.
						dataSet.WriteXml(writer, XmlWriteMode.WriteSchema);
					}
				}
				finally
				{
					dataSet.Tables.Remove(markErrorSettingTable);
					dataSet.Tables.Remove(markErrorOptionValueTable);
				}
			}

			if (this.markErrorDifinitionEntity != null)
			{
				this.markErrorDifinitionEntity.SaveToXml(currentDirectoryPath);
			}
		}

		/// <summary>
		/// Returns false and leaves the current state untouched when the file is missing. Otherwise
		/// it replaces both tables with the ones read and builds a fresh definition entity loaded
		/// from the same directory.
		/// </summary>
		public bool LoadFromXml(string currentDirectoryPath)
		{
			var fileName = GetXmlFilePath(currentDirectoryPath);

			if (File.Exists(fileName))
			{
				using (var dataSet = new DataSet())
				{
					using (Stream stream = new FileStream(fileName, FileMode.Open))
					{
						dataSet.ReadXml(stream);
					}

					// Tables are found by the names given when they were created, which the saved
					// schema records.
					this.markErrorSettingTable = dataSet.Tables[tableName_MarkErrorSettingTable];
					this.markErrorOptionValueTable = dataSet.Tables[tableName_MarkErrorOptionValueTable];

					// The tables are detached from the temporary DataSet before it is disposed, so
					// SaveToXml can later add them to its own DataSet.
					dataSet.Tables.Remove(markErrorSettingTable);
					dataSet.Tables.Remove(markErrorOptionValueTable);
				}

				this.markErrorDifinitionEntity = new MarkErrorDifinitionEntity();
				this.markErrorDifinitionEntity.LoadFromXml(currentDirectoryPath);

				return true;
			}

			return false;
		}

		/// <summary>
		/// The file name comes from the app config key MarkErrorSettingFileName and is joined to
		/// the directory with Path.Combine; saving and loading both use this path.
		/// </summary>
		private string GetXmlFilePath(string currentDirectoryPath)
		{
			var fileName = ConfigControler.GetAppConfigValue("MarkErrorSettingFileName", "");

			return Path.Combine(currentDirectoryPath, fileName);
		}
	}
}
