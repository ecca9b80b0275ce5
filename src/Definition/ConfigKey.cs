/*
 * Defines the key names of configuration-file settings as string constants, and the default
 * keyboard keys for digital-scoring shortcuts as System.Windows.Input.Key constants. Most keys
 * come from nameof, so the stored key is the member's identifier and renaming the member changes
 * the key. The others are literals that stay fixed under a rename, and some differ from their
 * member name: AttendanceSubjectSortIsAccending maps to "AttendanceSubjectSortAccending", and
 * DigitalScoringkeyPartialScore_Two maps to a key with an upper-case K. CommentHistory appends "_"
 * to its name, so it serves as a prefix rather than a whole key, and a few constants are described
 * as directory names rather than setting keys. Because every member is const, compiled callers
 * carry copies of the values and must be rebuilt when one changes.
 */
using System.Windows.Input;

namespace Definition
{
    /// <summary>
    /// Configファイル定義
    /// </summary>
    public static class ConfigKey
    {
        /// <summary>
        /// 文字列矯正パターンディレクトリパス
        /// </summary>
        public const string StringConvertPatternDirectoryName = "StringConvertPatternDirectoryName";

        /// <summary>
        /// 出力パターン設定ファイル
        /// </summary>
        public const string OutputConvertPatternDirectoryName = "OutputConvertPatternDirectoryName";

        /// <summary>マーク誤り検出設定ファイル名</summary>
        public const string MarkErrorSettingFileName = "MarkErrorSettingFileName";

        /// <summary>マーク誤り付加情報ファイル名</summary>
        public const string MarkErrorInfoFileName = "MarkErrorInfoFileName";

        /// <summary>
        /// The key text is a literal equal to the member name. Renaming the member in a refactor
        /// therefore leaves the stored key unchanged, unlike the nameof keys further down, whose
        /// text follows the identifier.
        /// </summary>
        public const string AttendanceManagerOptionFlag = "AttendanceManagerOptionFlag";

        /// <summary>
        /// This is a literal key whose text equals its member name. It is independent of the
        /// SelectionYearDataUnitID key that follows: the two share no value and are separate
        /// entries.
        /// </summary>
        public const string SelectionMainMenuTabIndex = "SelectionMainMenuTabIndex";
        /// <summary>
        /// 年度選択ID
        /// </summary>
        public const string SelectionYearDataUnitID = "SelectionYearDataUnitID";

        /// <summary>
        /// This key begins with a lower-case letter, unlike most keys in this class. A lookup that
        /// compares key names case-sensitively finds it only as "isDisplayStartingAlarm", not with
        /// a capital I.
        /// </summary>
        public const string isDisplayStartingAlarm = "isDisplayStartingAlarm";

        /// <summary>
        /// Three separate keys hold the attendance baseline rate, percentage and absence count
        /// values. They are distinct from the filter keys that follow, so, for example,
        /// AttendancePercentValue and AttendanceFillterPercent are stored under different entries.
        /// </summary>
        public const string AttendanceBaselineRateValue = "AttendanceBaselineRateValue";

        public const string AttendancePercentValue = "AttendancePercentValue";

        public const string AttendanceAbsenceCountValue = "AttendanceAbsenceCountValue";

        /// <summary>
        /// The filter keys keep the spelling "Fillter" in both the member name and the key text. A
        /// key typed elsewhere with the usual spelling would not match the stored entry. The filter
        /// uses four keys: an index, a percent, an absent count and days.
        /// </summary>
        public const string AttendanceFillterIndex = "AttendanceFillterIndex";

        public const string AttendanceFillterPercent = "AttendanceFillterPercent";

        /// <summary>
        /// The filter uses "AbsentCount" where the value key above uses "AbsenceCount". The filter
        /// names therefore cannot be derived from the value names by swapping Value for Fillter.
        /// Index and Days have no matching value key at all.
        /// </summary>
        public const string AttendanceFillterAbsentCount = "AttendanceFillterAbsentCount";

        public const string AttendanceFillterDays = "AttendanceFillterDays";
        /// <summary>素点・大門ソート:列名</summary>
        public const string AttendanceSubjectSortColumnName = "AttendanceSubjectSortColumnName";
        /// <summary>素点・大門ソート:昇順降順</summary>
        public const string AttendanceSubjectSortIsAccending = "AttendanceSubjectSortAccending";
        /// <summary>
        /// 読み取り設定ダイアログ:丸型閾値設定
        /// </summary>
        public const string ThresholdOval = nameof(ThresholdOval);
        /// <summary>
        /// 読み取り設定ダイアログ:チェック型閾値設定
        /// </summary>
        public const string ThresholdCheck = nameof(ThresholdCheck);
        /// <summary>
        /// 読み取り設定ダイアログ:デジタル型閾値設定
        /// </summary>
        public const string ThresholdDigital = nameof(ThresholdDigital);

