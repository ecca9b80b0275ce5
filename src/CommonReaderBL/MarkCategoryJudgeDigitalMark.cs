using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading.Tasks;
using Definition;
using Core;
using System.Collections;
using System.Drawing;
using static Definition.Enums;

namespace CommonReaderBL {
	/// <summary>
	/// Judges one mark category of segment units; GetJudgeValue overrides the base entry point, and
	/// the nested types carry positions, peaks, search bands and edge pixels from one step to the
	/// next.
	/// </summary>
	public class MarkCategoryJudgeDigitalMark : MarkCategoryJudge{
		/// <summary>
		/// One segment's working position: markValue is "1" to "7", X/Y/W/H are sheet millimetres,
		/// move and disp are the signed and absolute pixel offsets between a histogram peak and the
		/// unit's planned position, disp2 is the millimetre shift set while fitting to neighbours,
		/// dmDir is the int value of digitalMarkDirection and FindPeakFlag is the text "True",
		/// "False" or "doubt".
		/// </summary>
		public class segmentPosition {
			/// <summary>
			/// No
			/// </summary>
			public int No { get; set; }
			/// <summary>
			/// MakrValue
			/// </summary>
			public string markValue { get; set; }
			/// <summary>
			/// 表示する値 
			/// </summary>
			public int disp { get; set; }
			/// <summary>
			/// セグメントの値 
			/// </summary>
			public double disp2 { get; set; }
			/// <summary>
			/// 動かす比率
			/// </summary>
			public int move { get; set; }
			/// <summary>
			/// セグメントの方向
			/// </summary>
			public int dmDir { get; set; }
			/// <summary>
			/// X座標
			/// </summary>
			public double X { get; set; }
			/// <summary>
			/// Y座標
			/// </summary>
			public double Y { get; set; }
			/// <summary>
			/// 横幅
			/// </summary>
			public double W { get; set; }
			/// <summary>
			/// 縦幅
			/// </summary>
			public double H { get; set; }
			/// <summary>
			/// 判断したか？
			/// </summary>
			public string FindPeakFlag { get; set; }
			/// <summary>
			/// セグメントのバリュー
			/// </summary>
			public double segValue { get; set; }

			/// <summary>
			/// リストのコピーを作る（参照ではなく値を渡す）
			/// </summary>
			/// <param name="copySegmentPositionList"></param>
			/// <returns></returns>
			public static List<segmentPosition> createCopySegmentPositionList(List<segmentPosition> copySegmentPositionList) {
				// Builds new objects with every property copied; segmentPosition is a class, so
				// copying only the list would share the objects, and later edits such as
				// reJudgeValue setting FindPeakFlag to "doubt" would reach the copy too.
				List<segmentPosition> retSQList = new List<segmentPosition>();
				// Order is kept, so index i of the copy belongs to index i of the input, which
				// fixSegmentPosition_Test relies on when it reads one list and writes the other.
				foreach (var sq in copySegmentPositionList) {
					var retSQ = new segmentPosition();
					retSQ.No = sq.No;
					retSQ.markValue = sq.markValue;
					retSQ.disp = sq.disp;
					retSQ.disp2 = sq.disp2;
					retSQ.move = sq.move;
					retSQ.dmDir = sq.dmDir;
					retSQ.X = sq.X;
					retSQ.Y = sq.Y;
					retSQ.W = sq.W;
					retSQ.H = sq.H;
					retSQ.FindPeakFlag = sq.FindPeakFlag;
					retSQ.segValue = sq.segValue;
					retSQList.Add(retSQ);
				}
				return retSQList;
			}

		}
		/// <summary>
		/// A histogram sample or an accepted peak: x is the sample's 1-based position inside its
		/// search band, integral the band sum for that sample, h a height score (the integral
		/// truncated to int on the _edit path), fixFlag "True" or "doubt" once accepted, and No an
		/// ordinal.
		/// </summary>
		private struct peak {
			public int No { get; set; }
			public int h { get; set; }
			public int x { get; set; }
			public int disp { get; set; }
			public double integral { get; set; }
			public int markValue { get; set; }
			/// <summary>
			/// fixFlag becomes each candidate's FindPeakFlag in getSegmentPositionDt4_Test and
			/// there decides whether the peak position, the planned position or their mean is used.
			/// </summary>
			public string fixFlag { get; set; }
			public string findPeakFlag { get; set; }
		}

		/// <summary>
		/// A search band in bitmap pixels: dmHistDir holds the int value of
		/// digitalMarkHistgramDirection, sX/eX are columns and sY/eY rows counted from the bitmap's
		/// bottom; on the path used sY is the smaller row because the end point's millimetre Y is
		/// passed as the band's start.
		/// </summary>
		public struct histSearchArea {
			public int dmHistDir { get; set; }
			public int sX { get; set; }
			public int sY { get; set; }
			public int eX { get; set; }
			public int eY { get; set; }
		}

		/// <summary>
		/// A pixel whose Sobel sum passed the threshold in judgeScore; value is its darkness, 255
		/// minus the converted grey level, and the scores add these values up.
		/// </summary>
		private struct edge {
			public int x { get; set; }
			public int y { get; set; }
			public int value { get; set; }
		}

		/// <summary>
		/// デジタル方式のマーク判定をする
		/// </summary>
		/// <param name="imageFileRow">イメージファイルDataRow</param>
		/// <param name="markCategoryID">マークカテゴリーID</param>
		/// <param name="scannedDataEntity">スキャンデータ</param>
		/// <param name="sheetInfoEntity">シート情報</param>
		/// <param name="readSettingEntity">読み取り設定情報</param>
		/// <param name="byteArray">byte配列</param>
		/// <param name="offBits">OffBit</param>
		/// <param name="bmpWidth">イメージの横幅</param>
		/// <param name="bmpHeight">イメージの縦幅</param>
		/// <param name="horizontalResolution">横解像度</param>
		/// <param name="verticalResolution">縦解像度</param>
		/// <param name="locationAdjuster">位置調整クラス</param>
		/// <param name="isDebugMode">デバッグモード</param>
		public override void GetJudgeValue(DataRow imageFileRow, int markCategoryID,
													ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity, ReadSettingEntity readSettingEntity,
													byte[] byteArray, uint offBits, int bmpWidth, int bmpHeight, float horizontalResolution,
													float verticalResolution, LocationAdjuster locationAdjuster,bool isDebugMode) {
			//シート角度の計算
			int Angle = sheetInfoEntity.getSheetAngleFromCategoryID(markCategoryID);
			//シートの方向
			digitalMarkDirection sheetDir = digitalMarkDirection.ヨコ棒;
			// Angles 0 and 180 give ヨコ棒, and -90, 90 and 270 give タテ棒; any other angle keeps the
			// ヨコ棒 default. Angle itself is passed on too, since several later steps treat 90 apart
			// from the other タテ棒 angles.
			switch (Angle) {
				case 0:
					sheetDir = digitalMarkDirection.ヨコ棒;
					break;
				case -90:
				case 90:
				case 270:
					sheetDir = digitalMarkDirection.タテ棒;
					break;
				case 180:
					sheetDir = digitalMarkDirection.ヨコ棒;
					break;
			}
			//GetMarkAreasInMarkCategoryをもとに並び順を指定
			DataRow[] markAreas = sheetInfoEntity.GetMarkAreasInMarkCategory(markCategoryID);			
			// Segment positions of the previous mark area; it is empty for the first area, so the
			// check of segments 2 and 5 against the previous area's 3 and 6 is skipped there.
			List<segmentPosition> lastPeakXYDt=new List<segmentPosition>();

			//積分画像の作成（画像の2値化処理などを含む。）
			integralImage iImg = createIntegralImage(imageFileRow, markCategoryID, scannedDataEntity, sheetInfoEntity, readSettingEntity,
															byteArray, offBits, bmpWidth, bmpHeight, horizontalResolution, verticalResolution,
															locationAdjuster, sheetDir, markAreas, Angle);

			//マークエリア分ループ
			for (int m = 0; m < markAreas.Length; m++) {
				// Each mark area is finished, re-judging included, before the next begins, because
				// its segment list becomes lastPeakXYDt for the following area.
				DataRow markAreaRow = markAreas[m];
				// The order of these units is the order results are numbered and stored in, since
				// the loop index sets both the unit value ID and the later sort.
				DataRow[] markUnits = sheetInfoEntity.GetMarkUnits((int)markAreaRow.Field<Int64>("ID"));

				//セグメント位置割り当て
				List<segmentPosition> fixSpList = getSegmentPositionList(imageFileRow, markCategoryID, scannedDataEntity, sheetInfoEntity, readSettingEntity,
															byteArray, offBits, bmpWidth, bmpHeight, horizontalResolution, verticalResolution,
															locationAdjuster, sheetDir, markUnits, iImg, lastPeakXYDt, Angle);
				
				//次のcheckBoxEntryのために保持しておく
				lastPeakXYDt = segmentPosition.createCopySegmentPositionList(fixSpList);

				// Columns of the per-area result table that reJudgeValue reads: the segment label,
				// the judged value and the peak flag as text.
				string[,] tableColumn = { { "markValue", "System.String" },
													{ "segValue", "System.Double" },
													{ "FindPeakFlag","System.String" }};
				//判定結果のデータ格納用
				DataTable segmentResultDt = Core.DataTableControler.createDtAndAddColumn(tableColumn);

				//マークカテゴリ判断の結果格納用クラス
				ConcurrentQueue<Tuple<int, UnitValue, string, string>> tempResultQueue = new ConcurrentQueue<Tuple<int, UnitValue, string, string>>();

				// 最大の単位値IDを取得
				Int64 firstUnitValueID = scannedDataEntity.GetMaxUnitValueID() + 1;

				// Both branches do the same work; debug mode simply runs the units one by one. IDs
				// are firstUnitValueID plus the unit's index, read once before any unit of this
				// area is added, so with a current maximum of 40 three units get 41, 42 and 43
				// whichever thread finishes first.
				if (isDebugMode) {
					//通常セル（デバッグモード）は通常ループで処理
					for (int unitIndex = 0; unitIndex < markUnits.Length; unitIndex++) {
						DataRow markunit = markUnits[unitIndex];
						//判断クラスインスタンス取得
						MarkUnitType markUnitType = (MarkUnitType)markunit.Field<Int64>("type");
						var markUnitJudge = MarkUnitJudge.NewMarkUnitJudge(markUnitType);

						// ページを取得
						Int32 tenpPage = (Int32)imageFileRow.Field<Int64>("imageFileOrderNumber");

						// 単位IDを取得
						Int32 tenpMarkUnitID = (Int32)markunit.Field<Int64>("ID");
						//フィルタを使っているので抽出し直す
						var eFixSpList = (from q in fixSpList where q.markValue == markunit.Field<string>("markValue") orderby q.disp select q).First();

						Int64 uvID = firstUnitValueID + unitIndex;

						//セグメント判定（ここでtimelag）
						UnitValue retUnitvalue = markUnitJudge.GetJudgeValue(uvID, tenpPage,
																				   scannedDataEntity, sheetInfoEntity, readSettingEntity,
																				   byteArray, offBits, bmpWidth, bmpHeight, horizontalResolution,
																				   verticalResolution, locationAdjuster,isDebugMode,
																					(Int64)markunit["markAreaId"], markCategoryID,
																					markunit, iImg, eFixSpList);

						var markValue = markunit.Field<string>("markValue");
						var FindPeakFlag = eFixSpList.FindPeakFlag;
						// The index travels with the result so the sort after the loop can restore
						// unit order.
						Tuple<int, UnitValue, string, string> addTemp = new Tuple<int, UnitValue, string, string>(unitIndex, retUnitvalue, markValue, FindPeakFlag);
						tempResultQueue.Enqueue(addTemp);
					}
				} else {
					//通常セル（通常モード）は並列化して処理を行う。
					Parallel.For(0, markUnits.Length, index => {
						// Results go into the ConcurrentQueue because iterations of Parallel.For
						// enqueue from several threads at once.
						DataRow markunit = markUnits[index];
						//判断クラスインスタンス取得
						MarkUnitType markUnitType = (MarkUnitType)markunit.Field<Int64>("type");
						var markUnitJudge = MarkUnitJudge.NewMarkUnitJudge(markUnitType);

						// ページを取得
						Int32 tenpPage = (Int32)imageFileRow.Field<Int64>("imageFileOrderNumber");

						// 単位IDを取得
						Int32 tenpMarkUnitID = (Int32)markunit.Field<Int64>("ID");

						// Takes the segment entry for this unit's markValue with the smallest
						// disp; First throws InvalidOperationException when fixSpList holds no
						// entry with that label, so every unit's label must appear there.
						var eFixSpList = (from q in fixSpList where q.markValue == markunit.Field<string>("markValue") orderby q.disp select q).First();

						Int64 uvID = firstUnitValueID + index;

						//セグメント判定（ここでtimelag）
						UnitValue retUnitvalue = markUnitJudge.GetJudgeValue(uvID, tenpPage,
																				   scannedDataEntity, sheetInfoEntity, readSettingEntity,
																				   byteArray, offBits, bmpWidth, bmpHeight, horizontalResolution,
																				   verticalResolution, locationAdjuster,isDebugMode,
																					(Int64)markunit["markAreaId"], markCategoryID,
																					markunit, iImg, eFixSpList);

						var markValue = markunit.Field<string>("markValue");
						var FindPeakFlag= eFixSpList.FindPeakFlag;
						Tuple<int,UnitValue, string, string> addTemp = new Tuple<int,UnitValue, string, string>(index,retUnitvalue, markValue, FindPeakFlag);
						tempResultQueue.Enqueue(addTemp);
					});
				}

				//並び順の保証
				var orderdQueue =	from result in tempResultQueue
									orderby result.Item1 ascending
									select result;

				// Results are added in unit order, so AddUnitValue receives the IDs rising by one
				// each time.
				foreach (var orderdResult in orderdQueue) {
					var unitValue = orderdResult.Item2;
					var markValue = orderdResult.Item3;
					// Each unit's FindPeakFlag is stored as an option value under the unit value's
					// ID, besides going into the result table.
					var FindPeakFlag = orderdResult.Item4;
					
					// スキャンデータに単位値情報を追加
					scannedDataEntity.AddUnitValue(unitValue);
					// オプション情報に判断結果を追加
					scannedDataEntity.AddOptionValue(Definition.Enums.Attribute.UnitValue,(int)unitValue.UnitValueID, "FindPeakFlag", FindPeakFlag);


					//DataTableに追加
					var datRow = segmentResultDt.NewRow();
					// One row per unit with its JudgeValue as segValue; reJudgeValue compares the
					// rows with each other to find outliers.
					datRow["markValue"] = markValue;
					datRow["segValue"] = unitValue.JudgeValue;
					datRow["FindPeakFlag"] = FindPeakFlag;
					segmentResultDt.Rows.Add(datRow);
				}


				// スキャンデータから該当する単位値を取得して判断をやり直す。
				var udv = scannedDataEntity.GetUnitValueByMarkArea((int)markAreaRow.Field<Int64>("ID"), (int)imageFileRow.Field<Int64>("imageFileOrderNumber"));

				//ここでファジー判断の再処理
				reJudgeValue(segmentResultDt, imageFileRow, markCategoryID, scannedDataEntity, sheetInfoEntity, readSettingEntity,
															byteArray, offBits, bmpWidth, bmpHeight, horizontalResolution, verticalResolution,
															locationAdjuster, iImg, fixSpList, markUnits, udv, isDebugMode);
			}
		}

		//ファジー判定による再判定
		private void reJudgeValue(DataTable segmentResultDt, DataRow imageFileRow,
																									int markCategoryID,
																									ScannedDataEntity ScannedDataEntity,
																									SheetInfoEntity sheetInfoEntity,
																									ReadSettingEntity readSettingEntity,
																									byte[] byteArray, uint offBits, int bmpWidth, int bmpHeight,
																									float horizontalResolution, float verticalResolution,
																									LocationAdjuster locationAdjuster, integralImage iImg, List<segmentPosition> sqList, DataRow[] markUnits,IEnumerable<UnitValue> UnitValueByMarkArea,bool isDebugMode) {
			//評価の低かった枠ごとに再判定を行う。

			//評価の高いセグメントを取得
			DataView DgView = new DataView(segmentResultDt, "[FindPeakFlag] = 'True'", "[segValue] DESC",DataViewRowState.CurrentRows);
			// Only rows whose FindPeakFlag is "True" feed the thresholds; dgDt is sorted by
			// segValue from high to low, so its last row holds the lowest of those values.
			DataTable dgDt = DgView.ToTable();
			// NGKijun ends as 0.7 times the mean of the True values above 20, and maxKijun as half
			// the lowest True value. Example: True values 80, 60 and 10 average 70 over 80 and 60,
			// giving NGKijun 49 and maxKijun 5.
			double NGKijun = 0;
			int cnt = 0;
			double maxKijun = 0;
			if (dgDt.Rows.Count > 0) {
				for (int j = 0; !(j > dgDt.Rows.Count - 1); j++) {
					DataRow row = dgDt.Rows[j];
					// Convert.ToInt32 rounds to the nearest integer, so 20.4 becomes 20 and is
					// left out of the mean while 20.6 becomes 21 and counts.
					int val = Convert.ToInt32(row.Field<double>("segValue"));
					if (val > 20) {
						NGKijun += val;
						cnt++;
					}
				}

				// When no True value exceeds 20, cnt stays 0 and NGKijun stays 0, which turns off
				// the first re-judge condition below.
				if (cnt > 0) {
					NGKijun /= cnt;
				}
				NGKijun *= 0.7;
				maxKijun = dgDt.Rows[dgDt.Rows.Count - 1].Field<double>("segValue");
				maxKijun *= 0.5;
			}

			//すべてのセグメントをループしてファジー判定の処理を行う
			for (int i = 0; !(i > segmentResultDt.Rows.Count - 1); i++) {
				DataRow segResultRow = segmentResultDt.Rows[i];
				double now_segVal = segResultRow.Field<double>("segValue");
				// A row is judged again when it had a found peak but scores below NGKijun, or when
				// no peak was found for it yet it scores above maxKijun. With the numbers above, a
				// True row at 10 and a False row at 30 are both judged again. With no True rows at
				// all both thresholds stay 0, so every False row scoring above 0 is judged again.
				if ((NGKijun > now_segVal && NGKijun > 0 && segResultRow.Field<string>("FindPeakFlag") == "True") || (maxKijun < now_segVal && (segResultRow.Field<string>("FindPeakFlag") == "False"))) {
					// Every unit in markUnits carrying the row's label is handled, so a label
					// shared by several units judges each of them again.
					foreach (DataRow markunit in markUnits) {
						if (markunit.Field<string>("markValue") == segResultRow.Field<string>("markValue")) {
							MarkUnitType markUnitType = (MarkUnitType)markunit.Field<Int64>("type");
							var markUnitJudge = MarkUnitJudge.NewMarkUnitJudge(markUnitType);
							// ページを取得
							Int32 tenpPage = (Int32)imageFileRow.Field<Int64>("imageFileOrderNumber");
							// 単位IDを取得
							Int32 tarGetMarkUnitID = (Int32)markunit.Field<Int64>("ID");
							// A deferred query over sqList ordered by No; each First call runs it
							// again and returns the same object, so the flag set below is the one
							// getSegmentValue then sees.
							var fixSqList = from p in sqList where p.markValue == markunit.Field<string>("markValue") orderby p.No select p;
							DataRow targetMarkUnitDr = sheetInfoEntity.GetMarkUnit(tarGetMarkUnitID);
							double now_x = targetMarkUnitDr.Field<double>("x");
							double now_y = targetMarkUnitDr.Field<double>("y");
							double now_width = targetMarkUnitDr.Field<double>("width");
							double now_height = targetMarkUnitDr.Field<double>("height");
							string now_markValue = targetMarkUnitDr.Field<string>("markValue");
							// The segment entry's FindPeakFlag is set to "doubt" just below,
							// before getSegmentValue runs; this changes the entry inside sqList,
							// which lastPeakXYDt does not share because it was copied earlier in
							// GetJudgeValue.
							int sheetAngle = sheetInfoEntity.getSheetAngleFromUnitID(tarGetMarkUnitID);
							//判断できず
							fixSqList.First().FindPeakFlag = "doubt";
							//今の位置から計算を実行
							double udf_judgeVal = markUnitJudge.getSegmentValue(now_x, now_y, now_width, now_height,
																now_markValue, horizontalResolution, verticalResolution,
																bmpWidth, bmpHeight, iImg, fixSqList.First(),
																sheetAngle, offBits,
																byteArray, isDebugMode
																);

							// The new value replaces the old only when it is higher, so judging
							// again can raise a unit's JudgeValue but never lower it; only the
							// first UnitValue with that label in UnitValueByMarkArea is changed.
							if (udf_judgeVal > now_segVal) {

								foreach (UnitValue udv in UnitValueByMarkArea) {
									if (udv.MarkValue == segResultRow.Field<string>("markValue")) {
										udv.JudgeValue = udf_judgeVal;
										break;
									}
								}
							}
						}
					}
				}
			}

		}

