// Stand-in for Unity's Application, Screen and SystemInfo: values the host sets, a deferred level load and a quit request.
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		static string m_Data, m_Cache;

		/// <summary>
		/// Read-only in Unity; here the host sets platform and, below, both data paths.
		/// </summary>
		public static RuntimePlatform platform { get; set; }
		/// <summary>
		/// Always false; Unity gives true when running inside the editor.
		/// </summary>
		public static bool isEditor { get { return false; } }
		public static int loadedLevel { get; internal set; }
		public static int targetFrameRate { get; set; }

		// As on a device, the folders exist when read.
		public static string persistentDataPath {
			get { Directory.CreateDirectory(m_Data); return m_Data; }
			set { m_Data = Path.GetFullPath(value); }
		}
		public static string temporaryCachePath {
			get { Directory.CreateDirectory(m_Cache); return m_Cache; }
			set { m_Cache = Path.GetFullPath(value); }
		}

		// The load happens at the end of the frame.
		public static void LoadLevel(int index) { Engine.pendingLoad = index; }

		public static void Quit() { Engine.QuitRequested = true; }

		internal static void Reset()
		{
			platform = RuntimePlatform.Android;
			loadedLevel = 0;
			targetFrameRate = -1;
			persistentDataPath = "data";
			temporaryCachePath = Path.Combine("data", "cache");
		}

		static Application() { Reset(); }
	}

	public static class Screen
	{
		public static int width { get; set; } = 720;
		public static int height { get; set; } = 1280;

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
		}

		internal static void Reset() { width = 720; height = 1280; }
	}

	public static class SystemInfo
	{
		/// <summary>
		/// These report fixed values the host can set, not the hardware that Unity reads.
		/// </summary>
		public static DeviceType deviceType { get; set; } = DeviceType.Handheld;
		public static int graphicsMemorySize { get; set; } = 1024;
		public static int maxTextureSize { get; set; } = 8192;
		public static int processorFrequency { get; set; } = 2000;
		public static int systemMemorySize { get; set; } = 3072;
		public static string processorType { get; set; } = "ARM64";

		internal static void Reset()
		{
			deviceType = DeviceType.Handheld;
			graphicsMemorySize = 1024;
			maxTextureSize = 8192;
			processorFrequency = 2000;
			systemMemorySize = 3072;
			processorType = "ARM64";
		}
	}
}
