/*
 * Collects the program's shared enumerations inside the static class Enums, followed by two sets
 * of string keys for mark-error options. Each enum names integer codes for one concern, such as
 * sheet origins, table attributes, read types, group types, error kinds, states and display
 * choices. Some are bit sets that are combined by OR and tested by mask; others are plain
 * sequences. Only those marked [Flags] get comma-joined names from ToString. Shared values and
 * zero members change how HasFlag, ToString and default() behave, as noted at each one.
 */
using System;
using System.Linq;

namespace Definition
{
    public static class Enums
    {
        //「Sheet」テーブルのORIGINをEnumに
        public enum SHEET_APP
        {
            /// <summary>
            /// Each value is a distinct power of two, with 2 skipped, so one ORIGIN code matches at
            /// most one member. Because the enum has no [Flags], a sum such as 5 (MARKKUN3 plus
            /// COMMAKUN3) has no name, prints as "5" and fails Enum.IsDefined.
            /// </summary>
            MARKKUN3 = 1,
            COMMAKUN3 = 4,
            DIGIRAKU = 8,
            DIGIRAKU2 = 16,
            COCOROCHAN = 32,
            ELECTIONMANAGER = 64,
            CLASS_ENQUETE = 128,
            ATTENDANCE_MANAGEMENT = 256,
            DIGIRAKU2_PP = 512,
        }

        /// <summary>
        /// 読取の対象先テーブルの指定。
        /// デジラクQSで方式2アップデートで追加するカラム読取時のみ利用。各メソッドの引数で使用。
        /// </summary>
        public enum TargetTable
        {
            /// <summary>
            /// group is 0, so default(TargetTable) and an unset field select group, not
            /// correctGroup.
            /// </summary>
            group = 0,
            correctGroup = 1,
        }

        /// <summary>
        /// Markuintのtypeを選択。枠無し対応のため枠無しを追加。
        /// </summary>
        public enum MarkUnitType
        {
            /// <summary>
            /// Values are not in declaration order and none is 0, so default(MarkUnitType) names no
            /// member. A stored int must match these numbers exactly, for example 2 for oval.
            /// </summary>
            oval = 2,
            check = 1,
            digital = 4,

            /// <summary>
        /// 枠無しセット用
        /// </summary>
            freeField = 8,
        }

        /// <summary>
        /// spreadsheetのtableのtypeenum16進数表記
        /// </summary>
        public enum Attribute
        {
            /// <summary>
            /// Each named value is one bit, and bits 0x2000 to 0x8000 are unassigned. Without
            /// [Flags], MarkUnit | Group (0x9) is still a valid value but prints as "9".
            /// </summary>
            none = 0x0,
            MarkUnit = 0x1,
            MarkArea = 0x2,
            MarkCategory = 0x4,
            Group = 0x8,
            ScannedDataPage = 0x10,
            ImageFile = 0x20,
            CorrectGroup = 0x40,
            IsUsed = 0x80,
            OptionValue = 0x100,
            UnitValue = 0x200,
            Part = 0x400,
            ColumnError = 0x800,
            QUESTIONTABLE = 0x1000,

            Sheet = 0x10000,
            freeFormat = 0x20000,
            SheetPage = 0x40000,

        }

        /// <summary>
        /// markcategoryの方式3でのオプションを作成。
        /// </summary>
        public enum standardOrCustom
        {
            standard = 0x01,
            custom = 0x02
        }

        [Flags]
        public enum readSheettype
        {
            /// <summary>
            /// Under [Flags], normal (0) passes HasFlag for every value. freeFormatCorrectSheet
            /// (0x03) equals AnswerSheet | ansAndScoreSheets, so HasFlag(AnswerSheet) is true for
            /// it as well. Only == tells these four apart.
            /// </summary>
            normal = 0,
            AnswerSheet = 0x01,
            ansAndScoreSheets = 0x02,
            freeFormatCorrectSheet = 0x03
        }

        [Flags]
        public enum readSheettype_DownloadSheet
        {
            normal = 0,
            GoogleClassroomSheet = 0x01,
        }


        /// <summary>
        /// 内訳用にシート種別
        /// </summary>
        [Flags]
        public enum sheetImageType
        {
            /// <summary>
            /// These are single bits with no zero member, so read | display (0x03) prints as "read,
            /// display" and an empty set prints as "0".
            /// </summary>
            read = 0x01,
            display = 0x02,
            correctAnswer = 0x04,
            freeFormatCorrect = 0x08,
            zipOrPdf = 0x10
        }

        /// <summary>
        /// ImageFileのステートenum
        /// </summary>
        public enum imageFileState
        {

