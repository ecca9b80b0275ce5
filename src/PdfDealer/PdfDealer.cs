/*
 * Builds PDF files with iTextSharp: images become full-page PDFs, and existing PDFs are joined
 * page by page into one output file with optional bookmarks. OutputImage writes each image to its
 * own temporary single-page PDF, then passes the list of temporary paths to Merge, which copies
 * their pages in order. The three report methods first gather a directory's *.pdf files sorted by
 * last-write time, then run the same page-copy loop. That loop reads a given extra PDF in place of
 * missing files, and two of the methods also insert that extra PDF between pages. Every merge
 * sizes each output page from its source page and counts output pages so bookmarks point at the
 * right page.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using System;
using System.Data;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace PdfDealer
{
    public class PdfDealer
    {
        /// <summary>
        /// Chooses the base sheet size; GetPageSizeRectangle maps each value to the iTextSharp size
        /// of the same name.
        /// </summary>
        public enum PageSize
        {
            A4 = 0,
            B4 = 1,
        }

        /// <summary>
        /// Each image fills one whole page, stretched on both axes, and the pages keep the
        /// enumeration order of images.
        /// </summary>
        public void OutputImage(IEnumerable<System.Drawing.Image> images, string outputFilePath, PageSize pageSize)
        {
            // Declared outside the loop so the inner finally can close whichever document and
            // writer the current image created.
            Document doc = null;
            PdfWriter writer = null;
            var tempFiles = new List<string>();

            try
            {
                foreach (var image in images)
                {
                    try
                    {
                        // GetTempFileName creates an empty file on disk; its path is recorded
                        // before any writing so the outer finally deletes it even if this image
                        // fails.
                        var tempFile = Path.GetTempFileName();
                        tempFiles.Add(tempFile);

                        // An image wider than tall gets the rotated sheet, so a 1600x1200 image on
                        // A4 gets an 842x595 point page instead of 595x842.
                        doc = new Document(GetPageSizeRectangle(pageSize, image.Width > image.Height));

                        var fileStream = new FileStream(tempFile, FileMode.Create);
                        writer = PdfWriter.GetInstance(doc, fileStream);
                        doc.Open();

                        // Re-encoding to JPEG in memory gives iTextSharp bytes it can embed
                        // whatever the source image format was.
                        var jpeg = new MemoryStream();
                        image.Save(jpeg, ImageFormat.Jpeg);
                        var img = Image.GetInstance(jpeg.ToArray());
                        // Anchoring at the origin and scaling each axis by page size over pixel
                        // size makes the image cover the page exactly: a 1190x1684 image on A4
                        // (595x842) gets 50% on both axes, while a 1600x1200 image on rotated A4
                        // gets 52.6% by 49.6%.
                        img.SetAbsolutePosition(0, 0);
                        img.ScalePercent((doc.PageSize.Width / image.Width) * 100, (doc.PageSize.Height / image.Height) * 100);
                        writer.DirectContent.AddImage(img);
                    }
                    finally
                    {
                        // Closing the document finishes the page and the file, so each temporary
                        // PDF is complete before Merge reads it.
                        if (doc != null) { doc.Close(); }
                        if (writer != null) { writer.Close(); }
                    }
                }

                // Merge reads the first path to size its document, so an empty images sequence
                // leaves an empty list and fails there.
                Merge(outputFilePath, tempFiles);
            }
            finally
            {
                // Runs whether or not the merge succeeded; a temp file that cannot be deleted is
                // left behind silently so cleanup of the rest continues.
                foreach (var tempFile in tempFiles)
                {
                    try
                    {
                        File.Delete(tempFile);
                    }
                    catch { }
                }
            }

        }



        /// <summary>
        /// Rotate swaps width and height, turning A4's 595x842 points into 842x595.
        /// </summary>
        private Rectangle GetPageSizeRectangle(PageSize pageSizeEnum, bool rotate)
        {
            Rectangle pageSize;
            switch (pageSizeEnum)
            {
                case PageSize.A4:
                    pageSize = iTextSharp.text.PageSize.A4;
                    break;
                case PageSize.B4:
                    pageSize = iTextSharp.text.PageSize.B4;
                    break;
                default:
                    // Any value other than A4 or B4 yields null instead of a size.
                    return null;
            }
            if (rotate)
            {
                return pageSize.Rotate();
            }

            return pageSize;
        }

        /// <param name="destFilePath">出力先ファイル</param>
        /// <param name="soucesFilePaths">結合元ファイル</param>
        public void Merge(string destFilePath, IEnumerable<string> soucesFilePaths, IDictionary<string, string> shioriDict = null)
        {
            // Joins the source PDFs in the given order into destFilePath, which is created or
            // overwritten; at least one source is required because the first one sizes the
            // document.
            var table = new DataTable();
            table.Columns.Add("ファイル名", Type.GetType("System.String"));

            using (System.IO.FileStream fs = new FileStream(destFilePath, FileMode.Create, FileAccess.Write))
            {
                //結合先ドキュメントを先頭ファイルのサイズで設定
                PdfReader reader = new PdfReader(soucesFilePaths.ElementAt(0));    //先頭ファイルPDFの読み込み
                // The document needs a page size before Open; it comes from page 1 of the first
                // source, and later pages set their own size anyway.
                Document doc = new Document(reader.GetPageSizeWithRotation(1));


                PdfWriter writer = PdfWriter.GetInstance(doc, fs);    //PDF書き込み準備
                // Requests a single-page layout; when any bookmark is supplied, the next line asks
                // the viewer to open with the outline panel showing.
                writer.ViewerPreferences = PdfWriter.PageLayoutSinglePage;
                if (shioriDict != null && shioriDict.Count() > 0)
                {
                    writer.ViewerPreferences = PdfWriter.PageModeUseOutlines;    //しおりを開いて表示するようにする宣言
                }


                doc.Open();                                        //ドキュメントを開く
                PdfContentByte cb = writer.DirectContent;
                // One-based number of the next output page, used as the bookmark target: after a
                // 3-page first file, the second file's bookmark points at page 4.
                var page = 1;

                for (int i = 0; i <= soucesFilePaths.Count() - 1; i++)  //ファイルの統合
                {
                    String sourceFileName = soucesFilePaths.ElementAt(i);

                    var row = table.NewRow();
                    row["ファイル名"] = System.IO.Path.GetFileNameWithoutExtension(sourceFileName);
                    table.Rows.Add(row);

                    var reader2 = new PdfReader(sourceFileName);     //統合するファイルの読み込み
                    int n = reader2.NumberOfPages;    //ページ数取得

                    // The key must equal the source path string exactly as passed, so the same
                    // file named by a different path gets no bookmark.
                    if (shioriDict != null && shioriDict.ContainsKey(sourceFileName))
                    {
                        // Adds a root-level bookmark titled with the mapped name that jumps to the
                        // first output page of this source, using that source's first page height
                        // as the top so the view opens at the page top.
                        string shioriName = shioriDict[sourceFileName];

                        // アウトライン（しおり）をページに追加。
                        var outLn = new PdfOutline(
                                        writer.RootOutline,
                                        PdfAction.GotoLocalPage(page, new PdfDestination(0, 0, reader2.GetPageSize(1).Height, 0), writer),
                                        shioriName);
                    }

                    for (int j = 1; j <= n; j++)
                    {
                        // SetPageSize must come before NewPage because the new page takes the size
                        // current at that moment, letting mixed page sizes pass through unchanged.
                        doc.SetPageSize(reader2.GetPageSizeWithRotation(j));
                        doc.NewPage();

                        PdfImportedPage page1 = writer.GetImportedPage(reader2, j);
                        // Unrotated pages are copied with the identity matrix; any nonzero
                        // rotation takes the quarter-turn matrix below.
                        if (reader2.GetPageRotation(j) == 0)
                        {
                            cb.AddTemplate(page1, 1f, 0, 0, 1, 0, 0);
                        }
                        else
                        {
                            // The matrix maps (x, y) to (y, H - x) with H the rotated page height;
                            // for a 595x842 page rotated by 90 degrees, H is 595, so x from 0 to
                            // 595 lands on y from 595 down to 0 and y from 0 to 842 lands on x
                            // from 0 to 842, filling the 842x595 output page.
                            cb.AddTemplate(page1, 0, -1f, 1f, 0, 0, reader2.GetPageSizeWithRotation(j).Height);
                        }

                        page++; // 現在のページ位置を更新
                    }

                    // FreeReader lets the writer finish with this source's imported data before
                    // the reader is closed.
                    writer.FreeReader(reader2);
                    reader2.Close();
                    reader2 = null;
                }
                cb = null;
                doc.Close();
                doc = null;
                // The first reader was only needed for the starting page size and stays open until
                // the document is closed.
                reader.Close();
                reader = null;
                fs.Close();
            }
        }


        public void Merge_Report_oneSides(string destFilePath, string fileFullPath, string newPdfFilePath, IDictionary<string, string> shioriDict = null)
        {
            var table = new DataTable();
            table.Columns.Add("ファイル名", Type.GetType("System.String"));


            // Here destFilePath names a source directory, not an output file; the merged result
            // goes to fileFullPath.
            System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo(destFilePath);

            List<string> soucesFileList = new List<string>(); //ファイル名格納用
            List<FileInfo> dirFileInfo = new List<FileInfo>(dirInfo.GetFiles("*.pdf"));
            // Oldest last-write time first, so files merge in the order they were written; an
            // empty directory fails at the first ElementAt.
            dirFileInfo.Sort((x, y) => x.LastWriteTime.CompareTo(y.LastWriteTime));

            for (int i = 0; i < dirFileInfo.Count; i++)
            {
                // Paths are joined with a backslash, so they are Windows-style; these strings are
                // also the keys looked up in shioriDict.
                soucesFileList.Add(dirInfo + @"\" + dirFileInfo[i].Name);
            }


            using (System.IO.FileStream fs = new FileStream(fileFullPath, FileMode.Create, FileAccess.Write))
            {
                //結合先ドキュメントを先頭ファイルのサイズで設定
                PdfReader reader = new PdfReader(soucesFileList.ElementAt(0));    //先頭ファイルPDFの読み込み
                Document doc = new Document(reader.GetPageSizeWithRotation(1));


                PdfWriter writer = PdfWriter.GetInstance(doc, fs);    //PDF書き込み準備
                writer.ViewerPreferences = PdfWriter.PageLayoutSinglePage;
                if (shioriDict != null && shioriDict.Count() > 0)
                {
                    writer.ViewerPreferences = PdfWriter.PageModeUseOutlines;    //しおりを開いて表示するようにする宣言
                }


                doc.Open();                                        //ドキュメントを開く
                PdfContentByte cb = writer.DirectContent;
                var page = 1;

                for (int i = 0; i <= soucesFileList.Count() - 1; i++)  //ファイルの統合
                {
                    var sourceFileName = soucesFileList.ElementAt(i);

                    var row = table.NewRow();
                    row["ファイル名"] = Path.GetFileNameWithoutExtension(sourceFileName);
                    table.Rows.Add(row);

                    // A file listed earlier but gone by now is replaced by newPdfFilePath, so the
                    // output still gets a section at this position.
                    if (!System.IO.File.Exists(sourceFileName))
                    {

                        sourceFileName = newPdfFilePath;
                    }

                    var reader2 = new PdfReader(sourceFileName);     //統合するファイルの読み込み

                    int n = reader2.NumberOfPages;    //ページ数取得

                    // After substitution the lookup uses newPdfFilePath, so a replaced file is
                    // bookmarked only if that path itself is a key.
                    if (shioriDict != null && shioriDict.ContainsKey(sourceFileName))
                    {
                        string shioriName = shioriDict[sourceFileName];

                        // アウトライン（しおり）をページに追加。
                        var outLn = new PdfOutline(
                                        writer.RootOutline,
                                        PdfAction.GotoLocalPage(page, new PdfDestination(0, 0, reader2.GetPageSize(1).Height, 0), writer),
                                        shioriName);
                    }

                    for (int j = 1; j <= n; j++)
                    {

                        doc.SetPageSize(reader2.GetPageSizeWithRotation(j));
                        doc.NewPage();

                        PdfImportedPage page1 = writer.GetImportedPage(reader2, j);
                        if (reader2.GetPageRotation(j) == 0)
                        {
                            cb.AddTemplate(page1, 1f, 0, 0, 1, 0, 0);
                        }
                        else
                        {
                            cb.AddTemplate(page1, 0, -1f, 1f, 0, 0, reader2.GetPageSizeWithRotation(j).Height);
                        }

                        page++;
                    }
                    writer.FreeReader(reader2);
                    reader2.Close();
                    reader2 = null;
                }

                cb = null;
                doc.Close();
                doc = null;
                reader.Close();
                reader = null;
                fs.Close();
            }
        }

        /// <summary>
        /// Same directory gathering and page copying as Merge_Report_oneSides, plus padding so
        /// every source after the first starts on an odd output page for two-sided printing.
        /// </summary>
        public void Merge_Report_bothSides(string destFilePath, string fileName, string newPdfFilePath, IDictionary<string, string> shioriDict = null)
        {
            var table = new DataTable();
            table.Columns.Add("ファイル名", Type.GetType("System.String"));


            System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo(destFilePath);

            List<string> soucesFileList = new List<string>(); //ファイル名格納用
            List<FileInfo> dirFileInfo = new List<FileInfo>(dirInfo.GetFiles("*.pdf"));
            dirFileInfo.Sort((x, y) => x.LastWriteTime.CompareTo(y.LastWriteTime));

            for (int i = 0; i < dirFileInfo.Count; i++)
            {
                soucesFileList.Add(dirInfo + @"\" + dirFileInfo[i].Name);
            }


            using (System.IO.FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                //結合先ドキュメントを先頭ファイルのサイズで設定
                PdfReader reader = new PdfReader(soucesFileList.ElementAt(0));    //先頭ファイルPDFの読み込み
                Document doc = new Document(reader.GetPageSizeWithRotation(1));


                PdfWriter writer = PdfWriter.GetInstance(doc, fs);    //PDF書き込み準備
                writer.ViewerPreferences = PdfWriter.PageLayoutSinglePage;
                if (shioriDict != null && shioriDict.Count() > 0)
                {
                    writer.ViewerPreferences = PdfWriter.PageModeUseOutlines;    //しおりを開いて表示するようにする宣言
                }


                doc.Open();                                        //ドキュメントを開く
                PdfContentByte cb = writer.DirectContent;
                var page = 1;

                for (int i = 0; i <= soucesFileList.Count() - 1; i++)  //ファイルの統合
                {
                    var sourceFileName = soucesFileList.ElementAt(i);

                    var row = table.NewRow();
                    row["ファイル名"] = Path.GetFileNameWithoutExtension(sourceFileName);
                    table.Rows.Add(row);

                    if (!System.IO.File.Exists(sourceFileName))
                    {

                        sourceFileName = newPdfFilePath;
                    }

                    var reader2 = new PdfReader(sourceFileName);     //統合するファイルの読み込み

                    // n is reused below as the page count of the padding file.
                    int n = reader2.NumberOfPages;    //ページ数取得                    

                    if (shioriDict != null && shioriDict.ContainsKey(sourceFileName))
                    {
                        string shioriName = shioriDict[sourceFileName];

                        // アウトライン（しおり）をページに追加。
                        var outLn = new PdfOutline(
                                        writer.RootOutline,
                                        PdfAction.GotoLocalPage(page, new PdfDestination(0, 0, reader2.GetPageSize(1).Height, 0), writer),
                                        shioriName);
                    }

                    for (int j = 1; j <= n; j++)
                    {

                        doc.SetPageSize(reader2.GetPageSizeWithRotation(j));
                        doc.NewPage();

                        PdfImportedPage page1 = writer.GetImportedPage(reader2, j);
                        if (reader2.GetPageRotation(j) == 0)
                        {
                            cb.AddTemplate(page1, 1f, 0, 0, 1, 0, 0);
                        }
                        else
                        {
                            cb.AddTemplate(page1, 0, -1f, 1f, 0, 0, reader2.GetPageSizeWithRotation(j).Height);
                        }

                        page++; // 現在のページ位置を更新

                    }

                    writer.FreeReader(reader2);
                    reader2.Close();
                    reader2 = null;

                    // Padding is added after every source except the last whose page count is odd:
                    // a 3-page source fills output pages 1 to 3, the padding starts at page 4, and
                    // the next source starts at page 5 when the padding has one page.
                    if (i < soucesFileList.Count - 1 && n % 2 != 0)
                    {
                        // All pages of newPdfFilePath are copied, so the parity only works out as
                        // described when that file has an odd page count.
                        reader2 = new PdfReader(newPdfFilePath);     //統合するファイルの読み込み
                        n = reader2.NumberOfPages;    //ページ数取得  



                        // When the preceding source has a bookmark, a second entry with the same
                        // title is added, pointing at the first padding page.
                        if (shioriDict != null && shioriDict.ContainsKey(sourceFileName))
                        {
                            string shioriName = shioriDict[sourceFileName];

                            // アウトライン（しおり）をページに追加。
                            var outLn = new PdfOutline(
                                            writer.RootOutline,
                                            PdfAction.GotoLocalPage(page, new PdfDestination(0, 0, reader2.GetPageSize(1).Height, 0), writer),
                                            shioriName);
                        }


                        for (int j = 1; j <= n; j++)
                        {

                            // Padding pages use the same size, rotation and counter handling as
                            // the source pages.
                            doc.SetPageSize(reader2.GetPageSizeWithRotation(j));
                            doc.NewPage();

                            PdfImportedPage page1 = writer.GetImportedPage(reader2, j);
                            if (reader2.GetPageRotation(j) == 0)
                            {
                                cb.AddTemplate(page1, 1f, 0, 0, 1, 0, 0);
                            }
                            else
                            {
                                cb.AddTemplate(page1, 0, -1f, 1f, 0, 0, reader2.GetPageSizeWithRotation(j).Height);
                            }

                            page++; // 現在のページ位置を更新

                        }

                        writer.FreeReader(reader2);
                        reader2.Close();
                        reader2 = null;
                    }
                }

                cb = null;
                doc.Close();
                doc = null;
                reader.Close();
                reader = null;
                fs.Close();
            }
        }

        /// <summary>
        /// Same gathering as the other report methods, but the first page of newPdfFilePath is
        /// inserted inside each source, right before that source's second page.
        /// </summary>
        public void Merge_Report_bothSides_forDetails(string destFilePath, string fileName, string newPdfFilePath, IDictionary<string, string> shioriDict = null)
        {
            var table = new DataTable();
            table.Columns.Add("ファイル名", Type.GetType("System.String"));


            System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo(destFilePath);

            List<string> soucesFileList = new List<string>(); //ファイル名格納用
            List<FileInfo> dirFileInfo = new List<FileInfo>(dirInfo.GetFiles("*.pdf"));
            dirFileInfo.Sort((x, y) => x.LastWriteTime.CompareTo(y.LastWriteTime));

            for (int i = 0; i < dirFileInfo.Count; i++)
            {
                soucesFileList.Add(dirInfo + @"\" + dirFileInfo[i].Name);
            }

            using (System.IO.FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                //結合先ドキュメントを先頭ファイルのサイズで設定
                PdfReader reader = new PdfReader(soucesFileList.ElementAt(0));    //先頭ファイルPDFの読み込み
                Document doc = new Document(reader.GetPageSizeWithRotation(1));


                PdfWriter writer = PdfWriter.GetInstance(doc, fs);    //PDF書き込み準備
                writer.ViewerPreferences = PdfWriter.PageLayoutSinglePage;
                if (shioriDict != null && shioriDict.Count() > 0)
                {
                    writer.ViewerPreferences = PdfWriter.PageModeUseOutlines;    //しおりを開いて表示するようにする宣言
                }


                doc.Open();                                        //ドキュメントを開く
                PdfContentByte cb = writer.DirectContent;
                var page = 1;

                for (int i = 0; i <= soucesFileList.Count() - 1; i++)  //ファイルの統合
                {
                    var sourceFileName = soucesFileList.ElementAt(i);

                    var row = table.NewRow();
                    row["ファイル名"] = Path.GetFileNameWithoutExtension(sourceFileName);
                    table.Rows.Add(row);

                    if (!System.IO.File.Exists(sourceFileName))
                    {

                        sourceFileName = newPdfFilePath;
                    }

                    // When the file was missing, newPdfFilePath serves as both the section and the
                    // inserted page.
                    var reader2 = new PdfReader(sourceFileName);     //統合するファイルの読み込み

                    int n = reader2.NumberOfPages;    //ページ数取得                    

                    if (shioriDict != null && shioriDict.ContainsKey(sourceFileName))
                    {
                        string shioriName = shioriDict[sourceFileName];

                        // アウトライン（しおり）をページに追加。
                        var outLn = new PdfOutline(
                                        writer.RootOutline,
                                        PdfAction.GotoLocalPage(page, new PdfDestination(0, 0, reader2.GetPageSize(1).Height, 0), writer),
                                        shioriName);
                    }

                    // Opened once per source because only its first page is taken each time.
                    PdfReader reader4 = new PdfReader(newPdfFilePath);

                    for (int j = 1; j <= n; j++)
                    {
                        // The insertion happens only on reaching the second page, so a 3-page
                        // source yields source page 1, the inserted page, then source pages 2 and
                        // 3, while a one-page source gets no insertion.
                        if (j == 2)
                        {
                            doc.SetPageSize(reader4.GetPageSizeWithRotation(1));
                            doc.NewPage();

                            PdfImportedPage page1 = writer.GetImportedPage(reader4, 1);
                            if (reader4.GetPageRotation(1) == 0)
                            {
                                cb.AddTemplate(page1, 1f, 0, 0, 1, 0, 0);
                            }
                            else
                            {
                                cb.AddTemplate(page1, 0, -1f, 1f, 0, 0, reader4.GetPageSizeWithRotation(1).Height);
                            }
                            // The inserted page takes an output page number too, so later
                            // bookmarks stay aligned with the output.
                            page++;
                        }

                        doc.SetPageSize(reader2.GetPageSizeWithRotation(j));
                        doc.NewPage();

                        // The source page follows the inserted one within the same iteration,
                        // sized and rotated the same way as in the other merges.
                        PdfImportedPage page2 = writer.GetImportedPage(reader2, j);
                        if (reader2.GetPageRotation(j) == 0)
                        {
                            cb.AddTemplate(page2, 1f, 0, 0, 1, 0, 0);
                        }
                        else
                        {
                            cb.AddTemplate(page2, 0, -1f, 1f, 0, 0, reader2.GetPageSizeWithRotation(j).Height);
                        }

                        page++;

                    }

                    writer.FreeReader(reader2);
                    reader2.Close();
                    reader2 = null;
                }

                cb = null;
                doc.Close();
                doc = null;
                reader.Close();
                reader = null;
                fs.Close();
            }
        }
    }
}
