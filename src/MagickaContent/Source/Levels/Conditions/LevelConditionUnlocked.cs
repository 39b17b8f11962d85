/*
 * Condition on profile progress that checks either a list of items or a list of scenes, needing
 * all of them or any one depending on _checkAll. Items come first: when _items has entries, the
 * scenes are never looked at. Scenes are tested either for the Clear flag in the server profile's
 * level state or for being unlocked in the local profile, as chosen by _clearedScene.
 */
using UnityEngine;

[AddComponentMenu("iMagicka/Level/Conditions/Item unlocked")]
public class LevelConditionUnlocked : LevelEventConditionBase
{
    [SerializeField]
    private ItemId[] _items;
    [SerializeField]
    private SceneId[] _scenes;
    [SerializeField]
    private bool _clearedScene = true;
    [SerializeField]
    private bool _checkAll = true;

    protected override bool CheckIsTrue
    {
        get
        {
            // The item list takes precedence; a null or empty array falls through to the scene
            // list.
            if (_items != null && _items.Length > 0)
            {
                if (_checkAll)
                {
                    // foundOne stays false only for an empty loop, which the length check above
                    // already rules out.
                    bool foundOne = false;
                    foreach (ItemId i in _items)
                    {
                        if (!Services.LocalProfile.IsUnlocked(i))
                            return false;
                        foundOne = true;
                    }
                    return foundOne;
                }
                else
                {
                    foreach (ItemId i in _items)
                    {
                        if (Services.LocalProfile.IsUnlocked(i))
                            return true;
                    }
                    return false;
                }
            }
            else if (_scenes != null && _scenes.Length > 0)
            {
                if (_checkAll)
                {
                    bool foundOne = false;
                    foreach (SceneId i in _scenes)
                    {
                        // With _clearedScene the state must carry the Clear bit; otherwise the
                        // local unlock flag is used.
                        if (_clearedScene)
                        {
                            SceneId.ItemState state = Services.ServerProfile.GetLevelState(i);
                            if ((state & SceneId.ItemState.Clear) == 0)
                                return false;
                        }
                        else if (!Services.LocalProfile.IsUnlocked(i))
                            return false;
                        foundOne = true;
                    }
                    return foundOne;
                }
                else
                {
                    // Any-mode: the first qualifying scene returns true; if none qualify, control
                    // falls to the final false.
                    foreach (SceneId i in _scenes)
                    {
                        if (_clearedScene)
                        {
                            SceneId.ItemState state = Services.ServerProfile.GetLevelState(i);
                            if ((state & SceneId.ItemState.Clear) != 0)
                                return true;
                        }
                        else if (Services.LocalProfile.IsUnlocked(i))
                            return true;
                    }
                }
            }
            // Also the result when both lists are null or empty.
            return false;
        }
    }
}
