/*
 * A MagicObject that destroys its GameObject when killed and does nothing per tick.
 */
using UnityEngine;

[AddComponentMenu("iMagicka/Entity components/Nullifyable")]
public class Nullifyable : MagicObject
{
	protected override void OnKilled()
	{
		Destroy(gameObject);
	}

	protected override void DoFixedUpdate() { }
}
