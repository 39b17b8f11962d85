/*
 * Lets an NGUI item be dragged as a floating copy of its preview object and dropped on colliders
 * that answer through messages. A press records a drag plane through the touched point. OnDrag
 * creates the copy once the movement passes a threshold, then moves it, and sends DragHover enter
 * and leave messages as the colliders under the pointer change. On release, colliders under the
 * pointer get OnDragDrop with a shared results object; if no receiver sets responded, FixedUpdate
 * slides the copy back onto the preview before removing it. The preview stays dimmed while its
 * copy exists.
 */
using UnityEngine;

/// <summary>
/// Passed to each OnDragDrop receiver in turn; a receiver sets responded to accept the drop, which
/// decides whether the copy disappears at once or snaps back.
/// </summary>
public class GuiDragDropResults
{
    public GuiDragItem item;
    public bool responded;
}

public class GuiHoverResults
{
    /// <summary>
    /// True when the pointer enters the collider during a drag, false when it leaves or the press
    /// ends.
    /// </summary>
    public bool onHover;
    public GuiDragItem item;

    public GuiHoverResults(bool onHover, GuiDragItem item)
    {
        this.onHover = onHover;
        this.item = item;
    }
}

public class GuiDragItem : MonoBehaviour
{
    [SerializeField]
    private GameObject _dragPreview;
    [SerializeField]
    private float _dragMinDist = 10f;
    [SerializeField]
    private Vector3 _dragScale = Vector3.one;
    [SerializeField]
    private float _dragOffsetZ;
    [SerializeField]
    private float _snapSpeed = 4f;
    [SerializeField]
    private bool _alsoSlicedSprite;

    /// <summary>
    /// Static, so one panel is shared by every drag item; it is created on the first drag, and its
    /// z offset comes from that item's _dragOffsetZ.
    /// </summary>
    private static UIPanel dragObjectPanel = null;

    private Vector3 lastPos;
    private Plane plane;
	
    private GameObject dragObject;

    private Color baseColor = Color.white;
    private Color spriteColor = Color.white;

    /// <summary>
    /// Colliders hit on the previous drag step, compared with the current hits to find hover enters
    /// and leaves.
    /// </summary>
    private RaycastHit[] previousHits = new RaycastHit[0];
    void Start()
    {
        // Stays disabled until a drop goes unanswered, because FixedUpdate needs an existing drag
        // copy.
        enabled = false;
        if (_alsoSlicedSprite) {
            Debug.Log("also sliced sprite");
            UISlicedSprite sprite = _dragPreview.GetComponentInChildren<UISlicedSprite>();
            if (sprite) {
                Debug.Log("found sprite");
                spriteColor = sprite.color;
            }
        }
        // The undimmed colors are captured here so StartDrag can dim the preview and StopDrag can
        // restore it.
        UILabel label = _dragPreview.GetComponentInChildren<UILabel>();
        if (label) {
            baseColor = label.color;
        }
    }

    private void StartDrag(Vector3 pos)
    {
        if (dragObjectPanel == null) {
            Camera guiCam = Services.GuiRoot.GuiCamera;
            GameObject newPanel = new GameObject("DragObjectPanel") {
                layer = guiCam.gameObject.layer,
                transform = { parent = guiCam.transform},
            };

            dragObjectPanel = newPanel.AddComponent<UIPanel>();

            Vector3 dragPanelPos = Vector3.zero;
			dragPanelPos.z = _dragOffsetZ;
			dragObjectPanel.transform.localPosition = dragPanelPos;
        }

        // Set preview color
        UILabel label = _dragPreview.GetComponentInChildren<UILabel>();
        if (label) {
            label.color = baseColor * 0.65f;
        }
        if (_alsoSlicedSprite) {
            UISlicedSprite sprite = _dragPreview.GetComponentInChildren<UISlicedSprite>();
            if (sprite) {
                sprite.color = spriteColor * 0.65f;
            }
        }
		
		dragObject = GameObject.Instantiate(_dragPreview) as GameObject;
		// Parenting the clone next to the preview and then copying localScale matches the
		// preview's world size, and the later move under the panel keeps that size.
		dragObject.transform.parent = _dragPreview.transform.parent;
		dragObject.transform.localScale = _dragPreview.transform.localScale;
        dragObject.transform.parent = dragObjectPanel.transform;
        pos.z = dragObjectPanel.transform.position.z;
        dragObject.transform.position = pos;
        // The clone inherited the dimmed colors, so it gets the full base colors back.
        label = dragObject.GetComponentInChildren<UILabel>();
        if (label != null) {
            label.color = baseColor;
        }
        if (_alsoSlicedSprite) {
            UISlicedSprite sprite = dragObject.GetComponentInChildren<UISlicedSprite>();
            if (sprite != null) {
                sprite.color = spriteColor;
            }
        }
        // notify potential scroll panel of drag interaciton
        Transform t = transform;
        // Sends OnPress(false) to every UIDragPanelContents up the hierarchy, so an enclosing
        // scroll panel stops treating this press as a scroll.
        while (t != null)
        {
            UIDragPanelContents dragPanelContents = t.GetComponent<UIDragPanelContents>();
            if (dragPanelContents != null) {
                dragPanelContents.OnPress(false);
            }
            t = t.parent;
        }
    }

