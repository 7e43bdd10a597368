/*
 * Names quest progress animations; values are implicit, with Idle at 0 and RewardIconPop at 6.
 */
namespace IxbeLor.Quests.UI
{
    public enum QuestsProgressAnimType
    {
        Idle,
        IconPop,
        IconShine,
        IconJump,
        ProgressBarShine,
        ProgressBarPrizeShine,
        RewardIconPop
    }
}
