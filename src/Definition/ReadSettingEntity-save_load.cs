/*
 * Wraps the settings DataSet loaded through ReadSettingDAO and exposes its values as typed getters
 * and setters, plus kana replacement dictionaries read from XML files in the executing assembly's
 * folder. CreateReadSettingEntity loads the DataSet, the constructor keeps it and builds four of
 * the dictionaries, and UpdateDataBase hands the same edited DataSet back to a DAO. Most settings
 * sit in row 0 of the ReadSetting table, with flags stored as "True"/"False" text. Others are
 * name/value rows in the OptionValue table, handled through GetOptionValue, SetOptionValue and
 * AddOptionValue. Setters change only the in-memory DataSet until UpdateDataBase runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.IO;
using Core;
using static Definition.Enums;
using CommonXDAO;
using static Core.BaseDAO;
using static Definition.ReadSettingEntity;
using Attribute = Definition.Enums.Attribute;

namespace Definition
{
    public partial class ReadSettingEntity
    {
        #region メソッド
        /// <summary>
        /// ReadSettingテーブルエンティティを生成します
        /// (推奨されない古い呼び出し方法。引数でDB種別(SQLServer)はどちらかを指定してください)
        /// </summary>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        [Obsolete("引数でDBTypeを指定してください")]
        public static ReadSettingEntity CreateReadSettingEntity(string connectionString)
        {
            // Delegates with SQL Server as the database type, so the result matches calling the
            // two-argument overload with DBType.SQLite.
            return ReadSettingEntity.CreateReadSettingEntity(connectionString, DBType.SQLite);
        }

        /// <summary>
        /// ReadSettingテーブルエンティティを生成します
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="targetDBType">DBタイプ</param>
        /// <returns></returns>
        public static ReadSettingEntity CreateReadSettingEntity(string connectionString, Core.BaseDAO.DBType targetDBType)
        {
            // The DataSet from GetDataSet must contain the tables the accessors below look up by
            // name (ReadSetting, OptionValue, TargetFilesSortItem, ImageFileExtension), and
            // ReadSetting needs at least one row.
            ReadSettingDAO dao = new ReadSettingDAO(connectionString, targetDBType);
            DataSet dataSet = dao.GetDataSet();

            return new ReadSettingEntity(dataSet);
        }

        /// <summary>
        /// コンストラクタ　Initialize関連
        /// </summary>
        /// <param name="readSettingDataSet"></param>
        public ReadSettingEntity(DataSet readSettingDataSet)
        {
            // The entity keeps this reference rather than a copy, so setter changes are visible to
            // whoever passed the DataSet in, and UpdateDataBase writes exactly this object.
            this.readSettingDataSet = readSettingDataSet;

            // Each build is independent, and a missing XML file leaves that dictionary null. The
            // dakuten dictionary is not built here; GetAreaValueKanaDakuten builds it on every
            // call.
            createAreaValueKanaDictionary();
            createAreaValueKanaDictionary2();
            createAreaValueKanaDictionary3();
            createAreaValueKanaDictionary4();
        }

        /// <summary>
        /// 領域画面用かな変換ディクショナリの作成
        /// </summary>
        private void createAreaValueKanaDictionary()
        {
            // The path is resolved against the folder of the executing assembly, not the working
            // directory, giving <assembly folder>\AreaValueKana.xml.
            string ReleacementDictionaryFileName = "AreaValueKana.xml";
            string dataFilePath = Path.GetDirectoryName(
               System.Reflection.Assembly.GetExecutingAssembly().Location);
            String path = Path.Combine(dataFilePath, ReleacementDictionaryFileName);

            // Returning here leaves areaValueKanaDictionary null rather than empty, so
            // GetAreaValueKanaDictionary can return null.
            if (!File.Exists(path))
            {
                // XML ファイルが存在しない場合は丁寧にスルー
                return;
            }

            // ディクショナリを作成する

            areaValueKanaDictionary = new Dictionary<string, string>();

            // XML ファイルを DataTable にして読み込む
            DataTable areaValueKanaTable = new DataTable();
            // Each row read from the file must have markValue and kanaValue columns, or the row
            // indexer in the loop throws.
            areaValueKanaTable.ReadXml(path);
            foreach (DataRow areaValueKanaRow in areaValueKanaTable.Rows)
            {
                // Dictionary.Add throws ArgumentException on a repeated markValue, so a file with
                // duplicate keys makes the constructor fail. A DBNull cell becomes an empty string
                // through ToString.
                areaValueKanaDictionary.Add(areaValueKanaRow["markValue"].ToString(), areaValueKanaRow["kanaValue"].ToString());
            }
        }

        /// <summary>
        /// 領域画面用2かな変換ディクショナリの作成
        /// </summary>
        private void createAreaValueKanaDictionary2()
        {
            // Same steps as the first dictionary, reading AreaValueKana2.xml into
            // areaValueKanaDictionary2.
            string ReleacementDictionaryFileName = "AreaValueKana2.xml";
            string dataFilePath = Path.GetDirectoryName(
               System.Reflection.Assembly.GetExecutingAssembly().Location);
            String path = Path.Combine(dataFilePath, ReleacementDictionaryFileName);

            // A missing file leaves areaValueKanaDictionary2 null.
            if (!File.Exists(path))
            {
                // XML ファイルが存在しない場合は丁寧にスルー
                return;
            }

            // ディクショナリを作成する

            areaValueKanaDictionary2 = new Dictionary<string, string>();

            // XML ファイルを DataTable にして読み込む
            DataTable areaValueKanaTable = new DataTable();
            areaValueKanaTable.ReadXml(path);
            foreach (DataRow areaValueKanaRow in areaValueKanaTable.Rows)
            {
                // A duplicate markValue throws here, as in the first dictionary.
                areaValueKanaDictionary2.Add(areaValueKanaRow["markValue"].ToString(), areaValueKanaRow["kanaValue"].ToString());
            }
        }

        /// <summary>
        /// 領域画面用3かな変換ディクショナリの作成
        /// </summary>
        private void createAreaValueKanaDictionary3()
        {
            // Same steps again, for AreaValueKana3.xml and areaValueKanaDictionary3.
            string ReleacementDictionaryFileName = "AreaValueKana3.xml";
            string dataFilePath = Path.GetDirectoryName(
               System.Reflection.Assembly.GetExecutingAssembly().Location);
            String path = Path.Combine(dataFilePath, ReleacementDictionaryFileName);

            // A missing file leaves areaValueKanaDictionary3 null.
            if (!File.Exists(path))
            {
                // XML ファイルが存在しない場合は丁寧にスルー
                return;
            }

            // ディクショナリを作成する

            areaValueKanaDictionary3 = new Dictionary<string, string>();

            // XML ファイルを DataTable にして読み込む
            DataTable areaValueKanaTable = new DataTable();
            areaValueKanaTable.ReadXml(path);
            foreach (DataRow areaValueKanaRow in areaValueKanaTable.Rows)
            {
                areaValueKanaDictionary3.Add(areaValueKanaRow["markValue"].ToString(), areaValueKanaRow["kanaValue"].ToString());
            }
        }

        /// <summary>
        /// 領域画面用4かな変換ディクショナリの作成
        /// </summary>
        private void createAreaValueKanaDictionary4()
        {
            // Same steps again, for AreaValueKana4.xml and areaValueKanaDictionary4.
            string ReleacementDictionaryFileName = "AreaValueKana4.xml";
            string dataFilePath = Path.GetDirectoryName(
               System.Reflection.Assembly.GetExecutingAssembly().Location);
            String path = Path.Combine(dataFilePath, ReleacementDictionaryFileName);

            // A missing file leaves areaValueKanaDictionary4 null.
            if (!File.Exists(path))
            {
                // XML ファイルが存在しない場合は丁寧にスルー
                return;
            }

            // ディクショナリを作成する

            areaValueKanaDictionary4 = new Dictionary<string, string>();

            // XML ファイルを DataTable にして読み込む
            DataTable areaValueKanaTable = new DataTable();
            areaValueKanaTable.ReadXml(path);
            foreach (DataRow areaValueKanaRow in areaValueKanaTable.Rows)
            {
                areaValueKanaDictionary4.Add(areaValueKanaRow["markValue"].ToString(), areaValueKanaRow["kanaValue"].ToString());
            }
        }
       
        /// <summary>
        /// 領域画面用濁点変換ディクショナリの作成
        /// </summary>
        private void createAreaValueKanaDakuten()
        {
            string ReleacementDictionaryFileName = "areaValueKanaDakuten.xml";
            string dataFilePath = Path.GetDirectoryName(
               System.Reflection.Assembly.GetExecutingAssembly().Location);
            String path = Path.Combine(dataFilePath, ReleacementDictionaryFileName);

            // When the file is missing, areaValueKanaDakuten keeps whatever it held before. It is
            // null until a read has succeeded.
            if (!File.Exists(path))
            {
                // XML ファイルが存在しない場合は丁寧にスルー
                return;
            }

            // ディクショナリを作成する

            areaValueKanaDakuten = new Dictionary<string, string>();

            // XML ファイルを DataTable にして読み込む
            DataTable areaValueKanaTable = new DataTable();
            areaValueKanaTable.ReadXml(path);
            foreach (DataRow areaValueKanaRow in areaValueKanaTable.Rows)
            {
                // GetAreaValueKanaDakuten calls this method on every access, so each call re-reads
                // the file and replaces the field with a fresh dictionary. A duplicate markValue
                // throws ArgumentException.
                areaValueKanaDakuten.Add(areaValueKanaRow["markValue"].ToString(), areaValueKanaRow["kanaValue"].ToString());
            }
        }

        /// <summary>
        /// 認識列に不足エラーが発生した際のカラムを追加する
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="dbType"></param>
        public static void AddUsesImageAligner(string connectionString, DBType dbType)
        {
            //ここではReadSettingクラスを生成することを主眼としていないのでインスタンス化しない
            using (ReadSettingDAO dao = new ReadSettingDAO(connectionString, dbType))
            {
                // The column is added only when ExistUsesImageAligner reports it absent. The using
                // block disposes the DAO afterwards, and no entity or DataSet is involved.
                if (!dao.ExistUsesImageAlignerColumn())
                    dao.AddUsesImageAlignerColumnToReadSetting();
            }
        }

        /// <summary>
        /// データベースを更新します。
        /// </summary>
        /// <param name="connectionString"></param>
        public void UpdateDataBase(string connectionString,DBType targetDB = DBType.SQLite)
        {
            // Hands over the whole DataSet this entity holds, including rows added or marked
            // deleted by the list setters. The setters in this class only touch the in-memory
            // DataSet.
            ReadSettingDAO readSettingDAO = new ReadSettingDAO(connectionString, targetDB);
            readSettingDAO.SetSettingData(this.readSettingDataSet);
        }
        #endregion

        #region セッターゲッター

        //テンポラリパスの取得
        public string GetTemporaryFolderPath()
        {
            // Derived from the watch folder: a watch path P gives Path.Combine(P, "tmpWork"),
            // using fixedTempFolderName.
            return Path.Combine(this.GetWatchDirectoryPath(), fixedTempFolderName);
        }

        // Twainスキャナを使用するかどうかの取得
        public bool GetUsesTwainScanner()
        {
            // ReadSetting getters all read row 0. Boolean.Parse accepts "True"/"False" in any
            // letter case and throws FormatException on other text, including an empty string.
            string usesTwainScanner = readSettingDataSet.Tables["ReadSetting"].Rows[0].Field<string>("usesTwainScanner");
            return Boolean.Parse(usesTwainScanner);
        }

        // イメージファイルの読込を行うかどうかの取得
        public bool GetUsesJpegFileReading()
        {
            // There is no separate column for this: image-file reading is on exactly when the
            // TWAIN scanner setting is off.
            return (this.GetUsesTwainScanner() == false);
        }

        // フォーム読込にスキャナの選択画面を挟むかどうかの取得
        public bool GetSelectSourceOnLoadFormReading()
        {
            string selectSourceOnLoadFormReading = readSettingDataSet.Tables["ReadSetting"].Rows[0].Field<string>("selectSourceOnLoadFormReading");
            return Boolean.Parse(selectSourceOnLoadFormReading);
        }

        // ScanSnapと連携するかどうかの取得
        public bool GetConnectScanSnap()
        {
            // Stored as a top-level OptionValue row (Attribute.none, targetID 0) rather than as a
            // ReadSetting column.
            String[] value = this.GetOptionValue(Attribute.none, 0, "ConnectScanSnap");

            // No row, or more than one row with this name, gives false instead of throwing.
            if (value.Length != 1)
            {
                return false;
            }

            return Boolean.Parse(value.First());
        }

        // ScanSnapと連携する方法を取得
        public ConnectScanSnapMode GetConnectScanSnapMode()
        {
            String[] value = this.GetOptionValue(Attribute.none, 0, "ConnectScanSnapMode");

            // mode stays 0 unless there is exactly one row, and TryParse also sets it to 0 on
            // unparsable text. Text "2" gives (ConnectScanSnapMode)2, and the cast does not check
            // that the number names an enum member.
            int mode = 0;
            if (value.Length == 1)
            {
                int.TryParse(value.First(), out mode);
            }

            return (ConnectScanSnapMode)mode;
        }

        // 監視フォルダパスの取得
        public string GetWatchDirectoryPath()
        {
            // A DBNull cell comes back as null through Field<string>.
            return readSettingDataSet.Tables["ReadSetting"].Rows[0].Field<string>("watchDirectoryPath");
        }

        // サブフォルダを検索するかどうかの設定の取得
        public bool GetUsesSearchesSubfolderSetting()
        {
            string usesSearchesSubfolderSetting = readSettingDataSet.Tables["ReadSetting"].Rows[0].Field<string>("usesSearchesSubfolderSetting");
            return Boolean.Parse(usesSearchesSubfolderSetting);
        }

        // サブフォルダから監視対象ファイルを取得するかどうかの取得
        public bool GetSearchesSubfolder()
        {
            string searchesSubfolder = readSettingDataSet.Tables["ReadSetting"].Rows[0].Field<string>("searchesSubfolder");
            return Boolean.Parse(searchesSubfolder);
        }

        // Savemodeに見立ててSave directory pathを使うか。
        // falseの場合は画像ファイルと同フォルダに専用フォルダを作って出力する。
        // OptionValueにデータが存在しない場合はデフォルトでfalseを返す。
        public bool GetUsesSaveDirectoryPath()
        {
            DataTable optionValueTable = this.readSettingDataSet.Tables["OptionValue"];
            // Unlike GetOptionValue, this matches on optionName only and ignores attribute and
            // targetID.
            EnumerableRowCollection<DataRow> query = from r in optionValueTable.AsEnumerable()
                                                     where r.Field<string>("optionName") == "UsesSaveDirectoryPath"
                                                     select r;

            // DefaultIfEmpty(null).First() yields the first matching row or null, so a missing
            // option reads as false.
            DataRow outputDataRow = query.DefaultIfEmpty(null).First();

            if (outputDataRow == null)
                return false;

            // Convert.ToBoolean on a string cell parses "True"/"False" text and throws
            // FormatException on other text.
            return Convert.ToBoolean(outputDataRow.Field<object>("optionValue")); ;
        }

        // 画像を回転するかどうかの取得
        public bool GetRotatesImage()
        {
            string rotatesImage = readSettingDataSet.Tables["ReadSetting"].Rows[0].Field<string>("rotatesImage");
            return Boolean.Parse(rotatesImage);
        }

        // jpgファイル名を変更するかどうかの取得
        public bool GetChangesJpgFileName()
        {
            string changesJpgFileName = readSettingDataSet.Tables["ReadSetting"].Rows[0].Field<string>("changesJpgFileName");
            return Boolean.Parse(changesJpgFileName);
        }

        // テキストの読み取り方法の取得
        public ReadImageMode GetReadTargetMode()
        {
            // The column holds a number. Convert.ToInt32 accepts numeric cells or numeric text,
            // and the enum cast is not range-checked.
            return (ReadImageMode)Convert.ToInt32(readSettingDataSet.Tables["ReadSetting"].Rows[0].Field<object>("readTargetMode"));
        }
        
        // 画像表示フォルダパスの取得
        public string GetDirectoryNameDisplayImage()
        {
            return readSettingDataSet.Tables["ReadSetting"].Rows[0].Field<string>("directoryNameDisplayImage");
        }

        // 画像読取フォルダパスの取得
        public string GetDirectoryNameReadImage()
        {
            return readSettingDataSet.Tables["ReadSetting"].Rows[0].Field<string>("directoryNameReadImage");
        }

        // 周囲の黒を除去するかどうかの取得
        public bool GetRemoveEdgeBlack()
        {
            string removeEdgeBlack = readSettingDataSet.Tables["ReadSetting"].Rows[0].Field<string>("removeEdgeBlack");
            return Boolean.Parse(removeEdgeBlack);
        }

        // 周囲の黒を除去する幅の取得
        public int GetRebRange()
        {
            // Converts whatever numeric type the cell holds to int.
            return Convert.ToInt32(readSettingDataSet.Tables["ReadSetting"].Rows[0].Field<object>("rebRange"));
        }

        // ↓ ダイアログ
        public bool GetShowsExitDialog()
        {
            string showsExitDialog = readSettingDataSet.Tables["ReadSetting"].Rows[0].Field<string>("showsExitDialog");
            return Boolean.Parse(showsExitDialog);
        }

        // アプリケーション終了ダイアログが一定時間経過時に自動でダイアログの終了ボタンを押す時間を取得
        public int GetExitDialogSpan()
        {
            // Numeric cell converted through Convert.ToInt32, the same way as the other integer
            // settings.
            return Convert.ToInt32(readSettingDataSet.Tables["ReadSetting"].Rows[0].Field<object>("exitDialogSpan"));
        }

        // 感度の取得
        public int GetSensitivity()
        {
            return Convert.ToInt32(readSettingDataSet.Tables["ReadSetting"].Rows[0].Field<object>("sensitivity"));
        }

        // 読み取りエラー時の処理
        public ReadErrorProcessing GetReadErrorProcessing()
        {
            // Same conversion as GetReadTargetMode. Any integer is cast, whether or not it names a
            // ReadErrorProcessing member.
            return (ReadErrorProcessing)Convert.ToInt32(readSettingDataSet.Tables["ReadSetting"].Rows[0].Field<object>("readErrorProcessing"));
        }

        // 位置合わせを行うかどうか取得
        public bool GetUsesImageAligner()
        {
            string usesImageAligner = readSettingDataSet.Tables["ReadSetting"].Rows[0].Field<string>("usesImageAligner");
            return Boolean.Parse(usesImageAligner);
        }
        

        //切り抜き設定のデータテーブルの取得
        public DataTable GetSegmentSettingDt()
        {
            // Builds a new, detached table, so edits to it reach the DataSet only when passed back
            // through SetSegmentSettingDt.
            System.Data.DataTable dt = new DataTable();
            dt.Columns.Add("segment", typeof(string));
            dt.Columns.Add("markValue", typeof(string));
            dt.Columns.Add("IsUsed", typeof(bool));
            dt.Columns.Add("IsDefault", typeof(bool));

            // Each segment is a top-level OptionValue row named "segment" whose optionValue is the
            // segment text. Its settings are child rows with Attribute.OptionValue and targetID
            // equal to that row's optionValueID.
            DataRow[] optionValueRows = this.GetOptionValueRows(Attribute.none, 0, "segment");
            foreach (DataRow optionValueRow in optionValueRows)
            {
                //------------
                //OptionValue
                //------------
                int optionValueID = Convert.ToInt32(optionValueRow.Field<object>("optionValueID"));
                string optionValue = optionValueRow.Field<string>("optionValue");

                // For a segment with optionValueID 5, this reads (OptionValue, 5, "markValue"). A
                // missing markValue becomes "", missing IsUsed or IsDefault default to true, and
                // only the first value counts when several exist.
                string markValue = this.GetOptionValue(Attribute.OptionValue, optionValueID, "markValue").DefaultIfEmpty("").First();
                bool isUsed = Boolean.Parse(this.GetOptionValue(Attribute.OptionValue, optionValueID, "IsUsed").DefaultIfEmpty(true.ToString()).First());
                bool isDefault = Boolean.Parse(this.GetOptionValue(Attribute.OptionValue, optionValueID, "IsDefault").DefaultIfEmpty(true.ToString()).First());

                DataRow newRow = dt.NewRow();
                newRow.SetField<string>("segment", optionValue);
                newRow.SetField<string>("markValue", markValue);
                newRow.SetField<string>("IsUsed", isUsed.ToString());
                newRow.SetField<string>("IsDefault", isDefault.ToString());

                dt.Rows.Add(newRow);
            }

            return dt;
        }
                
        // 認識する画像ファイルの拡張子の取得
        public string[] GetImageFileExtension()
        {
            List<string> retValues = new List<string>();

            // JPEG is always first. The entries are wildcard patterns (".jp*g" covers .jpg and
            // .jpeg), so with zip and pdf on and tif off the result is [".jp*g", ".zip", ".pdf"].
            retValues.Add(".jp*g");

            if (this.GetReadZipFile())
            {
                retValues.Add(".zip");
            }

            if (this.GetReadPdfFile())
            {
                retValues.Add(".pdf");
            }

            // TIFF is switched by the app config value readTif, not by the DataSet. Boolean.Parse
            // throws if that value is not True/False text.
            if (Boolean.Parse(ConfigControler.GetAppConfigValue("readTif", "false")))
            {
                retValues.Add(".tif*");
            }

            return retValues.ToArray();
        }

        // 監視対象ファイルを優先する項目の設定を格納した配列を取得
        public ImageFilesSortItem[] GetImageFilesSortItems()
        {
            //優先する項目の順序を昇順に並び替えてからタイプを取得
            var query = from row in readSettingDataSet.Tables["TargetFilesSortItem"].AsEnumerable()
                        orderby Convert.ToInt32(row.Field<object>("orderNumber")) ascending
                        select (ImageFilesSortItem)Convert.ToInt32(row.Field<object>("targetFilesSortItem"));

            // Rows (item 3, order 2) and (item 1, order 1) give [(ImageFilesSortItem)1,
            // (ImageFilesSortItem)3], so the array index is the priority.
            return query.ToArray();
        }

        /// <summary>
        /// Null when AreaValueKana.xml was absent at construction. The caller receives the entity's
        /// own instance, so changes to it are shared.
        /// </summary>
        public Dictionary<string, string> GetAreaValueKanaDictionary()
        {
            return areaValueKanaDictionary;
        }

        /// <summary>
        /// Null when AreaValueKana2.xml was absent at construction.
        /// </summary>
        public Dictionary<string, string> GetAreaValueKanaDictionary2()
        {
            return areaValueKanaDictionary2;
        }

        /// <summary>
        /// Null when AreaValueKana3.xml was absent at construction.
        /// </summary>
        public Dictionary<string, string> GetAreaValueKanaDictionary3()
        {
            return areaValueKanaDictionary3;
        }

        /// <summary>
        /// Null when AreaValueKana4.xml was absent at construction.
        /// </summary>
        public Dictionary<string, string> GetAreaValueKanaDictionary4()
        {
            return areaValueKanaDictionary4;
        }

        public Dictionary<string, string> GetAreaValueKanaDakuten()
        {
            // Re-reads the XML on every call and returns a new dictionary whenever the file
            // exists. It returns null if the file has never been found.
            createAreaValueKanaDakuten();
            return areaValueKanaDakuten;
        }

        // 画像ファイルの上書き許可の取得
        public bool GetAllowOverwriteImageFile()
        {
            DataTable optionValueTable = this.readSettingDataSet.Tables["OptionValue"];
            EnumerableRowCollection<DataRow> query = from r in optionValueTable.AsEnumerable()
                                                     where r.Field<string>("optionName") == "AllowOverwriteImageFile"
                                                     select r;

            // Same lookup as GetUsesSaveDirectoryPath: matched by name only, and false when no row
            // exists.
            DataRow outputDataRow = query.DefaultIfEmpty(null).First();

            if (outputDataRow == null)
                return false;

            return Convert.ToBoolean(outputDataRow.Field<object>("optionValue")); ;
        }

        /// <summary>
        /// zipファイルを読み込むかどうか
        /// </summary>
        /// <returns></returns>
        public bool GetReadZipFile()
        {
            DataTable optionValueTable = this.readSettingDataSet.Tables["OptionValue"];
            EnumerableRowCollection<DataRow> query = from r in optionValueTable.AsEnumerable()
                                                     where r.Field<string>("optionName") == "ReadZipFile"
                                                     select r;

            // Also feeds GetImageFileExtension, where true adds ".zip" to the recognized patterns.
            DataRow outputDataRow = query.DefaultIfEmpty(null).First();

            if (outputDataRow == null)
                return false;

            return Convert.ToBoolean(outputDataRow.Field<object>("optionValue")); ;
        }

        /// <summary>
        /// PDFファイルを読み込むかどうか
        /// </summary>
        public bool GetReadPdfFile()
        {
            DataTable optionValueTable = this.readSettingDataSet.Tables["OptionValue"];
            EnumerableRowCollection<DataRow> query = from r in optionValueTable.AsEnumerable()
                                                     where r.Field<string>("optionName") == "ReadPdfFile"
                                                     select r;

            // Also feeds GetImageFileExtension, where true adds ".pdf" after any ".zip".
            DataRow outputDataRow = query.DefaultIfEmpty(null).First();
            if (outputDataRow == null)
                return false;

            return Convert.ToBoolean(outputDataRow.Field<object>("optionValue")); ;
        }

        #endregion
        #region セッター
        public void SetTemporaryFolderPath(string value)
        {
            //テンポラリフォルダのパスを直接指定させるとアプリを削除したときに消えない可能性があるので良くない
            this.readSettingDataSet.Tables["ReadSetting"].Rows[0].SetField<string>("temporaryFolderPath", value);
        }

        // Twainスキャナを使用するかどうかの設定
        public void SetUsesTwainScanner(bool value)
        {
            // Stores "True"/"False" text, the form the matching getter parses back. This also
            // flips GetUsesJpegFileReading.
            this.readSettingDataSet.Tables["ReadSetting"].Rows[0].SetField<string>("usesTwainScanner", value.ToString());
        }

        // フォーム読込にスキャナの選択画面を挟むかどうかの設定
        public void SetSelectSourceOnLoadFormReading(bool value)
        {
            this.readSettingDataSet.Tables["ReadSetting"].Rows[0].SetField<string>("selectSourceOnLoadFormReading", value.ToString());
        }

        // ScanSnapと連携するかどうかの設定
        public void SetConnectScanSnap(bool value)
        {
            // SetOptionValue updates the existing ConnectScanSnap row, or appends one with a new
            // optionValueID.
            this.SetOptionValue(Attribute.none, 0, "ConnectScanSnap", value.ToString());
        }

        // ScanSnapと連携する方法を設定
        public void SetConnectScanSnapMode(ConnectScanSnapMode value)
        {
            // Stored as the enum's integer text (value 2 becomes "2"), which
            // GetConnectScanSnapMode parses back with TryParse.
            this.SetOptionValue(Attribute.none, 0, "ConnectScanSnapMode", ((int)value).ToString());
        }

        // 監視フォルダパスの設定
        public void SetWatchDirectoryPath(string value)
        {
            this.readSettingDataSet.Tables["ReadSetting"].Rows[0].SetField<string>("watchDirectoryPath", value);
        }

        // サブフォルダを検索するかどうかの設定の設定
        public void SetUsesSearchesSubfolderSetting(bool value)
        {
            this.readSettingDataSet.Tables["ReadSetting"].Rows[0].SetField<string>("usesSearchesSubfolderSetting", value.ToString());
        }

        // サブフォルダから監視対象ファイルを取得するかどうかの設定
        public void SetSearchesSubfolder(bool value)
        {
            this.readSettingDataSet.Tables["ReadSetting"].Rows[0].SetField<string>("searchesSubfolder", value.ToString());
        }
        // 画像ファイルを回転するかどうかの設定
        public void SetRotatesImage(bool value)
        {
            this.readSettingDataSet.Tables["ReadSetting"].Rows[0].SetField<string>("rotatesImage", value.ToString());
        }

        // jpgファイル名を変更するかどうかの設定
        public void SetChangesJpgFileName(bool value)
        {
            this.readSettingDataSet.Tables["ReadSetting"].Rows[0].SetField<string>("changesJpgFileName", value.ToString());
        }

        // テキスト読み取り方法の設定
        public void SetReadTargetMode(ReadImageMode value)
        {
            // Integer columns are written with SetField<int>, matching the Convert.ToInt32 reads
            // in the getters.
            this.readSettingDataSet.Tables["ReadSetting"].Rows[0].SetField<int>("readTargetMode", (int)value);
        }

        // 画像表示フォルダパスの設定
        public void SetDirectoryNameDisplayImage(String value)
        {
            this.readSettingDataSet.Tables["ReadSetting"].Rows[0].SetField<string>("directoryNameDisplayImage", value);
        }

        // 画像読取フォルダパスの設定
        public void SetDirectoryNameReadImage(String value)
        {
            this.readSettingDataSet.Tables["ReadSetting"].Rows[0].SetField<string>("directoryNameReadImage", value);
        }

        // 周囲の黒を除去するかどうかの設定
        public void SetRemoveEdgeBlack(bool value)
        {
            this.readSettingDataSet.Tables["ReadSetting"].Rows[0].SetField<string>("removeEdgeBlack", value.ToString());
        }

        // 周囲の黒を除去する幅の設定
        public void SetRebRange(int value)
        {
            // Stored as int, with no range check, and read back by GetRebRange.
            this.readSettingDataSet.Tables["ReadSetting"].Rows[0].SetField<int>("rebRange", value);
        }

        // ↓ ダイアログ
        public void SetShowsExitDialog(bool value)
        {
            this.readSettingDataSet.Tables["ReadSetting"].Rows[0].SetField<string>("showsExitDialog", value.ToString());
        }

        // アプリケーション終了ダイアログが一定時間経過時に自動でダイアログの終了ボタンを押す時間を設定
        public void SetExitDialogSpan(int value)
        {
            this.readSettingDataSet.Tables["ReadSetting"].Rows[0].SetField<int>("exitDialogSpan", value);
        }

        // 感度の設定
        public void SetSensitivity(int value)
        {
            this.readSettingDataSet.Tables["ReadSetting"].Rows[0].SetField<int>("sensitivity", value);
        }

        // 読み取りエラー時の処理
        public void SetReadErrorProcessing(ReadErrorProcessing value)
        {
            this.readSettingDataSet.Tables["ReadSetting"].Rows[0].SetField<int>("readErrorProcessing", (int)value);
        }

        // 位置合わせを行うかどうか設定
        public void SetUsesImageAligner(bool value)
        {
            this.readSettingDataSet.Tables["ReadSetting"].Rows[0].SetField<string>("usesImageAligner", value.ToString());
        }

        // 認識する画像ファイルの拡張子の設定
        public void SetImageFileExtension(String[] values)
        {
            // Replaces the whole list: existing rows are deleted, then one row per value is added
            // in array order.
            DataTable imageFileExtensionTable = this.readSettingDataSet.Tables["ImageFileExtension"];

            // Walking from the last index keeps indexes valid, because Delete removes rows still
            // in the Added state from Rows outright and only marks older rows Deleted.
            for (int i = imageFileExtensionTable.Rows.Count - 1; i >= 0; i--)
            {
                imageFileExtensionTable.Rows[i].Delete();
            }

            for (int i = 0; i < values.Length; i++)
            {
                String value = values[i];

                DataRow newRow = imageFileExtensionTable.NewRow();
                // Every new row is tied to readSettingID 1.
                newRow.SetField<int>("readSettingID", 1);
                newRow.SetField<string>("imageFileExtension", value);

                imageFileExtensionTable.Rows.Add(newRow);
            }
        }

        // 監視対象ファイルを優先する項目の設定
        public void SetImageFilesSortItems(IEnumerable<ImageFilesSortItem> values)
        {
            DataTable targetFilesSortTable = this.readSettingDataSet.Tables["TargetFilesSortItem"];

            // Same backward delete as SetImageFileExtension, so removed and marked rows do not
            // shift the indexes still to visit.
            for (int i = targetFilesSortTable.Rows.Count - 1; i >= 0; i--)
            {
                targetFilesSortTable.Rows[i].Delete();
            }

            for (int i = 0; i < values.Count(); i++)
            {
                ImageFilesSortItem item = values.ElementAt(i);

                DataRow newRow = targetFilesSortTable.NewRow();
                newRow.SetField<int>("readSettingID", 1);
                newRow.SetField<int>("targetFilesSortItem", (int)item);
                // orderNumber is the 1-based position: [A, B, C] get 1, 2 and 3, which
                // GetImageFilesSortItems sorts back into the same order.
                newRow.SetField<int>("orderNumber", i + 1);

                targetFilesSortTable.Rows.Add(newRow);
            }
        }
        //切り抜き設定
        public void SetSegmentSettingDt(System.Data.DataTable segmentSettingTable)
        {
            // Merges rather than replaces: segments absent from segmentSettingTable keep their
            // OptionValue rows.
            foreach (DataRow row in segmentSettingTable.Rows)
            {
                //------------
                //OptionValue
                //------------
                String optionValue = row.Field<string>("segment");
                String markValue = row.Field<string>("markValue");
                // Read as object so that both bool cells and "True"/"False" text convert.
                Boolean isUsed = Convert.ToBoolean(row.Field<object>("IsUsed"));
                Boolean isDefault = Convert.ToBoolean(row.Field<object>("IsDefault"));

                // An existing segment is matched by its exact text under (Attribute.none, 0,
                // "segment").
                DataRow[] optionValueRows = this.GetOptionValueRows(Attribute.none, 0, "segment", optionValue);

                if (optionValueRows.Count() == 0)
                {
                    // A new segment gets a parent row, then three child rows whose targetID is the
                    // parent's ID. If the highest existing ID is 7, the parent gets 8 and its
                    // markValue, IsUsed and IsDefault rows get 9, 10 and 11.
                    int newOptionValueID = this.AddOptionValue(Attribute.none, 0, "segment", optionValue);
                    this.SetOptionValue(Attribute.OptionValue, newOptionValueID, "markValue", markValue);
                    this.SetOptionValue(Attribute.OptionValue, newOptionValueID, "IsUsed", isUsed.ToString());
                    this.SetOptionValue(Attribute.OptionValue, newOptionValueID, "IsDefault", isDefault.ToString());
                }
                else
                {
                    // When the same segment text exists in several rows, each of those rows has
                    // its children overwritten with the same values.
                    foreach (DataRow optionValueRow in optionValueRows)
                    {
                        int optionValueID = Convert.ToInt32(optionValueRow.Field<object>("optionValueID"));

                        this.SetOptionValue(Attribute.OptionValue, optionValueID, "markValue", markValue);
                        this.SetOptionValue(Attribute.OptionValue, optionValueID, "IsUsed", isUsed.ToString());
                        this.SetOptionValue(Attribute.OptionValue, optionValueID, "IsDefault", isDefault.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// 画像ファイルの上書き許可の設定
        /// </summary>
        /// <param name="value"></param>
        public void SetAllowOverwriteImageFile(bool value)
        {
            // Written as a top-level (none, 0) option. GetAllowOverwriteImageFile reads it back by
            // name only.
            this.SetOptionValue(Attribute.none, 0, "AllowOverwriteImageFile", value.ToString());
        }
        /// <summary>
        /// zipファイルを読み込むかどうか
        /// </summary>
        public void SetReadZipFile(bool value)
        {
            // Top-level option read back by GetReadZipFile and, through it, GetImageFileExtension.
            this.SetOptionValue(Attribute.none, 0, "ReadZipFile", value.ToString());
        }
        /// <summary>
        /// PDFファイルを読み込むかどうか
        /// </summary>
        public void SetReadPdfFile(bool value)
        {
            // Top-level option read back by GetReadPdfFile and, through it, GetImageFileExtension.
            this.SetOptionValue(Attribute.none, 0, "ReadPdfFile", value.ToString());
        }
        #endregion
    }
}
