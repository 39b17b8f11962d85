/*
 * Level actions: each component performs one change in response to a level event. In Awake each
 * one subscribes a single handler to its LevelEventListenerBase's OnFire event, and in OnDestroy
 * it unsubscribes. The changes are activating elements, toggling, moving or destroying objects,
 * changing equips, clearing magic objects, firing raw events, updating counters or score, killing
 * or moving entities, playing animation, music or sound, ending the level and blocking reloads.
 * Most handlers finish by destroying their own GameObject when _destroyWhenDone is set. That
 * destruction runs OnDestroy, which removes the handler, so a component set this way acts only
 * once.
 */
using UnityEngine;

/// <summary>
/// Component that activates an Elements based on a <see cref="LevelData"/>
/// event.
/// </summary>
[AddComponentMenu("iMagicka/Level/Actions/Activate elements")]
public class ActivateElementsAction : MonoBehaviour 
{
    /// <summary>
    /// Source of the trigger. If it is left null, Awake subscribes nothing and this component never
    /// acts; every action class below follows the same rule.
    /// </summary>
    [SerializeField]
    private LevelEventListenerBase _listener;

    [SerializeField]
    private LevelData.ElementActivateMode _mode;

    /// <summary>
    /// When fired, these flags are OR'd into one mask, so an empty array yields Elements.None and a
    /// duplicate entry has no extra effect.
    /// </summary>
    [SerializeField]
    private Elements[] _elements;

    /// <summary>
    /// Defaults to true, making the action one-shot; with false the component stays subscribed and
    /// repeats on every firing.
    /// </summary>
    [SerializeField]
    private bool _destroyWhenDone = true;

    #region Unity methods

    private void Awake()
    {
        if (this._listener != null)
        {
            // Subscribing in Awake rather than Start means an event fired before Start is still
            // received, provided the listener already exists.
            this._listener.OnFire += DoActivateElementsAction;
        }
    }

    private void OnDestroy()
    {
        if (this._listener != null)
        {
             // Removing the handler keeps the listener from invoking a method on a destroyed
             // component.
             this._listener.OnFire -= DoActivateElementsAction;
        }
    }
    #endregion

    #region Private methods

    /// <summary>
    /// Builds one bitmask from all configured flags and makes a single ActivateElement call with
    /// _mode. For example, two entries with different flags give a mask with both bits set. When
    /// LevelData is null nothing is activated, but the self-destruction below still happens.
    /// </summary>
    private void DoActivateElementsAction()
    {
        LevelData data = Services.LevelManager.LevelData;

        if (data != null)
        {
            Elements mask = Elements.None;

            foreach (Elements elem in this._elements)
            {
                mask |= elem;
            }

            data.ActivateElement(mask, this._mode);
        }

        if (this._destroyWhenDone)
        {
            // Destroying the GameObject triggers OnDestroy, which unsubscribes from the listener.
            Destroy(this.gameObject);
        }
    }

    #endregion

}

/// <summary>
/// Component that activates a <see cref="GameObject"/> based on a <see cref="LevelData"/>
/// event.
/// </summary>
[AddComponentMenu("iMagicka/Level/Actions/Activate object")]
public class ActivateObjectAction : MonoBehaviour
{
    [SerializeField]
    private LevelEventListenerBase _listener;

    [SerializeField]
    private GameObject _object;

    [SerializeField]
    private GameObject[] _additionalObjects;

    /// <summary>
    /// The value handed to SetActive for every target: true shows them and false hides them.
    /// </summary>
    [SerializeField]
    private bool _activate = true;

    [SerializeField]
    private bool _destroyWhenDone = true;

    #region Unity methods

    private void Awake()
    {
        if (this._listener != null)
        {
            this._listener.OnFire += DoActivateAction;
        }
    }

    private void OnDestroy()
    {
        if (this._listener != null)
        {
            this._listener.OnFire -= DoActivateAction;
        }
    }
    #endregion

    #region Private methods

    private void DoActivateAction()
    {
        // The primary object and each additional object all receive the same active state.
        NGUITools.SetActive(this._object, this._activate);

        // Only the array reference is checked for null; its entries are passed through as they
        // are.
        if (this._additionalObjects != null)
        {
            foreach (GameObject additional in this._additionalObjects)
            {
                NGUITools.SetActive(additional, this._activate);
            }
        }

        if (this._destroyWhenDone)
        {
            Destroy(this.gameObject);
        }
    }
    #endregion
}

