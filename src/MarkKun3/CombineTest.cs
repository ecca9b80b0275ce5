/*
 * Moves combined results between the registration display table and an Excel sheet, in both
 * directions. Output sorts the rows by key and drops the screen-only columns. It then turns the
 * free-format symbols (○, △n, ×) into numeric scores, marks the header and name-key ranges as
 * text, and writes the file through OutputData. Import renames columns from katakana to numbers
 * when the sheet asks for it, decodes the name-key columns, and maps hyphen variants to the
 * sheet's own hyphen mark. It then turns numeric free-format scores back into symbols and
 * registers each row as new sheet pages and cell values in the scanned data, saving once at the
 * end. Both directions use GetFreeformatQuestionRow, so a Skip question takes its scoring type and
 * score from the nearest earlier non-Skip question.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Data;
using System.Windows.Controls;
using System.Windows;

using Microsoft.VisualBasic;

using Definition;
using static Definition.Enums;
using Definition.QuestionSetting;

using Core;
using static Core.ExcelDealer;

namespace MarkKun3 {
  /// <summary>
  /// Holds no fields: every method works only on its arguments and the entities passed in, so one
  /// instance can serve both output and import.
  /// </summary>
  public class CombineTest {

    /// <summary>
    /// 出力処理の数字エラーチェック
    /// </summary>
    /// <param name="errorTable">エラーリスト</param>
    /// <returns>エラーが存在するエラー種類名の一覧（改行区切り）</returns>
    public string Output_NumberErrorCheck(DataTable errorTable) {
      // Collects one line per blocking error row, so an empty result means output may go ahead.
      StringBuilder allErrorTypeName = new StringBuilder();
      foreach(DataRow errorRow in errorTable.Rows) {
        ErrorJudgeType errorJudgeType = (ErrorJudgeType)errorRow["judgeType"];
        // The count is parsed from its string form, so the column may hold either a number or
        // numeric text; rows with zero are skipped whatever their type.
        if(int.Parse(errorRow["errorCount"].ToString()) > 0) {
          // Only grade/class/number errors (not in the roster, the same number twice) and
          // too-many/too-few number marks block output; other judge types (unscored among them,
          // which only asks for confirmation) are ignored even with a positive count.
          if(errorJudgeType == ErrorJudgeType.nameListError || errorJudgeType == ErrorJudgeType.multiMarkError || errorJudgeType == ErrorJudgeType.noMarkError || errorJudgeType == ErrorJudgeType.duplicationError) {
            // Appends once per matching row, so two rows with the same name show that name twice.
            allErrorTypeName.AppendLine(errorRow["errorTypeName"].ToString());
          }
        }
      }
      return allErrorTypeName.ToString();
    }

    /// <summary>
    /// 出力処理の未採点エラーチェック
    /// </summary>
    /// <param name="errorTable">エラーリスト</param>
    /// <returns>未採点エラーが存在する場合trueを返却</returns>
    public bool Output_UngradedErrorCheck(DataTable errorTable) {
      // notScoring is tested as a bit flag: a row counts when its judge type contains every
      // notScoring bit and its count is positive. The Field<int> read requires the count column to
      // hold an int.
      return errorTable.AsEnumerable().Where(x => (x.Field<ErrorJudgeType>("judgeType") & ErrorJudgeType.notScoring) == ErrorJudgeType.notScoring && x.Field<int>("errorCount") > 0).ToList().Count > 0 ? true : false;
    }

    /// <summary>
    /// 出力データを作成して出力します。
    /// </summary>
    /// <param name="outputFilePath">出力先のファイル</param>
    /// <param name="displayDt">表示用登録画面テーブル</param>
    /// <param name="questionSettingEntity">設問データ</param>
    /// <param name="namelistEntity">氏名リストEntity</param>
    public void Output(string outputFilePath, DataTable displayDt, QuestionSettingEntity questionSettingEntity, NamelistEntity namelistEntity) {
      //表示用登録画面テーブルをkeyでソートして出力結果をソートした状態にする
      displayDt = displayDt.AsEnumerable()
          .OrderBy(x => x.Field<string>("key"))
        .CopyToDataTable();

      //出力に不要なカラムを削除する。
      displayDt.Columns.Remove("rowNumber");
      // These columns serve only the registration screen. They are removed before the conversion
      // and the format list, so the column indexes used for formatting match the sheet that is
      // written. Remove throws if a named column is absent, and CopyToDataTable above throws on a
      // table with no rows. The sort compares keys as strings, so "10" comes before "9".
      displayDt.Columns.Remove("sheetOrderNumber");
      displayDt.Columns.Remove("key");
      displayDt.Columns.Remove("isAnswerOrAllocation");

      //フリーフォーマットの処理
      this.ConvertOutputData(ref displayDt, questionSettingEntity);

      //数値型のフォーマット作成
      List<NumberFormat> numberFormatList = this.createNumberFormatList(displayDt, namelistEntity);

      //出力データをExcelに出力する
      OutputData.OutputExcelFile(outputFilePath, displayDt, numberFormatList);
    }

    /// <summary>
    /// フォーマットするデータを変換します。
    /// </summary>
    /// <param name="displayDt">表示用登録画面テーブル</param>
    /// <param name="questionSettingEntity">設問データ</param>
    private void ConvertOutputData(ref DataTable displayDt, QuestionSettingEntity questionSettingEntity) {
      // 使われている設問名一覧を取得する（可変の配点欄対応）
      IEnumerable<string> useQuestionNames = questionSettingEntity.GetUsesQuestionNameList();
      //設問名でループ
      DataTable questionSetting = questionSettingEntity.DisplayQuestionSettingDt;
      // Question names with no matching column in the table are skipped.
      foreach(var questionName in useQuestionNames) {
        //取得した設問名のカラムがtableに存在しているかどうか
        if(displayDt.Columns.Cast<DataColumn>().Select(x => x.ColumnName).Contains(questionName)) {
          //取得した設問名のフリーフォーマット情報（中間マークの場合は直前の設問の行を返す）
          DataRow freeformatQuestionRow = GetFreeformatQuestionRow(questionSetting, questionName);

          //取得した設問名から採点タイプを取得して
          var scoringType = (QuestionSettingEntity.ScoringTypeEnum)(int)long.Parse(freeformatQuestionRow[QuestionSettingEntity.GetColumnName_displayTable_ScoringType()].ToString());
          // The type comes from the resolved row, so Skip questions that follow a markScoreAdd or
          // numMark question are converted as well; every other type is left as text.
          switch(scoringType) {
            case QuestionSettingEntity.ScoringTypeEnum.markScoreAdd:
            case QuestionSettingEntity.ScoringTypeEnum.numMark:

              //設問データから配点を取得
              string scoreDt = freeformatQuestionRow.Field<string>(QuestionSettingEntity.GetColumnName_displayTable_Score());

              //カンマ区切りで分けて先頭のデータを取得。取得できなければ0
              decimal freeformatScore = decimal.Parse(scoreDt.Split(new char[] { ',' }).DefaultIfEmpty("0").First());
              // These must match the symbols written by ConvertImportData_FreeFormat, so a sheet
              // imported and exported again keeps its scores.
              string scoringCorrectSymbol = "○";
              string scoringPartialSymbol = "△";
              string scoringIncorrectSymbol = "×";

              //データを1行ずつ変換
              for(int i = 0; i < displayDt.Rows.Count; i++) {
                //1行ずつ取得
                DataRow dr = displayDt.Rows[i];
                //取得した行から設問名に対応したカラムの1つのデータを取得
                string cellValue = dr.Field<string>(questionName);
                // With a full score of 5: "○" gives 5, "△3" gives 3, "×" gives 0, and a cell with
                // none of the symbols gives null, written as an empty string.
                decimal? convertCellValue = this.CreateCellValueToScore(cellValue, freeformatScore, scoringCorrectSymbol, scoringPartialSymbol, scoringIncorrectSymbol);
                if(convertCellValue == null) {
                  //セルの値を空に変更する
                  dr.SetField<string>(questionName, "");
                } else {
                  //データを配点に変換してdisplayDtを置き換える
                  dr.SetField<string>(questionName, convertCellValue.ToString());
                }
              }

              break;
            // continue moves on to the next question name.
            default:
              //変換はしない
              continue;
          }
        }
      }
    }

    /// <summary>
    /// 設問のフリーフォーマット設定行を取得します。
    /// ※中間マークの設問の場合は、直前にある中間マークでない設問の設定行を取得する。
    /// </summary>
    /// <param name="questionSettingDt">設問セッティングDataTable</param>
    /// <param name="questionName">探す設問名</param>
    /// <returns>探した設問のDataRow</returns>
    public static DataRow GetFreeformatQuestionRow(DataTable questionSettingDt, string questionName) {
      //渡された設問名から設問セッティングの対象のデータを取得する
      DataRow targetRow = questionSettingDt.AsEnumerable().FirstOrDefault(r => r.Field<string>(QuestionSettingEntity.GetColumnName_displayTable_QuestionName()) == questionName);

      //採点タイプを取得して中間マークのときは直前の中間マークでない設問を対象にする
      var scoringType = (QuestionSettingEntity.ScoringTypeEnum)(int)long.Parse(targetRow[QuestionSettingEntity.GetColumnName_displayTable_ScoringType()].ToString());
      // Resolves a Skip row to the nearest earlier non-Skip row. With Q1 numMark, Q2 Skip, Q3
      // Skip, Q3 resolves to Q1. The name must exist in the table, because targetRow is indexed
      // without a null check.
      if(scoringType == QuestionSettingEntity.ScoringTypeEnum.Skip) {
        // Position in the table's own row order, which defines what "earlier" means.
        int targetRowIndex = questionSettingDt.Rows.IndexOf(targetRow);
        for(int i = targetRowIndex - 1; i >= 0; i--) {
          int scoringType2 = (int)long.Parse(questionSettingDt.Rows[i][QuestionSettingEntity.GetColumnName_displayTable_ScoringType()].ToString());
          if(scoringType2 != (int)QuestionSettingEntity.ScoringTypeEnum.Skip) {
            return questionSettingDt.Rows[i];
          }
        }
      }
      // Reached for non-Skip questions, and for a Skip question with no non-Skip row before it,
      // which then returns itself.
      return targetRow;
    }

    /// <summary>
    /// 出力する際のフリーフォーマットをチェックし、変換する。
    /// ※数字エラーチェック、未採点エラーチェックを通っているのでnullは存在しない
    /// </summary>
    /// <param name="cellValue">出力対象のセルの値</param>
    /// <param name="allocationCorrect">フォーマットの正解の配点</param>
    /// <param name="symbolCorrect">フォーマットの正解の記号</param>
    /// <param name="symbolPartial">フォーマットの部分点の記号</param>
    /// <param name="symbolIncorrect">フォーマットの不正解の記号</param>
    /// <returns>変換後の配点（記号を含まない場合はnull）</returns>
    private decimal? CreateCellValueToScore(string cellValue, decimal allocationCorrect, string symbolCorrect, string symbolPartial, string symbolIncorrect) {
      //セルの値に採点レベルのテキストが入っている場合は採点レベルを取り除く
      if(cellValue.Contains('[')) {
        // Text from the first '[' onward is a scoring-level suffix, e.g. "○[2]" becomes "○".
        cellValue = cellValue.Substring(0, cellValue.IndexOf('['));
      }
      // The checks run in order correct, incorrect, partial, so a cell holding both ○ and △ counts
      // as correct. For a partial mark, the text left after removing △ must parse as a decimal,
      // e.g. "△2.5" gives 2.5.
      if(cellValue.Contains(symbolCorrect)) {
        //正解の記号を含む場合は正解の配点を返却
        return allocationCorrect;
      } else if(cellValue.Contains(symbolIncorrect)) {
        //不正解の記号を含む場合は0を返却
        return 0;
      } else if(cellValue.Contains(symbolPartial)) {
        //部分点の記号を含む場合は0以上が入っている為配点にして返却
        return decimal.Parse(cellValue.Replace(symbolPartial, ""));
      } else {
        // No symbol was found, for example in a blank cell; the caller writes an empty string.
        return null;
      }
    }
    /// <summary>
    /// 数字型のフォーマットリスト作成
    /// </summary>
    /// <param name="outputDt">表示用登録画面用情報テーブル</param>
    /// <param name="namelistEntity">氏名リストEntity</param>
    /// <returns>数字型のフォーマットリスト</returns>
    private List<NumberFormat> createNumberFormatList(DataTable outputDt, NamelistEntity namelistEntity) {
      List<string> keyPropertyNameList = namelistEntity.GetKeyPropertyNameList();
      List<string> propertyNameList = namelistEntity.GetPropertyNameList();
      // "@" is Excel's text format. Positions are 1-based, with the header at row 1 and data from
      // row 2, which is why column indexes get +1.
      List<NumberFormat> numberFormatList = new List<NumberFormat>();

      //DataTableのヘッダーはすべて文字列
      numberFormatList.Add(new NumberFormat("", "@", 1, 1, 1, outputDt.Columns.Count));

      //氏名KeyはすべてString
      foreach(string keyPropertyName in keyPropertyNameList) {
        // Each name-key column is formatted as text across every data row, so Excel keeps values
        // such as "007" and does not turn them into 7.
        numberFormatList.Add(new NumberFormat("", "@", 2, outputDt.Columns.IndexOf(keyPropertyName) + 1, outputDt.Rows.Count, 1));
      }

      //最初の氏名項目も文字列に変更
      numberFormatList.Add(new NumberFormat("", "@", 2, outputDt.Columns.IndexOf(propertyNameList[0]) + 1, outputDt.Rows.Count, 1));


      return numberFormatList;
    }

    /// <summary>
    /// 結合済みのデータを変換して取り込みます。
    /// </summary>
    /// <param name="importDt">結合済み出力DataTable</param>
    /// <param name="sheetInfoEntity">現在の起動年度用のシート情報</param>
    /// <param name="scannedDataEntity">現在の起動年度用のスキャン取込情報</param>
    /// <param name="questionSettingEntity">現在の起動年度用の設問設定</param>
    /// <param name="namelistEntity">現在の起動年度用の氏名リスト</param>
    public void ImportCombineData(DataTable importDt, SheetInfoEntity sheetInfoEntity, ScannedDataEntity scannedDataEntity, QuestionSettingEntity questionSettingEntity, NamelistEntity namelistEntity) {

      ////変換処理(読込時のシートによる設問名の変換設定によって結合シートは変換される)
      ConvertImportData_Number(ref importDt, scannedDataEntity, sheetInfoEntity, namelistEntity);
      // Runs after ConvertImportData_Number has renamed the columns, because the question names
      // used here are matched against column names. Mark conversion skips the free-format types
      // and FreeFormat handles only those, so these two steps never touch the same column.
      ConvertImportData_Mark(ref importDt, questionSettingEntity, sheetInfoEntity);
      ConvertImportData_FreeFormat(ref importDt, questionSettingEntity);

      ////DataBaseに取り込みimportDtを登録
      RegistImportData(scannedDataEntity, sheetInfoEntity, importDt);

    }

    /// <summary>
    /// 数字の変換処理。
    /// </summary>
    private void ConvertImportData_Number(ref DataTable importDt, ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity, NamelistEntity namelistEntity) {
      //シートから読取時の設問名の形式を確認して変換
      DataRow dr = sheetInfoEntity.GetSheets()[0];
      // Only the first sheet's questionNameType option decides whether columns are renamed.
      long sheetID = dr.Field<long>("ID");
      string[] questionNameTypes = sheetInfoEntity.GetOptionValue(Definition.Enums.Attribute.Sheet, (int)sheetID, "questionNameType");
      // An empty option array means the columns keep their names.
      if(questionNameTypes.Length > 0 && int.Parse(questionNameTypes[0]) == (int)QuestionNameConverter.QuestionNameTypeEnum.番号) {
        foreach(DataColumn column in importDt.Columns) {
          // Columns with an empty name are left as they are.
          if(column.ColumnName != null && column.ColumnName.ToString().Length > 0) {
            column.ColumnName = QuestionNameConverter.ConvertQuestionNameKatakanaToNumber(column.ColumnName.ToString());
          }
        }
      }

      // 文字列変換の準備
      string stringConvertSettingRoot = Path.Combine(ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", ""), ConfigControler.GetAppConfigValue("StringConvertPatternDirectoryName", ""));
      // The pattern directory is the configured root save directory joined with the pattern
      // directory name.
      StringConvertor stringConvertor = new StringConvertor(stringConvertSettingRoot, scannedDataEntity.GetStringConvertSetting());

      //氏名キーの名前のリストを用意
      List<string> propertyName_Key = namelistEntity.PropertyDt.AsEnumerable().Where(x => x.Field<string>("ISKEY") == "True").Select(x => x.Field<string>("propertyName")).ToList<string>();

      //転記結果の文字列を氏名リストのPropertyNameでループ
      foreach(DataRow row in importDt.Rows) {
        // Only properties whose ISKEY text is exactly "True" are decoded. The decoded value
        // replaces the cell in place.
        foreach(string propertyName in propertyName_Key) {
          //文字列変換のDecodeを行う。
          string afterConvert = stringConvertor.Decode(row.Field<string>(propertyName), propertyName);
          row.SetField<string>(propertyName, afterConvert);
        }
      }
    }

    /// <summary>
    /// マークの変換処理。（ハイフン類の記号をマークの設定値の記号に置き換えておく）
    /// </summary>
    private void ConvertImportData_Mark(ref DataTable importDt, QuestionSettingEntity questionSettingEntity, SheetInfoEntity sheetInfoEntity) {
      //設問名でループ
      IEnumerable<string> useQuestionNames = questionSettingEntity.GetUsesQuestionNameList();
      DataTable questionSetting = questionSettingEntity.DisplayQuestionSettingDt;
      // Only questions whose resolved type is not Skip, markScoreAdd or numMark are converted
      // here.
      foreach(var questionName in useQuestionNames) {
        //取得した設問名のカラムがtableに存在しているかどうか
        if(importDt.Columns.Cast<DataColumn>().Select(x => x.ColumnName).Contains(questionName)) {

          //取得した設問名のフリーフォーマット情報（中間マークの場合は直前の設問の行を返す）
          DataRow freeformatQuestionRow = GetFreeformatQuestionRow(questionSetting, questionName);

          //取得した設問名から採点タイプを取得して
          var scoringType = (QuestionSettingEntity.ScoringTypeEnum)(int)long.Parse(freeformatQuestionRow[QuestionSettingEntity.GetColumnName_displayTable_ScoringType()].ToString());

          //フリーフォーマットの設問はこの変換をしない
          if(scoringType != QuestionSettingEntity.ScoringTypeEnum.Skip
            && scoringType != QuestionSettingEntity.ScoringTypeEnum.markScoreAdd
            && scoringType != QuestionSettingEntity.ScoringTypeEnum.numMark
            && scoringType != QuestionSettingEntity.ScoringTypeEnum.numMark
            && scoringType != QuestionSettingEntity.ScoringTypeEnum.numMark
            && scoringType != QuestionSettingEntity.ScoringTypeEnum.numMark
            && scoringType != QuestionSettingEntity.ScoringTypeEnum.numMark
            && scoringType != QuestionSettingEntity.ScoringTypeEnum.numMark
            && scoringType != QuestionSettingEntity.ScoringTypeEnum.numMark
            && scoringType != QuestionSettingEntity.ScoringTypeEnum.numMark) {
            //要素毎にループ
            foreach(DataRow dr in importDt.Rows) {
              // The cell is narrowed to half-width and written back even when it holds no hyphen,
              // so every cell of these questions leaves this method in half-width form.
              string stringBeforeConvert = Strings.StrConv(dr.Field<string>(questionName), VbStrConv.Narrow, 1041);
              #region 記号変換
              //全角|半角|全て -> マークの設定値の記号に変換
              if(stringBeforeConvert.Contains("－") || stringBeforeConvert.Contains("-") || stringBeforeConvert.Contains("‐")) {
                //カテゴリー単体の場合、添字は0
                long[] target = sheetInfoEntity.getMarkCategoryIDs(questionName);
                // Only the first mark category ID of the question is used to find its mark areas.
                DataRow[] marks = sheetInfoEntity.GetMarkAreas(int.Parse(target.First().ToString()));
                string markValue = "";
                // Mark areas are searched in order, and the first unit whose value is one of the
                // three hyphen variants sets markValue.
                foreach(DataRow getMark in marks) {
                  DataRow[] markUnits = sheetInfoEntity.GetMarkUnits(int.Parse(getMark["ID"].ToString()));
                  foreach(DataRow unit in markUnits) {
                    string value = unit["markValue"].ToString();
                    if(value == "－" || value == "-" || value == "‐") {
                      markValue = value;
                      break;
                    }
                  }
                  // Once found, all three variants become that one. For example, with "‐"
                  // configured, "1-2" becomes "1‐2". If no area has a hyphen unit, the narrowed
                  // text is kept.
                  if(markValue != "") {
                    stringBeforeConvert = stringBeforeConvert.Replace("‐", markValue);
                    stringBeforeConvert = stringBeforeConvert.Replace("-", markValue);
                    stringBeforeConvert = stringBeforeConvert.Replace("－", markValue);
                    break;
                  }
                }
              }
              #endregion
              dr.SetField<string>(questionName, stringBeforeConvert);
            }
          }
        }
      }
    }


    /// <summary>
    /// フリーフォーマットの変換処理。
    /// </summary>
    private void ConvertImportData_FreeFormat(ref DataTable importDt, QuestionSettingEntity questionSettingEntity) {
      //設問名でループ
      IEnumerable<string> useQuestionNames = questionSettingEntity.GetUsesQuestionNameList();
      DataTable questionSetting = questionSettingEntity.DisplayQuestionSettingDt;
      foreach(var questionName in useQuestionNames) {
        //取得した設問名のカラムがtableに存在しているかどうか
        if(importDt.Columns.Cast<DataColumn>().Select(x => x.ColumnName).Contains(questionName)) {

          //取得した設問名のフリーフォーマット情報（中間マークの場合は直前の設問の行を返す）
          DataRow freeformatQuestionRow = GetFreeformatQuestionRow(questionSetting, questionName);

          //取得した設問名から採点タイプを取得して
          var scoringType = (QuestionSettingEntity.ScoringTypeEnum)(int)long.Parse(freeformatQuestionRow[QuestionSettingEntity.GetColumnName_displayTable_ScoringType()].ToString());
          switch(scoringType) {
            case QuestionSettingEntity.ScoringTypeEnum.markScoreAdd:
            case QuestionSettingEntity.ScoringTypeEnum.numMark:

              //設問データから配点を取得
              string scoreDt = freeformatQuestionRow.Field<string>(QuestionSettingEntity.GetColumnName_displayTable_Score());

              //カンマ区切りで分けて先頭のデータを取得。取得できなければ0
              decimal freeformatScore = decimal.Parse(scoreDt.Split(new char[] { ',' }).DefaultIfEmpty("0").First());

              // Declared outside the loop but assigned in every branch before it is written, so no
              // value carries over between rows.
              string answerString = "";
              foreach(DataRow dr in importDt.Rows) {
                //取得した行から設問名に対応したカラムの1つのデータを取得
                string stringBeforeConvert = dr.Field<string>(questionName);
                // Blank cells stay blank; every other cell must parse as a number after narrowing.
                if(string.IsNullOrWhiteSpace(stringBeforeConvert)) {
                  continue;
                }
                // Every non-empty cell must parse as a number after narrowing; a symbolic cell
                // makes decimal.Parse throw.
                decimal dataValue = decimal.Parse(Strings.StrConv(stringBeforeConvert, VbStrConv.Narrow, 1041));
                // The reverse of CreateCellValueToScore. With a full score of 5: "5" gives "○",
                // "3" gives "△3", and "0" or a negative value gives "×". A value above the full
                // score, such as 7, gives "△7".
                if(dataValue == freeformatScore) {
                  answerString = "○";
                } else if(dataValue > decimal.Zero) {
                  // The decimal keeps its parsed scale, so "2.50" is written as "△2.50".
                  answerString = "△" + dataValue.ToString();
                } else {
                  answerString = "×";
                }
                dr.SetField<string>(questionName, answerString);
              }
              break;
            default:
              //変換はしない
              continue;
          }
        }
      }
    }

    /// <summary>
    /// 変換済みの結合入力DataTableをImportする。
    /// 出力されるシートは必ず連続・存在しているので、それを利用する。
    /// </summary>
    private void RegistImportData(ScannedDataEntity scannedDataEntity, SheetInfoEntity sheetInfoEntity, DataTable importDt) {
      // An empty table registers nothing and causes no database update.
      if(importDt.Rows.Count > 0) {
        //まず、シート番号をセットアップ
        int seatNumber = scannedDataEntity.GenerateSheetOrderNumber();

        // 文字列変換の準備
        string stringConvertSettingRoot = Path.Combine(ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", ""), ConfigControler.GetAppConfigValue("StringConvertPatternDirectoryName", ""));
        StringConvertor stringConvertor = new StringConvertor(stringConvertSettingRoot, scannedDataEntity.GetStringConvertSetting());

        // Double-sided sheets register two pages per row; any other scanning side registers one.
        int numberofPage = 1;
        int scanningSide = sheetInfoEntity.GetScanningSide();
        if(scanningSide == (int)ScanningSideType.DOUBLE) {
          //SIDE=0が表裏。1が片面(表面)、2が片面(裏面）
          numberofPage = 2;
        }

        // Starting ID, incremented once per imported row when frame-less lock rows are added.
        int frameLessSheetID = scannedDataEntity.GetFrameLessLockSheetID();

        //ParentDataUnitIDが参照できる
        long parentDataunitId = (scannedDataEntity as ScannedDataEntityUseDataUnit).parentDataUnitID;

        // The parentDataunitId read above requires scannedDataEntity to be a
        // ScannedDataEntityUseDataUnit; with any other type the as-cast gives null and the read
        // throws.
        int totalRow = importDt.Rows.Count;
        // Each import row becomes one sheet, with seatNumber rising by one per row from the first
        // generated order number.
        for(int i = 0; i < totalRow; i++) {
          // Holds the image order numbers of this row's pages; the first one and, for two pages,
          // the second are handed to the frame-less lock row.
          List<long> useImageFileOrderIdList = new List<long>();
          //Sheet数分繰り返し
          for(int ii = 1; ii <= numberofPage; ii++) {
            // 行を作る
            DataRow newimageFileRow = scannedDataEntity.GetNewImageFileRow();

            DataRow[] dr_SP = scannedDataEntity.GetSheetPage();
            DataRow getsheetPage = dr_SP[ii - 1];
            // Page ii normally uses sheet page ii-1, but when there is more than one page and that
            // page's sheetType is "SN-0431", the following page row is used instead.
            if(dr_SP.Length > 1 && dr_SP[ii - 1]["sheetType"].ToString() == "SN-0431") {
              getsheetPage = dr_SP[ii];
            }
            int sheetPageID = System.Convert.ToInt32(getsheetPage["scannedDataPageID"]);

            // Each page gets its own newly generated image order number, and all pages of a row
            // share the same sheetOrderNumber.
            int imageFileOrderNumber = scannedDataEntity.GenerateImageFileOrderNumber();
            newimageFileRow.SetField<long>("imageFileOrderNumber", imageFileOrderNumber);
            newimageFileRow.SetField<long>("scannedDataPageID", sheetPageID);
            newimageFileRow.SetField<long>("sheetOrderNumber", seatNumber);
            newimageFileRow.SetField<long>("pageNumber", ii);
            newimageFileRow.SetField("identifierValue", "");
            newimageFileRow.SetField<long>("readImageMode", 0);
            newimageFileRow.SetField<long>("readErrorType", 0);
            newimageFileRow.SetField<long>("sheetImageType", 1);
            newimageFileRow.SetField("originalFileName", "");
            newimageFileRow.SetField("fileName", "");
            scannedDataEntity.AddImageFileRow(newimageFileRow);
            useImageFileOrderIdList.Add(imageFileOrderNumber);

            var dr_SG = scannedDataEntity.GetGroups(sheetPageID);

            // Each group on this page takes its value from the import column whose name equals the
            // group's display name; a group with no such column is registered with an empty
            // string.
            foreach(var dr_g in dr_SG) {
              //シートの中に存在しているgroup = OCRUnit = スキャンで設定しているシートに貼ったグループ名
              string displayName = dr_g.Field<string>("displayName");
              string cellValue = "";
              //このシートにテーブルあるか
              if(importDt.Columns.Cast<DataColumn>().Select(x => x.ColumnName).Contains(displayName)) {
                cellValue = importDt.Rows[i][displayName].ToString();
              }
              //セルの値を登録
              int seat = Convert.ToInt32(newimageFileRow.Field<object>("sheetOrderNumber"));
              int groupId = (int)dr_g.Field<long>("groupID");
              // seat equals seatNumber, read back from the row that was just filled in.
              scannedDataEntity.SetOrAddCellValue(displayName, seat, cellValue, groupId, imageFileOrderNumber, false);
            }
          }
          if(scannedDataEntity.isFrameLess) {
            // One lock-sheet row is added per imported row, numbered after the rows already
            // present; -1 stands in for the second image when there is only one page.
            scannedDataEntity.AddFrameLessLockSheet(frameLessSheetID, parentDataunitId, scannedDataEntity.GetFrameLessLockSheet().Rows.Count + 1, useImageFileOrderIdList[0], useImageFileOrderIdList.Count > 1 ? useImageFileOrderIdList[1] : -1, "", "", false, true);
            frameLessSheetID++;
          }
          seatNumber++;
        }
        // All rows are saved in one update once every sheet has been added.
        scannedDataEntity.UpdateDataBase();
      }
    }



  }
}
