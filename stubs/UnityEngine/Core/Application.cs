// Stand-in for the Unity engine (UnityEngine.Application, Screen, SleepTimeout, SystemInfo and their enums): a desktop player with fixed answers.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
		LinuxEditor = 16
	}

	public enum SystemLanguage
	{
		Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7,
		Danish = 8, Dutch = 9, English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15,
		Greek = 16, Hebrew = 17, Hungarian = 18, Icelandic = 19, Indonesian = 20, Italian = 21, Japanese = 22,
		Korean = 23, Latvian = 24, Lithuanian = 25, Norwegian = 26, Polish = 27, Portuguese = 28, Romanian = 29,
		Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33, Spanish = 34, Swedish = 35, Thai = 36,
		Turkish = 37, Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42
	}

	public sealed class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		internal static bool s_bQuitRequested;
		private static readonly List<string> s_openedURLs = new List<string>();
		private static int s_targetFrameRate = -1;

		internal static void CallLogCallback(string condition, string stackTrace, LogType type)
		{
			LogCallback handler = logMessageReceived;
			if (handler == null)
				return;
			foreach (LogCallback d in handler.GetInvocationList())
			{
				try
				{
					d(condition, stackTrace, type);
				}
				catch (Exception e)
				{
					Console.Out.WriteLine("[Exception] in logMessageReceived: " + e);
				}
			}
		}

		internal static void ResetState()
		{
			logMessageReceived = null;
			s_bQuitRequested = false;
			s_openedURLs.Clear();
			s_targetFrameRate = -1;
		}

		// GAME_DATA_PATH when set, else a folder under the user's home; created on first use.
		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
				if (string.IsNullOrEmpty(path))
					path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".game-data");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static string dataPath
		{
			// Unity's Linux player names this folder after the executable with a _Data suffix;
			// here it is always Data beside the app's base directory.
			get { return Path.Combine(AppContext.BaseDirectory, "Data"); }
		}

		public static bool isPlaying { get { return true; } }

		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }

		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }

		public static string version { get { return "1.0.0"; } }

		public static int targetFrameRate
		{
			get { return s_targetFrameRate; }
			set { s_targetFrameRate = value; }
		}

		// No browser: the URL is recorded and nothing else happens.
		public static void OpenURL(string url)
		{
			s_openedURLs.Add(url);
		}

		// The frame loop reads the flag: OnApplicationQuit runs at the end of the frame and EngineLoop.RunUntil stops.
		public static void Quit()
		{
			s_bQuitRequested = true;
		}
	}

	public sealed class Screen
	{
		private const int kDefaultWidth = 1080;
		private const int kDefaultHeight = 1920;

		private static int s_width = kDefaultWidth;
		private static int s_height = kDefaultHeight;
		private static int s_sleepTimeout = SleepTimeout.SystemSetting;

		internal static void ResetState()
		{
			s_width = kDefaultWidth;
			s_height = kDefaultHeight;
			s_sleepTimeout = SleepTimeout.SystemSetting;
		}

		public static int width { get { return s_width; } }
		public static int height { get { return s_height; } }
		public static float dpi { get { return 440f; } }

		public static int sleepTimeout
		{
			get { return s_sleepTimeout; }
			// Only stored here; on a device Unity also applies it to screen dimming.
			set { s_sleepTimeout = value; }
		}
	}

	public sealed class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public sealed class SystemInfo
	{
		public static string deviceModel { get { return "Stand-in Device"; } }
		public static string deviceUniqueIdentifier { get { return "00000000000000000000000000000001"; } }
		public static string graphicsDeviceName { get { return "Stand-in GPU"; } }
		public static int graphicsMemorySize { get { return 1024; } }
		public static int systemMemorySize { get { return 4096; } }
		public static string operatingSystem { get { return "Linux stand-in"; } }
		public static string processorType { get { return "Stand-in CPU"; } }

		/// <summary>
		/// Every format is reported as supported; Unity asks the graphics device.
		/// </summary>
		public static bool SupportsRenderTextureFormat(RenderTextureFormat format) { return true; }
	}
}