/// <summary>
/// Component that changes the additional level equips based on a <see cref="LevelData"/>
/// event.
/// </summary>
[AddComponentMenu("iMagicka/Level/Actions/Change level equips")]
public class ChangeEquipAction : MonoBehaviour
{
    [SerializeField]
    private LevelEventListenerBase _listener;

    [SerializeField]
    private EquipableItem[] _itemsToEquip;

    [SerializeField]
    private EquipableItem[] _itemsToUnequip;

    [SerializeField]
    private bool _destroyWhenDone = true;

    #region Unity methods

    private void Awake()
    {
        if (this._listener != null)
        {
            this._listener.OnFire += DoChangeEquipAction;
        }
    }

    private void OnDestroy()
    {
        if (this._listener != null)
        {
            this._listener.OnFire -= DoChangeEquipAction;
        }
    }
    #endregion

    #region Private methods

    private void DoChangeEquipAction()
    {
        // LevelData is read without a null check, so this action expects a loaded level.
        LevelData data = Services.LevelManager.LevelData;

        // Removal runs before addition. The local wizard then calls UpdateEquips so the changed
        // lists take effect on it.
        data.RemoveAdditionalEquips(this._itemsToUnequip);
        data.AddAdditionalEquips(this._itemsToEquip);

        Services.GetLocalWizard().UpdateEquips();

        if (this._destroyWhenDone)
        {
            Destroy(this.gameObject);
        }
    }
    #endregion

}

/// <summary>
/// Component that clears all magical objects based on a <see cref="LevelData"/>
/// event.
/// </summary>
[AddComponentMenu("iMagicka/Level/Actions/Clear objects")]
public class ClearObjectsAction : MonoBehaviour
{
    [SerializeField]
    private LevelEventListenerBase _listener;

    [SerializeField]
    private bool _destroyWhenDone = true;

    #region Unity methods

    private void Awake()
    {
        if (this._listener != null)
        {
            this._listener.OnFire += DoClearObjectsAction;
        }
    }

    private void OnDestroy()
    {
        if (this._listener != null)
        {
            this._listener.OnFire -= DoClearObjectsAction;
        }
    }
    #endregion

    #region Private methods

    private void DoClearObjectsAction()
    {
        // Delegates the whole clearing to MagicObject.KillAll, passing false.
        MagicObject.KillAll(false);

        if (this._destroyWhenDone)
        {
            Destroy(this.gameObject);
        }
    }

    #endregion

}

/// <summary>
/// Component that destroys a <see cref="GameObject"/> based on a <see cref="LevelData"/>
/// event.
/// </summary>
[AddComponentMenu("iMagicka/Level/Actions/Destroy object")]
public class DestroyObjectAction : MonoBehaviour
{
    [SerializeField]
    private LevelEventListenerBase _listener;

    [SerializeField]
    private GameObject _object;

    /// <summary>
    /// When true, destruction of _object is deferred from the event callback to this component's
    /// next FixedUpdate.
    /// </summary>
    [SerializeField]
    private bool _destroyOnNextUpdate;

    [SerializeField]
    private bool _destroyWhenDone = true;

    #region Unity methods

    private void Awake()
    {
        if (this._listener != null)
        {
            this._listener.OnFire += DoDestroyObjectAction;
        }

        // Starts disabled so FixedUpdate does not run; without this the target would be destroyed
        // on the first physics step, without any event.
        this.enabled = false;
    }

    private void OnDestroy()
    {
        if (this._listener != null)
        {
            this._listener.OnFire -= DoDestroyObjectAction;
        }
    }
    #endregion

    #region Private methods

    private void DoDestroyObjectAction()
    {
        // Deferred mode only enables the component. The actual destruction, including
        // self-destruction, then happens in FixedUpdate.
        if(this._destroyOnNextUpdate)
        {
            this.enabled = true;
        }
        else
        {
            Destroy(this._object);
            if (this._destroyWhenDone)
            {
                Destroy(this.gameObject);
            }
        }
        
    }

    /// <summary>
    /// Runs only after DoDestroyObjectAction has enabled the component in deferred mode. It
    /// disables itself so that, when the component survives, the destruction is not repeated every
    /// step.
    /// </summary>
    private void FixedUpdate()
    {
        Destroy(this._object);

        this.enabled = false;

        if (this._destroyWhenDone)
        {
            Destroy(this.gameObject);
        }
    }
    #endregion

}

