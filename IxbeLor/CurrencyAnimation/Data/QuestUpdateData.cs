/*
 * Turns a quest's previous and current progress into one progress-bar segment per metagame, which
 * the quest animation fills in order, and carries the optional cash, virtual-currency and XP
 * rewards shown afterwards. The constructor builds BarUpdateList at once, so GetAccumulatedPoints
 * can total the gain as soon as the object exists.
 */
using System.Collections.Generic;
using IxbeLor.Quests.Communication;
using IxbeLor.Quests.UI;
using UnityEngine;

namespace IxbeLor.CurrencyAnimation.Data
{
    public class QuestUpdateData
    {
        public readonly List<QuestBarUpdateData> BarUpdateList;
        public CurrencyUpdateData CashUpdateData;
        public CurrencyUpdateData VirtualUpdateData;
        public XpUpdateData XpUpdateData;
        public bool IsStagedQuest;
        
        public QuestUpdateData(Sprite symbol, QuestsUserProgressionResponse.QuestProgress prevProgress, QuestsUserProgressionResponse.QuestProgress progress, List<QuestsResponse.Metagame> games, bool isStagedQuest = false)
        {
            IsStagedQuest = isStagedQuest;
            BarUpdateList = CreateBarUpdateData(symbol, prevProgress, progress, games, isStagedQuest);
        }

        /// <summary>
        /// Sums final minus start over all bars; bars going 30→100 and 0→20 give 70 + 20 = 90.
        /// </summary>
        public int GetAccumulatedPoints()
        {
            int result = default;

            for (int i = 0; i < BarUpdateList.Count; i++)
            {
                var data = BarUpdateList[i];
                result += data.FinalAmount - data.StartAmount;
            }

            return result;
        }

        /// <summary>
        /// Every bar but the last fills to its metagame's max, and the first starts from the
        /// previous points. The last bar ends at the current points and starts from the previous
        /// points only when the quest number is unchanged, otherwise from 0. Example: metagames of
        /// 100 and 80 points, previous 30, a new quest number, current 20: bars 30→100 and 0→20. An
        /// empty games list gives an empty list.
        /// </summary>
        public List<QuestBarUpdateData> CreateBarUpdateData(Sprite symbol, QuestsUserProgressionResponse.QuestProgress prevProgress,
            QuestsUserProgressionResponse.QuestProgress progress, List<QuestsResponse.Metagame> games,
            bool isStagedQuest)
        {
            var barUpdateData = new List<QuestBarUpdateData>(games.Count);
            for (int i = 0; i < games.Count; i++)
            {
                var metagame = games[i];
                if (i == games.Count - 1)
                {
                    var data = new QuestBarUpdateData
                    {
                        InitialData = (symbol, metagame.Reward.Type, metagame.Reward.Amount, isStagedQuest),
                        StartAmount = prevProgress.QuestNumber == progress.QuestNumber ? prevProgress.Points : 0,
                        FinalAmount = progress.Points,
                        MaxAmount = metagame.Points
                    };

                    barUpdateData.Add(data);
                }
                else
                {
                    var data = new QuestBarUpdateData
                    {
                        InitialData = (symbol, metagame.Reward.Type, metagame.Reward.Amount, isStagedQuest),
                        StartAmount = i == 0 ? prevProgress.Points : 0,
                        FinalAmount = metagame.Points,
                        MaxAmount = metagame.Points
                    };
                    
                    barUpdateData.Add(data);
                }
            }
            
            return barUpdateData;
        }
    }
}
