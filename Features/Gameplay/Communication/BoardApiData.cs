/*
 * Data contracts for the board as exchanged with the server. The board is a deck list plus fixed
 * groups of seven columns, three hand piles and four foundations, each group member a named list
 * of CardData. Name gives the wire key and Order sets the member order when serialized. The group
 * lists are initialized empty, while the four top-level properties of BoardApiData have no
 * initializer.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Features.Gameplay.Data;

namespace Features.Gameplay.Communication
{
	[DataContract]
	public class BoardApiData
	{
		/// <summary>
		/// Order starts at 1 here, which leaves 0 free for a derived contract. GameResultsData uses
		/// 0 and 5.
		/// </summary>
		[DataMember(Name = "deckCards", Order = 1)]
		public List<CardData> DeckCards { get; set; }

		[DataMember(Name = "columnCards", Order = 2)]
		public ColumnCards ColumnCards { get; set; }

		[DataMember(Name = "foundationCards", Order = 3)]
		public FoundationCards FoundationCards { get; set; }

		[DataMember(Name = "handCards", Order = 4)] 
		public HandCards HandCards { get; set; }
	}
	
	[DataContract]
	public class ColumnCards
	{
		/// <summary>
		/// Each column is its own member rather than an item in one list, so the keys column1 to
		/// column7 appear separately on the wire.
		/// </summary>
		[DataMember(Name = "column1", Order = 0)]
		public List<CardData> Column1 = new List<CardData>();
		
		[DataMember(Name = "column2", Order = 1)]
		public List<CardData> Column2 = new List<CardData>();
		
		[DataMember(Name = "column3", Order = 2)]
		public List<CardData> Column3 = new List<CardData>();
		
		[DataMember(Name = "column4", Order = 3)]
		public List<CardData> Column4 = new List<CardData>();
		
		[DataMember(Name = "column5", Order = 4)]
		public List<CardData> Column5 = new List<CardData>();
		
		[DataMember(Name = "column6", Order = 5)]
		public List<CardData> Column6 = new List<CardData>();
		
		[DataMember(Name = "column7", Order = 6)]
		public List<CardData> Column7 = new List<CardData>();
	}
	
	[DataContract]
	public class HandCards
	{
		[DataMember(Name = "hand1", Order = 0)]
		public List<CardData> Hand1 = new List<CardData>();
		
		[DataMember(Name = "hand2", Order = 1)]
		public List<CardData> Hand2 = new List<CardData>();
		
		[DataMember(Name = "hand3", Order = 2)]
		public List<CardData> Hand3 = new List<CardData>();
	}
	
	[DataContract]
	public class FoundationCards
	{
		[DataMember(Name = "foundation1", Order = 0)]
		public List<CardData> Foundation1 = new List<CardData>();
		
		[DataMember(Name = "foundation2", Order = 1)]
		public List<CardData> Foundation2 = new List<CardData>();
		
		[DataMember(Name = "foundation3", Order = 2)]
		public List<CardData> Foundation3 = new List<CardData>();
		
		[DataMember(Name = "foundation4", Order = 3)]
		public List<CardData> Foundation4 = new List<CardData>();
	}
}
