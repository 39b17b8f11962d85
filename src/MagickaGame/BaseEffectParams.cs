/*
 * Bundle of settings handed to effect creation: owner object, renderer, bones, offset, materials
 * and priority, each settable on its own.
 */
using UnityEngine;

public struct BaseEffectParams
{
	public GameObject owner { get; set; }

	public Renderer renderer { get; set; }

	public Transform[] bones { get; set; }

	public Vector3 offset { get; set; }

	public BaseEffectMaterial baseMaterial { get; set; }

    public Material electroMaterial { get; set; }

    public EffectPriority Priority { get; set; }
}
