/*
 * Battle pass floating animation states: two show states and five transitions among the timer,
 * progress and collect views.
 */
namespace IxbeLor.VIP.Managers
{
    public enum VipBattlePassFloatingAnimationState
    {
        ShowTimerAnimation,
        ShowCollectAnimation,
        TimerToProgressAnimation,
        ProgressToTimerAnimation,
        ProgressToCollectAnimation,
        CollectToTimerAnimation,
        CollectToProgressAnimation
    }
}
