/*
 * Persistent asset holding a JointSpring and JointLimits; these are Unity structs, so callers
 * receive copies.
 */
using UnityEngine;

[PersistentScriptableObject]
public class RagdollGrabPointData : ScriptableObject
{
    [SerializeField]
    private JointSpring _spring;

    [SerializeField]
    private JointLimits _limits;

    public JointSpring Spring
    {
        get { return _spring; }
    }

    public JointLimits Limits
    {
        get { return _limits; }
    }
}
