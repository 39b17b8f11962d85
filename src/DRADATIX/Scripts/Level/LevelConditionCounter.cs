/*
 * A condition that is true when an assigned or named level counter compares true, under the chosen
 * mode, against a pair of values.
 */
using UnityEngine;

[AddComponentMenu("iMagicka/Level/Conditions/Counter value")]
public class LevelConditionCounter : LevelEventConditionBase
{
	[SerializeField]
	private LevelCounter _counter;
	[SerializeField]
	private string _counterName;
	[SerializeField]
	private int _value0;
	[SerializeField]
	private int _value1;
	[SerializeField]
	private LevelCounter _counterValue;
	[SerializeField]
	private string _counterValueName;
	[SerializeField]
	private LevelCounter.CompareMode _mode = LevelCounter.CompareMode.GreaterEqual;

	protected override bool CheckIsTrue
	{
		get
		{
			// Counters are looked up by name on the first check and cached in their fields.
			if (null == this._counter)
			{
				this._counter = LevelCounter.FindCounter(this._counterName);
			}
			if (null == this._counterValue && !string.IsNullOrEmpty(this._counterValueName))
			{
				this._counterValue = LevelCounter.FindCounter(this._counterValueName);
			}
			// The first operand is _value0 unless a second counter is set, in which case that
			// counter's current value replaces it; _value1 is passed through unchanged.
			int value = this._value0;
			if (null != this._counterValue)
			{
				value = this._counterValue.CurrentValue;
			}
			return this._counter.Compare(this._mode, value, this._value1);
		}
	}
}
