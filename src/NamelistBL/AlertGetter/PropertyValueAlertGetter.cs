/*
 * Validates one property value against its definition row. The constructor reads the property name
 * and the optional length and format rules, and GetAlert applies those rules in that order,
 * returning at most one message. GetSpecialCharacterAlert is a separate check the caller invokes
 * on its own. Each method returns an empty string when the value passes.
 */
using System;
using System.Runtime.CompilerServices;

using System.Data;
using System.Text.RegularExpressions;
using Core;

using Definition;

namespace NamelistBL.AlertGetter
{
    /// <summary>
    /// PropertyValueToRegister()が返すDataTableの行から、プロパティのバリデーション(桁数、形式)を行うクラスです。
    /// </summary>
    internal class PropertyValueAlertGetter
    {
        public PropertyValueAlertGetter(DataRow namelistPropertyDr)
        {
            TargetPropertyName = namelistPropertyDr[NamelistEntity.GetColumnName_property_PROPERTYNAME()].ToString();
            // bool.Parse needs the text "True" or "False" in any case and throws FormatException
            // on anything else, including an empty cell. The digit limits are read only when the
            // check is on, so those cells may be empty otherwise.
            checkDigit = bool.Parse(namelistPropertyDr[NamelistEntity.GetColumnName_property_checkDigit()].ToString());

            if (checkDigit) {
                maximumDigit = Convert.ToInt32(namelistPropertyDr[NamelistEntity.GetColumnName_property_maximumDigit()]);
                minimumDigit = Convert.ToInt32(namelistPropertyDr[NamelistEntity.GetColumnName_property_minimumDigit()]);
            } else {
                maximumDigit = 0;
                minimumDigit = 0;
            }
            checkFormat = bool.Parse(namelistPropertyDr[NamelistEntity.GetColumnName_property_checkFormat()].ToString());

            if (checkFormat) {
                format = namelistPropertyDr[NamelistEntity.GetColumnName_property_format()].ToString();
            } else {
                format = "";
            }
        }
        public string TargetPropertyName { get; private set; }
        /// <summary>
        /// プロパティの値とプロパティ定義情報から、桁数・形式の確認を行いとエラーの有無を返す
        /// </summary>
        /// <param name="propertyValue"></param>
        /// <returns></returns>
        public string GetAlert(string propertyValue)
        {
            //桁数の確認
            if (digitError(propertyValue))
            {
                // Length checking comes first, so a value that fails both checks reports only the
                // length error. For this property the message is fixed text and does not use
                // maximumDigit.
                if (TargetPropertyName == "氏名")
                {
                    return TargetPropertyName + " : 登録可能な文字数(100文字)を超えています";
                }
                else 
                { 
                    return TargetPropertyName + " : 桁数不一致"; 
                }
            }
            //形式の確認
            else if (formatError(propertyValue))
                return TargetPropertyName + " : フォーマット不一致";
            else
                return "";

        }
        #region "プロパティ値の桁数、形式確認"
        //桁数確認する？
        private bool checkDigit = false;
        //最大桁数
        private int maximumDigit;
        //最小桁数
        private int minimumDigit;
        //形式確認する？
        private bool checkFormat = false;
        //形式
        private string format = "";
        /// <summary>
        /// プロパティの値とプロパティ定義情報から、桁数を確認しエラーの有無を返す
        /// </summary>
        /// <param name="propertyValue"></param>
        /// <returns></returns>
        private bool digitError(string propertyValue)
        {
            if (!checkDigit){
                return false;
            }
            // Length counts UTF-16 chars and both bounds are inclusive. With minimum 3 and maximum
            // 5, "abcd" passes and "abcdef" fails.
            return propertyValue.Length > maximumDigit || propertyValue.Length < minimumDigit;
        }
        /// <summary>
        /// プロパティの値とプロパティ定義情報から、形式の確認しエラーの有無を返す
        /// </summary>
        /// <param name="propertyValue"></param>
        /// <returns></returns>
        private bool formatError(string propertyValue)
        {
            if (!(checkFormat)){
                return false;
            }
            // IsMatch succeeds if the pattern is found anywhere in the value, so only a pattern
            // anchored with ^ and $ constrains the whole value. With pattern \d+, the value a1
            // passes.
            return !Regex.IsMatch(propertyValue, format);
        }
        /// <summary>
        /// 使用禁止文字の確認しエラーの有無を返す
        /// </summary>
        /// <param name="propertyValue">チェックする値</param>
        /// <returns>エラーの有無を返す</returns>
        public string GetSpecialCharacterAlert(string propertyValue)
        {
            if (SpecialCharacterChecker.ExistSpecialCharacter_forNameList(propertyValue))
            {
                return TargetPropertyName + " : 使用不可の文字（ ( ) { } [ ] < > \" ' , / ; : ^ ~ = * + $ & % ! ? ¥ ）が使用されています";
            }

            return "";
           
        }
        #endregion

    }
}
