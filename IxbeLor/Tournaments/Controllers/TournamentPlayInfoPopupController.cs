/*
 * Shows a tournament template's details before play and hands the play click back to the caller.
 * Show logs a view event and maps the template into the view's intent: name, id, player count,
 * duration, fees, the first inner reward of each rank, timer and sale data. Play runs the intent's
 * callback and then closes, close only closes, and info plays a sound and opens the how-to-play
 * view. Any failure while building the view intent is turned into an exception that states what
 * was missing.
 */
using System;
using System.Linq;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.Sound;
using IxbeLor.Core.Timing;
using IxbeLor.Tournaments.Communication;
using IxbeLor.Tournaments.Views;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace IxbeLor.Tournaments.Controllers
{
    public class TournamentPlayInfoPopupIntent
    {
        public Action PlayClicked;
        public TournamentTemplate TournamentTemplate;
    }

    public class TournamentPlayInfoPopupController : NavViewController<TournamentPlayInfoPopupView, TournamentPlayInfoPopupIntent, TournamentPlayInfoViewIntent>
    {
        private CountDownHandler _cdh;

        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            View.PlayButtonClicked += OnPlayButtonClicked;
            View.CloseButtonClicked += OnCloseButtonClicked;
            View.InfoButtonClicked += OnInfoButtonClicked;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            View.PlayButtonClicked -= OnPlayButtonClicked;
            View.CloseButtonClicked -= OnCloseButtonClicked;
            View.InfoButtonClicked -= OnInfoButtonClicked;
        }

        public override void Show(object intent)
        {
            try
            {
                SetControllerIntent(intent);

                MonoSingleton<Core.Analytics.Analytics>.Instance.LogEvent("viewed", "pop_up", "home", "tournament_details", null, null,
                    Intent.TournamentTemplate.TemplateId ?? "", null, null, null, null, null, null);
                // Only the first inner reward of each reward is used, e.g. a rank with [Cash 10,
                // VC 50] shows Cash 10; an empty InnerRewards list throws and lands in the catch
                // below.
                var winAmounts = Intent.TournamentTemplate.Rewards.Select(reward => new TournamentPlayInfoPopupView.WinAmount(reward.InnerRewards[0].RewardType, reward.InnerRewards[0].Amount))
                    .ToList();
                // Entry fees come from the replay when one is in progress (entries remain and it
                // is unlocked), otherwise from the template, sorted by currency type; a missing
                // end date falls back to the current UTC time.
                var viewIntent = new TournamentPlayInfoViewIntent
                {
                    TournamentName = Intent.TournamentTemplate.Name,
                    TournamentId = Intent.TournamentTemplate.TemplateId,
                    PlayersAmount = Intent.TournamentTemplate.NumberOfParticipants,
                    DurationInSec = Intent.TournamentTemplate.Duration,

                    EntryFees = (Intent.TournamentTemplate.Replay?.IsReplayInProgress ?? false
                            ? Intent.TournamentTemplate.Replay.EntryFees
                            : Intent.TournamentTemplate.EntryFees)
                        .OrderBy(w => w.CurrencyType)
                        .ToList(),
                    WinAmounts = winAmounts,
                    IsTimerNeeded = Intent.TournamentTemplate.DisplayTimer,
                    ReplayData = Intent.TournamentTemplate.Replay,
                    TimerEndDate = Intent.TournamentTemplate.EndDate ?? DateTime.UtcNow,
                    IsSaleAvailable = Intent.TournamentTemplate.IsSaleAvailable,
                    SaleEntryFees = Intent.TournamentTemplate.SaleEntryFees,
                };
                ShowView(viewIntent);
            }
            catch (Exception)
            {
                // The rethrown NullReferenceException reports whether the template was null and
                // whether any reward had null or empty inner rewards, whatever the caught
                // exception was.
                var exceptionText = $"Template is null : {Intent.TournamentTemplate == null}, empty inner : " +
                                    $"{Intent.TournamentTemplate?.Rewards.Any(r => r.InnerRewards.IsNullOrEmpty())}";
                throw new NullReferenceException(exceptionText);
            }
        }
        
        private void OnPlayButtonClicked()
        {
            // The callback runs before Close; a null callback is skipped.
            this.Intent.PlayClicked?.Invoke();
            Close();
        }

        private void OnCloseButtonClicked()
        {
            Close();
        }

        /// <summary>
        /// Plays the popup sound, then awaits the view's how-to-play opening.
        /// </summary>
        private async void OnInfoButtonClicked()
        {
            MonoSingleton<AudioPlaybackManager>.Instance.PlayClickToOpenPopup();
            await View.OpenHowToPlay();
        }
    }
}
