/*
 * ORs the configured elements into one mask and activates them together in the current level data;
 * does nothing when no level is loaded.
 */
using UnityEngine;

[PersistentScriptableObject]
public class TutorialEventActivateElement : TutorialEvent {
	[SerializeField]
	private Elements[] _elements;

	public override void Fire(TutorialObject owner) {
		LevelData levelData = Services.LevelManager.LevelData;
		if (levelData != null) {
			Elements activateMask = Elements.None;
			foreach (Elements element in _elements) {
				activateMask |= element;
			}
			levelData.ActivateElement(activateMask, LevelData.ElementActivateMode.Activate);
		}
	}
}
