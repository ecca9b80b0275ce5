using System;
using System.IO;
using Microsoft.Data.Sqlite;

// Usage: MakeTemplates <schema.sql> <output.SSDATA> [<schema.sql> <output.SSDATA> ...]
// Each output is made anew: an empty SQLite file, then the whole schema script run on it.
internal static class Program
{
	private static int Main(string[] args)
	{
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
}
