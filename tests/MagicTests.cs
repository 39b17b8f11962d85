using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class MagicTests
{
	[Fact]
	public void Scratch()
	{
		StringWriter log = new StringWriter();
		TextWriter old = Console.Out;
		Console.SetOut(log);
		try { Boot.Start(); Engine.Run(1f);
			Console.WriteLine("LOGIC " + (Services.LogicData != null) + " " + Services.State);
			var el = Services.LogicData.Elements.GetElementForType(Elements.Fire);
			Console.WriteLine("FIRE " + el.BaseDamage);
		}
		finally { Console.SetOut(old); File.WriteAllText("/tmp/m2/boot.log", log.ToString()); }
	}
}
