/*
 * Spawns _numStrikes child lightning strikes and aims them all from this position at a target
 * through SetRange. It can also drive an end effect at the far end. StartEffect must run before
 * SetRange, StopEffect or the first fixed update, because they all walk the strike array. The
 * effect is ready for removal once every strike object is gone.
 */
using UnityEngine;

public class LightningEffect : BaseEffect
{
	[SerializeField]
	private Lightning _baseLightning;
	[SerializeField]
	private int _numStrikes = 3;
	[SerializeField]
	private BaseEffect _endEffect;

	private Vector3 target;
	private Lightning[] strikes;
	private IBaseEffect endEffect;
	private bool done = false;
	private float basePower = 1f;

	protected override bool ReadyToBeRemoved
	{
		get
		{
			return done;
		}
	}

	protected override void StartEffect(BaseEffectParams effectParams, float power)
	{
		basePower = power;
		strikes = new Lightning[_numStrikes];
		for( int i = 0; i < _numStrikes; ++i )
		{
			strikes[i] = (Lightning)Instantiate(_baseLightning, transform.position, Quaternion.identity);
			strikes[i].transform.parent = transform;
		}

		// A disabled component gets no Unity update messages, so this effect stays idle until
		// StopEffect re-enables it.
		enabled =false;

		if( _endEffect != null )
		{
			endEffect = Services.Factory.CreateEffect(_endEffect, effectParams, power);
		}

		done = false;
	}

	protected override void StopEffect()
	{
		// Children move with their parent, so this effect and its strikes are detached before the
		// strikes are stopped.
		transform.parent = null;
		foreach( Lightning strike in strikes)
		{
			strike.transform.parent = null;
			strike.Stop ();
		}
		if( endEffect != null )
		{
			endEffect.StopEffect();
		}
		enabled = true;
	}

	protected override void SetRange(Vector3 from, Vector3 to)
	{
		transform.position = from;
		target = to;

		foreach( Lightning strike in strikes)
		{
			strike.SetTarget (target, basePower);
		}
		if( endEffect != null )
		{
			// The end effect sits at the target and points one unit further on. For example, from
			// (0,0,0) to (3,0,0) gives the range (3,0,0) to (4,0,0).
			endEffect.SetRange(to, to + (to-from).normalized);
		}
	}

	protected override void DoFixedUpdate()
	{
		done = true;
		foreach (Lightning strike in strikes)
		{
			// Destroyed strikes compare equal to null in Unity, so done stays true only when none
			// remain.
			if( strike != null )
			{
				done = false;
				break;
			}
		}

		base.DoFixedUpdate();
	}
}
