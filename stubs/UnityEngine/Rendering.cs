// Stand-in for the Unity engine: renderers, materials, textures and meshes; state only, nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Shader : Object
	{
		public static Shader Find(string name) { var s = new Shader(); s.name = name; return s; }
	}

	public partial class Material : Object
	{
		private Dictionary<string, object> _props = new Dictionary<string, object>();
		public Shader shader { get; set; }
		public int renderQueue { get; set; }

		public Material(Shader shader) { this.shader = shader; _props["_Color"] = Color.white; }
		public Material(Material source) { CopyPropertiesFromMaterial(source); shader = source.shader; renderQueue = source.renderQueue; name = source.name; }

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		private T Get<T>(string key, T fallback) { object v; return _props.TryGetValue(key, out v) && v is T ? (T)v : fallback; }

		public bool HasProperty(string name) { return _props.ContainsKey(name); }
		public Color GetColor(string name) { return Get(name, new Color(0f, 0f, 0f, 0f)); }
		public void SetColor(string name, Color c) { _props[name] = c; }
		public Texture GetTexture(string name) { return Get<Texture>(name, null); }
		public void SetTexture(string name, Texture t) { _props[name] = t; }
		public void CopyPropertiesFromMaterial(Material m) { foreach (var kv in m._props) _props[kv.Key] = kv.Value; }
	}

	// Values a renderer draws with over its shared material's, without copying the material.
	public class MaterialPropertyBlock
	{
		internal Dictionary<string, object> props = new Dictionary<string, object>();
		public void SetColor(string name, Color c) { props[name] = c; }
	}

	public partial class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public partial class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}

	public partial class Mesh : Object
	{
		private Vector3[] _vertices = new Vector3[0];
		public Vector3[] vertices { get { return (Vector3[])_vertices.Clone(); } set { _vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; } }
		public Vector2[] uv { get; set; }
		public int[] triangles { get; set; }
		public int vertexCount { get { return _vertices.Length; } }
		public Bounds bounds { get; set; }
		public void RecalculateBounds()
		{
			if (_vertices.Length == 0) { bounds = new Bounds(); return; }
			Bounds b = new Bounds(_vertices[0], Vector3.zero);
			foreach (Vector3 v in _vertices) b.Encapsulate(v);
			bounds = b;
		}
	}

	public partial class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
		public Mesh mesh { get { if (sharedMesh == null) sharedMesh = new Mesh(); return sharedMesh; } set { sharedMesh = value; } }
	}

	public partial class Renderer : Component
	{
		private bool _enabled = true;
		private Material[] _shared = new Material[0];
		private int _instancedBy;

		public bool enabled { get { return _enabled; } set { _enabled = value; } }

		private Dictionary<string, object> _block = new Dictionary<string, object>();
		public void GetPropertyBlock(MaterialPropertyBlock block) { block.props = new Dictionary<string, object>(_block); }
		public void SetPropertyBlock(MaterialPropertyBlock block) { _block = new Dictionary<string, object>(block.props); }

		// A renderer that has never been given a material shows the default one.
		public Material sharedMaterial
		{
			get { if (_shared.Length == 0) { var m = new Material((Shader)null); m.name = "Default-Diffuse"; _shared = new[] { m }; } return _shared[0]; }
			set { if (_shared.Length == 0) _shared = new Material[1]; else _shared = (Material[])_shared.Clone(); _shared[0] = value; }
		}
		public Material[] sharedMaterials { get { return (Material[])_shared.Clone(); } set { _shared = value != null ? (Material[])value.Clone() : new Material[0]; _instancedBy = 0; } }

		// The first use makes this renderer's own copies of its materials (as Unity does).
		public Material material
		{
			get { return materials[0]; }
			set { sharedMaterial = value; _instancedBy = GetInstanceID(); }
		}
		public Material[] materials
		{
			get
			{
				Material first = sharedMaterial;
				if (_instancedBy != GetInstanceID())
				{
					var copies = new Material[_shared.Length];
					for (int i = 0; i < copies.Length; i++)
						if (_shared[i] != null) { copies[i] = new Material(_shared[i]); copies[i].name = _shared[i].name + " (Instance)"; }
					_shared = copies;
					_instancedBy = GetInstanceID();
				}
				return (Material[])_shared.Clone();
			}
			set { sharedMaterials = value; _instancedBy = GetInstanceID(); }
		}

		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}

	public partial class MeshRenderer : Renderer
	{
		public override Bounds bounds
		{
			get
			{
				MeshFilter f = GetComponent<MeshFilter>();
				if (f == null || f.sharedMesh == null) return base.bounds;
				Bounds local = f.sharedMesh.bounds, b = new Bounds(transform.TransformPoint(local.min), Vector3.zero);
				Vector3 mn = local.min, mx = local.max;
				for (int i = 1; i < 8; i++)
					b.Encapsulate(transform.TransformPoint(new Vector3((i & 1) != 0 ? mx.x : mn.x, (i & 2) != 0 ? mx.y : mn.y, (i & 4) != 0 ? mx.z : mn.z)));
				return b;
			}
		}
	}

	public partial class SkinnedMeshRenderer : Renderer
	{
		private Transform[] _bones = new Transform[0];
		public Transform[] bones { get { return (Transform[])_bones.Clone(); } set { _bones = value != null ? (Transform[])value.Clone() : new Transform[0]; } }
		public Mesh sharedMesh { get; set; }
	}
}
