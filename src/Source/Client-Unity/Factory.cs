/*
 * Central spawner for wizards and visual effects in the Unity client. Offline it makes a single
 * LocalWizard. With networking in use, the creating peer allocates two view IDs and sends them by
 * RPC, so each other peer builds the same RemoteWizard/LocalWizard pair, and then builds that pair
 * locally too. Wizards are registered with Services and removed again when their user disconnects.
 * Effects are parented under root transforms that are recreated on demand. Every effect, death
 * effect and projectile prefab first passes through the EffectSettings entry chosen for the
 * current graphics quality, which can swap it or silence it. SetNetworkView has to run before a
 * networked CreateWizard, since it builds the RPC wrapper.
 */
using UnityEngine;

/// <summary>
/// Factory is responsible for creating characters, bullets, quick effects etc.
/// 
/// </summary>
public class Factory : MonoBehaviour
{
    [SerializeField]
    private LocalWizard _localWizardPrefab;

    [SerializeField]
    private RemoteWizard _remoteWizardPrefab;

    [SerializeField]
    private WizardInput _wizardInputPrefab;

    /// <summary>
    /// These are the parents for spawned effects; Awake sets them, and the properties below rebuild
    /// them on demand.
    /// </summary>
    private Transform quickEffectRoot;
    private Transform effectRoot;
    private Transform dynamicEffectRoot;

    [SerializeField]
    private EffectSettings[] _effectSettings;

    /// <summary>
    /// This is the EffectSettings entry for the current graphics quality. It is null when no entry
    /// matches, and then all prefabs are used unchanged.
    /// </summary>
    private EffectSettings currentEffectSettings;

    /// <summary>
    /// Built by SetNetworkView and null until then.
    /// </summary>
    private RpcWrapper<Vector3, NetworkViewID, NetworkViewID, int> createWizardRpc;

    #region PROPERTIES

    public Transform DynamicEffectRoot
    {
        get
        {
            // Unity's == treats a destroyed Transform as null, so the root is rebuilt once it has
            // been destroyed. The rebuilt DynamicEffects root is parented under EffectRoot, which
            // this same access may also recreate.
            if (dynamicEffectRoot == null)
            {
                dynamicEffectRoot = BaseUtility.CreateTransform("DynamicEffects");
                dynamicEffectRoot.parent = EffectRoot;
            }

            return dynamicEffectRoot;
        }
    }

    public Transform EffectRoot
    {
        get
        {
            if (effectRoot == null)
            {
                effectRoot = BaseUtility.CreateTransform("Effects");
            }
            return effectRoot;
        }
    }

    public Transform QuickEffectRoot
    {
        get
        {
            if (quickEffectRoot == null)
            {
                quickEffectRoot = BaseUtility.CreateTransform("QuickEffects");
            }
            return quickEffectRoot;
        }
    }

    #endregion

    #region HANDLING

    private void SwitchGraphicsSettings(GraphicsQuality quality)
    {
        currentEffectSettings = null;

        // Entries are matched by SettingsId against the enum's integer value. The first match
        // wins, and with no match the field stays null.
        int desiredQuality = (int)quality;

        foreach (EffectSettings eff in _effectSettings)
        {
            if (eff.SettingsId == desiredQuality)
            {
                currentEffectSettings = eff;
                break;
            }
        }
    }

    #region UNITY

    private void Awake()
    {
        // The roots are created eagerly here; the lazy getters only bring them back if they are
        // destroyed later.
        quickEffectRoot = BaseUtility.CreateTransform("QuickEffects");
        effectRoot = BaseUtility.CreateTransform("Effects");
        dynamicEffectRoot = BaseUtility.CreateTransform("DynamicEffects");
        dynamicEffectRoot.parent = effectRoot;

        Services.NetworkManager.UserDisconnected += UserDisconnected;



        // Setup has to run on every entry before any Replace call. The current entry is picked
        // once now and again each time the graphics quality changes.
        if (_effectSettings != null)
        {
            foreach (EffectSettings eff in _effectSettings)
            {
                eff.Setup();
            }

            SwitchGraphicsSettings(Services.GameSettings.GraphicsQuality);
            Services.GameSettings.OnGraphicsChange += SwitchGraphicsSettings;
        }
    }

    public void SetNetworkView(NetworkView view)
    {
        createWizardRpc = new RpcWrapper<Vector3, NetworkViewID, NetworkViewID, int>(view, RPC_Factory_CreateWizard);
    }

    private void OnDestroy()
    {
        Services.NetworkManager.UserDisconnected -= UserDisconnected;

    }


    #endregion

    #endregion

    #region USER CONNECTION EVENTS

