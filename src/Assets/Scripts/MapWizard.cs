/*
 * Moves the local wizard marker along a map path and keeps the other players' wizard previews
 * trailing behind it in a chain. On the server or in single play, FollowPath precomputes
 * cumulative segment lengths and Update interpolates along them with a normalized timer. On
 * clients, Update instead steps toward a targetPosition that OnSerializeNetworkView streams in.
 * Each frame the main preview snaps to this object; every other preview then either follows the
 * one ahead of it at a trailing distance or eases into its offset slot while the leader is idle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MapWizard : MonoBehaviour
{
    [SerializeField]
    private float _moveSpeed = 2f;
    [SerializeField]
    private float _baseScale = 1f;
    [SerializeField]
    private float _depthScale = 0.1f;
    [SerializeField]
    private float _stopWalkDelay = 0.25f;
    [SerializeField]
    private float _wizardTrailDist = 0.25f;
    [SerializeField]
    private WizardPreview _wizardPreview;
    [SerializeField]
    private Renderer _renderer;
    [SerializeField]
    private Vector3[] _wizardOffsets;
    [SerializeField]
    private BaseEffect _disconnectEffect;
    /// <summary>
    /// These three lists are parallel and share one index: the preview, the player index it shows,
    /// and whether its move animation is playing. They must always be added to and removed from
    /// together.
    /// </summary>
    private List<WizardPreview> otherWizards = new List<WizardPreview>();
    private List<int> wizardLookup = new List<int>();
    private List<bool> wizardWalking = new List<bool>();
    /// <summary>
    /// An inactive clone taken in Start, used as the template by PlayerConnected, so connections
    /// are only handled correctly after Start has run.
    /// </summary>
    private WizardPreview savePrefab;
    private List<Vector3> path;
    /// <summary>
    /// Distance from the path start to each node, e.g. nodes (0,0,0), (3,0,0), (3,4,0) give [0, 3,
    /// 7].
    /// </summary>
    private List<float> nodeLengths;
    private float pathLength;
    /// <summary>
    /// walkTimer runs from 0 to 1 over the whole path; timerScale converts seconds into that
    /// fraction.
    /// </summary>
    private float walkTimer, timerScale;
    private Vector3 targetPosition;
    private float lastMoveTime;
    private bool playingMoveAnimation;

    public bool IsAtTarget
    {
        // path is null from StopMoving until the next FollowPath.
        get { return path == null; }
    }

    public bool Visible
    {
        get { return _renderer.gameObject.active; }
        set { NGUITools.SetActive(_renderer.gameObject, value); }
    }

    public void FollowPath(List<Vector3> path)
    {
        // See if we can skip the first node
        if (!IsAtTarget && path.Count > 1)
        {
            Vector3 start = path[0];
            Vector3 lineDir = path[1] - start;
            Vector3 playerDir = transform.position - start;
            // Only considered when the wizard lies ahead of the first node along the first
            // segment.
            if (Vector3.Dot(lineDir, playerDir) > 0f)
            {
                float l2 = lineDir.sqrMagnitude;
                // Unnormalized projection parameter; t in [0, l2) means the foot of the projection
                // lies within the first segment before reaching path[1].
                float t = Vector3.Dot(transform.position - start, lineDir);
                if (t >= 0f && t < l2)
                {
                    t /= l2;
                    Vector3 projection = start + lineDir * t;
                    float sqrDist = (projection - transform.position).sqrMagnitude;
                    // Within about 0.07 units of the segment, so dropping path[0] avoids walking
                    // back to it.
                    if (sqrDist < 0.005f)
                    {
                        path.RemoveAt(0);
                    }
                }
            }
        }
        // Prepend our current position
        if (!IsAtTarget)
        {
            // Starting from the current position keeps the walk continuous instead of jumping to
            // path[0].
            path.Insert(0, transform.position);
        }
        // Process the path
        this.path = path;
        pathLength = 0f;
        nodeLengths = new List<float>();
        for (int i = 0; i < path.Count - 1; i++)
        {
            nodeLengths.Add(pathLength);
            pathLength += Vector3.Distance(path[i], path[i + 1]);
        }
        // The last entry is the total length, so nodeLengths has one entry per path node.
        nodeLengths.Add(pathLength);
        StartMoving();
        walkTimer = 0f;
        // With speed 2 and length 7, timerScale is about 0.286, so the walk lasts 3.5 seconds.
        timerScale = _moveSpeed / pathLength;
    }

    public void StopMoving()
    {
        path = null;
        _wizardPreview.PlayAnimation(BaseGraphics.AnimationType.Idle);
        playingMoveAnimation = false;
    }

    public void UpdateEquips()
    {
        bool networkInUse = Services.NetworkManager.NetworkInUse;
        _wizardPreview.ApplyEquips(Services.LocalProfile.GetActiveEquips(), 
            Services.NetworkManager.NetworkInUse ? Services.NetworkManager.LocalUserId.Index : -1, 
            networkInUse);
        if (otherWizards.Count > 0)
        {
            for (int index = 0; index < otherWizards.Count; index++)
            {
                // Slots for the local player or players without a profile are skipped.
                int i = wizardLookup[index];
                if (i == Services.LocalWizardIndex || Services.GetProfile(i) == null)
                {
                    continue;
                }
                otherWizards[index].ApplyEquips(Services.GetProfile(i).GetActiveEquips(), i, networkInUse);
            }
        }
    }

    public void PlayerDisconnected(int player)
    {
        for (int i = 0; i < wizardLookup.Count; i++)
        {
            if (wizardLookup[i] == player)
            {
                if (_disconnectEffect != null)
                {
                    // The preview object is destroyed here only when no disconnect effect is set.
                    Services.Factory.CreateEffect(_disconnectEffect, otherWizards[i].Graphics.EffectData, 1f, null);
                }
                else
                {
                    Destroy(otherWizards[i].gameObject);
                }
                otherWizards.RemoveAt(i);
                wizardLookup.RemoveAt(i);
                wizardWalking.RemoveAt(i);
            }
        }
    }

    public void PlayerConnected(int player)
    {
        IPeerProfile profile = Services.GetProfile(player);
        if (profile != null)
        {
            Vector3 position = _wizardPreview.transform.position;
            // The new preview takes the offset slot matching its list position, so _wizardOffsets
            // needs an entry for every other wizard.
            int index = otherWizards.Count;
            // savePrefab is inactive, so the clone must be activated explicitly.
            WizardPreview newWizard = (WizardPreview)Instantiate(savePrefab);
            NGUITools.SetActive(newWizard.gameObject, true);
            newWizard.transform.position = position + _wizardOffsets[index++];
            newWizard.transform.parent = savePrefab.transform.parent;
            newWizard.transform.localScale = savePrefab.transform.localScale;
            newWizard.ApplyEquips(profile.GetActiveEquips(), player, true);
            otherWizards.Add(newWizard);
            wizardWalking.Add(false);
            wizardLookup.Add(player);
        }
    }

    private void StartMoving()
    {
        _wizardPreview.PlayAnimation(BaseGraphics.AnimationType.Move);
        playingMoveAnimation = true;
    }

    private void Awake()
    {
        // The z axis uses its own depth scale, separate from the visible x/y scale.
        transform.localScale = new Vector3(_baseScale, _baseScale, _depthScale);
        networkView.group = 7;
    }

    // Use this for initialization
    private void Start()
    {
		// Detaching the preview lets Update place it in world space without inheriting this
		// object's scale.
		_wizardPreview.transform.parent = null;
        Vector3 position = _wizardPreview.transform.position;
        savePrefab = (WizardPreview)Instantiate(_wizardPreview);
        savePrefab.name = "DynamicPreview";
		savePrefab.transform.parent = _wizardPreview.transform.parent;
		savePrefab.transform.localScale = _wizardPreview.transform.localScale;
        NGUITools.SetActive(savePrefab.gameObject, false);
        if (Services.NetworkManager.NetworkInUse)
        {
            int index = 0;
            // Player slots 0 to 3 are scanned, and offsets are assigned in order of the remote
            // players found.
            for (int i = 0; i < 4; i++)
            {
                if (i == Services.LocalWizardIndex)
                {
                    continue;
                }
                IPeerProfile profile = Services.GetProfile(i);
                if (profile != null)
                {
                    WizardPreview newWizard = (WizardPreview)Instantiate(_wizardPreview);
                    newWizard.transform.position = position + _wizardOffsets[index++];
					newWizard.transform.parent = _wizardPreview.transform.parent;
					newWizard.transform.localScale = _wizardPreview.transform.localScale;
                    otherWizards.Add(newWizard);
                    wizardWalking.Add(false);
                    wizardLookup.Add(i);
                }
            }
        }
        // These clones get no equips when created, so equips are applied to every preview here.
        UpdateEquips();
    }

    public void SetPosition(Vector3 pos)
    {
        transform.position = pos;
        _wizardPreview.transform.position = pos;
        int index = 0;
        foreach (WizardPreview p in otherWizards)
        {
            // Snaps everything without animation; followers land straight on their offset slots.
            p.transform.position = pos + _wizardOffsets[index];
            index++;
        }
    }

    private void Update()
    {
        Vector3 oldPos = transform.position;
        Vector3 newPos = oldPos;
        if (Services.NetworkManager.IsServerOrSingle)
        {
            // Move to the desired position, using the path
            if (path != null)
            {
                // Only the authoritative side advances along the path; clients follow
                // targetPosition.
                walkTimer += Time.deltaTime * timerScale;
                float t = Mathf.Clamp(walkTimer, 0f, 1f) * pathLength;
                // Finds the first node whose cumulative length exceeds t, i.e. the segment
                // containing t.
                for (int i = 1; i < nodeLengths.Count; i++)
                {
                    if (t < nodeLengths[i])
                    {
                        Vector3 a = path[i - 1];
                        Vector3 b = path[i];
                        float pre = nodeLengths[i - 1];
                        float post = nodeLengths[i];
                        // With nodeLengths [0, 3, 7] and t = 5, the segment is nodes 1 to 2 and
                        // percent = (5 - 3) / 4 = 0.5.
                        float percent = (t - pre) / (post - pre);
                        transform.position = a + (b - a) * percent;
                        newPos = transform.position;
                        break;
                    }
                }
                // The clamp above keeps the final frame exactly at the end node before the path is
                // cleared.
                if (walkTimer >= 1f)
                {
                    StopMoving();
                }
            }
            // Recorded so OnSerializeNetworkView sends the current position to clients.
            targetPosition = transform.position;
        }
        else
        {
            // Move towards the target position
            Vector3 diff = targetPosition - transform.position;
            float oldDist = diff.magnitude;
            if (oldDist > 0f)
            {
                // Capping the step at the remaining distance prevents overshooting the target.
                float moveAmount = Mathf.Min(Time.deltaTime * _moveSpeed, oldDist);
                diff.Normalize();
                newPos = transform.position + diff * moveAmount;
                transform.position = newPos;
                lastMoveTime = 0f;
                if (!playingMoveAnimation)
                {
                    StartMoving();
                }
            }
            else
            {
                // Stopping only after _stopWalkDelay keeps the walk animation from flickering
                // between network updates that arrive with gaps.
                lastMoveTime += Time.deltaTime;
                if (lastMoveTime > _stopWalkDelay)
                {
                    StopMoving();
                }
            }
        }
        _wizardPreview.transform.position = transform.position;

        // Each follower chases the previous preview, starting with the main one, forming a chain.
        Transform other = _wizardPreview.transform;
        int j = 0;
        foreach (WizardPreview p in otherWizards)
        {
            bool idle = false;
            // Move towards the correct position
            Vector3 targetPosition = other.position;
            if (!playingMoveAnimation)
            {
                // In standby position
                targetPosition += _wizardOffsets[j];
                Vector3 targetDiff = targetPosition - p.transform.position;
                // The squared threshold corresponds to a distance of 0.05.
                if (targetDiff.sqrMagnitude > 0.0025000002f)
                {
                    // Covers a fixed share of the remaining gap per frame (five times the gap per
                    // second), so the approach slows as it nears the slot.
                    p.transform.position += targetDiff * Time.deltaTime * 5;
                }
                else
                {
                    idle = true;
                }
            }
            else
            {
                Vector3 moveDiff = p.transform.position - targetPosition;
                float sqrMagnitude = moveDiff.sqrMagnitude;
                // A follower farther than _wizardTrailDist from its leader is pulled along that
                // line to exactly that distance; closer followers stay put.
                if (sqrMagnitude > (_wizardTrailDist * _wizardTrailDist))
                {
                    moveDiff = moveDiff.normalized * _wizardTrailDist;
                    p.transform.position = other.position + moveDiff;
                }
                else
                {
                    idle = true;
                }
            }

            // Update the dude's animation if needed
            if (!idle)
            {
                // Start moving
                if (!wizardWalking[j])
                {
                    wizardWalking[j] = true;
                    p.PlayAnimation(BaseGraphics.AnimationType.Move);
                }
            }
            else if (wizardWalking[j])
            {
                // Stop moving
                wizardWalking[j] = false;
                p.PlayAnimation(BaseGraphics.AnimationType.Idle);
            }
            // The next follower trails this one instead of the main preview.
            other = p.transform;
            j++;
        }

        Vector3 scale = _wizardPreview.transform.localScale;
        bool updateScale = false;
        // The sign of the x scale encodes facing: moving right forces it negative, moving left
        // forces it positive, and no horizontal movement leaves it unchanged.
        if (newPos.x > oldPos.x && scale.x > 0f)
        {
            scale.x = -scale.x;
            updateScale = true;
        }
        else if (newPos.x < oldPos.x && scale.x < 0f)
        {
            scale.x = -scale.x;
            updateScale = true;
        }
        if (updateScale)
        {
            _wizardPreview.transform.localScale = scale;
            foreach (WizardPreview p in otherWizards)
            {
                // Followers copy the main preview's facing instead of tracking their own movement.
                p.transform.localScale = scale;
            }
        }
    }

    private void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info)
    {
        // The same call writes targetPosition when sending and overwrites it with the received
        // value on clients.
        stream.Serialize(ref targetPosition);
    }
}
