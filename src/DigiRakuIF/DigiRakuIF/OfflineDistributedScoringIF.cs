/*
 * Exposes offline distributed scoring as static calls that forward every argument unchanged to the
 * matching OfflineDistributedScoringBL method and return its result. There are four steps: writing
 * the data packages handed to scorers, importing one package with its distribution time, writing
 * scoring results for the chosen data units, and importing a list of result files. OutputData and
 * ImportResult also take a BackgroundWorkerCustom, so they are the two calls meant to run on a
 * worker. Each step returns a bool, which per the summaries is false when the user closes the
 * operation.
 */
using Core;
using Definition;
using DigiRakuBL;
using DigiRakuCore;
using System;
using System.Collections.Generic;
using System.Windows;

namespace DigiRakuIF
{
    /// <summary>
    /// Has no fields and only static methods, so no instance is needed.
    /// </summary>
    public class OfflineDistributedScoringIF
    {
        #region データ出力

        /// <summary>
        /// 採点者へ配布する為のインポート用の.dsor形式のファイルを作成する。※現在は.zip形式
        /// </summary>
        ///<param name="outputDirectoryPath">出力先ディレクトリのパス</param>
        ///<param name="rootSaveDirectoryPath">読込済み画像保存先ルートディレクトリ</param>
        /// <param name="dataUnitIDList">ScannedData_0xxxのDataUnitID。複数選択された場合はそのIDリスト。</param>
        /// <param name="scorerDataList">担当採点者一覧（採点者ID、採点者名）</param>
        /// <param name="owner">Owner</param>
        /// <param name="bgWorker">Workerクラス</param>
        /// <returns> Closeされた場合falseを返す</returns>
        public static bool OutputData(string outputDirectoryPath, string rootSaveDirectoryPath, IList<long> dataUnitIDList, IList<ScorerData> scorerDataList, Window owner, BackgroundWorkerCustom bgWorker)
        {
            // dataUnitIDList may hold one DataUnitID or several when many are selected;
            // scorerDataList names the scorers who receive the output.
            return OfflineDistributedScoringBL.OutputData(outputDirectoryPath, rootSaveDirectoryPath, dataUnitIDList, scorerDataList, owner, bgWorker);
        }

        #endregion データ出力

        #region データインポート

        /// <summary>
        /// OFFLINE配布採点:データインポート
        /// </summary>
        /// <param name="filePath">.dsorファイル</param>
        /// <param name="rootSaveDirectoryPath">ルートディレクトリパス</param>
        /// <param name="owner"></param>
        /// <param name="dateTime">配布時間</param>
        public static bool ImportData(string filePath, string rootSaveDirectoryPath, Window owner, DateTime dateTime)
        {
            // dateTime is the distribution time and is passed on untouched; the window is the
            // owner for any dialog the import shows.
            return OfflineDistributedScoringBL.ImportData(filePath, rootSaveDirectoryPath, owner, dateTime);
        }

        #endregion データインポート

        #region 採点結果出力

        /// <summary>
        /// 採点者へ配布する為のインポート用の.dsor形式のファイルを作成する
        /// </summary>
        /// <param name="outputFilePath">ファイル出力先のパス</param>
        /// <param name="rootSaveDirectoryPath">読込済み画像保存先ルートディレクトリ</param>
        /// <param name="owner">呼元のWindowオブジェクト</param>
        /// <param name="dataUnitIDList">ScannedData_0xxxのDataUnitID。複数選択された場合はそのIDリスト</param>
        public static bool OutputResult(string outputFilePath, string rootSaveDirectoryPath, Window owner, List<long> dataUnitIDList)
        {
            // Unlike OutputData, this takes a concrete List<long> and writes to one file path
            // instead of a directory.
            return OfflineDistributedScoringBL.OutputResult(outputFilePath, rootSaveDirectoryPath, owner, dataUnitIDList);
        }

        #endregion 採点結果出力

        #region データインポート

        /// <summary>
        /// OFFLINE配布採点:採点結果データインポート
        /// </summary>
        /// <param name="importFilePathList">.dsorファイルのパスがフルパスでコンテナに入ったもの</param>
        /// <param name="rootSaveDirectoryPath">ルートディレクトリパス</param>
        /// <param name="owner"></param>
        /// <param name="bgWorker">BackGroundWorker</param>
        /// <returns>Closeされた場合falseを返す</returns>
        public static bool ImportResult(IList<string> importFilePathList, string rootSaveDirectoryPath, Window owner, BackgroundWorkerCustom bgWorker)
        {
            // Every path in importFilePathList is expected to be a full path to a result file; the
            // worker is handed on for progress reporting.
            return OfflineDistributedScoringBL.ImportResult(importFilePathList, rootSaveDirectoryPath, owner, bgWorker);
        }

        #endregion データインポート
    }
}
