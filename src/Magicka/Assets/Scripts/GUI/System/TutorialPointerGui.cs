/*
 * Moves an animated pointer that guides tutorial input, playing the second clip for Hold and the
 * first for Tap. It can point at a world position, mapped into GUI space on request, at one
 * element button, or at a sequence of element buttons. For a sequence it subscribes to the level
 * data's OnElementLoad; as elements are added it moves to the next expected button, and hides once
 * the input stack differs from the sequence or the sequence is complete. DoActivate and Deactivate
 * both clear the sequence and unsubscribe, so only the latest sequence activation listens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TutorialPointerGui : MonoBehaviour 
{
    public enum PointMode
    {
        Tap,
        Hold
    }

    [SerializeField]
    private AnimationClip[] _clips;

    private List<Elements> elementList = null;

	private void DoActivate(PointMode mode)
    {
        NGUITools.SetActive(gameObject, true);

        if (mode == PointMode.Hold)
        {
            // Hold needs _clips to have at least two entries.
            animation.Play(_clips[1].name);
        }
        else
        {
            animation.Play(_clips[0].name);
        }

        elementList = null;
        // Removing a handler that was never added does nothing, so this is harmless on the first
        // activation.
        Services.LevelManager.LevelData.OnElementLoad -= OnElementLoad;
	}

    private static Vector3 WorldToGui(Vector3 P)
    {
        Vector3 p = Services.Camera.UnityCamera.WorldToViewportPoint(P);
        // Maps the world point to the game camera's viewport, then into world space for the UI
        // camera found for layer 10. z is set to that camera's z.
        Camera cam = UICamera.FindCameraForLayer(10).cachedCamera;

        Vector3 x = cam.ViewportToWorldPoint(p);
        x.z = cam.transform.position.z;

        return x;
    }

    private static Vector3 GetPositionForElement(Elements element)
    {
        MagicButtons.ElementButton button = Services.MagicButtons.GetButtonForElement(element);
        Vector3 P = button.Button.transform.position;
        return WorldToGui(P);
    }

    private void OnElementLoad(int id, Elements element, ElementLoadMode mode, Elements opposing)
    {
        if (mode == ElementLoadMode.Add)
        {
            IList<Element> stack = Services.WizardInput.CurrentStack;

            if (stack == null)
            {
                // With no stack, the pointer goes back to the first element of the sequence.
                transform.position = GetPositionForElement(elementList[0]);
            }
            else
            {
                // Take sequence A, B, C. Stack A ends at i 1 with no mismatch, so the pointer
                // moves to B. Stack A, D mismatches at i 1 and hides the pointer. A full stack A,
                // B, C ends at i 3, which hides it because the sequence is done.
                int i = 0;
                bool match = false;
                for (; i < stack.Count; ++i)
                {
                    if (i < elementList.Count)
                    {
                        if (elementList[i] != stack[i].ElementType)
                        {
                            match = true;
                            break;
                        }
                    }
                }

                if (match || i >= elementList.Count)
                {
                    NGUITools.SetActive(gameObject, false);
                }
                else
                {
                    NGUITools.SetActive(gameObject, true);
                    transform.position = GetPositionForElement(elementList[i]);
                }
            }
        }
    }

    public void Activate(Vector3 position, PointMode mode, bool stayInWorld = true)
    {
        DoActivate(mode);
        if (stayInWorld)
        {
            transform.position = position;
        }
        else
        {
            transform.position = WorldToGui(position);
        }
    }

    public void Activate(Elements onElement, PointMode mode)
    {
        DoActivate(mode);

        transform.position = GetPositionForElement(onElement);
    }

    public void Activate(Elements[] elementSequence, PointMode mode)
    {
        DoActivate(mode);

        elementList = new List<Elements>(elementSequence);
        transform.position = GetPositionForElement(elementList[0]);

        // Deactivate or another activation must run to remove this subscription.
        Services.LevelManager.LevelData.OnElementLoad += OnElementLoad;
    }

    public void Deactivate()
    {
        Services.LevelManager.LevelData.OnElementLoad -= OnElementLoad;
        elementList = null;
        animation.Stop();
        NGUITools.SetActive(gameObject, false);
    }
}
