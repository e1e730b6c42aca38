// Stand-in for the IronSource SDK's small types: ConfigFile (.Config), IronSourceError (.Logger),
// Placement (.Model) and IronSourceUtils (.Utils).
namespace Com.Ironsource.Mediationsdk.Config
{
	public class ConfigFile
	{
		private static readonly ConfigFile MyConfigFile = new ConfigFile();

		private ConfigFile()
		{
		}

		public string PluginType { get; private set; }

		public string PluginVersion { get; private set; }

		public string PluginFrameworkVersion { get; private set; }

		public static ConfigFile GetConfigFile()
		{
			return MyConfigFile;
		}

		public void SetPluginData(string pluginType, string pluginVersion, string pluginFrameworkVersion)
		{
			PluginType = pluginType;
			PluginVersion = pluginVersion;
			PluginFrameworkVersion = pluginFrameworkVersion;
		}
	}
}

namespace Com.Ironsource.Mediationsdk.Logger
{
	public class IronSourceError
	{
		internal IronSourceError(int errorCode, string errorMessage)
		{
			ErrorCode = errorCode;
			ErrorMessage = errorMessage;
		}

		public int ErrorCode { get; }

		public string ErrorMessage { get; }

		public override string ToString()
		{
			return "errorCode:" + ErrorCode + ", errorMessage:" + ErrorMessage;
		}
	}
}

namespace Com.Ironsource.Mediationsdk.Model
{
	public class Placement
	{
		internal Placement(int rewardAmount)
		{
			RewardAmount = rewardAmount;
		}

		public int RewardAmount { get; }
	}
}

namespace Com.Ironsource.Mediationsdk.Utils
{
	public static class IronSourceUtils
	{
		/// <summary>
		/// A fixed text in this stub, whereas the SDK's IronSourceUtils reports the version number
		/// of the SDK itself.
		/// </summary>
		public static string SDKVersion
		{
			get { return "stand-in"; }
		}
	}
}
