/*
 * Analytics strings are grouped into nested static classes. PropertyName holds keys such as
 * "object", "screen", "value1", "value2", "direction" and "misc", and Object, Screen, Value1,
 * Value2, Direction and Misc share names with those keys. Every value is a const string, which the
 * C# compiler copies into each place that reads it, so a changed value reaches other code only
 * after that code is rebuilt. Most values are lower snake_case, but a few differ in case or form.
 * The same text can also sit in more than one class, where string comparison cannot tell the
 * entries apart.
 */
using System;

namespace IxbeLor.Core.Analytics
{
    public static class EventConstant
    {
        /// <summary>
        /// Event verbs: a past-tense word alone, as in "opened", or joined to a subject, as in
        /// "collected_daily_reward". Every value in this class is distinct, so any set of them can
        /// be case labels in one switch without a duplicate-label compile error.
        /// </summary>
        public static class Action
        {
            /// <summary>
            /// Misc.Alerted holds the same text, so a received "alerted" can't be traced back to
            /// one of the two classes.
            /// </summary>
            public const string Alerted = "alerted";
            
            public const string Backgrounded = "backgrounded";
            
            public const string Clicked = "clicked";
            
            public const string Closed = "closed";
            
            public const string Entered = "entered";
            
            public const string Collected = "collected";
            
            public const string Completed = "completed";
            
            public const string Activated = "activated";
            
            public const string Launched = "launched";
            
            public const string NotFilled = "not_filled";
            
            public const string Opened = "opened";
            
            public const string Shared = "shared";
            
            public const string Submitted = "submitted";
            
            public const string Viewed = "viewed";
            
            public const string Watched = "watched";
            
            public const string SignedIn = "signed_in";
            
            /// <summary>
            /// This exact string matches none of the four entered_*_tournament values further down.
            /// It isn't a prefix of any of them either, so an exact or StartsWith check on it never
            /// catches those.
            /// </summary>
            public const string EnteredTournament = "entered_tournament";
            
            public const string CompletedDeposit = "completed_deposit";
            
            /// <summary>
            /// Differs from CollectedDailyBonus below only in its last word, "reward" against
            /// "bonus".
            /// </summary>
            public const string CollectedDailyReward = "collected_daily_reward";
            
            public const string CollectedDailyBonus = "collected_daily_bonus";
            
            public const string SubmittedWithdrawal = "submitted_withdrawal";
            
            public const string ClickedDeposit = "clicked_deposit";
            
            public const string UnlockedTrophyRoyale = "unlocked_trophy_royale";
            
            public const string ViewedDailyReward = "viewed_daily_reward";
            
            public const string CollectedTrophyRoyalePrize = "collected_trophy_royale_prize";
            
            public const string RevealedTrophyRoyale = "revealed_trophy_royale";
            
            public const string EnteredCashTournament = "entered_cash_tournament";
            
            public const string EnteredTokenTournament = "entered_token_tournament";
            
            public const string EnteredFreeTournament = "entered_free_tournament";
            
            /// <summary>
            /// The name spells AD in capitals but the value is lowercase "ad". Ordinal string
            /// comparison, the default for == on strings in C#, is case-sensitive, so "AD" would
            /// not match.
            /// </summary>
            public const string EnteredADTournament = "entered_ad_tournament";
            
            public const string CompletedQuestObjective = "completed_quest_objective";
            
            public const string CompletedQuestMetagame = "completed_quest_metagame";
            
            public const string DepositedDynamicPackage = "deposited_dynamic_package";
            
            public const string CompletedChallengeMetagame = "completed_challenge_metagame";
            
            public const string CollectedChallengePrize = "collected_challenge_prize";

            public const string CollectedLevelUpBonusPrize = "collected_level_up_bonus_prize";

            public const string CompletedLevelUpBonusMetagame = "completed_level_up_bonus_metagame";
            
            public const string CompletedLevelUpBonus = "completed_level_up_bonus";

            /// <summary>
            /// The name puts Vip first, but the value uses verb-first order like the rest of the
            /// class: it reads "activated_vip", never "vip_activated".
            /// </summary>
            public const string VipActivated = "activated_vip";
            
            public const string Refunded = "refunded";
            
            public const string UnlockedCashBox = "unlocked_cash_box";
            