            saved,
            working,
            delete
        }

        //以下列挙型にflagsは付けてない
        //ReadType from ReadDLL
        /// <summary>
        /// 読取時のReadDLLで設定される読取種別フラグ。方式3でPagineミス時の既読時の対応用にTesseractとFolderNameを追加。
        /// </summary>
        public enum ReadType
        {
            /// <summary>
            /// markArea is 0, the default. The values are distinct but out of order, and noRead is
            /// -1. Enum.GetValues sorts by unsigned value, so it lists markArea up to questionnaire
            /// (0x2000) and then noRead last, because -1 reads as 0xFFFFFFFF.
            /// </summary>
            markArea = 0,
            barcode_NW7 = 1,
            digitalMark = 4,
            kana = 8,
            scoreMark = 16,
            tesseract = 32,
            folderName = 128,
            barcode_CODE39 = 64,
            qrcode = 256,
            kana2 = 512,
            barcode_CODE39_checkDigit = 1024,
            digitalScoring = 2048,
            noRead = -1,
            barcode_CODE39_Number = 4096,
            /// <summary>
        /// 方式4アンケートシート種別
        /// </summary>
            questionnaire = 0x2000
        }

        [Flags]
        public enum MarkGroupType : long
        {
            /// <summary>
            /// The base type is long, yet every named bit lies below 0x400000, so the values also
            /// fit in an int. notKeyNumber (0x40) sits out of value order, between answer and
            /// gradeClassNumber.
            /// </summary>
            none = 0x0,
            number = 0x01,
            answer = 0x02,
            notKeyNumber = 0x40,
            gradeClassNumber = 0x04,
            scoring = 0x08,
            digitalScoring = 0x10,
            kana = 0x20,
            schoolCode = 0x80,
            attendance = 0x100,
            scoreMark = 0x200,
            barcode = 0x400,
            numMark = 0x800,
            alignedRight = 0x1000,
            alignedLeft = 0x2000,
            errorExcluded = 0x4000,
            markMissmach = 0x8000,
            electionMark = 0x10000,
            scoreMarkAdd = 0x20000,
            freeField = 0x40000,
            enquete = 0x80000,
            message = 0x100000,
            /// <summary>
            /// FreeDescriptive, after page, works out to 0x02 | 0x10 | 0x40000 = 0x40012.
            /// HasFlag(FreeDescriptive) needs all three bits, and when all three are set ToString
            /// shows that one name in place of answer, digitalScoring and freeField.
            /// </summary>
            page = 0x200000,
            // A written-answer area of a free-format sheet: a question (answer), scored by hand
            // (digitalScoring), drawn on the sheet's image (freeField).
            FreeDescriptive = answer | digitalScoring | freeField

        }

        #region InsertFormat画面用のEnum
        /// <summary>
        /// 整形区分のEnumを定義します。
        /// </summary>
        public enum InsertFormatOrigin
        {
           左上, //左上を起点とした整形を行います。
            右下  //右下を起点とした整形を行います。
        }
        #endregion

        /// <summary>
        /// MarkUnit/Areaの追加パターンの定義。Normalはマークくんやこころちゃん用。MarkAreaには現状Normalのみ。
        /// </summary>
        public enum MarkAreaValueType
        {
            /// <summary>
            /// Normal1 is 0 and Normal2 is 1, and the rest are single bits. digitalMark (4) and
            /// kana (8) equal ReadType's numbers of the same name, but kana2 is 0x10 here and 512
            /// in ReadType, so a cast between the two enums does not keep the meaning.
            /// </summary>
            Normal1 = 0x00,
            Normal2 = 0x01,
            digitalMark = 0x04,
            kana = 0x08,
            kana2 = 0x10,
            kana3 = 0x20,
            kana4 = 0x40,
            freeField = 0x80,
        }
        /// <summary>
        /// 方式3でMarkAreaValueTypeがデジ楽の場合のMarkUnitの向きを示す。
        /// </summary>
        public enum digitalMarkDirection
        {
            /// <summary>
        /// タテ（X軸が一定）
        /// </summary>
            タテ棒 = 1,
            /// <summary>
        /// ヨコ（Y軸が一定）
        /// </summary>
            ヨコ棒 = 2,
        }

        //方式3でMarkAreaValueTypeがデジ楽の場合のMarkUnitのアルゴリズムの種類
        public enum digitalMarkHistgramDirection
        {

