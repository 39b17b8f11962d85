/*
 * Floats a number label up from a start point while scaling it along a curve, then notifies OnDone
 * and destroys itself. StartFly places and arms the label, and FixedUpdate drives it until the
 * timer runs out.
 */
using UnityEngine;

public class MoneyFlyGui : MonoBehaviour
{
    public delegate void OnDoneFunc(MoneyFlyGui obj);
	public event OnDoneFunc OnDone;
	
	[SerializeField]
	float _floatSpeed = 0.25f;
	
	[SerializeField]
	float _floatTime = 1;
	
	[SerializeField]
	AnimationCurve _floatScale;
	
    bool waiting = false;
    float timer;

    Vector3 baseScale;
	void Awake()
	{
        // The curve multiplies this original scale on every step.
        baseScale = transform.localScale;
	}
	
    bool goingOut = true;
	
	public void StartFly(int amount, Vector3 startPos, Vector3 targetPos)
	{
		// The z of startPos is forced to 1, and the label is attached at the GUI root's center
		// anchor.
		startPos.z = 1;
        Services.GuiRoot.Attach(transform, GUIRoot.Anchor.Center);
		transform.position = startPos;
		UILabel l = GetComponent<UILabel>();
        l.text = amount.ToString(Services.PresentationCulture);
        timer = _floatTime;
		
		waiting = true;
	}
	
	void FixedUpdate()
	{
		if (waiting)
		{
			if (goingOut)
			{
                timer -= UnityEngine.Time.deltaTime;
                // f is the elapsed fraction, rising from 0 to 1; with _floatTime 1 and timer 0.75,
                // f is 0.25.
                float f = 1 - Mathf.Clamp(timer / _floatTime, 0, 1);
                float scale = _floatScale.Evaluate(f);
                transform.localScale = baseScale * scale;
                
                Vector3 pos = transform.position;
                // Rises _floatSpeed world units per second.
                pos.y += UnityEngine.Time.deltaTime * _floatSpeed;
                transform.position = pos;
                if (timer <= 0)
                {
                    waiting = false;
                    Vector3 s = transform.localScale;
                    s.x *= 1.5f;
                    transform.localScale = s;
                    // Listeners run before the object is destroyed, so MoneyGui can still remove
                    // this instance from its list.
                    OnDone.Invoke(this);
                    GameObject.Destroy(gameObject);
                }
			}
		}
	}
}
