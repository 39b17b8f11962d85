using UnityEngine;

/// <summary>
/// Item which is an achievement. Its Id is the achievement's API name on Steam.
/// </summary>
[PersistentScriptableObject]
public class ItemIdAchievement : ItemId
{
   [SerializeField]
   private bool _hidden;

   [SerializeField]
   private SoundClip _unlockSound;

   /// <summary>
   /// Hidden achievements are not listed in the spellbook until unlocked.
   /// </summary>
   public bool Hidden
   {
      get { return _hidden; }
   }

   public SoundClip UnlockSound
   {
      get { return _unlockSound; }
   }
}
