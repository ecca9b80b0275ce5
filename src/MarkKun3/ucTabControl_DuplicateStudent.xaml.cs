/*
 * Shows one scanned sheet image in a tab of the duplication-check window and lets the user flip
 * between its sides or logically delete the sheet. The constructor only stores the data entity,
 * the ImageFile order number, the save directory and the owning window. Nothing is loaded until
 * the Loaded event, which looks up the ImageFile row and finds its sheet. It enables the flip
 * button when the sheet has more than one image row, then shows page 1 at half scale. Flipping
 * re-queries the row for the other page, rebuilds its folder path with
 * SheetSaveDirectoryPathCreatorForScoring and reloads the image.
 */
using Core;
using Definition;
using static Definition.Enums;
using System;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Linq;

namespace MarkKun3
{
    /// <summary>
    /// ucTabControl_DuplicateStudent.xaml の相互作用ロジック
    /// </summary>
    public partial class ucTabControl_DuplicateStudent : UserControl
    {
        /// <summary>
        /// Source of ImageFile and ScannedDataPage rows and target of LogicalDelete; received from
        /// the caller.
        /// </summary>
        private ScannedDataEntityUseDataUnit scannedDataEntity;
        /// <summary>
        /// Primary key (OrderNumber) of the ImageFile row this tab was created for; also the key
        /// the owning window checks before a delete.
        /// </summary>
        private long imageFileOrderNumber;
        private string currentSaveDirectoryPath;
        /// <summary>
        /// Last path given to setImgSource, stored as passed, before GetFullPath.
        /// </summary>
        private string ImageFilePath;
        //表示用倍率
        private const double resolution = 96;
        /// <summary>
        /// Sheet the image belongs to, read in Loaded; stays 0 when no ImageFile row is found, and
        /// both flipping and deleting use it.
        /// </summary>
        private int sheetOrderNumber = 0;

        //シートのファイルを一時的に格納する配列
        private System.Data.DataRow[] imageFileDrArray;
        //表示しているシート画像 ファイルの片面目か両面目か
        private int displayPageNumber = 0;
        /// <summary>
        /// Owning window, asked by BtnDelete_Click whether this tab may be deleted.
        /// </summary>
        private GCR_CheckDuplicationWindow gCR_CheckDuplicationWindow;


        /// <summary>
        /// コントローラーからの呼び出しを行います。
        /// </summary>
        /// <param name="_scannedDataEntity"></param>
        public ucTabControl_DuplicateStudent(ScannedDataEntityUseDataUnit _scannedDataEntity, long _imageFileOrderNumber, string _currentSaveDirectoryPath, GCR_CheckDuplicationWindow _gCR_CheckDuplicationWindow)
        {
            InitializeComponent();

            this.scannedDataEntity = _scannedDataEntity;
            this.imageFileOrderNumber = _imageFileOrderNumber;
            this.currentSaveDirectoryPath = _currentSaveDirectoryPath;
            this.gCR_CheckDuplicationWindow = _gCR_CheckDuplicationWindow;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            //識別番号から読取用紙のファイル名と片面目か両面目かを取得する。


            //imageFileOrderNumberにはImageFileテーブルのOrderNumber列(主キー)が入っているので、そのImageFileを取得する。
            System.Data.DataRow dr = scannedDataEntity.GetImageFile((int)imageFileOrderNumber);
            // With no matching ImageFile row the control shows no image, displayPageNumber stays 0
            // and btnReverse keeps its XAML state.
            if (dr != null)
            {
                //最初に表示するのは片面目
                sheetOrderNumber = int.Parse(dr["sheetOrderNumber"].ToString());

                //読取用紙に関わるImageFileレコードを読み取り用紙の面順に取得します。
                imageFileDrArray = scannedDataEntity.GetImageFileRows(sheetOrderNumber);
                // Example: a double-sided sheet returns two rows and enables flipping; a
                // single-sided sheet returns one and disables it.
                if (imageFileDrArray.Length > 1)
                {
                    btnReverse.IsEnabled = true;
                }
                else
                {
                    btnReverse.IsEnabled = false;
                }
                // Page 1 is shown first; BtnReverse_Click toggles between 1 and 2 from here.
                displayPageNumber = 1;



                //【表示用の画像ファイル名】を取得する 画像ファイル入っているフォルダ
                // フォルダパスを作る フルパスで渡す
                //ScannedDataPageテーブルの主キー（ScannedDataPageID）は、ImageFileテーブルの外部キー（scannedDataPageID）でひもづいている
                System.Data.DataRow drScannedDataPage = scannedDataEntity.GetScannedDataPage(Convert.ToInt32(dr["scannedDataPageID"]));
                // The image is shown only when the linked ScannedDataPage row exists.
                if (drScannedDataPage != null)
                {
                    int angle = Convert.ToInt32(drScannedDataPage["angle"]);

                    SheetSaveDirectoryPathCreatorForScoring sheetSaveDirectoryPathCreatorForScoring = new SheetSaveDirectoryPathCreatorForScoring();
                    // The folder is resolved as for an image file of a sheet with
                    // ReadErrorType.NoError; the row's fileName is then joined to it.
                    string targetImageFileDirectoryPath = sheetSaveDirectoryPathCreatorForScoring.CreateSaveImageFileDirectoryPath(dr, currentSaveDirectoryPath,
                        scannedDataEntity, ReadErrorType.NoError, SheetSaveDirectoryPathCreator.FileType.Image);

                    //【表示用の画像ファイル名】を取得する
                    string targetFileName = System.IO.Path.Combine(targetImageFileDirectoryPath, dr.Field<string>("fileName"));

                    this.setImgSource(targetFileName, 0);
                    // Half scale on img_grid, so the image takes half of its 96-dpi size on
                    // screen.
                    this.setImageSize((double)0.5);
                }
            }


        }

