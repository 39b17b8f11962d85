// The world map scene and the level scenes of the levels part (GameData.Levels.cs).
public static partial class Boot
{
	static partial void RegisterMoreScenes()
	{
		UnityEngine.Engine.RegisterScene("WorldMap", GameData.BuildWorldMapScene);
	}
}