		//セグメントチェックボックス結果の取得 segmentJudgeHanteiResult
		private List<segmentPosition> getSegmentPositionList(DataRow imageFileRow, int markCategoryID,
																									ScannedDataEntity ScannedDataEntity,
																									SheetInfoEntity sheetInfoEntity,
																									ReadSettingEntity readSettingEntity,
																									byte[] byteArray, uint offBits, int bmpWidth, int bmpHeight,
																									float horizontalResolution, float verticalResolution,
																									LocationAdjuster locationAdjuster,
																									digitalMarkDirection dmDirection,
																									DataRow[] markUnits,
																									integralImage iImg, List<segmentPosition>lastPeakXYDt,int Angle) {

			// Builds the segment list for one mark area in five steps: search bands from the
			// start, middle and end points, strip sums from the integral image, peak picking,
			// assigning peaks to segments, and shifting segments by their neighbours. Any of the
			// three points whose reference unit is absent stays at (0, 0).
			PointF startPoint = new PointF();
			PointF endPoint = new PointF();
            PointF midPoint = new PointF();

			//子枠（大きい方、ぶっとい方）
			SortedList<digitalMarkDirection, List<DataRow>> DataRowXYList = new SortedList<digitalMarkDirection,List<DataRow>>();
			// tableYList and tableXList hold the units of each bar orientation; which labels go
			// into which depends on the sheet direction, as the switch below shows.
			List<DataRow> tableYList = new List<DataRow>();
			List<DataRow> tableXList = new List<DataRow>();
			//探索範囲の基準となる子枠
			List<DataRow> HensaTable = null;

			// On a ヨコ棒 sheet units 1, 4 and 7 are ヨコ棒 bars and 2, 3, 5 and 6 タテ棒 bars; a タテ棒 sheet
			// swaps them. Units 1, 4 and 7 also become HensaTable, the reference for the search
			// range.
			switch (dmDirection) {
				case digitalMarkDirection.タテ棒:
					//１と４と７
					tableXList = markUnits.Where(u => u.Field<string>("markValue") == "1"
													|| u.Field<string>("markValue") == "4"
													|| u.Field<string>("markValue") == "7").ToList<DataRow>();
					HensaTable = tableXList;
					//２と３と５と６
					tableYList = markUnits.Where(u => u.Field<string>("markValue") == "2"
													|| u.Field<string>("markValue") == "3"
													|| u.Field<string>("markValue") == "5"
													|| u.Field<string>("markValue") == "6").ToList<DataRow>();
					break;

				case digitalMarkDirection.ヨコ棒:
					//１と４と７
					tableYList = markUnits.Where(u => u.Field<string>("markValue") == "1"
													|| u.Field<string>("markValue") == "4"
													|| u.Field<string>("markValue") == "7").ToList<DataRow>();
					HensaTable = tableYList;
					//２と３と５と６
					tableXList = markUnits.Where(u => u.Field<string>("markValue") == "2"
													|| u.Field<string>("markValue") == "3"
													|| u.Field<string>("markValue") == "5"
													|| u.Field<string>("markValue") == "6").ToList<DataRow>();
					
					break;
			}

			//基準となる子枠から探索範囲の始点・中間点・終点を求める
			foreach (DataRow drRow in HensaTable) {
				//判定位置の数値を座標系に変換する。
				RectangleF adjustRect = locationAdjuster.Adjust(new RectangleF((float)drRow.Field<double>("x"),
																												(float)drRow.Field<double>("y"),
																												(float)drRow.Field<double>("width"),
																												(float)drRow.Field<double>("height")));
				// At Angle 90 unit 7 gives the end point and unit 1 the start; other angles on a
				// タテ棒 sheet reverse this, and a ヨコ棒 sheet uses 1 as start and 7 as end. Unit 4's
				// top-left corner is the middle point in every case.
				if (Angle == 90) {
					switch (drRow.Field<string>("markValue")) {
						//終点
						case "7":
							endPoint.X = adjustRect.X + adjustRect.Width - (float)0.7;
							endPoint.Y = adjustRect.Y + adjustRect.Height + adjustRect.Width - 1;
							break;
						//中間点
						case "4":
							midPoint.X = adjustRect.X;
							midPoint.Y = adjustRect.Y;
							break;
						//始点
						case "1":
							// The start point moves up and left by one unit width and back by 0.7
							// in the same millimetre units; the matching end point moves right by
							// the width and down by height plus width, less 0.7 (or 1 for Y at
							// Angle 90).
							startPoint.X = adjustRect.X - adjustRect.Width + (float)0.7;
							startPoint.Y = adjustRect.Y - adjustRect.Width + (float)0.7;
							break;
					}
				} else {
					switch (dmDirection) {
						case digitalMarkDirection.タテ棒:
							switch (drRow.Field<string>("markValue")) {
								//終点
								case "1":
									endPoint.X = adjustRect.X + adjustRect.Width - (float)0.7;
									endPoint.Y = adjustRect.Y + adjustRect.Height + adjustRect.Width - (float)0.7;
									break;
								//中間点
								case "4":
									midPoint.X = adjustRect.X;
									midPoint.Y = adjustRect.Y;
									break;
								//始点
								case "7":
									startPoint.X = adjustRect.X - adjustRect.Width + (float)0.7;
									startPoint.Y = adjustRect.Y - adjustRect.Width + (float)0.7;
									break;
							}
							break;
						case digitalMarkDirection.ヨコ棒:
							switch (drRow.Field<string>("markValue")) {
								//始点
								case "1":
									// ヨコ棒 example: unit 1 at (10, 20) sized 5 by 2 gives the start
									// point (9, 19), and unit 7 at (10, 30) sized 5 by 2 gives the
									// end point (16, 31.2).
									startPoint.X = adjustRect.X - adjustRect.Height + 1;
									startPoint.Y = adjustRect.Y - adjustRect.Height + 1;
									break;
								//中間点
								case "4":
									midPoint.X = adjustRect.X;
									midPoint.Y = adjustRect.Y;
									break;
								//終点
								case "7":
									endPoint.X = adjustRect.X + adjustRect.Width + adjustRect.Height - 1;
									endPoint.Y = adjustRect.Y + adjustRect.Height - (float)0.8;
									break;
							}
							break;
					}
				}
			}
			// The lists are keyed by bar orientation, so DataRowXYList[ヨコ棒] returns the units
			// drawn as ヨコ棒 bars in the image whichever way the sheet lies.
			DataRowXYList.Add(digitalMarkDirection.ヨコ棒, tableYList);
			DataRowXYList.Add(digitalMarkDirection.タテ棒, tableXList);

			//検索範囲
			Stopwatch testsw = new Stopwatch();
			// The stopwatch only measures the steps and prints each duration to the console;
			// nothing read from it changes the result.
			testsw.Start();
			string ts = testsw.Elapsed.ToString();

			// Three search bands: one spanning start to end and two halves divided at the middle
			// point.
			List<histSearchArea> histSearchAreaList =getHistSearchAreaDt_Test(bmpHeight, horizontalResolution, verticalResolution, dmDirection, startPoint,
                                                                                            endPoint, midPoint);
            testsw.Stop();
            ts = testsw.Elapsed.ToString();
            Console.Write("getHistSearchAreaDt_Test 探索前準備,,");
            Console.WriteLine(ts);
            testsw.Reset();
            testsw.Start();

			// One list of three-pixel strip sums per band, keyed by band direction.
			SortedList<digitalMarkHistgramDirection, List<peak>> histList = getHistgramListForIntegralImage_edit(histSearchAreaList, iImg);

			// Keeps up to three or four peaks per band, as many as bars that band is set to cross.
			SortedList<digitalMarkHistgramDirection, List<peak>> peakList = getHistGramPeakXYList_edit(histList, dmDirection, DataRowXYList, horizontalResolution, verticalResolution);
			testsw.Stop();
			ts = testsw.Elapsed.ToString();
			Console.Write("getHistGramPeakXYList_edit ピーク取得_修正版,,,,");
			Console.WriteLine(ts);
			testsw.Reset();
			testsw.Start();

			testsw.Start();
			// Peaks become segment positions; lastPeakXYDt lets segments 2 and 5 be checked
			// against the previous area's 3 and 6.
			var sgl = getSegmentPositionDt4_Test(peakList, DataRowXYList, histSearchAreaList, lastPeakXYDt, dmDirection, bmpWidth, bmpHeight, horizontalResolution, verticalResolution, locationAdjuster, Angle);
			testsw.Stop();
			ts = testsw.Elapsed.ToString();
			Console.Write("getSegmentPositionDt4_Test ピーク座標を各セグメントに割り当て,,,,");
			Console.WriteLine(ts);
			testsw.Reset();
			testsw.Start();

			// Shifts are written to a copy while neighbours' positions are read from this list, so
			// the result depends on the positions found from peaks rather than on shifts made
			// earlier in the same pass.
			var eadFixSQList=fixSegmentPosition_Test(sgl, bmpWidth, bmpHeight, horizontalResolution, verticalResolution, locationAdjuster,Angle);
			testsw.Stop();
			ts = testsw.Elapsed.ToString();
			Console.Write("fixSegmentPosition_Test セグメント位置調節,,,,,");
			Console.WriteLine(ts);
			return eadFixSQList;
		}
		//セグメントチェックボックス結果の取得 segmentJudgeHanteiResult
		public DataTable fixSegmentPosition(DataTable segmentPositonDt, int bmpWidth, int bmpHeight,
																	float horizontalResolution, float verticalResolution,
																	LocationAdjuster locationAdjuster,int Angle) {
			// DataTable counterpart of fixSegmentPosition_Test: rows are read from
			// segmentPositonDt and written to the copy at the same index, which holds because Copy
			// keeps the row order.
			DataTable fixSegmentPosition = segmentPositonDt.Copy();

			//現在のセグメント位置一覧でループ
			for (int i = 0; !(i > segmentPositonDt.Rows.Count - 1); i++) {
				DataRow nowRow = segmentPositonDt.Rows[i];
				DataRow targetRow = fixSegmentPosition.Rows[i];

				string nowRowMarkVal = nowRow.Field<string>("markValue");
				bool xFlag = false;
				// dmDir is read as Int16, so the table must use the Int16 column type set up in
				// getSegmentPositionDt4.
				digitalMarkDirection tmpDmDir = (digitalMarkDirection)nowRow.Field<Int16>("dmDir");
				if (tmpDmDir == digitalMarkDirection.タテ棒) {
					xFlag = false;
				} else if (tmpDmDir == digitalMarkDirection.ヨコ棒) {
					xFlag = true;
				}

				//まずcountをフィルタで抽出
				DataTable ivTable = getInvolvedSegmentDt(segmentPositonDt, nowRowMarkVal, xFlag);
				// Segment 4 can touch four neighbours (2, 3, 5, 6), so it chooses one on each side
				// before shifting; other segments use the one or two neighbours found directly.
				if (nowRowMarkVal == "4") {
					if (ivTable.Rows.Count == 1) {
						DataRow ivDr = ivTable.Rows[0];
						fixToInvolvedSegmentCountIs1(ref ivDr, tmpDmDir, ref targetRow, ref nowRow, ref fixSegmentPosition, bmpWidth, bmpHeight, horizontalResolution, verticalResolution, locationAdjuster, true);
					} else if (ivTable.Rows.Count >= 2) {
						DataRow FirstsDr = null;
						DataRow LastsDr = null;
						// Chooses one neighbour per side the same way as fixSegmentPosition_Test.
						for (int j = 0; j <= ivTable.Rows.Count - 1; j++) {
							DataRow ivDr = ivTable.Rows[j];
							string ivDrMarkVal = ivDr.Field<string>("markValue");
                            if (Angle == 90) {
                                switch (ivDrMarkVal) {
                                    case "3":
                                    case "6":
                                        if (FirstsDr == null) {
                                            FirstsDr = ivDr;
                                        } else {
                                            switch (tmpDmDir) {
                                                case digitalMarkDirection.タテ棒:
                                                    if (FirstsDr.Field<double>("Y") < ivDr.Field<double>("Y")) {
                                                        FirstsDr = ivDr;
                                                    }
                                                    break;
                                                case digitalMarkDirection.ヨコ棒:
                                                    if (FirstsDr.Field<double>("X") > ivDr.Field<double>("X")) {
                                                        FirstsDr = ivDr;
                                                    }
                                                    break;
                                            }
                                        }
                                        break;
                                    case "2":
                                    case "5":
                                        if (LastsDr == null) {
                                            LastsDr = ivDr;
                                        } else {
                                            switch (tmpDmDir) {
                                                case digitalMarkDirection.タテ棒:
                                                    if (LastsDr.Field<double>("Y") > ivDr.Field<double>("Y")) {
                                                        LastsDr = ivDr;
                                                    }
                                                    break;
                                                case digitalMarkDirection.ヨコ棒:
                                                    if (LastsDr.Field<double>("X") < ivDr.Field<double>("X")) {
                                                        LastsDr = ivDr;
                                                    }
                                                    break;
                                            }
                                        }
                                        break;
                                }
                            } else {
                                switch (ivDrMarkVal) {
                                    case "2":
                                    case "5":
                                        if (FirstsDr == null) {
                                             FirstsDr = ivDr;
                                        } else {
                                            switch (tmpDmDir) {
                                                case digitalMarkDirection.タテ棒:
                                                    if (FirstsDr.Field<double>("Y") < ivDr.Field<double>("Y")) {
                                                        FirstsDr = ivDr;
                                                    }
                                                    break;
                                                case digitalMarkDirection.ヨコ棒:
                                                    if (FirstsDr.Field<double>("X") > ivDr.Field<double>("X")) {
                                                        FirstsDr = ivDr;
                                                    }
                                                    break;
                                            }
                                        }
                                        break;
                                    case "3":
                                    case "6":
                                        if (LastsDr == null) {
                                            LastsDr = ivDr;
                                        } else {
                                            switch (tmpDmDir) {
                                                case digitalMarkDirection.タテ棒:
                                                    if (LastsDr.Field<double>("Y") > ivDr.Field<double>("Y")) {
                                                        LastsDr = ivDr;
                                                    }
                                                    break;
                                                case digitalMarkDirection.ヨコ棒:
                                                    if (LastsDr.Field<double>("X") < ivDr.Field<double>("X")) {
                                                        LastsDr = ivDr;
                                                    }
                                                    break;
                                            }
                                        }
                                        break;
                                }
                            }
						}
						// Both sides found: the target is fitted between them and its disp2
						// cleared; one side: the single-neighbour shift runs with markValueIs4
						// set; neither: only disp2 is cleared.
						if (FirstsDr != null && LastsDr != null) {
							fixToInvolvedSegmentCountIs2(ref FirstsDr, ref LastsDr, tmpDmDir, ref targetRow, ref nowRow, ref fixSegmentPosition,
																bmpWidth, bmpHeight, horizontalResolution, verticalResolution, locationAdjuster, Angle);
							targetRow["disp2"] = 0;
						} else if (FirstsDr != null || LastsDr != null) {
							DataRow foundSide = null;
							if (FirstsDr != null) {
								foundSide = FirstsDr;
							} else if (LastsDr != null) {
								foundSide = LastsDr;
							}
							fixToInvolvedSegmentCountIs1(ref foundSide, tmpDmDir, ref targetRow, ref nowRow, ref fixSegmentPosition, bmpWidth, bmpHeight, horizontalResolution, verticalResolution, locationAdjuster, true);
						} else {
							targetRow["disp2"] = 0;
						}
					} else {
						targetRow["disp2"] = 0;
					}
				} else {
					// Other labels shift only with exactly one or two found neighbours; with none
					// or more than two, disp2 is cleared and the position stays.
					if (ivTable.Rows.Count == 1) {
						DataRow ivDr = ivTable.Rows[0];
						fixToInvolvedSegmentCountIs1(ref ivDr, tmpDmDir, ref targetRow, ref nowRow, ref fixSegmentPosition, bmpWidth, bmpHeight, horizontalResolution, verticalResolution, locationAdjuster);
					} else if (ivTable.Rows.Count == 2) {
						// Rows come sorted by X for ヨコ棒 bars and by Y for タテ棒 bars, so adr is the
						// neighbour with the smaller coordinate.
						DataRow adr = ivTable.Rows[0];
						DataRow bdr = ivTable.Rows[1];
						fixToInvolvedSegmentCountIs2(ref adr, ref bdr, tmpDmDir, ref targetRow, ref nowRow, ref fixSegmentPosition,
															bmpWidth, bmpHeight, horizontalResolution, verticalResolution, locationAdjuster, Angle);

					} else {
						targetRow["disp2"] = 0;
					}
				}
			}
			return fixSegmentPosition;
		}


		//セグメントチェックボックス結果の取得 segmentJudgeHanteiResult
		public List<segmentPosition> fixSegmentPosition_Test(List<segmentPosition>sqList, int bmpWidth, int bmpHeight,
																	float horizontalResolution, float verticalResolution,
																	LocationAdjuster locationAdjuster,int Angle) {
			//clone
			var fixSQList = new List<segmentPosition>();
			// fixSQList receives every change while sqList keeps the positions from peak
			// assignment. Neighbours are read from sqList, but their disp2 is looked up in
			// fixSQList, so a neighbour earlier in the list has already had its disp2 set when a
			// later segment reads it; reordering the list changes results.
			fixSQList = segmentPosition.createCopySegmentPositionList(sqList);

			//現在のセグメント位置一覧でループ
			for (int i = 0; !(i > sqList.Count - 1); i++) {
				segmentPosition nowRow = sqList[i];
				segmentPosition targetRow = fixSQList[i];

				string nowRowMarkVal = nowRow.markValue;
				bool xFlag = false;
				// dmDir holds the int value stored by getSegmentPositionDt4_Test; xFlag selects
				// the X-first sort for ヨコ棒 bars.
				digitalMarkDirection tmpDmDir = (digitalMarkDirection)nowRow.dmDir;
				if (tmpDmDir == digitalMarkDirection.タテ棒) {
					xFlag = false;
				} else if (tmpDmDir == digitalMarkDirection.ヨコ棒) {
					xFlag = true;
				}

				//まずcountをフィルタで抽出
				List<segmentPosition> ivTable = getInvolvedSegmentDt_Test2(sqList, nowRowMarkVal, xFlag);
				if (nowRowMarkVal == "4") {
					if (ivTable.Count == 1) {
						var ivDr = ivTable[0];
					} else if (ivTable.Count >= 2) {
						segmentPosition FirstsDr = null;
						segmentPosition LastsDr = null;
						// FirstsDr comes from 2 and 5 (3 and 6 at Angle 90) and LastsDr from the
						// other pair. On a タテ棒 bar the larger Y wins for FirstsDr and the smaller
						// Y for LastsDr; on a ヨコ棒 bar the smaller X and the larger X. Example at
						// angle 0 on a ヨコ棒 bar: 2 at X 10, 5 at X 12 and 3 at X 20 give FirstsDr 2
						// and LastsDr 3.
						for (int j = 0; j <= ivTable.Count - 1; j++) {
							segmentPosition ivDr = ivTable[j];
							string ivDrMarkVal = ivDr.markValue;
                            if (Angle == 90) {
                                switch (ivDrMarkVal) {
                                    case "3":
                                    case "6":
                                        if (FirstsDr == null) {
                                            FirstsDr = ivDr;
                                        } else {
                                            switch (tmpDmDir) {
                                                case digitalMarkDirection.タテ棒:
                                                    if (FirstsDr.Y < ivDr.Y) {
                                                        FirstsDr = ivDr;
                                                    }
                                                    break;
                                                case digitalMarkDirection.ヨコ棒:
                                                    if (FirstsDr.X > ivDr.X) {
                                                        FirstsDr = ivDr;
                                                    }
                                                    break;
                                            }
                                        }
                                        break;
                                    case "2":
                                    case "5":
                                        if (LastsDr == null) {
                                            LastsDr = ivDr;
                                        } else {
                                            switch (tmpDmDir) {
                                                case digitalMarkDirection.タテ棒:
                                                    if (LastsDr.Y > ivDr.Y) {
                                                        LastsDr = ivDr;
                                                    }
                                                    break;
                                                case digitalMarkDirection.ヨコ棒:
                                                    if (LastsDr.X < ivDr.X) {
                                                        LastsDr = ivDr;
                                                    }
                                                    break;
                                            }
                                        }
                                        break;
                                }
                            } else {
                                switch (ivDrMarkVal) {
                                    case "2":
                                    case "5":
                                        if (FirstsDr == null) {
                                            FirstsDr = ivDr;
                                        } else {
                                            switch (tmpDmDir) {
                                                case digitalMarkDirection.タテ棒:
                                                    if (FirstsDr.Y < ivDr.Y) {
                                                        FirstsDr = ivDr;
                                                    }
                                                    break;
                                                case digitalMarkDirection.ヨコ棒:
                                                    if (FirstsDr.X > ivDr.X) {
                                                        FirstsDr = ivDr;
                                                    }
                                                    break;
                                            }
                                        }
                                        break;
                                    case "3":
                                    case "6":
                                        if (LastsDr == null) {
                                            LastsDr = ivDr;
                                        } else {
                                            switch (tmpDmDir) {
                                                case digitalMarkDirection.タテ棒:
                                                    if (LastsDr.Y > ivDr.Y) {
                                                        LastsDr = ivDr;
                                                    }
                                                    break;
                                                case digitalMarkDirection.ヨコ棒:
                                                    if (LastsDr.X < ivDr.X) {
                                                        LastsDr = ivDr;
                                                    }
                                                    break;
                                            }
                                        }
                                        break;
                                }
                            }
						}
						// Both sides found: the copy of segment 4 is fitted between them, and its
						// disp2 is reset to 0 after the call.
						if (FirstsDr != null && LastsDr != null) {
							fixToInvolvedSegmentCountIs2_Test(FirstsDr, LastsDr, tmpDmDir, ref targetRow, ref nowRow, ref fixSQList,
																bmpWidth, bmpHeight, horizontalResolution, verticalResolution, locationAdjuster, Angle);
							targetRow.disp2 = 0;
						} else if (FirstsDr != null || LastsDr != null) {
							segmentPosition foundSide = null;
							if (FirstsDr != null) {
								foundSide = FirstsDr;
							} else if (LastsDr != null) {
								foundSide = LastsDr;
							}
							// Only one side found: the single-neighbour shift runs with
							// markValueIs4, which changes move by one pixel according to the side
							// the neighbour lies on.
							fixToInvolvedSegmentCountIs1_Test(foundSide, tmpDmDir, ref targetRow, ref nowRow, ref fixSQList, bmpWidth, bmpHeight, horizontalResolution, verticalResolution, locationAdjuster, true);
						} else {
							targetRow.disp2 = 0;
						}
					} else {
						targetRow.disp2 = 0;
					}
				} else {
					// Segments other than 4 shift only with exactly one or two found neighbours.
					if (ivTable.Count == 1) {
						var ivDr = ivTable[0];
						fixToInvolvedSegmentCountIs1_Test(ivDr, tmpDmDir, ref targetRow, ref nowRow, ref fixSQList, bmpWidth, bmpHeight, horizontalResolution, verticalResolution, locationAdjuster);
					} else if (ivTable.Count == 2) {
						var adr = ivTable[0];
						var bdr = ivTable[1];
						fixToInvolvedSegmentCountIs2_Test(adr, bdr, tmpDmDir, ref targetRow, ref nowRow, ref fixSQList,
															bmpWidth, bmpHeight, horizontalResolution, verticalResolution, locationAdjuster,Angle);

					} else {
						targetRow.disp2 = 0;
					}
				}
			}
			return fixSQList;
		}


