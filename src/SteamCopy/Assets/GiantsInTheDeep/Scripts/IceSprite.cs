/*
 * Sticks an ice sprite to a target transform at a fixed offset and grows it toward a random size.
 */
using System;
using UnityEngine;

public class IceSprite : MonoBehaviour 
{
	private Transform target;
	private Vector3 offset;
	private float startScale;
	private float targetScale = 1f;

	public Transform Target
	{
		set
		{
			// Target must be set before the first LateUpdate, which keeps the sprite at the target
			// position minus this offset.
			offset = value.position - transform.position;

			// Move the position forward a little bit
			offset.z += 0.15f; 
			target = value;
		}
	}

	private void Start()
	{
		targetScale = UnityEngine.Random.Range(0.5f, 1f);
		transform.eulerAngles = new Vector3(0, 0, UnityEngine.Random.Range(-180f,180f));
	}

	public void UpdateScale(float percent)
	{
		// The scale moves linearly from startScale to targetScale. For example, startScale 0,
		// targetScale 0.8 and percent 0.5 give 0.4.
		float scale = startScale + (targetScale - startScale)*percent;
		transform.localScale = new Vector3(scale, scale, scale);
	}

	public void LateUpdate()
	{
		transform.position = target.position - offset;
	}
}
