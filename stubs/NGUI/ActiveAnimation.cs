// Stand-in for the NGUI toolkit: ActiveAnimation plays a window clip, which ends at once (no art), then calls back.
using System;
using UnityEngine;

public class ActiveAnimation : MonoBehaviour
{
    // Message sent to the animation's object when the clip has finished.
    public string callWhenFinished;

    private Animation mAnim;
    private int mDirection = 1;   // 1 forward, -1 reverse
    private int mDisable;         // direction after which the object is switched off; 0 = never
    private bool mRunning;

    // The AnimationOrTween enums (Direction, EnableCondition, DisableCondition) are the game's own; they are taken
    // by value: Reverse/Toggle/Forward = -1/0/1, DoNothing/EnableThenPlay = 0/1, DisableAfterReverse/DoNotDisable/DisableAfterForward = -1/0/1.
    public static ActiveAnimation Play<TDirection, TEnable, TDisable>(Animation anim, string clipName,
        TDirection playDirection, TEnable enableBeforePlay, TDisable disableCondition)
        where TDirection : struct, Enum where TEnable : struct, Enum where TDisable : struct, Enum
    {
        if (anim == null) return null;
        GameObject go = anim.gameObject;
        if (Convert.ToInt32(enableBeforePlay) == 1 && !go.activeInHierarchy) NGUITools.SetActive(go, true);
        ActiveAnimation aa = go.GetComponent<ActiveAnimation>();
        if (aa == null) aa = go.AddComponent<ActiveAnimation>();
        int dir = Convert.ToInt32(playDirection);
        aa.mDirection = dir != 0 ? dir : (aa.mAnim != null ? -aa.mDirection : 1);
        aa.mDisable = Convert.ToInt32(disableCondition);
        aa.mAnim = anim;
        aa.callWhenFinished = null;
        aa.mRunning = true;
        aa.enabled = true;
        if (string.IsNullOrEmpty(clipName)) anim.Play(); else anim.Play(clipName);
        return aa;
    }

    // Finishes on the next frame, so callers can set callWhenFinished after Play.
    void Update() { if (mRunning) GoToEnd(); else enabled = false; }

    // Ends the clip now: stops it, calls back, then switches the object off if asked for this direction.
    public void GoToEnd()
    {
        if (!mRunning) return;
        mRunning = false;
        enabled = false;
        if (mAnim != null) mAnim.Stop();
        if (!string.IsNullOrEmpty(callWhenFinished))
            gameObject.SendMessage(callWhenFinished, SendMessageOptions.DontRequireReceiver);
        if (mDisable != 0 && mDisable == mDirection) NGUITools.SetActive(gameObject, false);
    }
}
