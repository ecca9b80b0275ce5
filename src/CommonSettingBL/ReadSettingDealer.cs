using CommonXDAO;
using Core;
using Definition;
using static Definition.Enums;
using System;
using System.Collections.Generic;
using System.Data;

namespace CommonSettingBL
{
    /// <summary>
    /// 読取設定取扱クラス
    /// </summary>
    public class ReadSettingDealer
    {
        /// <summary>
        /// 接続文字列（読取設定）
        /// </summary>
        private string connStringReadSetting;
        /// <summary>
        /// 読取設定エンティティ
        /// </summary>
        private ReadSettingEntity readSettingEntity;
        /// <summary>
        /// 対象のデータベース
        /// </summary>
        private Core.BaseDAO.DBType targetDB;

        // レートバーの目盛一つ当たりの値調整用
        private const double tickValue_Oval = 3;
        /// <summary>
        /// Scale per track-bar tick for each threshold. The offset grows with the square of the bar
        /// position, and check moves twice as fast as oval.
        /// </summary>
        private const double tickValue_Check = 6;
        private const double tickValue_Digital = 3000;

        /// <summary>
        /// コンストラクター
        /// </summary>
        /// <param name="connStringReadSetting">接続文字列</param>
        /// <param name="targetDB">対象のデータベース</param>
        public ReadSettingDealer(string connStringReadSetting, Core.BaseDAO.DBType targetDB)
        {
            // 接続文字列（読取設定）
            this.connStringReadSetting = connStringReadSetting;
            // 対象のデータベース
            this.targetDB = targetDB;

            // All read settings are loaded once into the entity, and the DAO is disposed straight
            // after. Later getters and setters work only on this in-memory copy until SaveSetting
            // writes it back.
            using (var readSettingDAO = new CommonXDAO.ReadSettingDAO(connStringReadSetting, targetDB))
            {
                // 読取設定エンティティ取得
                this.readSettingEntity = new ReadSettingEntity(readSettingDAO.GetDataSet());
            }
        }

        /// <summary>
        /// 設定保存
        /// </summary>
        public void SaveSetting()
        {
            // 読取設定テーブル
            this.readSettingEntity.UpdateDataBase(this.connStringReadSetting, this.targetDB);
        }

        /// <summary>
        /// 一時フォルダー
        /// </summary>
        /// <returns>一時フォルダー</returns>
        public string GetTemporaryFolderPath()
        {
            // 一時フォルダーを返す
            return this.readSettingEntity.GetTemporaryFolderPath();
        }

        /// <summary>
        /// Twainスキャナー使用
        /// </summary>
        /// <returns>Twainスキャナー使用</returns>
        public bool GetUsesTwainScanner()
        {
            // Twainスキャナー使用を返す
            return this.readSettingEntity.GetUsesTwainScanner();
        }

        /// <summary>
        /// 起動時にスキャナー選択を促す
        /// </summary>
        /// <returns>起動時にスキャナー選択を促す</returns>
        public bool GetSelectSourceOnLoadFormReading()
        {
            // 起動時にスキャナー選択を促すを返す
            return this.readSettingEntity.GetSelectSourceOnLoadFormReading();
        }

        /// <summary>
        /// Jpeg読み込み使用
        /// </summary>
        /// <returns>Jpegファイル読込使用</returns>
        public bool GetUsesJpegFileReading()
        {
            // Jpeg読み込みファイルを返す
            return this.readSettingEntity.GetUsesJpegFileReading();
        }

        /// <summary>
        /// ScanSnap連携
        /// </summary>
        /// <returns>ScanSnap連携</returns>
        public bool GetConnectScanSnap()
        {
            // ScanSnap連携を返す
            return this.readSettingEntity.GetConnectScanSnap();
        }

        /// <summary>
        /// ScanSnapモード
        /// </summary>
        /// <returns>ScanSnapモード</returns>
        public ConnectScanSnapMode GetConnectScanSnapMode()
        {
            // ScanSnapモードを返す
            return this.readSettingEntity.GetConnectScanSnapMode();
        }

