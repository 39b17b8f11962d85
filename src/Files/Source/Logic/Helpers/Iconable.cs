/*
 * Shows an edge-of-screen marker for an entity whose graphics report it as not visible, and hides
 * the marker when the entity comes back into view. Start gives the graphics this game object as
 * its visibility callback target and keeps the component disabled, so LateUpdate only runs between
 * ShowIcon and HideIcon. The marker, an optional dead-state icon and an optional health bar are
 * built on the first ShowIcon and reused afterwards. While the marker is shown, LateUpdate pins it
 * to the left or right edge of the level icon bounds, follows the entity's height on screen, swaps
 * to the dead icon on death and briefly swells the marker when health changes.
 */
using System;
using UnityEngine;

[AddComponentMenu("iMagicka/Entity components/Iconable")]
public class Iconable : MonoBehaviour
{
	private Transform iconBase;

	private Component icon;

	private Component deadIcon;

	private HealthBar healthBar;

	private Positionable positionable;

	private KillableBase killable;

	private Camera2D camera2d;

	private BaseGraphics graphics;

	[SerializeField]
	private Component _iconPrefab;

	[SerializeField]
	private Component _deadPrefab;

	[SerializeField]
	private HealthBar _healthBarPrefab;

	[SerializeField]
	private Vector3 _healthBarOffset = Vector3.zero;

	[SerializeField]
	private float _hitScale = 1.75f;

	[SerializeField]
	private float _hitScaleTime = 0.15f;

	private Vector3 baseScale;

	private float hitScaleTimer;

	private bool isHitScaling;

	private bool oldDead;

	private bool activated = true;

	private void Start()
	{
		// Stays disabled until ShowIcon, so LateUpdate does no work while the entity is on screen.
		base.enabled = false;
		this.camera2d = Services.Camera;
		this.positionable = base.GetComponent<Positionable>();
		BaseEntity component = base.GetComponent<BaseEntity>();
		IEntity entity = component.Entity;
		this.graphics = entity.Graphics;
		this.graphics.VisibilityCallbackObject = base.gameObject;
		this.killable = base.GetComponent<KillableBase>();
		if (this.killable != null)
		{
			this.killable.OnHealthChange += this.OnHealthChange;
		}
	}

	private void OnDestroy()
	{
		if (this.iconBase != null)
		{
			UnityEngine.Object.Destroy(this.iconBase.gameObject);
		}
		if (this.icon != null)
		{
			UnityEngine.Object.Destroy(this.icon.gameObject);
		}
		if (this.deadIcon != null)
		{
			UnityEngine.Object.Destroy(this.deadIcon.gameObject);
		}
		if (this.healthBar != null)
		{
			this.healthBar.Kill();
		}
		if (this.killable != null)
		{
			this.killable.OnHealthChange -= this.OnHealthChange;
		}
	}

	private void OnHealthChange(int change)
	{
		// Only swells while the marker is shown; health changes while the entity is visible start
		// no swell.
		if (base.enabled)
		{
			this.hitScaleTimer = this._hitScaleTime;
			this.isHitScaling = true;
		}
	}

	private void OnLevelEnd()
	{
		// Once this is cleared, OnVisibilityChanged never shows the marker again.
		this.activated = false;
		this.HideIcon();
	}

