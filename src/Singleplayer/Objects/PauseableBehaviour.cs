/*
 * Holds one global pause flag and notifies every registered PauseableBehaviour when it changes.
 * Instances register in Awake and unregister in OnDestroy, so subclasses that override these must
 * call base. PauseableUpdateBehaviour skips DoFixedUpdate while paused.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class PauseableBehaviour : MonoBehaviour
{
	protected abstract void OnPauseChange(bool pause);

	static bool globalPause = false;
	static List<PauseableBehaviour> allPausables = new List<PauseableBehaviour>();

	public static bool Paused 
	{ 
		get { return globalPause; } 
		set 
		{
			// Listeners are notified only on an actual change; setting the same value again does
			// nothing.
			if(value != globalPause)
			{
				globalPause = value;
				foreach(PauseableBehaviour pb in allPausables)
				{
					pb.OnPauseChange(value);
				}
			}
		}
	}

	protected virtual void Awake()
	{
		allPausables.Add(this);
	}

	protected virtual void OnDestroy()
	{
		allPausables.Remove(this);
	}
}

public abstract class PauseableUpdateBehaviour : PauseableBehaviour
{
	protected override void OnPauseChange(bool pause)
	{}

	protected abstract void DoFixedUpdate();
	void FixedUpdate()
	{
		if(!PauseableBehaviour.Paused)
			DoFixedUpdate();
	}
}
