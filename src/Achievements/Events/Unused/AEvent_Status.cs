using UnityEngine;

public class AEvent_Status : MonoBehaviour
{
    void Start()
    {

    }

    void Update()
    {

    }
}
