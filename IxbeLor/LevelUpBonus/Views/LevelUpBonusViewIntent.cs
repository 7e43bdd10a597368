/*
 * Data the popup view builds from: the same reward and node lists, the timer end date, the collect
 * and completed flags, and the previous and current node indices that the controller copies from
 * its own intent.
 */
using System;
using System.Collections.Generic;
using IxbeLor.LevelUpBonus.Communication;
using IxbeLor.LevelUpBonus.Controllers;

namespace IxbeLor.LevelUpBonus.Views
{
    public class LevelUpBonusViewIntent
    {
        public List<LevelUpBonusResponse.LevelUpRewardModel> Rewards;
        public List<NodeViewModel> ProgressViewModels;
        public DateTime EndDate;
        public bool IsReadyToCollect;
        public bool InitAsCompleted;
        public int PrevProgressNodeIndex;
        public int CurrentProgressNodeIndex;
    }
}
