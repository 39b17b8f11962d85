/*
 * Each frame places the object at its start position, offset in x by the camera's X times a factor
 * chosen from the start depth.
 */
using UnityEngine;

[AddComponentMenu("iMagicka/Parallax Object")]
public class ParallaxObject : MonoBehaviour
{
    private float parallaxScale;
    private Vector3 startPosition;
    private Camera2D targetCamera;

    // Use this for initialization
    void Start()
    {
        if (!targetCamera) targetCamera = Services.Camera;

        startPosition = transform.position;
        // For example, z 13.5 gives (13.5 - 11) / 5 = 0.5, and z 5 gives (5 - 3.5) / 1.5 = 1.
        if (startPosition.z >= 16.0f)
            parallaxScale = 1.0f;
        else if (startPosition.z >= 11)
            parallaxScale = (startPosition.z - 11) / 5.0f;
        else
            parallaxScale = (startPosition.z - 3.5f) / 1.5f;

    }

    // Update is called once per frame
    void Update()
    {
        Vector3 pos = startPosition;
        pos.x = pos.x + targetCamera.X * parallaxScale;
        transform.position = pos;
    }
}
