/*
 * Places a splat with a random texture, rotation and scale, fades it as the camera moves away
 * horizontally, and limits how many splats stay visible. Every live splat is kept in a shared
 * static list in creation order. When a new splat starts and the count is above 60% of the level's
 * MaxGibSplats, the oldest splats get their alpha capped or are marked done. DoFixedUpdate lowers
 * alpha at a rate that grows with camera distance and marks the splat done at zero. OnDestroy
 * takes it out of the list and destroys its material instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Effects/Splat Effect")]
public class SplatEffect : BaseQuickEffect
{
    /// <summary>
    /// Shared by all splats, oldest first; entries are added in StartEffect and removed in
    /// OnDestroy.
    /// </summary>
    private static LinkedList<SplatEffect> allSplats = new LinkedList<SplatEffect>();

    [SerializeField]
    private Renderer _renderer;

    [SerializeField]
    private List<Texture> _textures;

    private Material alphaMaterial;

    [SerializeField]
    private float _minScale = 1;

    [SerializeField]
    private float _maxScale = 2;

    [SerializeField]
    private float _scaleY = 0.25f;

    [SerializeField]
    private float _fadeSpeed = 0.2f;

    [SerializeField]
    private float _camDistMin = 2f;

    [SerializeField]
    private float _camDistMax = 8f;

    private float fadeScale = 1f;

    private bool isDone = false;
    public override bool ReadyToBeRemoved
    {
        get { return isDone; }
    }

    protected internal override void StartEffect(float power = 1)
    {
        // Renderer.material returns a per-renderer instance, so alpha changes affect only this
        // splat; OnDestroy destroys it.
        alphaMaterial = _renderer.material;
        alphaMaterial.mainTexture = _textures[UnityEngine.Random.Range(0, _textures.Count)];

        Vector3 rot = _renderer.transform.eulerAngles;
        rot.z = UnityEngine.Random.Range(-180f, 180f);
        _renderer.transform.eulerAngles = rot;

        float scale = UnityEngine.Random.Range(_minScale, _maxScale);
        transform.localScale = new Vector3(scale, scale * _scaleY, 1);

        Vector3 pos = transform.position;
        pos.z = 9;
        transform.position = pos;

        // fadeScale is the reciprocal of the fade band, 1/6 for 2..8; an empty or negative band
        // falls back to 1.
        fadeScale = _camDistMax - _camDistMin;
        if (fadeScale > 0)
        {
            fadeScale = 1f / fadeScale;
        }
        else
        {
            fadeScale = 1f;
        }

        int curSplatted = allSplats.Count;
        int maxSplatted = Services.LevelManager.LevelData.MaxGibSplats;
        // With MaxGibSplats 10: fadeSplatted is 6 and diff 4. With 8 live splats, splatOut starts
        // at 2, so the oldest three are capped at alpha 0.5, 0.75 and 1. With 11, it starts at -1,
        // so the oldest two are marked done.
        int fadeSplatted = (int)(maxSplatted * 0.6f);
        if (curSplatted > fadeSplatted)
        {
            int diff = maxSplatted - fadeSplatted;

            int splatOut = diff - (curSplatted - fadeSplatted);
            float fadeMul = 1f / diff;

            // The walk goes oldest first and stops once splatOut passes diff, so only the oldest
            // part of the list is touched.
            foreach (SplatEffect effect in allSplats)
            {
                if (splatOut <= 0)
                {
                    effect.isDone = true;
                }
                else
                {
                    float cutFactor = splatOut * fadeMul;
                    var col = effect.alphaMaterial.color;
                    // Min makes sure a splat that has already faded never gets brighter.
                    col.a = Mathf.Min(cutFactor, col.a);
                    effect.alphaMaterial.color = col;
                }

                ++splatOut;

                if (splatOut > diff)
                {
                    break;
                }
            }
        }

        // Added after the walk, so a new splat never fades itself.
        allSplats.AddLast(this);
    }

    protected override void OnDestroy()
    {
        allSplats.Remove(this);

        if (alphaMaterial != null)
        {
            Destroy(alphaMaterial);
        }

        base.OnDestroy();
    }

    protected override void DoFixedUpdate()
    {
        if (!isDone)
        {
            float dist = Mathf.Abs(Services.Camera.X - transform.position.x);
              
            if (dist > _camDistMin)
            {
                Color col = alphaMaterial.color;

                // The rate rises from 0 at _camDistMin to _fadeSpeed at _camDistMax; at distance 5
                // with a 2..8 band and _fadeSpeed 0.2, alpha drops 0.1 per second.
                float fadeMul = Mathf.Clamp((dist - _camDistMin) * fadeScale, 0f, 1f) * _fadeSpeed;
                col.a -= fadeMul * Time.deltaTime;

                if (col.a <= 0)
                {
                    col.a = 0f;
                    isDone = true;
                }

                alphaMaterial.color = col;
            }
        }

        base.DoFixedUpdate();
    }
}