            public const string CollectedCashBox = "collected_cash_box";
            
            /// <summary>
            /// The unlocked/completed pairs from here on use ordinals. Challenge is the only
            /// subject with a "second" pair; level up bonus and quest have only "first".
            /// </summary>
            public const string UnlockedFirstChallenge = "unlocked_first_challenge";
            
            public const string CompletedFirstChallenge = "completed_first_challenge";
            
            public const string UnlockedFirstLevelUpBonus = "unlocked_first_level_up_bonus";
            
            public const string CompletedFirstLevelUpBonus = "completed_first_level_up_bonus";
            
            public const string UnlockedFirstQuest = "unlocked_first_quest";
            
            public const string CompletedFirstQuest = "completed_first_quest";
            
            public const string UnlockedSecondChallenge = "unlocked_second_challenge";
            
            public const string CompletedSecondChallenge = "completed_second_challenge";

            public const string CompletedStreaksBonusMetagame = "completed_streaks_bonus_metagame";
            
            public const string CollectedStreaksBonusPrize = "collected_streaks_bonus_prize";

            /// <summary>
            /// The value carries "2x", which the constant's name leaves out, so search for the full
            /// value rather than a form built from the name.
            /// </summary>
            public const string ActivatedTrophyRoyaleBooster = "activated_trophy_royale_2x_booster";
        }
        
        /// <summary>
        /// Two opposite values for the PropertyName.Direction key; each is one lowercase word.
        /// </summary>
        public static class Direction
        {
            public const string Debit = "debit";
            
            public const string Credit = "credit";
        }

        /// <summary>
        /// A mixed group: one format string, four paired labels, on/off flags and a set of
        /// snake_case names.
        /// </summary>
        public static class Misc
        {
            /// <summary>
            /// Composite format string with two slots, each wrapped in escaped double quotes. For
            /// example, string.Format(KeyValueFormat, TimeLeft, 30) gives "time_left": "30", so a
            /// number comes out as quoted text. String.Format inserts arguments as they are; a
            /// double quote inside an argument is not escaped, and the result has no enclosing
            /// braces.
            /// </summary>
            public const string KeyValueFormat = "\"{0}\": \"{1}\"";
            
            /// <summary>
            /// Four two-part labels joined by an underscore. TokenCash is the only one whose halves
            /// differ, and there is no "cash_token" entry.
            /// </summary>
            public const string CashCash = "cash_cash";
            
            public const string TokenToken = "token_token";
            
            public const string TokenCash = "token_cash";

            public const string ComboCombo = "combo_combo";
            
            public const string Free = "free";
            
            /// <summary>
            /// From here most entries are snake_case names that can fill the first slot of
            /// KeyValueFormat.
            /// </summary>
            public const string TimeLeft = "time_left";
            
            public const string DepositID = "deposit_id";
            
            /// <summary>
            /// Same text as Object.TrophyRoyaleRank.
            /// </summary>
            public const string TrophyRoyaleRank = "trophy_royale_rank";

            public const string CurrentQuestNumber = "current_quest_number";
            
            public const string TotalQuestCount = "total_quest_count";
            
            public const string SymbolCollected = "symbol_collected";
            
            public const string SymbolNeeded = "symbol_needed";
            
            public const string QuestThemeName = "quest_theme_name";
            
            public const string InviteCode = "invite_code";
            
            public const string TotalChallengeCount = "total_challenge_count";
            
            public const string CompletedChallengeCount = "completed_challenge_count";
            
            public const string ChallengeMission = "challenge_mission";
            
            public const string PromoCodeUsed = "promo_code_used";
            
            /// <summary>
            /// Same text as Action.Alerted.
            /// </summary>
            public const string Alerted = "alerted";
            
            /// <summary>
            /// On and Off are a lowercase pair of flag words.
            /// </summary>
            public const string On = "on";
            
            public const string Off = "off";

            /// <summary>
            /// Mixed case "VIP_Only". Case-sensitive comparison treats "vip_only" or "VIP_ONLY" as
            /// different strings.
            /// </summary>
            public const string VipOnly = "VIP_Only";
            
            public const string ErrorMessage = "error_message";
        }

