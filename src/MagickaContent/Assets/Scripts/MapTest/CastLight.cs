/*
 * Hides a plane at start, shows it with a chosen material while a cast runs, and hides it on
 * StopCast.
 */
using UnityEngine;

public class CastLight : MonoBehaviour
{
    [SerializeField]
    private GameObject _plane;

    [SerializeField]
    private Material[] _materials;

    void Start()
    {
        _plane.active = false;
    }

    public void StartCast(int mode)
    {
        _plane.active = true;
        // mode indexes _materials directly.
        _plane.renderer.material = _materials[mode];
    }

    public void StopCast()
    {
        _plane.active = false;
    }
}
