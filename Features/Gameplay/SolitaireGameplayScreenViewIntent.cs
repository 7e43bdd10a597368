/*
 * Holds the values a solitaire gameplay screen is opened with: board, time left, and new-game,
 * pause and onboarding flags.
 */
using Features.Gameplay.Data;
using Managers;
using UnityEngine;

namespace Features.Gameplay
{
    public class SolitaireGameplayScreenViewIntent
    {
        public long TimeLeft;
        public BoardData BoardData;
        public bool IsNewGame;
        public bool IsOnPause;
        /// <summary>
        /// Defaults to Completed when a caller leaves it unset.
        /// </summary>
        public GameplayOnboardingStatus GameplayOnboardingStatus = GameplayOnboardingStatus.Completed;
    }
}
