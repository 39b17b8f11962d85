/*
 * An action that, when its listener fires, points the tutorial pointer at a scene transform, a GUI
 * position, one element or a sequence of elements, or hides it, depending on _pointMode. The
 * tutorial object and the target transform are resolved on first use, by scene search and by
 * object name, and cached for later fires.
 */
using System;
using UnityEngine;

[AddComponentMenu("iMagicka/Level/Actions/Show tutorial pointer")]
public class ShowTutorialPointerAction : MonoBehaviour
{
	/// <summary>
	/// Selects what the pointer aims at; Position and GuiPosition both need a target transform.
	/// </summary>
	public enum Mode
	{
		Position,
		Element,
		ElementSequence,
		Hide,
		GuiPosition
	}

	[SerializeField]
	private LevelEventListenerBase _listener;
	[SerializeField]
	private TutorialObject _tutorial;
	[SerializeField]
	private TutorialPointerGui.PointMode _showMode;
	[SerializeField]
	private ShowTutorialPointerAction.Mode _pointMode;
	[SerializeField]
	private Transform _pointTarget;
	[SerializeField]
	private string _pointTargetName;
	[SerializeField]
	private Elements[] _elements;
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
		if (this._pointMode == ShowTutorialPointerAction.Mode.Position || this._pointMode == ShowTutorialPointerAction.Mode.GuiPosition)
		{
			// A target found by name is cached, so after one successful lookup the name search is
			// not run again.
			if (null == this._pointTarget)
			{
				GameObject gameObject = GameObject.Find(this._pointTargetName);
				if (null != gameObject)
				{
					this._pointTarget = gameObject.transform;
				}
			}
			WorldPosition worldPosition = (WorldPosition)this._pointTarget.position;
			// Both position modes convert the world position to foreground coordinates; the
			// boolean passed to ShowPointer is false for GuiPosition and true for Position.
			if (this._pointMode == ShowTutorialPointerAction.Mode.GuiPosition)
			{
				this._tutorial.ShowPointer(worldPosition.ToForeground(), false, this._showMode);
			}
			else
			{
				this._tutorial.ShowPointer(worldPosition.ToForeground(), true, this._showMode);
			}
		}
		else if (this._pointMode == ShowTutorialPointerAction.Mode.Element)
		{
			// Element mode uses only the first entry of _elements.
			this._tutorial.ShowPointer(this._elements[0], this._showMode);
		}
		else if (this._pointMode == ShowTutorialPointerAction.Mode.ElementSequence)
		{
			this._tutorial.ShowPointer(this._elements, this._showMode);
		}
		else if (this._pointMode == ShowTutorialPointerAction.Mode.Hide)
		{
			this._tutorial.HidePointer();
		}
		if (this._destroyWhenDone)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}
}