        /// <summary>
        /// 読み取り設定ダイアログ:閾値設定
        /// </summary>
        public const string Threshold = nameof(Threshold);

        /// <summary>
        /// 解答用紙閾値設定画面の区分値に応じた表示UnitTypeリスト
        /// </summary>
        public const string Threshold_UnitTypeList = nameof(Threshold_UnitTypeList);

        /// <summary>
        /// 解答用紙閾値設定画面の区分値に応じた表示色リスト
        /// </summary>
        public const string Threshold_ColorList = nameof(Threshold_ColorList);

        /// <summary>
        /// 起動日時
        /// </summary>
        public const string StartUpDate = "StartUpDate";

        /// <summary>
        /// ルートパス
        /// </summary>
        public const string RootSaveDirectoryPath = "RootSaveDirectoryPath";

        /// <summary>
        /// 管理者用アプリ：ルートパス
        /// </summary>
        public const string ADMIN_ROOT_SAVE_DIRECTORY_PATH = "AdminRootSaveDirectoryPath";

        /// <summary>
        /// メインフォーム画面位置X位置
        /// </summary>
        public const string MainFormLocationX = "MainFormLocationX";

        /// <summary>
        /// メインフォーム画面位置Y位置
        /// </summary>
        public const string MainFormLocationY = "MainFormLocationY";

        /// <summary>
        /// メインフォーム画面幅
        /// </summary>
        public const string MainFormWidth = "MainFormWidth";

        /// <summary>
        /// メインフォーム画面高さ
        /// </summary>
        public const string MainFormHeight = "MainFormHeight";

        /// <summary>
        /// メインフォーム画面のサイズ最大値
        /// </summary>
        public const string MainForm_Maximized = "MainForm_Maximized";

        /// <summary>
        /// デバックモード判定
        /// </summary>
        public const string DebugMode = "DebugMode";

        /// <summary>
        /// 全用紙を読み込むときに、原点合わせを行う（識別子が見つからない場合に回転を行う）
        /// </summary>
        public const string RotateImageIfNotFoundIdentifier = "RotateImageIfNotFoundIdentifier";

        /// <summary>
        /// 公差による Elementの TopLeft, RightBottom 座標各値に対する乗数
        /// </summary>
        public const string UseCoefficientOfExtension = "UseCoefficientOfExtension";

        /// <summary>
        /// 読込情報ダイアログ内の「名簿に直接追加します」チェック状態
        /// </summary>
        public const string IsCheckedAddToNameList = "IsCheckedAddToNameList";

        /// <summary>
        /// 読込情報ダイアログ内の「出欠情報を認識して登録する」チェック状態
        /// </summary>
        public const string IsCheckedAttendanceIndicate = "IsCheckedAttendanceIndicate";

        #region デジタル採点

        /// <summary>
        /// デジタル採点の採点結果の出力ディレクトリパス
        /// </summary>
        public const string DigitalScoringResultOutputDirectoryPath = nameof(DigitalScoringResultOutputDirectoryPath);

        /// <summary>
        /// 正誤の「横位置」
        /// </summary>
        public const string DigitalScoringSymbolHorizontalAlignment = nameof(DigitalScoringSymbolHorizontalAlignment);

        /// <summary>
        /// 正誤の「縦位置」
        /// </summary>
        public const string DigitalScoringSymbolVerticalAlignment = nameof(DigitalScoringSymbolVerticalAlignment);

        /// <summary>
        /// 正誤の「表示サイズ」
        /// </summary>
        public const string DigitalScoringSymbolSize = nameof(DigitalScoringSymbolSize);

        /// <summary>
        /// 得点の「横位置」
        /// </summary>
        public const string DigitalScoringScoreHorizontalAlignment = nameof(DigitalScoringScoreHorizontalAlignment);
        /// <summary>
        /// 得点の「縦位置」
        /// </summary>
        public const string DigitalScoringScoreVerticalAlignment = nameof(DigitalScoringScoreVerticalAlignment);
        /// <summary>
        /// 得点の「表示サイズ」
        /// </summary>
        public const string DigitalScoringScoreSize = nameof(DigitalScoringScoreSize);

