/*
 * Serves as a scene component holding designer-set game data: element, status and magic stores,
 * starting and unlocked items, levels and towns, money, mine and wall caps, and score scaling.
 * Most getters return the serialized values or arrays directly, so callers share those arrays.
 * Unlocked items are merged once from two lists and then cached. Start prepares the magic store
 * when the component starts.
 */
using System.Collections.Generic;

using UnityEngine;

public class LogicDataOwner : MonoBehaviour
{
    [SerializeField]
    private SceneId _startingLevel;

    [SerializeField]
	private ElementOwner _elements;

	[SerializeField]
	private StatusOwner _statuses;

	[SerializeField]
	private MagicOwner _magics;

	[SerializeField]
	private ItemId[] _startingItems;

	[SerializeField]
	private ItemId[] _unlockedItems;

    [SerializeField]
    private ItemId[] _additionalUnlockedItemsPC;

    [SerializeField]
    private SceneId[] _unlockedLevels;

    [SerializeField]
    private TownId[] _unlockedTowns;

    [SerializeField]
    private int _startMoney = 90000;

    [SerializeField]
    private int _maxMines = 16;

    [SerializeField]
    private int _maxWalls = 16;

    [SerializeField]
    private float _startScoreMultiplier = 1f;
    
    [SerializeField]
    private float _endScoreMultiplier = .2f;
    
    [SerializeField]
    private int _maxScoreCount = 15;

	/// <summary>
	/// Gets the elements in this storage.
	/// </summary>
	public ElementOwner Elements
	{
		get
		{
			return _elements;
		}
	}

	/// <summary>
	/// Gets the conditions in this storage.
	/// </summary>
	public StatusOwner Statuses
	{
		get
		{
			return _statuses;
		}
	}

	/// <summary>
	/// Gets the magics in this storage.
	/// </summary>
	public MagicOwner Magics
	{
		get
		{
			return _magics;
		}
	}

	/// <summary>
	/// Gets the starting items.
	/// </summary>
	/// <returns>The starting items.</returns>
	public ItemId[] GetStartingItems()
	{
		return _startingItems;
	}
	
    /// <summary>
    /// Stays null until the first GetUnlockedItems call; after that, later changes to the two
    /// serialized lists are not reflected.
    /// </summary>
    private ItemId[] savedUnlockedItems;

	/// <summary>
	/// Gets the unlocked items.
	/// </summary>
	/// <returns>the unlocked items.</returns>
	public ItemId[] GetUnlockedItems()
	{
        // Builds the combined array once: the base unlocked items first, followed by the PC-only
        // extras.
        if (savedUnlockedItems == null)
        {
            List<ItemId> unlckd = new List<ItemId>(_unlockedItems);
            unlckd.AddRange(_additionalUnlockedItemsPC);

            savedUnlockedItems = unlckd.ToArray();
        }
        return savedUnlockedItems;
	}

    /// <summary>
    /// Gets the starting level
    /// </summary>
    public SceneId StartingLevel
    {
        get
        {
            return _startingLevel;
        }
    }

    public SceneId[] GetStartingLevels()
    {
        return _unlockedLevels;
    }

    public TownId[] GetStartingTowns()
    {
        return _unlockedTowns;
    }

    public int StartingMoney
    {
        get
        {
            return _startMoney;
        }
    }

    public int MaxMines
    {
        get
        {
            return _maxMines;
        }
    }

    public int MaxWalls
    {
        get
        {
            return _maxWalls;
        }
    }

    public float GetLevelScoreMultipler(int clearCount)
    {
        // Fraction of clears toward _maxScoreCount, clamped to 0..1; for example 3 of 15 gives
        // 0.2, and 20 clears gives 1.
        float frac = Mathf.Clamp((float)clearCount / (float)_maxScoreCount, 0f, 1f);

        // Linear blend from the start to the end multiplier; with the defaults 1 and 0.2, a
        // fraction of 0.2 gives 1 + (0.2 - 1) * 0.2 = 0.84, and from 15 clears on it stays at 0.2.
        return _startScoreMultiplier + (_endScoreMultiplier - _startScoreMultiplier) * frac;
    }

	private void Start()
	{
		// Runs once through Unity's Start, before the component's first frame update.
		_magics.PrepareMagics();
	}
}
