using UnityEngine;

/// <summary>
/// Sends trigger messages to the parent of this object.
/// </summary>
public class TriggerBubbler : MonoBehaviour 
{
    
    void OnTriggerStay(Collider other)
    {        
        transform.parent.SendMessage("OnTriggerStay", other, SendMessageOptions.DontRequireReceiver);
    }
}