        /// <summary>
        /// 表裏を切り替えて表示させます。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnReverse_Click(object sender, RoutedEventArgs e)
        {
            //両面ならば、表裏切り替える
            if (displayPageNumber == 1)
            {
                // 1 becomes 2 and 2 becomes 1; any other value, such as 0 when Loaded found no
                // row, is left as is and used unchanged in the query below.
                displayPageNumber = 2;
            }
            else if (displayPageNumber == 2)
            {
                displayPageNumber = 1;
            }

            // Re-queries by sheet and page instead of reusing imageFileDrArray, then uses the
            // first matching row.
            System.Data.DataRow[] targetDrArray = scannedDataEntity.GetImageFileRows(sheetOrderNumber, displayPageNumber);
            System.Data.DataRow targetDr = targetDrArray.First();




            //【表示用の画像ファイル名】を取得する 画像ファイル入っているフォルダ
            // フォルダパスを作る フルパスで渡す
            //ScannedDataPageテーブルの主キー（ScannedDataPageID）は、ImageFileテーブルの外部キー（scannedDataPageID）でひもづいている
            System.Data.DataRow drScannedDataPage = scannedDataEntity.GetScannedDataPage(Convert.ToInt32(targetDr["scannedDataPageID"]));
            int angle = Convert.ToInt32(drScannedDataPage["angle"]);

            SheetSaveDirectoryPathCreatorForScoring sheetSaveDirectoryPathCreatorForScoring = new SheetSaveDirectoryPathCreatorForScoring();
            string targetImageFileDirectoryPath = sheetSaveDirectoryPathCreatorForScoring.CreateSaveImageFileDirectoryPath(targetDr, currentSaveDirectoryPath,
                scannedDataEntity, ReadErrorType.NoError, SheetSaveDirectoryPathCreator.FileType.Image);

            //【表示用の画像ファイル名】を取得する
            string targetFileName = System.IO.Path.Combine(targetImageFileDirectoryPath, targetDr.Field<string>("fileName"));

            // The scale is set again because setImageSize replaces the transform rather than
            // keeping the previous one.
            this.setImgSource(targetFileName, 0);
            this.setImageSize((double)0.5);
            // The label names the side a click will show next: on page 2 it offers the front,
            // otherwise the back.
            if (displayPageNumber == 2)
            {
                btnReverse.Content = "表面を表示";
            }
            else
            {
                btnReverse.Content = "裏面を表示";
            }
        }

        /// <summary>
        /// 画像ファルパスをセットし表示する
        /// </summary>
        /// <param name="imageFilePath">表示する画像ファイルの参照ファイル名</param>
        /// <param name="angle">画像を回転ずつ</param>
        public void setImgSource(string imageFilePath, double angle)
        {
            ImageFilePath = imageFilePath;
            string imageFileFullPath = Path.GetFullPath(imageFilePath);

            // The displayed bitmap comes from ImageControler at 96 dpi on both axes.
            img.Source = ImageControler.GetImageSouce(imageFileFullPath, resolution, resolution);


            //ユーザーコントロール 側でRectを保持していて表示しているようなので
            //そこから取得します
            Rect imageSize = GetImageSouce(imageFileFullPath, resolution, resolution);
            double imageWidth = imageSize.Width;
            double imageHeight = imageSize.Height;

        }