		/// <summary>
		/// 自分とチェックするすぐ横のセグメントを取得する
		/// </summary>
		/// <param name="segmentDt"></param> 
		/// <param name="targetSegmentValue"></param>
		/// <param name="xFlag"></param>
		/// <returns>FindPeakFlagが"True"の関係セグメント（xFlagがtrueならX順、falseならY順でソート）</returns>
		private DataTable getInvolvedSegmentDt(DataTable segmentDt, string targetSegmentValue, bool xFlag) {

			// The neighbour table: 1 touches 2 and 3; 2 and 3 touch 1 and 4; 4 touches 2, 3, 5 and
			// 6; 5 and 6 touch 4 and 7; 7 touches 5 and 6.
			string[] involvedSegment = new string[] { };
			switch (targetSegmentValue) {
				case "1":
					involvedSegment = new string[] { "2", "3" };
					break;
				case "2":
				case "3":
					involvedSegment = new string[] { "1", "4" };
					break;
				case "4":
					involvedSegment = new string[] { "2", "3", "5", "6" };
					break;
				case "5":
				case "6":
					involvedSegment = new string[] { "4", "7" };
					break;
				case "7":
					involvedSegment = new string[] { "5", "6" };
					break;
			}

			// Builds a DataView filter such as ( [markValue] = '2' AND [FindPeakFlag] = 'True'
			// )OR( [markValue] = '3' AND ... ); true.ToString() yields "True", the text stored in
			// FindPeakFlag. For any other label the filter stays empty, and an empty RowFilter
			// lets every row through.
			StringBuilder tmpBuilder = new StringBuilder();
			for (int j = 0; j <= involvedSegment.Length - 1; j++) {
				string tmp = involvedSegment[j];

				if (tmpBuilder.Length > 0) {
					tmpBuilder.Append("OR");
				}
				tmpBuilder.Append("( ");
				tmpBuilder.Append("[");
				tmpBuilder.Append("markValue");
				tmpBuilder.Append("] ");
				tmpBuilder.Append("= '");
				tmpBuilder.Append(tmp);
				tmpBuilder.Append("' ");
				tmpBuilder.Append("AND ");
				tmpBuilder.Append("[");
				tmpBuilder.Append("FindPeakFlag");
				tmpBuilder.Append("] ");
				tmpBuilder.Append("= '");
				tmpBuilder.Append(true.ToString());
				tmpBuilder.Append("' ");
				tmpBuilder.Append(" )");
			}

			DataTable retTable = null;
			// ToTable copies the rows into a new table, which is why the fix methods look
			// neighbours up again by markValue in the working table to read their disp2.
			if (xFlag) {
				var tmpDv = new DataView(segmentDt, tmpBuilder.ToString(), "X ASC , Y ASC", DataViewRowState.CurrentRows);
				retTable = tmpDv.ToTable();
			} else {
				var tmpDv = new DataView(segmentDt, tmpBuilder.ToString(), "Y ASC , X ASC", DataViewRowState.CurrentRows);
				retTable = tmpDv.ToTable();
			}

			return retTable;
		}

		/// <summary>
		/// 自分とチェックするすぐ横のセグメントを取得する
		/// </summary>
		/// <param name="sqList"></param> 
		/// <param name="targetSegmentValue"></param>
		/// <param name="xFlag"></param>
		/// <returns>FindPeakFlagが"True"の関係セグメント</returns>
		private List<segmentPosition> getInvolvedSegmentDt_Test(List<segmentPosition> sqList, string targetSegmentValue, bool xFlag) {

			string[] involvedSegment = new string[] { };
			switch (targetSegmentValue) {
				case "1":
					involvedSegment = new string[] { "2", "3" };
					break;
				case "2":
				case "3":
					involvedSegment = new string[] { "1", "4" };
					break;
				case "4":
					involvedSegment = new string[] { "2", "3", "5", "6" };
					break;
				case "5":
				case "6":
					involvedSegment = new string[] { "4", "7" };
					break;
				case "7":
					involvedSegment = new string[] { "5", "6" };
					break;
			}

			// LamdaUtility collects one equality test per neighbour label and joins them with OR;
			// GetPredicate turns that into an expression over segmentPosition for Where.
			LamdaUtility ld = new LamdaUtility();
			foreach (string markVal in involvedSegment) {
				ld.AddQuery(LamdaUtility.QueryTypeEnum.Equal, "markValue", markVal);
			}
			ld.AndOr = LamdaUtility.AndOrTypeEnum.OR;
			IQueryable<segmentPosition> retSQList = sqList.AsQueryable().Where(GetPredicate(ld));

			if (xFlag) {
				var retTable = from q in retSQList
							   where q.FindPeakFlag == true.ToString()
							   orderby q.X ascending
							   orderby q.Y ascending
							   select q;
				return retTable.ToList();
			} else {
				var retTable = from q in retSQList
							   where q.FindPeakFlag == true.ToString()
							   orderby q.Y ascending
							   orderby q.X ascending
							   select q;
				return retTable.ToList();
			}
		}

		/// <summary>
		/// 自分とチェックするすぐ横のセグメントを取得する
		/// </summary>
		/// <param name="sqList"></param> 
		/// <param name="targetSegmentValue"></param>
		/// <param name="xFlag"></param>
		/// <returns>FindPeakFlagが"True"の関係セグメント（xFlagがtrueならX,Y順、falseならY,X順でソート）</returns>
		private List<segmentPosition> getInvolvedSegmentDt_Test2(List<segmentPosition> sqList, string targetSegmentValue, bool xFlag) {

			// The same neighbour table as getInvolvedSegmentDt, written as one query per label;
			// each keeps only "True" entries and sorts by X then Y when xFlag is set, Y then X
			// otherwise. A label outside "1" to "7" falls through to the null return.
			string[] involvedSegment = new string[] { };
			switch (targetSegmentValue) {
				case "1":
					if (xFlag) {
						var query =
							from q in sqList
							where q.FindPeakFlag == true.ToString()
							where q.markValue == "2" || q.markValue == "3"
								orderby q.X ascending, q.Y ascending
								select q;
							return query.ToList();
					} else {
						var query =
							from q in sqList
							where q.FindPeakFlag == true.ToString()
							where q.markValue == "2" || q.markValue == "3"
								orderby q.Y ascending, q.X ascending
								select q;
							return query.ToList();
					}
				case "2":
				case "3":
					if (xFlag) {
						var query =
							from q in sqList
							where q.FindPeakFlag == true.ToString()
							where q.markValue == "1" || q.markValue == "4"
								orderby q.X ascending, q.Y ascending
								select q;
							return query.ToList();
					} else {
						var query =
							from q in sqList
							where q.FindPeakFlag == true.ToString()
							where q.markValue == "1" || q.markValue == "4"
								orderby q.Y ascending, q.X ascending
								select q;
							return query.ToList();
					}
				case "4":
					if (xFlag) {
						var query =
							from q in sqList
							where q.FindPeakFlag == true.ToString()
							where q.markValue == "2" || q.markValue == "3" || q.markValue == "5" || q.markValue == "6"
								orderby q.X ascending, q.Y ascending
								select q;
							return query.ToList();
					} else {
						var query =
							from q in sqList
							where q.FindPeakFlag == true.ToString()
							where q.markValue == "2" || q.markValue == "3" || q.markValue == "5" || q.markValue == "6"
								orderby q.Y ascending, q.X ascending
								select q;
							return query.ToList();
					}
				case "5":
				case "6":
					involvedSegment = new string[] { "4", "7" };
					if (xFlag) {
						var query =
							from q in sqList
							where q.FindPeakFlag == true.ToString()
							where q.markValue == "4" || q.markValue == "7"
								orderby q.X ascending, q.Y ascending
								select q;
							return query.ToList();
					} else {
						var query =
							from q in sqList
							where q.FindPeakFlag == true.ToString()
							where q.markValue == "4" || q.markValue == "7"
								orderby q.Y ascending, q.X ascending
								select q;
							return query.ToList();
					}
				case "7":
					involvedSegment = new string[] { "5", "6" };
					if (xFlag) {
						var query =
							from q in sqList
							where q.FindPeakFlag == true.ToString()
							where q.markValue == "5" || q.markValue == "6"
								orderby q.X ascending, q.Y ascending
								select q;
							return query.ToList();
					} else {
						var query =
							from q in sqList
							where q.FindPeakFlag == true.ToString()
							where q.markValue == "5" || q.markValue == "6"
								orderby q.Y ascending, q.X ascending
								select q;
							return query.ToList();
					}
			}

			return null;
		}

		// ここでWhereの条件を作ります。
		public static Expression<Func<segmentPosition, bool>> GetPredicate(LamdaUtility lmd) {

			// p => p.Key == 1
			ParameterExpression pe = Expression.Parameter(typeof(segmentPosition), "p");
			// Wraps the body built by LamdaUtility into p => body, with p the segmentPosition
			// parameter, so it can be passed to Queryable.Where.
			Expression retExpress = lmd.GetPredicate(pe);
			return Expression.Lambda<Func<segmentPosition, bool>>(retExpress, pe);
		}


		/// <summary>
		/// 自分のクリアレベルをシフトさせる。
		/// </summary>
		/// <param name="ivDr">関係するセグメント</param>
		/// <param name="tmpDmDir">セグメントの方向</param>
		/// <param name="newtargetDr">修正先のDataRow</param>
		/// <param name="targetDr">ターゲットになっているDataRow</param>
		/// <param name="nSegmentPositonDt">セグメント位置DataTable</param>
		/// <param name="markValueIs4">markValueが4か</param>
		private void fixToInvolvedSegmentCountIs1(ref DataRow ivDr, digitalMarkDirection tmpDmDir, ref DataRow newtargetDr,
																			ref DataRow targetDr, ref DataTable nSegmentPositonDt,
																			int bmpWidth, int bmpHeight, float horizontalResolution, float verticalResolution,
																			LocationAdjuster locationAdjuster, bool markValueIs4 = false) {
			// DataRow counterpart of fixToInvolvedSegmentCountIs1_Test; ivDr comes from a filtered
			// copy, so the neighbour's disp2 is read from nSegmentPositonDt by label, and the [0]
			// index requires that table to hold the label.
			int fixNum = Convert.ToInt32(ivDr.Field<Int16>("move"));
			double disp2 = 0;
			DataRow[] ivSegmentPositionRow = new DataRow[] { };
			switch (tmpDmDir) {
				case digitalMarkDirection.タテ棒:
					//ピクセルをmmに変換		
					disp2 = ImageControler.ConvertPixelToMillimeter((double)fixNum, verticalResolution);
					//ターゲットに割り当て
					newtargetDr["disp2"] = disp2;
					ivSegmentPositionRow = nSegmentPositonDt.Select("markValue = '"+ivDr.Field<string>("markValue")+"'");
					if (newtargetDr.Field<string>("FindPeakFlag") == false.ToString()) {
						newtargetDr["X"] = ((double)newtargetDr.Field<double>("X") + (double)ivSegmentPositionRow[0].Field<double>("disp2"));
					}
					break;

				case digitalMarkDirection.ヨコ棒:
					//隣のセルと重なっていたら
                    if (markValueIs4) {
						if ((double)ivDr.Field<double>("X") > (double)targetDr.Field<double>("X")) {
							fixNum--;
						} else {
							fixNum++;
						}
					}
					//まず隣のセルをｍｍに変換
					disp2 = (double)ImageControler.ConvertPixelToMillimeter(fixNum, horizontalResolution);
					newtargetDr["X"] = ((double)targetDr.Field<double>("X") + disp2);
					//ターゲットに割り当て
					newtargetDr["disp2"] = disp2;
					ivSegmentPositionRow = nSegmentPositonDt.Select("markValue = '"+ivDr.Field<string>("markValue")+"'");
					if (newtargetDr.Field<string>("FindPeakFlag") == false.ToString()) {
						newtargetDr["Y"] = ((double)newtargetDr.Field<double>("Y") + (double)ivSegmentPositionRow[0].Field<double>("disp2"));
					}
					break;
			}
		}

		/// <summary>
		/// 自分のクリアレベルをシフトさせる。
		/// </summary>
		/// <param name="sDr">関係するセグメント（始点側）</param>
		/// <param name="bDr">関係するセグメント（終点側）</param>
		/// <param name="tmpDmDir">セグメントの方向</param>
		/// <param name="newtargetDr">修正先のDataRow</param>
		/// <param name="targetDr">ターゲットになっているDataRow</param>
		/// <param name="nSegmentPositonDt">セグメント位置DataTable</param>
		private void fixToInvolvedSegmentCountIs2(ref DataRow sDr, ref DataRow bDr, digitalMarkDirection tmpDmDir,
																			ref DataRow newtargetDr, ref DataRow targetDr,
																			ref DataTable nSegmentPositonDt, int bmpWidth, int bmpHeight,
																			float horizontalResolution, float verticalResolution, LocationAdjuster locationAdjuster,int Angle) {
			// The same fitting as fixToInvolvedSegmentCountIs2_Test; in addition a target whose
			// FindPeakFlag is "False" moves across its bar by the mean of both neighbours' disp2,
			// so 0.2 and 0.4 move it by 0.3.
			DataRow[] ssegmentPositionRow = new DataRow[] { };
			DataRow[] bsegmentPositionRow = new DataRow[] { };
			switch (tmpDmDir) {
				case digitalMarkDirection.タテ棒:
					double distanceMM = Math.Abs((double)sDr.Field<double>("Y") - (double)bDr.Field<double>("Y"));
					if ((double)targetDr.Field<double>("H") > distanceMM && distanceMM > 1.5) {
						//高さは間隔から1ピクセル分引いた値とする
						newtargetDr["H"] = distanceMM - (double)ImageControler.ConvertPixelToMillimeter(1, verticalResolution);
                        if (Angle == 90) {
                            newtargetDr["Y"] = sDr.Field<double>("Y");
                        } else {
						    newtargetDr["Y"] = sDr.Field<double>("Y");
                        }
					} else {
						//ここでずらす
						double diffCnt = distanceMM - (double)targetDr.Field<double>("H");
                        if (Angle == 90) {
                            newtargetDr["Y"] = (((double)sDr.Field<double>("Y")) + (diffCnt * 0.5));
                        } else {
						    newtargetDr["Y"] = (((double)sDr.Field<double>("Y")) + (diffCnt * 0.5));
                        }
					}

					ssegmentPositionRow = nSegmentPositonDt.Select("markValue = '" + sDr.Field<string>("markValue") + "'");
					bsegmentPositionRow = nSegmentPositonDt.Select("markValue = '" + bDr.Field<string>("markValue") + "'");
					if (newtargetDr.Field<string>("FindPeakFlag") == false.ToString()) {
						newtargetDr["X"] = ((double)newtargetDr.Field<double>("X") + (((double)ssegmentPositionRow[0].Field<double>("disp2") + (double)bsegmentPositionRow[0].Field<double>("disp2")) / 2));
					}
					break;

				case digitalMarkDirection.ヨコ棒:
					double distanceMM2 = Math.Abs((double)sDr.Field<double>("X") - (double)bDr.Field<double>("X"));

					if ((double)targetDr.Field<double>("W") > distanceMM2 && (double)ImageControler.ConvertMillimeterToPixel(distanceMM2, horizontalResolution) > 0.5) {
						newtargetDr["W"] = (distanceMM2 - (double)ImageControler.ConvertPixelToMillimeter(0.3, horizontalResolution));
						newtargetDr["X"] = ((double)sDr.Field<double>("X") + (double)ImageControler.ConvertPixelToMillimeter(0.5, horizontalResolution));
					} else {
						//ここでずらす
						double diffCnt = distanceMM2 - (double)targetDr.Field<double>("W");
						newtargetDr["X"] = ((double)sDr.Field<double>("X") + (((double)diffCnt) * 0.5));
					}

					ssegmentPositionRow = nSegmentPositonDt.Select("markValue = '" + sDr.Field<string>("markValue") + "'");
					bsegmentPositionRow = nSegmentPositonDt.Select("markValue = '" + bDr.Field<string>("markValue") + "'");
					if (newtargetDr.Field<string>("FindPeakFlag") == false.ToString()) {
						newtargetDr["Y"] = ((double)newtargetDr.Field<double>("Y") + (((double)ssegmentPositionRow[0].Field<double>("disp2") + (double)bsegmentPositionRow[0].Field<double>("disp2")) / 2));
					}

					break;
			}
		}



		/// <summary>
		/// 自分のクリアレベルをシフトさせる。
		/// </summary>
		/// <param name="ivDr">関係するセグメント</param>
		/// <param name="tmpDmDir">セグメントの方向</param>
		/// <param name="newtargetDr">修正先のセグメント</param>
		/// <param name="targetDr">ターゲットになっているセグメント</param>
		/// <param name="nSegmentPositonDt">セグメント位置リスト</param>
		/// <param name="markValueIs4">markValueが4か</param>
		private void fixToInvolvedSegmentCountIs1_Test(segmentPosition  ivDr, digitalMarkDirection tmpDmDir, ref segmentPosition newtargetDr,
																			ref segmentPosition targetDr, ref List<segmentPosition> nSegmentPositonDt,
																			int bmpWidth, int bmpHeight, float horizontalResolution, float verticalResolution,
																			LocationAdjuster locationAdjuster, bool markValueIs4 = false) {
			// fixNum is the neighbour's move, the signed pixel distance between its peak and its
			// planned position; converted to millimetres by ImageControler it becomes the target's
			// disp2.
			int fixNum = Convert.ToInt32(ivDr.move);
			double disp2 = 0;
			switch (tmpDmDir) {
				// タテ棒 bar: disp2 comes from the neighbour's move, and only a target without a
				// found peak ("False") is moved, along X, by the neighbour's disp2 as already held
				// in the working list.
				case digitalMarkDirection.タテ棒:
					//ピクセルをmmに変換		
					disp2 = ImageControler.ConvertPixelToMillimeter((double)fixNum, verticalResolution);
					//ターゲットに割り当て
					newtargetDr.disp2 = disp2;
					// ts is deferred; its First call throws if nSegmentPositonDt holds no entry
					// with the neighbour's label.
					var ts=from sq in nSegmentPositonDt where sq.markValue==ivDr.markValue select sq;
					if (newtargetDr.FindPeakFlag == false.ToString()) {
						newtargetDr.X = ((double)newtargetDr.X + (double)ts.First().disp2);
					}
					break;

				// ヨコ棒 bar: for segment 4, move drops by one when the neighbour lies at a larger X
				// and rises by one otherwise, so a move of 3 becomes 2 or 4. X is then set to the
				// unshifted X from the original list plus disp2, and a "False" target also moves
				// along Y by the neighbour's disp2.
				case digitalMarkDirection.ヨコ棒:
					//隣のセルと重なっていたら
					if (markValueIs4) {
						if ((double)ivDr.X > (double)targetDr.X) {
							fixNum--;
						} else {
							fixNum++;
						}
					}
					//まず隣のセルをｍｍに変換
					disp2 = (double)ImageControler.ConvertPixelToMillimeter(fixNum, horizontalResolution);
					newtargetDr.X = ((double)targetDr.X + disp2);
					//ターゲットに割り当て
					newtargetDr.disp2 = disp2;
					var ms=from sq in nSegmentPositonDt where sq.markValue == ivDr.markValue select sq;
					if (newtargetDr.FindPeakFlag == false.ToString()) {
						newtargetDr.Y = ((double)newtargetDr.Y + (double)ms.First().disp2);
					}
					break;
			}
		}

		/// <summary>
		/// 自分のクリアレベルをシフトさせる。
		/// </summary>
		/// <param name="sDr">関係するセグメント（始点側）</param>
		/// <param name="bDr">関係するセグメント（終点側）</param>
		/// <param name="tmpDmDir">セグメントの方向</param>
		/// <param name="newtargetDr">修正先のセグメント</param>
		/// <param name="targetDr">ターゲットになっているセグメント</param>
		/// <param name="nSegmentPositonDt">セグメント位置リスト</param>
		private void fixToInvolvedSegmentCountIs2_Test(segmentPosition sDr, segmentPosition bDr, digitalMarkDirection tmpDmDir,
																			ref segmentPosition newtargetDr, ref segmentPosition targetDr,
																			ref List<segmentPosition> nSegmentPositonDt, int bmpWidth, int bmpHeight,
																			float horizontalResolution, float verticalResolution, LocationAdjuster locationAdjuster,int Angle) {

			// Fits the target between two neighbours, sDr and bDr, along the length of its bar.
			switch (tmpDmDir) {
				case digitalMarkDirection.タテ棒:
					// タテ棒: the gap is the distance between the neighbours' Y values. If the target
					// is taller than the gap and the gap exceeds 1.5 in the same millimetre units,
					// its height becomes the gap minus one pixel and it starts at sDr.Y; otherwise
					// it is centred in the gap. Example: Y values 10 and 14 with H 3 give Y 10.5;
					// with H 5 the height becomes 4 minus one pixel and Y is 10.
					double distanceMM = Math.Abs((double)sDr.Y- (double)bDr.Y);
					if ((double)targetDr.H > distanceMM && distanceMM > 1.5) {
						//高さは間隔から1ピクセル分引いた値とする
						newtargetDr.H = distanceMM - (double)ImageControler.ConvertPixelToMillimeter(1, verticalResolution);
                        if (Angle == 90) {
                            newtargetDr.Y = sDr.Y;
                        } else {
						    newtargetDr.Y = sDr.Y;
                        }
					} else {
						//ここでずらす
						double diffCnt = distanceMM - (double)targetDr.H;
                        if (Angle == 90) {
                            newtargetDr.Y = (((double)sDr.Y) + (diffCnt * 0.5));
                        } else {
						    newtargetDr.Y = (((double)sDr.Y) + (diffCnt * 0.5));
                        }
					}
					var ssegmentPositionRow = from sq in nSegmentPositonDt where sq.markValue == sDr.markValue select sq;
					var bsegmentPositionRow = from sq in nSegmentPositonDt where sq.markValue == bDr.markValue select sq;
					break;

				case digitalMarkDirection.ヨコ棒:
					// ヨコ棒: the same idea along X, but the shrink needs the gap to exceed half a
					// pixel; W then becomes the gap minus 0.3 pixels and X starts half a pixel
					// after sDr.X. Otherwise X is sDr.X plus half the spare width: neighbours at X
					// 20 and 26 with W 4 give X 21.
					double distanceMM2 = Math.Abs((double)sDr.X - (double)bDr.X);

					if ((double)targetDr.W > distanceMM2 && (double)ImageControler.ConvertMillimeterToPixel(distanceMM2, horizontalResolution) > 0.5) {
						newtargetDr.W = (distanceMM2 - (double)ImageControler.ConvertPixelToMillimeter(0.3, horizontalResolution));
						newtargetDr.X = ((double)sDr.X + (double)ImageControler.ConvertPixelToMillimeter(0.5, horizontalResolution));
					} else {
						//ここでずらす
						double diffCnt = distanceMM2 - (double)targetDr.W;
						newtargetDr.X = ((double)sDr.X + (((double)diffCnt) * 0.5));
					}

					var ssegmentPositionRow2=from sq in nSegmentPositonDt where sq.markValue==sDr.markValue select sq;
					var bsegmentPositionRow2=from sq in nSegmentPositonDt where sq.markValue==bDr.markValue select sq;
					break;
			}
		}



