/*
 * Builds one textured quad at startup and plays a sprite-sheet animation on it by rewriting the
 * quad's UVs to step through grid cells of the texture. Start calls SetupMesh once. SetupMesh
 * sizes the quad from the texture's pixel size and grid, and adds a MeshRenderer and MeshFilter if
 * they are missing. DoFixedUpdate counts down a timer and moves to the next frame, wrapping at the
 * frame count. StartEffect attaches the effect to its owner, and OnDestroy frees the mesh and any
 * material copy that was created.
 */
using UnityEngine;

public class SpriteAnimEffect : BaseEffect
{
    [SerializeField]
    private int _frames = 1;

    [SerializeField]
    private float _frameSpeed = 0f;

    [SerializeField]
    private int _cols = 1;

    [SerializeField]
    private int _rows = 1;

    [SerializeField]
    private int _colSize = -1;

    [SerializeField]
    private int _rowSize = -1;

    [SerializeField]
    private Material _material;

    [SerializeField]
    private Texture2D _texture;

    [SerializeField]
    private float _xSize = 10;

    [SerializeField]
    private float _xScaleInput = 1;

    [SerializeField]
    private float _yScaleInput = 1;

    [SerializeField]
    private bool _fromCenter = false;

    private float frameTimer = 0f;
    private int currFrame = 0;
    private float texScaleX = 1f;
    private float texScaleY = 1f;

    private Mesh mesh;

    private MeshRenderer meshRenderer;
    private MeshFilter meshFilter;

    private Material material;

    /// <summary>
    /// Always true, so this effect adds no condition of its own for removal.
    /// </summary>
    protected override bool ReadyToBeRemoved
    {
        get { return true; }
    }

    /// <summary>
    /// Frame x uses column x % _cols and row x / _cols, with rows counted from the top because UV y
    /// grows upward; e.g. 4 cols, 2 rows, frame 5 gives column 1, row 1, offset (0.25, 0).
    /// </summary>
    private Vector2 GetOffset(int x)
    {
        float yFix = 1f - texScaleY;

        return new Vector2((x % _cols) * texScaleX, yFix - (x / _cols) * texScaleY);
    }

    private void SetFrameUV(Vector2[] uv, int frame)
    {
        Vector2 offset = GetOffset(frame);
        float ux = texScaleX;
        float uy = texScaleY;

        // UVs follow the vertex order set in SetupMesh: 0 top-left, 1 top-right, 2 bottom-left, 3
        // bottom-right.
        uv[0] = new Vector2(offset.x, offset.y + uy);
        uv[1] = new Vector2(offset.x + ux, offset.y + uy);
        uv[2] = new Vector2(offset.x, offset.y);
        uv[3] = new Vector2(offset.x + ux, offset.y);
    }

    private void SetupMesh()
    {
        meshRenderer = GetComponentInChildren<MeshRenderer>();
        if (meshRenderer == null)
        {
            meshRenderer = gameObject.AddComponent<MeshRenderer>();
            meshRenderer.sharedMaterial = _material;
        }

        // When _texture is unset, the shared material must already have a main texture, because
        // its width and height size the quad.
        Texture tex = meshRenderer.sharedMaterial.mainTexture;

        if (_texture != null)
        {
            // Reading .material gives this renderer its own copy, so the texture swap does not
            // change the shared material; OnDestroy destroys this copy.
            material = meshRenderer.material;
            material.mainTexture = _texture;

            tex = _texture;
        }

        // The scale makes the full texture width span _xSize world units; e.g. _xSize 10, a
        // 512-wide texture and 4 columns give sizex 2.5 before _xScaleInput.
        float scale = _xSize / tex.width;
        float sizex = scale * tex.width / _cols * _xScaleInput;
        float sizey = scale * tex.height / _rows * _yScaleInput;

        texScaleX = 1f / _cols;
        texScaleY = 1f / _rows;

        // A positive _colSize sets the cell width in pixels and overrides the even split, both for
        // the quad size and the UV step.
        if (_colSize > 0)
        {
            float tmp = (float)_colSize;

            sizex = scale * tmp;

            texScaleX = tmp / tex.width; 
        }

        if (_rowSize > 0)
        {
            float tmp = (float)_rowSize;

            sizey = scale * tmp;

            texScaleY = tmp / tex.height;
        }

        mesh = new Mesh();

        // The filter is looked up and assigned only once; DoFixedUpdate reassigns the mesh on
        // every step.
        if (meshFilter == null)
        {
            meshFilter = GetComponent<MeshFilter>();
            if (meshFilter == null)
            {
                meshFilter = gameObject.AddComponent<MeshFilter>();
            }

            meshFilter.mesh = mesh;
        }

        // create new vertices
        Vector3[] vertices = new Vector3[4];

        Vector3 leftCorner = new Vector3(1 * sizex / 2f, 0f, 0f);
        Vector3 upCorner = new Vector3(0, 1 * sizey / 2f, 0f);

        // _fromCenter centers the quad on the pivot; otherwise the pivot sits at the middle of the
        // bottom edge and the quad rises to the full height sizey.
        if (_fromCenter)
        {
            vertices[0] = upCorner - leftCorner;
            vertices[1] = leftCorner + upCorner;
            vertices[2] = -leftCorner - upCorner;
            vertices[3] = leftCorner - upCorner;
        }
        else
        {
            upCorner *= 2;

            vertices[0] = upCorner - leftCorner;
            vertices[1] = leftCorner + upCorner;
            vertices[2] = -leftCorner;
            vertices[3] = leftCorner;
        }

        Vector2[] uv = new Vector2[4];

        SetFrameUV(uv, currFrame);

        int[] triangles = new int[6];

        // Bottom left triangle
        triangles[0] = 0;
        triangles[1] = 1;
        triangles[2] = 2;

        // Top right triangle
        triangles[3] = 2;
        triangles[4] = 1;
        triangles[5] = 3;

        mesh.vertices = vertices;
        mesh.uv = uv;
        mesh.triangles = triangles;
    }

    private void Start()
    {
        if (mesh == null)
        {
            SetupMesh();
        }
    }

    protected override void OnDestroy()
    {
        if (material != null)
        {
            Destroy(material);
        }

        if (mesh != null)
        {
            Destroy(mesh);
        }

        base.OnDestroy();
    }

    protected override void DoFixedUpdate()
    {
        // A speed of zero or less keeps the first frame still; with frameTimer starting at 0, the
        // first step goes straight to frame 1.
        if (_frameSpeed > 0f)
        {
            frameTimer -= Time.deltaTime;

            if (frameTimer < 0f)
            {
                ++currFrame;
                // _frames must be at least 1, since integer modulo by zero throws.
                currFrame %= _frames;
                // The speed is in frames per second, e.g. 12 gives about 0.083 s per frame; the
                // reset drops any overshoot.
                frameTimer = 1f / _frameSpeed;

                // new UV
                Vector2[] uv = mesh.uv;

                SetFrameUV(uv, currFrame);

                mesh.uv = uv;
            }
        }

        meshFilter.mesh = mesh;

        base.DoFixedUpdate();
    }

    protected override void StartEffect(BaseEffectParams effectParams, float power)
    {
        // The effect snaps to the owner's position and is then parented to it, so it follows the
        // owner.
        transform.position = effectParams.owner.transform.position;
        transform.parent = effectParams.owner.transform;
    }

    protected override void StopEffect()
    {
        //no Effect
    }
}