	void OnDrag(Vector2 delta)
	{		
        // Lets NGUI judge from the movement whether the release still counts as a click.
        UICamera.currentTouch.clickNotification = UICamera.ClickNotification.BasedOnDelta;
        Ray ray = UICamera.currentCamera.ScreenPointToRay(UICamera.currentTouch.pos);
        float dist = 0f;
        if (plane.Raycast(ray, out dist))
        {
            Vector3 pos = ray.GetPoint(dist);

            if (dragObject == null) {
                // Movement is projected on _dragScale: with (1,0,0) and a move of (12,3,0), x is
                // 12, which passes the default 10; with Vector3.one the components are summed, so
                // a move of (5,-5,0) gives 0 and does not start a drag.
                float x = Mathf.Abs(Vector3.Dot(_dragScale, pos - lastPos));
                if (x > _dragMinDist) {
                    StartDrag(pos);
                }
            } else {
                Vector3 p = pos;
                p.z = dragObjectPanel.transform.position.z;
                dragObject.transform.position = p;
            }
        }

        // Drag on, hover over
        Ray hoverRay = UICamera.currentCamera.ScreenPointToRay(UICamera.currentTouch.pos);
        int mask = UICamera.currentCamera.cullingMask;
        // The ray length spans the camera's clip range, and the mask limits hits to layers this
        // camera renders.
        RaycastHit[] hits = Physics.RaycastAll(hoverRay, UICamera.currentCamera.farClipPlane - UICamera.currentCamera.nearClipPlane, mask);

        foreach (RaycastHit hit in hits) {
            if (hit.collider == null) {
                continue;
            }
            bool foundAnother = false;
            foreach (RaycastHit prevHit in previousHits) {
                if (prevHit.collider == hit.collider) {
                    foundAnother = true;
                    break;
                }
            }
            // Only colliders that were not hit on the last step get the hover-on message.
            if (!foundAnother)
            {
                hit.collider.SendMessage("DragHover", new GuiHoverResults(true, this),  SendMessageOptions.DontRequireReceiver);
            }
        }

        foreach (RaycastHit prevHit in previousHits) {
            if (prevHit.collider == null) {
                continue;
            }
            bool foundAnother = false;
            foreach (RaycastHit hit in hits) {
                if (prevHit.collider == hit.collider) {
                    foundAnother = true;
                    break;
                }
            }
            // Colliders no longer under the pointer get the hover-off message.
            if (!foundAnother) {
                prevHit.collider.SendMessage("DragHover", new GuiHoverResults(false, this), SendMessageOptions.DontRequireReceiver);
            }
        }

        previousHits = hits;
	}

    private void StopDrag()
    {
        if (dragObject != null) {
            Destroy(dragObject);
        }

        UILabel label = _dragPreview.GetComponentInChildren<UILabel>();
        if (label) {
            label.color = baseColor;
        }
        if (_alsoSlicedSprite) {
            UISlicedSprite sprite = _dragPreview.GetComponentInChildren<UISlicedSprite>();
            if (sprite) {
                sprite.color = spriteColor;
            }
        }
    }

    private void OnPress(bool pressed)
    {
        if (!pressed)
        {
            // Releasing ends hover on every collider that was still hovered.
            foreach (RaycastHit prevHit in previousHits) {
                if (prevHit.collider != null) {
                    prevHit.collider.SendMessage("DragHover", new GuiHoverResults(false, this), SendMessageOptions.DontRequireReceiver);
                }
            }
            previousHits = new RaycastHit[0];
            if (dragObject != null) {
                // OnDrop
                Ray ray = UICamera.currentCamera.ScreenPointToRay(UICamera.currentTouch.pos);
                int mask = UICamera.currentCamera.cullingMask;
                RaycastHit[] hits = Physics.RaycastAll(ray, UICamera.currentCamera.farClipPlane - UICamera.currentCamera.nearClipPlane, mask);
                
                GuiDragDropResults results = new GuiDragDropResults();
                results.item = this;
                results.responded = false;

                // All receivers share one results object, so any one of them can mark the drop as
                // handled.
                foreach (RaycastHit hit in hits)
                {
                    hit.collider.SendMessage("OnDragDrop", results, SendMessageOptions.DontRequireReceiver);
                }
                // For an unanswered drop, FixedUpdate animates the copy back and calls StopDrag
                // itself.
                if (!results.responded) {
                    enabled = true;
                } else {
                    StopDrag();
                }
            }
        }
        else
        {
            // A new press first removes any copy that is still snapping back and restores the
            // preview colors.
            StopDrag();
            
            lastPos = UICamera.lastHit.point;
            // The plane passes through the pressed point and faces along the item's back
            // direction; OnDrag projects the pointer onto it.
            plane = new Plane(transform.rotation * Vector3.back, lastPos);
            enabled = false;
        }
    }

    void FixedUpdate()
    {
        Vector3 diff = _dragPreview.transform.position - dragObject.transform.position;
        // Each step closes a fixed fraction of the remaining gap; with _snapSpeed 4 and a 0.02
        // step, the copy moves 8% closer, so it slows as it approaches.
        dragObject.transform.position += diff * (Time.deltaTime * _snapSpeed);
        // Finishes once the squared distance drops below 0.5, about 0.71 units.
        if (diff.sqrMagnitude < 0.5f) {
            StopDrag();
            enabled = false;
        }
    }
}