		//判定対象の切り出し
		//ピーク値を各セグメントに当てはめる
		private List<segmentPosition> getSegmentPositionDt4_Test(SortedList<digitalMarkHistgramDirection, List<peak>> peakXYList, SortedList<digitalMarkDirection, List<DataRow>> markUnitXYList, List<histSearchArea> histSearchAreaList, List<segmentPosition> segmentPositionList, digitalMarkDirection sheetDir,
																												int bmpWidth, int bmpHeight,
																												float horizontalResolution, float verticalResolution,
																												LocationAdjuster locationAdjuster,
																												int Angle) {
			// Turns band peaks into segment entries: for each band it decides which bar
			// orientation and labels it may fill and how many, matches each peak to the nearest
			// unit within a tolerance, and finally adds units left without an entry at their
			// planned position.
			List<segmentPosition> retSegmentPositon = new List<segmentPosition>();
			// n numbers the peaks across all bands and then the fallback entries; it becomes each
			// entry's No, which reJudgeValue orders by.
			int n = 0;
			//ヒストグラム分ループ
			for (int j = 0; !(j > peakXYList.Count - 1); j++) {
				// Bands are visited in the SortedList's key order, that is by the enum value of
				// digitalMarkHistgramDirection.
				digitalMarkHistgramDirection tmpKey = peakXYList.Keys[j];
				digitalMarkDirection tmpMarkDir = digitalMarkDirection.タテ棒;
				List<string> targetMarkValue = new List<string>();
				// dispMoveLimit is how many segments a band may fill before its remaining peaks
				// are ignored; it stays 0 for band and sheet pairs the switch does not name.
				int dispMoveLimit = 0;

				//シートの方向によって
                switch (sheetDir) {
                    // タテ棒 sheet: the full band may fill three タテ棒 bars (1, 4, 7); each half band
                    // may fill two ヨコ棒 bars, with the other half's pair blocked beforehand, and
                    // Angle 90 swaps which pair each half blocks.
                    case digitalMarkDirection.タテ棒:
                        switch (tmpKey) {
                            case digitalMarkHistgramDirection.Y軸方向:
                            case digitalMarkHistgramDirection.Y軸方向右半分:
                            case digitalMarkHistgramDirection.X軸方向:
                                tmpMarkDir = digitalMarkDirection.タテ棒;
                                //3つ取得する
                                dispMoveLimit = 3;
                                break;
                            case digitalMarkHistgramDirection.X軸方向下半分:
                                tmpMarkDir = digitalMarkDirection.ヨコ棒;
                                dispMoveLimit = 2;
                                break;
                            case digitalMarkHistgramDirection.X軸方向上半分:
                                tmpMarkDir = digitalMarkDirection.ヨコ棒;
                                if (Angle == 90) {
                                    targetMarkValue.Add("2");
                                    targetMarkValue.Add("3");
                                } else {
                                    targetMarkValue.Add("5");
                                    targetMarkValue.Add("6");
                                }
                                dispMoveLimit = 2;
                                break;
                            case digitalMarkHistgramDirection.Y軸方向左半分:
                                tmpMarkDir = digitalMarkDirection.ヨコ棒;
                                if (Angle == 90) {
                                    targetMarkValue.Add("5");
                                    targetMarkValue.Add("6");
                                } else {
                                    targetMarkValue.Add("2");
                                    targetMarkValue.Add("3");
                                }
                                dispMoveLimit = 2;
                                break;
                        }
						break;
					// ヨコ棒 sheet: the full band may fill three ヨコ棒 bars (1, 4, 7); Y軸方向右半分 may fill
					// only 2 or 3, since 5 and 6 are blocked, and X軸方向 only 5 or 6.
					case digitalMarkDirection.ヨコ棒:
						switch (tmpKey) {
							case digitalMarkHistgramDirection.X軸方向下半分:
								tmpMarkDir = digitalMarkDirection.ヨコ棒;
								//3つ取得する
								dispMoveLimit = 3;
								break;
							case digitalMarkHistgramDirection.Y軸方向右半分:
								tmpMarkDir = digitalMarkDirection.タテ棒;
								targetMarkValue.Add("5");
								targetMarkValue.Add("6");
								dispMoveLimit = 2;
								break;
							case digitalMarkHistgramDirection.X軸方向:
								tmpMarkDir = digitalMarkDirection.タテ棒;
								targetMarkValue.Add("2");
								targetMarkValue.Add("3");
								dispMoveLimit = 2;
								break;
						}
						break;
				}


				//現在の判定モジュールの位置をmm=>pixcel換算
				int printDscX = 0; int printDscY = 0;
				//histgramをとる際に始端座標をpixel座標に変えたものを保持しておく
				var DaDR=from des in histSearchAreaList where des.dmHistDir==(int)tmpKey select des;
				// The band's sX and sY turn a peak's band-relative x back into a bitmap column or
				// row; with no band of this key they stay 0.
				if (DaDR.Count() > 0) {
					printDscX = (DaDR.First().sX);
					printDscY = DaDR.First().sY;
				}
				//判定モジュール上のピーク
				List<peak> peakDataTable = peakXYList[tmpKey];
				//判定モジュール上の子枠
				List<DataRow> markUnitDataRow = markUnitXYList[tmpMarkDir];
				//ピークからの距離がbaseWより小さい子枠のみ候補とする
				double baseW = 0.0;
				// baseW is 0.7 of the unit's height (ヨコ棒 bars) or width (タテ棒 bars) in pixels,
				// taken from the first unit of that orientation; a peak only matches units closer
				// than this. Example: a unit 10 pixels wide gives 7, so a unit 6 pixels from the
				// peak qualifies and one 8 away does not.
				switch (sheetDir) {
					case digitalMarkDirection.タテ棒:
						switch (tmpMarkDir) {
							case digitalMarkDirection.ヨコ棒:
								baseW = ImageControler.ConvertMillimeterToPixel(markUnitDataRow[0].Field<double>("height"), verticalResolution) * 0.7;
								break;
							case digitalMarkDirection.タテ棒:
								baseW = ImageControler.ConvertMillimeterToPixel(markUnitDataRow[0].Field<double>("width"), horizontalResolution) * 0.7;
								break;
						}
						break;
					case digitalMarkDirection.ヨコ棒:
						switch (tmpMarkDir) {
							case digitalMarkDirection.ヨコ棒:
								baseW = ImageControler.ConvertMillimeterToPixel(markUnitDataRow[0].Field<double>("height"), verticalResolution) * 0.7;
								break;
							case digitalMarkDirection.タテ棒:
								baseW = ImageControler.ConvertMillimeterToPixel(markUnitDataRow[0].Field<double>("width"), horizontalResolution) * 0.7;
								break;
						}
						break;
				}
				//各ピーク分ループ
				if (peakDataTable != null && peakDataTable.Count > 0) {
					// Holds the candidates for one peak at a time; it is cleared after each peak.
					var tmpSegmentPositionSQ = new List<segmentPosition>();
					int fixCnt = 0;
					for (int i = 0; !(i > peakDataTable.Count - 1); i++) {
						//ピークの座標
						int targetXY = 0;
						//取得したピークの補正タイプを取得
						string fixFlag = peakDataTable[i].fixFlag;

						switch (tmpMarkDir) {
							case digitalMarkDirection.タテ棒:
								// peak.x counts from 1 at the column after sX, so x + sX + 1 is
								// the strip's centre column plus one, and the later targetXY - 1 +
								// 0.5 returns to the middle of that column. Example: sX 100 and
								// peak x 5 give targetXY 106 and a centre at 105.5 pixels.
								targetXY = Convert.ToInt32(peakDataTable[i].x) + printDscX + 1;
								break;

							case digitalMarkDirection.ヨコ棒:
								targetXY = Convert.ToInt32(peakDataTable[i].x) + printDscY + 1;
								break;

						}
						//判定モジュール上の子枠の数分ループ（後ろから）
						for (int k = markUnitDataRow.Count - 1; !(k < 0); k--) {
							// Units are visited from last to first, so among equal distances the
							// later unit in the list comes first after the stable sort below.
							DataRow markunit = markUnitDataRow[k];
							//すでに引っかかっていたら、対象外
							bool targetFlag = false;
							// Labels already filled by this band, or blocked for it from the
							// start, are skipped.
							for (int t = 0; !(t > targetMarkValue.Count - 1); t++) {
								string targetValue = targetMarkValue[t];
								if (markunit.Field<string>("markValue") == targetValue) {
									targetFlag = true;
								}
							}
							if (!targetFlag) {
								RectangleF adjustRect = locationAdjuster.Adjust(new RectangleF((float)markunit.Field<double>("x"),
																																(float)markunit.Field<double>("y"),
																																(float)markunit.Field<double>("width"),
																																(float)markunit.Field<double>("height")));

								int eachPosition = 0;
								double disp2Cnt = 0;

								// eachPosition is the signed pixel distance from the unit's
								// planned edge to the peak across the bar, and disp2Cnt the
								// distance along the bar between band start and unit. For ヨコ棒 bars
								// the unit's Y is flipped with bmpHeight - y - 1 because band rows
								// count from the bitmap's bottom.
								switch (tmpMarkDir) {
									case digitalMarkDirection.タテ棒:
										int tmpPositionX = Convert.ToInt32(ImageControler.ConvertMillimeterToPixel((double)adjustRect.X, horizontalResolution));
										eachPosition = targetXY - tmpPositionX;
										disp2Cnt = printDscY - (bmpHeight - (Convert.ToInt32(ImageControler.ConvertMillimeterToPixel((double)adjustRect.Y, verticalResolution))) - 1);
										break;

									case digitalMarkDirection.ヨコ棒:
										int tenpPositionY = bmpHeight - (Convert.ToInt32(ImageControler.ConvertMillimeterToPixel((double)adjustRect.Y, verticalResolution))) - 1;
										eachPosition = tenpPositionY - targetXY;
										disp2Cnt = printDscX - (Convert.ToInt32(ImageControler.ConvertMillimeterToPixel((double)adjustRect.X, horizontalResolution)));
										break;
								}

								//ベースラインからのずれ量
								int disp = Math.Abs(eachPosition);
								int disp2 = Math.Abs(Convert.ToInt32(disp2Cnt));

								var candidateRect = new segmentPosition {
									markValue = markunit.Field<string>("markValue"),
									move = eachPosition,
									disp = disp,		   //ベースラインからのズレ
									disp2 = disp2,
									X = adjustRect.X,
									Y = adjustRect.Y,
									W = adjustRect.Width,
									H = adjustRect.Height,
									FindPeakFlag = fixFlag
								};
								tmpSegmentPositionSQ.Add(candidateRect);
							}
						}

						//ずれの小さい順に候補を並べる
						var orderdSegmentPositionSQ = from sp in tmpSegmentPositionSQ
													  where sp.disp < baseW
													  orderby sp.disp
													  select sp;
						// Candidates are tried from nearest to farthest; the first one that passes
						// the check against the previous area is taken and the rest dropped, so
						// each peak fills at most one segment.
						foreach (var markunitSQ in orderdSegmentPositionSQ) {
							var outRect = new segmentPosition();
							string nowMarkValue = markunitSQ.markValue;
							int nowDisp = markunitSQ.disp;
							outRect.markValue = nowMarkValue;
							// fixFlag decides the new position: "True" puts the bar at the peak,
							// "doubt" halfway between peak and planned position, anything else
							// keeps the planned position. Example: a peak at 12.0 and a planned X
							// of 11.0 give 12.0, 11.5 or 11.0.
							switch (tmpMarkDir) {
								case digitalMarkDirection.タテ棒:
									if (fixFlag == true.ToString()) {
										outRect.X = ImageControler.ConvertPixelToMillimeter(targetXY - 1 + 0.5, horizontalResolution);
									} else if (fixFlag == "doubt") {
										outRect.X = (ImageControler.ConvertPixelToMillimeter(targetXY - 1 + 0.5, horizontalResolution) + markunitSQ.X) * 0.5;
									} else {
										outRect.X = markunitSQ.X;
									}
									outRect.Y = markunitSQ.Y;
									break;
								case digitalMarkDirection.ヨコ棒:
									outRect.X = markunitSQ.X;
									if (fixFlag == true.ToString()) {
										// Band rows count from the bottom, so the peak row is
										// turned back into a top-down value with bmpHeight -
										// targetXY - 1 + 0.5 before conversion.
										outRect.Y = ImageControler.ConvertPixelToMillimeter(bmpHeight - targetXY - 1 + 0.5, verticalResolution);
									} else if (fixFlag == "doubt") {
										outRect.Y = (ImageControler.ConvertPixelToMillimeter(bmpHeight - targetXY - 1 + 0.5, verticalResolution) + markunitSQ.Y) * 0.5;
									} else {
										outRect.Y = markunitSQ.Y;
									}
									break;
							}
							outRect.W = markunitSQ.W;
							outRect.H = markunitSQ.H;
							outRect.move = markunitSQ.move;
							outRect.disp = nowDisp;
							outRect.dmDir = (int)tmpMarkDir;
							outRect.No = n;
							outRect.FindPeakFlag = markunitSQ.FindPeakFlag;

							//ほけんだんの処理
							bool CancelFlag = false;
							// Only for 2 and 5, and only from the second mark area on: the
							// candidate is compared with the previous area's 3 or 6. In a column
							// band it is cancelled if its X, less 0.4 when it is "doubt", falls
							// below the previous X plus 0.4 when that was "doubt". Example:
							// previous 3 at 12.0 ("True") and candidate 2 at 11.8 ("doubt") give
							// 11.4 < 12.0, so the next candidate is tried.
							if (segmentPositionList!=null && segmentPositionList.Count()>0 && (nowMarkValue == "2" || nowMarkValue == "5")) {
								string lastMarkVal = "";
								switch (nowMarkValue) {
									case "2":
										lastMarkVal = "3";
										break;
									case "5":
										lastMarkVal = "6";
										break;
								}
								//前回のセグメントでの位置
								var lastmarkValueDtSQ = from lastSp in segmentPositionList where lastSp.markValue == lastMarkVal select lastSp;

								// The check runs only when the previous area holds exactly one
								// entry with that label.
								if (lastmarkValueDtSQ.Count() == 1) {
									string beforeFindPeakFlag = lastmarkValueDtSQ.First().FindPeakFlag;
									double beforeReset = 0.0;
									if (beforeFindPeakFlag == "doubt") {
										beforeReset = 0.4;
									}
									double afterReset = 0.0;
									if (markunitSQ.FindPeakFlag == "doubt") {
										afterReset = 0.4;
									}

									double setItenbefore = 0;
									double setItenafter = 0;
									switch (tmpKey) {
										case digitalMarkHistgramDirection.Y軸方向:
										case digitalMarkHistgramDirection.Y軸方向右半分:
										case digitalMarkHistgramDirection.X軸方向:
											setItenbefore = (double)lastmarkValueDtSQ.First().X + beforeReset;
											setItenafter = outRect.X - afterReset;

											if (setItenafter < setItenbefore) {
												CancelFlag = true;
											}
											break;

										// Row bands compare Y with a 0.5 margin on each side; at
										// Angle 90 the candidate is cancelled when it lies beyond
										// the previous value, at other angles when it lies before
										// it. Example at angle 0: previous 6 at Y 20.0 and
										// candidate 5 at Y 20.6, both "True", give 20.1 < 20.5, so
										// it is cancelled.
										case digitalMarkHistgramDirection.X軸方向下半分:
										case digitalMarkHistgramDirection.X軸方向上半分:
										case digitalMarkHistgramDirection.Y軸方向左半分:
											//ずれる前のY座標+0.5セル後ろまで
											setItenbefore = (double)lastmarkValueDtSQ.First().Y + 0.5 + beforeReset;
											//ずれた座標が0.5セルの所より後ろになったらだめ
											setItenafter = outRect.Y - 0.5 - afterReset;

                                            if (Angle == 90 && setItenafter > setItenbefore) {
                                                CancelFlag = true;
                                            } else if (Angle != 90 && setItenafter < setItenbefore) {
                                                CancelFlag = true;
                                            } else {
                                            }
											break;
									}
								}
							}
							//ほけんだんの処理


							if (!CancelFlag) {
								// Adding the label to targetMarkValue keeps later peaks of this
								// band from filling the same segment.
								targetMarkValue.Add(outRect.markValue);
								retSegmentPositon.Add(outRect);
								fixCnt++;
								break;
							}
						}

						// n and the candidate list advance for each peak whether or not a segment
						// was filled.
						n++;
						tmpSegmentPositionSQ.Clear();
                        // Stops reading this band's peaks once its quota is filled; a band that
                        // fills fewer simply runs out of peaks.
                        if (dispMoveLimit == fixCnt) {
							break;
						}
					}
				}
			}

			//取れなかったセグメント分を元の位置で追加
			if (retSegmentPositon.Count < 7) {
				// With fewer than seven entries, every unit of either orientation without one is
				// added at its adjusted planned position with FindPeakFlag "False" and move and
				// disp 0, so the later lookups by label find these units.
				for (int markUnitXYListIndex = 0; !(markUnitXYListIndex > markUnitXYList.Count - 1); markUnitXYListIndex++) {
					var tmpDigitalMarkDirection = markUnitXYList.Keys[markUnitXYListIndex];
					var markUnitRow = markUnitXYList[tmpDigitalMarkDirection];
					foreach (DataRow markUnitDr in markUnitRow) {
						var noSets = from sp in retSegmentPositon
									 where sp.markValue == markUnitDr.Field<string>("markValue")
									 orderby sp.disp
									 select sp;
						if (noSets.Count() == 0) {
							RectangleF adjustRect = locationAdjuster.Adjust(new RectangleF((float)markUnitDr.Field<double>("x"), (float)markUnitDr.Field<double>("y"),
																									(float)markUnitDr.Field<double>("width"), (float)markUnitDr.Field<double>("height")));
							segmentPosition nSqSet = new segmentPosition {
								markValue = markUnitDr.Field<string>("markValue"),
								X = adjustRect.X,
								Y = adjustRect.Y,
								W = adjustRect.Width,
								H = adjustRect.Height,
								move=0,
								disp=0,
								dmDir=(int)tmpDigitalMarkDirection,
								No=n,
								FindPeakFlag=false.ToString()
							};
							retSegmentPositon.Add(nSqSet);
							n++;
						}
					}

				}
			}

			return retSegmentPositon;
		}


