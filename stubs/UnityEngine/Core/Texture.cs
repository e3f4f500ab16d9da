// Stand-in for the game engine's textures: Texture2D holds real RGBA pixels (rows bottom-up as in the engine);
// LoadImage decodes with StbImageSharp, EncodeToPNG/EncodeToJPG encode with StbImageWriteSharp.
// RenderTexture is a plain pixel buffer; Sprite, Material and Shader only keep what callers read.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum TextureFormat
	{
		Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12,
		RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20,
		ETC_RGB4 = 34, ETC2_RGB = 45, ETC2_RGBA8 = 47, ASTC_4x4 = 48
	}

	public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

	public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, RGB565 = 4, ARGB4444 = 5 }

	public class Texture : Object
	{
		internal int m_Width, m_Height;
		public virtual int width { get { return m_Width; } set { m_Width = value; } }
		public virtual int height { get { return m_Height; } set { m_Height = value; } }
		public TextureWrapMode wrapMode { get; set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
	}

	public class Texture2D : Texture
	{
		internal Color32[] m_Pixels;
		TextureFormat m_Format;
		bool m_MipChain;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
		{
			Init(width, height, textureFormat, mipChain);
			// a new texture is filled with the engine's default grey-white
			Color32 c = new Color32(205, 205, 205, 205);
			for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = c;
		}

		void Init(int w, int h, TextureFormat format, bool mip)
		{
			if (w < 0 || h < 0) throw new UnityException("Failed to create texture because of invalid parameters.");
			m_Width = w; m_Height = h; m_Format = format; m_MipChain = mip;
			m_Pixels = new Color32[w * h];
		}

		public TextureFormat format { get { return m_Format; } }
		public override int width { get { return m_Width; } set { throw new UnityException("Can't set width of a Texture2D"); } }
		public override int height { get { return m_Height; } set { throw new UnityException("Can't set height of a Texture2D"); } }

		int Index(int x, int y)
		{
			if (wrapMode == TextureWrapMode.Repeat)
			{
				x %= m_Width; if (x < 0) x += m_Width;
				y %= m_Height; if (y < 0) y += m_Height;
			}
			else
			{
				x = Mathf.Clamp(x, 0, m_Width - 1);
				y = Mathf.Clamp(y, 0, m_Height - 1);
			}
			return y * m_Width + x;
		}

		public Color GetPixel(int x, int y)
		{
			if (m_Width == 0 || m_Height == 0) return new Color(0, 0, 0, 0);
			return m_Pixels[Index(x, y)];
		}

		public Color[] GetPixels() { return GetPixels(0, 0, m_Width, m_Height); }
		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			Color[] r = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++) r[j * blockWidth + i] = m_Pixels[(y + j) * m_Width + x + i];
			return r;
		}

		public Color32[] GetPixels32() { return (Color32[])m_Pixels.Clone(); }

		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) { if (wrapMode != TextureWrapMode.Repeat || m_Width == 0 || m_Height == 0) return; }
			m_Pixels[Index(x, y)] = color;
		}

		public void SetPixels(Color[] colors) { SetPixels(0, 0, m_Width, m_Height, colors); }
		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			if (colors == null || colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++) m_Pixels[(y + j) * m_Width + x + i] = colors[j * blockWidth + i];
		}

		public void SetPixels32(Color32[] colors) { SetPixels32(0, 0, m_Width, m_Height, colors); }
		public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
		{
			if (colors == null || colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
			for (int j = 0; j < blockHeight; j++)
				Array.Copy(colors, j * blockWidth, m_Pixels, (y + j) * m_Width + x, blockWidth);
		}

		/// <summary>
		/// All three do nothing here, as pixels live only in m_Pixels; Unity uploads changes to the
		/// GPU, and with makeNoLongerReadable true it drops the CPU copy so later pixel reads fail.
		/// </summary>
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

		public bool Resize(int width, int height) { Init(width, height, m_Format, m_MipChain); return true; }
		public bool Resize(int width, int height, TextureFormat format, bool hasMipMap) { Init(width, height, format, hasMipMap); return true; }
		public bool Reinitialize(int width, int height) { return Resize(width, height); }
		public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap) { return Resize(width, height, format, hasMipMap); }

		// Copies from the active RenderTexture (or the screen: the main camera's background colour).
		public void ReadPixels(Rect source, int destX, int destY) { ReadPixels(source, destX, destY, true); }
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
		{
			RenderTexture rt = RenderTexture.active;
			int sx = (int)source.x, sy = (int)source.y, w = (int)source.width, h = (int)source.height;
			Color32 fill = Camera.main != null ? (Color32)Camera.main.backgroundColor : new Color32(0, 0, 0, 255);
			for (int j = 0; j < h; j++)
				for (int i = 0; i < w; i++)
				{
					int dx = destX + i, dy = destY + j;
					if (dx < 0 || dy < 0 || dx >= m_Width || dy >= m_Height) continue;
					Color32 c = fill;
					if (rt != null)
					{
						int x = sx + i, y = sy + j;
						c = x >= 0 && y >= 0 && x < rt.width && y < rt.height ? rt.m_Pixels[y * rt.width + x] : new Color32(0, 0, 0, 0);
					}
					m_Pixels[dy * m_Width + dx] = c;
				}
		}

		public bool LoadImage(byte[] data) { return LoadImage(data, false); }
		/// <summary>
		/// markNonReadable is ignored in this stub, so the texture stays readable, whereas Unity
		/// makes it unreadable when the flag is true.
		/// </summary>
		public bool LoadImage(byte[] data, bool markNonReadable)
		{
			if (data == null || data.Length == 0) return false;
			StbImageSharp.ImageResult img;
			try { img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
			catch (Exception) { img = null; }
			if (img == null)
			{
				// the engine shows its red "?" image for data it cannot decode
				Init(8, 8, TextureFormat.RGBA32, false);
				for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = new Color32(255, 0, 0, 255);
				return false;
			}
			bool jpg = data.Length > 2 && data[0] == 0xFF && data[1] == 0xD8;
			Init(img.Width, img.Height, jpg ? TextureFormat.RGB24 : TextureFormat.ARGB32, m_MipChain);
			byte[] d = img.Data;
			for (int y = 0; y < m_Height; y++)
			{
				int srcRow = (m_Height - 1 - y) * m_Width * 4;
				for (int x = 0; x < m_Width; x++)
				{
					int s = srcRow + x * 4;
					m_Pixels[y * m_Width + x] = new Color32(d[s], d[s + 1], d[s + 2], d[s + 3]);
				}
			}
			return true;
		}

		byte[] TopDown(int comps)
		{
			byte[] b = new byte[m_Width * m_Height * comps];
			for (int y = 0; y < m_Height; y++)
			{
				int dstRow = (m_Height - 1 - y) * m_Width * comps;
				for (int x = 0; x < m_Width; x++)
				{
					Color32 c = m_Pixels[y * m_Width + x];
					int o = dstRow + x * comps;
					b[o] = c.r; b[o + 1] = c.g; b[o + 2] = c.b;
					if (comps == 4) b[o + 3] = c.a;
				}
			}
			return b;
		}

		public byte[] EncodeToPNG()
		{
			using (MemoryStream ms = new MemoryStream())
			{
				new StbImageWriteSharp.ImageWriter().WritePng(TopDown(4), m_Width, m_Height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
				return ms.ToArray();
			}
		}

		public byte[] EncodeToJPG() { return EncodeToJPG(75); }
		public byte[] EncodeToJPG(int quality)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				new StbImageWriteSharp.ImageWriter().WriteJpg(TopDown(3), m_Width, m_Height, StbImageWriteSharp.ColorComponents.RedGreenBlue, ms, Mathf.Clamp(quality, 1, 100));
				return ms.ToArray();
			}
		}

		internal override void OnDestroyed() { m_Pixels = new Color32[0]; m_Width = 0; m_Height = 0; }
		internal override void OnCloned(Object original) { m_Pixels = (Color32[])((Texture2D)original).m_Pixels.Clone(); }
	}

	public static class ImageConversion
	{
		public static bool LoadImage(this Texture2D tex, byte[] data) { return tex.LoadImage(data, false); }
		public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable) { return tex.LoadImage(data, markNonReadable); }
		public static byte[] EncodeToPNG(this Texture2D tex) { return tex.EncodeToPNG(); }
		public static byte[] EncodeToJPG(this Texture2D tex) { return tex.EncodeToJPG(); }
		public static byte[] EncodeToJPG(this Texture2D tex, int quality) { return tex.EncodeToJPG(quality); }
	}

	public class RenderTexture : Texture
	{
		internal Color32[] m_Pixels;
		public static RenderTexture active { get; set; }

		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			m_Width = width; m_Height = height;
			this.depth = depth;
			this.format = format;
			m_Pixels = new Color32[width * height];
		}

		public int depth { get; set; }
		public RenderTextureFormat format { get; set; }
		/// <summary>
		/// Create only reports success and Release does nothing; the constructor already made the
		/// buffer and it survives Release, whereas Unity allocates and frees the GPU surface here.
		/// </summary>
		public bool Create() { return true; }
		public void Release() { }

		internal void Fill(Color32 c)
		{
			if (m_Pixels.Length != m_Width * m_Height) m_Pixels = new Color32[m_Width * m_Height];
			for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = c;
		}
	}

	public sealed class Sprite : Object
	{
		Texture2D m_Texture;
		Rect m_Rect;
		Vector2 m_Pivot;

		Sprite() { }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			if (texture == null) { Debug.LogError("Sprite.Create: texture is null"); return null; }
			if (rect.xMin < 0 || rect.yMin < 0 || rect.xMax > texture.width || rect.yMax > texture.height)
				throw new ArgumentException("Could not create sprite (" + rect.x + ", " + rect.y + ", " + rect.width + ", " + rect.height + ") from a " + texture.width + "x" + texture.height + " texture.");
			Sprite s = new Sprite();
			s.m_Texture = texture; s.m_Rect = rect; s.m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
			return s;
		}

		public Texture2D texture { get { return m_Texture; } }
		public Rect rect { get { return m_Rect; } }
		public Vector2 pivot { get { return m_Pivot; } }
	}

	public class Shader : Object
	{
		Shader() { }
		/// <summary>
		/// This always returns a new Shader with the asked name, even for a name no shader has,
		/// whereas Unity returns null for a shader it cannot find.
		/// </summary>
		public static Shader Find(string name) { Shader s = new Shader(); s.name = name; return s; }
	}

	public class Material : Object
	{
		Dictionary<string, object> m_Values = new Dictionary<string, object>();

		public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			foreach (KeyValuePair<string, object> kv in source.m_Values) m_Values[kv.Key] = kv.Value;
		}

		public Shader shader { get; set; }

		T Get<T>(string n, T def) { object v; return m_Values.TryGetValue(n, out v) && v is T ? (T)v : def; }

		public void SetFloat(string n, float value) { m_Values[n] = value; }
		public float GetFloat(string n) { return Get(n, 0f); }

		internal override void OnCloned(Object original) { m_Values = new Dictionary<string, object>(((Material)original).m_Values); }
	}
}
