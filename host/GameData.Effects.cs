// The effect prefabs in their plainest form (a GameObject carrying the named effect component and the child
// objects its code looks up: particle systems, renderers, no art), the Factory's graphics quality settings,
// the character effects (shadow, gib death, corpse, hit numbers) and the status tints.
using System.Collections.Generic;
using UnityEngine;

public static partial class GameData
{
	public static PrefabManager EffectPrefabs;

	public static ShadowBlob ShadowBlob;
	public static GibDeathEffect GibDeath;
	public static SplatEffect Splat;
	public static SpawnDummyDeathEffect DeathEffect;
	public static NumberOwner HitNumbers;
	public static ColdEffect ColdTint;
	public static HitFlashEffect HitFlash;
	public static StarStatusEffect StarTint;
	public static SolidFreeze Freeze;
	public static Electrocution Electrocuted;

	static partial void BuildEffects()
	{
		ShadowBlob = Prefab<ShadowBlob>("ShadowBlob");
		Quad(ShadowBlob.gameObject, "Shadow", Color.black);

		Splat = Prefab<SplatEffect>("Splat", "_textures", new List<Texture> { Tex("Splat1"), Tex("Splat2") });
		Set(Splat, "_renderer", Quad(Splat.gameObject, "Decal", Color.red));

		Gib gib = Prefab<Gib>("Gib", "_meshes", new List<Mesh> { new Mesh { name = "Gib1" }, new Mesh { name = "Gib2" } },
			"_splatPrefab", Splat, "_landSound", Sound("GibLand"), "_baseSpeed", 3f, "_lifetime", 3f, "_stopSpeed", 0.5f);
		Set(gib, "_meshFilter", gib.gameObject.AddComponent<MeshFilter>());
		gib.gameObject.AddComponent<MeshRenderer>();
		Set(gib, "_bloodTrailPrefab", ParticlePrefab("BloodTrail", true));
		GibDeath = Prefab<GibDeathEffect>("GibDeath", "_baseGib", gib, "_minGibs", 3, "_maxGibs", 6,
			"_force", 1f, "_splatEffectPrefab", Splat, "_bloodSplashParticles", ParticlePrefab("BloodSplash", false));

		DeathEffect = Prefab<SpawnDummyDeathEffect>("DeathEffect", "_spawnObject", Prefab<Transform>("Corpse"),
			"_shadowBlob", ShadowBlob, "_bloodSplashParticle", ParticlePrefab("DeathBlood", false),
			"_soundEffect", Sound("Death"));

		HitNumbers = Prefab<NumberOwner>("HitNumbers", "_dScaleCurve", AnimationCurve.Linear(0f, 0f, 100f, 1f));
		FloatingNumbers numbers = Child<FloatingNumbers>(HitNumbers.gameObject, "Numbers");
		Renderer[] digits = new Renderer[4];
		for (int i = 0; i < digits.Length; i++)
			digits[i] = Quad(numbers.gameObject, "Digit" + i, Color.white);
		Material[] digitMaterials = new Material[10];
		for (int i = 0; i < digitMaterials.Length; i++)
			digitMaterials[i] = Mat("Digit" + i, Color.white);
		Set(numbers, "_digits", digits, "_digitMaterials", digitMaterials, "_special", Quad(numbers.gameObject, "Special", Color.white));

		ColdTint = Prefab<ColdEffect>("ColdTint", "_fadeTime", 0.5f, "_targetColor", new Color(0f, 0.1f, 0.4f, 0f));
		HitFlash = Prefab<HitFlashEffect>("HitFlash", "_flashTime", 0.2f, "_targetColor", new Color(0.5f, 0f, 0f, 0f));
		StarTint = Prefab<StarStatusEffect>("StarTint", "_colors", new[] { new Color(0.3f, 0f, 0f), new Color(0f, 0.3f, 0f), new Color(0f, 0f, 0.3f) });
		IceSprite ice = Prefab<IceSprite>("IceSprite");
		Quad(ice.gameObject, "Ice", Color.cyan);
		Freeze = Prefab<SolidFreeze>("Freeze", "_freezeSprite", ice, "_unfreezeEffect", Quick("Unfreeze"),
			"_scaleCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f), "_colorCurve", AnimationCurve.Linear(0f, 1f, 1f, 1f));
		Electrocuted = Prefab<Electrocution>("Electrocution");

		Set(Get(StatusData, "_cold"), "_effect", ColdTint);
		Set(Get(StatusData, "_frozen"), "_effect", Freeze);
		Set(Get(StatusData, "_electrified"), "_effect", Electrocuted);
		Set(Get(StatusData, "_star"), "_effect", StarTint);

		EffectPrefabs = Prefab<PrefabManager>("PrefabManager",
			"_physicalExplosion", Quick("PhysicalExplosion"),
			"_mineExplosion", Quick("MineExplosion"),
			"_shieldWall", Attached("ShieldWall"),
			"_personalBarrierBase", Barrier(),
			"_worldClickFlash", Quick("WorldClickFlash"));
		foreach (string element in new[] { "Fire", "Water", "Cold", "Life", "Thunder", "Ice", "Steam", "Earth", "Shield" })
			Set(EffectPrefabs, "_" + element.ToLower() + "Effects", EffectGroup(element));
	}

	/// The Factory's settings per graphics quality, made anew for each boot scene (the Factory fills their lookups):
	/// lower qualities leave out the decals, then the shadows and corpses (an empty slot means a dummy effect).
	public static Factory.EffectSettings[] EffectSettings()
	{
		return new[] { Quality(GraphicsQuality.iPad1, 2), Quality(GraphicsQuality.iPad2, 1), Quality(GraphicsQuality.iPad3, 0) };
	}

	static Factory.EffectSettings Quality(GraphicsQuality quality, int cuts)
	{
		var splats = Replace<Factory.EffectSettings.BaseQuickEffectReplacer, BaseQuickEffect>(Splat, null);
		var shadows = Replace<Factory.EffectSettings.BaseEffectReplacer, BaseEffect>(ShadowBlob, null);
		var corpses = Replace<Factory.EffectSettings.DeathEffectReplacer, BaseDeathEffect>(DeathEffect, null);
		Factory.EffectSettings settings = new Factory.EffectSettings();
		Set(settings, "_settingId", (int)quality,
			"_quickEffects", cuts > 0 ? new[] { splats } : new Factory.EffectSettings.BaseQuickEffectReplacer[0],
			"_effects", cuts > 1 ? new[] { shadows } : new Factory.EffectSettings.BaseEffectReplacer[0],
			"_deathEffects", cuts > 1 ? new[] { corpses } : new Factory.EffectSettings.DeathEffectReplacer[0],
			"_projectiles", new Factory.EffectSettings.RangedProjectileReplacer[0]);
		return settings;
	}

	static R Replace<R, T>(T original, T replacement) where R : Factory.EffectSettings.Replacer<T>, new()
	{
		R r = new R();
		Set(r, "_baseEffect", original, "_replacement", replacement);
		return r;
	}

	static PrefabManager.EffectGroup EffectGroup(string element)
	{
		PrefabManager.EffectGroup group = new PrefabManager.EffectGroup();
		Set(group,
			"_load", Attached(element + "Load"),
			"_self", Quick(element + "Self"),
			"_personalBarrier", Quick(element + "PersonalBarrier"),
			"_spray", Prefab<TransformParticleEffect>(element + "Spray", "_stopAndFade", true),
			"_beam", Beam(element + "Beam"),
			"_lightning", Prefab<LightningEffect>(element + "Lightning", "_baseLightning", Bolt(element + "Bolt")),
			"_projectile", Attached(element + "Projectile"),
			"_wall", Attached(element + "Wall"),
			"_miniProjectile", Attached(element + "MiniProjectile"),
			"_projectileExplosion", Quick(element + "ProjectileExplosion"),
			"_projectileExplosionBig", Quick(element + "ProjectileExplosionBig"),
			"_mineExplosion", Quick(element + "MineExplosion"),
			"_chargeEffect", Attached(element + "Charge"));
		Particles(((Component)Get(group, "_spray")).gameObject, true);
		return group;
	}

	/// Looping particles that follow their owner until stopped.
	static SimpleParticleEffect Attached(string name)
	{
		SimpleParticleEffect effect = Prefab<SimpleParticleEffect>(name);
		Particles(effect.gameObject, true);
		return effect;
	}

	/// A burst of particles that removes itself when over.
	static QuickParticleEffect Quick(string name)
	{
		QuickParticleEffect effect = Prefab<QuickParticleEffect>(name);
		Particles(effect.gameObject, false);
		return effect;
	}

	static BeamEffect Beam(string name)
	{
		BeamEffect beam = Prefab<BeamEffect>(name);
		beam.gameObject.AddComponent<MeshFilter>();
		Material material = Mat(name, Color.white);
		material.mainTexture = Tex(name);
		beam.gameObject.AddComponent<MeshRenderer>().sharedMaterial = material;
		Particles(beam.gameObject, true);
		return beam;
	}

	static Lightning Bolt(string name)
	{
		Lightning bolt = Prefab<Lightning>(name);
		bolt.gameObject.AddComponent<MeshFilter>();
		bolt.gameObject.AddComponent<MeshRenderer>().sharedMaterial = Mat(name, Color.white);
		return bolt;
	}

	static CompoundEffect Barrier()
	{
		ColorRotationEffect bubble = Prefab<ColorRotationEffect>("BarrierBubble", "_colors", new[] { Color.white },
			"_useScale", true, "_endScale", new Vector3(1.5f, 1.5f, 1f), "_scaleCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
		Set(bubble, "_rotationObject", Quad(bubble.gameObject, "Bubble", Color.white).transform);
		return Prefab<CompoundEffect>("PersonalBarrier", "_effects", new BaseEffect[] { bubble });
	}

	static ParticleSystem Particles(GameObject parent, bool loop)
	{
		ParticleSystem particles = Child<ParticleSystem>(parent, "Particles");
		particles.loop = loop;
		return particles;
	}

	static ParticleSystem ParticlePrefab(string name, bool loop)
	{
		ParticleSystem particles = Prefab<ParticleSystem>(name);
		particles.loop = loop;
		return particles;
	}

	static MeshRenderer Quad(GameObject parent, string name, Color color)
	{
		GameObject go = Child(parent, name);
		go.AddComponent<MeshFilter>();
		MeshRenderer renderer = go.AddComponent<MeshRenderer>();
		renderer.sharedMaterial = Mat(name, color);
		return renderer;
	}

	static Material Mat(string name, Color color)
	{
		Material material = new Material(Shader.Find("Transparent/Diffuse"));
		material.name = name;
		material.color = color;
		return material;
	}

	static Texture2D Tex(string name)
	{
		Texture2D texture = new Texture2D(64, 64);
		texture.name = name;
		return texture;
	}

	static SoundClip Sound(string name)
	{
		return Asset<SoundClip>(name);
	}
}