        /// <summary>
        /// 正答ボタンのキー
        /// </summary>
        public const string DigitalScoringKeyBindingCorrect = nameof(DigitalScoringKeyBindingCorrect);
        /// <summary>
        /// 部分正答ボタンのキー
        /// </summary>
        public const string DigitalScoringKeyBindingPartialCorrect = nameof(DigitalScoringKeyBindingPartialCorrect);
        /// <summary>
        /// 誤答ボタンのキー
        /// </summary>
        public const string DigitalScoringKeyBindingIncorrect = nameof(DigitalScoringKeyBindingIncorrect);
        /// <summary>
        /// 前の画像へのキー
        /// </summary>
        public const string DigitalScoringKeyBindingPrevImage = nameof(DigitalScoringKeyBindingPrevImage);
        /// <summary>
        /// 次の画像へのキー
        /// </summary>
        public const string DigitalScoringKeyBindingNextImage = nameof(DigitalScoringKeyBindingNextImage);
        /// <summary>
        /// 採点画面へのキー
        /// </summary>
        public const string DigitalScoringKeyBindingGotoScoring = nameof(DigitalScoringKeyBindingGotoScoring);
        /// <summary>
        /// 前の設問へのキー
        /// </summary>
        public const string DigitalScoringKeyBindingPrevQuestion = nameof(DigitalScoringKeyBindingPrevQuestion);
        /// <summary>
        /// 次の設問へのキー
        /// </summary>
        public const string DigitalScoringKeyBindingNextQuestion = nameof(DigitalScoringKeyBindingNextQuestion);
        /// <summary>
        /// 「拡大」ボタンのキー
        /// </summary>
        public const string DigitalScoringKeyBindingZoomIn = nameof(DigitalScoringKeyBindingZoomIn);
        /// <summary>
        /// 「縮小」ボタンのキー
        /// </summary>
        public const string DigitalScoringKeyBindingZoomOut = nameof(DigitalScoringKeyBindingZoomOut);
        /// <summary>
        /// 「Tag Blue」ボタンのキー
        /// </summary>
        public const string DigitalScoringKeyScoringTagBlue = nameof(DigitalScoringKeyScoringTagBlue);
        /// <summary>
        /// 「Tag Red」ボタンのキー
        /// </summary>
        public const string DigitalScoringKeyScoringTagRed = nameof(DigitalScoringKeyScoringTagRed);
        /// <summary>
        /// 「Tag Green」ボタンのキー
        /// </summary>
        public const string DigitalScoringKeyScoringTagGreen = nameof(DigitalScoringKeyScoringTagGreen);
        /// <summary>
        /// 「Tag Yellow」ボタンのキー
        /// </summary>
        public const string DigitalScoringKeyScoringTagYellow = nameof(DigitalScoringKeyScoringTagYellow);
        /// <summary>
        /// 未採点⇒採点済へのキー
        /// </summary>
        public const string DigitalScoringKeyNotScoringToScoring = nameof(DigitalScoringKeyNotScoringToScoring);
        /// <summary>
        /// 「未採点」ボタンのキー
        /// </summary>
        public const string DigitalScoringKeyBindingNotScoring = nameof(DigitalScoringKeyBindingNotScoring);
        /// <summary>
        /// 「コメント履歴」ボタンのキー
        /// </summary>
        public const string DigitalScoringkeyCommentHistory = nameof(DigitalScoringkeyCommentHistory);
        /// <summary>
        /// 部分点のキー：０
        /// </summary>
        public const string DigitalScoringKeyPartialScore_Zero = nameof(DigitalScoringKeyPartialScore_Zero);
        /// <summary>
        /// 部分点のキー：１
        /// </summary>
        public const string DigitalScoringKeyPartialScore_One = nameof(DigitalScoringKeyPartialScore_One);
        /// <summary>
        /// 部分点のキー：２
        /// </summary>
        public const string DigitalScoringkeyPartialScore_Two = "DigitalScoringKeyPartialScore_Two";
        /// <summary>
        /// 部分点のキー：３
        /// </summary>
        public const string DigitalScoringKeyPartialScore_Three = nameof(DigitalScoringKeyPartialScore_Three);
        /// <summary>
        /// 部分点のキー：４
        /// </summary>
        public const string DigitalScoringKeyPartialScore_Four = nameof(DigitalScoringKeyPartialScore_Four);
        /// <summary>
        /// 部分点のキー：５
        /// </summary>
        public const string DigitalScoringKeyPartialScore_Five = nameof(DigitalScoringKeyPartialScore_Five);
        /// <summary>
        /// 部分点のキー：６
        /// </summary>
        public const string DigitalScoringKeyPartialScore_Six = nameof(DigitalScoringKeyPartialScore_Six);
        /// <summary>
        /// 部分点のキー：７
        /// </summary>
        public const string DigitalScoringKeyPartialScore_Seven = nameof(DigitalScoringKeyPartialScore_Seven);
        /// <summary>
        /// 部分点のキー：８
        /// </summary>
        public const string DigitalScoringKeyPartialScore_Eight = nameof(DigitalScoringKeyPartialScore_Eight);
        /// <summary>
        /// 部分点のキー：９
        /// </summary>
        public const string DigitalScoringKeyPartialScore_Nine = nameof(DigitalScoringKeyPartialScore_Nine);
        /// <summary>
        /// デフォルト値：正答ボタンのキー：F
        /// </summary>
        public const Key DigitalScoringDefaultKeyCorrect = Key.F;
        /// <summary>
        /// デフォルト値：部分正答ボタンのキー：K
        /// </summary>
        public const Key DigitalScoringDefaultKeyPartialCorrect = Key.K;
        /// <summary>
        /// デフォルト値：誤答ボタンのキー：J
        /// </summary>
        public const Key DigitalScoringDefaultKeyIncorrect = Key.J;
        /// <summary>
        /// デフォルト値：前の画像へのキー：Q
        /// </summary>
        public const Key DigitalScoringDefaultKeyPrevImage = Key.Q;
        /// <summary>
        /// デフォルト値：次の画像へのキー：Tab
        /// </summary>
        public const Key DigitalScoringDefaultKeyNextImage = Key.Tab;
        /// <summary>
        /// デフォルト値：採点画面へのキー：Space
        /// </summary>
        public const Key DigitalScoringDefaultKeyGotoScoring = Key.Space;
        /// <summary>
        /// デフォルト値：前の設問へのキー：P
        /// </summary>
        public const Key DigitalScoringDefaultKeyPrevQuestion = Key.P;
        /// <summary>
        /// デフォルト値：次の設問へのキー：N
        /// </summary>
        public const Key DigitalScoringDefaultKeyNextQuestion = Key.N;
        /// <summary>
        /// デフォルト値：「拡大」ボタン：OemPlus
        /// </summary>
        public const Key DigitalScoringDefaultKeyZoomIn = Key.OemPlus;
        /// <summary>
        /// デフォルト値：「縮小」ボタン：OemMinus
        /// </summary>
        public const Key DigitalScoringDefaultKeyZoomOut = Key.OemMinus;
        /// <summary>
        /// デフォルト値：「Tag Blue」ボタン：Z
        /// </summary>
        public const Key DigitalScoringDefaultKeyTagBlue = Key.Z;
        /// <summary>
        /// デフォルト値：「Tag Red」ボタン：X
        /// </summary>
        public const Key DigitalScoringDefaultKeyTagRed = Key.X;
        /// <summary>
        /// デフォルト値：「Tag Green」ボタン：C
        /// </summary>
        public const Key DigitalScoringDefaultKeyTagGreen = Key.C;
        /// <summary>
        /// デフォルト値：「Tag Yellow」ボタン：V
        /// </summary>
        public const Key DigitalScoringDefaultKeyTagYellow = Key.V;
        /// <summary>
        /// デフォルト値：未採点⇒採点済へのキー：L
        /// </summary>
        public const Key DigitalScoringDefaultKeyScoringToScoring = Key.L;
        /// <summary>
        /// デフォルト値：「未採点」ボタン：R
        /// </summary>
        public const Key DigitalScoringDefaultKeyNotScoring = Key.R;
        /// <summary>
        /// デフォルト値：「コメント履歴」ボタン：H
        /// </summary>
        public const Key DigitalScoringDefaultKeyCommentHistory = Key.H;
        /// <summary>
        /// デフォルト値：部分点のキー：0
        /// </summary>
        public const Key DigitalScoringDefaultKeyScore_Zero = Key.D0;
        /// <summary>
        /// デフォルト値：部分点のキー：1
        /// </summary>
        public const Key DigitalScoringDefaultKeyScore_One = Key.D1;
        /// <summary>
        /// デフォルト値：部分点のキー：2
        /// </summary>
        public const Key DigitalScoringDefaultKeyScore_Two = Key.D2;
        /// <summary>
        /// デフォルト値：部分点のキー：3
        /// </summary>
        public const Key DigitalScoringDefaultKeyScore_Three = Key.D3;
        /// <summary>
        /// デフォルト値：部分点のキー：4
        /// </summary>
        public const Key DigitalScoringDefaultKeyScore_Four = Key.D4;
        /// <summary>
        /// デフォルト値：部分点のキー：5
        /// </summary>
        public const Key DigitalScoringDefaultKeyScore_Five = Key.D5;
        /// <summary>
        /// デフォルト値：部分点のキー：6
        /// </summary>
        public const Key DigitalScoringDefaultKeyScore_Six = Key.D6;
        /// <summary>
        /// デフォルト値：部分点のキー：7
        /// </summary>
        public const Key DigitalScoringDefaultKeyScore_Seven = Key.D7;
        /// <summary>
        /// デフォルト値：部分点のキー：8
        /// </summary>
        public const Key DigitalScoringDefaultKeyScore_Eight = Key.D8;
        /// <summary>
        /// デフォルト値：部分点のキー：9
        /// </summary>
        public const Key DigitalScoringDefaultKeyScore_Nine = Key.D9;

