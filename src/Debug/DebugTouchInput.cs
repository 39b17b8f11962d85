/*
 * Declares the debug key callback, which receives a key and its pressed state.
 */
using UnityEngine;

public delegate bool DebugInputCallback(KeyCode key, bool pressed);
