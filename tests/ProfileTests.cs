using System;
using System.IO;
using UnityEngine;
using Xunit;

public class ProfileTests
{
	[Fact]
	public void Scratch()
	{
		StringWriter log = new StringWriter();
		TextWriter old = Console.Out;
		Console.SetOut(log);
		try { Boot.Start(); Engine.Run(1f); }
		finally { Console.SetOut(old); File.WriteAllText("/tmp/p2/boot.log", log.ToString()); }
	}
}
