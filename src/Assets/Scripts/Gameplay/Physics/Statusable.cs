using UnityEngine;

/// <summary>
/// Statusable implementation
/// </summary>
[AddComponentMenu("iMagicka/Entity components/Statusable")]
public class Statusable : StatusableBase
{
	[SerializeField]
	private StatusableInfo _info;

	protected override void Awake ()
	{
		base.Awake ();
		Info = _info;
	}

	/// <summary>
	/// Gets the info.
	/// </summary>
	public override StatusableInfo GetInfo ()
	{
		return _info;
	}
}
