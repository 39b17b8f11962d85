/*
 * On start, attaches an instance of the counter display prefab to the GUI root at the chosen
 * anchor and binds it to the level counter; on destroy, removes that instance.
 */
using UnityEngine;

[AddComponentMenu("iMagicka/Level/Counter Gui Coupler")]
public class CounterGuiCoupler : MonoBehaviour
{
    [SerializeField]
    private LevelCounter _counter;
    [SerializeField]
    private CounterVisualiserGui _gui;

    private CounterVisualiserGui gui;

    [SerializeField]
    private GUIRoot.Anchor _guiAnchor = GUIRoot.Anchor.Top;



    void Start()
    {
        gui = Services.GuiRoot.AttachPrefab<CounterVisualiserGui>(_gui, _guiAnchor);
        gui.Activate(_counter);
    }


    void OnDestroy()
    {
        if (gui != null)
        {
            Destroy(gui.gameObject);
        }
    }
}
