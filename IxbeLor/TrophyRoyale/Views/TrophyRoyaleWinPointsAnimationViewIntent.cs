/*
 * Carries the point count for a win-points animation view.
 */
namespace IxbeLor.TrophyRoyale.Views
{
    public class TrophyRoyaleWinPointsAnimationViewIntent
    {
        public int Points;
    }
}