        /// <summary>
        /// The largest group. Its values are distinct within the class, but many repeat Screen text
        /// exactly, among them settings, withdraw, pop_up, tournament, sign_in, deposit,
        /// registration, daily_reward and invite_friends.
        /// </summary>
        public static class Object
        {
            public const string App = "app";
            
            public const string EditProfile = "edit_profile";
            
            public const string BottomNav = "bottom_nav";
            
            public const string SideNav = "side_nav";
            
            public const string FloatingIcon = "floating_icon";
            
            public const string SignIn = "sign_in";
            
            public const string Connect = "connect";
            
            public const string SendCode = "send_code";
            
            /// <summary>
            /// "register" and Registration's "registration" are separate values, as are Withdraw
            /// and Withdrawal.
            /// </summary>
            public const string Register = "register";
            
            public const string TournamentResults = "tournament_results";
            
            public const string CollectAll = "collect_all";
            
            public const string Tournament = "tournament";
            
            public const string DepositPackage = "deposit_package";
            
            public const string Withdraw = "withdraw";
            
            public const string Deposit = "deposit";
            
            public const string PaymentMethod = "payment_method";
            
            public const string SignOut = "sign_out";
            
            public const string Settings = "settings";

            public const string Help = "help";
            
            public const string Edit = "edit";

            public const string EditPicture = "edit_picture";
            
            public const string EditUsername = "edit_username";
            
            public const string Save = "save";
            
            public const string Apply = "apply";
            
            public const string CashBalance = "cash_balance";
            
            public const string TokenBalance = "token_balance";
            
            public const string XpBalance = "xp_balance";
            
            public const string Bonus = "bonus";
            
            public const string DailyReward = "daily_reward";
            
            public const string ProgressiveDailyReward = "progressive_daily_reward";
            
            public const string TrophyRoyalePrize = "trophy_royale_prize";
            
            public const string LevelPrize = "level_prize";
            
            public const string LevelUpBonus = "level_up_bonus";
            
            public const string TournamentPrize = "tournament_prize";
            
            public const string Ad = "ad";
            
            public const string WatchAD = "watch_ad";
            
            public const string Location = "location";
            
            public const string Withdrawal = "withdrawal";
            
            public const string PopUp = "pop_up";
            
            public const string HelpCenter = "help_center";
            
            public const string Allow = "allow";
            
            /// <summary>
            /// The only value in this class that isn't snake_case: it holds a space and an
            /// apostrophe. KeyValueFormat's double quotes leave it intact, but code that splits on
            /// spaces or treats values as identifiers would not.
            /// </summary>
            public const string DontAllow = "don't allow";
            
            public const string In = "in";

            public const string EditAvatar = "edit_avatar";
            
            public const string EditPhoto = "edit_photo";
            
            public const string Continue = "continue";
            
            public const string Play = "play";
            
            public const string TrophyRoyaleInfo = "trophy_royale_info";
            
            public const string TrophyRoyaleRank = "trophy_royale_rank";
            
            public const string HowToWin = "how_to_win";
            
            public const string Prize = "prize";
            
            public const string AllQuest = "all_quest";
            
            public const string Registration = "registration";
            
            public const string InviteFriends = "invite_friends";
            
            public const string Invite = "invite";
            
            public const string PromoCode = "promo_code";
            
            /// <summary>
            /// Same text as Action.Submitted, and EnteredPromoCode below also has a verb-first
            /// Action shape. The class alone does not mark a value as an object or an action.
            /// </summary>
            public const string Submitted = "submitted";
            
            public const string InvalidPromoCode = "invalid_promo_code";
            
            public const string FriendJoined = "friend_joined";
            
            public const string EnteredPromoCode = "entered_promo_code";
            
            public const string LastStep = "last_step";
            
            public const string RegisterNow = "register_now";
            
            public const string Challenge = "challenge";
            
            public const string PlayNow = "play_now";
            
            public const string FanPage = "fan_page";
            
            public const string FollowUs = "follow_us";
            
            public const string Instagram = "instagram";
            
            public const string Twitter = "twitter";
            
            public const string Facebook = "facebook";
            
            public const string EntryFeeRefund = "entry_fee_refund";
            
            public const string WriteAReview = "write_a_review";
            
            public const string Activate = "activate";
            
            public const string BonusGift = "bonus_gift";
            
