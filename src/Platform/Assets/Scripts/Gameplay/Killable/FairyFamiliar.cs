using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Heals the player
/// </summary>
/// @ingroup Gameplay
public class FairyFamiliar : FlyingFamiliar
{
    /// <summary>
    /// Seconds before casting the spell on the player
    /// </summary>
	[SerializeField]
	private float _castDelay = 2f;

    /// <summary>
    /// The magic to cast
    /// </summary>
	[SerializeField]
	private IMagicInfo _magicToCast;

	#region Magic
	private float delayTimer;
	private bool hasCast;
	#endregion

	#region Overrides
	public override void Attach(Transform trans)
	{
		base.Attach(trans);
		delayTimer = _castDelay;
		hasCast = false;
	}

	protected override void Resurrected()
	{
		base.Resurrected();
		hasCast = false;
		delayTimer = _castDelay;
	}

	protected override void DoFixedUpdate()
	{
		bool overrideFly = false;
		if (owner != null && owner.IsDead && !hasCast && _magicToCast != null)
		{
			delayTimer -= Time.deltaTime;
			if (delayTimer <= 0f)
			{
				hasCast = true;

				// Cast healing magic from a safe distance over the wizard
				IMagic magic = Services.LogicData.Magics.GetMagicForInfo(_magicToCast);
				Element elem = Services.LogicData.Elements.GetElementForType(Elements.Life);
				List<Element> elems = new List<Element>();
				elems.Add(elem);

				IMagic.QuickInvokationData data = IMagic.MakeQuickInvokation(owner, Target.position, elems);
				data.attackIdVar = (int)HitData.AttackIdVars.Familiar;
				magic.QuickInvoke(data);

				graphics.Kill(0, BaseGraphics.DeathMode.Gib);
				killable.Health = -1f;
				this.enabled = false;
				return;
			}
			else
			{
				// Move over wizard and wait until we can cast our healing magic
				Vector3 wanted = Target.position;
				wanted.y += WantedHeight;
				base.UpdateFlying(wanted);
				overrideFly = true;
			}
		}
		if (!overrideFly)
			base.UpdateFlying();
	}
	#endregion
}
