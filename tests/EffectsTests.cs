using System;
using System.IO;
using UnityEngine;
using Xunit;

public class EffectsTests
{
	[Fact]
	public void Scratch()
	{
		Directory.CreateDirectory("/tmp/fx2");
		StringWriter log = new StringWriter();
		TextWriter old = Console.Out;
		Console.SetOut(log);
		try
		{
			Boot.Start();
			Engine.RegisterScene("fx_arena", BuildArena);
			Services.LoadScene(GameData.EffectsArena);
			bool ok = Boot.RunUntil(() => Services.State == GlobalState.Level, 20f);
			Console.WriteLine("STATE " + ok + " " + Services.State + " " + Application.loadedLevelName + " ld " + (Services.LevelManager.LevelData != null));
			ModelGraphics goblin = UnityEngine.Object.FindObjectOfType<ModelGraphics>();
			Transform logic = GameObject.Find("GoblinLogic").transform;
			logic.position = new Vector3(2f, 0.5f, 1f);
			Engine.Run(0.2f);
			ShadowBlob shadow = UnityEngine.Object.FindObjectOfType<ShadowBlob>();
			Console.WriteLine("GOBLIN " + goblin.transform.position + " SHADOW " + shadow.transform.position);
			Material body = goblin.GetComponentInChildren<SkinnedMeshRenderer>().material;
			IBaseEffect cold = Services.Factory.CreateEffect(GameData.ColdTint, goblin.EffectData);
			IBaseEffect flash = Services.Factory.CreateEffect(GameData.HitFlash, goblin.EffectData);
			Engine.Run(0.05f);
			Console.WriteLine("TINT " + body.color);
			Engine.Run(1f);
			Console.WriteLine("TINT " + body.color);
			cold.StopEffect();
			Engine.Run(1f);
			Console.WriteLine("TINT " + body.color + " cold gone " + (cold.Transform == null) + " flash gone " + (flash.Transform == null));
			goblin.Kill(0, BaseGraphics.DeathMode.Gib, new Vector3(1f, 1f, 0f));
			Gib[] gibs = UnityEngine.Object.FindObjectsOfType<Gib>();
			Console.WriteLine("GIBS " + gibs.Length);
			for (int i = 0; i < 8; i++)
			{
				Engine.Run(0.5f);
				string line = "";
				foreach (Gib g in gibs) line += g.transform.position + (g.gameObject.activeSelf ? "" : "x") + " ";
				Console.WriteLine("T " + line + " splats " + UnityEngine.Object.FindObjectsOfType<SplatEffect>().Length + " gde " + UnityEngine.Object.FindObjectsOfType<GibDeathEffect>().Length);
			}
			Console.WriteLine("SHADOW " + (UnityEngine.Object.FindObjectOfType<ShadowBlob>() != null) + " body " + goblin.GetComponentInChildren<SkinnedMeshRenderer>().enabled);
		}
		finally { Console.SetOut(old); File.WriteAllText("/tmp/fx2/boot.log", log.ToString()); }
	}

	static void BuildArena()
	{
		GameObject level = new GameObject("Level");
		level.SetActive(false);
		GameData.Set(level.AddComponent<LevelData>(), "_levelLength", 20f, "_disableElements", new Elements[0]);
		GameObject logic = new GameObject("GoblinLogic");
		GameObject model = new GameObject("GoblinGraphics");
		model.SetActive(false);
		model.AddComponent<Animation>();
		GameObject body = GameData.Child(model, "Body");
		SkinnedMeshRenderer renderer = body.AddComponent<SkinnedMeshRenderer>();
		renderer.sharedMaterial = new Material(Shader.Find("Diffuse")) { color = new Color(0.5f, 0.5f, 0.5f, 1f) };
		ModelGraphics graphics = model.AddComponent<ModelGraphics>();
		GameData.Set(graphics, "_shadowBlob", GameData.ShadowBlob, "_gibDeathEffect", GameData.GibDeath, "_deathEffect", GameData.DeathEffect);
		graphics.Target = logic.transform;
		model.SetActive(true);
		level.SetActive(true);
	}
}
