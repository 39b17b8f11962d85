/*
 * Fires one lightning strike from this position to a fixed offset above it and stops it right
 * away. It counts as ready once the strike object has been destroyed.
 */
using UnityEngine;

public class QuickLightningEffect : BaseQuickEffect 
{
    [SerializeField]
    private Lightning _baseLightning;
	[SerializeField]
	private Vector3 _startOffset = Vector3.up;

	private Lightning strike;
	
	public override bool ReadyToBeRemoved
	{
		get
		{
			// Before StartEffect the strike is null, so this also reads ready.
			return strike == null;
		}
	}
	
	protected internal override void StartEffect(float power)
	{
		strike = (Lightning)Instantiate(_baseLightning, transform.position, Quaternion.identity);
		strike.transform.parent = transform;

		Vector3 target = transform.position + _startOffset;
		strike.SetTarget (target, power);
		strike.Stop();
	}
}
