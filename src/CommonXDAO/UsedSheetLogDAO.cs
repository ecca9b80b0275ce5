using System;
using System.Text;

using System.IO;
using System.Data;
using System.Xml;

using Core;

namespace CommonXDAO {
	/// <summary>
	/// UsedSheetLogテーブルを操作するクラス
	/// </summary>
	public class UsedSheetLogDAO {
		#region プロパティ

		/// <summary>
		/// 列名: ID
		/// </summary>
		public const String COLUMNNAME_ID = "ID";

		/// <summary>
		/// 列名: SheetType
		/// </summary>
		public const String COLUMNNAME_SHEETTYPE = "SheetType";

		/// <summary>
		/// 列名: DateTime
		/// </summary>
		public const String COLUMNNAME_DATETIME = "DateTime";
		
		#endregion

		#region 静的メソッド

		/// <summary>
		/// UsedSheetLogを取得する
		/// </summary>
		/// <returns>使用済シート記録</returns>
		public static DataTable GetUsedSheetLogTable() {
			// パスを取得する
			String path = GetUsedSheetLogFilePath();

			// テーブルを作成する
			DataTable dt = CreateTable();

			// ファイルが存在する場合、設定値を読み込む
			if (File.Exists(path)) {
				// ReadXml loads into the schema built by CreateTable, so the table name and column
				// names must match those in files already saved.
				dt.ReadXml(path);
			}

			return dt;
		}

		/// <summary>
		/// UsedSheetLogを保存する
		/// </summary>
		/// <param name="dt">使用済シート記録</param>
		public static void SaveUsedSheetLogTable(DataTable dt) {
			// パスを取得する
			String path = GetUsedSheetLogFilePath();

			// シート設定値にXmlWriterの設定値を登録
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			// Encoding.UTF8 writes a byte order mark at the start of the file.
			settings.Encoding = Encoding.UTF8;

			// シート設定値をファイルで保存する
			using (XmlWriter xw = XmlWriter.Create(path, settings)) {
				// WriteXml without a schema writes only the data, so reading it back relies on
				// CreateTable defining the same columns.
				dt.WriteXml(xw);
			}
		}

		/// <summary>
		/// UsedSheetLogを削除する
		/// </summary>
		public static void DeleteUsedSheetLogTable() {
			// パスを取得する
			String path = GetUsedSheetLogFilePath();

			// ファイルが存在する場合、削除する
			if (File.Exists(path)) {
				File.Delete(path);
			}
		}

		/// <summary>
		/// UsedSheetLogのファイルパスを取得する
		/// </summary>
		/// <returns>使用済シート記録ファイルのファイルパス</returns>
		private static String GetUsedSheetLogFilePath() {
			// ユーザ設定ファイルのディレクトリパスを取得
			String dirPath = ConfigControler.GetUserConfigDirectoryPath();

			// ファイルパスを返す
			return System.IO.Path.Combine(dirPath, @"UsedSheetLog.ssseting");
		}

		/// <summary>
		/// テーブルを作成する
		/// </summary>
		/// <returns>使用済シート記録</returns>
		private static DataTable CreateTable() {
			// テーブルを作成
			DataTable dt = new DataTable("UsedSheetLogTable");

			// 各列を作る
			dt.Columns.Add(UsedSheetLogDAO.COLUMNNAME_ID, typeof(Int64));
			dt.Columns.Add(UsedSheetLogDAO.COLUMNNAME_SHEETTYPE, typeof(String));
			// DateTime is kept as text, so its format is whatever the caller stores.
			dt.Columns.Add(UsedSheetLogDAO.COLUMNNAME_DATETIME, typeof(String));
			
			return dt;
		}
		#endregion
	}
}
