/*
 * Exposes question-setting operations to the client as static methods. Most of them pass their
 * arguments straight to QuestionSettingBL.QuestionSettingManager or QuestionSettingEntityConveter
 * and return what those give back. Parameters passed by ref let the called layer change or replace
 * the caller's QuestionSettingEntity, SheetInfoEntity or index list. The export methods do some
 * work here: they convert the settings to a DataTable or DataSet and hand it to OutputData.
 * OutputFile and OutputCorrectAllInfoFile first adjust the entity's scoring types, the
 * single-table exports pick Excel or CSV from the path's extension, and the all-info export always
 * writes a multi-sheet Excel file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

using Core;
using static Core.BaseDAO;
using Definition;
using Definition.QuestionSetting;
using QuestionSettingBL;

namespace QuestionSettingIF
{
    /// <summary>
    /// クライアント側から問題設定を扱う際に利用するマネージャクラス
    /// </summary>
    public class QuestionSettingManager
    {
        /// <summary>
        /// シート情報、ファイルの内容から問題設定エンティティに変換する
        /// </summary>
        /// <param name="sheetInfoEntity">シート情報のエンティティ</param>
        /// <param name="sheetType">シートタイプ</param>
        /// <param name="fileContentsDt">ファイルの内容</param>
        /// <param name="questionSettingEntity">問題設定エンティティ</param>
        /// <param name="titleDt">項目と項目IDのデータテーブル</param>
        public static void ConvertFileContentsToQuestionSetting(SheetInfoEntity sheetInfoEntity, string sheetType, DataTable fileContentsDt, ref QuestionSettingEntity questionSettingEntity, DataTable titleDt)
        {
            // The entity is passed by ref, so the converter can fill it or swap in a new instance
            // that the caller then holds.
            QuestionSettingEntityConveter.ConvertFileContentsToQuestionSetting(sheetInfoEntity, sheetType, fileContentsDt, ref questionSettingEntity, titleDt);
        }

        /// <summary>
        /// ファイルの内容から問題設定エンティティに変換する
        /// </summary>
        /// <param name="fileContentsDt">ファイルの内容</param>
        /// <param name="questionnaireTableItemList">問題設定エンティティ</param>
        public static void ConvertFileContentsToQuestionnaireTableItems(DataTable fileContentsDt, System.Collections.Generic.IList<QuestionnaireTableItem> questionnaireTableItemList)
        {
            // Nothing is returned, so any converted items reach the caller only through the list
            // it passed in.
            QuestionSettingEntityConveter.ConvertFileContentsToQuestionnaireTableItems(fileContentsDt, questionnaireTableItemList);
        }

        /// <summary>
        /// ファイルから変換した問題設定エンティティをデータベースに登録できる問題設定エンティティに変換する
        /// </summary>
        /// <param name="questionSettingDisplayDt">問題設定のデータテーブル</param>
        /// <param name="questionSettingEntity">ファイルから変換した問題設定エンティティ</param>
        /// <returns></returns>
        public static bool CheckRegisterableEntity(DataTable questionSettingDisplayDt, QuestionSettingEntity questionSettingEntity)
        {
            // Only a bool comes back; the entity itself is not passed by ref here.
            return QuestionSettingBL.QuestionSettingManager.CheckRegisterableEntity(questionSettingDisplayDt, questionSettingEntity);
        }

        /// <summary>
        /// ファイルから変換した問題セッテイエンティティをデータベースに登録できる問題設定エンティティに変換する
        /// </summary>
        /// <param name="questionnaireTableItems">ファイルから変換した問題設定エンティティ</param>
        /// <returns></returns>
        public static bool CheckRegisterableEntity_Questionnaire(System.Collections.Generic.IList<QuestionnaireTableItem> questionnaireTableItems)
        {
            // Questionnaire counterpart of the check above, working on the item list instead of a
            // display table and entity.
            return QuestionSettingBL.QuestionSettingManager.CheckRegisterableEntity_Questionnaire(questionnaireTableItems);
        }

        /// <summary>
        /// 問題設定エンティティをファイルに書き出す
        /// </summary>
        /// <param name="questionSettingEntity">変換する問題設定エンティティ</param>
        /// <param name="filePath">ファイルの保存先</param>
        /// <param name="selectedQuestionNameType">問題名で表示しているかを表す変数</param>
        public static void OutputFile(ref QuestionSettingEntity questionSettingEntity, string filePath, int selectedQuestionNameType)
        {
            // This runs before the conversion so the exported table reflects the adjusted scoring
            // types; because the entity is ref, the caller's entity stays changed even if the
            // export later throws.
            QuestionSettingBL.QuestionSettingManager.SetScoringTypeForRegistable(ref questionSettingEntity);
            // The using block disposes the table once the writer returns or an exception leaves
            // the block.
            using (DataTable dt = QuestionSettingEntityConveter.ConvertQuestionSettingEntityToOutputFileDt(questionSettingEntity, selectedQuestionNameType))
            {
                // Path.GetExtension keeps the leading dot and the original letter case, and gives
                // an empty string for a path with no extension.
                string fileExtension = Path.GetExtension(filePath);
                // The match is exact and case-sensitive, so ".XLSX" or ".Csv" falls through to the
                // default branch.
                switch (fileExtension)
                {
                    case ".xlsx":
                        OutputData.OutputExcel(filePath, dt, null, true);
                        break;
                    case ".csv":
                        // Comma is passed as the field separator.
                        OutputData.OutputCSV(filePath, dt, ",", true);
                        break;
                    default:
                        // Any other extension, including none, throws before a file is written,
                        // although the scoring-type change above has already been applied.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// 問題設定エンティティをファイルに書き出す
        /// </summary>
        /// <param name="questionnaireTableItems">変換する問題設定エンティティ</param>
        /// <param name="filePath">ファイルの保存先</param>
        public static void OutputFile_Questionnaire(System.Collections.Generic.IList<QuestionnaireTableItem> questionnaireTableItems, string filePath)
        {
            // Unlike OutputFile, no scoring-type adjustment is made before the questionnaire items
            // are converted.
            using (DataTable dt = QuestionSettingEntityConveter.ConvertQuestionnaireTableItemToOutputFileDt(questionnaireTableItems))
            {
                string fileExtension = Path.GetExtension(filePath);
                // Same case-sensitive extension dispatch as OutputFile; anything but ".xlsx" or
                // ".csv" throws.
                switch (fileExtension)
                {
                    case ".xlsx":
                        OutputData.OutputExcel(filePath, dt, null, true);
                        break;
                    case ".csv":
                        OutputData.OutputCSV(filePath, dt, ",", true);
                        break;
                    default:
                        // Throws for an unsupported or missing extension before anything is
                        // written.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// 演算項目からの加点と付記情報没の正誤を出力できるファイルを作成する
        /// </summary>
        /// <param name="questionSettingEntity">問題設定エンティティ</param>
        /// <param name="scannedDataEntity">読み取りデータユニットに関する複数のアクセスメソッドを含むJanめ専用クラス</param>
        /// <param name="filePath">保存先のファイルの場所</param>
        /// <param name="selectedQuestionNameType">0：設問番号で表示　1：問題名で表示</param>
        /// <param name="FreeFormatPartDrArray">QuestionSettingEntityのmarkCategoryDisplayDrArrayとcategoryScoreDisplayDrArrayのみ</param>
        /// <param name="categoryNameListSD">分類項目名を保存したSortedDictionary</param>
        /// <param name="tempCharRecSettingList">文字認識設定</param>
        /// <param name="dicSheetPageAngle">左回転設定</param>
        /// <param name="dicGrader">採点者のSortedDictionary</param>
        public static void OutputCorrectAllInfoFile(ref QuestionSettingEntity questionSettingEntity, ScannedDataEntityUseDataUnit scannedDataEntity, string filePath, int selectedQuestionNameType, SortedDictionary<int, IEnumerable<DataRow>> FreeFormatPartDrArray, SortedDictionary<int, List<string>> categoryNameListSD, List<Core.CharacterRecognition.CharacterRecognitionSetting> tempCharRecSettingList, Dictionary<int, long> dicSheetPageAngle, Dictionary<string, string> dicGrader, IEnumerable<DataRow> categoryScoreParts)
        {
            // As in OutputFile, the caller's entity keeps the adjusted scoring types after the
            // call.
            QuestionSettingBL.QuestionSettingManager.SetScoringTypeForRegistable(ref questionSettingEntity);
            // All the extra inputs (scanned data, category names, character recognition settings,
            // page angles, graders, category score parts) go to the converter, which builds one
            // DataSet for the whole export.
            using (DataSet sheetDs = QuestionSettingEntityConveter.ConvertAllQuestionSettingEntityToOutputFileDt(questionSettingEntity, scannedDataEntity, selectedQuestionNameType, FreeFormatPartDrArray, categoryNameListSD, tempCharRecSettingList, dicSheetPageAngle, dicGrader, categoryScoreParts))
            {
                // No extension check is made here, so the file is written as Excel whatever
                // extension filePath has.
                OutputData.OutputExcelMultiSheet(filePath, sheetDs, true);
            }
        }

        /// <summary>
        /// 指定された問題カテゴリを作成できるかどうかの警告メッセージ文を取得する
        /// </summary>
        /// <param name="categoryName">作成したい問題カテゴリ名</param>
        /// <param name="questionSettingEntity">問題設定情報を保持するエンティティ</param>
        /// <returns>作成できるときは空文字、作成できないときは考えられる原因を表す文字列</returns>
        public static string GetAlert_AddCategory(string categoryName, QuestionSettingEntity questionSettingEntity)
        {
            // The add method below takes no alert result, so a caller that wants this check runs
            // it first and acts on a non-empty message itself.
            return QuestionSettingBL.QuestionSettingManager.GetAlert_AddCategory(categoryName, questionSettingEntity);
        }

        /// <summary>
        /// 問題カテゴリの編集ができるかどうかの警告メッセージ文を取得する
        /// </summary>
        /// <param name="oldCategoryName">編集したい問題カテゴリの名前</param>
        /// <param name="newCategoryName">編集後の名前</param>
        /// <param name="questionSettingEntity">問題設定情報を保持するエンティティ</param>
        /// <returns>編集できるときは空文字、編集できないときはその場合を表す文字列</returns>
        public static string GetAlert_EditCategory(string oldCategoryName, string newCategoryName, QuestionSettingEntity questionSettingEntity)
        {
            // Same pattern as the add check: EditQuestionCategory does not take this message, so
            // the caller runs the check beforehand.
            return QuestionSettingBL.QuestionSettingManager.GetAlert_EditCategory(oldCategoryName, newCategoryName, questionSettingEntity);
        }


        /// <summary>
        /// 指定された問題カテゴリを作成する
        /// 作成するとき、画面上の全ての問題カテゴリ名が同じにならないように調整して作成する
        /// </summary>
        /// <param name="categoryName">作成したい問題カテゴリ名</param>
        /// <param name="parentID">マーク分類項目テーブルの親ID</param>
        /// <param name="questionSettingEntity">問題設定情報を保持するエンティティ</param>
        public static void AddQuestionCategory(string categoryName, long parentID, ref QuestionSettingEntity questionSettingEntity)
        {
            // parentID and the entity are handed on unchanged; the BL layer adjusts the name and
            // updates the caller's entity through the ref.
            QuestionSettingBL.QuestionSettingManager.AddQuestionCategory(categoryName, parentID, ref questionSettingEntity);
        }

        /// <summary>
        /// 問題カテゴリを編集する
        /// 編集後の問題カテゴリ名が画面上で常にユニークになるように調整して編集を行う
        /// </summary>
        /// <param name="oldCategoryName">編集したい問題カテゴリの名前</param>
        /// <param name="newCategoryName">編集後の名前</param>
        /// <param name="questionSettingEntity">問題設定情報を保持するエンティティ</param>
        public static void EditQuestionCategory(string oldCategoryName, string newCategoryName, ref QuestionSettingEntity questionSettingEntity)
        {
            // The rename and any uniqueness adjustment happen in the BL layer on the caller's
            // entity through the ref.
            QuestionSettingBL.QuestionSettingManager.EditQuestionCategory(oldCategoryName, newCategoryName, ref questionSettingEntity);
        }

        /// <summary>
        /// 問題カテゴリの削除を行う
        /// 問題分類として付記情報が指定されていた場合、それも削除する
        /// 削除した後の各配点のインデックスの構造が飛ばず連続するように調整を行う
        /// </summary>
        /// <param name="categoryName">削除する問題カテゴリの名前</param>
        /// <param name="questionSettingEntity">問題設定情報を保持するエンティティ</param>
        public static void RemoveQuestionCategory(string categoryName, ref QuestionSettingEntity questionSettingEntity)
        {
            // Removal of linked supplementary info and renumbering of the score indices are left
            // to the BL layer, which edits the caller's entity.
            QuestionSettingBL.QuestionSettingManager.RemoveQuestionCategory(categoryName, ref questionSettingEntity);
        }

        /// <summary>
        /// QuestionSettingEntityをデータベースに保存する
        /// </summary>
        /// <param name="questionSettingEntity">DBに保存する問題設定エンティティ</param>
        /// <param name="parentId"></param>
        /// <param name="bMenuItemExportEntry">DataRow.Fieldの型変換を行う(メニュー項目の外部データ登録で使われる場合はtrue)</param>
        public static void SaveQuestionSetting(ref QuestionSettingEntity questionSettingEntity, long parentId, bool bMenuItemExportEntry = false)
        {
            // bMenuItemExportEntry defaults to false, so callers outside the menu-item external
            // data registration can leave it out.
            QuestionSettingBL.QuestionSettingManager.SaveQuestionSetting(ref questionSettingEntity, parentId, bMenuItemExportEntry);
        }

        /// <summary>
        /// QuestionSettingEntityをデータベースに保存する(アンケート用)
        /// </summary>
        /// <param name="questionSettingEntity"></param>
        /// <param name="questionnaireTableItemList"></param>
        /// <param name="settingFreeFormat"></param>
        /// <param name="parentId"></param>
        /// <param name="bMenuItemExportEntry"></param>
        public static void SaveQuestionSetting_forQuestionnaire(ref QuestionSettingEntity questionSettingEntity, System.Collections.Generic.List<QuestionnaireTableItem> questionnaireTableItemList, bool settingFreeFormat, long parentId, bool bMenuItemExportEntry = false)
        {
            // The questionnaire item list and the settingFreeFormat flag are passed on with the
            // entity and parent ID.
            QuestionSettingBL.QuestionSettingManager.SaveQuestionSetting_forQuestionnaire(ref questionSettingEntity, questionnaireTableItemList, settingFreeFormat, parentId, bMenuItemExportEntry);
        }

        /// <summary>
        /// DBから読みとりデータユニットに紐づいた問題設定を削除する
        /// </summary>
        /// <param name="connectionString">DBに接続するコネクションストリング</param>
        /// <param name="dbType">使用するDBの種類</param>
        /// <param name="parentId">読み取りデータユニットID</param>
        public static void RemoveQuestionSettingFromDb(string connectionString, DBType dbType, long parentId)
        {
            // Unlike the save methods, this one takes its own connection string and database type
            // and passes them to the BL layer.
            QuestionSettingBL.QuestionSettingManager.RemoveQuestionSettingFromDb(connectionString, dbType, parentId);
        }

        /// <summary>
        /// データユニットIDと子番の組み合わせの一覧を取得する
        /// </summary>
        /// <returns></returns>
        public static List<string> GetDataUnitID_SubSerialNumberList()
        {
            // Takes no input, so the data source for the list is fixed inside the BL layer.
            return QuestionSettingBL.QuestionSettingManager.GetDataUnitID_SubSerialNumberList();
        }

        /// <summary>
        /// 表示用の配点文字列をDataRowに格納する形に変換する
        /// </summary>
        /// <param name="scoreText">変換前の配点(Textへの格納文字列)</param>
        /// <param name="questionName">問題名</param>
        /// <param name="questionSettingEntity">問題設定情報を保持するエンティティ</param>
        /// <returns>変換後の配点(DataRowへの格納文字列)</returns>
        public static string TransformScoreText(string scoreText, string questionName, QuestionSettingEntity questionSettingEntity)
        {
            // This overload needs the question name and entity, which the BL layer uses for the
            // conversion.
            return QuestionSettingBL.QuestionSettingManager.TransformScoreText(scoreText, questionName, questionSettingEntity);
        }

        /// <summary>
        /// 表示用の配点文字列をDataRowに格納する形に変換する
        /// </summary>
        /// <param name="scoreText">変換前の配点(Textへの格納文字列)</param>
        /// <param name="isDigitalScoring">選択肢以外(文字列を含む場合に無効になる)</param>
        /// <returns>変換後の配点(DataRowへの格納文字列)</returns>
        public static string TransformScoreText(string scoreText, bool isDigitalScoring)
        {
            // This overload needs only the text and a flag, with no question name or entity.
            return QuestionSettingBL.QuestionSettingManager.TransformScoreText(scoreText, isDigitalScoring);
        }

        /// <summary>
        /// 設定情報をポップアップ設定ウィンドウで編集したテーブルから帳票シートにタイプチェンジ設定を反映させる
        /// </summary>
        /// <param name="questionSettingEntity">問題設定情報を保持するエンティティ</param>
        /// <param name="sheetInfoEntity">シートの情報を保持するエンティティ</param>
        /// <param name="sheetType">シートタイプ</param>
        /// <param name="changedQuestionDt">自由記述問題のポップアップ設定で編集した問題の情報</param>
        /// <param name="cancelScoringTypeList">設問の採点方法が選択肢かつ、ポップアップ設定で採点方法が記述になった設問のインデックスリスト</param>
        /// <param name="changedQuestionGroupOwnerDt">フリーフォーマットのタイプ変更を行う設問と解答群の情報</param>
        public static void ConvertQuestionSettingEntityToFreeFormat(ref QuestionSettingEntity questionSettingEntity, ref SheetInfoEntity sheetInfoEntity, string sheetType, DataTable changedQuestionDt, ref List<int> cancelScoringTypeList, bool isDigiRakuQuestionnaire, DataTable changedQuestionGroupOwnerDt)
        {
            // Three arguments are ref, so the converter can update the caller's question setting
            // entity, sheet info entity and the list of indices whose choice-based scoring was
            // cancelled.
            QuestionSettingEntityConveter.ConvertQuestionSettingEntityToFreeFormat(ref questionSettingEntity, ref sheetInfoEntity, sheetType, changedQuestionDt, ref cancelScoringTypeList, isDigiRakuQuestionnaire, changedQuestionGroupOwnerDt);
        }

        /// <summary>
        /// ポップアップ設定でタイプを変更したことによる演算項目の加点、付記情報の没について確認する
        /// </summary>
        /// <param name="fileContentsDt">フォーマットデータ(マーク分類項目の値をもたない)</param>
        /// <param name="questionSettingEntity">データベースから読み取ったデータユニットに紐づいている問題設定</param>
        /// <returns>付記情報取り消し線を引くgroupIdのリスト</returns>
        public static List<long> CheckDiffPointAdditionDeduction(DataTable fileContentsDt, QuestionSettingEntity questionSettingEntity)
        {
            // The returned list holds group IDs, which the doc comment ties to the supplementary
            // info entries to show struck through.
            return QuestionSettingEntityConveter.CheckDiffPointAdditionDeduction(fileContentsDt, questionSettingEntity);
        }

        /// <summary>
        /// 問題設定情報の解答群設定にフリーフォーマット情報を反映させる
        /// </summary>
        /// <param name="questionSettingEntity">フリーフォーマット情報に反映したい設問からフリーフォーマットを生成したエンティティ</param>
        /// <param name="groupDr">マーク読取情報エンティティの解答群の DataRow</param>
        /// <param name="ownerDr">マーク読取情報エンティティの設問の DataRow</param>
        /// <param name="sheetInfoEntity">シートの情報を保持するエンティティ</param>
        /// <returns></returns>
        public static DataRow SetGroupSettingDr(ref QuestionSettingEntity questionSettingEntity, DataRow groupDr, DataRow ownerDr, SheetInfoEntity sheetInfoEntity)
        {
            // The DataRow comes from the converter, and the entity is passed by ref so the
            // converter may also change it.
            return QuestionSettingEntityConveter.SetGroupSettingDr(ref questionSettingEntity, groupDr, ownerDr, sheetInfoEntity);
        }
    }
}
