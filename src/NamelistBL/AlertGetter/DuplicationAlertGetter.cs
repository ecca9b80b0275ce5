/*
 * Detects whether imported key values already belong to a different namelist record. It asks the
 * entity for matching display rows and returns a fixed "already registered" message if any match
 * has an ID other than the excluded one, or an empty string otherwise.
 */
using System.Collections.Generic;
using System.Data;
using Definition;

namespace NamelistBL.AlertGetter
{
    /// <summary>
    /// 名簿取込時、名簿テーブルに既存データとして登録済みがどうかを検出し、アラート文字列にして返却するクラス２。
    /// </summary>
    internal class DuplicationAlertGetter
    {
        /// <summary>
        /// 取込データの、キー項目に相当する値のリストを引数に、さらにIDによる除外を条件に、名簿テーブルにデータが登録済みか検出し、
        /// アラート文字列にして返却します。
        /// </summary>
        /// <param name="keyValueList">取込データの、キー項目に相当する値のリスト</param>
        /// <param name="namelistID">除外するID</param>
        /// <param name="namelistEntity">NamelistEntityクラスのインスタンス</param>
        public string GetAlert(System.Collections.Generic.List<string> keyValueList, long namelistID, NamelistEntity namelistEntity)
        {
            System.Data.DataRow[] namelistRowsArray = namelistEntity.SelectDataRowsFromDisplayNamelistDtByKeyValueList(keyValueList);

            if (!(namelistRowsArray.Length == 0)) {
                //該当データあり
                foreach (DataRow dr in namelistRowsArray) {
                    // The Id column must hold a boxed long, because the unboxing cast fails on any
                    // other type. A match that is the excluded record itself is skipped, so
                    // re-importing that same record raises no alert.
                    if (!(((long)dr[NamelistEntity.GetColumnName_displayDt_Id()]) == namelistID)) {
                        return "既に登録済みです。";
                    }
                }
                return "";
            } else {
                //該当データなし
                return "";
            }
        }
    }

}
