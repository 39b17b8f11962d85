/*
 * Attaches the main menu GUI prefab at the GUI root's bottom anchor on start and destroys that
 * instance along with this object.
 */
using UnityEngine;

public class MainMenuSpawner : MonoBehaviour
{
	[SerializeField]
	private MainMenuGui _mainMenuGuiPrefab;

	private GameObject gui;

	private void Start()
	{
		gui = Services.GuiRoot.AttachPrefab(_mainMenuGuiPrefab, GUIRoot.Anchor.Bottom).gameObject;
	}

	private void OnDestroy()
	{
		if (gui != null)
		{
			UnityEngine.Object.Destroy(gui);
		}
	}
}
