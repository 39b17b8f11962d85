using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

public class GuiScratch
{
	[Fact] public void All()
	{
		foreach (MethodInfo m in typeof(GuiTests).GetMethods())
		{
			if (m.GetCustomAttribute<FactAttribute>() == null) continue;
			StringWriter log = new StringWriter();
			TextWriter old = Console.Out;
			Console.SetOut(log);
			try { m.Invoke(new GuiTests(), null); }
			catch (Exception e) { log.WriteLine("TEST THREW " + e); }
			finally { Console.SetOut(old); File.WriteAllText("/tmp/gui2/t_" + m.Name + ".log", log.ToString()); }
		}
	}
}
