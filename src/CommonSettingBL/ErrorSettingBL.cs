/*
 * Edits the error-check definitions stored in a ScannedDataEntity for mark groups and key correct
 * groups. A definition row is found by target ID plus target table; its checkError value is a bit
 * set of ErrorJudgeType flags, so turning one check on ORs its flag in and turning it off masks it
 * out, leaving the other checks unchanged. Option values attached to a definition live in a
 * separate table keyed by columnErrorID and are inserted or overwritten by name. The set methods
 * apply one flag across every group of a kind, and GetDuplicationErrorSetting reads it back.
 */
using Definition;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace CommonSettingBL
{
    public class ErrorSettingBL
    {
        /// <summary>
        /// All methods read and write this entity instance directly; the changes appear in it as
        /// soon as they are made.
        /// </summary>
        private ScannedDataEntity scannedDataEntity;
        public ErrorSettingBL(ScannedDataEntity scannedDataEntity)
        {
            this.scannedDataEntity = scannedDataEntity;
        }

        public DataRow[] GetGroups(Enums.CorrectType correctType)
        {
            var result = this.scannedDataEntity.GetGroups();
            // correctType is compared as an integer, so a null cell converts to 0 and matches only
            // the enum member whose value is 0.
            var resultEnumerable = result.AsEnumerable().Where(row => Convert.ToInt32(row.Field<object>("correctType")) == (int)correctType);
            return resultEnumerable.ToArray();
        }

        public DataRow[] GetGroups(Enums.MarkGroupType markGroupType)
        {
            return this.scannedDataEntity.GetGroups(markGroupType);
        }

        public void AddErrorSetting(int groupID, Enums.ErrorJudgeType markErrorType, bool isCheckError, Enums.TargetTable targetTable, Dictionary<string, string> errorOptions = null)
        {
            DataRow targetRow;
            targetRow = this.scannedDataEntity.GetMarkErrorDefinition(groupID, targetTable);

            if (targetRow == null)
            {
                // The same generated ID is used as both columnErrorID and orderNumber of the new
                // row.
                var newID = this.scannedDataEntity.GenerateColumnErrorID();
                targetRow = this.scannedDataEntity.GetNewColumnErrorRow();
                targetRow.SetField("columnErrorID", newID);
                targetRow.SetField("targetID", groupID);
                targetRow.SetField("targetType", (int)targetTable);
                targetRow.SetField("orderNumber", newID);
                // A new row starts with only this flag set when isCheckError is true, and with no
                // flags set otherwise.
                targetRow.SetField("checkError", isCheckError ? (int)markErrorType : 0);
                this.scannedDataEntity.AddColumnErrorRow(targetRow);
            }
            else
            {
                // Existing flags are combined bitwise: with checkError 0101, clearing flag 0100
                // leaves 0001, and setting flag 0010 gives 0111.
                var checkError = (Enums.ErrorJudgeType)Convert.ToInt32(targetRow.Field<object>("checkError"));
                Enums.ErrorJudgeType newCheckError;
                if (isCheckError)
                {
                    newCheckError = checkError | markErrorType;
                }
                else
                {
                    newCheckError = checkError & (~markErrorType);
                }
                targetRow.SetField("checkError", (int)newCheckError);
            }

            // Options are written after the row is found or created, so columnErrorID is valid in
            // both cases.
            if (errorOptions != null)
            {
                var columnErrorID = Convert.ToInt32(targetRow.Field<object>("columnErrorID"));
                this.SetErrorOption(errorOptions, columnErrorID);
            }
        }

        private void SetErrorOption(Dictionary<string, string> errorOptions, int columnErrorID)
        {
            foreach (var key in errorOptions.Keys)
            {
                // An option name already present for this definition is overwritten; a new name
                // adds a row.
                var row = this.scannedDataEntity.GetErrorOptionValue(columnErrorID, key);
                if (row == null)
                {
                    var optionRow = this.scannedDataEntity.GetNewColumnErrorOptionRow();
                    optionRow.SetField("columnErrorID", columnErrorID);
                    optionRow.SetField("optionName", key);
                    optionRow.SetField("optionValue", errorOptions[key]);
                    this.scannedDataEntity.AddColumnErrorOptionRow(optionRow);
                }
                else
                {
                    row.SetField("optionValue", errorOptions[key]);
                }
            }
        }
        public void SetMarkErrorSetting(Enums.MarkGroupType markGroupType, Enums.ErrorJudgeType markErrorType, bool isCheckError, Dictionary<string, string> errorOptions = null)
        {
            var targetRows = this.GetGroups(markGroupType);
            foreach (DataRow row in targetRows)
            {
                var groupID = Convert.ToInt32(row.Field<object>("groupID"));
                // Mark checks are stored with TargetTable.group, separate from key-table
                // duplication settings for the same group.
                this.AddErrorSetting(groupID, markErrorType, isCheckError, Enums.TargetTable.group, errorOptions);
            }
        }

        public void SetDuplicationErrorSetting(bool isCheckError)
        {
            var groupIDs = this.scannedDataEntity.GetKeyCorrectGroupIDs();
            foreach (var groupID in groupIDs)
            {
                // Duplication checks carry no options and are stored with
                // TargetTable.correctGroup.
                this.AddErrorSetting(groupID, Enums.ErrorJudgeType.duplicationError, isCheckError, Enums.TargetTable.correctGroup);
            }
        }

        public bool GetDuplicationErrorSetting()
        {
            // Only the first key group's definition is consulted; the result reflects all groups
            // only when they were written together through SetDuplicationErrorSetting.
            var groupIDs = this.scannedDataEntity.GetKeyCorrectGroupIDs();
            if (groupIDs.Length != 0)
            {
                var row = this.scannedDataEntity.GetMarkErrorDefinition(groupIDs.First(), Enums.TargetTable.correctGroup);
                if (row == null)
                {
                    // A key group with no definition row counts as the check being off.
                    return false;
                }
                var columnError = Convert.ToInt32(row.Field<object>("checkError"));
                // The flag is tested by masking, so other bits set in checkError do not affect the
                // answer.
                if ((columnError & (int)Enums.ErrorJudgeType.duplicationError) == (int)Enums.ErrorJudgeType.duplicationError)
                    return true;
                else
                    return false;
            }
            else
                return false;
        }
    }
}