        /// <summary>
        /// 監視フォルダー
        /// </summary>
        /// <returns>監視フォルダー</returns>
        public string GetWatchDirectoryPath()
        {
            // 監視フォルダーを返す
            return this.readSettingEntity.GetWatchDirectoryPath();
        }

        /// <summary>
        /// サブフォルダーまで検索使用設定の表示
        /// </summary>
        /// <returns>サブフォルダーまで検索使用設定</returns>
        public bool GetUsesSearchesSubfolderSetting()
        {
            // サブフォルダーまで検索使用設定の表示を返す
            return this.readSettingEntity.GetUsesSearchesSubfolderSetting();
        }

        /// <summary> 
        /// サブフォルダーまで検索 
        /// </summary> 
        /// <returns>サブフォルダーまで検索</returns> 
        public bool GetSearchesSubfolder()
        {
            // サブフォルダーまで検索
            return this.readSettingEntity.GetSearchesSubfolder();
        }

        /// <summary>
        /// 保存先フォルダ使用
        /// </summary>
        /// <returns>保存先フォルダ使用</returns> 
        public bool GetUsesSaveDirectoryPath()
        {
            // 保存先フォルダ使用
            return this.readSettingEntity.GetUsesSaveDirectoryPath();
        }

        /// <summary> 
        /// 加工時に画像方向を調整する
        /// </summary> 
        /// <returns>加工時に画像方向を調整する</returns> 
        public bool GetRotatesImage()
        {
            // 加工時に画像方向を調整する
            return this.readSettingEntity.GetRotatesImage();
        }

        /// <summary> 
        /// Jpgファイルへの保存時にファイル名を採番 
        /// </summary> 
        /// <returns>Jpgファイルへの保存時にファイル名を採番</returns> 
        public bool GetChangesJpgFileName()
        {
            // Jpgファイルへの保存時にファイル名を採番
            return this.readSettingEntity.GetChangesJpgFileName();
        }

        /// <summary> 
        /// 読み取り対象の指定 
        /// </summary> 
        /// <returns>読み取り対象の指定</returns> 
        public Definition.Enums.ReadImageMode GetReadTargetMode()
        {
            // 読み取り対象の指定
            return this.readSettingEntity.GetReadTargetMode();
        }

        /// <summary> 
        /// プレビュー画像ディレクトリ名 
        /// </summary> 
        /// <returns>プレビュー画像ディレクトリ名</returns> 
        public string GetDirectoryNameDisplayImage()
        {
            // プレビュー画像ディレクトリ名
            return this.readSettingEntity.GetDirectoryNameDisplayImage();
        }

        /// <summary> 
        /// 読取り画像ディレクトリ名 
        /// </summary> 
        /// <returns>読取り画像ディレクトリ名</returns> 
        public string GetDirectoryNameReadImage()
        {
            // 読取り画像ディレクトリ名
            return this.readSettingEntity.GetDirectoryNameReadImage();
        }

        /// <summary> 
        /// 仕切紙設定テーブル 
        /// </summary> 
        /// <returns>仕切紙設定テーブル</returns> 
        public DataTable GetSegmentSetting()
        {
            // 仕切紙設定テーブルを返す
            return this.readSettingEntity.GetSegmentSettingDt();
        }

        /// <summary> 
        /// 黒枠除去 
        /// </summary> 
        /// <returns>黒枠除去</returns> 
        public bool GetRemoveEdgeBlack()
        {
            // 黒枠除去を返す
            return this.readSettingEntity.GetRemoveEdgeBlack();
        }

        /// <summary> 
        /// 黒枠除去範囲 
        /// </summary> 
        /// <returns>黒枠除去範囲</returns> 
        public int GetRebRange()
        {
            // 黒枠除去範囲を返す
            return this.readSettingEntity.GetRebRange();
        }

        /// <summary> 
        /// 画像の傾き自動補正を行う 
        /// </summary> 
        /// <returns>画像の傾き自動補正を行う</returns> 
        public bool GetUsesImageAligner()
        {
            // 画像の傾き自動補正を行う
            return this.readSettingEntity.GetUsesImageAligner();
        }
        /// <summary>
        /// 人によるチェックを促す
        /// </summary>
        /// <returns>人によるチェックを促す</returns>
        public bool GetShowsExitDialog()
        {
            // 人によるチェックを促すを返す
            return this.readSettingEntity.GetShowsExitDialog();
        }

