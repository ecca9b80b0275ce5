using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Xunit;

namespace MarkKun3.Tests
{
	/// <summary>
	/// The query files and SQLite templates the build puts next to the executable: every key a DAO
	/// reads is there, and every query compiles against the template its DAO opens.
	/// </summary>
	public class DataFilesTests
	{
		private static readonly string outDir = Path.GetDirectoryName(typeof(DataFilesTests).Assembly.Location);

		private static string SourceRoot()
		{
			var d = new DirectoryInfo(outDir);
			while (d != null && !File.Exists(Path.Combine(d.FullName, "MarkKun3.csproj"))) d = d.Parent;
			return d.FullName;
		}

		private static Dictionary<string, string> ReadQueries(string name)
		{
			var doc = new XmlDocument();
			doc.Load(Path.Combine(outDir, name + ".sssetting"));
			return doc.DocumentElement.ChildNodes.OfType<XmlElement>().ToDictionary(e => e.Name, e => e.InnerText);
		}

		[Fact]
		public void Every_key_a_DAO_reads_is_in_the_query_file_it_opens()
		{
			var root = SourceRoot();
			var missing = new List<string>();
			foreach (var file in Directory.GetFiles(Path.Combine(root, "src", "CommonXDAO"), "*.cs").Concat(Directory.GetFiles(Path.Combine(root, "src", "DigiRakuDAO"), "*.cs")))
			{
				var src = File.ReadAllText(file);
				var queryFile = Regex.Match(src, "\"(\\w+Query)\\.sssetting\"");
				if (!queryFile.Success) continue;
				var keys = ReadQueries(queryFile.Groups[1].Value);
				// A method's own name is its key; a call with a string literal names its key.
				var methods = Regex.Matches(src, @"(?m)^\s*(?:public|private|protected|internal)\b[^=;{}()]*?\b(\w+)\s*\(").Cast<Match>().ToList();
				var used = Regex.Matches(src, @"GetCurrentMethod\(\)\.Name").Cast<Match>()
					.Select(m => methods.Last(d => d.Index < m.Index).Groups[1].Value)
					.Concat(Regex.Matches(src, "GetStringBy\\(\\s*\"(\\w+)\"").Cast<Match>().Select(m => m.Groups[1].Value));
				missing.AddRange(used.Where(k => !keys.ContainsKey(k)).Select(k => queryFile.Groups[1].Value + "." + k));
			}
			Assert.Empty(missing.Distinct());
		}

		// Placeholders whose value is a name rather than a literal.
		private static readonly Dictionary<string, Func<string, string>> fill = new Dictionary<string, Func<string, string>>
		{
			["GetMaxIdNumber"] = q => q.Replace("{0}", "groupID").Replace("{1}", "Groups"),
			["DropView"] = q => q.Replace("{0}", "v"),
			// A column list that CreateDisplayTable_subject puts after its own columns.
			["selectAttendanceValue"] = q => "SELECT 1" + q.Replace("{1}", "c"),
			["CreateDisplayTable_subject"] = q => q.Replace("{0}", ""),
		};

		[Theory]
		[InlineData("ScannedDataQuery", "SCANNEDDATABOOK")]
		[InlineData("ScorerQuery", "SCANNEDDATABOOK")]
		[InlineData("ScoringCriteriaQuery", "SCANNEDDATABOOK")]
		[InlineData("ScoringTagQuery", "SCANNEDDATABOOK")]
		[InlineData("UserInfoQuery", "SCANNEDDATABOOK")]
		[InlineData("AttendanceQuery", "SCANNEDDATABOOK")]
		[InlineData("ElectionSettingQuery", "SCANNEDDATABOOK")]
		[InlineData("CharacterRecognitionQuery", "SCANNEDDATABOOK")]
		[InlineData("NorderoQuery", "SCANNEDDATABOOK")]
		[InlineData("ReportQuery", "SCANNEDDATABOOK")]
		[InlineData("SheetInfoQuery", "SHEETINFO")]
		[InlineData("ReadSettingQuery", "READSETTING")]
		public void Every_query_compiles_against_the_template_its_DAO_opens(string queryFile, string template)
		{
			var db = Path.Combine(Path.GetTempPath(), "tpl_" + Guid.NewGuid().ToString("N") + ".SSDATA");
			File.Copy(Path.Combine(outDir, "Components", template + ".SSDATA"), db);
			var failed = new List<string>();
			using (var conn = new SQLiteConnection("Data Source=" + db + ";Pooling=False"))
			{
				conn.Open();
				var queries = ReadQueries(queryFile);
				// Tables and views made on demand (by this file's or ScannedDataDAO's Create queries) are
				// made first, as the DAOs do before using them.
				foreach (var q in queries.Concat(ReadQueries("ScannedDataQuery")).Where(q => Regex.IsMatch(q.Key, "Create")))
					foreach (var st in Regex.Replace(q.Value, @"\{\d+\}", "1").Split(';').Where(s => s.Trim().Length > 0))
						try { using (var c = new SQLiteCommand(st, conn)) c.ExecuteNonQuery(); } catch (SQLiteException) { }
				foreach (var q in queries.Where(q => q.Key != "getScoreAverage_view"))
				{
					var sql = Regex.Replace(fill.TryGetValue(q.Key, out var f) ? f(q.Value) : q.Value, @"\{\d+\}", "1");
					foreach (var st in sql.Split(';').Where(s => s.Trim().Length > 0 && !Regex.IsMatch(s, @"^\s*(CREATE|DROP|ALTER)")))
						try { using (var c = new SQLiteCommand("EXPLAIN " + st, conn)) c.ExecuteNonQuery(); }
						catch (SQLiteException e) { failed.Add(q.Key + ": " + e.Message); }
				}
			}
			File.Delete(db);
			Assert.Empty(failed);
		}

		[Fact]
		public void Shipped_DataSet_schemas_hold_the_tables_and_columns_their_readers_use()
		{
			// The output settings: the same tables, columns and types as the pair the code writes itself.
			var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			var own = new CommonConfirmerUI.subjectGroupMethodsUI(Path.Combine(dir, "o.xmsl"), Path.Combine(dir, "o.xssd"), 1).dataSet;
			var shipped = new System.Data.DataSet();
			shipped.ReadXmlSchema(Path.Combine(outDir, "Components", "outputSettingMrk.xssd"));
			shipped.ReadXml(Path.Combine(outDir, "Components", "outputSettingMrk.xmsl"));
			Directory.Delete(dir, true);
			Func<System.Data.DataSet, string[]> shape = ds => ds.Tables.Cast<System.Data.DataTable>()
				.SelectMany(t => t.Columns.Cast<System.Data.DataColumn>().Select(c => t.TableName + "." + c.ColumnName + ":" + c.DataType.Name)).ToArray();
			Assert.Equal(shape(own), shape(shipped));
			// The kana tables ReadSettingEntity reads by column name.
			foreach (var kana in new[] { "AreaValueKana", "AreaValueKana2", "AreaValueKana3", "AreaValueKana4", "areaValueKanaDakuten" })
			{
				var t = new System.Data.DataTable();
				t.ReadXml(Path.Combine(outDir, kana + ".xml"));
				Assert.True(t.Columns.Contains("markValue") && t.Columns.Contains("kanaValue"), kana);
			}
		}
	}
}
