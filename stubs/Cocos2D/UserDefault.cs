// Stand-in for the Cocos2D-XNA engine: user settings kept in an XML file (by default under the user's local
// application data folder, SuperAsqr/UserDefault.xml). Flush() writes the file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;

namespace Cocos2D
{
	public class CCUserDefault
	{
		private static readonly object MyLock = new object();
		private static CCUserDefault MyShared;
		private static string MyFilePath = Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
			"SuperAsqr", "UserDefault.xml");

		private readonly Dictionary<string, string> MyValues = new Dictionary<string, string>();

		private CCUserDefault()
		{
			if (!File.Exists(MyFilePath))
				return;
			try
			{
				foreach (XElement item in XDocument.Load(MyFilePath).Root.Elements("item"))
					MyValues[(string)item.Attribute("key")] = item.Value;
			}
			catch (System.Xml.XmlException)
			{
				// An unreadable file counts as empty settings.
			}
		}

		/// <summary>The settings file. Setting it drops the loaded values, so the next SharedUserDefault reads the new file.</summary>
		public static string FilePath
		{
			get { lock (MyLock) return MyFilePath; }
			set
			{
				lock (MyLock)
				{
					MyFilePath = value;
					MyShared = null;
				}
			}
		}

		public static CCUserDefault SharedUserDefault
		{
			get
			{
				lock (MyLock)
				{
					if (MyShared == null)
						MyShared = new CCUserDefault();
					return MyShared;
				}
			}
		}

		private string Get(string key)
		{
			lock (MyValues)
			{
				string value;
				return MyValues.TryGetValue(key, out value) ? value : null;
			}
		}

		private void Set(string key, string value)
		{
			lock (MyValues)
				MyValues[key] = value;
		}

		public bool GetBoolForKey(string key, bool defaultValue)
		{
			bool value;
			return bool.TryParse(Get(key), out value) ? value : defaultValue;
		}

		public int GetIntegerForKey(string key)
		{
			return GetIntegerForKey(key, 0);
		}

		public int GetIntegerForKey(string key, int defaultValue)
		{
			int value;
			return int.TryParse(Get(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
		}

		public float GetFloatForKey(string key, float defaultValue)
		{
			float value;
			return float.TryParse(Get(key), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
		}

		public string GetStringForKey(string key, string defaultValue)
		{
			return Get(key) ?? defaultValue;
		}

		public void SetBoolForKey(string key, bool value)
		{
			Set(key, value ? "true" : "false");
		}

		public void SetIntegerForKey(string key, int value)
		{
			Set(key, value.ToString(CultureInfo.InvariantCulture));
		}

		public void SetFloatForKey(string key, float value)
		{
			Set(key, value.ToString("R", CultureInfo.InvariantCulture));
		}

		public void SetStringForKey(string key, string value)
		{
			Set(key, value ?? string.Empty);
		}

		/// <summary>Writes all values to FilePath.</summary>
		public void Flush()
		{
			XElement root = new XElement("userDefaultRoot");
			lock (MyValues)
			{
				foreach (KeyValuePair<string, string> pair in MyValues)
					root.Add(new XElement("item", new XAttribute("key", pair.Key), pair.Value));
			}
			string path = FilePath;
			string directory = Path.GetDirectoryName(Path.GetFullPath(path));
			Directory.CreateDirectory(directory);
			string temp = path + ".tmp";
			new XDocument(root).Save(temp);
			File.Move(temp, path, true);
		}
	}
}
