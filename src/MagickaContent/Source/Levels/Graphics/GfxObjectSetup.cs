/*
 * On start, turns the object's BaseGraphics to _turnDir, plays the configured start animation
 * variation, and can pass the position through WorldPosition and back.
 */
using UnityEngine;

[AddComponentMenu("iMagicka/Level/Graphics object setup")]
public class GfxObjectSetup : MonoBehaviour 
{
    [SerializeField]
    private int _animVariation;
    [SerializeField]
    private float _turnDir = 1f;
    [SerializeField]
    private BaseGraphics.AnimationType _startAnim = BaseGraphics.AnimationType.Idle;
    [SerializeField]
    private bool _toWorldPosition = true;

    private void Start()
    {
        BaseGraphics gfx = GetComponent<BaseGraphics>();
        gfx.TurnTo(_turnDir);
        gfx.PlayAnimation(_startAnim, _animVariation);
        if (_toWorldPosition)
            transform.position = (WorldPosition)transform.position;
    }
}
