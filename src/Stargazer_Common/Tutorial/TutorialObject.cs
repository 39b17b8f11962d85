/*
 * Drives a tutorial's on-screen pieces: a text panel, a list panel and a pointing hand. Each is
 * attached under the GUI root from a prefab when first needed and destroyed along with this
 * object. The back button fires a configured raw level event. EndTutorial sends level-cleared
 * stats and destroys this object. BackToBasic loads the basic tutorial scene, but only when one is
 * assigned.
 */
using System;
using UnityEngine;

public class TutorialObject : MonoBehaviour
{
	[SerializeField]
	private TutorialGui _tutorialGuiPrefab;
	[SerializeField]
	private GUIRoot.Anchor _guiAnchor = GUIRoot.Anchor.Top;

	[SerializeField]
	private TutorialListGui _tutorialListPrefab;
	[SerializeField]
	private GUIRoot.Anchor _listAnchor = GUIRoot.Anchor.Left;
	[SerializeField]
	private LevelCounter _listCounter;

	[SerializeField]
	private SceneId _basicTutorial;

	[SerializeField]
	private TutorialPointerGui _pointHandPrefab;

	/// <summary>
	/// Raw event number passed to the level data when the panel's back button is pressed.
	/// </summary>
	[SerializeField]
	private int _backEvent = 3000;

	private TutorialGui tutorialGui;
	private TutorialListGui tutorialListGui;
	private TutorialPointerGui pointingHand = null;

	/// <summary>
	/// Removes the back handler before destroying the panel, so the panel no longer calls into this
	/// object.
	/// </summary>
	private void OnDestroy() {
		if (tutorialGui != null) {
			tutorialGui.OnBack -= OnBack;
			Destroy(tutorialGui.gameObject);
		}
		if (tutorialListGui != null) {
			Destroy(tutorialListGui.gameObject);
		}
		if (pointingHand != null) {
			Destroy(pointingHand.gameObject);
		}
	}

	private void OnBack() {
		Services.LevelManager.LevelData.FireRawEvent(_backEvent);
	}

	public void ShowText(string title, string text) {
		// The panel is created and subscribed only once, so later calls reuse it and OnBack never
		// fires twice.
		if (tutorialGui == null) {
			// Create
			tutorialGui = Services.GuiRoot.AttachPrefab(_tutorialGuiPrefab, _guiAnchor);
			tutorialGui.OnBack += OnBack;
		}

		tutorialGui.Activate(this, title, text);
	}

	public void ShowQuitButton() {
		if (tutorialGui != null) {
			tutorialGui.ShowQuitButton();
		}
	}

    public void ShowBackButton() {
        if (tutorialGui != null) {
            tutorialGui.ShowBackButton();
        }
    }

	public void CancelListUpdate() {
		if (tutorialListGui != null) {
			tutorialListGui.CancelListUpdate();
		}
	}

	public void HideText() {
		if (tutorialGui != null) {
			tutorialGui.Deactivate();
		}
	}

	public void ShowList() {
		// The first call creates the list and activates it with the level counter; later calls
		// only show it again.
		if (tutorialListGui == null) {
			tutorialListGui = Services.GuiRoot.AttachPrefab(_tutorialListPrefab, _listAnchor);
			tutorialListGui.Activate(this, _listCounter);
		} else {
			tutorialListGui.Show();
		}
	}

	public void HideList() {
		tutorialListGui.Hide();
	}

	public void EndTutorial() {
		// Send the stats of the cleared level
		Services.StatsOwner.SendData(new Stats.ClearLevelData(Services.CurrentScene.name, true));

		// Destroying this object runs OnDestroy, which removes every GUI piece created here.
		Destroy(gameObject);
	}

	private TutorialPointerGui TutorialPointer {
		// Because creation happens on first access, calling HidePointer before any ShowPointer
		// creates a hand just to deactivate it.
		get {
			// Lazy creation
			if (pointingHand == null) {
				pointingHand = Services.GuiRoot.AttachPrefab(_pointHandPrefab, GUIRoot.Anchor.Center);
			}
			return pointingHand;
		}
	}

	public void ShowPointer(Vector3 position, bool stayInWorld, TutorialPointerGui.PointMode mode) {
		TutorialPointer.Activate(position, mode, stayInWorld);
	}

	public void ShowPointer(Elements onElement, TutorialPointerGui.PointMode mode) {
		TutorialPointer.Activate(onElement, mode);
	}

	public void ShowPointer(Elements[] elementSequence, TutorialPointerGui.PointMode mode) {
		TutorialPointer.Activate(elementSequence, mode);
	}

	public void HidePointer() {
		TutorialPointer.Deactivate();
	}

	public void BackToBasic() {
		Debug.Log("|TutorialObject.BackToBasic| AllowBasic: " + AllowBasic + ", _basicTutorial: " + _basicTutorial);
		if (AllowBasic) {
			Services.LoadScene(_basicTutorial, true);
		}
	}

	/// <summary>
	/// True only when a basic tutorial scene is assigned; otherwise BackToBasic does nothing but
	/// log.
	/// </summary>
	public bool AllowBasic {
		get { return _basicTutorial != null; }
	}
}
