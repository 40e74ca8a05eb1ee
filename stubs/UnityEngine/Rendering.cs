// Stand-in for Unity's rendering side as state holders: renderers and their boxes, meshes, materials, textures, camera, light and render settings.
using System;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material m_Material;
		[NonSerialized] bool instanced;

		public bool enabled { get; set; } = true;

		// As in Unity, material gives this renderer its own copy of the shared one.
		public Material material {
			get {
				if (!instanced) {
					m_Material = m_Material != null ? new Material(m_Material) : new Material((Shader)null);
					instanced = true;
				}
				return m_Material;
			}
			set { m_Material = value; instanced = true; }
		}

		// The mesh bounds (a unit cube without a mesh) placed by the transform, world-aligned.
		public Bounds bounds {
			get {
				MeshFilter mf = GetComponent<MeshFilter>();
				Bounds local = mf != null && mf.mesh != null ? mf.mesh.bounds : new Bounds(Vector3.zero, Vector3.one);
				return Collider.WorldBox(transform, local.center, local.size);
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public sealed class MeshFilter : Component
	{
		public Mesh mesh { get; set; }
	}

	// A mesh is only its bounds: a unit cube unless set.
	public sealed class Mesh : Object
	{
		public Bounds bounds { get; set; } = new Bounds(Vector3.zero, Vector3.one);
	}

	public class Shader : Object
	{
		internal Shader() { }
	}

	public class Material : Object
	{
		public Color color { get; set; } = Color.white;
		public Shader shader { get; set; }

		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source)
		{
			name = source.name + " (Instance)";
			color = source.color;
			shader = source.shader;
		}
	}

	public class Sprite : Object
	{
		internal Sprite() { }
	}

	public class Texture : Object
	{
		internal Color32[] pixels = new Color32[0];

		public int width { get; protected set; }
		public int height { get; protected set; }

		protected void Allocate(int w, int h)
		{
			width = w;
			height = h;
			pixels = new Color32[w * h];
		}
	}

	// Pixels are rows from the bottom up, as in Unity.
	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { Allocate(width, height); }

		public void ReadPixels(Rect source, int destX, int destY)
		{
			RenderTexture from = RenderTexture.active;
			if (from == null) return;
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++) {
					int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
					if (sx >= 0 && sy >= 0 && sx < from.width && sy < from.height && dx >= 0 && dy >= 0 && dx < width && dy < height)
						pixels[dy * width + dx] = from.pixels[sy * from.width + sx];
				}
		}

		public void Apply() { }

		public Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active { get; set; }

		public RenderTexture(int width, int height, int depth) { Allocate(width, height); }

		internal void Fill(Color c)
		{
			Color32 p = c;
			for (int i = 0; i < pixels.Length; i++) pixels[i] = p;
		}
	}

	public sealed class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60f;
		public float orthographicSize { get; set; } = 5f;
		public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
		public RenderTexture targetTexture { get; set; }

		// The first enabled camera tagged MainCamera.
		public static Camera main {
			get {
				foreach (Camera c in Engine.SceneComponents<Camera>()) if (c.enabled && c.CompareTag("MainCamera")) return c;
				return null;
			}
		}

		// From the camera's position through a point in screen pixels, as a perspective camera does.
		public Ray ScreenPointToRay(Vector3 pos)
		{
			float aspect = (float)Screen.width / Screen.height;
			float x = pos.x / Screen.width * 2f - 1f, y = pos.y / Screen.height * 2f - 1f;
			Quaternion r = transform.rotation;
			float tan = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
			return new Ray(transform.position, r * new Vector3(x * tan * aspect, y * tan, 1f));
		}

		// Nothing is drawn: the target texture is cleared to the background colour.
		public void Render()
		{
			if (targetTexture != null) targetTexture.Fill(backgroundColor);
		}
	}

	public sealed class Light : Behaviour
	{
		public float intensity { get; set; } = 1f;
		public LightShadows shadows { get; set; }
	}

	public static class RenderSettings
	{
		public static Color ambientLight { get; set; }
		public static float fogEndDistance { get; set; }

		internal static void Reset()
		{
			ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
			fogEndDistance = 300f;
		}

		static RenderSettings() { Reset(); }
	}
}
