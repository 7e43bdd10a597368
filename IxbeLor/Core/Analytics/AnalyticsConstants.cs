/*
 * Defines string constants for analytics event names, screens, objects and parameters, grouped
 * into several static classes with different naming styles. Nearly all of them alias an
 * EventConstant value, so the same string is reachable under several names. For example, Closed
 * appears in LogEvents, EventAction, AnalyticsEvents.EventNames and AnalyticsEventName. A few
 * values are plain literals that do not follow EventConstant.
 */
namespace IxbeLor.Core.Analytics
{
    // The analytics names the callers use, with the values of EventConstant.

    public partial class Analytics
    {
        /// <summary>
        /// Slug names draw from several EventConstant groups (Direction, Screen, Object and Misc)
        /// rather than from one category.
        /// </summary>
        public static class SlugNames
        {
            public const string Credit = EventConstant.Direction.Credit;
            public const string Home = EventConstant.Screen.Home;
            public const string HowToWin = EventConstant.Object.HowToWin;
            public const string TimeLeft = EventConstant.Misc.TimeLeft;
            public const string TrophyRoyale = EventConstant.Screen.TrophyRoyale;
            public const string TrophyRoyaleInfo = EventConstant.Object.TrophyRoyaleInfo;
            public const string TrophyRoyalePrize = EventConstant.Object.TrophyRoyalePrize;
            public const string TrophyRoyaleRank = EventConstant.Misc.TrophyRoyaleRank;
            public const string VipOnly = EventConstant.Misc.VipOnly;
        }

        /// <summary>
        /// LogEvents and EventAction both alias EventConstant.Action. Changing Closed or Viewed
        /// there changes both classes at once.
        /// </summary>
        public static class LogEvents
        {
            public const string Closed = EventConstant.Action.Closed;
            public const string Collected = EventConstant.Action.Collected;
            public const string CollectedTrophyRoyalePrize = EventConstant.Action.CollectedTrophyRoyalePrize;
            public const string Viewed = EventConstant.Action.Viewed;
        }

        public static class EventAction
        {
            public const string Closed = EventConstant.Action.Closed;
            /// <summary>
            /// Resumed is a literal rather than an EventConstant alias, so a change to
            /// EventConstant does not reach it.
            /// </summary>
            public const string Resumed = "resumed";
            public const string Submitted = EventConstant.Action.Submitted;
            public const string Viewed = EventConstant.Action.Viewed;
        }
    }

    /// <summary>
    /// Member names here keep underscores, such as Forfeit_Cash, while their EventConstant sources
    /// use PascalCase.
    /// </summary>
    public static class AnalyticsSchema
    {
        public static class ControlNames
        {
            public const string Error = EventConstant.Value1.Error;
            public const string Forfeit_Cash = EventConstant.Value1.ForfeitCash;
            /// <summary>
            /// Pause is a literal, unlike the other control names, which alias
            /// EventConstant.Value1.
            /// </summary>
            public const string Pause = "pause";
            public const string Withdraw = EventConstant.Value1.Withdraw;
            public const string Withdrawable_Balance_Information = EventConstant.Value1.WithdrawableBalanceInformation;
        }

        public static class EventActions
        {
            public const string Submitted_Withdrawal = EventConstant.Action.SubmittedWithdrawal;
        }

        public static class EventMetadataKeys
        {
            public const string Error_Message = EventConstant.Misc.ErrorMessage;
            /// <summary>
            /// Tournament_Id is a literal key, while Error_Message aliases EventConstant.Misc.
            /// </summary>
            public const string Tournament_Id = "tournament_id";
        }

        public static class ObjectNames
        {
            public const string Withdrawal = EventConstant.Object.Withdrawal;
        }

        public static class SectionNames
        {
            public const string Game = EventConstant.Screen.Game;
            public const string Pop_Up = EventConstant.Screen.PopUp;
            public const string Profile = EventConstant.Screen.Profile;
            public const string Withdraw = EventConstant.Screen.Withdraw;
        }
    }

    /// <summary>
    /// These groups mirror the split into elements, event names, extra parameters and screens used
    /// by callers of this class.
    /// </summary>
    public static class AnalyticsEvents
    {
        public static class Elements
        {
            public const string Invite = EventConstant.Object.Invite;
            public const string InviteFriends = EventConstant.Object.InviteFriends;
        }

