/*
 * Carries one quest bar update: what the reward showed at the start, and the start, final and
 * maximum progress amounts.
 */
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.Quests.UI
{
    public class QuestBarUpdateData
    {
        public (Sprite Icon, Tournaments.Data.RewardType Reward, decimal Value, bool WasFireworkVisible) InitialData;
        public int StartAmount;
        public int FinalAmount;
        public int MaxAmount;
    }
}
