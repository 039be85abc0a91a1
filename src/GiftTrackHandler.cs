/*
 * Design asset that turns the account's gift-track progress into a status list with one entry per
 * gift, and grants a chosen gift. Gift levels are 1-based: the gift at list index i has level i +
 * 1.
 */
using System.Collections.Generic;
using Nest.Core.Domain.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(menuName = "Design/Gift Track")]
public class GiftTrackHandler : ScriptableObject
{
    // controls the progression track for rewards.
    public SessionController SessionController;
    [SerializeField] public List<DataCard> Gifts = new List<DataCard>();

	public struct GiftData
	{
        public DataCard Gift;
        public int Level;
        public bool IsUnlocked;
        public bool IsAvailable;
	}

    public List<GiftData> GetGiftStatus
    {
        get
        {
            List<GiftData> result = new List<GiftData>();
            int currentLevel = SessionController.Account.Progression.GiftTrackLevels;

			for (int i = 0; i < Gifts.Count; i++)
            {
                // Example: with GiftTrackLevels 3 and level 2 not in UnlockedGifts, index 1 gives
                // 3 > 1, so that gift is available; index 3 gives 3 > 3, which is false, so it is
                // not.
                bool unlocked = SessionController.Account.Progression.UnlockedGifts.Contains(i + 1);
				result.Add(new GiftData()
                {
                    Gift = Gifts[i],
                    Level = i + 1,
                    IsAvailable = (!unlocked && currentLevel > i),
                    IsUnlocked = unlocked,
				});
			}

            return result;
        }
    }

    /// <summary>
    /// Records the unlock on the account, then adds the gift to the session's content pool and
    /// loads it.
    /// </summary>
    public void UnlockGift(DataCard gift)
    {
        SessionController.Account.Unlock(gift.Name);
        SessionController.ContentPool.UnlockedContent.Add(gift.Name);
        SessionController.ContentPool.LoadContent(gift.Name);
    }
}
