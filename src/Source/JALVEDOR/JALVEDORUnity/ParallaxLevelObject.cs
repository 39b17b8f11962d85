using UnityEngine;

/// <summary>
/// Level object that moves approximately as the camera does during gameplay.
/// </summary>
public class ParallaxLevelObject : MonoBehaviour 
{

    // How much the object will be scaled when interacting with a given camera position.
    [SerializeField]
    private float _parallaxScale = 1.0f;


    private Vector3 startPosition;
    private Camera2D targetCamera;

    private void Awake()
    {
        targetCamera = Services.Camera;
        startPosition = transform.position;
    }

    private void FixedUpdate()
    {
        float xOffset = startPosition.x + targetCamera.X * _parallaxScale;
        transform.position = new Vector3(xOffset, startPosition.y, startPosition.z);
    }
}