        public static class EventNames
        {
            public const string Clicked = EventConstant.Action.Clicked;
            public const string Closed = EventConstant.Action.Closed;
            public const string Viewed = EventConstant.Action.Viewed;
        }

        public static class ExtraParamNames
        {
            public const string InviteCode = EventConstant.Misc.InviteCode;
        }

        public static class Screens
        {
            public const string InviteFriends = EventConstant.Screen.InviteFriends;
        }
    }

    public static class AnalyticsEventName
    {
        public const string Clicked = EventConstant.Action.Clicked;
        public const string Closed = EventConstant.Action.Closed;
        public const string Collected = EventConstant.Action.Collected;
        public const string CompletedChallengeMetagame = EventConstant.Action.CompletedChallengeMetagame;
        public const string Viewed = EventConstant.Action.Viewed;
    }

    public static class AnalyticsParameterName
    {
        public const string Challenge = EventConstant.Object.Challenge;
        public const string ChallengeMission = EventConstant.Misc.ChallengeMission;
        public const string CompletedChallengeCount = EventConstant.Misc.CompletedChallengeCount;
        public const string PlayNow = EventConstant.Object.PlayNow;
        public const string TotalChallengeCount = EventConstant.Misc.TotalChallengeCount;
        /// <summary>
        /// VipOnly carries the same value as Analytics.SlugNames.VipOnly, because both alias
        /// EventConstant.Misc.VipOnly.
        /// </summary>
        public const string VipOnly = EventConstant.Misc.VipOnly;
    }

    public static class AnalyticsParameterValue
    {
        public const string Challenge = EventConstant.Value1.Challenge;
        /// <summary>
        /// Credit and Home repeat values also found in SlugNames and AnalyticsCurrencyType.
        /// </summary>
        public const string Credit = EventConstant.Direction.Credit;
        public const string Home = EventConstant.Screen.Home;
    }

    /// <summary>
    /// The lowercase member names in this class and those below follow the value style, but the
    /// strings still come from EventConstant.
    /// </summary>
    public static class AnalyticsEventType
    {
        public const string alerted = EventConstant.Action.Alerted;
        public const string collected = EventConstant.Action.Collected;
        public const string completed = EventConstant.Action.Completed;
    }

    public static class AnalyticsItemBlockType
    {
        public const string bottom_nav = EventConstant.Object.BottomNav;
        public const string stamp = EventConstant.Object.Stamp;
        public const string stamps_bonus = EventConstant.Object.StampsBonus;
        public const string stamps_card = EventConstant.Object.StampsCard;
    }

    public static class AnalyticsItemType
    {
        public const string gifts = EventConstant.Value1.Gifts;
        public const string results = EventConstant.Value1.Results;
    }

    public static class AnalyticsActionType
    {
        public const string deposit = EventConstant.Object.Deposit;
    }

    public static class AnalyticsCurrencyType
    {
        public const string credit = EventConstant.Direction.Credit;
    }

    /// <summary>
    /// CHOOSE_YOUR_AVATAR resolves to the same Value1 string here and in ClickedEvents, so one
    /// screen name serves both viewed and clicked events.
    /// </summary>
    public static class ViewedEvent
    {
        public const string VIEWED = EventConstant.Action.Viewed;
        public const string LANDING = EventConstant.Screen.Landing;
        public const string POP_UP = EventConstant.Screen.PopUp;
        public const string CHOOSE_YOUR_AVATAR = EventConstant.Value1.ChooseYourAvatar;
    }

    /// <summary>
    /// CLICKED equals AnalyticsEventName.Clicked and AnalyticsEvents.EventNames.Clicked, because
    /// all three alias EventConstant.Action.Clicked.
    /// </summary>
    public static class ClickedEvents
    {
        public const string CLICKED = EventConstant.Action.Clicked;
        public const string ACCOUNT_SETTINGS = EventConstant.Screen.AccountSettings;
        public const string CHOOSE_YOUR_AVATAR = EventConstant.Value1.ChooseYourAvatar;
        public const string CONNECT = EventConstant.Object.Connect;
        public const string CONTINUE = EventConstant.Object.Continue;
        public const string EDIT_AVATAR = EventConstant.Object.EditAvatar;
        public const string GUEST = EventConstant.Value1.Guest;
        public const string SIGN_IN = EventConstant.Object.SignIn;
        public const string SIGN_OUT = EventConstant.Object.SignOut;
    }

    public static class ScreenInstances
    {
        public const string SIGN_UP = EventConstant.Screen.SignUp;
    }
}
