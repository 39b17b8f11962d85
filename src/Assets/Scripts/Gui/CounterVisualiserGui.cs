/*
 * Shows a level counter's value through a localized format string. Activate subscribes to the
 * counter and writes its current value right away. Each update event then redraws the label and
 * plays an optional animation, and Deactivate and OnDestroy unsubscribe.
 */
using UnityEngine;

public class CounterVisualiserGui : MonoBehaviour
{
    [SerializeField]
    private UILabel _text;
    [SerializeField]
    private string _textString;
    [SerializeField]
    private Animation _updateAnim;

    private LevelCounter myCounter;

    /// <summary>
    /// Removing a handler that was already removed by Deactivate does nothing, so calling both is
    /// harmless.
    /// </summary>
    private void OnDestroy()
    {
        if (myCounter != null)
        {
            myCounter.OnUpdate -= CounterUpdated;
        }
    }

    private void CounterUpdated(int value)
    {
        _text.text = Services.TextFetcher.Fetch(_textString, value.ToString(Services.PresentationCulture));
        if (_updateAnim != null)
        {
            _updateAnim.Play();
        }
    }

    public void Activate(LevelCounter counter)
    {
        myCounter = counter;
        myCounter.OnUpdate += CounterUpdated;
        _text.text = Services.TextFetcher.Fetch(_textString, myCounter.CurrentValue.ToString(Services.PresentationCulture));
        NGUITools.SetActive(gameObject, true);
    }

    public void Deactivate()
    {
        if (myCounter != null)
        {
            myCounter.OnUpdate -= CounterUpdated;
        }
        NGUITools.SetActive(gameObject, false);
    }
}
