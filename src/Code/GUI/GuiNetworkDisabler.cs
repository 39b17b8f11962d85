/*
 * Every frame, while the network manager reports the network in use, this either deactivates the
 * object or only disables its collider, as the serialized flag chooses; nothing here turns either
 * back on.
 */
using UnityEngine;

[AddComponentMenu("iMagicka/GUI/Disable in network")]
public class GuiNetworkDisabler : MonoBehaviour
{
    [SerializeField]
    private bool _deactivateObject;

	private void Update ()
    {
        if (Services.NetworkManager.NetworkInUse)
        {
            if (_deactivateObject)
            {
                Debug.Log("deactivate");
                NGUITools.SetActive(gameObject, false);
            }
            else
            {
                collider.enabled = false;
            }
        }
	}
}
