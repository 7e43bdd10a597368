/*
 * Shows or hides the replay counter based on a tournament's replay data and updates the
 * play-button labels. When a replay is available it fills in the remaining-entries count and an
 * optional singular or plural caption. When no replay is available it hides itself and sets every
 * play label back to "Play".
 */
using System.Collections.Generic;
using IxbeLor.Tournaments.Data;
using TMPro;
using UnityEngine;

namespace IxbeLor.Tournaments.UI
{
    public class ReplayCounter : BaseTournamentCounter<ReplayDto>
    {
        private const string PlayButtonText = "Play";
        private const string ReplayButtonText = "Replay";

        private const string Replay = "Replay";
        private const string Replays = "Replays";
        
        [SerializeField] private List<TextMeshProUGUI> playTexts = new List<TextMeshProUGUI>();

        public override void Init(ReplayDto replayData)
        {
            // A null replayData counts as unavailable, so the null-conditional keeps the steps
            // below from being reached with a null object.
            var isAvailable = replayData?.IsReplayAvailable ?? false;
            gameObject.SetActive(isAvailable);
            if (isAvailable)
            {
                playTexts.ForEach(t=> t.text = replayData.IsReplayInProgress ? Replay : PlayButtonText);
                counterText.text = replayData.RemainingEntries.ToString();
                // The caption field is optional and is only written when it is assigned.
                if (entriesText)
                {
                    // Only counts above one take the plural, so 1 and 0 both read "Replay".
                    entriesText.text = replayData.RemainingEntries > 1 ? Replays : Replay;
                }
            }
            else
            {
                playTexts.ForEach(t=> t.text = PlayButtonText);
            }
        }
    }
}
