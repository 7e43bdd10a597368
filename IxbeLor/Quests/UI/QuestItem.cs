/*
 * Fills one quest row from a QuestItemData: the number, the sprites, an optional reward text and
 * optional light, lock and collected overlays, then activates the row. Each overlay is switched on
 * only when its sprite is set; Init never switches an overlay off, so a reused row keeps overlays
 * shown earlier.
 */
using System;
using IxbeLor.Core.Extensions;
using IxbeLor.CurrencyAnimation;
using IxbeLor.Quests.Data;
using IxbeLor.Tournaments.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.Quests.UI
{
    public class QuestItem : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI numberText;
        [SerializeField] private Image numberImage;
        [SerializeField] private Image numberLight;
        [SerializeField] private TextMeshProUGUI amountText;
        /// <summary>
        /// Font size of the reward text. The reward icon is drawn at this size times
        /// rewardIconSizeMultiplier.
        /// </summary>
        [SerializeField] private float rewardFontSize = 80f;
        [SerializeField] private float rewardIconSizeMultiplier = 1.125f;
        [SerializeField] private Image itemBackgroundImage;
        [SerializeField] private Image lockImage;
        [SerializeField] private Image collectedImage;


        public void Init(QuestItemData questItemData)
        {
            numberText.text = questItemData.Number.ToString();
            numberImage.sprite = questItemData.NumberSprite;
            if (questItemData.NumberLightSprite != null)
            {
                numberLight.sprite = questItemData.NumberLightSprite;
                numberLight.gameObject.SetActive(true);
            }

            // The reward text needs both an amount and a type. Completed quests get nulls from the
            // controller and show empty text. With the defaults, the icon is wrapped in <size=90>
            // (80 × 1.125) and followed by the amount text, which has no icon of its own.
            if (questItemData.RewardAmount.HasValue && questItemData.RewardType.HasValue)
            {
                amountText.colorGradientPreset = questItemData.AmountColorGradient;
                amountText.fontSize = rewardFontSize;
                amountText.text =
                    $"<size={rewardFontSize * rewardIconSizeMultiplier}>{questItemData.RewardType.Value.GetBalanceIcon()}</size>" +
                    questItemData.RewardType.Value.GetHumanizedBalanceAmountText(
                        questItemData.RewardAmount.Value, isIconNeed: false);
            }
            else
            {
                amountText.text = String.Empty;
            }

            itemBackgroundImage.sprite = questItemData.ItemBackgroundSprite;
            if (questItemData.LockImageSprite != null)
            {
                lockImage.sprite = questItemData.LockImageSprite;
                lockImage.gameObject.SetActive(true);
            }

            if (questItemData.CollectedImageSprite != null)
            {
                collectedImage.sprite = questItemData.CollectedImageSprite;
                collectedImage.gameObject.SetActive(true);
            }

            gameObject.SetActive(true);
        }
    }
}