        /// <summary>
        /// 終了時確認ダイアログ表示間隔
        /// </summary>
        /// <returns>終了時確認ダイアログ表示間隔</returns>
        public int GetExitDialogSpan()
        {
            // 終了時確認ダイアログ表示間隔
            return this.readSettingEntity.GetExitDialogSpan();
        }
        /// <summary>
        /// 検知感度
        /// </summary>
        /// <returns>検知感度</returns>
        public int GetSensitivity()
        {
            // 検知感度
            return this.readSettingEntity.GetSensitivity();
        }

        /// <summary> 
        /// 読取エラー時の処理 
        /// </summary> 
        /// <returns>読取エラー時の処理</returns> 
        public ReadErrorProcessing GetReadErrorProcessing()
        {
            // 読取エラー時の処理を返す
            return this.readSettingEntity.GetReadErrorProcessing();
        }

        /// <summary> 
        /// 画像ファイル拡張子フィルタ設定 
        /// </summary> 
        /// <returns>画像ファイル拡張子フィルタ設定</returns> 
        public string[] GetImageFileExtension()
        {
            // 画像ファイル拡張子フィルタ設定を返す
            return this.readSettingEntity.GetImageFileExtension();
        }

        /// <summary> 
        /// 読取対象画像ファイルソート設定
        /// </summary> 
        /// <returns>読取対象画像ファイルソート設定</returns> 
        public ImageFilesSortItem[] GetImageFilesSortItems()
        {
            // 読取対象画像ファイルソート設定を返す
            return this.readSettingEntity.GetImageFilesSortItems();
        }

        /// <summary> 
        /// 指定した読取対象フォルダー名すでに存在したら上書きする 
        /// </summary> 
        /// <returns>指定した読取対象フォルダー名すでに存在したら上書きする</returns> 
        public bool GetAllowOverwriteImageFile()
        {
            // 指定した読取対象フォルダー名すでに存在したら上書きする
            return this.readSettingEntity.GetAllowOverwriteImageFile();
        }

        /// <summary> 
        /// 分割読取対象ファイルがZIPファイルの場合はそのまま処理する。 
        /// </summary> 
        /// <returns>分割読取対象ファイルがZIPファイルの場合はそのまま処理する。</returns> 
        public bool GetReadZipFile()
        {
            // 分割読取対象ファイルがZIPファイルの場合はそのまま処理する。
            return this.readSettingEntity.GetReadZipFile();
        }

        /// <summary> 
        /// 分割読取対象ファイルがPdfファイルの場合はそのまま処理する。 
        /// </summary> 
        /// <returns>分割読取対象ファイルがPdfファイルの場合はそのまま処理する。</returns> 
        public bool GetReadPdfFile()
        {
            // 分割読取対象ファイルがPdfファイルの場合はそのまま処理する。
            return this.readSettingEntity.GetReadPdfFile();
        }

        /// <summary>
        /// 一時フォルダー
        /// </summary>
        /// <param name="value">一時フォルダー</param>
        public void SetTemporaryFolderPath(string value)
        {
            // 一時フォルダーを設定する
            this.readSettingEntity.SetTemporaryFolderPath(value);
        }

        /// <summary>
        /// Twainスキャナー使用
        /// </summary>
        /// <param name="value">Twainスキャナー使用 True=使用 False=未使用</param>
        public void SetUsesTwainScanner(bool value)
        {
            // Twainスキャナー使用を設定する
            this.readSettingEntity.SetUsesTwainScanner(value);
        }

        /// <summary>
        /// 起動時にスキャナー選択を促す
        /// </summary>
        /// <param name="value">起動時にスキャナー選択を促す True=促す False=促さない</param>
        public void SetSelectSourceOnLoadFormReading(bool value)
        {
            // 起動時にスキャナー選択を促すを設定する
            this.readSettingEntity.SetSelectSourceOnLoadFormReading(value);
        }

