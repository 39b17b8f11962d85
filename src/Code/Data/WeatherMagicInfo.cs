/*
 * Inspector-set WeatherMagic data; Make builds a new WeatherMagic from this asset and that data.
 */
using UnityEngine;

[PersistentScriptableObject]
public class WeatherMagicInfo : IMagicInfo
{
    public WeatherMagic.MagicInfo Data
    {
        get { return _data; }
    }

    [SerializeField]
    private WeatherMagic.MagicInfo _data;

    public override IMagic Make()
    {
        return new WeatherMagic(this, _data);
    }

}
