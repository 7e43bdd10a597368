/*
 * Holds XP state before and after a reward and turns it into the percentage points of level
 * progress to animate.
 */
using UnityEngine;

namespace IxbeLor.CurrencyAnimation.Data
{
    public class XpUpdateData
    {
        private const int FullLevelPercentage = 100;
        
        public int PrevLevel;
        public int PrevCurrentXp;
        public int PrevToNextLevelXp;
        public int PrevCurrentXpPercentage;

        public int CurrentLevel;
        public int CurrentXp;
        public int CurrentToNextLevelXp;
        public int CurrentXpPercentage;

        /// <summary>
        /// Counts each whole level as 100: from level 3 at 70% to level 5 at 20% gives 100 - 70 +
        /// 20 + 100 = 150; the same level going from 40% to 65% gives 25; a drop in level logs an
        /// error and returns 0.
        /// </summary>
        public int GetXpAmountToAnimate()
        {
            int gap = CurrentLevel - PrevLevel;

            if (gap == 0)
            {
                return CurrentXpPercentage - PrevCurrentXpPercentage;
            }

            if (gap > 0)
            {
                return FullLevelPercentage - PrevCurrentXpPercentage + CurrentXpPercentage +
                       FullLevelPercentage * (gap - 1);
            }
            
            Debug.LogError("Negative level gap value");
            return 0;
        }
    }
}