        /// <summary>
        /// ScanSnap連携
        /// </summary>
        /// <param name="value">ScanSnap連携 True=連携する False=連携しない</param>
        public void SetConnectScanSnap(bool value)
        {
            // ScanSnap連携を設定する
            this.readSettingEntity.SetConnectScanSnap(value);
        }

        /// <summary>
        /// ScanSnapモード
        /// </summary>
        /// <param name="value">ScanSnapモード</param>
        public void SetConnectScanSnapMode(ConnectScanSnapMode value)
        {
            // ScanSnapモードを設定する
            this.readSettingEntity.SetConnectScanSnapMode(value);
        }

        /// <summary>
        /// 監視フォルダー
        /// </summary>
        /// <param name="value">監視フォルダー</param>
        public void SetWatchDirectoryPath(string value)
        {
            // 監視フォルダーを設定する
            this.readSettingEntity.SetWatchDirectoryPath(value);
        }

        /// <summary> 
        /// サブフォルダーまで検索使用設定の表示 
        /// </summary> 
        /// <param name="value">サブフォルダーまで検索使用設定の表示 True=表示 False=非表示</param> 
        public void SetUsesSearchesSubfolderSetting(bool value)
        {
            // サブフォルダーまで検索使用設定の表示を設定する
            this.readSettingEntity.SetUsesSearchesSubfolderSetting(value);
        }

        /// <summary> 
        /// サブフォルダーまで検索 
        /// </summary> 
        /// <param name="value">サブフォルダーまで検索 True=検索 False=未検索</param> 
        public void SetSearchesSubfolder(bool value)
        {
            // サブフォルダーまで検索を設定する
            this.readSettingEntity.SetSearchesSubfolder(value);
        }

        /// <summary> 
        /// 加工時に画像方向を調整する 
        /// </summary> 
        /// <param name="value">加工時に画像方向を調整する True=調整する False=調整しない</param> 
        public void SetRotatesImage(bool value)
        {
            // 加工時に画像方向を調整するを設定する
            this.readSettingEntity.SetRotatesImage(value);
        }

        /// <summary> 
        /// Jpgファイルへの保存時にファイル名を採番 
        /// </summary> 
        /// <param name="value">Jpgファイルへの保存時にファイル名を採番 True=採番する False=採番しない</param> 
        public void SetChangesJpgFileName(bool value)
        {
            // Jpgファイルへの保存時にファイル名を採番を設定する
            this.readSettingEntity.SetChangesJpgFileName(value);
        }

        /// <summary> 
        /// 読み取り対象の指定 
        /// </summary> 
        /// <param name="value">読み取り対象の指定</param> 
        public void SetReadTargetMode(ReadImageMode value)
        {
            // 読み取り対象の指定を設定する
            this.readSettingEntity.SetReadTargetMode(value);
        }

        /// <summary> 
        /// プレビュー画像ディレクトリ名 
        /// </summary> 
        /// <param name="value">プレビュー画像ディレクトリ名</param> 
        public void SetDirectoryNameDisplayImage(string value)
        {
            // プレビュー画像ディレクトリ名を設定する
            this.readSettingEntity.SetDirectoryNameDisplayImage(value);
        }

        /// <summary> 
        /// 読取り画像ディレクトリ名 
        /// </summary> 
        /// <param name="value">読取り画像ディレクトリ名</param> 
        public void SetDirectoryNameReadImage(string value)
        {
            // 読み取り画像ディレクトリ名を設定する
            this.readSettingEntity.SetDirectoryNameReadImage(value);
        }

        /// <summary> 
        /// 黒枠除去 
        /// </summary> 
        /// <param name="value">黒枠除去</param> 
        public void SetRemoveEdgeBlack(bool value)
        {
            // 黒枠除去を設定する
            this.readSettingEntity.SetRemoveEdgeBlack(value);
        }

        /// <summary> 
        /// 黒枠除去範囲 
        /// </summary> 
        /// <param name="value">黒枠除去範囲</param> 
        public void SetRebRange(int value)
        {
            // 黒枠除去範囲を設定する
            this.readSettingEntity.SetRebRange(value);
        }

