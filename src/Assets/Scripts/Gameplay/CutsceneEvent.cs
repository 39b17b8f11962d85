/*
 * A serializable cutscene step, set up in the inspector, whose Play method switches on _type and
 * carries out one action: animation control, effect, sound or music playback, enemy spawning,
 * dialog, turning wizards, moving or attaching objects, or hiding wizards. Many fields serve
 * several event types, so a field's meaning depends on _type. Play uses the Cutscene argument only
 * for its wizard list, encounter area and dialog display, and the event keeps no state between
 * calls. Fields that the chosen type does not read are ignored.
 */
using System;
using UnityEngine;

[Serializable]
public class CutsceneEvent
{
    /// <summary>
    /// Selects which branch of Play runs; any value without a case is logged as an error by the
    /// default branch.
    /// </summary>
    public enum EventType
    {
        PlayAnimation,
        SpawnQuickEffect,
        DestroyObject,
        PlayWizardAnimation,
        SpawnGibEffect,
        PlaySound,
        ChangeMusic,
        SpawnEnemy,
        Dialog,
        TurnTo,
        AddAnimation,
        StopAnimation,
        ControlObject,
        MoveObject,
        FindObjectPosition,
        HideWizards,
    }

    /// <summary>
    /// Any value other than Everyone makes Play act on the first entry of cutscene.Wizards only.
    /// </summary>
    public enum WizardTarget
    {
        Everyone,
        Player1,
    }

    /// <summary>
    /// Used only to identify this event in error log messages.
    /// </summary>
    public string _name = string.Empty;

    public CutsceneEvent.EventType _type;

    [Tooltip("The animation clip to use")]
    public AnimationClip _animationClip;

    [Tooltip("Optional\nThe animation clip to start once the first clip is done")]
    [DisplayName("(Optional) Queued Animation")]
    public AnimationClip _queueAnimationClip;

    public WrapMode _animationWrapMode;

    [Tooltip("The object that the animation will be started on")]
    [DisplayName("Target")]
    public Animation _animationTarget;

    [Tooltip("How long should we cross-fade between the current and new animation?")]
    public float _fadeInLength;

    [Tooltip("For how long should we cross fade in the queued animation (if one is set)?")]
    public float _queueFadeInLength;

    [Tooltip("Which wizard(s) should be targeted?")]
    [DisplayName("Target")]
    public CutsceneEvent.WizardTarget _wizardTarget;

    [DisplayName("Effect To Spawn")]
    public BaseQuickEffect _baseQuickEffectPrefab;

    [DisplayName("Target")]
    public Transform _transformTarget;

    [DisplayName("Target Offset")]
    public Vector2 _positionOffset = Vector2.zero;

    public Vector3 _gibPower = Vector3.one;

    [DisplayName("Target 2")]
    public Transform _transformTarget2;

    /// <summary>
    /// Serves as the music fade time for ChangeMusic and as the move duration for MoveObject.
    /// </summary>
    [DisplayName("Time")]
    public float _time;

    /// <summary>
    /// Besides naming a dialog chain, ControlObject and FindObjectPosition use this string as the
    /// scene object name passed to GameObject.Find.
    /// </summary>
    [Tooltip("The dialog chain that should be displayed.")]
    public string _dialogChain = string.Empty;

    [DisplayName("Sound")]
    public SoundClip _soundId;

    [DisplayName("Track")]
    [Tooltip("If this is null the current track will be stopped.")]
    public MusicId _musicId;

    [DisplayName("3D Sound")]
    [Tooltip("Should the sound use 3D effects (volume by distance, Doppler effect etc.)")]
    public bool _3DSound;

    [DisplayName("Enemy")]
    public BaseEntity _enemyPrefab;

    /// <summary>
    /// SpawnEnemy reads this as "destroy the spawn marker afterwards", while HideWizards reads it
    /// as "hide", showing wizards when it is false.
    /// </summary>
    public bool _autoRemoveTarget;

    /// <summary>
    /// Passes only the horizontal difference to Graphics.TurnTo; a target at x 5 and a wizard at X
    /// 2 give 3, and height is ignored.
    /// </summary>
    private void TurnWizardTo(IWizard wizard, Vector3 target)
    {
        WorldPosition position = wizard.Position;

        float direction = target.x - position.X;
        wizard.Graphics.TurnTo(direction);
    }

