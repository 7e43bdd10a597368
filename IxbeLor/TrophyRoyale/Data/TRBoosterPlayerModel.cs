/*
 * Flattens a results participant into a player row for the booster view, keeping rank, score,
 * avatar data, user name and a self flag.
 */
using IxbeLor.TrophyRoyale.Communication;

namespace IxbeLor.TrophyRoyale.Data
{
    public class TRBoosterPlayerModel
    {
        public string Avatar { get; set; }
        public string AvatarId { get; set; }
        public string Name { get; set; }
        public int Rank { get; set; }
        public int Score { get; set; }
        public bool IsSelf { get; set; }
    
        /// <summary>
        /// data.User is dereferenced here, so the participant must have user data; Name takes
        /// UserName, not first or last name.
        /// </summary>
        public TRBoosterPlayerModel(TrophyRoyaleResultsResponse.TrophyRoyaleParticipantData data, bool isSelf)
        {
            Rank = data.Rank;
            Score = data.Score;
            Avatar = data.User.Avatar;
            AvatarId = data.User.AvatarId;
            Name = data.User.UserName;
            IsSelf = isSelf;
        }
    }
}
