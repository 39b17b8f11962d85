/*
 * Every frame, after other updates, places the moved object on the straight line between two
 * target transforms, at the drag panel's offset fraction clamped to 0..1.
 */
using UnityEngine;

public class Scrollbar : MonoBehaviour
{
    [SerializeField]
    private Transform _moveObject;
    [SerializeField]
    private Transform _minTarget;
    [SerializeField]
    private Transform _maxTarget;
    [SerializeField]
    private UIDragPanelContents _panelDrag;

    private void LateUpdate()
    {
        Vector3 min = _minTarget.position;
        Vector3 max = _maxTarget.position;
        float percent = Mathf.Clamp(_panelDrag.PercentOffset, 0, 1);
        // For example, percent 0.25 with min at x=0 and max at x=8 puts the object at x=2.
        _moveObject.position = (min + (max - min) * percent);
    }
}
