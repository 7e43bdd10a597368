/*
 * Fills the second how-to-play step with the tournament duration in minutes.
 */
using IxbeLor.Content;
using IxbeLor.Tournaments.Views;
using TMPro;
using UnityEngine;

namespace Features.Tournaments.Popups
{
    public class SolitaireTournamentPlayInfoPopupView : TournamentPlayInfoPopupView
    {
        [SerializeField]
        private TextMeshProUGUI howToPlaySecondStepSolitaire;
        
        public override void Initialize()
        {
            base.Initialize();

            // Dividing by 60.0 keeps the fraction: 90 seconds shows as 1.5 mins.
            howToPlaySecondStepSolitaire.text =  $"2. You have {Intent.DurationInSec / 60.0} mins to win as ";
        }
    }
}
