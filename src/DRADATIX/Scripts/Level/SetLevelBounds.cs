/*
 * When the linked listener fires, this swaps the current level bounds for an edited pair of X
 * edges, refreshes ragdoll colliders, and can destroy its own object; the handler is attached in
 * Awake and detached in OnDestroy.
 */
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
		// Rect is a struct, so the edits below touch only this copy; a disabled edge keeps its
		// current value, e.g. current 0..100 with only min 10 gives 10..100.
		Rect levelBounds = Services.LevelManager.LevelBounds;
		if (this._useMinX)
		{
			levelBounds.xMin = this._minX;
		}
		if (this._useMaxX)
		{
			levelBounds.xMax = this._maxX;
		}
		// Popping first makes the edited pair replace the current bounds entry instead of stacking
		// over it.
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
		Vector3 center = Vector3.zero;
		// The preview ignores the use flags; for example, 10..30 draws a box 20 wide centred at x
		// 20.
		float width = this._maxX - this._minX;
		center.x = (this._maxX + this._minX) * 0.5f;
		center.y = 3.5f;
		Vector3 size = Vector3.zero;
		size.x = width;
		size.y = 3.5f;
		Gizmos.DrawCube(center, size);
	}
}
