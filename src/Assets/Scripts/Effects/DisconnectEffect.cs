/*
 * Plays the object's own animation by stepping each state manually, while tinting the owner with a
 * flash color and scaling it relative to the scale it had at start. Once every state has reached
 * its end, the effect marks itself removable and, if configured, removes the owner through
 * BaseGraphics or destroys it.
 */
using UnityEngine;
using System.Collections.Generic;

public class DisconnectEffect : BaseEffect
{
	[SerializeField]
	private Color _flashColor = Color.black;
	[SerializeField]
	private Vector3 _scale = Vector3.one;
	[SerializeField]
	private bool _destroyWhenDone = true;

	private bool isDone = false;
	private EffectColor color;
	private Transform scaleTransform;

	protected override bool ReadyToBeRemoved
	{
		get { return isDone; }
	}

	protected override void StartEffect(BaseEffectParams effectParams, float power)
	{
		color = effectParams.baseMaterial.color;
		scaleTransform = effectParams.owner.transform;
		baseScale = scaleTransform.localScale;
		animation.Play();
		update = true;
	}

	bool update = true;
	Vector3 baseScale = Vector3.one;
	protected override void DoFixedUpdate()
	{
		if (update)
		{
			float dt = Time.deltaTime;

			bool done = false;
			// done stays true while any state is still short of its end. A reverse-playing state
			// stops at 0 and a forward one at its length: time 0.99 plus speed 1 × 0.02 is clamped
			// to 1 and counts as finished.
			foreach (AnimationState state in animation)
			{
				float move = state.speed * dt;
				state.time += move;
				if (move < 0)
				{
					if (state.time > 0)
					{
						done = true;
					}
					else
					{
						state.time = 0;
					}
				}
				else
				{
					if (state.time < state.length)
					{
						done = true;
					}
					else
					{
						state.time = state.length;
					}
				}
			}

			// The component is enabled just for Sample, then disabled again so the states change
			// only through this loop.
			animation.enabled = true;
			animation.Sample();
			animation.enabled = false;

			color.SetColor(_flashColor);
			Vector3 scale = baseScale;
			scale.x *= _scale.x;
			scale.y *= _scale.y;
			scale.z *= _scale.z;
			scaleTransform.localScale = scale;

			if (!done)
			{
				update = false;
				isDone = true;

				if (_destroyWhenDone)
				{
					BaseGraphics graphics = scaleTransform.gameObject.GetComponent<BaseGraphics>();

					if (graphics != null)
					{
						graphics.Remove();
					}
					else
					{
						Destroy(scaleTransform.gameObject);
					}
				}
			}
		}

		base.DoFixedUpdate();
	}

	/// <summary>
	/// Releases the color handle so the owner's material color is recomputed without it.
	/// </summary>
	protected override void StopEffect()
	{
		isDone = true;
		color.Stop();
	}
}
