/*
 * Ends the tutorial through its owner, which then destroys itself.
 */
using UnityEngine;

[PersistentScriptableObject]
public class TutorialEventEnd : TutorialEvent {
	public override void Fire(TutorialObject owner) {
		owner.EndTutorial();
	}
}
