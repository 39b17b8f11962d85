/*
 * Provides one lazily created, shared effect under the effect root that does nothing and can be
 * removed at once, for callers that need an effect object but no visuals.
 */
using UnityEngine;

public class DummyEffect : BaseEffect
{
	static DummyEffect global = null;
	public static DummyEffect Global
	{
		get
		{
			if (global == null)
			{
				GameObject go = new GameObject("DummyEffect");
				go.transform.parent = Services.Factory.EffectRoot;
				global = go.AddComponent<DummyEffect>();
			}
			return global;
		}
	}
	
	protected override bool ReadyToBeRemoved { get { return true; } }
	protected override void StartEffect(BaseEffectParams effectParams, float power) { }
	protected override void StopEffect() { }
}