		//判定対象の切り出し
		//ピーク値を各セグメントに当てはめる
		public DataTable getSegmentPositionDt4(SortedList<digitalMarkHistgramDirection, DataTable> peakXYList, SortedList<digitalMarkDirection, List<DataRow>> markUnitXYList, DataTable xyIntDt, DataTable lastPeakXYDt, digitalMarkDirection sheetDir,
																												int bmpWidth, int bmpHeight,
																												float horizontalResolution, float verticalResolution,
																												LocationAdjuster locationAdjuster,
																												int Angle) {
			// DataTable counterpart of getSegmentPositionDt4_Test with wider tolerances: baseW is
			// 1.5 times the unit size on a タテ棒 sheet and 1.3 (ヨコ棒 bars) or 0.8 (タテ棒 bars) on a ヨコ棒
			// sheet; units are visited first to last and candidates are filtered through a
			// DataView.
			DataTable segmentPositionDt = new DataTable();

			// disp, move and dmDir are Int16 columns, which fixSegmentPosition reads back with
			// Field<Int16>.
			string[,] tableColumn = { { "markValue", "System.String" },
													{ "disp", "System.Int16" },
													{ "disp2", "System.Double" },
													{ "move", "System.Int16" },
													{ "dmDir", "System.Int16" },
													{ "X", "System.Double" },
													{ "Y", "System.Double" },
													{ "W", "System.Double" },
													{ "H", "System.Double" },
														{"FindPeakFlag","System.String" },
														{"segValue","System.Double" }};
			segmentPositionDt = Core.DataTableControler.createDtAndAddColumn(tableColumn);
			int n = 0;
			//ヒストグラム分ループ
			for (int j = 0; !(j > peakXYList.Count - 1); j++) {
				digitalMarkHistgramDirection tmpKey = peakXYList.Keys[j];
				digitalMarkDirection tmpMarkDir = digitalMarkDirection.タテ棒;
				List<string> targetMarkValue = new List<string>();
				int dispMoveLimit = 0;


				switch (sheetDir) {
					case digitalMarkDirection.タテ棒:
						switch (tmpKey) {
							case digitalMarkHistgramDirection.Y軸方向:
							case digitalMarkHistgramDirection.Y軸方向右半分:
							case digitalMarkHistgramDirection.X軸方向:
								tmpMarkDir = digitalMarkDirection.タテ棒;
								//3つ取得する
								dispMoveLimit = 3;
								break;
							case digitalMarkHistgramDirection.X軸方向下半分:
								tmpMarkDir = digitalMarkDirection.ヨコ棒;
								dispMoveLimit = 2;
								break;
							case digitalMarkHistgramDirection.X軸方向上半分:
								tmpMarkDir = digitalMarkDirection.ヨコ棒;
								if(Angle==90){
									targetMarkValue.Add("2");
									targetMarkValue.Add("3");
								}else{
									targetMarkValue.Add("5");
									targetMarkValue.Add("6");
								}

								dispMoveLimit = 2;
								break;
							case digitalMarkHistgramDirection.Y軸方向左半分:
								tmpMarkDir = digitalMarkDirection.ヨコ棒;
								if(Angle==90){
									targetMarkValue.Add("5");
									targetMarkValue.Add("6");
								}else{
									targetMarkValue.Add("2");
									targetMarkValue.Add("3");
								}

								dispMoveLimit = 2;
								break;
						}
						break;
					case digitalMarkDirection.ヨコ棒:
						switch (tmpKey) {
							case digitalMarkHistgramDirection.X軸方向下半分:
								tmpMarkDir = digitalMarkDirection.ヨコ棒;
								//3つ取得する
								dispMoveLimit = 3;
								break;
							case digitalMarkHistgramDirection.Y軸方向右半分:
								tmpMarkDir = digitalMarkDirection.タテ棒;
								targetMarkValue.Add("5");
								targetMarkValue.Add("6");
								dispMoveLimit = 2;
								break;
							case digitalMarkHistgramDirection.X軸方向:
								tmpMarkDir = digitalMarkDirection.タテ棒;
								targetMarkValue.Add("2");
								targetMarkValue.Add("3");
								dispMoveLimit = 2;
								break;
						}
						break;
				}


				//現在の判定モジュールの位置をmm=>pixcel換算
				int printDscX = 0; int printDscY = 0;
				//histgramをとる際に始端座標をpixel座標に変えたものを保持しておく
				DataView DaDv = new DataView(xyIntDt, "[dmHistDir] = " + ((int)tmpKey).ToString(), "", DataViewRowState.CurrentRows);
				DataTable DaDt = DaDv.ToTable();
				// The rows of xyIntDt come from getHistSearchAreaDt and hold sX and sY as Int16.
				if (DaDt.Rows.Count > 0) {
					printDscX = DaDt.Rows[0].Field<Int16>("sX");
					printDscY = DaDt.Rows[0].Field<Int16>("sY");
				}
				//判定モジュール上のピーク
				DataTable peakDataTable = peakXYList[tmpKey];
				//判定モジュール上の子枠
				List<DataRow> markUnitDataRow = markUnitXYList[tmpMarkDir];
				double baseW = 0.0;
				switch (sheetDir) {
					case digitalMarkDirection.タテ棒:
						switch (tmpMarkDir) {
							case digitalMarkDirection.ヨコ棒:
								baseW = ImageControler.ConvertMillimeterToPixel(markUnitDataRow[0].Field<double>("height"), verticalResolution) * 1.5;
								break;
							case digitalMarkDirection.タテ棒:
								baseW = ImageControler.ConvertMillimeterToPixel(markUnitDataRow[0].Field<double>("width"), horizontalResolution) * 1.5;
								break;
						}
						break;
					case digitalMarkDirection.ヨコ棒:
						switch (tmpMarkDir) {
							case digitalMarkDirection.ヨコ棒:
								baseW = ImageControler.ConvertMillimeterToPixel(markUnitDataRow[0].Field<double>("height"), verticalResolution) * 1.3;
								break;
							case digitalMarkDirection.タテ棒:
								baseW = ImageControler.ConvertMillimeterToPixel(markUnitDataRow[0].Field<double>("width"), horizontalResolution) * 0.8;
								break;
						}
						break;
				}
				//各ピーク分ループ
				if (peakDataTable != null && peakDataTable.Rows.Count > 0) {
					//候補の一時格納用
					DataTable tmpSegmentPositionDt = new DataTable();
					tmpSegmentPositionDt = DataTableControler.createDtAndAddColumn(tableColumn);

					int fixCnt = 0;
					for (int i = 0; !(i > peakDataTable.Rows.Count - 1); i++) {
						//ピークの座標
						int targetXY = 0;
						//取得したピークの補正タイプを取得
						string fixFlag = peakDataTable.Rows[i].Field<string>("fixFlag");

						switch (tmpMarkDir) {
							case digitalMarkDirection.タテ棒:
								targetXY = Convert.ToInt32(peakDataTable.Rows[i].Field<short>("x")) + printDscX + 1;
								break;

							case digitalMarkDirection.ヨコ棒:
								targetXY = Convert.ToInt32(peakDataTable.Rows[i].Field<short>("x")) + printDscY + 1;
								break;

						}
						//判定モジュール上の子枠の数分ループ
						for (int k = 0; !(k > markUnitDataRow.Count - 1); k++) {
							DataRow markunit = markUnitDataRow[k];
							//すでに引っかかっていたら、対象外
							bool targetFlag = false;
							for (int t = 0; !(t > targetMarkValue.Count - 1); t++) {
								string targetValue = targetMarkValue[t];
								if (markunit.Field<string>("markValue") == targetValue) {
									targetFlag = true;
								}
							}
							if (!targetFlag) {
								RectangleF adjustRect = locationAdjuster.Adjust(new RectangleF((float)markunit.Field<double>("x"),
																																(float)markunit.Field<double>("y"),
																																(float)markunit.Field<double>("width"),
																																(float)markunit.Field<double>("height")));

								int eachPosition = 0;
								double disp2Cnt = 0;

								switch (tmpMarkDir) {
									case digitalMarkDirection.タテ棒:
										int tmpPositionX = Convert.ToInt32(ImageControler.ConvertMillimeterToPixel((double)adjustRect.X, horizontalResolution));
										eachPosition = targetXY - tmpPositionX;
										disp2Cnt = printDscY - (bmpHeight - (Convert.ToInt32(ImageControler.ConvertMillimeterToPixel((double)adjustRect.Y, verticalResolution))) - 1);
										break;

									case digitalMarkDirection.ヨコ棒:
										int tenpPositionY = bmpHeight - (Convert.ToInt32(ImageControler.ConvertMillimeterToPixel((double)adjustRect.Y, verticalResolution))) - 1;
										eachPosition = tenpPositionY - targetXY;
										disp2Cnt = printDscX - (Convert.ToInt32(ImageControler.ConvertMillimeterToPixel((double)adjustRect.X, horizontalResolution)));
										break;
								}

								//ベースラインからのずれ量
								int disp = Math.Abs(eachPosition);
								int disp2 = Math.Abs(Convert.ToInt32(disp2Cnt));

								DataRow otherDrWithNo = tmpSegmentPositionDt.NewRow();
								otherDrWithNo["markValue"] = markunit.Field<string>("markValue");
								otherDrWithNo["move"] = eachPosition;
								otherDrWithNo["disp"] = disp;		   //ベースラインからのズレ
								otherDrWithNo["disp2"] = disp2;
								otherDrWithNo["X"] = adjustRect.X;
								otherDrWithNo["Y"] = adjustRect.Y;
								otherDrWithNo["W"] = adjustRect.Width;
								otherDrWithNo["H"] = adjustRect.Height;
								otherDrWithNo["FindPeakFlag"] = fixFlag;
								tmpSegmentPositionDt.Rows.Add(otherDrWithNo);
							}
						}

						//ずれの小さい順に候補を並べる
						DataView candidateDv = new DataView(tmpSegmentPositionDt, "[disp] < " + baseW.ToString(), "disp ASC", DataViewRowState.CurrentRows);
						DataTable candidateDt = candidateDv.ToTable();
						// Candidates run from nearest to farthest as the DataView sorted them.
						for (int c = 0; !(c > candidateDt.Rows.Count - 1); c++) {
							DataRow increDskewResult = segmentPositionDt.NewRow();
							string nowMarkValue = candidateDt.Rows[c].Field<string>("markValue");
							int nowDisp = candidateDt.Rows[c].Field<Int16>("disp");
							increDskewResult["markValue"] = nowMarkValue;
							switch (tmpMarkDir) {
								case digitalMarkDirection.タテ棒:
									if (fixFlag == true.ToString()) {
										increDskewResult["X"] = ImageControler.ConvertPixelToMillimeter(targetXY - 1 + 0.5, horizontalResolution);
									} else if (fixFlag == "doubt") {
										increDskewResult["X"] = (ImageControler.ConvertPixelToMillimeter(targetXY - 1 + 0.5, horizontalResolution) + candidateDt.Rows[c].Field<double>("X")) / 2d;
									} else {
										increDskewResult["X"] = candidateDt.Rows[c].Field<double>("X");
									}
									increDskewResult["Y"] = candidateDt.Rows[0].Field<double>("Y");
									break;
								case digitalMarkDirection.ヨコ棒:
									increDskewResult["X"] = candidateDt.Rows[c].Field<double>("X");
									if (fixFlag == true.ToString()) {
										increDskewResult["Y"] = ImageControler.ConvertPixelToMillimeter(bmpHeight - targetXY - 1 + 0.5, verticalResolution);
									} else if (fixFlag == "doubt") {
										increDskewResult["Y"] = (ImageControler.ConvertPixelToMillimeter(bmpHeight - targetXY - 1 + 0.5, verticalResolution) + candidateDt.Rows[0].Field<double>("Y")) / 2d;
									} else {
										increDskewResult["Y"] = candidateDt.Rows[0].Field<double>("Y");
									}
									break;
							}
							increDskewResult["W"] = (double)candidateDt.Rows[0]["W"];
							increDskewResult["H"] = (double)candidateDt.Rows[0]["H"];
							increDskewResult["move"] = candidateDt.Rows[0].Field<Int16>("move");
							increDskewResult["disp"] = nowDisp;
							increDskewResult["dmDir"] = (int)tmpMarkDir;
							increDskewResult["No"] = n;
							increDskewResult["FindPeakFlag"] = (string)candidateDt.Rows[0]["FindPeakFlag"];

							//ほけんだんの処理
							bool CancelFlag = false;
							// The same check against the previous area's 3 or 6 as in
							// getSegmentPositionDt4_Test, reading the previous entry through a
							// DataView filter on markValue.
							if (lastPeakXYDt != null && lastPeakXYDt.Rows.Count > 0 && (nowMarkValue == "2" || nowMarkValue == "5")) {
								string ng = "";
								switch (nowMarkValue) {
									case "2":
										ng = "3";
										break;
									case "5":
										ng = "6";
										break;

								}
								//前回のセグメントでの位置
								StringBuilder ssb = new StringBuilder();
								ssb.Append("[");
								ssb.Append("markValue");
								ssb.Append("] = '");
								ssb.Append(ng);
								ssb.Append("' ");
								DataView ngDv = new DataView(lastPeakXYDt, ssb.ToString(), "", DataViewRowState.CurrentRows);

								if (ngDv.Count == 1) {
									string beforeFindPeakFlag = (string)ngDv[0]["FindPeakFlag"];
									double beforeReset = 0.0;
									if (beforeFindPeakFlag == "doubt") {
										beforeReset = 0.4;
									}
									double afterReset = 0.0;
									if (candidateDt.Rows[0].Field<string>("FindPeakFlag") == "doubt") {
										afterReset = 0.4;
									}

									double setItenbefore = 0;
									double setItenafter = 0;
									switch (tmpKey) {
										case digitalMarkHistgramDirection.Y軸方向:
										case digitalMarkHistgramDirection.Y軸方向右半分:
										case digitalMarkHistgramDirection.X軸方向:
											setItenbefore = (double)ngDv[0]["X"] + beforeReset;
											setItenafter = (double)increDskewResult["X"] - afterReset;

											if (setItenafter < setItenbefore) {
												CancelFlag = true;
											}

											break;

										case digitalMarkHistgramDirection.X軸方向下半分:
										case digitalMarkHistgramDirection.X軸方向上半分:
										case digitalMarkHistgramDirection.Y軸方向左半分:
											//ずれる前のY座標+0.5セル後ろまで
											setItenbefore = (double)ngDv[0]["Y"] + 0.5 + beforeReset;
											//ずれた座標が0.5セルの所より後ろになったらだめ
											setItenafter = (double)increDskewResult["Y"] - 0.5 - afterReset;

                                            if (Angle == 90 && setItenafter > setItenbefore) {
                                                CancelFlag = true;
                                            } else if (Angle != 90 && setItenafter < setItenbefore) {
                                                CancelFlag = true;
                                            } else {
                                            }
											break;
									}
								}
							}
							//ほけんだんの処理


							if (!CancelFlag) {
								targetMarkValue.Add(increDskewResult.Field<string>("markValue"));
								segmentPositionDt.Rows.Add(increDskewResult);
								fixCnt++;
								break;
							}
						}

						n++;
						tmpSegmentPositionDt.Rows.Clear();
						if (dispMoveLimit == fixCnt) {
							break;
						}
					}
				}
			}

			//取れなかったセグメント分を元の位置で追加
			if (segmentPositionDt.Rows.Count < 7) {
				// The same fallback as the list version: units without an entry are added at their
				// planned position with FindPeakFlag "False".
				for (int markUnitXYListIndex = 0; !(markUnitXYListIndex > markUnitXYList.Count - 1); markUnitXYListIndex++) {
					digitalMarkDirection tmpDigitalMarkDirection = markUnitXYList.Keys[markUnitXYListIndex];
					List<DataRow> markUnitRow = markUnitXYList[tmpDigitalMarkDirection];
					for (int k = 0; !(k > markUnitRow.Count - 1); k++) {
						DataRow markUnitDr = markUnitRow[k];
						StringBuilder sb = new StringBuilder();
						sb.Append("markValue = '");
						sb.Append(markUnitDr.Field<string>("markValue"));
						sb.Append("' ");
						DataView dv = new DataView(segmentPositionDt, sb.ToString(), "", DataViewRowState.CurrentRows);
						DataTable dt = dv.ToTable();
						if (dt.Rows.Count == 0) {
							DataRow nDr = segmentPositionDt.NewRow();
							RectangleF adjustRect = locationAdjuster.Adjust(new RectangleF((float)markUnitDr.Field<double>("x"), (float)markUnitDr.Field<double>("y"),
																									(float)markUnitDr.Field<double>("width"), (float)markUnitDr.Field<double>("height")));
							nDr["markValue"] = markUnitDr.Field<string>("markValue");
							nDr["X"] = adjustRect.X;
							nDr["Y"] = adjustRect.Y;
							nDr["W"] = adjustRect.Width;
							nDr["H"] = adjustRect.Height;
							nDr["move"] = 0;
							nDr["disp"] = 0;
							nDr["dmDir"] = (int)tmpDigitalMarkDirection;
							nDr["No"] = n;
							nDr["FindPeakFlag"] = false.ToString();
							segmentPositionDt.Rows.Add(nDr);

							n++;
						}

					}

				}
			}

			return segmentPositionDt;
		}

