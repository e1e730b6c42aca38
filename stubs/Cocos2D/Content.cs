// Stand-in for the Cocos2D-XNA engine: the content search paths and file lookup under Content/.
using System;
using System.Collections.Generic;
using System.IO;

namespace Cocos2D
{
	public class CCContentManager
	{
		private static readonly CCContentManager MyShared = new CCContentManager();

		public static CCContentManager SharedContentManager
		{
			get { return MyShared; }
		}

		/// <summary>Folders under Content/ searched for files ("Graphics", "Levels", ...).</summary>
		public List<string> SearchPaths { get; } = new List<string>();

		internal static string ContentRoot
		{
			get { return Path.Combine(AppContext.BaseDirectory, "Content"); }
		}
	}

	public static class CCFileUtils
	{
		/// <summary>
		/// The full path of a content file found under Content/ directly or in one of the search paths; the name unchanged
		/// when there is no such file.
		/// </summary>
		public static string FullPathFromRelativePath(string name)
		{
			if (string.IsNullOrEmpty(name))
				return name;
			if (Path.IsPathRooted(name))
				return name;
			string root = CCContentManager.ContentRoot;
			string direct = Path.Combine(root, name);
			if (File.Exists(direct))
				return direct;
			string[] searchPaths;
			lock (CCContentManager.SharedContentManager.SearchPaths)
				searchPaths = CCContentManager.SharedContentManager.SearchPaths.ToArray();
			foreach (string searchPath in searchPaths)
			{
				string candidate = Path.Combine(root, searchPath, name);
				if (File.Exists(candidate))
					return candidate;
			}
			return name;
		}
	}
}