            /// <summary>
        /// タテ（X軸が一定）
        /// </summary>
            X軸方向 = 1,
            /// <summary>
            /// X-axis members take 1 to 3 and Y-axis members take 11 to 13, so 0 and 4 to 10 name
            /// nothing and default() is unnamed.
            /// </summary>
            X軸方向上半分 = 2,
            X軸方向下半分 = 3,
            Y軸方向 = 11,
            Y軸方向左半分 = 12,
            Y軸方向右半分 = 13,
        }

        #region ScanSnap
        /// <summary>
        /// ScanSnapの設定で想定し得る状態
        /// </summary>
        public enum ConnectScanSnapMode
        {
            autoScan,
            scanSettingOnly
        }
        #endregion

        public enum DataFolderUserLevel
        {
            /// <summary>
            /// administrator is 0, so an unset level reads as administrator, not subuser.
            /// </summary>
            administrator,
            subuser
        }




        public enum Angle
        {
            /// <summary>
            /// Each value equals its rotation in degrees, so (int)Angle.degrees270 is 270.
            /// </summary>
            degrees0 = 0,
            degrees90 = 90,
            degrees180 = 180,
            degrees270 = 270
        }





        /// <summary>
        /// BarcodeのReadDirectionを指定できるようにする
        /// </summary>
        public enum BarcodeDirection
        {
            toTop,
            toBottom,
            toLeft,
            toRight
        }

        /// <summary>
        /// Barcodeの種別
        /// </summary>
        public enum BarcodeType
        {
            /// <summary>
            /// NW7 is 0 here but ReadType.barcode_NW7 is 1, and CODE39 is 1 here but 64 in
            /// ReadType. Converting between the two therefore needs an explicit mapping, not a
            /// cast.
            /// </summary>
            NW7,
            CODE39,
            CODE39_CheckDigit,
            CODE39_Number
        }


        /// <summary>
        /// 無枠判別で行方向に選別する場合と、列方向に近接する場合の選択用
        /// </summary>
        public enum FrameLessCategoryDirection
        {
            toTop,
            toBottom,
            toLeft,
            toRight
        }

        public enum ImageFilesSortItem
        {
            fileName,
            lastWriteTime
        }


        /// <summary>
        /// DigitalScoringMode型を扱うための宣言
        /// 意味は以下
        /// 値  名前                 説明
        /// 1   SkipScored     採点済みはスキップする。
        /// 2   Next    NEXT：とりあえず次へボタンを判定する。 新規ページ扱いでは、GradedPage行をすべて表示して、データが変更された場合は読取エラーありにしてとりあえず前に進ませる。
        /// </summary>
        public enum DigitalScoringMoveMode
        {
            SkipScored = 1,
            Next = 2,
        }

        //以下列挙型にflagsは付けてない
        //CorrectStateType
        /// <summary>
        /// Groupテーブルに入っているCorrectStateカラムの値力を表す。
        /// </summary>
        public enum CorrectStateType
        {
            /// <summary>
        /// 変更なし
        /// </summary>
            notChanged = 0x00,//値変更なし（特に処理をしない）
            /// <summary>
        /// 保存済み
        /// </summary>
            saved = 0x01,//値変更した（色をつける：）
            /// <summary>
        /// 確認済み
        /// </summary>
            confirmed = 0x02,//値変更した（色をつける）
            /// <summary>
        /// 消去
        /// </summary>
            corrected = 0x04,//値変更した（色をつける：DeleteBoldFontColor）
            /// <summary>
            /// raw shares 0 with notChanged, so the two compare equal and ToString on 0 may give
            /// either name. corrected_saved (0x05) is corrected | saved, and OR produces it even
            /// without [Flags]. notFind is -1 with all bits set, so check it with == before a mask
            /// such as &amp; saved, which would be non-zero for it.
            /// </summary>
            raw = 0x00,
            corrected_saved = 0x05,
            notFind = -1

        }

        /// <summary>
        /// 修正の入力方法
        /// </summary>
        public enum CorrectType
        {
            checkBox,
            textBox,
            noCorrect
        }

        public enum LocaleID
        {
            ja = 0x0411
        }

        public enum WorkingState
        {
            /// <summary>
            /// Values are explicit and out of order, exit is -1 and no member is 0, so
            /// default(WorkingState) names no state.
            /// </summary>
            waitingMainWindow = 0x01,
            scoring = 0x02,
            exit = -1,
            sheetReading = 0x03,
            questionSetting = 0x04,
            offlineScoring = 0x05,
            preScorerSetting = 0x06
        }
        public enum WorkingStateOnline
        {
            onlineScoringGraded = 0x01,
            onlineMerging = 0x02,
            exit = -1,
        }

