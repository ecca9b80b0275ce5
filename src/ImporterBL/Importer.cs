/*
 * Checks rows read from an import file and builds the Japanese alert text shown to the user; an
 * empty string means the data may be imported. There are three entry points, for the name list,
 * for per-question scoring settings and for questionnaire settings. Each loads the chosen rows
 * through ImportEntity.GetFileContentsDt, walks them in order and appends one message line per
 * failing row under a common heading. The question checks pair file row i with mark category row i
 * from SheetInfoEntity and pass each row to CheckQuestionAlert, which dispatches on the scoring
 * type and keeps the static beforeScoringType so that a blank type can take over the previous
 * row's type. GetTitleAlert checks header names on their own, and
 * ConvertMarkKun2QuestionSettingTable reorders a differently shaped sheet into the
 * question-setting layout before those checks run.
 */
namespace ImporterBL
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Text.RegularExpressions;

    using Definition;
    using static Definition.Enums;
    using Definition.License;
    using Definition.QuestionSetting;

    using Core;
    using Microsoft.VisualBasic;
    using static Core.CharacterRecognition;

    using Attribute = Definition.Enums.Attribute;

    /// <summary>
    /// インポータービジネスロジック
    /// </summary>
    public class Importer
    {
        #region 関数

        /// <summary>
        /// 名簿インポートのアラートメッセージ取得
        /// </summary>
        /// <param name="importEntity">インポートエンティティ</param>
        /// <param name="importItemList">インポート項目リスト</param>
        /// <param name="tableName">抽出テーブル名</param>
        /// <param name="startRow">データ取得開始行</param>
        /// <param name="endRow">データ取得終了行</param>
        /// <returns>アラートメッセージ</returns>
        public static string GetAlertString_Namelist( ImportEntity importEntity , List<ImportEntity.ImportItem> importItemList , string tableName , int startRow , int endRow )
        {
            // The rows from startRow to endRow come back as a table whose columns are named after
            // each item's importItemName, and every lookup below indexes the table by those names.
            DataTable dataDt = importEntity.GetFileContentsDt( importItemList , tableName , startRow , endRow );

            // An Int64 row-number column is added so that each row keeps the number of its
            // spreadsheet row, even when the duplicate check later reads the rows through a
            // re-sorted DataView.
            dataDt.Columns.Add( "行番号" , System.Type.GetType( "System.Int64" ) );

            // The reported numbers start one past startRow. With startRow 4 the first data row is
            // reported as row 5, and rowIndex then rises by one per table row.
            int rowIndex = startRow + 1;

            // Messages build up here across both phases, and the method returns the empty string
            // when no row fails.
            string alertString = "";

            // 問題文以外のアラートがあったら表示する
            for ( int i = 0 ; i < dataDt.Rows.Count ; i++ )
            {
                DataRow dataRow = dataDt.Rows[ i ];

                // The row number is stored before validation so that the duplicate scan, which
                // sees the rows in sorted order, can still name the original row.
                dataRow[ "行番号" ] = rowIndex;

                // Collects this row's failing columns as a comma-separated list. It is reset for
                // each row, so a clean row adds nothing to alertString.
                string errorColumn = "";
                for ( int j = 0 ; j < importItemList.Count ; j++ )
                {
                    ImportEntity.ImportItem importItem = importItemList[ j ];

                    // Each cell is checked as text, so numbers and dates are validated on their
                    // ToString form.
                    var cellValue = dataRow[ importItem.importItemName ].ToString();

                    // The length check comes first. A failure ends with continue, which skips the
                    // format and character checks for that column, so each column adds at most one
                    // entry.
                    if ( importItem.checkDigit )
                    {
                        // Both bounds are inclusive. With minimumDigit 1 and maximumDigit 3, "12"
                        // passes while "" and "1234" both fail.
                        if ( cellValue.Length > importItem.maximumDigit ||
                             cellValue.Length < importItem.minimumDigit )
                        {
                            if ( errorColumn.Length > 0 )
                                errorColumn += ",";

                            // The name column gets its own message, which states a 100-character
                            // limit as fixed text rather than taking the number from maximumDigit.
                            if ( importItem.importItemName == "氏名" )
                            {
                                errorColumn += importItem.importItemName + "(登録可能な文字数(100文字)を超えています)";
                            }
                            else
                            {
                                errorColumn += importItem.importItemName + "（桁数不一致）";
                            }

                            continue;
                        }
                    }

                    // The format is a regular expression applied with Regex.IsMatch. That call
                    // succeeds on a match anywhere in the value unless the pattern itself is
                    // anchored with ^ and $.
                    if ( importItem.checkFormat )
                    {
                        if ( !Regex.IsMatch( cellValue , importItem.format ) )
                        {
                            if ( errorColumn.Length > 0 )
                                errorColumn += ",";
                            errorColumn += importItem.importItemName + "（フォーマット不一致）";
                            continue;
                        }
                    }

                    // Only items whose lockedImportItemName is false are scanned for the
                    // characters that SpecialCharacterChecker.ExistSpecialCharacter_forNameList
                    // rejects. This is the last check, so it needs no continue.
                    if ( !importItem.lockedImportItemName )
                    {
                        if ( SpecialCharacterChecker.ExistSpecialCharacter_forNameList( cellValue ) )
                        {
                            if ( errorColumn.Length > 0 )
                                errorColumn += ",";
                            errorColumn += importItem.importItemName + "（使用不可の文字（ ( ) { } [ ] < > \" ' , / ; : ^ ~ = * + $ & % ! ? ¥ ）が使われています）";
                        }
                    }
                }

                // A failing row adds one line of the form "<row>行目：<columns>". The lines are
                // separated by newlines, not commas.
                if ( errorColumn.Length > 0 )
                {
                    if ( alertString.Length > 0 )
                    {
                        alertString += Environment.NewLine;
                    }

                    alertString += rowIndex.ToString() + "行目：" + errorColumn;
                }

                // The counter rises for every row, whether it passed or failed, so reported
                // numbers stay in step with the sheet.
                rowIndex++;
            }

            // 問題文のアラートより先にファイルの読み込みエラーが表示されるのは違和感があるので、
            // まず問題文についてのアラートを出して読み込みエラーがあったら同時に表示する
            if ( alertString.Length > 0 )
            {
                // Field errors end the method here under their own heading. The duplicate check
                // below therefore only runs when every row passed every field check.
                alertString = "以下のデータが不正です。" + Environment.NewLine + Environment.NewLine + alertString;

                dataDt.Dispose();

                return alertString;
            }

            // 年クラス番号の重複チェック

            string sortColumnName = "";
            // Adds one helper column per key item other than the name, named "比較キー" plus the
            // item's list index. It holds the value converted to narrow form, so that full-width
            // and half-width spellings of the same number sort next to each other.
            for ( int i = 0 ; i < importItemList.Count ; i++ )
            {
                ImportEntity.ImportItem importItem = importItemList[ i ];
                if ( importItem.key && importItem.importItemName != "氏名" )
                {
                    string keyColumnName = "比較キー" + i.ToString();
                    dataDt.Columns.Add( keyColumnName , typeof( string ) );
                    foreach ( DataRow keyRow in dataDt.Rows )
                        keyRow[ keyColumnName ] = Strings.StrConv( keyRow[ importItem.importItemName ].ToString() , VbStrConv.Narrow , 1041 );
                    if ( sortColumnName.Length > 0 )
                        sortColumnName += ",";
                    // Column names are wrapped in brackets so that the Japanese and numbered names
                    // are valid inside a DataView sort expression.
                    sortColumnName += "[" + keyColumnName + "]";
                }
            }
            // Every digit-checked column is appended after the key columns as a further sort key,
            // so rows with equal keys are also ordered among themselves.
            for ( int i = 0 ; i < importItemList.Count ; i++ )
            {
                ImportEntity.ImportItem importItem = importItemList[ i ];
                if ( importItem.checkDigit )
                {
                    if ( sortColumnName.Length > 0 )
                        sortColumnName += ",";
                    sortColumnName += "[" + importItem.importItemName + "]";
                }
            }
            // With no key items and no digit-checked items the sort string stays empty and the
            // duplicate scan is skipped, leaving alertString empty.
            if ( sortColumnName.Length > 0 )
            {
                // Sorting first on the width-normalized key columns, then on every digit-checked
                // column, puts rows with equal key values next to
                // each other. The duplicate scan below relies on that, because it only walks
                // forward while rows keep matching.
                using ( DataView dv = new DataView( dataDt , "" , sortColumnName , DataViewRowState.CurrentRows ) )
                {
                    // The outer loop takes the first row of a candidate run. The inner loop may
                    // move i forward so that rows already placed in a run are not reported a
                    // second time.
                    for ( int i = 0 ; i < dv.Count ; i++ )
                    {
                        DataRowView dr = dv[ i ];

                        // 比較対象の値
                        List<string> value = new List<string>();
                        // value holds the current row's cells in importItemList order, so value[k]
                        // lines up with importItemList[k] in the comparison below.
                        for ( int j = 0 ; j < importItemList.Count ; j++ )
                        {
                            ImportEntity.ImportItem importItem = importItemList[ j ];
                            value.Add( dr[ importItem.importItemName ].ToString() );
                        }

                        // Collects the row numbers of the later rows that duplicate the current
                        // one, joined by commas.
                        string ItemKanji = "";
                        // 次の行以下
                        for ( int j = i + 1 ; j < dv.Count ; j++ )
                        {
                            DataRowView dr2 = dv[ j ];

                            // A later row counts as a duplicate only when every key item other
                            // than the name matches after narrow conversion. Non-key columns never
                            // take part in the comparison.
                            bool errorFlag = true;
                            for ( int k = 0 ; k < importItemList.Count ; k++ )
                            {
                                ImportEntity.ImportItem importItem = importItemList[ k ];
                                if ( importItem.key && importItem.importItemName != "氏名" )
                                {
                                    // 半角文字、全角文字の区別はしない
                                    if ( Strings.StrConv( value[ k ].ToString() , VbStrConv.Narrow , 1041 )
                                         != Strings.StrConv( dr2[ importItem.importItemName ].ToString() , VbStrConv.Narrow , 1041 ) )
                                    {
                                        errorFlag = false;
                                        break;
                                    }
                                }
                            }

                            if ( errorFlag )
                            {
                                if ( ItemKanji.Length > 0 )
                                    ItemKanji += ",";
                                // Each duplicate is recorded by the row number stamped in phase
                                // one, so the message refers to sheet rows and not to sorted
                                // positions.
                                ItemKanji += dr2[ "行番号" ].ToString() + "行目";

                                // When the run reaches the last row, i becomes Count - 2 and the
                                // outer i++ lands on that last row, which has no later rows and
                                // adds nothing. With three matching rows A, A, A, one line is
                                // reported, naming the first row with the other two in
                                // parentheses.
                                if ( j == dv.Count - 1 )
                                {
                                    i = j - 1;
                                }
                            }
                            else
                            {
                                // At the first mismatch, i becomes j - 1 and the outer i++ resumes
                                // at row j, the start of the next run. With rows A, A, B the scan
                                // reports A once and then starts again at B.
                                i = j - 1;
                                break;
                            }
                        }

                        if ( ItemKanji.Length > 0 )
                        {
                            if ( alertString.Length > 0 )
                            {
                                alertString += Environment.NewLine;
                            }

                            // One line is written per run, for example "3行目（7行目,9行目）": the first
                            // row of the run followed by its duplicates.
                            alertString += dr[ "行番号" ].ToString() + "行目（" + ItemKanji + "）";
                        }
                    }
                }
            }

            dataDt.Dispose();

            if ( alertString.Length > 0 )
            {
                // The duplicate heading is added only when at least one run was found. An empty
                // return means both phases passed.
                alertString = "ファイル内に番号（年クラス番号）の重複が存在します。" + Environment.NewLine + Environment.NewLine + alertString;
            }

            return alertString;
        }

        /// <summary>
        /// 名簿の項目情報取得
        /// </summary>
        /// <param name="importItemList">項目値リスト</param>
        /// <param name="importItemName">項目名</param>
        /// <returns>指定した項目名の項目情報を返却</returns>
        private static ImportEntity.ImportItem GetImportItem( List<ImportEntity.ImportItem> importItemList , string importItemName )
        {
            // Returns the first item whose importItemName equals the given name exactly, or
            // default(ImportEntity.ImportItem) when no item matches.
            ImportEntity.ImportItem returnItem = default( ImportEntity.ImportItem );

            foreach ( ImportEntity.ImportItem item in importItemList )
            {
                if ( item.importItemName == importItemName )
                {
                    returnItem = item;
                    break;
                }
            }

            return returnItem;
        }

        /// <summary>
        /// 一問一答設定のアラートメッセージ取得
        /// </summary>
        /// <param name="importEntity">インポートエンティティ</param>
        /// <param name="importItemList">インポート項目リスト</param>
        /// <param name="tableName">抽出テーブル名</param>
        /// <param name="startRow">データ取得開始行</param>
        /// <param name="endRow">データ取得終了行</param>
        /// <param name="sheetInfoEntity">シート情報エンティティ</param>
        /// <param name="sheetType">シート種別</param>
        /// <param name="ds">アップロードしたExcel情報</param>
        /// <param name="importAlertType">アラートタイプ</param>
        /// <param name="isFrameLess">フレームレスシートかどうか</param>
        /// <param name="readSheetCnt">読み取り済みの答案数</param>
        /// <param name="isDisplayReadSheetNotGroup">定形シートのグループ設定不可を表示するかどうか</param>
        /// <returns>アラートメッセージ</returns>
        public static string GetAlertString_QuestionSetting( ImportEntity importEntity , List<ImportEntity.ImportItem> importItemList , string tableName , int startRow
                                                           , int endRow , SheetInfoEntity sheetInfoEntity , string sheetType , DataSet ds , int importAlertType
                                                           , bool isFrameLess , int readSheetCnt = 0 , bool isDisplayReadSheetNotGroup = false )
        {
            // Lists the sheet's mark categories with their choices joined by the pipe delimiter.
            // Row i of this table is taken as the counterpart of file row i in every check below.
            DataTable markCatefotyDt = sheetInfoEntity.GetMarkCategoryAndChoicesDt( sheetType , QuestionSettingEntity.GetDelimiter_Pipe() );

            DataTable dataDt = importEntity.GetFileContentsDt( importItemList , tableName , startRow , endRow );

            string alertString = "";

            //マークシート版以外は、マークくん対応のインポートはないが、通ることは無い
            if ( importAlertType == ( int )ImportEntity.eImportType.QuestionSettingForMarkKun )
            {
                string errorString = "";
                // dataDt is replaced by the converted table. From here on its rows follow
                // markCatefotyDt order, one row per category.
                dataDt = ConvertMarkKun2QuestionSettingTable( sheetInfoEntity , sheetType , dataDt , markCatefotyDt , ref errorString );
                if ( errorString.Length > 0 )
                    return errorString;
            }

            int markCategoryRow = markCatefotyDt.Rows.Count;
            // The items are looked up by fixed Japanese names. Their importItemName values are the
            // dataDt column names that the loop below reads.
            var questionItem = GetImportItem( importItemList , "設問" );
            var scoringTypeItem = GetImportItem( importItemList , "採点タイプ" );
            var seikaiItem = GetImportItem( importItemList , "正解" );
            var scoreItem = GetImportItem( importItemList , "配点" );
            var groupSetName = GetImportItem( importItemList , "グループ設定" ); // 対象列に選択された場合

            ImportValueAdjuster importValueAdjuster = new ImportValueAdjuster();
            // AdjustSeikai receives dataDt by reference, together with the category table and the
            // correct-answer column name, before any check reads the table.
            importValueAdjuster.AdjustSeikai( markCatefotyDt , ref dataDt , seikaiItem.importItemName );

            // Set once any row has an unconvertible scoring type. It then blocks the
            // special-scoring checks further down, which call ConvertToScoringTypeEnum on that
            // column.
            bool scoringErrFlg = false;

            // The sheet's "freeFormat" option is read with the IsUsed attribute first and read
            // again without it if nothing came back. Character recognition counts as enabled only
            // when the first value is exactly "TRUE".
            DataRow preSheetRow = sheetInfoEntity.GetSheet( sheetType );
            long sheetID = ( System.Int64 )preSheetRow[ "ID" ];
            string[] freeText = sheetInfoEntity.GetOptionValue( Attribute.IsUsed | Attribute.Sheet | Attribute.Sheet , ( int )sheetID , "freeFormat" );
            if ( freeText.Length == 0 )
                freeText = sheetInfoEntity.GetOptionValue( Attribute.none | Attribute.Sheet | Attribute.Sheet , ( int )sheetID , "freeFormat" );
            var isEnableCharacterRecognition = freeText[ 0 ] == "TRUE" ? true : false;

            using ( var converter = new ImportScoringTypeConverter() )
            {
                // More file rows than categories are rejected up front, because each file row i
                // reads markCatefotyDt.Rows[i].
                if ( markCatefotyDt.Rows.Count < dataDt.Rows.Count )
                    return "登録設問数が範囲外です。";
                for ( int i = 0 ; i < dataDt.Rows.Count ; i++ )
                {
                    string questionName = dataDt.Rows[ i ][ questionItem.importItemName ].ToString();
                    // An empty question name ends the loop with a single message, and rows after
                    // it are not checked.
                    if ( questionName.Length == 0 )
                    {
                        alertString += "設問名が空白の行があります";
                        break;
                    }
                    // categoryName is passed by reference. CheckQuestionAlert overwrites it with a
                    // continuation row's question name while it scans following rows, so the
                    // message prefix then names that row instead.
                    string categoryName = markCatefotyDt.Rows[ i ][ "カテゴリ名" ].ToString();
                    string alertResult = CheckQuestionAlert( converter , i , dataDt , markCatefotyDt , ds , importItemList
                                                                , isEnableCharacterRecognition , ref categoryName );
                    //無効な採点タイプがあればそれ以降の採点タイプチェックは行わない。
                    if ( alertResult == "採点タイプに使用できない文字が入力されています。" )
                    {
                        // The check compares against the exact message text that
                        // CheckQuestionAlert returns, so the two strings have to stay identical
                        // for the flag to be set here.
                        scoringErrFlg = true;
                    }
                    else if ( !scoringErrFlg )
                    {
                        // The raw type is also tested when the row returned early for another
                        // reason, such as a name mismatch, so that an unconvertible type still
                        // sets the flag.
                        string scoringTypeString = dataDt.Rows[ i ][ scoringTypeItem.importItemName ].ToString();
                        if ( !converter.ConvertableToScoringTypeEnum( scoringTypeString ) )
                        {
                            scoringErrFlg = true;
                        }
                    }
                    if ( alertResult.Length > 0 )
                    {
                        // Each failing row becomes "<name>：<message>" on its own line.
                        alertString += categoryName + "：" + alertResult + Environment.NewLine;
                    }
                }
            }

            // The group checks run only when a source column was chosen for "グループ設定". A row marked
            // "1" must be followed on the same page by a "2", and a "2" must come after an
            // accepted "1".
            if ( groupSetName.targetColumnName != null ) // 対象列に選択された場合のみのチェック
            {
                string groupAlertString = "";
                string preGroup = "";
                string preScorrer = "";
                string preScorrerName = "";
                for ( int i = 0 ; i < dataDt.Rows.Count ; i++ )
                {
                    // When a scorer column exists, two adjacent rows with different scorers are
                    // reported if their group values are "1" then "2", or "2" then "2", so every
                    // row of a group shares one scorer.
                    if ( dataDt.Columns.Contains( "採点者" ) )
                    {
                        preScorrer = dataDt.Rows[ i ].Field<string>( "採点者" ).Trim();
                        preScorrerName = dataDt.Rows[ i ].Field<string>( "グループ設定" ).Trim();
                        string postScorrer = "";
                        string postScorrerName = "";
                        int postRow = i + 1;
                        if ( postRow < dataDt.Rows.Count )
                        {
                            postScorrer = dataDt.Rows[ postRow ].Field<string>( "採点者" ).Trim();
                            postScorrerName = dataDt.Rows[ postRow ].Field<string>( "グループ設定" ).Trim();
                            if ( ( (preScorrer != postScorrer) && (preScorrerName == "1") && (postScorrerName == "2") ) ||
                                 (preScorrer != postScorrer) && (preScorrerName == "2") && (postScorrerName == "2"))
                            {
                                groupAlertString += dataDt.Rows[ postRow ].Field<string>( "設問" ) + "：グループ設定の採点者に誤りがあります。" + Environment.NewLine;
                            }
                        }
                    }
                    //マークくん1のみ
                    if ( isDisplayReadSheetNotGroup )
                    {
                        // This message is added at the first row. The check at the end of the loop
                        // body then ends the loop, so the message appears only once.
                        groupAlertString += "定形シートはグループ設定できません。\r\nグループ設定列を「登録しない」にしてください。" + Environment.NewLine;
                    }

                    // A group value that is not an integer is accepted only when it is blank. Once
                    // readSheetCnt is above zero, every non-blank group value is reported,
                    // whatever it is.
                    int gropSetVal = 0;
                    //グループ設定列のデータが数値 またはから文字以外の場合はエラー
                    //1OR2
                    if ( !int.TryParse( dataDt.Rows[ i ].Field<string>( "グループ設定" ) , out gropSetVal ) )
                    {
                        if ( dataDt.Rows[ i ].Field<string>( "グループ設定" ).Trim() != "" )
                            groupAlertString += "グループ設定に使用できない文字が入力されています。" + Environment.NewLine;
                    }
                    //記述シートの場合は、すでに解答用紙を読み取っていたら、グループ設定の値を変更できない
                    if ( readSheetCnt > 0 )
                    {
                        //同一グループ設定列が指定され、すでに解答用紙を読み取っている
                        if ( dataDt.Rows[ i ].Field<string>( "グループ設定" ).Trim() != "" )
                            groupAlertString += dataDt.Rows[ i ].Field<string>( "設問" ) + "：答案読み取り後はグループ設定の変更はできません。" + Environment.NewLine;
                    }
                    // preGroup is "1" only after a "1" row has passed its next-row checks, so a
                    // "2" without such a predecessor, including one on the first row, is reported
                    // here.
                    if ( dataDt.Rows[ i ].Field<string>( "グループ設定" ) == "2" && preGroup != "1" )
                    {
                        groupAlertString += dataDt.Rows[ i ].Field<string>( "設問" ) + "：グループ設定に誤りがあります。" + Environment.NewLine;
                    }
                    else if ( dataDt.Rows[ i ].Field<string>( "グループ設定" ) == "1" )
                    {
                        // A "1" on the last row has no following row and is not checked further.
                        // If either category lookup returns no row, the page and value checks are
                        // skipped.
                        int postRow = i + 1;
                        if ( postRow < dataDt.Rows.Count )
                        {
                            DataRow preDataRow = sheetInfoEntity.getMarkCategorys( dataDt.Rows[ i ].Field<string>( "設問" ) ).FirstOrDefault();
                            if ( preDataRow != null )
                            {
                                DataRow postDataRow = sheetInfoEntity.getMarkCategorys( dataDt.Rows[ postRow ].Field<string>( "設問" ) ).FirstOrDefault();
                                if ( postDataRow != null )
                                {
                                    // Page identifiers are compared as strings, so the two rows of
                                    // a group must resolve to categories with the same
                                    // sheetPageID.
                                    if ( preDataRow[ "sheetPageID" ].ToString() != postDataRow[ "sheetPageID" ].ToString() )
                                    {
                                        groupAlertString += dataDt.Rows[ postRow ].Field<string>( "設問" ) + "：ページをまたがってグループ設定はできません。" + Environment.NewLine;
                                    }
                                    else if ( dataDt.Rows[ postRow ].Field<string>( "グループ設定" ) == "1" || dataDt.Rows[ postRow ].Field<string>( "グループ設定" ).Trim() == "" )
                                    {
                                        // A "1" followed by another "1" or by a blank row is
                                        // reported. Otherwise preGroup records "1" so that the
                                        // next row's "2" is accepted.
                                        groupAlertString += dataDt.Rows[ postRow ].Field<string>( "設問" ) + "：グループ設定に誤りがあります。" + Environment.NewLine;
                                    }
                                    else
                                    {
                                        preGroup = dataDt.Rows[ i ].Field<string>( "グループ設定" );
                                    }
                                }
                            }
                        }
                    }
                    else if ( dataDt.Rows[ i ].Field<string>( "グループ設定" ) == "2" )
                    {
                        // This branch is reached only for a "2" whose preGroup is "1", which needs
                        // an earlier row, so i - 1 is never below zero here.
                        DataRow lastCategory = sheetInfoEntity.getMarkCategorys( dataDt.Rows[ i ].Field<string>( "設問" ) ).FirstOrDefault();
                        if ( lastCategory != null )
                        {
                            DataRow postDataRow = sheetInfoEntity.getMarkCategorys( dataDt.Rows[ i - 1 ].Field<string>( "設問" ) ).FirstOrDefault();
                            if ( postDataRow != null )
                            {
                                if ( lastCategory[ "sheetPageID" ].ToString() != postDataRow[ "sheetPageID" ].ToString() )
                                {
                                    groupAlertString += dataDt.Rows[ i ].Field<string>( "設問" ) + "：ページをまたがってグループ設定はできません。" + Environment.NewLine;
                                }
                            }
                        }
                    }
                    //記述式、複数回答以外は必須項目とする
                    else if ( dataDt.Rows[ i ].Field<string>( "グループ設定" ).Trim() == "" )
                    {
                        //エラーがあった場合はまず通らない
                        if ( !scoringErrFlg )
                        {
                            // Blank group value: the row's raw scoring type is converted again,
                            // and any of the four listed special types adds a message directly to
                            // alertString.
                            using ( var converter = new ImportScoringTypeConverter() )
                            {
                                var converted = converter.ConvertToScoringTypeEnum( dataDt.Rows[ i ].Field<string>( "採点タイプ" ) );
                                bool isSpecialScoring = false;
                                switch ( converted )
                                {
                                    case QuestionSettingEntity.ScoringTypeEnum.judgeByUser:
                                    case QuestionSettingEntity.ScoringTypeEnum.numMark:
                                    case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartial:
                                    case QuestionSettingEntity.ScoringTypeEnum.MatchPartialCorrectAnswers:
                                        isSpecialScoring = true;
                                        break;
                                }

                                if ( isSpecialScoring )
                                {
                                    alertString += dataDt.Rows[ i ].Field<string>( "設問" ) + "：特殊採点が指定されていますが、グループ設定が設定されていません。";
                                    // break leaves the enclosing for loop, not the switch above,
                                    // so the first special-scoring row without a group ends all
                                    // group checks.
                                    break;
                                }
                            }
                        }
                        // The reset makes a later "2" require a new "1" directly before it.
                        preGroup = "";
                    }

                    // The first row that produces any group message ends the loop. Those messages
                    // are appended after the per-row scoring messages.
                    if ( groupAlertString.Trim() != "" )
                    {
                        alertString += Environment.NewLine + groupAlertString;
                        break;
                    }
                }
            }
            else
            {
                // Without a group column, each distinct scoring type is converted once. The first
                // special type found adds one message saying that the group column is missing.
                if ( !scoringErrFlg )
                {
                    // The type is read from the fixed column name "採点タイプ", not through
                    // scoringTypeItem.
                    var list = dataDt.AsEnumerable().Select( x => x[ "採点タイプ" ].ToString() ).Distinct().ToList();
                    using ( var converter = new ImportScoringTypeConverter() )
                    {
                        foreach ( var item in list )
                        {
                            var converted = converter.ConvertToScoringTypeEnum( item );
                            bool isSpecialScoring = false;
                            switch ( converted )
                            {
                                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser:
                                case QuestionSettingEntity.ScoringTypeEnum.numMark:
                                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartial:
                                case QuestionSettingEntity.ScoringTypeEnum.MatchPartialCorrectAnswers:
                                    isSpecialScoring = true;
                                    break;
                            }

                            if ( isSpecialScoring )
                            {
                                alertString += "グループ設定列が設定されていません。";
                                break;
                            }
                        }
                    }
                }
            }

            // The heading is added only when there is at least one message, and both paths return
            // the same string.
            if ( alertString.Length > 0 )
            {
                alertString = "以下のデータに誤りがあり、インポートできません。" + Environment.NewLine + Environment.NewLine + alertString;

                return alertString;
            }

            return alertString;
        }


        /// <summary>
        /// マーク式記述答案用紙のアラートメッセージ取得
        /// </summary>
        /// <param name="importEntity">インポートエンティティ</param>
        /// <param name="importItemList">インポート項目リスト</param>
        /// <param name="tableName">抽出テーブル名</param>
        /// <param name="startRow">データ取得開始行</param>
        /// <param name="endRow">データ取得終了行</param>
        /// <param name="sheetInfoEntity">シート情報エンティティ</param>
        /// <param name="sheetType">シート種別</param>
        /// <param name="ds">アップロードしたExcel情報</param>
        /// <param name="importAlertType">アラートタイプ</param>
        /// <returns>アラートメッセージ</returns>
        public static string GetAlertString_Questionnaire( ImportEntity importEntity , List<ImportEntity.ImportItem> importItemList , string tableName , int startRow , int endRow
                                                                 , SheetInfoEntity sheetInfoEntity , string sheetType , System.Data.DataSet ds , int importAlertType )
        {
            // Same flow as the question-setting check but without MarkKun conversion, scoring-type
            // state or group checks. Each file row is validated by
            // CheckQuestionAlert_Questionnaire against category row i.
            DataTable markCatefotyDt = sheetInfoEntity.GetMarkCategoryAndChoicesDt( sheetType , QuestionSettingEntity.GetDelimiter_Pipe() );

            DataTable dataDt = importEntity.GetFileContentsDt( importItemList , tableName , startRow , endRow );

            string alertString = "";

            int markCategoryRow = markCatefotyDt.Rows.Count;
            var questionItem = GetImportItem( importItemList , "設問" );
            var typeItem = GetImportItem( importItemList , "タイプ" );
            var needCheck = GetImportItem( importItemList , "無回答をエラーにする" );
            var lowerLimit = GetImportItem( importItemList , "選択数下限" );
            var upperLimit = GetImportItem( importItemList , "選択数上限" );
            var charNumItem = GetImportItem( importItemList , "文字種類" );

            DataRow preSheetRow = sheetInfoEntity.GetSheet( sheetType );
            long sheetID = ( System.Int64 )preSheetRow[ "ID" ];
            // The freeFormat option is read here exactly as in GetAlertString_QuestionSetting:
            // with the IsUsed attribute first, then without it, and "TRUE" in the first value
            // enables recognition.
            string[] freeText = sheetInfoEntity.GetOptionValue( Attribute.IsUsed | Attribute.Sheet | Attribute.Sheet , ( int )sheetID , "freeFormat" );
            if ( freeText.Length == 0 )
                freeText = sheetInfoEntity.GetOptionValue( Attribute.none | Attribute.Sheet | Attribute.Sheet , ( int )sheetID , "freeFormat" );
            var isEnableCharacterRecognition = freeText[ 0 ] == "TRUE" ? true : false;

            using ( var converter = new ImportScoringTypeConverter() )
            {
                // Extra file rows beyond the category count are rejected, since row i is paired
                // with markCatefotyDt.Rows[i].
                if ( markCatefotyDt.Rows.Count < dataDt.Rows.Count )
                    return "登録設問数が範囲外です。";
                for ( int i = 0 ; i < dataDt.Rows.Count ; i++ )
                {
                    string questionName = dataDt.Rows[ i ][ questionItem.importItemName ].ToString();
                    if ( questionName.Length == 0 )
                    {
                        // A blank question name stops the scan, and the message carries no row
                        // prefix.
                        alertString += "設問名が空白の行があります";
                        break;
                    }
                    string alertResult = CheckQuestionAlert_Questionnaire( converter , i , dataDt , markCatefotyDt , ds , importItemList
                                                                                , isEnableCharacterRecognition );
                    if ( alertResult.Length > 0 )
                    {
                        // The prefix comes from the category name in the database row, not from
                        // the name in the file.
                        alertString += markCatefotyDt.Rows[ i ][ "カテゴリ名" ].ToString() + "：" + alertResult + Environment.NewLine;
                    }
                }
            }

            if ( alertString.Length > 0 )
            {
                alertString = "以下のデータに誤りがあり、インポートできません。" + Environment.NewLine + Environment.NewLine + alertString;

                return alertString;
            }

            return alertString;
        }

        #endregion

        #region プライベート

        /// <summary>
        /// Static, so the value is shared by every call and every row. CheckQuestionAlert sets it
        /// to each non-none type it reads and to the effective type once a row passes. A later row
        /// with a blank type is treated as judgeByUser only when this value is one of the types
        /// listed there.
        /// </summary>
        public static Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum beforeScoringType;

        /// <summary>
        /// 一問一答設定に関するアラートを確認する
        /// </summary>
        /// <param name="converter">採点タイプコンバータ</param>
        /// <param name="i">行数</param>
        /// <param name="dt">チェック対象</param>
        /// <param name="markCategoryDt">データベースの値</param>
        /// <param name="ds">アップロードファイルor最新情報のデータセット</param>
        /// <param name="importItemList">インポートの列情報</param>
        /// <param name="isEnableCharacterRecognition">文字認識ができるかどうか</param>
        /// <param name="questionName">チェックをかけている設問名</param>
        /// <returns>エラーメッセージ</returns>
        private static string CheckQuestionAlert( ImportScoringTypeConverter converter , int i , DataTable dt , DataTable markCategoryDt , DataSet ds , List<ImportEntity.ImportItem> importItemList
                                                    , bool isEnableCharacterRecognition , ref string questionName )
        {
            // Before each row is examined, every cell in the whole table whose scoring type is
            // "15" is set to "", so later reads in this call and in later calls see it blank. The
            // Select with ToList is there only to force those assignments to run.
            string alertString = "";

            //未使用行の採点タイプをクリア
            dt.AsEnumerable()
              .Where( x => x.Field<string>( "採点タイプ" ) == "15" )
              .Select( x => x[ "採点タイプ" ] = "" )
              .ToList();

            var questionItem = GetImportItem( importItemList , "設問" );
            var scoringTypeItem = GetImportItem( importItemList , "採点タイプ" );
            var seikaiItem = GetImportItem( importItemList , "正解" );
            var scoreItem = GetImportItem( importItemList , "配点" );

            // File row i and category row i are paired. The choices string is split on the pipe
            // delimiter and serves as the list of allowed answers for this row.
            var targetRow = dt.Rows[ i ];
            var questionNameVal = dt.Rows[ i ][ questionItem.importItemName ].ToString();
            var markCategoryRow = markCategoryDt.Rows[ i ];
            var choices = markCategoryRow[ SheetInfoEntity.GetColumnName_MarkCategoryAndChoicesDt_Choices() ].ToString();
            var choicesArray = choices.Split( Convert.ToChar( QuestionSettingEntity.GetDelimiter_Pipe() ) );
            var categoryName = markCategoryRow[ "カテゴリ名" ].ToString();

            // A question name that does not match the category stops the check for this row before
            // any scoring field is read.
            alertString += CheckQuestionName( categoryName , questionNameVal );
            if ( alertString.Length > 0 )
            {
                return alertString;
            }

            // 採点タイプ
            var scoringType = targetRow[ scoringTypeItem.importItemName ].ToString();
            // 配点
            var partialScore = targetRow[ "配点" ].ToString();
            // 正解
            var correctAnswer = targetRow[ "正解" ].ToString();

            // 全て空欄であればインポート対象外とする
            if ( ( scoringType == "" || scoringType == "15" ) && ( partialScore == "" || partialScore == "0" ) && correctAnswer == "" )
            {
                // A row whose type is "" or "15", whose score is "" or "0" and whose answer is
                // empty is skipped without a message. For example, ("", "0", "") passes, and
                // beforeScoringType is left unchanged.
                return "";
            }

            // The scorer check runs only when the ApplicationDisplayName config value equals one
            // of three fixed names.
            if ( "デジらく採点" == Core.ConfigControler.GetAppConfigValue( "ApplicationDisplayName" , "" ) ||
                 "デジらく採点2" == Core.ConfigControler.GetAppConfigValue( "ApplicationDisplayName" , "" )
                 || "デジらく採点2 普通紙対応版" == Core.ConfigControler.GetAppConfigValue( "ApplicationDisplayName" , "" ) )
            {
                //記述式採点の採点者取込
                if ( ds != null &&
                    ds.Tables.Contains( QuestionSettingEntityWithScorer.GetTableName_SCORERTABLE() ) &&
                    dt.Columns.Contains( "採点者" )
                    && !CheckScorerName( targetRow[ "採点者" ].ToString() , ds.Tables[ QuestionSettingEntityWithScorer.GetTableName_SCORERTABLE() ] ) )
                {
                    // Reached only when the DataSet holds the scorer table, the file has a scorer
                    // column and CheckScorerName finds no row with that exact name. A blank scorer
                    // always passes.
                    return "採点者として登録されていない名前です。";
                }
            }

            if ( !converter.ConvertableToScoringTypeEnum( scoringType ) )
            {
                // The caller matches this exact text to set its scoring-error flag.
                return "採点タイプに使用できない文字が入力されています。";
            }

            var scoringTypeEnum = converter.ConvertToScoringTypeEnum( scoringType );
            // The type is remembered before GetScoringTypeAlert runs, so even a type that is
            // rejected there becomes the predecessor for the next blank row.
            if ( scoringTypeEnum != QuestionSettingEntity.ScoringTypeEnum.none )
            {
                beforeScoringType = scoringTypeEnum;
            }
            alertString = GetScoringTypeAlert( markCategoryRow , scoringTypeEnum );
            if ( alertString.Length > 0 )
            {
                return alertString;
            }

            // The MarkGroupType value is read as an integer. Bit 16 is the write-in field flag
            // that GetScoringTypeAlert also tests.
            var groupType = int.Parse( markCategoryRow[ SheetInfoEntity.GetColumnName_MarkCategoryAndChoicesDt_MarkGroupType() ].ToString() );

            // none passes every branch of GetScoringTypeAlert, so a blank type on the first row
            // reaches this point. It is turned into judgeByUser, or into judgeByUser_MatchFull
            // when bit 16 is set, and it is not checked against the allowed types again.
            if ( i == 0 && scoringTypeEnum == QuestionSettingEntity.ScoringTypeEnum.none )
            {
                scoringTypeEnum = QuestionSettingEntity.ScoringTypeEnum.judgeByUser;

                // 記述式答案シートで複数回答を採点タイプ未入力で入力した場合に、複数回答として扱う（インポート用ビューにて、MarkGroupType = 016の場合に15を出力する修正をしたことに伴って追加した。マーク判定入力ファイルをテキストファイルで書き出した場合の文言にあわせておく）
                if ( ( groupType & 16 ) == 16 )
                {
                    scoringTypeEnum = QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchFull;
                }
            }
            //採点タイプ未選択で入力した場合
            else if ( scoringTypeEnum == QuestionSettingEntity.ScoringTypeEnum.none &&
                      ( beforeScoringType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser ||
                        beforeScoringType == QuestionSettingEntity.ScoringTypeEnum.PluralMarkChoice ||
                        beforeScoringType == QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchFull ||
                        beforeScoringType == QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchPartial ||
                        beforeScoringType == QuestionSettingEntity.ScoringTypeEnum.MarkMatchOR ||
                        beforeScoringType == QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchFull ||
                        beforeScoringType == QuestionSettingEntity.ScoringTypeEnum.pointAddition ||
                        beforeScoringType == QuestionSettingEntity.ScoringTypeEnum.pointDeduction ||
                        beforeScoringType == QuestionSettingEntity.ScoringTypeEnum.numMark ||
                        beforeScoringType == QuestionSettingEntity.ScoringTypeEnum.AllCorrectAnswers ||
                        beforeScoringType == QuestionSettingEntity.ScoringTypeEnum.AllCorrectAnswers ||
                        beforeScoringType == QuestionSettingEntity.ScoringTypeEnum.repeat ||
                        beforeScoringType == QuestionSettingEntity.ScoringTypeEnum.AnswerningCorrectAnswers ) )
            {
                // Later blank rows get the same substitution only when beforeScoringType is in the
                // list above. Otherwise the type stays none and falls into the case that checks
                // nothing.
                scoringTypeEnum = QuestionSettingEntity.ScoringTypeEnum.judgeByUser;

                // 記述式答案シートで複数回答を採点タイプ未入力で入力した場合に、複数回答として扱う（インポート用ビューにて、MarkGroupType = 016の場合に15を出力する修正をしたことに伴って追加した。マーク判定入力ファイルをテキストファイルで書き出した場合の文言にあわせておく）
                if ( ( groupType & 16 ) == 16 )
                {
                    scoringTypeEnum = QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchFull;
                }
            }

            // Each case checks the score and the answer in its own format and returns the first
            // message found. Leaving the switch means the row passed.
            switch ( scoringTypeEnum )
            {
                // Requires a score from 0 to 100 and a non-empty answer that exactly equals one of
                // the category's choices.
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser:
                    //1．配点が空文字であってはならない
                    // 2．配点が数値でなければならない
                    // 3．配点が0以上100以下でなければならない
                    // 4．正解がマークに定義された値でなければならない
                    alertString = CheckScoreError( partialScore );
                    if ( alertString.Length > 0 )
                    {
                        return alertString;
                    }
                    else if ( correctAnswer == "" )
                    {
                        return "正解が入力されていません。";
                    }
                    alertString = CheckSeikaiInChoices( correctAnswer , choicesArray );
                    if ( alertString.Length > 0 )
                    {
                        return alertString;
                    }
                    break;

                // Only the score and a non-empty answer are required. The answer is not compared
                // against the choices.
                case QuestionSettingEntity.ScoringTypeEnum.normal://選択文（機械採点）

                    alertString = CheckScoreError( partialScore );
                    if ( alertString.Length > 0 )
                    {
                        return alertString;
                    }
                    else if ( correctAnswer == "" )
                    {
                        return "正解が入力されていません。";
                    }
                    break;

                // These types span the current row plus the continuation rows that
                // GetTargetRowList collects. Fewer than two rows is a format error.
                case QuestionSettingEntity.ScoringTypeEnum.MatchPartial://数値マーク択一（枠囲み）
                case QuestionSettingEntity.ScoringTypeEnum.MatchConsecution://数値マーク択一（外数字）

                    List<DataRow> rowList = GetTargetRowList( scoringTypeEnum , i , dt );

                    if ( rowList.Count < 2 )
                    {
                        return "フォーマットが不正です。";
                    }
                    else if ( partialScore == "" )
                    {
                        return "配点が入力されていません。";
                    }

                    alertString = CheckScoreError( partialScore );
                    if ( alertString.Length > 0 )
                    {
                        return alertString;
                    }

                    if ( correctAnswer == "" )
                    {
                        return "正解が入力されていません。";
                    }
                    alertString = CheckSeikaiInChoices( correctAnswer , choicesArray );
                    if ( alertString.Length > 0 )
                    {
                        return alertString;
                    }

                    // Continuation rows must leave type and score blank and give their own answer,
                    // which is checked against the first row's choices. questionName is updated so
                    // the caller reports the row being checked.
                    for ( int j = 1 ; j < rowList.Count ; j++ )
                    {
                        DataRow row = rowList[ j ];

                        questionName = row[ "設問" ].ToString();

                        // 採点タイプ
                        scoringType = row[ scoringTypeItem.importItemName ].ToString();
                        // 配点
                        partialScore = row[ "配点" ].ToString();
                        // 正解
                        correctAnswer = row[ "正解" ].ToString();

                        if ( scoringType != "" )
                        {
                            return "採点タイプが不正です。連続設問の場合、2問目以降は空欄にしてください。";
                        }

                        if ( partialScore != "" )
                        {
                            return "配点が不正です。2問目以降は空欄にしてください。";
                        }
                        else if ( correctAnswer == "" )
                        {
                            return "正解が入力されていません。";
                        }

                        alertString = CheckSeikaiInChoices( correctAnswer , choicesArray );
                        if ( alertString.Length > 0 )
                        {
                            return alertString;
                        }
                    }
                    break;

                // The first row is checked as for MatchPartial. The continuation rows are then
                // walked directly with the rules below, rather than taken from rowList.
                case QuestionSettingEntity.ScoringTypeEnum.MatchPartialCorrectAnswers://数値マーク複数（枠囲み）

                    rowList = GetTargetRowList( scoringTypeEnum , i , dt );

                    if ( rowList.Count < 2 )
                    {
                        return "フォーマットが不正です。";
                    }
                    else if ( partialScore == "" )
                    {
                        return "配点が入力されていません。";
                    }

                    alertString = CheckScoreError( partialScore );
                    if ( alertString.Length > 0 )
                    {
                        return alertString;
                    }

                    if ( correctAnswer == "" )
                    {
                        return "正解が入力されていません。";
                    }
                    alertString = CheckSeikaiInChoices( correctAnswer , choicesArray );
                    if ( alertString.Length > 0 )
                    {
                        return alertString;
                    }

                    // rowList.Count of at least two guarantees that row i + 1 exists.
                    int postRow = i + 1;
                    var row2 = dt.Rows[ postRow ];

                    questionName = row2[ "設問" ].ToString();

                    // 採点タイプ
                    scoringType = row2[ scoringTypeItem.importItemName ].ToString();
                    // 配点
                    partialScore = row2[ "配点" ].ToString();
                    // 正解
                    correctAnswer = row2[ "正解" ].ToString();

                    if ( scoringType != "" )
                    {
                        return "採点タイプが不正です。連続設問の場合、2問目以降は空欄にしてください。";
                    }

                    // The walk stops at a row with a score but no answer, at a fully blank row or
                    // at the end of the table. Any other blank-typed row needs its own valid score
                    // and an answer from the choices. A row with a non-empty type ends the loop
                    // through its condition.
                    while ( scoringType == "" )
                    {
                        if ( scoringType.Length == 0 && partialScore.Length > 0 && correctAnswer.Length == 0 )//一部が欠損していてもインポートするように対応
                            break;
                        if ( scoringType.Length == 0 && partialScore.Length == 0 && correctAnswer.Length == 0 )//空欄は読まない
                            break;

                        if ( partialScore == "" )
                        {
                            return "配点が入力されていません。";
                        }

                        alertString = CheckScoreError( partialScore );
                        if ( alertString.Length > 0 )
                        {
                            return alertString;
                        }

                        if ( correctAnswer == "" )
                        {
                            return "正解が入力されていません。";
                        }

                        alertString = CheckSeikaiInChoices( correctAnswer , choicesArray );
                        if ( alertString.Length > 0 )
                        {
                            return alertString;
                        }

                        postRow++;

                        if ( dt.Rows.Count <= postRow )
                            break;

                        row2 = dt.Rows[ postRow ];

                        questionName = row2[ "設問" ].ToString();

                        // 採点タイプ
                        scoringType = row2[ scoringTypeItem.importItemName ].ToString();
                        // 配点
                        partialScore = row2[ "配点" ].ToString();
                        // 正解
                        correctAnswer = row2[ "正解" ].ToString();

                        if ( scoringType == "" )
                        {
                            if ( scoringType.Length == 0 && partialScore.Length > 0 && correctAnswer.Length == 0 )//一部が欠損していてもインポートするように対応
                                break;
                            if ( scoringType.Length == 0 && partialScore.Length == 0 && correctAnswer.Length == 0 )//空欄は読まない
                                break;

                            if ( partialScore == "" )
                            {
                                return "配点が入力されていません。";
                            }

                            alertString = CheckScoreError( partialScore );
                            if ( alertString.Length > 0 )
                            {
                                return alertString;
                            }

                            if ( correctAnswer == "" )
                            {
                                return "正解が入力されていません。";
                            }

                            alertString = CheckSeikaiInChoices( correctAnswer , choicesArray );
                            if ( alertString.Length > 0 )
                            {
                                return alertString;
                            }
                        }
                    }

                    i = postRow - 1;

                    break;

                // The score is a comma list, each entry from 0 to 100, and the answer is a comma
                // list with the same number of entries. Entries equal to "＊" skip the choice
                // check. For example, score "2,3" with answer "a,＊" passes when "a" is a choice.
                case QuestionSettingEntity.ScoringTypeEnum.MatchConsecutionOR:

                    rowList = GetTargetRowList( scoringTypeEnum , i , dt );

                    if ( rowList.Count < 2 )
                    {
                        return "フォーマットが不正です。";
                    }

                    int partialCount = 0;

                    if ( partialScore == "" )
                    {
                        return "配点が入力されていません。";
                    }

                    // 配点は配列情報として持たせる
                    string[] partialScoreArray = partialScore.Split( Convert.ToChar( QuestionSettingEntity.GetDelimiter_Comma() ) );

                    // The number of score entries fixes how many answers every row of this group
                    // must give.
                    partialCount = partialScoreArray.Length;

                    foreach ( string str in partialScoreArray )
                    {
                        alertString = CheckScoreError( str );

                        if ( alertString.Length > 0 )
                        {
                            return alertString;
                        }
                    }

                    if ( correctAnswer == "" )
                    {
                        return "正解が入力されていません。";
                    }

                    string[] correctAnswerArray = correctAnswer.Split( Convert.ToChar( QuestionSettingEntity.GetDelimiter_Comma() ) );

                    if ( correctAnswerArray.Length != partialCount )
                    {
                        return "正解と配点の数が一致しません。";
                    }

                    foreach ( string str in correctAnswerArray )
                    {
                        if ( str == "＊" )
                            continue;

                        alertString = CheckSeikaiInChoices( str , choicesArray );
                        if ( alertString.Length > 0 )
                        {
                            return alertString;
                        }
                    }

                    // Continuation rows must leave the score blank and repeat an answer list of
                    // the same length as the first row's score list.
                    int postRow1 = i + 1;
                    var row3 = dt.Rows[ postRow1 ];

                    questionName = row3[ "設問" ].ToString();

                    // 採点タイプ
                    scoringType = row3[ scoringTypeItem.importItemName ].ToString();
                    // 配点
                    partialScore = row3[ "配点" ].ToString();
                    // 正解
                    correctAnswer = row3[ "正解" ].ToString();

                    if ( scoringType != "" )
                    {
                        return "採点タイプが不正です。連続設問の場合、2問目以降は空欄にしてください。";
                    }

                    while ( scoringType == "" )
                    {
                        if ( scoringType.Length == 0 && partialScore.Length > 0 && correctAnswer.Length == 0 )//一部が欠損していてもインポートするように対応
                            break;
                        if ( scoringType.Length == 0 && partialScore.Length == 0 && correctAnswer.Length == 0 )//空欄は読まない
                            break;

                        if ( partialScore != "" )
                        {
                            return "配点が不正です。2問目以降は空欄にしてください。";
                        }

                        if ( correctAnswer == "" )
                        {
                            return "正解が入力されていません。";
                        }

                        correctAnswerArray = correctAnswer.Split( Convert.ToChar( QuestionSettingEntity.GetDelimiter_Comma() ) );

                        if ( correctAnswerArray.Length != partialCount )
                        {
                            return "正解と配点の数が一致しません。";
                        }

                        foreach ( string str in correctAnswerArray )
                        {
                            if ( str == "＊" )
                                continue;

                            alertString = CheckSeikaiInChoices( str , choicesArray );
                            if ( alertString.Length > 0 )
                            {
                                return alertString;
                            }
                        }

                        postRow1++;

                        if ( dt.Rows.Count <= postRow1 )
                            break;

                        row3 = dt.Rows[ postRow1 ];

                        questionName = row3[ "設問" ].ToString();

                        // 採点タイプ
                        scoringType = row3[ scoringTypeItem.importItemName ].ToString();
                        // 配点
                        partialScore = row3[ "配点" ].ToString();
                        // 正解
                        correctAnswer = row3[ "正解" ].ToString();

                        if ( scoringType == "" )
                        {
                            if ( scoringType.Length == 0 && partialScore.Length > 0 && correctAnswer.Length == 0 )//一部が欠損していてもインポートするように対応
                                break;
                            if ( scoringType.Length == 0 && partialScore.Length == 0 && correctAnswer.Length == 0 )//空欄は読まない
                                break;

                            if ( partialScore != "" )
                            {
                                return "配点が不正です。2問目以降は空欄にしてください。";
                            }

                            if ( correctAnswer == "" )
                            {
                                return "正解が入力されていません。";
                            }

                            correctAnswerArray = correctAnswer.Split( Convert.ToChar( QuestionSettingEntity.GetDelimiter_Comma() ) );

                            if ( correctAnswerArray.Length != partialCount )
                            {
                                return "正解と配点の数が一致しません。";
                            }

                            foreach ( string str in correctAnswerArray )
                            {
                                if ( str == "＊" )
                                    continue;

                                alertString = CheckSeikaiInChoices( str , choicesArray );
                                if ( alertString.Length > 0 )
                                {
                                    return alertString;
                                }
                            }
                        }
                    }

                    i = postRow1 - 1;

                    break;

                // The score is a single value from 0 to 100. The answer is a comma list whose
                // entries must each be a choice.
                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkChoice:
                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchFull:

                    if ( partialScore == "" )
                    {
                        return "配点が入力されていません。";
                    }

                    alertString = CheckScoreError( partialScore );
                    if ( alertString.Length > 0 )
                    {
                        return alertString;
                    }

                    if ( correctAnswer == "" )
                    {
                        return "正解が入力されていません。";
                    }

                    string[] correctAnswerArray2 = correctAnswer.Split( Convert.ToChar( QuestionSettingEntity.GetDelimiter_Comma() ) );

                    // The two-or-more rule counts the characters of the raw answer string: "a" is
                    // rejected while "a,b", three characters long, passes.
                    if ( correctAnswer.Length < 2 )
                    {
                        return "正解が不正です。正解は2つ以上入力してください。";
                    }

                    foreach ( string str in correctAnswerArray2 )
                    {
                        alertString = CheckSeikaiInChoices( str , choicesArray );
                        if ( alertString.Length > 0 )
                        {
                            return alertString;
                        }
                    }

                    break;

                // One score per answer: the comma lists must have equal length, every score must
                // be from 0 to 100 and every answer must be a choice. For example, score "1,2"
                // goes with answer "a,b".
                case QuestionSettingEntity.ScoringTypeEnum.PluralMarkMatchPartial:

                    int scoreCount = 0;

                    if ( partialScore == "" )
                    {
                        return "配点が入力されていません。";
                    }

                    string[] partialScoreArray2 = partialScore.Split( Convert.ToChar( QuestionSettingEntity.GetDelimiter_Comma() ) );

                    foreach ( string str in partialScoreArray2 )
                    {
                        alertString = CheckScoreError( str );

                        if ( alertString.Length > 0 )
                        {
                            return alertString;
                        }
                    }

                    scoreCount = partialScoreArray2.Length;

                    if ( correctAnswer == "" )
                    {
                        return "正解が入力されていません。";
                    }

                    string[] correctAnswerArray3 = correctAnswer.Split( Convert.ToChar( QuestionSettingEntity.GetDelimiter_Comma() ) );

                    if ( correctAnswerArray3.Length != scoreCount )
                    {
                        return "配点と正解の数が一致しません。";
                    }

                    foreach ( string str in correctAnswerArray3 )
                    {
                        alertString = CheckSeikaiInChoices( str , choicesArray );
                        if ( alertString.Length > 0 )
                        {
                            return alertString;
                        }
                    }
                    break;

                // Only the first row's score is checked here. The blank-typed rows after it must
                // leave their score empty.
                case QuestionSettingEntity.ScoringTypeEnum.AllCorrectAnswers:
                case QuestionSettingEntity.ScoringTypeEnum.AnswerningCorrectAnswers:

                    alertString = CheckScoreError( partialScore );
                    if ( alertString.Length > 0 )
                    {
                        return alertString;
                    }

                    int postRow2 = i + 1;

                    // When this is the last row there is nothing more to check.
                    if ( dt.Rows.Count <= postRow2 )
                        break;

                    var row4 = dt.Rows[ postRow2 ];

                    questionName = row4[ "設問" ].ToString();

                    // 採点タイプ
                    scoringType = row4[ scoringTypeItem.importItemName ].ToString();
                    // 配点
                    partialScore = row4[ "配点" ].ToString();

                    while ( scoringType == "" )
                    {
                        if ( scoringType.Length == 0 && partialScore.Length > 0 && correctAnswer.Length == 0 )//一部が欠損していてもインポートするように対応
                            break;
                        if ( scoringType.Length == 0 && partialScore.Length == 0 && correctAnswer.Length == 0 )//空欄は読まない
                            break;

                        if ( partialScore != "" )
                        {
                            return "配点が不正です。2問目以降は空欄にしてください。";
                        }

                        postRow2++;

                        if ( dt.Rows.Count <= postRow2 )
                            break;

                        row4 = dt.Rows[ postRow2 ];

                        questionName = row4[ "設問" ].ToString();

                        // 採点タイプ
                        scoringType = row4[ scoringTypeItem.importItemName ].ToString();
                        // 配点
                        partialScore = row4[ "配点" ].ToString();

                        if ( scoringType == "" )
                        {
                            if ( partialScore != "" )
                            {
                                return "配点が不正です。2問目以降は空欄にしてください。";
                            }
                        }
                    }

                    break;

                // The first row's score and answer are not checked. Following blank-typed rows
                // must leave their score empty.
                case QuestionSettingEntity.ScoringTypeEnum.repeat:

                    postRow2 = i + 1;

                    if ( dt.Rows.Count <= postRow2 )
                        break;

                    row4 = dt.Rows[ postRow2 ];

                    questionName = row4[ "設問" ].ToString();

                    // 採点タイプ
                    scoringType = row4[ scoringTypeItem.importItemName ].ToString();
                    // 配点
                    partialScore = row4[ "配点" ].ToString();

                    while ( scoringType == "" )
                    {
                        if ( scoringType.Length == 0 && partialScore.Length > 0 && correctAnswer.Length == 0 )//一部が欠損していてもインポートするように対応
                            break;
                        if ( scoringType.Length == 0 && partialScore.Length == 0 && correctAnswer.Length == 0 )//空欄は読まない
                            break;

                        if ( partialScore != "" )
                        {
                            return "配点が不正です。2問目以降は空欄にしてください。";
                        }

                        postRow2++;

                        if ( dt.Rows.Count <= postRow2 )
                            break;

                        row4 = dt.Rows[ postRow2 ];

                        questionName = row4[ "設問" ].ToString();

                        // 採点タイプ
                        scoringType = row4[ scoringTypeItem.importItemName ].ToString();
                        // 配点
                        partialScore = row4[ "配点" ].ToString();

                        if ( scoringType == "" )
                        {
                            if ( partialScore != "" )
                            {
                                return "配点が不正です。2問目以降は空欄にしてください。";
                            }
                        }
                    }

                    break;

                // The score is a comma list. The answer is split on the pipe into groups, one per
                // score, and each group is a comma list of choices. For example, score "2,3" with
                // answer "a,b|c" passes.
                case QuestionSettingEntity.ScoringTypeEnum.MarkMatchOR:

                    int groupScoreCount = 0;

                    if ( partialScore == "" )
                    {
                        return "配点が入力されていません。";
                    }

                    string[] groupPartialScoreArray = partialScore.Split( Convert.ToChar( QuestionSettingEntity.GetDelimiter_Comma() ) );

                    foreach ( string str in groupPartialScoreArray )
                    {
                        alertString = CheckScoreError( str );

                        if ( alertString.Length > 0 )
                        {
                            return alertString;
                        }
                    }

                    groupScoreCount = groupPartialScoreArray.Length;

                    if ( correctAnswer == "" )
                    {
                        return "正解が入力されていません。";
                    }

                    string[] correctGroupArray = correctAnswer.Split( Convert.ToChar( QuestionSettingEntity.GetDelimiter_Pipe() ) );

                    if ( correctGroupArray.Length != groupScoreCount )
                    {
                        return "配点と正解の数が一致しません。";
                    }

                    foreach ( string correctGroup in correctGroupArray )
                    {
                        string[] groupAnswerArray = correctGroup.Split( Convert.ToChar( QuestionSettingEntity.GetDelimiter_Comma() ) );

                        foreach ( string str in groupAnswerArray )
                        {
                            alertString = CheckSeikaiInChoices( str , choicesArray );
                            if ( alertString.Length > 0 )
                            {
                                return alertString;
                            }
                        }
                    }
                    break;

                // These types accept the row without further checks.
                case QuestionSettingEntity.ScoringTypeEnum.none:
                case QuestionSettingEntity.ScoringTypeEnum.Skip:
                    break;

                // The score must be exactly "full,partial". With recognition on, the answer may be
                // at most one character. With recognition off, it must be blank. A non-blank
                // answer must also map to a recognized character type.
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchFull:

                    if ( partialScore == "" )
                    {
                        return "配点が入力されていません。";
                    }

                    string[] partialScoreArray4 = partialScore.Split( Convert.ToChar( QuestionSettingEntity.GetDelimiter_Comma() ) );

                    if ( partialScoreArray4.Length != 2 )
                    {
                        return "配点には正解点と部分点をカンマ区切りで入力してください。";
                    }

                    if ( isEnableCharacterRecognition )
                    {
                        if ( correctAnswer.Length > 1 )
                            return "正解は1文字で設定してください。";
                    }
                    else
                    {
                        if ( !string.IsNullOrWhiteSpace( correctAnswer ) )
                            return "正解は設定できません。";
                    }

                    //正解欄が入力されているときは文字チェック
                    if ( correctAnswer.Trim() != "" )
                    {
                        var correctType = CharacterRecognition.GetCharacterRecognitionType( correctAnswer );
                        //正解が取得のできなかったタイプの場合
                        if ( correctType == CharacterRecognitionTypeEnum.None )
                        {
                            return "正解は英数字、カタカナを入力してください。";
                        }
                    }

                    // The first entry is the full score. A later entry must be 0 or lower than it,
                    // so "5,2" and "5,0" pass while "5,5" fails.
                    double maxPartialScore4 = 0;
                    double resultPartialScore4 = 0;
                    int _scoreIndex = 0;

                    foreach ( string str in partialScoreArray4 )
                    {
                        alertString = CheckScoreError( str );

                        if ( alertString.Length > 0 )
                        {
                            return alertString;
                        }

                        // Any parse failure would already have been returned by CheckScoreError,
                        // so the TryParse result is not needed.
                        double.TryParse( str , out resultPartialScore4 );

                        //部分点の値が正解より高いか同じ場合はエラー
                        if ( _scoreIndex > 0 )
                        {
                            if ( resultPartialScore4 > 0 && resultPartialScore4 >= maxPartialScore4 )
                            {
                                return "部分点の配点には正解の配点より小さい数値を入力してください。";
                            }
                        }
                        else
                        {
                            maxPartialScore4 = resultPartialScore4;
                        }

                        _scoreIndex++;
                    }

                    break;

                // This type is accepted only with a registered license. The answer lists criteria
                // separated by pipes, and the score has the form "p1|p2|...,total".
                case QuestionSettingEntity.ScoringTypeEnum.pointAddition://加点方式
                    //ライセンスチェック：認証がされていなかったらインポートを終了する
                    License license = License.GetLicense();
                    if ( !license.IsRegistedLicense )
                    {
                        return "無料版では加点方式は設定できません。";
                    }

                    if ( correctAnswer == "" )
                        return "正解欄が入力されていません。";

                    if ( partialScore == "" )
                        return "配点欄が入力されていません。";

                    string[] correctRowArray = correctAnswer.Split(
                        Convert.ToChar( QuestionSettingEntity.GetDelimiter_Pipe() ) );
                    string[] partialScoreRowArray = partialScore.Split(
                        Convert.ToChar( QuestionSettingEntity.GetDelimiter_Comma() ) );

                    // The points come from the part before the comma, split on the pipe. Split
                    // always yields at least one part, so index 0 exists, and there must be one
                    // point per answer criterion.
                    string[] correctPointList = 
                        partialScoreRowArray[0].Split( Convert.ToChar( QuestionSettingEntity.GetDelimiter_Pipe() ) );

                    //正解欄の区切りの数と点数欄の区切りの数が一致しているか確認
                    if ( correctRowArray.Length != correctPointList.Length )
                    {
                        return "正解欄と配点欄の数が一致しません。「|」で区切られた数を確認してください。";
                    }

                    //点数はカンマで区切りされて入っているので、点数のところの項目数が2かどうかを確認。
                    if ( partialScoreRowArray.Length != 2 )
                    {
                        return "配点欄には「点数|点数,配点」のフォーマットで入力してください。";
                    }

                    // Each criterion point must lie between -1000 and 1000 and be above zero, and
                    // the points are summed. For example, "2|3,5" with answer "x|y" gives 5 and
                    // passes.
                    decimal correctTotal = 0;

                    //正解欄の点数の合計を求める
                    foreach ( string str in correctPointList )
                    {
                        //'--- 採点項目チェック
                        alertString = CheckScoreErrorOfPointAddition( str );

                        if ( alertString.Length > 0 )
                            return alertString;

                        var correctScore = decimal.Parse( str );

                        if ( correctScore <= 0 )
                            return "採点基準の配点には0より大きい数値を入力してください。";

                        correctTotal += correctScore;
                    }

                    //'--- 配点項目のチェック
                    alertString = CheckScoreError( partialScoreRowArray[1] );

                    if ( alertString.Length > 0 )
                        return alertString;

                    // The total after the comma must equal the sum of the criterion points,
                    // compared as absolute values.
                    if ( Math.Abs( decimal.Parse( partialScoreRowArray[1] ) ) != Math.Abs( correctTotal ) )
                    {
                        return "配点と採点基準の点数合計が合っていません。";
                    }

                    // 採点基準チェック
                    CheckScoringCriteria( ref i , ref dt );

                    break;

                // This type also needs a registered license. The answer must start with "不正解"
                // followed by at least one criterion, and the points must match the criteria in
                // number.
                case QuestionSettingEntity.ScoringTypeEnum.pointDeduction://減点方式
                    //ライセンスチェック：認証がされていなかったらインポートを終了する
                    license = License.GetLicense();
                    if ( !license.IsRegistedLicense )
                    {
                        return "無料版では減点方式は設定できません。";
                    }

                    if ( correctAnswer == "" )
                        return "正解欄が入力されていません。";

                    if ( partialScore == "" )
                        return "配点欄が入力されていません。";

                    correctRowArray = correctAnswer.Split(
                        Convert.ToChar( QuestionSettingEntity.GetDelimiter_Pipe() ) );
                    partialScoreRowArray = partialScore.Split(
                        Convert.ToChar( QuestionSettingEntity.GetDelimiter_Comma() ) );

                    correctPointList = 
                        partialScoreRowArray[0].Split( Convert.ToChar( QuestionSettingEntity.GetDelimiter_Pipe() ) );

                    //正解欄の区切りの数と点数欄の区切りの数が一致しているか確認
                    if ( correctRowArray.Length != correctPointList.Length )
                    {
                        return "正解と配点欄の数が一致しません。「|」で区切られた数を確認してください。";
                    }

                    //"不正解"から入力されているかを確認
                    if ( correctRowArray[ 0 ] != "不正解" )
                    {
                        return "正解欄の一番始めは「不正解」と入力してください。";
                    }

                    //正解欄の入力項目の数が、一行(不正解のみ)ではないかを確認
                    if ( correctRowArray.Length == 1 )
                    {
                        return "正解欄には「不正解」以外に採点基準を１つ以上入力してください。";
                    }

                    //点数はカンマで区切りされて入っているので、点数のところの項目数が2かどうかを確認。
                    if ( partialScoreRowArray.Length != 2 )
                    {
                        return "配点欄には「点数|点数,配点」のフォーマットで入力してください。";
                    }

                    // Each point must be below zero and at least -1000.
                    foreach ( string str in correctPointList )
                    {
                        //'--- 採点項目チェック
                        alertString = CheckScoreErrorOfPointDeduction( str );

                        if ( alertString.Length > 0 )
                            return alertString;
                    }

                    //'--- 配点項目のチェック
                    alertString = CheckScoreError( partialScoreRowArray[1] );

                    if ( alertString.Length > 0 )
                        return alertString;

                    // The total after the comma must equal the first point in absolute value. For
                    // example, score "-5|-2,5" with answer "不正解|x" passes, since |5| equals |-5|.
                    if ( Math.Abs( decimal.Parse( partialScoreRowArray[1] ) ) != Math.Abs( decimal.Parse( correctPointList[0] ) ) )
                    {
                        return "不正解の点数と配点の点数が合っていません。";
                    }

                    // 採点基準チェック
                    CheckScoringCriteria( ref i , ref dt );

                    break;

                // The score must be "full,partial", following the same partial rule as
                // judgeByUser_MatchFull. With recognition off, the answer must be blank.
                case QuestionSettingEntity.ScoringTypeEnum.numMark:

                    if ( partialScore == "" )
                    {
                        return "配点が入力されていません。";
                    }

                    // 配点は配列情報として持たせる
                    string[] partialScoreArray3 = partialScore.Split( Convert.ToChar( QuestionSettingEntity.GetDelimiter_Comma() ) );

                    if ( partialScoreArray3.Length != 2 )
                    {
                        return "配点には正解点と部分点をカンマ区切りで入力してください。";
                    }

                    if ( isEnableCharacterRecognition )
                    {
                        //文字認識が有効な場合は文字数のチェックをしない
                    }
                    else
                    {
                        if ( !string.IsNullOrWhiteSpace( correctAnswer ) )
                            return "正解は設定できません。";
                    }

                    //正解欄が入力されているときは文字チェック
                    if ( correctAnswer.Trim() != "" )
                    {
                        var correctType = CharacterRecognitionTypeEnum.None;
                        //正解欄の値のタイプを取得
                        //ただし、カンマ区切りで値が入ってくることを前提にした処理
                        string[] resultCorrectTypeArr = correctAnswer.Split( ',' );

                        // A non-blank answer is split on ','. Every part must map to a recognized
                        // type, and all parts must map to the same type.
                        foreach ( string str in resultCorrectTypeArr )
                        {
                            var localTypeResult = CharacterRecognition.GetCharacterRecognitionType( str );

                            //正解が取得のできなかったタイプの場合
                            if ( localTypeResult == CharacterRecognitionTypeEnum.None )
                            {
                                return "正解は英数字、カタカナを入力してください。";
                            }

                            //正解欄のタイプがすでに取得済みでこの際取得したタイプと異なっていた場合はエラー
                            if ( correctType != CharacterRecognitionTypeEnum.None && localTypeResult != correctType )
                            {
                                return "正解は同一の文字タイプを使用してください。";
                            }

                            correctType = localTypeResult;
                        }
                    }

                    double maxPartialScore2 = 0;
                    double resultPartialScore2 = 0;
                    int _loopIndex = 0;

                    foreach ( string str in partialScoreArray3 )
                    {
                        alertString = CheckScoreError( str );

                        if ( alertString.Length > 0 )
                        {
                            return alertString;
                        }

                        double.TryParse( str , out resultPartialScore2 );

                        //部分点の値が正解より高いか同じ場合はエラー
                        if ( _loopIndex > 0 )
                        {
                            if ( resultPartialScore2 > 0 && resultPartialScore2 >= maxPartialScore2 )
                            {
                                return "部分点の配点には正解の配点より小さい数値を入力してください。";
                            }
                        }
                        else
                        {
                            maxPartialScore2 = resultPartialScore2;
                        }

                        _loopIndex++;
                    }

                    break;

                // Needs at least two rows and a "full,partial" score. The first row's answer
                // follows the recognition rules above, and its type is kept in _beforeCortType for
                // comparison with later rows.
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartial://マークが（枠囲み不要）/部分点（内数）

                    rowList = GetTargetRowList( scoringTypeEnum , i , dt );

                    if ( rowList.Count < 2 )
                    {
                        return "フォーマットが不正です。";
                    }

                    if ( partialScore == "" )
                    {
                        return "配点が入力されていません。";
                    }

                    if ( isEnableCharacterRecognition )
                    {
                        if ( correctAnswer.Length > 1 )
                            return "正解は1文字で設定してください。";
                    }
                    else
                    {
                        if ( !string.IsNullOrWhiteSpace( correctAnswer ) )
                            return "正解は設定できません。";
                    }

                    CharacterRecognitionTypeEnum _beforeCortType = CharacterRecognitionTypeEnum.None;

                    //正解欄が入力されているときは文字チェック
                    if ( correctAnswer.Trim() != "" )
                    {

                        var correctType = CharacterRecognition.GetCharacterRecognitionType( correctAnswer );
                        _beforeCortType = correctType;

                        //正解が取得のできなかったタイプの場合
                        if ( correctType == CharacterRecognitionTypeEnum.None )
                        {
                            return "正解は英数字、カタカナを入力してください。";
                        }
                    }

                    // 配点は配列情報として持たせる
                    string[] rangePartialScoreArray = partialScore.Split( Convert.ToChar( QuestionSettingEntity.GetDelimiter_Comma() ) );

                    if ( scoringTypeEnum == QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartial )
                    {
                        if ( rangePartialScoreArray.Length != 2 )
                        {
                            return "配点には正解点と部分点をカンマ区切りで入力してください。";
                        }
                    }

                    double maxPartialScore = 0;
                    double resultPartialScore = 0;
                    int _index = 0;

                    foreach ( string str in rangePartialScoreArray )
                    {
                        alertString = CheckScoreError( str );

                        if ( alertString.Length > 0 )
                        {
                            return alertString;
                        }

                        double.TryParse( str , out resultPartialScore );

                        //部分点の値が正解より高いか同じ場合はエラー
                        if ( _index > 0 )
                        {
                            if ( resultPartialScore > 0 && resultPartialScore >= maxPartialScore )
                            {
                                return "部分点の配点には正解の配点より小さい数値を入力してください。";
                            }
                        }
                        else
                        {
                            maxPartialScore = resultPartialScore;
                        }

                        _index++;
                    }

                    //次行チェック開始
                    for ( int _ = 1 ; _ < rowList.Count ; _++ )
                    {
                        // Continuation rows must leave type and score blank, and their answer must
                        // be non-empty, follow the recognition rules and map to the same character
                        // type as the first row's answer.
                        var row = rowList[ _ ];

                        questionName = row[ "設問" ].ToString();

                        // 採点タイプ
                        scoringType = row[ scoringTypeItem.importItemName ].ToString();
                        // 配点
                        partialScore = row[ "配点" ].ToString();
                        // 正解
                        correctAnswer = row[ "正解" ].ToString();

                        if ( scoringType != "" )
                        {
                            return "採点タイプが不正です。連続設問の場合、2問目以降は空欄にしてください。";
                        }

                        if ( partialScore != "" )
                        {
                            return "配点が不正です。2問目以降は空欄にしてください。";
                        }

                        if ( isEnableCharacterRecognition )
                        {
                            if ( correctAnswer.Length > 1 )
                                return "正解は1文字で設定してください。";
                        }
                        else
                        {
                            if ( !string.IsNullOrWhiteSpace( correctAnswer ) )
                                return "正解は設定できません。";
                        }

                        if ( correctAnswer == "" )
                        {
                            return "正解が入力されていません。";
                        }

                        //正解欄が入力されているときは文字チェック
                        if ( correctAnswer.Trim() != "" )
                        {
                            var correctType = CharacterRecognition.GetCharacterRecognitionType( correctAnswer );

                            //正解が取得のできなかったタイプの場合
                            if ( correctType == CharacterRecognitionTypeEnum.None )
                            {
                                return "正解は英数字、カタカナを入力してください。";
                            }

                            if ( ( scoringTypeEnum == QuestionSettingEntity.ScoringTypeEnum.numMark
                                || scoringTypeEnum == QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartial )
                                && 
                                _beforeCortType != correctType )//2行め以降の正解タイプチェック
                            {
                                return "正解は同一の文字タイプを使用してください。";
                            }
                        }
                    }
                    //次行チェック 終了
                    break;

                default:

                    // Any scoring type without a case above throws instead of returning a message.
                    throw new System.ArgumentOutOfRangeException();
            }

            // A row that passes records its effective type, so a substituted judgeByUser also
            // carries over to the next blank row.
            beforeScoringType = scoringTypeEnum;

            return "";
        }

        /// <summary>
        /// 採点項目毎に指定された採点項目が選択可能かチェックし選択不可能ならエラーメッセージ
        /// </summary>
        /// <param name="markCategoryDr">データベースの値</param>
        /// <param name="scoringTypeEnum">タイプ</param>
        /// <returns>エラーメッセージ</returns>
        private static string GetScoringTypeAlert( DataRow markCategoryDr , QuestionSettingEntity.ScoringTypeEnum scoringTypeEnum )
        {
            // The flags are tested in order: write-in (16), mark (512), number (2048), and
            // otherwise a plain mark field. Only the first match decides, so a value of 528 (512 +
            // 16) is handled as write-in.
            ScoringType scoringType = new ScoringType();
            int groupType = int.Parse( markCategoryDr[ SheetInfoEntity.GetColumnName_MarkCategoryAndChoicesDt_MarkGroupType() ].ToString() );

            bool IsWriteCategory = ( groupType & 16 ) == 16;//記述欄...MarkGroupTypeの値バイナリ 10000(2) = 16(10) //記述欄の判定index = 4
            bool IsMarkCategory = ( groupType & 512 ) == 512;//新方式マーク記入欄...MarkGroupTypeの値バイナリ 1000000000(2) = 512(10)
            bool IsNumberCategory = ( groupType & 2048 ) == 2048;//数値マーク欄...MarkGroupTypeの値バイナリ 100000000000(2) = 2048(10)

            //記述式答案用紙・結果入力
            if ( IsWriteCategory )
            {
                bool IsExceptInTextField = false;

                // A write-in field accepts only the types listed here. Any other type is reported
                // with its display name from ScoringType.
                switch ( scoringTypeEnum )
                {
                    case QuestionSettingEntity.ScoringTypeEnum.none://未設定
                    case QuestionSettingEntity.ScoringTypeEnum.repeat:
                    case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchFull:
                    case QuestionSettingEntity.ScoringTypeEnum.pointAddition:
                    case QuestionSettingEntity.ScoringTypeEnum.pointDeduction:
                    case QuestionSettingEntity.ScoringTypeEnum.numMark:
                    case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartial:
                        IsExceptInTextField = true;
                        break;
                }

                if ( IsExceptInTextField )
                {
                    return "";//無効文字ではない
                }
                else
                {
                    return "記述採点欄には" + scoringType.GetScoringTypeDisplayName( scoringTypeEnum ) + "を設定できません。";
                }
            }//記述式答案用紙・結果入力
            else if ( IsMarkCategory )
            {
                bool IsExceptInMarkField = false;

                // A mark field accepts only none, repeat, Skip and AllCorrectAnswers.
                switch ( scoringTypeEnum )
                {
                    case QuestionSettingEntity.ScoringTypeEnum.none://未設定
                    case QuestionSettingEntity.ScoringTypeEnum.repeat:
                    case QuestionSettingEntity.ScoringTypeEnum.Skip:
                    case QuestionSettingEntity.ScoringTypeEnum.AllCorrectAnswers:
                        IsExceptInMarkField = true;
                        break;
                }

                if ( IsExceptInMarkField )
                {
                    return "";
                }
                else
                {
                    return "採点マーク欄には" + scoringType.GetScoringTypeDisplayName( scoringTypeEnum ) + "を設定できません。";
                }
            }//新方式マーク欄
            else if ( IsNumberCategory )
            {
                bool IsExceptInMarkField = false;

                // A number field accepts only none, repeat and normal.
                switch ( scoringTypeEnum )
                {
                    case QuestionSettingEntity.ScoringTypeEnum.none://未設定
                    case QuestionSettingEntity.ScoringTypeEnum.repeat:
                    case QuestionSettingEntity.ScoringTypeEnum.normal:
                        IsExceptInMarkField = true;
                        break;
                }

                if ( IsExceptInMarkField )
                {
                    return "";
                }
                else
                {
                    return "数値マーク択一欄には" + scoringType.GetScoringTypeDisplayName( scoringTypeEnum ) + "を設定できません。";
                }
            }//数値マーク択一欄
            else
            {
                //記述式以外のシートデータで記述式採点を設定しているか?
                bool IsExceptInMarkField = false;

                // A plain mark field uses a block list instead: the four types that need a
                // judgement by the user are rejected and every other type passes.
                switch ( scoringTypeEnum )
                {
                    case QuestionSettingEntity.ScoringTypeEnum.numMark:
                    case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchFull:
                    case QuestionSettingEntity.ScoringTypeEnum.judgeByUser:
                    case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartial:
                        IsExceptInMarkField = true;
                        break;
                }

                if ( IsExceptInMarkField )
                {
                    return "マーク欄には" + scoringType.GetScoringTypeDisplayName( scoringTypeEnum ) + "を設定できません。";
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// GetTargetRowList
        /// </summary>
        /// <param name="scoringType">scoringType</param>
        /// <param name="startRowIndex">startRowIndex</param>
        /// <param name="dt">dt</param>
        /// <returns>List<DataRow>型</returns>
        private static List<DataRow> GetTargetRowList( QuestionSettingEntity.ScoringTypeEnum scoringType , int startRowIndex , DataTable dt )
        {
            // Returns the start row plus each following row until it meets a row with its own
            // type, a row with a score but no answer, a fully blank row or the end of the table. A
            // row with an answer but no type and no score continues the group.
            switch ( scoringType )
            {
                case QuestionSettingEntity.ScoringTypeEnum.MatchPartial:
                case QuestionSettingEntity.ScoringTypeEnum.MatchConsecution:
                case QuestionSettingEntity.ScoringTypeEnum.MatchPartialCorrectAnswers:
                case QuestionSettingEntity.ScoringTypeEnum.MatchConsecutionOR:
                case QuestionSettingEntity.ScoringTypeEnum.judgeByUser_MatchPartial:

                    List<DataRow> rowList = new List<DataRow>();

                    for ( int j = startRowIndex ; j < dt.Rows.Count ; j++ )
                    {
                        DataRow row = dt.Rows[ j ];

                        // 採点タイプ
                        string rowScoringType = row[ "採点タイプ" ].ToString();
                        // 配点
                        string partialScore = row[ "配点" ].ToString();
                        // 正解
                        string correctAnswer = row[ "正解" ].ToString();

                        bool isUnusedRow;
                        //未使用行チェック
                        if ( j > startRowIndex )
                        {
                            if ( rowScoringType.Length > 0 )
                            {
                                isUnusedRow = true;//次の設問
                            }
                            else if ( partialScore.Length > 0 && correctAnswer.Length == 0 )
                            {
                                isUnusedRow = true;//部分空白は部分的に許容するようにした。ここでBreakするとエラーチェックすらされなかった。
                            }
                            else
                            {
                                isUnusedRow = partialScore.Length == 0 && correctAnswer.Length == 0;
                            }
                        }
                        else
                        {
                            // The start row is always included, whatever it contains.
                            isUnusedRow = false;
                        }

                        if ( isUnusedRow )
                        {
                            // The stopping row itself is not added. For example, with start 2,
                            // answer-only rows 3 and 4 and a typed row 5, the list holds rows 2, 3
                            // and 4.
                            return rowList;
                        }

                        rowList.Add( row );
                    }

                    return rowList;

                default:

                    // Only the five grouped types above are supported. Any other type throws.
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// 設問名チェック
        /// </summary>
        /// <param name="categoryName">カテゴリ名</param>
        /// <param name="questionName">設問名(Excelから取得した値)</param>
        /// <returns>errorMessage用テキスト</returns>
        private static string CheckQuestionName( string categoryName , string questionName )
        {
            int numberChk = 0;

            // A purely numeric name from the file is prefixed with the category name's characters
            // up to its first digit. For example, category "問12" and file value "12" give "問12",
            // and a category that starts with a digit gives no prefix.
            if ( int.TryParse( questionName , out numberChk ) )
            {
                string candidateQuestionName = string.Empty;
                foreach ( char s in categoryName )
                {
                    if ( Regex.IsMatch( s.ToString() , "[0-9]" ) )
                    {
                        break;
                    }
                    else
                    {
                        candidateQuestionName += s.ToString();
                    }
                }
                questionName = candidateQuestionName + questionName;
            }

            //エクセルに設定されている設問名を=との一致比較で以下の3つの取得値から値を取得する。
            // ・カタカナを数値に変換した値　
            // ・カタカナアイウエオわを数値に変換した値　
            // ・テンキー付き数値からカタカナに変換した値


            if ( categoryName != questionName && questionName.Contains( "_" ) )
            {
                // A name that still differs and contains "_" is converted by
                // ConvertQuestionNameKatakanaToNumber before the final comparison.
                questionName = QuestionNameConverter.ConvertQuestionNameKatakanaToNumber( questionName );
            }

            // Both sides are converted to narrow form, so full-width and half-width spellings of
            // the same name are treated as equal.
            if ( Strings.StrConv( questionName , VbStrConv.Narrow , 1041 ) != Strings.StrConv( categoryName , VbStrConv.Narrow , 1041 ) )
            {
                return "設問名が一致していません。";
            }


            return "";
        }

        /// <summary>
        /// 設問番号チェック
        /// </summary>
        /// <param name="questionNumStr">Excelから取得した設問番号</param>
        /// <param name="questionCount">マークシートの設問数</param>
        /// <param name="questionNumberList">設問番号のリスト（名寄せチェック用）</param>
        /// <returns>errorMessage用テキスト</returns>
        private static string CheckQuestionNumberError( string questionNumStr , int questionCount , ref List<int> questionNumberList )
        {
            int numberChk = 0;

            // The number must be an integer from 1 to questionCount, must not already be in the
            // list and must not be below the last listed value. This method does not add the
            // number to the list.
            if ( int.TryParse( questionNumStr , out numberChk ) )
            {
                if ( numberChk < 1 || numberChk > questionCount )
                {
                    return "設問番号が範囲外です。マークシートの設問数をご確認ください。";
                }
                else if ( questionNumberList.Contains( numberChk ) )
                {
                    return "設問番号が重複しています。";
                }
                else if ( numberChk < questionNumberList[ questionNumberList.Count - 1 ] )
                {
                    return "設問番号の順序に誤りがあります。";
                }
            }
            else
            {
                return "設問番号には数字を入力してくだい。";
            }

            return "";
        }

        /// <summary>
        /// 採点タイプチェック
        /// </summary>
        /// <param name="saitennTypeStr">Excelから取得した採点タイプ</param>
        /// <returns>errorMessage用テキスト</returns>
        private static string CheckScoringTypeError( string saitennTypeStr )
        {
            string _alertString = "";
            // Only the exact strings "0" to "18" pass, so "01", " 1" or a full-width digit are
            // rejected.
            switch ( saitennTypeStr )
            {
                case "0":
                case "1":
                case "2":
                case "3":
                case "4":
                case "5":
                case "6":
                case "7":
                case "8":
                case "9":
                case "10":
                case "11":
                case "12":
                case "13":
                case "14":
                case "15":
                case "16":
                case "17":
                case "18":
                    break;
                default:
                    _alertString = "採点タイプに使用できない文字が入力されています。";
                    break;
            }

            return _alertString;
        }

        /// <summary>
        /// マークシートの選択肢のいずれかに設定されているかチェックする
        /// </summary>
        /// <param name="seikai">チェック元の文字列</param>
        /// <param name="choices">マークシートの選択肢一覧</param>
        /// <returns>errorMessage用テキスト</returns>
        private static string CheckSeikaiInChoices( string seikai , string[] choices )
        {
            // Uses exact string equality with no trimming or width conversion. When the choices
            // string is empty, Split yields a single "" entry, so an empty answer then matches.
            foreach ( var choice in choices )
            {
                if ( seikai == choice )
                {
                    return "";
                }
            }

            return "正解はマークシートに存在するマーク値を入力してください。";
        }

        /// <summary>
        /// scoreStringのエラー情報内容を返却
        /// </summary>
        /// <param name="scoreString">配点</param>
        /// <returns>エラー情報</returns>
        private static string CheckScoreError( string scoreString )
        {
            // The pattern allows only digits, optionally followed by a dot and more digits, so
            // "7.5" passes the pattern while "-1", ".5" and "1e2" do not.
            if ( scoreString == "" )
            {
                return "配点が設定されていません。";
            }
            else if ( !System.Text.RegularExpressions.Regex.IsMatch( scoreString , @"(^[\d]+$)|(^[\d]+[\.][\d]+$)" ) )
            {
                return "配点には0以上100以下の数値を入力してください。";
            }
            else
            {
                double score = 0;

                // A value that matches the pattern is still limited to the range 0 to 100, so
                // "100.0" passes and "100.5" fails.
                if ( double.TryParse( scoreString , out score ) )
                {
                    if ( score < 0 || score > 100 )
                    {
                        return "配点には0以上100以下の数値を入力してください。";
                    }
                }
                else
                {
                    return "配点には0以上100以下の数値を入力してください。";
                }
            }

            return "";
        }

        /// <summary>
        /// 部分点と正解の配点点数の値を比較し部分点の方が同じか大きい場合は、
        /// エラーメッセージ
        /// </summary>
        /// <param name="partialScoreString">部分点</param>
        /// <param name="correctScore">正解の配点</param>
        /// <returns>エラー結果</returns>
        private static string CheckPartialPoint( string partialScoreString , double correctScore )
        {
            double partialScore = 0;

            // An unparsable value counts as 0. A partial score equal to or above the correct score
            // fails.
            double.TryParse( partialScoreString , out partialScore );

            if ( partialScore >= correctScore )
            {
                return "部分点の配点には正解の配点より小さい数値を入力してください。";
            }

            return "";
        }

        /// <summary>
        /// 範囲の2行目以降のvalueのエラー情報内容を返却
        /// </summary>
        /// <param name="scoreString">配点</param>
        /// <returns>エラー情報</returns>
        private static string CheckRangeScoreError( string scoreString )
        {
            // Same pattern and range as CheckScoreError, but an empty value fails the pattern too,
            // and every failure gives the continuation-row message.
            if ( !System.Text.RegularExpressions.Regex.IsMatch( scoreString , @"(^[\d]+$)|(^[\d]+[\.][\d]+$)" ) )
            {
                return "配点が不正です。2問目以降は空欄にしてください。";
            }
            else
            {
                double score = 0;

                if ( double.TryParse( scoreString , out score ) )
                {
                    if ( score < 0 || score > 100 )
                    {
                        return "配点が不正です。2問目以降は空欄にしてください。";
                    }
                }
                else
                {
                    return "配点が不正です。2問目以降は空欄にしてください。";
                }
            }

            return "";
        }

        /// <summary>
        /// scoreStringのエラー情報内容を返却
        /// </summary>
        /// <param name="scoreString">配点</param>
        /// <returns>エラー情報</returns>
        private static string CheckScoreErrorOfPointAddition( string scoreString )
        {
            if ( scoreString == "" )
            {
                return "配点が設定されていません。";
            }
            else
            {
                double score = 0;

                // There is no pattern check, so any value double.TryParse accepts (signs and
                // decimals included) passes when it lies between -1000 and 1000.
                if ( double.TryParse( scoreString , out score ) )
                {
                    if ( score < -1000 || score > 1000 )
                    {
                        return "配点には-1000以上1000以下の数値を入力してください。";
                    }
                }
                else
                {
                    return "配点には-1000以上1000以下の数値を入力してください。";
                }
            }

            return "";
        }

        /// <summary>
        /// scoreStringのエラー情報内容を返却
        /// </summary>
        /// <param name="scoreString">配点</param>
        /// <returns>エラー情報</returns>
        private static string CheckScoreErrorOfPointDeduction( string scoreString )
        {
            if ( scoreString == "" )
            {
                return "配点が設定されていません。";
            }
            else
            {
                double score = 0;

                if ( double.TryParse( scoreString , out score ) )
                {
                    // Only values from -1000 up to but not including 0 pass. For example, -0.5
                    // passes and 0 fails.
                    if ( score < -1000 || score >= 0 )
                    {
                        return "配点には-1000以上0より小さいマイナスの数値を入力してください。";
                    }
                }
                else
                {
                    return "配点には-1000以上0より小さいマイナスの数値を入力してください。";
                }
            }

            return "";
        }

        #region タイトル行のアラートメッセージ
        /// <summary>
        /// タイトル行のアラートメッセージ
        /// </summary>
        /// <param name="importItemList">項目リスト</param>
        /// <param name="titleDt">タイトル行の名称</param>
        /// <param name="errorCheckDs">errorCheckDs_NameList…列見出し重複チェック　errorCheckDs_Namelist_Unloudable…使用できるタイトル</param>
        /// <returns>アラート情報</returns>
        public static string GetTitleAlert( List<ImportEntity.ImportItem> importItemList , DataTable titleDt , DataSet errorCheckDs )
        {
            List<string> targetColumnlist = new List<string>();
            // Two items mapped to the same source column are rejected before any header text is
            // read.
            foreach ( ImportEntity.ImportItem importItem in importItemList )
            {
                if ( targetColumnlist.Contains( importItem.targetColumnName ) )
                {
                    return "同じ列が指定されています。" + Environment.NewLine + "登録ができません。";
                }

                targetColumnlist.Add( importItem.targetColumnName );
            }

            // The first row of titleDt holds the header text, read by each item's importItemName.
            var titleRow = titleDt.Rows[ 0 ];

            var titleDataTable = new DataTable();
            titleDataTable.Columns.Add( "titleName" , typeof( string ) );

            foreach ( ImportEntity.ImportItem importItem in importItemList )
            {
                string itemTitle = importItem.importItemName;
                // Locked items keep their fixed name unchecked. Other items use the trimmed
                // header, which must be non-blank, free of the listed special characters and not
                // already used by an earlier item.
                if ( !importItem.lockedImportItemName )
                {
                    itemTitle = titleRow[ importItem.importItemName ].ToString().Trim();

                    if ( string.IsNullOrEmpty( itemTitle ) )
                    {
                        return "タイトル行に空欄の部分があります。" + Environment.NewLine + "登録ができません。";
                    }
                    else if ( SpecialCharacterChecker.ExistSpecialCharacter( itemTitle ) )
                    {
                        return "タイトルには次の文字は使用できません。" + Environment.NewLine + "( ) { } [ ] < > \" ' , . / ; : ^ ~ = * + - $ & % ! ? ¥ @";
                    }
                    else if ( CheckUnusableTitleName( itemTitle , titleDataTable ) )
                    {
                        //「列見出し」名の重複
                        return "タイトル行の名前が重複しています。" + Environment.NewLine + "登録ができません。";
                    }
                    else if ( !importItem.key )
                    {
                        // Only non-key items are also compared against the table of reserved
                        // names, and the message wording depends on the DataSet's name.
                        if ( errorCheckDs != null )
                        {
                            if ( errorCheckDs.Tables.Contains( "unusableTitleName" ) )
                            {
                                if ( CheckUnusableTitleName( itemTitle , errorCheckDs.Tables[ "unusableTitleName" ] ) )
                                {
                                    switch ( errorCheckDs.DataSetName )
                                    {
                                        case "errorCheckDs_NameList":

                                            return itemTitle + "は、属性として登録できません。";

                                        default:

                                            return itemTitle + "は、分類として登録できません。";
                                    }
                                }
                            }
                        }
                    }
                }

                // Every item's title, locked ones included, is recorded, so later headers are
                // checked for duplicates against it.
                var row = titleDataTable.NewRow();
                row[ "titleName" ] = itemTitle;
                titleDataTable.Rows.Add( row );
            }

            return "";
        }
        //使えないタイトル名であるかチェック
        private static bool CheckUnusableTitleName( string itemTitle , DataTable unusableTitleNameDt )
        {
            // Single quotes are doubled so that the title can sit inside the quoted RowFilter
            // literal. The match follows the table's CaseSensitive setting.
            string convertedItemTitle = itemTitle.Replace( "'" , "''" );
            using ( var view = new DataView( unusableTitleNameDt , "titleName = '" + convertedItemTitle + "'" , null , DataViewRowState.CurrentRows ) )
            {
                if ( view.Count > 0 )
                    return true;
            }
            return false;
        }

        /// <summary>
        /// 採点者が存在しない場合エラー
        /// </summary>
        /// <param name="scorerName">採点者名</param>
        /// <param name="scorerDt">データセット上の採点者一覧</param>
        /// <returns>採点者が登録されていればtrue</returns>
        private static bool CheckScorerName( string scorerName , DataTable scorerDt )
        {
            // Returns false only when the table exists, the name is not empty and no row's scorer
            // name equals it exactly. A null table or a blank name returns true.
            if ( scorerDt != null )
            {
                if ( scorerName.Length > 0 )
                {
                    //採点者テーブルに記入したデータと一致する行を検索
                    DataRow[] creatureRows = ( from DataRow row in scorerDt.AsEnumerable()
                                               let d = new { row , SCORERNAME = row.Field<string>( "採点者名" ) }
                                               where d.SCORERNAME == scorerName
                                               select d.row ).ToArray();
                    //見つからなかったらfalse
                    if ( creatureRows.Length == 0 )
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// 採点基準チェック
        /// </summary>
        /// <param name="i">行ポインタ</param>
        /// <param name="dt">データテーブル</param>
        /// <returns>エラーメッセージ</returns>
        private static string CheckScoringCriteria( ref int i , ref DataTable dt )
        {
            // The run of rows after i whose type is "15" must leave score and answer empty. i is
            // passed by reference and ends one before the first row outside the run. For example,
            // with i 3 and rows 4 and 5 in the run, i becomes 5. With no run, i stays 3.
            int postRow = i + 1;

            if ( dt.Rows.Count <= postRow )
                return "";

            var row4 = dt.Rows[ postRow ];

            // 採点タイプ
            var scoringType = row4[ "採点タイプ" ].ToString();
            // 配点
            var partialScore = row4[ "配点" ].ToString();
            // 正解
            var correctAnswer = row4[ "正解" ].ToString();

            if ( scoringType == "15" )
            {
                while ( scoringType == "15" )
                {
                    if ( partialScore != "" )
                    {
                        return "配点が不正です。2問目以降は空欄にしてください。";
                    }

                    if ( correctAnswer != "" )
                    {
                        return "正解が不正です。2問目以降は空欄にしてください。";
                    }

                    postRow++;

                    if ( dt.Rows.Count <= postRow )
                        break;

                    row4 = dt.Rows[ postRow ];

                    // 採点タイプ
                    scoringType = row4[ "採点タイプ" ].ToString();
                    // 配点
                    partialScore = row4[ "配点" ].ToString();
                    // 正解
                    correctAnswer = row4[ "正解" ].ToString();
                }
            }

            i = postRow - 1;

            return "";
        }

        #endregion

        #region マークくん対応シートのインポート用シート

        /// <summary>
        /// ｍ（＝マークくん）シートのインポート用コンバート設定取得
        /// </summary>
        /// <param name="sheetInfoEntity">シート情報</param>
        /// <param name="sheetType">シート種別</param>
        /// <param name="dataDt">取得データテーブル</param>
        /// <param name="markCategoryDt">マークカテゴリ情報</param>
        /// <param name="alertString">エラーメッセージ</param>
        /// <returns>変換DataTable</returns>
        public static DataTable ConvertMarkKun2QuestionSettingTable( SheetInfoEntity sheetInfoEntity , string sheetType , DataTable dataDt , DataTable markCategoryDt , ref string alertString )
        {
            // Clone copies only the column layout, so the result starts empty and receives one row
            // per category.
            var retTabel = dataDt.Clone();

            if ( markCategoryDt == null )
                markCategoryDt = sheetInfoEntity.GetMarkCategoryAndChoicesDt( sheetType , QuestionSettingEntity.GetDelimiter_Pipe() );

            // ｍシートがデジらく版か判定
            var preSheetRow = sheetInfoEntity.GetSheet( sheetType );
            long sheetID = ( System.Int64 )preSheetRow[ "ID" ];
            // A non-empty bigQuestion option selects the layout with a big-question column. The
            // result then drops its first column, and the file's question names are converted from
            // katakana to numbers.
            string[] bigQuestion = sheetInfoEntity.GetOptionValueOrderByOptionValueID( Attribute.IsUsed | Attribute.Sheet | Attribute.Sheet , ( int )sheetID , "bigQuestion" );
            if ( bigQuestion != null && bigQuestion.Length > 0 )
            {
                // デジらく版の場合はBigQuestion列を削除する
                retTabel.Columns.RemoveAt( 0 );

                //マークくんの設問名がカタカナの可能性が無いように、設問がすべて数値になるように変換する
                //デジらく対応版からExcelアップロードはBigQuestionが必ずあるはず・・・
                foreach ( DataRow preRow in dataDt.Rows )
                {
                    preRow[ "設問" ] = Definition.QuestionSetting.QuestionNameConverter.ConvertKatakanaToNumber( preRow[ "設問" ].ToString() );
                }
            }

            //以下ひとつずつ回しながら設問リストと照らす
            foreach ( DataRow markCategoryDr in markCategoryDt.Rows )
            {
                DataRow retRow = retTabel.NewRow();

                DataRow[] preMarkDrs;
                if ( bigQuestion != null && bigQuestion.Length > 0 )
                {
                    // デジらく版の設問の場合
                    string[] questionTempArry = markCategoryDr[ "カテゴリ名" ].ToString().Split( new char[] { '_' } );
                    // The category name is split on '_'. The digits of the first part give the
                    // big-question number and the second part gives the question number, so "A2_5"
                    // yields "2" and "5".
                    string tmpBigQuestonNumber = System.Text.RegularExpressions.Regex.Replace( questionTempArry[ 0 ] , "[^\\d]" , "" );
                    string tmpQuestionNumber = questionTempArry[ 1 ];
                    preMarkDrs = ( from d in dataDt.AsEnumerable() where d.Field<string>( "大問" ) == tmpBigQuestonNumber && d.Field<string>( "設問" ) == tmpQuestionNumber select d ).ToArray();
                }
                else
                {
                    // Without big questions, all digits of the category name are joined, so "問12"
                    // yields "12".
                    string tmpQuestionNumber = System.Text.RegularExpressions.Regex.Replace( markCategoryDr[ "カテゴリ名" ].ToString() , "[^\\d]" , "" );
                    preMarkDrs = ( from d in dataDt.AsEnumerable() where d.Field<string>( "設問" ) == tmpQuestionNumber select d ).ToArray();
                }

                //見つからない場合
                if ( preMarkDrs.Count() == 0 )
                {
                    // A category with no matching row still gets a row, with the category name and
                    // a score of "0".
                    retRow[ "設問" ] = markCategoryDr[ "カテゴリ名" ];
                    //記述式の問題にも必須で値が無いとエラーが出るので、とりあえず入れる
                    retRow[ "配点" ] = "0";
                    retTabel.Rows.Add( retRow );
                }
                //見つかった場合
                else if ( preMarkDrs.Count() == 1 )
                {
                    //見つかった採点行のデータ値をすべて当てはめる
                    foreach ( DataColumn column in retTabel.Columns )
                    {
                        // Values are copied by column name, taken from the result's layout, which
                        // after RemoveAt may no longer include the first column.
                        retRow[ column.ColumnName ] = preMarkDrs[ 0 ][ column.ColumnName ];
                    }
                    //カテゴリ名は、データベースの値で再設定する
                    retRow[ "設問" ] = markCategoryDr[ "カテゴリ名" ];

                    //ひとまずは作る
                    if ( retRow[ "正解" ].ToString().Length == 0
                        && retRow[ "配点" ].ToString().Length == 0 && retRow[ "採点タイプ" ].ToString().Length == 0 )
                    {
                        //記述式の問題にも必須で値が無いとエラーが出るので、とりあえず入れる
                        retRow[ "配点" ] = "0";
                    }

                    retTabel.Rows.Add( retRow );
                    // The matched row is removed from the source table, so any rows left at the
                    // end are ones that matched no category.
                    dataDt.Rows.Remove( preMarkDrs[ 0 ] );
                }
                // 重複は起こりえない。念のため
                else
                {
                    // More than one match returns null with a message. The caller returns that
                    // message before it reads the table.
                    alertString = "設問番号が重複しています。";
                    return null;
                }
            }

            // Leftover source rows mean some question names matched no category. The method
            // returns null and the message.
            if ( dataDt.Rows.Count > 0 )
            {
                alertString = "設問名が不正です。";
                return null;
            }

            return retTabel;
        }

        #endregion

        #region マーク式記述答案用紙のインポート用シート

        /// <summary>
        /// 一問一答設定に関するアラートを確認する
        /// </summary>
        /// <param name="converter">採点タイプコンバータ</param>
        /// <param name="i">行数</param>
        /// <param name="dt">チェック対象</param>
        /// <param name="markCategoryDt">データベースの値</param>
        /// <param name="ds">アップロードファイルor最新情報のデータセット</param>
        /// <param name="importItemList">インポートの列情報</param>
        /// <param name="isEnableCharacterRecognition">文字認識ができるかどうか</param>
        /// <returns>エラーメッセージ</returns>
        private static string CheckQuestionAlert_Questionnaire( ImportScoringTypeConverter converter , int i , DataTable dt , DataTable markCategoryDt , DataSet ds
                                                                , List<ImportEntity.ImportItem> importItemList , bool isEnableCharacterRecognition )
        {
            string alertString = "";

            var questionItem = GetImportItem( importItemList , "設問" );
            var typeItem = GetImportItem( importItemList , "タイプ" );
            var needCheck = GetImportItem( importItemList , "無回答をエラーにする" );
            var lowerLimit = GetImportItem( importItemList , "選択数下限" );
            var upperLimit = GetImportItem( importItemList , "選択数上限" );
            var charNumItem = GetImportItem( importItemList , "文字種類" );

            var targetRow = dt.Rows[ i ];
            var questionNameVal = dt.Rows[ i ][ questionItem.importItemName ].ToString();
            var markCategoryRow = markCategoryDt.Rows[ i ];
            var choices = markCategoryRow[ SheetInfoEntity.GetColumnName_MarkCategoryAndChoicesDt_Choices() ].ToString();
            var choicesArray = choices.Split( Convert.ToChar( QuestionSettingEntity.GetDelimiter_Pipe() ) );
            // The MarkGroupType value is parsed as an int and cast to the flags enum for the bit
            // tests below.
            var markGroupType = ( MarkGroupType )( Int64 )int.Parse( markCategoryRow[ SheetInfoEntity.GetColumnName_MarkCategoryAndChoicesDt_MarkGroupType() ].ToString() );
            var categoryName = markCategoryRow[ "カテゴリ名" ].ToString();

            // タイプ
            int typeIndex;
            QuestionnaireTableItem.AnswerTypeEnum type;

            alertString += CheckQuestionName( categoryName , questionNameVal );
            if ( alertString.Length > 0 )
            {
                return alertString;
            }

            // The type must parse as an integer. Any integer is then cast to the enum, including
            // values the enum does not define.
            if ( !int.TryParse( targetRow[ typeItem.importItemName ].ToString() , out typeIndex ) )
            {
                return "タイプに使用できない文字が入力されています。";
            }
            else
            {
                type = ( QuestionnaireTableItem.AnswerTypeEnum )typeIndex;

                //記述シートと記述式マークシートで行われるチェック
                if ( ( markGroupType & MarkGroupType.digitalScoring ) == MarkGroupType.digitalScoring )
                {
                    // Fields with the digitalScoring flag reject the Number and Character types.
                    // Fields with the answer flag reject the three selection types listed next.
                    if ( QuestionnaireTableItem.AnswerTypeEnum.Number == type || QuestionnaireTableItem.AnswerTypeEnum.Character == type )//記述シートでは数字と文字は使用できない
                    {
                        return "タイプに使用できない文字が入力されています。";
                    }
                }
                //マーク式記述シートと記述マーク欄
                else if ( ( markGroupType & MarkGroupType.answer ) == MarkGroupType.answer ||
                          ( markGroupType & MarkGroupType.answer ) == MarkGroupType.answer )
                {
                    if ( QuestionnaireTableItem.AnswerTypeEnum.Item == type
                        || QuestionnaireTableItem.AnswerTypeEnum.MultipleSelectionInTable == type
                        || QuestionnaireTableItem.AnswerTypeEnum.MultipleSelectionInFrame == type )//マーク式記述答案用紙では選択肢以外は使えない
                    {
                        return "タイプに使用できない文字が入力されています。";
                    }
                }
            }

            //選択肢と文字列だけあるときだけ行われるチェックで、選択肢と文字列で空文字があったらだめ
            if ( type != QuestionnaireTableItem.AnswerTypeEnum.String )
            {
                int neccessaryCheck;

                // For every type other than String, the "無回答をエラーにする" value must be the integer of
                // DisableNonAnswer or EnableNonAnswer.
                if ( int.TryParse( targetRow[ needCheck.importItemName ].ToString() , out neccessaryCheck ) )
                {
                    switch ( ( QuestionnaireTableItem.AnswerTypeEnum )neccessaryCheck )
                    {
                        case QuestionnaireTableItem.AnswerTypeEnum.DisableNonAnswer:
                        case QuestionnaireTableItem.AnswerTypeEnum.EnableNonAnswer:
                            break;

                        default:
                            // 数字にできないものは"無回答をエラーにする"にできないはず・・・
                            return "「無回答をエラーにする」に使用できない文字が入力されています。";
                    }
                }
                else
                {
                    return "「無回答をエラーにする」に使用できない文字が入力されています。";
                }
            }

            //項目選択の場合は、選択数下限と選択数上限で入っているデータがおかしかったら、エラー
            switch ( type )
            {
                case QuestionnaireTableItem.AnswerTypeEnum.OneOfPurView://選択肢1つマーク式
                case QuestionnaireTableItem.AnswerTypeEnum.MultipleSelectionInTable://選択肢複数マーク式
                case QuestionnaireTableItem.AnswerTypeEnum.MultipleSelectionInFrame://選択肢複数枠線囲みマーク式

                    // The lower limit must be an integer from 0 up to the number of choices.
                    // Otherwise it must be blank or a single hyphen-like character.
                    string minimum = targetRow[ lowerLimit.importItemName ].ToString().Trim();//マイナスorハイフン単体だった場合は未設定とする
                    // When parsing fails, int.TryParse sets this to 0, not -1, so the comparison
                    // with the maximum below still runs. A minimum of 0 can never exceed a maximum
                    // that passed its own range check.
                    int intMinimum = -1;
                    //整数にできない、または、未設定だった場合は、マイナスで置いとく
                    if ( int.TryParse( minimum , out intMinimum ) )
                    {
                        //0より小さい場合 または、選択肢より大きい場合はエラー
                        if ( intMinimum < 0 || choicesArray.Length < intMinimum )
                        {
                            return "選択数下限が範囲を超えています。";
                        }
                    }
                    else
                    {
                        //minimumに値が入っていて、マイナス値でない場合
                        //ハイフンをマイナスに変換する
                        if ( !string.IsNullOrEmpty( minimum ) )
                        {
                            // Several dash and long-vowel characters are first replaced with '-'
                            // and the result is narrowed. Only a lone "-" is then accepted.
                            minimum = ( minimum.Replace( "‐" , "-" ).Replace( "－" , "-" ).Replace( "―" , "-" ).Replace( "ー" , "-" ) );
                            minimum = Strings.StrConv( minimum , VbStrConv.Narrow , 1041 );
                            if ( minimum != "-" )
                                return "選択数下限に使用できない文字が入力されています。";
                        }
                    }

                    string maximum = targetRow[ upperLimit.importItemName ].ToString().Trim();//マイナスorハイフン単体だった場合は未設定とする
                    int intMaximum;
                    //整数にできない、または、未設定だった場合は、最初の値で置いとく
                    if ( int.TryParse( maximum , out intMaximum ) )
                    {
                        //0より小さい場合 または、選択肢より大きい場合はエラー
                        if ( intMaximum < 0 || choicesArray.Length < intMaximum )
                        {
                            // With 4 choices, a minimum of "2" and a maximum of "3" pass, a
                            // maximum of "5" is out of range and a minimum of "3" with a maximum
                            // of "2" is reported as inverted.
                            return "選択数上限が範囲を超えています。";
                        }

                        //正値判定
                        if ( 0 <= intMinimum )//通常判定
                        {
                            if ( intMinimum > intMaximum )
                            {
                                return "選択数下限が選択数上限を超えています。";
                            }
                        }
                    }
                    else
                    {
                        //maximumに値が入っていて、マイナス値でない場合
                        //ハイフンをマイナスに変換する
                        if ( !string.IsNullOrEmpty( maximum ) )
                        {
                            maximum = ( maximum.Replace( "‐" , "-" ).Replace( "－" , "-" ).Replace( "―" , "-" ).Replace( "ー" , "-" ) );
                            maximum = Strings.StrConv( maximum , VbStrConv.Narrow , 1041 );
                            if ( maximum != "-" )
                                return "選択数上限に使用できない文字が入力されています。";
                        }
                    }
                    break;

                //文字にはCharacterRecognitionTypeの文字が入る予定なので
                //文字種類のチェック
                case QuestionnaireTableItem.AnswerTypeEnum.Character:
                    QuestionnaireTableItem.CharacterRecognitionTypeEnum _beforeCortType = default( QuestionnaireTableItem.CharacterRecognitionTypeEnum );

                    // The character-kind value must be accepted by TryParseFromFileImportValue.
                    // The parsed value is not used afterwards.
                    if ( !QuestionnaireTableItem.CharacterRecognitionTypeEnumEx.TryParseFromFileImportValue(
                        targetRow[ charNumItem.importItemName ].ToString() , ref _beforeCortType ) )
                    {
                        return "文字種類に使用できない文字が入力されています。";
                    }
                    break;
            }

            return "";
        }

        #endregion

        #endregion
    }
}
