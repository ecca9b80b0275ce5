using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Data.Sqlite;

// Usage: MakeTemplates <schema.sql> <output.SSDATA> [<schema.sql> <output.SSDATA> ...]
// Each output is made anew: an empty SQLite file, then the whole schema script run on it.
//    or: MakeTemplates --xsd <schema.sql> <output.xsd> [--no-key Table,Table...]
// Writes the DataSet XML schema of the schema's tables: one DataTable per table, columns typed
// from the declared SQLite types as System.Data.SQLite reads them, the declared primary keys
// (except on the tables named after --no-key).
//    or: MakeTemplates --reports <settings folder> <output folder>
// Packs each report setting folder (r??<data unit type name>_<report>) of the settings folder into
// <output folder>/<folder name>.zip: its files, and the template workbook its 試験帳票テンプレート.xml
// names (TemplateFileName), zipped from the folder of that name under <settings folder>/Templates,
// which holds the workbook's parts as they stand in the .xlsx.
internal static class Program
{
	private static int Main(string[] args)
	{
		if (args.Length == 3 && args[0] == "--reports")
		{
			PackReportSettings(args[1], args[2]);
			return 0;
		}
		if (args.Length > 0 && args[0] == "--xsd")
		{
			if (args.Length != 3 && !(args.Length == 5 && args[3] == "--no-key"))
			{
				Console.Error.WriteLine("usage: MakeTemplates --xsd <schema.sql> <output.xsd> [--no-key Table,Table...]");
				return 2;
			}
			var noKey = args.Length == 5 ? args[4].Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries) : new string[0];
			WriteDataSetSchema(args[1], args[2], noKey);
			return 0;
		}
		if (args.Length == 0 || args.Length % 2 != 0)
		{
			Console.Error.WriteLine("usage: MakeTemplates <schema.sql> <output.SSDATA> [...]");
			return 2;
		}
		for (int i = 0; i < args.Length; i += 2)
		{
			string schemaPath = args[i];
			string outputPath = args[i + 1];
			string dir = Path.GetDirectoryName(Path.GetFullPath(outputPath));
			Directory.CreateDirectory(dir);
			string tempPath = outputPath + ".tmp";
			if (File.Exists(tempPath)) File.Delete(tempPath);

			var builder = new SqliteConnectionStringBuilder { DataSource = tempPath, Pooling = false };
			using (var conn = new SqliteConnection(builder.ToString()))
			{
				conn.Open();
				using (var tran = conn.BeginTransaction())
				using (var cmd = conn.CreateCommand())
				{
					cmd.Transaction = tran;
					cmd.CommandText = File.ReadAllText(schemaPath);
					cmd.ExecuteNonQuery();
					tran.Commit();
				}
			}
			File.Copy(tempPath, outputPath, true);
			File.Delete(tempPath);
			Console.WriteLine("MakeTemplates: " + schemaPath + " -> " + outputPath);
		}
		return 0;
	}

	private static void WriteDataSetSchema(string schemaPath, string outputPath, ICollection<string> noKeyTables)
	{
		var ds = new DataSet("NewDataSet");
		using (var conn = new SqliteConnection("Data Source=:memory:"))
		{
			conn.Open();
			using (var cmd = conn.CreateCommand())
			{
				cmd.CommandText = File.ReadAllText(schemaPath);
				cmd.ExecuteNonQuery();
			}
			var tableNames = new List<string>();
			using (var cmd = conn.CreateCommand())
			{
				cmd.CommandText = "SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%' ORDER BY rowid";
				using (var reader = cmd.ExecuteReader())
				{
					while (reader.Read()) tableNames.Add(reader.GetString(0));
				}
			}
			foreach (string tableName in tableNames)
			{
				DataTable table = ds.Tables.Add(tableName);
				var keys = new SortedList<long, DataColumn>();
				using (var cmd = conn.CreateCommand())
				{
					cmd.CommandText = "SELECT name, type, pk FROM pragma_table_info($table)";
					cmd.Parameters.AddWithValue("$table", tableName);
					using (var reader = cmd.ExecuteReader())
					{
						while (reader.Read())
						{
							DataColumn column = table.Columns.Add(reader.GetString(0), ColumnType(reader.GetString(1)));
							long pk = reader.GetInt64(2);
							if (pk > 0) keys.Add(pk, column);
						}
					}
				}
				if (keys.Count > 0 && !noKeyTables.Contains(tableName))
				{
					table.PrimaryKey = keys.Values.ToArray();
				}
			}
		}
		string dir = Path.GetDirectoryName(Path.GetFullPath(outputPath));
		Directory.CreateDirectory(dir);
		ds.WriteXmlSchema(outputPath);
		Console.WriteLine("MakeTemplates: " + schemaPath + " -> " + outputPath);
	}

	private static void PackReportSettings(string settingsDir, string outputDir)
	{
		Directory.CreateDirectory(outputDir);
		foreach (string dir in Directory.GetDirectories(settingsDir, "r*"))
		{
			string zipPath = Path.Combine(outputDir, Path.GetFileName(dir) + ".zip");
			File.Delete(zipPath);
			using (ZipArchive zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
			{
				foreach (string file in Directory.GetFiles(dir))
				{
					zip.CreateEntryFromFile(file, Path.GetFileName(file));
				}
				string template = XDocument.Load(Path.Combine(dir, "試験帳票テンプレート.xml")).Descendants("TemplateFileName").Single().Value;
				string parts = Path.Combine(settingsDir, "Templates", template);
				if (Directory.Exists(parts))
				{
					var xlsx = new MemoryStream();
					using (var book = new ZipArchive(xlsx, ZipArchiveMode.Create, true))
					{
						foreach (string part in Directory.GetFiles(parts, "*", SearchOption.AllDirectories))
						{
							book.CreateEntryFromFile(part, Path.GetRelativePath(parts, part).Replace('\\', '/'));
						}
					}
					using (Stream entry = zip.CreateEntry(template).Open())
					{
						xlsx.WriteTo(entry);
					}
				}
			}
			Console.WriteLine("MakeTemplates: " + dir + " -> " + zipPath);
		}
	}

	// The type System.Data.SQLite gives a column of this declared type (SQLite's affinity rules).
	private static Type ColumnType(string declaredType)
	{
		string t = declaredType.ToUpperInvariant();
		if (t.Contains("INT")) return typeof(long);
		if (t.Contains("CHAR") || t.Contains("CLOB") || t.Contains("TEXT")) return typeof(string);
		if (t.Length == 0 || t.Contains("BLOB")) return typeof(byte[]);
		if (t.Contains("REAL") || t.Contains("FLOA") || t.Contains("DOUB")) return typeof(double);
		return typeof(decimal);
	}
}
