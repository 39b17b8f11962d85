using System;
using UnityEngine;

/// <summary>
/// How much magicks that pick their target (thunderbolt, explode, teleport, indignation) are drawn to an entity.
/// </summary>
public abstract class MagicVarsBase : MonoBehaviour
{
	[Serializable]
	public class MagicVarsInfo
	{
		[SerializeField]
		private float _thunderbolt;

		[SerializeField]
		private float _explode;

		[SerializeField]
		private float _teleport;

		[SerializeField]
		private float _indignation;

		public float GetVariable(MagicVariables magic)
		{
			switch (magic)
			{
				case MagicVariables.Thunderbolt:
					return _thunderbolt;
				case MagicVariables.Explode:
					return _explode;
				case MagicVariables.Teleport:
					return _teleport;
				case MagicVariables.Indignation:
					return _indignation;
			}
			return 0f;
		}
	}

	private MagicVarsInfo info;

	protected MagicVarsInfo Info
	{
		set { info = value; }
	}

	protected virtual void Awake()
	{
	}

	public float VariableForMagic(MagicVariables magic)
	{
		if (info == null)
		{
			return 0f;
		}
		return info.GetVariable(magic);
	}
}
