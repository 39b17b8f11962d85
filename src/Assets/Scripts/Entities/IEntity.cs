/*
 * Provides a placeholder IEntity whose members do nothing or return fixed neutral values: hits are
 * ignored, health reads 0 with a full percentage, position is zero and the optional parts are
 * null. Global lazily creates one GameObject carrying the component and hands back that single
 * instance.
 */
using System;
using UnityEngine;

public class DummyEntity : MonoBehaviour, IEntity
{
    private static DummyEntity global;
    private static GameObject globalObj = null;

    public static DummyEntity Global
    {
        get
        {
            // Unity's overloaded equality also treats a destroyed object as null, so a destroyed
            // holder is rebuilt on the next access.
            if (globalObj == null)
            {
                globalObj = new GameObject("LocalDummyEntity");
                global = globalObj.AddComponent<DummyEntity>();
            }

            return global;
        }
    }

    #region IEntity Members

    public HitResult DoHit(IEntity attacker, HitData data)
    {
        // Both hit methods report Ignored with zero, so nothing lands on the dummy.
        return new HitResult(HitResult.HitMode.Ignored, 0);
    }

    public HitResult TestHit(IEntity attacker, HitData data)
    {
        return new HitResult(HitResult.HitMode.Ignored, 0);
    }

    public void Stop()
    { 
     
    }

    public void ScaleMaxHealth(float scale)
    { 
     
    }

    public float VariableForMagic(MagicVariables magic)
    {
        return 0;
    }

    public float CurrentHealth
    {
        get { return 0; }
    }

    public float CurrentHealthPercent
    {
        // Reports full health even though CurrentHealth is 0.
        get { return 1; }
    }

    public bool IsImmune(Elements element)
    {
        return false;
    }

    public bool IsWeak(Elements element)
    {
        return false;
    }

    public void UpdateEquips()
    { 
     
    }

    public EntityType Type
    {
        get { return EntityType.Dummy; }
    }

    public EntitySubType SubType
    {
        get { return EntitySubType.None; }
    }

    public WorldPosition Position
    {
        get { return WorldPosition.Zero; }
    }

    public void SetPosition(WorldPosition pos)
    { 
     
    }

    public GameObject GameObject
    {
        // Returns the shared holder object, not necessarily the GameObject this component sits on.
        get { return globalObj; }
    }

    public bool IsOnGround
    {
        get { return true; }
    }

    public bool IsDead
    {
        get { return false; }
    }

    public BaseEffectParams EffectData
    {
        // Builds a fresh params object on every read.
        get { return new BaseEffectParams(); }
    }

    public ICaster Caster
    {
        get { return null; }
    }

    public IGrabbable Grabbable
    {
        get { return null; }
    }

    public NetworkEntity NetworkEntity
    {
        get { return NetworkEntity.Dummy; }
    }

    public ILogicModifier LogicModifier
    {
        get { return DefaultLogicModifier.Global; }
    }

    public BaseGraphics Graphics
    {
        get { return null; }
    }

    #endregion
}
