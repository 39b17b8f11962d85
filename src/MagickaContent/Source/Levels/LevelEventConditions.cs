/*
 * Condition components and their container. A condition is true when all of its child conditions
 * hold and its own check passes, with _invert applied. Event objects collect the conditions on
 * their direct children through LevelEventConditionOwner, which they fetch or add with
 * GetOrCreate.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class LevelEventConditionBase : MonoBehaviour
{
    [SerializeField]
    private bool _invert;

    /// <summary>
    /// Holds every condition component on each direct child, so conditions nest by hierarchy.
    /// </summary>
    private List<LevelEventConditionBase> conditions = new List<LevelEventConditionBase>();

    private void Awake()
    {
        for (int i = 0; i < transform.GetChildCount(); i++)
        {
            LevelEventConditionBase[] bases = transform.GetChild(i).GetComponents<LevelEventConditionBase>();
            if (bases != null)
            {
                foreach (LevelEventConditionBase b in bases)
                    conditions.Add(b);
            }
        }
    }

    protected abstract bool CheckIsTrue { get; }

    public bool IsTrue
    {
        get
        {
            foreach (LevelEventConditionBase c in conditions)
            {
                // A failing child returns _invert itself, so an inverted condition with a false
                // child is true.
                if (!c.IsTrue)
                    return _invert;
            }
            // XOR applies the inversion: _invert true with CheckIsTrue false gives true.
            return _invert ^ CheckIsTrue;
        }
    }
}

public class LevelEventConditionOwner : MonoBehaviour
{
    private List<LevelEventConditionBase> conditions = new List<LevelEventConditionBase>();

    private void Awake()
    {
        for (int i = 0; i < transform.GetChildCount(); i++)
        {
            LevelEventConditionBase[] bases = transform.GetChild(i).GetComponents<LevelEventConditionBase>();
            if (bases != null)
            {
                foreach (LevelEventConditionBase b in bases)
                    conditions.Add(b);
            }
        }
    }

    public bool IsTrue
    {
        get
        {
            foreach (LevelEventConditionBase c in conditions)
            {
                if (!c.IsTrue)
                    return false;
            }
            // With no child conditions, the owner always holds.
            return true;
        }
    }

    public static LevelEventConditionOwner GetOrCreate(GameObject obj)
    {
        LevelEventConditionOwner cond = obj.GetComponent<LevelEventConditionOwner>();
        if (cond == null)
            cond = obj.AddComponent<LevelEventConditionOwner>();
        return cond;
    }
}
