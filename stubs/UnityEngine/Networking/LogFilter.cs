// Stands in for UNet's LogFilter: the networking log level.
namespace UnityEngine.Networking
{
	public class LogFilter
	{
		public enum FilterLevel { Developer = 0, Debug = 1, Info = 2, Warn = 3, Error = 4, Fatal = 5 }

		public static int currentLogLevel = (int)FilterLevel.Info;

		public static bool logDebug { get { return currentLogLevel <= (int)FilterLevel.Debug; } }

		public static bool logWarn { get { return currentLogLevel <= (int)FilterLevel.Warn; } }
	}
}
