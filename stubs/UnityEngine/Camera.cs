// Stand-in for the Unity engine: cameras, with real perspective and orthographic projection maths; nothing is rendered.
namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

	public partial class Camera : Behaviour
	{
		private float _fov = 60f, _near = 0.3f, _far = 1000f, _orthoSize = 5f, _aspect = -1f;
		private int _cullingMask = -1;
		private Rect _rect = new Rect(0f, 0f, 1f, 1f);
		private CameraClearFlags _clearFlags = CameraClearFlags.Skybox;
		private Color _background = new Color(0.19f, 0.3f, 0.47f, 0f);

		public bool orthographic { get; set; }
		public float orthographicSize { get { return _orthoSize; } set { _orthoSize = value; } }
		public float nearClipPlane { get { return _near; } set { _near = value; } }
		public float farClipPlane { get { return _far; } set { _far = value; } }
		public float depth { get; set; }
		public int cullingMask { get { return _cullingMask; } set { _cullingMask = value; } }
		public CameraClearFlags clearFlags { get { return _clearFlags; } set { _clearFlags = value; } }
		public Color backgroundColor { get { return _background; } set { _background = value; } }
		public Rect pixelRect
		{
			get { return new Rect(_rect.x * Screen.width, _rect.y * Screen.height, _rect.width * Screen.width, _rect.height * Screen.height); }
			set { _rect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height); }
		}
		public float pixelWidth { get { return _rect.width * Screen.width; } }
		public float pixelHeight { get { return _rect.height * Screen.height; } }
		public float aspect { get { return _aspect > 0f ? _aspect : (pixelHeight > 0f ? pixelWidth / pixelHeight : 1f); } set { _aspect = value; } }
		public void ResetAspect() { _aspect = -1f; }

		// Half the view's height and width at distance z in front of the camera.
		private void HalfSize(float z, out float hw, out float hh)
		{
			hh = orthographic ? _orthoSize : z * Mathf.Tan(_fov * 0.5f * Mathf.Deg2Rad);
			hw = hh * aspect;
		}

		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			float hw, hh;
			HalfSize(l.z, out hw, out hh);
			if (hw == 0f || hh == 0f) return new Vector3(0.5f, 0.5f, l.z);
			return new Vector3(0.5f + l.x / (2f * hw), 0.5f + l.y / (2f * hh), l.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 v)
		{
			float hw, hh;
			HalfSize(v.z, out hw, out hh);
			Vector3 l = new Vector3((v.x - 0.5f) * 2f * hw, (v.y - 0.5f) * 2f * hh, v.z);
			return transform.position + transform.rotation * l;
		}
		public Vector3 ViewportToScreenPoint(Vector3 v)
		{
			Rect r = pixelRect;
			return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
		}
		public Vector3 ScreenToViewportPoint(Vector3 s)
		{
			Rect r = pixelRect;
			return new Vector3(r.width == 0f ? 0f : (s.x - r.x) / r.width, r.height == 0f ? 0f : (s.y - r.y) / r.height, s.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 p) { return ViewportToScreenPoint(WorldToViewportPoint(p)); }
		public Vector3 ScreenToWorldPoint(Vector3 s) { return ViewportToWorldPoint(ScreenToViewportPoint(s)); }

		public Ray ViewportPointToRay(Vector3 v)
		{
			Vector3 origin = ViewportToWorldPoint(new Vector3(v.x, v.y, _near));
			Vector3 dir = orthographic ? transform.rotation * Vector3.forward : origin - transform.position;
			return new Ray(origin, dir);
		}
		public Ray ScreenPointToRay(Vector3 s) { return ViewportPointToRay(ScreenToViewportPoint(s)); }
	}
}