		//ヒストグラムのピークになっているx座標を入れ込む（ファジー補正一回目）
		public SortedList<digitalMarkHistgramDirection, DataTable> getHistGramPeakXYList(
			SortedList<digitalMarkHistgramDirection,
			int[]> histList,
			digitalMarkDirection sheetDirection,
			SortedList<digitalMarkDirection, List<DataRow>> DataRowXYList,
			SortedList<digitalMarkHistgramDirection, double> midHistList,
			float horizontalResolution, float verticalResolution) {
			// Finds local maxima in each raw histogram, then keeps the highest ones that clear a
			// threshold derived from the band's median and lie far enough from the peaks already
			// kept.
			SortedList<digitalMarkHistgramDirection, DataTable> retPeakXYList = new SortedList<digitalMarkHistgramDirection, DataTable>();
			for (int i = 0; !(i > histList.Count - 1); i++) {
				digitalMarkHistgramDirection key = histList.Keys[i];
				digitalMarkDirection tDir = digitalMarkDirection.タテ棒;
				// senCnt is how many peaks a band may keep (4 or 3 below), baseW the least pixel
				// distance between kept peaks (half a unit), and senbaba the height threshold.
				int senCnt = 0;// t枠
				List<DataRow> markUnitXYList = new List<DataRow>();
				double senbaba = 0;
				double baseW = 0;
				//ヒストグラムごとに比較する下限値を変更する
				List<DataRow>  wList = new List<DataRow>();

				switch (sheetDirection) {

					case digitalMarkDirection.タテ棒:

						switch (key) {
							case digitalMarkHistgramDirection.Y軸方向:
								tDir = digitalMarkDirection.ヨコ棒;
								senCnt = 4;//子枠の数
								wList = DataRowXYList[digitalMarkDirection.ヨコ棒];
								baseW = ImageControler.ConvertMillimeterToPixel(wList[0].Field<double>("width"), horizontalResolution) * 0.5;
								senbaba = 1000;
								// senbaba is 1000 unless the band's median exceeds 300, in which
								// case it is the median plus 750; a median of 400 gives 1150.
								if (midHistList[key] > 300) {
									senbaba = midHistList[key];
									senbaba += (double)750;
								}

								markUnitXYList = DataRowXYList[tDir];
								break;

							case digitalMarkHistgramDirection.Y軸方向右半分:
							case digitalMarkHistgramDirection.X軸方向:
								tDir = digitalMarkDirection.タテ棒;
								senCnt = 3;//子枠の数
								wList = DataRowXYList[digitalMarkDirection.タテ棒];
								baseW = ImageControler.ConvertMillimeterToPixel(wList[0].Field<double>("width"), horizontalResolution) * 0.5;
								wList = DataRowXYList[digitalMarkDirection.タテ棒];
								// Bands set to three peaks use 600, or the median plus 400 when
								// the median exceeds 250.
								senbaba = 600;
								if (midHistList[key] > 250) {
									senbaba = midHistList[key];
									senbaba += (double)400;
								}
								markUnitXYList = DataRowXYList[tDir];
								break;
							case digitalMarkHistgramDirection.X軸方向下半分:
								tDir = digitalMarkDirection.ヨコ棒;
								senCnt = 4;//子枠の数
								wList = DataRowXYList[digitalMarkDirection.ヨコ棒];
								baseW = ImageControler.ConvertMillimeterToPixel(wList[0].Field<double>("width"), verticalResolution) * 0.5;
								senbaba = 1000;
								if (midHistList[key] > 300) {
									senbaba = midHistList[key];
									senbaba += (double)750;
								}
								markUnitXYList = DataRowXYList[tDir];
								break;

							case digitalMarkHistgramDirection.X軸方向上半分:
							case digitalMarkHistgramDirection.Y軸方向左半分:
								tDir = digitalMarkDirection.タテ棒;
								senCnt = 3;//子枠の数
								wList = DataRowXYList[digitalMarkDirection.タテ棒];
								baseW = ImageControler.ConvertMillimeterToPixel(wList[0].Field<double>("width"), verticalResolution) * 0.5;
								senbaba = 600;
								if (midHistList[key] > 250) {
									senbaba = midHistList[key];
									senbaba += (double)400;
								}
								markUnitXYList = DataRowXYList[tDir];
								break;
						}
						break;
					case digitalMarkDirection.ヨコ棒:
						switch (key) {
							case digitalMarkHistgramDirection.Y軸方向:
							case digitalMarkHistgramDirection.Y軸方向右半分:
							case digitalMarkHistgramDirection.X軸方向:
								tDir = digitalMarkDirection.タテ棒;
								senCnt = 3;//子枠の数
								wList = DataRowXYList[digitalMarkDirection.タテ棒];
								baseW = ImageControler.ConvertMillimeterToPixel(wList[0].Field<double>("height"), verticalResolution) * 0.5;
								wList = DataRowXYList[digitalMarkDirection.ヨコ棒];
								senbaba = 600;
								if (midHistList[key] > 250) {
									senbaba = midHistList[key];
									senbaba += (double)400;
								}
								markUnitXYList = DataRowXYList[tDir];
								break;

							case digitalMarkHistgramDirection.X軸方向下半分:
							case digitalMarkHistgramDirection.X軸方向上半分:
							case digitalMarkHistgramDirection.Y軸方向左半分:
								tDir = digitalMarkDirection.ヨコ棒;
								senCnt = 4;//子枠の数
								wList = DataRowXYList[digitalMarkDirection.ヨコ棒];
								baseW = ImageControler.ConvertMillimeterToPixel(wList[0].Field<double>("width"), horizontalResolution) * 0.5;
								wList = DataRowXYList[digitalMarkDirection.タテ棒];
								senbaba = 1000;
								if (midHistList[key] > 300) {
									senbaba = midHistList[key];
									senbaba += (double)750;
								}
								markUnitXYList = DataRowXYList[tDir];
								break;
						}
						break;
				}

				int[] pDR = histList[key];
				//絞り込み後
				DataTable prePeaksList = new DataTable();
				string[,] preTableColumn = { { "h", "System.Int16" }, //グラフ解析後のピーク値の高さ
												{ "x", "System.Int16" },  //そのピークのX座標
												{ "disp", "System.Int16" },
												{ "integral", "System.Int32" },
												{ "markValue", "System.Int16" },
												{"fixFlag","System.String" }};
				prePeaksList = Core.DataTableControler.createDtAndAddColumn(preTableColumn);
				//絞り込み前のピーク
				DataTable HensaTable = new DataTable();
				string[,] TableColumn = { { "h", "System.Int16" }, //グラフ解析後のピーク値の高さ
												{ "x", "System.Int16" },  //そのピークのX座標
												{ "disp", "System.Int16" },
												{ "integral", "System.Double" },
												{ "markValue", "System.Int16" }};
				HensaTable = Core.DataTableControler.createDtAndAddColumn(TableColumn);

				// Each sample is compared with the ones two before and two after it. A peak is
				// where the slope from s-2 to s is positive and from s to s+2 negative, or where a
				// rise met a flat step (CancelFlag) and values now fall. Example: samples 0, 1, 5,
				// 9, 6, 2 give a peak at s 3, stored as x 4 with integral (1+5+9+6+2)/5 = 4.6.
				int pCnt = 0;
				bool CancelFlag = false;
				for (int s = 2; !(s > pDR.Length - 1 - 2); s++) {
					//ピークの大きさの取得
					int lastPeaksValue = pDR[s - 2];
					int thisPeaksValue = pDR[s];
					int afterPeaksValue = pDR[s + 2];

					double addVal = getDeltaVal(s - 2, lastPeaksValue, s, thisPeaksValue);
					double addVal2 = getDeltaVal(s, thisPeaksValue, s + 2, afterPeaksValue);
					//addVal=>前の値から現在の値までの変化量
					//addVal2=>現在の値から次の値までの変化量
					if ((addVal > 0 && addVal2 < 0) || (CancelFlag && addVal2 < 0)) {
						//増減が切り替わるpiont ピーク
						DataRow addNewPeaks = HensaTable.NewRow();
						addNewPeaks["h"] = thisPeaksValue;
						addNewPeaks["x"] = (s + 1);
						addNewPeaks["No"] = pCnt;

						int integral = lastPeaksValue + thisPeaksValue + afterPeaksValue + pDR[s + 1] + pDR[s - 1];

						addNewPeaks["integral"] = integral / 5d;
						HensaTable.Rows.Add(addNewPeaks);

						pCnt++;
						CancelFlag = false;
					} else if (addVal > 0 && addVal2 == 0) {
						CancelFlag = true;
					}
				}

				//ピークの高い順に絞り込む
				DataView  hensaDtView = new DataView(HensaTable, "", "h DESC", DataViewRowState.CurrentRows);
				// Peaks are taken highest first, so the first one that fails the thresholds ends
				// the search.
				DataTable hensaDt = hensaDtView.ToTable();
				if (hensaDt.Rows.Count > 0) {
					double noCsenba = 0d;
					double noGsenba = 0d;
					string findPeakFlag = true.ToString();

					noCsenba = senbaba;
					// noGsenba is 0.8 of senbaba: a kept peak below senbaba is marked "doubt", and
					// one below noGsenba in both height and integral ends the search.
					noGsenba = senbaba * 0.8;
					for (int l = 0; !(l > hensaDt.Rows.Count - 1); l++) {
						DataRow tmpRow = hensaDt.Rows[l];
						int setIten = tmpRow.Field<Int16>("x");
						int htenScore = tmpRow.Field<Int16>("h");
						double integralTen = (double)tmpRow.Field<double>("integral");
						// If even the highest peak is below senbaba and its five-sample mean below
						// noGsenba, the band keeps no peaks.
						if (l == 0) {
							//最初のピークが基準未満なら終了
							if (htenScore < senbaba && integralTen < noGsenba) {
								break;
							}
						}

						if (prePeaksList.Rows.Count == 0) {

							// The first kept peak is moved to whichever position from x-2 to x+2
							// has the largest five-sample window sum; positions within two samples
							// of either end of the histogram are not tried. It is marked "True".
							int leftPosition = setIten;
							int maxPosition = leftPosition;
							int maxValue = 0;
							for (int fencePos = -2; !(fencePos > 2); fencePos++) {
								int nowFencePos = leftPosition + fencePos;
								if (nowFencePos > 1 && nowFencePos < pDR.Length - 1 - 1) {
									int nowFenceValue = pDR[nowFencePos - 2] + pDR[nowFencePos - 1] + pDR[nowFencePos] + pDR[nowFencePos + 1] + pDR[nowFencePos + 2];
									if (maxValue < nowFenceValue) {
										maxValue = nowFenceValue;
										maxPosition = leftPosition + fencePos;
									}
								}
							}


							DataRow firstDr = prePeaksList.NewRow();
							firstDr["x"] = maxPosition;
							firstDr["h"] = tmpRow.Field<Int16>("h");
							firstDr["fixFlag"] = true.ToString();

							firstDr["No"] = l;
							prePeaksList.Rows.Add(firstDr);

						} else {
							// Once a peak falls below noCsenba, findPeakFlag stays "doubt" for
							// every later one, as none of them is higher.
							if (htenScore < noCsenba) {
								findPeakFlag = "doubt";
							}
							if (htenScore >= noGsenba || integralTen >noGsenba) {
								// A new peak is kept only if it lies at least baseW from every
								// peak already kept; posW reaches Count only when none was too
								// close.
								for (int posW = 0; !(posW > prePeaksList.Rows.Count); posW++) {
									if (posW == prePeaksList.Rows.Count) {
										DataRow newPeakRow = prePeaksList.NewRow();
										int NewPeak = setIten;
										int chengePosition = NewPeak;
										int maxValue = 0;
										for (int fencePos = -2; !(fencePos > 2); fencePos++) {
											int nowFencePos = NewPeak + fencePos;
											if (nowFencePos > 1 && nowFencePos < pDR.Length - 1 - 1) {
												int nowFenceValue = pDR[nowFencePos - 2] + pDR[nowFencePos - 1] + pDR[nowFencePos] + pDR[nowFencePos + 1] + pDR[nowFencePos + 2];
												if (maxValue < nowFenceValue) {
													maxValue = nowFenceValue;
													chengePosition = NewPeak + fencePos;
												}
											}
										}

										newPeakRow["x"] = chengePosition;
										newPeakRow["h"] = htenScore;
										newPeakRow["fixFlag"] = findPeakFlag;
										newPeakRow["No"] = l;
										prePeaksList.Rows.Add(newPeakRow);

										break;
									}
									//既存のピークに近ければ対象外

									int posWans = Math.Abs((Int16)prePeaksList.Rows[posW]["x"] - setIten);
									if (posWans < baseW) {
										break;
									}
								}
							} else {
								break;
							}
						}
						if (senCnt == prePeaksList.Rows.Count)
							break;

					}
					retPeakXYList.Add(key, prePeaksList);
				}
			}
			return retPeakXYList;
		}
		//ヒストグラムのピークになっているx座標を入れ込む（ファジー補正一回目）
		private SortedList<digitalMarkHistgramDirection, List<peak>> getHistGramPeakXYList_Test(
			SortedList<digitalMarkHistgramDirection,
			int[]> histList,
			digitalMarkDirection sheetDirection,
			SortedList<digitalMarkDirection, List<DataRow>> DataRowXYList,
			SortedList<digitalMarkHistgramDirection, double> midHistList,
			float horizontalResolution, float verticalResolution) {
			// The same peak search as getHistGramPeakXYList, on List<peak> instead of DataTables.
			SortedList<digitalMarkHistgramDirection, List<peak>> retPeakXYList = new SortedList<digitalMarkHistgramDirection, List<peak>>();
			for (int i = 0; !(i > histList.Count - 1); i++) {
				digitalMarkHistgramDirection key = histList.Keys[i];
				digitalMarkDirection tDir = digitalMarkDirection.タテ棒;
				int senCnt = 0;// t枠
				List<DataRow> markUnitXYList = new List<DataRow>();
				double senbaba = 0;
				double baseW = 0;
				//ヒストグラムごとに比較する下限値を変更する
				List<DataRow>  wList = new List<DataRow>();

				switch (sheetDirection) {

					case digitalMarkDirection.タテ棒:

						switch (key) {
							case digitalMarkHistgramDirection.Y軸方向:
								tDir = digitalMarkDirection.ヨコ棒;
								senCnt = 4;//子枠の数
								wList = DataRowXYList[digitalMarkDirection.ヨコ棒];
								baseW = ImageControler.ConvertMillimeterToPixel(wList[0].Field<double>("width"), horizontalResolution) * 0.5;
								senbaba = 1000;
								if (midHistList[key] > 300) {
									senbaba = midHistList[key];
									senbaba += (double)750;
								}

								markUnitXYList = DataRowXYList[tDir];
								break;

							case digitalMarkHistgramDirection.Y軸方向右半分:
							case digitalMarkHistgramDirection.X軸方向:
								tDir = digitalMarkDirection.タテ棒;
								senCnt = 3;//子枠の数
								wList = DataRowXYList[digitalMarkDirection.タテ棒];
								baseW = ImageControler.ConvertMillimeterToPixel(wList[0].Field<double>("width"), horizontalResolution) * 0.5;
								wList = DataRowXYList[digitalMarkDirection.タテ棒];
								senbaba = 600;
								if (midHistList[key] > 250) {
									senbaba = midHistList[key];
									senbaba += (double)400;
								}
								markUnitXYList = DataRowXYList[tDir];
								break;
							case digitalMarkHistgramDirection.X軸方向下半分:
								tDir = digitalMarkDirection.ヨコ棒;
								senCnt = 4;//子枠の数
								wList = DataRowXYList[digitalMarkDirection.ヨコ棒];
								baseW = ImageControler.ConvertMillimeterToPixel(wList[0].Field<double>("width"), verticalResolution) * 0.5;
								senbaba = 1000;
								if (midHistList[key] > 300) {
									senbaba = midHistList[key];
									senbaba += (double)750;
								}
								markUnitXYList = DataRowXYList[tDir];
								break;

							case digitalMarkHistgramDirection.X軸方向上半分:
							case digitalMarkHistgramDirection.Y軸方向左半分:
								tDir = digitalMarkDirection.タテ棒;
								senCnt = 3;//子枠の数
								wList = DataRowXYList[digitalMarkDirection.タテ棒];
								baseW = ImageControler.ConvertMillimeterToPixel(wList[0].Field<double>("width"), verticalResolution) * 0.5;
								senbaba = 600;
								if (midHistList[key] > 250) {
									senbaba = midHistList[key];
									senbaba += (double)400;
								}
								markUnitXYList = DataRowXYList[tDir];
								break;
						}
						break;
					case digitalMarkDirection.ヨコ棒:
						switch (key) {
							case digitalMarkHistgramDirection.Y軸方向:
							case digitalMarkHistgramDirection.Y軸方向右半分:
							case digitalMarkHistgramDirection.X軸方向:
								tDir = digitalMarkDirection.タテ棒;
								senCnt = 3;//子枠の数
								wList = DataRowXYList[digitalMarkDirection.タテ棒];
								baseW = ImageControler.ConvertMillimeterToPixel(wList[0].Field<double>("height"), verticalResolution) * 0.5;
								wList = DataRowXYList[digitalMarkDirection.ヨコ棒];
								senbaba = 600;
								if (midHistList[key] > 250) {
									senbaba = midHistList[key];
									senbaba += (double)400;
								}
								markUnitXYList = DataRowXYList[tDir];
								break;

							case digitalMarkHistgramDirection.X軸方向下半分:
							case digitalMarkHistgramDirection.X軸方向上半分:
							case digitalMarkHistgramDirection.Y軸方向左半分:
								tDir = digitalMarkDirection.ヨコ棒;
								senCnt = 4;//子枠の数
								wList = DataRowXYList[digitalMarkDirection.ヨコ棒];
								baseW = ImageControler.ConvertMillimeterToPixel(wList[0].Field<double>("width"), horizontalResolution) * 0.5;
								wList = DataRowXYList[digitalMarkDirection.タテ棒];
								senbaba = 1000;
								if (midHistList[key] > 300) {
									senbaba = midHistList[key];
									senbaba += (double)750;
								}
								markUnitXYList = DataRowXYList[tDir];
								break;
						}
						break;
				}

				int[] pSQ = histList[key];
				//絞り込み後
				var prePeaksList = new List<peak>();
				//絞り込み前のピーク
				var hensaSQ = new List<peak>();

				int pCnt = 0;
				bool CancelFlag = false;
				for (int s = 2; !(s > pSQ.Length - 1 - 2); s++) {
					//ピークの大きさの取得
					int lastPeaksValue = pSQ[s - 2];
					int thisPeaksValue = pSQ[s];
					int afterPeaksValue = pSQ[s + 2];

					double addVal = getDeltaVal(s - 2, lastPeaksValue, s, thisPeaksValue);
					double addVal2 = getDeltaVal(s, thisPeaksValue, s + 2, afterPeaksValue);
					//addVal=>前の値から現在の値までの変化量
					//addVal2=>現在の値から次の値までの変化量
					if ((addVal > 0 && addVal2 < 0) || (CancelFlag && addVal2 < 0)) {
						//増減が切り替わるpiont ピーク
						var addNewPeaks = new peak();
						addNewPeaks.h = thisPeaksValue;
						addNewPeaks.x = (s + 1);
						addNewPeaks.No = pCnt;

						int integral = lastPeaksValue + thisPeaksValue + afterPeaksValue + pSQ[s + 1] + pSQ[s - 1];

						// Multiplying by 0.2 gives the same five-sample mean as dividing by 5.
						addNewPeaks.integral = integral * 0.2d;
						hensaSQ.Add(addNewPeaks);

						pCnt++;
						CancelFlag = false;
					} else if (addVal > 0 && addVal2 == 0) {
						CancelFlag = true;
					}
				}

				//ピークの高い順に絞り込む
				var orderdHensaSQ = (from q in hensaSQ orderby q.h descending select q).ToList();

				if (orderdHensaSQ.Count() > 0) {
					double noCsenba = 0d;
					double noGsenba = 0d;
					string findPeakFlag = true.ToString();

					noCsenba = senbaba;
					noGsenba = senbaba * 0.8;

					for (int l = 0; !(l > orderdHensaSQ.Count - 1); l++) {
						var tmpRow = orderdHensaSQ[l];
						int setIten = tmpRow.x;
						int htenScore = tmpRow.h;
						double integralTen = (double)tmpRow.integral;
						if (l == 0) {
							//最初のピークが基準未満なら終了
							if (htenScore < senbaba && integralTen < noGsenba) {
								break;
							}
						}

						if (prePeaksList.Count == 0) {

							int leftPosition = setIten;
							int maxPosition = leftPosition;
							int maxValue = 0;
							for (int fencePos = -2; !(fencePos > 2); fencePos++) {
								int nowFencePos = leftPosition + fencePos;
								if (nowFencePos > 1 && nowFencePos < pSQ.Length - 1 - 1) {
									int nowFenceValue = pSQ[nowFencePos - 2] + pSQ[nowFencePos - 1] + pSQ[nowFencePos] + pSQ[nowFencePos + 1] + pSQ[nowFencePos + 2];
									if (maxValue < nowFenceValue) {
										maxValue = nowFenceValue;
										maxPosition = leftPosition + fencePos;
									}
								}
							}

							var firstSQ = new peak();

							firstSQ.x= maxPosition;
							firstSQ.h = tmpRow.h;
							firstSQ.fixFlag = true.ToString();

							firstSQ.No = l;
							prePeaksList.Add(firstSQ);

						} else {
							if (htenScore < noCsenba) {
								findPeakFlag = "doubt";
							}
							if (htenScore >= noGsenba || integralTen >noGsenba) {
								for (int posW = 0; !(posW > prePeaksList.Count); posW++) {
									if (posW == prePeaksList.Count) {
										var neuSQ = new peak();
										int NewPeak = setIten;
										int chengePosition = NewPeak;
										int maxValue = 0;
										for (int fencePos = -2; !(fencePos > 2); fencePos++) {
											int nowFencePos = NewPeak + fencePos;
											if (nowFencePos > 1 && nowFencePos < pSQ.Length - 1 - 1) {
												int nowFenceValue = pSQ[nowFencePos - 2] + pSQ[nowFencePos - 1] + pSQ[nowFencePos] + pSQ[nowFencePos + 1] + pSQ[nowFencePos + 2];
												if (maxValue < nowFenceValue) {
													maxValue = nowFenceValue;
													chengePosition = NewPeak + fencePos;
												}
											}
										}

										neuSQ.x= chengePosition;
										neuSQ.h = htenScore;
										neuSQ.fixFlag = findPeakFlag;
										neuSQ.No = l;
										prePeaksList.Add(neuSQ);

										break;
									}
									//既存のピークに近ければ対象外

									int posWans = Math.Abs(prePeaksList[posW].x - setIten);
									if (posWans < baseW) {
										break;
									}
								}
							} else {
								break;
							}
						}
						if (senCnt == prePeaksList.Count)
							break;

					}
					retPeakXYList.Add(key, prePeaksList);
				}
			}
			return retPeakXYList;
		}
		//ヒストグラムのピークになっているx座標を入れ込む（ファジー補正一回目）
		private SortedList<digitalMarkHistgramDirection, List<peak>> getHistGramPeakXYList_edit(
			SortedList<digitalMarkHistgramDirection,
			List<peak>> histList,
			digitalMarkDirection sheetDirection,
			SortedList<digitalMarkDirection, List<DataRow>> DataRowXYList,
			float horizontalResolution, float verticalResolution) {
			// Works on the three-pixel strip sums: samples are sorted by integral, highest first,
			// and kept in that order while they clear thresholds derived from enableW and stay at
			// least baseW from the peaks already kept, up to senCnt peaks. There is no
			// local-maximum test, so neighbouring samples of one bar are separated only by the
			// baseW distance.
			SortedList<digitalMarkHistgramDirection, List<peak>> retPeakXYList = new SortedList<digitalMarkHistgramDirection, List<peak>>();
			for (int i = 0; !(i > histList.Count - 1); i++) {
				digitalMarkHistgramDirection key = histList.Keys[i];
				digitalMarkDirection tDir = digitalMarkDirection.タテ棒;
				int senCnt = 0;// t枠
				List<DataRow> markUnitXYList = new List<DataRow>();
				double enableW = 0;
				double baseW = 0;
				//ヒストグラムごとに比較する下限値を変更する
				List<DataRow>  wList = new List<DataRow>();

				//積分値の大きい順に並べる
				List<peak> pSQ = ((from q in histList[key] orderby q.integral descending select q)).ToList();
				//中央値
				var tmpHist = pSQ[pSQ.Count / 2].integral;

				//絞り込み後
				var prePeaksList = new List<peak>();
				// tmpHist, the middle entry of the descending list, serves as the band's median;
				// an empty band has no such entry and indexing it throws, so a band needs at least
				// three pixels along its scan axis.
				var hensaSQ = new List<peak>();

				switch (sheetDirection) {
					case digitalMarkDirection.タテ棒:
						switch (key) {
							case digitalMarkHistgramDirection.Y軸方向:
								tDir = digitalMarkDirection.ヨコ棒;
								senCnt = 4;//子枠の数
								wList = DataRowXYList[digitalMarkDirection.ヨコ棒];
								baseW = ImageControler.ConvertMillimeterToPixel(wList[0].Field<double>("width"), horizontalResolution) * 0.5;//横幅
								// enableW is 1700 here, or the median plus 800 when the median
								// exceeds 1000; the 1500 cases use the median plus 600 above 800.
								// Example: a median of 1200 gives 2000 in this case.
								enableW = 1700;
								if (tmpHist > 1000) {
									enableW = tmpHist;
									enableW += (double)800;
								}
								markUnitXYList = DataRowXYList[tDir];
								break;

							case digitalMarkHistgramDirection.Y軸方向右半分:
							case digitalMarkHistgramDirection.X軸方向:
								tDir = digitalMarkDirection.タテ棒;
								senCnt = 3;//子枠の数
								wList = DataRowXYList[digitalMarkDirection.タテ棒];
								baseW = ImageControler.ConvertMillimeterToPixel(wList[0].Field<double>("width"), horizontalResolution) * 0.5;
								wList = DataRowXYList[digitalMarkDirection.タテ棒];
								enableW = 1500;
								if (tmpHist > 800) {
									enableW = tmpHist;
									enableW += (double)600;
								}
								markUnitXYList = DataRowXYList[tDir];
								break;
							case digitalMarkHistgramDirection.X軸方向下半分:
								tDir = digitalMarkDirection.ヨコ棒;
								senCnt = 4;//子枠の数
								wList = DataRowXYList[digitalMarkDirection.ヨコ棒];
								baseW = ImageControler.ConvertMillimeterToPixel(wList[0].Field<double>("width"), verticalResolution) * 0.5;
								enableW = 1700;
								if (tmpHist > 1000) {
									enableW = tmpHist;
									enableW += (double)800;
								}
								markUnitXYList = DataRowXYList[tDir];
								break;

							case digitalMarkHistgramDirection.X軸方向上半分:
							case digitalMarkHistgramDirection.Y軸方向左半分:
								tDir = digitalMarkDirection.タテ棒;
								senCnt = 3;//子枠の数
								wList = DataRowXYList[digitalMarkDirection.タテ棒];
								baseW = ImageControler.ConvertMillimeterToPixel(wList[0].Field<double>("width"), verticalResolution) * 0.5;
								enableW = 1500;
								if (tmpHist > 800) {
									enableW = tmpHist;
									enableW += (double)600;
								}
								markUnitXYList = DataRowXYList[tDir];
								break;
						}
						break;
					case digitalMarkDirection.ヨコ棒:
						switch (key) {
							case digitalMarkHistgramDirection.Y軸方向:
							case digitalMarkHistgramDirection.Y軸方向右半分:
							case digitalMarkHistgramDirection.X軸方向:
								tDir = digitalMarkDirection.タテ棒;
								senCnt = 3;//子枠の数
								wList = DataRowXYList[digitalMarkDirection.タテ棒];
								baseW = ImageControler.ConvertMillimeterToPixel(wList[0].Field<double>("width"), horizontalResolution) * 0.5;
								wList = DataRowXYList[digitalMarkDirection.ヨコ棒];
								enableW = 1700;
								if (tmpHist > 1000) {
									enableW = tmpHist;
									enableW += (double)800;
								}
								markUnitXYList = DataRowXYList[tDir];
								break;

							case digitalMarkHistgramDirection.X軸方向下半分:
							case digitalMarkHistgramDirection.X軸方向上半分:
							case digitalMarkHistgramDirection.Y軸方向左半分:
								tDir = digitalMarkDirection.ヨコ棒;
								senCnt = 4;//子枠の数
								wList = DataRowXYList[digitalMarkDirection.ヨコ棒];
								baseW = ImageControler.ConvertMillimeterToPixel(wList[0].Field<double>("height"), verticalResolution) * 0.5;
								wList = DataRowXYList[digitalMarkDirection.タテ棒];
								enableW = 1500;
								if (tmpHist > 800) {
									enableW = tmpHist;
									enableW += (double)600;
								}
								markUnitXYList = DataRowXYList[tDir];
								break;
						}
						break;
				}

				//二回目の絞り込み
				double Missenba = (double)0;
				// Missenba equals enableW and Misikiti is 0.8 of it. Example with enableW 1700
				// (Misikiti 1360) and baseW 4: integrals 2500 at x 10, 2400 at 11, 1800 at 30,
				// 1500 at 50 and 1200 at 70 keep 10 and 30 as "True", skip 11 as too close, keep
				// 50 as "doubt" and, with senCnt 3, stop there.
				double Misikiti = (double)0;
				string findPeakFlag = true.ToString();
				Missenba = enableW;
				Misikiti = enableW * 0.8;
				int roops = 0;
				foreach (var sp in pSQ) {
					int setIten = sp.x;
					// h holds the integral truncated to int, so the two tests below compare nearly
					// the same value.
					int htenScore = (int)sp.integral;
					double integralTen = (double)sp.integral;
					// roops counts the samples looked at and becomes No; the first sample alone
					// ends the band when it falls below 0.8 of enableW.
					if (roops == 0) {
						//最初のピークが基準未満なら終了
						if (htenScore < enableW && integralTen < Misikiti) {
							break;
						}
					}

					if (prePeaksList.Count == 0) {

						// The first kept peak is taken as it is, without the five-sample shift
						// done in getHistGramPeakXYList.
						int leftPosition = setIten;
						int maxPosition = leftPosition;

						var align = new peak();

						align.x = maxPosition;
						align.h = htenScore;
						align.fixFlag = true.ToString();

						align.No = roops;
						align.integral = sp.integral;
						prePeaksList.Add(align);

					} else {
						if (htenScore < Missenba) {
							findPeakFlag = "doubt";
						}
						if (htenScore >= Misikiti || integralTen > Misikiti) {
							for (int posW = 0; !(posW > prePeaksList.Count); posW++) {
								if (posW == prePeaksList.Count) {
									var neuPeak = new peak();
									int NewPeak = setIten;
									int chengePosition = NewPeak;

									neuPeak.x= chengePosition;
									neuPeak.h = htenScore;
									neuPeak.fixFlag = findPeakFlag;
									neuPeak.No = roops;
									neuPeak.integral = sp.integral;
									prePeaksList.Add(neuPeak);

									break;
								}
								//既存のピークに近ければ対象外

								int posWans = Math.Abs(prePeaksList[posW].x - setIten);
								if (posWans < baseW) {
									break;
								}
							}
						} else {
							// Samples arrive in falling order, so the first one at or below
							// Misikiti ends the band.
							break;
						}
					}
					if (senCnt == prePeaksList.Count)
						break;
					roops++;
				}
				// Every band gets an entry here, possibly empty, whereas getHistGramPeakXYList
				// adds a band only when raw peaks were found.
				retPeakXYList.Add(key, prePeaksList);
			}
			return retPeakXYList;
		}

