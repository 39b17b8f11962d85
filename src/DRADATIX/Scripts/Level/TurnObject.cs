/*
 * An action that, when its listener fires, turns the target to face the sign of _dir. It does this
 * through the target's BaseGraphics component when present, otherwise by setting the sign of its x
 * scale, then optionally destroys itself.
 */
using System;
using UnityEngine;

[AddComponentMenu("iMagicka/Level/Actions/Turn object")]
public class TurnObjectAction : MonoBehaviour
{
	[SerializeField]
	private LevelEventListenerBase _listener;
	[SerializeField]
	private Transform _object;
	[SerializeField]
	private float _dir = 1f;
	[SerializeField]
	private bool _destroyWhenDone = true;

	private void Awake()
	{
		if (null != this._listener)
		{
			this._listener.OnFire += new LevelEventListenerBase.FireFunc(this.DoTurnObjectAction);
		}
	}

	private void OnDestroy()
	{
		if (null != this._listener)
		{
			this._listener.OnFire -= new LevelEventListenerBase.FireFunc(this.DoTurnObjectAction);
		}
	}

	private void DoTurnObjectAction()
	{
		BaseGraphics component = this._object.GetComponent<BaseGraphics>();
		if (null != component)
		{
			component.TurnTo(this._dir);
		}
		else
		{
			Vector3 localScale = this._object.localScale;
			// Keeps the size of the scale and sets only its sign: with an x scale of -2 and a _dir
			// of 1, the result is 2. Mathf.Sign returns 1 for zero, so a _dir of 0 faces the
			// positive side.
			localScale.x = Mathf.Abs(localScale.x) * Mathf.Sign(this._dir);
			this._object.localScale = localScale;
		}
		if (this._destroyWhenDone)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}
}
