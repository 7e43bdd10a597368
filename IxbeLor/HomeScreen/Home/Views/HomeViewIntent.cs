/*
 * Decides whether a new home tab intent differs from the current one by comparing the tournament
 * lists position by position on a fixed set of fields.
 */
using System.Collections.Generic;
using System.Linq;
using IxbeLor.Core.Data;
using IxbeLor.HomeScreen.Home.Data;
using IxbeLor.HomeScreen.Naviagtion;

namespace IxbeLor.HomeScreen.Home.Views
{
    public class HomeViewIntent : BaseTabViewIntent
    {
        public List<TournamentItemViewModel> TournamentModels;

        public override bool IsEqual(BaseTabViewIntent viewIntent)
        {
            if (viewIntent is not HomeViewIntent other)
            {
                return false;
            }

            // check size
            if (other.TournamentModels.Count != this.TournamentModels.Count)
            {
                return false;
            }

            // Unequal if the template id, name, prize pool, players, blocked flag, header URL,
            // remaining replay entries or sale data differ at any index. The same models in a
            // different order also count as different, and changes to fields not listed here are
            // ignored.
            return !other.TournamentModels.Where((t, i) =>
                     t.TournamentTemplateId != this.TournamentModels[i].TournamentTemplateId
                       || t.TournamentName != this.TournamentModels[i].TournamentName
                       || t.PrizePoolAmount != this.TournamentModels[i].PrizePoolAmount
                       || t.PlayersAmount != this.TournamentModels[i].PlayersAmount
                       || t.IsBlocked != this.TournamentModels[i].IsBlocked
                       || t.SpecialHeaderImageURL != this.TournamentModels[i].SpecialHeaderImageURL
                       || t.Replay?.RemainingEntries != this.TournamentModels[i].Replay?.RemainingEntries
                       || t.IsSaleAvailable != this.TournamentModels[i].IsSaleAvailable
                       || !t.IsEqualSaleFees(this.TournamentModels[i].SaleEntryFees))
                .Any();
        }
    }
}