        /// <summary>
        /// 答案：解答・採点ボタンの配置
        /// </summary>
        public const string DigitalScoringUseHandwriteSymbol = nameof(DigitalScoringUseHandwriteSymbol);
        /// <summary>
        /// 移動モード
        /// </summary>
        public const string DigitalScoringMoveMode = nameof(DigitalScoringMoveMode);

        #endregion

        #region 設定変数

        /// <summary>
        /// 採点ソフトの場合は以下に変えて検索
        /// </summary>
        public const string Sheet_App = "SHEET_APP";

        /// <summary>
        /// 採点ソフトの場合は以下に変えて検索
        /// </summary>
        public const string ApplicationDisplayName = "ApplicationDisplayName";

        /// <summary>
        /// 答案補正用フォームのMaximized状態
        /// </summary>        
        public const string FormCorrecting_Maximized = "FormCorrecting_Maximized";
        /// <summary>
        /// 採点用フォームのMaximized状態
        /// </summary>        
        public const string FormHandWritingScoring_Maximized = "FormHandWritingScoring_Maximized";
        /// <summary> 一問一答採点用のMaximized状態</summary>
        public const string FormHandWritingScoring_OneAnswer_Maximized = "FormHandWritingScoring_OneAnswer_Maximized";
        #endregion

