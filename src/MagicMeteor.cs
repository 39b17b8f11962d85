/*
 * Moves a falling meteor each fixed update with a constant downward speed and a random or
 * target-seeking sideways speed, and handles its landing once it drops below the ground plane for
 * its depth. Awake creates a shadow effect that OnDestroy stops, along with any approach sound
 * started by StartMeteor. On landing it invokes the explosion magic unless harmless, scatters
 * cluster bombs around the impact when a cluster prefab is set, spawns an optional end effect and
 * destroys itself.
 */
using UnityEngine;
using System.Collections.Generic;

public class MagicMeteor : MagicObject
{
    [SerializeField]
    private float _ySpeed = -15.0f;
    [SerializeField]
    private float _xSpeedMin = -3.0f;
    [SerializeField]
    private float _xSpeedMax = +3.0f;
    [SerializeField]
    private ShadowBlob _shadowPrefab;
    [SerializeField]
    private Elements[] _explosionElements;
    [SerializeField]
    private ExplosionSpellInfo _explosion;
    [SerializeField]
    private BaseQuickEffect _additionalEndEffect;
    [SerializeField]
    private SoundClip _approachSnd;

    [SerializeField]
    private Vector2 _clusterArea = Vector2.zero;
    [SerializeField]
    private BombProjectile _clusterPrefab;
    [SerializeField]
    private int _minClusters;
    [SerializeField]
    private int _maxClusters;
    [SerializeField]
    private Elements[] _clusterElements;
    [SerializeField]
    private List<float> _clusterDamage;

    private IBaseEffect shadow;
    private bool harmless;
    private Vector3 velocity;
    private GameObject target;
    private ISound sound;

    protected override void Awake()
    {
        base.Awake();
        shadow = Services.Factory.CreateEffect((BaseEffect)_shadowPrefab, new BaseEffectParams() { owner = gameObject }, 1.0f, null);
    }

    protected override void OnDestroy()
    {
        if (sound != null)
            sound.Stop();
        
        shadow.StopEffect();
        
        base.OnDestroy();
    }

    protected override void OnKilled()
    {
        UnityEngine.Object.Destroy(gameObject);
    }

    public void StartMeteor(Vector3 pos, bool harmless)
    {
        this.harmless = harmless;

        transform.position = pos;

        // The horizontal speed is rolled once per meteor between _xSpeedMin and _xSpeedMax; the
        // vertical speed is fixed.
        velocity.x = UnityEngine.Random.Range(_xSpeedMin, _xSpeedMax);
        velocity.y = _ySpeed;

        if (_approachSnd != null)
            sound = Services.SoundManager.CreateTransformSound(_approachSnd, transform, true);
    }
    /// <summary>
    /// Runs the untargeted setup first, then stores the target so DoFixedUpdate replaces the rolled
    /// x speed.
    /// </summary>
    public void StartMeteor(Vector3 pos, GameObject target, bool harmless)
    {
        StartMeteor(pos, harmless);
        this.target = target;
    }

    protected override void DoFixedUpdate()
    {
        if (target != null)
        {
            Vector3 dist = target.transform.position - transform.position;
            // Time to reach the target's height at the constant vertical speed; x and z speeds are
            // then set so the meteor arrives over the target at that moment. Example: 15 units
            // above with _ySpeed -15 gives 1 s, so a target 3 units to the right gives an x speed
            // of 3. Near-zero times are skipped to avoid dividing by almost nothing.
            float tToGround = Mathf.Abs(dist.y / velocity.y);
            if (Mathf.Abs(tToGround) > 0.001f)
            {
                velocity.x = dist.x / tToGround;
                velocity.z = dist.z / tToGround;
            }
        }

        Vector3 pos = transform.position;
        pos += velocity * Time.deltaTime;
        // The ground height depends on depth z, so landing is tested against the plane at the new
        // position.
        float planePos = WorldPosition.GetGroundPlaneForDepth(pos.z);
        bool disappear = false;
        if (pos.y < planePos)
        {
            // Clamped onto the plane so the explosion is invoked at ground level.
            pos.y = planePos;
            if (!harmless)
            {
                IMagic magic = Services.LogicData.Magics.GetMagicForInfo(_explosion);
                List<Element> elements = new List<Element>();
                foreach (Elements element in _explosionElements)
                    elements.Add(Services.LogicData.Elements.GetElementForType(element));
                magic.Invoke(null, pos, elements);
            }
            if (_clusterPrefab != null)
            {
                List<Element> clusterElements = Services.LogicData.Elements.GetElementsForTypes(_clusterElements);
                List<QuickElement> clusterDamage = Element.Combine(_clusterDamage, clusterElements, DefaultLogicModifier.Global);

                Rect bounds = Services.LevelManager.LevelBounds;
                WorldPosition thisBase = pos;
                // Unity's integer Random.Range excludes its upper bound, so the count lies between
                // _minClusters and _maxClusters - 1.
                for (int i = UnityEngine.Random.Range(_minClusters, _maxClusters); i > 0; i--)
                {
                    WorldPosition pic = thisBase;
                    const int MAX_CLUSTER_TRIES = 10;
                    int tries = MAX_CLUSTER_TRIES;

                    // X is picked once; only Y is rerolled, up to 11 times, to land within the
                    // level's vertical bounds at least 0.5 above yMin. If no roll fits, the last
                    // rolled Y is used.
                    pic.X = thisBase.X + UnityEngine.Random.Range(-_clusterArea.x, _clusterArea.x);
                    do {
                        pic.Y = thisBase.Y + UnityEngine.Random.Range(-_clusterArea.y, _clusterArea.y);
                        if (pic.Y >= bounds.yMin + 0.5f && pic.Y <= bounds.yMax)
                            break;
                    } while (tries-- > 0);

                    // Clusters start from transform.position, which still holds this step's
                    // position before the move and clamp, and fly to the picked point.
                    RangedProjectileBase.MakeProjectile(_clusterPrefab, DummyEntity.Global, transform.position, pic, clusterDamage);
                }
            }
            disappear = true;
        }

        transform.position = pos;

        if (disappear)
        {
            if (_additionalEndEffect != null)
                Services.Factory.CreateQuickEffect(_additionalEndEffect, transform.position, 1.0f, null);

            UnityEngine.Object.Destroy(gameObject);
        }
    }
}
