/*
 * Shows a yes/no window through its animation and passes the player's answer to the callback given
 * at activation.
 */
using UnityEngine;

public class FoundGameGUI : MonoBehaviour
{
	public delegate void Callback(bool yes);

	[SerializeField]
	private AnimationActivator _window;

	private Callback callback;

	public void Activate(Callback callback)
	{
		this.callback = callback;
		_window.PlayIn();
	}

	public void Deactivate()
	{
		_window.PlayOut();
	}

	/// <summary>
	/// Relies on Activate having run first, since that is where callback is assigned.
	/// </summary>
	private void GUI_Yes()
	{
		callback(yes: true);
	}

	private void GUI_No()
	{
		callback(yes: false);
	}
}
