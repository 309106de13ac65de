// Stand-in for System.Data.OleDb (see OleDbConnection.cs): Jet's text driver for fixed-width files. The
// schema.ini of the folder names each file, its columns and their widths (ColN=Name Type Width W); each file
// that is there becomes a table of an in-memory SQLite database, its Text columns without trailing blanks and
// its Integer columns numbers, a blank one NULL.
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	internal static class JetText
	{
		internal static SqliteConnection Open(string folder)
		{
			SqliteConnection sqlite = new SqliteConnection("Data Source=:memory:");
			sqlite.Open();
			string schema = Path.Combine(folder, "schema.ini");
			if (!File.Exists(schema))
				return sqlite;
			string file = null;
			Encoding encoding = Encoding.UTF8;
			List<string[]> columns = new List<string[]>();
			foreach (string line in File.ReadAllLines(schema).Concat(new[] { "[]" }))
			{
				string entry = line.Trim();
				if (entry.StartsWith("["))
				{
					if (file != null && File.Exists(Path.Combine(folder, file)))
						Load(sqlite, Path.Combine(folder, file), file, columns, encoding);
					file = entry.Trim('[', ']');
					encoding = Encoding.UTF8;
					columns = new List<string[]>();
				}
				else if (Regex.IsMatch(entry, @"^CharacterSet\s*=\s*ANSI$", RegexOptions.IgnoreCase))
					encoding = Encoding.GetEncoding(1252);
				else
				{
					Match column = Regex.Match(entry, @"^Col\d+\s*=\s*(\S+)\s+(\S+)\s+Width\s+(\d+)$", RegexOptions.IgnoreCase);
					if (column.Success)
						columns.Add(new[] { column.Groups[1].Value, column.Groups[2].Value, column.Groups[3].Value });
				}
			}
			return sqlite;
		}

		private static void Load(SqliteConnection sqlite, string path, string table, List<string[]> columns, Encoding encoding)
		{
			List<string> definitions = new List<string>();
			List<string> names = new List<string>();
			foreach (string[] column in columns)
			{
				definitions.Add("[" + column[0] + "] " + (IsInteger(column) ? "INTEGER" : "TEXT"));
				names.Add("@" + names.Count);
			}
			using (SqliteCommand create = new SqliteCommand("CREATE TABLE [" + table + "] (" + string.Join(", ", definitions.ToArray()) + ")", sqlite))
				create.ExecuteNonQuery();
			using (SqliteTransaction transaction = sqlite.BeginTransaction())
			using (SqliteCommand insert = new SqliteCommand("INSERT INTO [" + table + "] VALUES (" + string.Join(", ", names.ToArray()) + ")", sqlite, transaction))
			{
				foreach (string line in File.ReadAllLines(path, encoding))
				{
					if (line.Trim().Length == 0)
						continue;
					insert.Parameters.Clear();
					int start = 0;
					foreach (string[] column in columns)
					{
						int width = int.Parse(column[2], CultureInfo.InvariantCulture);
						string value = start < line.Length ? line.Substring(start, Math.Min(width, line.Length - start)).TrimEnd() : "";
						start += width;
						object field = value;
						if (IsInteger(column))
							field = value.Trim().Length == 0 ? (object)DBNull.Value : long.Parse(value.Trim(), CultureInfo.InvariantCulture);
						insert.Parameters.Add(new SqliteParameter("@" + insert.Parameters.Count, field));
					}
					insert.ExecuteNonQuery();
				}
				transaction.Commit();
			}
		}

		private static bool IsInteger(string[] column)
		{
			return string.Compare(column[1], "Integer", true) == 0 || string.Compare(column[1], "Long", true) == 0;
		}

		/// <summary>A file name as a table name in brackets: FROM Sell.txt becomes FROM [Sell.txt].</summary>
		internal static string QuoteFileNames(string sql)
		{
			return Regex.Replace(sql, @"(?i)\bFROM\s+([^\s\[\]]+\.\w+)", "FROM [$1]");
		}
	}
}
