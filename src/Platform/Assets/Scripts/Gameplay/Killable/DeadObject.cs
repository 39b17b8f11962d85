using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Dead objects are non-actors (non-gibbed, non-goo subject) objects that can be shot up. Barrles, crates etc. If one enters the scene, we will limit the total amount of DeadObjects
/// currently in scene to avoid an FPS drop due too much of DeadObjects, by automatically destroying the oldest
/// </summary>
/// @ingroup Gameplay
[AddComponentMenu("iMagicka/Dead object")]
public class DeadObject : MonoBehaviour
{
	/// <summary>
	/// Collection of all the objects
	/// </summary>
	private static List<DeadObject> allObjects = new List<DeadObject>();

	[SerializeField]
	private Renderer _targetRenderer;

	[SerializeField]
	private Vector2 _targetScale = new Vector2(1.125f, 0.0f);

	[SerializeField]
	private Color _targetColor = Color.black;

	[SerializeField]
	private float _removeTime = 2f;

	/// <summary>
	/// Particle effect played when removing
	/// </summary>
	[SerializeField]
	private BaseQuickEffect _extraRemoveEffect;

	/// <summary>
	/// Removal Timer.
	/// </summary>
	private float removeTimer;

	/// <summary>
	/// Seconds before being removed automatically
	/// </summary>
	[SerializeField]
	private float _autoRemoveTime = 10f;

	/// <summary>
	/// To be removed automatically?
	/// </summary>
	[SerializeField]
	private bool _autoRemove = true;

	[SerializeField]
	private Vector3 _effectOffset = Vector3.zero;

	[SerializeField]
	private float _blinkFreq = 4f;

	/// <summary>
	/// Gets the target scale.
	/// </summary>
	public Vector2 TargetScale
	{
		get { return _targetScale; }
	}

	/// <summary>
	/// Gets the target renderer.
	/// </summary>
	public Renderer TargetRenderer
	{
		get { return _targetRenderer; }
	}

	/// <summary>
	/// Gets the target color.
	/// </summary>
	public Color TargetColor
	{
		get { return _targetColor; }
	}

	/// <summary>
	/// Gets the remove time
	/// </summary>
	public float RemoveTime
	{
		get { return _removeTime; }
	}

	/// <summary>
	/// Gets the particle effect played when destructed
	/// </summary>
	public BaseQuickEffect ExtraRemoveEffect
	{
		get { return _extraRemoveEffect; }
	}

    public Vector3 EffectOffset
    {
        get { return _effectOffset; }
    }

    public float BlinkFreq
    {
        get { return _blinkFreq; }
    }

	#region Reserved methods
	/// <summary>
	/// Init...
	/// </summary>
	private void Awake()
	{
		allObjects.Add(this);
		removeTimer = _autoRemoveTime;

		// A disabled component gets no FixedUpdate, so it never removes itself. It still counts
		// toward the cap and RemoveAll.
		if (!_autoRemove)
			this.enabled = false;

		// Add appends, so index 0 is the oldest. The new object counts toward the cap, and only
		// one object is removed per Awake.
		if (allObjects.Count > Services.LevelManager.LevelData.MaxDeadObjects)
			allObjects[0].DoRemove();
	}

	/// <summary>
	/// Cleanup...
	/// </summary>
	private void OnDestroy()
	{
		allObjects.Remove(this);
	}

	/// <summary>
	/// Update...
	/// </summary>
	private void FixedUpdate()
	{
		removeTimer -= Time.deltaTime;
		if (removeTimer <= 0)
		{
            DoRemove();
		}
	}
	#endregion

    private void DoRemove()
    {
        // Leaving the list first stops a later cap or RemoveAll from removing this object again.
        // The Remove in OnDestroy then finds nothing.
        allObjects.Remove(this);
        // Destroy(this) removes only this component, so the GameObject stays alive for the remover
        // to fade out.
        DeadObjectRemover rem = this.gameObject.AddComponent<DeadObjectRemover>();
        rem.Initialize(this);

        // This should be the last thing we do in this method
        Destroy(this);
    }

	/// <summary>
	/// Removes all the objects.
	/// </summary>
	public static void RemoveAll()
	{
		// Remove all the entities
		foreach (DeadObject obj in allObjects.ToArray())
			obj.DoRemove();
	}
}

/// <summary>
/// Shrinks, fades and blinks a dead object until it is destroyed
/// </summary>
/// @ingroup Gameplay
public class DeadObjectRemover : MonoBehaviour
{
    #region Fields
	private Vector3 startScale;

	private Vector3 targetScale;

	private Color startColor;

	private Color targetColor;

	private Material material;

	private BaseEffect removeEffect;

	private Renderer myRenderer;

	private float timer;

	private float timeScale;

	private float blinkFreq;
    #endregion

    #region Reserved methods
	private void OnDestroy()
	{
		if (material != null)
			Destroy(material);
	}
    #endregion

    public void Initialize(DeadObject obj)
    {
        timer = obj.RemoveTime;
        timeScale = 1f / timer;
        blinkFreq = obj.BlinkFreq;

        Vector2 scaleFactor = obj.TargetScale;

        startScale = targetScale = transform.localScale;
        targetScale.x *= scaleFactor.x;
        targetScale.y *= scaleFactor.y;

        myRenderer = obj.TargetRenderer;

        if (myRenderer != null && myRenderer.sharedMaterial.HasProperty("_Color"))
        {
            // Renderer.material creates a per-renderer copy, which OnDestroy destroys. The
            // property check uses sharedMaterial so that no copy is made when there is no color to
            // fade.
            material = myRenderer.material;
            startColor = material.color;
            targetColor = obj.TargetColor;
        }

        Vector3 offset = obj.EffectOffset;
        // Mirrors the effect offset along with a mirrored object.
        offset.x *= transform.localScale.x;
        offset += this.transform.position;
        Services.Factory.CreateQuickEffect(obj.ExtraRemoveEffect, offset, 1f, null);
    }

    private void FixedUpdate()
    {
        timer -= Time.deltaTime;

        // Rises from 0 to 1 over RemoveTime. With RemoveTime 2, after 0.5 s the factor is 0.25.
        float factor = Mathf.Clamp(1f - timer * timeScale, 0f, 1f);

        if (myRenderer != null)
        {
            // With a renderer the object blinks instead of shrinking. The wave input runs from 0
            // to blinkFreq.
            myRenderer.enabled = Utility.SawWave(factor * blinkFreq) > 0.5f;
        }
        else
        {
            Vector3 scale = startScale + (targetScale - startScale) * factor;
            this.transform.localScale = scale;
        }

        if (material != null)
        {
            material.color = startColor + (targetColor - startColor) * factor;
        }

        if (timer <= 0)
            Destroy(this.gameObject);
    }
}
