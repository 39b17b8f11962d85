/*
 * An action that, when its listener fires, shows or hides tutorial content on a TutorialObject.
 * The content is either a title and text panel with optional quit and back buttons, or the list
 * view. If no tutorial is assigned, the one found in the scene is used and cached.
 */
using System;
using UnityEngine;

[AddComponentMenu("iMagicka/Level/Actions/Show tutorial")]
public class ShowTutorialAction : MonoBehaviour
{
	[SerializeField]
	private LevelEventListenerBase _listener;
	[SerializeField]
	private TutorialObject _tutorial;
	[SerializeField]
	private string _title;
	[SerializeField]
	private string _text;
	[SerializeField]
	private bool _showQuit;
	[SerializeField]
	private bool _showBack;
	[SerializeField]
	private bool _useList;
	[SerializeField]
	private bool _cancelListUpdate;
	[SerializeField]
	private bool _show = true;
	[SerializeField]
	private bool _destroyWhenDone = true;

	private void Awake()
	{
		if (null != this._listener)
		{
			this._listener.OnFire += new LevelEventListenerBase.FireFunc(this.DoShowTutorialAction);
		}
	}

	private void OnDestroy()
	{
		if (null != this._listener)
		{
			this._listener.OnFire -= new LevelEventListenerBase.FireFunc(this.DoShowTutorialAction);
		}
	}

	private void DoShowTutorialAction()
	{
		if (null == this._tutorial)
		{
			this._tutorial = (TutorialObject)UnityEngine.Object.FindObjectOfType(typeof(TutorialObject));
		}
		// _show chooses between showing and hiding, and _useList chooses between the list and the
		// text panel, giving four cases; for example, _show false with _useList true only hides
		// the list.
		if (this._show)
		{
			if (!this._useList)
			{
				this._tutorial.ShowText(this._title, this._text);
				if (this._showQuit)
				{
					this._tutorial.ShowQuitButton();
				}
				if (this._showBack)
				{
					this._tutorial.ShowBackButton();
				}
			}
			else
			{
				this._tutorial.ShowList();
				// Cancelling the list update applies only when the list is being shown.
				if (this._cancelListUpdate)
				{
					this._tutorial.CancelListUpdate();
				}
			}
		}
		else if (!this._useList)
		{
			this._tutorial.HideText();
		}
		else
		{
			this._tutorial.HideList();
		}
		if (this._destroyWhenDone)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}
}
