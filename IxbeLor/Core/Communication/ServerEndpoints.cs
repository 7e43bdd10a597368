/*
 * Holds relative request paths, grouped by service, none starting with a slash. Entries with {0},
 * {1} or {2} are composite format strings whose slots must be filled, for example with
 * string.Format, before use; IServerCommunicator.SendRequest accepts endpointParams for such
 * values. Several entries are identical text under Get, Post or Delete names, so only the HTTP
 * method sent with the request tells them apart.
 */
namespace IxbeLor.Core.Communication
{
    public static class ServerEndpoints
    {
        /// <summary>
        /// "users" is plural here, while the onboarding paths below use "user"; each string must
        /// match its route exactly.
        /// </summary>
        public const string RegistrationEndpoint = "users/register";
        
        public const string DeleteUser = "users/delete";
        
        public const string Onboarding = "user/onboarding";
        
        public const string OnboardingLiveOpsUnlock = "user/onboarding/unlock";

        public const string ConnectToken = "connect/token";
        
        public const string SendPhoneNumber = "phone-number/send";
        
        /// <summary>
        /// GetRateUsData and PostRateUsData are the same text. PutRateUsData adds one slot:
        /// string.Format(PutRateUsData, 42) gives "feedbacks/rate-us/42".
        /// </summary>
        public const string GetRateUsData = "feedbacks/rate-us";
        
        public const string PostRateUsData = "feedbacks/rate-us";
        
        public const string PutRateUsData = "feedbacks/rate-us/{0}";
        
        public const string UpdateUserAvatar = "user-avatar";
        
        public const string UserName = "user-info/username";
        
        // UserSvc
        public const string GetUserInfo = "user-info";

        // WalletSvc
        public const string GetUserWallet = "wallets/{0}";
        
        public const string GetUserTransactions = "transactions";
        
        // TournamentSvc
        public const string GetTournaments = "tournaments";
        
        public const string JoinTournament = "tournaments/join";
        
        /// <summary>
        /// Identical to PostTournamentScore below; the {0} slot takes the tournament id, as in the
        /// other tournaments/{0} paths.
        /// </summary>
        public const string GetTournamentScore = "tournaments/{0}/membership";
        
        public const string PostTournamentScore = "tournaments/{0}/membership";

        public const string PostPauseTournament = "tournaments/{0}/pause";
        
        public const string PostResumeTournament = "tournaments/{0}/resume";
        
        public const string TournamentSubmit = "tournaments/{0}/submit";
        
        public const string GetUserTournamentStatus = "tournaments/status";
        
        public const string GetTournamentsResults = "tournaments/results";
        
        public const string GetTournamentWinners = "tournaments/{0}/results/winners";
        
        /// <summary>
        /// Claims one result by id, while ClaimAllTournament below is the same path without the id
        /// segment.
        /// </summary>
        public const string ClaimTournament = "tournaments/{0}/results/claim";
        
        public const string ClaimAllTournament = "tournaments/results/claim";
        
        public const string ValidateLocation = "tournaments/location/validate";
        
        /// <summary>
        /// "activetournaments" is one run-together word, unlike the hyphenated segments elsewhere.
        /// </summary>
        public const string DeleteActiveTournaments = "tournaments/activetournaments";
        
        public const string GetUnclaimedResults = "tournaments/results/unclaimed";
        
        // DepositingSvc
        public const string GetDepositProducts = "deposit/{0}/products";

        public const string GetDepositSettings = "deposit/settings";
        
        public const string GetDepositPaymentInstruments = "deposit/purchase/payment-instruments";
        
        public const string InitDepositPurchase = "deposit/purchase/checkout/init";
        
        public const string StartDepositPurchase = "deposit/purchase/checkout/start";
        
        public const string FinishDepositPurchase = "deposit/purchase/checkout/finish";

        /// <summary>
        /// The slot is the last path segment here, while GetDepositProducts puts it second.
        /// </summary>
        public const string GetDepositMultiProducts = "deposit/products/multi/{0}";
        
        /// <summary>
        /// Three slots, the last two inside the query string. For example,
        /// string.Format(GetUnclaimedDeposits, "a", "p7", "t9") gives
        /// "deposit/a/products/claim?productId=p7&amp;ActionToken=t9". string.Format does no URL
        /// escaping, so an argument containing &amp; or = changes the query.
        /// </summary>
        public const string GetUnclaimedDeposits = "deposit/{0}/products/claim?productId={1}&ActionToken={2}";
        
        /// <summary>
        /// Same path as GetUnclaimedDeposits without the query part, so it needs one argument, not
        /// three.
        /// </summary>
        public const string GetUnclaimedDepositsNoParam = "deposit/{0}/products/claim";
        
        /// <summary>
        /// Two slots: the first fills the same position as in GetDepositProducts, the second the
        /// product segment.
        /// </summary>
        public const string ClaimPrizesFromDeposits = "deposit/{0}/products/{1}/claim";
        
