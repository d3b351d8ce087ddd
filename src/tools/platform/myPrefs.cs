using System;
using System.Collections.Generic;
using System.IO;

namespace tools.platform
{
	/// <summary>
	/// Preferences kept across runs in one plain text file, a "key=value" line each. Values are
	/// read when the object is made; flush writes them all back.
	/// </summary>
	internal class myPrefs
	{
		private string prefsFileName;
		private Dictionary<string, string> prefsValues = new Dictionary<string, string>();

		public myPrefs(string fileName)
		{
			prefsFileName = fileName;
			if (!File.Exists(prefsFileName))
				return;
			string[] lines;
			try
			{
				lines = File.ReadAllLines(prefsFileName);
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
			{
				// An unreadable preferences file leaves the defaults for this run.
				return;
			}
			foreach (string line in lines)
			{
				int split = line.IndexOf('=');
				if (split > 0)
					prefsValues[line.Substring(0, split)] = line.Substring(split + 1);
			}
		}

		public bool readBoolean(string key, bool defaultValue)
		{
			string value;
			bool result;
			if (prefsValues.TryGetValue(key, out value) && bool.TryParse(value, out result))
				return result;
			return defaultValue;
		}

		public void writeBoolean(string key, bool value)
		{
			prefsValues[key] = value.ToString();
		}

		public int readInt32(string key, int defaultValue)
		{
			string value;
			int result;
			if (prefsValues.TryGetValue(key, out value) && Int32.TryParse(value, out result))
				return result;
			return defaultValue;
		}

		public void writeInt32(string key, int value)
		{
			prefsValues[key] = value.ToString();
		}

		public void flush()
		{
			try
			{
				List<string> lines = new List<string>();
				foreach (KeyValuePair<string, string> pair in prefsValues)
					lines.Add(pair.Key + "=" + pair.Value);
				File.WriteAllLines(prefsFileName, lines);
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
			{
				// An unwritable preferences file leaves the values for this run only.
			}
		}
	}
}
