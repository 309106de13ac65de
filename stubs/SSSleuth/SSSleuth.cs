// Stand-in for the SuffixSleuth ("SSSleuth") search engine, native code that no registry serves.
// A virtual folder is the index folder that the caller names; the documents it searches are the
// files of the folder that holds it. A query's hit rating is the share of its words that a
// document holds, and FilterFile gives a document's text with markup removed (a PDF's text through
// PdfPig). Only the members that the project calls are here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UglyToad.PdfPig;
using UglyToad.PdfPig.DocumentLayoutAnalysis.TextExtractor;

namespace SSFilter
{
}

namespace SSVirtualFolder
{
}

namespace SSSleuthDotNet
{
	public static class SSSleuth
	{
		private static string sFolder;
		private static List<KeyValuePair<string, float>> sResults = new List<KeyValuePair<string, float>>();

		public static bool SetCurrentVirtualFolder(string indexFolder)
		{
			CloseCurrentVirtualFolder();
			string folder = Path.GetDirectoryName(indexFolder.TrimEnd('/', '\\'));
			if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
				return false;
			sFolder = folder;
			return true;
		}

		public static bool QueryCurrentVirtualFolder(string query, bool unused, out int maxItemNo, out int resultCode)
		{
			sResults.Clear();
			maxItemNo = 0;
			resultCode = 1;
			string[] words = Words(query).Distinct().ToArray();
			if (sFolder == null || words.Length == 0)
				return false;

			foreach (string file in Directory.GetFiles(sFolder))
			{
				HashSet<string> text = new HashSet<string>(Words(FilterFile(file)));
				int held = words.Count(w => text.Contains(w));
				if (held > 0)
					sResults.Add(new KeyValuePair<string, float>(file, (float)held / words.Length));
			}
			sResults = sResults.OrderByDescending(r => r.Value).ThenBy(r => r.Key, StringComparer.Ordinal).ToList();
			maxItemNo = sResults.Count;
			resultCode = 0;
			return true;
		}

		public static bool QueryGetResult(int index, StringBuilder path, out int itemId, out bool deleted, out float hitRating)
		{
			itemId = index;
			deleted = false;
			hitRating = 0;
			if (index < 0 || index >= sResults.Count)
				return false;
			path.Append(sResults[index].Key);
			hitRating = sResults[index].Value;
			return true;
		}

		public static void CloseCurrentVirtualFolder()
		{
			sFolder = null;
			sResults.Clear();
		}

		/// <summary>
		/// The text of a document, one row a line, without its markup.
		/// </summary>
		public static string FilterFile(string path)
		{
			path = path.Trim();
			if (path.Length == 0 || !File.Exists(path))
				return "";
			if (path.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
			{
				using (PdfDocument pdf = PdfDocument.Open(path))
					return string.Join("\n", pdf.GetPages().Select(p => ContentOrderTextExtractor.GetText(p)).ToArray());
			}
			return Regex.Replace(File.ReadAllText(path), "<[^>]*>", " ");
		}

		internal static IEnumerable<string> Words(string text)
		{
			return Regex.Split(text.ToLowerInvariant(), @"\W+").Where(w => w.Length > 0);
		}
	}
}

namespace SSS32DotNet
{
	using SSSleuthDotNet;

	public static class SSS32
	{
		private static string[] sWords = new string[0];
		private static int sBestCounter;
		private static int sBestRow;

		public static bool SubjectSearchStart(string searchString, string dictionaryFile)
		{
			sWords = SSSleuth.Words(searchString).Distinct().ToArray();
			sBestCounter = 0;
			sBestRow = 0;
			return sWords.Length > 0;
		}

		/// <summary>
		/// Finds the row of the data that holds the most words of the search.
		/// </summary>
		public static bool SubjectSearchProcessData(string data, int length)
		{
			string[] rows = data.Substring(0, Math.Min(length, data.Length)).Split('\n');
			for (int row = 0; row < rows.Length; row++)
			{
				HashSet<string> text = new HashSet<string>(SSSleuth.Words(rows[row]));
				int counter = sWords.Count(w => text.Contains(w));
				if (counter > sBestCounter)
				{
					sBestCounter = counter;
					sBestRow = row;
				}
			}
			return true;
		}

		public static bool SubjectSearchGetBestResult(out int counter, out int row)
		{
			counter = sBestCounter;
			row = sBestRow;
			return counter > 0;
		}
	}
}