/// <summary>
/// Component that ends the level based on a <see cref="LevelData"/>
/// event.
/// </summary>
[AddComponentMenu("iMagicka/Level/Actions/End level")]
public class EndLevelAction : MonoBehaviour
{
    [SerializeField]
    private LevelEventListenerBase _listener;

    [SerializeField]
    private bool _destroyWhenDone = true;

    #region Unity methods

    private void Awake()
    {
        if (this._listener != null)
        {
            this._listener.OnFire += DoEndLevelAction;
        }
    }

    private void OnDestroy()
    {
        if (this._listener != null)
        {
            this._listener.OnFire -= DoEndLevelAction;
        }
    }
    #endregion

    #region Private methods

    private void DoEndLevelAction()
    {
        // Only the server or a single-player game sends the network "endLevel" event; on a client
        // the action does nothing except destroy itself when configured to.
        if (Services.NetworkManager.IsServerOrSingle)
        {
            Services.NetworkManager.SendSimpleEvent("endLevel", string.Empty);
        }

        if (this._destroyWhenDone)
        {
            Destroy(this.gameObject);
        }
    }
    #endregion

}

/// <summary>
/// Component that fires event based on a <see cref="LevelData"/>
/// event.
/// </summary>
[AddComponentMenu("iMagicka/Level/Actions/Fire events")]
public class FireEventsAction : MonoBehaviour 
{
    [SerializeField]
    private LevelEventListenerBase _listener;

    [SerializeField]
    private int[] _eventIds;

    [SerializeField]
    private bool _destroyWhenDone = true;

    #region Unity methods

    private void Awake()
    {
        if (this._listener != null)
        {
            this._listener.OnFire += DoFireEventsAction;
        }
    }

    private void OnDestroy()
    {
        if (this._listener != null)
        {
            this._listener.OnFire -= DoFireEventsAction;
        }
    }
    #endregion

    #region Private methods

    private void DoFireEventsAction()
    {
        LevelData data = Services.LevelManager.LevelData;

        if (data != null)
        {
            // Ids fire in array order, and a duplicate id fires twice.
            foreach (int evt in this._eventIds)
            {
                data.FireRawEvent(evt);
            }
        }

        if (this._destroyWhenDone)
        {
            Destroy(this.gameObject);
        }
    }

    #endregion

}

/// <summary>
/// Component that updates a <see cref="LevelCounter"/> based on a <see cref="LevelData"/>
/// event.
/// </summary>
[AddComponentMenu("iMagicka/Level/Actions/Update level counter")]
public class IncreaseCounterAction : MonoBehaviour
{
    [SerializeField]
    private LevelEventListenerBase _listener;

    [SerializeField]
    private LevelCounter _counter;

    [SerializeField]
    private string _counterName;

    [SerializeField]
    private int _amount;

    [SerializeField]
    private LevelCounter.UpdateMode _mode;

    [SerializeField]
    private bool _destroyWhenDone = true;

    #region Unity methods

    private void Awake()
    {
        if (this._listener != null)
        {
            this._listener.OnFire += DoUpdateCounterAction;
        }

        // A directly assigned counter takes precedence. A lookup by name happens only when no
        // reference is set and the name is non-empty, and it is done once here, so a failed lookup
        // leaves the action without a counter.
        if (this._counter == null && !string.IsNullOrEmpty(this._counterName))
        {
            this._counter = LevelCounter.FindCounter(this._counterName);
        }
    }

    private void OnDestroy()
    {
        if (this._listener != null)
        {
            this._listener.OnFire -= DoUpdateCounterAction;
        }
    }
    #endregion

    #region Private methods

    private void DoUpdateCounterAction()
    {
        // Without a counter the update is skipped, but the self-destruction still applies.
        if(this._counter != null)
        {
            this._counter.UpdateCounter(this._amount, this._mode);
        }

        if (this._destroyWhenDone)
        {
            Destroy(this.gameObject);
        }
    }
    #endregion
}

/// <summary>
/// Component that increases the current level score based on a <see cref="LevelData"/>
/// event.
/// </summary>
[AddComponentMenu("iMagicka/Level/Actions/Increase level score counter")]
public class IncreaseScoreAction : MonoBehaviour
{
    [SerializeField]
    private LevelEventListenerBase _listener;

    [SerializeField]
    private int _amount;

