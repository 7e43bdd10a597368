/*
 * Wraps a score as a single SET_SCORE entry in an events map, so a score of 120 serializes as
 * events {SET_SCORE: 120}.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeLor.Core.Communication;

namespace IxbeLor.Tournaments.Communication {
	[DataContract]
	public class UpdateUserScoreRequest : BaseServerRequest {

		public UpdateUserScoreRequest(int score) {
			Events = new Dictionary<string, int>() {
				{"SET_SCORE", score}
			};
		}

    [DataMember(Name="events")]
    public Dictionary<string, int> Events { get; set; }
  }
}
