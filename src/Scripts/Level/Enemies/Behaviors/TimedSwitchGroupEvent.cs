/*
 * Steps the owner through the configured groups in order, holding each for its own delay and
 * wrapping back to the first. Init starts the first switch's timer without changing the group.
 * Once CanUse reports that the timer has passed, Enable moves to the next switch, sets its group
 * and restarts the timer.
 */
using UnityEngine;

/// <summary>
/// Switch to group x after time y
/// </summary>
[AddComponentMenu("iMagicka/Enemy Behaviors/Events/Switch group on time")]
public class TimedSwitchGroupEvent : EnemyEventBase
{
    #region Public
    [System.Serializable]
    public class GroupSwitch
    {
        #region  Properties
        public int Group { get { return _group; } }
        public float Time { get { return _timeBeforeSwitch; } }
        #endregion

        #region Private
        [SerializeField]
        private int _group;
        [SerializeField]
        private float _timeBeforeSwitch = 2f;
        #endregion

    }
    #endregion

    #region Private
    [SerializeField]
    private GroupSwitch[] _switches;
    private GroupSwitch currentSwitch;

    private BehaviorableBase owner;
    private float endTime;

    private void EnableNewSwitch()
    {
        // Finds the entry after currentSwitch. With switches A (2s) and B (3s) and A current,
        // index becomes 1 and B runs next. Past the last entry, or when currentSwitch is not
        // found, the index falls back to 0.
        int index = 0;
        for (int i = 0; i < _switches.Length; i++)
        {
            if (_switches[i] == currentSwitch)
            {
                index = i + 1;
                break;
            }
        }

        if (index >= _switches.Length)
            index = 0;

        currentSwitch = _switches[index];
        owner.CurrentGroup = currentSwitch.Group;

        endTime = owner.CurrentTime + currentSwitch.Time;
    }
    #endregion

    #region EnemyEventBase methods
    public override void Init(BehaviorableBase owner)
    {
        base.Init(owner);
        this.owner = owner;

        this.currentSwitch = _switches[0];
        this.endTime = owner.CurrentTime + currentSwitch.Time;
    }

    public override bool CanUse { get { return owner.CurrentTime - endTime > 0; } }

    /// <summary>
    /// Enables this event.
    /// </summary>
    public override void Enable()
    {
        EnableNewSwitch();
    }

    #endregion
}
