// Stand-in for Unity's Resources and PlayerPrefs: registered assets (or a blank placeholder per path), and preferences kept in a file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> made = new Dictionary<string, Object>();

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		// An unregistered path gives a blank placeholder after the type asked, made once: a prefab with a
		// unit-cube renderer, a one-second AudioClip, or an empty asset of that type.
		public static Object Load(string path, Type systemTypeInstance)
		{
			Object asset;
			if (Engine.assets.TryGetValue(path, out asset)) return systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
			Type kind = systemTypeInstance == typeof(Object) ? typeof(GameObject) : systemTypeInstance;
			string key = path + "|" + kind.FullName;
			if (!made.TryGetValue(key, out asset)) made[key] = asset = Placeholder(path.Substring(path.LastIndexOf('/') + 1), kind);
			return asset;
		}

		static Object Placeholder(string name, Type kind)
		{
			if (kind == typeof(GameObject)) {
				GameObject go = Engine.MakeAsset(new GameObject(name));
				go.AddComponent<MeshFilter>().mesh = new Mesh();
				go.AddComponent<MeshRenderer>();
				return go;
			}
			if (kind == typeof(AudioClip)) return AudioClip.Create(name, 44100, 1, 44100, false);
			if (kind.IsAbstract || typeof(Component).IsAssignableFrom(kind)) return null;
			var o = (Object)Activator.CreateInstance(kind, true);
			o.name = name;
			return o;
		}

		internal static void Reset() { made.Clear(); }
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, string> prefs;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		// Read on first use, so a new run with the same data folder keeps the progress.
		static Dictionary<string, string> Prefs {
			get {
				if (prefs == null)
					prefs = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
				return prefs;
			}
		}

		public static int GetInt(string key, int defaultValue = 0)
		{
			string v;
			int i;
			return Prefs.TryGetValue(key, out v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			Prefs[key] = value.ToString(CultureInfo.InvariantCulture);
			Save();
		}

		public static void Save()
		{
			if (prefs != null) File.WriteAllText(FilePath, JsonSerializer.Serialize(prefs));
		}

		internal static void Reset() { prefs = null; }
	}
}
