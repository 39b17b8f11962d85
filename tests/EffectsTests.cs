using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// Effects: effects the Factory starts on a goblin standing in a level follow it, stop and remove
/// themselves; the graphics quality swaps in dummy effects; tints layer on its material; its gib death throws
/// gibs that land and splat; its hit numbers show and add up.
public class EffectsTests
{
	[Fact]
	public void EffectsFollowStopAndRemoveAndAGibDeathLandsAndSplats()
	{
		EnemyBase goblin = StartArena();
		BaseGraphics graphics = goblin.Graphics;
		Vector3 start = graphics.transform.position;

		// An effect on the goblin follows it while it walks, then stops and is gone.
		IBaseEffect load = Services.Factory.CreateEffect(Services.PrefabManager.FireEffects.Load, graphics.EffectData);
		Engine.Run(1f);
		Assert.NotEqual(start, graphics.transform.position);
		Assert.Equal(graphics.transform.position, load.Transform.position);
		Assert.Contains(ShadowBlobs(), s => Near(s.x, graphics.transform.position.x) && Near(s.y, WorldPosition.GetGroundPlaneForDepth(s.z) + 0.01f));
		load.StopEffect();
		Engine.Run(0.1f);
		Assert.True(load.Transform == null);

		// Two hits show their damage, the second added to the first while it still floats.
		Killable killable = goblin.GetComponent<Killable>();
		Hit(goblin, 10f, false);
		int first = (int)(killable.MaxHealth - killable.Health);
		Engine.Run(0.5f);
		float before = killable.Health;
		Hit(goblin, 10f, false);
		int second = (int)(before - killable.Health);
		Assert.True(first > 0 && second > 0);
		Assert.Equal(new[] { first.ToString(), (first + second).ToString() }, ShownNumbers());
		Engine.Run(3f);
		Assert.Empty(ShownNumbers());

		// A gibbing hit hides the goblin and its shadow and throws gibs that land on the ground and splat.
		int shadows = ShadowBlobs().Count;
		Hit(goblin, 1000f, true);
		Gib[] gibs = UnityEngine.Object.FindObjectsOfType<Gib>();
		Assert.InRange(gibs.Length, 3, 5);
		Assert.False(graphics.GetComponentInChildren<SkinnedMeshRenderer>().enabled);
		Engine.Run(2f);
		Assert.Equal(shadows - 1, ShadowBlobs().Count);
		Vector3[] landed = Array.ConvertAll(gibs, g => g.transform.position);
		Assert.All(landed, p => Assert.True(Near(p.y, WorldPosition.GetGroundPlaneForDepth(p.z)), p.ToString()));
		Engine.Run(0.2f);
		Assert.Equal(landed, Array.ConvertAll(gibs, g => g.transform.position));
		SplatEffect[] splats = UnityEngine.Object.FindObjectsOfType<SplatEffect>();
		Assert.NotEmpty(splats);
		Assert.All(splats, s => Assert.Equal(9f, s.transform.position.z));

		// When their time is over the gibs hide, and then the gib effect removes itself.
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<GibDeathEffect>());
		Engine.Run(1.5f);
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<Gib>());
		Assert.Null(UnityEngine.Object.FindObjectOfType<GibDeathEffect>());
	}

	[Fact]
	public void LowerGraphicsQualitySwapsInDummyEffects()
	{
		EnemyBase goblin = StartArena();
		BaseEffectParams data = goblin.Graphics.EffectData;
		Factory factory = Services.Factory;

		// Medium quality leaves out blood splats but keeps shadows.
		Services.GameSettings.GraphicsQuality = GraphicsQuality.iPad2;
		factory.CreateQuickEffect(GameData.Splat, Vector3.zero);
		Assert.Null(UnityEngine.Object.FindObjectOfType<SplatEffect>());
		Assert.IsType<ShadowBlob>(factory.CreateEffect(GameData.ShadowBlob, data));

		// The lowest leaves out shadows and corpses too: dummies stand in, the shadow's is removed once stopped.
		Services.GameSettings.GraphicsQuality = GraphicsQuality.iPad1;
		IBaseEffect shadow = factory.CreateEffect(GameData.ShadowBlob, data);
		Assert.IsType<DummyEffect>(shadow);
		shadow.StopEffect();
		Hit(goblin, 250f, false);
		Engine.Run(1f);
		Assert.True(shadow.Transform == null);
		Assert.Null(GameObject.Find("Corpse(Clone)"));
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<DummyDeathEffect>());

		// The highest runs every effect: a goblin dying there leaves its corpse.
		Services.GameSettings.GraphicsQuality = GraphicsQuality.iPad3;
		factory.CreateQuickEffect(GameData.Splat, Vector3.zero);
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<SplatEffect>());
		Hit(Spawn(), 250f, false);
		Engine.Run(1f);
		Assert.NotNull(GameObject.Find("Corpse(Clone)"));
	}

	[Fact]
	public void StatusTintsLayerOnTheMaterialAndRestoreIt()
	{
		EnemyBase goblin = StartArena();
		Material body = goblin.Graphics.EffectData.renderer.material;
		Color start = body.color;
		Color cold = (Color)GameData.Get(GameData.ColdTint, "_targetColor");

		// A cold hit chills the goblin: the status fades its tint in onto the base colour.
		Touch(goblin, Elements.Cold);
		Engine.Run(1f);
		AssertColor(start + cold, body.color, 0.02f);

		// A hit flash adds its red over the chill, then leaves the chill alone and removes itself.
		IBaseEffect flash = Services.Factory.CreateEffect(GameData.HitFlash, goblin.Graphics.EffectData);
		Engine.Run(0.1f);
		Assert.True(body.color.r > start.r + 0.2f);
		AssertColor(start + cold, new Color(start.r + cold.r, body.color.g, body.color.b), 0.02f);
		Engine.Run(0.3f);
		AssertColor(start + cold, body.color, 0.02f);
		Assert.True(flash.Transform == null);

		// A fire hit ends the cold: the chill fades out back to the base colour and its effect is gone.
		Touch(goblin, Elements.Fire);
		Engine.Run(0.5f);
		AssertColor(start, body.color, 0.001f);
		Assert.Null(UnityEngine.Object.FindObjectOfType<ColdEffect>());
	}

	[Fact]
	public void ABarrierMadeFromItsHiddenTemplateRunsFollowsAndFadesOut()
	{
		EnemyBase goblin = StartArena();
		BaseEffect template = Services.PrefabManager.PersonalBarrierBase.DeepCopy();
		Assert.False(template.gameObject.activeInHierarchy);

		IBaseEffect barrier = Services.Factory.CreateEffect(template, goblin.Graphics.EffectData);
		barrier.SetPercent(1f);
		Engine.Run(1f);
		ColorRotationEffect bubble = barrier.Transform.GetComponentInChildren<ColorRotationEffect>();
		Assert.True(Near(goblin.Graphics.transform.position.x, bubble.transform.position.x));
		Assert.Equal(1.5f, bubble.transform.Find("Bubble").localScale.x, 3);
		Assert.Equal(1f, bubble.GetComponentInChildren<MeshRenderer>().material.color.a, 3);

		barrier.StopEffect();
		Engine.Run(1.5f);
		Assert.True(barrier.Transform == null);
		Assert.False(template == null);
	}

	// ---------------------------------------------------------------- helpers

	/// Boots, loads a level and runs until the player's wizard stands in it, then spawns a goblin there.
	static EnemyBase StartArena()
	{
		Arena.Start();
		Engine.RethrowExceptions = true;
		return Spawn();
	}

	static EnemyBase Spawn()
	{
		EnemyBase goblin = (EnemyBase)UnityEngine.Object.Instantiate(GameData.Goblin, (Vector3)new WorldPosition(15f, 0.5f), Quaternion.identity);
		Engine.Step();
		return goblin;
	}

	static void Hit(EnemyBase target, float damage, bool gib)
	{
		Element earth = Services.LogicData.Elements.GetElementForType(Elements.Earth);
		List<QuickElement> hit = Element.Combine(damage / earth.BaseDamage, earth, DefaultLogicModifier.Global);
		target.DoHit(null, new HitData(DefaultLogicModifier.Global, target.transform.position, hit, HitData.HitMode.Normal, 0f,
			new HitData.HitOptions(false, 0, gib)));
	}

	/// A light hit of the element, enough to give or take its status.
	static void Touch(EnemyBase target, Elements element)
	{
		List<QuickElement> hit = Element.Combine(1f, Services.LogicData.Elements.GetElementForType(element), DefaultLogicModifier.Global);
		target.DoHit(null, new HitData(DefaultLogicModifier.Global, target.transform.position, hit, HitData.HitMode.Normal, 0f, null));
	}

	/// The numbers floating in the level, read from the digit quads shown.
	static List<string> ShownNumbers()
	{
		List<string> shown = new List<string>();
		foreach (FloatingNumbers numbers in UnityEngine.Object.FindObjectsOfType<FloatingNumbers>())
		{
			string text = "";
			foreach (MeshRenderer digit in numbers.GetComponentsInChildren<MeshRenderer>())
				if (digit.name.StartsWith("Digit"))
					text += digit.sharedMaterial.name.Substring("Digit".Length, 1);
			shown.Add(text);
		}
		shown.Sort((a, b) => a.Length != b.Length ? a.Length - b.Length : string.CompareOrdinal(a, b));
		return shown;
	}

	static List<Vector3> ShadowBlobs()
	{
		List<Vector3> positions = new List<Vector3>();
		foreach (ShadowBlob shadow in UnityEngine.Object.FindObjectsOfType<ShadowBlob>())
			positions.Add(shadow.transform.position);
		return positions;
	}

	static bool Near(float a, float b)
	{
		return Mathf.Abs(a - b) < 0.05f;
	}

	static void AssertColor(Color expected, Color actual, float tolerance)
	{
		Assert.True(Mathf.Abs(expected.r - actual.r) <= tolerance && Mathf.Abs(expected.g - actual.g) <= tolerance &&
			Mathf.Abs(expected.b - actual.b) <= tolerance, "expected " + expected + " got " + actual);
	}
}