        public enum attendanceSetting
        {
            nomark = 0x00,
            export = 0x01,
            nothing = 0x02

        }
        public enum useErrorSettingMode
        {
            normal = 0x00,
            isAttendanceMode = 0x01
        }
        public enum borderStyle
        {
            /// <summary>
            /// Implicit numbering from 0 to 7 follows declaration order, so inserting or moving a
            /// member changes every later number. The same holds for borderWeight and
            /// cellDirection.
            /// </summary>
            実線,
            波線,
            一点鎖線,
            二点鎖線,
            点線,
            二重線,
            斜め一点鎖線,
            線なし
        }
        public enum borderWeight
        {
            極細線,
            細線,
            中太線,
            太線
        }
        public enum cellDirection
        {
            下,
            左,
            右,
            上
        }

        /// <summary>
        /// ErrrorのEnum
        /// </summary>
        public enum ErrorJudgeType
        {
            /// <summary>
            /// The enum is not [Flags], yet each error after noError is one bit from 0x0100 upward,
            /// so errors combine by OR.
            /// </summary>
            noError = 0x00,
            noMarkError = 0x0100,
            multiMarkError = 0x0200,
            markCountError = 0x0400,
            markDigitError = 0x0800,
            markRangeError = 0x1000,
            markFormatError = 0x2000,
            matchValueError = 0x4000,
            duplicationError = 0x8000,
            nameListError = 0x10000,
            multiSelectionForDigitalMark = 0x20000,
            kanaConversionError = 0x40000,
            notScoring = 0x80000,
            /// <summary>
            /// 要件エラーObj
            /// </summary>
            markErrorRequirement = 0x100000,
            /// <summary>
            /// フォーマットエラーObj
            /// </summary>
            markErrorRequirement2 = 0x200000,
            markDigitErrorForDescriptionType = 0x400000,
            /// <summary>
        /// ご意見受付のフリーフィールド未記入用
        /// </summary>
            blankFreeField = 0x800000,
            /// <summary>
        /// でじらく用アンケート、質問が未回答エラー用。
        /// </summary>
            digiRakuQuestionnaireNoAnswer = 0x1000000,
            /// <summary>
            /// Int32.MaxValue is 0x7FFFFFFF, with bits 0 to 30 set, so (x &amp; allError) == x for
            /// every member above. For example, multiMarkError &amp; allError gives 0x0200.
            /// </summary>
            allError = Int32.MaxValue
        }

        public enum MarkErrorNumber : Int64
        {
            /// <summary>
            /// Although the base type is Int64, allError is Int32.MaxValue and sets only bits 0 to
            /// 30.
            /// </summary>
            noError = 0x00,
            allError = Int32.MaxValue
        }


        /// <summary>
        /// 読み取りエラーが発生した際の、エラー内容を定義した列挙型。
        /// </summary>
        [Flags]
        public enum ReadErrorType
        {
            /// <summary>
            /// Errors combine: PageError | AdjustPointError is 0x0C and prints as "PageError,
            /// AdjustPointError". NoError (0) passes HasFlag for any value, so test it with ==.
            /// </summary>
            NoError = 0,
            /// <summary>
        /// 画像データの変換エラー
        /// </summary>
            ImageConversionError = 0x01,
            /// <summary>
        /// 機能対応シートではない
        /// </summary>
            SheetTypeError = 0x02,
            /// <summary>
        /// ページが想定しているものではない
        /// </summary>
            PageError = 0x04,
            /// <summary>
        /// アジャストポイント検出エラー
        /// </summary>
            AdjustPointError = 0x08,
            /// <summary>
        /// ブランクシート
        /// </summary>
            BlankSheet = 0x10,
            /// <summary>
        /// シートが多すぎるエラー
        /// </summary>
            SheetExcessError = 0x20,
            /// <summary>
        /// ZIPファイルオープンエラー
        /// </summary>
            FailureOpenZIP = 0x40,
            /// <summary>
        /// PDFへの変換エラー
        /// </summary>
            FailureConvertPDF = 0x80,
            /// <summary>
        /// 画像ファイルの移動エラー「画像ファイルの移動に失敗しました。」
        /// </summary>
            FailureMoveImageFile = 0x100,
        }


        /// <summary>
        /// 読み取り対象の画像が含むイメージの枚数の種類を定義した列挙
        /// </summary>
        [Flags]
        public enum ReadImageMode
        {
            /// <summary>
            /// singleImage is 0 under [Flags], so HasFlag(singleImage) is true even for multiImage;
            /// use == to detect a single image.
            /// </summary>
            singleImage = 0,
            multiImage = 1
        }

