using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Turns the touches (or the mouse) and keys of each frame into calls of the bound callbacks. Callbacks are
/// called in order of priority (InputProirity, first to last) and only when one of their layers is the current
/// one; the first callback that returns true takes the input and the later ones don't get it.
/// </summary>
public class InputManager : MonoBehaviour
{
    private class Binding
    {
        public InputCallback callback;
        public DebugInputCallback debugCallback;
        public InputProirity priority;
        public InputLayers layers;
    }

    private static KeyCode[] allKeys;

    private List<Binding> bindings = new List<Binding>();
    private List<Binding> debugBindings = new List<Binding>();
    private List<TouchData> touches = new List<TouchData>();

    private InputLayers currentLayer = InputLayers.All;
    private ScreenPosition touchPosition;
    private bool touchDown;
    private Vector3 lastMousePosition;

    /// <summary>The layers whose callbacks get input now.</summary>
    public InputLayers CurrentLayer
    {
        get { return currentLayer; }
        set { currentLayer = value; }
    }

    /// <summary>Where the (first) touch or the mouse is, or was last.</summary>
    public ScreenPosition TouchPosition
    {
        get { return touchPosition; }
    }

    /// <summary>Whether a finger or the mouse button is down.</summary>
    public bool TouchDown
    {
        get { return touchDown; }
    }

    public void Bind(InputCallback callback, InputProirity priority, InputLayers layers)
    {
        Binding binding = new Binding();
        binding.callback = callback;
        binding.priority = priority;
        binding.layers = layers;
        Insert(bindings, binding);
    }

    public void Unbind(InputCallback callback)
    {
        bindings.RemoveAll(b => b.callback == callback);
    }

    public void BindDebugInput(DebugInputCallback callback, InputProirity priority, InputLayers layers)
    {
        Binding binding = new Binding();
        binding.debugCallback = callback;
        binding.priority = priority;
        binding.layers = layers;
        Insert(debugBindings, binding);
    }

    public void UnbindDebug(DebugInputCallback callback)
    {
        debugBindings.RemoveAll(b => b.debugCallback == callback);
    }

    private static void Insert(List<Binding> list, Binding binding)
    {
        // After the ones of the same priority: the first bound is asked first.
        int i = 0;
        while (i < list.Count && list[i].priority <= binding.priority)
        {
            i++;
        }
        list.Insert(i, binding);
    }

    private void Update()
    {
        ReadTouches();
        if (touches.Count > 0)
        {
            foreach (Binding binding in bindings.ToArray())
            {
                if ((binding.layers & currentLayer) != 0 && bindings.Contains(binding) && binding.callback(touches))
                {
                    break;
                }
            }
        }

        if (debugBindings.Count > 0)
        {
            if (allKeys == null)
            {
                allKeys = ((KeyCode[])Enum.GetValues(typeof(KeyCode))).Distinct().ToArray();
            }
            foreach (KeyCode key in allKeys)
            {
                if (Input.GetKeyDown(key))
                {
                    SendKey(key, true);
                }
                else if (Input.GetKeyUp(key))
                {
                    SendKey(key, false);
                }
            }
        }
    }

    private void SendKey(KeyCode key, bool pressed)
    {
        foreach (Binding binding in debugBindings.ToArray())
        {
            if ((binding.layers & currentLayer) != 0 && debugBindings.Contains(binding) && binding.debugCallback(key, pressed))
            {
                return;
            }
        }
    }

    private void ReadTouches()
    {
        touches.Clear();

        if (Input.touchCount > 0)
        {
            for (int i = 0; i < Input.touchCount; i++)
            {
                Touch touch = Input.GetTouch(i);
                touches.Add(new TouchData(touch.position, touch.deltaTime, touch.phase, touch.fingerId));
            }
            touchPosition = touches[0].Position;
            touchDown = touches[0].Phase != TouchPhase.Ended && touches[0].Phase != TouchPhase.Canceled;
            return;
        }

        Vector3 mouse = Input.mousePosition;
        if (Input.GetMouseButtonDown(0))
        {
            touches.Add(new TouchData(mouse, 0f, TouchPhase.Began));
        }
        else if (Input.GetMouseButtonUp(0))
        {
            touches.Add(new TouchData(mouse, Time.deltaTime, TouchPhase.Ended));
        }
        else if (Input.GetMouseButton(0))
        {
            touches.Add(new TouchData(mouse, Time.deltaTime, mouse != lastMousePosition ? TouchPhase.Moved : TouchPhase.Stationary));
        }
        lastMousePosition = mouse;
        touchPosition = ScreenPosition.FromPixelPosition(mouse);
        touchDown = Input.GetMouseButton(0);
    }
}
