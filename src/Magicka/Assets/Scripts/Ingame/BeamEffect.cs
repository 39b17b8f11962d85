/*
 * Draws a beam as a textured four-vertex quad from a start point to an end point. Its texture
 * scrolls and can step through frames stacked vertically, and an optional child particle system
 * sits at the far end. StartEffect stores the power and shows the quad. SetRange reads that power,
 * which is 1 if it is called earlier, to size the width. DoFixedUpdate rebuilds the corners and
 * UVs each update. Stopping hides the quad and stops the particles, and removal waits until they
 * die out.
 */
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

//export class=BeamEffect
[SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Used outside the .NET Framework")]
public class BeamEffect : BaseEffect
{
    [SerializeField]
    private float _width = 0.5f;

    [SerializeField]
    private float _scrollSpeed = 5.0f;

    [SerializeField]
    private float _xScale = 10.0f;

    [SerializeField]
    private int _frames = 1;

    [SerializeField]
    private float _frameSpeed = 0.0f;

    [SerializeField]
    private Vector3 _endObjectOffset = new Vector3(0.0f, 0.0f, -1.0f);

    private Mesh mesh;
    private MeshRenderer meshRenderer;
    private MeshFilter meshFilter;

    private ParticleSystem endEffect;

    private float scrollOffset;

    private float frameTimer;
    private int currFrame;

    private Vector3 xAxis;
    private Vector3 yAxis;

    private float basePower = 1.0f;
    private float length;
    private float texScaleX = 1.0f;
    private float texScaleY = 1.0f;

    private float _timeLived;
    private float _timeOut = 15.0f;

    protected override bool ReadyToBeRemoved
    {
        get
        {
            if (endEffect != null)
            {
                return !endEffect.IsAlive();
            }
            return true;
        }
    }

    private void SetupMesh()
    {
        meshRenderer = GetComponentInChildren<MeshRenderer>();

        // texScaleX is _xScale over the texture width, e.g. 10 / 256 ≈ 0.039; texScaleY is one
        // frame's share of the texture height, e.g. 0.25 for 4 frames.
        texScaleX = _xScale / meshRenderer.sharedMaterial.mainTexture.width;
        texScaleY = 1.0f / _frames;

        mesh = new Mesh();

        if (meshFilter == null)
        {
            meshFilter = GetComponent<MeshFilter>();
            meshFilter.mesh = mesh;
        }

        Vector3[] vertices = new Vector3[4];
        Vector2[] uv = new Vector2[4];
        int[] triangles = new int[6];

        // Two triangles, (0,1,2) and (2,1,3), form the quad whose corners DoFixedUpdate fills in.
        triangles[0] = 0;
        triangles[1] = 1;
        triangles[2] = 2;
        triangles[3] = 2;
        triangles[4] = 1;
        triangles[5] = 3;

        mesh.vertices = vertices;
        mesh.uv = uv;
        mesh.triangles = triangles;
    }

    protected override void Awake()
    {
        base.Awake();
        SetupMesh();
        endEffect = GetComponentInChildren<ParticleSystem>();
    }

    protected override void OnDestroy()
    {
        if (mesh != null)
        {
            Destroy(mesh);
        }
        base.OnDestroy();
    }

    protected override void StartEffect(BaseEffectParams effectParams, float power)
    {
        basePower = power;
        if (endEffect != null)
        {
            endEffect.transform.localScale = new Vector3(power, power, power);
            endEffect.Play();
        }

        meshRenderer.enabled = true;
    }

    protected override void SetRange(Vector3 from, Vector3 to)
    {
        transform.position = from;

        xAxis = to - from;
        length = xAxis.magnitude;

        // yAxis is xAxis turned a quarter turn in the XY plane and scaled to length _width *
        // basePower. From (0,0,0) to (3,4,0) with width 0.5 and power 1 it is (0.4,-0.3,0), so the
        // quad is 1 unit thick.
        yAxis = new Vector3(xAxis.y, -xAxis.x, 0.0f);
        yAxis *= _width * basePower / length;

        if (endEffect != null)
        {
            endEffect.transform.position = to + _endObjectOffset;
        }
    }

    protected override void DoFixedUpdate()
    {
        // After _timeOut seconds of accumulated frame time, the component itself, not its game
        // object, is passed to Destroy.
        _timeLived += Time.deltaTime;
        if (_timeLived > _timeOut)
        {
            Destroy(this);
        }

        Vector3[] vertices = mesh.vertices;

        // Corners are relative to the transform, which SetRange moved to the start point.
        vertices[0] = yAxis;
        vertices[1] = xAxis + yAxis;
        vertices[2] = -yAxis;
        vertices[3] = xAxis - yAxis;
        mesh.vertices = vertices;
        mesh.RecalculateBounds();

        Vector2[] uv = mesh.uv;

        // The U span is length * texScaleX * texScaleX: length 5 with texScaleX 0.04 gives
        // beamLength 0.2 and a span of 0.008.
        float beamLength = length * texScaleX;

        float top = currFrame * texScaleY;
        float bottom = top + texScaleY;

        uv[0] = new Vector2(1.0f - scrollOffset, bottom);
        uv[1] = new Vector2(1.0f - scrollOffset + beamLength * texScaleX, bottom);
        uv[2] = new Vector2(1.0f - scrollOffset, top);
        uv[3] = new Vector2(1.0f - scrollOffset + beamLength * texScaleX, top);

        mesh.uv = uv;
        meshFilter.mesh = mesh;

        scrollOffset += _scrollSpeed * Time.deltaTime;

        // Wraps the offset back into 0 to 1 in either direction, e.g. 1.05 becomes 0.05.
        if (scrollOffset > 1.0f)
        {
            scrollOffset -= 1.0f;
        }
        else if (scrollOffset < 0.0f)
        {
            scrollOffset += 1.0f;
        }

        if (_frameSpeed > 0.0f)
        {
            // frameTimer drops by _frameSpeed per second and resets to 1 / _frameSpeed, so each
            // frame lasts 1 / _frameSpeed² seconds, e.g. 0.25 s at speed 2. Because it starts at
            // 0, the first update advances a frame at once.
            frameTimer -= _frameSpeed * Time.deltaTime;

            if (frameTimer < 0.0f)
            {
                ++currFrame;
                currFrame = currFrame % _frames;

                frameTimer = 1.0f / _frameSpeed;
            }
        }

        base.DoFixedUpdate();
    }

    protected override void StopEffect()
    {
        if (endEffect != null)
        {
            endEffect.Stop();
        }
        meshRenderer.enabled = false;
    }
}