    private void UserDisconnected(NetworkUserId user)
    {
        IWizard wizard = Services.GetWizard(user.Index);
        // The cast to Component makes Unity's destroyed-object check apply; a plain interface
        // comparison would not see a destroyed wizard as null. The wizard is removed from Services
        // either way.
        if ((Component)wizard != null)
        {
            Destroy(wizard.GameObject);
        }
        else
        {
            Debug.Log("Wizard " + user.Index + " was already destroyed.");
        }

        Services.RemoveWizard(user.Index);
    }

    #endregion

    #region FACTORY METHODS

    public IWizard CreateWizard(WorldPosition position)
    {
        if (Services.NetworkManager.NetworkInUse)
        {
            // Both IDs come from this peer, so every peer gives the pair the same views. The RPC
            // goes to the other peers only, and the local pair is built right after with the same
            // arguments and the local wizard index.
            NetworkViewID localId = Network.AllocateViewID();
            NetworkViewID remoteId = Network.AllocateViewID();


            createWizardRpc.Call(RPCMode.Others, position, localId, remoteId, Services.LocalWizardIndex);

            return CreateRemoteWizard(position, localId, remoteId, Services.LocalWizardIndex);
        }
        else
        {
            // Offline there is no RemoteWizard wrapper: the LocalWizard itself is registered,
            // always with index 0.
            LocalWizard wizard = (LocalWizard)Instantiate(_localWizardPrefab, position, Quaternion.identity);

            wizard.Index = 0;

            Services.AddWizard(wizard);

            return wizard;
        }
    }

    private IWizard CreateRemoteWizard(Vector3 position, NetworkViewID localId, NetworkViewID remoteId, int playerIndex)
    {
        // The RemoteWizard is made at the prefab's default pose, and only the LocalWizard is
        // placed at position. Only the RemoteWizard is registered with Services, and it receives
        // the LocalWizard and the player index through SetLocalWizard.
        RemoteWizard remoteWizard = (RemoteWizard)Instantiate(_remoteWizardPrefab);
        remoteWizard.networkView.viewID = remoteId;

        LocalWizard localWizard = (LocalWizard)Instantiate(_localWizardPrefab, position, Quaternion.identity);
        localWizard.networkView.viewID = localId;

        remoteWizard.SetLocalWizard(localWizard, playerIndex);

        Services.AddWizard(remoteWizard);

        return remoteWizard;
    }

    /// <summary>
    /// This is the receiving side of createWizardRpc; it builds the same pair the sender built for
    /// itself.
    /// </summary>
    [RPC]
    private void RPC_Factory_CreateWizard(Vector3 position, NetworkViewID localId, NetworkViewID remoteId, int playerIndex)
    {
        CreateRemoteWizard(position, localId, remoteId, playerIndex);
    }

    public WizardInput CreateWizardInput()
    {
        return (WizardInput)Instantiate(_wizardInputPrefab);
    }

    #endregion

    #region QUICK EFFECT & EFFECT LOGIC

    BaseQuickEffect InstantiateQuickEffect(BaseQuickEffect prefab, Vector3 position, Quaternion rotation, Transform parent)
    {
        BaseQuickEffect inst = (BaseQuickEffect)Instantiate(prefab, position, rotation);

        // With no parent the instance goes under QuickEffectRoot. Position and rotation are set
        // again after reparenting, so the instance ends at the requested world pose.
        if (parent == null)
        {
            inst.transform.parent = QuickEffectRoot;
        }
        else
        {
            inst.transform.parent = parent;
        }

        inst.transform.position = position;
        inst.transform.rotation = rotation;

        return inst;
    }

    public void CreateQuickEffect(BaseQuickEffect prefab, float power=1.0f, Transform parent=null)
    {
        if (prefab != null)
        {
            // The effect spawns at the world origin with the prefab's own rotation; unlike the
            // positional overload, the prefab's stored position is not used.
            CreateQuickEffect(prefab, Vector3.zero, prefab.transform.rotation, power, parent);
        }
    }

    public void CreateQuickEffect(BaseQuickEffect prefab, Vector3 position, float power=1.0f, Transform parent=null)
    {
        if (prefab != null)
        {
            // position is an offset added to the prefab's stored position, so a prefab at (0,1,0)
            // with position (5,0,0) spawns at (5,1,0).
            CreateQuickEffect(prefab, prefab.transform.position + position, prefab.transform.rotation, power, parent);
        }
    }