    /// <summary>
    /// Runs this event once against the given cutscene; the branch taken depends only on _type.
    /// </summary>
    public void Play(Cutscene cutscene)
    {
        switch (this._type)
        {
            case CutsceneEvent.EventType.PlayAnimation:
                {
                    // The wrap mode is set on the clip's state before the cross-fade, so it is in
                    // effect from the first frame of playback.
                    AnimationState animationState = this._animationTarget[this._animationClip.name];
                    animationState.wrapMode = this._animationWrapMode;

                    // PlayMode.StopAll fades out every other animation on the target, not just
                    // those on the same layer.
                    this._animationTarget.CrossFade(this._animationClip.name, this._fadeInLength, PlayMode.StopAll);

                    if (this._queueAnimationClip != null)
                    {
                        // QueueMode.CompleteOthers starts the queued clip only after the other
                        // animations finish, fading in over _queueFadeInLength.
                        this._animationTarget.CrossFadeQueued(this._queueAnimationClip.name, this._queueFadeInLength, QueueMode.CompleteOthers, PlayMode.StopAll);
                    }
                    break;
                }
            case CutsceneEvent.EventType.SpawnQuickEffect:
                {
                    // The offset shifts only x and y and keeps the target's z: a target at (3, 2,
                    // 5) with offset (1, -1) spawns at (4, 1, 5).
                    Vector3 position = this._transformTarget.position;
                    position.x += this._positionOffset.x;
                    position.y += this._positionOffset.y;
                    Services.Factory.CreateQuickEffect(this._baseQuickEffectPrefab, position, 1f, null);
                    break;
                }
            case CutsceneEvent.EventType.DestroyObject:
                UnityEngine.Object.Destroy(this._transformTarget.gameObject);
                break;
            case CutsceneEvent.EventType.PlayWizardAnimation:
                {
                    if (this._wizardTarget == CutsceneEvent.WizardTarget.Everyone)
                    {
                        foreach (var wizard in cutscene.Wizards)
                        {
                            wizard.Animation.CrossFade(this._animationClip.name, this._fadeInLength);

                            if (this._queueAnimationClip != null)
                            {
                                wizard.Animation.CrossFadeQueued(this._queueAnimationClip.name, this._queueFadeInLength);
                            }
                        }
                    }
                    else
                    {
                        // Any target other than Everyone uses the first wizard; this path plays no
                        // queued clip with PlayMode.StopAll, unlike the PlayAnimation branch.
                        var wizard = cutscene.Wizards[0];
                        wizard.Animation.CrossFade(this._animationClip.name, this._fadeInLength);

                        if (this._queueAnimationClip != null)
                        {
                            wizard.Animation.CrossFadeQueued(this._queueAnimationClip.name, this._queueFadeInLength);
                        }
                    }

                    break;
                }
            case CutsceneEvent.EventType.SpawnGibEffect:
                {
                    // Casting to Vector2 drops the target's z before the offset is added, so depth
                    // comes from the WorldPosition conversion and not from the target.
                    WorldPosition target = new WorldPosition((Vector2)this._transformTarget.position + this._positionOffset); 
                    // This overload takes _gibPower in place of the scale and parent arguments
                    // used for quick effects.
                    Services.Factory.CreateQuickEffect(this._baseQuickEffectPrefab, (Vector3)target, this._gibPower);
                    break;
                }
            case CutsceneEvent.EventType.PlaySound:
                {
                    // 3D sounds are placed at the target plus offset, while non-3D sounds are
                    // created without any position.
                    if (this._3DSound)
                    {
                        WorldPosition position = new WorldPosition((Vector2)this._transformTarget.position + this._positionOffset);
                        Services.SoundManager.PlayPositionedSound(this._soundId, (Vector3)position);
                    }
                    else
                    {
                        Services.SoundManager.CreateSound(this._soundId, true);
                    }

                    break;
                }
            case CutsceneEvent.EventType.ChangeMusic:
                {
                    // A null track stops the current music, and _time is passed as the fade time
                    // in both branches.
                    if (this._musicId == null)
                    {
                        Services.SoundManager.StopMusic(this._time);
                    }
                    else
                    {
                        Services.SoundManager.PlayMusic(this._musicId, this._time);
                    }

                    break;
                }
            case CutsceneEvent.EventType.SpawnEnemy:
                {
                    BaseEntity e = null;
                    // When networking is in use, only the server instantiates, using network group
                    // 4, and clients leave e null and register nothing.
                    if (Services.NetworkManager.NetworkInUse)
                    {
                        if (Services.NetworkManager.IsServer)
                        {
                            e = (BaseEntity)UnityEngine.Network.Instantiate(this._enemyPrefab, this._transformTarget.position + (Vector3)this._positionOffset, Quaternion.identity, 4);
                        }
                    }
                    else
                    {
                        e = (BaseEntity)UnityEngine.Object.Instantiate(this._enemyPrefab, this._transformTarget.position + (Vector3)this._positionOffset, Quaternion.identity);
                    }

                    // Registration happens only when this side actually created the enemy.
                    if (e != null)
                    {
                        cutscene.EncounterArea.RegEntity(e);
                    }

                    // The marker is removed on every peer, including clients that spawned nothing.
                    if (_autoRemoveTarget)
                    {
                        UnityEngine.Object.Destroy(_transformTarget.gameObject);
                    }

                    break;
                }
            case CutsceneEvent.EventType.Dialog:
                {
                    cutscene.ShowDialog(this._dialogChain);
                    break;
                }
            case CutsceneEvent.EventType.TurnTo:
                {
                    Vector3 target = this._transformTarget.position;

                    if (this._wizardTarget == CutsceneEvent.WizardTarget.Everyone)
                    {
                        foreach (var wizard in cutscene.Wizards)
                        {
                            // Each wizard turns using its Logic position, measured against the
                            // target's x.
                            TurnWizardTo(wizard.Logic, target);
                        }
                    }
                    else
                    {
                        var wizard = cutscene.Wizards[0];
                        TurnWizardTo(wizard.Logic, target);
                    }
                    break;
                }
            case CutsceneEvent.EventType.AddAnimation:
                {
                    // Starting at 0 means the new layer is at least 1; with existing layers 0 and
                    // 2 the clip goes on layer 3, above every current state.
                    int maxLayer = 0;

                    foreach (AnimationState state in _animationTarget)
                    {
                        maxLayer = Math.Max(maxLayer, state.layer);
                    }

                    AnimationState currentState = _animationTarget[_animationClip.name];

                    currentState.layer = maxLayer + 1;
                    currentState.wrapMode = _animationWrapMode;
                    currentState.blendMode = AnimationBlendMode.Blend;
                    // Additive blending at full weight on the top layer lets the clip play on top
                    // of whatever is already running.
                    currentState.weight = 1f;

                    _animationTarget.Play(_animationClip.name);

                    break;
                }
            case CutsceneEvent.EventType.StopAnimation:
                {
                    AnimationState currentState = _animationTarget[_animationClip.name];
                    
                    // Rewinding and sampling frame 0 returns the target to the clip's first pose
                    // before the state is disabled.
                    currentState.normalizedTime = 0f;
                    _animationTarget.SampleAnimation(_animationClip, 0f);
                    
                    // Layer 0 undoes the raised layer that AddAnimation assigned.
                    currentState.layer = 0;
                    currentState.enabled = false;

                    break;
                }
            case CutsceneEvent.EventType.ControlObject:
                {
                    GameObject obj = GameObject.Find(_dialogChain);

                    if (obj != null)
                    {
                        // The target is moved onto the found object before reparenting, so the
                        // object keeps its world position and later moves with _transformTarget.
                        _transformTarget.position = obj.transform.position;
                        obj.transform.parent = _transformTarget;
                    }
                    else
                    { 
                        Debug.LogError("Object " + _dialogChain + " not found for event " + _name);
                    }

                    break;
                }
            case CutsceneEvent.EventType.MoveObject:
                {
                    Transform objectTransform = _transformTarget;
                    Transform target = _transformTarget2;

                    // A new CutsceneMover is added on each call, and it removes itself when the
                    // move completes; it moves in world space on all three axes with smoothing.
                    CutsceneMover mover = objectTransform.gameObject.AddComponent<CutsceneMover>();
                    mover.DoMove(target, _time, Vector3.one, false);

                    break;
                }
            case CutsceneEvent.EventType.FindObjectPosition:
                {
                    GameObject obj = GameObject.Find(_dialogChain);

                    if (obj != null)
                    {
                        // Only copies the position once; nothing is attached, unlike
                        // ControlObject.
                        _transformTarget.position = obj.transform.position;
                    }
                    else
                    {
                        Debug.LogError("Object " + _dialogChain + " not found for event " + _name);
                    }

                    break;
                }
            case CutsceneEvent.EventType.HideWizards:
                {
                    foreach (var wizard in cutscene.Wizards)
                    {
                        // Wizards are hidden when _autoRemoveTarget is true and shown when it is
                        // false.
                        wizard.Graphic.Show(!_autoRemoveTarget);
                    }

                    break;
                }
            default:
                {
                    Debug.LogError("Invalid event type (" + this._type + ") for event named " + this._name);
                    break;
                }
        }
    }
}
