/*
 * Builds a WPF group box that shows one or more scorers' results for a single answer area: each
 * scorer's cropped sheet image, their handwritten ink and stamp overlays, and a header with the
 * scorer name, symbols and points. The constructor picks the layout. It is either a horizontal row
 * of panels for several scorers (initializeUc_Group), a single panel (initializeUc), or
 * red-bordered correct-answer images. Entries whose user serial number is -9999999 also get a
 * UcScoringSymbol row whose ○/×/△ buttons rewrite that entry's DisplayCellValue and refresh the
 * header through updateUcImagePanelScoreForAdministrator. Ink and stamps come from cached PNGs
 * when GetFilePath finds them; otherwise they are rendered from the .isf and .stamp files to temp
 * PNGs cropped to the answer frame. One scale is shared by all panels; it is loaded from and saved
 * to a per-user XML file keyed by frame size and changed through Zoom.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.IO;
using System.Windows.Ink;
using Definition;
using QuestionSetting = Definition.QuestionSetting;
using Core;
using CommonConfirmerIF;
using DigiRakuCore;
using DigiRakuUI;
using System.Windows.Threading;

namespace DigiRakuUI {
    /// <summary>
    /// UcScoringResultForMerge.xaml の相互作用ロジック
    /// </summary>
    public partial class UcScoringResultForMerge : UserControl {
        #region publicEvents
        /// <summary>
        /// Raised from ScrollViewer_MouseDown and from the three scoring button handlers; the
        /// handlers invoke it directly with null event args and without a subscriber check, so
        /// handlers must not rely on the args.
        /// </summary>
        public event MouseButtonEventHandler Click;
        /// <summary>
        /// Forwards a mouse event to Click subscribers only when at least one is attached, so a
        /// mouse-down with no subscriber does nothing.
        /// </summary>
        private void RaiseClickEvent(MouseButtonEventArgs e)
        {
            if (Click != null)
            {
                Click(this, e);
            }
        }
        #endregion
        #region publicConstants
        /// <summary>
        /// Upper bound for the image scale; both Zoom and TransformImagePanel clamp to it, so for
        /// example 3.95 + 0.1 = 4.05 becomes 4.
        /// </summary>
        public const double MAXIMUM_IMAGESCALE_SCORINGRESULTFORMERGE = 4;
        /// <summary>
        /// Lower bound for the image scale; a stored or zoomed value below it, such as 0.05, is
        /// raised to 0.1 before any panel is transformed.
        /// </summary>
        public const double MINIMUM_IMAGESCALE_SCORINGRESULTFORMERGE = 0.1;
        /// <summary>
        /// Public step size for scale changes; Zoom itself accepts any delta and only applies the
        /// two bounds above.
        /// </summary>
        public const double IMAGE_SCALEINCREMENT_SCORINGRESULTFORMERGE = 0.1;
        #endregion
        #region privateFields
        /// <summary>
        /// Symbol-button rows, one per entry with serial -9999999, in creation order; the button
        /// handlers walk this list and use each row's position as the index into
        /// _mergeScorerInfoList.
        /// </summary>
        List<UcScoringSymbol> _ucScoringSymbolList;
        /// <summary>
        /// Panels listed here are rescaled by Zoom, redrawn by UpdateExtensionArea and updated by
        /// updateUcImagePanelScoreForAdministrator; a panel not added here (the mark-value panel in
        /// initializeUc) is left alone by all three.
        /// </summary>
        List<UcImagePanel> _ucImagePanelList;
        /// <summary>
        /// Entries shown by this control. The group and single constructors fill it. The
        /// correct-answer constructors leave it empty, which turns SetScaleToFile into a no-op for
        /// them.
        /// </summary>
        private List<MergeScorerInfo> _mergeScorerInfoList;
        /// <summary>
        /// Point arrays for the symbol rows; element 1, when present, seeds the partial-score text
        /// box.
        /// </summary>
        private List<string[]> _haitensList;
        private QuestionSetting.QuestionSettingEntity.ScoringTypeEnum _scoringType;
        /// <summary>
        /// Supplies GetGrid and getScore, used to compute the combined score for the normal scoring
        /// type.
        /// </summary>
        private CommonConfirmerIF.ScoringConfirmerIF _scoringConfirmerIF;
        /// <summary>
        /// Owner passed to CreateImage and to the stamp-load error window; the correct-answer
        /// constructors don't set it, so UpdateExtensionArea passes null there.
        /// </summary>
        private Window _parentWindow;
        /// <summary>
        /// Current scale shared by every panel; starts at 1 and is replaced by the stored value
        /// when the scale file has one for this frame size.
        /// </summary>
        private double scale = 1;
        /// <summary>
        /// Per-user XML file holding scales, read by every constructor and written by
        /// SetScaleToFile.
        /// </summary>
        private string ScaleFilePath;
        #endregion
        #region コンストラクタ
        /// <summary>
        /// Multi-scorer constructor. mergeScorerInfoList must hold at least one entry, because
        /// entry 0 supplies the frame size for the stored scale and the scorer label. For every
        /// type except normal, haitensList needs one array per entry, since initializeUc_Group
        /// indexes it by entry position.
        /// </summary>
        public UcScoringResultForMerge(List<MergeScorerInfo> mergeScorerInfoList, Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum scoringType, Window parentWindow, List<string[]> haitensList, ScoringConfirmerIF scoringConfirmerIF)
        {
            this.InitializeComponent();
            this._mergeScorerInfoList = mergeScorerInfoList;
            this._scoringType = scoringType;
            this._parentWindow = parentWindow;
            this._haitensList = haitensList;
            this._scoringConfirmerIF = scoringConfirmerIF;
            this.ScaleFilePath = System.IO.Path.Combine(ConfigControler.GetUserConfigDirectoryPath(), "HandWritingScoringImageScale2.xml");
            // The stored scale is looked up by entry 0's frame width and height in mm; when
            // GetScaleFromFile returns null the scale stays 1.
            this.scale = DigitalScoring.DigitalScoringIF.GetScaleFromFile(this.ScaleFilePath, mergeScorerInfoList[0].SheetImageInfo.Rect_mm.Width, mergeScorerInfoList[0].SheetImageInfo.Rect_mm.Height) ?? 1;
            // Runs last because it reads every field assigned above, including the scale used when
            // panels are transformed.
            this.initializeUc_Group();
        }

        /// <summary>
        /// Builds one panel per entry into a horizontal StackPanel, plus a symbol row for -9999999
        /// entries, and collects a (display text, points) tuple per entry. After the loop the
        /// header is filled. For normal scoring it comes from the combined score via
        /// updateUcImagePanelScoreForAdministrator; for the other types it comes from
        /// createScoringResultText.
        /// </summary>
        private void initializeUc_Group()
        {
            this.groupBox.Header = "";

            // Scorer label for the header; only entry 0 decides it (user name first, then "あなた"
            // for the licensed serial), and it stays empty when neither applies.
            string sum = "";

            this._ucScoringSymbolList = new List<UcScoringSymbol>();
            this._ucImagePanelList = new List<UcImagePanel>();

            System.Windows.Controls.StackPanel stackPanel = new StackPanel();
            stackPanel.Orientation = Orientation.Horizontal;
            stackPanel.HorizontalAlignment = HorizontalAlignment.Center;
            // One tuple per entry in _mergeScorerInfoList order: ("", null) for unscored,
            // otherwise the display text and its points.
            List<Tuple<string,decimal?>> scoringResultList = new List<Tuple<string,decimal?>>();
            // Shown before the try and closed in the finally, so it is closed even when building a
            // panel throws; its canvas temporarily hosts the ink canvases while strokes are
            // rendered.
            DigitalScoring.dammyWindow w = new DigitalScoring.dammyWindow();
            w.ShowDialog();
            try {
                // Read once and passed to every panel; defaults to true when neither the all-user
                // nor the user config sets it.
                bool symbolAutoSize = ConfigControler.GetAlluserConfigOrUserConfigValue<bool>("DigitalScoringSymbolAutoSize", true);

                for(int i = 0; i < _mergeScorerInfoList.Count; i++){
                    MergeScorerInfo mergeScorerInfo = _mergeScorerInfoList[i];
                    if (i == 0) {
                        if (!string.IsNullOrEmpty(mergeScorerInfo.individualCellValueItem.UserName)) {
                            sum = mergeScorerInfo.individualCellValueItem.UserName;
                        }
                        else if (mergeScorerInfo.individualCellValueItem.UserSerialNumber == Definition.License.License.GetLicense().SerialNumber) {
                            sum = "あなた";
                        }
                    }
                    Definition.Enums.RotateEnum rotateAngle;
                    // Maps the sheet's rotation in degrees to the placement enum. 90 and -270 give
                    // Left90, 270 and -90 give Right90, ±180 give Right180, and 0 gives Right0.
                    // Any other angle throws ArgumentException, which aborts the whole control.
                    switch (mergeScorerInfo.SheetImageInfo.RotateAngle)
                    {
                        case -270:
                            rotateAngle = Definition.Enums.RotateEnum.Left90;
                            break;
                        case -180:
                            rotateAngle = Definition.Enums.RotateEnum.Right180;
                            break;
                        case -90:
                            rotateAngle = Definition.Enums.RotateEnum.Right90;
                            break;
                        case 0:
                            rotateAngle = Definition.Enums.RotateEnum.Right0;
                            break;
                        case 90:
                            rotateAngle = Definition.Enums.RotateEnum.Left90;
                            break;
                        case 180:
                            rotateAngle = Definition.Enums.RotateEnum.Right180;
                            break;
                        case 270:
                            rotateAngle = Definition.Enums.RotateEnum.Right90;
                            break;
                        default:
                            throw new ArgumentException();
                    }
                    // The raw angle, not the enum, drives the layout rotation, which turns about
                    // the origin.
                    var rotateTransform = new System.Windows.Media.RotateTransform(mergeScorerInfo.SheetImageInfo.RotateAngle, 0, 0);

                    // Only these four types are accepted; any other type throws
                    // ArgumentOutOfRangeException, after the finally has closed the window.
                    switch (_scoringType) {
                        case QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.normal:
                        case QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.judgeByUser:       //ブランク_自動語句_順不同
                        case QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.numMark:
                        case QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.judgeByUser_ABCScoring:
                            string[] haitens = null;
                            // Normal scoring shares the first points array across all entries; the
                            // other types take the array at the entry's own position, so a shorter
                            // haitensList throws there.
                            switch (_scoringType)
                            {
                                case QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.normal:
                                    haitens = _haitensList[0];
                                    break;
                                default:
                                    haitens = _haitensList[i];
                                    break;
                            }

                            #region setControl
                            // A null stored row means this scorer hasn't scored the item yet.
                            if (mergeScorerInfo.individualCellValueItem.IndividualCellValueRow==null) {
                                // The -9999999 entry gets the two-row grid with image and scoring
                                // buttons even while unscored, so scoring can be entered from
                                // here.
                                if (mergeScorerInfo.individualCellValueItem.UserSerialNumber == (-9999999).ToString()) {
                                    Grid grdAdmin;
                                    createAdminControls_Group(out grdAdmin, symbolAutoSize, _scoringType, rotateAngle, rotateTransform, null, this._parentWindow, w, mergeScorerInfo, haitens);
                                    stackPanel.Children.Add(grdAdmin);
                                }
                                else {
                                    // An unscored non-admin entry gets an image only for normal
                                    // scoring; for the other types no panel is added, so
                                    // _ucImagePanelList then holds fewer panels than there are
                                    // entries.
                                    switch (_scoringType)
                                    {
                                        case QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.normal:
                                            UcImagePanel imgPanel;
                                            createUcImagePanelGroup(out imgPanel, symbolAutoSize, _scoringType, rotateAngle, rotateTransform, null, this._parentWindow, w, mergeScorerInfo);
                                            stackPanel.Children.Add(imgPanel);
                                            this._ucImagePanelList.Add(imgPanel);
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                // Unscored entries still add a placeholder so this list stays
                                // aligned with _mergeScorerInfoList.
                                scoringResultList.Add(new Tuple<string,decimal?>("", null));
                            }
                            else {
                                // Points derived from the stored cell value and the allotment,
                                // with ○, △ and × as the recognised symbols.
                                decimal? score = DigitalScoring.DigitalScoringIF.CreateCellValueToScore(mergeScorerInfo.CellValue, mergeScorerInfo.Allotment, "○", "△", "×");
                                if (mergeScorerInfo.individualCellValueItem.UserSerialNumber == (-9999999).ToString()) {
                                    Grid grdAdmin;
                                    createAdminControls_Group(out grdAdmin, symbolAutoSize, _scoringType, rotateAngle, rotateTransform, score, _parentWindow, w, mergeScorerInfo, haitens);
                                    stackPanel.Children.Add(grdAdmin);
                                }
                                else {
                                    UcImagePanel imgPanel;
                                    createUcImagePanelGroup(out imgPanel, symbolAutoSize, _scoringType, rotateAngle, rotateTransform, score, this._parentWindow, w, mergeScorerInfo);
                                    stackPanel.Children.Add(imgPanel);
                                    this._ucImagePanelList.Add(imgPanel);
                                }

                                // A partial mark is stored as "△" followed by its points; for
                                // example "△2" yields 2. The text left after removing △ must parse
                                // as a decimal or decimal.Parse throws.
                                if (mergeScorerInfo.individualCellValueItem.DisplayCellValue.Contains("△"))
                                {
                                    scoringResultList.Add(new Tuple<string,decimal?>(mergeScorerInfo.individualCellValueItem.DisplayCellValue, decimal.Parse(mergeScorerInfo.individualCellValueItem.DisplayCellValue.Replace("△", ""))));
                                }
                                else
                                {
                                    // A full mark is worth the entry's allotment and a cross 0;
                                    // any other display text throws ArgumentOutOfRangeException.
                                    switch (mergeScorerInfo.individualCellValueItem.DisplayCellValue)
                                    {
                                        case "○":
                                            scoringResultList.Add(new Tuple<string,decimal?>(mergeScorerInfo.individualCellValueItem.DisplayCellValue, mergeScorerInfo.Allotment));
                                            break;
                                        case "×":
                                            scoringResultList.Add(new Tuple<string,decimal?>(mergeScorerInfo.individualCellValueItem.DisplayCellValue, 0));
                                            break;
                                        default:
                                            throw new ArgumentOutOfRangeException();
                                    }
                                }
                            }
                            #endregion
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }finally {
                w.Close();
            }
            // The stack joins the grid only after every panel was built, so a throw in the loop
            // leaves the grid empty.
            this.grid.Children.Add(stackPanel);

            // For normal scoring every entry received a panel, so panel and result indices line
            // up; the combined score is computed only when at least one panel exists. Other types
            // build the header from the stored cell values instead.
            switch (_scoringType)
            {
                case QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.normal:
                    if (_ucImagePanelList.Count > 0)
                    {
                        updateUcImagePanelScoreForAdministrator(sum, scoringResultList);
                    }
                    break;
                default:
                    string scoringResultText;
                    createScoringResultText(out scoringResultText);
                    setGroupboxHeader(sum, scoringResultText);
                    break;
            }
        }

        /// <summary>
        /// Puts the scorer's image panel in row 0 and its symbol buttons in row 1. The panel is
        /// added to _ucImagePanelList before the symbol row is built because createUcScoringSymbol
        /// checks that list's count.
        /// </summary>
        private void createAdminControls_Group(out Grid grdAdmin, bool symbolAutoSize, Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum scoringType, Definition.Enums.RotateEnum rotateAngle, System.Windows.Media.RotateTransform rotateTransform, decimal? score, Window parentWindow, DigitalScoring.dammyWindow w, MergeScorerInfo mergeScorerInfo, string[] haitens)
        {
            grdAdmin = new Grid();
            grdAdmin.RowDefinitions.Add(new RowDefinition());
            grdAdmin.RowDefinitions.Add(new RowDefinition());

            UcImagePanel imgPanel;
            createUcImagePanelGroup(out imgPanel, symbolAutoSize, scoringType, rotateAngle, rotateTransform, score, parentWindow, w, mergeScorerInfo);
            grdAdmin.Children.Add(imgPanel);
            Grid.SetRow(imgPanel, 0);
            _ucImagePanelList.Add(imgPanel);

            UcScoringSymbol ucScoringSymbol;
            // The symbol row is bound to the panel just created, which the handlers later read for
            // the allotment.
            createUcScoringSymbol(out ucScoringSymbol, imgPanel, haitens);
            grdAdmin.Children.Add(ucScoringSymbol);
            Grid.SetRow(ucScoringSymbol, 1);
            _ucScoringSymbolList.Add(ucScoringSymbol);
        }

        /// <summary>
        /// Wires the three buttons to this control's handlers, so a click updates this control's
        /// entries and header; the row is bound to one image panel and one points array.
        /// </summary>
        private void createUcScoringSymbol(out UcScoringSymbol ucScoringSymbol, UcImagePanel ucImagePanel, string[] haitens)
        {
            ucScoringSymbol = new UcScoringSymbol(ucImagePanel, haitens);
            ucScoringSymbol.btnCorrect.Click += new System.Windows.RoutedEventHandler(this.btnCorrect_Click);
            ucScoringSymbol.btnIncorrect.Click += new System.Windows.RoutedEventHandler(this.btnIncorrect_Click);
            ucScoringSymbol.btnPartial.Click += new System.Windows.RoutedEventHandler(this.btnPartial_Click);
            // Element 1 of the points array seeds the partial-score text; a shorter array starts
            // it at "0".
            if (haitens.Length > 1) {
                ucScoringSymbol.tbxPartial.Text = haitens[1];
            }
            else {
                ucScoringSymbol.tbxPartial.Text = "0";
            }

            // The count includes the panel just added. In a normal-type group the points label is
            // hidden once more than one panel exists, e.g. the second panel gives count 2. In the
            // single layout the count is 1 and the label stays visible.
            if(_ucImagePanelList.Count > 1)
            {
                switch (_scoringType)
                {
                    case QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.normal:
                        ucScoringSymbol.lblHaiten.Visibility = System.Windows.Visibility.Hidden;
                        break;
                }
            }
        }
        #endregion

        /// <summary>
        /// Single-scorer constructor: wraps the entry and points array in one-element lists so
        /// shared members that read index 0 keep working, then lays it out with initializeUc.
        /// </summary>
        public UcScoringResultForMerge(MergeScorerInfo mergeScorerInfo, Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum scoringType, Window parentWindow, string[] haitens, ScoringConfirmerIF scoringConfirmerIF)
        {
            this.InitializeComponent();
            this._mergeScorerInfoList = new List<MergeScorerInfo>();
            this._mergeScorerInfoList.Add(mergeScorerInfo);
            this._scoringType = scoringType;
            this._parentWindow = parentWindow;
            this._haitensList = new List<string[]>();
            this._haitensList.Add(haitens);
            this._scoringConfirmerIF = scoringConfirmerIF;

            this.ScaleFilePath = System.IO.Path.Combine(ConfigControler.GetUserConfigDirectoryPath(), "HandWritingScoringImageScale2.xml");
            // Same scale lookup as the group constructor, keyed by this entry's frame size.
            this.scale = DigitalScoring.DigitalScoringIF.GetScaleFromFile(this.ScaleFilePath, mergeScorerInfo.SheetImageInfo.Rect_mm.Width, mergeScorerInfo.SheetImageInfo.Rect_mm.Height) ?? 1;
            this.initializeUc();
        }

        /// <summary>
        /// Lays out one scorer's result directly in the grid, choosing by scoring type. Normal,
        /// numMark and ABC get an image, plus a symbol row for the -9999999 entry. judgeByUser gets
        /// an image with the written content in the header. Every other type gets an image with the
        /// mark value.
        /// </summary>
        private void initializeUc()
        {
            this.groupBox.Header = "";

            this._ucScoringSymbolList = new List<UcScoringSymbol>();
            this._ucImagePanelList = new List<UcImagePanel>();

            // Scorer label precedence: the -9999999 serial gets "自分", then the user name, then
            // "あなた" for the licensed serial; otherwise it stays empty.
            string sun = "";
            if (_mergeScorerInfoList[0].individualCellValueItem.UserSerialNumber == (-9999999).ToString()) {
                sun = "自分";
            }
            else if (!string.IsNullOrEmpty(_mergeScorerInfoList[0].individualCellValueItem.UserName)) {
                sun = _mergeScorerInfoList[0].individualCellValueItem.UserName;
            }
            else if(_mergeScorerInfoList[0].individualCellValueItem.UserSerialNumber == Definition.License.License.GetLicense().SerialNumber) {
                sun = "あなた";
            }

            // Same show-before-try, close-in-finally handling as the group layout, since stroke
            // rendering uses this window's canvas.
            DigitalScoring.dammyWindow w = new DigitalScoring.dammyWindow();
            w.ShowDialog();
            try {
                bool symbolAutoSize = ConfigControler.GetAlluserConfigOrUserConfigValue<bool>("DigitalScoringSymbolAutoSize", true);
                Definition.Enums.RotateEnum rotateAngle;
                // Same degree-to-enum mapping as the group layout; unlisted angles throw.
                switch (_mergeScorerInfoList[0].SheetImageInfo.RotateAngle)
                {
                    case -270:
                        rotateAngle = Definition.Enums.RotateEnum.Left90;
                        break;
                    case -180:
                        rotateAngle = Definition.Enums.RotateEnum.Right180;
                        break;
                    case -90:
                        rotateAngle = Definition.Enums.RotateEnum.Right90;
                        break;
                    case 0:
                        rotateAngle = Definition.Enums.RotateEnum.Right0;
                        break;
                    case 90:
                        rotateAngle = Definition.Enums.RotateEnum.Left90;
                        break;
                    case 180:
                        rotateAngle = Definition.Enums.RotateEnum.Right180;
                        break;
                    case 270:
                        rotateAngle = Definition.Enums.RotateEnum.Right90;
                        break;
                    default:
                        throw new ArgumentException();
                }
                RotateTransform rotateTransform = new System.Windows.Media.RotateTransform(_mergeScorerInfoList[0].SheetImageInfo.RotateAngle, 0, 0);

                // Unlike the group layout, judgeByUser is handled separately below and unknown
                // types fall to the mark-value branch instead of throwing.
                switch (_scoringType) {
                    case QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.normal:
                    case QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.numMark:
                    case QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.judgeByUser_ABCScoring:
                        #region setControl
                        // Unscored: the header reads "（未採点）" and only the -9999999 entry gets an
                        // image and symbol buttons.
                        if (_mergeScorerInfoList[0].individualCellValueItem.IndividualCellValueRow == null) {
                            this.setGroupboxHeader(sun, "（未採点）");
                            if (_mergeScorerInfoList[0].individualCellValueItem.UserSerialNumber == (-9999999).ToString()) {
                                UcImagePanel imgPanel;
                                createUcImagePanel(out imgPanel, symbolAutoSize, _scoringType, rotateAngle, rotateTransform, null, this._parentWindow, w, this._mergeScorerInfoList[0]);
                                this.grid.Children.Add(imgPanel);
                                this._ucImagePanelList.Add(imgPanel);

                                // Two rows; the image panel, with no row set, stays in row 0 and
                                // the symbol row goes to row 1.
                                this.grid.RowDefinitions.Add(new RowDefinition());
                                this.grid.RowDefinitions.Add(new RowDefinition());

                                UcScoringSymbol ucScoringSymbol;
                                createUcScoringSymbol(out ucScoringSymbol, imgPanel, _haitensList[0]);
                                this.grid.Children.Add(ucScoringSymbol);
                                Grid.SetRow(ucScoringSymbol, 1);
                                _ucScoringSymbolList.Add(ucScoringSymbol);
                            }
                            //採点者が自分以外の未採点は値をつけない
                        }
                        else {
                            // Points derived from the stored cell value and allotment, shared by
                            // the header and the panel.
                            decimal? score = DigitalScoring.DigitalScoringIF.CreateCellValueToScore(this._mergeScorerInfoList[0].CellValue, this._mergeScorerInfoList[0].Allotment, "○", "△", "×");
                            if (_mergeScorerInfoList[0].individualCellValueItem.UserSerialNumber == (-9999999).ToString()) {
                                UcImagePanel imgPanel;
                                createUcImagePanel(out imgPanel, symbolAutoSize, _scoringType, rotateAngle, rotateTransform, score, this._parentWindow, w, this._mergeScorerInfoList[0]);
                                this.grid.Children.Add(imgPanel);
                                this._ucImagePanelList.Add(imgPanel);

                                this.grid.RowDefinitions.Add(new RowDefinition());
                                this.grid.RowDefinitions.Add(new RowDefinition());

                                UcScoringSymbol ucScoringSymbol;
                                createUcScoringSymbol(out ucScoringSymbol, imgPanel, _haitensList[0]);
                                this.grid.Children.Add(ucScoringSymbol);
                                Grid.SetRow(ucScoringSymbol, 1);
                                _ucScoringSymbolList.Add(ucScoringSymbol);

                                // Header joins the panel's symbol text with the derived points in
                                // brackets; a null score prints nothing inside the brackets except
                                // "点".
                                this.setGroupboxHeader(sun, imgPanel.getSymbolValueStr() + "[" + score.ToString() + "点]");

                            }
                            else {
                                UcImagePanel imgPanel;
                                createUcImagePanel(out imgPanel, symbolAutoSize, _scoringType, rotateAngle, rotateTransform, score, this._parentWindow, w, this._mergeScorerInfoList[0]);
                                this.grid.Children.Add(imgPanel);
                                this._ucImagePanelList.Add(imgPanel);

                                // Non-admin entries get the same header but no buttons, so their
                                // result can't be changed here.
                                this.setGroupboxHeader(sun, imgPanel.getSymbolValueStr() + "[" + score.ToString() + "点]");
                            }
                        }
                        #endregion
                        break;
                    case QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.judgeByUser:
                        this.groupBox.Header += "採点者：";
                        this.groupBox.Header += sun;
                        this.groupBox.Header += "　";
                        this.groupBox.Header += "記述内容：";
                        this.groupBox.Header += this._mergeScorerInfoList[0].individualCellValueItem.CellValue;

                        // Written-content panel: no auto-size symbols, no score and no ink or
                        // stamp overlays, only the scaled sheet image.
                        UcImagePanel imgPanel1 = new UcImagePanel(false, "");
                        imgPanel1.LayoutTransform = rotateTransform;
                        imgPanel1.RotateAngle = rotateAngle;
                        imgPanel1.Allotment = this._mergeScorerInfoList[0].Allotment;
                        imgPanel1.Score = null;
                        imgPanel1.ImageInfo = this._mergeScorerInfoList[0].SheetImageInfo;
                        imgPanel1.CreateImage(this._parentWindow, 0);
                        TransformImagePanel(imgPanel1, scale);

                        grid.Children.Add(imgPanel1);
                        this._ucImagePanelList.Add(imgPanel1);
                        break;
                    // Remaining types show the mark value in the header. This panel is drawn at
                    // its natural size without calling TransformImagePanel, and since it is not
                    // added to _ucImagePanelList, Zoom and UpdateExtensionArea never touch it.
                    default:
                        {
                            this.groupBox.Header += "採点者：";
                            this.groupBox.Header += sun;
                            this.groupBox.Header += "　";
                            this.groupBox.Header += "マーク値：";
                            this.groupBox.Header += this._mergeScorerInfoList[0].individualCellValueItem.CellValue;
                            UcImagePanel imgPanel = new UcImagePanel(symbolAutoSize, "");
                            imgPanel.LayoutTransform = rotateTransform;
                            imgPanel.RotateAngle = rotateAngle;
                            imgPanel.Allotment = this._mergeScorerInfoList[0].Allotment;
                            imgPanel.Score = null;
                            imgPanel.ImageInfo = this._mergeScorerInfoList[0].SheetImageInfo;
                            // The extension area is set to 0 on the entry's SheetImageInfo object
                            // itself, before CreateImage draws it.
                            imgPanel.ImageInfo.SetExtensionArea(0);
                            imgPanel.CreateImage(this._parentWindow, 0);
                            grid.Children.Add(imgPanel);
                        }
                        break;
                }
            }finally {
                w.Close();
            }
        }

        /// <summary>
        /// Builds a single-layout image panel. Symbol and score corners follow the rotation, then
        /// the sheet crop is drawn and scaled. If the entry has a stroke file, ink and stamp
        /// overlays are added as child images, each from a cached PNG when GetFilePath finds one,
        /// otherwise rendered to temp PNGs.
        /// </summary>
        private void createUcImagePanel(out UcImagePanel ucImagePanel, bool symbolAutoSize, Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum scoringType, Definition.Enums.RotateEnum rotateAngle, System.Windows.Media.RotateTransform rotateTransform, decimal? score, Window parentWindow, DigitalScoring.dammyWindow w, MergeScorerInfo mergeScorerInfo)
        {
            ucImagePanel = new UcImagePanel(symbolAutoSize, "");

            #region
            // ABC scoring flags the panel so its score is shown as text set below.
            if(QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.judgeByUser_ABCScoring == scoringType)
            {
                ucImagePanel.IsABCScoring = true;
            }
            #endregion

            // Each rotation gets its own symbol and score corner pair; for Right0 the symbol sits
            // top-left and the score bottom-left. An enum value outside the four listed throws
            // ArgumentException.
            switch (rotateAngle)
            {
                case Definition.Enums.RotateEnum.Right0:
                    ucImagePanel.SymbolHorizontalAlignment = HorizontalAlignment.Left;
                    ucImagePanel.SymbolVerticalAlignment = VerticalAlignment.Top;
                    ucImagePanel.ScoreHorizontalAlignment = HorizontalAlignment.Left;
                    ucImagePanel.ScoreVerticalAlignment = VerticalAlignment.Bottom;
                    break;
                case Definition.Enums.RotateEnum.Left90:
                    ucImagePanel.SymbolHorizontalAlignment = HorizontalAlignment.Right;
                    ucImagePanel.SymbolVerticalAlignment = VerticalAlignment.Top;
                    ucImagePanel.ScoreHorizontalAlignment = HorizontalAlignment.Left;
                    ucImagePanel.ScoreVerticalAlignment = VerticalAlignment.Top;
                    break;
                case Definition.Enums.RotateEnum.Right90:
                    ucImagePanel.SymbolHorizontalAlignment = HorizontalAlignment.Left;
                    ucImagePanel.SymbolVerticalAlignment = VerticalAlignment.Bottom;
                    ucImagePanel.ScoreHorizontalAlignment = HorizontalAlignment.Right;
                    ucImagePanel.ScoreVerticalAlignment = VerticalAlignment.Bottom;
                    break;
                case Definition.Enums.RotateEnum.Right180:
                    ucImagePanel.SymbolHorizontalAlignment = HorizontalAlignment.Right;
                    ucImagePanel.SymbolVerticalAlignment = VerticalAlignment.Bottom;
                    ucImagePanel.ScoreHorizontalAlignment = HorizontalAlignment.Right;
                    ucImagePanel.ScoreVerticalAlignment = VerticalAlignment.Top;
                    break;
                default:
                    throw new ArgumentException();
            }
            // Fixed 18-point font for both symbol and score in this layout.
            ucImagePanel.SymbolFontSize = 18;
            ucImagePanel.ScoreFontSize = 18;
            ucImagePanel.LayoutTransform = rotateTransform;
            ucImagePanel.RotateAngle = rotateAngle;
            ucImagePanel.Allotment = mergeScorerInfo.Allotment;
            ucImagePanel.Score = score;

            // In ABC scoring the score text is the raw cell value instead of a number.
            switch (scoringType)
            {
                case QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.judgeByUser_ABCScoring:
                    ucImagePanel.ScoreStr = mergeScorerInfo.CellValue;
                    break;
                default:
                    break;
            }
            ucImagePanel.ImageInfo = mergeScorerInfo.SheetImageInfo;
            // The image is created first and then scaled with the control's current scale.
            ucImagePanel.CreateImage(parentWindow, 0);
            TransformImagePanel(ucImagePanel, scale);

            // Without a stroke file path the panel shows only the sheet image and no overlays.
            if(!string.IsNullOrEmpty(mergeScorerInfo.StrokeFilePath))
            {
                string safetyName = Normalization.ToSafetyName(mergeScorerInfo.QuestionName);
                // Cached ink image name: ".isf" is replaced by "_" plus the safe question name, so
                // "q1.isf" with safe name "Q1" becomes "q1_Q1.png".
                string imagePath = mergeScorerInfo.StrokeFilePath.Replace(".isf", "_" + safetyName + ".png");

                // An empty result means no cached image was found and selects the render path
                // below.
                imagePath = DigitalScoring.InkImagePathGetterIF.GetFilePath(imagePath);
                if (!string.IsNullOrEmpty(imagePath))
                {
                    // A null bitmap adds no child, leaving the panel without ink.
                    BitmapSource bitmapSource = ImageControler.GetImageSouceNotLock(imagePath);
                    if (bitmapSource != null) {
                        Image childImage;
                        ucImagePanel.AddChildElement(bitmapSource, out childImage);
                    }
                    bitmapSource = null;
                }
                else
                {
                    // Render path: the .isf strokes are loaded into an InkAndStampCanvas hosted on
                    // the window's canvas, which the finally clears again.
                    string path = DigitalScoring.InkImagePathGetterIF.GetFilePath(mergeScorerInfo.StrokeFilePath);
                    if (!string.IsNullOrEmpty(path))
                    {
                        try
                        {
                            //仮想Canvasにセット&描画
                            DigiRakuCore.InkAndStampCanvas inkCanvas = new DigiRakuCore.InkAndStampCanvas();
                            // FileMode.Open throws when the resolved file is missing; the finally
                            // still clears the canvas before the exception leaves.
                            using (System.IO.FileStream fs = new FileStream(path, FileMode.Open))
                            {
                                StrokeCollection sc = new StrokeCollection(fs);
                                inkCanvas.Strokes = sc;
                            }
                            w.canvas.Children.Add(inkCanvas);

                            //一時ファイルのパスを生成
                            string directoryPath = System.IO.Path.GetDirectoryName(mergeScorerInfo.StrokeFilePath);
                            // Output is produced only when the stroke file's directory exists;
                            // otherwise no ink overlay is added.
                            if (Directory.Exists(directoryPath))
                            {
                                DigitalScoring.InkImagePathGetterIF path_getter = new DigitalScoring.InkImagePathGetterIF(directoryPath);
                                StrokeCollection temp = inkCanvas.Strokes;
                                string filePath = path_getter.CreateTempFilePath(System.IO.Path.GetFileName(mergeScorerInfo.StrokeFilePath));
                                // The strokes are first saved unchanged to the temp .isf path.
                                using (FileStream fs = new FileStream(filePath, FileMode.Create))
                                {
                                    temp.Save(fs);
                                }

                                // The frame grown by ExtensionArea_mm on every side is used when
                                // it still fits. For example, frame (20, 30, 100×40) mm with a 5
                                // mm extension on a 210×297 sheet gives 15 > 0, 25 > 0, 110 < 210
                                // and 50 < 297, so the crop is (15, 25, 110×50) mm. Otherwise the
                                // bare frame is used. Both convert to pixels at 96 dpi.
                                Rect rect = new Rect();

                                //イメージ用紙の用紙枠とデータが入っている場合
                                if (mergeScorerInfo.SheetImageInfo.Rect_mm.X - mergeScorerInfo.SheetImageInfo.ExtensionArea_mm > 0 &&
                                    mergeScorerInfo.SheetImageInfo.Rect_mm.Y - mergeScorerInfo.SheetImageInfo.ExtensionArea_mm > 0 &&
                                    mergeScorerInfo.SheetImageInfo.Rect_mm.Width + mergeScorerInfo.SheetImageInfo.ExtensionArea_mm * 2 < mergeScorerInfo.SheetImageInfo.Width &&
                                    mergeScorerInfo.SheetImageInfo.Rect_mm.Height + mergeScorerInfo.SheetImageInfo.ExtensionArea_mm * 2 < mergeScorerInfo.SheetImageInfo.Height)
                                {
                                    rect.X = ImageControler.ConvertMillimeterToPixel(mergeScorerInfo.SheetImageInfo.Rect_mm.X - mergeScorerInfo.SheetImageInfo.ExtensionArea_mm, 96);
                                    rect.Y = ImageControler.ConvertMillimeterToPixel(mergeScorerInfo.SheetImageInfo.Rect_mm.Y - mergeScorerInfo.SheetImageInfo.ExtensionArea_mm, 96);
                                    rect.Width = ImageControler.ConvertMillimeterToPixel(mergeScorerInfo.SheetImageInfo.Rect_mm.Width + mergeScorerInfo.SheetImageInfo.ExtensionArea_mm * 2, 96);
                                    rect.Height = ImageControler.ConvertMillimeterToPixel(mergeScorerInfo.SheetImageInfo.Rect_mm.Height + mergeScorerInfo.SheetImageInfo.ExtensionArea_mm * 2, 96);
                                }
                                //イメージ用紙の用紙枠しかない場合もしくはデータがない場合
                                else
                                {
                                    rect.X = ImageControler.ConvertMillimeterToPixel(mergeScorerInfo.SheetImageInfo.Rect_mm.X, 96);
                                    rect.Y = ImageControler.ConvertMillimeterToPixel(mergeScorerInfo.SheetImageInfo.Rect_mm.Y, 96);
                                    rect.Width = ImageControler.ConvertMillimeterToPixel(mergeScorerInfo.SheetImageInfo.Rect_mm.Width, 96);
                                    rect.Height = ImageControler.ConvertMillimeterToPixel(mergeScorerInfo.SheetImageInfo.Rect_mm.Height, 96);
                                }

                                // The static createStroke flag is cleared before rendering and
                                // read afterwards; only when SaveStrokeToStream sets it is the PNG
                                // loaded, so a render without strokes adds no overlay.
                                Core.InkControler.createStroke = false;
                                // Strokes are shifted by minus the crop origin so the crop's
                                // top-left lands at (0,0) in an image of crop size.
                                Core.InkControler.MoveStrokes(temp, rect.X * -1, rect.Y * -1);
                                // The PNG sits next to the temp .isf, named the same way as the
                                // cached image, e.g. "…_Q1.png".
                                using (FileStream fs = new FileStream(filePath.Replace(".isf", "_" + safetyName + ".png"), FileMode.Create))
                                {
                                    Core.InkControler.SaveStrokeToStream(fs, temp, (int)rect.Width, (int)rect.Height, 96, 96, Core.InkControler.ImageFormatEnum.png);
                                }
                                if (Core.InkControler.createStroke)
                                {
                                    BitmapSource bitmapSource = ImageControler.GetImageSouceNotLock(filePath.Replace(".isf", "_" + safetyName + ".png"));
                                    Image strokeImage;
                                    ucImagePanel.AddChildElement(bitmapSource, out strokeImage);
                                    bitmapSource = null;
                                }
                                // Clearing the strokes and the collect, wait-for-finalizers,
                                // collect sequence releases rendering memory before the next panel
                                // is built.
                                temp.Clear();

                                GC.Collect();
                                GC.WaitForPendingFinalizers();
                                GC.Collect();
                            }
                        }
                        finally
                        {
                            w.canvas.Children.Clear();
                        }
                    }
                }

                //①stampファイルへのパスを作成
                string stampFilePath = mergeScorerInfo.StrokeFilePath.Replace(".isf", "_" + safetyName + "_stamp.png");
                // Stamp overlay: a cached "<stroke>_<safe>_stamp.png", e.g. "q1_Q1_stamp.png", is
                // used directly when GetFilePath resolves it.
                stampFilePath = DigitalScoring.InkImagePathGetterIF.GetFilePath(stampFilePath);
                if (!string.IsNullOrEmpty(stampFilePath))
                {
                    BitmapSource bitmapSource = ImageControler.GetImageSouceNotLock(stampFilePath);
                    Image stampFileImage;
                    ucImagePanel.AddChildElement(bitmapSource, out stampFileImage);
                }
                else
                {
                    //stampファイルのパスを生成
                    string stampPath = DigitalScoring.InkImagePathGetterIF.GetFilePath(mergeScorerInfo.StrokeFilePath.Replace(".isf", ".stamp"));
                    // Otherwise the ".stamp" file beside the stroke file is rendered when it
                    // resolves; with neither, the panel gets no stamp overlay.
                    if (!string.IsNullOrEmpty(stampPath))
                    {
                        DigiRakuCore.InkAndStampCanvas inkCanvas = new DigiRakuCore.InkAndStampCanvas();
                        // Stamps are rotated by the rotation enum's numeric value cast to double.
                        inkCanvas.StampRotateAngle = (double)rotateAngle;

                        // Stamps are loaded only when the file exists; load errors are reported
                        // inside textStampLoad and rendering continues with whatever loaded.
                        if (System.IO.File.Exists(stampPath))
                        {
                            //23' 5/27 新ライブラリに移行で読み込み部分が別になっているので集約された方を呼ぶ
                            textStampLoad(inkCanvas, stampPath, parentWindow);
                        }

                        //ストロークファイルが格納されているフォルダのパスを取得する。
                        string directoryPath = System.IO.Path.GetDirectoryName(mergeScorerInfo.StrokeFilePath);
                        // The PNG is written only when the stroke directory exists, as in the ink
                        // path.
                        if (Directory.Exists(directoryPath))
                        {
                            DigitalScoring.InkImagePathGetterIF path_getter = new DigitalScoring.InkImagePathGetterIF(directoryPath);
                            StrokeCollection temp = inkCanvas.Strokes;
                            string filePath = path_getter.CreateTempFilePath(System.IO.Path.GetFileName(mergeScorerInfo.StrokeFilePath));

                            // Same crop rule as the ink path: the extended frame when it fits,
                            // otherwise the bare frame.
                            Rect rect = new Rect();

                            //イメージ用紙の用紙枠とデータが入っている場合
                            if (mergeScorerInfo.SheetImageInfo.Rect_mm.X - mergeScorerInfo.SheetImageInfo.ExtensionArea_mm > 0 &&
                                mergeScorerInfo.SheetImageInfo.Rect_mm.Y - mergeScorerInfo.SheetImageInfo.ExtensionArea_mm > 0 &&
                                mergeScorerInfo.SheetImageInfo.Rect_mm.Width + mergeScorerInfo.SheetImageInfo.ExtensionArea_mm * 2 < mergeScorerInfo.SheetImageInfo.Width &&
                                mergeScorerInfo.SheetImageInfo.Rect_mm.Height + mergeScorerInfo.SheetImageInfo.ExtensionArea_mm * 2 < mergeScorerInfo.SheetImageInfo.Height)
                            {
                                rect.X = ImageControler.ConvertMillimeterToPixel(mergeScorerInfo.SheetImageInfo.Rect_mm.X - mergeScorerInfo.SheetImageInfo.ExtensionArea_mm, 96);
                                rect.Y = ImageControler.ConvertMillimeterToPixel(mergeScorerInfo.SheetImageInfo.Rect_mm.Y - mergeScorerInfo.SheetImageInfo.ExtensionArea_mm, 96);
                                rect.Width = ImageControler.ConvertMillimeterToPixel(mergeScorerInfo.SheetImageInfo.Rect_mm.Width + mergeScorerInfo.SheetImageInfo.ExtensionArea_mm * 2, 96);
                                rect.Height = ImageControler.ConvertMillimeterToPixel(mergeScorerInfo.SheetImageInfo.Rect_mm.Height + mergeScorerInfo.SheetImageInfo.ExtensionArea_mm * 2, 96);
                            }
                            //イメージ用紙の用紙枠しかない場合もしくはデータがない場合
                            else
                            {
                                rect.X = ImageControler.ConvertMillimeterToPixel(mergeScorerInfo.SheetImageInfo.Rect_mm.X, 96);
                                rect.Y = ImageControler.ConvertMillimeterToPixel(mergeScorerInfo.SheetImageInfo.Rect_mm.Y, 96);
                                rect.Width = ImageControler.ConvertMillimeterToPixel(mergeScorerInfo.SheetImageInfo.Rect_mm.Width, 96);
                                rect.Height = ImageControler.ConvertMillimeterToPixel(mergeScorerInfo.SheetImageInfo.Rect_mm.Height, 96);
                            }

                            int imageWidth;
                            int imageHeight;
                            float imageHorizontalResolution;
                            float imageVerticalResolution;
                            // The canvas is laid out at the pixel size of the sheet image file, so
                            // stamp coordinates map onto the whole sheet before cropping.
                            ImageControler.GetImageProperty(mergeScorerInfo.SheetImageInfo.FilePath, out imageWidth, out imageHeight, out imageHorizontalResolution, out imageVerticalResolution);
                            Size size = new Size(imageWidth, imageHeight);
                            inkCanvas.Measure(size);
                            inkCanvas.Arrange(new Rect(size));
                            // A transparent background leaves only the stamps opaque in the
                            // overlay.
                            inkCanvas.Background = new SolidColorBrush(Colors.Transparent);
                            inkCanvas.UpdateLayout();

                            // Rendered at 96 dpi in Pbgra32, matching the 96-dpi crop rectangle
                            // computed above.
                            RenderTargetBitmap bitmap = new RenderTargetBitmap((int)size.Width, (int)size.Height, 96d, 96d, PixelFormats.Pbgra32);
                            bitmap.Render(inkCanvas);

                            // Crop rectangle is the pixel rect truncated to integers.
                            Int32Rect cropArea = new Int32Rect((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height);
                            CroppedBitmap croppedBitmap = new CroppedBitmap(bitmap, cropArea);
                            BitmapEncoder encoder = new PngBitmapEncoder();
                            encoder.Frames.Add(BitmapFrame.Create(croppedBitmap));
                            // Saved next to the temp .isf path with ".isf" replaced by
                            // "_<safe>_stamp.png", then reloaded as the overlay image.
                            using (FileStream fs = new FileStream(filePath.Replace(".isf", "_" + safetyName + "_stamp.png"), FileMode.Create))
                            {
                                encoder.Save(fs);
                                fs.Close();
                            }
                            //stampファイルの画像をセットする
                            BitmapSource source = ImageControler.GetImageSouceNotLock(filePath.Replace(".isf", "_" + safetyName + "_stamp.png"));
                            Image stampImage;
                            ucImagePanel.AddChildElement(source, out stampImage);
                            // The bitmap and references are dropped and memory collected, as in
                            // the ink path.
                            bitmap.Clear();
                            source = null;
                            inkCanvas = null;
                            encoder = null;
                            stampImage = null;
                            croppedBitmap = null;

                            GC.Collect();
                            GC.WaitForPendingFinalizers();
                            GC.Collect();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads text stamps into the canvas. An AggregateStampLoadException is logged under a Log
        /// folder and shown to the user, then the method returns normally so the caller renders
        /// whatever did load; other exceptions propagate.
        /// </summary>
        private static void textStampLoad(DigiRakuCore.InkAndStampCanvas inkCanvas, string stampPath, Window parentWindow)
        {
            try
            {
                inkCanvas.TextStampLoad(stampPath, true, null);
            } catch(DigiRakuCore.AggregateStampLoadException ex)
            {
                // The log folder sits under the configured save root, e.g. "<root>/Log"; when the
                // setting is null or the folder doesn't exist the desktop is used instead.
                string saveDirectory = Core.ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", "");
                if (saveDirectory == null || !System.IO.Directory.Exists(saveDirectory))
                {
                    saveDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                saveDirectory = System.IO.Path.Combine(saveDirectory, "Log");
                Core.OutputException.OutputExceptionFile(ex, saveDirectory, true);

                // The error window shows the full exception text under the application's display
                // name.
                Core.Forms.ErrorMessageWindow.Show(parentWindow, Core.ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""), "コメントの読み込みに失敗しました", ex.ToString());
            }
        }

        /// <summary>
        /// Group variant of createUcImagePanel. It flags the panel as part of a group, and for
        /// normal scoring it shows points only on entry 0's panel. Its stamp render path calls
        /// textStampLoad without the existence check. It also derives the temp PNG path from the
        /// stamp file path instead of the stroke directory.
        /// </summary>
        private void createUcImagePanelGroup(out UcImagePanel ucImagePanel, bool symbolAutoSize, Definition.QuestionSetting.QuestionSettingEntity.ScoringTypeEnum scoringType, Definition.Enums.RotateEnum rotateAngle, System.Windows.Media.RotateTransform rotateTransform, decimal? score, Window parentWindow, DigitalScoring.dammyWindow w, MergeScorerInfo mergeScorerInfo)
        {
            ucImagePanel = new UcImagePanel(symbolAutoSize, "");

            #region
            if (QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.judgeByUser_ABCScoring == scoringType)
            {
                ucImagePanel.IsABCScoring = true;
            }
            #endregion

            // Set before the rotation-dependent placement, like the ABC flag.
            ucImagePanel.IsGroup = true;

            // Same corner placement per rotation as the single layout; unlisted enum values throw.
            switch (rotateAngle)
            {
                case Definition.Enums.RotateEnum.Right0:
                    ucImagePanel.SymbolHorizontalAlignment = HorizontalAlignment.Left;
                    ucImagePanel.SymbolVerticalAlignment = VerticalAlignment.Top;
                    ucImagePanel.ScoreHorizontalAlignment = HorizontalAlignment.Left;
                    ucImagePanel.ScoreVerticalAlignment = VerticalAlignment.Bottom;
                    break;
                case Definition.Enums.RotateEnum.Left90:
                    ucImagePanel.SymbolHorizontalAlignment = HorizontalAlignment.Right;
                    ucImagePanel.SymbolVerticalAlignment = VerticalAlignment.Top;
                    ucImagePanel.ScoreHorizontalAlignment = HorizontalAlignment.Left;
                    ucImagePanel.ScoreVerticalAlignment = VerticalAlignment.Top;
                    break;
                case Definition.Enums.RotateEnum.Right90:
                    ucImagePanel.SymbolHorizontalAlignment = HorizontalAlignment.Left;
                    ucImagePanel.SymbolVerticalAlignment = VerticalAlignment.Bottom;
                    ucImagePanel.ScoreHorizontalAlignment = HorizontalAlignment.Right;
                    ucImagePanel.ScoreVerticalAlignment = VerticalAlignment.Bottom;
                    break;
                case Definition.Enums.RotateEnum.Right180:
                    ucImagePanel.SymbolHorizontalAlignment = HorizontalAlignment.Right;
                    ucImagePanel.SymbolVerticalAlignment = VerticalAlignment.Bottom;
                    ucImagePanel.ScoreHorizontalAlignment = HorizontalAlignment.Right;
                    ucImagePanel.ScoreVerticalAlignment = VerticalAlignment.Top;
                    break;
                default:
                    throw new ArgumentException();
            }
            ucImagePanel.SymbolFontSize = 18;
            ucImagePanel.ScoreFontSize = 18;
            ucImagePanel.LayoutTransform = rotateTransform;
            ucImagePanel.RotateAngle = rotateAngle;
            ucImagePanel.Allotment = mergeScorerInfo.Allotment;
            switch (scoringType) {
                case QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.normal:
                    // Position in _mergeScorerInfoList decides: entry 0 shows displayScore and its
                    // symbol. Later entries keep their own score and symbol but hide the score, so
                    // a group shows one point figure.
                    if (_mergeScorerInfoList.IndexOf(mergeScorerInfo) == 0) {
                        ucImagePanel.Score = mergeScorerInfo.displayScore;
                        ucImagePanel.setSymbolValue(mergeScorerInfo.CellValue);
                    }
                    else {
                        ucImagePanel.Score = score;
                        ucImagePanel.setSymbolValue(mergeScorerInfo.CellValue);
                        ucImagePanel.isVisibleScore = false;
                    }
                    break;
                case QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.judgeByUser_ABCScoring:
                    // ABC scoring shows the raw cell value as score text; other non-normal types
                    // get the numeric score.
                    ucImagePanel.ScoreStr = mergeScorerInfo.CellValue;
                    break;
                default:
                    ucImagePanel.Score = score;
                    break;
            }
            ucImagePanel.ImageInfo = mergeScorerInfo.SheetImageInfo;
            ucImagePanel.CreateImage(parentWindow, 0);
            // Scaled with the shared scale before overlays are added.
            TransformImagePanel(ucImagePanel, scale);

            if (!string.IsNullOrEmpty(mergeScorerInfo.StrokeFilePath))
            {
                string safetyName = Normalization.ToSafetyName(mergeScorerInfo.QuestionName);
                string imagePath = mergeScorerInfo.StrokeFilePath.Replace(".isf", "_" + safetyName + ".png");

                // Same cached ink lookup as the single layout, e.g. "q1.isf" with safe name "Q1" →
                // "q1_Q1.png".
                imagePath = DigitalScoring.InkImagePathGetterIF.GetFilePath(imagePath);
                if (!string.IsNullOrEmpty(imagePath))
                {
                    BitmapSource bitmapSource = ImageControler.GetImageSouceNotLock(imagePath);
                    if (bitmapSource != null) {
                        Image childImage;
                        ucImagePanel.AddChildElement(bitmapSource, out childImage);
                    }
                    bitmapSource = null;
                }
                else
                {
                    string path = DigitalScoring.InkImagePathGetterIF.GetFilePath(mergeScorerInfo.StrokeFilePath);
                    // Render path as in createUcImagePanel: load the .isf, host it on the window's
                    // canvas, save a temp copy, shift by the crop origin and render a crop-sized
                    // PNG.
                    if (!string.IsNullOrEmpty(path) && !string.IsNullOrEmpty(path))
                    {
                        try
                        {
                            //仮想Canvasにセット&描画
                            DigiRakuCore.InkAndStampCanvas inkCanvas = new DigiRakuCore.InkAndStampCanvas();
                            using (System.IO.FileStream fs = new FileStream(path, FileMode.Open))
                            {
                                StrokeCollection sc = new StrokeCollection(fs);
                                inkCanvas.Strokes = sc;
                            }
                            w.canvas.Children.Add(inkCanvas);

                            //一時ファイルのパスを生成
                            string directoryPath = System.IO.Path.GetDirectoryName(mergeScorerInfo.StrokeFilePath);
                            if (Directory.Exists(directoryPath))
                            {
                                DigitalScoring.InkImagePathGetterIF path_getter = new DigitalScoring.InkImagePathGetterIF(directoryPath);
                                StrokeCollection temp = inkCanvas.Strokes;
                                string filePath = path_getter.CreateTempFilePath(System.IO.Path.GetFileName(mergeScorerInfo.StrokeFilePath));
                                using (FileStream fs = new FileStream(filePath, FileMode.Create))
                                {
                                    temp.Save(fs);
                                }

                                // Crop rule: the extended frame when it fits inside the sheet on
                                // the four compared sides, otherwise the bare frame, both at 96
                                // dpi.
                                Rect rect = new Rect();

                                //イメージ用紙の用紙枠とデータが入っている場合
                                if (mergeScorerInfo.SheetImageInfo.Rect_mm.X - mergeScorerInfo.SheetImageInfo.ExtensionArea_mm > 0 &&
                                    mergeScorerInfo.SheetImageInfo.Rect_mm.Y - mergeScorerInfo.SheetImageInfo.ExtensionArea_mm > 0 &&
                                    mergeScorerInfo.SheetImageInfo.Rect_mm.Width + mergeScorerInfo.SheetImageInfo.ExtensionArea_mm * 2 < mergeScorerInfo.SheetImageInfo.Width &&
                                    mergeScorerInfo.SheetImageInfo.Rect_mm.Height + mergeScorerInfo.SheetImageInfo.ExtensionArea_mm * 2 < mergeScorerInfo.SheetImageInfo.Height)
                                {
                                    rect.X = ImageControler.ConvertMillimeterToPixel(mergeScorerInfo.SheetImageInfo.Rect_mm.X - mergeScorerInfo.SheetImageInfo.ExtensionArea_mm, 96);
                                    rect.Y = ImageControler.ConvertMillimeterToPixel(mergeScorerInfo.SheetImageInfo.Rect_mm.Y - mergeScorerInfo.SheetImageInfo.ExtensionArea_mm, 96);
                                    rect.Width = ImageControler.ConvertMillimeterToPixel(mergeScorerInfo.SheetImageInfo.Rect_mm.Width + mergeScorerInfo.SheetImageInfo.ExtensionArea_mm * 2, 96);
                                    rect.Height = ImageControler.ConvertMillimeterToPixel(mergeScorerInfo.SheetImageInfo.Rect_mm.Height + mergeScorerInfo.SheetImageInfo.ExtensionArea_mm * 2, 96);
                                }
                                //イメージ用紙の用紙枠しかない場合もしくはデータがない場合
                                else
                                {
                                    rect.X = ImageControler.ConvertMillimeterToPixel(mergeScorerInfo.SheetImageInfo.Rect_mm.X, 96);
                                    rect.Y = ImageControler.ConvertMillimeterToPixel(mergeScorerInfo.SheetImageInfo.Rect_mm.Y, 96);
                                    rect.Width = ImageControler.ConvertMillimeterToPixel(mergeScorerInfo.SheetImageInfo.Rect_mm.Width, 96);
                                    rect.Height = ImageControler.ConvertMillimeterToPixel(mergeScorerInfo.SheetImageInfo.Rect_mm.Height, 96);
                                }

                                // The flag read below tells whether any stroke was written;
                                // without it no ink overlay is added.
                                Core.InkControler.createStroke = false;
                                Core.InkControler.MoveStrokes(temp, rect.X * -1, rect.Y * -1);
                                using (FileStream fs = new FileStream(filePath.Replace(".isf", "_" + safetyName + ".png"), FileMode.Create))
                                {
                                    Core.InkControler.SaveStrokeToStream(fs, temp, (int)rect.Width, (int)rect.Height, 96, 96, Core.InkControler.ImageFormatEnum.png);
                                }
                                if (Core.InkControler.createStroke)
                                {
                                    BitmapSource bitmapSource = ImageControler.GetImageSouceNotLock(filePath.Replace(".isf", "_" + safetyName + ".png"));
                                    Image strokeImage;
                                    ucImagePanel.AddChildElement(bitmapSource, out strokeImage);
                                    bitmapSource = null;
                                }
                                temp.Clear();

                                GC.Collect();
                                GC.WaitForPendingFinalizers();
                                GC.Collect();
                            }
                        }
                        finally
                        {
                            w.canvas.Children.Clear();
                        }
                    }
                }

                //①stampファイルへのパスを作成
                string stampFilePath = mergeScorerInfo.StrokeFilePath.Replace(".isf", "_" + safetyName + "_stamp.png");
                // Cached stamp PNG is used directly when found.
                stampFilePath = DigitalScoring.InkImagePathGetterIF.GetFilePath(stampFilePath);
                if (!string.IsNullOrEmpty(stampFilePath))
                {
                    BitmapSource bitmapSource = ImageControler.GetImageSouceNotLock(stampFilePath);
                    Image stampFileImage;
                    ucImagePanel.AddChildElement(bitmapSource, out stampFileImage);
                }
                else
                {
                    //stampファイルのパスを生成
                    string stampPath = DigitalScoring.InkImagePathGetterIF.GetFilePath(mergeScorerInfo.StrokeFilePath.Replace(".isf", ".stamp"));
                    // Here the .stamp file is passed to textStampLoad without a File.Exists check.
                    if (!string.IsNullOrEmpty(stampPath))
                    {
                        DigiRakuCore.InkAndStampCanvas inkCanvas = new DigiRakuCore.InkAndStampCanvas();
                        inkCanvas.StampRotateAngle = (double)rotateAngle;
                        textStampLoad(inkCanvas, stampPath, parentWindow);

                        // The path getter is built from the stamp file path, and the temp name
                        // gets ".stamp" replaced by "_<safe>_stamp.png" when saving.
                        DigitalScoring.InkImagePathGetterIF path_getter = new DigitalScoring.InkImagePathGetterIF(stampPath);
                        string filePath = path_getter.CreateTempFilePath(System.IO.Path.GetFileName(stampPath));

                        // Same crop rule as above.
                        Rect rect = new Rect();

                        //イメージ用紙の用紙枠とデータが入っている場合
                        if (mergeScorerInfo.SheetImageInfo.Rect_mm.X - mergeScorerInfo.SheetImageInfo.ExtensionArea_mm > 0 &&
                            mergeScorerInfo.SheetImageInfo.Rect_mm.Y - mergeScorerInfo.SheetImageInfo.ExtensionArea_mm > 0 &&
                            mergeScorerInfo.SheetImageInfo.Rect_mm.Width + mergeScorerInfo.SheetImageInfo.ExtensionArea_mm * 2 < mergeScorerInfo.SheetImageInfo.Width &&
                            mergeScorerInfo.SheetImageInfo.Rect_mm.Height + mergeScorerInfo.SheetImageInfo.ExtensionArea_mm * 2 < mergeScorerInfo.SheetImageInfo.Height)
                        {
                            rect.X = ImageControler.ConvertMillimeterToPixel(mergeScorerInfo.SheetImageInfo.Rect_mm.X - mergeScorerInfo.SheetImageInfo.ExtensionArea_mm, 96);
                            rect.Y = ImageControler.ConvertMillimeterToPixel(mergeScorerInfo.SheetImageInfo.Rect_mm.Y - mergeScorerInfo.SheetImageInfo.ExtensionArea_mm, 96);
                            rect.Width = ImageControler.ConvertMillimeterToPixel(mergeScorerInfo.SheetImageInfo.Rect_mm.Width + mergeScorerInfo.SheetImageInfo.ExtensionArea_mm * 2, 96);
                            rect.Height = ImageControler.ConvertMillimeterToPixel(mergeScorerInfo.SheetImageInfo.Rect_mm.Height + mergeScorerInfo.SheetImageInfo.ExtensionArea_mm * 2, 96);
                        }
                        //イメージ用紙の用紙枠しかない場合もしくはデータがない場合
                        else
                        {
                            rect.X = ImageControler.ConvertMillimeterToPixel(mergeScorerInfo.SheetImageInfo.Rect_mm.X, 96);
                            rect.Y = ImageControler.ConvertMillimeterToPixel(mergeScorerInfo.SheetImageInfo.Rect_mm.Y, 96);
                            rect.Width = ImageControler.ConvertMillimeterToPixel(mergeScorerInfo.SheetImageInfo.Rect_mm.Width, 96);
                            rect.Height = ImageControler.ConvertMillimeterToPixel(mergeScorerInfo.SheetImageInfo.Rect_mm.Height, 96);
                        }

                        int imageWidth;
                        int imageHeight;
                        float imageHorizontalResolution;
                        float imageVerticalResolution;
                        // Canvas laid out at the sheet image's pixel size before rendering, so
                        // stamp positions match the full sheet.
                        ImageControler.GetImageProperty(mergeScorerInfo.SheetImageInfo.FilePath, out imageWidth, out imageHeight, out imageHorizontalResolution, out imageVerticalResolution);
                        Size size = new Size(imageWidth, imageHeight);
                        inkCanvas.Measure(size);
                        inkCanvas.Arrange(new Rect(size));
                        inkCanvas.Background = new SolidColorBrush(Colors.Transparent);
                        inkCanvas.UpdateLayout();

                        // Rendered at 96 dpi with a transparent background, then cropped to the
                        // frame and encoded as PNG.
                        RenderTargetBitmap bitmap = new RenderTargetBitmap((int)size.Width, (int)size.Height, 96d, 96d, PixelFormats.Pbgra32);
                        bitmap.Render(inkCanvas);

                        Int32Rect cropArea = new Int32Rect((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height);
                        CroppedBitmap croppedBitmap = new CroppedBitmap(bitmap, cropArea);
                        BitmapEncoder encoder = new PngBitmapEncoder();
                        encoder.Frames.Add(BitmapFrame.Create(croppedBitmap));
                        using (FileStream fs = new FileStream(filePath.Replace(".stamp", "_" + safetyName + "_stamp.png"), FileMode.Create))
                        {
                            encoder.Save(fs);
                            fs.Close();
                        }
                        //stampファイルの画像をセットする
                        BitmapSource source = ImageControler.GetImageSouceNotLock(filePath.Replace(".stamp", "_" + safetyName + "_stamp.png"));
                        Image stampImage;
                        // The reloaded stamp PNG is added over the sheet image, after any ink
                        // overlay.
                        ucImagePanel.AddChildElement(source, out stampImage);
                        bitmap.Clear();
                        source = null;
                        inkCanvas = null;
                        encoder = null;
                        stampImage = null;
                        croppedBitmap = null;

                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                        GC.Collect();
                    }
                }
            }
        }

        /// <summary>
        /// アウトラインのみの状態であれば、他者の採点結果を表示するユーザコントロールの作成・初期化を行う
        /// </summary>
        /// <param name="sheetImageInfoList"></param>
        /// <param name="parentWindow"></param>
        public UcScoringResultForMerge(List<SheetImageInfo> sheetImageInfoList, Window parentWindow, MergeScorerInfo mergeScorerInfo)
        {
            // Correct-answer layout: one panel per sheet image in a horizontal row, with no score,
            // zero allotment and no overlays. mergeScorerInfo only supplies the frame size for the
            // stored scale, and _mergeScorerInfoList stays empty, so SetScaleToFile saves nothing
            // for this control.
            this.InitializeComponent();

            StackPanel stackPanel = new StackPanel();
            stackPanel.Orientation = Orientation.Horizontal;
            stackPanel.HorizontalAlignment = HorizontalAlignment.Center;

            this._mergeScorerInfoList = new List<MergeScorerInfo>();
            this._ucImagePanelList = new List<UcImagePanel>();

            this.ScaleFilePath = System.IO.Path.Combine(ConfigControler.GetUserConfigDirectoryPath(), "HandWritingScoringImageScale2.xml");
            this.scale = DigitalScoring.DigitalScoringIF.GetScaleFromFile(this.ScaleFilePath, mergeScorerInfo.SheetImageInfo.Rect_mm.Width, mergeScorerInfo.SheetImageInfo.Rect_mm.Height) ?? 1;

            // Header "正解" and, below, the red border distinguish this view from scorer results.
            this.groupBox.Header = "正解";
            foreach(SheetImageInfo sheetImageInfo in sheetImageInfoList)
            {
                Definition.Enums.RotateEnum rotateAngle;
                // Same degree-to-enum mapping; an unlisted angle throws before any panel is added.
                switch (sheetImageInfo.RotateAngle)
                {
                    case -270:
                        rotateAngle = Definition.Enums.RotateEnum.Left90;
                        break;
                    case -180:
                        rotateAngle = Definition.Enums.RotateEnum.Right180;
                        break;
                    case -90:
                        rotateAngle = Definition.Enums.RotateEnum.Right90;
                        break;
                    case 0:
                        rotateAngle = Definition.Enums.RotateEnum.Right0;
                        break;
                    case 90:
                        rotateAngle = Definition.Enums.RotateEnum.Left90;
                        break;
                    case 180:
                        rotateAngle = Definition.Enums.RotateEnum.Right180;
                        break;
                    case 270:
                        rotateAngle = Definition.Enums.RotateEnum.Right90;
                        break;
                    default:
                        throw new ArgumentException();
                }
                var rotateTransform = new System.Windows.Media.RotateTransform(sheetImageInfo.RotateAngle, 0, 0);
                UcImagePanel imgPanel = new UcImagePanel(ConfigControler.GetAlluserConfigOrUserConfigValue<bool>("DigitalScoringSymbolAutoSize", true), "");
                imgPanel.Allotment = 0;
                imgPanel.Score = null;
                imgPanel.ImageInfo = sheetImageInfo;
                // Here CreateImage runs before RotateAngle and LayoutTransform are set.
                imgPanel.CreateImage(parentWindow, 0);
                imgPanel.RotateAngle = rotateAngle;
                imgPanel.LayoutTransform = rotateTransform;
                // Panels are scaled and listed so Zoom and UpdateExtensionArea reach them.
                TransformImagePanel(imgPanel, scale);

                stackPanel.Children.Add(imgPanel);
                this._ucImagePanelList.Add(imgPanel);
            }
            this.grid.Children.Add(stackPanel);
            this.groupBox.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
        }

        public UcScoringResultForMerge(SheetImageInfo sheetImageInfo, Window parentWindow, MergeScorerInfo mergeScorerInfo)
        {
            // Single-image form of the correct-answer layout: one panel placed directly in the
            // grid, otherwise built the same way.
            this.InitializeComponent();
            this._ucImagePanelList = new List<UcImagePanel>();

            this.ScaleFilePath = System.IO.Path.Combine(ConfigControler.GetUserConfigDirectoryPath(), "HandWritingScoringImageScale2.xml");
            // Scale key comes from mergeScorerInfo, not from the displayed sheetImageInfo.
            this.scale = DigitalScoring.DigitalScoringIF.GetScaleFromFile(this.ScaleFilePath, mergeScorerInfo.SheetImageInfo.Rect_mm.Width, mergeScorerInfo.SheetImageInfo.Rect_mm.Height) ?? 1;

            this._mergeScorerInfoList = new List<MergeScorerInfo>();
            this.groupBox.Header = "正解";
            Definition.Enums.RotateEnum rotateAngle;
            switch (sheetImageInfo.RotateAngle)
            {
                case -270:
                    rotateAngle = Definition.Enums.RotateEnum.Left90;
                    break;
                case -180:
                    rotateAngle = Definition.Enums.RotateEnum.Right180;
                    break;
                case -90:
                    rotateAngle = Definition.Enums.RotateEnum.Right90;
                    break;
                case 0:
                    rotateAngle = Definition.Enums.RotateEnum.Right0;
                    break;
                case 90:
                    rotateAngle = Definition.Enums.RotateEnum.Left90;
                    break;
                case 180:
                    rotateAngle = Definition.Enums.RotateEnum.Right180;
                    break;
                case 270:
                    rotateAngle = Definition.Enums.RotateEnum.Right90;
                    break;
                default:
                    throw new ArgumentException();
            }
            var rotateTransform = new System.Windows.Media.RotateTransform(sheetImageInfo.RotateAngle, 0, 0);
            UcImagePanel imgPanel = new UcImagePanel(ConfigControler.GetAlluserConfigOrUserConfigValue<bool>("DigitalScoringSymbolAutoSize", true), "");
            imgPanel.Allotment = 0;
            imgPanel.Score = null;
            imgPanel.ImageInfo = sheetImageInfo;
            imgPanel.CreateImage(parentWindow, 0);
            imgPanel.RotateAngle = rotateAngle;
            imgPanel.LayoutTransform = rotateTransform;
            TransformImagePanel(imgPanel, scale);

            grid.Children.Add(imgPanel);
            this._ucImagePanelList.Add(imgPanel);

            this.groupBox.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
        }

        /// <summary>
        /// マウスボタンが押されたときにクリックイベントを発生させる
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScrollViewer_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any mouse button pressed in the scroll viewer is reported as a click.
            RaiseClickEvent(e);
        }
        #region 採点
        /// <summary>
        /// 合意していないユーザの採点結果の削除・挿入を管理者がする場合、挿入したい採点シンボルをクリックしたときのイベントハンドラ
        /// 得点の枠の更新を行う
        /// updateIindividualCellValueItemメソッドでは採点者の採点結果を変更する
        /// updateUcImagePanelScoreForAdministratorメソッドでは採点結果の表示を変更する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCorrect_Click(object sender, RoutedEventArgs e)
        {
            // index counts rows in _ucScoringSymbolList and addresses the entry at the same
            // position in _mergeScorerInfoList. Rows other than the clicked one re-read their
            // current DisplayCellValue, so the rebuilt list covers every row.
            int index = 0;
            Button targetButton = (Button)sender;
            List<Tuple<string,decimal?>> scoringResultList = new List<Tuple<string,decimal?>>();
            foreach (UcScoringSymbol symbol in _ucScoringSymbolList)
            {
                if (symbol.btnCorrect == targetButton)
                {
                    // The clicked row becomes ○ worth its panel's allotment; the entry is read,
                    // changed through ref and written back into the list.
                    scoringResultList.Add(new Tuple<string,decimal?>("○", symbol.TargetImagePanel.Allotment));
                    MergeScorerInfo mergeScorerInfo = this._mergeScorerInfoList[index];
                    this.updateIindividualCellValueItem(ref mergeScorerInfo, "○", symbol.TargetImagePanel.Allotment.ToString());
                    this._mergeScorerInfoList[index] = mergeScorerInfo;
                    // Subscribers are notified with null args before the header is refreshed.
                    Click(this, null);
                }
                else
                {
                    // Other rows: empty text means unscored, "△n" gives n, ○ gives the allotment,
                    // × gives 0, anything else throws.
                    string displayedValue = this._mergeScorerInfoList[index].individualCellValueItem.DisplayCellValue;
                    if (string.IsNullOrEmpty(displayedValue))
                    {
                        scoringResultList.Add(new Tuple<string, decimal?>("", null));
                    }
                    else if (displayedValue.Contains("△"))
                    {
                        scoringResultList.Add(new Tuple<string,decimal?>(displayedValue, decimal.Parse(displayedValue.Replace("△", ""))));
                    }
                    else
                    {
                        switch (displayedValue)
                        {
                            case "○":
                                scoringResultList.Add(new Tuple<string,decimal?>(displayedValue, _mergeScorerInfoList[index].Allotment));
                                break;
                            case "×":
                                scoringResultList.Add(new Tuple<string,decimal?>(displayedValue, 0));
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                }
                index++;
            }
            // The header always names "自分" after a change from the buttons.
            updateUcImagePanelScoreForAdministrator("自分", scoringResultList);
        }

        /// <summary>
        /// 合意していないユーザの採点結果の削除・挿入を管理者がする場合、挿入したい採点シンボルをクリックしたときのイベントハンドラ
        /// 得点の枠の更新を行う
        /// updateIindividualCellValueItemメソッドでは採点者の採点結果を変更する
        /// updateUcImagePanelScoreForAdministratorメソッドでは採点結果の表示を変更する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnIncorrect_Click(object sender, RoutedEventArgs e)
        {
            int index = 0;
            Button targetButton = (Button)sender;
            List<Tuple<string,decimal?>> scoringResultList = new List<Tuple<string,decimal?>>();
            foreach (UcScoringSymbol symbol in _ucScoringSymbolList)
            {
                // Same walk as btnCorrect_Click, matching the clicked row by its × button.
                if (symbol.btnIncorrect == targetButton)
                {
                    // A cross always records 0 points and stores the score text "0".
                    scoringResultList.Add(new Tuple<string,decimal?>("×", 0));
                    MergeScorerInfo mergeScorerInfo = this._mergeScorerInfoList[index];
                    this.updateIindividualCellValueItem(ref mergeScorerInfo, "×", 0.ToString());
                    this._mergeScorerInfoList[index] = mergeScorerInfo;
                    Click(this, null);
                }
                else
                {
                    string displayedValue = this._mergeScorerInfoList[index].individualCellValueItem.DisplayCellValue;
                    if (string.IsNullOrEmpty(displayedValue))
                    {
                        scoringResultList.Add(new Tuple<string, decimal?>("", null));
                    }
                    else if (displayedValue.Contains("△"))
                    {
                        scoringResultList.Add(new Tuple<string,decimal?>(displayedValue, decimal.Parse(displayedValue.Replace("△", ""))));
                    }
                    else
                    {
                        switch (displayedValue)
                        {
                            case "○":
                                scoringResultList.Add(new Tuple<string,decimal?>(displayedValue, _mergeScorerInfoList[index].Allotment));
                                break;
                            case "×":
                                scoringResultList.Add(new Tuple<string,decimal?>(displayedValue, 0));
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                }
                index++;
            }
            // Header refreshed with the rebuilt per-row results.
            updateUcImagePanelScoreForAdministrator("自分", scoringResultList);
        }

        /// <summary>
        /// 合意していないユーザの採点結果の削除・挿入を管理者がする場合、挿入したい採点シンボルをクリックしたときのイベントハンドラ
        /// 得点の枠の更新を行う
        /// updateIindividualCellValueItemメソッドでは採点者の採点結果を変更する
        /// updateUcImagePanelScoreForAdministratorメソッドでは採点結果の表示を変更する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPartial_Click(object sender, RoutedEventArgs e)
        {
            int index = 0;
            Button targetButton = (Button)sender;
            List<Tuple<string,decimal?>> scoringResultList = new List<Tuple<string,decimal?>>();
            foreach (UcScoringSymbol symbol in _ucScoringSymbolList)
            {
                // Same walk, matching the clicked row by its △ button.
                if (symbol.btnPartial == targetButton)
                {
                    decimal value;
                    // Accepted only strictly between 0 and the panel's allotment. With allotment
                    // 5, "2.5" becomes "△2.5" worth 2.5. "0", "5" or non-numeric text show a
                    // message instead.
                    bool parsed = decimal.TryParse(symbol.tbxPartial.Text, out value);
                    if (parsed &&
                        0 < value && value < symbol.TargetImagePanel.Allotment)
                    {
                        scoringResultList.Add(new Tuple<string,decimal?>("△" + value.ToString(), value));
                        MergeScorerInfo mergeScorerInfo = this._mergeScorerInfoList[index];
                        this.updateIindividualCellValueItem(ref mergeScorerInfo, "△", value.ToString());
                        this._mergeScorerInfoList[index] = mergeScorerInfo;
                        Click(this, null);
                    }
                    else
                    {
                        // Returns before updateUcImagePanelScoreForAdministrator, so neither the
                        // entry nor the header changes and rows already collected are discarded.
                        System.Windows.MessageBox.Show(string.Format("0より大きくて{0}（配点）より小さい数値を入力してください。", symbol.TargetImagePanel.Allotment), ConfigControler.GetAppConfigValue("ApplicationDisplayName", ""));
                        return;
                    }
                }
                else
                {
                    string displayedValue = this._mergeScorerInfoList[index].individualCellValueItem.DisplayCellValue;
                    if (string.IsNullOrEmpty(displayedValue))
                    {
                        scoringResultList.Add(new Tuple<string, decimal?>("", null));
                    }
                    else if (displayedValue.Contains("△"))
                    {
                        scoringResultList.Add(new Tuple<string,decimal?>(
                            displayedValue,
                            decimal.Parse(displayedValue.Replace("△", ""))));
                    }
                    else
                    {
                        switch (displayedValue)
                        {
                            case "○":
                                scoringResultList.Add(new Tuple<string,decimal?>(displayedValue, _mergeScorerInfoList[index].Allotment));
                                break;
                            case "×":
                                scoringResultList.Add(new Tuple<string,decimal?>(displayedValue, 0));
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                }
                index++;
            }
            updateUcImagePanelScoreForAdministrator("自分", scoringResultList);
        }

        /// <summary>
        /// 採点・再採点後に他者の採点結果の更新を行う
        /// </summary>
        /// <param name="username"></param>
        /// <param name="scoringResultList"></param>
        private void updateUcImagePanelScoreForAdministrator(string username, List<Tuple<string,decimal?>> scoringResultList)
        {
            // Builds the header text from per-row results, and for normal scoring also updates
            // each panel's symbol.
            string scoringResult = "";

            switch (_scoringType) {
                case QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.normal:
                    // Normal: each row's display text feeds the confirmer's getScore, and the
                    // symbols are concatenated with "未" for unscored rows. For example
                    // ["○","△2",""] with getScore returning 7 gives "○△未[7点]".
                    List<string> targetValueList = new List<string>();
                    foreach(var item in scoringResultList) {
                        targetValueList.Add(item.Item1);
                    }
                    // Entry 0's sheet order number, cast to int, and its question name select the
                    // row the score is computed for.
                    var score = this._scoringConfirmerIF.getScore(this._scoringConfirmerIF.GetGrid(), (int)this._mergeScorerInfoList[0].individualCellValueItem.SheetOrderNumber, _mergeScorerInfoList[0].QuestionName, targetValueList);

                    // Only the first panel shows the combined score, matching the group layout
                    // where later panels hide theirs.
                    _ucImagePanelList[0].Score = score;
                    for(int i=0; i<scoringResultList.Count; i++) {
                        if (string.IsNullOrEmpty(scoringResultList[i].Item1)) {
                            scoringResult += '未';
                            _ucImagePanelList[i].setSymbolValue(scoringResultList[i].Item1);
                        }
                        else if (scoringResultList[i].Item1.Contains("△")) {
                            scoringResult += "△";
                            _ucImagePanelList[i].setSymbolValue("△");
                        }
                        else {
                            scoringResult += scoringResultList[i].Item1;
                            _ucImagePanelList[i].setSymbolValue(scoringResultList[i].Item1);
                        }
                    }
                    scoringResult = scoringResult + "[" + score.ToString() + "点]";
                    break;
                // Other types list each row separated by commas. For example ("○",3), ("",null),
                // ("△1",1) gives "○[3点],（未採点）,△[1点]". Each panel's Score is set to the row's
                // points, so the list may not be longer than _ucImagePanelList.
                default:
                    for (int i = 0; i < scoringResultList.Count; i++)
                    {
                        if (scoringResult.Length > 0)
                        {
                            scoringResult += ",";
                        }
                        // Null points mark an unscored row.
                        if (scoringResultList[i].Item2 == null) {
                            scoringResult += "（未採点）";
                        }
                        else if (scoringResultList[i].Item1.Contains("△"))
                        {
                            scoringResult += "△" + "[" + scoringResultList[i].Item2.ToString() + "点]";
                        }
                        else
                        {
                            scoringResult += scoringResultList[i].Item1.ToString() + "[" + scoringResultList[i].Item2.ToString() + "点]";
                        }
                        _ucImagePanelList[i].Score = scoringResultList[i].Item2;
                    }
                    break;
            }

            this.setGroupboxHeader(username, scoringResult);
        }

        /// <summary>
        /// 再採点後にグループボックスのヘッダ内容の更新を行う
        /// </summary>
        /// <param name="scorerName"></param>
        /// <param name="scoringResultText"></param>
        private void setGroupboxHeader(string scorerName, string scoringResultText)
        {
            this.groupBox.Header = "採点者：" + scorerName + "　" + "採点結果：" + scoringResultText;
        }

        /// <summary>
        /// 採点者の採点結果のマーク値をグループボックスのヘッダに表示する
        /// </summary>
        private void createScoringResultText(out string scoringResultText)
        {
            // Header text built from the stored entries rather than from button results; used once
            // when the group layout is built for non-normal types.
            scoringResultText = "";

            switch (_scoringType) {
                case QuestionSetting.QuestionSettingEntity.ScoringTypeEnum.normal:
                    // isScoring stays true only if every entry is unscored; then the whole text
                    // becomes "（未採点）" and no score is requested.
                    bool isScoring = true;
                    List<string> targetValueList = new List<string>();
                    foreach(MergeScorerInfo mergeScorerInfo in _mergeScorerInfoList) {
                        if (mergeScorerInfo.individualCellValueItem.IndividualCellValueRow==null) {
                            scoringResultText += '未';
                            targetValueList.Add("");
                        }
                        else {
                            isScoring = false;
                            targetValueList.Add(mergeScorerInfo.individualCellValueItem.DisplayCellValue);
                            // Partial entries show only "△"; other scored entries show their
                            // display text.
                            if (mergeScorerInfo.individualCellValueItem.DisplayCellValue.Contains("△")) {
                                scoringResultText += "△";
                            }
                            else {
                                scoringResultText += mergeScorerInfo.individualCellValueItem.DisplayCellValue;
                            }
                        }
                    }
                    if (isScoring == true) { scoringResultText = "（未採点）"; return; }

                    // The combined score uses the same grid, sheet order number and question name
                    // as updateUcImagePanelScoreForAdministrator.
                    var score = this._scoringConfirmerIF.getScore(this._scoringConfirmerIF.GetGrid(), (int)this._mergeScorerInfoList[0].individualCellValueItem.SheetOrderNumber, _mergeScorerInfoList[0].QuestionName, targetValueList);
                    scoringResultText += "[" + score.ToString() + "点]";

                    break;
                default:
                    // Other types: one comma-separated item per entry. Its symbol comes from
                    // CellValue, checked in the order ○, △, ×, so a value containing both ○ and △
                    // shows ○. Values with none of the three throw.
                    foreach (MergeScorerInfo mergeScorerInfo in _mergeScorerInfoList)
                    {
                        if (scoringResultText.Length > 0) {
                            scoringResultText += ",";
                        }

                        if (mergeScorerInfo.individualCellValueItem.IndividualCellValueRow==null) {
                            scoringResultText += "（未採点）";
                        }
                        else {
                            if (mergeScorerInfo.CellValue.Contains("○")) {
                                scoringResultText += "○";
                            }
                            else if (mergeScorerInfo.CellValue.Contains("△")) {
                                scoringResultText += "△";
                            }
                            else if (mergeScorerInfo.CellValue.Contains("×")) {
                                scoringResultText += "×";
                            }
                            else {
                                throw new ArgumentOutOfRangeException();
                            }

                            decimal? scorerScore = DigitalScoring.DigitalScoringIF.CreateCellValueToScore(mergeScorerInfo.CellValue, mergeScorerInfo.Allotment, "○", "△", "×");

                            // For example a ○ entry whose derived score is 3 followed by an
                            // unscored entry gives "○[3点],（未採点）".
                            scoringResultText += "[" + scorerScore.ToString() + "点]";
                        }
                    }
                    break;
            }
        }


        /// <summary>
        /// 採点者の採点結果の削除・挿入を管理者がする場合、採点シンボルを選択しているときに動作する
        /// individualCellValueItemの採点結果を変更する
        /// </summary>
        /// <param name="mergeScorerInfo"></param>
        private void updateIindividualCellValueItem(ref MergeScorerInfo mergeScorerInfo, string symbolText, string scoreText)
        {
            // Builds the stored display text: ○ and × are kept as they are, while △ gets its
            // points appended, e.g. "△" + "2.5" → "△2.5", which the handlers parse back later.
            // Other symbols throw.
            string displayedText;
            switch (symbolText)
            {
                case "○":
                case "×":
                    displayedText = symbolText;
                    break;
                case "△":
                    displayedText = symbolText + scoreText;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Only the in-memory DisplayCellValue changes here; the caller writes the entry back
            // into _mergeScorerInfoList.
            if(mergeScorerInfo.individualCellValueItem.IndividualCellValueRow==null) {
                mergeScorerInfo.individualCellValueItem.DisplayCellValue = displayedText;
            }
            else {
                mergeScorerInfo.individualCellValueItem.DisplayCellValue = displayedText;
            }
        }
        #endregion

        public void Zoom(double delta)
        {
            // Scale is clamped first, e.g. 3.95 + 0.1 → 4 or 0.15 - 0.1 → 0.1, and is kept even
            // when there are no panels, so SetScaleToFile still saves it.
            this.scale = Math.Min(MAXIMUM_IMAGESCALE_SCORINGRESULTFORMERGE, Math.Max(MINIMUM_IMAGESCALE_SCORINGRESULTFORMERGE, this.scale + delta));
            if (this._ucImagePanelList == null || this._ucImagePanelList.Count == 0) return;
            foreach (UcImagePanel imgPanel in this._ucImagePanelList)
            {
                // Null entries in the panel list are skipped.
                if (imgPanel != null)
                {
                    TransformImagePanel(imgPanel, this.scale);
                }
            }
        }

        /// <summary>
        /// このUcScoringResultForMergeで表示しているスコアリング画像について、
        /// 拡張枠の大きさ(mm)を指定して再描画する。
        /// </summary>
        /// <param name="newExtensionArea_mm"></param>
        public void UpdateExtensionArea(double newExtensionArea_mm)
        {
            if(null == this._ucImagePanelList)
            {
                return;
            }

            foreach (UcImagePanel imgPanel in this._ucImagePanelList)
            {
                if (null != imgPanel)
                {
                    // Each listed panel gets the new extension area and is redrawn with
                    // _parentWindow; the unlisted mark-value panel keeps its extension of 0.
                    imgPanel.SetExtensionArea(newExtensionArea_mm, true);
                    imgPanel.CreateImage(_parentWindow, 0);
                }
            }
        }

        public void SetScaleToFile()
        {
            // Saved under entry 0's frame width and height, the same key the constructors read
            // with; does nothing when the list is empty, as in the correct-answer constructors.
            if (this._mergeScorerInfoList.Count > 0)
            {
                System.Windows.Rect rect = this._mergeScorerInfoList.First().SheetImageInfo.Rect_mm;
                DigitalScoring.DigitalScoringIF.SetScaleToFile(this.ScaleFilePath, rect.Width, rect.Height, this.scale);
            }
        }

        private void TransformImagePanel(UcImagePanel imgPanel, double scale)
        {
            // Clamped again because constructors pass the stored scale directly without going
            // through Zoom; values outside [0.1, 4] are pulled to the nearer bound.
            if (scale < MINIMUM_IMAGESCALE_SCORINGRESULTFORMERGE)
            {
                scale = MINIMUM_IMAGESCALE_SCORINGRESULTFORMERGE;
            }
            if (MAXIMUM_IMAGESCALE_SCORINGRESULTFORMERGE < scale)
            {
                scale = MAXIMUM_IMAGESCALE_SCORINGRESULTFORMERGE;
            }

            // Uniform scale on both axes, so the image keeps its aspect ratio.
            System.Windows.Media.ScaleTransform transform
                = new System.Windows.Media.ScaleTransform(scale, scale);

            imgPanel.SetImageTransform(transform);
        }

        /// <summary>
        /// マウスホイールで親のスクロールビューワをスクロールするためのイベントメソッド
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void groupBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer parentScrollViewer = this.FindParentScrollViewer(sender as DependencyObject);
            if (parentScrollViewer != null)
            {
                // Wheel over the control scrolls the nearest ancestor ScrollViewer by the wheel
                // delta, e.g. a wheel-up delta of 120 lowers the offset by 120; with no ancestor
                // ScrollViewer the event is left unhandled.
                parentScrollViewer.ScrollToVerticalOffset(parentScrollViewer.VerticalOffset - e.Delta);
                e.Handled = true; // Handle the event to prevent it from bubbling up
            }
        }
        /// <summary>
        /// ビジュアルツリーを遡って親のスクロールビューワを探す
        /// </summary>
        /// <param name="child"></param>
        /// <returns></returns>
        private ScrollViewer FindParentScrollViewer(DependencyObject child)
        {
            // The search starts at the sender's parent, so the sender itself is never returned;
            // returns null when no ancestor is a ScrollViewer.
            DependencyObject parent = VisualTreeHelper.GetParent(child);
            while (parent != null && !(parent is System.Windows.Controls.ScrollViewer))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return parent as System.Windows.Controls.ScrollViewer;
        }
    }
}
