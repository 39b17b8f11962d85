/*
 * Base type for actions a tutorial item runs on its owner.
 */
using UnityEngine;

public abstract class TutorialEvent : ScriptableObject {
	public abstract void Fire(TutorialObject owner);
}
