/*
 * Shows one modal message with an optional link, animating it in and out and reporting when the
 * closing animation ends. ShowMessage plays the window's animation forward and registers
 * GUI_OkClicked as the priority back action. The OK click or the back key then plays the animation
 * in reverse and fires the caller's onDone. The isActive and showing flags tell the two animation
 * ends apart, so OnAnimationDone fires only after the reverse, when a queue can show its next
 * message.
 */
using UnityEngine;

public class MessageGui : MonoBehaviour
{
    public delegate void OnDoneFunc();
	
    [SerializeField]
    UILabel _text;
	
	[SerializeField]
	GameObject _linkRoot;
	
	[SerializeField]
	UILabel _linkText;
	
    public OnDoneFunc OnAnimationDone { get; set; }
	
    OnDoneFunc onDone = null;
	string linkUrl = null;

    bool isActive = false;
    bool showing = false;
	
	public void ShowMessage(string msg, OnDoneFunc onDone = null)
    {
        isActive = true;
        showing = true;
		
        _text.text = msg;
		
        this.onDone = onDone;
        ActiveAnimation anim = ActiveAnimation.Play(animation, animation.clip.name, AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);
        // ActiveAnimation calls this method by name when playback finishes, both here and after
        // the reverse in GUI_OkClicked.
        anim.callWhenFinished = "Animation_Done";
		
		NGUITools.SetActive(_linkRoot, false);
		linkUrl = null;
		
		Services.PushPriorityBackAction(GUI_OkClicked);
    }
	
	public void ShowMessage(string msg, string linkText, string linkUrl, OnDoneFunc onDone = null)
	{
		// The plain overload runs first because it hides the link row and clears linkUrl; the link
		// is re-enabled only after it.
		ShowMessage(msg, onDone);
		NGUITools.SetActive(_linkRoot, true);
		_linkText.text = linkText;
		this.linkUrl = linkUrl;
	}
	
	void OnDestroy()
	{
		Services.PopBackAction(GUI_OkClicked);
	}

    public bool Active
    {
        get { return isActive; }
    }
	
	void Animation_Done()
	{
		// The forward play also ends here, but showing is still true then, so the window stays
		// active until it is closed.
		if (!showing)
		{
	        isActive = false;
			if (OnAnimationDone != null) OnAnimationDone();
		}
	}

	void GUI_OkClicked()
	{
		Services.PopBackAction(GUI_OkClicked);
		showing = false;
        ActiveAnimation anim = ActiveAnimation.Play(animation, animation.clip.name, AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterReverse);
        anim.callWhenFinished = "Animation_Done";

		if (onDone != null)
		{
			// onDone is cleared before the call so that a callback showing another message keeps
			// that message's callback. isActive is still true at this point, so a message queued
			// from the callback waits for the close to finish.
			OnDoneFunc f = onDone;
			onDone = null;
			f();
		}
	}
	
	void GUI_LinkClicked()
	{
		if (linkUrl != null)
		{
			Application.OpenURL(linkUrl);	
		}
	}
	
	void Start()
    {
        // If ShowMessage ran before Start, the window stays visible; otherwise it starts hidden.
        if (!isActive)
        {
            NGUITools.SetActive(gameObject, false);
        }
    }
}