        #region 依存対策キー

        /// <summary> 自由記述設問画像群ディレクトリ名 (ルートから数えて数えて3階層目の"answer"フォルダ内ディレクトリから相対的に指定) </summary>
        public const string FreeFormatDirectoryName = "FreeFormat";
        #endregion

        /// <summary> オフライン分散採点データディレクトリ名 </summary>
        public const string OFFLINE_DISTRIBUTED_SCORING_DIRECTORY_NAME = "オフライン分散採点データ";

        /// <summary>
        /// 出力先ディレクトリ
        /// </summary>
        public const string OutputDirectoryPath = "OutputDirectoryPath";

        /// <summary>
        /// 取込ディレクトリ
        /// </summary>
        public const string ImportDirectory = "ImportDirectory";

        /// <summary>
        /// 番号欄の種別
        /// </summary>
        public const string NumberType = "NumberType";

        /// <summary>
        /// 番号欄を設定する場合の桁数
        /// </summary>
        public const string DigitNumber = "DigitNumber";
        /// <summary>
        /// Googleクラスルームのネームリストを使用する場合に設定する値
        /// </summary>
        public const string IsUsedNameList_GoogleClassroom = "IsUsedNameList_GoogleClassroom";

        /// <summary>
        /// シートの構成
        /// </summary>
        public const string SheetType = "SheetType";

