/*
 * Keeps this object on a bone of an ancestor entity. Start walks up the parents to the first
 * BaseEntity whose graphics return a transform for the set bone type. LateUpdate copies that
 * bone's position each frame and destroys this object if no bone was found.
 */
using UnityEngine;

public class BoneTrackingObject : MonoBehaviour
{
	[SerializeField]
	private BaseGraphics.TransformType _boneType;

	[SerializeField]
	private bool _worldPosition = true;

	private Transform target;

	private Transform GetTransform(BaseEntity entity)
	{
		BaseGraphics graphics = entity.Entity.Graphics;
		return graphics.GetTransform(this._boneType);
	}

	private void Start()
	{
		Transform parent = this.transform.parent;
		// An ancestor entity without that bone does not stop the search; it goes on to higher
		// parents.
		while (parent != null)
		{
			BaseEntity component = parent.GetComponent<BaseEntity>();
			if (component != null)
			{
				Transform transform = this.GetTransform(component);
				if (transform != null)
				{
					this.target = transform;
					break;
				}
			}
			parent = parent.transform.parent;
		}
		if (this.target == null)
		{
			Debug.LogWarning(base.name + " could not find bone of type " + this._boneType + " in parent hierarchy.");
		}
	}

	private void LateUpdate()
	{
		if (this.target != null)
		{
			if (this._worldPosition)
			{
				// With _worldPosition set, the bone position is converted through WorldPosition
				// instead of being copied directly.
				base.transform.position = (Vector3)(WorldPosition)target.transform.position;
			}
			else
			{
				base.transform.position = target.transform.position;
			}
		}
		else
		{
			Destroy(base.gameObject);
		}
	}
}
