/*
 * Shows one level on the map: when unlocked, it spawns a progress dot, an optional star badge and
 * an optional proximity effect as children of its transform, and DestroyUnlockGraphics removes
 * them again. CreateUnlockGraphics picks the dot prefab from the level's size and from its stored
 * state (cleared, visited or not visited). The first time a level is shown, it marks the level as
 * no longer recent and adds an unlock effect. Once DoSetTrackTarget has a target, FixedUpdate
 * measures the target's planar distance to the dot and switches the proximity effect on or off.
 * Graphics must exist before tracking starts, because DoSetTrackTarget checks for the dot and the
 * proximity effect.
 */
using System;
using UnityEngine;

public class LevelMapNode : MapNode
{
    [SerializeField]
    private SceneId _level;
    [SerializeField]
    private GameObject[] _notVisitedDots;
    [SerializeField]
    private GameObject[] _visitedDots;
    [SerializeField]
    private GameObject[] _clearedDots;
    [SerializeField]
    private GameObject[] _notVisitedSideDots;
    [SerializeField]
    private GameObject[] _stars;
    [SerializeField]
    private Vector2 _starOffset = new Vector2(0.2f, 0.2f);
    [SerializeField]
    private GameObject _unlockEffect;
    [SerializeField]
    private GameObject _proximityEffect;
    /// <summary>
    /// Instances spawned at unlock time; DestroyUnlockGraphics destroys them.
    /// </summary>
    private GameObject effect;
    private GameObject proxEffect;
    private ParticleSystem proxParts;
    private GameObject dot;
    private GameObject star;
    /// <summary>
    /// Set by DoSetTrackTarget and read each physics step to measure proximity.
    /// </summary>
    private Transform trackingTarget;

    public override SceneId SceneId
    {
        get
        {
            return this._level;
        }
    }

    protected override bool Clickable
    {
        get
        {
            // True when the level allows any mode, or when its Single/Multi mode matches whether
            // networking is in use; a Multi level with no network gives false.
            return this._level.EnableFor == SceneId.EnableMode.Any || (this._level.EnableFor == SceneId.EnableMode.Single && !Services.NetworkManager.NetworkInUse) || (this._level.EnableFor == SceneId.EnableMode.Multi && Services.NetworkManager.NetworkInUse);
        }
    }

    protected override bool CreateUnlockGraphics()
    {
        // Nodes not enabled for the current mode get no graphics and report false.
        if (this._level.EnableFor == SceneId.EnableMode.Any || (this._level.EnableFor == SceneId.EnableMode.Single && !Services.NetworkManager.NetworkInUse) || (this._level.EnableFor == SceneId.EnableMode.Multi && Services.NetworkManager.NetworkInUse))
        {
            // The numeric value of Size, capped at the length of _clearedDots; a Size of value 1
            // with three cleared dots gives index 1.
            int dotIndex = Mathf.Min(this._clearedDots.Length, (int)this._level.Size);
            // Survival levels always use index 1, whatever their numeric size.
            if (this._level.Size == LevelSize.Survival)
            {
                dotIndex = 1;
            }
            if (this._proximityEffect != null)
            {
                this.proxEffect = (GameObject)UnityEngine.Object.Instantiate(this._proximityEffect, base.transform.position, Quaternion.identity);
                // Parenting after Instantiate keeps the world transform, so the prefab's local
                // scale and position are copied afterwards to place the effect relative to this
                // node as the prefab intends.
                this.proxEffect.transform.parent = base.transform;
                this.proxEffect.transform.localScale = this._proximityEffect.transform.localScale;
                this.proxEffect.transform.localPosition = this._proximityEffect.transform.localPosition;
                // Null if the effect has no ParticleSystem; FixedUpdate then toggles the whole
                // effect object instead.
                this.proxParts = this.proxEffect.GetComponentInChildren<ParticleSystem>();
            }
            // Stored state flags for the level, read from the server profile.
            SceneId.ItemState levelState = Services.ServerProfile.GetLevelState(this._level);
            // Clear takes precedence over Old, so a cleared level shows the cleared dot even if it
            // is also flagged as old.
            if ((levelState & SceneId.ItemState.Clear) != 0)
            {
                this.CreateDot(ref this.dot, this._clearedDots[dotIndex]);
                int stars = SceneId.StarNumberForState(levelState, false);
                int hardStars = SceneId.StarNumberForState(levelState, true);
                // A badge shows only if either count is nonzero. Normal stars win only when
                // strictly greater: stars 3 with hard 1 gives _stars[2], while stars 2 with hard 2
                // gives _stars[4].
                if (stars != 0 || hardStars != 0)
                {
                    if (stars > hardStars)
                    {
                        this.CreateStar(this._stars[stars - 1]);
                    }
                    else
                    {
                        this.CreateStar(this._stars[3 + (hardStars - 1)]);
                    }
                }
            }
            else if ((levelState & SceneId.ItemState.Old) != 0)
            {
                this.CreateDot(ref this.dot, this._visitedDots[dotIndex]);
            }
            else
            {
                this.CreateDot(ref this.dot, this._notVisitedDots[dotIndex]);
            }
            // A missing NotRecent flag means the level is shown for the first time. Only the
            // server or a single player writes the flag, to the local profile, and returns true so
            // that MapObject.UnlockNodes saves.
            if ((levelState & SceneId.ItemState.NotRecent) == 0 && Services.NetworkManager.IsServerOrSingle)
            {
                Services.LocalProfile.SetLevelState(this._level, levelState | SceneId.ItemState.NotRecent);
                // The unlock effect reuses CreateDot, so it sits at the same depth as the dot.
                this.CreateDot(ref this.effect, this._unlockEffect);
                return true;
            }
        }
        return false;
    }

