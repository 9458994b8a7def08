// Stand-in of Unity's rendering types (renderers, materials, shaders, textures, sprites, meshes, particle systems): they keep their state and draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Renderers keep a Material whose named properties live in a dictionary. Bounds come from the
	/// mesh or sprite box, mapped through the transform's eight corners. Particle play state is set
	/// on the whole child tree.
	/// </summary>
	public class Shader : Object
	{
		/// <summary>
		/// A new shader is returned for any name, even one no shader has, unlike Unity, which
		/// returns null when the name is not found.
		/// </summary>
		public static Shader Find(string name) { Shader s = new Shader(); s.name = name; return s; }
	}

	public class Material : Object
	{
		Dictionary<string, object> mProperties = new Dictionary<string, object>();

		public Material() { shader = Shader.Find("Standard"); }
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source)
		{
			shader = source.shader;
			renderQueue = source.renderQueue;
			mProperties = new Dictionary<string, object>(source.mProperties);
			name = source.name;
		}

		public Shader shader { get; set; }
		public int renderQueue { get; set; } = 2000;

		// An unset colour is white and an unset number 0, as in Unity's default shaders.
		public Color GetColor(string name) { object v; return mProperties.TryGetValue(name, out v) ? (Color)v : Color.white; }
		public void SetColor(string name, Color value) { mProperties[name] = value; }
		public float GetFloat(string name) { object v; return mProperties.TryGetValue(name, out v) ? (float)v : 0f; }
		public void SetFloat(string name, float value) { mProperties[name] = value; }
		public Texture GetTexture(string name) { object v; return mProperties.TryGetValue(name, out v) ? (Texture)v : null; }
		public void SetTexture(string name, Texture value) { mProperties[name] = value; }

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
	}

	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
	}

	public class Texture2D : Texture
	{
		Color[] mPixels;

		Texture2D() : this(1, 1) { }
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.width = width;
			this.height = height;
			this.format = format;
			mPixels = new Color[width * height];
		}

		public TextureFormat format { get; private set; }

		public Color GetPixel(int x, int y) { return mPixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)]; }
		public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) mPixels[y * width + x] = color; }
		public Color[] GetPixels() { return (Color[])mPixels.Clone(); }
		public void SetPixels(Color[] colors) { Array.Copy(colors, mPixels, Math.Min(colors.Length, mPixels.Length)); }
		/// <summary>
		/// Nothing is uploaded, because the pixels live only in mPixels, whereas Unity copies them
		/// to the GPU here.
		/// </summary>
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }
		// What is on screen is never drawn, so the pixels read back are clear.
		public void ReadPixels(Rect source, int destX, int destY)
		{
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++)
					SetPixel(destX + x, destY + y, Color.clear);
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; } = 100f;
		public Bounds bounds { get { return new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f)); } }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
		{
			Sprite s = new Sprite();
			s.texture = texture;
			s.rect = rect;
			s.pivot = pivot;
			s.pixelsPerUnit = pixelsPerUnit;
			return s;
		}
	}

	public class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public int[] triangles { get; set; } = new int[0];
		public int vertexCount { get { return vertices.Length; } }

		public Bounds bounds
		{
			get
			{
				if (vertices.Length == 0)
					return new Bounds();
				Bounds b = new Bounds(vertices[0], Vector3.zero);
				foreach (Vector3 v in vertices)
					b.Encapsulate(v);
				return b;
			}
		}
		public void RecalculateBounds() { }
	}

	public class MeshFilter : Component
	{
		Mesh mMesh;

		public Mesh sharedMesh { get { return mMesh; } set { mMesh = value; } }
		public Mesh mesh { get { return mMesh ?? (mMesh = new Mesh()); } set { mMesh = value; } }
	}

	public class Renderer : Component
	{
		Material mMaterial;
		bool mInstanced;

		public bool enabled { get; set; } = true;
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		/// <summary>
		/// This is only enabled and active here, while Unity's isVisible means some camera sees the
		/// renderer.
		/// </summary>
		public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }

		// A renderer whose material is not there has a blank one.
		public Material sharedMaterial
		{
			get { return mMaterial ?? (mMaterial = new Material()); }
			set { mMaterial = value; mInstanced = false; }
		}
		// The renderer's own copy of its shared material, made on first use as Unity does.
		public Material material
		{
			get
			{
				if (!mInstanced)
				{
					mMaterial = new Material(sharedMaterial);
					mMaterial.name = sharedMaterial.name + " (Instance)";
					mInstanced = true;
				}
				return mMaterial;
			}
			set { mMaterial = value; mInstanced = false; }
		}
		/// <summary>
		/// Only one material slot is kept: the getters give a one-element array and the setters
		/// keep only the first entry, while Unity keeps one material per submesh.
		/// </summary>
		public Material[] sharedMaterials { get { return new Material[] { sharedMaterial }; } set { sharedMaterial = value.Length > 0 ? value[0] : null; } }
		public Material[] materials { get { return new Material[] { material }; } set { material = value.Length > 0 ? value[0] : null; } }

		// World box of the mesh (or of a unit quad when there is none) under the transform.
		public virtual Bounds bounds
		{
			get
			{
				MeshFilter filter = GetComponent<MeshFilter>();
				Bounds local = filter != null && filter.sharedMesh != null && filter.sharedMesh.vertexCount > 0 ? filter.sharedMesh.bounds : new Bounds(Vector3.zero, new Vector3(1f, 1f, 0f));
				return WorldBounds(local);
			}
		}

		internal Bounds WorldBounds(Bounds local)
		{
			Transform t = transform;
			Vector3 c = local.center, e = local.extents;
			Bounds b = new Bounds(t.TransformPoint(c), Vector3.zero);
			for (int i = 0; i < 8; i++)
				b.Encapsulate(t.TransformPoint(c + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
			return b;
		}
	}

	public class MeshRenderer : Renderer { }

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;

		public override Bounds bounds { get { return sprite != null ? WorldBounds(sprite.bounds) : WorldBounds(new Bounds()); } }
	}

	// Legacy (Unity 5) particle settings; playing is a state only.
	public class ParticleSystem : Component
	{
		bool mPlaying;

		public Color startColor { get; set; } = Color.white;
		public float startSpeed { get; set; } = 5f;
		public float startSize { get; set; } = 1f;
		public float startRotation { get; set; }
		public float startLifetime { get; set; } = 5f;
		public bool loop { get; set; } = true;
		public bool playOnAwake { get; set; } = true;
		/// <summary>
		/// This is always 5, Unity's default, where Unity gives the duration the system was set up
		/// with.
		/// </summary>
		public float duration { get { return 5f; } }
		public bool isPlaying { get { return mPlaying && gameObject.activeInHierarchy; } }

		public void Play() { Play(true); }
		public void Play(bool withChildren) { ForEach(withChildren, p => p.mPlaying = true); }
		public void Stop() { Stop(true); }
		public void Stop(bool withChildren) { ForEach(withChildren, p => p.mPlaying = false); }
		public void Clear() { }

		void ForEach(bool withChildren, Action<ParticleSystem> action)
		{
			if (withChildren)
				foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true))
					action(p);
			else
				action(this);
		}
	}
}
