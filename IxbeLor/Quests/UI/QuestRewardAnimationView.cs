/*
 * Exposes the quest rewards holder and the progress bar to other code, and offers an inspector
 * context-menu routine that plays a fixed sample sequence on both.
 */
using System;
using System.Threading;
using IxbeLor.Core.Common;
using IxbeLor.Core.Sound;
using IxbeLor.CurrencyAnimation.Views;
using IxbeLor.Quests.Managers;
using IxbeLor.Tournaments.Data;
using IxbeLor.Tournaments.Views;
using UnityEngine;

namespace IxbeLor.Quests.UI
{
    public class QuestRewardAnimationView : MonoBehaviour
    {
        [SerializeField] private QuestRewardsHolder rewardsHolder;
        [SerializeField] private QuestsProgressBarView progressBarView;

        public QuestRewardsHolder RewardsHolder => rewardsHolder;
        public QuestsProgressBarView ProgressBarView => progressBarView;

        /// <summary>
        /// Resets both views, then plays two rounds. First the bar moves from 10 to 30 of 50 with a
        /// cash reward, the typed cash animation plays and 50 cash is added to the holder. Then the
        /// bar moves from 30 to 40 with virtual currency in the same way. Finally each reward is
        /// revealed in OrderedForAnimation order, and every step awaits the one before it.
        /// </summary>
        [ContextMenu("lol")]
        public async void Test()
        {
            try
            {
                var cts = new CancellationTokenSource();
                var ct = cts.Token;
                rewardsHolder.ResetState();
                progressBarView.ResetState();
                var updateData = new QuestBarUpdateData()
                {
                    InitialData = (LazySingleton<QuestsManager>.Instance.ActiveQuestData?.SymbolIcon, RewardType.Cash, 50m, false),
                    StartAmount = 10,
                    FinalAmount = 30,
                    MaxAmount = 50
                };
                Debug.LogError("Before animation 1");
                await progressBarView.AnimateProgress(updateData, 6, ct);
                await progressBarView.PlayTypedAnimation(RewardType.Cash, ct);
                await rewardsHolder.AddReward(RewardType.Cash, 50m, ct);
                Debug.LogError("After animation 1");
                updateData = new QuestBarUpdateData()
                {
                    InitialData = (LazySingleton<QuestsManager>.Instance.ActiveQuestData?.SymbolIcon, RewardType.VirtualCurrency, 50m, false),
                    StartAmount = 30,
                    FinalAmount = 40,
                    MaxAmount = 50
                };
                Debug.LogError("Before animation 2");
                await progressBarView.AnimateProgress(updateData, 6, ct);
                await progressBarView.PlayTypedAnimation(RewardType.VirtualCurrency, ct);
                await rewardsHolder.AddReward(RewardType.VirtualCurrency, 50m, ct);
                Debug.LogError("After animation 2");
                for (int i = 0; i < rewardsHolder.OrderedForAnimation.Count; i++)
                {
                    await rewardsHolder.RevealNextReward(i, ct);
                    Debug.LogError($"After reveal : {i}");
                }
            }
            catch (OperationCanceledException e)
            {
                // Cancellation is logged and swallowed.
                Debug.LogError("Cancelled : " + e.Message);
            }
            catch (Exception e)
            {
                // Any other exception is logged and then rethrown.
                Debug.LogError(e.Message);
                throw;
            }
        }
    }
}
