/*
 * Writes a vote-count workbook from a template with ClosedXML. OutputExcel first checks that the
 * output path opens for writing and has no square brackets. It then fills four sheets in order:
 * the ballot table, a header on the second sheet, a results grid whose name and count cells refer
 * to the reference sheet by formula, and the reference sheet with the collected rows plus rank and
 * lookup formulas. Reference rows start at row 10, and the results grid's formulas depend on that
 * same row. changeNumberToAlphabet turns column counts into letters for range addresses.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ClosedXML.Excel;
using System.IO;
using System.Drawing;

namespace Core
{
    public class OutputData_ElectionManager
    {
        public static string sheetName_1 = "投票結果";
        public static string sheetName_Chart = "選挙結果（グラフ）";
        public static string sheetName_3 = "選挙結果";
        public static string sheetName_4 = "参照";

        /// <summary>
        /// 出力データ（結果、円グラフ、エクセルウィンドウ）
        /// </summary>
        public static void OutputExcel( string outputFilePath, DataTable outputTable, DataTable collectTable, string templateFilePath, string dataunitName, double sumValue_Weight, string LicenseCompanyName, int collectCount_over0 )
        {
            //指定パスにファイルを作成できるか確認
            try
            {
                // Opening and closing at once tests write access; this creates an empty file if
                // none exists, and any failure becomes FileOverwriteException.
                using( File.OpenWrite( outputFilePath ) )
                { }
            }
            catch( Exception ex )
            {
                throw new FileOverwriteException( ex );
            }

            //ファイルパスに[]が含まれていた場合、指定パスを受け付けない
            if( outputFilePath.Contains( "[" ) || outputFilePath.Contains( "]" ) )
            {
                // Brackets are checked after the write test, so a path rejected here may already
                // exist as an empty file.
                throw new FilePathContainsBlanketException();
            }

            //読取を終了してデータを出力
            var list_output = outputTable.AsEnumerable().Where( r => r.RowState != DataRowState.Deleted );


            XLWorkbook workbook;
            IXLWorksheet worksheet;
            IXLRow row;
            IXLCell cell;

            //DefaultFontをMSゴシック→游ゴシックに変更　ClosedXML 0.95.3以降で使用可能
            XLWorkbook.DefaultStyle.Font.FontName = "游ゴシック";

            // The template must contain sheets with the names in the static fields above, plus a
            // second sheet reached by position.
            using( workbook = new XLWorkbook( templateFilePath ) )
            {
                //投票結果
                worksheet = workbook.Worksheet( sheetName_1 );
                worksheet.PageSetup.Header.Right.AddText( LicenseCompanyName );     //left,center,right

                int rowNumber_write = 1;
                row = worksheet.Row( rowNumber_write );
                //列名
                for( int i = 0; i < outputTable.Columns.Count; i++ )
                {
                    cell = row.Cell( i + 1 );
                    cell.Style.NumberFormat.Format = "@";
                    cell.Value = outputTable.Columns[ i ].ColumnName;
                }
                //範囲を指定
                string lastColumnLetter = changeNumberToAlphabet( outputTable.Columns.Count );
                worksheet.Range( "A1:" + lastColumnLetter + "1" ).Style
                    .Border.SetTopBorder( XLBorderStyleValues.Thin ).Border.SetBottomBorder( XLBorderStyleValues.Thin )
                    .Border.SetLeftBorder( XLBorderStyleValues.Thin ).Border.SetRightBorder( XLBorderStyleValues.None )
                    .Alignment.SetHorizontal( XLAlignmentHorizontalValues.Center )
                    .Fill.SetBackgroundColor( XLColor.LightGray );
                rowNumber_write = 2;
                //table
                foreach( DataRow r in list_output )
                {
                    row = worksheet.Row( rowNumber_write );
                    for( int i = 0; i <= outputTable.Columns.Count - 1; i++ )
                    {
                        cell = row.Cell( i + 1 );
                        cell.Style.NumberFormat.Format = "@";
                        // Every value is written as text under the "@" format, including numbers;
                        // DBNull becomes an empty string.
                        cell.Value = r[ i ].ToString();
                    }
                    rowNumber_write++;
                }
                worksheet.Range( "A2:" + lastColumnLetter + ( outputTable.Rows.Count + 1 ).ToString() ).Style
                    .Alignment.SetHorizontal( XLAlignmentHorizontalValues.Center );
                worksheet.Columns( 1, outputTable.Columns.Count ).AdjustToContents();

                // The second sheet is taken by position rather than by name and only receives the
                // company name in its header.
                worksheet = workbook.Worksheet( 2 );
                worksheet.PageSetup.Header.Right.AddText( LicenseCompanyName ); //left,center,right

                //選挙結果
                worksheet = workbook.Worksheet( sheetName_3 );
                worksheet.PageSetup.Header.Right.AddText( LicenseCompanyName );     //left,center,right

                ////▼データ 
                IXLRow row_No = worksheet.Row( 3 );
                IXLRow row_Name = worksheet.Row( 4 );
                IXLRow row_Number = worksheet.Row( 5 );

                int start_colNo = 3;
                rowNumber_write = 10;
                // Deleted rows are left out here as in the reference loop below, so each results
                // column lines up with one reference row.
                int collectCount_written = collectTable.AsEnumerable().Count( r => r.RowState != DataRowState.Deleted );
                // Example: with 3 candidates, columns C to E are filled and the merged and
                // bordered range ends at column E (3 + 2), because data starts at the third
                // column.
                for( int i = 0; i < collectCount_written; i++ )
                {
                    //Excelの列「C」から
                    IXLCell cell_No = row_No.Cell( start_colNo + i );
                    IXLCell cell_Name = row_Name.Cell( start_colNo + i );
                    IXLCell cell_Number = row_Number.Cell( start_colNo + i );
                    // Column C+i shows <i+1> and reads the name and number from the reference
                    // sheet's row 10+i, where the loop below writes the i-th collected row.
                    cell_No.Value = "<" + ( i + 1 ).ToString() + ">";
                    //「参照」シートのB列（名前）を参照させる
                    cell_Name.FormulaA1 = "参照!B" + ( rowNumber_write + i ).ToString();
                    //「参照」シートのC列を参照させる
                    cell_Number.FormulaA1 = "参照!C" + ( rowNumber_write + i ).ToString();
                }
                //候補者数 +2つ
                string endToAlphabet2 = changeNumberToAlphabet( collectCount_written + 2 );
                //No.行を結合
                worksheet.Range( "C2:" + endToAlphabet2 + "2" ).Merge();
                //選挙結果枠線
                worksheet.Range( "C2:" + endToAlphabet2 + "5" ).Style
                    .Border.SetTopBorder( XLBorderStyleValues.Thin ).Border.SetBottomBorder( XLBorderStyleValues.Thin )
                    .Border.SetLeftBorder( XLBorderStyleValues.Thin ).Border.SetRightBorder( XLBorderStyleValues.Thin );
                worksheet.ColumnsUsed().AdjustToContents();

                //▼参照
                worksheet = workbook.Worksheet( sheetName_4 );
                row = worksheet.Row( 1 );
                cell = row.Cell( 1 );
                cell.Style.NumberFormat.Format = "@";
                // Reference cell A1 holds the data unit name as text, and B5 holds the total
                // weight.
                cell.Value = dataunitName;
                row = worksheet.Row( 5 );
                cell = row.Cell( 2 );
                cell.Value = sumValue_Weight;

                var list_collect = collectTable.AsEnumerable().Where( r => r.RowState != DataRowState.Deleted );
                //参照の列番号を提示
                int rank = 1;
                int start_colNo_4 = 2;
                // The last reference row; with 4 candidates the rows are 10 to 13, so this is 13.
                int end_rowNumber_write = rowNumber_write + collectCount_written - 1;     //rowNumber_writeは「10」
                foreach( DataRow r in list_collect )
                {
                    row = worksheet.Row( rowNumber_write );
                    for( int i = 0; i <= collectTable.Columns.Count - 1; i++ )
                    {
                        // Collected columns start at column B, so the lookups below read B as
                        // column 2 and C as column 3 of the range A:C.
                        cell = row.Cell( start_colNo_4 + i );
                        cell.Value = r[ i ].ToString();
                    }
                    //関数

                    cell = row.Cell( 1 );
                    // Column A gets a unique rank: RANK orders by column C descending, and COUNTIF
                    // of equal values above adds 0, 1 and so on for ties. Example: C values 50,
                    // 70, 50 give 2, 1, 3.
                    cell.FormulaA1 = "COUNTIF($C$10:C" + rowNumber_write + ",C" + rowNumber_write + ") - 1 + RANK(C" + rowNumber_write + ", C$10:C$" + end_rowNumber_write + ", 0)";
                    cell = row.Cell( 6 );
                    // Column F counts 1, 2, 3 down the rows, and G and H look each rank up in A:C
                    // to list names and counts in rank order.
                    cell.Value = rank;
                    cell = row.Cell( 7 );
                    cell.FormulaA1 = "VLOOKUP($F" + rowNumber_write + ",$A$10:$C$" + end_rowNumber_write + ",2,FALSE)";
                    cell = row.Cell( 8 );
                    cell.FormulaA1 = "VLOOKUP($F" + rowNumber_write + ",$A$10:$C$" + end_rowNumber_write + ",3,FALSE)";

                    //次点候補者データ
                    if( rank <= collectCount_over0 )
                    {
                        // Columns J to L repeat the ranked list only for the first
                        // collectCount_over0 ranks; later rows leave them empty.
                        cell = row.Cell( 10 );
                        cell.Value = rank;
                        cell = row.Cell( 11 );
                        cell.FormulaA1 = "VLOOKUP($J" + rowNumber_write + ",$A$10:$C$" + end_rowNumber_write + ",2,FALSE)";
                        cell = row.Cell( 12 );
                        cell.FormulaA1 = "VLOOKUP($J" + rowNumber_write + ",$A$10:$C$" + end_rowNumber_write + ",3,FALSE)";
                    }
                    rowNumber_write++;
                    rank++;
                }
                //名前を付けて保存
                workbook.SaveAs( outputFilePath );
            }
        }


        /// <summary>
        /// 出力データ用
        /// </summary>
        private static string getNumberFormatString( int rowNumber, int columnNumber, List<ExcelDealer.NumberFormat> numberFormatList, string outputValue )
        {
            // The first entry whose inclusive spans, r to r+rCount-1 and c to c+cCount-1, cover
            // the cell wins; r=2 with rCount=3 covers rows 2 to 4.
            foreach( ExcelDealer.NumberFormat nf in numberFormatList )
            {
                if( nf.r <= rowNumber && nf.r + nf.rCount - 1 >= rowNumber )
                {
                    if( nf.c <= columnNumber && !( nf.c + nf.cCount - 1 < columnNumber ) )
                    {
                        return nf.numberFormat;
                    }
                }
            }

            // With no match, values containing a comma stay text and anything else uses General.
            if( outputValue.Contains( "," ) )
            {
                return "@";
            }

            return "General";
        }


        /// <summary>
        /// 取得するシートの列番号を文字列に変換するメソッド
        /// </summary>
        public static string changeNumberToAlphabet( int intNumberCol )
        {
            //intNumberColに受け取った値を、次に代入する
            int Qot; //Quotient:商
            int Rtv; //Remainder:剰余

            Qot = 0;
            Rtv = 0;

            //変換した値を格納するための変数
            string strChange = "";

            //Excelの列はZ=26までが1文字で、27「AA」、28「AB」となる。そこで先頭部分を計算する
            Qot = ( intNumberCol - 1 ) / 26; //先頭が変わるのは26の倍数あたりから

            //商
            Rtv = intNumberCol - ( Qot * 26 ); //剰余（在り得る値は1～26）

            // Example: 28 gives Qot 1 and Rtv 2, so "AB"; 26 gives Qot 0 and Rtv 26, so "Z"; 0
            // gives an empty string. At most two letters are made, so results hold up to 702
            // ("ZZ").
            if( Qot > 0 )
            {
                strChange = ( (char)( Qot + 64 ) ).ToString(); //1番少ない値は商１剰余１で、char65の「A」とする。
            }
            if( Rtv > 0 )
            {
                strChange += ( (char)( Rtv + 64 ) ).ToString();
            }
            return strChange;
        }
    }
}
