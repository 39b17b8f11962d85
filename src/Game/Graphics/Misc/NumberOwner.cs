/*
 * Shows floating numbers that pop in large, shrink, drift upward and disappear. Display objects
 * come from a static pool shared by all owners: GetFreeHolder reuses an inactive holder or clones
 * the owner's FloatingNumbers child under a shared parent. Each owner tracks the holders it
 * started and advances them in FixedUpdate. When none remain it deactivates itself, or destroys
 * itself after Stop. An owner count kept in Awake and OnDestroy frees the pool when the last owner
 * is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public class NumberOwner : MonoBehaviour
{
    [SerializeField]
    float _floatTime = 2.0f;

    [SerializeField]
    float _xRange = 0.25f, _yRange = 0.25f, _tRange = 0.1f;

    [SerializeField]
    AnimationCurve _dScaleCurve;

    [SerializeField]
    Color _healColor = Color.green,
        _normalColor = Color.white,
        _weakColor = Color.blue,
        _strongColor = Color.red;

    /// <summary>
    /// Pairs one FloatingNumbers instance with its animation state. The active flag keeps the pool
    /// from handing it out while it is shown.
    /// </summary>
    class NumberHolder
    {
        public FloatingNumbers numbers;

        public Timer floatTimer;
        public Vector3 startP, offset;
        public bool active;

        public float dScale = 1.0f;

        public void Start(int number, Color color, Vector3 position, float time, float scale, bool special)
        {
            if (special)
            {
                offset = numbers.StartSpecial(color);
            }
            else
            {
                offset = numbers.StartNumbers(number, color);
            }

            floatTimer = new Timer(time);

            position.z = 1.0f;
            startP = position;

            this.dScale = scale;

            // At progress 0 the scale is max(2 × dScale, 1), so dScale 1.5 starts at 3.
            float s = ScaleFunc(0.0f, dScale);
            numbers.transform.position = position + offset * s;
            numbers.transform.localScale = new Vector3(s, s, s);

            numbers.gameObject.SetActive(true);

            this.active = true;
        }

        public bool Update(float time)
        {
            // The timer advances by Time.deltaTime, which inside FixedUpdate is the fixed
            // timestep.
            floatTimer.Update(Time.deltaTime);
            float x = floatTimer.Percent;
            // Scale falls by 20 per unit of progress down to a floor of 1. With dScale 1.5, x =
            // 0.1 gives max(3 − 2, 1) = 1, so the shrink ends early. The rise reaches 1.5 units at
            // the end.
            float s = ScaleFunc(x, dScale);
            float posY = YFunc(x);

            Vector3 position = startP;
            position.y += posY;

            numbers.transform.position = position + offset * s;
            numbers.transform.localScale = new Vector3(s, s, s);

            if (floatTimer.Done)
            {
                floatTimer = null;
                // Finished numbers are parked at -100 on every axis and hidden, and the holder is
                // marked free for reuse.
                numbers.transform.position = Vector3.one * -100.0f;
                numbers.gameObject.SetActive(false);
                this.active = false;
                return true;
            }

            return false;
        }

        public void Destroy()
        {
            if (numbers != null)
            {
                UnityEngine.Object.Destroy(numbers.gameObject);
            }
        }
    }



    /*
     * Static
     */

    /// Static list of all numbers in the game.
    static List<NumberHolder> allNumbers = new List<NumberHolder>();

    /// Parent of all numbers in the game.
    static GameObject allNumbersParent = null;

    /// Owners of floating numbers.
    static int numOwners = 0;

    /// <summary>
    /// Scans from the newest holder and returns the first inactive one whose object still exists.
    /// Unity's null check also treats destroyed objects as null, and the scan stops at the first
    /// such holder, giving it a fresh instance.
    /// </summary>
    static NumberHolder GetFreeHolder(FloatingNumbers prefab)
    {
        NumberHolder nullHolder = null;

        for (int i = allNumbers.Count - 1; i >= 0; i--)
        {
            NumberHolder nh = allNumbers[i];
            if (nh.numbers != null) //Exists in scene?
            {
                if (!nh.active) //not active -> free for us!
                {
                    return nh;
                }
            }
            else //Doesn't exist in scene -> cleanup!
            {
                nullHolder = nh;
                break;
            }
        }

        //All numbers active, add a new one
        if (nullHolder == null)
        {
            nullHolder = new NumberHolder();
        }

        if (allNumbersParent == null)
        {
            allNumbersParent = new GameObject("FloatingNumbers");
        }

        // Clones the template, which Awake deactivated, so the clone stays hidden until Start
        // activates it.
        var fn = (FloatingNumbers)GameObject.Instantiate(prefab);
        fn.transform.parent = allNumbersParent.transform;

        nullHolder.numbers = fn;

        allNumbers.Add(nullHolder);

        return nullHolder;
    }

    /// <summary>
    /// Destroys every pooled object and the shared parent. A later GetFreeHolder sees the destroyed
    /// parent as null and creates a new one.
    /// </summary>
    static void CleanUpHolders()
    {
        foreach (var a in allNumbers)
        {
            a.Destroy();
        }

        if (allNumbersParent != null)
            GameObject.Destroy(allNumbersParent.gameObject);

        allNumbers.Clear();
    }

    List<NumberHolder> myNumbers = new List<NumberHolder>();

    FloatingNumbers floatingPrefab;

    NumberHolder lastHolder;
    int lastNumber;

    //Gets interpolated color ("FloatingNumberColoring.xls").
    Color GetInterpolatedColor(float weak, float strong)
    {
        // Weights are capped at 1 and normal takes the remainder; weak 0.25 and strong 0.5 give
        // 25% normal, 25% weak and 50% strong.
        weak = Mathf.Min(1.0f, weak);
        strong = Mathf.Min(1.0f, strong);

        float normal = 1.0f - weak - strong;

        return _normalColor * normal + _weakColor * weak + _strongColor * strong;
    }

    public void ShowNumber(int number, Vector3 position, float weak, float strong)
    {
        NumberHolder nh = NumberOwner.GetFreeHolder(this.floatingPrefab);

        position.x += UnityEngine.Random.Range(-_xRange, _xRange);
        position.y += UnityEngine.Random.Range(-_yRange, _yRange);

        // The curve is evaluated at the number's value, so larger values can start larger on
        // screen.
        float dS = 1.0f + _dScaleCurve.Evaluate(number);

        float time = _floatTime + UnityEngine.Random.Range(-_tRange, _tRange);

        Color c;
        if (number < 0) //Healing = always green.
        {
            c = _healColor;
        }
        else
        {
            c = GetInterpolatedColor(weak, strong);
        }

        // A zero with strong above 0.9 uses the special display instead of digits.
        if (number == 0)
        {
            if (strong > 0.9f)
            {
                nh.Start(number, c, position, time, dS, true);
            }
            else
            {
                nh.Start(number, c, position, time, dS, false);
            }
        }
        else
        {
            nh.Start(number, c, position, time, dS, false);
        }

        myNumbers.Add(nh);
        lastHolder = nh;
        lastNumber = number;

        // Activating the owner lets FixedUpdate advance the numbers.
        this.gameObject.SetActive(true);
    }

    bool shouldDie = false;
    public void Stop()
    {
        shouldDie = true;
    }
    
    /// <summary>
    /// Also true before any number is shown, because a null lastHolder isn't in the list.
    /// </summary>
    public bool Done { get { return !myNumbers.Contains(lastHolder); } }
    public int LastNumber { get { return lastNumber; } }


    /// <summary>
    /// The FloatingNumbers child is the clone template. Hiding the owner keeps FixedUpdate idle
    /// until ShowNumber.
    /// </summary>
    void Awake()
    {
        floatingPrefab = GetComponentInChildren<FloatingNumbers>();

        this.gameObject.SetActive(false);
        floatingPrefab.gameObject.SetActive(false);

        numOwners++;
    }

    void OnDestroy()
    {
        // Pooled objects are shared, so they are destroyed only after the last owner goes.
        numOwners--;
        if (numOwners <= 0)
        {
            CleanUpHolders();
        }
    }

    static float ScaleFunc(float t, float s)
    {
        float scale = Mathf.Max(2.0f * s - t * 20.0f, 1.0f);

        return scale;
    }

    static float YFunc(float t)
    {
        return t * 1.5f;
    }

    void FixedUpdate()
    {
        // Stays true only if every tracked number finished this step, including when none are
        // tracked.
        bool hasStopped = true;
        float time = Time.deltaTime;

        // Iterating backward lets RemoveAt run without skipping entries.
        for (int i = myNumbers.Count - 1; i >= 0; i--)
        {
            var d = myNumbers[i];
            if (d.Update(time))
            {
                myNumbers.RemoveAt(i);
            }
            else
            {
                hasStopped = false;
            }
        }

        if (hasStopped)
        {
            // Stop takes effect only once all tracked numbers have finished.
            if (shouldDie)
            {
                GameObject.Destroy(this.gameObject);
            }
            else
            {
                this.gameObject.SetActive(false);
            }
        }
    }
}
