/*
 * A condition that becomes true for good once another listener has fired _fireCount times.
 */
using UnityEngine;

[AddComponentMenu("iMagicka/Level/Conditions/Other listener")]
public class LevelConditionListener : LevelEventConditionBase
{
	[SerializeField]
	private LevelEventListenerBase _listener;
	[SerializeField]
	private int _fireCount;
	private int fireCounter;
	private bool isDone;

	private void Start()
	{
		if (null != this._listener)
		{
			this._listener.OnFire += new LevelEventListenerBase.FireFunc(this.OnListenerFired);
		}
	}

	private void OnDestroy()
	{
		if (null != this._listener)
		{
			this._listener.OnFire -= new LevelEventListenerBase.FireFunc(this.OnListenerFired);
		}
	}

	private void OnListenerFired()
	{
		this.fireCounter++;
		// With a _fireCount of 0 or 1, the first fire completes it. Afterwards it unhooks and
		// drops the listener, so later fires are not counted and OnDestroy has nothing to release.
		if (this.fireCounter >= this._fireCount)
		{
			this.isDone = true;
			this._listener.OnFire -= new LevelEventListenerBase.FireFunc(this.OnListenerFired);
			this._listener = null;
		}
	}

	protected override bool CheckIsTrue
	{
		get
		{
			return this.isDone;
		}
	}
}
