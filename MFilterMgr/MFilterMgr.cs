using System;
using System.Collections.Generic;
using System.Text;

namespace MFilterMgr
{
/// <summary>
/// Holds parsed filter tries keyed by sub system and key, and lists the section ids whose
/// expression holds for an equipment string. Each expression is kept as or-ed and-terms of tags.
/// </summary>
public class MFilterMgr : IDisposable
{
	/// <summary>
	/// The loaded tries by "subSystem|key": each entry is a section id and its parsed filter expression.
	/// </summary>
	private Dictionary<string, List<KeyValuePair<string, List<List<string>>>>> mLimMap;

	/// <summary>
	/// True for an individual vehicle, whose equipment string names every family it has.
	/// Otherwise the equipment string is partial: a tag of a family it does not name may hold.
	/// </summary>
	public bool mIsIndivid;

	public static int minitialize()
	{
		return 0;
	}

	public static int mterminate()
	{
		return 0;
	}

	public MFilterMgr()
	{
		this.mLimMap = new Dictionary<string, List<KeyValuePair<string, List<List<string>>>>>();
		this.mIsIndivid = false;
	}

	/// <summary>
	/// Load the trie of one sub system and key (Multi_Filter_Trie.Trie).
	/// The blob is UTF-8 text, one section a line: the section id, a tab, its filter expression.
	/// </summary>
	public unsafe void Load(byte* data, int length, string subSystem, string key)
	{
		// The pointer must address at least length readable bytes. Invalid UTF-8 sequences are
		// replaced, not rejected.
		string text = Encoding.UTF8.GetString(data, length);
		List<string> ids = new List<string>();
		List<string> expressions = new List<string>();
		foreach (string line in text.Split('\n'))
		{
			// Strip '\r' so CRLF blobs parse the same as LF blobs.
			string entry = line.TrimEnd('\r');
			if (entry.Length == 0)
				continue;
			int tab = entry.IndexOf('\t');
			// A line without a tab is an id with an empty expression, and an empty expression
			// always holds.
			ids.Add(tab < 0 ? entry : entry.Substring(0, tab));
			expressions.Add(tab < 0 ? "" : entry.Substring(tab + 1));
		}
		// Loading the same sub system and key again replaces the earlier trie. A bad expression
		// throws before the map is touched, so the earlier trie stays.
		this.mLimMap[subSystem + "|" + key] = ToSections(ids.ToArray(), expressions.ToArray());
	}

	/// <summary>
	/// The ids of the loaded trie (subSystem, key) valid for the equipment string, joined by ';'.
	/// Null while no trie is loaded for them.
	/// </summary>
	public string FilterProduct(string eqp, string subSystem, string key)
	{
		List<KeyValuePair<string, List<List<string>>>> sections;
		// Null means no trie is loaded. A loaded trie with no valid section gives an empty string
		// instead.
		if (!this.mLimMap.TryGetValue(subSystem + "|" + key, out sections))
			return null;
		return Filter(eqp, sections);
	}

	/// <summary>
	/// The ids whose expression holds for the equipment string, joined by ';'.
	/// </summary>
	public string FilterProduct(string eqp, string[] ids, string[] expressions)
	{
		// The expressions are parsed on every call. There must be at least as many expressions as
		// ids.
		return Filter(eqp, ToSections(ids, expressions));
	}

	/// <summary>
	/// The filter expression in its simplest equal form: or-ed and-terms ('!' between '&amp;'-joined tags),
	/// without brackets, repeated tags, repeated terms or terms that a shorter term covers.
	/// </summary>
	public string Simplify(string filter)
	{
		// A null or empty filter gives an empty string. "(A!B)&C" gives "A&C!B&C".
		List<List<string>> orNode = ToOrNode(filter);
		List<string> terms = new List<string>();
		foreach (List<string> andNode in orNode)
			terms.Add(string.Join("&", andNode.ToArray()));
		return string.Join("!", terms.ToArray());
	}

	public void Dispose()
	{
		GC.SuppressFinalize(this);
		this.Cleanup();
	}

	private void Cleanup()
	{
		this.mLimMap.Clear();
	}

	private static List<KeyValuePair<string, List<List<string>>>> ToSections(string[] ids, string[] expressions)
	{
		List<KeyValuePair<string, List<List<string>>>> sections = new List<KeyValuePair<string, List<List<string>>>>();
		for (int i = 0; i < ids.Length; i++)
			sections.Add(new KeyValuePair<string, List<List<string>>>(ids[i], ToOrNode(expressions[i])));
		return sections;
	}

	/// <summary>
	/// The ids of the sections whose expression holds for the equipment string, joined by ';'.
	/// </summary>
	private string Filter(string eqp, List<KeyValuePair<string, List<List<string>>>> sections)
	{
		Dictionary<string, string> equipment = ParseEquipment(eqp);
		List<string> valid = new List<string>();
		foreach (KeyValuePair<string, List<List<string>>> section in sections)
		{
			// An id listed in several sections appears once, at its first valid position. Output
			// order follows the sections.
			if (!valid.Contains(section.Key) && Holds(section.Value, equipment))
				valid.Add(section.Key);
		}
		return string.Join(";", valid.ToArray());
	}