		//前の点から現在の点までの傾きを返す
		private double getDeltaVal(int lastPos_X, int lastPos_Y, int thisPos_X, int thisPos_Y) {
			// Slope between two samples; the callers pass x values two apart, so the result is
			// half the change in value and the divisor is never zero.
			double disX = thisPos_X - lastPos_X;
			//次の値から現在の値をひく
			double disY = thisPos_Y - lastPos_Y;
			return disY / disX;
		}

		/// <summary>
		/// ヒストグラムの中央値を取得する
		/// </summary>
		/// <param name="histList">ヒストグラムリスト</param>
		/// <returns>key=ヒストグラムの方向、Value=中央値</returns>
		public SortedList<digitalMarkHistgramDirection, double> getMedValForHist(SortedList<digitalMarkHistgramDirection, int[]> histList) {
			// Sorts a copy of each histogram, leaving the original order untouched, and takes the
			// element at length / 2 as rounded by Convert.ToInt32: index 2 for five samples, 3 for
			// six. An empty histogram has no such element.
			SortedList<digitalMarkHistgramDirection, double> ret = new SortedList<digitalMarkHistgramDirection, double>();
			for (int i = 0; !(i > histList.Count - 1); i++) {
				digitalMarkHistgramDirection key = histList.Keys[i];
				int[] tmpVal = (int[])histList[key].Clone();

				Array.Sort(tmpVal);
				int medIndex = Convert.ToInt32(tmpVal.Length / (double)2);
				int result = tmpVal[medIndex];
				ret.Add(key, (double)result);
			}
			return ret;
		}

		/// <summary>
		/// Builds the three bands, converting millimetres to pixels in
		/// getHistSearchAreaTableDr_Test. The end point's Y is passed as the band's start Y: after
		/// the bottom-up flip the larger millimetre Y gives the smaller row, so sY stays below eY.
		/// </summary>
		private List<histSearchArea> getHistSearchAreaDt_Test(int bmpHeight,
																		float horizontalResolution, float verticalResolution,
																		digitalMarkDirection dmDirection, PointF sXY_mm, PointF eXY_mm, PointF midXY_mm) {
			var retList = new List<histSearchArea>();
			var outRect = new histSearchArea();

			switch (dmDirection) {
				case digitalMarkDirection.タテ棒:
					//始点から終点まで
					outRect = getHistSearchAreaTableDr_Test(bmpHeight, horizontalResolution, verticalResolution,sXY_mm.X, eXY_mm.Y, eXY_mm.X, sXY_mm.Y, digitalMarkHistgramDirection.Y軸方向);
					retList.Add(outRect);

					//始点から中間点まで
					outRect = getHistSearchAreaTableDr_Test(bmpHeight, horizontalResolution, verticalResolution,sXY_mm.X, eXY_mm.Y, midXY_mm.X, sXY_mm.Y, digitalMarkHistgramDirection.Y軸方向左半分);
					retList.Add(outRect);

					//中間点から終点まで
					outRect = getHistSearchAreaTableDr_Test(bmpHeight, horizontalResolution, verticalResolution,midXY_mm.X, eXY_mm.Y, eXY_mm.X, sXY_mm.Y, digitalMarkHistgramDirection.X軸方向上半分);
					retList.Add(outRect);
					break;
				case digitalMarkDirection.ヨコ棒:
					//始点から終点まで
					outRect = getHistSearchAreaTableDr_Test(bmpHeight, horizontalResolution, verticalResolution,sXY_mm.X, eXY_mm.Y, eXY_mm.X, sXY_mm.Y, digitalMarkHistgramDirection.X軸方向下半分);
					retList.Add(outRect);

					//中間点まで
					outRect = getHistSearchAreaTableDr_Test(bmpHeight, horizontalResolution, verticalResolution,sXY_mm.X, eXY_mm.Y, eXY_mm.X, midXY_mm.Y, digitalMarkHistgramDirection.X軸方向);
					retList.Add(outRect);

					//中間点から
					outRect = getHistSearchAreaTableDr_Test(bmpHeight, horizontalResolution, verticalResolution,sXY_mm.X, midXY_mm.Y, eXY_mm.X, sXY_mm.Y, digitalMarkHistgramDirection.Y軸方向右半分);
					retList.Add(outRect);
					break;
			}
			return retList;
		}

		/// <summary>
		/// DataTable counterpart of getHistSearchAreaDt_Test with Int16 columns, so pixel
		/// coordinates must fit in Int16.
		/// </summary>
		private DataTable getHistSearchAreaDt(int bmpHeight,
																		float horizontalResolution, float verticalResolution,
																		digitalMarkDirection dmDirection, PointF sXY_mm, PointF eXY_mm, PointF midXY_mm) {
			DataTable histSearchAreaDt = new DataTable();
			string[,] tableColumn = { { "dmHistDir", "System.Int16" },
													{ "sX", "System.Int16" },
													{ "sY", "System.Int16" },
													{ "eX", "System.Int16" },
													{ "eY", "System.Int16" }};
			histSearchAreaDt = Core.DataTableControler.createDtAndAddColumn(tableColumn);

			DataRow outRect;
			switch (dmDirection) {
				case digitalMarkDirection.タテ棒:
					//始点から終点まで
					outRect = histSearchAreaDt.NewRow();
					outRect = getHistSearchAreaTableDr(bmpHeight, horizontalResolution, verticalResolution, outRect, sXY_mm.X, eXY_mm.Y, eXY_mm.X, sXY_mm.Y, digitalMarkHistgramDirection.Y軸方向);
					histSearchAreaDt.Rows.Add(outRect);

					//始点から中間点まで
					outRect = histSearchAreaDt.NewRow();
					outRect = getHistSearchAreaTableDr(bmpHeight, horizontalResolution, verticalResolution, outRect, sXY_mm.X, eXY_mm.Y, midXY_mm.X, sXY_mm.Y, digitalMarkHistgramDirection.Y軸方向左半分);
					histSearchAreaDt.Rows.Add(outRect);

					//中間点から終点まで
					outRect = histSearchAreaDt.NewRow();
					outRect = getHistSearchAreaTableDr(bmpHeight, horizontalResolution, verticalResolution, outRect, midXY_mm.X, eXY_mm.Y, eXY_mm.X, sXY_mm.Y, digitalMarkHistgramDirection.X軸方向上半分);
					histSearchAreaDt.Rows.Add(outRect);
					break;
				case digitalMarkDirection.ヨコ棒:
					//始点から終点まで
					outRect = histSearchAreaDt.NewRow();
					outRect = getHistSearchAreaTableDr(bmpHeight, horizontalResolution, verticalResolution, outRect, sXY_mm.X, eXY_mm.Y, eXY_mm.X, sXY_mm.Y, digitalMarkHistgramDirection.X軸方向下半分);
					histSearchAreaDt.Rows.Add(outRect);

					//中間点まで
					outRect = histSearchAreaDt.NewRow();
					outRect = getHistSearchAreaTableDr(bmpHeight, horizontalResolution, verticalResolution, outRect, sXY_mm.X, eXY_mm.Y, eXY_mm.X, midXY_mm.Y, digitalMarkHistgramDirection.X軸方向);
					histSearchAreaDt.Rows.Add(outRect);

					//中間点から
					outRect = histSearchAreaDt.NewRow();
					outRect = getHistSearchAreaTableDr(bmpHeight, horizontalResolution, verticalResolution, outRect, sXY_mm.X, midXY_mm.Y, eXY_mm.X, sXY_mm.Y, digitalMarkHistgramDirection.Y軸方向右半分);
					histSearchAreaDt.Rows.Add(outRect);
					break;
			}
			return histSearchAreaDt;
		}

		/// <summary>
		/// Columns are converted directly and rows flipped to count from the bitmap's bottom.
		/// Example: with bmpHeight 3000, a Y that converts to 100 pixels becomes row 2899.
		/// </summary>
		private histSearchArea getHistSearchAreaTableDr_Test(int bmpHeight,
											float horizontalResolution, float verticalResolution, float sXY_mm_X, float sXY_mm_Y,
											float eXY_mm_X, float eXY_mm_Y,
											digitalMarkHistgramDirection dmHistDirection) {
			int setXYsX = Convert.ToInt32(ImageControler.ConvertMillimeterToPixel((double)sXY_mm_X, (double)horizontalResolution));
			int setXYsY = bmpHeight - Convert.ToInt32(ImageControler.ConvertMillimeterToPixel((double)sXY_mm_Y, (double)verticalResolution)) - 1;
			int setXYeX = Convert.ToInt32(ImageControler.ConvertMillimeterToPixel((double)eXY_mm_X, (double)horizontalResolution));
			int setXYeY = bmpHeight - Convert.ToInt32(ImageControler.ConvertMillimeterToPixel((double)eXY_mm_Y, (double)verticalResolution)) - 1;

			return new histSearchArea {
				dmHistDir = (int)dmHistDirection,
				sX = setXYsX,
				sY = setXYsY,
				eX = setXYeX,
				eY = setXYeY

			};
		}

		/// <summary>
		/// The same conversion as getHistSearchAreaTableDr_Test, written into the DataRow passed
		/// in, which is also returned.
		/// </summary>
		private DataRow getHistSearchAreaTableDr(int bmpHeight,
											float horizontalResolution, float verticalResolution, DataRow newDr, float sXY_mm_X, float sXY_mm_Y,
											float eXY_mm_X, float eXY_mm_Y,
											digitalMarkHistgramDirection dmHistDirection) {
			int setXYsX = Convert.ToInt32(ImageControler.ConvertMillimeterToPixel((double)sXY_mm_X, (double)horizontalResolution));
			int setXYsY = bmpHeight - Convert.ToInt32(ImageControler.ConvertMillimeterToPixel((double)sXY_mm_Y, (double)verticalResolution)) - 1;
			int setXYeX = Convert.ToInt32(ImageControler.ConvertMillimeterToPixel((double)eXY_mm_X, (double)horizontalResolution));
			int setXYeY = bmpHeight - Convert.ToInt32(ImageControler.ConvertMillimeterToPixel((double)eXY_mm_Y, (double)verticalResolution)) - 1;

			newDr["dmHistDir"] = dmHistDirection;
			newDr["sX"] = setXYsX;
			newDr["sY"] = setXYsY;
			newDr["eX"] = setXYeX;
			newDr["eY"] = setXYeY;

			return newDr;
		}


		/// <summary>
		/// 探索範囲ごとに積分画像からヒストグラムを作成する
		/// </summary>
		/// <param name="xyDt">判定対象px座標</param>
		/// <param name="iImg">積分画像</param>
		/// <returns>ヒストグラム値</returns>
		public SortedList<digitalMarkHistgramDirection, int[]> 
					getHistgramListForIntegralImage_Test(List<histSearchArea> xyDt, integralImage iImg) {
			// One int per column or row for each band, from getHistgramToArrayForIntegralImage;
			// SortedList.Add throws if two bands share a direction.
			SortedList<digitalMarkHistgramDirection, int[]> retList = new SortedList<digitalMarkHistgramDirection, int[]>();
			int startX = 0; int startY = 0; int endX = 0; int endY = 0;
			int[] retArray;

			digitalMarkHistgramDirection dir;
			foreach (var XyByDr in xyDt) {
				dir = (digitalMarkHistgramDirection)XyByDr.dmHistDir;
				startX = XyByDr.sX;
				startY = XyByDr.sY;
				endX = XyByDr.eX;
				endY = XyByDr.eY;

				retArray = getHistgramToArrayForIntegralImage(iImg,dir, startX, startY, endX, endY);

				retList.Add(dir, retArray);

			}
			return retList;
		}
		/// <summary>
		/// 探索範囲ごとに積分画像からヒストグラムを作成する
		/// </summary>
		/// <param name="xyDt">判定対象px座標</param>
		/// <param name="iImg">積分画像</param>
		/// <returns>ヒストグラム値</returns>
		private SortedList<digitalMarkHistgramDirection, List<peak>> getHistgramListForIntegralImage_edit
																								(List<histSearchArea> xyDt,
																									integralImage iImg) {
			// The three-pixel strip sums of each band from
			// getHistgramToArrayForIntegralImage_edit, keyed by direction; each band needs its own
			// direction because SortedList.Add rejects duplicate keys.
			SortedList<digitalMarkHistgramDirection, List<peak>> retList = new SortedList<digitalMarkHistgramDirection, List<peak>>();
			int startX = 0; int startY = 0; int endX = 0; int endY = 0;

			digitalMarkHistgramDirection dir;
			List<peak> retArray=new List<peak>();
			foreach(var XyByDr in xyDt){
				dir= (digitalMarkHistgramDirection)XyByDr.dmHistDir;
				startX = XyByDr.sX;
				startY = XyByDr.sY;
				endX = XyByDr.eX;
				endY = XyByDr.eY;

				retArray = getHistgramToArrayForIntegralImage_edit(iImg,dir, startX, startY, endX, endY);

				retList.Add(dir, retArray);

			}
			return retList;
		}

		/// <summary>
		/// 探索範囲ごとに積分画像からヒストグラムを作成する
		/// </summary>
		/// <param name="xyDt">判定対象px座標DataTables</param>
		/// <param name="iImg">積分画像</param>
		/// <returns>ヒストグラム値</returns>
		public SortedList<digitalMarkHistgramDirection, int[]> 
				getHistgramListForIntegralImage
					(DataTable xyDt, integralImage iImg) {
			// Reads the band bounds as Int16 from the table built by getHistSearchAreaDt.
			SortedList<digitalMarkHistgramDirection, int[]> retList = new SortedList<digitalMarkHistgramDirection, int[]>();
			DataRow tmpDr;
			int startX = 0; int startY = 0; int endX = 0; int endY = 0;

			digitalMarkHistgramDirection dir;
			for (int j = 0; !(j > xyDt.Rows.Count - 1); j++) {
				tmpDr = xyDt.Rows[j];
				dir = (digitalMarkHistgramDirection)tmpDr.Field<Int16>("dmHistDir");
				startX = (int)tmpDr.Field<Int16>("sX");
				startY = (int)tmpDr.Field<Int16>("sY");
				endX = (int)tmpDr.Field<Int16>("eX");
				endY = (int)tmpDr.Field<Int16>("eY");

				int[] retArray = getHistgramToArrayForIntegralImage(iImg,dir, startX, startY, endX, endY);

				retList.Add(dir, retArray);

			}
			return retList;
		}



		/// <summary>
		/// 積分画像の指定範囲をヒストグラム化する
		/// </summary>
		/// <param name="jpgIntegralImg">対象の積分画像</param>
		/// <param name="dmdir">ヒストグラムの方向</param>
		/// <returns>ヒストグラム値</returns>
		private int[] getHistgramToArrayForIntegralImage(integralImage jpgIntegralImg, digitalMarkHistgramDirection dmdir, int startX = 0, int startY = 0, int endX = 0, int endY = 0) {
			// Column bands (Y軸方向, its right half and X軸方向) give one value per column from startX
			// to endX-1, asking getIntegralValue for the span between rows endY-1 and startY; row
			// bands give one value per row from startY to endY-1 across columns startX to endX-1.
			// Array.Resize throws when the end lies before the start.
			int[] dbHistArray = new int[0];
			int hstcnt = 0;
			switch (dmdir) {
				case digitalMarkHistgramDirection.Y軸方向:
				case digitalMarkHistgramDirection.Y軸方向右半分:
				case digitalMarkHistgramDirection.X軸方向:
					//X方向に1列ずつ積分値を取る
					Array.Resize(ref dbHistArray, endX - startX);
					for (int x = startX; !(x > endX - 1); x++) {
						int X = x;
						int chkY = endY - 1;
						int tX = x;
						int tY = startY;

						int integral = jpgIntegralImg.getIntegralValue(X, chkY, tX, tY);
						dbHistArray[hstcnt] = integral;
						hstcnt++;
					}
					break;
				case digitalMarkHistgramDirection.X軸方向下半分:
				case digitalMarkHistgramDirection.X軸方向上半分:
				case digitalMarkHistgramDirection.Y軸方向左半分:
					//Y方向に1行ずつ積分値を取る
					Array.Resize(ref dbHistArray, endY - startY);
					for (int y = startY; !(y > endY - 1); y++) {
						int X = startX;
						int chkY = y;
						int tX = endX - 1;
						int tY = y;

						int integral = jpgIntegralImg.getIntegralValue(X, chkY, tX, tY);
						dbHistArray[hstcnt] = integral;
						hstcnt++;
					}
					break;
			}

			return dbHistArray;
		}

