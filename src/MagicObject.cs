/*
 * Keeps a static registry of every live magic object, adding it in Awake and removing it in
 * OnDestroy, so KillAll can end them all.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class MagicObject : PauseableUpdateBehaviour
{
	[SerializeField]
	private bool _canBeNullified = true;

	private static List<MagicObject> allMagicObjects = new List<MagicObject>();

	protected abstract void OnKilled();

	protected override void Awake()
	{
		base.Awake();
		MagicObject.allMagicObjects.Add(this);
	}

	protected override void OnDestroy()
	{
		MagicObject.allMagicObjects.Remove(this);
		base.OnDestroy();
	}

	public static void KillAll(bool soft = false)
	{
		// A copy is iterated so that removals during OnKilled leave the loop intact.
		List<MagicObject> list = new List<MagicObject>(MagicObject.allMagicObjects);
		foreach (MagicObject current in list)
		{
			// A soft kill spares objects marked not nullifiable.
			if (!soft || current._canBeNullified)
			{
				current.OnKilled();
			}
		}
	}
}
