using System;
using UnityEngine;

[AddComponentMenu("iMagicka/Level/Actions/Set level bounds")]
public class SetLevelBoundsAction : MonoBehaviour
{
	[SerializeField]
	private LevelEventListenerBase _listener;
	[SerializeField]
	private float _minX;
	[SerializeField]
	private float _maxX;
	[SerializeField]
	private bool _useMinX = true;
	[SerializeField]
	private bool _useMaxX = true;
	[SerializeField]
	private bool _destroyWhenDone = true;

	private void Awake()
	{
		if (null != this._listener)
		{
			this._listener.OnFire += new LevelEventListenerBase.FireFunc(this.DoSetLeventBoundsAction);
		}
	}

	private void OnDestroy()
	{
		if (null != this._listener)
		{
			this._listener.OnFire -= new LevelEventListenerBase.FireFunc(this.DoSetLeventBoundsAction);
		}
	}

	private void DoSetLeventBoundsAction()
	{
		Rect levelBounds = Services.LevelManager.LevelBounds;
		if (this._useMinX)
		{
			levelBounds.xMin = this._minX;
		}
		if (this._useMaxX)
		{
			levelBounds.xMax = this._maxX;
		}
		Services.LevelManager.PopBounds();
		Services.LevelManager.PushBounds(levelBounds.xMin, levelBounds.xMax);
		Services.RagdollColliders.UpdateColliders();
		if (this._destroyWhenDone)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	private void OnDrawGizmosSelected()
	{
		Color green = Color.green;
		green.a = 0.25f;
		Gizmos.color = green;
		Vector3 zero = Vector3.zero;
		float num = this._maxX - this._minX;
		zero.x = (this._maxX + this._minX) * 0.5f;
		zero.y = 3.5f;
		Vector3 zero2 = Vector3.zero;
		zero2.x = num;
		zero2.y = 3.5f;
		Gizmos.DrawCube(zero, zero2);
	}
}
