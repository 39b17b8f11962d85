/*
 * Base of the level event listeners: each subclass declares OnFire and checks CanFire before
 * raising it. Conditions are gathered once in Awake, from direct children only, taking the first
 * condition component on each child.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class LevelEventListenerBase : MonoBehaviour
{
    public delegate void FireFunc();
    public abstract event FireFunc OnFire;

    private List<LevelEventConditionBase> conditions = new List<LevelEventConditionBase>();

    /// <summary>
    /// Overrides must call base.Awake; otherwise CanFire sees no conditions and always passes.
    /// </summary>
    protected virtual void Awake()
    {
        for (int i = 0; i < transform.GetChildCount(); i++)
        {
            LevelEventConditionBase b = transform.GetChild(i).GetComponent<LevelEventConditionBase>();
            if (b != null)
                conditions.Add(b);
        }
    }

    public bool CanFire
    {
        get 
        {
            foreach (LevelEventConditionBase condition in conditions)
            {
                if (!condition.IsTrue)
                    return false;
            }
            return true;
        }
    }
}
