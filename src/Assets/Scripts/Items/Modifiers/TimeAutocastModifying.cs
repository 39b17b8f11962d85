/*
 * Casts a magic picked at random from the entity on a repeating timer, with each expiry casting
 * only with the configured chance. Awake disables the component and resolves the elements. Enable
 * turns the component on only for the network owner, subscribes pause and unpause to cutscene
 * events and seeds the timer. Fixed updates count down and recast, and Disable and OnDestroy
 * unsubscribe when shouldEnable is set.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("iMagicka/Items/Modifiers/Time autocast")]
public class TimeAutocastModifying : ModifyingBase
{
    [SerializeField]
    private IMagicInfo[] _magics;
    [SerializeField]
    private Elements[] _invocationElements;
    [SerializeField]
    private float _time = 0.5f;
    [SerializeField]
    private float _chance = 0.25f;
    [SerializeField]
    private MagicUtility.TargetData[] _targetingData;
    private IEntity entity;
    private float timer;
    private List<Element> elements;
    private byte attackIdVar;
    private float multiplier = 1f;
    private bool shouldEnable = true;

    private void DoPause()
    {
        base.enabled = false;
    }

    private void DoUnpause()
    {
        // Restores the state chosen in Enable, so an instance that is not the owner stays off
        // after a cutscene.
        base.enabled = this.shouldEnable;
    }

    public override float Enable(IEntity entity, float multiplier)
    {
        this.entity = entity;
        // The first expiry comes after a random 0 to _time seconds and is not divided by the
        // multiplier.
        this.timer = UnityEngine.Random.Range(0.0f, this._time);
        // Instances that are not the owner stay disabled and never subscribe to cutscene events.
        this.shouldEnable = base.enabled = entity.NetworkEntity.IsOwner;
        if (base.enabled)
        {
            Cutscene.OnCutsceneStart += DoPause;
            Cutscene.OnCutsceneEnd += DoUnpause;
        }
        EquipableItem component = this.GetComponent<EquipableItem>();
        if ((UnityEngine.Object)component != (UnityEngine.Object)null)
            this.attackIdVar = EquipableItem.ItemTypeToAttackIdVar(component.Type);
        this.multiplier = multiplier;
        return 0.0f;
    }

    public override void Disable()
    {
        base.enabled = false;
        if (!this.shouldEnable)
            return;
        Cutscene.OnCutsceneStart -= DoPause;
        Cutscene.OnCutsceneEnd -= DoUnpause;
    }

    protected override void OnDestroy()
    {
        if (this.shouldEnable)
        {
            Cutscene.OnCutsceneStart -= DoPause;
            Cutscene.OnCutsceneEnd -= DoUnpause;
        }
        base.OnDestroy();
    }

    private void DoCast()
    {
        // The timer has already been reset by this point, so a failed roll simply waits for the
        // next expiry. With the default chance of 0.25, about one expiry in four casts.
        if ((double)UnityEngine.Random.value > (double)this._chance)
            return;
        
        WorldPosition position = MagicUtility.CalculateMagicTarget(_targetingData);
        // The integer Range excludes its upper bound, so each magic is equally likely to be
        // picked.
        int index = UnityEngine.Random.Range(0, _magics.Length);
        IMagic magicForInfo = Services.LogicData.Magics.GetMagicForInfo(_magics[index]);
        IMagic.QuickInvokationData invokationData = IMagic.MakeQuickInvokation(this.entity, (UnityEngine.Vector3)position, this.elements);
        invokationData.attackIdVar = this.attackIdVar;
        magicForInfo.QuickInvoke(invokationData);
        magicForInfo.ShowInfo(null, (UnityEngine.Vector3)this.entity.Position, false);
    }

    protected override void Awake()
    {
        base.Awake();
        base.enabled = false;
        // The elements are resolved once here, before Enable, and are not rebuilt later.
        this.elements = new List<Element>(_invocationElements.Length);
        foreach (Elements elementType in _invocationElements)
            this.elements.Add(Services.LogicData.Elements.GetElementForType(elementType));
    }

    protected override void DoFixedUpdate()
    {
        // While the entity is dead or the level has ended, the timer is frozen instead of counting
        // down.
        if (this.entity.IsDead || Services.LevelManager.HasEnded)
            return;
        this.timer -= Time.deltaTime;
        if ((double)this.timer > 0.0)
            return;
        // Later intervals shrink as the multiplier grows. For example, _time 0.5 with multiplier 2
        // gives 0.25 seconds between expiries.
        this.timer = this._time / this.multiplier;
        this.DoCast();
    }
}
