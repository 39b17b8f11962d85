/*
 * Drives the visuals of a skinned character that uses the legacy Animation component. It follows a
 * target transform, plays configured animation variations with chained follow-ups and completion
 * callbacks, fires timed sounds, recolors its material, and manages hiding, a shadow blob, death,
 * gib and resurrect effects, pausing and horizontal visibility. PlayAnimation crossfades a
 * variation, makes it current and resolves its Next entry into nextAnimation. DoFixedUpdate then
 * detects when the clip has finished, starts the follow-up and invokes the pending callback. When
 * a dying character reaches the end of its chain, DoFixedUpdate also starts the death effect and
 * marks the character dead. Awake must find a SkinnedMeshRenderer before Start and later members
 * use coloringMaterialOwner.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class ModelGraphics : BaseGraphics
{
    #region Inspector data

    /// <summary>
    /// Extra multiplier applied to the speed of every Move variation, on top of moveAnimSpeed and
    /// any global speed from SetAnimationSpeed.
    /// </summary>
    [SerializeField] private float _moveAnimScale = 1.0f;

    [SerializeField] private float _blendTime = 0.2f;

    /// <summary>
    /// _baseScale sets local x and y scale and _depthScale sets z. TurnTo flips the sign of x to
    /// mirror the model.
    /// </summary>
    [SerializeField] private float _baseScale = 1.0f;
    [SerializeField] private float _depthScale = 0.05f;
    /// <summary>
    /// The gib effect strength is lerped between these two bounds by the hit power's magnitude.
    /// Mathf.Lerp clamps t, so a magnitude of 0.5 gives 0.33333 + 0.5 * 1.66667 ≈ 1.1667, and any
    /// magnitude of 1 or more gives 2.0.
    /// </summary>
    [SerializeField] private float _minGibPower = 0.33333f;
    [SerializeField] private float _maxGibPower = 2.0f;
    [SerializeField] private float _shadowSize = 1.0f;
    [SerializeField] private Vector3 _effectOffset = Vector3.zero;

    /// <summary>
    /// Horizontal margin, in world units, that the model may extend past the camera's left or right
    /// edge and still count as visible.
    /// </summary>
    [SerializeField] private float _visibilityBorder = 1.0f;

    [SerializeField] private Ragdoll _ragdoll;
    
    [Serializable]
    public class AnimationVariation
    {
        [Serializable]
        public class SoundTime
        {
            /// <summary>
            /// Makes the sound fire once per pass through _time. It is cleared when the wrapped
            /// time falls back below _time, so a looping clip can replay the sound on each cycle.
            /// </summary>
            private bool hasPlayed = false;
            private string name;

            [SerializeField]
            private float _chance = 1.0f;

            [SerializeField]
            private SoundClip _sound;
            [SerializeField]
            private float _time;

            public void Reset(string objectName)
            {
                hasPlayed = false;
                name = objectName;
            }

            /// <summary>
            /// Receives the wrapped clip time from DoFixedUpdate. On the first update at or past
            /// _time, the sound plays at pos with probability _chance, so a chance of 0.25 plays on
            /// roughly one pass in four.
            /// </summary>
            public void Update(float currentTime, Vector3 pos)
            {
                if (currentTime >= _time && !hasPlayed)
                {
                    hasPlayed = true;
                    if (_sound != null)
                    {
                        if(UnityEngine.Random.value < _chance)
                            Services.SoundManager.PlayPositionedSound(_sound, pos);
                    }
                    else
                        Debug.LogError(name + " tried to play a null sound");
                }
                else if (currentTime < _time && hasPlayed)
                    hasPlayed = false;
            }
        }

        [SerializeField]
        private string _name;
        public string Name { get { return _name; } }

        [SerializeField]
        private AnimationType _next;
        public AnimationType Next { get { return _next; } }

        [SerializeField]
        private int _nextVariation;
        public int NextVariation { get { return _nextVariation; } }
                
        [SerializeField]
        private SoundTime[] _sounds;

        /// <summary>
        /// Callback owned by the variation currently playing. Every reader nulls it before invoking
        /// it, so a given callback runs at most once.
        /// </summary>
        public AnimationFunc OnDone
        {
            get;
            set;
        }

        public SoundTime[] GetSoundTimes()
        {
            return _sounds;
        }
    }

    [Serializable]
    public class AnimationData
    {
        [SerializeField]
        private AnimationVariation[] _variations;

        /// <summary>
        /// Checks only the first variation's name; later entries are not validated.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (_variations != null && _variations.Length > 0)
                    return !string.IsNullOrEmpty(_variations[0].Name);
                else
                    return false;
            }
        }

        /// <summary>
        /// Indexes the array directly, so the variation must lie within the configured range.
        /// </summary>
        public AnimationVariation GetAnim(int variation)
        {
            return _variations[variation];
        }

        public AnimationVariation[] GetAllVariations()
        {
            return _variations;
        }
    }

    [Serializable]
    public class Animations
    {
        #region Inspector data

        [SerializeField]
        private AnimationData _idle;
        public AnimationData Idle { get { return _idle; } }

        [SerializeField]
        private AnimationData _move;
        public AnimationData Move { get { return _move; } }

        [SerializeField]
        private AnimationData _attack;
        public AnimationData Attack { get { return _attack; } }

        [SerializeField]
        private AnimationData _cast;
        public AnimationData Cast { get { return _cast; } }

        [SerializeField]
        private AnimationData _castEnd;
        public AnimationData CastEnd { get { return _castEnd; } }

        [SerializeField]
        private AnimationData _quickcast;
        public AnimationData Quickcast { get { return _quickcast; } }

        [SerializeField]
        private AnimationData _die;
        public AnimationData Die { get { return _die; } }

        [SerializeField]
        private AnimationData _resurrect;
        public AnimationData Resurrect { get { return _resurrect; } }

        [SerializeField]
        private AnimationData _pain;
        public AnimationData Pain { get { return _pain; } }

        [SerializeField]
        private AnimationData _knockdown;
        public AnimationData Knockdown { get { return _knockdown; } }
        [SerializeField]
        private AnimationData _getup;
        public AnimationData Getup { get { return _getup; } }

        #endregion
    }

    [SerializeField]
    private Animations _animations;

    [Serializable]
    public class SoundData
    {
        #region Inspector data

        [SerializeField]
        private SoundType _type;
        [SerializeField]
        private SoundClip _sound;

        #endregion

        public SoundType SoundType { get { return _type; } }
        public SoundClip Sound { get { return _sound; } }
    }

    [SerializeField]
    private SoundData[] _sounds;

    [SerializeField]
    private Material _electroMaterial;

    [SerializeField]
    private BaseDeathEffect _deathEffect;
    [SerializeField]
    private BaseQuickEffect _gibDeathEffect;
    [SerializeField]
    private BaseEffect _shadowBlob;
    [SerializeField]
    private int _resurrectVariation;
    [SerializeField]
    private int _gibResurrectVariation;

    [SerializeField]
    private Transform _staffTransform;

    [SerializeField]
    private Transform _hatTransform;

    [SerializeField]
    private Vector3 _graphicsOffset = Vector3.zero;
    [SerializeField]
    private GameObject[] _additionalThingsToHide = null;
    [SerializeField]
    private BaseQuickEffect[] _additionalDeathEffects = null;
    [SerializeField]
    private BaseQuickEffect[] _additionalGibDeathEffects = null;

    [SerializeField]
    private bool _applyOffsetToShadow = false;

    [SerializeField]
    private bool _preventTurn = false;

    #endregion

    #region Private members

    /// <summary>
    /// Transform whose position LateUpdate follows, with the scaled graphics offset added.
    /// </summary>
    private Transform target;
    private GameObject visibilityCallbackObject;

    private SkinnedMeshRenderer coloringMaterialOwner;
    private bool canRemapColor = false;

    /// <summary>
    /// currentAnimation is the legacy state that DoFixedUpdate polls for completion.
    /// currentAnimationVariation holds the pending OnDone. nextAnimation is the resolved follow-up,
    /// or null when the chain ends.
    /// </summary>
    private AnimationState currentAnimation;
    private AnimationVariation currentAnimationVariation;
    private AnimationVariation nextAnimation;

    /// <summary>
    /// isDying means the Die animation chain is still playing. isDead is set once death is
    /// complete, and IsDead makes most animation calls return early.
    /// </summary>
    private bool isDying = false;
    private bool isDead = false;
    /// <summary>
    /// Last visibility sent to visibilityCallbackObject; DoFixedUpdate sends a message only when
    /// this value changes.
    /// </summary>
    private bool previousVisibility = false;

    private float moveAnimSpeed = 1.0f;
    private float dyingPower = 1.0f;

    private Color baseColor = Color.white;

    private DeathMode deathMode = DeathMode.None;

    /// <summary>
    /// Instantiated death effect, kept so that Revive can stop it.
    /// </summary>
    private BaseDeathEffect previousDeathEffect = null;

    private BaseEffectParams effectData = new BaseEffectParams();

    private IBaseEffect shadow = null;
    private Transform shadowTransform = null;

    private Material colorMaterial;

    /// <summary>
    /// Objects registered at runtime through AddToHideThings, toggled along with the renderer in
    /// Show and Hide.
    /// </summary>
    private List<GameObject> dynamicThingsToHide = new List<GameObject>();
    /// <summary>
    /// Particle systems that OnPauseChange paused; unpausing resumes only these and not systems
    /// that were already stopped.
    /// </summary>
    private List<ParticleSystem> savePlayingParticles = new List<ParticleSystem>();

    /// <summary>
    /// Smoothed position carried between LateUpdate calls when interpolation is on.
    /// </summary>
    private Vector3 lastPos;

    #endregion

    #region Public interface

    #region Props

    public override Transform Target
    {
        set { target = value; }
    }

    /// <summary>
    /// Assigning a receiver immediately sends it the last known visibility, so it starts in sync
    /// without waiting for a change.
    /// </summary>
    public override GameObject VisibilityCallbackObject
    {
        set
        {
            visibilityCallbackObject = value;
            if (visibilityCallbackObject != null)
                SendVisibilityCallback(previousVisibility);
        }
    }

    public override Ragdoll Ragdoll { get { return _ragdoll; } }

    public override BaseEffectParams EffectData { get { return effectData; } }

    /// <summary>
    /// Swaps the renderer's material, then reruns SetupMaterial to recheck whether the new shader
    /// exposes _BaseColor and reapplies the stored color. Requires coloringMaterialOwner to be
    /// non-null.
    /// </summary>
    public override Material MainMaterial
    {
        set
        {
            coloringMaterialOwner.material = value;
            SetupMaterial();

            BaseColor = baseColor;
        }
    }

    #endregion

    private void SendVisibilityCallback(bool visible)
    {
        if (visibilityCallbackObject != null)
            visibilityCallbackObject.SendMessage("OnVisibilityChanged", visible, SendMessageOptions.DontRequireReceiver);

        previousVisibility = visible;
    }

    public override Transform GetTransform(TransformType type)
    {
        if (type == TransformType.Self)
            return transform;
        else if (type == TransformType.Staff)
            return _staffTransform;
        else if (type == TransformType.Hat)
            return _hatTransform;
        else
            return null;
    }

    public override bool IsDead { get { return isDead; } }

    /// <summary>
    /// The flags are cleared before Show and PlayAnimation because PlayAnimation returns early
    /// while IsDead is true. The shadow is created again because death stopped it. A gib death
    /// resurrects with its own variation.
    /// </summary>
    public override void Revive(AnimationFunc onDone)
    {
        if (previousDeathEffect != null)
        {
            previousDeathEffect.StopEffect();
            previousDeathEffect = null;
        }

        isDying = isDead = false;
        Show();

        if (_shadowBlob != null)
        {
            shadow = Services.Factory.CreateEffect(_shadowBlob, effectData, _shadowSize, null);
            if (_applyOffsetToShadow && shadow is ShadowBlob)
                ((ShadowBlob)shadow).SetAdditionalOffset(-_graphicsOffset);
            shadowTransform = shadow.Transform;
        }

        if (deathMode != DeathMode.Gib)
        {
            PlayAnimation(AnimationType.Resurrect, _resurrectVariation, onDone);
        }
        else
        {
            PlayAnimation(AnimationType.Resurrect, _gibResurrectVariation, onDone);
        }
    }

    /// <summary>
    /// Stops the shadow effect before destroying this object, since the shadow is a separate
    /// effect.
    /// </summary>
    public override void Remove()
    {
        if (shadowTransform != null)
        {
            shadow.StopEffect();
            shadowTransform = null;
        }
        UnityEngine.Object.Destroy(gameObject);
    }

    public override Color BaseColor
    {
        // While remapping, the getter reads the shader color back from the shared material;
        // otherwise it returns the cached value.
        get { return canRemapColor ? coloringMaterialOwner.sharedMaterial.GetColor("_BaseColor") : baseColor; }
        set
        {
            baseColor = value;

            if (canRemapColor && coloringMaterialOwner != null)
            {
                // Reading renderer.material yields a per-renderer instance, so the tint does not
                // leak to other users of the shared material. The instance is kept in
                // colorMaterial so that OnDestroy can destroy it.
                colorMaterial = coloringMaterialOwner.material;
                colorMaterial.SetColor("_BaseColor", value);
                if (effectData.baseMaterial != null) effectData.baseMaterial.mainMaterial.SetColor("_BaseColor", value);
            }
            else
                base.BaseColor = value;
        }
    }

    public override float BaseScale
    {
        set
        {
            _baseScale = value;
            // Writes a positive x scale, so any mirroring from TurnTo is lost until the next
            // TurnTo call.
            gameObject.transform.localScale = new Vector3(_baseScale, _baseScale, _depthScale);            
        }
        get { return _baseScale; }
    }

    #region Play

    private AnimationData GetAnimationForType(AnimationType type)
    {
        switch (type)
        {
            case AnimationType.Idle:
                return _animations.Idle;
            case AnimationType.Move:
                return _animations.Move;
            case AnimationType.Attack:
                return _animations.Attack;
            case AnimationType.Cast:
                return _animations.Cast;
            case AnimationType.CastEnd:
                return _animations.CastEnd;
            case AnimationType.Quickcast:
                return _animations.Quickcast;
            case AnimationType.Die:
                return _animations.Die;
            case AnimationType.Resurrect:
                return _animations.Resurrect;
            case AnimationType.Pain:
                return _animations.Pain;
            case AnimationType.Knockdown:
                return _animations.Knockdown;
            case AnimationType.Getup:
                return _animations.Getup;
            default:
                return null;
        }
    }

    /// <summary>
    /// Returns the clip of the first entry with a matching type, or null if there is none.
    /// </summary>
    private SoundClip GetSoundEffectForType(SoundType type)
    {
        if (_sounds != null)
        {
            foreach (SoundData data in _sounds)
            {
                if (data.SoundType == type)
                    return data.Sound;
            }
        }
        return null;
    }

    private void Animation_PlaySound(AnimationEvent data)
    {
        Debug.LogWarning(gameObject.name + ": Animation_PlaySound is obsolete.");
    }

    #region Play helpers

    /// <summary>
    /// Crossfades to the variation and takes the OnDone pending on the outgoing variation. That
    /// callback is invoked last, after the new state and nextAnimation are in place, so it sees the
    /// new animation. Sound timers restart so each sound can play again in this run.
    /// </summary>
    private void PlayAnimation(AnimationVariation anim)
    {
        nextAnimation = null;

        animation.CrossFade(anim.Name, _blendTime);

        AnimationFunc onDone = null;
        if (currentAnimationVariation != null)
        {
            onDone = currentAnimationVariation.OnDone;
            currentAnimationVariation.OnDone = null;
        }

        foreach (var sound in anim.GetSoundTimes())
            sound.Reset(gameObject.name);

        currentAnimation = animation[anim.Name];
        currentAnimationVariation = anim;

        if (anim.Next != AnimationType.None)
        {
            AnimationData data = GetAnimationForType(anim.Next);
            if (data != null)
                nextAnimation = data.GetAnim(anim.NextVariation);
        }

        if (onDone != null)
            onDone();
    }

    /// <summary>
    /// A callback or neverCull forces AlwaysAnimate so the clip keeps advancing off-screen;
    /// otherwise DoFixedUpdate could never see it finish. Without a callback, culling follows the
    /// renderers.
    /// </summary>
    private void PlayAnimation(AnimationType type, int variation, AnimationFunc onDone, bool neverCull)
    {
        if (IsDead)
            return;

        if (onDone != null || neverCull)
            animation.cullingType = AnimationCullingType.AlwaysAnimate;
        else
            animation.cullingType = AnimationCullingType.BasedOnRenderers;

        animation.enabled = false;
        animation.enabled = true;

        AnimationData data = GetAnimationForType(type);
        if (data != null && data.IsValid)
        {
            AnimationVariation anim = data.GetAnim(variation);
            // The previous OnDone is detached before the inner overload runs, so that overload
            // finds nothing to fire. The new callback is attached after the switch, and only then
            // does the interrupted animation's callback run. Missing or invalid data invokes
            // onDone at once.
            AnimationFunc previousOnDone = null;
            if (currentAnimationVariation != null)
            {
                previousOnDone = currentAnimationVariation.OnDone;
                currentAnimationVariation.OnDone = null;
            }
            PlayAnimation(anim);
            anim.OnDone = onDone;
            if (previousOnDone != null)
                previousOnDone();
        }
        else if (onDone != null)
            onDone();
    }

    #endregion Helpers

    public override void PlayAnimation(AnimationType type, int variation, AnimationFunc onDone)
    {
        PlayAnimation(type, variation, onDone, false);
    }

    public override void PlaySound(SoundType type)
    {
        SoundClip sound = GetSoundEffectForType(type);
        if (sound != null)
            Services.SoundManager.PlayPositionedSound(sound, transform.position);
    }

    #endregion

    #region Animation

    /// <summary>
    /// Sets every state to speed, then overrides the Move variations with speed * moveAnimSpeed *
    /// _moveAnimScale. For example, speed 2 with moveAnimSpeed 1.5 and scale 1 gives Move clips a
    /// speed of 3. Move data must be configured.
    /// </summary>
    public override void SetAnimationSpeed(float speed)
    {
        if (IsDead)
            return;

        foreach (AnimationState state in animation)
            state.speed = speed;

        var moveAnim = GetAnimationForType(AnimationType.Move).GetAllVariations();
        foreach (var anim in moveAnim)
            animation[anim.Name].speed = speed * moveAnimSpeed * _moveAnimScale;
    }

    /// <summary>
    /// Rewrites only the Move clips, to moveAnimSpeed * _moveAnimScale. Any global factor from
    /// SetAnimationSpeed is not included.
    /// </summary>
    public override void ScaleMoveAnimationSpeed(float scale)
    {
        if (IsDead)
            return;

        moveAnimSpeed = scale;

        var moveAnim = GetAnimationForType(AnimationType.Move).GetAllVariations();
        foreach (var anim in moveAnim)
            animation[anim.Name].speed = moveAnimSpeed * _moveAnimScale;
    }

    public override void PauseAnimations(bool pause)
    {
        if (IsDead)
            return;

        animation.enabled = !pause;        
    }

    /// <summary>
    /// Discards the pending OnDone without calling it, unlike switching animations, which does
    /// invoke it.
    /// </summary>
    public override void StopAllAnimations()
    {
        if (IsDead)
            return;

        if (currentAnimationVariation != null)
            currentAnimationVariation.OnDone = null;

        animation.Stop();
        nextAnimation = null;
        currentAnimation = null;
        currentAnimationVariation = null;
    }

    #endregion

    #region Turning

    public override void TurnTo(float direction)
    {
        if (IsDead || _preventTurn)
            return;

        // A negative direction keeps x positive; zero or a positive direction mirrors the model
        // with a negative x.
        transform.localScale = new Vector3(direction < 0.0f ? _baseScale : -_baseScale, _baseScale, _depthScale);        
    }

    #endregion

    #region Show/Hide

    /// <summary>
    /// Disables only the renderer and the toggled objects. Animation and this GameObject keep
    /// running.
    /// </summary>
    private void Hide()
    {
        coloringMaterialOwner.enabled = false;
        if (_additionalThingsToHide != null)
        {
            foreach (GameObject go in _additionalThingsToHide)
                if (go != null)
                    NGUITools.SetActive(go, false);
        }

        foreach (var go in dynamicThingsToHide)
        {
            if (go != null)
                NGUITools.SetActive(go, false);
        }

        if (shadowTransform != null)
            NGUITools.SetActive(shadowTransform.gameObject, false);
    }

    public override void Show(bool show)
    {
        if (show)
            Show();
        else
            Hide();
    }

    private void Show()
    {
        coloringMaterialOwner.enabled = true;
        if (_additionalThingsToHide != null)
        {
            foreach (GameObject go in _additionalThingsToHide)
                NGUITools.SetActive(go, true);
        }

        foreach (var go in dynamicThingsToHide)
        {
            if (go != null)
                NGUITools.SetActive(go, true);
        }

        if (shadowTransform != null)
            NGUITools.SetActive(shadowTransform.gameObject, true);
    }

    /// <summary>
    /// Adding is deduplicated; removing an object that is absent does nothing.
    /// </summary>
    public override void AddToHideThings(GameObject go, bool add)
    {
        if (add)
        {
            if (!dynamicThingsToHide.Contains(go))
                dynamicThingsToHide.Add(go);
        }
        else
            dynamicThingsToHide.Remove(go);
    }
    #endregion

    #region Death

    /// <summary>
    /// Gib is available only when a base gib effect is set; every other mode reports true.
    /// </summary>
    public override bool HasDeathMode(DeathMode mode)
    {
        if (mode == DeathMode.Gib && _gibDeathEffect == null)
            return false;

        return true;
    }

    /// <summary>
    /// Die with a valid Die animation plays it with neverCull and returns early, so the shadow
    /// stays and DoFixedUpdate completes the death when the chain ends. Die without a valid
    /// animation starts the death effect at once. Gib picks an effect or falls back to Die. For Die
    /// without an animation, Gib and None, the function continues to shadow removal, isDead and
    /// Hide.
    /// </summary>
    private void DoKill(int variation, DeathMode mode, Vector3 power)
    {
        deathMode = mode;

        switch (mode)
        {
            case DeathMode.Die:
                if (GetAnimationForType(AnimationType.Die).IsValid)
                {
                    PlayAnimation(AnimationType.Die, variation, null, true);
                    isDying = true;
                    // Additional death effects are indexed by variation directly, whereas gib
                    // effects use variation - 1.
                    if (_additionalDeathEffects != null && variation < this._additionalDeathEffects.Length)
                    {
                        Services.Factory.CreateQuickEffect(_additionalDeathEffects[variation], transform.position, power);
                    }
                    
                    return;
                }
                else
                {
                    var effect = Services.Factory.SwitchDeathEffect(_deathEffect);
                    previousDeathEffect = (BaseDeathEffect)UnityEngine.Object.Instantiate(effect);
                    previousDeathEffect.StartEffect(effectData, _shadowSize, power.magnitude);
                }
                break;
            case DeathMode.Gib:
                BaseQuickEffect gibEffect = _gibDeathEffect;
                int idx = variation - 1;
                // Variation 1 maps to the first additional gib effect. Variation 0, an index out
                // of range or a null entry keeps _gibDeathEffect.
                if ((idx >= 0) && (idx < this._additionalGibDeathEffects.Length) && (_additionalGibDeathEffects[idx] != (BaseQuickEffect)null))
                {
                    gibEffect = _additionalGibDeathEffects[idx];
                }
                if (gibEffect == null)
                {
                    // No gib death? just use die
                    DoKill(variation, DeathMode.Die, Vector3.one);
                    return;
                }

                // This must run before isDead is set, because StopAllAnimations returns early once
                // IsDead is true.
                StopAllAnimations();

                isDead = true;

                // The magnitude is read before normalizing. Power (0,3,4) has magnitude 5, so the
                // scale is 2.0 and the effect power is (0,1.2,1.6). A near-zero power uses
                // Vector3.one with the minimum scale of 0.33333.
                float power2 = power.magnitude;
                if (power2 < 0.001f)
                {
                    power = Vector3.one;
                }
                else
                {
                    power.Normalize();
                }

                float powerScale = Mathf.Lerp(_minGibPower, _maxGibPower, power2);
                Services.Factory.CreateQuickEffect(gibEffect, transform.position, power * powerScale);
                break;
        }

        // The shadow is released so that Revive can create a fresh one.
        if (shadowTransform != null)
        {
            shadow.StopEffect();
            shadow = null;
            shadowTransform = null;
        }

        isDead = true;
        Hide();
    }

    /// <summary>
    /// Vector3.one has magnitude of about 1.73, so a gib via this overload always uses
    /// _maxGibPower.
    /// </summary>
    public override void Kill(int variation, DeathMode mode = DeathMode.None)
    {
        DoKill(variation, mode, Vector3.one);
    }

    public override void Kill(int variation, DeathMode mode, Vector3 power)
    {
        DoKill(variation, mode, power);
    }

    #endregion

    #endregion

    /// <summary>
    /// Color remapping is enabled only when the shared material's shader has _BaseColor. Once Start
    /// has created the effect material, it is pointed at the renderer's material instance.
    /// </summary>
    private void SetupMaterial()
    {
        canRemapColor = false;
        if (coloringMaterialOwner != null)
        {
            if (coloringMaterialOwner.sharedMaterial.HasProperty("_BaseColor"))
                canRemapColor = true;
        }
        else
            Debug.Log(name + " has no skinned mesh renderer???");

        if (effectData.baseMaterial != null)
        {
            effectData.baseMaterial.BaseMaterial = coloringMaterialOwner.material;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        // Applies the configured scale before anything reads localScale, for example the offset
        // maths in LateUpdate.
        transform.localScale = new Vector3(_baseScale, _baseScale, _depthScale);

        // Resolve base color
        coloringMaterialOwner = GetComponentInChildren<SkinnedMeshRenderer>();
        SetupMaterial();
    }

    /// <summary>
    /// Fills effectData from the renderer found in Awake. Bones come from the ragdoll when one is
    /// set, otherwise from the skinned mesh. Start then creates the initial shadow, applies the
    /// Move speeds and snaps to the target.
    /// </summary>
    private void Start()
    {
        effectData.owner = gameObject;
        BaseEffectMaterial bemat = new BaseEffectMaterial();
        bemat.BaseMaterial = coloringMaterialOwner.material;
        effectData.baseMaterial = bemat;
        effectData.renderer = coloringMaterialOwner;
        effectData.offset = _effectOffset;
        if (_electroMaterial != null)
            effectData.electroMaterial = _electroMaterial;
        else
            effectData.electroMaterial = coloringMaterialOwner.sharedMaterial;

        if (_ragdoll != null)
            effectData.bones = _ragdoll.GetValidBoneTransforms();
        else
            effectData.bones = coloringMaterialOwner.bones;

        if (_shadowBlob != null)
        {
            shadow = Services.Factory.CreateEffect(_shadowBlob, effectData, _shadowSize, null);
            if (_applyOffsetToShadow && shadow is ShadowBlob)
                ((ShadowBlob)shadow).SetAdditionalOffset(-_graphicsOffset);

            shadowTransform = shadow.Transform;
        }

        var moveAnim = GetAnimationForType(AnimationType.Move).GetAllVariations();
        for (int idx = 0; idx < moveAnim.Length; idx++)
            animation[moveAnim[idx].Name].speed = moveAnimSpeed * _moveAnimScale;

        if (target != null)
            transform.position = target.position;
    }

    protected override void OnDestroy()
    {
        // Releases the material instances created through renderer.material and the effect
        // material, and stops the shadow if it is still active.
        if (effectData.baseMaterial != null) effectData.baseMaterial.Destroy();
        if (colorMaterial != null) UnityEngine.Object.Destroy(colorMaterial);

        if (shadowTransform != null)
            shadow.StopEffect();

        base.OnDestroy();
    }

    /// <summary>
    /// Pausing records only the systems that were playing, so resuming does not start systems that
    /// were idle before the pause.
    /// </summary>
    protected override void OnPauseChange(bool pause)
    {
        animation.enabled = !pause;

        ParticleSystem[] systems = GetComponentsInChildren<ParticleSystem>();
        if (pause)
        {
            foreach (var system in systems)
            {
                if (system.isPlaying)
                {
                    system.Pause();
                    savePlayingParticles.Add(system);
                }
            }
        }
        else
        {
            foreach (var system in savePlayingParticles)
                system.Play();

            savePlayingParticles.Clear();
        }
    }

    /// <summary>
    /// A clip counts as finished when its state has been disabled or when a Once clip has reached
    /// its length. The follow-up starts first and the callback runs afterwards. A dying chain with
    /// no follow-up ends in the death effect.
    /// </summary>
    protected override void DoFixedUpdate()
    {
        if (currentAnimation != null)
        {
            if (!currentAnimation.enabled || (currentAnimation.wrapMode == WrapMode.Once && currentAnimation.time >= currentAnimation.length))
            {
                AnimationFunc onDone = currentAnimationVariation.OnDone;
                currentAnimationVariation.OnDone = null;
                // Captured before PlayAnimation runs, because PlayAnimation clears nextAnimation.
                bool incrementFailed = nextAnimation == null;

                if (nextAnimation != null)
                    PlayAnimation(nextAnimation);

                if (onDone != null)
                    onDone();

                if (incrementFailed)
                {
                    if (isDying)
                    {
                        StopAllAnimations();
                        if (_deathEffect != null)
                        {
                            var effect = Services.Factory.SwitchDeathEffect(_deathEffect);

                            previousDeathEffect = (BaseDeathEffect)UnityEngine.Object.Instantiate(effect);
                            previousDeathEffect.StartEffect(effectData, _shadowSize, dyingPower);
                        }

                        if (shadowTransform != null)
                        {
                            shadow.StopEffect();
                            shadow = null;
                            shadowTransform = null;
                        }

                        // The model is hidden only when a death effect was started; otherwise the
                        // last frame of the Die pose stays visible.
                        if (previousDeathEffect != null)
                            Hide();
                        
                        isDead = true;
                    }
                }
            }
            else
            {
                // Wraps looping time into a single cycle; for example, time 5.3 on a 2-second clip
                // gives 1.3 for the sound triggers.
                float adjustedTime = Mathf.Repeat(currentAnimation.time, currentAnimation.length); // Above wrap check works with this run all the time
                foreach (var sound in currentAnimationVariation.GetSoundTimes())
                    sound.Update(adjustedTime, transform.position);
            }
        }

        // Sends a message only when visibility changes, not on every tick.
        if (visibilityCallbackObject != null)
        {
            bool visible = CheckVisibility();
            if (previousVisibility != visible)
            {
                previousVisibility = visible;
                SendVisibilityCallback(previousVisibility);
            }
        }
    }

    /// <summary>
    /// The offset is multiplied by the current x and y scale, so a mirrored model shifts its offset
    /// to the other side. Within the snap band, lastPos chases the target, and the result is
    /// blended by interpolateValue. A value of 1 uses the smoothed point and 0.5 lands halfway
    /// between it and the target.
    /// </summary>
    private void LateUpdate()
    {
        if (target != null)
        {
            Vector3 offset = _graphicsOffset;
            Vector3 scale = transform.localScale;
            offset.x *= scale.x;
            offset.y *= scale.y;

            Vector3 position = target.position + offset;
            
            if (interpolateValue > 0)
            {
                Vector3 diff = position - lastPos;
                float dist = diff.sqrMagnitude;
                // Compares squared distances, so no square root is needed. Moves smaller than
                // minSnapDist or larger than maxSnapDist snap straight to the target.
                if (dist > minSnapDist * minSnapDist && dist < maxSnapDist * maxSnapDist)
                {
                    lastPos += diff * interpolateSpeed * Time.deltaTime;
                    transform.position = position + (lastPos - position) * interpolateValue;
                    lastPos = transform.position;
                }
                else
                {
                    lastPos = transform.position = position;
                }
            }
            else
            {
                transform.position = position;
            }
        }
    }

    private float interpolateSpeed = 12.5f;
    private float minSnapDist = 0.1f;
    private float maxSnapDist = 2.0f;
    private float interpolateValue = 0.0f;
    /// <summary>
    /// Resets lastPos to the current offset target, so smoothing starts with no lag.
    /// </summary>
    public void SetInterpolateValue(float value, float minSnapDist = 0.1f, float maxSnapDist = 2.0f)
    {
        interpolateValue = value;
        this.minSnapDist = minSnapDist;
        this.maxSnapDist = maxSnapDist;

        if (target != null)
        {
            Vector3 offset = _graphicsOffset;
            Vector3 scale = transform.localScale;
            offset.x *= scale.x;
            offset.y *= scale.y;
            lastPos = target.position + offset;
        }
    }

    /// <summary>
    /// Snaps to the target at once and resets the smoothing state. Requires target to be set.
    /// </summary>
    public override void ForcePosition()
    {
        Vector3 offset = _graphicsOffset;
        Vector3 scale = transform.localScale;
        offset.x *= scale.x;
        offset.y *= scale.y;
        transform.position = lastPos = target.position + offset;
    }

    /// <summary>
    /// Tests only x against the camera's edges, widened by _visibilityBorder; y is ignored.
    /// </summary>
    private bool CheckVisibility()
    {
        Camera2D camera = Services.Camera;
        float x = transform.position.x;
        return !(x + _visibilityBorder < camera.LeftX || x - _visibilityBorder > camera.RightX);
    }
}
