// Stands in for Unity's art assets (textures, materials, shaders, meshes, text assets): blank placeholders that keep their state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	/// <summary>
	/// Keeps art assets as plain state with no image data: textures hold blank pixels, materials
	/// only remember what was set, and shaders are shared by name.
	/// </summary>
	public enum TextureFormat
	{
		Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7,
		DXT1 = 10, DXT5 = 12, PVRTC_RGB2 = 30, PVRTC_RGBA2 = 31, PVRTC_RGB4 = 32, PVRTC_RGBA4 = 33, ETC_RGB4 = 34,
	}

	public class Texture : Object
	{
		protected int m_width = 2;
		protected int m_height = 2;

		public virtual int width
		{
			get { return m_width; }
		}

		public virtual int height
		{
			get { return m_height; }
		}
	}

	public class Texture2D : Texture
	{
		Color32[] m_pixels;

		public Texture2D() : this(2, 2)
		{
		}

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
		{
		}

		/// <summary>
		/// The format and mipmap arguments are ignored here, unlike Unity, which uses them.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			Resize(width, height);
		}

		void Resize(int width, int height)
		{
			m_width = width;
			m_height = height;
			m_pixels = new Color32[width * height];
		}

		public Color32[] GetPixels32()
		{
			return (Color32[])m_pixels.Clone();
		}

		// Takes the size of a PNG or JPEG; the pixels stay blank. Other data gives Unity's 8x8 stand-in image.
		public bool LoadImage(byte[] data)
		{
			int w = 0, h = 0;
			if (data != null && data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
			{
				w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
				h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
			}
			else if (data != null && data.Length > 4 && data[0] == 0xFF && data[1] == 0xD8)
			{
				for (int i = 2; i + 8 < data.Length && data[i] == 0xFF; i += 2 + ((data[i + 2] << 8) | data[i + 3]))
				{
					if (data[i + 1] >= 0xC0 && data[i + 1] <= 0xC3)
					{
						h = (data[i + 5] << 8) | data[i + 6];
						w = (data[i + 7] << 8) | data[i + 8];
						break;
					}
				}
			}
			bool ok = w > 0 && h > 0;
			Resize(ok ? w : 8, ok ? h : 8);
			return ok;
		}
	}

	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();

		public static Shader Find(string name)
		{
			// Any name makes and caches a shader here, where Unity's Shader.Find gives null for an
			// unknown one.
			if (!s_shaders.TryGetValue(name, out Shader shader))
			{
				shader = new Shader { name = name };
				s_shaders[name] = shader;
			}
			return shader;
		}
	}

	public class Material : Object
	{
		readonly Dictionary<string, Texture> m_textures = new Dictionary<string, Texture>();
		readonly Dictionary<string, Vector2> m_offsets = new Dictionary<string, Vector2>();
		readonly Dictionary<string, float> m_floats = new Dictionary<string, float>();

		public Shader shader;

		public Material()
		{
		}

		public Material(Material source)
		{
			shader = source.shader;
			foreach (var p in source.m_textures) m_textures[p.Key] = p.Value;
			foreach (var p in source.m_offsets) m_offsets[p.Key] = p.Value;
			foreach (var p in source.m_floats) m_floats[p.Key] = p.Value;
		}

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		public void SetTexture(string propertyName, Texture texture)
		{
			m_textures[propertyName] = texture;
		}

		public Texture GetTexture(string propertyName)
		{
			m_textures.TryGetValue(propertyName, out Texture t);
			return t;
		}

		public void SetTextureOffset(string propertyName, Vector2 offset)
		{
			m_offsets[propertyName] = offset;
		}

		public Vector2 GetTextureOffset(string propertyName)
		{
			m_offsets.TryGetValue(propertyName, out Vector2 v);
			return v;
		}

		public void SetFloat(string propertyName, float value)
		{
			m_floats[propertyName] = value;
		}

		public float GetFloat(string propertyName)
		{
			m_floats.TryGetValue(propertyName, out float f);
			return f;
		}
	}

	public class Mesh : Object
	{
		/// <summary>
		/// These are plain fields that share their arrays with callers, where Unity's properties
		/// hand out and take copies.
		/// </summary>
		public Vector3[] vertices = new Vector3[0];
		public int[] triangles = new int[0];
		public Color32[] colors32 = new Color32[0];
	}

	// A text asset read from the game's data folder.
	public class TextAsset : Object
	{
		byte[] m_bytes = new byte[0];

		public TextAsset()
		{
		}

		public TextAsset(string file)
		{
			name = Path.GetFileNameWithoutExtension(file);
			m_bytes = File.ReadAllBytes(file);
		}

		public byte[] bytes
		{
			get { return m_bytes; }
		}

		public string text
		{
			get { return new StreamReader(new MemoryStream(m_bytes), Encoding.UTF8).ReadToEnd(); }
		}
	}
}
