/*
 * Opens the serialized URL in the system browser when this object is clicked. The click is hooked
 * through a UIEventListener added in Awake and unhooked on destroy.
 */
using UnityEngine;

[AddComponentMenu("iMagicka/GUI/Link button")]
public class GuiLinkButton : MonoBehaviour
{
    [SerializeField]
    private string _url;

    private UIEventListener listener;

    private void Awake()
    {
        listener = UIEventListener.Add(gameObject);
        listener.onClick += ClickedLink;
    }

    private void OnDestroy()
    {
        if (listener != null)
            listener.onClick -= ClickedLink;
    }

    private void ClickedLink(GameObject obj)
    {
        Application.OpenURL(_url);
    }
}
