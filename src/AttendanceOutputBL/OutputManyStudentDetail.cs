/*
 * Writes one Excel workbook with ClosedXML, holding a worksheet per student. For each row of
 * targetDt it looks up that student's detail table in outputDs by the row's ID, lists the
 * student's non-empty properties at the top of the sheet, then writes the detail table's header
 * and rows beneath them. The sheet name is built from number, grade, class and name properties as
 * they are met. Every written cell gets the text format "@", and the workbook is saved once after
 * all sheets are filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using ClosedXML.Excel;
using Core;
using Definition;
using Definition.DataNM;
using CommonConfirmerBL;



namespace AttendanceOutputBL
{
    public static class OutputManyStudentDetail
    {
        #region メソッド


        /// <summary>
        /// Excelファイルに出力する
        /// </summary>
        /// <param name="outputFilePath"></param>
        public static void OutputExcelFile( string outputFilePath, DataTable targetDt, string[] propertyKeyNameArray, DataSet outputDs )
        {
            // 出力先ファイルが書き込み可能か確認
            try
            {
                // Opening for write and closing at once checks that the path is writable before
                // any work; OpenWrite creates the file if it does not exist.
                using (System.IO.File.OpenWrite( outputFilePath ) ) {}
            }
            catch (Exception ex)
            {
                // Any failure, such as the file being held open elsewhere, is rethrown as
                // FileOverwriteException with the cause attached.
                throw new Core.FileOverwriteException( ex );
            }

            

            if( outputFilePath.Contains( "[" ) ||  outputFilePath.Contains( "]" ) )
            {
                throw new Core.FilePathContainsBlanketException();
            }



            // DefaultStyle is static, so this font also applies to workbooks created later in the
            // process.
            XLWorkbook.DefaultStyle.Font.FontName = "ＭＳ Ｐゴシック";
            using( XLWorkbook workbook = new XLWorkbook() )
            {

                foreach( DataRow studentRow in targetDt.Rows )
                {

                    // The detail table is found by the student's integer ID as text, e.g. ID 7
                    // reads the table named "7".
                    DataTable perStudentDetailDt = outputDs.Tables[ studentRow.Field< int >( "ID" ).ToString() ];


                    // シートの指定行に記録する行番号
                    int rowNum = 1;

                    // シート名。「番号_学年_クラス_名前」を連結した形式。
                    string sheetName = "";



                    List< string >     propertyNameList = new List< string >();
                    List< string >    propertyValueList = new List< string >();

                    // プロパティのデータテーブルから表示を確認しながらプロパティを出力
                    for( int i = 0 ; i < propertyKeyNameArray.Length ; i++ )
                    {
                        // ゼロカットしない仕様になったため、氏名、学年、クラスを敢えてゼロカットする必要は無くなった
                        string propertyName = propertyKeyNameArray[ i ];
                        // Every entry of propertyKeyNameArray must name a string column of
                        // targetDt.
                        string propertyValue =  studentRow.Field< string >( propertyName );

                        // Empty or missing values are left out of both the property block and the
                        // sheet name.
                        if( !string.IsNullOrEmpty( propertyValue ) )
                        {
                            propertyNameList.Add( propertyName );
                            propertyValueList.Add( propertyValue );


                            // Pieces are appended in propertyKeyNameArray order: number 3, grade 2
                            // and class 1 give "3番2年1組", followed by "_" and the name when one is
                            // present.
                            switch( propertyName )
                            {
                                case "番号":
                                case "学籍番号":
                                    sheetName += propertyValue + "番";
                                    break;
                                case "年":
                                case "学年":
                                    sheetName += propertyValue + "年";
                                    break;
                                case "組":
                                case "クラス":
                                    sheetName += propertyValue + "組";
                                    break;
                                case "氏名":
                                    // Strips the characters Excel forbids in sheet names; a name
                                    // made only of those adds nothing.
                                    string noSymbolName = propertyValue
                                                            .Replace( ":", "" )
                                                            .Replace( @"\", "" )
                                                            .Replace( @"/", "" )
                                                            .Replace( @"?", "" )
                                                            .Replace( @"*", "" )
                                                            .Replace( @"[", "" )
                                                            .Replace( @"]", "" );
                                    if( noSymbolName.Length > 0 ){
                                        sheetName += "_" + noSymbolName;
                                    }
                                    
                                    break;
                            }
                        }
                    }

                    List< ExcelDealer.NumberFormat > numberFormatList = createNumberFormatList( perStudentDetailDt );
                    

                    // sheetの生成
                    IXLWorksheet ws = workbook.Worksheets.Add( sheetName );

                    // プロパティ出力
                    for( int i = 0 ; i < propertyNameList.Count ; i++ )
                    {
                        // Each property takes one row: its name in column A and its value in
                        // column B, formatted as text.
                        IXLRow row = ws.Row( rowNum ); 

                        row.Cell( 1 ).Value = propertyNameList[ i ];
                        row.Cell( 2 ).Style.NumberFormat.Format = "@"; 
                        row.Cell( 2 ).Value = propertyValueList[ i ];

                        rowNum++; 
                    }

                    // ヘッダー出力
                    IXLRow headerRow = ws.Row( rowNum );   // 項目行
                    for( int i = 0 ; i < perStudentDetailDt.Columns.Count ; i++ ){
                        int columnNum = i + 1;
                        
                        headerRow.Cell( columnNum ).Style.NumberFormat.Format = "@"; 
                        headerRow.Cell( columnNum ).Value = perStudentDetailDt.Columns[ i ].ColumnName;
                    }

                    // 内容の出力
                    for( int i = 0 ; i <= perStudentDetailDt.Rows.Count - 1 ; i++ ){
                        // Data starts one row below the header: with three properties the header
                        // is row 4 and data begins at row 5.
                        int rowNumber = i + rowNum + 1;

                        IXLRow row = ws.Row( rowNumber );
                        for( int j = 0 ; j <= perStudentDetailDt.Columns.Count - 1 ; j++ ){
                            int columnNumber = j + 1;
                            IXLCell cell = row.Cell( columnNumber );


                            cell.Style.NumberFormat.Format = "@";
                            // XLCellValue.FromObject turns the raw DataRow value into a ClosedXML
                            // cell value.
                            cell.Value = XLCellValue.FromObject( perStudentDetailDt.Rows[ i ][ j ] );

                    }
                    }
                }
                // Saved once, after every student's sheet has been added.
                workbook.SaveAs( outputFilePath );
            }
        }



        
        /// <summary>
        /// セルループする度に都度、セルの書式を判別してくる無駄だから作ったメソッド
        /// </summary>
        /// <param name="rowNumber"></param>
        /// <param name="columnNumber"></param>
        /// <param name="numberFormatList"></param>
        /// <returns></returns>
        private static string getNumberFormatString( int rowNumber, int columnNumber, List< ExcelDealer.NumberFormat > numberFormatList )
        {
            // Returns the format of the first entry whose inclusive range covers the 1-based cell;
            // an entry with r 1 and rCount 5 covers rows 1 to 5. Null means no entry matched.
            foreach( ExcelDealer.NumberFormat numberFormat in numberFormatList )
            {
                if( numberFormat.r <= rowNumber && numberFormat.r + numberFormat.rCount - 1 >= rowNumber )
                {
                    if( numberFormat.c <= columnNumber && numberFormat.c + numberFormat.cCount - 1 >= columnNumber )
                    {
                        return numberFormat.numberFormat;        
                    }
                }
            }
            return null;
        }



        /// <summary>
        /// 文字列書式のリストを作る
        /// </summary>
        /// <param name="outputDt"></param>
        /// <returns></returns>

        private static List< ExcelDealer.NumberFormat > createNumberFormatList( DataTable outputDt )
        {
            // Holds a single "@" entry sized from the row count plus one and the column count of
            // outputDt.
            List< ExcelDealer.NumberFormat > numberFormatList = new List< ExcelDealer.NumberFormat >();

            // 文字列
            numberFormatList.Add( new ExcelDealer.NumberFormat( "", "@", 1, 1, outputDt.Rows.Count + 1, outputDt.Columns.Count ) );

            return numberFormatList;
        }



        #endregion
    }
}
