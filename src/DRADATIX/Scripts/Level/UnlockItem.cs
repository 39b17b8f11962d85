/*
 * An action that, when its listener fires, grants items and unlocks scenes in the local profile,
 * optionally showing a message for each item. With _rewardPrevention set, the grant is skipped
 * when the local wizard's logic modifier reports item prevention, but the object can still be
 * destroyed afterwards.
 */
using System;
using UnityEngine;

[AddComponentMenu("iMagicka/Level/Actions/Unlock item")]
public class UnlockItemAction : MonoBehaviour
{
	[SerializeField]
	private LevelEventListenerBase _listener;
	[SerializeField]
	private ItemId[] _items;
	[SerializeField]
	private SceneId[] _scenes;
	[SerializeField]
	private bool _showMessage;
	[SerializeField]
	private bool _destroyWhenDone;
	[SerializeField]
	private bool _rewardPrevention = true;

	private void Awake()
	{
		if (null != this._listener)
		{
			this._listener.OnFire += new LevelEventListenerBase.FireFunc(this.DoUnlockAction);
		}
	}

	private void OnDestroy()
	{
		if (null != this._listener)
		{
			this._listener.OnFire -= new LevelEventListenerBase.FireFunc(this.DoUnlockAction);
		}
	}

	private void DoUnlockAction()
	{
		IWizard localWizard = Services.GetLocalWizard();
		// Grants go ahead when prevention checking is off, when there is no local wizard, or when
		// the PreventItems flag is clear in the reported mode.
		if (!this._rewardPrevention || null == localWizard || (localWizard.LogicModifier.PreventLevelResults() & ResultPreventionMode.PreventItems) == ResultPreventionMode.None)
		{
			if (this._items != null)
			{
				ItemId[] items = this._items;
				for (int i = 0; i < items.Length; i++)
				{
					ItemId item = items[i];
					// Consumables are added one unit per listed entry, so listing an id twice adds
					// two; other items are unlocked.
					if (item.IsConsumable)
						Services.LocalProfile.AddConsumable(item, 1);
					else
						Services.LocalProfile.UnlockItem(item);
					if (this._showMessage)
					{
						Services.HudGui.ItemMsgGui.ShowItem(item, false);
					}
				}
			}
			if (this._scenes != null)
			{
				SceneId[] scenes = this._scenes;
				for (int j = 0; j < scenes.Length; j++)
				{
					SceneId sceneId = scenes[j];
					Services.LocalProfile.UnlockLevel(sceneId);
				}
			}
		}
		if (this._destroyWhenDone)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}
}
