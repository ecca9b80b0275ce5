/*
 * Keeps an in-memory table of mark error kinds. Each row holds an error number, a display name, a
 * judge type, a normal and a checked cell color, and a visible flag. Rows are added through
 * AddMarkErrorInfo, either directly or through the lookup-or-add methods, and each new row takes
 * the next power of two as its number. Lookup methods map numbers back to names or judge types,
 * and judge types to numbers. SaveToXml and LoadFromXml store the table in a file named in app
 * config, turning the colors into RGB code strings and back.
 */
using System.Linq;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Xml;
using Core;
using static Definition.Enums;

namespace Definition
{
    //エラー種別を管理するクラス
    //解答表フォーマットXM解析:設計者以外による編集が可能

    public class MarkErrorDifinitionEntity
    {

        /// <summary>
        /// The one store that every method reads and writes. The constructor creates it empty and
        /// no shown code replaces it, so the reference returned by GetMarkErrorInfoTable stays
        /// current.
        /// </summary>
        private DataTable markErrorInfoTable;

        //エラー番号の列名（読み取り専用）
        private const string columnName_ErrorNumber = "markErrorType";
        /// <summary>
        /// These column-name properties let callers index rows of the table returned by
        /// GetMarkErrorInfoTable without copying the string constants.
        /// </summary>
        public string ErrorNumberColumnName { get { return columnName_ErrorNumber; } }

        //エラー番号に対応する表示名（外部から呼び出すので、プロパティでアクセス）
        private const string columnName_DisplayName = "errorTypeName";
        public string DisplayNameColumnName { get { return columnName_DisplayName; } }

        //エラー判定種別
        private const string columnName_JudgeType = "judgeType";
        public string JudgeTypeColumnName { get { return columnName_JudgeType; } }

        //エラーセルの色
        private const string columnName_CellColor = "cellColor";
        public string CellColorColumnName { get { return columnName_CellColor; } }

        //エラーセルの色（いわゆるチェック済み：JudgeStatus.Checkedを選択した際に色リフレッシュ）
        private const string columnName_CellColorChecked = "cellColorChecked";
        public string CellColorCheckedColumnName { get { return columnName_CellColorChecked; } }




        private const string columnName_Visible = "visible";
        /// <summary>
        /// Despite its name, this returns the name of the visible column, not a visibility value.
        /// </summary>
        public string Visible{ get { return columnName_Visible; } }

        public MarkErrorDifinitionEntity()
        {
            markErrorInfoTable = InitializeMarkErrorInfoTable();
        }


        //初期設定
        private DataTable InitializeMarkErrorInfoTable()
        {
            DataTable dt = new DataTable(@"MarkErrorInfo");
            dt.Columns.Add(columnName_ErrorNumber, typeof(long));
            dt.Columns.Add(columnName_DisplayName, typeof(string));
            // The column types are fixed here. SaveToXml copies this schema and switches only the
            // two Color columns to string, so any new Color column would also need handling there.
            dt.Columns.Add(columnName_JudgeType, typeof(Enums.ErrorJudgeType));
            dt.Columns.Add(columnName_CellColor, typeof(Color));
            dt.Columns.Add(columnName_CellColorChecked, typeof(Color));

            dt.Columns.Add(columnName_Visible, typeof(bool));

            return dt;

        }


        public long AddMarkErrorInfo(string displayColumnName, Enums.ErrorJudgeType judgeType, Color cellColor, Color cellColorChecked, bool visible = true)
        {
            // The number is 1 shifted left by the current row count, so the first row gets 1, the
            // second 2 and the third 4. While the table has fewer than 64 rows, each row owns a
            // distinct single bit. Rows appended by LoadFromXml also count toward the next number.
            long markErrorNumber = (long)1 << markErrorInfoTable.Rows.Count;

            DataRow dr = markErrorInfoTable.NewRow();
            dr[columnName_ErrorNumber] = markErrorNumber;
            dr[columnName_DisplayName] = displayColumnName;
            dr[columnName_JudgeType] = judgeType;
            dr[columnName_CellColor] = cellColor;
            dr[columnName_CellColorChecked] = cellColorChecked;
            dr[columnName_Visible] = visible;
            // NewRow only builds a detached row, and lookups can see it only once it is added
            // here.
            markErrorInfoTable.Rows.Add(dr);

            return markErrorNumber;

        }