    /// <summary>
    /// Defaults to Increase, so _amount is added to the level score unless another mode is chosen.
    /// </summary>
    [SerializeField]
    private LevelData.ScoreSetMode _mode = LevelData.ScoreSetMode.Increase;

    /// <summary>
    /// Unlike most actions this defaults to false, so the score changes on every firing.
    /// </summary>
    [SerializeField]
    private bool _destroyWhenDone;

    #region Unity methods

    private void Awake()
    {
        if (this._listener != null)
        {
            this._listener.OnFire += DoIncreaseScoreAction;
        }
    }

    private void OnDestroy()
    {
        if (this._listener != null)
        {
            this._listener.OnFire -= DoIncreaseScoreAction;
        }
    }
    #endregion

    #region Private methods
    private void DoIncreaseScoreAction()
    {
        Services.LevelManager.UpdateLevelScore(this._amount, this._mode);

        if (this._destroyWhenDone)
        {
            Destroy(this.gameObject);
        }
    }
    #endregion
}

/// <summary>
/// Component that kills mortals based on a <see cref="LevelData"/>
/// event.
/// </summary>
[AddComponentMenu("iMagicka/Level/Actions/Kill entities")]
public class KillEntityAction : MonoBehaviour
{
    [SerializeField]
    private LevelEventListenerBase _listener;

    [SerializeField]
    private EntityMatcher[] _entities;

    [SerializeField]
    private int _deathVariation;

    [SerializeField]
    private KillableBase.GibMode _gibMode;

    [SerializeField]
    private float _deathPower;

    [SerializeField]
    private Vector3 _gibDirScale = Vector3.one;

    [SerializeField]
    private bool _destroyWhenDone = true;

    /// <summary>
    /// Built once in Awake and shared by every kill this component performs.
    /// </summary>
    private KillableBase.DeathInfo deathInfo;

    #region Unity methods

    /// <summary>
    /// Prepares the death description before subscribing. A Piercing element combined at strength 0
    /// forms the hit, with a zero position and zero magnitude, and forceGib is set only for
    /// GibMode.ForceGib.
    /// </summary>
    private void Awake()
    {
        Element deathElement = Services.LogicData.Elements.GetElementForType(Elements.Piercing);
        var elements = Element.Combine(0.0f, deathElement, DefaultLogicModifier.Global);
        HitData.HitOptions options = new HitData.HitOptions(false, 0, false);
        if (this._gibMode == KillableBase.GibMode.ForceGib)
        {
            options.forceGib = true;
        }

        HitData data = new HitData(DefaultLogicModifier.Global, Vector3.zero, elements, HitData.HitMode.Normal, 0.0f, options);
        this.deathInfo = new KillableBase.DeathInfo(this._gibMode, this._deathVariation, null, data);

        if (this._listener != null)
        {
            this._listener.OnFire += DoKillEntitiesAction;
        }
    }

    private void OnDestroy()
    {
        if (this._listener != null)
        {
            this._listener.OnFire -= DoKillEntitiesAction;
        }
    }
    #endregion

    #region Private methods

    private void DoKillEntitiesAction()
    {
        // Every live entity is tested against the matchers. The break stops at the first match, so
        // an entity matching several matchers is still killed only once.
        foreach (BaseEntity entity in BaseEntity.AllEntities())
        {
            bool found = false;

            foreach (EntityMatcher matcher in this._entities)
            {
                if (matcher.Match(entity.Entity))
                {
                    found = true;
                    break;
                }
            }

            if (found)
            {
                KillableBase killable = entity.GetComponent<KillableBase>();
                // _deathPower and _gibDirScale go to ForceKill unchanged, together with the shared
                // death info.
                killable.ForceKill(this._deathPower, this._gibDirScale, this.deathInfo);
            }
        }

        if (this._destroyWhenDone)
        {
            Destroy(this.gameObject);
        }
    }

    #endregion

}

/// <summary>
/// Component that forces a <see cref="WizardEntity"/> to move based on a <see cref="LevelData"/>
/// event.
/// </summary>
[AddComponentMenu("iMagicka/Level/Actions/Move entity")]
public class MoveEntityAction : MonoBehaviour 
{
    [SerializeField]
    private LevelEventListenerBase _listener;

    /// <summary>
    /// A single matcher; every entity it accepts is moved, not only the first.
    /// </summary>
    [SerializeField]
    private EntityMatcher _entity;

    [SerializeField]
    private bool _stop;

    [SerializeField]
    private bool _destroyWhenDone = true;

