/*
 * Input the popup controller receives from its caller: the reward list and per-node progress
 * models, the timer end date, whether a reward can be collected, the previous and current node
 * indices, the id reported to popup ordering, and whether the popup is part of the startup flow.
 */
using System;
using System.Collections.Generic;
using IxbeLor.LevelUpBonus.Communication;

namespace IxbeLor.LevelUpBonus.Controllers
{
    public class LevelUpBonusPopupControllerIntent
    {
        public List<LevelUpBonusResponse.LevelUpRewardModel> Rewards;
        public List<NodeViewModel> ProgressViewModels;
        public DateTime EndDate;
        public bool IsReadyToCollect;
        public int PrevProgressNodeIndex;
        public int CurrentProgressNodeIndex;
        public bool InitAsCompleted;
        public string LevelUpId;
        public bool IsStartupFlow = false;
    }
}
