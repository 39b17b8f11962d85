using System.Collections.Generic;
using UnityEngine;

public abstract class CastMagicHookable : ModifyingBase
{
	public abstract void Fire(IMagicInfo magic, List<Element> elements);
}
