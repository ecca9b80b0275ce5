/*
 * Fills the individual report's per-question table cells, merges per-student temporary PDFs into
 * combined files, copies a DataTable into an Excel range, and reads values from the XML settings
 * header. setChartSimple writes four cells per question, sizing each font from its text and
 * colouring backgrounds red or white, then draws each block as a table and moves the drawing
 * position. pdfadd and testpdfadd find temporary PDFs by file-name pattern, pick the second
 * underscore-separated token as the key, pass the matches to Merge and then try to delete them,
 * whether or not merging succeeded. Merge copies every page of each source, in order, into one new
 * document, and can add one bookmark per source.
 */
using Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using PdfDealer;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace ReportCreatorBL {

	/// <summary>
	/// PDFに関する操作
	/// </summary>
	public partial class OutputReportCreator : IDisposable {

		/// <summary>
		///　新デザインを設定
		/// </summary>
		/// <param name="pdfCreator"></param>
		/// <param name="cellIdx"></param>
		/// <param name="questionCount"></param>
		/// <param name="dispY"></param>
		private void setChartSimple(List<List<ItextCell>> iTextCellList_Errata, int cellIdx,
			DataTable CopyDt, int questionCount, float dispX, float dispY, float[] dispWidthArray, PdfDealer.PdfCreator pdfCreator, bool isLargeQueston = false)
		{
			//設問番号
			int questionIndex = 1;

			//全体で使う変数のため保持（2ブロック以上の場合は初期化が必要）
			int fixCellIdx = cellIdx;

			//得点部分の該当列
			int totalPointColunm = 2;

			//ブロック数　２ブロック目以降は初期化
			for (int i = 0; i < iTextCellList_Errata.Count; i++)
			{

				//今回使うリストを定義（2ブロック以上の場合初期化が必要）
				List<ItextCell> currentIteList = new List<ItextCell>(iTextCellList_Errata[i]);

				//総得点
				decimal totalPoint = 0;

				//行のセルを生成する
				for (int qc = 0; qc < questionCount; qc++)
				{

					// One variable is reused for the computed font size of each of the four cells
					// of a question.
					float setFontSize;

					//設問番号を持たせる
					CopyDt.Rows[0]["QuestionNumber"] = questionIndex;

					//2-1. 正答（設問番号）
					string correctAnswer = this.reportItemCreator.GetCorrectAnswerForIndividualReport2(CopyDt);
					string correctAnswerString = "";
					correctAnswerString = correctAnswer;

					// pdfCreator computes the size from the text with arguments 3.7 and 6; the
					// other three cells pass 5 instead of 3.7.
					setFontSize = pdfCreator.getAdjustmentFontSize(correctAnswerString, 3.7f, 6,PdfDealer.ItextFont.FontFamily.msmincho, iTextSharp.text.Font.NORMAL, "0, 0, 0");


					// The size goes on the cell's existing phrase font before the text is written.
					currentIteList[cellIdx].cell.Phrase.Font.Size = setFontSize;
					currentIteList[cellIdx].setTextToCell(correctAnswerString);

					//2-2. 生徒回答
					bool drawBackColor_Answer = bool.Parse(this.reportItemCreator.GetDrawBackColorForIndividualReport_Answer(CopyDt));
					//背景色の判定処理
					string collectorAnswer = this.reportItemCreator.GetExamineeAnswerForIndividualReport(CopyDt);

					setFontSize = pdfCreator.getAdjustmentFontSize(collectorAnswer, 5, 6,PdfDealer.ItextFont.FontFamily.msmincho, iTextSharp.text.Font.NORMAL, "0, 0, 0");



					// Each question uses offsets 0 to 3 from cellIdx (answer, examinee answer,
					// point, rate); cellIdx then advances by 6, so offsets 4 and 5 are not written
					// here.
					currentIteList[cellIdx + 1].cell.Phrase.Font.Size = setFontSize;
					currentIteList[cellIdx + 1].setTextToCell(collectorAnswer);
					// Red only when the flag is true and the examinee answered, i.e. the answer is
					// not the dash string.
					if (drawBackColor_Answer && collectorAnswer != "‐")
					{
						currentIteList[cellIdx + 1].cell.BackgroundColor = new BaseColor(cellColor_red); ;
					}
					else
					{
						// new List copies only references, so these are the same cell objects as
						// in iTextCellList_Errata and white must be set explicitly in every case.
						currentIteList[cellIdx + 1].cell.BackgroundColor = new BaseColor(cellColor_white);
					}

					//2-3. 得点
					string answerPoint = this.reportItemCreator.GetAnswerPointForIndividualReport2(CopyDt);

					setFontSize = pdfCreator.getAdjustmentFontSize(answerPoint, 5, 6,PdfDealer.ItextFont.FontFamily.msmincho, iTextSharp.text.Font.NORMAL, "0, 0, 0");



					currentIteList[cellIdx + 2].cell.Phrase.Font.Size = setFontSize;
					currentIteList[cellIdx + 2].setTextToCell(answerPoint);

					//2-4. 正答率
					bool drawBackColor_CorrectAnswerRate = bool.Parse(this.reportItemCreator.GetDrawBackColorForIndividualReport_CorrectAnswerRate(CopyDt));
					// The rate cell's colour also uses the examinee-answer dash check, not the
					// rate text.
					if (drawBackColor_CorrectAnswerRate && collectorAnswer != "‐")
					{
						currentIteList[cellIdx + 3].cell.BackgroundColor = new BaseColor(cellColor_red);
					}
					else
					{
						currentIteList[cellIdx + 3].cell.BackgroundColor = new BaseColor(cellColor_white);
					}
                    
					string correctAnswerRate = this.reportItemCreator.GetCorrectAnswerRateForIndividualReport(CopyDt);

					double correctAnswerRateNumeric = 0;
					//数値の場合は少数第1位で四捨五入する
					if (double.TryParse(correctAnswerRate, out correctAnswerRateNumeric))
					{
						// Numeric rates get one decimal, halves away from zero: "66.66" becomes
						// "66.7" and "80" becomes "80.0"; non-numeric text is kept as it is.
						correctAnswerRate = Math.Round(correctAnswerRateNumeric, 1, MidpointRounding.AwayFromZero).ToString("0.0");
					}

					setFontSize = pdfCreator.getAdjustmentFontSize(correctAnswerRate, 5, 6,PdfDealer.ItextFont.FontFamily.msmincho, iTextSharp.text.Font.NORMAL, "0, 0, 0");



					currentIteList[cellIdx + 3].cell.Phrase.Font.Size = setFontSize;
					currentIteList[cellIdx + 3].setTextToCell(correctAnswerRate);

					//総得点
					if (isLargeQueston)
					{
						decimal point;
						point = 0;
						string pointValue = this.reportItemCreator.GetPointForIndividualReport(CopyDt);
						// A point that does not parse adds nothing to the total.
						if (decimal.TryParse(pointValue, out point))
						{
							totalPoint += point;
						}
					}

					// questionIndex is not reset per block, so the second block's first question
					// gets number questionCount + 1.
					questionIndex++;

					//クッリ上げる
					cellIdx = cellIdx + 6;

				}

				// The total goes to column 2 of the list in the first block and to column 1 in
				// later blocks.
				if (isLargeQueston)
				{
					//得点
                    currentIteList[totalPointColunm].setTextToCell(totalPoint.ToString());
				}


				//１ブロックあたりの横幅を取得
				float oneBlockWidth = 24.8f;

				// Each block is drawn 24.8 wide with six columns in proportions 2:2:2:2:3:3 and no
				// border line.
				pdfCreator.SetPdfPTable_iTextCellList(currentIteList, // iTextCell  セルのリスト
					pdfCreator,		// PdfClass   pdfクラスのオブジェクト
					dispX,			// float	  表示位置
					dispY,			// float	  表示位置
					oneBlockWidth,			// float	 横のサイズ
					new float[]{2f,2f,2f,2f,3f,3f},		// float配列  リストのそれぞれの倍率（サイズ）
					0);			// float	  線の太さ

				//横の位置はiを一つ進める毎に移動させる
				dispX = dispX + oneBlockWidth + dispWidthArray[i]; 

				//縦は配列の位置が０の場合だけ加算する
				if (i == 0)
				{
					// Only after the first block does Y move down by 4 and the total column shift.
					// X moves after every block by the block width plus dispWidthArray[i], so that
					// array needs an entry per block. cellIdx then restarts one below its starting
					// value.
					dispY = dispY + 4;

					//総得点が帰る番目
					totalPointColunm += -1;
				}

				//２ブロックあたりの計算をすると初期化
				cellIdx = fixCellIdx - 1;

			}
		}

		/// <summary>
		/// 取得データを指定行列の開始位置とした範囲に設定する
		/// </summary>
		/// <param name="pstdt">取得データ</param>
		/// <param name="xDlr">ExcelDealerクラスのインスタンス</param>
		/// <param name="rNum">行番号</param>
		/// <param name="cNum">列番号</param>
		/// <param name="sheetName">シート名</param>
		public void setRange(DataTable pstdt, Core.ExcelDealer xDlr, int rNum, int cNum, string sheetName) {
			// Every value is stored as its ToString text; DBNull gives an empty string.
			object[,] strReportValues = new object[pstdt.Rows.Count, pstdt.Columns.Count];
			for (int j = 0; j < pstdt.Rows.Count; j++) {
				for (int i = 0; i < pstdt.Columns.Count; i++) {
					strReportValues[j, i] = pstdt.Rows[j][i].ToString();
				}
			}
			// The whole array is written in one call with its top-left corner at rNum, cNum.
			xDlr.SetValueToExcelRange(strReportValues, sheetName, rNum, cNum);
		}

		public void pdfadd(string outputFileDir) {
			// Only files directly in outputFileDir ending in "個人成績表sa.pdf" are merged; with none,
			// nothing is created.
			string[] lstXmlFiles = Directory.GetFiles(outputFileDir, "*個人成績表sa.pdf", SearchOption.TopDirectoryOnly);
			if (lstXmlFiles.Length == 0) {
				return;
			}
			string OutputDirPath = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");

			if (OutputDirPath == null || OutputDirPath.Length < 1 || !Directory.Exists(OutputDirPath)) {
				// デスクトップフォルダのパスを取得する
				OutputDirPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
			}


			string sDirPath = System.IO.Directory.GetParent(outputFileDir).ToString();
			// Exception logs go to a "Log" folder beside the parent of outputFileDir, two levels
			// up.
			OutputDirPath = System.IO.Path.Combine(System.IO.Directory.GetParent(sDirPath).ToString(), "Log");
			List<string> fileNames = new List<string>();
			for (int j = 0; j < lstXmlFiles.Length; j++) {
				// The key is the second underscore-separated token: "A_123_個人成績表sa.pdf" gives
				// "123". A name with no underscore throws here.
				string[] name = Path.GetFileName(lstXmlFiles[j]).Split('_');
				if (!fileNames.Contains(name[1])) {
					fileNames.Add(name[1]);
				}
			}
			// A new timestamped folder (yyMMddHHmmss) receives every merged file of this call.
			string putPath = Path.Combine(outputFileDir, System.DateTime.Now.ToString("yyMMddHHmmss") + "個人成績表");
			Directory.CreateDirectory(putPath);
			for (int i = 0; i < fileNames.Count; i++) {
				// putPath is already rooted under outputFileDir, so the result is
				// putPath\<key>_個人成績表.pdf.
				string newFile = Path.Combine(outputFileDir, putPath + @"\" + fileNames[i] + "_個人成績表.pdf");
				// These matches are not sorted, so the page order follows what Directory.GetFiles
				// returns.
				string[] resourceFiles = Directory.GetFiles(outputFileDir, "*_" + fileNames[i] + "_個人成績表sa.pdf", SearchOption.TopDirectoryOnly);
				try {
					Merge(newFile, resourceFiles);
					// After the loop this holds the last merged file.
					outPutFileName = newFile;
				} catch (Exception ex) {
					if (!Directory.Exists(OutputDirPath)) {
						Directory.CreateDirectory(OutputDirPath);
					}
					// The exception is logged and rethrown; the finally still deletes this key's
					// sources, and later keys are not merged.
					OutputException.OutputExceptionFile(ex, OutputDirPath, true);
					throw;
				} finally {
					//テンポラリ削除
					for (int index = 0; index < resourceFiles.Length; index++) {


						try {
							// Deletion failures are ignored, so a locked file stays behind
							// silently.
							System.IO.File.Delete(resourceFiles[index]);
						} catch (Exception) {
						}
					}
				}
			}
		}

        /// <summary>
        /// Merges only the key taken from the first matching file; other keys' files are left for
        /// later calls.
        /// </summary>
        public void testpdfadd(string outputFileDir) {
			string[] lstXmlFiles = Directory.GetFiles(outputFileDir, "*_結合前個人成績表s.pdf", SearchOption.TopDirectoryOnly);

			if (lstXmlFiles.Length == 0) {
				return;
			}
			string[] files2 = Directory.GetFiles(outputFileDir, "*_結合前個人成績表s.pdf", SearchOption.TopDirectoryOnly);
			string[] name = Path.GetFileName(files2[0]).Split('_');
			string id = name[1];
			// The merged file is written directly into outputFileDir, replacing any file of the
			// same name.
			string newFile = Path.Combine(outputFileDir, id + "_個人成績表.pdf");
			string[] resourceFiles = Directory.GetFiles(outputFileDir, "*_" + id + "_結合前個人成績表s.pdf", SearchOption.TopDirectoryOnly);
			// Sorting by name makes the page order follow the file names.
			Array.Sort(resourceFiles);

			string OutputDirPath = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");

			if (OutputDirPath == null || OutputDirPath.Length < 1 || !Directory.Exists(OutputDirPath)) {
				// デスクトップフォルダのパスを取得する
				OutputDirPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
			}
			string sDirPath = System.IO.Directory.GetParent(outputFileDir).ToString();
			OutputDirPath = System.IO.Path.Combine(System.IO.Directory.GetParent(sDirPath).ToString(), "Log");
			try {
				Merge(newFile, resourceFiles);
			} catch (Exception ex) {
				if (!Directory.Exists(OutputDirPath)) {
					Directory.CreateDirectory(OutputDirPath);
				}
				OutputException.OutputExceptionFile(ex, OutputDirPath, true);
				throw;
			} finally {
				//テンポラリ削除
				for (int i = 0; i < resourceFiles.Length; i++) {


					try {
						System.IO.File.Delete(resourceFiles[i]);
					} catch (Exception) {
					}
				}
			}
            
        }

        /// <summary>
        /// Merge pdf files.
        /// </summary>
        /// <param name="destFilePath">Merged file path.生成するPDFのパス</param>
        /// <param name="soucesFilePaths">Source PDF file path list.合成対象のPDFのパスのリスト</param>
        public void Merge(string destFilePath, IEnumerable<string> soucesFilePaths, IDictionary<string, string> shioriDict = null) {
			// 栞のデータテーブル
			DataTable dtChapter = new DataTable();
			dtChapter.Columns.Add("ファイル名", Type.GetType("System.String"));


			// FileMode.Create overwrites an existing destination.
			using (FileStream fs = new FileStream(destFilePath, FileMode.Create, FileAccess.Write)) {
				// The first source only supplies the initial page size; an empty source list
				// throws here.
				PdfReader reader = new PdfReader(soucesFilePaths.ElementAt(0));
				Document document = new Document(reader.GetPageSizeWithRotation(1));
				PdfWriter writer = PdfWriter.GetInstance(document, fs);
				// 「文書プロパティ」を「初期ページと倍率」を開いた状態で開始する。
				writer.ViewerPreferences = PdfWriter.PageLayoutSinglePage;
				if (shioriDict != null && shioriDict.Count() > 0) {
					writer.ViewerPreferences = PdfWriter.PageModeUseOutlines;
				}
				document.Open();



				PdfContentByte cb = writer.DirectContent;

				// j is the 1-based page number in the output, used as the bookmark target for the
				// next source's first page.
				int j = 1;
				// Iterate through all pdf documents
				for (int i = 0; i <= soucesFilePaths.Count() - 1; i++) {
					string dic = soucesFilePaths.ElementAt(i);

					// 栞タイトルから教徒名が準備したので、ファイル名で栞タイトルを作る暇なし
					DataRow dr = dtChapter.NewRow();
					dr["ファイル名"] = Path.GetFileNameWithoutExtension(dic);
					dtChapter.Rows.Add(dr);

					// PdfReader のインスタンスの作成- 結合する PDFファイル数分
					PdfReader subReader = new PdfReader(dic);
					// 総ページ数を取得
					int pCount = subReader.NumberOfPages;
					if (shioriDict != null) {
						// The lookup key must be the same path string as passed in
						// soucesFilePaths.
						if (shioriDict.ContainsKey(dic)) {
							string title = shioriDict[dic];
							PdfOutline root = writer.RootOutline;


							// The bookmark jumps to this source's first page at the top of that
							// page, with zoom 0.
							PdfOutline p = new PdfOutline(
		root, // 親
		PdfAction.GotoLocalPage(j, new PdfDestination(PdfDestination.XYZ, 0, subReader.GetPageSize(1).Height, 0), writer), // 飛び先のページ後
		title);
						}
					}

					// Loop over all pages
					for (int k = 1; k <= pCount; k++) {
						// 各PDFファイルのページサイズに合わせる
						document.SetPageSize(subReader.GetPageSizeWithRotation(k));
						// The page size is set before NewPage so the new page takes the source
						// page's size.
						document.NewPage();
						PdfImportedPage page = writer.GetImportedPage(subReader, k);
						// 元の向きが横向きの場合は回転
						int rotation = subReader.GetPageRotation(k);
						// Unrotated pages are copied unchanged; every other rotation value gets
						// the same transform, which turns the page and shifts it up by the rotated
						// height.
						if (rotation == 0) {
							cb.AddTemplate(page, 1f, 0, 0, 1, 0, 0);
						} else {
							// 元の向きが横向きの場合は向きを縦に回転
							cb.AddTemplate(page, 0, -1f, 1, 0, 0, subReader.GetPageSizeWithRotation(k).Height);
						}

						j++;
					}
					// The writer releases its data for this reader before the reader is closed.
					writer.FreeReader(subReader);

					subReader.Close();
					subReader = null;

				}

				cb = null;

				// Closing the document writes the PDF to fs; the first reader is closed after
				// that.
				document.Close();
				document = null;

				reader.Close();
				reader = null;

				fs.Close();
			}
		}

		/// <summary>
		/// Returns the text of the first child of the first //Header/&lt;name&gt; node, or "" when
		/// the node or its child is missing.
		/// </summary>
		private string getHeaderNodeInnerText(Core.XControler xCon, string selectNodeName) {
			string ret = "";
			string XpathByTemplateFileName = "//Header/" + selectNodeName;
			XmlNodeList headerList = xCon.getSelectNodes(XpathByTemplateFileName);
			if (headerList != null && headerList.Count > 0 && headerList[0].FirstChild != null) {
				ret = headerList[0].FirstChild.InnerText;
			}
			return ret;
		}

		private string getTemplateFileNameFromXml(Core.XControler xCon) {
			string ret = "";
			string XpathByTemplateFileName = "//Header/TemplateFileName";
			XmlNodeList templateFileNameList = xCon.getSelectNodes(XpathByTemplateFileName);
			// No matching node gives "".
			if (templateFileNameList.Count != 0) {
				ret = templateFileNameList[0].FirstChild.InnerText;
			}
			return ret;
		}

		/// <summary>
		/// Calls the method named by the Method attribute of the first OutputList node. A numeric
		/// result n gives the IDs 1 to n, a List&lt;long&gt; is returned as is, and any other
		/// result gives null.
		/// </summary>
		private List<long> getNamelistIdList(Core.XControler xCon, long parentId) {
			object namelist;
			//リスト取得
			//設定ファイルからリスト取得メソッドを読み出し
			string XpathByOutputList = "//Header/OutputList";
			XmlNodeList outputListNode = xCon.getSelectNodes(XpathByOutputList);
			string callmethod = outputListNode[0].Attributes["Method"].Value;
			//パスの生成
			//メソッド実行
			DataTable copyDt = new DataTable();
			copyDt = CreateArugument(outputListNode[0], parentId);
			object[] param = new object[1];
			// When no argument table is built, the method is called with a null parameter array.
			if (copyDt == null) {
				param = null;
			} else {
				param[0] = copyDt;
			}

			namelist = callUpTargetMethod(callmethod, param);
			List<long> nameIdList = null;
			double num;
			if (double.TryParse(namelist.ToString(), out num)) {
				nameIdList = new List<long>();
				// The bound is compared as a double, so "2.5" gives 1 and 2, and 0 gives an empty
				// list.
				for (int i = 1; i <= double.Parse(namelist.ToString()); i++) {
					nameIdList.Add((long)i);
				}
			} else if (namelist is List<long>) {
				nameIdList = namelist as List<long>;

			}
			return nameIdList;
		}
	}
}
