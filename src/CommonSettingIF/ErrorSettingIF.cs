/*
 * Turns error-check choices for one ScannedDataEntity into calls on an ErrorSettingBL built from
 * it. Mark errors are set with MarkGroupType.none, while digit errors target a given group ID in
 * the group table. Numeric limits are passed as strings in an args dictionary, with -1 as the
 * default when a limit is omitted.
 */
using System.Collections.Generic;
using CommonSettingBL;
using Definition;
namespace CommonSettingIF
{
    public class ErrorSettingIF
    {
        /// <summary>
        /// This field is public, so callers can reach the BL object directly as well as through the
        /// wrappers.
        /// </summary>
        public CommonSettingBL.ErrorSettingBL errorSettingBL;

        public ErrorSettingIF(ScannedDataEntity scannedDataEntity)
        {
            this.errorSettingBL = new ErrorSettingBL(scannedDataEntity);
        }

        public void SetNoMarkErrorSetting(bool isCheck)
        {
            errorSettingBL.SetMarkErrorSetting(Enums.MarkGroupType.none, Enums.ErrorJudgeType.noMarkError, isCheck);
        }

        public void SetMultiMarkErrorSetting(bool isCheck)
        {
            errorSettingBL.SetMarkErrorSetting(Enums.MarkGroupType.none, Enums.ErrorJudgeType.multiMarkError, isCheck);
        }

        public void SetMarkCountErrorSetting(bool isCheck, int minMarkCount = -1, int maxMarkCount = -1)
        {
            Dictionary<string, string> args = new Dictionary<string, string>();
            // Example: SetMarkCountErrorSetting(true, 1) sends minMarkCount "1" and maxMarkCount
            // "-1".
            args.Add("minMarkCount", minMarkCount.ToString());
            args.Add("maxMarkCount", maxMarkCount.ToString());

            errorSettingBL.SetMarkErrorSetting(Enums.MarkGroupType.none, Enums.ErrorJudgeType.markCountError, isCheck, args);
        }
       
        public void SetDigitErrorSetting(int groupID, bool isCheck, int minMarkDigit = -1, int maxMarkDigit = -1)
        {
            Dictionary<string, string> args = new Dictionary<string, string>();
            args.Add("minMarkDigit", minMarkDigit.ToString());
            args.Add("maxMarkDigit", maxMarkDigit.ToString());
            
            // This calls AddErrorSetting rather than SetMarkErrorSetting. The setting is keyed by
            // groupID and Enums.TargetTable.group.
            errorSettingBL.AddErrorSetting(groupID, Enums.ErrorJudgeType.markDigitError, isCheck, Enums.TargetTable.group, args);
        }
       
        public void SetDuplicationErrorSetting(bool isCheck)
        {
            // The duplication check has its own BL pair. GetDuplicationErrorSetting reads back
            // what this writes.
            errorSettingBL.SetDuplicationErrorSetting(isCheck);
        }

        public bool GetDuplicationErrorSetting()
        {
            return errorSettingBL.GetDuplicationErrorSetting();
        }
    }
}
