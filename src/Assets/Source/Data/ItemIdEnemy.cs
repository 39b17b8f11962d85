/*
 * Persisted enemy data holding asset paths, an enemy number, elemental weaknesses and immunities,
 * preview settings and a base health. The health getter combines the stored base health with a
 * per-difficulty multiplier looked up from the current game settings. When no network session is
 * in use, it also applies a single-player multiplier. Because the value is recomputed on every
 * read, changing the difficulty or network state takes effect at once.
 */
using System;
using UnityEngine;

/// <summary>
/// Item that represents the existence of a certain enemy.
/// </summary>
[PersistentScriptableObject]
public class ItemIdEnemy : ItemId
{
   [HideInInspector, SerializeField]
   private string _prefabPath;

   [HideInInspector, SerializeField]
   private string _graphicsPath;

   [SerializeField, HideInInspector]
   private string _materialPath;

   [SerializeField]
   private int _enemyNo;

   [SerializeField, HideInInspector]
   private Elements[] _weak;

   [HideInInspector, SerializeField]
   private Elements[] _immune;

   [SerializeField,HideInInspector]
   private float _maxHealth;

   [Serializable]
   public class DifficultyData
   {
       public DifficultySetting setting = DifficultySetting.Normal;
       public float healthScale;
   }

   /// <summary>
   /// Searched by matching setting; a difficulty with no entry, or a null array, leaves the health
   /// unscaled by difficulty.
   /// </summary>
   [SerializeField, HideInInspector]
   private DifficultyData[] _difficultyData;

   [SerializeField]
   private string _animationName;

   [SerializeField]
   private float _previewScale = 1.0f;

   [SerializeField, HideInInspector]
   private float _singlePlayerHealthScale = 1.0f;
   
   public int EnemyNo
   {
      get { return _enemyNo; }
   }

   public float PreviewScale
   {
      get { return _previewScale; }
   }

   public string GraphicsPath
   {
       get { return _graphicsPath; }
   }

   public string MaterialPath
   {
       get { return _materialPath; }
   }

   public string AnimationName
   {
      get { return _animationName; }
   }

   public Elements[] GetWeak()
   {
      return _weak;
   }

   public Elements[] GetImmune()
   {
      return _immune;
   }

   public float MaxHealth
   {
      get 
      {
          // Example: base 200, a Normal entry with scale 1.5 while on Normal, and single-player
          // scale 0.5 give 200 × 1.5 × 0.5 = 150.
          float health = _maxHealth;
          DifficultySetting currentDifficulty = Services.GameSettings.Difficulty;

          if (_difficultyData != null)
          {
              foreach (var data in _difficultyData)
              {
                  if (data.setting == currentDifficulty)
                  {
                      health = health * data.healthScale;
                      // Only the first entry for the current setting applies, so later duplicates
                      // for the same setting are never used.
                      break;
                  }
              }
          }

          if(!Services.NetworkManager.NetworkInUse)
              health = health * _singlePlayerHealthScale;

          return health;
      }
   }
}
