// Stand-in for the Unity engine (UnityEngine.Material, Shader, Texture, Texture2D, RenderTexture, Sprite, Font; UnityEngine.Sprites.DataUtility):
// materials keep their property values, a Texture2D keeps a real 8-bit pixel array, nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum FilterMode
	{
		Point = 0,
		Bilinear = 1,
		Trilinear = 2
	}

	public enum TextureWrapMode
	{
		Repeat = 0,
		Clamp = 1,
		Mirror = 2,
		MirrorOnce = 3
	}

	public enum TextureFormat
	{
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5
	}

	public enum RenderTextureFormat
	{
		ARGB32 = 0,
		ARGBHalf = 2,
		ARGB4444 = 5,
		Default = 7,
		ARGB2101010 = 8,
		ARGBFloat = 11,
		ARGBInt = 17
	}

	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
		static readonly Dictionary<string, int> s_propertyIds = new Dictionary<string, int>();

		public static Shader Find(string name)
		{
			Shader shader;
			// Any name yields a shader, made and cached on first request. Unity returns null for a
			// shader it cannot find.
			if (!s_shaders.TryGetValue(name, out shader))
			{
				shader = new Shader();
				shader.name = name;
				s_shaders[name] = shader;
			}
			return shader;
		}

		// One id per property name for the life of the process.
		public static int PropertyToID(string name)
		{
			lock (s_propertyIds)
			{
				int id;
				if (!s_propertyIds.TryGetValue(name, out id))
				{
					id = s_propertyIds.Count + 1;
					s_propertyIds[name] = id;
				}
				return id;
			}
		}
	}

	public class Material : Object
	{
		static readonly int s_colorId = Shader.PropertyToID("_Color");
		static readonly int s_mainTexId = Shader.PropertyToID("_MainTex");

		Dictionary<int, Color> m_colors = new Dictionary<int, Color>();
		Dictionary<int, float> m_floats = new Dictionary<int, float>();
		Dictionary<int, Texture> m_textures = new Dictionary<int, Texture>();
		Dictionary<int, Vector2> m_offsets = new Dictionary<int, Vector2>();
		Dictionary<int, Vector2> m_scales = new Dictionary<int, Vector2>();

		public Material(Shader shader) { this.shader = shader; }

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			m_colors = new Dictionary<int, Color>(source.m_colors);
			m_floats = new Dictionary<int, float>(source.m_floats);
			m_textures = new Dictionary<int, Texture>(source.m_textures);
			m_offsets = new Dictionary<int, Vector2>(source.m_offsets);
			m_scales = new Dictionary<int, Vector2>(source.m_scales);
		}

		public Shader shader { get; set; }

		// An unset colour reads white, the usual default of a shader's _Color.
		public Color color
		{
			get { Color c; return m_colors.TryGetValue(s_colorId, out c) ? c : Color.white; }
			set { m_colors[s_colorId] = value; }
		}

		public Texture mainTexture
		{
			get { Texture t; return m_textures.TryGetValue(s_mainTexId, out t) ? t : null; }
			set { m_textures[s_mainTexId] = value; }
		}

		public void SetColor(int nameID, Color value) { m_colors[nameID] = value; }
		public void SetFloat(string name, float value) { m_floats[Shader.PropertyToID(name)] = value; }
		public void SetTexture(string name, Texture value) { m_textures[Shader.PropertyToID(name)] = value; }
		public void SetTextureOffset(string name, Vector2 value) { m_offsets[Shader.PropertyToID(name)] = value; }
		public void SetTextureScale(string name, Vector2 value) { m_scales[Shader.PropertyToID(name)] = value; }
	}

	public class Font : Object
	{
	}

	public class Texture : Object
	{
		protected int m_width;
		protected int m_height;

		public virtual int width { get { return m_width; } }
		public virtual int height { get { return m_height; } }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
	}

	// Pixels are stored bottom row first, 8 bits a channel, as the three 8-bit formats keep them.
	public sealed class Texture2D : Texture
	{
		readonly TextureFormat m_format;
		Color32[] m_pixels;

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			m_width = width;
			m_height = height;
			m_format = textureFormat;
			m_pixels = new Color32[width * height];
			if (textureFormat == TextureFormat.RGB24)
				for (int i = 0; i < m_pixels.Length; i++) m_pixels[i].a = 255;
		}

		public TextureFormat format { get { return m_format; } }

		Color32 Store(Color color)
		{
			Color32 c = color;
			if (m_format == TextureFormat.RGB24) c.a = 255;
			return c;
		}

		static int Wrap(int v, int size, TextureWrapMode mode)
		{
			if (mode == TextureWrapMode.Clamp || mode == TextureWrapMode.MirrorOnce) return v < 0 ? 0 : (v >= size ? size - 1 : v);
			int m = v % size;
			return m < 0 ? m + size : m;
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= m_width || y >= m_height) return;
			m_pixels[y * m_width + x] = Store(color);
		}

		public Color GetPixel(int x, int y)
		{
			if (m_width == 0 || m_height == 0) return Color.clear;
			x = Wrap(x, m_width, wrapMode);
			y = Wrap(y, m_height, wrapMode);
			return m_pixels[y * m_width + x];
		}

		public void SetPixels(Color[] colors)
		{
			if (colors == null || colors.Length != m_pixels.Length)
				throw new ArgumentException("Texture2D.SetPixels: size of data to be filled was larger than the size of data available in the source array");
			for (int i = 0; i < m_pixels.Length; i++) m_pixels[i] = Store(colors[i]);
		}

		public Color[] GetPixels()
		{
			Color[] colors = new Color[m_pixels.Length];
			for (int i = 0; i < colors.Length; i++) colors[i] = m_pixels[i];
			return colors;
		}

		/// <summary>
		/// Does nothing. makeNoLongerReadable is ignored, so GetPixel and GetPixels keep working.
		/// In Unity, Apply uploads the pixels, and later CPU reads fail after makeNoLongerReadable.
		/// </summary>
		public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

		// Nothing is ever rendered, so there are no pixels to read back.
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true) { }

		// Not a PNG: the raw pixels, 4 bytes (RGBA) each, bottom row first.
		public byte[] EncodeToPNG()
		{
			byte[] bytes = new byte[m_pixels.Length * 4];
			for (int i = 0; i < m_pixels.Length; i++)
			{
				bytes[i * 4] = m_pixels[i].r;
				bytes[i * 4 + 1] = m_pixels[i].g;
				bytes[i * 4 + 2] = m_pixels[i].b;
				bytes[i * 4 + 3] = m_pixels[i].a;
			}
			return bytes;
		}
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			m_width = width;
			m_height = height;
			this.depth = depth;
			this.format = format;
		}

		public static RenderTexture active { get; set; }

		public int depth { get; set; }
		public RenderTextureFormat format { get; set; }

		/// <summary>
		/// Allocates nothing and always reports success. Unity creates the GPU texture here.
		/// </summary>
		public bool Create() { return true; }
		public void Release() { }
	}

	public sealed class Sprite : Object
	{
		Texture2D m_texture;
		Rect m_rect;
		float m_pixelsPerUnit;

		// pivot is normalized in the rect (0.5, 0.5 = centre); nothing is drawn, so it is not kept.
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			if (texture == null) throw new ArgumentNullException("texture");
			Sprite sprite = new Sprite();
			sprite.m_texture = texture;
			sprite.m_rect = rect;
			sprite.m_pixelsPerUnit = 100f;
			return sprite;
		}

		public Texture2D texture { get { return m_texture; } }
		public Rect rect { get { return m_rect; } }
		public Rect textureRect { get { return m_rect; } }
		public float pixelsPerUnit { get { return m_pixelsPerUnit; } }
	}
}

namespace UnityEngine.Sprites
{
	public sealed class DataUtility
	{
		// The sprite's rectangle in its texture, as (xMin, yMin, xMax, yMax) UVs.
		public static Vector4 GetOuterUV(Sprite sprite)
		{
			Texture2D tex = sprite.texture;
			if (tex == null || tex.width == 0 || tex.height == 0) return Vector4.zero;
			Rect r = sprite.textureRect;
			return new Vector4(r.xMin / tex.width, r.yMin / tex.height, r.xMax / tex.width, r.yMax / tex.height);
		}

		// Transparent margins cut from the sprite (left, bottom, right, top); sprites here keep their whole rect.
		public static Vector4 GetPadding(Sprite sprite)
		{
			Rect r = sprite.rect;
			Rect t = sprite.textureRect;
			float left = t.xMin - r.xMin;
			float bottom = t.yMin - r.yMin;
			return new Vector4(left, bottom, r.width - t.width - left, r.height - t.height - bottom);
		}
	}
}
