/*
 * Reads a byte buffer, from a file or a TextAsset, as UTF-8 lines through one cursor that every
 * read advances, so ReadLine, ReadSettings and ReadCsvRow calls on one reader continue where the
 * last one stopped. ReadSettings builds a key=value dictionary, and ReadCsvRow returns one CSV
 * record, which may span several lines.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using UnityEngine;

public class ByteLineReader
{
	byte[] buffer;
	int offset;

	public ByteLineReader (byte[] bytes)
	{
		buffer = bytes;
	}

	public ByteLineReader (TextAsset asset)
	{
		buffer = asset.bytes;
	}

	/// <summary>
	/// Shared by all readers and cleared by each ReadCsvRow call, so a returned row is overwritten
	/// by the next call; copy it to keep it.
	/// </summary>
	static BetterList<string> columns = new BetterList<string> ();

	public static ByteLineReader LoadFile (string path)
	{
		FileStream stream = File.OpenRead (path);

		if (stream != null) {
			stream.Seek (0L, SeekOrigin.End);
			byte[] data = new byte[stream.Position];
			stream.Seek (0L, SeekOrigin.Begin);

			stream.Read (data, 0, data.Length);
			stream.Close ();
			return new ByteLineReader (data);
		}

		return null;
	}

	public bool canRead {
		get {
			return  buffer != null && offset < buffer.Length;
		}
	}

	static string DecodeUtf8 (byte[] bytes, int start, int count)
	{
		return Encoding.UTF8.GetString (bytes, start, count);
	}

	public string ReadLine ()
	{
		return ReadLineCore (true);
	}

	/// <summary>
	/// Returns null once the buffer is exhausted. The '\n' of a "\r\n" pair is taken with its
	/// line. With skipEmptyLines, every leading byte below 32 is dropped, including blank lines
	/// and tabs.
	/// </summary>
	public string ReadLineCore (bool skipEmptyLines)
	{
		int length = buffer.Length;

		if (skipEmptyLines) {
			while (offset < length && buffer [offset] < 32) {
				offset++;
			}
		}

		int end = offset;

		if (end < length) {
			bool lineEnded = false;

			while (end < length) {
				int ch = buffer [end++];

				if (ch == '\n' || ch == '\r') {
					lineEnded = true;
					break;
				}
			}

			if (!lineEnded) {
				// Without a terminator, end is already buffer.Length. This step keeps the last
				// byte in the end - offset - 1 count, so "ab" gives end 3 and count 2, and it
				// leaves offset past the end.
				end++;
			}

			string line = DecodeUtf8 (buffer, offset, end - offset - 1);
			offset = end;

			if (lineEnded && buffer [end - 1] == '\r' && end < length && buffer [end] == '\n') {
				offset++;
			}
			return line;

		}

		offset = length;
		return null;
	}

	public Dictionary<string,string> ReadSettings ()
	{
		Dictionary<string,string> settings = new Dictionary<string,string> ();
		char[] separator = new char[]{ '=' };

		while (canRead) {
			string line = ReadLine ();

			if (line == null) {
				break;
			}

			if (line.StartsWith ("//")) {
				continue;
			}

			// Splits at the first '=' only, so "k = a=b" gives k and a=b. "k=" or "=v" leave one
			// part and are skipped, and a repeated key keeps its last value.
			string[] parts = line.Split (separator, 2, StringSplitOptions.RemoveEmptyEntries);

			if (parts.Length == 2) {
				string settingKey = parts [0].Trim (); 
				string settingValue = parts [1].Trim ().Replace ("\\n", "\n");
				settings [settingKey] = settingValue;
			}
		}

		return settings;
	}

	public BetterList<string> ReadCsvRow ()
	{
		columns.Clear ();
		string line = string.Empty;
		bool insideQuotes = false;
		int start = 0;

		while (canRead) {
			if (insideQuotes) {
				// The quoted field goes on. The next line is read without skipping blank ones and
				// joined with a newline, then the scan restarts at start, just past the opening
				// quote.
				string nextLine = ReadLineCore (false);
			
				if (nextLine == null) {
					return null;
				}

				nextLine = nextLine.Replace ("\\n", "\n");
				line = line + "\n" + nextLine;
			} else {
				line = ReadLineCore (true);
			
				if (line == null) {
					return null;
				}

				line = line.Replace ("\\n", "\n");
				start = 0;
			}

			// For a,"b,c",d: the first comma adds a, and the opening quote moves start past
			// itself. The inner comma is ignored, the closing quote adds b,c and skips the comma
			// after it, and the tail adds d.
			for (int i = start, length = line.Length; i < length; i++) {
				char ch = line [i];
				if (ch == ',') {
					if (!insideQuotes) {
						columns.Add (line.Substring (start, i - start));
						start = i + 1;
					}
				} else if (ch == '\"') {
					if (insideQuotes) {
						if (i + 1 >= length) {
							columns.Add (line.Substring (start, i - start).Replace ("\"\"", "\""));
							return columns;
						}

						if (line [i + 1] != '\"') {
							columns.Add (line.Substring (start, i - start).Replace ("\"\"", "\""));
							insideQuotes = false;

							if (line [i + 1] == ',') {
								i++;
								start = i + 1;
							}
						} else 
							i++;
					} else {
						start = i + 1;
						insideQuotes = true;
					}
				}
			}

			if (start < line.Length) {
				if (insideQuotes) {
					continue;
				}
				columns.Add (line.Substring (start, line.Length - start));
			}

			return columns;
		}

		// Reached when nothing is left to read, or when the data ends while a quoted field is
		// still open.
		return null;
	}
}