    #region Unity methods

    private void Awake()
    {
        if (this._listener != null)
        {
            this._listener.OnFire += DoMoveEntityAction;
        }
    }

    private void OnDestroy()
    {
        if (this._listener != null)
        {
            this._listener.OnFire -= DoMoveEntityAction;
        }
    }
    #endregion

    #region Private methods

    /// <summary>
    /// With _stop set, the entity is halted and no target is used. Otherwise the destination is
    /// this component's own position converted to a WorldPosition, and only IWizard and EnemyBase
    /// entities are moved; other matched types are left alone.
    /// </summary>
    private void MoveEntity(IEntity entity)
    {
        if (this._stop)
        {
            entity.Stop();
            return;
        }

        // Hack hack
        if (entity is IWizard)
        {
            ((IWizard)entity).MoveTo((WorldPosition)base.transform.position);
        }
        else if (entity is EnemyBase)
        {
            ((EnemyBase)entity).MoveTo((WorldPosition)base.transform.position);
        }
    }

    private void DoMoveEntityAction()
    {
        foreach (BaseEntity entity in BaseEntity.AllEntities())
        {
            IEntity target = entity.Entity;

            if (this._entity.Match(target))
            {
                this.MoveEntity(target);
            }
        }

        if (this._destroyWhenDone)
        {
            Destroy(this.gameObject);
        }
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.magenta;
        // Draws the destination as a half-unit magenta cube at the same converted position the
        // entities are sent to.
        Gizmos.DrawCube((Vector3)(WorldPosition)base.transform.position, Vector3.one * 0.5f);
    }
    #endregion
}

/// <summary>
/// Component that moves a <see cref="Transform"/> to a <see cref="Transform"/>
/// based on a <see cref="LevelData"/> event.
/// </summary>
[AddComponentMenu("iMagicka/Level/Actions/Move object")]
public class MoveObjectAction : MonoBehaviour 
{
    [SerializeField]
    private LevelEventListenerBase _listener;

    [SerializeField]
    private Transform _object;

    [SerializeField]
    private Transform _target;

    [SerializeField]
    private bool _moveX = true;

    [SerializeField]
    private bool _moveY = true;

    [SerializeField]
    private bool _moveZ = true;

    [SerializeField]
    private bool _smoothMotion;

    [SerializeField]
    private float _time = 2.0f;

    [SerializeField]
    private bool _destroyWhenDone = true;

    [SerializeField]
    private int _eventId;

    [SerializeField]
    private bool _fireEventWhenDone;

    /// <summary>
    /// When set, SetupMovement raises the target by the height of the object's NGUI widget bounds
    /// before moving.
    /// </summary>
    [SerializeField]
    private bool _useObjectHeight;

    [SerializeField]
    private bool _useLocalPosition = false;

    /// <summary>
    /// When set, _time is treated as a speed and replaced by a duration in SetupMovement.
    /// </summary>
    [SerializeField]
    private bool _timeIsSpeed = false;
    
    /// <summary>
    /// Kept only when an event must fire on completion, so that OnDestroy and FireEvent can cancel
    /// the completion callback.
    /// </summary>
    private CutsceneMover mover;

    #region Unity methods

    private void Awake()
    {
        if (this._listener != null)
        {
            this._listener.OnFire += DoMoveAction;
        }
    }

    /// <summary>
    /// Adjusts the movement before each move. Both adjustments change persistent state: the target
    /// transform itself is shifted and _time is overwritten, so they accumulate if the action fires
    /// more than once. The height shift uses the local or world position according to
    /// _useLocalPosition.
    /// </summary>
    private void SetupMovement()
    {
        if (this._useObjectHeight)
        {
            Vector3 size = NGUIMath.CalculateAbsoluteWidgetBounds(this._object.transform).size;
            if(this._useLocalPosition)
            {
                Vector3 pos = this._target.transform.localPosition;
                pos.y += size.y;
                this._target.transform.localPosition = pos;
            }
            else
            {
                Vector3 pos = this._target.transform.position;
                pos.y += size.y;
                this._target.transform.position = pos;
            }
        }

        if (this._timeIsSpeed)
        {
            // The distance is always measured between world positions. For example, 10 units at a
            // speed of 5 gives a duration of 2 seconds.
            float distance = Vector3.Distance(this._target.position, this._object.transform.position);
            this._time = distance / this._time;
        }

    }
    private void OnDestroy()
    {

        if (this._listener != null)
        {
            this._listener.OnFire -= DoMoveAction;
        }

        // Cancels a pending completion callback so the mover cannot call FireEvent on this
        // destroyed component.
        if(this.mover != null)
        {
            this.mover.CancelOnDone(this.FireEvent);
        }
    }
    #endregion

