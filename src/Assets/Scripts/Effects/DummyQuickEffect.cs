/*
 * Provides one lazily created, shared quick effect under the quick effect root that does nothing
 * and reports itself removable at once.
 */
using UnityEngine;
public class DummyQuickEffect : BaseQuickEffect
{
	static DummyQuickEffect global = null;
	public static DummyQuickEffect Global
	{
		get
		{
			if (global == null)
			{
				GameObject go = new GameObject("DummyQuickEffect");
				go.transform.parent = Services.Factory.QuickEffectRoot;
				global = go.AddComponent<DummyQuickEffect>();
			}
			return global;
		}
	}
	
	public override bool ReadyToBeRemoved { get { return true; } }
	protected internal override void StartEffect(float power) { }
}
