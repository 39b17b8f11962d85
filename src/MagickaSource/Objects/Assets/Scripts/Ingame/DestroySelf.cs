using UnityEngine;

public class DestroySelf : MonoBehaviour
{
    [SerializeField]
    private bool _onIOS;

    [SerializeField]
    private bool _onAndroid;

    [SerializeField]
    private bool _onPC;

    [SerializeField]
    private bool _onWeb;

    private void Awake()
    {
        Utility.UnusedVar(_onIOS);
        Utility.UnusedVar(_onAndroid);
        Utility.UnusedVar(_onPC);
        Utility.UnusedVar(_onWeb);
#if UNITY_IPHONE
        if (_onIOS)
        {
            DestroyImmediate(this.gameObject);
        }
#elif UNITY_ANDROID
        if (_onAndroid)
        {
            DestroyImmediate(this.gameObject);
        }
#else
        if (_onPC)
        {
            DestroyImmediate(this.gameObject);
        }
#endif
    }
}