    #region Private methods

    private void DoMoveAction()
    {
        this.SetupMovement();

        // The mover lives on the moved object, not on this component, so it can outlast this
        // action.
        CutsceneMover mover = CutsceneMover.GetOrCreate(this._object.gameObject);

        // Axis mask: each disabled axis is zeroed. For example, _moveY false gives (1, 0, 1).
        Vector3 axes = Vector3.one;
        if (!this._moveX)
        {
            axes.x = 0.0f;
        }
        if (!this._moveY)
        {
            axes.y = 0.0f;
        }
        if (!this._moveZ)
        {
            axes.z = 0.0f;
        }

        // With an event requested, self-destruction waits until the move completes and FireEvent
        // runs. Otherwise the move starts and this component may be destroyed at once.
        if (this._fireEventWhenDone)
        {
            this.mover = mover;
            mover.DoMove(this._target, this._time, axes, this._useLocalPosition, this._smoothMotion, this.FireEvent);
        }
        else
        {
            mover.DoMove(this._target, this._time, axes, this._useLocalPosition, this._smoothMotion);

            if (this._destroyWhenDone)
            {
                Destroy(this.gameObject);
            }
        }
    }
    /// <summary>
    /// Completion callback: it fires the configured raw event, then cancels its own registration
    /// and clears mover so OnDestroy does not cancel it again, and finally destroys itself when
    /// configured to.
    /// </summary>
    private void FireEvent()
    {
        Services.LevelManager.LevelData.FireRawEvent(this._eventId);
        if (this.mover != null)
        {
            this.mover.CancelOnDone(this.FireEvent);
            this.mover = null;
        }

        if (this._destroyWhenDone)
        {
            Destroy(this.gameObject);
        }
    }

    private void OnDrawGizmosSelected()
    {

        if (this._object != null && this._target != null)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawLine(this._object.transform.position, this._target.position);
        }
    }
    #endregion
}

/// <summary>
/// Component that plays an <see cref="Animation"/> based on a <see cref="LevelData"/>
/// event.
/// </summary>
[AddComponentMenu("iMagicka/Level/Actions/Play animation")]
public class PlayAnimationAction : MonoBehaviour 
{
    /// <summary>
    /// Defines how an animation should be played.
    /// </summary>
    public enum PlayMode
    {
        /// <summary>
        /// Just play the animation, fading into it.
        /// </summary>
        Normal = 0,
        /// <summary>
        /// Play the animation at a higher layer.
        /// </summary>
        Add,
        /// <summary>
        /// Remove a layered animation.
        /// </summary>
        Remove,
    }

    [SerializeField]
    private LevelEventListenerBase _listener;

    [SerializeField]
    private Animation _object;

    [SerializeField]
    private AnimationClip _clip;

    [SerializeField]
    private float _fadeInLength = 0.1f;

    [SerializeField]
    private PlayAnimationAction.PlayMode _playMode;

    /// <summary>
    /// Defaults to false, so the animation can be replayed on every firing.
    /// </summary>
    [SerializeField]
    private bool _destroyWhenDone;

    #region Unity methods

    private void Awake()
    {
        if (this._listener != null)
        {
            this._listener.OnFire += DoPlayAnimationAction;
        }
    }

    private void OnDestroy()
    {
        if (this._listener != null)
        {
            this._listener.OnFire -= DoPlayAnimationAction;
        }
    }
    #endregion

    #region Private methods

