using UnityEngine;

using System.Collections.Generic;

/// <summary>
/// Casts a spell at the enemy's own position.
/// </summary>
[AddComponentMenu("iMagicka/Enemy Behaviors/Self Cast")]
public class SelfCastAction : EnemyActionBase
{
    #region Private
    [SerializeField]
    private IMagicInfo _selfCastSpell;
    [SerializeField]
    private Elements[] _elements;

    private IEntity entity;
    private Positionable positionable;
    private StatusableBase statusable;

    private IMagic currentMagic;
    private IMagic.InvokationData currentInvokation;
    #endregion

    #region MonoBehaviour methods
    void Awake()
    {
        positionable = GetComponent<Positionable>();
        statusable = GetComponent<StatusableBase>();
    }
    #endregion

    #region EnemyActionBase methods
    public override void Enable(BehaviorableBase owner)
    {
        this.entity = owner.Entity;
    }

    /// <summary>
    /// Starts casting the spell at the enemy's own position.
    /// </summary>
    protected override void DoStartAction()
    {
        ElementOwner elements = Services.LogicData.Elements;

        List<Element> fireElements = new List<Element>(_elements.Length);
        foreach (var e in _elements)
            fireElements.Add(elements.GetElementForType(e));

        currentMagic = Services.LogicData.Magics.GetMagicForInfo(_selfCastSpell);

        // Start casting
        currentInvokation = currentMagic.Invoke(entity, positionable.Position, fireElements);

        if (currentInvokation.mode == MagicContinueMode.DoNotContinue || currentInvokation.mode == MagicContinueMode.Succeeded)
        {// Finished already
            currentMagic = null;
        }
    }

    protected override void DoStop(bool forced)
    {
        if (currentMagic != null)
        {
            if (forced)
            {
                currentMagic.Cancel(entity, currentInvokation);
            }
            else
            {
                currentMagic.Stop(entity, currentInvokation);
            }
        }
    }

    public override bool UpdateAction(float time)
    {
        if (currentMagic == null)
        {
            return false;
        }

        currentInvokation.dt = Time.deltaTime;

        return currentMagic.Update(entity, positionable.Position, currentInvokation);
    }

    /// <summary>
    /// Gets a value indicating whether this action should override the currently executed action.<br/>
    /// Note that this refers to whether the heartbeat wants to replace the current action; in some special cases the action may not be the heartbeat for who ever owns it.
    /// </summary>
    /// <value>
    /// <c>true</c> if this action should override the currently executed action; otherwise, <c>false</c>.
    /// </value>
    public override bool ShouldOverride
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Gets a value indicating that this action can be run and interrupt another action of the same priority.
    /// </summary>
    /// <value>
    /// <c>true</c> if this action can be enabled; otherwise, <c>false</c>.
    /// </value>
    public override bool CanEnable
    {
        get
        {
            if (statusable != null)
            {
                ElementOwner elements = Services.LogicData.Elements;
                foreach (var e in _elements)
                {
                    Element element = elements.GetElementForType(e);

                    if (element.HasDanger && statusable.HasStatus(element.DangerType))
                        return false;
                }
            }

            return true;
        }
    }
    #endregion
}
