/*
 * Loads the MainMenu scene asynchronously while spinning a transform by the eased load progress.
 */
using UnityEngine;

public class LoadMainMenu : MonoBehaviour
{
  [SerializeField]
  private Transform _rotator;

  // Use this for initialization
  private System.Collections.IEnumerator Start()
  {
    AsyncOperation loader = Application.LoadLevelAsync("MainMenu");
    float target = 0.0f;

    while (!loader.isDone)
    {
      // Moves target toward progress by a quarter of the gap per second, and full progress is one
      // turn.
      target += (loader.progress - target) * 0.25f * Time.deltaTime;

      Vector3 r = _rotator.localEulerAngles;
      r.z = target * 360f;
      _rotator.localEulerAngles = r;

      yield return null;
    }
  } // Start()
}
