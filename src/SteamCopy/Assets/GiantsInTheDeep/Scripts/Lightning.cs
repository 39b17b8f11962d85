/*
 * Draws a flickering lightning bolt as a strip of textured quads from the object's position to a
 * target point. BuildLine jitters evenly spaced points sideways, most strongly mid-bolt, and
 * BuildLightning turns each pair of points into a quad. FixedUpdate rebuilds the bolt when a
 * random timer expires, fades the tint as that timer drains, and every _animTime shifts the
 * texture cells one segment along. After Stop, the object is destroyed at the next timer expiry.
 */
using UnityEngine;

public class Lightning : MonoBehaviour
{
	[SerializeField]
	private float _segmentLength = 0.75f;
	[SerializeField]
	private float _segmentMinWidth = 0.1f;
	[SerializeField]
	private float _segmentMaxWidth = 0.4f;
	[SerializeField]
	private float _arcRatio = 0.333f;
	[SerializeField]
	private float _fadeTimeMin = 0.1f;
	[SerializeField]
	private float _fadeTimeMax = 0.4f;
	[SerializeField]
	private float _animTime = 0.075f;

    private Mesh mesh;
    private MeshRenderer meshRenderer;
    private MeshFilter meshFilter;
    private Material material;

    private float timer = 0.25f;
	private float rotTimer = 0.075f;

	private float prevScale = 1f;

	private bool stop = false;
	private Vector3 target;

	public void Stop()
	{
		stop = true;
	}

	/// <summary>
	/// Builds at once only on the first call; later targets take effect at the next timed rebuild
	/// or StartLightning.
	/// </summary>
	public void SetTarget(Vector3 t, float scale = 1f)
	{
		target = t;
		if( mesh == null )
		{
        	BuildLightning(transform.position, target, scale);
		}
	}

	/// <summary>
	/// Picks one of eight cells in a 2 by 4 grid of 0.5 by 0.25 texture cells; idx 6 gives (0.5,
	/// 0.5).
	/// </summary>
	private static Vector2 GetRandomTexcoordOffset()
	{
		int idx = Random.Range(0, 8);
		float y = Mathf.Floor(idx / 4) / 2f;
		float x = (idx % 4) / 4f;

		return new Vector2 (y, x);
	}

    private Vector3[] BuildLine(Vector3 from, Vector3 to)
    {
        Vector3 toRange = to - from;
        float lineLength = toRange.magnitude;
		// Scaled so the peak sideways offset, reached at the midpoint, is a quarter of _arcRatio
		// times the length.
		Vector3 right = new Vector3 (toRange.y, -toRange.x);
		right.Normalize ();
		right *= (lineLength * _arcRatio);

        // Length 3 with the default 0.75 gives 4 segments and 5 points; a zero-length line gives
        // no segments, so no quads are built.
        int segmentsCount = (int)Mathf.Ceil(lineLength / _segmentLength);
        Vector3[] segmentPoints = new Vector3[segmentsCount + 1];

        int currentPointCount = 0;
        float segmentRatio = 1f / (float)segmentsCount;
        float currentRatio = 0f;

        while (currentRatio <= 1f && currentPointCount < segmentsCount)
        {
			// This is 0 at both ends and 0.25 mid-bolt, so the first point stays on from.
			float rangeThisPoint = currentRatio * (1f - currentRatio);
            segmentPoints[currentPointCount] = from + (toRange * currentRatio)
							+ (right * Random.Range(-rangeThisPoint, rangeThisPoint));

            ++currentPointCount;
            currentRatio += segmentRatio;
        }

		segmentPoints[segmentsCount] = to;

        return segmentPoints;
    }

