/*
 * Plain data passed when opening the solitaire gameplay screen. Onboarding status defaults to
 * completed unless the caller sets it.
 */
using Managers;
using System.Threading.Tasks;
using JetBrains.Annotations;
using IxbeLor.Tournaments.Communication;

namespace Features.Gameplay
{
    public class SolitaireGameplayScreenControllerIntent
    {
        public Tournament Tournament;
        public GameplayUserData GameplayUserData;
        public BestScore BestScore;
        public GameplayOnboardingStatus GameplayOnboardingStatus = GameplayOnboardingStatus.Completed;
        public bool IsNewGame;
        /// <summary>
        /// May be null, so check it before completing.
        /// </summary>
        [CanBeNull]
        public TaskCompletionSource<bool> ParentTcs;
    }
}
