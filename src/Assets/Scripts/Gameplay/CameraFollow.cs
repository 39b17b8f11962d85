using UnityEngine;

/// <summary>
/// Moves the level camera with the local wizard, kept inside the level's bounds. An encounter or cutscene can take
/// it over: the camera (and, if asked, the wizard) moves to the target, then the target is told the movement is
/// done; a target with direct camera control keeps the camera there until it is done.
/// </summary>
public class CameraFollow : MonoBehaviour
{
    /// <summary>How quickly the camera closes the distance to the wizard (share per second).</summary>
    [SerializeField]
    private float _followSpeed = 4.0f;

    /// <summary>How fast the camera moves to an encounter (units per second).</summary>
    [SerializeField]
    private float _moveSpeed = 8.0f;

    /// <summary>How near the wizard must come to the encounter's spot.</summary>
    [SerializeField]
    private float _arriveDistance = 0.2f;

    private bool started;
    private ICameraMovementTarget target;
    private bool moveWizards;
    private bool movementDone;
    private bool disableWizardFollowing;

    /// <summary>While set, the camera stays where it is instead of following the wizard.</summary>
    public bool DisableWizardFollowing
    {
        get { return disableWizardFollowing; }
        set { disableWizardFollowing = value; }
    }

    /// <summary>Starts following once the level has started.</summary>
    public void DoStart()
    {
        started = true;
    }

    public void MoveToEncounter(ICameraMovementTarget target, bool moveWizards)
    {
        this.target = target;
        this.moveWizards = moveWizards;
        movementDone = false;

        if (moveWizards)
        {
            IWizard wizard = Services.GetLocalWizard();
            if (wizard != null && !wizard.IsDead)
            {
                wizard.MoveTo(target.WizardTarget);
            }
        }
    }

    private void LateUpdate()
    {
        Camera2D cam = Services.Camera;
        if (cam == null)
        {
            return;
        }

        float dt = Time.deltaTime;

        if (target is Object && (Object)target == null)
        {
            // The target (a cutscene or encounter) was destroyed once done.
            target = null;
        }

        if (target != null)
        {
            float targetX = target.DirectCameraControl ? target.CameraTarget : ClampToBounds(cam, target.CameraTarget);
            cam.X = Mathf.MoveTowards(cam.X, targetX, _moveSpeed * dt);

            if (!movementDone)
            {
                if (Mathf.Abs(cam.X - targetX) < 0.001f && WizardArrived())
                {
                    movementDone = true;
                    ICameraMovementTarget doneTarget = target;
                    if (!target.DirectCameraControl)
                    {
                        target = null;
                    }
                    doneTarget.EncounterMovementDone();
                }
            }
            else if (target.IsDone)
            {
                target = null;
            }
            return;
        }

        if (!started || disableWizardFollowing)
        {
            return;
        }

        IWizard local = Services.GetLocalWizard();
        if (local == null || (Component)local == null)
        {
            return;
        }

        float wantedX = ClampToBounds(cam, local.Position.X);
        cam.X = Mathf.Lerp(cam.X, wantedX, Mathf.Min(1f, _followSpeed * dt));
    }

    private bool WizardArrived()
    {
        if (!moveWizards)
        {
            return true;
        }
        IWizard wizard = Services.GetLocalWizard();
        if (wizard == null || (Component)wizard == null || wizard.IsDead)
        {
            return true;
        }
        return WorldPosition.Distance(wizard.Position, target.WizardTarget) < _arriveDistance || !wizard.IsMoving;
    }

    /// <summary>The nearest camera x to x that keeps the view inside the level bounds.</summary>
    private static float ClampToBounds(Camera2D cam, float x)
    {
        Rect bounds = Services.LevelManager.LevelBounds;
        float half = cam.VisibleWidth * 0.5f;
        float min = bounds.xMin + half;
        float max = bounds.xMax - half;
        if (min > max)
        {
            return (bounds.xMin + bounds.xMax) * 0.5f;
        }
        return Mathf.Clamp(x, min, max);
    }
}