    private void BuildLightning(Vector3 from, Vector3 to, float scale)
    {
		prevScale = scale;
        float segmentWidth = Random.Range(_segmentMinWidth, _segmentMaxWidth)*scale;

        // Mesh vertices are local, so only the object's position is taken off; rotation and scale
        // are not undone.
        from -= transform.position;
        to -= transform.position;

        Vector3[] points = BuildLine(from, to);

        int segmentCount = points.Length - 1;
        Vector3[] vertices = new Vector3[segmentCount * 4];
		Vector2[] uv = new Vector2[vertices.Length];

		float xOffset = 0.5f;
		float yOffset = 0.25f;
		for ( int j = 0 ; j < segmentCount ; ++j ) 
		{
			Vector3 segmentStart = points [j];
			Vector3 segmentEnd = points [j + 1];
			Vector3 segmentMiddle = segmentEnd - segmentStart;

			segmentMiddle = new Vector3 (-segmentMiddle.y, segmentMiddle.x);
			segmentMiddle *= 0.5f * segmentWidth / segmentMiddle.magnitude;

			int segmentIdx = j * 4;
			vertices [segmentIdx] = segmentStart + segmentMiddle;
			vertices [segmentIdx + 1] = segmentEnd + segmentMiddle;
			vertices [segmentIdx + 2] = segmentStart - segmentMiddle;
			vertices [segmentIdx + 3] = segmentEnd - segmentMiddle;

			Vector2 offset = GetRandomTexcoordOffset ();
			uv[j*4] = offset;
			uv [j * 4 + 1] = offset + new Vector2(xOffset,0);
			uv [j * 4 + 2] = offset + new Vector2 (0, yOffset);
			uv [j * 4 + 3] = offset + new Vector2 (xOffset, yOffset);
		}

		int[] triangles = new int[segmentCount * 6];
		for (int i = 0; i < segmentCount; i++)
		{
			int triIdx = i * 6;
			int vertIdx = i * 4;

			triangles[triIdx + 0] = vertIdx + 0;
			triangles[triIdx + 1] = vertIdx + 1;
			triangles[triIdx + 2] = vertIdx + 2;
			triangles[triIdx + 3] = vertIdx + 2;
			triangles[triIdx + 4] = vertIdx + 1;
			triangles[triIdx + 5] = vertIdx + 3;
		}

        // Equal vertex counts mean the same triangle layout, so the mesh is recreated only when
        // the segment count changes.
        if (mesh == null || mesh.vertexCount != vertices.Length)
        {
            if (mesh != null) Destroy(mesh);
            mesh = new Mesh();

            if (meshFilter == null)
            {
                meshFilter = GetComponent<MeshFilter>();
            }
            meshFilter.mesh = mesh;
        }

        mesh.vertices = vertices;
        mesh.uv = uv;
        mesh.triangles = triangles;
    }

	/// <summary>
	/// Rotates left in place by block swaps so the element at offset ends up first; 8 items with
	/// offset 4 simply swap halves.
	/// </summary>
	private static void Rotate<T>(T[] list, int offset)
	{
		int cur = 0;
		int next = offset;
		int last = list.Length;
		while (cur != next)
		{
			T tmp = list[cur];
			list[cur] = list[next];
			list[next] = tmp;
			
			++cur;
			++next;
			if (next == last)
			{
				next = offset;
				continue;
			}
			
			if (cur == offset)
			{
				offset = next;
				continue;
			}
		}
	}

	/// <summary>
	/// Shifts each segment's four UVs one segment later and fills the first segment with a fresh
	/// cell, so the pattern travels toward the target; after Stop, zero UVs spread instead. mesh.uv
	/// is a copy, so it is written back.
	/// </summary>
	private void RotateLightningUVs()
	{
		Vector2[] uv = mesh.uv;

		if( uv.Length > 4 )
		{
			Rotate(uv, uv.Length-4);
			Vector2 offset = GetRandomTexcoordOffset();
			uv[0] = offset;
			uv [1] = offset + new Vector2(0.5f,0);
			uv [2] = offset + new Vector2 (0, 0.25f);
			uv [3] = offset + new Vector2 (0.5f, 0.25f);

			if( stop )
			{
				uv[0] = uv[1] = uv[2] = uv[3] = Vector2.zero;
			}

			mesh.uv = uv;
		}
	}

    private void Start()
    {
        meshRenderer = GetComponent<MeshRenderer>();
        timer = Random.Range(_fadeTimeMin, _fadeTimeMax);
		rotTimer = _animTime;
        target = transform.position + new Vector3(4f, 1f, 0);

        material = meshRenderer.material;
    }
	private void OnDestroy()
	{
		if( material != null )
		{
			Destroy(material);
		}
		if( mesh != null )
		{
			Destroy (mesh);
		}
	}

	public void StartLightning(float scale = 1f)
	{
		BuildLightning(transform.position, target, scale);
	}

    private void FixedUpdate()
    {
        timer -= Time.deltaTime;
		rotTimer -= Time.deltaTime;
		if (rotTimer < 0f)
		{
			RotateLightningUVs();
			rotTimer = _animTime;
		}

        if (timer < 0f)
        {
			if( stop)
			{
				Destroy(gameObject);
				return;
			}
            BuildLightning(transform.position, target, prevScale);
            timer = Random.Range(_fadeTimeMin, _fadeTimeMax);   //RNG
        }

        // With the defaults timer/0.3 clamps to 1 above 0.3 and gives 0.5 at 0.15.
        float currentPercent = Mathf.Min(1f, timer / (_fadeTimeMax - _fadeTimeMin));
        material.SetColor("_TintColor", new Color(currentPercent, currentPercent, currentPercent, currentPercent));
    }
}
