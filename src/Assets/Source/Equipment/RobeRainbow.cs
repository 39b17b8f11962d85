/*
 * Robe that applies its material and also blends the wearer's base colour toward a looping
 * gradient through _colors on each fixed update. It records the base colour when enabled and
 * writes it back when disabled or reset. Throwing and reattaching only hide and show the object.
 */
using UnityEngine;

/// <summary>
/// Special version of ItemRobe which also spices up the color in
/// a rainbow coloring.
/// </summary>
[AddComponentMenu("iMagicka/Items/Types/Rainbow Robe")]
public class RobeRainbow : ItemRobe
{
    [SerializeField]
    private Color[] _colors;
    [SerializeField]
    private float _cycleTime = 4.0f;
    [SerializeField]
    private float _alpha = 0.5f;

    private float timer;

    private BaseGraphics graphics;

	private Color startingColor;

    public override void EnableGraphics(BaseGraphics graphics)
    {
        this.graphics = graphics;
        startingColor = graphics.BaseColor;
        // startingColor is read before base.EnableGraphics runs, capturing the colour the robe is
        // applied over.
        base.EnableGraphics(graphics);
        timer = 0f;
    }

    public override void DoDisableGraphics()
    {
        graphics.BaseColor = startingColor;
        base.DoDisableGraphics();
    }

    public override void DoResetGraphics()
    {
        graphics.BaseColor = startingColor;
    }
	
	protected override void DoEnable(IEntity entity)
	{
        EnableGraphics(entity.Graphics);
        base.DoEnable(entity);
	}
	
	protected override void DoDisable()
	{
        graphics.BaseColor = startingColor;
        base.DoDisable();
	}

    private void FixedUpdate()
    {
        timer = Utility.Cycle(timer + Time.deltaTime, 0.0f, _cycleTime);

        // Position along the gradient: for example, with 4 colours, a 4 s cycle and a timer at 2.5
        // s, step is 2.5, blending colours 2 and 3 halfway. From colour 3 it blends back to colour
        // 0.
        float step = (timer / _cycleTime) * _colors.Length;
        int a = (int) step;
        int b = a + 1;

        // Covers a timer equal to the cycle time, which would index past the array.
        if (a >= _colors.Length)
        {
            a = b = 0;
            step = 0.0f;
        }

        if (b >= _colors.Length)
        {
            b = 0;
        }

        step -= a;

        Color interpolated = _colors[a] + (_colors[b] - _colors[a]) * step;

        // _alpha sets how far the colour moves from the starting colour: 0 keeps it, and 1 shows
        // the gradient fully.
        interpolated = startingColor + (interpolated - startingColor)*_alpha;

        graphics.BaseColor = interpolated;
    }

    public override void Throw(Vector3 dirScale)
    {
        gameObject.SetActiveRecursively(false);
    }

    public override void Reattach()
    {
        gameObject.SetActiveRecursively(true);
    }
}
