/*
 * Drives one tournament card in a dynamic vertical scroll list. Init copies a view model's id and
 * callbacks into fields, fills the card's texts, images, counters, timer and state objects from
 * it, and then activates the card. Button clicks are forwarded to the stored callbacks with the
 * template id. Listeners are attached in OnEnable and removed in OnDisable. The pending unblock
 * and VIP-unlock flags set by Init are each consumed once by the matching animation method.
 * ResetItem returns the pooled card to a neutral state before reuse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Data;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.UI;
using IxbeLor.HomeScreen.Home.Data;
using IxbeLor.Tournaments.Data;
using IxbeLor.Tournaments.UI;
using IxbeLor.TrophyRoyale.UI;
using IxbeLor.UserWallet.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using IxbeLor.Core.UI.DynamicVerticalScrollRect;

namespace IxbeLor.HomeScreen.Home.UI
{
    /// <summary>
    /// Implements IDynamicScrollRectItem, so the scroll rect can read and write DataIndex, get the
    /// GameObject and call ResetItem when it recycles this instance.
    /// </summary>
    public class TournamentItemController : MonoBehaviour, IDynamicScrollRectItem
    {
        /// <summary>
        /// Clip names passed to itemAnimation; each must match a clip on that Animation component
        /// or the call plays nothing.
        /// </summary>
        private const string PopAnimationName = "Playback";
        private const string UnblockAnimationName = "Unblock";
        private const string HideHeaderImageName = "HideHeader";
        private const string ShowHeaderImageName = "ShowHeader";
        private const string ShowHeaderImageInstantlyName = "ShowHeaderInstantly";
        private const string ShowVipUnblockAnimationName = "VipUnblock";
        /// <summary>
        /// A PlayersAmount of -1 means unlimited players: SetPlayersAmount shows InfinityCharacter
        /// at a fixed font size instead of the number.
        /// </summary>
        private const int InfiniteNumbersOfPlayersValue = -1;
        private const string InfinityCharacter = "∞";
        [SerializeField]
        private RectTransform rectTransform;
        [SerializeField]
        private Animation itemAnimation;
        [SerializeField]
        private TextMeshProUGUI prizePoolAmountText;
        [SerializeField]
        private TextMeshProUGUI tournamentNameText;
        [SerializeField]
        private TextMeshProUGUI playersAmountText;
        [SerializeField]
        private TextMeshProUGUI entryFeeAmountText;
        [SerializeField]
        private EntryFeeSaleTextView entryFeeSaleText;
        [SerializeField]
        private GameObject blockedState;
        [SerializeField]
        private TextMeshProUGUI levelToUnlockText;
        [SerializeField]
        private Button playButton;
        [SerializeField]
        private Button tournamentItemButton;
        [SerializeField]
        private Button blockedStateButton;
        [SerializeField]
        private Image playButtonImage;
        [SerializeField]
        private GameObject vipContent;
        [SerializeField]
        private ReplayCounter replayCounter;
        [SerializeField]
        private EntryCounter entryCounter;
        [SerializeField]
        private Button replayInfoButton;
        /// <summary>
        /// Index 0 is used for Nothing, VirtualCurrency and Ad entry fees, and index 1 for Cash and
        /// BonusCash, so the list needs at least two sprites.
        /// </summary>
        [SerializeField]
        private List<Sprite> buttonSprites;
        /// <summary>
        /// Index 0 colours virtual-currency prize pools and index 1 cash or bonus-cash prize pools.
        /// </summary>
        [SerializeField]
        private List<TMP_ColorGradient> prizePoolColors;
        [SerializeField]
        private TrophyRoyaleBoosterIcon trophyRoyaleBoosterIcon;
        [SerializeField]
        private TimerView timerView;
        [Header("Sale")]
        [SerializeField]
        private GameObject saleParent;
        [SerializeField]
        private TextMeshProUGUI saleText;
        [Header("Tooltip")]
        [SerializeField]
        private GameObject tooltip;
        [SerializeField]
        private TextMeshProUGUI tooltipText;
        [Header("Place background image (optional)")]
        [SerializeField]
        private WebImageComponent prizeBackgroundImage;
        [Header("Place header image (optional)")]
        [SerializeField]
        private WebImageComponent specialHeaderImage;

        /// <summary>
        /// Holds the source for the running tooltip delay, so a new blocked-state click can cancel
        /// the older delay before starting its own.
        /// </summary>
        private CancellationTokenSource _cts;
        private CancellationToken _ct;

        /// <summary>
        /// Set by Init and cleared by ShowUnblockAnimation or ResetItem, so the unblock callback
        /// and animation run at most once per Init.
        /// </summary>
        private bool _pendingUnblock;
        private bool _pendingVipUnlock;
        private bool _isBlockedStateClicked;
        private string _tournamentTemplateId;
        private Action<string> _onPlayClicked;
        private Action<string> _onReplayInfoClicked;
        private Action<string> _onTournamentItemClicked;
        private Action<string> _onPendingUnblocked;
        private Action<string> _onPendingVipUnlocked;
        /// <summary>
        /// Not called here directly; OnTrBoosterClicked passes it to
        /// trophyRoyaleBoosterIcon.HandleClick.
        /// </summary>
        private Func<DateTime, Vector3, Task> _onTrBoosterClicked;
        /// <summary>
        /// True when a drag start closed an open tooltip, so the click that follows the drag is
        /// swallowed instead of reopening the tooltip.
        /// </summary>
        private bool _enabledByPotentialDrag;
        /// <summary>
        /// True when any entry fee is Cash or BonusCash. Init computes it before calling
        /// InitTrophyRoyaleBooster, which reads it.
        /// </summary>
        private bool _isTrBoosterCapable;
        private const int InfiniteNumbersOfPlayersTitleFontSize = 60;
        private const int DefaultNumbersOfPlayersTitleFont = 46;

        public RectTransform RectTransform => this.rectTransform;

        public string TournamentTemplateId => this._tournamentTemplateId;

        /// <summary>
        /// Pairing subscription with OnEnable and removal with OnDisable keeps a pooled item that
        /// is toggled repeatedly from stacking duplicate handlers.
        /// </summary>
        private void OnEnable()
        {
            this.SubscribeToUiEvents();
        }

        private void OnDisable()
        {
            this.UnsubscribeFromUiEvents();
        }

        private void SubscribeToUiEvents()
        {
            this.playButton.onClick.AddListener(this.OnPlayButtonClicked);
            this.replayInfoButton.onClick.AddListener(this.OnReplayInfoClicked);
            this.tournamentItemButton.onClick.AddListener(this.OnTournamentItemClicked);
            this.blockedStateButton.onClick.AddListener(this.OnBlockedStateButtonClicked);
            this.trophyRoyaleBoosterIcon.ButtonClicked += this.OnTrBoosterClicked;
        }

        private void UnsubscribeFromUiEvents()
        {
            this.playButton.onClick.RemoveListener(this.OnPlayButtonClicked);
            this.replayInfoButton.onClick.RemoveListener(this.OnReplayInfoClicked);
            this.tournamentItemButton.onClick.RemoveListener(this.OnTournamentItemClicked);
            this.blockedStateButton.onClick.RemoveListener(this.OnBlockedStateButtonClicked);
            this.trophyRoyaleBoosterIcon.ButtonClicked -= this.OnTrBoosterClicked;
        }

        public void ShowBounceAnimation()
        {
            // Skipped while the Unblock clip plays, so a bounce request cannot cut that clip
            // short.
            if (this.itemAnimation != null && !this.itemAnimation.IsPlaying(UnblockAnimationName))
            {
                this.itemAnimation.Play(PopAnimationName);
            }
        }

        public async Task ShowUnblockAnimation()
        {
            // The flag is cleared before the await, so a second call made while the clip runs does
            // nothing. The callback fires before the clip starts.
            if (this._pendingUnblock)
            {
                this._pendingUnblock = false;
                this._onPendingUnblocked?.Invoke(this._tournamentTemplateId);
                await this.itemAnimation.PlayAsync(UnblockAnimationName);
            }
        }

        public async Task ShowVipUnblockAnimation()
        {
            if (this._pendingVipUnlock)
            {
                this._pendingVipUnlock = false;
                this._onPendingVipUnlocked?.Invoke(this._tournamentTemplateId);
                await this.itemAnimation.PlayAsync(ShowVipUnblockAnimationName);
            }
        }

        /// <summary>
        /// Hides the current header through the HideHeader clip before loading the new image. A
        /// null URL leaves the header hidden.
        /// </summary>
        public async Task ShowHideHeaderImageAnimation(string headerSpriteURL)
        {
            await this.itemAnimation.PlayAsync(HideHeaderImageName);
            this.specialHeaderImage.SetImageEnabled(false);

            if (headerSpriteURL != null)
            {
                await this.specialHeaderImage.SetWebImageAsync(headerSpriteURL);
                this.specialHeaderImage.SetImageEnabled(true);
                this.itemAnimation.Play(ShowHeaderImageName);
            }
            else
            {
                this.specialHeaderImage.SetImageEnabled(false);
            }
        }

        public void SetReplayState(TournamentItemViewModel vm)
        {
            // The pooled item may already show another tournament, so a view model with a
            // different id is ignored. Unlike the private overload, this does not change
            // replayInfoButton visibility.
            if (this._tournamentTemplateId == vm.TournamentTemplateId)
            {
                this.replayCounter.Init(vm.Replay);
                this.entryCounter.Init(new EntryCounterData()
                {
                    ReplayDto = vm.Replay,
                    AvailableLimitGames = vm.AvailableLimitGames
                });

                this.SetEntryAmount(vm.EntryFees, vm.SaleEntryFees, vm.IsSaleAvailable);
            }
        }

        /// <summary>
        /// Order matters: _isTrBoosterCapable is set before InitTrophyRoyaleBooster reads it.
        /// vm.EntryFees[0] requires at least one entry fee.
        /// </summary>
        public void Init(TournamentItemViewModel vm, Sprite challengeHeaderImage)
        {
            this._tournamentTemplateId = vm.TournamentTemplateId;
            this._onPlayClicked = vm.OnPlayClicked;
            this._onReplayInfoClicked = vm.OnReplayInfoClicked;
            this._onTournamentItemClicked = vm.OnTournamentItemClicked;
            this._onPendingUnblocked = vm.OnPendingUnblocked;
            this._onPendingVipUnlocked = vm.OnPendingVipUnlocked;
            this._onTrBoosterClicked = vm.OnTrBoosterClicked;
            this._pendingVipUnlock = vm.PendingVipUnblock;

            // The overlay also shows while an unblock is pending, so it remains until
            // ShowUnblockAnimation plays.
            this.blockedState.SetActive(vm.IsBlocked || vm.PendingUnblock);
            this.SetBlockedStateInfo(vm.LevelToUnlock);
            this._pendingUnblock = vm.PendingUnblock;
            this._isTrBoosterCapable = vm.EntryFees.Any(e => e.CurrencyType is CurrencyType.Cash or CurrencyType.BonusCash);
            this.SetPlayersAmount(vm.PlayersAmount);
            this.SetPrizePoolAmount(vm.PrizePoolAmount, vm.PrizePoolRewardType);
            this.SetTournamentName(vm.TournamentName);
            this.SetEntryAmount(vm.EntryFees, vm.SaleEntryFees, vm.IsSaleAvailable);
            this.SetPrizeBgImage(vm.PrizeBackgroundImageURL);
            // Not awaited: the header image keeps loading after Init returns.
            this.SetSpecialHeaderImageAsync(vm.SpecialHeaderImageURL, vm.DisplayTimer, vm.EndDate, challengeHeaderImage).FireAndForget();
            this.EnableCountdownTimer(vm.DisplayTimer, vm.EndDate);
            this.SetVipState(vm.PendingVipUnblock, vm.IsVip);
            this.SetReplayState(vm.Replay, vm.AvailableLimitGames);
            this.InitTrophyRoyaleBooster(vm.TRBoosterEndDate);

            // Only the first entry fee picks the sprite. Any currency type not listed leaves the
            // sprite from the item's previous use.
            switch (vm.EntryFees[0].CurrencyType)
            {
                case CurrencyType.Cash or CurrencyType.BonusCash:
                    this.playButtonImage.sprite = this.buttonSprites[1];
                    break;
                case CurrencyType.Nothing or CurrencyType.VirtualCurrency or CurrencyType.Ad:
                    this.playButtonImage.sprite = this.buttonSprites[0];
                    break;
            }

            this.gameObject.SetActive(true);
        }

        private void OnTournamentItemClicked()
        {
            this._onTournamentItemClicked?.Invoke(this._tournamentTemplateId);
        }

        private void OnPlayButtonClicked()
        {
            this._onPlayClicked?.Invoke(this._tournamentTemplateId);
        }

        private void OnReplayInfoClicked()
        {
            this._onReplayInfoClicked?.Invoke(this._tournamentTemplateId);
        }

        /// <summary>
        /// Called before a drag. If the tooltip is open, it is closed and the fact is recorded so
        /// the next blocked-state click is ignored.
        /// </summary>
        public void OnPotentialDragRequested()
        {
            this._enabledByPotentialDrag = false;

            if (this.tooltip.activeSelf)
            {
                this._enabledByPotentialDrag = true;
                this.tooltip.SetActive(false);
            }
        }

        /// <summary>
        /// Because this is async void, exceptions other than cancellation are logged and rethrown
        /// to the caller's synchronization context.
        /// </summary>
        private async void OnBlockedStateButtonClicked()
        {
            try
            {
                if (this._enabledByPotentialDrag)
                {
                    // Negating a true flag resets it to false, so exactly one click is ignored per
                    // drag.
                    this._enabledByPotentialDrag = !this._enabledByPotentialDrag;
                    return;
                }

                // Cancelling makes the earlier call land in the OperationCanceledException handler
                // without hiding the tooltip. This call then restarts the full 5000 ms window.
                this._cts?.Cancel();
                this._cts = new CancellationTokenSource();
                this._ct = this._cts.Token;

                this.tooltip.SetActive(true);
                await Task.Delay(5000, this._ct);
                this.tooltip.SetActive(false);
            }
            catch (OperationCanceledException e)
            {
                Debug.LogError($"Cancelled tooltip manually {e.Message}");
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                throw;
            }
        }

        private void OnTrBoosterClicked()
        {
            this.trophyRoyaleBoosterIcon.HandleClick(this._onTrBoosterClicked).FireAndForget();
        }

        private void SetPrizePoolAmount(decimal amount, RewardType rewardType)
        {
            // Other reward types keep whatever gradient preset the text already had.
            this.prizePoolAmountText.text = rewardType.GetHumanizedBalanceAmountText(amount, rewardType == RewardType.VirtualCurrency, 0f, true);
            switch (rewardType)
            {
                case RewardType.VirtualCurrency:
                    this.prizePoolAmountText.colorGradientPreset = this.prizePoolColors[0];
                    break;
                case RewardType.Cash or RewardType.BonusCash:
                    this.prizePoolAmountText.colorGradientPreset = this.prizePoolColors[1];
                    break;
            }
        }

        private void SetTournamentName(string tournamentName)
        {
            this.tournamentNameText.text = tournamentName;
        }

        public string GetTournamentName()
        {
            return this.tournamentNameText.text;
        }

        /// <summary>
        /// For example, 250 gives "250" with auto sizing on and a 46 base size, while -1 gives the
        /// infinity sign at a fixed size of 60.
        /// </summary>
        private void SetPlayersAmount(int amount)
        {
            var isInfinite = amount == InfiniteNumbersOfPlayersValue;
            var amountText = isInfinite ? InfinityCharacter : $"{amount}";
            this.playersAmountText.text = amountText;
            if (isInfinite)
            {
                this.playersAmountText.enableAutoSizing = false;
                this.playersAmountText.fontSize = InfiniteNumbersOfPlayersTitleFontSize;
            }
            else
            {
                this.playersAmountText.enableAutoSizing = true;
                this.playersAmountText.fontSize = DefaultNumbersOfPlayersTitleFont;
            }
        }

        private void SetEntryAmount(List<UserWalletDto> entryFees, List<UserWalletDto> saleEntryFees, bool isSaleAvailable)
        {
            // Only the first Cash or BonusCash entry of each list is compared for a sale.
            var entryFeeWallet = entryFees.FirstOrDefault(dto => dto.CurrencyType is CurrencyType.Cash or CurrencyType.BonusCash);
            var saleEntryFeeWallet = saleEntryFees.FirstOrDefault(dto => dto.CurrencyType is CurrencyType.Cash or CurrencyType.BonusCash);

            // The sale view is used only when the flag is set and both lists contain a Cash or
            // BonusCash entry; otherwise the plain fee text is shown.
            isSaleAvailable = isSaleAvailable && entryFeeWallet != null && saleEntryFeeWallet != null;

            this.entryFeeAmountText.gameObject.SetActive(!isSaleAvailable);
            this.entryFeeSaleText.gameObject.SetActive(isSaleAvailable);
            this.saleParent.gameObject.SetActive(isSaleAvailable);

            if (isSaleAvailable)
            {
                this.entryFeeSaleText.SetEntryFeeSaleAmount(entryFeeWallet, saleEntryFeeWallet);
                this.saleText.text = this.entryFeeSaleText.GetSalePercent(entryFeeWallet, saleEntryFeeWallet);
            }
            else
            {
                var entryFeeText = "";
                // All fees are joined with "+". For example, a cash fee and a virtual-currency fee
                // give the cash text, then "+", then the virtual-currency text.
                for (int i = 0; i < entryFees.Count; i++)
                {
                    entryFeeText += entryFees[i].CurrencyType.GetHumanizedBalanceAmountText(entryFees[i].Balance, true);

                    if (i < entryFees.Count - 1)
                    {
                        entryFeeText += "+";
                    }
                }

                // An empty fee list leaves entryFeeAmountText with its previous value.
                if (entryFeeText.IsNullOrEmpty())
                {
                    return;
                }

                this.entryFeeAmountText.text = entryFeeText;
            }
        }

        private void SetBlockedStateInfo(int level)
        {
            this.levelToUnlockText.text = $"Unlock at level {level}";
            this.tooltipText.text = $"Play tournaments to earn\nXP and reach level {level}.";
        }

        private void SetPrizeBgImage(string url)
        {
            if (this.prizeBackgroundImage != null)
            {
                this.prizeBackgroundImage.SetWebImageAsync(url).FireAndForget();
            }
        }

        private void SetVipState(bool pendingVipUnblock, bool isVip)
        {
            // While a VIP unlock is pending, VIP content stays hidden even for VIP tournaments.
            if (pendingVipUnblock && isVip)
            {
                this.vipContent.SetActive(false);
                return;
            }

            this.vipContent.SetActive(isVip);
        }

        private void SetReplayState(ReplayDto replayData, int availableLimitGames)
        {
            this.replayCounter.Init(replayData);
            this.entryCounter.Init(new()
            {
                ReplayDto = replayData,
                AvailableLimitGames = availableLimitGames
            });
            // Null replay data hides the info button.
            this.replayInfoButton.gameObject.SetActive(replayData?.IsReplayAvailable ?? false);
        }

        public async Task SetSpecialHeaderImageAsync(string url, bool enableTimer, DateTime endDate, Sprite challengeHeaderImage = null)
        {
            // Headers are suppressed when the timer is enabled and the end date has already
            // passed. Otherwise the challenge sprite takes priority over the URL.
            var showCountdown = enableTimer && endDate - DateTime.UtcNow < TimeSpan.Zero;
            if (challengeHeaderImage != null && !showCountdown)
            {
                this.specialHeaderImage.Sprite = challengeHeaderImage;
                this.specialHeaderImage.SetImageEnabled(true);
            }
            else if (url != null && !showCountdown)
            {
                await this.specialHeaderImage.SetWebImageAsync(url);
            }
            else
            {
                this.specialHeaderImage.SetImageEnabled(false);
            }
        }

        /// <summary>
        /// Plays the instant show clip first, then swaps in the sprite and enables it.
        /// </summary>
        public void SetChallengeHeaderImage(Sprite challengeHeaderSprite)
        {
            this.itemAnimation.Play(ShowHeaderImageInstantlyName);
            this.specialHeaderImage.Sprite = challengeHeaderSprite;
            this.specialHeaderImage.SetImageEnabled(true);
        }

        /// <summary>
        /// The icon is reset first. A tournament without a cash or bonus-cash fee gets
        /// DateTime.MinValue, so the expiry check returns and the icon stays reset. On expiry, the
        /// icon's callback resets it again.
        /// </summary>
        public void InitTrophyRoyaleBooster(DateTime entDate)
        {
            this.trophyRoyaleBoosterIcon.ResetState();

            if (!this._isTrBoosterCapable)
            {
                entDate = DateTime.MinValue;
            }

            if (entDate - DateTime.UtcNow <= TimeSpan.Zero)
            {
                return;
            }

            this.trophyRoyaleBoosterIcon.Initialize(entDate, () =>
            {
                this.trophyRoyaleBoosterIcon.ResetState();
            });
        }

        private void EnableCountdownTimer(bool enableTimer, DateTime endDate)
        {
            // Clears any timer left from the item's previous use. Only an end date still in the
            // future starts a new timer, and its expiry hides the header and the timer.
            this.timerView.DisableTimerViewImmediate();

            if (enableTimer && endDate - DateTime.UtcNow > TimeSpan.Zero)
            {
                this.timerView.Init(endDate, () =>
                {
                    this.specialHeaderImage.SetImageEnabled(false);
                    this.timerView.DisableTimerViewImmediate();
                });
            }
        }

        /// <summary>
        /// ResetItem sets this to -1 while the item holds no data.
        /// </summary>
        public int DataIndex { get; set; }
        public GameObject GameObject() => this.gameObject;

        /// <summary>
        /// Texts and callbacks are not cleared here; the next Init overwrites them.
        /// </summary>
        public void ResetItem()
        {
            this.prizeBackgroundImage.ResetComponent();
            this.specialHeaderImage.ResetComponent();
            this.DataIndex = -1;
            this.timerView.DisableTimerViewImmediate();
            this.trophyRoyaleBoosterIcon.ResetState();
            this._pendingUnblock = false;
            this.blockedState.SetActive(false);
            this.vipContent.SetActive(false);
        }
    }
}