		/// <summary>
		/// Like getHistgramToArrayForIntegralImage, but each value spans three neighbouring columns
		/// (x-1 to x+1) or rows (y-1 to y+1), and x is the strip centre's 1-based position counted
		/// from the band start. A band 10 pixels wide gives strips centred on startX+1 to startX+8,
		/// numbered 1 to 8.
		/// </summary>
		private List<peak> getHistgramToArrayForIntegralImage_edit
										(integralImage jpgIntegralImg,
											digitalMarkHistgramDirection dmdir,
											int startX = 0, int startY = 0,
											int endX = 0, int endY = 0) {
			List<peak> dbHistArray = new List<peak>();
			int hstcnt = 0;
			switch (dmdir) {
				case digitalMarkHistgramDirection.Y軸方向:
				case digitalMarkHistgramDirection.Y軸方向右半分:
				case digitalMarkHistgramDirection.X軸方向:
					//X方向に3列ずつ積分値を取る
					for (int x = startX + 1; !(x > endX - 2); x++) {
						var tmpPeak=new peak();
						int locTXval1 = x - 1;
						int locTXval2 = endY - 1;
						int locTXval3 = x + 1;
						int locTXval4 = startY;

						tmpPeak.x = hstcnt + 1;
						tmpPeak.integral = jpgIntegralImg.getIntegralValue(locTXval1, locTXval2, locTXval3, locTXval4);

						dbHistArray.Add(tmpPeak);
						hstcnt++;
					}
					break;
				case digitalMarkHistgramDirection.X軸方向下半分:
				case digitalMarkHistgramDirection.X軸方向上半分:
				case digitalMarkHistgramDirection.Y軸方向左半分:
					//Y方向に3行ずつ積分値を取る
					for (int y = startY + 1; !(y > endY - 2); y++) {
						var tmpPeak=new peak();
						int locTXval1 = startX;
						int locTXval2 = y + 1;
						int locTXval3 = endX - 1;
						int locTXval4 = y - 1;

						tmpPeak.x = hstcnt + 1;
						tmpPeak.integral = jpgIntegralImg.getIntegralValue(locTXval1, locTXval2, locTXval3, locTXval4);
						dbHistArray.Add(tmpPeak);

						hstcnt++;
					}
					break;
			}
			return dbHistArray;
		}
		//マークエリアの先頭と末尾の子枠を含む範囲の積分画像を作成する
		private integralImage createIntegralImage(DataRow imageFileRow, int markCategoryID,
													ScannedDataEntity ScannedDataEntity, SheetInfoEntity sheetInfoEntity, ReadSettingEntity readSettingEntity,
													byte[] byteArray, uint offBits, int bmpWidth, int bmpHeight,
													float horizontalResolution, float verticalResolution, LocationAdjuster locationAdjuster,
													digitalMarkDirection dmDirection, DataRow[] markAreas, int Angle) {
			//markAreaの一番上と一番下のマークユニット
			DataRow markArea1 = null;
			// One integral image covers every mark area of the category, bounded by two corner
			// units: at Angle 90 the first unit of the last area and the last unit of the first
			// area; otherwise, for ヨコ棒, the second unit of the first area and the second-to-last
			// of the last area, and for タテ棒 the last unit of the first area and the first unit of
			// the last area.
			DataRow[] markUnits1 = null;
			DataRow markArea2 = null;
			DataRow[] markUnits2 = null;

			RectangleF ret;
			RectangleF tmpRet;

			ret = new RectangleF();
			tmpRet = new RectangleF();
			//横向き or 縦向きで分かれてしまうので、dmDirectionをチェックして処理をわける
			if (Angle == 90){
				markArea1 = markAreas[markAreas.Length - 1];
				markUnits1 = sheetInfoEntity.GetMarkUnits((int)markArea1.Field<Int64>("ID"));
				markArea2 = markAreas[0];
				markUnits2 = sheetInfoEntity.GetMarkUnits((int)markArea2.Field<Int64>("ID"));

				DataRow MarkUnit1 = markUnits1[0];
				DataRow MarkUnit2 = markUnits2[markUnits2.Length - 1];
				ret = new RectangleF((float)MarkUnit1.Field<double>("x"),
									(float)MarkUnit1.Field<double>("y"),
									(float)MarkUnit1.Field<double>("width"),
									(float)MarkUnit1.Field<double>("height"));

				tmpRet = new RectangleF((float)MarkUnit2.Field<double>("x"),
									(float)MarkUnit2.Field<double>("y"),
									(float)MarkUnit2.Field<double>("width"),
									(float)MarkUnit2.Field<double>("height"));

				//座標を求める
				ret = locationAdjuster.Adjust(ret);
				tmpRet = locationAdjuster.Adjust(tmpRet);

				// The top-left corner moves up and left by one unit width, and the bottom-right
				// corner right by one width and down by height plus width, so the image reaches
				// beyond the corner units. Example: a unit at (10, 20) with width 3 starts the
				// area at (7, 17).
				ret.X = ret.X - ret.Width;
				ret.Y = ret.Y - ret.Width;
				tmpRet.X = tmpRet.X + tmpRet.Width;
				tmpRet.Y = tmpRet.Y + tmpRet.Height + tmpRet.Width;
			} else {
				markArea1 = markAreas[0];
				markUnits1 = sheetInfoEntity.GetMarkUnits((int)markArea1.Field<Int64>("ID"));
				markArea2 = markAreas[markAreas.Length - 1];
				markUnits2 = sheetInfoEntity.GetMarkUnits((int)markArea2.Field<Int64>("ID"));

				switch (dmDirection) {
					case digitalMarkDirection.ヨコ棒:
						// Indexes 1 and Length - 2 need at least two units in each of these areas.
						DataRow MarkUnit1 = markUnits1[1];
						DataRow MarkUnit2 = markUnits2[markUnits2.Length - 2];
						ret = new RectangleF((float)MarkUnit1.Field<double>("x"),
											(float)MarkUnit1.Field<double>("y"),
											(float)MarkUnit1.Field<double>("width"),
											(float)MarkUnit1.Field<double>("height"));

						tmpRet = new RectangleF((float)MarkUnit2.Field<double>("x"),
											(float)MarkUnit2.Field<double>("y"),
											(float)MarkUnit2.Field<double>("width"),
											(float)MarkUnit2.Field<double>("height"));

						//座標を求める
						ret = locationAdjuster.Adjust(ret);
						tmpRet = locationAdjuster.Adjust(tmpRet);

						ret.X = ret.X - ret.Width;
						ret.Y = ret.Y - ret.Width;
						tmpRet.X = tmpRet.X + tmpRet.Width;
						tmpRet.Y = tmpRet.Y + tmpRet.Height + tmpRet.Width;
						break;

					case digitalMarkDirection.タテ棒:
						MarkUnit1 = markUnits1[markUnits1.Length - 1];
						MarkUnit2 = markUnits2[0];
						ret = new RectangleF((float)MarkUnit1.Field<double>("x"),
											(float)MarkUnit1.Field<double>("y"),
											(float)MarkUnit1.Field<double>("width"),
											(float)MarkUnit1.Field<double>("height"));

						tmpRet = new RectangleF((float)MarkUnit2.Field<double>("x"),
											(float)MarkUnit2.Field<double>("y"),
											(float)MarkUnit2.Field<double>("width"),
											(float)MarkUnit2.Field<double>("height"));

						//座標を求める
						ret = locationAdjuster.Adjust(ret);
						tmpRet = locationAdjuster.Adjust(tmpRet);

						ret.X = ret.X - ret.Width;
						ret.Y = ret.Y - ret.Width;
						tmpRet.X = tmpRet.X + tmpRet.Width;
						tmpRet.Y = tmpRet.Y + tmpRet.Height + tmpRet.Width;
						break;
				}
			}
				// Only the two corner points are passed on; the rectangles' sizes are not used
				// further.
				integralImage retIntegralImage = getIntegralImage(byteArray, offBits, bmpWidth, bmpHeight, horizontalResolution, verticalResolution, ret.X, ret.Y, tmpRet.X, tmpRet.Y);

			return retIntegralImage;
		}


		/// <summary>
		/// 積分画像作成
		/// </summary>
		/// <param name="byteArray">Byte配列</param>
		/// <param name="offBits">ビットマップのoffbit</param>
		/// <param name="bmpWidth">ビットマップの横幅</param>
		/// <param name="bmpHeight">ビットマップの縦幅</param>
		/// <param name="sXYPoint_X">始点X</param>
		/// <param name="sXYPoint_Y">始点Y</param>
		/// <param name="eXYPoint_X">終点X</param>
		/// <param name="eXYPoint_Y">終点Y</param>
		/// <returns>積分画像</returns>
		private integralImage getIntegralImage(byte[] byteArray, uint offBits, int bmpWidth, int bmpHeight,
					float horizontalResolution, float verticalResolution, double sXYPoint_X = 0, double sXYPoint_Y = 0, double eXYPoint_X = 0, double eXYPoint_Y = 0) {
			//mm座標をピクセル値へ変換
			int startX = Convert.ToInt32(ImageControler.ConvertMillimeterToPixel((double)sXYPoint_X, (double)horizontalResolution));
			// Converts the two corners to pixels and flips both Y values into bottom-up rows; the
			// flipped end Y, being the smaller row, is passed as the start row and the flipped
			// start Y as the end row.
			int startY = Convert.ToInt32(ImageControler.ConvertMillimeterToPixel((double)sXYPoint_Y, (double)verticalResolution));
			startY = bmpHeight - startY - 1;

			int eWidth = Convert.ToInt32(ImageControler.ConvertMillimeterToPixel((double)eXYPoint_X, (double)horizontalResolution));
			int eHeight = Convert.ToInt32(ImageControler.ConvertMillimeterToPixel((double)eXYPoint_Y, (double)verticalResolution));
			eHeight = bmpHeight - eHeight - 1;

			// The integral image is built from the converted copy, not from byteArray; both calls
			// receive the same pixel bounds.
			byte[] imgBytes = chgMaxValFromRGB(byteArray, offBits, bmpWidth, bmpHeight, startX, eHeight, eWidth, startY);

			integralImage retIntegral = new integralImage(bmpHeight, bmpWidth, imgBytes, offBits, startX, eHeight, eWidth, startY);

			return retIntegral;
		}


		/// <summary>
		/// 指定範囲の色を判定値に置き換えたbitmap配列を作る
		/// </summary>
		/// <param name="byteArray">Byte配列</param>
		/// <param name="offBits">ビットマップのoffbit</param>
		/// <param name="bmpWidth">ビットマップの横幅</param>
		/// <param name="bmpHeight">ビットマップの縦幅</param>
		/// <param name="startX">始点X</param>
		/// <param name="startY">始点Y</param>
		/// <param name="eWidth">終点X</param>
		/// <param name="eHeight">終点Y</param>
		/// <returns>bitmap配列</returns>
		private byte[] chgMaxValFromRGB(byte[] byteArray, uint offBits, int bmpWidth, int bmpHeight, int startX = 0, int startY = 0, int eWidth = 0, int eHeight = 0) {

			// An eHeight or eWidth of 0 stands for the full height or width of the bitmap.
			if (eHeight == 0) {
				eHeight = bmpHeight;
			}
			if (eWidth == 0) {
				eWidth = bmpWidth;
			}

			// Colours are read from byteArray and written to retBytes, so converting one pixel
			// never changes what the next one reads; pixels outside the rectangle keep their
			// original bytes.
			byte[] retBytes = new byte[0];

			Array.Resize<byte>(ref retBytes, byteArray.Length);

			//byteArrayをretBytesにコピー
			byteArray.CopyTo(retBytes, 0);

			//色付きの線をけずる
			int stride = bmpWidth * 4;
			// Each pixel takes four bytes and rows lie bmpWidth * 4 bytes apart. With cnt =
			// stride*y + offBits - 1 + 4x, the bytes at cnt+1, cnt+2 and cnt+3 are read as blue,
			// green and red, and the pixel's fourth byte is left as it was.
			for (int eachY = startY; !(eachY > eHeight - 1); eachY++) {
				for (int eachX = startX; !(eachX > eWidth - 1); eachX++) {
					int putItemY = 4 * eachX;
					long cnt = (int)((stride * eachY) + offBits - 1) + putItemY;

					int red = byteArray[cnt + 3];
					int green = byteArray[cnt + 2];
					int blue = byteArray[cnt + 1];

					//カラー画像を白黒画像に変換する
					int newMax = GetJudgeValue(red, green, blue);

					retBytes[cnt + 1] = (byte)newMax;
					retBytes[cnt + 2] = (byte)newMax;
					retBytes[cnt + 3] = (byte)newMax;

				}
			}
			return retBytes;
		}
		/// <summary>
		/// Grey level from one colour: the largest channel, so strongly coloured pixels come out
		/// nearly as bright as white while grey and black stay dark. It is raised by 10% when green
		/// is under 120, when green is the lowest channel and the three sum below 600, or otherwise
		/// when green is under 160, or under 220 with green less than 30 above both red and blue.
		/// </summary>
		public int GetJudgeValue(int redInt, int greenInt, int blueInt) {
			//緑と青の差
			int retValMB = greenInt - blueInt;
			//緑と赤の差
			int retValGR = greenInt - redInt;

			//RGBの最大値
			int retVal = Math.Max(Math.Max(redInt, greenInt), blueInt);

			// Examples: (200, 100, 210) gives 231; (230, 60, 60) gives 253; (50, 50, 50) gives 55;
			// (250, 250, 250) stays 250; (180, 200, 190) gives 220.
			if (greenInt < 120 || (Math.Max(retValMB, retValGR) < 0 && (blueInt + greenInt + redInt) < 600)) {
			
				//最大値の1.1倍にしてあげる。
				retVal = (int)(retVal * 1.1);
			} else {
				if (greenInt < 160 || (greenInt < 220 && retValGR < 30 && retValMB < 30)) {
					retVal = (int)(retVal * 1.1);
				}
			}
			// The 10% raise can take 240 to 264, so the result is capped at 255 to fit in a byte.
			if (retVal > 255) {
				retVal = 255;
			}
			return retVal;
		}

		/// <summary>
		/// Scores one mark area on a 3-by-3 grid: for タテ棒 the grid spans the area's last and first
		/// units, pushed outward by 0.4 of a unit width; for ヨコ棒 both points stay at (0, 0).
		/// </summary>
		private void testOpticalCaractorReading(DataRow imageFileRow, DataRow markArea
										, ScannedDataEntity ScannedDataEntity, SheetInfoEntity sheetInfoEntity, ReadSettingEntity readSettingEntity,
										byte[] byteArray, uint offBits, int bmpWidth, int bmpHeight,
										float horizontalResolution, float verticalResolution, LocationAdjuster locationAdjuster,
										digitalMarkDirection dmDirection, int Angle) {
			//markAreaの一番上と一番下のマークユニット
			DataRow markArea1 = null;
			DataRow[] markUnits1 = null;

			RectangleF ret;
			RectangleF tmpRet;

			ret = new RectangleF();
			tmpRet = new RectangleF();
			markArea1 = markArea;
			markUnits1 = sheetInfoEntity.GetMarkUnits((int)markArea1.Field<Int64>("ID"));

			switch (dmDirection) {
				case digitalMarkDirection.ヨコ棒:
					break;
				case digitalMarkDirection.タテ棒:
					DataRow MarkUnit1 = markUnits1[markUnits1.Length-1];
					DataRow MarkUnit2 = markUnits1[0];

					ret = new RectangleF((float)MarkUnit1.Field<double>("x"),
										(float)MarkUnit1.Field<double>("y"),
										(float)MarkUnit1.Field<double>("width"),
										(float)MarkUnit1.Field<double>("height"));
					tmpRet = new RectangleF((float)MarkUnit2.Field<double>("x"),
										(float)MarkUnit2.Field<double>("y"),
										(float)MarkUnit2.Field<double>("width"),
										(float)MarkUnit2.Field<double>("height"));

					//座標を求める
					ret = locationAdjuster.Adjust(ret);
					tmpRet = locationAdjuster.Adjust(tmpRet);

					//始点と終点をそれぞれ子枠の幅の0.4倍外側へずらす
					ret.X = ret.X - ret.Width* 0.4f;
					ret.Y = ret.Y - ret.Width* 0.4f;
					tmpRet.X = tmpRet.X + tmpRet.Width* 0.4f;
					tmpRet.Y = tmpRet.Y + tmpRet.Height + tmpRet.Width* 0.4f;
					break;
			}

			//判定エリアを分割してスコアを取得
			List<separateValue> sepValueList = getSeparateValueList(ret.Location, tmpRet.Location, byteArray, offBits, bmpWidth, bmpHeight, horizontalResolution, verticalResolution, locationAdjuster);


		}

		/// <summary>
		/// Splits the rectangle between the two points into 3 by 3 equal cells, filled row by row:
		/// cells 0 to 2 form the first row and cell 3 starts the next one at the left edge. Each
		/// cell's horizontal score is divided by its width and its vertical score by its height.
		/// Example: points (0, 0) and (9, 6) give cells 3 by 2, with cell 4 starting at (3, 2).
		/// </summary>
		public List<separateValue> getSeparateValueList(PointF sXYPoint,PointF eXYPoint, byte[] byteArray, uint offBits, int bmpWidth, int bmpHeight, float horizontalResolution, float verticalResolution, LocationAdjuster locationAdjuster) {
			//セグメント
			List<separateValue> separateValueList= new List<separateValue>();
			float width = (eXYPoint.X - sXYPoint.X) / 3;
			float height = (eXYPoint.Y - sXYPoint.Y) / 3;
			float nX = 0, nY = 0;

			nX = sXYPoint.X;
			nY = sXYPoint.Y;
			//3x3に分割する。
			for (int i = 0; i < 9; i++) {
				separateValue tmpValue=new separateValue();
				
				tmpValue.No = i;
				if (i == 0) {
					nX = sXYPoint.X;
					nY = sXYPoint.Y;
				} else if (i % 3 == 0) {
					nX = sXYPoint.X;
					nY += height;
				} else {
					nX += width;
				}
				tmpValue.x = nX;
				tmpValue.y = nY;
				tmpValue.width = width;
				tmpValue.height = height;

				tmpValue = getSeparateValueScore(byteArray, offBits, bmpWidth, bmpHeight, horizontalResolution, verticalResolution, locationAdjuster, tmpValue.x, tmpValue.y,
																								tmpValue.x + tmpValue.width, tmpValue.y + tmpValue.height);

				tmpValue.horizonScore = tmpValue.horizonScore / width;
				tmpValue.verticalScore = tmpValue.verticalScore / height;
				separateValueList.Add(tmpValue);
			}
			return separateValueList;
		}

		//mm座標をピクセル数に置き換えてスコアを求める
		private separateValue getSeparateValueScore(byte[] byteArray, uint offBits, int bmpWidth, int bmpHeight,
														float horizontalResolution, float verticalResolution, LocationAdjuster locationAdjuster,
														double sXYPoint_X = 0, double sXYPoint_Y = 0, double eXYPoint_X = 0, double eXYPoint_Y = 0) {

			// Converts the cell's corners to pixels and draws its outline on the debug image while
			// Y still counts from the top, then flips both Y values and, as in getIntegralImage,
			// passes the smaller flipped row as the start.
			int startX = Convert.ToInt32(ImageControler.ConvertMillimeterToPixel((double)sXYPoint_X, (double)horizontalResolution));
			int startY = Convert.ToInt32(ImageControler.ConvertMillimeterToPixel((double)sXYPoint_Y, (double)verticalResolution));

			int eWidth = Convert.ToInt32(ImageControler.ConvertMillimeterToPixel((double)eXYPoint_X, (double)horizontalResolution));
			int eHeight = Convert.ToInt32(ImageControler.ConvertMillimeterToPixel((double)eXYPoint_Y, (double)verticalResolution));

			//デバッグ用座標
			DebugImageCreator.debugImageCreator.DrawRectangle(Color.Blue, startX, startY, (eWidth - startX), (eHeight - startY));

			startY = bmpHeight - startY - 1;
			eHeight = bmpHeight - eHeight - 1;

			// Each cell converts colours on its own full copy of the bitmap before its edges are
			// scored.
			byte[] imgBytes = chgMaxValFromRGB(byteArray, offBits, bmpWidth, bmpHeight, startX, eHeight, eWidth, startY);

			return judgeScore(imgBytes, offBits, bmpWidth, bmpHeight, horizontalResolution, verticalResolution, locationAdjuster, startX, eHeight, eWidth, startY);

		}
		//ソーベルフィルタでエッジを検出してスコアを求める
		private separateValue judgeScore(byte[] byteArray, uint offBits, int bmpWidth, int bmpHeight,
										float horizontalResolution, float verticalResolution, LocationAdjuster locationAdjuster,
										int startX = 1, int startY = 1, int eWidth = 0, int eHeight = 0) {
			// An eHeight or eWidth of 0 stands for the full bitmap.
			if (eHeight == 0) {
				eHeight = bmpHeight;
			}
			if (eWidth == 0) {
				eWidth = bmpWidth;
			}
			//ソーベルフィルタ（横３×縦３）
			int[] xDyM = new[] {-1, 0, 1,
								-2, 0, 2,
								-1, 0, 1};
			int[] yDyM = new[] {-1,-2,-1,
								 0, 0, 0,
								 1, 2, 1};

			// filtSigh 3 with offset -1 makes filtCount 2, so both neighbour loops run from -1 to
			// 1 around the pixel.
			int filtSigh = 3;
			int offset = -1;
			int filtCount = offset + filtSigh;

			byte[] retSobelBytes = null;
			//リサイズ
			Array.Resize<byte>(ref retSobelBytes, bmpHeight * bmpWidth);


			List<edge> xEdge = new List<edge>();
			List<edge> yEdge = new List<edge>();
			//行
			for (int y = eHeight - 1; !(y < startY); y += -1) {
				//1行のバイト数
				long stride = bmpWidth * 4;
				//列
				for (int x = startX; !(x > eWidth - 1); x++) {
					int putItemY = 4 * x;
					//その場所の一番最初
					long cnt = (int)((stride * y) + offBits - 1) + putItemY;
					// Darkness is 255 minus the converted grey level, and only pixels darker than
					// 50 are tested. Each kernel is applied to the darkness of the 3 by 3
					// neighbourhood; a pixel counts towards a score when that kernel's sum exceeds
					// 50, and each score adds up the darkness of the pixels that counted.
					int tmpVal = 255 - byteArray[cnt + 1];
					if (tmpVal > 50) {
						double XdirTotal = 0;
						double YdirTotal = 0;
						for (int j = offset; j < filtCount; j++) {
							for (int i = offset; i< filtCount; i++) {
								int putItemYCross = 4 * (x + j);

								long crosCnt = (int)((stride * (y + i)) + offBits - 1) + putItemYCross;
								//フィルタにかけてX方向のエッジを求める
								XdirTotal += xDyM[((j - offset) * filtSigh) + (i - offset)] * (255 - byteArray[crosCnt + 1]);
								//フィルタにかけてY方向のエッジを求める
								YdirTotal += yDyM[((j - offset) * filtSigh) + (i - offset)] * (255 - byteArray[crosCnt + 1]);

							}
						}
						if (XdirTotal > 50) {
							edge tmpEdge = new edge();
							tmpEdge.x = x;
							tmpEdge.y = y;
							tmpEdge.value = tmpVal;
							xEdge.Add(tmpEdge);

							// The debug image marks a counted pixel in gold or green according to
							// which of the two sums is larger, with its row flipped back to
							// top-down.
							if(XdirTotal>YdirTotal){
								DebugImageCreator.debugImageCreator.DrawRectangle(Color.Gold, x, bmpHeight - y-1, 1, 1);
							}
						}
						if (YdirTotal > 50) {
							edge tmpEdge = new edge();
							tmpEdge.x = x;
							tmpEdge.y = y;
							tmpEdge.value = tmpVal;
							yEdge.Add(tmpEdge);

							if (YdirTotal > XdirTotal) {
								DebugImageCreator.debugImageCreator.DrawRectangle(Color.Green, x, bmpHeight - y - 1, 1, 1);
							}
						}
					}
				}
			}

			separateValue retSep = new separateValue();

			// Only the two scores are set on the returned value.
			retSep.horizonScore= xEdge.Sum(h => h.value);
			retSep.verticalScore= yEdge.Sum(v => v.value);
			
			return retSep;

		}


		/// <summary>
		/// エッジに関する値を判定する
		/// </summary>
		/// <param name="sobelBmpBytes">ソーベルフィルタをかけたbitmap</param>
		/// <returns>大きさ</returns>
		private int getEdgeValue(byte[] sobelBmpBytes) {

			return 0;
		}

	}
}
