/*
 * Every physics step checks whether the local wizard is within the radius, showing the sign
 * message on entry and hiding it on exit; wasClose tracks whether the message is currently shown.
 */
using UnityEngine;

/// <summary>
/// Allows for in game messages to be displayed when the wizard is close by.
/// </summary>
[AddComponentMenu("iMagicka/Level/Sign object")]
public class SignObject : MonoBehaviour 
{

    // Message to show.
    [SerializeField]
    private string _signString = null;

    // Distance from this object when the message will show.
    [SerializeField]
    private float _activateRadius = 2.0f;

    private bool wasClose;


    private void FixedUpdate()
    {
        IWizard wizard = Services.GetLocalWizard();
        bool isClose = false;
        if (wizard != null)
        {
            WorldPosition wizardPosition = Services.GetLocalWizard().Position;
            WorldPosition position = (WorldPosition)transform.position;
            // Comparing squared distances avoids a square root; a radius of 2 compares against 4.
            isClose = WorldPosition.DistanceSquared(wizardPosition, position) < _activateRadius * _activateRadius;
        }
        

        if (isClose)
        {
            // wasClose takes ShowMessage's result, so a refused show is retried on the next step.
            if (!wasClose)
                wasClose = Services.HudGui.SignMsgGui.ShowMessage(_signString, transform.position);
        }
        else
        {
            if (wasClose)
                Services.HudGui.SignMsgGui.HideMessage();
            wasClose = false;
        }
    }

    private void OnDestroy()
    {
        // Hides the message only if this sign showed it.
        if (wasClose)
            Services.HudGui.SignMsgGui.HideMessage();
    }

    private void OnDrawGizmosSelected()
    {
        WorldPosition position = (WorldPosition)transform.position;
        Gizmos.color = Color.blue;
        // The gizmo is drawn at the converted position, matching the distance check.
        Gizmos.DrawWireSphere(position, _activateRadius);
    }
}