            public const string PlayAgain = "play_again";
            
            public const string Replay = "replay";
            
            public const string Stamp = "stamp";
            
            public const string StampsCard = "stamps_card";
            
            public const string StampsBonus = "stamps_bonus";
            
            public const string VipPass = "vip_pass";
            
            public const string VipBattlePass = "vip_battle_pass";
            
            public const string VipBattlePassKeys = "vip_battle_pass_keys";

            public const string VipBattlePassPrize = "vip_battle_pass_prize";
        }
        
        /// <summary>
        /// Property keys, all lowercase snake_case. Token and BonusCash have the same text as
        /// Value2.Token and Value2.BonusCash. Xp here is "xp" while Value2.Xp is "XP", so the two
        /// are not equal under case-sensitive comparison.
        /// </summary>
        public static class PropertyName
        {
            public const string Object = "object";
            
            public const string Screen = "screen";
            
            /// <summary>
            /// Value1 and Value2 are numbered slots whose meaning depends on the event, not fixed
            /// fields; their contents come from the classes of the same names below.
            /// </summary>
            public const string Value1 = "value1";
            
            public const string Value2 = "value2";
            
            public const string Direction = "direction";
            
            public const string IdString = "id_string";
            
            public const string RealCash = "real_cash";
            
            public const string BonusCash = "bonus_cash";
            
            public const string Jackpot = "jackpot";
            
            public const string Token = "token";
            
            public const string Xp = "xp";
            
            public const string Misc = "misc";
            
            public const string Name = "name";
        }

        /// <summary>
        /// Screen names. Several equal values in Object or Value1, for example "trophy_royale" here
        /// and Value1.TrophyRoyale.
        /// </summary>
        public static class Screen
        {
            public const string Home = "home";
            
            public const string Landing = "landing";
            
            public const string Registration = "registration";
            
            public const string Profile = "profile";
            
            public const string TournamentDetails = "tournament_details";
            
            public const string AccountSettings = "account_settings";
            
            public const string Gift = "gift";
            
            public const string Results = "results";
            
            public const string Game = "game";
            
            public const string Store = "store";
            
            public const string Settings = "settings";
            
            public const string Withdraw = "withdraw";
            
            public const string PopUp = "pop_up";
            
            public const string Tournament = "tournament";

            public const string Invite = "invite";
            
            public const string PromoCode = "promo_code";
            
            public const string VipBattlePass = "vip_battle_pass";
            
            /// <summary>
            /// A screen value whose text ends in "screen", unlike the other Screen entries.
            /// </summary>
            public const string DebugScreen = "debug_screen";

            public const string Loading = "loading";
            
            public const string EditProfile = "edit_profile";
            
            public const string SignIn = "sign_in";
            
            public const string SignUp = "sign_up";
            
            public const string Deposit = "deposit";
            
            public const string EntryFeeRefund = "entry_fee_refund";
            
            public const string LevelUp = "level_up";
            
            public const string DailyReward = "daily_reward";
            
            public const string TrophyRoyale = "trophy_royale";
            
            public const string Quests = "quests";
            
            public const string InviteFriends = "invite_friends";
            
            public const string EmailReward = "email_reward";
        }
        
        /// <summary>
        /// A wide mix of feature names, payment labels, popup names and offer names, all for the
        /// PropertyName.Value1 slot.
        /// </summary>
        public static class Value1
        {
            public const string TrophyRoyale = "trophy_royale";
            
            public const string DepositPackageName = "deposit_package_name";
            
            public const string Guest = "guest";
            
            public const string Completed = "completed";
            
            public const string InProgress = "in_progress";
            
            public const string TournamentTemplateID = "tournament_template_id";
            
            /// <summary>
            /// Single-word lowercase payment labels. DepositPaymentSystemType.PayPal.ToString()
            /// gives "PayPal", which does not equal "paypal" here, so enum names can't be compared
            /// with these directly.
            /// </summary>
            public const string Creditcard = "creditcard";
            
            public const string Paypal = "paypal";
            
            public const string Applepay = "applepay";
            
            public const string DepositInformation = "deposit_information";
            
            public const string TournamentScoreSheet = "tournament_score_sheet";
            
            public const string WhatAreTokens = "what_are_tokens";
            
            public const string BonusCashInformation = "bonus_cash_information";
            
