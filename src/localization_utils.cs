/*
 * Provides two helpers: InvariantConvert parses and formats numbers with the invariant culture, so
 * "1.5" reads the same under every device locale. IniFile parses INI-style text into named
 * sections of string key/value pairs and serves lookups and edits. It writes its contents back out
 * through ToText or ToLines. LoadFromAsset and LoadFromFile both feed Parse, and SaveToFile writes
 * the ToText output.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.IO;

public class InvariantConvert
{
	public static sbyte ParseSByte(string s)
	{
		return sbyte.Parse(s, CultureInfo.InvariantCulture);
	}
	public static byte ParseByte(string s)
	{
		return byte.Parse(s, CultureInfo.InvariantCulture);
	}
	public static int ParseInt(string s)
	{
		return int.Parse(s, CultureInfo.InvariantCulture);
	}
	public static float ParseFloat(string s)
	{
		return float.Parse(s, CultureInfo.InvariantCulture);
	}
	
	public static string FormatFloat(float value)
	{
		return value.ToString(CultureInfo.InvariantCulture);
	}

	public static string FormatInt(int value)
	{
		return value.ToString(CultureInfo.InvariantCulture);
	}

	public static bool TryParseInt(string s, out int value)
	{
		// NumberStyles.Any accepts more than the Parse methods, e.g. "1,000" succeeds here, while
		// ParseInt throws on it.
		return int.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out value);
	}
	public static bool TryParseFloat(string s, out float value)
	{
		return float.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out value);
	}
	public static bool TryParseByte(string s, out byte value)
	{
		return byte.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out value);
	}
	public static bool TryParseSByte(string s, out sbyte value)
	{
		return sbyte.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out value);
	}
}

public class IniFile
{
	public class Section
	{
		/// <summary>
		/// Text after '@' in a header such as [Name@meta]; set only by Parse.
		/// </summary>
		public string meta;
		/// <summary>
		/// Zero-based creation position assigned by Parse; CreateSection and SetValue leave it 0.
		/// </summary>
		public int order;
		// key to value
		public Dictionary<string, string> values = new Dictionary<string, string>();

		public string getValue(string key)
		{
			string value;
			values.TryGetValue(key, out value);
			return value;
		}

		public void setValue(string key, string val)
		{
			values[key] = val;
		}

		public string this[string key] {
			get
			{
				if(values.ContainsKey(key))
					return values[key];
				return null;
			}
			set
			{
				values[key] = value;
			}
		}
	}

	/// <summary>
	/// Set only by Parse, and only while null; sections.Clear does not reset it, so a later Parse
	/// keeps the earlier name.
	/// </summary>
	string firstSection;
	// section name to section
	Dictionary<string, Section> sections = new Dictionary<string, Section> ();

	public string GetFirstSectionName()
	{
		return firstSection;
	}

	/// <summary>
	/// Splits on '\n' only. Trim later removes a trailing '\r' from keys and values. Key/value
	/// lines before the first header go into an unnamed Section that is never stored, so they are
	/// dropped.
	/// </summary>
	public void Parse(string entireContent)
	{
		sections.Clear();
		
		string[] lines = entireContent.Split ('\n');
		Section current = new Section();
		
		foreach (string _line in lines) {
			string line = _line;
			// A ';' anywhere starts a comment, including inside a value.
			int comment = line.IndexOf(';');
			if(comment != -1) {
				line = line.Substring(0, comment);
			}
						
			if(line.Length == 0)
							continue;
						
			int openSection = line.IndexOf('[');
			int closeSection = line.IndexOf(']');
			
			int atSign = line.IndexOf('@');
			string metaData = null;
			
			// Example "[Audio@mobile]": open 0, close 13, '@' at 6, giving meta "mobile" and name
			// "Audio".
			if (openSection >= 0 && closeSection > openSection) {
				// we support meta data in the form of
				// [SectionName@MyMetaData]
				if(atSign > openSection && atSign < closeSection) {
					metaData = line.Substring(atSign + 1, closeSection - atSign - 1);
					closeSection = atSign;
				}
				
				string sectionName = line.Substring(openSection + 1, closeSection - openSection - 1);
				// A repeated header reopens the existing section; its meta and order stay from its
				// first appearance.
				sections.TryGetValue(sectionName, out current);
				if(current == null) {
					current = new Section();
					current.meta = metaData;
					current.order = sections.Count;
					sections.Add(sectionName, current);
				}
				if(firstSection == null) {
					firstSection = sectionName;
				}
			}
			// Header lines also fall through to this split, so "[A] x=1" stores x in A. With
			// "k=a=b", only "a" is kept as the value.
			string[] keyValue = line.Split ('=');
			if(keyValue.Length < 2)
							continue;
						
			string key = keyValue[0].Trim();
			string value = keyValue[1].Trim();
			
			// The first occurrence of a duplicate key wins; later ones are ignored.
			if(false == current.values.ContainsKey(key))
			{
				current.values.Add(key, value);
			}
		}
	}

	public void LoadFromAsset(TextAsset asset)
	{
		Parse(asset.text);
	}

	/// <summary>
	/// Logs and returns false on any exception, including one thrown by Parse.
	/// </summary>
	public bool LoadFromFile(string path)
	{
		try {
			string theFileData = File.ReadAllText(path);
			Parse(theFileData);
			return true;
		} catch(Exception e) {
			Debug.Log(e.ToString());
			return false;
		}
	}

	/// <summary>
	/// Logs only when the section is missing; a missing key silently returns null.
	/// </summary>
	public string GetValue(string section, string key)
	{
		Section current;
		sections.TryGetValue(section, out current);
		
		string value = null;
		
		if(current != null) {
			current.values.TryGetValue(key, out value);
		} else {
			Debug.Log("Unable to find value '" + key + "' in [" + section + "]");
		}
		
		return value;
	}
	
	public Section this[string key] {
		get {
			if (key == null || !sections.ContainsKey(key))
				return null;
			return sections[key];
		}
	}

	public Section GetSection(string name)
	{
		Section ret;
		sections.TryGetValue(name, out ret);
		return ret;
	}

	// create a section
	public Section CreateSection(string section)
	{
		// The indexer assignment replaces any existing section of that name with an empty one.
		sections[section] = new Section();
		return sections[section];
	}

	/// <summary>
	/// Returns true only when both the section and the key already existed; a missing section is
	/// created, and the value is always written.
	/// </summary>
	public bool SetValue(string section, string key, string value)
	{
		bool foundSection = true;
		if (!sections.ContainsKey(section))
		{
			foundSection = false;
			sections.Add(section, new Section());
		}
		Dictionary<string, string> sectionValues = sections[section].values;
		if (!sectionValues.ContainsKey(key))
		{
			foundSection = false;
		}
		sectionValues[key] = value;
		return foundSection;
	}

	public string[] ToLines()
	{
		// Unlike ToText, each pair is tab-indented with " = ", a "\n" entry follows each section,
		// and meta is not written.
		LinkedList<string> list = new LinkedList<string>();
		
		foreach(string sectionName in sections.Keys) {
			list.AddLast("[" + sectionName + "]");
			
			Dictionary<string, string> sectionValues = sections[sectionName].values;
			
			foreach(string key in sectionValues.Keys) {
				list.AddLast("\t" + key + " = " + sectionValues[key]);
			}
			
			list.AddLast("\n");
		}
		string[] lines = new string[list.Count];
		list.CopyTo(lines, 0);

		return lines;
	}



	public string ToText()
	{
		StringBuilder sb = new StringBuilder();
		
		// Section order follows dictionary enumeration, not the order field; meta and comments are
		// not written back.
		foreach(string sectionName in sections.Keys) {
			sb.Append("[");
			sb.Append(sectionName);
			sb.Append("]\n");
			
			Dictionary<string, string> sectionValues = sections[sectionName].values;
			
			foreach(string key in sectionValues.Keys) {
				sb.Append(key);
				sb.Append("=");
				sb.Append(sectionValues[key]);
				sb.Append("\n");
			}
		}
		
		return sb.ToString();
	}
	
	public bool SaveToFile(string path)
	{
		string fileContent = ToText();
		
		// Logs and returns false if the write fails.
		try {
			File.WriteAllText(path, fileContent);
			return true;
		} catch(Exception e){
			Debug.Log ("Error when saving content exercise file " + path + ", error: " + e.ToString());
			return false;
		}
	}
}
