/*
 * An action that, when its listener fires, starts or stops scripted movement on the wizard input,
 * depending on _enable, and then optionally destroys itself. It hooks the listener in Awake, so it
 * is already attached to listeners that fire during their own Start.
 */
using System;
using UnityEngine;

[AddComponentMenu("iMagicka/Level/Actions/Scripted movement")]
public class ScriptedMovementAction : MonoBehaviour
{
	[SerializeField]
	private LevelEventListenerBase _listener;
	[SerializeField]
	private bool _enable = true;
	[SerializeField]
	private bool _destroyWhenDone = true;

	private void Awake()
	{
		if (null != this._listener)
		{
			this._listener.OnFire += new LevelEventListenerBase.FireFunc(this.DoScriptedMovementAction);
		}
	}

	private void OnDestroy()
	{
		if (null != this._listener)
		{
			this._listener.OnFire -= new LevelEventListenerBase.FireFunc(this.DoScriptedMovementAction);
		}
	}

	private void DoScriptedMovementAction()
	{
		if (this._enable)
		{
			Services.WizardInput.StartScriptedMovement(false, true);
		}
		else
		{
			Services.WizardInput.StopScriptedMovement();
		}
		if (this._destroyWhenDone)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}
}