        /// <summary>採点用ソフトで取得する水色のフィルター色</summary>
        public const string HandWritingScoringFilter_Circle = nameof(HandWritingScoringFilter_Circle);
        /// <summary>採点用ソフトで取得する赤色のフィルター色</summary>
        public const string HandWritingScoringFilter_Cross = nameof(HandWritingScoringFilter_Cross);
        /// <summary>採点用ソフトで取得する緑色のフィルター色</summary>
        public const string HandWritingScoringFilter_Triangle = nameof(HandWritingScoringFilter_Triangle);
        /// <summary>採点用ソフトで取得する未採点のフィルター色</summary>
        public const string HandWritingScoringFilter_NotScoring = nameof(HandWritingScoringFilter_NotScoring);
        /// <summary>採点用ソフトで取得する水色タグフィルター色</summary>
        public const string HandWritingScoringFilter_ScoringTagBlue = nameof(HandWritingScoringFilter_ScoringTagBlue);
        /// <summary>採点用ソフトで取得する赤色タグフィルター色</summary>
        public const string HandWritingScoringFilter_ScoringTagRed = nameof(HandWritingScoringFilter_ScoringTagRed);
        /// <summary>採点用ソフトで取得する緑色タグフィルター色</summary>
        public const string HandWritingScoringFilter_ScoringTagGreen = nameof(HandWritingScoringFilter_ScoringTagGreen);
        /// <summary>採点用ソフトで取得する黄色タグフィルター色</summary>
        public const string HandWritingScoringFilter_ScoringTagYellow = nameof(HandWritingScoringFilter_ScoringTagYellow);
        /// <summary>採点用ソフトで取得するなしタグフィルター色</summary>
        public const string HandWritingScoringFilter_ScoringTagNone = nameof(HandWritingScoringFilter_ScoringTagNone);

        /// <summary>採点用ソフトで取得する記述設問のフィルター色</summary>
        public const string HandWritingScoringFilter_QuestionnaireText = nameof(HandWritingScoringFilter_QuestionnaireText);
        /// <summary>採点用ソフトで取得する記述設問の完了のフィルター色</summary>
        public const string HandWritingScoringFilter_QuestionnaireConfirmed = nameof(HandWritingScoringFilter_QuestionnaireConfirmed);

        /// <summary>読み込みcbの画像の並び順</summary>
        public const string UsesImgFileSortSetting = nameof(UsesImgFileSortSetting);


        /// <summary>
        /// 英数ファイル名を１枚のjpgファイルのみで構成
        /// </summary>
        public const string UsesJpgFileNameSetting = nameof(UsesJpgFileNameSetting);

        /// <summary>
        /// 読み込み情報設定のマルチ画像に対するチェック状態
        /// 個人情報保護対応でガイダンス起動時
        /// </summary>
        public const string UsesMultiImageSetting = nameof(UsesMultiImageSetting);

        /// <summary>
        /// 読み込み情報設定の枠黒を除去に対するチェック状態
        /// </summary>
        public const string UsesRemoveEdgeBlackSetting = nameof(UsesRemoveEdgeBlackSetting);

        /// <summary>
        /// 読み込み情報設定のシート分割をチェック状態
        /// </summary>
        public const string UsesSegmentSetting = nameof(UsesSegmentSetting);

        /// <summary>
        /// 読み込み情報設定の終了ダイアログを表示をチェック状態
        /// </summary>
        public const string UsesExitDialogSetting = nameof(UsesExitDialogSetting);

        /// <summary>
        /// システム設定のシートの整位処理をする(可能な場合)をチェック状態
        /// </summary>
        public const string UsesImageAlignerSetting = nameof(UsesImageAlignerSetting);
        /// <summary>
        /// システム設定のキャリブレーションをするか否かをチェック状態
        /// </summary>
        public const string UsesCalibration = nameof(UsesCalibration);


        /// <summary>
        /// 読み始めに、使用するシートの種別を表示する
        /// </summary>
        public const string ShowUsedSheetType = nameof(ShowUsedSheetType);

        /// <summary>
        /// 次回も同じシートの構成で読み取りを行うかどうか
        /// </summary>
        public const string SameSheetTypeNextTime = "SameSheetTypeNextTime";

        /// <summary>
        /// 今回使用するシートの種別
        /// </summary>
        public const string UsedSheetTypesThisTime = nameof(UsedSheetTypesThisTime);

        /// <summary>
        /// 標準出力先ファイルパス
        /// </summary>
        public const string ConsoleOutFilePath = nameof(ConsoleOutFilePath);

        /// <summary>
        /// 挿入する行の番号
        /// </summary>
        public const string InsertRowNumber = nameof(InsertRowNumber);



        /// <summary> デジタル採点の「正誤」の不透明度 </summary>
        public const string OpacitySymbol = nameof(OpacitySymbol);
        /// <summary> デジタル採点の「正誤」の不透明度 </summary>
        public const string OpacityCorrectImage = nameof(OpacityCorrectImage);




        /// <summary>
        /// デジタル採点のサイズ自動調整
        /// </summary>
        public const string DigitalScoringSymbolAutoSize = nameof(DigitalScoringSymbolAutoSize);

        #region 設問印刷設定

