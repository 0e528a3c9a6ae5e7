// Stand-in for UnityEngine.Resources, TextAsset and the asset types (Sprite, Texture, Texture2D,
// Material, AudioClip) and AudioSource. Data files ship under src/Resources/ and are read from the Resources
// folder beside the program; a path that no file answers gives a blank placeholder asset, a
// prefab wired as the host's table says.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			string key = systemTypeInstance.FullName + ":" + path;
			if (cache.TryGetValue(key, out Object cached) && !cached.destroyed) return cached;
			Object asset = null;
			string file = FindFile(path);
			if (file != null && (systemTypeInstance == typeof(Object) || systemTypeInstance == typeof(TextAsset))) {
				asset = new TextAsset(File.ReadAllText(file)) { name = Path.GetFileNameWithoutExtension(file) };
			} else if (systemTypeInstance != typeof(TextAsset)) {
				asset = EngineRuntime.BlankAsset(systemTypeInstance, Path.GetFileName(path));
				if (asset is GameObject prefab && EngineRuntime.Prefabs.TryGetValue(path, out Action<GameObject> build)) build(prefab);
			}
			if (asset != null) cache[key] = asset;
			return asset;
		}

		static string FindFile(string path)
		{
			string full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			string dir = Path.GetDirectoryName(full);
			if (!Directory.Exists(dir)) return null;
			string[] files = Directory.GetFiles(dir, Path.GetFileName(full) + ".*");
			return files.Length > 0 ? files[0] : null;
		}

		internal static void ClearCache()
		{
			cache.Clear();
		}
	}

	public class TextAsset : Object
	{
		readonly string content;

		public TextAsset() : this(string.Empty) { }

		public TextAsset(string text) { content = text; }

		public string text { get { return content; } }
	}

	public class Texture : Object
	{
		public virtual int width { get; protected set; }
		public virtual int height { get; protected set; }
	}

	public enum TextureFormat
	{
		RGB24 = 3,
	}

	/// <summary>A texture with a size and no pixels: nothing is rendered.</summary>
	public class Texture2D : Texture
	{
		public Texture2D() { }

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.width = width;
			this.height = height;
		}

		public void ReadPixels(Rect source, int destX, int destY) { }

		public void Apply() { }

		public byte[] EncodeToPNG() { return new byte[0]; }
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			return new Sprite { texture = texture, name = texture != null ? texture.name : string.Empty };
		}
	}

	public class Material : Object
	{
		readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

		public Vector2 mainTextureOffset { get; set; }

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		public Texture GetTexture(string name)
		{
			return textures.TryGetValue(name, out Texture t) ? t : null;
		}

		public void SetTexture(string name, Texture value)
		{
			textures[name] = value;
		}
	}

	public class AudioClip : Object
	{
	}

	/// <summary>Plays nothing: it keeps the clip it was given and whether it is playing.</summary>
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool loop;

		public bool isPlaying { get; private set; }

		public void Play()
		{
			isPlaying = clip != null;
		}

		public void Stop()
		{
			isPlaying = false;
		}

		public void PlayOneShot(AudioClip oneShot)
		{
		}
	}
}
