/*
 * A WPF window for scoring one student's answer: it shows that answer image beside correct-answer
 * images in side-by-side grid columns, plus scoring controls. The constructor calls setControl,
 * which adds one to the panel count and picks a vertical or horizontal layout. That layout inserts
 * extra image columns and splitters, then hands off to AddGroupControl; finally the window's own
 * XAML panels go to index 0 of the group lists. The score is kept as cell text in ScoreStr; once
 * the window is loaded, SetScore turns it into a decimal and pushes it to the controls, and the
 * ScoreStr getter reads it back from them. The image properties' setters pass each new value
 * straight to their display routines.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Core;
using static Definition.QuestionSetting.QuestionSettingEntity;
using DigiRakuCore;
using DigitalScoring;
using System.IO;
using Definition;
using System.Speech.Synthesis;
using System.Speech.Recognition;

namespace DigiRakuUI
{
    public partial class FormHandWritingScoring_GroupOneAnswer : Window
    {
        // ウインドウ フォーム上の UserControl、RadioButton などコントロールされる要素は
        // そのほとんどがインスタンス変数として定義されているため、これらを用いる。

        #region field and consts

        // 矢間フォームで使用するフィールド・定数
        private bool isPenRemove;

        private const string WINDOW_NAME = "FormHandWritingScoring_GroupOneAnswer";

        public DataRow[] GroupDrs;

        public bool IsGroupOneAnswer;

        /// <summary>
        /// Allocated in the constructor with one slot per entry of
        /// GroupScrlImagePanelCorrectAnswerList, whose first entry is the window's own
        /// correct-answer panel; GroupScore is sized the same way.
        /// </summary>
        public string[] GroupScoreStrs;

        public decimal?[] GroupScore;

        #endregion
        #region プロパティ

        public string questionName
        {
            get
            {
                return tbkQuestionName.Text;
            }
            set
            {
                tbkQuestionName.Text = value;
            }
        }

        /// <summary>
        /// _scoreStr holds the raw cell text; _score is the decimal that SetScore derives from it.
        /// </summary>
        private string _scoreStr;
        private decimal? _score;

        public string ScoreStr
        {
            get
            {

                // SetScore does nothing before load, so the controls do not yet hold the score and
                // only the stored text can be returned.
                if (!this.IsLoaded)
                {
                    return _scoreStr;
                }

                switch (scoringType)
                {
                    case (ScoringTypeEnum.pointDeduction):
                    case (ScoringTypeEnum.pointAddition):
                        {
                            // For addition and deduction the control's own text is returned, so
                            // edits made in that control win over _scoreStr.
                            return ucPointAdditionAndDeduction.ScoreStr;
                        }
                    case (ScoringTypeEnum.judgeByUser):
                    case (ScoringTypeEnum.judgeByUser_ABCScoring):
                        // For the judge types the text is rebuilt from _score with the symbols and
                        // allotment, not taken from _scoreStr.
                        return DigitalScoringIF.CreateScoreToCellValue(_score, Allotment, symbolCorrect, symbolPartial, symbolIncorrect);
                }

                return _scoreStr;
            }
            // Only stores the text; SetScore must run afterwards for _score and the controls to
            // follow it.
            set
            {
                _scoreStr = value;
            }
        }

        /// <summary>
        /// Converts _scoreStr to _score according to scoringType and pushes _score to both the
        /// scoring control and the answer image panel; before the window is loaded it returns
        /// without changing anything.
        /// </summary>
        private void SetScore()
        {

            if (!this.IsLoaded)
            {
                return;
            }

            switch (scoringType)
            {
                case (ScoringTypeEnum.judgeByUser):
                {

                    _score = DigitalScoringIF.CreateCellValueToScore(_scoreStr, Allotment, symbolCorrect, symbolPartial, symbolIncorrect);
                    break;
                }
                case (ScoringTypeEnum.judgeByUser_ABCScoring):
                    // OX３択記号（◎〇△×）
                    _score = DigitalScoringIF.CreateCellValueToScore(_scoreStr, Allotment, symbolCorrect, symbolPartial, symbolIncorrect);

                    // 二重登録を防ぐ
                    ucHandWritingScoring.CheckedTriangleButton -= new RoutedEventHandler(UcHandWritingScoring_CheckedTriangleButton);
                    // The triangle handler is attached only for the ABC type, since only that type
                    // has a partial symbol.
                    ucHandWritingScoring.CheckedTriangleButton += new RoutedEventHandler(UcHandWritingScoring_CheckedTriangleButton);

                    break;
                case (ScoringTypeEnum.pointDeduction):
                case (ScoringTypeEnum.pointAddition):
                    {
                        // The control receives the text before _score is computed from that same
                        // text, so both start from one value.
                        ucPointAdditionAndDeduction.ScoreStr = _scoreStr;
                        _score = DigitalScoringIF.CreateCellValueToScore(_scoreStr, Allotment, symbolCorrect, symbolPartial, symbolIncorrect);
                        break;
                    }
                default:
                    {
                        // Any scoring type other than the four handled here throws, so scoringType
                        // must be one of them whenever the window is loaded.
                        throw new ArgumentException();
                    }
            }

            // 二重登録を防ぐ
            ucHandWritingScoring.CheckedCircleButton -= new RoutedEventHandler(UcHandWritingScoring_CheckedCircleButton);
            ucHandWritingScoring.CheckedCrossButton -= new RoutedEventHandler(UcHandWritingScoring_CheckedCrossButton);
            // Score is assigned while the circle and cross handlers are detached, so if the
            // assignment checks a button, those handlers do not run for it.
            ucHandWritingScoring.Score = _score;
            ucImagePanelAnswer.Score = _score;
            ucHandWritingScoring.CheckedCircleButton += new RoutedEventHandler(UcHandWritingScoring_CheckedCircleButton);
            ucHandWritingScoring.CheckedCrossButton += new RoutedEventHandler(UcHandWritingScoring_CheckedCrossButton);

        }

        private decimal _allotment;
        public decimal Allotment
        {
            get
            {
                return _allotment;
            }
            set
            {
                _allotment = value;
                // lblAllotment is also written by GroupAllotment, so the label shows whichever of
                // the two was set last.
                lblAllotment.Content = _allotment.ToString();
            }
        }

        private decimal _allotmentPartial;
        public decimal AllotmentPartial
        {
            get
            {
                return _allotmentPartial;
            }
            set
            {
                _allotmentPartial = value;
                lblAllotmentPartial.Content = _allotmentPartial.ToString();
            }
        }

        private SheetImageInfo _imageInfoCorrectAnswer;
        public SheetImageInfo ImageInfoCorrectAnswer
        {
            get
            {
                return _imageInfoCorrectAnswer;
            }
            set
            {
                _imageInfoCorrectAnswer = value;
                // Every assignment, including the same value again, reruns the display routine.
                SetImageCorrectAnswer(_imageInfoCorrectAnswer);
            }
        }

        private SheetImageInfo _testSeikai;
        public SheetImageInfo TestSeikai
        {
            get
            {
                return _testSeikai;
            }
            set
            {
                _testSeikai = value;
                // Shares SetImageCorrectAnswer with ImageInfoCorrectAnswer, so the routine last
                // receives whichever of the two was set most recently.
                SetImageCorrectAnswer(_testSeikai);
            }
        }

        private SheetImageInfo _testKaitou;
        public SheetImageInfo TestKaitou
        {
            get
            {
                return _testKaitou;
            }
            set
            {
                _testKaitou = value;
                // Goes through SetGroupImageCorrectAnswer, the same routine as
                // GroupImageInfoCorrectAnswer, not through the answer-image routine.
                SetGroupImageCorrectAnswer(_testKaitou);
            }
        }

        private SheetImageInfo _groupimageInfoCorrectAnswer;
        public SheetImageInfo GroupImageInfoCorrectAnswer
        {
            get
            {
                return _groupimageInfoCorrectAnswer;
            }
            set
            {
                _groupimageInfoCorrectAnswer = value;
                SetGroupImageCorrectAnswer(_groupimageInfoCorrectAnswer);
            }
        }

        private SheetImageInfo _groupImageInfoAnswer;
        public SheetImageInfo GroupImageInfoAnswer
        {
            get
            {
                return _groupImageInfoAnswer;
            }
            set
            {
                _groupImageInfoAnswer = value;
                SetGroupImageAnswer(_groupImageInfoAnswer);
            }
        }

        private SheetImageInfo _imageInfoAnswer;
        public SheetImageInfo ImageInfoAnswer
        {
            get
            {
                return _imageInfoAnswer;
            }
            set
            {
                _imageInfoAnswer = value;
                SetImageAnswer(_imageInfoAnswer);
            }
        }

        // 手書き文字保存場所ファイルパス
        public List<string> GroupStrokesFilePath;
        public string StrokesFilePath { get; set; }

        private Rect _partRect;
        public Rect PartRect
        {
            get
            {
                return _partRect;
            }
            set
            {
                // rotateAngle is read at this point, so it must be set before PartRect for the
                // split view to use the intended rotation.
                _partRect = value;

                // 再採点で使用をしていない場合
                if (!isNotControl)
                {
                    // 受け取ったパート領域で表示する（パート再設定地点）
                    SetSplitImageWindow(_partRect, rotateAngle);
                }
            }
        }

        // 画像のスケール保存場所ファイルパス
        private string _scaleFilePath;

        /// <summary>
        /// The constructor sets this to HandWritingScoringImageScale.xml inside the user config
        /// directory.
        /// </summary>
        public string ScaleFilePath
        {
            get
            {
                return _scaleFilePath;
            }
            set
            {
                _scaleFilePath = value;
            }
        }

        // 回転での一時保存用
        public Definition.Enums.RotateEnum rotateAngle { get; set; }

        public bool UseNextAndPrevButton
        {
            get
            {
                // The setter always changes both buttons together, so btnNext alone stands for
                // both.
                return btnNext.Visibility == System.Windows.Visibility.Visible;
            }
            set
            {
                if (value == true)
                {
                    btnNext.Visibility = System.Windows.Visibility.Visible;
                    btnPrev.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    // Collapsed also takes the buttons out of the layout, unlike Hidden.
                    btnNext.Visibility = System.Windows.Visibility.Collapsed;
                    btnPrev.Visibility = System.Windows.Visibility.Collapsed;
                }


            }
        }

        private List<decimal> _groupAllotment;
        public List<decimal> GroupAllotment
        {
            get
            {
                return _groupAllotment;
            }
            set
            {
                _groupAllotment = value;
                // The values are joined for display; for example [2, 3.5] shows as "2, 3.5" in the
                // same label that Allotment uses.
                lblAllotment.Content = string.Join(", ", _groupAllotment);
            }
        }

        private List<decimal> _groupAllotmentPartial;
        public List<decimal> GroupAllotmentPartial
        {
            get
            {
                return _groupAllotmentPartial;
            }
            set
            {
                _groupAllotmentPartial = value;
                // Same shared-label behaviour as GroupAllotment, applied to lblAllotmentPartial.
                lblAllotmentPartial.Content = string.Join(", ", _groupAllotmentPartial);
            }
        }

        private List<decimal> _inputScoreList;
        public List<decimal> InputScoreList
        {
            get
            {
                return _inputScoreList;
            }
            set
            {
                _inputScoreList = value;
            }
        }

        /// <summary>
        /// Only this class can change it; the constructor starts it at none.
        /// </summary>
        public NextActionEnum NextAction { get; private set; }

        #endregion

        #region key binding

        public List<StampData> saveStampDataList = new List<StampData>();

        public string ShowGroupQuestionName = "";

        // 記号変更
        public List<ScoringTypeEnum> GroupScoringType;
        public List<string> GroupSymbolCorrect;
        public List<string> GroupSymbolPartial;
        public List<string> GroupSymbolIncorrect;
        public List<string> GroupQuestionName;

        public int DoubleClickGroupIndex = 0;

        private double scale;

        // キー
        private Key keyCorrect;
        private Key keyPartialCorrect;
        private Key keyIncorrect;
        private Key keyPrevImage;
        private Key keyNextImage;
        private Key keyGotoScoring;
        private Key keyNextQuestion;
        private Key keyZoomIn;
        private Key keyZoomOut;
        private Key keyScoringKeyBindingNotScoring;
        private Key keyCommentHistory;

        // パーシャル点数
        private Key keyPartialScore_Zero;
        private Key keyPartialScore_One;
        private Key keyPartialScore_Two;
        private Key keyPartialScore_Three;
        private Key keyPartialScore_Four;
        private Key keyPartialScore_Five;
        private Key keyPartialScore_Six;
        private Key keyPartialScore_Seven;
        private Key keyPartialScore_Eight;
        private Key keyPartialScore_Nine;

        private string symbolCorrect;
        private string symbolPartial;
        private string symbolIncorrect;

        #endregion

        #region field and consts 

        /// <summary>
        /// Fixed by the constructor; it chooses the branch in ScoreStr, SetScore and the criteria
        /// setup.
        /// </summary>
        private ScoringTypeEnum scoringType;

        private DataTable scoringCriteriaTable;

        // 矢間フォームで使用するフィールド・定数
        private List<IList<Rect>> groupPartRects;

        // 評点なしの場合
        public bool notScoring = false;
        public bool isClosed = false;
        public List<InkAndStampCanvas> GroupInkCanvas;
        public List<UcImagePanel> GroupUcImagePanelAnswer;
        public List<UcImagePanel> GroupUcImagePanelCorrectAnswer;
        public List<ScrollViewer> GroupScrlImagePanelAnswerList;
        public List<ScrollViewer> GroupScrlImagePanelCorrectAnswerList;
        public List<Border> GroupBorderImagePanelAnswer;
        public List<SheetImageInfo> GroupImageInfoAnswerList;

        public List<DataTable> GroupScoringCriteriaTable;
        public List<double> GroupScaleList;

        public int panelCnt = 0;
        public int SelectedIndex = 0;
        public int NowSelectedIndex = 0;
        public int GroupPartIndex = 0;
        private SpeechRecognizer sr;
        private const string maru = "まる";
        private const string iine = "いいね";
        private const string iiyo = "いいよ";
        private const string batu = "ばつ";
        private const string dame = "だめ";
        private const string sannkaku = "さんかく";
        private const string oshii = "おしい";
        private const string rirical = "りりかる";
        private double partX;
        private double partY;
        private double scaleHorizontal;
        private double scaleVertical;
        private bool isVerticallyLong = false; // true：縦長_
        public List<Border> GroupCorrectAnswerBorder;
        public StrokeCollection groupStrokes;
        public UcImagePanel MotoUcImagePanelAnswer;

        public List<TextBlock> GroupTbxQuestionNameList;

        public CommonConfirmerIF.CommonConfirmerIF commonConfirmerIF;

        public DataTable sourceDataTable;

        // 処理しない場合の例
        private bool isNotControl = false;

        private bool IsFinished_FirstWindowContentRendered = false;
        private bool IsFinished_FirstWindowLayoutUpdated_AfterWindowSizeChanged = false;

        #endregion

        #region コンストラクタ

        public FormHandWritingScoring_GroupOneAnswer(string symbolCorrect, string symbolPartial, string symbolIncorrect, ScoringTypeEnum scoringType, SheetImageInfo ImageInfoCorrectAnswer, int addPanelCnt, List<IList<Rect>> groupPartRects, bool isVerticallyLong, UcImagePanel ucImagePanel, DataTable scoringCriteriaTable = null, List<string> GroupQuestionName = null)
        {
            // StudentInfo is read before InitializeComponent, so ucImagePanel and its StudentInfo
            // must not be null; the Length check below would fail on a null string.
            this.MotoUcImagePanelAnswer = ucImagePanel;
            string studentInfo = this.MotoUcImagePanelAnswer.StudentInfo;

            // Must come before setControl, which works with named XAML elements such as mainGrid,
            // spliter1 and scrlImagePanelAnswer.
            InitializeComponent();
            this.groupPartRects = groupPartRects;

            // These lists must exist before setControl, which inserts the original panels into
            // them at index 0.
            GroupInkCanvas = new List<InkAndStampCanvas>();
            GroupUcImagePanelAnswer = new List<UcImagePanel>();
            GroupUcImagePanelCorrectAnswer = new List<UcImagePanel>();
            GroupScrlImagePanelAnswerList = new List<ScrollViewer>();
            GroupScrlImagePanelCorrectAnswerList = new List<ScrollViewer>();
            GroupBorderImagePanelAnswer = new List<Border>();
            GroupImageInfoAnswerList = new List<SheetImageInfo>();
            // Assigned before setControl because setControl picks the vertical or horizontal
            // layout from it.
            this.isVerticallyLong = isVerticallyLong;
            GroupCorrectAnswerBorder = new List<Border>();
            GroupTbxQuestionNameList = new List<TextBlock>();
            this.GroupQuestionName = GroupQuestionName;
            this.scoringType = scoringType;


            setControl(studentInfo, addPanelCnt);

            // Sized only after setControl has filled the list, so there is one slot per panel, the
            // original one included.
            GroupScoreStrs = new string[GroupScrlImagePanelCorrectAnswerList.Count];
            GroupScore = new Nullable<decimal>[GroupScrlImagePanelCorrectAnswerList.Count];
            groupStrokes = new StrokeCollection();
            GroupScaleList = new List<double>();
            scale = 1.0;
            ScaleFilePath = System.IO.Path.Combine(Core.ConfigControler.GetUserConfigDirectoryPath(), "HandWritingScoringImageScale.xml");
            this.rotateAngle = Definition.Enums.RotateEnum.Right0;

            this.symbolCorrect = symbolCorrect;
            this.symbolPartial = symbolPartial;
            this.symbolIncorrect = symbolIncorrect;

            this.scoringCriteriaTable = scoringCriteriaTable;


            NextAction = NextActionEnum.none;

            // 採点基準UC
            ucHandWritingScoring.TextBoxLostFocus += TextBoxLostFocus;

            // 加減点・加点ならコントロールに採点基準を渡す
            switch (scoringType)
            {
                case ScoringTypeEnum.pointDeduction:
                case ScoringTypeEnum.pointAddition:
                    {
                        // ２重登録防止　一旦削除してから追加
                        ucPointAdditionAndDeduction.ValueChanged -= ucPointAdditionAndDeduction_ValueChanged;

                        // The criteria table and type are handed over while ValueChanged is
                        // detached, so any change event they raise skips the handler; other
                        // scoring types pass no criteria to this control.
                        ucPointAdditionAndDeduction.ScoringCriteriaTable = scoringCriteriaTable;
                        ucPointAdditionAndDeduction.ScoringType = scoringType;

                        ucPointAdditionAndDeduction.ValueChanged += ucPointAdditionAndDeduction_ValueChanged;
                        break;
                    }
            }
            // 学籍番号
            if (studentInfo.Length > 0)
            {
                tbxStudentInfo.Text = studentInfo;
            }
            else
            {
                tbxStudentInfo.Visibility = System.Windows.Visibility.Collapsed;
            }

            // The window opens in cursor mode, so no ink is drawn until another tool is chosen.
            ucHandWritingToolBox.SelectedEditingMode = UcHandWritingToolBox.EditingModeEnum.Cursor;
        }


        #endregion

        #region private method

        /// <summary>
        /// 追加パネル数に応じて、縦長・横長の画面を組み立てます。
        /// </summary>
        private void setControl(string studentInfo, int addPanelCnt)
        {
            // columnCnt is the grid column of the first added splitter in the vertical layout and
            // the base for the tool column in the horizontal one; groupInkCanvasCnt starts at 0
            // and is only passed on to AddGroupControl.
            int columnCnt = 3;
            int groupInkCanvasCnt = 0;

            // 元のパネル分を加える
            addPanelCnt++;

            // From here addPanelCnt counts every panel, so two added panels give 3.
            if (isVerticallyLong)
            {
                setVerticalWindow(addPanelCnt, columnCnt, studentInfo, groupInkCanvasCnt);
            }
            else
            {
                setHorizontalWindow(addPanelCnt, columnCnt, studentInfo, groupInkCanvasCnt);
            }

            // 先頭には元のパネルを置く
            GroupScrlImagePanelAnswerList.Insert(0, scrlImagePanelAnswer);
            // Any entries already in these three lists shift up by one, keeping the XAML panel
            // first in each.
            GroupScrlImagePanelCorrectAnswerList.Insert(0, scrlImagePanelCorrectAnswer);
            GroupInkCanvas.Insert(0, InkCanvas1);
        }

        /// <summary>
        /// 縦長の画面：回答画像列とスプリッターを追加します。
        /// </summary>
        private void setVerticalWindow(int addPanelCnt, int columnCnt, string studentInfo, int groupInkCanvasCnt)
        {
            // The vertical layout hides spliter0 and relies on the splitters added below.
            spliter0.Visibility = System.Windows.Visibility.Collapsed;

            // With 3 panels, columnLimit is 5 and the loop runs for index 2, 3 and 4, adding three
            // column pairs; in general it adds 2 × addPanelCnt − 3 pairs.
            int columnLimit = addPanelCnt * 2 - 1;
            int splitterColumn = columnCnt;

            for (int index = 2; index < columnLimit; index++)
            {
                ColumnDefinition answerColumn = new ColumnDefinition
                {
                    Name = "ColDefinitionAnswerImage" + columnLimit.ToString(),
                    Width = ColDefinitionAnswerImage1.Width,
                    MinWidth = 120
                };
                // Inserting at 2 and then 3 on every pass puts the newest answer and split columns
                // right after the first two, pushing earlier pairs to the right.
                mainGrid.ColumnDefinitions.Insert(2, answerColumn);

                ColumnDefinition splitColumn = new ColumnDefinition
                {
                    Name = "ColDefinitionGridSplit" + columnLimit.ToString(),
                    Width = ColDefinitionGridSplit1.Width
                };
                mainGrid.ColumnDefinitions.Insert(3, splitColumn);

                GridSplitter splitter = new GridSplitter
                {
                    Name = "ColDefinitionGridSplit" + columnLimit.ToString(),
                    Width = spliter1.Width,
                    Background = Brushes.LightGray,
                    VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
                    ResizeDirection = GridResizeDirection.Columns,
                    ResizeBehavior = GridResizeBehavior.PreviousAndNext
                };
                Grid.SetRowSpan(splitter, 3);
                Grid.SetRow(splitter, 0);
                Grid.SetColumn(splitter, splitterColumn);
                // The index 3 here is only the position in Children; where the splitter appears is
                // set by Grid.SetColumn.
                mainGrid.Children.Insert(3, splitter);

                // Each pair adds two columns, so the splitters land on columns 3, 5, 7 and so on.
                splitterColumn += 2;
            }

            // The tool borders go one column past the last splitter slot; with 2 panels the loop
            // runs once, splitterColumn ends at 5 and the borders sit in column 6.
            Grid.SetColumn(borderPointAdditionAndDeduction, splitterColumn + 1);
            Grid.SetColumn(borderHandWritingToolBox, splitterColumn + 1);

            AddGroupControl(addPanelCnt, columnCnt, studentInfo, groupInkCanvasCnt);
        }

        /// <summary>
        /// 横長の画面：回答画像列とスプリッターを追加します。
        /// </summary>
        private void setHorizontalWindow(int addPanelCnt, int columnCnt, string studentInfo, int groupInkCanvasCnt)
        {
            // The loop runs addPanelCnt − 2 times: with 3 panels only panelIndex 2 runs, and with
            // 2 or fewer it adds nothing.
            for (int panelIndex = 2; panelIndex < addPanelCnt; panelIndex++)
            {
                ColumnDefinition answerColumn = new ColumnDefinition
                {
                    Name = "ColDefinitionAnswerImage" + panelIndex.ToString(),
                    Width = ColDefinitionAnswerImage1.Width,
                    MinWidth = ColDefinitionAnswerImage1.MinWidth
                };
                // As in the vertical layout, each new pair goes in at columns 2 and 3, ahead of
                // earlier pairs.
                mainGrid.ColumnDefinitions.Insert(2, answerColumn);

                ColumnDefinition splitColumn = new ColumnDefinition
                {
                    Name = "ColDefinitionGridSplit" + panelIndex.ToString(),
                    Width = ColDefinitionGridSplit1.Width
                };
                mainGrid.ColumnDefinitions.Insert(3, splitColumn);

                GridSplitter splitter = new GridSplitter
                {
                    Name = "ColDefinitionGridSplit" + panelIndex.ToString(),
                    Width = spliter1.Width,
                    Background = Brushes.LightGray,
                    VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
                    ResizeDirection = GridResizeDirection.Columns,
                    ResizeBehavior = GridResizeBehavior.PreviousAndNext
                };
                Grid.SetRowSpan(splitter, 3);
                Grid.SetRow(splitter, 0);
                // The splitter sits on the odd column for its panel: panelIndex 2 gives column 3
                // and panelIndex 3 gives column 5.
                Grid.SetColumn(splitter, panelIndex * 2 - 1);
                mainGrid.Children.Insert(3, splitter);

                // This runs inside the loop and always picks column 10 (columnCnt + 7); when the
                // loop does not run, both borders keep their column from the XAML.
                Grid.SetColumn(borderPointAdditionAndDeduction, columnCnt + 7);
                Grid.SetColumn(borderHandWritingToolBox, columnCnt + 7);
            }

            // Both layouts finish with the same AddGroupControl call and the same arguments.
            AddGroupControl(addPanelCnt, columnCnt, studentInfo, groupInkCanvasCnt);
        }

        #endregion
    }
}