        /// <summary>
        /// 人によるチェックを促す
        /// </summary>
        /// <param name="value">人によるチェックを促す</param>
        public void SetShowsExitDialog(bool value)
        {
            // 人によるチェックを促すを設定する
            this.readSettingEntity.SetShowsExitDialog(value);
        }

        /// <summary>
        /// 終了時確認ダイアログ表示間隔
        /// </summary>
        /// <param name="value">終了時確認ダイアログ表示間隔</param>
        public void SetExitDialogSpan(int value)
        {
            // Setters that go to the entity change memory only. The database keeps the old value
            // until SaveSetting is called.
            this.readSettingEntity.SetExitDialogSpan(value);
        }

        /// <summary> 
        /// 画像の傾き自動補正を行う 
        /// </summary> 
        /// <param name="value">画像の傾き自動補正を行う True=補正する False=補正しない</param> 
        public void SetUsesImageAligner(bool value)
        {
            // 画像の傾き自動補正を行うを設定する
            this.readSettingEntity.SetUsesImageAligner(value);
        }

        /// <summary>
        /// 検知感度
        /// </summary>
        /// <param name="value">検知感度</param>
        public void SetSensitivity(int value)
        {
            // 各閾値を調整する
            double ovalCurrentMultiplier = Convert.ToDouble(ConfigControler.GetAppConfigValue("ThresholdOval", "0.0"));
            // Each threshold starts from the app config's value, "0.0" when it has no key, so the
            // same sensitivity always gives the same thresholds.
            double checkCurrentMultiplier = Convert.ToDouble(ConfigControler.GetAppConfigValue("ThresholdCheck", "0.0"));
            double digitalCurrentMultiplier = Convert.ToDouble(ConfigControler.GetAppConfigValue("ThresholdDigital", "0.0"));

            // For value 2, oval gains 12, check gains 24 and digital gains 12000. For -2 the same
            // amounts are subtracted, and 0 leaves all three at the app config's values.
            ovalCurrentMultiplier += this.getCalibrationValueToMultiplier(tickValue_Oval, value);
            checkCurrentMultiplier += this.getCalibrationValueToMultiplier(tickValue_Check, value);
            digitalCurrentMultiplier += this.getCalibrationValueToMultiplier(tickValue_Digital, value);

            // The thresholds are written to user config, which the reader reads; the sensitivity
            // itself goes to the entity, which SaveSetting writes.
            this.readSettingEntity.SetSensitivity(value);
            ConfigControler.SetUserConfigValue("ThresholdOval", ovalCurrentMultiplier.ToString());
            ConfigControler.SetUserConfigValue("ThresholdCheck", checkCurrentMultiplier.ToString());
            ConfigControler.SetUserConfigValue("ThresholdDigital", digitalCurrentMultiplier.ToString());
        }

        /// <summary>
        /// Converts a signed track-bar position into a threshold offset: tick times position
        /// squared, carrying the position's sign. For a tick of 3, position 3 gives 27 and position
        /// -3 gives -27.
        /// </summary>
        private double getCalibrationValueToMultiplier(double tickValue, int trackBarValue)
        {
            // 目盛の値を二乗して調整
            double value = tickValue * Math.Pow(trackBarValue, 2);

            // 既定値より小さい場合
            if (trackBarValue < 0)
            {
                // 最後に負にしておく
                value = -value;
            }

            // Squaring drops the sign, so it is put back just above for negative positions.
            // Without that step, lowering the bar would raise the threshold.
            return value;
        }

        /// <summary> 
        /// 読取エラー時の処理 
        /// </summary> 
        /// <param name="value">読取エラー時の処理</param> 
        public void SetReadErrorProcessing(ReadErrorProcessing value)
        {
            // 読取エラー時の処理を設定する
            this.readSettingEntity.SetReadErrorProcessing(value);
        }

        /// <summary> 
        /// 画像ファイル拡張子フィルタ設定 
        /// </summary> 
        /// <param name="value">画像ファイル拡張子フィルタ設定</param> 
        public void SetImageFileExtension(string[] value)
        {
            // 画像ファイル拡張子フィルタ設定を設定する
            this.readSettingEntity.SetImageFileExtension(value);
        }

