/*
 * Shows the money counter, spawns a flying number for each gain, and counts the display up to the
 * profile balance as each fly lands. The timer field serves both the count-up and, once that ends,
 * the countdown to the out animation. AddMoney plays the in animation again if the counter was
 * hiding. Flying labels are tracked so that Deactivate can destroy any still in flight.
 */
using UnityEngine;
using System.Collections.Generic;

public class MoneyGui : MonoBehaviour
{
    [SerializeField]
    float _showTime = 5;

    [SerializeField]
    float _countTime = 0.5f;

    [SerializeField]
    ConfigText _moneyText;

    [SerializeField]
    string _inAnim;
    [SerializeField]
    string _outAnim;
	
	[SerializeField]
	MoneyFlyGui _moneyFlyPrefab;

    [SerializeField]
    Vector3 _moneyFlyOffset = Vector3.zero;

    int currentMoney;
    int startMoney;
    int targetMoney;

    float timer = 0;
    bool isAdding = false;
    bool isHiding = false;

	MoneyFlyGui.OnDoneFunc onMoneyFlyDone;
    List<MoneyFlyGui> flyingMoneys = new List<MoneyFlyGui>();
	
	void Awake()
	{
		// Created once so that the same delegate instance is added to every fly.
		onMoneyFlyDone = new MoneyFlyGui.OnDoneFunc(OnMoneyFlyDone);
	}

    void Start()
    {

    }

    void FixedUpdate()
    {
        if (isAdding)
        {
            timer -= UnityEngine.Time.deltaTime;
            // f runs from 1 down to 0, moving the shown value from startMoney to targetMoney. For
            // example, start 100, target 150, _countTime 0.5 and timer 0.25 give f 0.5 and a shown
            // value of 125.
            float f = Mathf.Clamp(timer / _countTime, 0, 1);
            currentMoney = (int)(targetMoney + (startMoney - targetMoney) * f);
            if (timer <= 0)
            {
                currentMoney = targetMoney;
                isAdding = false;
                // Once counting is done, the show countdown restarts.
                timer = _showTime;
            }
            _moneyText.RealString = currentMoney.ToString();
        }
        else if (!isHiding)
        {
            timer -= UnityEngine.Time.deltaTime;
            if (timer <= 0)
            {
                animation.Play(_outAnim);
                isHiding = true;
            }
        }
    }
	
	void OnMoneyFlyDone(MoneyFlyGui obj)
	{
		startMoney = currentMoney;
		// The target is the profile balance when the fly lands, not the flown amount, and counting
		// starts from whatever is currently shown.
		targetMoney = Services.LocalProfile.Money;
		timer = _countTime;
		isAdding = true;

        flyingMoneys.Remove(obj);
	}

    public void AddMoney(int amount, Vector3 pos)
    {
        if (isHiding)
        {
            animation.Stop();
            animation.Play(_inAnim);
            isHiding = false;
        }
		MoneyFlyGui mfG = (MoneyFlyGui)Instantiate(_moneyFlyPrefab);
		mfG.OnDone += onMoneyFlyDone;
        mfG.StartFly(amount, pos, transform.position + _moneyFlyOffset);

        flyingMoneys.Add(mfG);
		
        // Each gain keeps the counter visible for a full _showTime.
        timer = _showTime;
    }

    public void Activate()
    {
        NGUITools.SetActive(gameObject, true);

        currentMoney = Services.LocalProfile.Money;
        _moneyText.RealString = currentMoney.ToString();

        isHiding = false;
        timer = _showTime;
    }

    public void Deactivate()
    {
        NGUITools.SetActive(gameObject, false);

        foreach (MoneyFlyGui mfG in flyingMoneys)
        {
            Destroy(mfG.gameObject);
        }
        flyingMoneys.Clear();
    }
}
