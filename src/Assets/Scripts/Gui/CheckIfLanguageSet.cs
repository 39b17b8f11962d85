/*
 * At startup, creates a loader object and sends the game to the main menu loader if saved game
 * settings load, or to the settings scene if they don't.
 */
using System.IO;

using UnityEngine;

public class CheckIfLanguageSet : MonoBehaviour
{
    private void Start()
    {
        GameObject go = new GameObject("NextLevelLoader");
        NextLevelLoader nextLevel = go.AddComponent<NextLevelLoader>();
        string settingsPath = Path.Combine(Application.persistentDataPath, "GameSettings");
        GameSettings gameSettings = new GameSettings(settingsPath);
        if (gameSettings.Load())
        {
            nextLevel.StartLoad("LoadMainMenu");
        }
        else
        {
            nextLevel.StartLoad("GameSettings");
        }
    }
}
