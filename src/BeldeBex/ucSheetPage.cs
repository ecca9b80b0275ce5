/*
 * Shows one sheet page image in a ScrollViewer, with a transparent Canvas on top of it at the same
 * pixel size, and keeps the answer-area rectangles both as canvas children and as createRectangle
 * entries in createRectList. Mouse handlers on the canvas draw new rectangles by dragging, select
 * or move existing ones, and collect Ctrl-clicked ones for grouping. They raise events so the
 * owner can update its list box and tables. Adding a question rectangle also inserts a row into
 * the shared display DataTable at displayTableRowIndex_FirstPage plus the rectangle's index.
 * Positions stay in canvas pixels and are converted to and from mm using the sheet size, which is
 * swapped for quarter turns. An image must be shown first, because the conversions return their
 * input unchanged while the canvas has no size.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using CharacterRecognitionSettingWindow;
using Core;
using Definition.QuestionSetting;
using static Definition.Enums;

namespace BeldeBex
{
    /// <summary>
    /// 自由様式の設定画面で、シートページ1枚分の画像と、その上に作成した解答欄の枠(矩形)を表示・編集するコントロールです。
    /// 画像上をドラッグすると枠を作成し、枠のクリックで選択、Ctrlを押しながらのクリックでグループ用に複数選択します。
    /// 座標はキャンバス上のピクセルで持ち、保存時はシートページの大きさ(mm)に換算します。
    /// </summary>
    public class ucSheetPage : UserControl
    {
        /// <summary>リストボックスの右クリックメニューの、グループ設定・解除の有効状態</summary>
        public enum GroupContextMenuEnum
        {
            /// <summary>設定・解除とも無効</summary>
            allReSet,
            /// <summary>解除のみ有効</summary>
            unSet,
            /// <summary>設定のみ有効</summary>
            onSet,
        }

        #region イベント
        /// <summary>
        /// Raised by the mouse and key handlers below; the delete event passes the Delete key's
        /// KeyEventArgs, and every other event passes EventArgs.Empty with this control as sender.
        /// </summary>
        public event EventHandler event_rectangleAdd;
        public event KeyEventHandler event_rectangleDeleate;
        public event EventHandler event_rectangSelected;
        public event EventHandler event_seletedItemsClear;
        public event EventHandler event_rectangDoubleClick;
        public event EventHandler event_rectangleGroupSelected;
        public event EventHandler event_removeListBoxSelectedItem;
        public event EventHandler event_reSortListBox;
        public event EventHandler event_UnSetGroup;
        public event EventHandler event_SetGroup;
        public event EventHandler event_SortAndSearch;
        public event EventHandler event_CheckSetChara;
        public event EventHandler event_DivideRectangle;
        #endregion

        #region コントロール
        /// <summary>
        /// The constructor stacks img and canvas1 in one Grid inside sViewer; canvas1 lies on top
        /// and receives all mouse input.
        /// </summary>
        public ScrollViewer sViewer;
        public Canvas canvas1;
        public Image img;
        #endregion

        /// <summary>読み取り済みのシートがある場合true。枠の作成・移動はできません。</summary>
        public static bool isReadSheet = false;

        /// <summary>グループにできる枠の上限</summary>
        private const int groupLimit = 5;

        /// <summary>
        /// Rectangles with a label are drawn in questionBrush and rectangles without one in
        /// frameLessBrush, which is how resetColor restores them; selectedBrush also outlines the
        /// drag preview.
        /// </summary>
        private static readonly Brush questionBrush = Brushes.Blue;
        private static readonly Brush selectedBrush = Brushes.Orange;
        private static readonly Brush groupBrush = Brushes.LimeGreen;
        private static readonly Brush frameLessBrush = new SolidColorBrush(Color.FromRgb(255, 0, 0));

        /// <summary>
        /// Page size in mm at zero rotation; sheetWidthOnScreen_mm and sheetHeightOnScreen_mm swap
        /// the two after a quarter turn.
        /// </summary>
        private readonly double sheetPage_Width_mm;
        private readonly double sheetPage_Height_mm;
        /// <summary>
        /// Selects this page's entries in the page-keyed dictionaries and the PAGENUMBER rows of
        /// questionGroupOwnerDt.
        /// </summary>
        private readonly int pageNumber;
        /// <summary>
        /// Step used by setSheetPage_turn90; a value of 0 is treated as 90.
        /// </summary>
        private readonly int sheetAngleOfSetting;
        /// <summary>
        /// Shared with the owner; addQuestionRectangle inserts rows into it, and labels and IDs are
        /// read from it by question name or by row position.
        /// </summary>
        private readonly DataTable displayQuestionSettingDt;
        private readonly ListBox listBox1;
        private readonly long parentId;
        private readonly bool isDigiRakuQuestionnaire;
        private readonly bool isFrameLess;
        private readonly ucTextBox ucTextBox;

        /// <summary>
        /// Orientation of the image file itself; it is added to SheetPage_Angle to get the angle at
        /// which the bitmap is drawn.
        /// </summary>
        private double imageFileAngle = 0;
        /// <summary>
        /// dragStart and dragRect are set only between a left press on empty canvas and the
        /// release; dragRect is the dashed preview.
        /// </summary>
        private Point dragStart;
        private Rectangle dragRect;
        /// <summary>
        /// movingRect is set only while an existing rectangle is dragged. moveOffset is the grab
        /// point inside it, so the rectangle keeps its position under the cursor instead of
        /// jumping.
        /// </summary>
        private Rectangle movingRect;
        private Point moveOffset;
        /// <summary>
        /// Dashed outlines drawn by SetGroupRect. They are tracked separately so they can be
        /// removed and so removeRectangle(int) does not count them.
        /// </summary>
        private readonly List<Rectangle> groupFrames = new List<Rectangle>();

        public string ConnStringScannedData;
        public string ImageFilePath = "";
        public long SheetPage_Angle;

        /// <summary>現在の画面(タブ)で編集中の枠のリスト</summary>
        public List<createRectangle> createRectList;
        /// <summary>グループ作成時に一時的に退避する枠</summary>
        public List<createRectangle> GroupCreateRectList = new List<createRectangle>();
        public int OwnerIndex;
        public int InsertIndex;
        /// <summary>
        /// Index in createRectList of the rectangle added last.
        /// </summary>
        public int NowIndex;
        /// <summary>
        /// Name given to the last question rectangle; the mouse-up handler uses it as the default
        /// label text.
        /// </summary>
        public string QuestionName;

        /// <summary>
        /// True while a group is being selected or the clicked rectangle starts a saved group. When
        /// true, selecting a rectangle keeps the colours of the other rectangles.
        /// </summary>
        public bool _inGroup = false;
        public bool _inGroupListboxItemTbxSeleted = false;
        public bool _isSetChara = false;
        /// <summary>
        /// Set by SetGroupRect when the selected list item has saved group rows.
        /// </summary>
        public bool _isSetGroup = false;
        /// <summary>グループ用に選択中の枠</summary>
        public List<Rectangle> tmpGroupRect = new List<Rectangle>();
        /// <summary>選択中のグループの子項目</summary>
        public StackPanel stpInLbxItems = new StackPanel();

        /// <summary>
        /// Optional column name; when the row has a value in it, labelText appends that value to
        /// the label.
        /// </summary>
        public string categoryGroup;
        /// <summary>
        /// Group rows with LISTNUMBER, PAGENUMBER and GROUPID columns. A group with N rows covers
        /// the N consecutive rectangles starting at index LISTNUMBER.
        /// </summary>
        public DataTable questionGroupOwnerDt;
        /// <summary>
        /// Row position in displayQuestionSettingDt of this page's first rectangle; rectangle i
        /// maps to row displayTableRowIndex_FirstPage + i.
        /// </summary>
        public int displayTableRowIndex_FirstPage;
        public List<CharRecSettingItem> charRecSettingList = new List<CharRecSettingItem>();
        /// <summary>
        /// Per page, the question names in rectangle order; when present, labelText finds rows by
        /// name instead of by position.
        /// </summary>
        public SortedDictionary<int, List<string>> categoryNameListSD;
        public FreeFormatTabEnum nowSelectedTabEnum;

        #region 枠なし
        /// <summary>
        /// Frameless records; turn rotates the rectangles they hold for this page as well.
        /// </summary>
        public SortedDictionary<string, FrameLessRec> FrameLessAndSheetManageRecList = new SortedDictionary<string, FrameLessRec>();
        public SortedDictionary<int, SortedDictionary<string, FrameLessRec>> frameLessCreateRectListSD;
        public SortedDictionary<int, List<createRectangle>> createRecListNumberSD;
        public SortedDictionary<int, List<createRectangle>> createRecListNameSD;
        public SortedDictionary<int, List<createRectangle>> createRecListScoreSD;
        public SortedDictionary<int, List<createRectangle>> createRecListCategorySD;
        public SortedDictionary<int, List<createRectangle>> createRecListQuestionSD;
        public SortedDictionary<int, List<createRectangle>> createRecListSectionSD;
        /// <summary>
        /// Frameless rectangles loaded per step by setFrameLessTmpRectListItems; they are not added
        /// to the canvas here.
        /// </summary>
        public List<createRectangle> createRecListNumber = new List<createRectangle>();
        public List<createRectangle> createRecListName = new List<createRectangle>();
        public List<createRectangle> createRecListScore = new List<createRectangle>();
        public List<createRectangle> createRecListCategory = new List<createRectangle>();
        public List<createRectangle> CreateRecListNumber { get { return createRecListNumber; } }
        public List<createRectangle> CreateRecListName { get { return createRecListName; } }
        #endregion

        public ucSheetPage(double sheetPage_Width, double sheetPage_Height, long sheetPage_Angle, List<createRectangle> createRectList, ucTextBox ucTextBox,
            DataTable displayQuestionSettingDt, int pageNumber, int sheetAngleOfSetting, DataTable questionGroupOwnerDt, ListBox listBox1, long parentId,
            bool isDigiRakuQuestionnaire, bool isFrameLess)
        {
            // The arguments are stored unchanged; no image is loaded until setImgSource is called.
            this.sheetPage_Width_mm = sheetPage_Width;
            this.sheetPage_Height_mm = sheetPage_Height;
            this.SheetPage_Angle = sheetPage_Angle;
            this.createRectList = createRectList;
            this.ucTextBox = ucTextBox;
            this.displayQuestionSettingDt = displayQuestionSettingDt;
            this.pageNumber = pageNumber;
            this.sheetAngleOfSetting = sheetAngleOfSetting;
            this.questionGroupOwnerDt = questionGroupOwnerDt;
            this.listBox1 = listBox1;
            this.parentId = parentId;
            this.isDigiRakuQuestionnaire = isDigiRakuQuestionnaire;
            this.isFrameLess = isFrameLess;

            // Only the four number, name, score and category dictionaries are created; the
            // question and section dictionaries stay null, and in non-frameless mode all of them
            // stay null.
            if (isFrameLess)
            {
                createRecListNumberSD = new SortedDictionary<int, List<createRectangle>>();
                createRecListNameSD = new SortedDictionary<int, List<createRectangle>>();
                createRecListScoreSD = new SortedDictionary<int, List<createRectangle>>();
                createRecListCategorySD = new SortedDictionary<int, List<createRectangle>>();
            }

            // Stretch.Fill combined with Width and Height set to the pixel size in showImage makes
            // one canvas unit equal one image pixel.
            img = new Image { Stretch = Stretch.Fill, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top };
            // The transparent background makes empty canvas areas hit-testable (a null background
            // would not be). Focusable lets the canvas take focus on click and receive KeyDown.
            canvas1 = new Canvas { Background = Brushes.Transparent, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top, Focusable = true };
            var grid = new Grid();
            grid.Children.Add(img);
            grid.Children.Add(canvas1);
            sViewer = new ScrollViewer { HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = grid };
            this.Content = sViewer;

            // All editing input goes through these canvas handlers; the rectangles have no
            // handlers of their own.
            canvas1.MouseLeftButtonDown += canvas1_MouseLeftButtonDown;
            canvas1.MouseMove += canvas1_MouseMove;
            canvas1.MouseLeftButtonUp += canvas1_MouseLeftButtonUp;
            canvas1.MouseRightButtonUp += canvas1_MouseRightButtonUp;
            canvas1.KeyDown += canvas1_KeyDown;
        }

        #region 画像

        /// <summary>画像ファイルを表示します。fileAngleは画像ファイル自体の向き、SheetPage_Angleはシートページの回転です。</summary>
        public void setImgSource(string imageFilePath, double fileAngle)
        {
            // The path is stored before showImage runs because showImage reads it from the field;
            // a missing file leaves the previous image and canvas size in place.
            this.ImageFilePath = imageFilePath;
            this.imageFileAngle = fileAngle;
            showImage();
        }

        /// <summary>シートページの回転角度を設定し、画像を表示し直します。</summary>
        public void setImageAngle(long sheetPage_Angle)
        {
            // Only the image is redrawn; rectangle positions are not remapped here, unlike turn.
            this.SheetPage_Angle = sheetPage_Angle;
            showImage();
        }

        /// <summary>表示している画像と枠を180度回転します。</summary>
        public void setSheetPage_turn180()
        {
            // Passes 180 to turn, which remaps every rectangle to the opposite corner of the old
            // canvas.
            turn(180);
        }

        /// <summary>表示している画像と枠を設定の角度(既定90度)だけ右に回転します。</summary>
        public void setSheetPage_turn90()
        {
            // A custom setting such as 270 turns the other way, because turn normalises the angle
            // before choosing how to remap.
            turn(sheetAngleOfSetting == 0 ? 90 : sheetAngleOfSetting);
        }

        /// <summary>
        /// Rotates the image and remaps each rectangle clockwise. The old canvas size must be read
        /// before showImage resizes the canvas to the rotated image.
        /// </summary>
        private void turn(int angle)
        {
            double oldWidth = canvas1.Width;
            double oldHeight = canvas1.Height;
            SheetPage_Angle = normalizeAngle(SheetPage_Angle + angle);
            showImage();
            // Covers canvas rectangles and list rectangles that may not be on the canvas; Distinct
            // stops a rectangle that is in both from being rotated twice.
            foreach (var rect in canvas1.Children.OfType<Rectangle>().Concat(allCreateRectangles().Select(r => r.tmpRect)).Distinct().ToList())
            {
                double x = Canvas.GetLeft(rect), y = Canvas.GetTop(rect), w = rect.Width, h = rect.Height;
                // Rectangles whose position was never set have NaN coordinates and are skipped.
                if (double.IsNaN(x) || double.IsNaN(y)) continue;
                // Only quarter turns remap positions; for any other angle the rectangles keep
                // their coordinates.
                switch (normalizeAngle(angle))
                {
                    // Example: on an old 1000×1400 canvas, a rectangle at (100,200) sized 300×50
                    // moves to (1400-200-50, 100) = (1150,100) and becomes 50×300.
                    case 90:
                        Canvas.SetLeft(rect, oldHeight - y - h);
                        Canvas.SetTop(rect, x);
                        rect.Width = h;
                        rect.Height = w;
                        break;
                    case 180:
                        Canvas.SetLeft(rect, oldWidth - x - w);
                        Canvas.SetTop(rect, oldHeight - y - h);
                        break;
                    case 270:
                        Canvas.SetLeft(rect, y);
                        Canvas.SetTop(rect, oldWidth - x - w);
                        rect.Width = h;
                        rect.Height = w;
                        break;
                }
            }
            // Labels follow their rectangles' new top-left corners.
            moveRectangleTextBlock();
        }

        /// <summary>
        /// Rounds, then wraps into 0..359; C# % keeps the sign, so -90 gives -90 and is lifted to
        /// 270, and 450 gives 90.
        /// </summary>
        private static long normalizeAngle(double angle)
        {
            long a = (long)Math.Round(angle) % 360;
            return a < 0 ? a + 360 : a;
        }

        private long displayAngle()
        {
            // Combined angle used to draw the bitmap and to build the finder.
            return normalizeAngle(imageFileAngle + SheetPage_Angle);
        }

        private void showImage()
        {
            // A missing file returns silently without clearing img or changing the canvas.
            if (string.IsNullOrEmpty(ImageFilePath) || !File.Exists(ImageFilePath))
            {
                return;
            }
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            // OnLoad reads the whole file during EndInit, so the file is not kept open afterwards;
            // the Uri needs an absolute path, which is why GetFullPath is used.
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.UriSource = new Uri(System.IO.Path.GetFullPath(ImageFilePath));
            bitmap.EndInit();
            BitmapSource source = bitmap;
            long angle = displayAngle();
            if (angle != 0)
            {
                // TransformedBitmap rotates the pixels, so PixelWidth and PixelHeight below are
                // the rotated size.
                source = new TransformedBitmap(bitmap, new RotateTransform(angle));
            }
            img.Source = source;
            img.Width = source.PixelWidth;
            img.Height = source.PixelHeight;
            // The canvas is sized to the rotated image, so canvas coordinates are pixels of the
            // image as displayed.
            canvas1.Width = img.Width;
            canvas1.Height = img.Height;
        }

        #endregion

        #region 座標換算

        private double sheetWidthOnScreen_mm()
        {
            // Only SheetPage_Angle decides the swap; an odd multiple of 90 (including negative
            // values such as -90) swaps width and height.
            return SheetPage_Angle % 180 == 0 ? sheetPage_Width_mm : sheetPage_Height_mm;
        }

        private double sheetHeightOnScreen_mm()
        {
            return SheetPage_Angle % 180 == 0 ? sheetPage_Height_mm : sheetPage_Width_mm;
        }

        /// <summary>キャンバスの横方向のピクセルをmmに換算します。</summary>
        public double PixToMmeterX(double pix)
        {
            // Example: canvas width 2480 px on a sheet 210 mm wide, so 1240 px becomes 1240 × 210
            // / 2480 = 105 mm. Before an image is shown the width is NaN and the pixel value is
            // returned unchanged.
            if (double.IsNaN(canvas1.Width) || canvas1.Width <= 0) return pix;
            return pix * sheetWidthOnScreen_mm() / canvas1.Width;
        }

        /// <summary>キャンバスの縦方向のピクセルをmmに換算します。</summary>
        public double PixToMmeterY(double pix)
        {
            // Same conversion as PixToMmeterX, using the canvas height and the on-screen sheet
            // height.
            if (double.IsNaN(canvas1.Height) || canvas1.Height <= 0) return pix;
            return pix * sheetHeightOnScreen_mm() / canvas1.Height;
        }

        private double MmeterToPixX(double mm)
        {
            double w = sheetWidthOnScreen_mm();
            if (double.IsNaN(canvas1.Width) || w <= 0) return mm;
            // Inverse of PixToMmeterX: 105 mm on a 210 mm sheet with a 2480 px canvas gives 1240
            // px; a NaN canvas width returns the mm value unchanged.
            return mm * canvas1.Width / w;
        }

        private double MmeterToPixY(double mm)
        {
            double h = sheetHeightOnScreen_mm();
            if (double.IsNaN(canvas1.Height) || h <= 0) return mm;
            return mm * canvas1.Height / h;
        }

        /// <summary>枠のキャンバス上の位置と大きさを返します。</summary>
        public Rect RectangleToRect(Rectangle rectangle)
        {
            // Returns NaN for X or Y if the rectangle's canvas position was never set.
            return new Rect(Canvas.GetLeft(rectangle), Canvas.GetTop(rectangle), rectangle.Width, rectangle.Height);
        }

        #endregion

        #region 枠の作成・削除

        private Rectangle newRectangle(Rect rect, Brush stroke)
        {
            // The transparent fill makes the whole interior hit-testable, and the SizeAll cursor
            // signals that the rectangle can be moved.
            var rectangle = new Rectangle
            {
                Width = rect.Width,
                Height = rect.Height,
                Stroke = stroke,
                StrokeThickness = 2.0,
                Fill = Brushes.Transparent,
                Cursor = Cursors.SizeAll,
            };
            Canvas.SetLeft(rectangle, rect.X);
            Canvas.SetTop(rectangle, rect.Y);
            // Registers the resize-handle template with AdornedBy; selectRectangleForRectangleList
            // shows it through AdornedBy.ShowAdorner.
            AdornedBy.SetTemplate(rectangle, AdornedBy.ResizeHandleTemplate);
            return rectangle;
        }

        private TextBlock newTextBlock(Rect rect, string text)
        {
            // Not hit-testable, so clicks on a label reach the canvas and select the rectangle
            // below it; the 2 px inset matches what moveRectangleTextBlock reapplies.
            var textBlock = new TextBlock { Text = text, Foreground = Brushes.Blue, Background = new SolidColorBrush(Color.FromArgb(160, 255, 255, 255)), IsHitTestVisible = false };
            Canvas.SetLeft(textBlock, rect.X + 2);
            Canvas.SetTop(textBlock, rect.Y + 2);
            return textBlock;
        }

        /// <summary>解答欄の枠を追加し、表示用の設問行を作って、追加したことを通知します。</summary>
        private void addQuestionRectangle(Rect rect)
        {
            string name = newQuestionName();
            var createRect = new createRectangle
            {
                tmpRect = newRectangle(rect, questionBrush),
                tmpTextBlock = newTextBlock(rect, name),
                pageNumber = pageNumber,
            };
            canvas1.Children.Add(createRect.tmpRect);
            canvas1.Children.Add(createRect.tmpTextBlock);

            // The index is read before Add, so it is the new rectangle's position and also decides
            // where its table row goes.
            int index = createRectList.Count;
            createRectList.Add(createRect);
            NowIndex = index;
            QuestionName = name;

            var row = displayQuestionSettingDt.NewRow();
            // The question-name column is written directly and must exist; the other columns are
            // optional and go through setIfColumn.
            setIfColumn(row, QuestionSettingEntity.GetColumnName_displayTable_Id(), 0);
            setIfColumn(row, QuestionSettingEntity.GetColumnName_displayTable_Parent(), parentId);
            row[QuestionSettingEntity.GetColumnName_displayTable_QuestionName()] = name;
            setIfColumn(row, QuestionSettingEntity.GetColumnName_displayTable_Score(), "0,0");
            setIfColumn(row, QuestionSettingEntity.GetColumnName_displayTable_ScoringType(),
                (int)(isDigiRakuQuestionnaire ? QuestionSettingEntity.ScoringTypeEnum.digiRakuQuestionnaireFreeWord : QuestionSettingEntity.ScoringTypeEnum.judgeByUser));
            // Example: with displayTableRowIndex_FirstPage 10 and three rectangles already
            // present, the row goes to position 13; if the table has only 12 rows it is appended
            // at 12.
            int rowIndex = Math.Min(displayTableRowIndex_FirstPage + index, displayQuestionSettingDt.Rows.Count);
            displayQuestionSettingDt.Rows.InsertAt(row, rowIndex);

            // Raised after NowIndex, QuestionName and the table row are set, so handlers can read
            // all of them.
            event_rectangleAdd?.Invoke(this, EventArgs.Empty);
        }

        private static void setIfColumn(DataRow row, string columnName, object value)
        {
            // A missing column is skipped without error.
            if (row.Table.Columns.Contains(columnName))
            {
                row[columnName] = value;
            }
        }

        /// <summary>まだ使われていない設問名(表示用の行数+1から順の番号)を返します。</summary>
        private string newQuestionName()
        {
            string column = QuestionSettingEntity.GetColumnName_displayTable_QuestionName();
            // Deleted rows are excluded because reading a field of a deleted DataRow throws.
            var used = new HashSet<string>(displayQuestionSettingDt.AsEnumerable().Where(r => r.RowState != DataRowState.Deleted).Select(r => r[column].ToString()));
            // Rows.Count still includes rows marked Deleted. Example: five rows named 1–5 give
            // "6"; if a row is already named "6", the loop moves on to "7".
            int number = displayQuestionSettingDt.Rows.Count + 1;
            while (used.Contains(number.ToString()))
            {
                number++;
            }
            return number.ToString();
        }

        /// <summary>枠なしの欄(番号・氏名・合計得点・分類項目得点)の枠を、今編集中のリストに追加します。</summary>
        private void addFrameLessRectangle(Rect rect)
        {
            // Frameless rectangles get no label and no table row; resetColor uses the missing
            // label to paint them red.
            var createRect = new createRectangle { tmpRect = newRectangle(rect, frameLessBrush), pageNumber = pageNumber };
            canvas1.Children.Add(createRect.tmpRect);
            createRectList.Add(createRect);
            NowIndex = createRectList.Count - 1;
            event_rectangleAdd?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>分類項目得点欄の枠を追加します(分割後の枠の作り直しに使います)。</summary>
        public void addRectangle_Category(Rect rect)
        {
            addFrameLessRectangle(rect);
        }

        /// <summary>枠をキャンバスと編集中のリストから取り除きます。</summary>
        public void removeRectangle(createRectangle createRect)
        {
            canvas1.Children.Remove(createRect.tmpRect);
            if (createRect.tmpTextBlock != null)
            {
                canvas1.Children.Remove(createRect.tmpTextBlock);
            }
            // The list entry is matched by its Rectangle reference, not by the createRectangle
            // object; the display table row is left untouched.
            int index = createRectList.FindIndex(r => r.tmpRect == createRect.tmpRect);
            if (index >= 0)
            {
                createRectList.RemoveAt(index);
            }
            tmpGroupRect.Remove(createRect.tmpRect);
        }

        /// <summary>枠をキャンバスから取り除きます(リストはそのままです)。</summary>
        public void removeRectangle(Rectangle rectangle)
        {
            // The createRectList entry stays, so hitIndex and label updates still see the
            // rectangle.
            canvas1.Children.Remove(rectangle);
            tmpGroupRect.Remove(rectangle);
        }

        /// <summary>キャンバス上のidx番目の枠を取り除きます。</summary>
        public void removeRectangle(int idx)
        {
            // The index counts Rectangle children in canvas order, excluding group outlines, which
            // is not necessarily createRectList order.
            var rectangles = canvas1.Children.OfType<Rectangle>().Where(r => !groupFrames.Contains(r)).ToList();
            if (idx >= 0 && idx < rectangles.Count)
            {
                removeRectangle(rectangles[idx]);
            }
        }

        private IEnumerable<createRectangle> allCreateRectangles()
        {
            // Null lists are dropped below; from the frameless records only this page's list is
            // included.
            var lists = new List<List<createRectangle>> { createRectList, createRecListNumber, createRecListName, createRecListScore, createRecListCategory };
            foreach (var rec in FrameLessAndSheetManageRecList.Values)
            {
                if (rec.CreateRectangles.ContainsKey(pageNumber)) lists.Add(rec.CreateRectangles[pageNumber]);
            }
            return lists.Where(l => l != null).SelectMany(l => l);
        }

        #endregion

        #region 枠の文字

        /// <summary>枠に付ける文字を、表示用の設問行の値から作ります。</summary>
        private string labelText(int index, string columnName, string defaultValue)
        {
            // When a name list exists for this page, the row is found by name; otherwise it is
            // found by position (displayTableRowIndex_FirstPage + index).
            string name = (categoryNameListSD != null && categoryNameListSD.ContainsKey(pageNumber) && index < categoryNameListSD[pageNumber].Count)
                ? categoryNameListSD[pageNumber][index] : null;
            DataRow row = null;
            string nameColumn = QuestionSettingEntity.GetColumnName_displayTable_QuestionName();
            if (name != null)
            {
                row = displayQuestionSettingDt.AsEnumerable().FirstOrDefault(r => r.RowState != DataRowState.Deleted && r[nameColumn].ToString() == name);
            }
            else if (displayTableRowIndex_FirstPage + index < displayQuestionSettingDt.Rows.Count)
            {
                row = displayQuestionSettingDt.Rows[displayTableRowIndex_FirstPage + index];
                name = row[nameColumn].ToString();
            }
            if (row == null || !displayQuestionSettingDt.Columns.Contains(columnName))
            {
                // Without a row or without the column, the label is the name if known, else
                // defaultValue.
                return name ?? defaultValue;
            }
            string value = row[columnName].ToString();
            if (value.Length == 0) value = defaultValue;
            // For the name column the label is just the value; other columns produce "name
            // (value)".
            if (columnName == nameColumn)
            {
                return value;
            }
            // Example: name "3", an empty score and defaultValue "0" give "3 (0)"; with a
            // categoryGroup value "A" the label becomes "3 (0) A".
            string text = name + " (" + value + ")";
            if (!string.IsNullOrEmpty(categoryGroup) && displayQuestionSettingDt.Columns.Contains(categoryGroup) && row[categoryGroup].ToString().Length > 0)
            {
                text += " " + row[categoryGroup];
            }
            return text;
        }

        /// <summary>全ての枠に、columnNameの列の値を表示します。</summary>
        public void setTmpRectListTextBlock(string columnName)
        {
            chgTmpRectListTextBlock(columnName, "");
        }

        /// <summary>全ての枠の文字を、columnNameの列の値(空ならdefaultValue)に変えます。</summary>
        public void chgTmpRectListTextBlock(string columnName, string defaultValue)
        {
            // Rectangles without a text block (the frameless ones) are left unchanged.
            for (int i = 0; i < createRectList.Count; i++)
            {
                chgTmpRectListTextBlock(i, columnName, defaultValue, false);
            }
        }

        /// <summary>index番目の枠の文字を、columnNameの列の値(空ならdefaultValue)に変えます。selectがtrueならその枠を選択します。</summary>
        public void chgTmpRectListTextBlock(int index, string columnName, string defaultValue, bool select)
        {
            if (index < 0 || index >= createRectList.Count) return;
            var createRect = createRectList[index];
            if (createRect.tmpTextBlock != null)
            {
                createRect.tmpTextBlock.Text = labelText(index, columnName, defaultValue);
            }
            if (select)
            {
                // Selects without resize handles and with a count of 0 before this page, so the
                // tooltip shows No.(index+1).
                selectRectangleForRectangleList(index, false, false, 0);
            }
        }

        /// <summary>枠の文字を、枠の左上に置き直します。</summary>
        public void moveRectangleTextBlock()
        {
            // Only labelled rectangles in createRectList are repositioned; called after turn and
            // on every mouse move while a rectangle is dragged.
            foreach (var createRect in createRectList)
            {
                if (createRect.tmpTextBlock == null) continue;
                Canvas.SetLeft(createRect.tmpTextBlock, Canvas.GetLeft(createRect.tmpRect) + 2);
                Canvas.SetTop(createRect.tmpTextBlock, Canvas.GetTop(createRect.tmpRect) + 2);
            }
        }

        #endregion

        #region 保存済みの枠の読み込み

        /// <summary>シート設定に保存されている、このページの自由記述欄の枠を読み込みます(mmからピクセルに換算)。</summary>
        public void setTmpRectListItems(DigiRakuFreeFormatIF.IF freeFormatIF)
        {
            // X, Y, width and height are read as double mm values. The image must already be
            // shown, or the conversions return mm unchanged. Rectangles are appended without
            // clearing the list and get empty labels.
            foreach (DataRow part in freeFormatIF.getFreeFormatPartDrArray(pageNumber))
            {
                // Example: X = 105 mm on a 210 mm sheet shown 2480 px wide gives a left edge of
                // 1240 px.
                var rect = new Rect(MmeterToPixX(part.Field<double>("X")), MmeterToPixY(part.Field<double>("Y")),
                    MmeterToPixX(part.Field<double>("width")), MmeterToPixY(part.Field<double>("height")));
                var createRect = new createRectangle
                {
                    tmpRect = newRectangle(rect, questionBrush),
                    tmpTextBlock = newTextBlock(rect, ""),
                    pageNumber = pageNumber,
                };
                canvas1.Children.Add(createRect.tmpRect);
                canvas1.Children.Add(createRect.tmpTextBlock);
                createRectList.Add(createRect);
            }
        }

        /// <summary>保存されている枠なしの欄(partDr)を、今の枠なしの手順の枠のリストに加えます。</summary>
        public void setFrameLessTmpRectListItems(DigiRakuFreeFormatIF.IF freeFormatIF, int partId, DataRow partDr)
        {
            // Unlike setTmpRectListItems, these values are used as pixels with no mm conversion.
            double x = partDr.Field<double>("X"), y = partDr.Field<double>("Y"), width = partDr.Field<double>("width"), height = partDr.Field<double>("height");
            // The position and size are passed by ref with the image size, so they may be
            // adjusted. img.Width must already be set, because Convert.ToInt32 throws on NaN.
            ImageControler.CheckAndIncludeInImage(ref x, ref y, ref width, ref height, Convert.ToInt32(img.Width), Convert.ToInt32(img.Height));
            var createRect = new createRectangle { tmpRect = newRectangle(new Rect(x, y, width, height), frameLessBrush), pageNumber = pageNumber };
            // The target list comes from the static FreeFormat.nowSelectedFrameLessWizrd, not from
            // this control's nowSelectedTabEnum; for other steps the rectangle is dropped. None of
            // these rectangles are added to the canvas.
            switch (FreeFormat.nowSelectedFrameLessWizrd)
            {
                case FreeFormatTabEnum.NumberRec:
                    createRecListNumber.Add(createRect);
                    break;
                case FreeFormatTabEnum.NameRec:
                    createRecListName.Add(createRect);
                    break;
                case FreeFormatTabEnum.ScoreRec:
                    createRecListScore.Add(createRect);
                    break;
                case FreeFormatTabEnum.CategoryRec:
                    createRecListCategory.Add(createRect);
                    break;
            }
        }

        #endregion

        #region 解答欄の自動認識

        /// <summary>赤い印の付いた解答欄を画像から探し、読み取り順に並べて枠を作ります。</summary>
        public void autoSetAnserErea(string imageFilePath, double maxScale, string columnName)
        {
            var finder = newFinder(imageFilePath);
            var points = finder.getAnserArea(imageFilePath, displayAngle(), SheetPage_Angle, maxScale);
            // currentAreaOrder already chooses by angle and getMarginSortPoint2 chooses again with
            // the same angle, so the configured order for the current orientation applies.
            addAnswerAreas(finder, points, currentAreaOrder(), currentAreaOrder());
            chgTmpRectListTextBlock(columnName, "");
        }

        /// <summary>area内に、自動認識できる解答欄があればtrueを返します。</summary>
        public bool checkExistsAnserErea(Rect area, double maxScale)
        {
            var finder = newFinder(ImageFilePath);
            // Uses the ImageFilePath field and keeps only points that fall inside the area.
            return finder.getAnserArea_targetRange(ImageFilePath, displayAngle(), SheetPage_Angle, area, maxScale).Any(p => area.Contains(p));
        }

        /// <summary>area内の解答欄を認識し、指定の読み取り順で枠を作ります。</summary>
        public void manualSetAnserErea(Rect area, settingAreaOrder areaOrder, double maxScale)
        {
            var finder = newFinder(ImageFilePath);
            // Reference points outside the area are discarded before the rectangles are built.
            var points = finder.getAnserArea_targetRange(ImageFilePath, displayAngle(), SheetPage_Angle, area, maxScale).Where(p => area.Contains(p)).ToList();
            addAnswerAreas(finder, points, areaOrder, areaOrder);
            chgTmpRectListTextBlock(QuestionSettingEntity.GetColumnName_displayTable_QuestionName(), "");
        }

        private findRectangle newFinder(string imageFilePath)
        {
            var source = img.Source as BitmapSource;
            // The finder is given the size of the unrotated file. Example: a 2480×3508 file shown
            // at 90° has a 3508×2480 source, so 2480×3508 is passed. Without an image the canvas
            // size is used.
            double width = source == null ? canvas1.Width : (displayAngle() % 180 == 0 ? source.PixelWidth : source.PixelHeight);
            double height = source == null ? canvas1.Height : (displayAngle() % 180 == 0 ? source.PixelHeight : source.PixelWidth);
            return new findRectangle(imageFilePath, width, height, displayAngle());
        }

        private settingAreaOrder currentAreaOrder()
        {
            // Reads the user's order setting for portrait or landscape and casts it to
            // settingAreaOrder.
            return SheetPage_Angle % 180 == 0 ? (settingAreaOrder)Properties.Settings.Default.AreaOrder_Portrait : (settingAreaOrder)Properties.Settings.Default.AreaOrder_LandScape;
        }

        private void addAnswerAreas(findRectangle finder, List<Point> points, settingAreaOrder portraitOrder, settingAreaOrder landscapeOrder)
        {
            foreach (var point in getMarginSortPoint2(points, SheetPage_Angle, portraitOrder, landscapeOrder))
            {
                // Each reference point is turned into a box by the finder; empty results are
                // skipped.
                var rect = finder.getTargetRect((int)point.X, (int)point.Y);
                if (rect.Width <= 0 || rect.Height <= 0) continue;
                // 既にある枠と重なるものは作りません
                if (createRectList.Any(r => RectangleToRect(r.tmpRect).IntersectsWith(rect))) continue;
                addQuestionRectangle(rect);
            }
        }

        /// <summary>
        /// 解答欄の基準点を読み取り順に並べます。縦向き(0・180度)はportraitOrder、横向きはlandscapeOrderを使い、
        /// 行(または列)は基準点の座標の差がmargin以内なら同じとみなします。180度・270度は並びを逆にします。
        /// </summary>
        public static List<Point> getMarginSortPoint2(List<Point> points, long sheetPage_Angle, settingAreaOrder portraitOrder, settingAreaOrder landscapeOrder)
        {
            // Points are grouped into lines by comparing each point with the first point of the
            // current line, not with the previous point. Example (horizontal, left to right):
            // (100,50), (300,60), (200,100), (50,105) form the rows {(100,50),(300,60)} and
            // {(50,105),(200,100)}.
            const double margin = 20;
            var order = sheetPage_Angle % 180 == 0 ? portraitOrder : landscapeOrder;
            // Only the two Horizontal values sort by rows; any other order value is sorted by
            // columns.
            bool horizontal = order == settingAreaOrder.HorizontalLeftToRight || order == settingAreaOrder.HorizontalRightToLeft;
            bool reverseInLine = order == settingAreaOrder.HorizontalRightToLeft || order == settingAreaOrder.VerticalRightToLeft;

            // 行(横書き)または列(縦書き)ごとにまとめる
            var lines = new List<List<Point>>();
            foreach (var p in points.OrderBy(p => horizontal ? p.Y : p.X))
            {
                double key = horizontal ? p.Y : p.X;
                var line = lines.LastOrDefault();
                if (line != null && Math.Abs((horizontal ? line[0].Y : line[0].X) - key) <= margin)
                {
                    line.Add(p);
                }
                else
                {
                    lines.Add(new List<Point> { p });
                }
            }
            // For right-to-left vertical order the columns are taken from the right; within a
            // column, points still run top to bottom.
            if (!horizontal && reverseInLine)
            {
                // 縦書き右から左: 列は右から
                lines.Reverse();
            }
            var result = new List<Point>();
            foreach (var line in lines)
            {
                IEnumerable<Point> sorted = horizontal ? line.OrderBy(p => p.X) : line.OrderBy(p => p.Y);
                if (horizontal && reverseInLine) sorted = sorted.Reverse();
                result.AddRange(sorted);
            }
            long angle = normalizeAngle(sheetPage_Angle);
            // For pages turned 180° or 270°, the whole reading order is reversed after sorting.
            if (angle == 180 || angle == 270)
            {
                result.Reverse();
            }
            return result;
        }

        #endregion

        #region 選択とグループ

        /// <summary>枠なしの手順を切り替えます。</summary>
        public void SetNowSelectedFrameLessWizrd(FreeFormatTabEnum tabEnum)
        {
            // Only this field is set; the mouse-up handler reads it to decide between question
            // rectangles and frameless rectangles.
            this.nowSelectedTabEnum = tabEnum;
        }

        /// <summary>
        /// index番目の枠を選択色にし、見える位置までスクロールして返します。tangleFlagがtrueなら大きさを変える取っ手を付けます。
        /// markQuestionCountは前のページまでの枠の数で、枠の番号の表示に使います。
        /// </summary>
        public Rectangle selectRectangleForRectangleList(int index, bool tangleFlag, bool isFrameClick, int markQuestionCount)
        {
            if (index < 0 || index >= createRectList.Count) return null;
            // While in group mode, the other rectangles keep their group colours.
            if (!_inGroup)
            {
                ResetTangle();
            }
            var rect = createRectList[index].tmpRect;
            rect.Stroke = selectedBrush;
            // Example: with 12 rectangles on earlier pages, index 0 shows "No.13".
            rect.ToolTip = "No." + (markQuestionCount + index + 1);
            if (tangleFlag && !isReadSheet)
            {
                AdornedBy.ShowAdorner(rect);
            }
            rect.BringIntoView();
            // Position and size are shown in mm, rounded to one decimal.
            if (ucTextBox != null)
            {
                var r = RectangleToRect(rect);
                ucTextBox.tbxX.Text = Math.Round(PixToMmeterX(r.X), 1).ToString();
                ucTextBox.tbxY.Text = Math.Round(PixToMmeterY(r.Y), 1).ToString();
                ucTextBox.tbxWidth.Text = Math.Round(PixToMmeterX(r.Width), 1).ToString();
                ucTextBox.tbxHeight.Text = Math.Round(PixToMmeterY(r.Height), 1).ToString();
            }
            return rect;
        }

        /// <summary>グループ用の選択に枠を加えます(上限5つ)。</summary>
        public void AddTmpGroupRect(Rectangle rect)
        {
            // Null rectangles, duplicates and any rectangle beyond the fifth are ignored silently.
            if (rect != null && !tmpGroupRect.Contains(rect) && tmpGroupRect.Count < groupLimit)
            {
                tmpGroupRect.Add(rect);
            }
        }

        /// <summary>グループ用の選択にまだ枠を加えられるときtrueを返します。</summary>
        public bool CheckAddGroup()
        {
            return tmpGroupRect.Count < groupLimit;
        }

        /// <summary>
        /// 選択中の項目(auto_selectedIndex)がグループならtrueを返します。checkInGroupがtrueなら、グループ選択中でないときはfalseです。
        /// </summary>
        public bool CheckGroup(bool checkInGroup = true)
        {
            if (checkInGroup && !_inGroup) return false;
            // The selected index is the static FreeFormat.auto_selectedIndex, which the mouse
            // handlers here also set.
            int index = FreeFormat.auto_selectedIndex;
            if (index < 0 || index >= listBox1.Items.Count) return false;
            // A list item whose content is a StackPanel counts as a group without any table
            // lookup.
            if ((listBox1.Items[index] as ListBoxItem)?.Content is StackPanel) return true;
            return groupRows(index).Any();
        }

        private DataRow[] groupRows(int listNumber)
        {
            if (questionGroupOwnerDt == null) return new DataRow[0];
            // The number of rows returned equals the number of rectangles in the group.
            return questionGroupOwnerDt.AsEnumerable()
                .Where(r => r.RowState != DataRowState.Deleted && Convert.ToInt32(r["LISTNUMBER"]) == listNumber && Convert.ToInt32(r["PAGENUMBER"]) == pageNumber)
                .ToArray();
        }

        /// <summary>rectの位置にある枠を含むグループを、選択中の項目にします。</summary>
        public void GetCreateRectangleInAutoSelectedIndex(Rect rect)
        {
            // Uses exact Rect equality, so the rect must come from RectangleToRect of the same
            // rectangle.
            int index = createRectList.FindIndex(r => RectangleToRect(r.tmpRect) == rect);
            if (index < 0) return;
            AddTmpGroupRect(createRectList[index].tmpRect);
            if (questionGroupOwnerDt == null) return;
            foreach (var listNumber in questionGroupOwnerDt.AsEnumerable().Where(r => r.RowState != DataRowState.Deleted && Convert.ToInt32(r["PAGENUMBER"]) == pageNumber)
                .Select(r => Convert.ToInt32(r["LISTNUMBER"])).Distinct())
            {
                int count = groupRows(listNumber).Length;
                // Example: a group at LISTNUMBER 2 with three rows covers indexes 2 to 4, so
                // clicking index 3 selects list item 2. If no group matches, the rectangle stays
                // in tmpGroupRect and _inGroup is not changed.
                if (index >= listNumber && index < listNumber + count)
                {
                    FreeFormat.auto_selectedIndex = listNumber;
                    _inGroup = true;
                    return;
                }
            }
        }

        /// <summary>選択中のグループ(またはグループ用に選択中の枠)を囲む枠を表示します。</summary>
        public void SetGroupRect()
        {
            removeGroupFrames();
            // Members are the rectangles picked for grouping plus, when the selected item is a
            // saved group, its consecutive rectangles.
            var members = new List<Rectangle>(tmpGroupRect);
            int index = FreeFormat.auto_selectedIndex;
            int count = groupRows(index).Length;
            _isSetGroup = count > 0;
            if (_isSetGroup)
            {
                for (int i = index; i < index + count && i < createRectList.Count; i++)
                {
                    if (!members.Contains(createRectList[i].tmpRect)) members.Add(createRectList[i].tmpRect);
                }
                stpInLbxItems = ((listBox1.Items[index] as ListBoxItem)?.Content as StackPanel) ?? new StackPanel();
            }
            // Returning here also guarantees that the Aggregate below never runs on an empty
            // sequence.
            if (members.Count == 0) return;
            foreach (var member in members)
            {
                member.Stroke = groupBrush;
            }
            // Example: members at (10,10,100,20) and (10,40,100,20) have the union (10,10,100,50),
            // which becomes (6,6,108,58) after inflating by 4.
            var bounds = members.Select(RectangleToRect).Aggregate(Rect.Union);
            bounds.Inflate(4, 4);
            // The outline does not take hit tests, so clicks pass through to the canvas.
            var frame = new Rectangle { Width = bounds.Width, Height = bounds.Height, Stroke = groupBrush, StrokeThickness = 2, StrokeDashArray = new DoubleCollection { 4, 2 }, IsHitTestVisible = false };
            Canvas.SetLeft(frame, bounds.X);
            Canvas.SetTop(frame, bounds.Y);
            canvas1.Children.Add(frame);
            groupFrames.Add(frame);
        }

        private void removeGroupFrames()
        {
            foreach (var frame in groupFrames)
            {
                canvas1.Children.Remove(frame);
            }
            groupFrames.Clear();
        }

        /// <summary>グループの表示と、グループ用の選択をすべて解除します。</summary>
        public void AllResetGroupTangle()
        {
            // _inGroup is not changed here.
            removeGroupFrames();
            tmpGroupRect.Clear();
            _isSetGroup = false;
            ResetTangle();
        }

        /// <summary>rectをグループ用の選択から外し、通常の色に戻します。</summary>
        public void ResetGroupTangleLine(Rectangle rect)
        {
            resetColor(rect);
            removeGroupFrames();
            // The outline is redrawn only when tmpGroupRect holds more than one rectangle, and
            // SetGroupRect repaints every rectangle still in tmpGroupRect.
            if (tmpGroupRect.Count > 1) SetGroupRect();
        }

        /// <summary>全ての枠の選択を解除します。</summary>
        public void ResetTangle()
        {
            // Only createRectList entries are recoloured; any shown resize handles are hidden.
            foreach (var createRect in createRectList)
            {
                resetColor(createRect.tmpRect);
            }
            AdornedBy.HideAdorner();
        }

        private void resetColor(Rectangle rect)
        {
            // Blue only for a createRectList entry that has a label; anything else, including
            // frameless rectangles, becomes red.
            rect.Stroke = createRectList.Any(r => r.tmpRect == rect && r.tmpTextBlock != null) ? questionBrush : frameLessBrush;
        }

        /// <summary>グループの次のGROUPID(newOwnerがtrueなら新しいグループのID)を返します。</summary>
        public long GetLastGroupID(bool newOwner)
        {
            // The result is one more than the largest GROUPID among rows that are not deleted; for
            // example, IDs 3 and 7 give 8, and an empty or null table gives 1.
            long last = 0;
            if (questionGroupOwnerDt != null)
            {
                foreach (DataRow row in questionGroupOwnerDt.Rows)
                {
                    if (row.RowState == DataRowState.Deleted) continue;
                    last = Math.Max(last, Convert.ToInt64(row["GROUPID"]));
                }
            }
            return last + 1;
        }

        /// <summary>設問名から設問のIDを返します(まだ保存されていない設問は0)。</summary>
        public long GetQuestionID(string questionName)
        {
            string nameColumn = QuestionSettingEntity.GetColumnName_displayTable_QuestionName();
            string idColumn = QuestionSettingEntity.GetColumnName_displayTable_Id();
            var row = displayQuestionSettingDt.AsEnumerable().FirstOrDefault(r => r.RowState != DataRowState.Deleted && r[nameColumn].ToString() == questionName);
            // Returns 0 when no row has this name, the ID column is missing, or the ID is DBNull.
            if (row == null || !displayQuestionSettingDt.Columns.Contains(idColumn) || row[idColumn] == DBNull.Value) return 0;
            return Convert.ToInt64(row[idColumn]);
        }

        #endregion

        #region マウス・キー操作

        private int hitIndex(Point p)
        {
            // Searches from the end so the most recently added rectangle wins where rectangles
            // overlap; only createRectList is searched.
            for (int i = createRectList.Count - 1; i >= 0; i--)
            {
                if (RectangleToRect(createRectList[i].tmpRect).Contains(p)) return i;
            }
            return -1;
        }

        private void canvas1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Focus is taken so that a later Delete key reaches canvas1_KeyDown.
            canvas1.Focus();
            var p = e.GetPosition(canvas1);
            int index = hitIndex(p);
            if (index >= 0)
            {
                // Stored before any event is raised, so handlers read the clicked index.
                FreeFormat.auto_selectedIndex = index;
                // The second click of a double click runs only this branch; the first click has
                // already selected the rectangle and may have started a move.
                if (e.ClickCount == 2)
                {
                    event_rectangDoubleClick?.Invoke(this, EventArgs.Empty);
                    return;
                }
                // Ctrl-click adds the rectangle to the group selection and draws the outline, and
                // does not start a move.
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    _inGroup = true;
                    AddTmpGroupRect(createRectList[index].tmpRect);
                    _isSetGroup = false;
                    event_rectangleGroupSelected?.Invoke(this, EventArgs.Empty);
                    SetGroupRect();
                    return;
                }
                // Group mode follows whether a saved group starts at this index.
                _inGroup = groupRows(index).Any();
                event_rectangSelected?.Invoke(this, EventArgs.Empty);
                event_CheckSetChara?.Invoke(this, EventArgs.Empty);
                if (!isReadSheet)
                {
                    movingRect = createRectList[index].tmpRect;
                    // Mouse capture keeps move and release events arriving when the cursor leaves
                    // the canvas.
                    moveOffset = new Point(p.X - Canvas.GetLeft(movingRect), p.Y - Canvas.GetTop(movingRect));
                    canvas1.CaptureMouse();
                }
                return;
            }

            event_seletedItemsClear?.Invoke(this, EventArgs.Empty);
            // On a read sheet, or with no image, clicking empty space only clears the selection.
            if (isReadSheet || img.Source == null) return;
            dragStart = p;
            dragRect = new Rectangle { Stroke = selectedBrush, StrokeThickness = 1, StrokeDashArray = new DoubleCollection { 2, 2 } };
            Canvas.SetLeft(dragRect, p.X);
            Canvas.SetTop(dragRect, p.Y);
            canvas1.Children.Add(dragRect);
            canvas1.CaptureMouse();
        }

        private void canvas1_MouseMove(object sender, MouseEventArgs e)
        {
            var p = e.GetPosition(canvas1);
            if (dragRect != null)
            {
                // Rect(Point, Point) normalises the corners, so dragging up or left still gives a
                // positive size.
                var r = new Rect(dragStart, p);
                Canvas.SetLeft(dragRect, r.X);
                Canvas.SetTop(dragRect, r.Y);
                dragRect.Width = r.Width;
                dragRect.Height = r.Height;
            }
            else if (movingRect != null && e.LeftButton == MouseButtonState.Pressed)
            {
                // Keeps the rectangle inside the canvas; example: with a 1000 px canvas and a 200
                // px rectangle, the left edge stays between 0 and 800.
                double x = Math.Max(0, Math.Min(canvas1.Width - movingRect.Width, p.X - moveOffset.X));
                double y = Math.Max(0, Math.Min(canvas1.Height - movingRect.Height, p.Y - moveOffset.Y));
                Canvas.SetLeft(movingRect, x);
                Canvas.SetTop(movingRect, y);
                moveRectangleTextBlock();
                FreeFormat.isEditFlag = true;
            }
        }

        private void canvas1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Runs on every release, which also ends any move.
            canvas1.ReleaseMouseCapture();
            movingRect = null;
            if (dragRect == null) return;
            var rect = new Rect(Canvas.GetLeft(dragRect), Canvas.GetTop(dragRect), dragRect.Width, dragRect.Height);
            canvas1.Children.Remove(dragRect);
            dragRect = null;
            // The width is NaN when the button is released without any mouse move, and boxes under
            // 5 px are treated as stray clicks and dropped.
            if (double.IsNaN(rect.Width) || rect.Width < 5 || rect.Height < 5) return;
            // When the user setting is on, the finder may replace the dragged box with a box
            // fitted to nearby lines; an empty result keeps the dragged box.
            if (ConfigControler.GetUserConfigValue<bool>(Definition.ConfigKey.IsAutoAdjustAnswerBox, false) && File.Exists(ImageFilePath))
            {
                // 解答欄自動調整: ドラッグの終点を近くの枠線に合わせます
                var snapped = newFinder(ImageFilePath).getTargetRect_Rx(rect.Right, rect.Bottom, rect.X, rect.Y);
                if (snapped.Width > 0 && snapped.Height > 0) rect = snapped;
            }
            // A box overlapping any existing rectangle is dropped without a message.
            if (createRectList.Any(r => RectangleToRect(r.tmpRect).IntersectsWith(rect)))
            {
                return;
            }
            // Without frameless mode every box is a question; in frameless mode only the question
            // and section steps create question rectangles.
            bool isQuestionStep = !isFrameLess || nowSelectedTabEnum == FreeFormatTabEnum.QuestionRec || nowSelectedTabEnum == FreeFormatTabEnum.SectionRec;
            if (isQuestionStep)
            {
                addQuestionRectangle(rect);
                // Labels the new rectangle with its question name, with QuestionName as the
                // fallback.
                chgTmpRectListTextBlock(createRectList.Count - 1, QuestionSettingEntity.GetColumnName_displayTable_QuestionName(), QuestionName, false);
            }
            else
            {
                addFrameLessRectangle(rect);
            }
            FreeFormat.isEditFlag = true;
        }

        private void canvas1_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (isReadSheet) return;
            int index = hitIndex(e.GetPosition(canvas1));
            // A new menu is built on every right-click and is opened only if it received items.
            var menu = new ContextMenu();
            if (index >= 0)
            {
                FreeFormat.auto_selectedIndex = index;
                // The category step offers only division; questionnaires get no items; every other
                // case offers the group and answer-area entries.
                if (isFrameLess && nowSelectedTabEnum == FreeFormatTabEnum.CategoryRec)
                {
                    addMenu(menu, "分割", event_DivideRectangle);
                }
                else if (!isDigiRakuQuestionnaire)
                {
                    // The list box selection is cleared through the owner before the group is set.
                    addMenu(menu, "グループ設定", (s, a) => { event_removeListBoxSelectedItem?.Invoke(this, EventArgs.Empty); event_SetGroup?.Invoke(this, EventArgs.Empty); });
                    addMenu(menu, "グループ解除", event_UnSetGroup);
                    addMenu(menu, "添削解答欄設定", event_SortAndSearch);
                }
                // Raised for every hit, even when the menu stays empty.
                event_reSortListBox?.Invoke(this, EventArgs.Empty);
            }
            if (menu.Items.Count > 0)
            {
                menu.PlacementTarget = canvas1;
                menu.IsOpen = true;
            }
        }

        private void addMenu(ContextMenu menu, string header, EventHandler handler)
        {
            var item = new MenuItem { Header = header };
            // The handler is captured when the menu is built, so subscribers added later are not
            // called from this menu.
            item.Click += (s, a) => handler?.Invoke(this, EventArgs.Empty);
            menu.Items.Add(item);
        }

        private void canvas1_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Delete is handled, and only when the sheet has not been read; the removal
            // itself is left to the event's subscribers.
            if (e.Key == Key.Delete && !isReadSheet)
            {
                event_rectangleDeleate?.Invoke(this, e);
            }
        }

        #endregion
    }
}
