/*
 * Answers queries about a scanned sheet and edits it, using two stores: the DataSet in
 * scannedDataSet and the UnitValue collection in unitValueColle. Most queries walk the same chain
 * of tables. ScannedDataPage rows are matched to Groups by scannedDataPageID, then to MarkCategory
 * by groupID, and are often filtered by sheetType first. Part rows are reached through
 * MapMarkCategoryPart, and OptionValue rows map raw mark values to option text. New DataSet rows
 * follow one order: get a detached row from the table, fill its fields, then pass it to the
 * matching Add method. Barcode and tesseract results share the BarcodeValue table, and their IDs
 * are assigned as the current maximum plus one.
 */
namespace Definition
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using static Definition.Enums;

    /// <summary>
    /// 読込データ編集用エンティティ
    /// </summary>
    public partial class ScannedDataEntity : IGettableNumberSetting
    {
        /// <summary>
        /// 読込項目定義レコードを取得
        /// </summary>
        /// <param name="groupID">グループ位置ID</param>
        /// <returns>項目名定義レコード</returns>
        public DataRow[] GetUsedMarkCategory(int groupID)
        {
            // Matches the int groupID against the Int64 column by widening. Field<long> throws if
            // the column is DBNull or not Int64, and it throws when the rows are enumerated in the
            // loop below, not here.
            var categoryCollections = from categorys in this.scannedDataSet.Tables["MarkCategory"].AsEnumerable()
                                      where categorys.Field<long>("groupID") == groupID
                                      select categorys;

            // The matches are copied into a list and returned as an array, so the caller gets a
            // snapshot. When no category has the groupID, the result is an empty array, not null.
            var usedCategory = new List<DataRow>();
            foreach (var categoryCollection in categoryCollections)
            {
                usedCategory.Add(categoryCollection);
            }

            return usedCategory.ToArray();
        }

        /// <summary>
        /// 読込位置(MarkCategory)新規レコードの取得
        /// </summary>
        /// <returns>新規Recordレコード</returns>
        public System.Data.DataRow GetNewMarkCategoryRow()
        {
            // NewRow gives a row with the MarkCategory schema that is not yet in the table. It
            // only becomes part of the data after it is filled and passed to AddMarkCategoryRow.
            return this.scannedDataSet.Tables["MarkCategory"].NewRow();
        }

        /// <summary>
        /// 読取項目定義新規レコードの追加
        /// </summary>
        /// <param name="newRow">新規Recordレコード</param>
        public virtual void AddMarkCategoryRow(DataRow newRow)
        {
            // Attaches a row made by GetNewMarkCategoryRow. Rows.Add rejects a row that already
            // belongs to a table, and it enforces any constraints defined on MarkCategory.
            this.scannedDataSet.Tables["MarkCategory"].Rows.Add(newRow);
        }

        /// <summary>
        /// 項目名とグループ名の取得
        /// </summary>
        /// <param name="sheetType">シート種別</param>
        /// <returns>グループ名</returns>
        public MarkGroupType[] GetMarkGroupNames(string sheetType)
        {
            // Only pages of the given sheetType are used. The value selected is markGroupType cast
            // to MarkGroupType, and Field<Int64> requires that column to hold an Int64.
            var resGroupNames = from page in this.scannedDataSet.Tables["ScannedDataPage"].AsEnumerable()
                                           where page.Field<string>("sheetType") == sheetType
                                           join gp in this.scannedDataSet.Tables["Groups"].AsEnumerable()
                                           on page.Field<Int64>("scannedDataPageID") equals gp.Field<Int64>("scannedDataPageID")
                                           select new { page, gp }
                                 into c
                                 join category in this.scannedDataSet.Tables["MarkCategory"].AsEnumerable()
                                 on c.gp.Field<Int64>("groupID") equals category.Field<Int64>("groupID")
                                 select (MarkGroupType)category.Field<Int64>("markGroupType");

            // The same group type can come from several pages, groups or categories, so duplicates
            // are removed. The query has no orderby, so callers should not rely on the order of
            // the result.
            return resGroupNames.Distinct().ToArray();
        }

        /// <summary>
        /// グループ名と項目名の取得
        /// </summary>
        /// <returns>グループ名</returns>
        public MarkGroupType[] GetMarkGroupTypes()
        {
            // Unlike GetMarkGroupNames, this covers every page regardless of sheetType and sorts
            // by the category's orderNumber. It reads markGroupType as object and goes through
            // Convert.ToInt32, so the column may hold any numeric type rather than only Int64.
            var resGroupNames = from page in this.scannedDataSet.Tables["ScannedDataPage"].AsEnumerable()
                                                         join gp in this.scannedDataSet.Tables["Groups"].AsEnumerable()
                                                         on page.Field<Int64>("scannedDataPageID") equals gp.Field<Int64>("scannedDataPageID")
                                                         select new { page, gp }
                                into c
                                                         join category in this.scannedDataSet.Tables["MarkCategory"].AsEnumerable()
                                                         on c.gp.Field<Int64>("groupID") equals category.Field<Int64>("groupID")
                                                         select new { c, category }
                                into c
                                      orderby c.category.Field<Int64>("orderNumber")
                                      select (MarkGroupType)Convert.ToInt32(c.category.Field<object>("markGroupType"));
            // Duplicate types that come from several categories collapse to one entry after the
            // sort.
            return resGroupNames.Distinct().ToArray();
        }

        /// <summary>
        /// グループ名と項目名の取得
        /// </summary>
        /// <param name="sheetType">シート種別</param>
        /// <returns>グループ名</returns>
        public Tuple<string, MarkGroupType>[] GetMarkGroups(string sheetType)
        {
            // Filters by sheetType and sorts by orderNumber like the other group queries, but it
            // pairs each type with the category's markGroupName.
            var resGroupNames = from page in this.scannedDataSet.Tables["ScannedDataPage"].AsEnumerable()
                                                         where page.Field<string>("sheetType") == sheetType
                                                         join gp in this.scannedDataSet.Tables["Groups"].AsEnumerable()
                                                         on page.Field<Int64>("scannedDataPageID") equals gp.Field<Int64>("scannedDataPageID")
                                                         select new { page, gp }
                                into c
                                                         join category in this.scannedDataSet.Tables["MarkCategory"].AsEnumerable()
                                                         on c.gp.Field<Int64>("groupID") equals category.Field<Int64>("groupID")
                                                         select new { c, category }
                                into c
                                                         orderby c.category.Field<Int64>("orderNumber")
                                select new Tuple<string, MarkGroupType>(c.category.Field<string>("markGroupName"), (MarkGroupType)c.category.Field<Int64>("markGroupType"));

            // Tuple compares by value, so Distinct only drops pairs whose name and type both
            // match. One type that appears under two names yields two entries.
            return resGroupNames.Distinct().ToArray();
        }

        /// <summary>
        /// 読込項目位置に対応する項目種別を取得
        /// </summary>
        /// <returns>項目種別リスト</returns>
        public string[] getMarkCategoryReadType()
        {
            // Keeps categories whose readType equals -1; int.Parse("-1") is evaluated for every
            // row and always yields -1. Only the displayName text is returned, with repeated names
            // collapsed.
            var dataset = from r in this.scannedDataSet.Tables["MarkCategory"].AsEnumerable()
                          where r.Field<Int64>("readType") == int.Parse("-1")
                          select r.Field<string>("displayName");

            return dataset.Distinct().ToArray();
        }

        /// <summary>
        /// 読込項目位置に対応する項目種別を取得
        /// </summary>
        /// <returns>項目種別リスト</returns>
        public string[] getMarkCategoryCommentExists()
        {
            // Both conditions must hold: the read type is tesseract and the group type is message.
            // A category that matches only one of them is left out.
            var dataset = from r in this.scannedDataSet.Tables["MarkCategory"].AsEnumerable()
                          where r.Field<Int64>("readType") == (long)ReadType.tesseract && r.Field<Int64>("markGroupType") == (long)MarkGroupType.message
                          select r.Field<string>("displayName");

            return dataset.Distinct().ToArray();
        }

        /// <summary>
        ///  指定した読込結果の読込項目位置最大判定値を取得
        /// </summary>
        /// <param name="groupID">グループ位置ID</param>
        /// <param name="sheetOrderNumber">作成順連番</param>
        /// <param name="readSheetType">判定種類</param>
        public double GetMaxJudgeValue(int groupID, int sheetOrderNumber, readSheettype readSheetType)
        {
            // The table of maximum values for the given read type is searched with a
            // DataTable.Select filter expression built from the two IDs.
            var maxValTable = GetUsedUnitMaxValueTable(readSheetType);
            var condExp = "groupID = " + groupID.ToString() + "AND sheetOrderNumber = " + sheetOrderNumber.ToString();
            // First throws InvalidOperationException if no row matches the filter. The Max column
            // must hold a double, or Field<double> throws.
            return maxValTable.Select(condExp).First().Field<double>("Max");
        }

        /// <summary>
        /// 読込結果レコードのIDを連番設定のために最大値を求める
        /// </summary>
        /// <returns>読込結果レコードの最大ID値</returns>
        public virtual int GetMaxUnitValueID()
        {
            // Returns the maximum ID tracked by the collection, narrowed to int. Callers use it to
            // number new UnitValue records in sequence.
            return (int)this.unitValueColle.maxUnitValueID;
        }

        /// <summary>
        /// 読込結果(UnitValue)新規レコードの取得
        /// </summary>
        /// <returns>新規UnitValue</returns>
        public UnitValue GetNewUnitValue()
        {
            // The new UnitValue is not stored anywhere. It has to go through AddUnitValue or
            // SetUnitValue before other queries in this class can see it.
            return new UnitValue();
        }

        /// <summary>
        /// 読込結果(UnitValue)の追加
        /// </summary>
        /// <param name="item">新規UnitValue</param>
        public virtual void AddUnitValue(UnitValue item)
        {
            // Appends without looking at UnitValueID. For update-or-insert by ID, use
            // SetUnitValue.
            this.unitValueColle.Add(item);
        }

        /// <summary>
        /// 読込結果(UnitValue)レコードの変更
        /// </summary>
        /// <param name="unitValue">編集アイテム</param>
        public void SetUnitValue(UnitValue unitValue)
        {
            // Updates or inserts by UnitValueID. The query is deferred, so Count and the foreach
            // each walk the collection.
            var unitValues = from unitVal in this.unitValueColle
                             where unitVal.UnitValueID == unitValue.UnitValueID
                             select unitVal;
            // If several stored items share the ID, every one of them is updated through SetValue.
            // If none does, the passed object itself is added, so later changes to it show up in
            // the collection.
            if (unitValues.Count() > 0)
            {
                foreach (var unitVal in unitValues)
                {
                    unitVal.SetValue(unitValue);
                }
            }
            else
            {
                this.unitValueColle.Add(unitValue);
            }
        }

        /// <summary>
        /// Returns every value for the category and order number. Unlike
        /// GetUsedUnitValueByMarkCategory, it does not filter out MarkUnits that are not in use.
        /// </summary>
        public IEnumerable<UnitValue> GetUnitValueByMarkCategory(
            int markCategoryID,
            int imageFileOrderNumber)
        {
            return this.unitValueColle.GetUnitValues(
                markCategoryID,
                imageFileOrderNumber);
        }

        /// <summary>
        /// 作成順連番に対応する読込結果を取得(OCR/OMR)
        /// </summary>
        /// <param name="markCategoryID">項目位置ID</param>
        /// <param name="imageFileOrderNumber">作成順連番</param>
        /// <returns>OCR/OMR読込結果</returns>
        public IEnumerable<UnitValue> GetUsedUnitValueByMarkCategory(
            int markCategoryID,
            int imageFileOrderNumber)
        {
            // Keeps only values whose MarkUnit GetIsUsed reports as used. The filter is deferred,
            // so the used flags are read when the caller enumerates, not when this method returns.
            return this.unitValueColle.GetUnitValues(
                markCategoryID,
                imageFileOrderNumber)
                .Where(val => this.GetIsUsed(
                    Enums.Attribute.MarkUnit,
                    (int)val.MarkUnitID));
        }

        /// <summary>
        /// 作成順連番に対応するOCR/OMR読込結果を取得
        /// </summary>
        /// <param name="markAreaID">読込領域ID</param>
        /// <param name="sheetOrderNumber">作成順連番</param>
        /// <returns>OCR/OMR読込結果</returns>
        public IEnumerable<UnitValue> GetUnitValueByMarkArea(int markAreaID, int sheetOrderNumber)
        {
            // A value is returned only if its category, area and unit are all in use. The
            // sheetOrderNumber parameter is compared with ImageFileOrderNumber.
            var resUnitValue = from unitValue in this.unitValueColle
                               where unitValue.MarkAreaID == markAreaID & unitValue.ImageFileOrderNumber == sheetOrderNumber
                               where this.GetIsUsed(Enums.Attribute.MarkCategory, (int)unitValue.MarkCategoryID)
                               && this.GetIsUsed(Enums.Attribute.MarkArea, (int)unitValue.MarkAreaID)
                               && this.GetIsUsed(Enums.Attribute.MarkUnit, (int)unitValue.MarkUnitID)
                               select unitValue;
            // The result is a lazy query over the live collection. Values added or flags changed
            // before the caller enumerates it are reflected in the result.
            return resUnitValue;
        }

        /// <summary>
        /// 作成順位置連番に対応する読込結果を取得
        /// </summary>
        /// <param name="markCategoryID">項目位置ID</param>
        /// <param name="imageFileOrderNumber">作成順連番</param>
        /// <returns>読込結果配列</returns>
        public string[] GetMarkValues(
            int markCategoryID,
            int imageFileOrderNumber)
        {
            // Pairs each unit value, ordered by MarkUnitID, with the OptionValue rows for that
            // unit, where attribute is MarkUnit and targetID equals MarkUnitID. The group join
            // keeps every unit value, even one that has no option rows.
            var resUnitValue = from unitVal in this.unitValueColle.GetUnitValues(
                                   markCategoryID,
                                   imageFileOrderNumber)
                               orderby unitVal.MarkUnitID
                               join optVal in this.scannedDataSet.Tables["OptionValue"].AsEnumerable().Where(
                                   row => row.Field<long>("attribute") == (long)Enums.Attribute.MarkUnit)
                                on unitVal.MarkUnitID equals optVal.Field<long>("targetID")
                               into optVals
                               select new
                               {
                                   sheetInfoMarkValue = unitVal.MarkValue,
                                   optionMarkValueRows = optVals
                               };

            var values = new List<string>();
            // 選択肢と読取結果を対応づける
            foreach (var item in resUnitValue.Distinct())
            {
                // A defined option replaces the raw read. For example, MarkUnitID 5 with an option
                // row whose targetID is 5 and optionValue "Yes" contributes "Yes". A unit with no
                // option row contributes its MarkValue as read. Only the first option row is used.
                if (item.optionMarkValueRows.Count() > 0)
                {
                    var value = item.optionMarkValueRows.First()
                        .Field<string>("optionValue");
                    values.Add(value);
                }
                else
                {
                    var value = item.sheetInfoMarkValue;
                    values.Add(value);
                }
            }
            return values.ToArray();
        }

        /// <summary>
        /// バーコード結果取得
        /// </summary>
        /// <param name="markCategoryID">項目位置ID</param>
        /// <param name="imageFileOrderNumber">作成順連番</param>
        /// <returns>バーコード読込結果</returns>
        public DataRow GetBarcodeValue(int markCategoryID, int imageFileOrderNumber)
        {
            // Both IDs are widened to long to match the Int64 columns.
            var resMatch = from row in this.scannedDataSet.Tables["BarcodeValue"].AsEnumerable()
                           where row.Field<long>("markCategoryID") == markCategoryID
                           && row.Field<long>("imageFileOrderNumber") == imageFileOrderNumber
                           select row;
            // DefaultIfEmpty(null) makes the method return null when nothing matches, instead of
            // throwing. If several rows match, the first in table order is returned.
            return resMatch.DefaultIfEmpty(null).First();
        }

        /// <summary>
        /// バーコード読取結果を追加
        /// </summary>
        /// <param name="markCategoryID">項目位置ID</param>
        /// <param name="imageFileOrderNumber">作成順連番</param>
        /// <param name="readValue">読み取り値</param>
        public void AddBarcodeValue(int markCategoryID, int imageFileOrderNumber, string readValue)
        {
            // The ID is taken as the current table maximum plus one, and the row is added at the
            // end. Because the next ID depends on that row being in the table, generating two IDs
            // before adding either row would give both the same value.
            int barcodeValueID = this.GenerateBarcodeValueID();
            DataRow row = this.GetNewBarcodeValueRow();
            row.SetField<long>("barcodeValueID", barcodeValueID);
            row.SetField<long>("markCategoryID", markCategoryID);
            row.SetField<long>("imageFileOrderNumber", imageFileOrderNumber);
            row.SetField<string>("readValue", readValue);
            this.AddBarcodeValueRow(row);
        }

        /// <summary>
        /// 次に追加するバーコード読込結果レコードのIDを取得
        /// </summary>
        /// <returns>次に追加するバーコード読込結果レコードのID</returns>
        public virtual int GenerateBarcodeValueID()
        {
            var listIDs = from row in this.scannedDataSet.Tables["BarcodeValue"].AsEnumerable()
                          select Convert.ToInt32(row.Field<object>("barcodeValueID"));
            // Example: existing IDs 1, 2 and 7 give 8. On an empty table, DefaultIfEmpty(0) makes
            // the first ID 1. Convert.ToInt32 lets the column hold any numeric type.
            return listIDs.DefaultIfEmpty(0).Max() + 1;
        }

        /// <summary>
        /// バーコード読込結果(BarcodeValue)新規レコードの取得
        /// </summary>
        /// <returns>新規BarcodeValueレコード</returns>
        protected DataRow GetNewBarcodeValueRow()
        {
            // Returns a detached row; AddBarcodeValueRow must be called to store it.
            return this.scannedDataSet.Tables["BarcodeValue"].NewRow();
        }

        /// <summary>
        /// バーコード読込結果(BarcodeValue)新規レコードの登録
        /// </summary>
        /// <param name="newRow">新規BarcodeValueレコード</param>
        protected void AddBarcodeValueRow(DataRow newRow)
        {
            // Stores a row built from GetNewBarcodeValueRow, which AddBarcodeValue does after
            // filling it.
            this.scannedDataSet.Tables["BarcodeValue"].Rows.Add(newRow);
        }

        /// <summary>
        /// tesseract結果取得
        /// 別テーブルになってるが同じ扱いにする
        /// </summary>
        /// <param name="markCategoryID">項目位置ID</param>
        /// <param name="imageFileOrderNumber">作成順連番</param>
        /// <returns>バーコード読込結果</returns>
        public DataRow GetTesseractValue(int markCategoryID, int imageFileOrderNumber)
        {
            // Tesseract results are kept in the BarcodeValue table. A barcode read and a tesseract
            // read for the same category and order number cannot be told apart, and the first one
            // stored is returned.
            return GetBarcodeValue(markCategoryID, imageFileOrderNumber);
        }

        /// <summary>
        /// バーコード読取結果を追加
        /// 別テーブルになってるが同じ扱いにする
        /// </summary>
        /// <param name="markCategoryID">項目位置ID</param>
        /// <param name="imageFileOrderNumber">作成順連番</param>
        /// <param name="readValue">読み取り値</param>
        public void AddTesseractValue(int markCategoryID, int imageFileOrderNumber, string readValue)
        {
            // Writes to the BarcodeValue table with an ID from GenerateBarcodeValueID, so
            // tesseract and barcode results share one ID sequence.
            AddBarcodeValue(markCategoryID, imageFileOrderNumber, readValue);
        }

        /// <summary>
        /// パートを取得
        /// </summary>
        /// <param name="partID">パートID</param>
        /// <returns>パートのレコード</returns>
        public DataRow GetPart(int partID)
        {
            var resParts = from parts in this.scannedDataSet.Tables["Part"].AsEnumerable()
                           where parts.Field<long>("partID") == partID
                           select parts;

            // First throws InvalidOperationException when no Part row has this partID.
            return resParts.First();
        }

        /// <summary>
        /// カテゴリーに対応したパート区切りのレコードを取得
        /// </summary>
        /// <param name="markCatagoryID">パートを表示するMarkCategory.id</param>
        /// <returns>パートの区切りのレコード</returns>
        public System.Data.DataRow[] GetParts(int markCatagoryID)
        {
            // Inner join: only parts mapped to the category through MapMarkCategoryPart are
            // returned, in the map's orderNumber order. Convert.ToInt64 accepts any numeric
            // orderNumber column. A part mapped twice appears twice.
            var resPart = from parts in this.scannedDataSet.Tables["Part"].AsEnumerable()
                          join map in this.scannedDataSet.Tables["MapMarkCategoryPart"].AsEnumerable()
                          on parts.Field<Int64>("partID") equals map.Field<Int64>("partID")
                          where map.Field<Int64>("markCategoryID") == markCatagoryID
                          orderby Convert.ToInt64(map.Field<Object>("orderNumber"))
                          select parts;

            return resPart.ToArray();
        }

        /// <summary>
        /// パート(Part)新規レコードの取得
        /// </summary>
        /// <returns>新規Partレコード</returns>
        public System.Data.DataRow GetNewPartRow()
        {
            // Returns a detached row with the Part schema; it must be filled and passed to
            // AddPartRow.
            var dt = this.scannedDataSet.Tables["Part"];
            return dt.NewRow();
        }

        /// <summary>
        /// パート(Part)新規レコードの登録
        /// </summary>
        /// <param name="newRow">新規Partレコード</param>
        public virtual void AddPartRow(DataRow newRow)
        {
            // Attaches a row built from GetNewPartRow; Rows.Add rejects a row that already belongs
            // to a table.
            this.scannedDataSet.Tables["Part"].Rows.Add(newRow);
        }

        /// <summary>
        /// シート毎のパート区切りを取得
        /// </summary>
        /// <param name="sheetType">シートタイプ</param>
        /// <returns>パートの区切りのレコード</returns>
        public System.Data.DataRow[] GetPartsInSheet(string sheetType)
        {
            // カテゴリーリスト取得
            var resPart = this.scannedDataSet.Tables["ScannedDataPage"].AsEnumerable()
                .Where(r => r.Field<string>("sheetType") == sheetType)
                .Join(
                    this.scannedDataSet.Tables["Groups"].AsEnumerable(),
                    page => page.Field<Int64>("scannedDataPageID"),
                    gp => gp.Field<Int64>("scannedDataPageID"),
                    (page, gp) => new { page, gp })
                .Join(
                    this.scannedDataSet.Tables["MarkCategory"].AsEnumerable(),
                    c => c.gp.Field<Int64>("groupID"),
                    category => category.Field<Int64>("groupID"),
                    (c, category) => new { c, category })
                .Join(
                    this.scannedDataSet.Tables["MapMarkCategoryPart"].AsEnumerable(),
                    c => c.category.Field<Int64>("id"),
                    map => map.Field<Int64>("markCategoryId"),
                    (c, map) => new { c, map })
                .OrderBy(c => c.map.Field<Int64>("orderNumber"))
                .Select(c => c.map.Field<Int64>("partID"))
                .Distinct();


            // パート区切りレコード
            var parts = resPart.AsEnumerable()
                                   .Join(
                                       this.scannedDataSet.Tables["Part"].AsEnumerable(),
                                        r => r,
                                        datas => datas.Field<Int64>("partID"),
                                        (r, bd) => bd);

            // Array化して返す
            return parts.ToArray();
        }
    }
}
