// The start: boots the game as Unity would, runs the frame loop and feeds the player's typed input.
// One action a line (README lists them): key NAME, click X Y, hold X Y, release, drag X1 Y1 X2 Y2,
// press PATH (a widget, e.g. MainMenu/Start), type TEXT, look, join NICK, wait SECONDS, quit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

public static class Program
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
			if (line.Trim().Length == 0 || !Act(line))
				continue;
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

	/// Does one typed action as the player's input (the mouse and keys take effect in the frames that follow);
	/// false when the action is unknown.
	public static bool Act(string line)
	{
		string[] words = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
		string arg = words.Length > 1 ? words[1] : "";
		switch (words.Length > 0 ? words[0] : "")
		{
			case "key":
				try { Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), arg, true)); }
				catch (ArgumentException e) { Console.WriteLine("[host] " + e.Message); }
				break;
			case "click":
				try { Input.ClickMouse(Point(arg, 0)); }
				catch (FormatException e) { Console.WriteLine("[host] " + e.Message); }
				break;
			case "hold":
				try { Input.SetMouse(Point(arg, 0), true); }
				catch (FormatException e) { Console.WriteLine("[host] " + e.Message); }
				break;
			case "release":
				Input.SetMouse(Input.mousePosition, false);
				break;
			case "drag":
				// The mouse goes down at the first point, moves to the second over ten frames and is let go there.
				Vector3 from, to;
				try { from = Point(arg, 0); to = Point(arg, 2); }
				catch (FormatException e) { Console.WriteLine("[host] " + e.Message); break; }
				Input.SetMouse(from, true);
				Engine.Step();
				for (int i = 1; i <= 10; i++)
				{
					Input.SetMouse(from + (to - from) * (i / 10f), true);
					Engine.Step();
				}
				Input.SetMouse(to, false);
				break;
			case "press":
				GameObject target = Find(arg);
				if (target == null)
					Console.WriteLine("[host] no object " + arg);
				else
					UICamera.Click(target);
				break;
			case "type":
				UICamera.Type(arg);
				break;
			case "look":
				Look();
				break;
			case "join":
				try { Join(arg, Guid.NewGuid()); }
				catch (InvalidOperationException e) { Console.WriteLine("[host] " + e.Message); }
				break;
			case "wait":
				float seconds;
				if (float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
					Engine.Run(seconds);
				else
					Console.WriteLine("[host] not a number of seconds: " + arg);
				break;
			case "quit":
				Application.Quit();
				break;
			default:
				Console.WriteLine("[host] unknown action " + line.Trim());
				return false;
		}
		return true;
	}

	/// A player on another machine joins the game hosted here: its connection, then the handshake messages its game
	/// sends (version and database checksum, buddy id and nick, its profile), as that machine's profile has them.
	public static NetworkPlayer Join(string nick, Guid id, string version = null, long checksum = 0)
	{
		NetworkPlayer peer = Network.ConnectRemotePlayer();
		Engine.Run(0.1f);
		NetworkView view = (NetworkView)GameData.Get(Services.NetworkManager, "_mainNetworkView");
		Network.ReceiveRPC(peer, view, "RPC_NetworkManager_SendVersionInfo", version ?? Services.GameVersion, Services.BuildNumber,
			BitConverter.GetBytes(checksum != 0 ? checksum : Services.StaticDatabase.GetChecksum()));
		Network.ReceiveRPC(peer, view, "RPC_NetworkManager_SendBuddyInfo", nick, id.ToByteArray());
		Profile profile = new Profile(System.IO.Path.Combine(Application.persistentDataPath, nick));
		profile.Clear();
		profile.SetBuddyId(new MagickaServerUtil.AccountId(id));
		profile.ChangeBuddyNick(nick);
		Network.ReceiveRPC(peer, view, "RPC_NetworkManager_SendProfileData", profile.PeerSerialize());
		Engine.Run(0.1f);
		return peer;
	}

	static Vector3 Point(string arg, int index)
	{
		string[] n = arg.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if (n.Length < index + 2)
			throw new FormatException("too few coordinates: " + arg);
		return new Vector3(float.Parse(n[index], CultureInfo.InvariantCulture), float.Parse(n[index + 1], CultureInfo.InvariantCulture), 0f);
	}

	/// Prints what the screen shows: the widgets a click or `press` reaches (their paths, texts and points), the texts
	/// shown beside them, then the characters, pick-ups, map nodes, element buttons and spells in view with the screen point
	/// a click hits.
	static void Look()
	{
		int guiLayers = 0;
		foreach (UICamera uc in UnityEngine.Object.FindObjectsOfType<UICamera>())
			if (uc.cachedCamera != null) guiLayers |= uc.cachedCamera.cullingMask;
		List<GameObject> shown = new List<GameObject>();
		foreach (Collider c in UnityEngine.Object.FindObjectsOfType<Collider>())
			if (c.enabled && c.gameObject.activeInHierarchy && (guiLayers & (1 << c.gameObject.layer)) != 0 && !shown.Contains(c.gameObject))
				shown.Add(c.gameObject);
		foreach (UIInput field in UnityEngine.Object.FindObjectsOfType<UIInput>())
			if (field.gameObject.activeInHierarchy && !shown.Contains(field.gameObject))
				shown.Add(field.gameObject);
		StringBuilder texts = new StringBuilder();
		foreach (UILabel label in UnityEngine.Object.FindObjectsOfType<UILabel>())
		{
			if (!label.gameObject.activeInHierarchy || string.IsNullOrEmpty(label.text) || !label.enabled)
				continue;
			Transform t = label.transform;
			while (t != null && !shown.Contains(t.gameObject))
				t = t.parent;
			if (t == null)
				texts.Append("\n  " + Path(label.transform) + "=\"" + label.text + "\"");
		}
		// Widgets sharing a path are told apart by their number: PATH#2 is the second (`press` takes it so).
		Console.Write("[look] screen " + Screen.width + "x" + Screen.height + ", widgets:");
		foreach (GameObject go in shown)
		{
			UIInput input = go.GetComponent<UIInput>();
			UILabel label = input != null ? null : Array.Find(go.GetComponentsInChildren<UILabel>(), l => !string.IsNullOrEmpty(l.text));
			string text = input != null ? input.text : label != null ? label.text : "";
			List<GameObject> same = WithPath(Path(go.transform));
			Vector3 at = ScreenPoint(go);
			Console.Write("\n  " + Path(go.transform) + (same.Count > 1 ? "#" + (same.IndexOf(go) + 1) : "")
				+ (string.IsNullOrEmpty(text) ? "" : "=\"" + text + "\"") + (UICamera.selectedObject == go ? " (selected)" : "")
				+ string.Format(CultureInfo.InvariantCulture, " at {0:0} {1:0}", at.x, at.y));
		}
		Console.WriteLine();
		if (texts.Length > 0)
			Console.WriteLine("[look] texts:" + texts);
		if (!Services.IsAvailable || Services.Camera == null)
			return;
		StringBuilder world = new StringBuilder();
		foreach (MonoBehaviour b in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
		{
			string kind = b is IWizard || b is MapWizard ? "wizard" : b is EnemyBase ? "enemy" : b is BaseDropItem ? "pick-up" : b is MapNode ? "node" : b is GUIButton ? "button" : b is MagicObject ? "spell" : null;
			Vector3 at = b.transform.position;
			if (kind == null || !b.gameObject.activeInHierarchy || !Services.Camera.IsVisible(at, 0f))
				continue;
			Vector3 p = ScreenPosition.ToPixelPosition(Services.Camera.ToScreenPosition((WorldPosition)at));
			IEntity entity = b as IEntity;
			world.Append(string.Format(CultureInfo.InvariantCulture, "\n  {0} {1}{2} at {3:0} {4:0} (world {5:0.#} {6:0.#})", kind, b.name,
				entity != null ? " " + Mathf.CeilToInt(entity.CurrentHealth) + "hp" : "", p.x, p.y, Math.Round(at.x, 1) + 0.0, Math.Round(at.y, 1) + 0.0));
		}
		Console.WriteLine("[look] in view:" + (world.Length > 0 ? world.ToString() : " nothing"));
	}

	/// The point on the screen a click hits the widget: its collider's centre as the GUI camera sees it.
	public static Vector3 ScreenPoint(GameObject widget)
	{
		Collider box = widget.GetComponent<Collider>();
		UICamera gui = UICamera.FindCameraForLayer(widget.layer);
		return gui == null ? Vector3.zero : gui.cachedCamera.WorldToScreenPoint(box != null ? box.bounds.center : widget.transform.position);
	}

	/// The object of the path, or with PATH#N the N-th active object of that path.
	static GameObject Find(string path)
	{
		int hash = path.LastIndexOf('#'), n;
		if (hash < 0 || !int.TryParse(path.Substring(hash + 1), out n))
			return GameObject.Find(path);
		List<GameObject> same = WithPath(path.Substring(0, hash));
		return n >= 1 && n <= same.Count ? same[n - 1] : null;
	}

	static List<GameObject> WithPath(string path)
	{
		List<GameObject> same = new List<GameObject>();
		foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
			if (t.gameObject.activeInHierarchy && Path(t) == path)
				same.Add(t.gameObject);
		return same;
	}

	static string Path(Transform t)
	{
		return t.parent == null ? t.name : Path(t.parent) + "/" + t.name;
	}
}
