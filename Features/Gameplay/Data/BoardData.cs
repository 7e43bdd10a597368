/*
 * Read-only in-game form of the board: foundations, hand and columns as lists of card lists, plus
 * the deck and the score. The constructor stores the lists exactly as given and does not copy
 * them.
 */
using System.Collections.Generic;

namespace Features.Gameplay.Data
{
	public class BoardData
	{
		public List<List<CardData>> FoundationCards { get; }
		public List<CardData> DeckCards { get; }
		public List<List<CardData>> HandCards { get; } 
		public List<List<CardData>> ColumnsCards { get; }
		public int Score { get; }

		public BoardData(List<List<CardData>> foundationCards, List<CardData> deckCards,
			List<List<CardData>> handCards, List<List<CardData>> columnsCards, int score)
		{
			FoundationCards = foundationCards;
			DeckCards = deckCards;
			HandCards = handCards;
			ColumnsCards = columnsCards;
			Score = score;
		}
	}
}
