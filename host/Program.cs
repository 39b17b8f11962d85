// The start: boots the game as Unity would, runs the frame loop and feeds the player's typed input.
// One action a line: key NAME, click X Y, press PATH (a widget, e.g. MainMenu/Start), type TEXT, wait SECONDS, quit.
using System;
using System.Globalization;
using UnityEngine;

static class Program
{
	static int Main(string[] args)
	{
		string folder = Environment.GetEnvironmentVariable("IMAGICKA_DATA_PATH");
		if (string.IsNullOrEmpty(folder))
			folder = System.IO.Path.Combine(Environment.CurrentDirectory, "iMagickaData");
		Boot.Start(folder, 30f, args.Length > 0 ? args[0] : null);
		Console.WriteLine("[host] scene " + Application.loadedLevelName + (Services.IsAvailable ? ", state " + Services.State : ""));

		string line;
		while (!Engine.Quit && (line = Console.ReadLine()) != null)
		{
			string[] words = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
				continue;
			string arg = words.Length > 1 ? words[1] : "";
			switch (words[0])
			{
				case "key":
					Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), arg, true));
					break;
				case "click":
					string[] xy = arg.Split(' ');
					UICamera.ClickAt(new Vector2(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture)));
					break;
				case "press":
					GameObject target = GameObject.Find(arg);
					if (target == null)
						Console.WriteLine("[host] no object " + arg);
					else
						UICamera.Click(target);
					break;
				case "type":
					UICamera.Type(arg);
					break;
				case "wait":
					Engine.Run(float.Parse(arg, CultureInfo.InvariantCulture));
					break;
				case "quit":
					Application.Quit();
					break;
				default:
					Console.WriteLine("[host] unknown action " + words[0]);
					continue;
			}
			Engine.Run(0.5f);
			Console.WriteLine("[host] scene " + Application.loadedLevelName + (Services.IsAvailable ? ", state " + Services.State : ""));
		}
		if (!Engine.Quit)
		{
			Application.Quit();
			Engine.Step();
		}
		return 0;
	}
}
