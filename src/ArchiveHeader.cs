/*
 * Parses a text header from raw bytes. Lines end at byte 13 and are read one at a time until an
 * empty line. The first line is split into a version number and a payload, and every later line
 * becomes a key with its value. Keys are upper-cased, and only the first value seen for a key is
 * kept.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

internal sealed class ArchiveHeader
{
	private string payload;

	private string source;

	private int version = -1;

	private readonly Dictionary<string, string> entries = new Dictionary<string, string>();

	public int GetVersion()
	{
		return version;
	}

	public string GetPayload()
	{
		return payload;
	}

	public string GetSource()
	{
		return source;
	}

	public void Parse(string line)
	{
		source = line;
		// Both separators are found with the same looked-up string; the version comes from the
		// text between the first and second, and the payload is everything after the second.
		int firstSeparator = source.IndexOf(StringLookup.ResolveString(674317929));
		int secondSeparator = source.IndexOf(StringLookup.ResolveString(674317929), firstSeparator + 1);
		version = int.Parse(source.Substring(firstSeparator, secondSeparator - firstSeparator));
		payload = source.Substring(secondSeparator + 1);
	}

	public Dictionary<string, string> GetEntries()
	{
		return entries;
	}

	public void AddEntry(string line)
	{
		int separator = line.IndexOf(StringLookup.ResolveString(674317921));
		if (separator > 0)
		{
			string key = line.Substring(0, separator);
			// The value starts two characters after the separator's position, and a separator at
			// index 0 skips the line entirely.
			string value = line.Substring(separator + 2);
			if (!entries.ContainsKey(key.ToUpper()))
			{
				entries.Add(key.ToUpper(), value);
			}
		}
	}

	public static ArchiveHeader FromBytes(byte[] data)
	{
		bool done;
		bool headerParsed;
		using (MemoryStream memoryStream = new MemoryStream(data))
		{
			headerParsed = false;
			done = false;
			byte[] lineBuffer = new byte[1024];
			ArchiveHeader header = new ArchiveHeader();
			int length = 0;
			while (!done)
			{
				length = 0;
				bool lineComplete = false;
				memoryStream.Read(lineBuffer, length, 1);
				// A line that begins with byte 13 is the empty line that ends the header; the byte
				// after it is read and dropped.
				if (lineBuffer[length++] == 13)
				{
					memoryStream.Read(lineBuffer, length, 1);
					done = true;
					lineComplete = true;
					continue;
				}
				while (!lineComplete)
				{
					memoryStream.Read(lineBuffer, length, 1);
					if (lineBuffer[length++] == 13)
					{
						lineComplete = true;
						memoryStream.Read(lineBuffer, length, 1);
					}
				}
				if (lineComplete && !done)
				{
					// Subtracting one drops the stored byte 13; the byte read after it went to
					// index length and is never decoded.
					string line = Encoding.UTF8.GetString(lineBuffer, 0, length - 1);
					if (headerParsed)
					{
						header.AddEntry(line);
					}
					else
					{
						header.Parse(line);
						headerParsed = true;
					}
				}
			}
			return header;
		}
	}
}
