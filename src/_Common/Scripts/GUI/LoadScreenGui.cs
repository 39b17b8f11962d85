/*
 * Shows and hides a loading screen, optionally through in and out animation clips. It reports
 * completion through OnAnimationDone, with true after showing and false after hiding. Callbacks
 * that follow an animation are deferred to Update and wait while a profile cloud job is in
 * progress.
 */
using UnityEngine;

public class LoadScreenGui : MonoBehaviour
{
  public delegate void OnDoneFunc(bool playedIn);
  public OnDoneFunc OnAnimationDone { get; set; }

  [SerializeField]
  private bool _animate;
  [SerializeField]
  private AnimationClip _inClip;
  [SerializeField]
  private AnimationClip _outClip;

  private bool isActive;
  private bool showing;

  /// <summary>
  /// Remembers whether the last Activate skipped the animation, so the parameterless Deactivate
  /// does the same.
  /// </summary>
  private bool wasForced;

  private bool sendCallback;

  public bool Active { get { return isActive; } }

  public void Activate(bool forceNoAnim = false)
  {
    showing = true;
    isActive = true;

    wasForced = forceNoAnim;

    sendCallback = false;
    // The component stays disabled so that Update runs only after Animation_Done has queued a
    // callback.
    enabled = false;

    if (_animate && !forceNoAnim)
    {
      ActiveAnimation ani = ActiveAnimation.Play(animation, _inClip.name, 
                                                 AnimationOrTween.Direction.Forward, 
                                                 AnimationOrTween.EnableCondition.EnableThenPlay, 
                                                 AnimationOrTween.DisableCondition.DoNotDisable);
      ani.callWhenFinished = "Animation_Done";
    }
    else
    {
      NGUITools.SetActive(gameObject, true);
      if (OnAnimationDone != null)
      {
        OnAnimationDone(true);
      }
    }
  }

  public void Deactivate()
  {
    Deactivate(wasForced);
  }

  public void Deactivate(bool forceNoAnim)
  {
    showing = false;

    if (_animate && !forceNoAnim)
    {
      string clip = _inClip.name;
      AnimationOrTween.Direction direction = AnimationOrTween.Direction.Reverse;
      AnimationOrTween.DisableCondition disable = AnimationOrTween.DisableCondition.DisableAfterReverse;

      // Without a distinct out clip, the in clip plays in reverse. Otherwise the out clip plays
      // forward. Either way the object is disabled when the clip ends.
      if (_outClip != null && _outClip != _inClip)
      {
        clip = _outClip.name;
        direction = AnimationOrTween.Direction.Forward;
        disable = AnimationOrTween.DisableCondition.DisableAfterForward;
      }

      ActiveAnimation ani = ActiveAnimation.Play(animation, clip, direction, 
                                                 AnimationOrTween.EnableCondition.EnableThenPlay, 
                                                 disable);
      ani.callWhenFinished = "Animation_Done";
    }
    else
    {
      NGUITools.SetActive(gameObject, false);
      isActive = false;
      if (OnAnimationDone != null) OnAnimationDone(false);
    }
  }

  private void Animation_Done()
  {
    // A finished show animation leaves isActive true, and only a finished hide clears it.
    if (!showing) isActive = false;

    if (OnAnimationDone != null)
    {
      sendCallback = true;
      enabled = true;
    }
  }

  /// <summary>
  /// If Activate has not run before Start, the screen starts hidden.
  /// </summary>
  private void Start()
  {
    if (!showing)
    {
      NGUITools.SetActive(gameObject, false);
      isActive = false;
    }
  }

  private void Update()
  {
    if (sendCallback)
    {
      // Stays enabled and retries each frame until the cloud job finishes.
      if (Services.ProfileClouder.JobInProgress) return;

      sendCallback = false;
      enabled = false;

      if (OnAnimationDone != null) OnAnimationDone(showing);
    }
  }
}
