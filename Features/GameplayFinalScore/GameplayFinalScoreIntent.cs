/*
 * Holds four integer score figures passed as intent to the final score popup.
 */
namespace Features.GameplayFinalScore
{
	public class GameplayFinalScoreIntent
	{
		public int ScoreAmount;
		public int TimeBonusAmount;
		public int BestTodayAmount;
		public int BestAllTimeAmount;
	}
}
