/*
 * Flickers the owner between the electro material and its snapshot material through a material
 * handle. The electro material is chosen while the saw wave of timer time × _frequency is below
 * 0.33333, and the 50-second timer restarts when done. Stopping releases the handle, so the
 * material is recomputed from the remaining handles or the snapshot.
 */
using UnityEngine;

public class Electrocution : BaseEffect
{
	[SerializeField]
	private float _frequency = 10f;

	GameObject effectObject;

	EffectMaterial changeMaterial;
	Material baseMaterial;
	Material effectMaterial;
	Timer timer;

	protected override bool ReadyToBeRemoved
	{
		get { return true; }
	}

	protected override void StartEffect(BaseEffectParams effectParams, float power)
	{
		changeMaterial = effectParams.baseMaterial.material;
		effectObject = effectParams.owner;
		baseMaterial = effectParams.baseMaterial.mainMaterial;
		effectMaterial = effectParams.electroMaterial;
		timer = new Timer(50f);
	}

	protected override void StopEffect()
	{
		if (changeMaterial != null)
		{
			changeMaterial.Stop();
		}
	}

	protected override void DoFixedUpdate()
	{
		if (timer != null)
		{
			timer.Update(Time.deltaTime);
			if (timer.Done)
			{
				timer.Restart();
			}
			if (effectObject != null)
			{
				float n = Utility.SawWave(timer.Time * _frequency);
				changeMaterial.SetMaterial(n < 0.33333f ? effectMaterial : baseMaterial);
			}
		}
		base.DoFixedUpdate();
	}
}
