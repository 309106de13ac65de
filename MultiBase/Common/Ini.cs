using System;
using System.Collections.Generic;
using System.IO;

namespace MultiBase.Common
{
	/// <summary>
	/// A profile of sections and entries.
	/// </summary>
	public interface IProfile
	{
		bool HasSection(string section);
		int GetValue(string section, string entry, int defaultValue);
	}

	/// <summary>
	/// Reads and writes an INI file: "[section]" lines followed by "entry=value" lines.
	/// Section and entry names are case insensitive; a missing file reads as empty.
	/// </summary>
	public class Ini : IProfile
	{
		private string mName;

		public Ini(string fileName)
		{
			mName = fileName;
		}

		/// <summary>
		/// The value of an entry, null when the section or the entry is missing.
		/// </summary>
		public object GetValue(string section, string entry)
		{
			// Every call reads the whole file again, so changes by other writers are seen.
			List<string> lines = ReadLines();
			int index = FindEntry(lines, FindSection(lines, section), entry);
			if (index < 0)
				return null;
			// The value is everything after the first '=', trimmed. "a = b=c" gives "b=c".
			return lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
		}

		public string GetValue(string section, string entry, string defaultValue)
		{
			object value = GetValue(section, entry);
			return value == null ? defaultValue : (string)value;
		}

		public int GetValue(string section, string entry, int defaultValue)
		{
			int result;
			object value = GetValue(section, entry);
			// A value that is not an integer gives the default, just as a missing one does.
			return value != null && int.TryParse((string)value, out result) ? result : defaultValue;
		}

		public bool HasSection(string section)
		{
			return FindSection(ReadLines(), section) >= 0;
		}

		/// <summary>
		/// Set the value of an entry, adding the section and the entry when missing.
		/// </summary>
		public void SetValue(string section, string entry, object value)
		{
			List<string> lines = ReadLines();
			// A null value is written as an empty value.
			string line = entry + "=" + Convert.ToString(value);
			int sectionIndex = FindSection(lines, section);
			if (sectionIndex < 0)
			{
				// A missing section is added at the end of the file.
				lines.Add("[" + section + "]");
				lines.Add(line);
			}
			else
			{
				int index = FindEntry(lines, sectionIndex, entry);
				if (index >= 0)
					lines[index] = line;
				else
				{
					int end = sectionIndex + 1;
					while (end < lines.Count && !lines[end].Trim().StartsWith("["))
						end++;
					// Step back over blank lines so the new entry lands after the section's last
					// line. The blank line before the next section stays in place.
					while (end > sectionIndex + 1 && lines[end - 1].Trim().Length == 0)
						end--;
					lines.Insert(end, line);
				}
			}
			// The whole file is rewritten from the lines read at the start of this call.
			File.WriteAllLines(mName, lines.ToArray());
		}

		private List<string> ReadLines()
		{
			if (!File.Exists(mName))
				return new List<string>();
			return new List<string>(File.ReadAllLines(mName));
		}

		private static int FindSection(List<string> lines, string section)
		{
			for (int i = 0; i < lines.Count; i++)
			{
				// Only the line is trimmed, so a section name given with outer spaces never
				// matches.
				if (string.Equals(lines[i].Trim(), "[" + section + "]", StringComparison.OrdinalIgnoreCase))
					return i;
			}
			return -1;
		}

		private static int FindEntry(List<string> lines, int sectionIndex, string entry)
		{
			if (sectionIndex < 0)
				return -1;
			// The search ends at the next line that starts with '[' after trimming. Entries above
			// the first section are never found.
			for (int i = sectionIndex + 1; i < lines.Count && !lines[i].Trim().StartsWith("["); i++)
			{
				int equal = lines[i].IndexOf('=');
				if (equal > 0 && string.Equals(lines[i].Substring(0, equal).Trim(), entry, StringComparison.OrdinalIgnoreCase))
					return i;
			}
			return -1;
		}
	}
}
