/*
 * Persistent asset describing a ragdoll: physics tuning values, a ground collider prefab and a
 * list of per-limb records keyed by bone name. CreateLimbs matches each record against the skinned
 * mesh's bones, adds a Limb component to every match and counts the grabbable ones. It then, for
 * every created Limb, finds its record again, resolves its parent Limb and child transforms, and
 * initializes the Limb with this asset. GetBoneTransforms does the same matching without adding
 * components.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[PersistentScriptableObject]
public class RagdollData : ScriptableObject
{
    /// <summary>
    /// The drag of each rigidbody in this ragdoll
    /// </summary>
    [Tooltip("The drag of each rigidbody in this ragdoll")]
    [SerializeField]
    private float _drag = 0.01f;

    [SerializeField]
    private float _angularDrag = 0.05f;

    [SerializeField]
    private float _moveSpeed = 1.0f;

    [SerializeField]
    private float _minimumGrabHeight;

    [SerializeField]
    private Collider _groundPrefab;

    [SerializeField]
    private List<RagdollLimbData> _limbData;

    public float Drag
    {
        get { return _drag; }
    }

    public float AngularDrag
    {
        get { return _angularDrag; }
    }

    public float MoveSpeed
    {
        get { return _moveSpeed; }
    }

    public float MinimumGrabHeight
    {
        get { return _minimumGrabHeight; }
    }

    public Collider GroundPrefab
    {
        get { return _groundPrefab; }
    }

	/// <summary>
	/// Results follow _limbData order; a record with no matching bone adds nothing, and bones
	/// sharing a name are all added.
	/// </summary>
	public List<Transform> GetBoneTransforms(SkinnedMeshRenderer skinnedMesh)
	{
		List<Transform> result = new List<Transform>();
		Transform[] bones = skinnedMesh.bones;

		foreach (RagdollLimbData limbData in _limbData)
		{
			foreach (Transform bone in bones)
			{
				if (bone.name == limbData.BoneName)
				{
					result.Add(bone);
				}
			}
		}
		return result;
	}

    public List<Limb> CreateLimbs(SkinnedMeshRenderer skinnedMesh, Ragdoll ragdoll, UnityLayer colliderLayer, out int grabbableLimbCount)
    {
        Transform[] bones = skinnedMesh.bones;

        List<Limb> result = new List<Limb>();

        // Counts each created Limb whose record allows grabbing.
        grabbableLimbCount = 0;

        foreach (RagdollLimbData limbData in _limbData)
        {
            foreach (Transform bone in bones)
            {
                if (bone.name == limbData.BoneName)
                {
                    result.Add(bone.gameObject.AddComponent<Limb>());
                    if (limbData.CanBeGrabbed)
                    {
                        ++grabbableLimbCount;
                    }
                }
            }
        }

		// This second pass runs after every Limb exists, so parents can be looked up among them.
		foreach (Limb limb in result)
		{
            RagdollLimbData data = null;

            foreach (RagdollLimbData d in _limbData)
            {
                if (d.BoneName == limb.Name)
                {
                    data = d;
                    break;
                }
            }

            Limb parent = null;

            // Parent stays null when the record names none or when no created Limb matches that
            // name.
            if (!string.IsNullOrEmpty(data.ParentBone))
            {
                foreach (Limb l in result)
                {
                    if (l.Name == data.ParentBone)
                    {
                        parent = l;
                        break;
                    }
                }
            }

            // A child name with no matching bone leaves a null slot but still advances i, so slots
            // line up with data.Children.
            Transform[] children = new Transform[data.ChildrenCount];

            {
                int i = 0;
                foreach (string bone in data.Children)
                {
                    foreach (Transform t in bones)
                    {
                        if (t.name == bone)
                        {
                            children[i] = t;
                            break;
                        }
                    }
                    ++i;
                }
            }

            limb.Initialize(ragdoll, parent, this, data, colliderLayer, children);
		}

		return result;
	}

	/// <summary>
	/// Returns the first bone with that name, otherwise throws ArgumentException.
	/// </summary>
	private static Transform GetBone(string name, Transform[] bones)
	{
		foreach (Transform bone in bones)
		{
			if (bone.name == name)
			{
				return bone;
			}
		}
		throw new ArgumentException(name + " is not a valid bone name.");
	}
}