        /// <summary>
        /// This overload only chooses the colors from the judge type and then delegates, so
        /// numbering stays in the main overload.
        /// </summary>
        public long AddMarkErrorInfo(string displayColumnName, Enums.ErrorJudgeType judgeType, bool visible = true)
        {
            //cellColorはエラーの種別ごとに予め色を設定しておく
            //使用側（OMR）は違う色にしたい場合は、設定を変えることもできるが、配色が難しいので、お勧めしない
            Color cellColor = GetDefaultCellColor(judgeType);
            Color cellColorChecked = GetDefaultCellColorChecked(judgeType);

            return AddMarkErrorInfo(displayColumnName, judgeType, cellColor, cellColorChecked, visible);

        }

        //判定種別に対するセルの色を取得する。
        private Color GetDefaultCellColor(Enums.ErrorJudgeType judgeType)
        {
            // Grouped by judge type: no-mark, description digit, not-scoring and questionnaire
            // no-answer share 0,191,0. Any type not listed falls through to White at the end.
            switch (judgeType)
            {
                //未マークは緑
                case ErrorJudgeType.noMarkError:
                case ErrorJudgeType.markDigitErrorForDescriptionType:
                    return Color.FromArgb(0, 191, 0);
                //複数系は黄色
                case ErrorJudgeType.multiMarkError:
                case ErrorJudgeType.markCountError:
                case ErrorJudgeType.matchValueError:
                case ErrorJudgeType.multiSelectionForDigitalMark:
                    return Color.FromArgb(255, 255,0);
                //桁、範囲、カナ変換は赤色
                case ErrorJudgeType.markDigitError:
                case ErrorJudgeType.markRangeError:
                case ErrorJudgeType.markFormatError:
                case ErrorJudgeType.kanaConversionError:
                    return Color.FromArgb(255, 0, 0);
                //重複はオレンジ
                case ErrorJudgeType.duplicationError:
                    return Color.FromArgb(255, 165, 0);
                case ErrorJudgeType.nameListError:
                    return Color.FromArgb(204, 151, 255);
                //未採点はデフォルト
                    case ErrorJudgeType.notScoring:
                    case ErrorJudgeType.digiRakuQuestionnaireNoAnswer:
                    return Color.FromArgb(0, 191, 0);
            }
            return Color.White;
        }

        //セルの色（チェック済み）で使っている
        private Color GetDefaultCellColorChecked(Enums.ErrorJudgeType judgeType)
        {
            // Returns the lighter shade used after a cell is checked. The grouping matches
            // GetDefaultCellColor, e.g. 255,0,0 there becomes 255,128,128 here, and unlisted types
            // again get White.
            switch (judgeType)
            {
                //未マークは緑
                case ErrorJudgeType.noMarkError:
                case ErrorJudgeType.markDigitErrorForDescriptionType:
                    return Color.FromArgb(0, 255, 0);
                //複数系は黄色
                case ErrorJudgeType.multiMarkError:
                case ErrorJudgeType.markCountError:
                case ErrorJudgeType.matchValueError:
                case ErrorJudgeType.multiSelectionForDigitalMark:
                    return Color.FromArgb(255, 255, 183);
                //桁、範囲、カナ変換は赤色
                case ErrorJudgeType.markDigitError:
                case ErrorJudgeType.markRangeError:
                case ErrorJudgeType.markFormatError:
                case ErrorJudgeType.kanaConversionError:
                    return Color.FromArgb(255, 128, 128);
                //重複はオレンジ
                case ErrorJudgeType.duplicationError:
                    return Color.FromArgb(255, 210, 128);
                case ErrorJudgeType.nameListError:
                    return Color.FromArgb(228, 202, 255);
                //未採点はデフォルト
                case ErrorJudgeType.notScoring:
                case ErrorJudgeType.digiRakuQuestionnaireNoAnswer:
                    return Color.FromArgb(0, 255, 0);
            }
            return Color.White;
        }


