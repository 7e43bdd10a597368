/*
 * Extends ProgressBar with the battle pass visuals: a crown icon showing the current game number,
 * swapped for a box icon on the final game. A scale animation changes that number halfway through.
 * SetProgress turns user progress data into the base bar's text and fill, and callers that step
 * the number forward await AnimatePlace.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.UI;
using IxbeLor.Core.Utils;
using IxbeLor.VIP.Data;
using Newtonsoft.Json.Serialization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.VIP.UI
{
    public class VipBattlePassProgressBar: ProgressBar
    {
        private const string VipBattlePassProgressRewardScaleAnimName = "VipBattlePassProgressRewardScale";

        [Header("UI")]
        [SerializeField] 
        private Image crownIconImage;
        [SerializeField] 
        private Image boxIconImage;
        [SerializeField]
        private TextMeshProUGUI placeCrownText;
        [SerializeField] 
        private Animation animation;
        
        [Header("Data")]
        [SerializeField] 
        private Sprite defaultCrownSprite;
        [SerializeField] 
        private Sprite placedCrownSprite;
        
        
        public readonly string ProgressBarFormat = "{0}/{1}";
        
        
        
        /// <summary>
        /// metaGameNumber is zero-based against totalMetaGames, so with 5 games, number 4 is the
        /// last and shows the box instead of the crown and text. Number 0 uses the default crown
        /// sprite and all others use the placed one.
        /// </summary>
        public void SetMetaGameNumber(int metaGameNumber, int totalMetaGames)
        {
            crownIconImage.sprite = metaGameNumber == 0 ? defaultCrownSprite : placedCrownSprite;
            if (metaGameNumber == totalMetaGames - 1)
            {
                crownIconImage.enabled = false;
                placeCrownText.enabled = false;
                boxIconImage.enabled = true;
            }
            else
            {
                placeCrownText.enabled = true;
                crownIconImage.enabled = true;
                boxIconImage.enabled = false;
            }
            
            // The text is set in both branches, even when it is hidden.
            placeCrownText.text = metaGameNumber.ToString();
        }

        /// <summary>
        /// For example, 3 of 10 keys gives "3/10" and a fill of 0.3.
        /// </summary>
        public void SetProgress(VipBattlePassUserProgressData battlePassUserProgress)
        {
            string progressText = string.Format(ProgressBarFormat, Mathf.CeilToInt(battlePassUserProgress.CurrentKeysAmount), battlePassUserProgress.KeysAmount);
            float targetValue = (float) battlePassUserProgress.CurrentKeysAmount / battlePassUserProgress.KeysAmount;
            
            SetProgress(progressText, targetValue);
        }
        
        public async Task AnimatePlace(int place, bool isLastPrize, CancellationToken ct)
        {
            try
            {
                // Half the clip length in milliseconds; a 0.6 s clip gives 300, so the new place
                // appears at the midpoint of the scale animation.
                int scaleAnimationTime = (int) (animation.GetClip(VipBattlePassProgressRewardScaleAnimName).length / 2 * 1000);
                List<Task> tasks = new List<Task>();
                // For the last prize only the scale plays and the number stays unchanged.
                if (!isLastPrize)
                {
                    tasks.Add(SetPlaceAsync(place, scaleAnimationTime, ct));
                    tasks.Add(animation.PlayAsync(VipBattlePassProgressRewardScaleAnimName));
                }
                else
                {
                    tasks.Add(animation.PlayAsync(VipBattlePassProgressRewardScaleAnimName));
                }
                
                await Task.WhenAll(tasks);
            }
            catch (OperationCanceledException e)
            {
                // Cancellation is logged as a warning and not rethrown, so callers see a normal
                // completion.
                Debug.LogWarning(e);
            }
        }
        
        /// <summary>
        /// If ct is cancelled during or after the delay, this throws OperationCanceledException and
        /// the text is left unchanged.
        /// </summary>
        private async Task SetPlaceAsync(int place, int delay, CancellationToken ct)
        {
            await Task.Delay(delay, ct);
            ct.ThrowIfCancellationRequested();
            placeCrownText.text = place.ToString();
        }
    }
}
