// Stand-in for Microsoft.AppCenter.Analytics: nothing is sent anywhere; each tracked event is kept in
// TrackedEvents, in order, for anyone who wants to read them.
using System.Collections.Generic;

namespace Microsoft.AppCenter.Analytics
{
	public static class Analytics
	{
		private static readonly List<(string Name, IReadOnlyDictionary<string, string> Properties)> MyEvents = new List<(string, IReadOnlyDictionary<string, string>)>();

		public static IReadOnlyList<(string Name, IReadOnlyDictionary<string, string> Properties)> TrackedEvents
		{
			get
			{
				lock (MyEvents)
				{
					return MyEvents.ToArray();
				}
			}
		}

		public static void TrackEvent(string name, IDictionary<string, string> properties = null)
		{
			Dictionary<string, string> copy = properties == null ? new Dictionary<string, string>() : new Dictionary<string, string>(properties);
			lock (MyEvents)
			{
				MyEvents.Add((name, copy));
			}
		}
	}
}