        /// <summary>  X印影を出力 </summary>
        public const string PrintPlusX = nameof(PrintPlusX);
        /// <summary>  Y印影を出力 </summary>
        public const string PrintPlusY = nameof(PrintPlusY);

        /// <summary> プリンタ名 </summary>
        public const string PrinterName = nameof(PrinterName);

        /// <summary> 白抜き補正を行う階調差 </summary>
        public const string WritingComplementationThreshold = nameof(WritingComplementationThreshold);

        /// <summary> 教科毎に印刷する</summary>
        public const string PrintBySubject = nameof(PrintBySubject);

        /// <summary> 給紙トレイ名</summary>
        public const string TrayName = nameof(TrayName);

        /// <summary> ポーリング回数 </summary>
        public const string PollingCount = "pollingCount";

        /// <summary> フォントのサイズ </summary>
        public const string PrintFontSize = "PrintFontSize";

        #endregion


        #region データ取込タブ

        /// <summary>設問取込元ファイルの形式</summary>
        public const string QuestionImportFileFormat = nameof(QuestionImportFileFormat);

        /// <summary>設問取込が有効のフラグ</summary>
        public const string DisplaysImportFileFormatSetting = nameof(DisplaysImportFileFormatSetting);

        #endregion

        #region 文字列判定関連
        /// <summary>
        /// 切り取る余白(左右)
        /// </summary>
        public const string CharacterRecognition_Margin_Horizontal_mm = nameof(CharacterRecognition_Margin_Horizontal_mm);
        /// <summary>
        /// 切り取る余白(上下)
        /// </summary>
        public const string CharacterRecognition_Margin_Vertical_mm = nameof(CharacterRecognition_Margin_Vertical_mm);
        /// <summary>
        /// カラー枠 RGB差 閾値
        /// </summary>
        public const string CharacterRecognition_Threshold1 = nameof(CharacterRecognition_Threshold1);
        /// <summary>
        /// 白の中のRGB差 閾値
        /// </summary>
        public const string CharacterRecognition_Threshold2 = nameof(CharacterRecognition_Threshold2);
        #endregion


        /// <summary>
        /// モノクロ画像にして色を消す
        /// </summary>
        public const string UseMonochromeImage = nameof(UseMonochromeImage);


        #region 答案作成タブ

        /// <summary>
        /// The keys in this region use nameof, so each stored key is exactly the identifier.
        /// Renaming IsUpdatedNumberSetting or IsAttendanceStatusSetting changes the key, and
        /// settings saved under the old name would no longer match.
        /// </summary>
        public const string IsUpdatedNumberSetting = nameof(IsUpdatedNumberSetting);

        /// <summary>
        /// This key is separate from IsCheckedAttendanceIndicate and IsCheckedAttendance_Scoring,
        /// which are other attendance flags with their own keys, so setting one does not affect the
        /// others.
        /// </summary>
        public const string IsAttendanceStatusSetting = nameof(IsAttendanceStatusSetting);

        #endregion


        #region 手書き採点


        /// <summary>
        /// The handwriting-scoring sort is stored under its own nameof key. ScoringSortOrderType
        /// below is a different, literal key, so the two sort settings are kept apart.
        /// </summary>
        public const string HandWritingScoringSort = nameof(HandWritingScoringSort);


        /// <summary> セット閉じるを右クリックから行うかのフラグ </summary>
        public const string RightClickScoring = nameof(RightClickScoring);


        /// <summary> 添削解答欄の設定 </summary>
        public const string GradedAnswerColumn = nameof(GradedAnswerColumn);

        /// <summary> コメント欄の文字サイズ </summary>
        public const string HandWritingFontSize = nameof(HandWritingFontSize);
        /// <summary> コメント欄の文字色 </summary>
        public const string HandWritingFontColor = nameof(HandWritingFontColor);
        /// <summary> コメント欄のキーボードの入力モード </summary>
        public const string HandWritingFontInputMode = nameof(HandWritingFontInputMode);
        /// <summary> コメント履歴</summary>
        public const string CommentHistory = nameof(CommentHistory) + "_";

        #endregion


        #region ユーザー情報
        /// <summary>
        /// 初回起動年月日 yyymmdd（文字コード数字）
        /// </summary>
        public const string UserInfo_FirstLaunchTime = nameof(UserInfo_FirstLaunchTime);

        /// <summary>乱数(ユーザー情報用)
        /// </summary>
        public const string UserInfo_RandomNumber = nameof(UserInfo_RandomNumber);

        #endregion

