using System;
using System.IO;
using UnityEngine;
using Xunit;

public class LevelsTests
{
	[Fact]
	public void Scratch()
	{
		StringWriter log = new StringWriter();
		TextWriter old = Console.Out;
		Console.SetOut(log);
		try
		{
			Boot.Start();
			Engine.RethrowExceptions = true;
			Services.LoadWorldMapScene();
			bool ok = Boot.RunUntil(() => Services.State == GlobalState.WorldMap, 10f);
			Console.WriteLine("WORLDMAP " + ok + " " + Application.loadedLevelName);
			Engine.Run(1f);
		}
		finally { Console.SetOut(old); File.WriteAllText("/tmp/l2/boot.log", log.ToString()); }
	}
}
