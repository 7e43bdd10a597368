/*
 * Carries what the floating quest popup needs: a startup flag, and either a live active quest or a
 * staged quest with its per-objective progress.
 */
using System.Collections.Generic;
using IxbeLor.Quests.Data;
using IxbeLor.Quests.Communication;

namespace IxbeLor.Quests.Controllers
{
    public class QuestsFloatingPopupControllerIntent
    {
        public bool IsStartupFlow = false;
        public bool IsStagedQuest = false;
        public ActiveQuestData ActiveQuestData;
        
        public ActiveQuestData StagedData;
        public List<QuestsUserProgressionResponse.QuestProgress> StagedQuestUserProgress;
    }
}
