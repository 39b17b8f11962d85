/*
 * Declares the contracts for game objects: entities that can be hit and moved, casters, grabbable
 * bodies, the level manager, per-entity logic modifiers, resource pools, sounds, walk paths and
 * wizards. IEntity is the hub: it exposes its Caster, Grabbable, LogicModifier, NetworkEntity and
 * Graphics, so callers reach each sub-contract through an entity. IWizard extends IEntity with
 * movement, casting and death events. Pooled types and their pools are tied together through a
 * self-referencing generic constraint.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IAnimationControlledData
{
    Animation Animation { get; }

    void Sample(AnimationClip clip, float t);

    void SampleNormalized(AnimationClip clip, float normalizedT);
}

public interface ICameraMovementTarget
{
    Vector2 WizardTarget { get; }

    float CameraTarget { get; }

    bool DirectCameraControl { get; }

    bool IsDone { get; }

    void EncounterMovementDone();
}

public interface ICaster
{
    /// <summary>
    /// The mode value defaults to 0 when a caller omits it. StartCast, IWizard.PrepareToCast and
    /// IWizard.StopCast follow the same pattern.
    /// </summary>
    void QuickCast(int mode = 0);

    void StartCast(int mode = 0);

    void StopCast();

    void TurnTo(float direction);

    Vector3 CastPosition { get; }
}

public interface IEntity
{
    HitResult DoHit(IEntity attacker, HitData data);

    /// <summary>
    /// Takes the same attacker and hit data as DoHit and returns the same HitResult type.
    /// </summary>
    HitResult TestHit(IEntity attacker, HitData data);

    void Stop();

    void ScaleMaxHealth(float scale);

    float VariableForMagic(MagicVariables magic);

    float CurrentHealth { get; }

    float CurrentHealthPercent { get; }

    bool IsImmune(Elements element);

    bool IsWeak(Elements element);

    void UpdateEquips();

    EntityType Type { get; }

    EntitySubType SubType { get; }

    WorldPosition Position { get; }

    void SetPosition(WorldPosition pos);

    GameObject GameObject { get; }

    bool IsOnGround { get; }

    bool IsDead { get; }

    BaseEffectParams EffectData { get; }

    ICaster Caster { get; }

    IGrabbable Grabbable { get; }

    NetworkEntity NetworkEntity { get; }

    ILogicModifier LogicModifier { get; }

    BaseGraphics Graphics { get; }
}

public interface IGrabSpellData : IAnimationControlledData
{
    float SlamDamage { get; }

    float SlamExplosionDamage { get; }

    bool SlamKnockdown { get; }
}

public interface IGrabbable
{
    bool IsOnGround { get; }

    bool IsGrabbed { get; }

    Vector2 Velocity { get; }

    WorldPosition WorldPosition { get; }

    Vector3 RawPosition { get; }

    GameObject EffectObject { get; }

    bool TryGrab(Ray clickRay);

    bool UpdateGrab(Ray newRay);

    void ReleaseGrab();
}

public interface ILevelManager
{
    Rect LevelBounds { get; }

    LevelData LevelData { get; }

    void PushBounds(float min, float max);

    void PopBounds();

    void DisableBounds(bool disable);

    IWalkPath GetMovementPath(WorldPosition currentPosition, WorldPosition targetPosition);

    void EndLevel();

    void SendLevelEnd();

    void UpdateLevelScore(int amount, LevelData.ScoreSetMode mode);

    bool HasEnded { get; }
}

public interface ILogicModifier
{
    object MagicModifier(IMagicInfo magic, MagicModifierType type, List<Element> optionalElements);

    float StatusModifier(StatusConditions status, StatusModifierType type);

    float ElementDamageModifier(Elements element);

    float ElementResistanceModifier(Elements element);

    float MoveSpeedModifier();

    float PushbackModifier();

    float TotalDamagePercentModifier();

    float TotalDamageAbsoluteModifier();

    float TotalResistanceModifier();

    float DamageDistanceModifier(Vector3 P);

    Vector3 CurrentDamagePosition();

    float EntityTypeDamageModifier(IEntity entity);

    /// <summary>
    /// When opposing is omitted it is Elements.None (0), so the value carries no opposing element.
    /// </summary>
    void LoadElementHook(Element element, ElementLoadMode mode, Elements opposing = Elements.None);

    void CastMagicHook(IMagicInfo magic, List<Element> elements);

    void OnDamageHook(IEntity attacker, HitData hitData);

    OnDeathModifierResult OnDeathHook(IEntity attacker, HitData hitData);

    void OnKilledEntityHook(IEntity entity, KillableBase.DeathInfo deathInfo);

    bool OnMoveHook(WorldPosition target, bool priorityMove);

    bool PreventElementDanger(Elements element);

    bool PreventStatus(StatusConditions status);

    float ItemPersistenceChance();

    StatusConditions InflictStatusOnAttack();

    ResultPreventionMode PreventLevelResults();

    Elements WeaknessModifier(WeaknessModifierMode mode);
}

public interface IRagdollGrabPoint
{
    WorldPosition Position { get; set; }

    bool Holding { get; }

    void Drop();
}

/// <summary>
/// The constraint makes each pooled type name itself as the type argument, for example class X :
/// IResourcePoolItem&lt;X&gt;. As a result, OwningPool and CreateItem work with the concrete item
/// type without casts.
/// </summary>
public interface IResourcePoolItem<TPooledType> where TPooledType : class, IResourcePoolItem<TPooledType>
{
    /// <summary>
    /// This property is set-only: a pool can register itself on an item, but callers cannot read
    /// the pool back through this interface.
    /// </summary>
    IResourcePool<TPooledType> OwningPool { set; }

    int CurrentPriority { get; set; }

    void Activate();

    void Deactivate();

    void Reuse();
}

public interface IResourcePool<TPooledType>
{
    int FreeItems { get; }

    int ItemsInUse { get; }

    int Capacity { get; }

    /// <summary>
    /// Priority defaults to 0 and corresponds to the item's CurrentPriority.
    /// </summary>
    TPooledType CreateItem(int priority = 0);

    void ItemDestroyed(TPooledType item);
}

public interface ISound
{
    void Play();

    void PlayQueued(ISound otherSound);

    void Pause();

    void Stop();

    void SetPosition(Vector3 pos);

    float Volume { get; set; }

    float Pitch { get; set; }

    float CurrentTime { get; }

    float ClipLength { get; }

    bool FreeSource(AudioSource src, bool forced);
}

public interface IWalkPath
{
    int Count { get; }

    WorldPosition Start { get; }

    WorldPosition End { get; }

    float Length { get; }

    WorldPosition GetPosition(float distanceFromStart);

    WorldPosition GetWaypoint(int index);
}

public interface IWizard : IEntity
{
    /// <summary>
    /// The handlers receive the wizard as their first argument through WizardVoidFunc and
    /// WizardBoolFunc, so one handler can serve several wizards.
    /// </summary>
    event WizardVoidFunc OnDie;

    event WizardBoolFunc OnCancelMagic;

    /// <summary>
    /// The return type is plain IEntity, even though IWizard is itself an IEntity.
    /// </summary>
    IEntity ActualEntity { get; }

    bool IsMoving { get; }

    bool CanCast { get; }

    int Index { get; set; }

    KillableBase KillableBase { get; }

    bool CollisionEnabled { get; set; }

    bool IsReviving { get; }

    bool CanMoveTo(WorldPosition targetPosition);

    void MoveTo(WorldPosition targetPosition);

    void RunTo(WorldPosition targetPosition);

    void ForcePosition(WorldPosition position);

    bool TestElementForDanger(Element element);

    void PrepareToCast(int mode = 0);

    void StopCast();

    void StartScriptedMovement(bool disableStatuses);

    void StopScriptedMovement();
}
