// Stand-in for Unity's asset types and Resources (engine not available here): textures keep their bytes and size,
// sprites/fonts/materials are plain holders, Resources.Load answers from test registrations, placeholders and repo files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public enum TextureFormat { ARGB32 = 5 }

	public class Texture : Object
	{
		internal int w, h;
		public int width => w;
		public int height => h;
	}

	public class Texture2D : Texture
	{
		byte[] data;
		public Texture2D(int width, int height) { w = width; h = height; }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }

		// Keeps the bytes and reads the picture size from a PNG or JPEG header.
		public bool LoadImage(byte[] bytes)
		{
			if (bytes == null || bytes.Length < 24) return false;
			if (bytes[0] == 0x89 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G')
			{
				w = BigEndian(bytes, 16); h = BigEndian(bytes, 20);
			}
			else if (bytes[0] == 0xFF && bytes[1] == 0xD8)
			{
				int i = 2;
				while (i + 9 < bytes.Length && bytes[i] == 0xFF)
				{
					byte marker = bytes[i + 1];
					int len = (bytes[i + 2] << 8) | bytes[i + 3];
					if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
					{
						h = (bytes[i + 5] << 8) | bytes[i + 6]; w = (bytes[i + 7] << 8) | bytes[i + 8];
						break;
					}
					i += 2 + len;
				}
			}
			else return false;
			data = bytes;
			return true;
		}
		static int BigEndian(byte[] b, int i) => (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3];
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; internal set; }
		public Rect rect => texture != null ? new Rect(0, 0, texture.width, texture.height) : Rect.zero;
	}

	public class Font : Object
	{
		public Font(string name) { this.name = name; }
	}

	public class TextAsset : Object
	{
		public byte[] bytes { get; }
		public string text => System.Text.Encoding.UTF8.GetString(bytes);
		internal TextAsset(string name, byte[] bytes) { this.name = name; this.bytes = bytes; }
	}

	public static class Resources
	{
		internal static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();

		// Stand-in-only (tests): a prefab that Resources.Load(path) returns. Like an asset, it leaves the scene.
		public static void Register(string path, Object prefab)
		{
			registered[path] = prefab;
			if ((prefab as GameObject ?? (prefab as Component)?.gameObject) is GameObject g) Engine.roots.Remove(g);
		}

		public static Object Load(string path) => Load(path, typeof(Object));
		public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
		public static Object Load(string path, Type systemTypeInstance)
		{
			if (registered.TryGetValue(path, out var o) && o != null)
			{
				if (systemTypeInstance.IsInstanceOfType(o)) return o;
				if (o is GameObject g && typeof(Component).IsAssignableFrom(systemTypeInstance)) return g.GetComponent(systemTypeInstance);
			}
			string name = Path.GetFileName(path);
			if (systemTypeInstance == typeof(Sprite)) return new Sprite { name = name, texture = new Texture2D(4, 4) { name = name } };
			if (systemTypeInstance == typeof(Texture2D) || systemTypeInstance == typeof(Texture)) return new Texture2D(4, 4) { name = name };
			if (systemTypeInstance == typeof(TextAsset))
			{
				var file = FindFile(path);
				return file != null ? new TextAsset(name, File.ReadAllBytes(file)) : null;
			}
			return null;
		}

		// A file "<path>.<ext>" under any Resources folder of the repo's scripts.
		static string FindFile(string path)
		{
			for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
			{
				var src = Path.Combine(dir.FullName, "src");
				if (!File.Exists(Path.Combine(src, "Assembly-CSharp.csproj"))) continue;
				foreach (var res in Directory.GetDirectories(src, "Resources", SearchOption.AllDirectories))
				{
					var full = Path.Combine(res, path.Replace('/', Path.DirectorySeparatorChar));
					var d = Path.GetDirectoryName(full);
					if (!Directory.Exists(d)) continue;
					var hit = Directory.GetFiles(d, Path.GetFileName(full) + ".*").FirstOrDefault(f => !f.EndsWith(".meta"));
					if (hit != null) return hit;
				}
				return null;
			}
			return null;
		}

		public static Object GetBuiltinResource(Type type, string path) => type == typeof(Font) ? new Font(Path.GetFileNameWithoutExtension(path)) : null;
		public static void UnloadAsset(Object assetToUnload) { }
		public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
	}
}
