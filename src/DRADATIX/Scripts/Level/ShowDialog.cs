/*
 * An action that, when its listener fires, optionally pauses play through scripted movement,
 * attaches a dialog prefab at the bottom of the GUI and runs the named dialog chain. When the
 * chain ends, the dialog calls DialogDone, which undoes the pause, optionally raises a raw level
 * event, and destroys the dialog and, if set, this object. OnDestroy also removes a dialog that is
 * still open, so it does not outlive the action.
 */
using System;
using UnityEngine;

[AddComponentMenu("iMagicka/Level/Actions/Show dialog")]
public class ShowDialogAction : MonoBehaviour
{
	[SerializeField]
	private LevelEventListenerBase _listener;
	[SerializeField]
	private CutsceneDialog _cutsceneDialogPrefab;
	[SerializeField]
	private string _dialogChain;
	[SerializeField]
	private int _eventId;
	[SerializeField]
	private bool _fireEventWhenDone;
	/// <summary>
	/// Holds the live dialog instance so that DialogDone and OnDestroy can destroy it.
	/// </summary>
	private CutsceneDialog cutsceneDialog;
	[SerializeField]
	private bool _pause = true;
	[SerializeField]
	private bool _disableStatuses = true;
	[SerializeField]
	private bool _hideHud = true;
	[SerializeField]
	private bool _destroyWhenDone = true;

	private void Awake()
	{
		if (null != this._listener)
		{
			this._listener.OnFire += new LevelEventListenerBase.FireFunc(this.DoShowDialogAction);
		}
	}

	private void OnDestroy()
	{
		if (null != this._listener)
		{
			this._listener.OnFire -= new LevelEventListenerBase.FireFunc(this.DoShowDialogAction);
		}
		if (null != this.cutsceneDialog)
		{
			UnityEngine.Object.Destroy(this.cutsceneDialog.gameObject);
		}
	}

	private void DialogDone()
	{
		if (this._pause)
		{
			Services.WizardInput.StopScriptedMovement();
		}
		if (this._fireEventWhenDone)
		{
			// Lets other listeners react to the end of the dialog through _eventId, with an empty
			// payload.
			Services.LevelManager.LevelData.FireRawEvent(this._eventId, new object[0]);
		}
		if (null != this.cutsceneDialog)
		{
			UnityEngine.Object.Destroy(this.cutsceneDialog.gameObject);
		}
		if (this._destroyWhenDone)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	private void DoShowDialogAction()
	{
		if (this._pause)
		{
			Services.WizardInput.StartScriptedMovement(this._hideHud, this._disableStatuses);
		}
		CutsceneDialog cutsceneDialog = Services.GuiRoot.AttachPrefab<CutsceneDialog>(this._cutsceneDialogPrefab, GUIRoot.Anchor.Bottom);
		cutsceneDialog.StartDialogChain(new CutsceneDialog.OnEndFunc(this.DialogDone), this._dialogChain);
		this.cutsceneDialog = cutsceneDialog;
	}
}
