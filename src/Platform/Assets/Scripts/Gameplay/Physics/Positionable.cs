using UnityEngine;

/// <summary>
/// Handels positioning.
/// </summary>
[AddComponentMenu("iMagicka/Entity components/Positionable")]
public class Positionable : MonoBehaviour
{
	/// <summary>
	/// Determines if the position is limited horizontally within the level bounds 
	/// </summary>
	[SerializeField]
	private bool _limitHorizontal = false;

	/// <summary>
	/// Determines if the position is limited vertically within the level bounds
	/// </summary>
	[SerializeField]
	private bool _limitVertical = true;

	/// <summary>
	/// Horizontal padding
	/// </summary>
	[SerializeField]
	// Horizontal padding
	private float _horizontalPadding = 2f;

	/// <summary>
	/// Determines if the entity entered the horizontal boundaries of the current level yet.
	/// </summary>
	private bool hasEnteredBounds = false;

	/// <summary>
	/// Gets or sets the position of the entity, auto-limiting it if needed
	/// </summary>
	public WorldPosition Position
	{
		get { return (WorldPosition)transform.position; }
		set 
		{
            Rect _bounds = Services.LevelManager.LevelBounds;

            // See if the current level has changed
            if (Mathf.Abs(_bounds.xMin - previousBounds.x) > float.Epsilon || 
                Mathf.Abs(_bounds.xMax - previousBounds.y) > float.Epsilon)
            {
                hasEnteredBounds = false;
                previousBounds.Set(_bounds.xMin, _bounds.xMax);
            }

			WorldPosition temp = value;

			// Update horizontal
			if (_limitHorizontal && confirmLimitHorizontal)
			{
				if (!hasEnteredBounds)
				{
					hasEnteredBounds = temp.X > _bounds.xMin - _horizontalPadding && temp.X < _bounds.xMax + _horizontalPadding;
				}
				else
				{
					temp.X = Mathf.Clamp(temp.X, _bounds.xMin - _horizontalPadding, _bounds.xMax + _horizontalPadding);
				}
			}

			// Update vertical
			if (_limitVertical)
			{
				temp.Y = Mathf.Clamp(temp.Y, _bounds.yMin, _bounds.yMax);
			}

            // Apply
			transform.position = (Vector3)temp;
		}
	}

	private bool confirmLimitHorizontal = true;
	private Vector2 previousBounds;

	private void OnLevelEnd()
	{
		// Set confirm to false since we are at the end
		confirmLimitHorizontal = false;
	}

    private void Awake()
    {
        Rect _bounds = Services.LevelManager.LevelBounds;
        previousBounds.Set(_bounds.xMin, _bounds.xMax);
    }

	/// <summary>
	/// Test if a point is in bounds
	/// </summary>
	public bool IsInBounds(WorldPosition P)
	{
        Rect _bounds = Services.LevelManager.LevelBounds;
		return P.Y > _bounds.yMin && P.Y < _bounds.yMax;
	}

	/// <summary>
	/// Determines how far away from the bounds (in x,y) a point is
	/// </summary>
	public bool GetOutOfBounds(WorldPosition P, ref Vector2 separation)
	{
        Rect _bounds = Services.LevelManager.LevelBounds;
		bool verse = false;

        // Horizontal
        if (_limitHorizontal)
        {
            if (P.X < _bounds.xMin)
            {
                separation.x = _bounds.xMin - P.X;
                verse = true;
            }
            else if (P.X > _bounds.xMax)
            {
                separation.x = _bounds.xMax - P.X;
                verse = true;
            }
        }

		// Vertical
		if (P.Y < _bounds.yMin)
		{
			separation.y = _bounds.yMin - P.Y;
			verse = true;
		}
		else if (P.Y > _bounds.yMax)
		{
			separation.y = _bounds.yMax - P.Y;
			verse = true;
		}

		return verse;
	}
}
