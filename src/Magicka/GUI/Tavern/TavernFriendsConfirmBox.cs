/*
 * Asks the player whether to add a buddy to friends or to the blacklist. Activate shows the box
 * with its intro clip and the buddy's nick. Either button raises its event before starting the
 * outro. The outro disables the object when it ends, while Hide turns the object off at once with
 * no animation.
 */
using MagickaServer.Client.Interfaces;
using UnityEngine;

public class TavernFriendsConfirmBox : MonoBehaviour
{

    public delegate void VoidFunc();

    #region Inspector variables

    [SerializeField]
    AnimationClip _introAnim = null;

    [SerializeField]
    AnimationClip _outroAnim = null;

    [SerializeField]
    ConfigText _text = null;
    #endregion

    #region Public events
    /// <summary>
    /// Event for when the 'Add to friends' button is selected.
    /// </summary>
    public event VoidFunc OnClickedFriends;
    /// <summary>
    /// Event for when the 'Add to blacklist' button is selected.
    /// </summary>
    public event VoidFunc OnClickedBlacklist;
    #endregion

    #region Private methods
    /// <summary>
    /// Subscribers run while the box is still open, because the outro starts only after they
    /// return.
    /// </summary>
    void GUI_ClickedAddToFriends()
    {
        if (OnClickedFriends != null)
            OnClickedFriends();

        Deactivate();
    }

    void GUI_ClickedAddToBlacklist()
    {
        if (OnClickedBlacklist != null)
            OnClickedBlacklist();

        Deactivate();
    }
    #endregion

    #region Public methods
    public void Activate(IBuddy info)
    {
        // EnableThenPlay turns the object on before playing. DoNotDisable keeps it visible after
        // the intro ends.
        ActiveAnimation.Play(animation, _introAnim.name, AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);

        _text.RealString = info.Nick;

        // Samples the animation at once, so the box takes the intro's starting pose before it is
        // next drawn.
        animation.Sample();
    }

    public void Hide()
    {
        NGUITools.SetActive(gameObject, false);
    }

    public void Deactivate()
    {
        // DisableAfterForward turns the object off once the outro has finished playing forward.
        ActiveAnimation.Play(animation, _outroAnim.name, AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterForward);
    }
    #endregion
}