	/// <summary>
	/// Equipment tags "key=value" joined by '&amp;', key to value.
	/// </summary>
	private static Dictionary<string, string> ParseEquipment(string eqp)
	{
		Dictionary<string, string> equipment = new Dictionary<string, string>();
		// A null string reads as no tags. Tags without '=' or starting with '=' are skipped, and
		// the first tag of a family wins.
		foreach (string tag in (eqp ?? "").Split('&'))
		{
			int equal = tag.IndexOf('=');
			if (equal > 0 && !equipment.ContainsKey(TagKey(tag)))
				equipment.Add(TagKey(tag), tag.Substring(equal + 1).Trim());
		}
		return equipment;
	}

	/// <summary>
	/// The family of a tag, without the "FPC-" prefix that the expressions may carry.
	/// </summary>
	private static string TagKey(string tag)
	{
		string key = tag.Substring(0, tag.IndexOf('=')).Trim();
		// Equipment and expression tags both pass through here, so "FPC-ENG=D12" in an expression
		// matches "ENG=D12" in the equipment, and the other way round.
		return key.StartsWith("FPC-") ? key.Substring(4) : key;
	}

	private bool Holds(List<List<string>> orNode, Dictionary<string, string> equipment)
	{
		// An empty expression has no term and always holds. A term with no tags, as from "()",
		// also holds.
		if (orNode.Count == 0)
			return true;
		foreach (List<string> andNode in orNode)
		{
			bool holds = true;
			foreach (string tag in andNode)
			{
				string value;
				// A tag without '=' never holds. If the equipment names the family, the values
				// must match exactly after trimming. If it does not, the tag holds only for a
				// partial equipment string (mIsIndivid false).
				if (tag.IndexOf('=') < 0)
					holds = false;
				else if (equipment.TryGetValue(TagKey(tag), out value))
					holds = value == tag.Substring(tag.IndexOf('=') + 1).Trim();
				else
					holds = !this.mIsIndivid;
				if (!holds)
					break;
			}
			if (holds)
				return true;
		}
		return false;
	}

	/// <summary>
	/// An expression of tags, '&amp;' (and), '!' (or) and brackets, as or-ed and-terms.
	/// An empty expression gives no term: it always holds.
	/// </summary>
	private static List<List<string>> ToOrNode(string expression)
	{
		int position = 0;
		// Spaces are removed everywhere, so "A = 1 & B" reads as "A=1&B". Tabs are kept.
		string text = (expression ?? "").Replace(" ", "");
		if (text.Length == 0)
			return new List<List<string>>();
		List<List<string>> orNode = ParseOr(text, ref position);
		// Leftover text, such as an unmatched ')', is an error rather than being ignored.
		if (position < text.Length)
			throw new ArgumentException("Unexpected '" + text[position] + "' in filter expression: " + expression);
		return Reduce(orNode);
	}

	private static List<List<string>> ParseOr(string text, ref int position)
	{
		List<List<string>> orNode = ParseAnd(text, ref position);
		while (position < text.Length && text[position] == '!')
		{
			position++;
			// Or joins the term lists, and '&' binds tighter than '!'. "A!B&C" gives the terms A
			// and B&C.
			orNode.AddRange(ParseAnd(text, ref position));
		}
		return orNode;
	}

	private static List<List<string>> ParseAnd(string text, ref int position)
	{
		List<List<string>> andNode = ParseExpression(text, ref position);
		while (position < text.Length && text[position] == '&')
		{
			position++;
			// And distributes over the terms, so term counts multiply. "(A!B)&(C!D)" gives A&C,
			// A&D, B&C and B&D (2 × 2 = 4).
			List<List<string>> right = ParseExpression(text, ref position);
			List<List<string>> product = new List<List<string>>();
			foreach (List<string> left in andNode)
			{
				foreach (List<string> term in right)
				{
					List<string> joined = new List<string>(left);
					joined.AddRange(term);
					product.Add(joined);
				}
			}
			andNode = product;
		}
		return andNode;
	}

	private static List<List<string>> ParseExpression(string text, ref int position)
	{
		if (position < text.Length && text[position] == '(')
		{
			position++;
			List<List<string>> inner = ParseOr(text, ref position);
			if (position >= text.Length || text[position] != ')')
				throw new ArgumentException("Missing ')' in filter expression: " + text);
			position++;
			return inner;
		}
		int start = position;
		// A tag runs to the next operator or bracket, so it keeps its '=' and value.
		while (position < text.Length && "&!()".IndexOf(text[position]) < 0)
			position++;
		List<List<string>> tag = new List<List<string>>();
		if (position > start)
			tag.Add(new List<string>(new string[] { text.Substring(start, position - start) }));
		else
			tag.Add(new List<string>());
		return tag;
	}

	/// <summary>
	/// Drop repeated tags, repeated terms and terms that contain all tags of another term.
	/// </summary>
	private static List<List<string>> Reduce(List<List<string>> orNode)
	{
		List<List<string>> terms = new List<List<string>>();
		foreach (List<string> andNode in orNode)
		{
			List<string> tags = new List<string>();
			foreach (string tag in andNode)
			{
				if (!tags.Contains(tag))
					tags.Add(tag);
			}
			terms.Add(tags);
		}
		List<List<string>> reduced = new List<List<string>>();
		for (int i = 0; i < terms.Count; i++)
		{
			bool covered = false;
			for (int j = 0; j < terms.Count && !covered; j++)
			{
				// Term i is dropped when another term's tags are all in it and that term is
				// shorter or, for an equal set, earlier. For example, "A&B!A!A" keeps only the
				// first A.
				if (i != j && terms[j].TrueForAll(terms[i].Contains)
					&& (terms[j].Count < terms[i].Count || j < i))
					covered = true;
			}
			if (!covered)
				reduced.Add(terms[i]);
		}
		return reduced;
	}
}
}
