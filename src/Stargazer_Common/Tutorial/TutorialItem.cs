/*
 * One tutorial page, linked to the next and previous pages. Its text id is the asset name, and its
 * title id adds "_title", so "intro" gives "intro_title". Activating the page fires each show
 * event in order.
 */
using UnityEngine;

[PersistentScriptableObject]
public class TutorialItem : ScriptableObject {
	[SerializeField]
	private TutorialItem _next;
	[SerializeField]
	private TutorialItem _previous;

	[SerializeField]
	private TutorialEvent[] _onShow;

	public string Title {
		get { return name + "_title"; }
	}

	public string Text {
		get { return name; }
	}

	public TutorialItem Next {
		get { return _next; }
	}

	public TutorialItem Previous {
		get { return _previous; }
	}

	public void Activate(TutorialObject owner) {
		foreach (TutorialEvent evnt in _onShow) {
			evnt.Fire(owner);
		}
	}
}