        /// <summary> 
        /// 読取対象画像ファイルソート設定
        /// </summary> 
        /// <param name="value">読取対象画像ファイルソート設定</param> 
        public void SetImageFilesSortItems(IEnumerable<ImageFilesSortItem> value)
        {
            // 読取対象画像ファイルソート設定を設定する
            this.readSettingEntity.SetImageFilesSortItems(value);
        }

        /// <summary> 
        /// 仕切紙設定テーブル 
        /// </summary> 
        /// <param name="segmentSettingDt">仕切紙設定テーブル</param> 
        public void setSegmentSettingDt(DataTable segmentSettingDt)
        {
            // 仕切紙設定テーブルを設定する
            this.readSettingEntity.SetSegmentSettingDt(segmentSettingDt);
        }


        /// <summary> 
        /// 指定した読取対象フォルダー名すでに存在したら上書きする 
        /// </summary> 
        /// <param name="value">指定した読取対象フォルダー名すでに存在したら上書きする True=上書きする False=上書きしない</param> 
        public void SetAllowOverwriteImageFile(bool value)
        {
            // 指定した読取対象フォルダー名すでに存在したら上書きするを設定する
            this.readSettingEntity.SetAllowOverwriteImageFile(value);
        }

        /// <summary> 
        /// 分割読取対象ファイルがZIPファイルの場合はそのまま処理する。 
        /// </summary> 
        /// <param name="value">分割読取対象ファイルがZIPファイルの場合はそのまま処理する True=処理する False＝処理しない</param> 
        public void SetReadZipFile(bool value)
        {
            // 分割読取対象ファイルがZIPファイルの場合はそのまま処理するを設定する
            this.readSettingEntity.SetReadZipFile(value);
        }

        /// <summary> 
        /// 分割読取対象ファイルがPdfファイルの場合はそのまま処理する。 
        /// </summary> 
        /// <param name="value">分割読取対象ファイルがPdfファイルの場合はそのまま処理する True=処理する False＝処理しない</param> 
        public void SetReadPdfFile(bool value)
        {
            // 分割読取対象ファイルがPdfファイルの場合はそのまま処理するを設定する
            this.readSettingEntity.SetReadPdfFile(value);
        }

        /// <summary>
        /// 採番設定を行うかどうか
        /// </summary>
        /// <returns>採番設定を行うかどうかの設定値</returns>
        public bool GetUsesImgFileSortSetting()
        {
            // Each feature switch reads user config first, then app config, and counts as off when
            // neither has the key.
            return ConfigControler.GetUserConfigOrApplicationConfigValue<bool>("UsesImgFileSortSetting", false);
        }

        /// <summary>
        /// ファイル名採番を行うかどうか
        /// </summary>
        /// <returns>ファイル名採番を行うかどうかの設定値</returns>
        public bool GetUsesJpgFileNameSetting()
        {
            // The key "UsesJpgFileNameSetting" is shared with SetUsesChangesJpgFileName, so those
            // two methods must stay in step even though their names differ.
            return ConfigControler.GetUserConfigOrApplicationConfigValue<bool>("UsesJpgFileNameSetting", false);
        }

        /// <summary>
        /// マルチ画像を使用するかどうか
        /// </summary>
        /// <returns>マルチ画像を使用するかどうかの設定値</returns>
        public bool GetUsesMultiImage()
        {
            // The key is "UsesMultiImageSetting", matching SetUsesMultiImage.
            return ConfigControler.GetUserConfigOrApplicationConfigValue<bool>("UsesMultiImageSetting", false);
        }

        /// <summary>
        /// 黒枠を使用するかどうか
        /// </summary>
        /// <returns>黒枠を使用するかどうかの設定値</returns>
        public bool GetUsesRemoveEdgeBlackSetting()
        {
            return ConfigControler.GetUserConfigOrApplicationConfigValue<bool>("UsesRemoveEdgeBlackSetting", false);
        }

        /// <summary>
        /// 仕切紙設定を使用するかどうか
        /// </summary>
        /// <returns>仕切紙設定を使用するかどうかの設定値</returns>
        public bool GetUsesSegmentSetting()
        {
            return ConfigControler.GetUserConfigOrApplicationConfigValue<bool>("UsesSegmentSetting", false);
        }

