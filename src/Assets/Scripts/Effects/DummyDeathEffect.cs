/*
 * Lazily creates one shared death effect under the effect root that does nothing. Stopping it
 * destroys its object, and the next Global access builds a fresh one because Unity's null check
 * treats destroyed objects as null.
 */
using UnityEngine;

public class DummyDeathEffect : BaseDeathEffect
{
	static DummyDeathEffect global = null;
	public static DummyDeathEffect Global
	{
		get
		{
			if (global == null)
			{
				GameObject go = new GameObject("DummyDeathEffect");
				go.transform.parent = Services.Factory.EffectRoot;
				global = go.AddComponent<DummyDeathEffect>();
			}
			return global;
		}
	}
	
	public override void StartEffect(BaseEffectParams effectParams, float shadowSize, float power)
	{
	}

	public override void StopEffect() { Destroy(gameObject); }

	protected override void DoFixedUpdate() {}
}
