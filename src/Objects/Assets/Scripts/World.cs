/*
 * Persistent asset describing how the play area maps between pixels and world units. Fixed values
 * set a gameplay area 1280 pixels and 15 units wide, a background 960 pixels tall, and aspect
 * limits from 4:3 to 16:10. Serialized values give the vertical extent in units and the height in
 * pixels, and the remaining values are derived from these.
 */
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

[PersistentScriptableObject]
public class WorldPressentation : ScriptableObject
{
    [SerializeField]
    private float _gameAreaMinY = 1.0f;

    [SerializeField]
    private float _gameAreaMaxY = 5.5f;

    [SerializeField]
    private float _gameAreaHeightInPixels = 600.0f;

    [SerializeField]
    private float _extraSpaceBelowGameArea = 0.0f;

    public float GameAreaMinY 
    {
        get { return _gameAreaMinY; }
    }

    public float GameAreaMaxY 
    {
        get { return _gameAreaMaxY; }
    }

    public float GameAreaHeightInPixels 
    {
        get { return _gameAreaHeightInPixels; }
    }

    public float ExtraSpaceBelowGameArea 
    {
        get { return _extraSpaceBelowGameArea; }
    }

    [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
    public float GameplayAreaPixelWidth
    {
        get { return 1280.0f; }
    }

    [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
    public float GameplayAreaWidth
    {
        get { return 15.0f; }
    }

    [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
    public float BackgroundPixelHeight
    {
        get { return 960.0f; }
    }

    [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
    public float LowestAspectRatio
    {
        get { return 1280.0f / 960.0f; }
    }

    [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
    public float HighestAspectRatio
    {
        get { return 1280.0f / 800.0f; }
    }

    /// <summary>
    /// 1280 / 1.6 = 800 pixels.
    /// </summary>
    public float HighestReservedSize
    {
        get { return GameplayAreaPixelWidth / HighestAspectRatio; }
    }

    /// <summary>
    /// 15 / 1280 ≈ 0.0117 units per pixel.
    /// </summary>
    public float UnitsPerPixel
    {
        get { return GameplayAreaWidth / GameplayAreaPixelWidth; }
    }

    /// <summary>
    /// With the default 600 pixels, 1280 / 600 ≈ 2.133.
    /// </summary>
    public float GameplayAreaAspectRatio
    {
        get { return GameplayAreaPixelWidth / GameAreaHeightInPixels; }
    }

    public float GameAreaHeight
    {
        // 15 / 2.133 ≈ 7.03 units at the default height; this value is derived independently of
        // GameAreaMinY and GameAreaMaxY.
        get { return GameplayAreaWidth / GameplayAreaAspectRatio; }
    }
}