        // BonusService
        public const string GetDailyBonus = "bonus/daily";
        
        public const string PostDailyBonus = "bonus/daily";
        
        public const string GetBonusAd = "bonus/ad";
        
        public const string PostBonusAd = "bonus/ad";
        
        /// <summary>
        /// The slot follows the "?", so the argument must already be a formed query string of
        /// key=value pairs joined with &amp;.
        /// </summary>
        public const string GetBonusGifts = "bonus/gifts?{0}";
        
        public const string PostBonusGiftsClaim = "bonus/gifts/{0}/claim";
        
        // Progression Service
        public const string GetProgression = "progression";
        
        public const string GetProgressionRewards  = "progression/rewards";
        
        public const string PostProgressionRewards = "progression/rewards";
        
        // Payment Service
        public const string Withdrawal = "payment/withdrawal";
        
        public const string PaymentHistory = "payment/history";
        
        // Daily Reward 
        public const string GetDailyReward = "rewards/progressive-daily";
        
        /// <summary>
        /// GetDailyReward, PostDailyReward and DeleteDailyReward are the same string three times.
        /// </summary>
        public const string PostDailyReward = "rewards/progressive-daily";
        
        public const string DeleteDailyReward = "rewards/progressive-daily";
        
        // Email Reward
        public const string GetDeepLinkReward = "rewards/deep-links/{0}";
        
        /// <summary>
        /// Same id slot as GetDeepLinkReward, with "/claim" appended.
        /// </summary>
        public const string ClaimDeepLinkReward = "rewards/deep-links/{0}/claim";
        
        // Trophy Royale
        public const string GetTrophyRoyaleStatus = "trophy-royale/status";
        
        public const string GetTrophyRoyaleResults = "trophy-royale/results";
        
        public const string GetTrophyRoyaleBooster = "trophy-royale-booster/trophy-royales/{0}";
        
        /// <summary>
        /// Adds "/activate" to the GetTrophyRoyaleBooster path; both take the same single id.
        /// </summary>
        public const string PostActivateTrophyRoyaleBooster = "trophy-royale-booster/trophy-royales/{0}/activate";

        public const string PostTrophyRoyaleClaim = "trophy-royale/results/claim";
        
        // Quests
        public const string GetQuestsActive = "quests/active";
        
        public const string GetQuestsUserProgression = "quests/user-progress";

        public const string GetStagedQuestData = "quests/onboarding";

        public const string ClaimQuestRewards = "quests/{0}/rewards";

        // Challenges
        public const string GetChallengesUserProgression = "challenges/user-progress";

        public const string GetStagedChallenge = "challenges/onboarding";

        /// <summary>
        /// The slot sits in the middle, so the argument becomes the segment between "challenges/"
        /// and "/onboarding".
        /// </summary>
        public const string UnlockStagedChallenge = "challenges/{0}/onboarding/unlock";

        public const string PostChallengeClaim = "challenges/{0}/rewards";
        
        // Invite Friends
        public const string GetInviteFriendsUserStatus = "user-invite/status";
        
        public const string PostInviteFriendsPromoCode = "user-invite/apply-code";
        
        public const string PostInviteFriendsClaimRewards = "user-invite/rewards";
        
        // Level Up Bonus
        public const string GetLevelUpBonusData = "levels-up/user-progress";
        
        public const string GetLevelUpOnboardingBonusData = "levels-up/onboarding";
        
        public const string LevelUpBonusClaim = "levels-up/{0}/rewards";
        
        // Stamps
        public const string StampsUserProgress = "stamps/{0}/user-progress";
        
        public const string ActiveStamps = "stamps/active";
        
        public const string RevealStamps = "stamps/{0}/rewards";
        
        // Vip 
        public const string UserVip = "user-vip";

        public const string VipBattlePassProgress = "battle-pass/user-progress";
        
        public const string VipBattlePassActive = "battle-pass/active";

        public const string VipBattlePassActivate = "battle-pass/activate";

        public const string VipBattlePassCollect = "battle-pass/rewards";
        
        // Remote Settings Service
        public const string RemoteSettingsCategory = "settings/{0}";

        /// <summary>
        /// Two slots: string.Format(RemoteSettingsCategoryElement, "ui", "theme") gives
        /// "settings/ui/theme".
        /// </summary>
        public const string RemoteSettingsCategoryElement = "settings/{0}/{1}";
        
        // Streaks

        public const string GetStreaksActive = "streaks/active";

        public const string PostForfeitStreakBonus = "streaks/forfeit";

        /// <summary>
        /// Takes one streak id; PostForfeitStreakBonus above takes no argument.
        /// </summary>
        public const string PostStreakBonusCollect = "streaks/{0}/rewards";
    }
}
