using UnityEngine;

/// <summary>
/// The orthographic game camera looking along +z at the level: it always shows the gameplay width of the world
/// presentation, with the game area's band across the screen, and moves along the level by X.
/// Converts between screen and world positions, tells what is in view, and shakes (through a CutsceneShaker).
/// </summary>
[RequireComponent(typeof(Camera))]
public class Camera2D : MonoBehaviour
{
    [SerializeField]
    private WorldPressentation _worldPressentation;

    /// <summary>A full-screen quad in front of the camera whose material levels can swap (tint, weather...).</summary>
    [SerializeField]
    private Renderer _overlayRenderer;

    /// <summary>Shown while the local wizard is dead.</summary>
    [SerializeField]
    private GameObject _deathFlash;

    private Camera unityCamera;
    private CutsceneShaker shaker;

    public Camera UnityCamera
    {
        get
        {
            if (unityCamera == null)
            {
                unityCamera = GetComponent<Camera>();
            }
            return unityCamera;
        }
    }

    public Renderer OverlayRenderer
    {
        get { return _overlayRenderer; }
    }

    /// <summary>Where along the level the camera's centre is.</summary>
    public float X
    {
        get { return transform.position.x; }
        set
        {
            Vector3 pos = transform.position;
            pos.x = value;
            transform.position = pos;
        }
    }

    /// <summary>The world position in the centre of the view.</summary>
    public WorldPosition Position
    {
        get { return (WorldPosition)transform.position; }
    }

    public float VisibleWidth
    {
        get { return UnityCamera.orthographicSize * 2f * UnityCamera.aspect; }
    }

    public float VisibleHeight
    {
        get { return UnityCamera.orthographicSize * 2f; }
    }

    public float LeftX
    {
        get { return X - VisibleWidth * 0.5f; }
    }

    public float RightX
    {
        get { return X + VisibleWidth * 0.5f; }
    }

    private void Awake()
    {
        if (_worldPressentation == null)
        {
            _worldPressentation = ScriptableObject.CreateInstance<WorldPressentation>();
        }
    }

    /// <summary>Sets the view up for the screen: the gameplay width across, the game area's band centred.</summary>
    public void RecalculateCameraSettings()
    {
        Camera cam = UnityCamera;
        cam.orthographic = true;
        cam.ResetAspect();
        cam.orthographicSize = _worldPressentation.GameplayAreaWidth / cam.aspect * 0.5f;

        Vector3 pos = transform.position;
        pos.y = _worldPressentation.GameAreaMinY - _worldPressentation.ExtraSpaceBelowGameArea + _worldPressentation.GameAreaHeight * 0.5f;
        transform.position = pos;
        transform.rotation = Quaternion.identity;
    }

    public WorldPosition ToWorldPosition(ScreenPosition position)
    {
        return (WorldPosition)UnityCamera.ViewportToWorldPoint(new Vector3(position.X, position.Y, 0f));
    }

    public ScreenPosition ToScreenPosition(WorldPosition position)
    {
        Vector3 viewport = UnityCamera.WorldToViewportPoint((Vector3)position);
        return new ScreenPosition(viewport.x, viewport.y);
    }

    /// <summary>Whether the point is in view, or within border of it.</summary>
    public bool IsVisible(Vector3 position, float border)
    {
        float halfHeight = VisibleHeight * 0.5f;
        float y = transform.position.y;
        return position.x >= LeftX - border && position.x <= RightX + border &&
            position.y >= y - halfHeight - border && position.y <= y + halfHeight + border;
    }

    /// <summary>Casts a ray from the camera through the world position against the layers.</summary>
    public bool Raycast(WorldPosition position, out RaycastHit hit, UnityLayerMasks layers)
    {
        Ray ray = new Ray(new Vector3(position.X, position.Y, transform.position.z), Vector3.forward);
        return Physics.Raycast(ray, out hit, Mathf.Infinity, (int)layers);
    }

    public void ShowDeathFlash(bool show)
    {
        if (_deathFlash != null)
        {
            NGUITools.SetActive(_deathFlash, show);
        }
    }

    public void StartShake(float time, float frequency, float speed, MinMaxRange rangeX, MinMaxRange rangeY)
    {
        if (shaker == null)
        {
            shaker = GetComponent<CutsceneShaker>();
            if (shaker == null)
            {
                shaker = gameObject.AddComponent<CutsceneShaker>();
            }
        }
        shaker.StartShake(time, frequency, speed, rangeX, rangeY);
    }
}
