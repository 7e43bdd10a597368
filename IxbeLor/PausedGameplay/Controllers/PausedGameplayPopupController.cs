/*
 * Drives the pause popup shown during a tournament game. Show logs a view event tagged with the
 * joined tournament id, stores the caller's intent, and passes the timer end date and callbacks on
 * to the view. When the timer ends, the caller's OnTimerEnd runs and then the popup closes. When
 * resume is clicked, the popup closes and then the caller's OnResumeClick runs. While the view is
 * loaded, Unity error and exception log messages are also forwarded to analytics.
 */
using System;
using JetBrains.Annotations;
using IxbeLor.Alert.Popups;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Navigation;
using IxbeLor.PausedGameplay.Views;
using IxbeLor.Tournaments.Managers;
using UnityEngine;

namespace IxbeLor.PausedGameplay.Controllers
{
    public class PausedGameplayPopupControllerIntent
    {
        public DateTime TimerEndDate;
        public Action OnTimerEnd;
        public Action OnResumeClick;
        public Action<double> OnTimerUpdate;
    }
    
    public class PausedGameplayPopupController: NavViewController<PausedGameplayPopupView, PausedGameplayPopupControllerIntent, PausedGameplayPopupViewIntent>
    {
        protected override void SubscribeToEvents()
        {
            // UnsubscribeFromEvents removes this same handler, so a resume click cannot reach the
            // controller after teardown.
            View.OnResumeClick += OnResumeClicked;

            base.SubscribeToEvents();
        }

        protected override void UnsubscribeFromEvents()
        {
            View.OnResumeClick -= OnResumeClicked;

            base.UnsubscribeFromEvents();
        }

        protected override void OnViewLoadStarted()
        {
            base.OnViewLoadStarted();
            // The log hook is added at load start and removed at unload start, so error reporting
            // covers only the popup's lifetime.
            Application.logMessageReceived += LogCallback;
        }

        protected override void OnViewUnloadStarted()
        {
            base.OnViewUnloadStarted();
            Application.logMessageReceived -= LogCallback;
        }

        public override void Show([CanBeNull] object intent = null)
        {
            Analytics.Instance.LogEvent(Analytics.EventAction.Viewed, AnalyticsSchema.SectionNames.Pop_Up, AnalyticsSchema.SectionNames.Game, AnalyticsSchema.ControlNames.Pause,
                misc: new System.Text.StringBuilder("")
                    .Append(Analytics.ToKvpFormat(AnalyticsSchema.EventMetadataKeys.Tournament_Id, TournamentManager.JoinedTournamentId?.ToString())).ToString());

            // The intent must be stored before ShowView, because the view intent reads
            // Intent.TimerEndDate. OnTimerUpdate goes straight through to the view, while the end
            // callback is wrapped by OnTimerEnded so the popup also closes.
            SetControllerIntent(intent);
            ShowView(new PausedGameplayPopupViewIntent
            {
                TimerEndDate = Intent.TimerEndDate,
                OnTimerEnded = OnTimerEnded,
                OnTimerUpdated = Intent.OnTimerUpdate
            });
        }

        private void OnTimerEnded()
        {
            // The caller's callback runs first and the popup closes afterwards.
            Intent.OnTimerEnd?.Invoke();
            Close();
        }

        private void OnResumeClicked()
        {
            Analytics.Instance.LogEvent(Analytics.EventAction.Resumed, AnalyticsSchema.SectionNames.Pop_Up, AnalyticsSchema.SectionNames.Game, AnalyticsSchema.ControlNames.Pause);

            // The order here is the reverse of OnTimerEnded: the popup closes before the caller's
            // resume callback runs.
            Close();
            Intent.OnResumeClick?.Invoke();
        }
        
        private void LogCallback(string condition, string stacktrace, LogType type)
        {
            // Warnings, plain logs and asserts are ignored; only Error and Exception entries are
            // reported.
            if (type != LogType.Error && type != LogType.Exception)
            {
                return;
            }
            // The message and stack trace are joined with a newline and placed into a JSON-shaped
            // string by plain concatenation.
            Core.Analytics.Analytics.Instance.LogEvent("error", "pop_up", "game", "pause",
                null, null, null, null, null, null, null, 
                "{\"error_message\":\"" + condition + "\n" + stacktrace + "\"}");
        }
    }
}