            public const string CreditCardDetails = "credit_card_details";
            
            public const string WithdrawableBalanceInformation = "withdrawable_balance_information";
            
            public const string ForfeitCash = "forfeit_cash";
            
            public const string GameplaySettings = "gameplay_settings";
            
            public const string SubmitEarly = "submit_early";
            
            public const string HowToWin = "how_to_win";
            
            public const string ApplePushNotificationPrompt = "apple_push_notification_prompt";
            
            public const string AppleTracking = "apple_tracking";
            
            public const string ChooseYourAvatar = "choose_your_avatar";

            public const string Error = "error";
            
            public const string TournamentDetails = "tournament_details";
            
            public const string Withdraw = "withdraw";
            
            public const string SignIn = "sign_in";
            
            public const string Registration = "registration";
            
            public const string TournamentResults = "tournament_results";
            
            public const string WalletIcon = "wallet_icon";
            
            public const string ChooseAPicture = "choose_a_picture";
            
            public const string DynamicPack = "dynamic_pack";
            
            public const string Quest = "quest";
            
            public const string Regular = "regular";
            
            /// <summary>
            /// The offer names from here match DepositCustomPackType and ScreenTakeoverOfferType
            /// member names. The text is not always the name in snake_case: JustForYou maps to
            /// "just_for_you_offer" and Starter to "starter_pack", so a lookup must use these
            /// constants rather than convert enum names.
            /// </summary>
            public const string PersonalOffer = "personal_offer";
            
            public const string JustForYou = "just_for_you_offer";
            
            public const string SpecialOffer = "special_offer";
            
            public const string RunningLow = "running_low_offer";
            
            public const string Starter = "starter_pack";
            
            public const string MissingSomething = "missing_something_offer";
            
            /// <summary>
            /// FirstTimeOffer through WelcomeOffer line up by name with the six
            /// ScreenTakeoverOfferType members.
            /// </summary>
            public const string FirstTimeOffer = "first_time_offer";
            
            public const string BeginnerToWinner = "beginner_to_winner";
            
            public const string BeginnerOffer = "beginner_offer";
            
            public const string ChampionsOffer = "champions_offer";
            
            public const string WinninForReal = "winnin_for_real";
            
            public const string WelcomeOffer = "welcome_offer";
            
            public const string InviteFriends = "invite_friends";

            public const string PromoCode = "promo_code";
            
            public const string Challenge = "сhallenge";
            
            public const string FanPage = "fan_page";
            
            public const string KeepPlaying = "keep_playing";

            public const string Results = "results";
            
            public const string Gifts = "gifts";
            
            public const string EntryFeeRefund = "entry_fee_refund";
            
            public const string LevelUpBonus = "level_up_bonus";
            
            public const string RateUs = "rate_us";
            
            public const string WriteAReview = "write_a_review";
            
            public const string VipUnlocked = "vip_unlocked";
            
            public const string BonusGift = "bonus_gift";
            
            public const string NotEnoughCash = "not_enough_cash";
            
            /// <summary>
            /// Endless, PickOne, BuyToUnlock and DepositWheel share names with members of
            /// DepositPackageOfferDataType.
            /// </summary>
            public const string Endless = "endless";
            
            public const string PickOne = "pick_one";
            
            public const string BuyToUnlock = "buy_to_unlock";
            
            public const string DepositWheel = "deposit_wheel";
        }
        
        /// <summary>
        /// Values for the PropertyName.Value2 slot. DynamicPack has the same text, "dynamic_pack",
        /// as Value1.DynamicPack.
        /// </summary>
        public static class Value2
        {
            public const string LaunchPopup = "launch_popup";
            
            public const string InsufficientFund = "insufficient_fund";
            
            public const string Locked = "locked";
            
            public const string Unlocked = "unlocked";
            
            public const string DynamicPack = "dynamic_pack";
            
            public const string Cash = "cash";
            
            public const string BonusCash = "bonus_cash";
            
            /// <summary>
            /// The only uppercase value in Value2; every other entry is lowercase.
            /// </summary>
            public const string Xp = "XP";
            
            public const string Token = "token";
            
            public const string DepositPackage = "deposit_package";
            
            public const string PrizeType = "prize_type";
        }
    }
}
