// The engine stand-in is one static world: tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

static class Mouse
{
	/// Does the host's mouse action ("click", "hold") at the screen point of the world point, as a player does.
	public static void At(string action, UnityEngine.Vector3 world)
	{
		OnScreen(action, ScreenPosition.ToPixelPosition(Services.Camera.ToScreenPosition((WorldPosition)world)));
	}

	/// Clicks the GUI widget at its point on the screen, as `look` prints it, and lets half a second run.
	public static void ClickOn(UnityEngine.Component widget)
	{
		UnityEngine.Vector3 p = Program.ScreenPoint(widget.gameObject);
		Xunit.Assert.True(p.x >= 0f && p.x <= UnityEngine.Screen.width && p.y >= 0f && p.y <= UnityEngine.Screen.height, widget.name + " is off the screen at " + p);
		OnScreen("click", p);
		UnityEngine.Engine.Run(0.5f);
	}

	/// Does the host's mouse action at the pixel point.
	public static void OnScreen(string action, UnityEngine.Vector3 p)
	{
		Program.Act(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1} {2}", action, p.x, p.y));
	}
}

static class Arena
{
	/// Boots, then plays the start's plain level (the forest) until the player's wizard stands in it, adds the
	/// given contents to the running level, and returns the wizard.
	public static LocalWizard Start(System.Action contents = null, System.Action<IProfile> before = null)
	{
		Boot.Start();
		if (before != null)
			before(Services.LocalProfile);
		Services.LoadScene(GameData.Forest);
		Xunit.Assert.True(Boot.RunUntil(() => Services.State == GlobalState.Level && Services.GetLocalWizard() != null));
		if (contents != null)
			contents();
		UnityEngine.Engine.Run(0.5f);
		return (LocalWizard)Services.GetLocalWizard();
	}
}
