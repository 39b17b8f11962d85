/*
 * Manages holder slots that icons fill in order, and a panel shown or hidden by playing one
 * animation forward or in reverse. Show enables the holders, the back collider and any shared
 * chat's lobby state before playing forward. Hide disables the back collider at once and plays in
 * reverse, leaving the holders on until AnimDone switches them off. OnActivate reports each show
 * and hide to listeners.
 */
using System;
using UnityEngine;

public class IconHolderGui : MonoBehaviour
{
    public delegate void OnActivateFunc(bool activate);
    public event OnActivateFunc OnActivate;

    [SerializeField]
    private Transform[] _holders;

    [SerializeField]
    private Animation _anim;

    [SerializeField]
    private AnimationClip _clip;

    /// <summary>
    /// Next slot for AddIcon; it only ever increases.
    /// </summary>
    private int currentIndex;

    [SerializeField]
    private GameObject _backColliderRoot;

    /// <summary>
    /// True from Show until Hide; AnimDone reads it so a Show during the reverse animation keeps
    /// the holders on.
    /// </summary>
    private bool isActive = false;

    private WorldChatGui sharedChat;

    public void SetChat(WorldChatGui chat)
    {
        sharedChat = chat;
    }

    private void ActivateHolders(bool active)
    {
        foreach (Transform t in _holders)
            NGUITools.SetActive(t.gameObject, active);

        isActive = active;

        if (_backColliderRoot != null)
            NGUITools.SetActive(_backColliderRoot, active);

        if (sharedChat != null)
        {
            // The shared chat is told the lobby is up or down and has its input switched on or off
            // along with the holders.
            sharedChat.HasLobbyUp = active;
            sharedChat.EnableInput(active);
        }
    }

    private void AnimDone()
    {
        if (!isActive)
            ActivateHolders(false);
    }

   

    private void GUI_Play()
    {
        if (!isActive)
        {
            Show();
        }
        else
        {
            Hide();
        }
    }

    public void Show()
    {
        ActivateHolders(true);
        ActiveAnimation.Play(_anim, _clip.name, AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);
        if (OnActivate != null)
            OnActivate(true);
    }

    public void Hide()
    {
        if(_backColliderRoot != null)
            NGUITools.SetActive(_backColliderRoot,false);

        isActive = false;

        ActiveAnimation anim = ActiveAnimation.Play(_anim, _clip.name, AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);
        // AnimDone is named here as a string, so renaming that method stops the holders from being
        // switched off after a hide.
        anim.callWhenFinished = "AnimDone";

        if (OnActivate != null)
            OnActivate(false);
    }

    public void AddIcon(Transform obj)
    {
        // A null icon still uses up a slot, leaving that holder empty.
        if(obj == null)
        {
            currentIndex++;
            return;
        }
        // Each call takes the next holder in order; adding more icons than _holders.Length indexes
        // past the array.
        Transform holder = _holders[currentIndex++];
        obj.position = holder.position;
        // The icon is moved before parenting, so it sits at the holder's position and keeps that
        // world position once parented.
        obj.parent = holder;
    }

    private void Start()
    {
        // Starting hidden also tells any chat set before Start that the lobby is down.
        ActivateHolders(false);

        if(_backColliderRoot != null)
            NGUITools.SetActive(_backColliderRoot,false);
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.green;
        foreach (Transform t in _holders)
            Gizmos.DrawWireCube(t.position, Vector3.one * 0.5f);
    }
}
