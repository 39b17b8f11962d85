using UnityEngine;

/// <summary>
/// Attaches itself to one of the EquippedItem attachment points
/// with the specified transformation and attaches itself to the parent
/// item when it's destroyed.
/// This eliminates the need for special scripting per item.
/// </summary>
[AddComponentMenu("iMagicka/Items/Extra/Equip attachable")]
public class EquipAttachObject : MonoBehaviour
{
	// This enum is used to reference specific body parts
	// without the item having to have a reference to the skeleton.
	// Annoying, but it works.
	[SerializeField]
    private BaseGraphics.TransformType _attachTo;

	private Transform oldParent;
	private BaseGraphics graphics;
	private Vector3 localPosition;
    private Vector3 localScale;
	private Vector3 localRotation;

	/// <summary>
	/// Called by the base item, it will attach the GameObject
	/// this script is attached to to a transformation in its skeleton
	/// to make it follow with its graphics object.
	/// </summary>
	public void DoAttach(BaseGraphics graphics)
	{
		this.graphics = graphics;
		oldParent = transform.parent;
		localPosition = transform.localPosition;
        localScale = transform.localScale;
		localRotation = new Vector3(90, -90, 0);
		Transform myTransform = graphics.GetTransform(_attachTo);
		if (myTransform != null)
		{
			transform.parent = myTransform;
		}
		else
		{
			transform.parent = graphics.transform;
		}
		transform.localPosition = localPosition;
        transform.localScale = localScale;
		transform.localEulerAngles = localRotation;
		graphics.AddToHideThings(gameObject, true);
	}

	/// <summary>
	/// Re-throw yourself back to you original transform.
	/// </summary>
	public void Reattach()
	{
		transform.parent = oldParent;
		transform.localPosition = localPosition;
        transform.localScale = localScale;
		transform.localEulerAngles = localRotation;

		if (graphics != null)
		{
			graphics.AddToHideThings(gameObject, false);
			graphics = null;
		}
	}

	public void Disable()
	{
		if (graphics != null)
		{
			graphics.AddToHideThings(gameObject, false);
		}

		Destroy(gameObject);
	}
}
