using UnityEngine;

/// <summary>
/// A shadow kept on the ground under its owner, sized by the effect power.
/// </summary>
public class ShadowBlob : BaseEffect
{
    [SerializeField]
    private float _groundOffset = 0.01f;

    private Transform owner;
    private Vector3 offset;
    private Vector3 additionalOffset;
    private bool stopped;

    protected override bool ReadyToBeRemoved
    {
        get { return stopped; }
    }

    public void SetAdditionalOffset(Vector3 offset)
    {
        additionalOffset = offset;
        FollowOwner();
    }

    protected override void StartEffect(BaseEffectParams effectParams, float power)
    {
        owner = effectParams.owner != null ? effectParams.owner.transform : null;
        offset = effectParams.offset;
        transform.localScale = transform.localScale * power;
        stopped = false;
        enabled = true;
        FollowOwner();
    }

    protected override void StopEffect()
    {
        stopped = true;
        enabled = true;
    }

    private void FollowOwner()
    {
        if (owner == null)
        {
            return;
        }

        Vector3 position = owner.position + offset + additionalOffset;
        position.y = WorldPosition.GetGroundPlaneForDepth(position.z) + _groundOffset;
        transform.position = position;
    }

    private void LateUpdate()
    {
        FollowOwner();
    }
}
