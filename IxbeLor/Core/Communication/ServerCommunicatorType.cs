/*
 * Numbers the server services explicitly: GatewayService is -1 and the rest run from 0 to 20.
 * Because of this, default(ServerCommunicatorType) is RegistrationService, not GatewayService.
 */
namespace IxbeLor.Core.Communication
{
    public enum ServerCommunicatorType
    {
        GatewayService = -1,
        RegistrationService = 0,
        AuthenticationService = 1,
        UserService = 2,
        RateUsService = 3,
        UserWalletService = 4,
        TournamentService = 5,
        DepositingCashService = 6,
        BonusService = 7,
        ProgressionService = 8,
        Payment = 9,
        DailyReward = 10,
        TrophyRoyaleService = 11,
        Quests = 12,
        Challenges = 13,
        InviteFriends = 14,
        LevelUpBonusService = 15,
        VipService = 16,
        RemoteSettings = 17,
        Streaks = 18,
        Stamps = 19,
        DeepLinkReward = 20
    }
}
