/*
 * A temporary component that moves its GameObject from its position to a target's position over a
 * set time, in world or local space, with optional smoothing and a per-axis mask. DoMove records
 * the start, end and timer, and DoFixedUpdate must run only after it, since the timer is created
 * there. When the timer finishes, the done callback runs once and the component removes itself.
 */
using UnityEngine;

public class CutsceneMover : PauseableUpdateBehaviour
{
    public delegate void OnDoneFunc();

    private Timer timer;

    private Vector3 start;
    private Vector3 end;

    /// <summary>
    /// Per-axis factor on the movement: (1, 0, 1) keeps y at its starting value.
    /// </summary>
    private Vector3 moveMask;

    private OnDoneFunc onDone;

    private bool useLocal;

    private bool smooth = true;

    /// <summary>
    /// Reuses an existing mover, so a new DoMove on it replaces the running move instead of
    /// stacking a second one.
    /// </summary>
    public static CutsceneMover GetOrCreate(GameObject obj)
    {
        CutsceneMover mover = obj.GetComponent<CutsceneMover>();

        if (mover == null)
        {
            mover = obj.AddComponent<CutsceneMover>();
        }

        return mover;
    }

    public void DoMove(Transform target, float time, Vector3 moveMask, bool useLocal, bool smooth = true, OnDoneFunc onDone = null)
    {
        // Positions are captured at call time, so later motion of the target is not followed.
        start = base.transform.position;
        end = target.position;

        this.useLocal = useLocal;

        if (useLocal)
        {
            start = base.transform.localPosition;
            end = target.localPosition;
        }

        timer = new Timer(time);

        this.moveMask = moveMask;

        this.smooth = smooth;
        this.onDone = onDone;
    }

    public void CancelOnDone(OnDoneFunc onDone)
    {
        if (this.onDone == onDone)
        {
            this.onDone = null;
        }
    }

    protected override void DoFixedUpdate()
    {
        timer.Update(Time.deltaTime);

        // Example: start (0, 0, 0), end (4, 2, 0), mask (1, 0, 1) at Percent 0.5 gives SmoothStep
        // 0.5 and position (2, 0, 0).
        float delta = timer.Percent;

        if (smooth)
        {
            delta = Mathf.SmoothStep(0f, 1f, delta);
        }

        Vector3 movement = end - start;

        movement.x *= moveMask.x;
        movement.y *= moveMask.y;
        movement.z *= moveMask.z;

        if (useLocal)
        {
            transform.localPosition = start + movement * delta;
        }
        else
        {
            transform.position = start + movement * delta;
        }

        if (timer.Done)
        {
            if (onDone != null)
            {
                // The callback is cleared before it runs, so a callback that starts a new move can
                // set its own onDone without it being cleared.
                OnDoneFunc endFunc = onDone;
                onDone = null;
                endFunc();
            }

            // Destroys only this component, not the GameObject.
            Destroy(this);
        }
    }
}
