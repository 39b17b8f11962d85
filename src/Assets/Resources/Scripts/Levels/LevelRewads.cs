using System;
using UnityEngine;

/// <summary>
/// What finishing a level gives (see SceneId.Rewards).
/// </summary>
public class LevelRewads
{
    [Serializable]
    public class Star
    {
        // The star is won when the players died at most this many times in the level.
        [SerializeField]
        private int _maxDeaths;

        // Gold added the first time the star is won.
        [SerializeField]
        private int _score;

        public Star(int maxDeaths, int score)
        {
            _maxDeaths = maxDeaths;
            _score = score;
        }

        public int MaxDeaths { get { return _maxDeaths; } }
        public int Score { get { return _score; } }
    }

    [Serializable]
    public class Reward
    {
        [SerializeField]
        private int _money = 100;

        [SerializeField]
        private ItemId[] _rewards = new ItemId[0];

        // Given like the others, but not named in the level info until the level is cleared.
        [SerializeField]
        private ItemId[] _secretRewards = new ItemId[0];

        [SerializeField]
        private Star[] _stars = new Star[] { new Star(int.MaxValue, 0), new Star(2, 50), new Star(0, 100) };

        public int Money
        {
            get { return _money; }
        }

        public int MaxStars
        {
            get { return _stars != null ? _stars.Length : 0; }
        }

        public ItemId[] GetRewards()
        {
            int count = (_rewards != null ? _rewards.Length : 0);
            int secrets = (_secretRewards != null ? _secretRewards.Length : 0);
            ItemId[] all = new ItemId[count + secrets];
            if (count > 0)
            {
                Array.Copy(_rewards, all, count);
            }
            if (secrets > 0)
            {
                Array.Copy(_secretRewards, 0, all, count, secrets);
            }
            return all;
        }

        public bool IsRewardSecret(ItemId item)
        {
            return _secretRewards != null && Array.IndexOf(_secretRewards, item) >= 0;
        }

        public int ScoreForStar(int star)
        {
            if (star < 0 || star >= MaxStars)
            {
                return 0;
            }
            return _stars[star].Score;
        }

        public int StarsForDeaths(int deaths)
        {
            int stars = 0;
            for (int i = 0; i < MaxStars; i++)
            {
                if (deaths > _stars[i].MaxDeaths)
                {
                    break;
                }
                stars = i + 1;
            }
            return stars;
        }
    }
}
