using UnityEngine;

/// <summary>
/// A health bar that hangs at an offset from the object it belongs to. The bar (a child scaled along x) slides
/// to the health it is given.
/// </summary>
public class HealthBar : MonoBehaviour
{
    /// <summary>The filled part, scaled along x with the health.</summary>
    [SerializeField]
    private Transform _bar;

    private Transform target;
    private Vector3 offset;
    private float health = 1f;
    private float shownHealth = 1f;
    private float slideSpeed;

    public bool Visible
    {
        get { return gameObject.active; }
        set { NGUITools.SetActive(gameObject, value); }
    }

    /// <summary>Hangs the bar at the offset from the object.</summary>
    public void SetToObject(GameObject obj, Vector3 offset)
    {
        target = obj != null ? obj.transform : null;
        this.offset = offset;
        Follow();
    }

    /// <summary>Makes the bar slide to the health share (0 to 1) over the time (at once if 0).</summary>
    public void SetHealth(float percent, float time)
    {
        health = Mathf.Clamp01(percent);
        if (time <= 0f)
        {
            shownHealth = health;
            slideSpeed = 0f;
            UpdateBar();
        }
        else
        {
            slideSpeed = Mathf.Abs(health - shownHealth) / time;
        }
    }

    public void Kill()
    {
        Destroy(gameObject);
    }

    private void LateUpdate()
    {
        if (shownHealth != health && slideSpeed > 0f)
        {
            shownHealth = Mathf.MoveTowards(shownHealth, health, slideSpeed * Time.deltaTime);
            UpdateBar();
        }
        Follow();
    }

    private void Follow()
    {
        if (target != null)
        {
            transform.position = target.position + offset;
        }
    }

    private void UpdateBar()
    {
        if (_bar != null)
        {
            Vector3 scale = _bar.localScale;
            scale.x = shownHealth;
            _bar.localScale = scale;
        }
    }
}