        /// <summary>
        /// Returns the live table, not a copy, so rows a caller adds or edits change this object's
        /// lookups and the numbering of later rows.
        /// </summary>
        public DataTable GetMarkErrorInfoTable()
        {
            return markErrorInfoTable;
        }

        public long GetMarkErrorNumberAndSetMarkErrorInfoIfNotExist(string errorDisplayName, Enums.ErrorJudgeType judgeType, bool visible = true)
        {
            // Matches on display name only and ignores judge type. The query is deferred, so it
            // runs once for Count and again for First.
            var DoesErrorTypeExist = from errorInfo in markErrorInfoTable.AsEnumerable()
                                     where errorInfo.Field<string>(columnName_DisplayName) == errorDisplayName
                                     select errorInfo.Field<long>(columnName_ErrorNumber);

            //表示名がない場合、エラー番号を生成して、同時に登録
            if (DoesErrorTypeExist.Count() <= 0)
            {
                // When the name is missing, a row with the default colors for judgeType is added
                // and its new number returned.
                return AddMarkErrorInfo(errorDisplayName, judgeType,visible);

            }
            else
            {
                // An existing entry wins, so the judgeType and visible passed in are ignored. If
                // several rows share this name, the earliest one's number is returned.
                return DoesErrorTypeExist.First();
            }


        }



        public long GetMarkErrorNumberAndSetMarkErrorInfoIfNotExist(string errorDisplayName, Enums.ErrorJudgeType judgeType, Color cellColor, Color cellColorChecked, bool visible = true)
        {

            // Matches on both name and judge type, so one name can hold several rows with
            // different types. The judge type is read as a raw object and compared through
            // Convert.ToInt32.
            var DoesErrorTypeExist = from errorInfo in markErrorInfoTable.AsEnumerable()
                                     where errorInfo.Field<string>(columnName_DisplayName) == errorDisplayName && System.Convert.ToInt32(errorInfo.Field<object>(columnName_JudgeType)) == (int)judgeType
                                     select errorInfo.Field<long>(columnName_ErrorNumber);

            //表示名がない場合、エラー番号を生成して、同時に登録
            if (DoesErrorTypeExist.Count() <= 0)
            {
                // Not found, so a new row is added with the caller's colors instead of the
                // defaults.
                return AddMarkErrorInfo(errorDisplayName, judgeType, cellColor, cellColorChecked, visible);

            }
            else
            {
                // An existing row keeps its stored colors and visible flag even when different
                // values were passed.
                return DoesErrorTypeExist.First();
            }


        }

        public long[] GetMarkErrorNumbers(Enums.ErrorJudgeType judgeType)
        {
            // A row matches when its judge type shares any set bit with the argument, so types
            // combined with | can be queried together. A zero argument matches nothing, and no
            // match yields an empty array in table row order.
            var errorNumbers = from errorInfo in markErrorInfoTable.AsEnumerable()
                               where (errorInfo.Field<Enums.ErrorJudgeType>(columnName_JudgeType) & judgeType) != 0
                               select errorInfo.Field<long>(columnName_ErrorNumber);

            return errorNumbers.ToArray();

        }

        public Enums.ErrorJudgeType GetErrorJudgeType(long markErrorNumber)
        {
            // DefaultIfEmpty lets First succeed for an unknown number, which yields noError.
            return (from row in markErrorInfoTable.AsEnumerable()
                   where row.Field<long>(columnName_ErrorNumber) == markErrorNumber
                   select row.Field<Enums.ErrorJudgeType>(columnName_JudgeType)).DefaultIfEmpty(Enums.ErrorJudgeType.noError).First();

        }

