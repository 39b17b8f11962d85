// The world map scene and the level scenes of the levels part (GameData.Levels.cs).
using UnityEngine;

public static partial class Boot
{
	static partial void RegisterMoreScenes()
	{
		Engine.RegisterScene("WorldMap", GameData.BuildWorldMapScene);
		Engine.RegisterScene(GameData.Tutorial.SceneName, GameData.BuildTutorialScene);
		Engine.RegisterScene(GameData.Village.SceneName, GameData.BuildVillageScene);
		foreach (SceneId level in new[] { GameData.Forest, GameData.Castle })
			Engine.RegisterScene(level.SceneName, GameData.BuildLevelScene);
	}
}
