/*
 * Opens the daily reward prize popup from an intent holding the rewards, the progressive day index
 * and an async callback. The controller finishes with true once the view reports it closed and
 * that callback has completed.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using IxbeLor.Core.Navigation;
using IxbeLor.DailyReward.Communication;

public class DailyRewardPrizeCollectPopupControllerIntent
{
    public List<DailyRewardResponse.Reward> Rewards;
    public int ProgressiveDayIndex;
    public System.Func<Task> OnRewardDisplayed;
}

public class DailyRewardPrizeCollectPopupController : NavViewControllerWithResult<
    DailyRewardPrizeCollectPopupView,
    DailyRewardPrizeCollectPopupControllerIntent,
    DailyRewardPrizeCollectPopupViewIntent,
    bool>
{
    protected override void SubscribeToEvents()
    {
        base.SubscribeToEvents();

        // The handler is attached here and detached in UnsubscribeFromEvents, so the view's close
        // event reaches this controller only while it is subscribed.
        View.OnClose += OnClose;
    }

    protected override void UnsubscribeFromEvents()
    {
        base.UnsubscribeFromEvents();

        View.OnClose -= OnClose;
    }

    public override void Show(object intent)
    {
        SetControllerIntent(intent);

        ShowView(new DailyRewardPrizeCollectPopupViewIntent
        {
            Rewards = Intent.Rewards,
            ProgressiveDayIndex = Intent.ProgressiveDayIndex
        });
    }
    
    /// <summary>
    /// The popup closes first, then the caller's callback is awaited, and only after it finishes is
    /// the result true delivered.
    /// </summary>
    private async void OnClose()
    {
        Close();
        await Intent.OnRewardDisplayed.Invoke();
        Complete(true);
    }
}