        public string GetMarkErrorName(long markErrorNumber)
        {
            // An unknown number yields an empty string, and duplicate numbers yield the first
            // row's name.
            return (from row in markErrorInfoTable.AsEnumerable()
                   where row.Field<long>(columnName_ErrorNumber) == markErrorNumber
                   select row.Field<string>(columnName_DisplayName)).DefaultIfEmpty("").First();

        }


        public void SaveToXml(string currentDirectoryPath)
        {

            string xmlFilePath = GetXmlFilePath(currentDirectoryPath);
            // Clone copies the columns but no rows. This lets the two color columns be retyped to
            // string next, since DataType cannot change once a column holds data.
            DataTable dt = markErrorInfoTable.Clone();
            dt.Columns[columnName_CellColor].DataType = typeof(string);
            dt.Columns[columnName_CellColorChecked].DataType = typeof(string);

            //XMLに変換する前に色は名前に変える
            foreach (DataRow r in markErrorInfoTable.Rows)
            {
                var newRow = dt.NewRow();
                foreach (System.Data.DataColumn c in dt.Columns)
                {

                    switch (c.ColumnName)
                    {
                        case columnName_CellColor:
                        case columnName_CellColorChecked:
                            // Colors are written as code strings from RGBColor.ColorToRGBCode,
                            // while every other column is copied as it is.
                            newRow[c] = RGBColor.ColorToRGBCode((Color)r[c.ColumnName]);
                            break;
                        default:
                            newRow[c] = r[c.ColumnName];
                            break;
                    }
                }
                dt.Rows.Add(newRow);
            }

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.Encoding = System.Text.Encoding.UTF8;

            //ライターの準備
            var writer = XmlWriter.Create(xmlFilePath, settings);

            // WriteSchema puts the column definitions in the file so ReadXml in LoadFromXml can
            // rebuild the columns before reading rows.
            dt.WriteXml(writer, XmlWriteMode.WriteSchema);

            //close
            writer.Close();
        }

        public void LoadFromXml(string currentDirectoryPath)
        {

            // Both save and load build the path the same way, so they read and write the same
            // file.
            string xmlFilePath = GetXmlFilePath(currentDirectoryPath);

            //Xmlより再度取得する場合は、初期化しない
            DataTable dt = new DataTable();

            //ロード処理
            using (Stream st = new FileStream(xmlFilePath, FileMode.Open, FileAccess.Read))
            using (XmlReader xr = XmlReader.Create(st, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                // The file must already exist because it is opened with FileMode.Open. The reader
                // prohibits DTDs and has no resolver, so only the document itself is parsed.
                dt.ReadXml(xr);
            }

            //ロード時は、色は色のデータにもどす
            foreach (DataRow r in dt.Rows)
            {
                // Rows are appended without clearing the table. Loading twice, or after
                // AddMarkErrorInfo calls, keeps both sets of rows, and the numbers from the file
                // are stored unchanged.
                var newRow = markErrorInfoTable.NewRow();
                foreach (System.Data.DataColumn c in dt.Columns)
                {
                    //変更がある場合の影響を少なくするため、列がある場合のみ登録する
                    if (markErrorInfoTable.Columns.Contains(c.ColumnName))
                    {
                        switch (c.ColumnName)
                        {
                            case columnName_CellColor:
                            case columnName_CellColorChecked:
                                // Color strings go back through RGBColor.RGBCodeToColor. Columns
                                // found only in the file are skipped, and columns missing from it
                                // keep the new row's default.
                                newRow[c.ColumnName] = RGBColor.RGBCodeToColor(r[c].ToString());
                                break;
                            default:
                                newRow[c.ColumnName] = r[c];
                                break;
                        }
                    }
                }
                markErrorInfoTable.Rows.Add(newRow);
            }
        }

        private string GetXmlFilePath(string currentDirectoryPath)
        {
            // The file name comes from the app config key MarkErrorInfoFileName and is joined to
            // the directory given by the caller.
            string fileName = Core.ConfigControler.GetAppConfigValue("MarkErrorInfoFileName", "");
            return Path.Combine(currentDirectoryPath, fileName);
        }






    }

}
