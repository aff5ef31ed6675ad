// Stands in for UnityEngine.Application: quitting, version, reachability, log events.
using System;

namespace UnityEngine
{
	public static class Application
	{
		public static event Action quitting;
		public static event LogCallback logMessageReceived;
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		internal static bool quitRequested;

		/// <summary>True while the program runs; false from the start of its teardown.</summary>
		public static bool isPlaying { get; internal set; } = true;
		public static string version => "1.0";
		public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;

		/// <summary>Ends the frame loop at the end of the current frame.</summary>
		public static void Quit() => quitRequested = true;

		internal static void RaiseQuitting()
		{
			try { quitting?.Invoke(); }
			catch (Exception e) { Debug.LogException(e); }
		}
		internal static void RaiseLog(string text, string stackTrace, LogType type) => logMessageReceived?.Invoke(text, stackTrace, type);

		internal static void Restart()
		{
			quitting = null;
			quitRequested = false;
			isPlaying = true;
		}
	}

	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
}
