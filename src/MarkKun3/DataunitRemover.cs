/*
 * Deletes a data unit and every descendant unit, together with what is stored for each. For each
 * ID it removes scanned data, names, question settings, order files, attendance, downloaded sheet
 * files, the recognition cache, tag ownership and pre-scorer settings. It also removes exam groups
 * for type1 units and the free-format settings file for type2 and type3 units. Only then are the
 * parent's monochrome-image record and the data unit itself removed. They go last because the loop
 * still reads each unit's type and sheet number from dataunitEntity.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;

using Core;
using static Core.BaseDAO;
using Definition;
using Definition.QuestionSetting;
using ScannedDataIF;
using QuestionSettingIF;
using NamelistIF;
using DataunitIF;

namespace MarkKun3 {
  /// <summary>
  /// データユニットと、それに関連して保存されているデータを削除するクラス。
  /// </summary>
  public class DataunitRemover {

    /// <summary>
    /// データユニット削除
    /// </summary>
    public void RemoveDataunit(string connectionString, long parentID, DBType dbType, ref Definition.DataunitEntity dataunitEntity) {

      // The parent is added after its children, so descendants are cleared before it.
      List<long> deleteDataUnits = dataunitEntity.GetAllChildDataunitIdList(parentID);
      deleteDataUnits.Add(parentID);

      // These entities are built once and reused for every deleted ID.
      AttendanceEntity attendanceEntity = new AttendanceEntity(connectionString, dbType);
      DownloadDataEntity_GGLCLSRM gsheetEntity = new DownloadDataEntity_GGLCLSRM(connectionString, dbType, parentID); //GoogleSheet連携Entity
      OutputExamGroupEntity outputExamGroupEntity = new OutputExamGroupEntity(dataunitEntity);

      foreach(long deleteID in deleteDataUnits) {
        //スキャンデータを削除する
        ScannedDataRemover.RemoveScannedDataUseDataunit(connectionString, deleteID, dbType, DirectoryPathGetter.GetCurrentSaveDirectoryPath(deleteID));

        // 名簿の削除
        NamelistManager.RemoveName(connectionString, dbType, deleteID);
        // 設問リストの削除
        QuestionSettingManager.RemoveQuestionSettingFromDb(connectionString, dbType, deleteID);
        // 設問の並び順(存在する場のみ)
        QuestionCategoryItemSorter.RemoveQuestionCategoryItemOrderFiles(deleteID);
        // 出欠情報の削除
        attendanceEntity.DeleteAttendanceValue(deleteID);
        // GoogleSheet連携のダウンロードファイル
        gsheetEntity.DeleteDownLoadFile_DataUnitID(deleteID);
        // 文字認識のキャッシュ
        CharacterRecognitionEntity.RemoveCharacterRecognitionData(connectionString, deleteID);
        // タグ付け情報
        QuestionSettingEntity.deleteQUESTIONTABLEGROUPOWNER(dataunitEntity.ConnectionString, DBType.SQLite, deleteID);

        // 要素情報の種類
        DataunitType dataType = dataunitEntity.GetDataunitType(deleteID);
        // 要素の情報タイプが定期試験の場合
        if(dataType == DataunitType.type1) {
          // 受験グループの削除
          outputExamGroupEntity.RemoveExam(deleteID);
        }

        //事前採点者削除
        ScorerEntity.RemovePreScorerSetting(connectionString, deleteID);

        // 複数クラス対応の欠席情報テーブルを削除
        AttendanceEntity.RemoveeFrameLessAbsenceTable(connectionString, dbType, deleteID);

        // Resolved again for each ID; a missing directory skips the file deletion.
        string freeformatSaveDir = Path.Combine(ConfigControler.GetUserConfigValue("RootSaveDirectoryPath", ""), "FreeFormat");
        if(Directory.Exists(freeformatSaveDir)) {
          // Only test (type3) and exam-subject (type2) units keep a settings file named by sheet
          // number.
          if(dataType == DataunitType.type3 || dataType == DataunitType.type2) {
            //フリーフォーマット関係の設定ファイルの削除
            string sheetNum = dataunitEntity.getSheetNum(deleteID);
            // Sheet number "12" gives "12.sssetting" in the FreeFormat directory.
            string fileName = Path.Combine(freeformatSaveDir, sheetNum + ".sssetting"); // ファイル名はシート番号
            if(File.Exists(fileName)) {
              File.Delete(fileName);
            }
          }
        }
      }

      UseMonochromeImageEntity useMonochromeImageEntity = new UseMonochromeImageEntity(connectionString, parentID);

      //モノクロ画像のレコードを削除する
      UseMonochromeImageEntity.DeleteRow(connectionString, parentID);

      //データユニット情報を削除する
      DataunitManager.RemoveDataunitById(parentID, ref dataunitEntity);
    }

  }

}
