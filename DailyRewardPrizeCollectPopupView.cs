/*
 * Shows the opened and closed prize box for a given day along with the reward amounts, then waits
 * for the animator to reach its Idle state and raises OnClose. ShowAsync plays the box-open sound
 * before the base show runs. Initialize picks the sprites by progressive day index, fills and
 * activates one panel per reward type, and then starts polling the animator.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.DailyReward.Communication;
using IxbeLor.DailyReward.Managers;
using IxbeLor.Tournaments.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DailyRewardPrizeCollectPopupViewIntent
{
    public List<DailyRewardResponse.Reward> Rewards;
    public int ProgressiveDayIndex;
}

public class DailyRewardPrizeCollectPopupView : NavView<DailyRewardPrizeCollectPopupViewIntent>
{
    /// <summary>
    /// Hashed once, so the polling loop compares integers against shortNameHash rather than
    /// strings.
    /// </summary>
    private static readonly int IdleStateNameId = Animator.StringToHash("Idle");

    [SerializeField] private GameObject cashParent;
    [SerializeField] private GameObject virtualCurrencyParent;
    [SerializeField] private GameObject xpParent;
    [SerializeField] private TextMeshProUGUI cashText;
    [SerializeField] private TextMeshProUGUI virtualCurrencyText;
    [SerializeField] private TextMeshProUGUI xpText;
    [SerializeField] private Image prizeOpenedImage;
    [SerializeField] private Image prizeClosedImage;
    [SerializeField] Sprite[] prizesOpenedSprites;
    [SerializeField] Sprite[] prizesClosedSprites;
    
    public override Task ShowAsync()
    {
        MonoSingleton<DailyRewardAudioPlaybackManager>.Instance.PlayProgressionRewardBoxOpen();

        return base.ShowAsync();
    }

    public override async void Initialize()
    {
        base.Initialize();
        // The day index is used directly as an index into both sprite arrays, so each array needs
        // an entry for every index sent; for example, index 2 needs at least three sprites.
        prizeOpenedImage.sprite = prizesOpenedSprites[Intent.ProgressiveDayIndex];
        prizeClosedImage.sprite = prizesClosedSprites[Intent.ProgressiveDayIndex];
        
        // Panels are only switched on here, never off; if two rewards share a type, the later
        // amount overwrites the earlier text.
        for (var i = 0; i < Intent.Rewards.Count; i++)
        {
            switch (Intent.Rewards[i].Type)
            {
                case RewardType.Xp:
                    xpText.text = RewardType.Xp.GetHumanizedBalanceAmountText(Intent.Rewards[i].Amount);
                    xpParent.SetActive(true);
                    break;
                case RewardType.VirtualCurrency:
                    virtualCurrencyText.text = RewardType.VirtualCurrency.GetHumanizedBalanceAmountText(Intent.Rewards[i].Amount);
                    virtualCurrencyParent.SetActive(true);
                    break;
                case RewardType.Cash:
                // Bonus cash shares the cash panel and is formatted as Cash, so a Cash and a
                // BonusCash reward in one list show only the amount of whichever comes last.
                case RewardType.BonusCash:
                    cashText.text = RewardType.Cash.GetHumanizedBalanceAmountText(Intent.Rewards[i].Amount);
                    cashParent.SetActive(true);
                    break;
            }
        }

        await AsyncCheckAnimationStateAndClosePopup();
    }

    private async Task AsyncCheckAnimationStateAndClosePopup()
    {
        // Gives the animator time to leave its starting state before polling starts. After that it
        // polls every 100 ms, and it stops without closing if the animator stops being in a valid
        // state.
        await Task.Delay(200); 

        while (animator.IsAnimatorInValidState())
        {
            if (animator.GetCurrentAnimatorStateInfo(0).shortNameHash == IdleStateNameId)
            {
                OnClose();
                
                return;
            }

            await Task.Delay(100);
        }
    }

    /// <summary>
    /// Starts as an empty delegate, so OnClose() can be raised without a null check even when
    /// nobody has subscribed.
    /// </summary>
    public event System.Action OnClose = () => { };
}