        /// <summary>
        /// This is a literal key equal to its member name, so it does not follow a rename. It sits
        /// outside the region blocks, which group code only in the editor and have no effect on the
        /// key.
        /// </summary>
        public const string ScoringSortOrderType = "ScoringSortOrderType";
        
        /// <summary> 採点画面の点数出力処理</summary>
        public const string IsOutputScore_Scoring = nameof(IsOutputScore_Scoring);


        /// <summary> 採点画面の出欠状況記録の有無</summary>
        public const string IsCheckedAttendance_Scoring = nameof(IsCheckedAttendance_Scoring);

        /// <summary>
        /// PDFから画像の読込み設定のdpi
        /// </summary>
        public const string PdfToJpg_DpiSetting = nameof(PdfToJpg_DpiSetting);


        #region デジタル採点

        /// <summary>
        /// デジタル採点の延長線エリアの大きさ（読込設定の公差を上書きする）
        /// </summary>
        public const string DigitalScoring_extensionArea_mm = nameof(DigitalScoring_extensionArea_mm);

        #endregion

        /// <summary> 「配点・分類設定」「システム設定」の表示状態</summary>
        public const string MaintenanceMenu_Visible = nameof(MaintenanceMenu_Visible);

        /// <summary> 自動保存機能を使用しているか</summary>
        public const string UseAutoSave = nameof(UseAutoSave);

        /// <summary> 説明画面で説明を再表示しないかの状態</summary>
        public const string IsCheckedGCRDescriptionAgain = nameof(IsCheckedGCRDescriptionAgain);

        /// <summary> 速度優先のチェック</summary>
        public const string IsCheckedSpeedPriority = nameof(IsCheckedSpeedPriority);

        /// <summary>
        /// The proxy address and port use two separate keys. Both come from nameof, so each key's
        /// text is its identifier, including the underscore.
        /// </summary>
        public const string Proxy_IpAddress = nameof(Proxy_IpAddress);

        public const string Proxy_IpPort = nameof(Proxy_IpPort);

        public const string IsShowManual = nameof(IsShowManual);

        /// <summary> 枠なしシートの情報 シートの種類</summary>
        public const string FrameLess_SheetType = nameof(FrameLess_SheetType);

        /// <summary> 枠なしシートの情報 番号欄の種別 </summary>
        public const string FrameLess_NumberType = nameof(FrameLess_NumberType);

        /// <summary> 枠なしシートの情報 桁数 </summary>
        public const string FrameLess_DigitNumber = nameof(FrameLess_DigitNumber);

        /// <summary> 枠なしシートの情報 シートの面数 </summary>
        public const string FrameLess_SheetSide = nameof(FrameLess_SheetSide);

        /// <summary> どちらの情報が正しいか（シート情報なのか枠なしの情報なのか）</summary>
        public const string IsSheetTypeOrFrameLessType = nameof(IsSheetTypeOrFrameLessType);

        /// <summary> プレインストール版のアラート表示</summary>
        public const string IsCheckedPreInstallAlert = nameof(IsCheckedPreInstallAlert);

        /// <summary> プレインストールで提携先のテストをする場合</summary>
        public const string IsCheckedUsePriderenTest = nameof(IsCheckedUsePriderenTest);

        /// <summary>
        /// The Prideren name is used as it stands. Like IsCheckedUsePriderenTest above, this key
        /// comes from nameof, so that spelling is part of the stored key.
        /// </summary>
        public const string SelectedPriderenSubject = nameof(SelectedPriderenSubject);

        /// <summary>
        /// This digit count is kept under its own key, separate from DigitNumber and
        /// FrameLess_DigitNumber, so the three digit counts are stored independently.
        /// </summary>
        public const string Prideren_DigitNumber = nameof(Prideren_DigitNumber);

        /// <summary>
        /// Only the key name is defined here. The site address itself is whatever value the
        /// configuration holds under this key.
        /// </summary>
        public const string QASiteURL = nameof(QASiteURL);

        /// <summary> Cの次画面で説明を再表示しないかの状態</summary>
        public const string IsCheckedC4thDescriptionAgain = nameof(IsCheckedC4thDescriptionAgain);

        /// <summary> 模範解答を表示</summary>
        public const string DisplaysCorrectAnswer = nameof(DisplaysCorrectAnswer);

        /// <summary> 点数印影作成補記</summary>
        public const string IsCheckedAddPointStamp = nameof(IsCheckedAddPointStamp);
        /// <summary> 解答欄自動調整 </summary>
        public const string IsAutoAdjustAnswerBox = nameof(IsAutoAdjustAnswerBox);
    }
}
