/*
 * Holds the state of a WPF window that scores handwritten answer images by entered points, with
 * one set of fields for a single question and a parallel set of Group lists for grouped questions.
 * In the grouped lists, entry i of each list belongs to the same question, and the current one is
 * chosen by groupListNowCnt. Scores and GroupScores turn the stored score strings into Decimal?
 * values, picking a converter by scoring type. One constructor takes an optional Windows Forms
 * owner and allocates the Group lists. The other takes the symbols, scoring type and criteria
 * table of one question. Both replace the shared static DispatcherTimer, and the static
 * constructor changes a process-wide menu alignment flag by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Core;
using System.IO;
using System.Windows.Ink;
using System.Windows.Media;
using DigitalScoring;
using static Definition.Enums;
using DigiRakuIF;
using Definition.QuestionSetting;
using Definition;
using System.Windows.Threading;
using static Core.CharacterRecognition;
using System.IO.IsolatedStorage;
using Definition.License;
using CommonConfirmerIF;
using System.Speech.Recognition;
using System.Windows.Forms;
using System.Data;
using ScoringTypeEnum = Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum;

namespace DigiRakuUI
{
    /// <summary>
    ///   手書き記述問題（得点入力方式）ウィンドウ
    /// </summary>
    public partial class FormHandWritingScoring : Window
    {
        /// <summary>
        /// 使用するウィンドウ名
        /// </summary>
        private const string WINDOW_NAME = "FormHandWritingScoring";

        /// <summary>
        /// 非アクティブタイマー
        /// </summary>
        private static DispatcherTimer timer;


        /// <summary>
        /// Found once by the static constructor through reflection; it stays null when
        /// SystemParameters has no non-public static field of that name.
        /// </summary>
        private static readonly FieldInfo _menuDropAlignmentField;

        /// <summary>
        /// Bounds and step for an image scale: from 0.1 up to 4 in steps of 0.1, which is 39 steps
        /// from the smallest to the largest.
        /// </summary>
        public const Double MaximumImageScale_IsMatomete = 4;
        public const Double MinimumImageScale_IsMatomete = 0.1;
        public const Double ImageScaleIncrement_IsMatomete = 0.1;

        #region プロパティ
        /// <summary>
        ///   Definition.Enums.RotateEnum 情報を保持または設定する
        /// </summary>
        public Definition.Enums.RotateEnum rotateAngle
        {
            get;
            set;
        }

        /// <summary>
        ///   UcImagePanel 情報を保持または設定する
        /// </summary>
        public IList<UcImagePanel> ucImagePanelList
        {
            // Has no field of its own; every read goes through to
            // ucImagePanelContainer.ImagePanels, so the value always matches the container's
            // current panels.
            get { return ucImagePanelContainer.ImagePanels; }
        }

        /// <summary>
        ///   問題名を保持または設定する
        /// </summary>
        public String questionName
        {
            // The question name is stored only in the text block, so reading it returns whatever
            // the UI currently shows.
            get { return tbkQuestionName.Text; }
            set { tbkQuestionName.Text = value; }
        }

        private IEnumerable<String> _scoresStr;
        /// <summary>
        ///   文字列の得点リストを保持または設定する
        /// </summary>
        public IEnumerable<String> ScoresStr
        {
            get { return _scoresStr; }
            set { _scoresStr = value; }
        }

        /// <summary>
        ///   Decimal? 得点リストを取得する
        /// </summary>
        private IEnumerable<Decimal?> Scores
        {
            get
            {
                // The switch runs when the property is read, so a scoring type not listed throws
                // ArgumentException at once. Each Select is deferred, so Allotment and the symbols
                // are read only when the result is enumerated. A null ScoresStr makes Select throw
                // ArgumentNullException.
                switch (scoringType)
                {
                    case ScoringTypeEnum.PluralMarkChoice:
                    case ScoringTypeEnum.judgeByUser:
                    case ScoringTypeEnum.pointAddition:
                  // Correct, partial and incorrect symbols plus Allotment turn each cell string
                  // into a score for these three types.
                  return  ScoresStr.Select(str => DigitalScoringIF.CreateCellValueToScore(str, Allotment,
                            symbolCorrect,
                            symbolPartial,
                            symbolIncorrect));

                    case ScoringTypeEnum.pointDeduction:
                        // Point deduction looks the string up in scoringCriteriaTable, not in the
                        // symbols. In single mode the ABC type below uses the symbol converter
                        // instead.
                        return ScoresStr.Select(str => ScoringCriteriaIF.GetScoreFromScoreString(str, scoringCriteriaTable, Allotment, scoringType));

                    case ScoringTypeEnum.judgeByUser_ABCScoring:
                        return ScoresStr.Select(str => DigitalScoringIF.CreateCellValueToScore(str, Allotment,
                         symbolCorrect,
                         symbolPartial,
                         symbolIncorrect));

                    default:
                        throw new ArgumentException();
                }
            }
        }

        private Decimal _allotment;

        /// <summary>
        ///   問題なら点数を保持または設定する
        /// </summary>
        public Decimal Allotment
        {
            get { return _allotment; }
            set
            {
                // The field is assigned before the label, and the label shows the default Decimal
                // text. The constructor writes _allotment directly, which does not refresh the
                // label.
                _allotment = value;
                lblAllotment.Content = _allotment.ToString();
            }
        }

        private List<Decimal> _groupAllotment;

        public List<Decimal> GroupAllotment
        {
            get
            {
                return _groupAllotment;
            }
            set
            {
                _groupAllotment = value;
                // The label lists the grouped allotments joined by ", "; for example, [2, 3.5]
                // shows "2, 3.5". Assigning null stores null in the field first, and then
                // string.Join throws ArgumentNullException.
                lblAllotment.Content = string.Join(", ", _groupAllotment);
            }
        }

        public bool fristSort;

        private List<Decimal> _groupAllotmentPartial;
        public List<Decimal> GroupAllotmentPartial
        {
            get
            {
                return _groupAllotmentPartial;
            }
            set
            {
                _groupAllotmentPartial = value;
                // Same display rule as GroupAllotment, applied to the partial-credit allotments in
                // lblAllotmentPartial.
                lblAllotmentPartial.Content = string.Join(", ", _groupAllotmentPartial);
            }
        }

        public DataRow[] GroupDrs;

        private List<Decimal> _inputScoreList;

        /// <summary>
        /// 何枚目のやつに何点付けたかの情報を保持する
        /// </summary>
        public List<Decimal> InputScoreList
        {
            get { return _inputScoreList; }
            set { _inputScoreList = value; }
        }

        private List<IList<SheetImageInfo>> _groupImageInfoAnswers;
        /// <summary>
        ///   Core.SheetImageInfo 情報を保持または設定する
        /// </summary>
        public List<IList<SheetImageInfo>> GroupImageInfoAnswer
        {
            get { return _groupImageInfoAnswers; }
            set { _groupImageInfoAnswers = value; }
        }

        /// <summary>
        ///   グループ内の現在の問題の Decimal? 得点リストを取得する
        /// </summary>
        private IEnumerable<Decimal?> GroupScores
        {
            get
            {
                // Indexes GroupScoringType, GroupScoresStr and, inside the lambdas,
                // GroupAllotment, the symbol lists and GroupScoringCriteriaTable by
                // groupListNowCnt. Every one of them needs at least groupListNowCnt + 1 entries.
                // The string list is chosen when the property is read, but the lambdas read
                // groupListNowCnt again for each element, so the result should be enumerated
                // before the index changes.
                switch (GroupScoringType[groupListNowCnt])
                {
                    case ScoringTypeEnum.PluralMarkChoice:
                    case ScoringTypeEnum.judgeByUser:
                    case ScoringTypeEnum.pointAddition:
                        return GroupScoresStr[groupListNowCnt].Select(str => DigitalScoringIF.CreateCellValueToScore(str, GroupAllotment[groupListNowCnt],
                            GroupSymbolCorrect[groupListNowCnt],
                            GroupSymbolPartial[groupListNowCnt],
                            GroupSymbolIncorrect[groupListNowCnt]));

                    case ScoringTypeEnum.judgeByUser_ABCScoring:
                        // In grouped mode the ABC type is scored through the criteria table of the
                        // current question. A pointDeduction entry reaches the default branch here
                        // and throws.
                        return GroupScoresStr[groupListNowCnt].Select(str => ScoringCriteriaIF.GetScoreFromScoreString(str, GroupScoringCriteriaTable[groupListNowCnt], GroupAllotment[groupListNowCnt], GroupScoringType[groupListNowCnt]));

                    default:
                        throw new ArgumentException();
                }
            }
        }

        private List<SheetImageInfo> _groupImageInfoCorrectAnswer1;

        /// <summary>
        ///   Core.SheetImageInfo 情報を保持または設定する
        /// </summary>
        public List<SheetImageInfo> GroupImageInfoCorrectAnswer
        {
            get { return _groupImageInfoCorrectAnswer1; }
            set { _groupImageInfoCorrectAnswer1 = value; }
        }

        private List<IList<String>> _groupImageFilePathAnswers;
        /// <summary>
        ///   String? 情報を保持または設定する
        /// </summary>
        public List<IList<String>> GroupImageFilePathAnswer
        {
            get { return _groupImageFilePathAnswers; }
            set { _groupImageFilePathAnswers = value; }
        }

        private List<String> _groupQuestionName;
        /// <summary>
        ///  問題名
        /// </summary>
        public List<String> GroupQuestionName
        {
            get { return _groupQuestionName; }
            set { _groupQuestionName = value; }
        }

        private List<String> _groupCorrectAnswerCharacter;

        /// <summary>
        /// 解答領域リスト
        /// </summary>
        public List<IList<Rect>> GroupPartRects { get; set; }

        private List<IEnumerable<String>> _groupScoresStr;
        /// <summary>
        ///   文字列の得点リストを保持または設定する
        /// </summary>
        public List<IEnumerable<String>> GroupScoresStr
        {
            get { return _groupScoresStr; }
            set { _groupScoresStr = value; }
        }

        /// <summary>
        /// Zero-based position of the current question in all the parallel Group lists. It starts
        /// at the first grouped question.
        /// </summary>
        private int groupListNowCnt = 0;

        /// <summary>
        /// One symbol per grouped question, indexed in step with GroupAllotment and GroupScoresStr.
        /// </summary>
        public List<String> GroupSymbolCorrect;
        public List<String> GroupSymbolPartial;
        public List<String> GroupSymbolIncorrect;

        /// <summary>
        /// One criteria table per grouped question; GroupScores reads it only for the ABC type.
        /// </summary>
        public List<DataTable> GroupScoringCriteriaTable;

        public List<ScoringTagIF> GroupScoringTagIF;

        public List<RotateEnum> GroupRotateAngle { get; set; }

        /// <summary>
        /// 複数人情報リスト
        /// </summary>
        public List<IList<IList<Rect>>> GroupSecretPartRects { get; set; }

        private List<IList<String>> _groupStudentInfoList;
        /// <summary>
        /// 解答用紙内の募集人数を含む個人情報
        /// ["1"] 1行目
        /// ["2"] 2行目
        /// ["3"] 3行目
        /// ["4"] 4行目
        /// </summary>
        public List<IList<String>> GroupStudentInfoList
        {
            get { return _groupStudentInfoList; }
            set { _groupStudentInfoList = value; }
        }

        /// <summary>
        /// Chooses the score converter used by GroupScores for each grouped question.
        /// </summary>
        public List<ScoringTypeEnum> GroupScoringType;

        private Decimal _allotmentPartial;

        public Decimal AllotmentPartial
        {
            get { return _allotmentPartial; }
            set
            {
                // Mirrors Allotment: the setter stores the value and then shows its default
                // Decimal text in lblAllotmentPartial.
                _allotmentPartial = value;
                lblAllotmentPartial.Content = _allotmentPartial.ToString();
            }
        }


        private Decimal _inputScore;
        public Decimal InputScore
        {
            get { return _inputScore; }
            set { _inputScore = value; }
        }

        private SheetImageInfo _imageInfoCorrectAnswer = null;
        public SheetImageInfo ImageInfoCorrectAnswer
        {
            get { return _imageInfoCorrectAnswer; }
            set { _imageInfoCorrectAnswer = value; }
        }

        private IList<SheetImageInfo> _imageInfoAnswers;
        public IList<SheetImageInfo> ImageInfoAnswer
        {
            get { return _imageInfoAnswers; }
            set { _imageInfoAnswers = value; }
        }

        private String _correctAnswerCharacter;

        private IList<String> _studentInfoList;
        public IList<String> StudentInfoList
        {
            get { return _studentInfoList; }
            set { _studentInfoList = value; }
        }

        private IList<String> _imageFilePathAnswers;
        public IList<String> ImageFilePathAnswer
        {
            get { return _imageFilePathAnswers; }
            set { _imageFilePathAnswers = value; }
        }

        /// <summary>
        /// 確定順に並んだ ucImagePanelContainer の inx リスト
        /// </summary>
        public IEnumerable<Int32> ConfirmedIndexes
        {
            // Maps each confirmed panel, in confirmation order, to its position in ImagePanels
            // through IndexOf. A panel missing from ImagePanels yields -1. The query is deferred
            // and runs a linear IndexOf for each confirmed panel every time it is enumerated.
            get { return ucImagePanelContainer.ConfirmedImagePanels.Select(val => ucImagePanelContainer.ImagePanels.IndexOf(val)); }
        }

        /// <summary>
        /// オリジナルデータのリスト
        /// </summary>
        public IList<String> StrokesFilePaths { get; set; }

        /// <summary>
        /// 着色された解答領域リスト
        /// </summary>
        public IList<Rect> partRects { get; set; }

        /// <summary>
        /// 解答用紙内の募集人数を含む個人情報
        /// ["1"] 1行目
        /// ["2"] 2行目
        /// ["3"] 3行目
        /// ["4"] 4行目
        /// </summary>
        public IList<IList<Rect>> secretPartRects { get; set; }

        /// <summary>
        /// 解答用紙内の募集人数を含む個人情報（任意の4項目についての情報をリストで持つ）
        /// リストの要素 つまり IList<Rect> の構成
        /// [0](氏名)：[0](ふりがな),[1](姓),[2](名),
        /// [1]（クラス）：[0](クラス名),
        /// [2]（学年）：[0](学年名),
        /// [3]（組）：[0](組名),
        /// [4]（班）：[0](班名),
        /// [5]（レベル）：[0](レベル名),
        /// [6]（カスタム１）：[0](カスタム１),
        /// [7]（カスタム２）：[0](カスタム２),
        /// [8]（カスタム３）：[0](カスタム３),
        /// [9]（カスタム４）：[0](カスタム４),
        /// [10]（カスタム５）：[0](カスタム５)
        /// </summary>
        public IList<List<Rect>> partRects_HiddenExamineeData { get; set; }

        #endregion 
        /// <summary>
        /// Starts at 100 and is public, so a caller can set it before the grouped layout uses it.
        /// </summary>
        public Double GroupPanelWidth = 100;

        public List<int> GruopImageFileOderNumber = new List<int>();

        public String ShowGroupQuestionName = "";

        public List<UcImagePanel> GroupUcImagePanelList_UseDataKakunin = new List<UcImagePanel>();

        /// <summary>
        /// Passes straight through to btnNext.Visibility and keeps no separate state.
        /// </summary>
        public Visibility visibleNextButton
        {
            get { return btnNext.Visibility; }
            set { btnNext.Visibility = value; }
        }

        /// <summary>
        /// Only this class can change it; the scoring-settings constructor resets it to None.
        /// </summary>
        public NextActionEnum nextAction { get; private set; }

        #region　UiSettingFile関係
        /// <summary>
        /// One key for each scoring, navigation, tag and partial-score action. Each holds
        /// default(Key), which is Key.None, until assigned.
        /// </summary>
        private Key keyCorrect;
        private Key keyPartialCorrect;
        private Key keyIncorrect;
        private Key keyPrevImage;
        private Key keyNextImage;
        private Key keyGotoScoring;
        private Key keyPrevQuestion;
        private Key keyNextQuestion;
        private Key keyZoomIn;
        private Key keyZoomOut;
        private Key keyScoringTagBlue;
        private Key keyScoringTagRed;
        private Key keyScoringTagGreen;
        private Key keyScoringTagYellow;
        private Key keyScoringKeyBindingNotScoring;
        private Key keyNotScoringToScoring;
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
        private Key keyCommentHistory;
        #endregion

        /// <summary>
        /// Both lists are set to null by the scoring-settings constructor, so code that uses them
        /// has to allocate or check first.
        /// </summary>
        private List<System.Windows.Controls.Image> inkImageList;
        private List<System.Windows.Controls.Image> stampImageList;

        private String symbolCorrect;
        private String symbolPartial;
        private String symbolIncorrect;

        /// <summary>
        /// Chooses the converter used by Scores. The constructor that takes only an owner form
        /// leaves it at the enum's default value.
        /// </summary>
        private ScoringTypeEnum scoringType;
        /// <summary>
        /// 記述式問題の得点リスト番号
        /// </summary>
        private DataTable scoringCriteriaTable;

        /// <summary>
        /// Maps each image panel to its score string; each constructor starts it empty.
        /// </summary>
        private Dictionary<UcImagePanel, String> scoreStringDict;
        private ScaleTransform scaleTransform;
        /// <summary>
        /// Image creation flags. Each constructor sets _needCreateImage to true and
        /// _needReCreateImage to false.
        /// </summary>
        private bool _needCreateImage;
        private bool _needReCreateImage;
        private bool _imageLayoutChanging;
        private Task imageCreateTask;
        /// <summary>
        /// Each constructor creates a fresh source, so cancellation starts uncancelled for every
        /// window instance.
        /// </summary>
        private System.Threading.CancellationTokenSource tokenSource;
        private ScoringTagIF scoringTagIF;
        /// <summary>
        /// Starts at 0.
        /// </summary>
        private Int32 iAllCircleMode = 0;
        private Double scale;
        /// <summary>
        /// Built from the user config directory plus a fixed XML file name, so every window
        /// instance shares one scale file per user.
        /// </summary>
        private String ScaleFilePath;
        private Boolean scaleChanged;
        private Boolean isVerticallyLong;

        /// <summary>
        /// 確定のチェック情報を保持しているイメージパネル
        /// </summary>
        public static List<UcImagePanel> notScoringToScoringUcImgPanelList = new List<UcImagePanel>();

        /// <summary>
        /// 使用不可の解答領域情報を保持しているイメージパネルオブジェクト
        /// </summary>
        private UcImagePanel ucCorrectAnswer = null;

        /// <summary>
        /// Passed to SelectNext after each spoken score, so the move after scoring follows this
        /// mode.
        /// </summary>
        private DigitalScoringMoveMode moveMode = DigitalScoringMoveMode.Next;

        public Boolean IsGroup = false;

        /// <summary>
        /// DigiRaku設問紙か
        /// </summary>
        private bool isDigiRakuQuestionnaire = false;

        /// <summary>
		/// グループ画面：用紙パネルの表示幅(PX)
		/// </summary>
		private Double groupImagePanelWidth;

        /// <summary>
        /// Public arrays with no initial value; they stay null until a caller assigns them.
        /// </summary>
        public string[] GroupScoreStrs;
        public Decimal?[] GroupScore;
        private System.Windows.Forms.Form groupOwnerForm;

        // 記述式問題の文字認識種別
        private CharacterRecognitionTypeEnum characterRecognitionType;
        /// <summary>
        ///  コンポーザー
        /// </summary>
        public CommonConfirmerIF.CommonConfirmerIF commonConfirmerIF = null;

        /// <summary>
        /// 固定何マイル表示
        /// </summary>
        private int SelectIndex = 0;

        /// <summary>
        ///   DataTable 情報を保持または設定する
        /// </summary>
        public DataTable sourceDataTable = null;

        /// <summary>
        /// スキャンデータ情報
        /// </summary>
        public ScannedDataEntity scannedDataEntity = null;

        /// <summary>
        /// モノクロ化使用フラグ情報
        /// </summary>
        public UseMonochromeImageEntity useMonochromeImageEntity;

        /// <summary>
        /// 手書き以下のパスのクラスプロパティ
        /// </summary>
        public InkImagePathGetterIF inkImagePathGetter = null;

        /// <summary>
        /// Starts false.
        /// </summary>
        public Boolean useAutoSave = false;

        public SheetInfoEntity sheetInfoEntity = null;

        public String hiddenExamineeDataStr;

        public License adminLicense = null;
        /// <summary>
        /// Speech recognizer whose results go to sr_SpeechRecognized; it is not created in either
        /// constructor.
        /// </summary>
        SpeechRecognizer sr;
        /// <summary>
        /// Phrases matched exactly by the string switch in sr_SpeechRecognized. Three map to
        /// correct, two to incorrect, two to partial, two to navigation and one to a message box.
        /// </summary>
        const string maru = "まる";
        const string iine = "いいね";
        const string iiyo = "いいよ";
        const string batu = "ばつ";
        const string dame = "だめ";
        const string sannkaku = "さんかく";
        const string oshii = "おしい";
        const string rirical = "りりかる";
        const string tugi = "つぎ";
        const string modotte = "もどって";

        /// <summary>
        /// Flags that start false in both constructors.
        /// </summary>
        private bool textBoxKeyDown;
        private bool setScoreBeforeWindowClose;
        private bool loadHandWriting;

        /// <summary>
        /// Scores the selected panel from the recognized phrase. Any phrase not listed is ignored
        /// because the default case does nothing.
        /// </summary>
        void sr_SpeechRecognized(object sender, SpeechRecognizedEventArgs e)
        {
            string Text = e.Result.Text;
            switch (Text)
            {
                case maru:
                    // After each spoken score, SelectNext(1, moveMode) advances, so scoring and
                    // moving happen in one step.
                    Scoring_Correct();
                    ucImagePanelContainer.SelectNext(1, moveMode);
                    break;
                case iine:
                    Scoring_Correct();
                    ucImagePanelContainer.SelectNext(1, moveMode);
                    break;
                case iiyo:
                    Scoring_Correct();
                    ucImagePanelContainer.SelectNext(1, moveMode);
                    break;
                case batu:
                    Scoring_Incorrect();
                    ucImagePanelContainer.SelectNext(1, moveMode);
                    break;
                case dame:
                    Scoring_Incorrect();
                    ucImagePanelContainer.SelectNext(1, moveMode);
                    break;
                case sannkaku:
                    Scoring_PartialCorrect();
                    ucImagePanelContainer.SelectNext(1, moveMode);
                    break;
                case oshii:
                    Scoring_PartialCorrect();
                    ucImagePanelContainer.SelectNext(1, moveMode);
                    break;
                case tugi:
                    // Navigation phrases move one panel forward or back with false in place of
                    // moveMode, and they do not score.
                    ucImagePanelContainer.SelectNext(1, false);
                    break;
                case modotte:
                    ucImagePanelContainer.SelectNext(-1, false);
                    break;
                case rirical:
                    System.Windows.MessageBox.Show("マジカル");
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Used for grouped scoring. It allocates every Group list empty, so callers fill them in
        /// parallel before groupListNowCnt is used. The symbols, scoringType and
        /// scoringCriteriaTable keep their defaults here.
        /// </summary>
        public FormHandWritingScoring(System.Windows.Forms.Form groupOwnerForm = null)
        {
            // Must run before any named control is touched; ucHandWritingScoring at the end of
            // this constructor would otherwise still be null.
            InitializeComponent();

            GroupImageInfoAnswer = new List<IList<SheetImageInfo>>();
            GroupImageFilePathAnswer = new List<IList<String>>();
            GroupPartRects = new List<IList<Rect>>();
            GroupRotateAngle = new List<RotateEnum>();
            GroupSecretPartRects = new List<IList<IList<Rect>>>();
            _groupStudentInfoList = new List<IList<String>>();
            _groupQuestionName = new List<String>();
            _groupScoresStr = new List<IEnumerable<string>>();
            _groupAllotment = new List<Decimal>();
            _groupAllotmentPartial = new List<Decimal>();
            _inputScoreList = new List<Decimal>();
            GroupImageInfoCorrectAnswer = new List<SheetImageInfo>();
            GroupScoringCriteriaTable = new List<DataTable>();
            scoreStringDict = new Dictionary<UcImagePanel, string>();
            tokenSource = new System.Threading.CancellationTokenSource();
            GroupScoringTagIF = new List<ScoringTagIF>();
            _groupCorrectAnswerCharacter = new List<string>();

            // When no owner is passed, groupOwnerForm stays null.
            if(groupOwnerForm != null)
            {
                this.groupOwnerForm = groupOwnerForm;
            }

            _needCreateImage = true;
            _needReCreateImage = false;
            // Same file name as the other constructor, so both modes read and write one scale
            // file.
            ScaleFilePath = System.IO.Path.Combine(ConfigControler.GetUserConfigDirectoryPath(), "HandWritingScoringImageScale2.xml");
            scaleChanged = false;
            moveMode = DigitalScoringMoveMode.Next;
            GroupScoringType = new List<ScoringTypeEnum>();
            GroupSymbolCorrect = new List<string>();
            GroupSymbolIncorrect = new List<string>();
            GroupSymbolPartial = new List<string>();
            // Subscribes this instance's handler to the child control's lost-focus event.
            ucHandWritingScoring.TextBoxLostFocus += TextBoxLostFocus;

            // timer is static, so each new window replaces the shared reference. A DispatcherTimer
            // does not tick every 8 seconds until it is started.
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(8);
            timer.Tick += Timer_Tick;
        }

        /// <summary>
        /// Used for a single question. It stores the symbols, scoring type, tag interface and
        /// criteria table that Scores needs. The criteria table can be null unless the type is
        /// pointDeduction.
        /// </summary>
        public FormHandWritingScoring(
            String symbolCorrect, 
            String symbolPartial, 
            String symbolIncorrect, 
            ScoringTypeEnum scoringType, 
            ScoringTagIF scoringTagIF,
            bool isDigiRakuQuestionnaire,
            DataTable scoringCriteriaTable = null,
            CharacterRecognitionTypeEnum characterRecognitionType = CharacterRecognitionTypeEnum.None)
        {
            InitializeComponent();
            // Writes the backing fields directly, so lblAllotment and lblAllotmentPartial are not
            // updated here.
            _allotment = 0.0m;
            _allotmentPartial = 0.0m;
            _imageInfoCorrectAnswer = null;
            // A one-element array whose only slot is null. It is fixed-size, so calling Add on it
            // throws NotSupportedException; the list has to be replaced instead.
            _imageInfoAnswers = new SheetImageInfo[1];
            StrokesFilePaths = null;
            partRects = null;
            nextAction = NextActionEnum.None;
            inkImageList = null;
            stampImageList = null;
            rotateAngle = RotateEnum.Right0;
            ucCorrectAnswer = null;

            this.symbolCorrect = symbolCorrect;
            this.symbolPartial = symbolPartial;
            this.symbolIncorrect = symbolIncorrect;
            this.scoringType = scoringType;
            this.scoringCriteriaTable = scoringCriteriaTable;
            this.scoreStringDict = new Dictionary<UcImagePanel, string>();
            this.tokenSource = new System.Threading.CancellationTokenSource();
            this.scoringTagIF = scoringTagIF;

            _needCreateImage = true;
            _needReCreateImage = false;
            ScaleFilePath = System.IO.Path.Combine(ConfigControler.GetUserConfigDirectoryPath(), "HandWritingScoringImageScale2.xml");
            scaleChanged = false;
            moveMode = DigitalScoringMoveMode.Next;
            this.isDigiRakuQuestionnaire = isDigiRakuQuestionnaire;
            // The same flag is pushed to the panel container so that the panels follow it too.
            this.ucImagePanelContainer.IsDigiRakuQuestionnaire = isDigiRakuQuestionnaire;
            this.characterRecognitionType = characterRecognitionType;

            // ABC scoring relabels the three filter boxes A, B and C, tells the scoring control,
            // and hides the allotment panel and the right-click kind label.
            if (scoringType == ScoringTypeEnum.judgeByUser_ABCScoring)
            {
                this.chkFilterCircle.Content = "A";
                this.chkFilterCross.Content = "B";
                this.chkFilterTriangle.Content = "C";
                this.ucHandWritingScoring.IsABCScoring = true;
                this.lblRightClickKind.Visibility = Visibility.Hidden;
                this.pnlAllotment.Visibility = Visibility.Hidden;
            }

            // As in the other constructor, this replaces the shared static timer and does not
            // start it.
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(8);
            timer.Tick += Timer_Tick;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        static FormHandWritingScoring()
        {
            // Runs once, before the type is first used. When the system reports right-aligned menu
            // drops and the private field exists, the field is set to false. This changes menu
            // alignment for the whole process, not only for this window.
            _menuDropAlignmentField = typeof(SystemParameters).GetField("_menuDropAlignment", BindingFlags.Static | BindingFlags.NonPublic);
            if (SystemParameters.MenuDropAlignment && _menuDropAlignmentField != null)
            {
                // The target is null because the field is static.
                _menuDropAlignmentField.SetValue(null, false);
            }
        }
    }
}
