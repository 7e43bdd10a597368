/*
 * Fills one row of a trophy royale results list from a participant record and its reward: a
 * rank-coloured place view, a background, a display name, a score, either prize text or a
 * consolation box, and an avatar loaded asynchronously. Initialize is the entry point. It stores
 * the cancellation token and item id that the avatar load and the consolation button use later.
 * Clicking the box does not toggle the tooltip; it raises the static ShowTooltipRequested with the
 * id, and ChangeTooltipState is the separate toggle. ResetState undoes the consolation layout and
 * hides the row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Content;
using IxbeLor.Core;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Utils;
using IxbeLor.HomeScreen.Results.UI;
using IxbeLor.Tournaments.Data;
using IxbeLor.TrophyRoyale.Communication;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.TrophyRoyale.UI
{
    public class TrophyRoyaleItem : MonoBehaviour
    {
        /// <summary>
        /// Static, so it is shared by every row; the no-op default means invoking it never hits an
        /// empty delegate.
        /// </summary>
        public static Action<int> ShowTooltipRequested = _ => { };

        private const string SelfName = "You";
        /// <summary>
        /// Indices into textColours, so the serialized array needs at least four entries for
        /// GetGradientForRank.
        /// </summary>
        private const int WhiteGradientIndex = 0;
        private const int GoldGradientIndex = 1;
        private const int SilverGradientIndex = 2;
        private const int BronzeGradientIndex = 3;
        [SerializeField]
        private Image backgroundImageRegular;

        [SerializeField]
        private Image backgroundImageWithBorder;

        [SerializeField]
        private Image backgroundImageSelf;

        [SerializeField]
        private ResultElementPlaceView placeView;

        [SerializeField]
        private TextMeshProUGUI nameText;

        [SerializeField]
        private TextMeshProUGUI scoreText;

        [SerializeField]
        private TextMeshProUGUI prizeText;

        [SerializeField]
        private List<Image> playerAvatars;

        [SerializeField]
        private Button consolationBoxButton;

        [SerializeField]
        private GameObject consolationTooltip;

        [SerializeField]
        private TextMeshProUGUI consolationTooltipText;

        [Header("Text Colours")]
        [SerializeField]
        private TMP_ColorGradient[] textColours = default;

        [Header("Avatar UI")]
        [SerializeField]
        private GameObject vipUserAvatarContainer;

        [SerializeField]
        private GameObject userAvatarContainer;

        /// <summary>
        /// The token from Initialize, read when LoadUserAvatar starts.
        /// </summary>
        private CancellationToken _ct;
        /// <summary>
        /// The id sent through ShowTooltipRequested when this row's consolation box is clicked.
        /// </summary>
        private int _itemId;

        private void OnEnable()
        {
            // The listener is added on enable and removed on disable, so re-enabling the row does
            // not stack duplicate click handlers.
            consolationBoxButton.onClick.AddListener(OnConsolationBoxClicked);
        }

        private void OnDisable()
        {
            consolationBoxButton.onClick.RemoveListener(OnConsolationBoxClicked);
        }

        public void Initialize(
            TrophyRoyaleResultsResponse.TrophyRoyaleParticipantData userData,
            TrophyRoyaleResultsResponse.RewardData reward,
            bool isSelf,
            bool isConsolationPrize,
            int itemId,
            CancellationToken ct)
        {
            // This is set before LoadUserAvatar is started, because that method copies _ct.
            _ct = ct;
            var userRank = userData.Rank;
            _itemId = itemId;
            
            // The place view gets the rank plus a callback that maps it to a gradient, for example
            // rank 2 gives silver.
            placeView.Initialize(userRank, GetGradientForRank);
            SetItemBackground(userRank, isSelf);
            
            // Falls back to FirstName when UserName is null or empty.
            var name = userData.User.UserName.IsNullOrEmpty()
                ? userData.User.FirstName
                : userData.User.UserName;
            // The player's own row shows "You" in place of the name.
            nameText.text = isSelf ? SelfName : name;

            // The n0 format groups thousands and drops decimals, for example 12345 becomes
            // "12,345" under an English culture.
            scoreText.text = $"{userData.Score:n0}";
            
            SetItemReward(reward, isConsolationPrize);

            // Not awaited, so the rest of Initialize runs before the sprite arrives.
            LoadUserAvatar(userData.User.Avatar, userData.User.AvatarId).FireAndForget();
            var hasVipAvatar = userData.User.IsVipBattlePass;
            // The VIP flag decides which avatar container is visible; exactly one of the two is
            // active.
            vipUserAvatarContainer.gameObject.SetActive(hasVipAvatar);
            userAvatarContainer.gameObject.SetActive(!hasVipAvatar);
        }

        public void SetItemReward(TrophyRoyaleResultsResponse.RewardData reward, bool isConsolationPrize)
        {
            // Only the first entry of Rewards is used. A null reward, or a null or empty list,
            // leaves innerReward null.
            var innerReward = reward?.Rewards?.FirstOrDefault();
            // A consolation prize with no inner reward falls through to the else branch and shows
            // empty prize text.
            if (isConsolationPrize && innerReward != null)
            {
                SetUpConsolationBox(innerReward);
            }
            else
            {
                prizeText.text = innerReward == null
                    ? string.Empty
                    : GetRewardAmountByType(innerReward);
            }
        }

        private void SetUpConsolationBox(Reward.InnerReward innerReward)
        {
            // ResetState reverts these two toggles.
            consolationBoxButton.gameObject.SetActive(true);
            prizeText.gameObject.SetActive(false);
            consolationTooltipText.text 
                = "Up to" + GetRewardAmountByType(innerReward) 
                          + " " + GetRewardTextByType(innerReward);
        }

        private void SetItemBackground(int userRank, bool isSelf)
        {
            // The self row turns on only the self background and returns early; the regular and
            // bordered images keep whatever state they already had.
            if (isSelf)
            {
                backgroundImageSelf.gameObject.SetActive(true);
                return;
            }
            // Ranks up to 3 get the bordered background and higher ranks the regular one, for
            // example rank 3 gives the border and rank 4 the regular background.
            backgroundImageRegular.gameObject.SetActive(userRank > 3);
            backgroundImageWithBorder.gameObject.SetActive(userRank <= 3);
        }

        /// <summary>
        /// Ranks 1, 2 and 3 map to gold, silver and bronze; any other value, including 0, maps to
        /// white.
        /// </summary>
        private TMP_ColorGradient GetGradientForRank(int userRank)
        {
            return userRank switch
            {
                1 => textColours[GoldGradientIndex],
                2 => textColours[SilverGradientIndex],
                3 => textColours[BronzeGradientIndex],
                _ => textColours[WhiteGradientIndex]
            };
        }
        
        /// <summary>
        /// Besides returning the amount text, this sets prizeText's gradient: gold for Cash and
        /// BonusCash, white for VirtualCurrency. Other types keep the current gradient and return
        /// "???".
        /// </summary>
        private string GetRewardAmountByType(Reward.InnerReward innerReward)
        {
            switch (innerReward.RewardType)
            {
                case RewardType.Cash:
                case RewardType.BonusCash:
                    prizeText.colorGradientPreset = textColours[1];
                    // BonusCash amounts are formatted as RewardType.Cash.
                    return CurrencyExtensions.GetHumanizedBalanceAmountText(RewardType.Cash, innerReward.Amount, true,
                        0, true);
                case RewardType.VirtualCurrency:
                    prizeText.colorGradientPreset = textColours[0];
                    return CurrencyExtensions.GetHumanizedBalanceAmountText(RewardType.VirtualCurrency,
                        innerReward.Amount, true, 0, true);
                default:
                    return "???";
            }    
        }
        
        private string GetRewardTextByType(Reward.InnerReward innerReward)
        {
            switch (innerReward.RewardType)
            {
                case RewardType.BonusCash:
                    return "Bonus Cash";
                case RewardType.VirtualCurrency:
                    return "Virtual Currency";
                default:
                    return "???";
            }    
        }

        private async Task LoadUserAvatar(string avatarUrl, string avatarId)
        {
            // A local copy, so a later Initialize that replaces _ct does not change which token
            // governs this load.
            var refCt = _ct;
            try
            {
                var avatarSprite = await LazySingleton<AvatarAssetsProvider>.Instance.GetUserAvatarAsync(avatarUrl, avatarId, refCt);
                // Checked again after the await, so a load that was cancelled while in flight
                // writes no sprites.
                refCt.ThrowIfCancellationRequested();

                playerAvatars.ForEach(playerAvatar =>
                {
                    // A null sprite hides every avatar image, so no earlier sprite is left
                    // showing.
                    playerAvatar.gameObject.SetActive(avatarSprite != null);
                    if (avatarSprite != null)
                    {
                        playerAvatar.sprite = avatarSprite;
                    }
                });
            }
            catch (OperationCanceledException)
            {
                //Cancellation is ignored
            }
            catch (Exception)
            {
                // Other failures are swallowed only when the avatar list is empty or the first
                // image's GameObject reads as null; any other failure is rethrown.
                if (playerAvatars.IsNullOrEmpty() || playerAvatars.FirstOrDefault()?.gameObject == null)
                {
                    //The result got disposed sooner than expected, so simply return.
                    return;
                }
                throw;
            }
        }
        
        private void OnConsolationBoxClicked()
        {
            // Only announces the id; the tooltip itself is left unchanged here.
            ShowTooltipRequested?.Invoke(_itemId);
        }
        
        public void ChangeTooltipState()
        {
            consolationTooltip.SetActive(!consolationTooltip.activeSelf);
        }
        
        public void ResetState()
        {
            // Restores the default prize layout that SetUpConsolationBox changed, then hides the
            // whole row.
            consolationBoxButton.gameObject.SetActive(false);
            prizeText.gameObject.SetActive(true);
            gameObject.SetActive(false);
        }
    }
}
