/*
 * Spawns drop items where an entity dies. On the server or in single player, Start subscribes to
 * the sibling KillableBase's death event. On death, the item sets are rolled in order, and the
 * first set whose chance roll succeeds creates its items.
 */
using System;
using UnityEngine;

[AddComponentMenu("iMagicka/Entity components/Droppable")]
public class Droppable : MonoBehaviour
{
    [Serializable]
    public class Data
    {
        [SerializeField]
        private BaseDropItem _item;
        [SerializeField]
        private float _chance = 1f;
        [SerializeField]
        private int _minNum = 1;
        [SerializeField]
        private int _maxNum = 1;

        public BaseDropItem Item { get { return _item; } }
        public float Chance { get { return _chance; } }
        public int MinNum { get { return _minNum; } }
        public int MaxNum { get { return _maxNum; } }
    }

    [SerializeField]
    private Data[] _items;

    private void CreateItem(BaseDropItem prefab)
    {
        Vector3 pos = transform.position;
        // Items are placed on the ground plane for the entity's depth instead of at its height.
        pos.y = WorldPosition.GetGroundPlaneForDepth(pos.z);
        if (Services.NetworkManager.NetworkInUse)
            Network.Instantiate(prefab, pos, prefab.transform.localRotation, 3);
        else
            Instantiate(prefab, pos, prefab.transform.localRotation);
    }

	void OnDeath(float deathPower, Vector3 gibScale, KillableBase.DeathInfo deathInfo)
	{
        foreach (var itemSet in _items)
        {
            // Only the first passing set drops, because of the return below; a chance of 1 always
            // passes.
            if (UnityEngine.Random.value <= itemSet.Chance)
            {
                // Integer Random.Range excludes its upper bound, hence +1, so MinNum 1 and MaxNum
                // 3 give 1 to 3 items.
                int count = UnityEngine.Random.Range(itemSet.MinNum, itemSet.MaxNum + 1);
                while (count-- > 0)
                    CreateItem(itemSet.Item);
                return;
            }
        }
	}

    void Start()
    {
		if (Services.NetworkManager.IsServerOrSingle)
		{
			KillableBase killable = GetComponent<KillableBase>();
			killable.OnDeath += OnDeath;
		}
    }
}
