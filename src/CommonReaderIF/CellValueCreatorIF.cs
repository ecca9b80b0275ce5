/*
 * Static facade over CellValueCreator in CommonReaderBL. The cell-value, threshold and set methods
 * pass their arguments on unchanged. The sheet-level overload loops over a sheet's image file
 * rows, and the three lower-case helpers do threshold arithmetic locally. Methods that take
 * ScannedDataEntity by ref let the callee replace the caller's entity, so callers must pass a
 * variable. CreateCellValue and CreateCellValueTable produce the dictionary and table types that
 * the two SetCellValue overloads accept, and GetThreshold yields the MarkUnitType dictionary those
 * create methods take as threshold.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CommonReaderBL;
using Definition;
using static Definition.Enums;
using System;

namespace CommonReaderIF
{
    /// <summary>
    /// CellValueCreyr処理のInterface
    /// </summary>
    public class CellValueCreatorIF
    {
        /// <summary>
        /// セル値（生データ及び評価データ）生成処理
        /// </summary>
        /// <param name="imageFileRow">ImageFileDataTableの行</param>
        /// <param name="scannedDataEntity">読取済データ</param>
        /// <param name="readSettingEntity">JISコード毎の読取設定データ</param>
        /// <param name="onlyRawCell">生データのみ生成するか否か</param>
        public static void ReCreateCellValue(DataRow imageFileRow, ref ScannedDataEntity scannedDataEntity, ReadSettingEntity readSettingEntity, bool onlyRawCell)
            => CellValueCreator.ReCreateCellValue(imageFileRow, ref scannedDataEntity, readSettingEntity, onlyRawCell);

        /// <summary>
        /// Same regeneration, driven by a whole DataTable instead of a single image file row;
        /// onlyRawCell limits it to raw data as in the row overload.
        /// </summary>
        public static void ReCreateCellValue(DataTable sourceTable, ref ScannedDataEntity scannedDataEntity, ReadSettingEntity readSettingEntity, bool onlyRawCell)
            => CellValueCreator.ReCreateCellValue(sourceTable, ref scannedDataEntity, readSettingEntity, onlyRawCell);

        /// <summary>
        /// Regenerates cell values for every image file row that GetImageFileRows returns for the
        /// given sheet order number; if it returns no rows, nothing is regenerated.
        /// </summary>
        public static void ReCreateCellValue(int sheetOrderNumber, ref ScannedDataEntity scannedDataEntity, ReadSettingEntity readSettingEntity, bool onlyRawCell)
        {
            var imageFileRows = scannedDataEntity.GetImageFileRows(sheetOrderNumber);
            var fileOrderNumbers = imageFileRows.Select(row => Convert.ToInt32(row.Field<object>("imageFileOrderNumber"))).ToArray();
            foreach (var row1 in imageFileRows)
            {
                // Each row goes through the single-row overload, and scannedDataEntity is passed
                // by ref, so an entity replaced while handling one row is the one the next row and
                // the caller see.
                ReCreateCellValue(row1, ref scannedDataEntity, readSettingEntity, onlyRawCell);
            }
        }

        public static Dictionary<string, string> CreateCellValue(DataRow[] imageFileRows, Dictionary<MarkUnitType, double> threshold, ScannedDataEntity scannedDataEntity, ReadSettingEntity readSettingEntity, bool onlyRawCell)
            => CellValueCreator.CreateCellValue(imageFileRows, threshold, scannedDataEntity, readSettingEntity, onlyRawCell);

        public static DataTable CreateCellValueTable(DataRow[] imageFileRows, Dictionary<MarkUnitType, double> threshold, ScannedDataEntity scannedDataEntity, ReadSettingEntity readSettingEntity, bool onlyRawCell)
            => CellValueCreator.CreateCellValueTable(imageFileRows, threshold, scannedDataEntity, readSettingEntity, onlyRawCell);

        public static void SetCellValue(Dictionary<string, string> dictCellValues, DataRow imageFileRow, ref ScannedDataEntity scannedDataEntity, bool changeState)
            => CellValueCreator.SetCellValue(dictCellValues, imageFileRow, ref scannedDataEntity, changeState);

        public static void SetCellValue(DataTable cellValuesTable, DataRow imageFileRow, ref ScannedDataEntity scannedDataEntity, bool changeState)
            => CellValueCreator.SetCellValue(cellValuesTable, imageFileRow, ref scannedDataEntity, changeState);

        /// <summary>
        /// 閾値取得
        /// </summary>
        /// <param name="imageFileOrderNumber">画像ファイル順</param>
        /// <param name="scannedDataEntity">読取データ</param>
        /// <returns>マーク単位閾値</returns>
        public static Dictionary<MarkUnitType, double> GetThreshold(int imageFileOrderNumber, ScannedDataEntity scannedDataEntity)
            => CellValueCreator.GetThreshold(imageFileOrderNumber, scannedDataEntity);

        /// <summary>
        /// 閾値取得
        /// </summary>
        /// <param name="imageFileOrderNumbers">画像ファイル順配列</param>
        /// <param name="scannedDataEntity">読取データ</param>
        /// <returns>マーク単位閾値</returns>
        public static Dictionary<MarkUnitType, double> GetThreshold(IEnumerable<int> imageFileOrderNumbers, ScannedDataEntity scannedDataEntity)
            => CellValueCreator.GetThreshold(imageFileOrderNumbers, scannedDataEntity);




 		/// <summary>
        /// <para>【閾値をTick値の割合でかさ上げする】</para>
        /// </summary>
        /// <param name="tickValue">選択値Tickデータ</param>
        /// <param name="thresholdValue">算出閾値</param>
        /// <returns>thresholdの値をかさ上げしたもの</returns>
		public static double getThresholdValueForRate(int tickValue, double thresholdValue)
		{
			// Casting before dividing keeps the fraction: tick 4 gives 0.25, whereas integer
			// division 4 / 16 would give 0.
			double tickValueDouble = (double)tickValue / 16;

			// Raises the threshold by that share of itself: threshold 80 with tick 4 returns 80 +
			// 80 × 0.25 = 100; tick 0 returns it unchanged, and a negative tick lowers it.
			return thresholdValue + (thresholdValue * tickValueDouble);
		}

		/// <summary>
        /// <para>【閾値にTick値を加算する】</para>
        /// </summary>
        /// <param name="tickValue">選択値Tickデータ</param>
        /// <param name="thresholdValue">算出閾値</param>
        /// <returns>thresholdの値を加算したもの</returns>
		public static double getThresholdValue(double tickValue, double thresholdValue)
		{
			// Absolute rather than proportional adjustment: tick 5 on threshold 80 gives 85.
			return thresholdValue + tickValue;
		}

		/// <summary>
        /// <para>【マーク単位の閾値を登録する】</para>
        /// </summary>
        /// <param name="newThresholdValue">マーク単位の閾値</param>
        /// <param name="mUnitType">マーク単位</param>
        /// <param name="Threshold">対象のTHresholdDictionary</param>
        /// <returns>閾値を登録したThreshold</returns>
		public static Dictionary<Definition.Enums.MarkUnitType, double> setNewThreshold(double newThresholdValue, Definition.Enums.MarkUnitType mUnitType, Dictionary<Definition.Enums.MarkUnitType, double> Threshold)
		{
			// The indexer adds the unit if absent and overwrites it if present, so the caller's
			// dictionary is changed in place; a null dictionary throws here.
			Threshold[mUnitType] = newThresholdValue;
			
			// The same instance is returned, so calls can be chained.
			return Threshold;
		}
   }
}
