/*
 * Reads the version recorded in CustomSettingInfo.sssetting inside the CustomSetting folder, and
 * can write a new info file. The constructor resolves the folder through CustomSettingDirectory,
 * which may migrate old settings first. It then loads the file through ReadSettingTable and keeps
 * the version from the first row.
 */
using Core;
using System;
using System.Data;
using System.IO;
using System.Text;

namespace CustomSettingBL
{
    /// <summary>
    /// Customsettingの情報(.\CustomSetting\CustomSettingInfo.sssetting)
    /// </summary>
    public class CustomSettingInfo
    {
        // Customsettingの情報 data table
        DataTable dt = null;


        //ファイル名
        private const string fileName = "CustomSettingInfo.sssetting";


        //ファイルパス
        private string filePath;

        //バージョン
        private string version = "";



        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CustomSettingInfo()
        {
            //データテーブル作成
            dt = new DataTable();

            //Customsetting読込先の設定
            filePath = Path.Combine(new CustomSettingDirectory().DirectoryPath, fileName);


            //読み込む
            if (File.Exists(filePath))
            {
                // Without the file, dt stays an empty table, so the row check below leaves version
                // as "".
                dt = ReadSettingTable(filePath);
            }


            //各設定をセット

            if (dt.Rows.Count > 0)
            {
                // Only the first row is read, and the column is looked up by name, so a file that
                // has rows but no version element throws here.
                version = dt.Rows[0]["version"].ToString();
            }


        }



        /// <summary>
        /// 設定ファイルを読み込む(埋め込みスキーマは使わずデータから推論する)
        /// </summary>
        private static DataTable ReadSettingTable(string path)
        {
            DataSet ds = new DataSet();
            // The file is decoded as Shift_JIS, and the reader is disposed once ReadXml has
            // consumed it.
            using (StreamReader streamReader = new StreamReader(path, Encoding.GetEncoding("Shift_JIS")))
            {
                ds.ReadXml(streamReader, XmlReadMode.InferSchema);
            }
            // Returning an empty table instead of null lets callers test Rows.Count directly when
            // the file holds no table.
            return ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable();
        }



        /// <summary>
        /// Customsettingのバージョン
        /// </summary>
        public string Version
        {
            get
            {
                return version;
            }
        }



        /// <summary>
        /// Customsettingの情報を作成する関数 ※static
        /// </summary>
        public static void Create()
        {
            //Customsetting情報のdata table作成
            DataTable dt = new DataTable("CustomSettingInfo");

            //カラムの追加
            dt.Columns.Add("version", typeof(string));


            //列を追加
            DataRow dr = dt.NewRow();
            //バージョン
            dr["version"] = "1.0.6";


            //列を表に追加
            dt.Rows.Add(dr);


            //保存
            dt.WriteXml(dt.TableName + ".sssetting", XmlWriteMode.WriteSchema);

        }




    }
}
