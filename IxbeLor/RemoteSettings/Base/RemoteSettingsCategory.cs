/*
 * Lists the remote settings categories; values are implicit, so Common is 0 and OutOfCash is 15,
 * and reordering the members changes them.
 */
namespace IxbeLor.RemoteSettings.Base
{
    public enum RemoteSettingsCategory
    {
        Common,
        Tournament,
        Deposit,
        Payment,
        Progression,
        Location,
        Bonus,
        Notification,
        DailyReward,
        TrophyRoyale,
        SkillMatching,
        UserInvite,
        Metagame,
        User,
        AppLaunch,
        OutOfCash
    }
}
