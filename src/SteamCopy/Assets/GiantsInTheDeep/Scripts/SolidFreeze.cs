/*
 * Freezes an effect owner: on start it spawns an ice sprite at zero scale for each bone, or one
 * parented to the owner when the bone array is empty, and tints the owner's material toward
 * _freezeColor. SetPercent grows the sprites and deepens the tint along the two curves. StopEffect
 * spawns the unfreeze effect and stops the tint, and OnDestroy removes the sprites.
 */
using UnityEngine;

public class SolidFreeze : BaseEffect
{
	[SerializeField]
    private IceSprite _freezeSprite;
	[SerializeField]
    private Color _freezeColor = Color.blue;
	[SerializeField]
    private BaseQuickEffect _unfreezeEffect;
	[SerializeField]
	private AnimationCurve _scaleCurve;
	[SerializeField]
	private AnimationCurve _colorCurve;

	private readonly Vector3 SpriteOffset = new Vector3(0f, 0f, -0.01f);

    private IceSprite[] sprites = new IceSprite[0];
	private Transform trackTransform;

	private EffectColor changeColor;
	private Color startColor;

    protected override bool ReadyToBeRemoved
    {
        get
        {
            return true;
        }
    }

    protected override void StartEffect(BaseEffectParams effectParams, float power)
    {
		changeColor = effectParams.baseMaterial.color;
        startColor = Color.black;
		trackTransform = effectParams.owner.transform;
		// Since startColor is black, this is _freezeColor times the curve value, unclamped.
		changeColor.SetColor(startColor + (_freezeColor - startColor)*_colorCurve.Evaluate(0f));

        // With no bone array, sprites stays empty and only the tint runs.
        if (effectParams.bones != null)
        {
            Transform[] bones = effectParams.bones;
            if (bones.Length > 0)
            {
                sprites = new IceSprite[bones.Length];

                for (int i = 0; i < bones.Length; i++)
                {
                    Transform bone = bones[i];
                    IceSprite instance = (IceSprite)Instantiate(_freezeSprite, bone.position + SpriteOffset, Quaternion.identity);
					// Per-bone sprites get their bone as Target rather than being parented, unlike
					// the single-sprite case.
					instance.Target = bone;
					instance.transform.localScale = Vector3.zero;
                    sprites[i] = instance;
                }
            }
            else
            {
                sprites = new IceSprite[1];

				Transform bone = effectParams.owner.transform;
				IceSprite instance = (IceSprite)Instantiate(_freezeSprite, bone.position + SpriteOffset, Quaternion.identity);
				instance.transform.parent = bone;
				instance.transform.localScale = Vector3.zero;
				sprites[0] = instance;
            }
        }
    }

    protected override void StopEffect()
    {
		if( _unfreezeEffect != null && trackTransform != null )
		{
			Services.Factory.CreateQuickEffect(_unfreezeEffect, trackTransform.position);
		}
		// changeColor is cleared here, so SetPercent must not run after StopEffect.
		changeColor.Stop();
		changeColor = null;
    }

    protected override void SetPercent(float percent)
    {
		float scale = _scaleCurve.Evaluate(percent);
		foreach( IceSprite sprite in sprites)
		{
			sprite.UpdateScale(scale);
		}

		changeColor.SetColor(startColor + (_freezeColor - startColor)*_colorCurve.Evaluate(percent));
    }
	
	protected override void OnDestroy ()
	{
		foreach(IceSprite sprite in sprites)
		{
			// Skips sprites already destroyed elsewhere.
			if( sprite != null )
			{
				Destroy(sprite.gameObject);
			}
		}

		base.OnDestroy ();
	}
}
