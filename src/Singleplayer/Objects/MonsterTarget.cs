/*
 * Keeps a static registry of every live MonsterTarget, added in Awake and removed in OnDestroy, so
 * GetClosestTarget can scan them for the one nearest a point.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("iMagicka/Entity components/Monster target")]
[RequireComponent(typeof(BaseEntity))]
public class MonsterTarget : MonoBehaviour 
{
	private static List<MonsterTarget> allTargets = new List<MonsterTarget>();
	
	BaseEntity thisEntity;

	void Awake()
	{
		allTargets.Add(this);
		thisEntity = GetComponent<BaseEntity>();
	}

	void OnDestroy()
	{
		allTargets.Remove(this);
	}

	public IEntity Entity { get { return thisEntity.Entity; } }

	public static MonsterTarget GetClosestTarget(Vector3 P)
	{
		// Squared distances are compared against 100000, so targets beyond about 316 units are
		// never returned; with none in range, the result is null.
		float dist = 100000.0f;
		MonsterTarget closestEnt = null;
		foreach(MonsterTarget ent in allTargets)
		{
			float thisD = (P - ent.transform.position).sqrMagnitude;
			if(thisD < dist)
			{
				closestEnt = ent;
				dist = thisD;
			}
		}
		return closestEnt;
	}
}