    protected override void DestroyUnlockGraphics()
    {
        Utility.UnusedVar(this._notVisitedSideDots);
        if (this.effect != null)
        {
            UnityEngine.Object.Destroy(this.effect);
        }
        if (this.dot != null)
        {
            UnityEngine.Object.Destroy(this.dot);
        }
        if (this.proxEffect != null)
        {
            UnityEngine.Object.Destroy(this.proxEffect);
        }
        if (this.star != null)
        {
            UnityEngine.Object.Destroy(this.star);
        }
        this.effect = null;
        this.dot = null;
        this.star = null;
    }

    private void CreateDot(ref GameObject target, GameObject prefab)
    {
        // Uses the prefab's own rotation and parents the instance to this node, then places it at
        // the node's position pushed 0.25 along z. The ref parameter lets the same helper fill
        // either dot or effect.
        target = (GameObject)UnityEngine.Object.Instantiate(prefab, base.transform.position, prefab.transform.rotation);
        target.transform.parent = base.transform;
        Vector3 position = base.transform.position;
        position.z += 0.25f;
        target.transform.position = position;
    }

    private void CreateStar(GameObject prefab)
    {
        // Placed 0.15 along z plus _starOffset in X and Y: a node at (1,2,0) with the default
        // offset puts the star at (1.2,2.2,0.15).
        this.star = (GameObject)UnityEngine.Object.Instantiate(prefab, base.transform.position, prefab.transform.rotation);
        this.star.transform.parent = base.transform;
        Vector3 position = base.transform.position;
        position.z += 0.15f;
        position += (Vector3)this._starOffset;
        this.star.transform.position = position;
    }

    protected override void DoSetTrackTarget(Transform target)
    {
        // Tracking needs a dot, a target and a proximity effect. Otherwise the component is
        // disabled, and Unity then stops calling FixedUpdate.
        if (this.dot != null && target != null && this.proxEffect != null)
        {
            base.enabled = true;
            this.trackingTarget = target;
        }
        else
        {
            base.enabled = false;
        }
    }

    private void FixedUpdate()
    {
        if (this.trackingTarget != null && this.dot != null)
        {
            Vector3 toTarget = this.trackingTarget.position - this.dot.transform.position;
            // Z is dropped so only map-plane distance counts. The squared threshold of 0.25 means
            // a radius of 0.5; an offset of (0.3,0.3) has a squared length of 0.18 and counts as
            // near.
            toTarget.z = 0f;
            float sqrMagnitude = toTarget.sqrMagnitude;
            if (this.proxParts != null)
            {
                // A squared distance of exactly 0.25 matches neither branch, so the current state
                // is kept.
                if (sqrMagnitude < 0.25f && !this.proxParts.isPlaying)
                {
                    this.proxParts.Play();
                }
                else if (sqrMagnitude > 0.25f && this.proxParts.isPlaying)
                {
                    this.proxParts.Stop();
                }
            }
            else if (sqrMagnitude < 0.25f && !this.proxEffect.active)
            {
                NGUITools.SetActive(this.proxEffect.gameObject, true);
            }
            else if (sqrMagnitude > 0.25f && this.proxEffect.active)
            {
                NGUITools.SetActive(this.proxEffect.gameObject, false);
            }
        }
    }
}
