using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Represents a hole shaft in which the player will fall down if she/he falls into it.
/// </summary>
[AddComponentMenu("iMagicka/Level/Hole")]
public class LevelHole : MonoBehaviour 
{
    
    private static List<LevelHole> allHoles = new List<LevelHole>();

    // Size of the hole.
    [SerializeField]
    private float _size = 0.0f;


    private void Awake()
    {
        allHoles.Add(this);
    }

    private void OnDestroy()
    {
        allHoles.Remove(this);
    }

    /// <summary>
    /// Is this position in a hole?
    /// </summary>
    /// <param name="pos">position in world</param>
    /// <returns>Returns true if this position is in a hole.</returns>
    public static bool IsInHole(Vector3 pos)
    {
        foreach (LevelHole hole in allHoles)
        {
            float halfSize = hole._size * 0.5f;
            float holeX0 = hole.transform.position.x - halfSize;
            float holeX1 = hole.transform.position.x + halfSize;
            if (pos.x >= holeX0 && pos.x <= holeX1)
                return true;
        }

        return false;
    }

    private void OnDrawGizmosSelected()
    {
        Vector3 cubePos = transform.position;
        Vector3 cubeSize = new Vector3(_size, 7, 0.01f);
        Color c = Color.green;
        c.a = 0.5f;
        Gizmos.color = c;
        Gizmos.DrawCube(cubePos, cubeSize);
    }
}
