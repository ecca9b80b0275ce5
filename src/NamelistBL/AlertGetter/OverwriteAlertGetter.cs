/*
 * Reports which imported rows already exist in the entity's display namelist table, comparing on
 * every key property the entity lists. For each import row it builds a DataTable.Select filter
 * from the key values. For each row with a match it adds one line naming those key values. Lines
 * are joined with newlines, and an empty string means no row matched.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Definition;

namespace NamelistBL.AlertGetter
{
    /// <summary>
    /// 同一人物が複数データ存在していた場合にアラートメッセージを返すクラス
    /// </summary>
    internal class OverwriteAlertGetter
    {
        /// <summary>
        /// 名簿テーブルに取込データと同一が既に存在した場合にアラートメッセージを返す
        /// </summary>
        /// <param name="namelistEntity">NamelistEntityクラスのインスタンス</param>
        /// <param name="importDt">取込データ</param>
        /// <returns>存在する場合アラートメッセージ</returns>
        public string GetAlert(NamelistEntity namelistEntity, DataTable importDt)
        {
            string temp = "";
            List<string> keyNameList = namelistEntity.GetKeyPropertyNameList();

            for (int i = 0; i < importDt.Rows.Count; i++){
                DataRow importDr = importDt.Rows[i];
                //総名簿の、表示用テーブルから、取込データで定義されているキー項目の値でフィルタをかける()
                string filter = "";
                for (int j = 0; j < keyNameList.Count; j++){
                    if (filter.Length > 0) filter += " AND ";
                    string propertyName = keyNameList[j];
                    // Each key becomes [name] = 'value', with single quotes doubled so the literal
                    // stays closed. For keys Code and Kana and a row with Code=a'b and Kana=x, the
                    // filter reads [Code] = 'a''b' AND [Kana] = 'x'. The import table needs a
                    // column for every key name.
                    filter += "[" + propertyName + "] = '" + importDr[propertyName].ToString().Replace("'", "''") + "'";
                }
                DataRow[] filteredDr = namelistEntity.DisplayNamelistDt.Select(filter);
                //該当データがなければ次のデータへ
                if (filteredDr.Length == 0) {
                    continue;
                }

                if (temp.Length > 0) temp += Environment.NewLine;
                string message = "";
                for (int j = 0; j < keyNameList.Count; j++){
                    if (message.Length > 0) message += ", ";
                    string propertyName = keyNameList[j];
                    message += propertyName + "：" + importDr[propertyName];
                }
                if (message.Length > 0){
                    temp += message;
                }
            }
            return temp;
        }
    }

}
