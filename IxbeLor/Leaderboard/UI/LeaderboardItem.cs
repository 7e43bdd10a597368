/*
 * Fills one leaderboard row from a tournament user and an optional reward, then loads the avatar
 * in the background. Initialize sets every visible part at once from its arguments: place,
 * background, name, score or now-playing state, prize and marks. The place and prize colours both
 * come from textColours, indexed by the four gradient constants. The token passed to Initialize is
 * stored for the avatar load that Initialize starts.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Content;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.HomeScreen.Results.UI;
using IxbeLor.Tournaments.Communication;
using IxbeLor.Tournaments.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.Leaderboard.UI
{
    public class LeaderboardItem : MonoBehaviour
    {
        private const string SelfName = "You";

        /// <summary>
        /// Indices into textColours. Every read uses a null-forgiving access, so the array needs at
        /// least four entries.
        /// </summary>
        private const int WhiteGradientIndex = 0;
        private const int GoldGradientIndex = 1;
        private const int SilverGradientIndex = 2;
        private const int BronzeGradientIndex = 3;

        [SerializeField] private Image backgroundImageRegular = null!;
        [SerializeField] private Image backgroundImageSelf = null!;
        [SerializeField] private ResultElementPlaceView placeView = null!;
        [SerializeField] private TextMeshProUGUI nameText = null!;
        [SerializeField] private TextMeshProUGUI scoreText = null!;
        [SerializeField] private TextMeshProUGUI prizeText = null!;
        [SerializeField] protected List<Image> playerAvatars = null!;
        [SerializeField] private GameObject firstPlaceMark = null!;
        [SerializeField] private GameObject scoreContainer = null!;
        [SerializeField] private GameObject nowPlaying = null!;
        [SerializeField] private GameObject tiedRank = null!;

        [Header("Text Colours")]
        [SerializeField] private TMP_ColorGradient[]? textColours;

        [Header("Avatar UI")]
        [SerializeField] private GameObject vipUserAvatarContainer = null!;
        [SerializeField] private GameObject userAvatarContainer = null!;

        private CancellationToken _ct;

        public void Initialize(TournamentUser userData, Reward? reward, bool isSelf, bool tournamentCompleted, bool isUnlimited, bool isTiedRank,
            CancellationToken cancellationToken)
        {
            _ct = cancellationToken;

            // GetGradientForRank is passed in, so the rules for colouring by rank are kept in this
            // class.
            placeView.Initialize(userData, tournamentCompleted, GetGradientForRank);

            backgroundImageRegular.gameObject.SetActive(!isSelf);
            backgroundImageSelf.gameObject.SetActive(isSelf);

            // A null or empty user name falls back to the first name.
            string loadedUserName = userData.User.UserName.IsNullOrEmpty() ? userData.User.FirstName : userData.User.UserName;

            nameText.text = isSelf ? SelfName : loadedUserName;
            // The score shows only for Completed or Revealed sessions, and InProgress shows the
            // now-playing marker instead. Any other status shows neither.
            scoreContainer.SetActive(userData.GameSessionStatus == GameSessionStatus.Completed ||
                                     userData.GameSessionStatus == GameSessionStatus.Revealed);
            nowPlaying.SetActive(userData.GameSessionStatus == GameSessionStatus.InProgress);

            scoreText.text = $"{userData.Score:n0}";

            // Only the first inner reward counts. A null reward or a missing inner list leaves
            // prize null and the text empty, and a prize is shown only once the tournament is
            // completed or unlimited.
            Reward.InnerReward? prize = reward?.InnerRewards?.FirstOrDefault();
            prizeText.text = prize != null && (tournamentCompleted || isUnlimited)
                ? GetRewardAmountByType(prize)
                : string.Empty;

            // Both marks appear only after the tournament completes.
            firstPlaceMark.SetActive(userData.Rank == 1 && tournamentCompleted);
            tiedRank.SetActive(isTiedRank && tournamentCompleted);

            // The load is not awaited, so Initialize returns before the avatar appears.
            LoadUserAvatar(userData.User.Avatar, userData.User.AvatarId).FireAndForget();

            var isVipUser = userData.User.IsVipBattlePass;
            vipUserAvatarContainer.gameObject.SetActive(isVipUser);
            userAvatarContainer.gameObject.SetActive(!isVipUser);
        }

        /// <summary>
        /// Before completion every rank is white. After completion ranks 1, 2 and 3 are gold,
        /// silver and bronze, and any other rank, including 0 or negative, is white.
        /// </summary>
        private TMP_ColorGradient GetGradientForRank(int userRank, bool tournamentCompleted)
        {
            if (!tournamentCompleted)
            {
                return textColours![WhiteGradientIndex];
            }

            return userRank switch
            {
                1 => textColours![GoldGradientIndex],
                2 => textColours![SilverGradientIndex],
                3 => textColours![BronzeGradientIndex],
                _ => textColours![WhiteGradientIndex]
            };
        }

        /// <summary>
        /// Besides returning the text, this sets the prize gradient as a side effect: gold for cash
        /// and white for virtual currency. Other types return "???" and keep whatever gradient the
        /// text already had.
        /// </summary>
        private string GetRewardAmountByType(Reward.InnerReward innerReward)
        {
            switch (innerReward.RewardType)
            {
                case RewardType.Cash:
                    prizeText.colorGradientPreset = textColours![GoldGradientIndex];
                    return CurrencyExtensions.GetHumanizedBalanceAmountText(RewardType.Cash, innerReward.Amount, false, 0f, true);
                case RewardType.VirtualCurrency:
                    prizeText.colorGradientPreset = textColours![WhiteGradientIndex];
                    return CurrencyExtensions.GetHumanizedBalanceAmountText(RewardType.VirtualCurrency, innerReward.Amount, true, 0f, true);
                default:
                    return "???";
            }
        }

        protected virtual async Task LoadUserAvatar(string? avatarUrl, string avatarId)
        {
            // Copying the token keeps this load tied to the Initialize call that started it, even
            // if a later Initialize replaces _ct.
            var refCt = _ct;
            try
            {
                Sprite avatarSprite = await LazySingleton<AvatarAssetsProvider>.Instance.GetUserAvatarAsync(avatarUrl, avatarId, refCt);

                // This second check after the await means a load cancelled while waiting never
                // touches the images. The exception is swallowed below.
                refCt.ThrowIfCancellationRequested();

                playerAvatars.ForEach(playerAvatar =>
                {
                    playerAvatar.gameObject.SetActive(avatarSprite != null);

                    if (avatarSprite != null)
                    {
                        playerAvatar.sprite = avatarSprite;
                    }
                });
            }
            catch (OperationCanceledException)
            {
                // ignore
            }
            catch (Exception)
            {
                // Other errors are swallowed only when there is no avatar image, or when the first
                // image's GameObject compares equal to null, as Unity reports for destroyed
                // objects. Otherwise they are rethrown.
                if (playerAvatars.IsNullOrEmpty() || playerAvatars.FirstOrDefault()?.gameObject == null)
                {
                    return;
                }

                throw;
            }
        }
    }
}
