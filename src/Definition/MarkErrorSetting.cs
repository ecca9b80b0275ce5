/*
 * Holds one mark-error rule: the column names it covers, a numeric error code, a string-keyed
 * option map, and a display message that starts empty and is filled in later.
 */
using System.Collections.Generic;

namespace Definition
{
    public class MarkErrorSetting
    {
        public IEnumerable<string> TargetColumNames { get; private set; }
        public long MarkErrorNumber { get; private set; }
        public Dictionary<string, string> optionValues { get; private set; }

        public string ErrorMessage { get; set; }//OCRエラーの時の表示文言は後で入れ込む

        public MarkErrorSetting(IEnumerable<string> targetColumNames, long markErrorNumber, Dictionary<string, string> optionValues)
        {
            this.TargetColumNames = targetColumNames;
            this.MarkErrorNumber = markErrorNumber;
            this.optionValues = optionValues;
            ErrorMessage = "";
        }

        /// <summary>
        /// Uses the dictionary indexer, so an absent key throws KeyNotFoundException; call
        /// ContainsOptionKey first when the key may be missing.
        /// </summary>
        public string GetOptionValue(string markErrorSettingOptionKey)
        {
            return optionValues[markErrorSettingOptionKey];
        }

        public bool ContainsOptionKey(string key)
        {
            return optionValues.ContainsKey(key);
        }

        /// <summary>
        /// The base ToString gives the type name, so the result reads as the type name, a
        /// full-width colon, then the error number, e.g. "Definition.MarkErrorSetting：3".
        /// </summary>
        public override string ToString()
        {
            return base.ToString() + "：" + MarkErrorNumber.ToString();
        }
    }
}
