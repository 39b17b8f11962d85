using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class EntitiesTests
{
	/// Boots to the main menu, then loads a level scene holding the level data, walkable ground and the given
	/// contents, and runs until the player's wizard stands in it; then the level's intro is over.
	static LocalWizard StartArena(Action contents = null)
	{
		Boot.Start();
		Engine.RethrowExceptions = true;
		SceneId scene = GameData.Scene("entities_arena", true);
		Engine.RegisterScene("entities_arena", () =>
		{
			GameData.Set(new GameObject("Level").AddComponent<LevelData>(), "_levelLength", 30f);
			GameObject ground = new GameObject("Ground");
			ground.layer = (int)UnityLayer.Walkable;
			ground.AddComponent<BoxCollider>().size = new Vector3(100f, 20f, 1f);
			ground.transform.position = new Vector3(10f, 3f, 20f);
			if (contents != null)
				contents();
		});
		Services.LoadScene(scene);
		Assert.True(Boot.RunUntil(() => Services.State == GlobalState.Level && Services.GetLocalWizard() != null));
		Engine.Run(0.5f);
		Services.WizardInput.StopScriptedMovement();
		return (LocalWizard)Services.GetLocalWizard();
	}

	static void ClickWorld(Vector3 world)
	{
		Vector3 pixels = ScreenPosition.ToPixelPosition(Services.Camera.ToScreenPosition(world));
		Input.ClickMouse(pixels);
	}

	[Fact]
	public void TapMovesTheWizard()
	{
		LocalWizard wizard = StartArena();
		Vector3 start = wizard.transform.position;
		ClickWorld(new Vector3(start.x + 3f, start.y, 0f));
		Engine.Run(2f);
		Assert.True(wizard.transform.position.x > start.x + 2.5f, wizard.transform.position + " from " + start);
	}
}