        /// <summary>
        /// 画像の傾き自動補正を使用するかどうか
        /// </summary>
        /// <returns>画像の傾き自動補正を使用するかどうかの設定値</returns>
        public bool GetUsesImageAlignerSetting()
        {
            return ConfigControler.GetUserConfigOrApplicationConfigValue<bool>("UsesImageAlignerSetting", false);
        }

        /// <summary>
        /// 終了時の確認ダイアログを使用するかどうか
        /// </summary>
        /// <returns>終了時の確認ダイアログを使用するかどうかの設定値</returns>
        public bool GetUsesExitDialogSetting()
        {
            return ConfigControler.GetUserConfigOrApplicationConfigValue<bool>("UsesExitDialogSetting", false);
        }

        /// <summary>
        /// PRESSTOSCAN検知を使用するかどうか
        /// </summary>
        /// <returns>PRESSTOSCAN検知を使用するかどうかの設定値</returns>
        public bool GetUsesCalibration()
        {
            // The key "UsesCalibration" is paired with SetUsesCalibration. It switches detection
            // on or off, separately from the threshold values written by SetSensitivity.
            return ConfigControler.GetUserConfigOrApplicationConfigValue<bool>("UsesCalibration", false);
        }

        /// <summary>
        /// 採番設定を行うかどうかを設定する
        /// </summary>
        /// <param name="value">採番設定を行うかどうかの設定値</param>
        public void SetUsesImgFileSortSetting(bool value)
        {
            // Feature switches go to user config, not to the entity, so SaveSetting does not write
            // them to the database. The value is stored as bool.ToString(), giving "True" or
            // "False", which the bool getters read back.
            ConfigControler.SetUserConfigValue("UsesImgFileSortSetting", value.ToString());
        }

        /// <summary>
        /// ファイル名採番を行うかどうかを設定する
        /// </summary>
        /// <param name="value">ファイル名採番を行うかどうかの設定値</param>
        public void SetUsesChangesJpgFileName(bool value)
        {
            // This writes the same key that GetUsesJpgFileNameSetting reads.
            ConfigControler.SetUserConfigValue("UsesJpgFileNameSetting", value.ToString());
        }

        /// <summary>
        /// マルチ画像を使用するかどうかを設定する
        /// </summary>
        /// <param name="value">マルチ画像を使用するかどうかの設定値</param>
        public void SetUsesMultiImage(bool value)
        {
            ConfigControler.SetUserConfigValue("UsesMultiImageSetting", value.ToString());
        }

        /// <summary>
        /// 黒枠設定を使用するかどうかを設定する
        /// </summary>
        /// <param name="value">黒枠処理を使用するかどうかの設定値</param>
        public void SetUsesRemoveEdgeBlackSetting(bool value)
        {
            ConfigControler.SetUserConfigValue("UsesRemoveEdgeBlackSetting", value.ToString());
        }

        /// <summary>
        /// 仕切紙設定を行うかどうかを設定する
        /// </summary>
        /// <param name="value">仕切紙設定を行うかどうかの設定値</param>
        public void SetUsesSegmentSetting(bool value)
        {
            ConfigControler.SetUserConfigValue("UsesSegmentSetting", value.ToString());
        }

        /// <summary>
        /// 終了時の確認ダイアログを行うかどうかを設定する
        /// </summary>
        /// <param name="value">終了時の確認ダイアログを行うかどうかの設定値</param>
        public void SetUsesExitDialogSetting(bool value)
        {
            ConfigControler.SetUserConfigValue("UsesExitDialogSetting", value.ToString());
        }

        /// <summary>
        /// PRESSTOSCAN検知を行うかどうかを設定する
        /// </summary>
        /// <param name="value">PRESSTOSCAN検知を行うかどうかの設定値</param>
        public void SetUsesCalibration(bool value)
        {
            // There is no setter here for UsesImageAlignerSetting, so that switch can only come
            // from user or app config.
            ConfigControler.SetUserConfigValue("UsesCalibration", value.ToString());
        }
    }
}
