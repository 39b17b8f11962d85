/*
 * Shows a numbered chain of dialog messages, fetching the text and voice for keys built from the
 * chain name and an index, and advances when the dialog is clicked. StartDialogChain resets the
 * index and shows the first message, and each click either moves on or, on the last message, stops
 * the voice and calls the end callback. Only the server or a single-player game can click through;
 * other peers hide both buttons and can be moved with ForceState, whose index State exposes.
 * FixedUpdate switches to the idle animations once the voice stops.
 */
using System.Collections.Generic;

[UnityEngine.RequireComponent(typeof(UnityEngine.Animation))] 
public class CutsceneDialog : UnityEngine.MonoBehaviour
{
    [UnityEngine.SerializeField]
    private UILabel _label;
    [UnityEngine.SerializeField]
    private UISprite _nextButton;
    [UnityEngine.SerializeField]
    private UISprite _endButton;

    private string dialogChain;

    private bool atEnd;
    private bool voiceDone;

    private int nextMessageIndex;

    public int State { get { return nextMessageIndex; } }

    public delegate void OnEndFunc();
    private OnEndFunc onEnd;

    public void StartDialogChain(OnEndFunc onEnd, string dialogChain)
    {
        this.onEnd = onEnd;
        this.dialogChain = dialogChain;

        animation.Play("Start");
        animation.Play("PreIdle", UnityEngine.AnimationPlayMode.Queue);

        nextMessageIndex = 0;
        ShowMessage();
    }

    public void ForceState(int state)
    {
        nextMessageIndex = state;
        ShowMessage();
    }

    public void End()
    {
        Services.SoundManager.StopCutsceneVoice();
    }

    private void ShowMessage()
    {
        // Keys are the chain name plus the index in the data culture: chain "intro" at index 0
        // uses "intro0".
        string message = dialogChain + nextMessageIndex.ToString(Services.DataCulture);

        _label.text = Services.TextFetcher.Fetch(message);

        string nextMessage = dialogChain + (nextMessageIndex + 1).ToString(Services.DataCulture);

        // The last message is detected by the next key being missing: if "intro1" has no text,
        // "intro0" shows the end button.
        atEnd = !Services.TextFetcher.Exists(nextMessage);

        if (atEnd)
        {
            _nextButton.gameObject.active = false;
            _endButton.gameObject.active = true;
        }
        else
        {
            _nextButton.gameObject.active = true;
            _endButton.gameObject.active = false;
        }

        // Peers that are neither server nor single player see no buttons, matching GUI_Click
        // ignoring their clicks.
        if (!Services.NetworkManager.IsServerOrSingle)
        {
            _nextButton.gameObject.active = false;
            _endButton.gameObject.active = false;
        }

        Services.SoundManager.PlayCutsceneVoice(message);
        // Clearing voiceDone lets FixedUpdate play the VoiceDone animation again once this new
        // line's voice ends.
        voiceDone = false;

        // If the previous line had already reached its idle animations, the dialog returns to
        // PreIdle for the new voice.
        if (animation.IsPlaying("VoiceDone") || animation.IsPlaying("Idle"))
        {
            animation.Play("PreIdle");
        }
    }

    private void GUI_Click()
    {
        if (Services.NetworkManager.IsServerOrSingle)
        {
            if (atEnd)
            {
                Services.SoundManager.StopCutsceneVoice();

                if (onEnd != null)
                {
                    onEnd();
                }
            }
            else
            {
                // Advances by one; this branch is reached only when the next key exists.
                nextMessageIndex += 1;
                ShowMessage();
            }
        }
    }

    private void FixedUpdate()
    {
        // voiceDone makes this fire once per message instead of on every fixed update while no
        // voice is playing.
        if (!voiceDone && !Services.SoundManager.CutsceneVoicePlaying)
        {
            voiceDone = true;
            animation.Play("VoiceDone");
            animation.Play("Idle", UnityEngine.AnimationPlayMode.Queue);
        }
    }
}