    public void CreateQuickEffect(BaseQuickEffect prefab, Vector3 position, Quaternion rotation, float power=1.0f, Transform parent=null)
    {
        // Replacement happens before the null check. A matched prefab whose replacement is empty
        // comes back as DummyQuickEffect.Global, so only a null prefab stops here.
        if (currentEffectSettings != null)
        {
            prefab = currentEffectSettings.ReplaceQuickEffect(prefab);
        }

        if (prefab == null) { return; }

        BaseQuickEffect inst = InstantiateQuickEffect(prefab, position, rotation, parent);

        inst.StartEffectAndSound(power);
    }

    public void CreateQuickEffect(BaseQuickEffect prefab, Vector3 position, Vector3 dirPower)
    {
        if (currentEffectSettings != null)
        {
            prefab = currentEffectSettings.ReplaceQuickEffect(prefab);
        }

        if (prefab == null) { return; }

        // This overload always parents under QuickEffectRoot with identity rotation, offset from
        // the prefab's stored position, and hands dirPower to the Vector3 overload of
        // StartEffectAndSound.
        BaseQuickEffect inst = InstantiateQuickEffect(prefab, prefab.transform.position + position, Quaternion.identity, null);

        inst.StartEffectAndSound(dirPower);
    }

    public IBaseEffect CreateEffect(BaseEffect prefab, BaseEffectParams effectParams, float power = 1.0f, Transform parent = null)
    {
        if (prefab == null) { return null; }

        // Unlike the quick-effect overload that takes no position, this one spawns at the prefab's
        // stored position.
        return CreateEffect(prefab, effectParams, prefab.transform.position, prefab.transform.rotation, power, parent);
    }

    public IBaseEffect CreateEffect(BaseEffect prefab, BaseEffectParams effectParams, Vector3 position, float power=1.0f, Transform parent=null)
    {
        if (prefab == null) { return null; }

        return CreateEffect(prefab, effectParams, position, prefab.transform.rotation, power, parent);
    }


    public IBaseEffect CreateEffect(BaseEffect prefab, BaseEffectParams effectParams, Vector3 position, Quaternion rotation, float power=1.0f, Transform parent=null)
    {
        if (currentEffectSettings != null)
        {
            prefab = currentEffectSettings.ReplaceEffect(prefab);
        }


        if (prefab == null) { return null; }

        BaseEffect eff = (BaseEffect)Instantiate(prefab, position, rotation);
        // The instance is activated explicitly so that a prefab saved inactive still runs.
        // Parenting and pose then follow the same rules as quick effects, under EffectRoot by
        // default.
        eff.gameObject.SetActive(true);

        if (parent == null)
        {
            eff.transform.parent = EffectRoot;
        }
        else
        {
            eff.transform.parent = parent;
        }

        eff.transform.position = position;
        eff.transform.rotation = rotation;
        
        IBaseEffect ieff = eff;

        // The effect is started through IBaseEffect with the caller's params and power, and
        // returned so the caller can keep controlling it.
        ieff.StartEffect(effectParams, power);

        return ieff;
    }

    /// <summary>
    /// Without a current EffectSettings, death effects and projectiles pass through unchanged.
    /// </summary>
    public BaseDeathEffect SwitchDeathEffect(BaseDeathEffect effect)
    {
        if (currentEffectSettings != null)
        {
            return currentEffectSettings.ReplaceDeathEffect(effect);
        }

        return effect;
    }

    public RangedProjectileBase SwitchProjectile(RangedProjectileBase projectile)
    {
        if (currentEffectSettings != null)
        {
            return currentEffectSettings.ReplaceProjectile(projectile);
        }

        return projectile;
    }

    /// <summary>
    /// Returns the prefab as given; no replacement is applied to GUI prefabs.
    /// </summary>
    public T GetGuiPrefab<T>(T prefab) where T : Component
    {
        return prefab;
    }
    #endregion

    /// <summary>
    /// One graphics-quality profile: serialized base/replacement pairs that Setup turns into lookup
    /// dictionaries for the Replace methods.
    /// </summary>
    [System.Serializable]
    public class EffectSettings
    {
        /// <summary>
        /// A serialized pair. A null Replacement makes the Replace methods return a shared dummy,
        /// except for projectiles.
        /// </summary>
        [System.Serializable]
        public class Replacer<T>
        {
            [SerializeField]
            private T _baseEffect;

            [SerializeField]
            private T _replacement;

            public T Base
            {
                get { return _baseEffect; }
            }

            public T Replacement
            {
                get { return _replacement; }
            }
        }

        /// <summary>
        /// These closed, non-generic subclasses give each serialized array a concrete element type.
        /// </summary>
        [System.Serializable]
        public class BaseEffectReplacer : Replacer<BaseEffect> { }

