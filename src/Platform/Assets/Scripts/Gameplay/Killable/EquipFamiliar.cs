using UnityEngine;

/// <summary>
/// A familiar that drags you down and allows you to change equipment
/// </summary>
/// @ingroup Gameplay
public class EquipFamiliar : FlyingFamiliar
{
    /// <summary>
    /// Gui for equiping your stuff when the game is paused
    /// </summary>
	[SerializeField]
	private EquipGui _equipWindowPrefab;

    /// <summary>
    /// Event listener for the equip button when the game is paused
    /// </summary>
	[SerializeField]
	private UIEventListener _equipButtonPrefab;

    /// <summary>
    /// Determines where the equip button is anchored
    /// </summary>
	[SerializeField]
	private GUIRoot.Anchor _equipButtonAnchor = GUIRoot.Anchor.BottomLeft;

    /// <summary>
    /// Determines at which Z coordinate we should spawn the equip button relative to the root
    /// </summary>
	[SerializeField]
	private float _equipButtonZ;

    /// <summary>
    /// Determines at which Z coordinate we should spawn the equip window relative to the root
    /// </summary>
	[SerializeField]
	private float _equipWindowZ;

    /// <summary>
    /// Types avaiable on the equip window
    /// </summary>
	[SerializeField]
	private EquipableItem.ItemType[] _tabTypes;

    /// <summary>
    /// Names for the types being displayed in the equip window
    /// </summary>
	[SerializeField]
	private string[] _tabNames;

	/// <summary>
	/// Effect played once we change weapons
	/// </summary>
	[SerializeField]
	private BaseQuickEffect _changeEffect;

	/// <summary>
	/// Seconds to pose a dramatically change once you changed weapons
	/// </summary>
	[SerializeField]
	private float _changeTime = 2f;

	#region Overrides
	/// <summary>
	/// Init overriden
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		PauseGui.OnPause += OnPause;
	}

	/// <summary>
	/// Cleanup overriden
	/// </summary>
	protected override void OnDestroy()
	{
		PauseGui.OnPause -= OnPause;
		if (equipWindow != null)
			GameObject.Destroy(equipWindow.gameObject);
		if (equipButton != null)
			GameObject.Destroy(equipButton.gameObject);
		base.OnDestroy();
	}
	#endregion

	#region Callbacks
	private void EquipClosed()
	{
		hasChanged |= equipWindow.HasChanged;
	}

	private void EquipClicked(GameObject btn)
	{
		if (equipWindow == null)
		{
			equipWindow = Services.GuiRoot.AttachPrefab<EquipGui>(_equipWindowPrefab, GUIRoot.Anchor.Center);
			Vector3 pos = equipWindow.transform.localPosition;
			pos.z = _equipWindowZ;
			equipWindow.transform.localPosition = pos;
			equipWindow.HideItemTypeFromPreview(EquipableItem.ItemType.Familiar);
			equipWindow.DeactivateTabs();
			for (int i = 0; i < _tabTypes.Length; i++)
			{
				equipWindow.ActivateTab(i, _tabTypes[i], _tabNames[i]);
			}
			equipWindow.OnClose += EquipClosed;
		}
		equipWindow.Activate(null);
	}

	private void OnPause(bool pause, PauseGui gui)
	{
		if (pause)
		{
			hasChanged = false;

			// See if we need to create the button
			if (equipButton == null)
			{
				equipButton = Services.GuiRoot.AttachPrefab<UIEventListener>(_equipButtonPrefab, _equipButtonAnchor);
				Vector3 pos = equipButton.transform.localPosition;
				pos.z = _equipButtonZ;
				equipButton.transform.localPosition = pos;
				equipButton.onClick += EquipClicked;
			}

			// Alter parenting
			if (gui != null && gui.Root != null)
			{
				Transform root = gui.Root;
				Vector3 cache = root.localPosition;
				root.localPosition = Vector3.zero;
				equipButton.transform.parent = root;
				root.localPosition = cache;
			}

			NGUITools.SetActive(equipButton.gameObject, true);
		}
		else
		{
			if (equipButton != null)
				NGUITools.SetActive(equipButton.gameObject, false);
			if (equipWindow != null && equipWindow.Active)
				equipWindow.Deactivate();
			if (hasChanged)
			{
				shouldUpdate = true;
				changeTimer = _changeTime;
			}
		}
	}
	#endregion

	/// <summary>
	/// Do update
	/// </summary>
	protected override void DoFixedUpdate()
	{
		if (shouldUpdate)
		{
			changeTimer -= Time.deltaTime;
			if (changeTimer <= 0f)
			{
				owner.UpdateEquips();
				shouldUpdate = false;
				Services.Factory.CreateQuickEffect(_changeEffect, (Vector3)owner.Position, 1f, null);
			}

			// Move in front of the owner since he's doing some dramatically posing for a change
			Vector3 wanted = (Vector3)owner.Position;
			wanted.y += WantedHeight;
			base.UpdateFlying(wanted);
		}
		else
		{
			base.UpdateFlying();
		}
	}

	#region Variables
	private EquipGui equipWindow;
	private UIEventListener equipButton;
	private float changeTimer;
	private bool hasChanged;
	private bool shouldUpdate;
	#endregion
}