	private void ShowIcon()
	{
		base.enabled = true;
		if (this.icon == null)
		{
			GameObject gameObject = new GameObject("IconRoot");
			// iconBase is the anchor that gets moved; icon and deadIcon are parented to it so both
			// follow the same position.
			Services.GuiRoot.Attach(gameObject.transform, GUIRoot.Anchor.Center);
			this.iconBase = gameObject.transform;
			this.icon = Services.GuiRoot.AttachPrefab<Component>(this._iconPrefab, GUIRoot.Anchor.Center);
			this.icon.transform.parent = this.iconBase;
			// The rest size that the swell and HideIcon return the icon to.
			this.baseScale = this.icon.transform.localScale;
			if (this._healthBarPrefab != null && this.killable != null)
			{
				this.healthBar = Services.GuiRoot.AttachPrefab<HealthBar>(this._healthBarPrefab, GUIRoot.Anchor.Center);
				this.healthBar.SetToObject(this.icon.gameObject, this._healthBarOffset);
			}
			if (this._deadPrefab != null)
			{
				this.deadIcon = Services.GuiRoot.AttachPrefab<Component>(this._deadPrefab, GUIRoot.Anchor.Center);
				// Starts hidden; ShowIcon or the death check in LateUpdate turns it on.
				NGUITools.SetActive(this.deadIcon.gameObject, false);
				this.deadIcon.transform.parent = this.iconBase;
			}
		}
		// oldDead holds the last state applied, so a marker re-shown after death shows the dead
		// icon, not the live one.
		if (this.oldDead && this.deadIcon != null)
		{
			NGUITools.SetActive(this.deadIcon.gameObject, true);
		}
		else
		{
			NGUITools.SetActive(this.icon.gameObject, true);
		}
		if (this.healthBar != null)
		{
			this.healthBar.Visible = true;
		}
	}

	private void HideIcon()
	{
		if (this.icon != null)
		{
			// Undoes any swell that was cut short, so the next show starts at rest size.
			this.icon.transform.localScale = this.baseScale;
			NGUITools.SetActive(this.icon.gameObject, false);
		}
		if (this.deadIcon != null)
		{
			NGUITools.SetActive(this.deadIcon.gameObject, false);
		}
		if (this.healthBar != null)
		{
			this.healthBar.Visible = false;
		}
		base.enabled = false;
	}

	private void OnVisibilityChanged(bool visible)
	{
		if (visible)
		{
			// The marker stands in for the entity only while the entity cannot be seen, so
			// visibility hides it.
			this.HideIcon();
		}
		else if (this.activated)
		{
			this.ShowIcon();
		}
	}

	private void LateUpdate()
	{
		if (this.iconBase != null)
		{
			WorldPosition position = this.positionable.Position;
			ScreenPosition screenPosition = this.camera2d.ToScreenPosition(position);
			Rect levelIconBounds = Services.GuiRoot.LevelIconBounds;
			float x = levelIconBounds.xMax;
			// Uses the left edge when the entity lies left of the camera's X, otherwise the right
			// edge.
			if (position.X < this.camera2d.Position.X)
			{
				x = levelIconBounds.xMin;
			}
			// screenPosition.Y scales the bounds' height, e.g. 0.5 places the marker halfway
			// between yMin and yMax.
			float y = levelIconBounds.yMin + levelIconBounds.height * screenPosition.Y;
			Vector3 localPosition = this.iconBase.transform.localPosition;
			localPosition.x = x;
			localPosition.y = y;
			this.iconBase.transform.localPosition = localPosition;
			if (this.healthBar != null)
			{
				this.healthBar.SetHealth(this.killable.HealthPercent, 1f);
			}
			// Toggles only when the dead flag changes, so exactly one of the two icons is active.
			if (this.deadIcon != null && this.graphics.IsDead != this.oldDead)
			{
				this.oldDead = this.graphics.IsDead;
				NGUITools.SetActive(this.icon.gameObject, !this.oldDead);
				NGUITools.SetActive(this.deadIcon.gameObject, this.oldDead);
			}
			if (this.isHitScaling)
			{
				this.hitScaleTimer -= Time.deltaTime;
				// The fraction of the swell left, clamped at 0; with the defaults 1.75 and 0.15,
				// after 0.075s this is 0.5 and the scale is base × 1.375, ending back at base.
				float hitScaleLeft = Mathf.Max(0f, this.hitScaleTimer / this._hitScaleTime);
				this.icon.transform.localScale = this.baseScale * (1f + (this._hitScale - 1f) * hitScaleLeft);
				if (this.hitScaleTimer <= 0f)
				{
					this.isHitScaling = false;
				}
			}
		}
	}
}