        /// <summary>
        /// 処理対象の扱い
        /// </summary>
        [Flags]
        public enum ReadErrorProcessing
        {
            /// <summary>
            /// stop is 0, so HasFlag(stop) is always true; only == tells stop from skip.
            /// </summary>
            stop = 0,
            skip = 1
        }

        /// <summary>
        /// 科目enum
        /// </summary>
        public enum PriderenSubject
        {
            social = 1,
            math = 2,
            science = 3
        }
        /// <summary>
        /// 年の値
        /// </summary>
        public enum PriderenYear
        {
            year2022,
            year2023
        }
        public enum FreeFormatTabEnum
        {
            NumberRec = 0x01,
            NameRec = 0x02,
            ScoreRec = 0x03,
            CategoryRec = 0x04,
            QuestionRec = 0x05,
            SectionRec = 0x06,
        }

        [Flags]
        public enum TesseractLanguage
        {
            /// <summary>
            /// eng is 0 under [Flags], so jpn | eng equals jpn and an empty selection reads as eng.
            /// </summary>
            eng = 0x00,
            jpn = 0x01
        }
        public enum FrameLessSheetSize : int
        {
            A5 = 0x01,
            A4 = 0x02,
            A3 = 0x03,
            B5 = 0X04,
            B4 = 0X05
        }
        public enum FrameLessSheetSide
        {
            SingleSide = 0x01,
            DoubleSide = 0x02
        }
        public enum FrameLessSheetWherePage
        {
            onePage = 0x01,
            twoPage = 0x02,
            allPage = 0x03,
            selectPage = 0x04
        }
        public enum MergeErrorEnum
        {
            NoError,
            Conflict,
            NotScoring
        }

        public enum NameListProperty_IsKey
        {
            /// <summary>
            /// True is 1 and False is 0, matching Convert.ToInt32 of a bool, so a stored 0 or 1
            /// casts straight to this enum.
            /// </summary>
            True = 1,
            False = 0
        }

        public enum Orientation
        {
            Horizontal = 1,
            Vertical,
        }
        public enum TestOrExam
        {
            テスト = 1,
            試験 = 2,
        }

        public enum PartTypeEnum
        {
            Normal,
            TotalScore,
            freePart//枠無し 2021/01/25 追加
        }
        public enum RotateEnum
        {
            /// <summary>
            /// Right270 and Left90 are both -90, so they compare equal and ToString on -90 may give
            /// either name. The values are signed degrees, so (int)Right90 is 90.
            /// </summary>
            Right0 = 0,
            Right90 = 90,
            Right180 = 180,
            Right270 = -90,
            Left90 = -90
        }

    }

    public static class ErrorOptionName
    {
        /// <summary>
        /// These names start lower-case, while MarkErrorSettingOptionKey's start upper-case, so
        /// under ordinal comparison "minMarkCount" does not match "MinMarkCount".
        /// </summary>
        public const string MinMarkCount = "minMarkCount";
        public const string MaxMarkCount = "maxMarkCount";
        public const string MinMarkDigit = "minMarkDigit";
        public const string MaxMarkDigit = "maxMarkDigit";
        public const string MinMarkRange = "minMarkRange";
        public const string MaxMarkRange = "maxMarkRange";
        public const string MatchValue = "matchValue";
        public const string MarkFormat = "markFormat";
    }

    public struct MarkErrorSettingOptionKey
    {

        /// <summary>
        /// A struct of only const strings, read as MarkErrorSettingOptionKey.MinMarkCount; an
        /// instance carries no data. isCheckNull and the last three keys begin lower-case, unlike
        /// the rest.
        /// </summary>
        public const string MinMarkCount = "MinMarkCount";
        public const string MaxMarkCount = "MaxMarkCount";
        public const string MinMarkDigit = "MinMarkDigit";
        public const string MaxMarkDigit = "MaxMarkDigit";
        public const string MinMarkRange = "MinMarkRange";
        public const string MaxMarkRange = "MaxMarkRange";
        public const string RegexPattern = "RegexPattern";
        public const string isCheckNull = "isCheckNull";
        public const string MatchValue = "MatchValue";

        public const string RequirementTargetColumnName = "RequirementTargetColumnName";
        public const string RequirementTargetValue = "RequirementTargetValue";
        public const string RequirementMarkErrorID_True = "RequirementMarkErrorID_True";
        public const string RequirementMarkErrorID_False = "RequirementMarkErrorID_False";

        public const string answerBigQuestionCount = "answerBigQuestionCount";
        public const string startQuestionName = "startQuestionName";
        public const string endQuestionName = "endQuestionName";
    }
}
