// The engine stand-in is one static world: tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

static class Mouse
{
	/// Does the host's mouse action ("click", "hold") at the screen point of the world point, as a player does.
	public static void At(string action, UnityEngine.Vector3 world)
	{
		UnityEngine.Vector3 p = ScreenPosition.ToPixelPosition(Services.Camera.ToScreenPosition((WorldPosition)world));
		Program.Act(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1} {2}", action, p.x, p.y));
	}
}

static class Arena
{
	/// Boots, then plays the level scene (its LevelData, walkable ground and the given contents) until the
	/// player's wizard stands in it; returns the wizard.
	public static LocalWizard Start(System.Func<SceneId> level, System.Action contents = null, System.Action<IProfile> before = null)
	{
		Boot.Start();
		SceneId scene = level();
		if (before != null)
			before(Services.LocalProfile);
		UnityEngine.Engine.RegisterScene(scene.SceneName, () =>
		{
			GameData.Set(new UnityEngine.GameObject("Level").AddComponent<LevelData>(), "_levelLength", 30f);
			UnityEngine.GameObject ground = new UnityEngine.GameObject("Ground");
			ground.layer = (int)UnityLayer.Walkable;
			ground.AddComponent<UnityEngine.BoxCollider>().size = new UnityEngine.Vector3(100f, 20f, 1f);
			ground.transform.position = new UnityEngine.Vector3(10f, 3f, 20f);
			if (contents != null)
				contents();
		});
		Services.LoadScene(scene);
		Xunit.Assert.True(Boot.RunUntil(() => Services.State == GlobalState.Level && Services.GetLocalWizard() != null));
		UnityEngine.Engine.Run(0.5f);
		return (LocalWizard)Services.GetLocalWizard();
	}
}