        /// <summary>
        /// 指定したDPIの画像サイズを取得 Core ImageControler.cs に同じようなメソッドありです。
        /// </summary>
        /// <param name="imageFilePath">画像ファイルパス</param>
        /// <param name="newDpiX">横のDPI</param>
        /// <param name="newDpiY">縦のDPI</param>
        /// <returns>指定した画像の解像度に対して、指定したDPIの場合の縦横サイズを計算して返します。</returns>
        public static Rect GetImageSouce(string imageFilePath, double newDpiX, double newDpiY)
        {
            Rect rect = new Rect();

            using (MemoryStream ms = new MemoryStream())
            {
                // Disposing the Bitmap releases the file, which GDI+ keeps open while a Bitmap
                // loaded from a path exists.
                using (System.Drawing.Bitmap targetbitmap = new System.Drawing.Bitmap(imageFilePath))
                {

                    // 0x0112 is the EXIF Orientation tag; its value 1 means no change and 2 to 8
                    // each select a rotate/flip below.
                    System.Drawing.Imaging.PropertyItem pItem = targetbitmap.PropertyItems.FirstOrDefault(p => p.Id == 0x0112);
                    System.Drawing.RotateFlipType rotatType = System.Drawing.RotateFlipType.RotateNoneFlipNone;
                    if (pItem != null)
                    {
                        // A value outside 1 to 8 leaves RotateNoneFlipNone.
                        switch (pItem.Value[0])
                        {
                            case 1:
                                break;

                            case 2:
                                rotatType = System.Drawing.RotateFlipType.RotateNoneFlipX;
                                break;

                            case 3:
                                rotatType = System.Drawing.RotateFlipType.Rotate180FlipNone;
                                break;
                            case 4:
                                rotatType = System.Drawing.RotateFlipType.Rotate180FlipX;
                                break;
                            case 5:
                                rotatType = System.Drawing.RotateFlipType.Rotate90FlipX;
                                break;
                            case 6:
                                rotatType = System.Drawing.RotateFlipType.Rotate90FlipNone;
                                break;
                            case 7:
                                rotatType = System.Drawing.RotateFlipType.Rotate270FlipX;
                                break;
                            case 8:
                                rotatType = System.Drawing.RotateFlipType.Rotate270FlipNone;
                                break;
                        }
                    }

                    // Rotating before measuring means the 90° and 270° cases (5 to 8) swap Width
                    // and Height in the result.
                    targetbitmap.RotateFlip(rotatType);

                    // Pixels times target dpi over file dpi, truncated: a 2480 × 3508 image at 300
                    // dpi gives 2480 × 96 / 300 = 793.6 → 793 and 3508 × 96 / 300 = 1122.56 →
                    // 1122.
                    int newWidth = (int)((double)targetbitmap.Width * newDpiX / (double)targetbitmap.HorizontalResolution);
                    int newHeight = (int)((double)targetbitmap.Height * newDpiY / (double)targetbitmap.VerticalResolution);
                    rect.Width = newWidth;
                    rect.Height = newHeight;
                }
            }

            return rect;
        }

        /// <summary>
        /// ユーザーコントローラーのグリッドに対して、スケール変換を適応し伸縮を行います。
        /// </summary>
        /// <param name="tmpScale"></param>
        public void setImageSize(double tmpScale)
        {
            // Uniform scale on both axes; as a LayoutTransform it also changes the space img_grid
            // takes in layout, and each call replaces the previous transform, so scales do not
            // accumulate.
            var scaleTransform = new ScaleTransform(tmpScale, tmpScale);
            var transformGroup = new TransformGroup();
            transformGroup.Children.Add(scaleTransform);
            img_grid.LayoutTransform = transformGroup;
        }

        /// <summary>
        /// Deletes only when the owning window's isExistTabItem returns true for this tab's
        /// ImageFile order number; LogicalDelete then receives the sheet order number, and the
        /// control is collapsed rather than removed.
        /// </summary>
        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Scoring.mdbに紐づいている識別管理マスターに対して
            //IDが重複しない場合
            if (gCR_CheckDuplicationWindow.isExistTabItem(imageFileOrderNumber))
            {
                //定義レイヤに論理削除を依頼
                scannedDataEntity.LogicalDelete(sheetOrderNumber);

                //ユーザーコントロール削除
                this.Visibility = System.Windows.Visibility.Collapsed;

            }
            else
            {
                // The "{0}" format inserts the message unchanged; the caption is the application
                // display name, with an OK button and the Asterisk icon.
                System.Windows.MessageBox.Show(string.Format(
                   "{0}",
                   "読み取りデータを0件以下にすることはできません。"),
                   Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""),
                   System.Windows.MessageBoxButton.OK,
                   System.Windows.MessageBoxImage.Asterisk);

            }

        }
    }
}
