using System.Collections;
using UnityEngine;

/// <summary>
/// Loads a scene by name one frame later, so the scene that asked for it gets drawn first.
/// </summary>
public class NextLevelLoader : MonoBehaviour
{
    private string sceneName;

    public void StartLoad(string sceneName)
    {
        this.sceneName = sceneName;
        StartCoroutine(Load());
    }

    private IEnumerator Load()
    {
        yield return null;

        Debug.Log("Loading scene " + sceneName);
        Application.LoadLevel(sceneName);
    }
}