        [System.Serializable]
        public class BaseQuickEffectReplacer : Replacer<BaseQuickEffect> { }

        [System.Serializable]
        public class DeathEffectReplacer : Replacer<BaseDeathEffect> { }

        [System.Serializable]
        public class RangedProjectileReplacer : Replacer<RangedProjectileBase> { }

        /// <summary>
        /// Compared with the integer value of GraphicsQuality in Factory.SwitchGraphicsSettings.
        /// </summary>
        [SerializeField]
        private int _settingId;

        [SerializeField]
        private BaseQuickEffectReplacer[] _quickEffects;

        [SerializeField]
        private BaseEffectReplacer[] _effects;

        [SerializeField]
        private DeathEffectReplacer[] _deathEffects;

        [SerializeField]
        private RangedProjectileReplacer[] _projectiles;

        /// <summary>
        /// Setup fills these; until then they are empty, so every Replace call returns its input
        /// unchanged.
        /// </summary>
        private System.Collections.Generic.Dictionary<BaseQuickEffect, BaseQuickEffect> quickEffectReplacers;
        private System.Collections.Generic.Dictionary<BaseEffect, BaseEffect> effectReplacers;
        private System.Collections.Generic.Dictionary<BaseDeathEffect, BaseDeathEffect> deathEffectReplacers;
        private System.Collections.Generic.Dictionary<RangedProjectileBase, RangedProjectileBase> projectileReplacers;

        public EffectSettings()
        {
            quickEffectReplacers = new System.Collections.Generic.Dictionary<BaseQuickEffect, BaseQuickEffect>();
            effectReplacers = new System.Collections.Generic.Dictionary<BaseEffect, BaseEffect>();
            deathEffectReplacers = new System.Collections.Generic.Dictionary<BaseDeathEffect, BaseDeathEffect>();
            projectileReplacers = new System.Collections.Generic.Dictionary<RangedProjectileBase, RangedProjectileBase>();
        }

        /// <summary>
        /// Setup must run only once. Dictionary.Add throws on a Base that is already present, so a
        /// second call, or two pairs with the same Base, raises an exception, and so does a null
        /// Base.
        /// </summary>
        public void Setup()
        {
            foreach (BaseQuickEffectReplacer r in _quickEffects)
            {
                this.quickEffectReplacers.Add(r.Base, r.Replacement);
            }
            
            foreach (BaseEffectReplacer r in _effects)
            {
                this.effectReplacers.Add(r.Base, r.Replacement);
            }

            foreach (DeathEffectReplacer r in _deathEffects)
            {
                this.deathEffectReplacers.Add(r.Base, r.Replacement);
            }

            foreach (RangedProjectileReplacer r in _projectiles)
            {
                this.projectileReplacers.Add(r.Base, r.Replacement);
            }
        }

        public BaseQuickEffect ReplaceQuickEffect(BaseQuickEffect effect)
        {
            if (effect == null)
                return null;

            BaseQuickEffect result;

            // There are three outcomes: null in gives null, a Base mapped to nothing gives
            // DummyQuickEffect.Global, and an unmapped effect is returned as is.
            if (this.quickEffectReplacers.TryGetValue(effect, out result))
            {
                if (result == null)
                    return DummyQuickEffect.Global;

                return result;
            }
            else
            {
                return effect;
            }
        }

        public BaseEffect ReplaceEffect(BaseEffect effect)
        {
            if (effect == null)
                return null;

            BaseEffect result;

            // Same rules as ReplaceQuickEffect, with DummyEffect.Global for an empty replacement.
            if (this.effectReplacers.TryGetValue(effect, out result))
            {
                if (result == null)
                    return DummyEffect.Global;

                return result;
            }
            else
            {
                return effect;
            }
        }

        public BaseDeathEffect ReplaceDeathEffect(BaseDeathEffect effect)
        {
            if (effect == null)
                return null;

            BaseDeathEffect result;

            // Same rules as ReplaceQuickEffect, with DummyDeathEffect.Global for an empty
            // replacement.
            if (this.deathEffectReplacers.TryGetValue(effect, out result))
            {
                if (result == null)
                    return DummyDeathEffect.Global; 

                return result;
            }
            else
            {
                return effect;
            }
        }

        public RangedProjectileBase ReplaceProjectile(RangedProjectileBase projectile)
        {
            if (projectile == null) 
                return null;

            RangedProjectileBase result;

            // There is no dummy here: a projectile mapped to an empty replacement comes back as
            // null.
            if (this.projectileReplacers.TryGetValue(projectile, out result))
            {
                return result;
            }
            else
            {
                return projectile;
            }
        }

        public int SettingsId { get { return this._settingId; } }
    }
}