    private void DoPlayAnimationAction()
    {
        if (this._playMode == PlayAnimationAction.PlayMode.Normal)
        {
            // Normal mode cross-fades to the clip over _fadeInLength seconds and stops all other
            // states.
            this._object.CrossFade(this._clip.name, this._fadeInLength, UnityEngine.PlayMode.StopAll);
        }
        else if (this._playMode == PlayAnimationAction.PlayMode.Add)
        {
            // After the loop this holds the highest layer among all states. The clip is placed one
            // layer above it; for example, states on layers 0 and 2 put the clip on layer 3,
            // blended at full weight.
            int lowestLayer = 0;

            foreach (AnimationState state in this._object)
            {
                lowestLayer = System.Math.Max(lowestLayer, state.layer);
            }

            // Indexing by clip name assumes the clip is already registered on the Animation
            // component.
            var layer = this._object[this._clip.name];

            layer.layer = lowestLayer + 1;
            layer.blendMode = AnimationBlendMode.Blend;
            layer.weight = 1.0f;
            this._object.Play(this._clip.name);
        }
        else if (this._playMode == PlayAnimationAction.PlayMode.Remove)
        {
            // Remove mode returns the clip to its first frame and samples that pose, then puts the
            // state back on layer 0 and disables it.
            var layer = this._object[this._clip.name];
            
            layer.normalizedTime = 0.0f; // Reset the animation

            this._object.SampleAnimation(this._clip, 0.0f); // Reset the animation again

            layer.layer = 0;
            layer.enabled = false;
        }

        if (this._destroyWhenDone)
        {
            Destroy(this.gameObject);
        }
    }

    #endregion
}

/// <summary>
/// Component that plays music based on a <see cref="LevelData"/>
/// event.
/// </summary>
[AddComponentMenu("iMagicka/Level/Actions/Play music")]
public class PlayMusicAction : MonoBehaviour 
{
    [SerializeField]
    private LevelEventListenerBase _listener;

    [SerializeField]
    private MusicId _song;

    [SerializeField]
    private float _fadeTime = 2.0f;

    [SerializeField]
    private bool _destroyWhenDone = true;

    #region Unity methods

    private void Awake()
    {
        if (this._listener != null)
        {
            this._listener.OnFire += DoPlayMusicAction;
        }
    }

    private void OnDestroy()
    {
        if (this._listener != null)
        {
            this._listener.OnFire -= DoPlayMusicAction;
        }
    }
    #endregion

    #region Private methods

    private void DoPlayMusicAction()
    {
        // A null song fades the current music out over _fadeTime; otherwise the given song is
        // played with that fade.
        if (this._song == null)
        {
            Services.SoundManager.StopMusic(this._fadeTime);
        }
        else
        {
            Services.SoundManager.PlayMusic(this._song, this._fadeTime);
        }

        if (this._destroyWhenDone)
        {
            Destroy(this.gameObject);
        }
    }
    #endregion
}

/// <summary>
/// Component that plays sound based on a <see cref="LevelData"/>
/// event.
/// </summary>
[AddComponentMenu("iMagicka/Level/Actions/Play sound")]
public class PlaySoundAction : MonoBehaviour
{
    [SerializeField]
    private LevelEventListenerBase _listener;

    [SerializeField]
    private SoundClip _sound;

    [SerializeField]
    private bool _destroyWhenDone;

    #region Unity methods

    private void Awake()
    {
        if (this._listener != null)
        {
            this._listener.OnFire += DoPlaySoundAction;
        }
    }

    private void OnDestroy()
    {
        if (this._listener != null)
        {
            this._listener.OnFire -= DoPlaySoundAction;
        }
    }

    #endregion

    #region Private methods

    private void DoPlaySoundAction()
    {
        if (this._sound != null)
        {
            // The sound plays at this component's position; with no sound assigned, nothing plays.
            Services.SoundManager.PlayPositionedSound(this._sound, base.transform.position);
        }

        if (this._destroyWhenDone)
        {
            Destroy(this.gameObject);
        }
    }

    #endregion

}

/// <summary>
/// Component that prevents the level from reloading based on a <see cref="LevelData"/>
/// event.
/// </summary>
[AddComponentMenu("iMagicka/Level/Actions/Prevent reload")]
public class PreventReloadAction : MonoBehaviour 
{
    [SerializeField]
    private LevelEventListenerBase _listener;

    [SerializeField]
    private bool _prevent = true;

    [SerializeField]
    private bool _destroyWhenDone = true;

    #region Unity methods

    private void Awake()
    {
        if (this._listener != null)
        {
            this._listener.OnFire += DoPreventReloadAction;
        }
    }

    private void OnDestroy()
    {
        if (this._listener != null)
        {
            this._listener.OnFire -= DoPreventReloadAction;
        }
    }
    #endregion

    #region Private methods

    private void DoPreventReloadAction()
    {
        // Sets the flag to _prevent, so a component configured with false can lift a block set
        // earlier.
        Services.WizardInput.PreventReload = this._prevent;

        if (this._destroyWhenDone)
        {
            Destroy(this.gameObject);
        }
    }

    #endregion

}
