/*
 * Adds accessors for the later ReadSetting flag columns and the generic OptionValue store used by
 * the other accessors of ReadSettingEntity. OptionValue rows are keyed by attribute, targetID and
 * optionName: top-level options use Attribute.none with targetID 0, and a row's own settings use
 * Attribute.OptionValue with targetID set to that row's optionValueID. Reads filter the table and
 * order by optionValueID. Writes update matching rows in place or append rows with an ID one above
 * the current maximum, always in the in-memory DataSet only.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static Definition.Enums;
using Attribute = Definition.Enums.Attribute;

namespace Definition
{
    //ReadSettingEntityをpartialに分割。
    //今後追加するReadSettingをすべてたす学級メソッドの生成はこちらに行う。それ以外はものとのファイルに記載可能。
    public partial class ReadSettingEntity
    {

        #region 2020.02.10 update用メソッド

        /// <summary>
        /// Same pattern as the other flags: row 0 of ReadSetting, "True"/"False" text, and
        /// Boolean.Parse throwing on anything else.
        /// </summary>
        public bool GetUsesImgFileSortSetting()
        {
            string usesImgFileSortSetting = readSettingDataSet.Tables["ReadSetting"].Rows[0].Field<string>("usesImgFileSortSetting");
            return Boolean.Parse(usesImgFileSortSetting);
        }
        /// <summary>
        /// Written by SetUsesChangesJpgFileName, which targets this same column.
        /// </summary>
        public bool GetUsesJpgFileNameSetting()
        {
            string usesJpgFileNameSetting = readSettingDataSet.Tables["ReadSetting"].Rows[0].Field<string>("usesJpgFileNameSetting");
            return Boolean.Parse(usesJpgFileNameSetting);
        }
        public bool GetUsesMultiImage()
        {
            string usesMultiImage = readSettingDataSet.Tables["ReadSetting"].Rows[0].Field<string>("usesMultiImage");
            return Boolean.Parse(usesMultiImage);
        }

        public bool GetUsesRemoveEdgeBlackSetting()
        {
            string usesRemoveEdgeBlackSetting = readSettingDataSet.Tables["ReadSetting"].Rows[0].Field<string>("usesRemoveEdgeBlackSetting");
            return Boolean.Parse(usesRemoveEdgeBlackSetting);
        }

        public bool GetUsesExitDialogSetting()
        {
            string usesExitDialogSetting = readSettingDataSet.Tables["ReadSetting"].Rows[0].Field<string>("usesExitDialogSetting");
            return Boolean.Parse(usesExitDialogSetting);
        }

        public bool GetUsesSegmentSetting()
        {
            string usesSegmentSetting = readSettingDataSet.Tables["ReadSetting"].Rows[0].Field<string>("UsesSegmentSetting");
            return Boolean.Parse(usesSegmentSetting);
        }

        /// <summary> 
        /// 校正を行うかどうか取得
        /// </summary>
        public bool GetUsesCalibration()
        {
            string usesCalibration = readSettingDataSet.Tables["ReadSetting"].Rows[0].Field<string>("usesCalibration");
            return Boolean.Parse(usesCalibration);
        }
        
        public void SetUsesImgFileSortSetting(bool value)
        {
            this.readSettingDataSet.Tables["ReadSetting"].Rows[0].SetField<string>("usesImgFileSortSetting", value.ToString());
        }
        /// <summary>
        /// Writes usesJpgFileNameSetting, the column GetUsesJpgFileNameSetting reads, even though
        /// the method names differ.
        /// </summary>
        public void SetUsesChangesJpgFileName(bool value)
        {
            this.readSettingDataSet.Tables["ReadSetting"].Rows[0].SetField<string>("usesJpgFileNameSetting", value.ToString());
        }
        public void SetUsesMultiImage(bool value)
        {
            this.readSettingDataSet.Tables["ReadSetting"].Rows[0].SetField<string>("usesMultiImage", value.ToString());
        }

        public void SetUsesRemoveEdgeBlackSetting(bool value)
        {
            this.readSettingDataSet.Tables["ReadSetting"].Rows[0].SetField<string>("usesRemoveEdgeBlackSetting", value.ToString());
        }

        public void SetUsesExitDialogSetting(bool value)
        {
            this.readSettingDataSet.Tables["ReadSetting"].Rows[0].SetField<string>("usesExitDialogSetting", value.ToString());
        }

        public void SetUsesCalibration(bool value)
        {
            this.readSettingDataSet.Tables["ReadSetting"].Rows[0].SetField<string>("usesCalibration", value.ToString());
        }

        #endregion

        #region OptionValue
        //OptionValueIDを新規で発行する
        private int GenerateOptionValueID()
        {

            var query = readSettingDataSet.Tables["OptionValue"].AsEnumerable()
                .Select(row => Convert.ToInt32(row.Field<object>("optionValueID")));

            // The new ID is the current maximum plus one: an empty table gives 1, and IDs 1, 2 and
            // 7 give 8, so gaps are not reused.
            return query.DefaultIfEmpty(0).Max() + 1;
        }

        private DataRow GetNewOptionValueRow()
        {
            // NewRow creates a detached row with the table's columns. It joins the table only
            // through AddOptionValueRow.
            return readSettingDataSet.Tables["OptionValue"].NewRow();
        }

        private void AddOptionValueRow(DataRow newRow)
        {
            readSettingDataSet.Tables["OptionValue"].Rows.Add(newRow);
        }

        //指定した属性に対する値を取得する
        public String[] GetOptionValue(Attribute attribute, int targetID, string optionName)
        {
            //対象レコード抜粋
            //→値へ変換(optionValueIDでソート後)
            var query = readSettingDataSet.Tables["OptionValue"].AsEnumerable()
                .Where(row => Convert.ToInt32(row.Field<object>("attribute")) == (int)attribute &&
                              Convert.ToInt32(row.Field<object>("targetID")) == targetID &&
                              row.Field<string>("optionName") == optionName)
                .OrderBy(row => Convert.ToInt32(row.Field<object>("optionValueID")))
                .Select(row => row.Field<string>("optionValue"));

            // Returns an empty array when nothing matches. Several matches come back in
            // optionValueID order, which is why callers check Length or take First().
            return query.ToArray();
        }

        //指定した属性に対するデータレコードを取得する
        public DataRow[] GetOptionValueRows(Attribute attribute, int targetID, string optionName)
        {
            // Same filter as GetOptionValue, but it returns the rows, so callers can read
            // optionValueID and reach the child options.
            var query = readSettingDataSet.Tables["OptionValue"].AsEnumerable()
                .Where(row => Convert.ToInt32(row.Field<object>("attribute")) == (int)attribute &&
                              Convert.ToInt32(row.Field<object>("targetID")) == targetID &&
                              row.Field<string>("optionName") == optionName)
                .OrderBy(row => Convert.ToInt32(row.Field<object>("optionValueID")));

            return query.ToArray();
        }

        public DataRow[] GetOptionValueRows(Attribute attribute, int targetID, string optionName, string optionValue)
        {
            // Also requires optionValue to equal the given text exactly, using case-sensitive
            // string equality.
            var query = readSettingDataSet.Tables["OptionValue"].AsEnumerable()
                .Where(row => Convert.ToInt32(row.Field<object>("attribute")) == (int)attribute &&
                              Convert.ToInt32(row.Field<object>("targetID")) == targetID &&
                              row.Field<string>("optionName") == optionName &&
                              row.Field<string>("optionValue") == optionValue)
                .OrderBy(row => Convert.ToInt32(row.Field<object>("optionValueID")));

            return query.ToArray();
        }

        //指定した属性に対する値を変更する(存在しなければ新規追加します)
        public IEnumerable<int> SetOptionValue(Attribute attribute, int targetID, string optionName, string optionValue)
        {
            //OptionValueはOptionNameが一意かどうかがわからなかったため、リストで返すようにしています(最大一要素ですが)
            var query = readSettingDataSet.Tables["OptionValue"].AsEnumerable()
                .Where(row => Convert.ToInt32(row.Field<object>("attribute")) == (int)attribute &&
                              Convert.ToInt32(row.Field<object>("targetID")) == targetID &&
                              row.Field<string>("optionName") == optionName);

            // Every matching row is updated, not only the first. The deferred query runs again in
            // the foreach and finds the same rows, because its filter never looks at optionValue.
            // The returned IDs follow table order.
            if (query.Any())
            {
                var itemList = new List<int>();
                foreach (DataRow row in query)
                {
                    //値の更新
                    row.SetField<string>("optionValue", optionValue);
                    itemList.Add(Convert.ToInt32(row.Field<object>("optionValueID")));
                }
                return itemList;
            }

            //新規発行
            int issuedOptionValueID = this.GenerateOptionValueID();

            //新規レコード生成
            DataRow newRow = this.GetNewOptionValueRow();
            newRow.SetField<int>("optionValueID", issuedOptionValueID);
            newRow.SetField<int>("attribute", (int)attribute);
            newRow.SetField<int>("targetID", targetID);
            newRow.SetField<string>("optionName", optionName);
            newRow.SetField<string>("optionValue", optionValue);

            //新規レコード追加
            this.AddOptionValueRow(newRow);

            // Wraps the single new ID so that both branches return an IEnumerable<int>.
            return new int[] { issuedOptionValueID };
        }

        /// <summary>
        /// Unlike SetOptionValue, this always appends, even when rows with this name exist.
        /// SetSegmentSettingDt uses it so that several "segment" rows can sit side by side.
        /// </summary>
        public int AddOptionValue(Attribute attribute, int targetID, string optionName, string optionValue)
        {
            //新規発行
            int issuedOptionValueID = this.GenerateOptionValueID();

            //新規レコード生成
            DataRow newRow = this.GetNewOptionValueRow();
            newRow.SetField<int>("optionValueID", issuedOptionValueID);
            newRow.SetField<int>("attribute", (int)attribute);
            newRow.SetField<int>("targetID", targetID);
            newRow.SetField<string>("optionName", optionName);
            newRow.SetField<string>("optionValue", optionValue);

            //新規レコード追加
            this.AddOptionValueRow(newRow);

            // Child options of this row use the returned ID as their targetID.
            return issuedOptionValueID;
        }

        #endregion
    }
}
