/*
 * Pairs keep-playing offer data with a tournament template id for a popup.
 */
using IxbeLor.DepositingCash.Data;

namespace IxbeLor.DepositingCash.Controllers
{
    public class KeepPlayingOfferPopupControllerIntent
    {
        public KeepPlayingOfferData KeepPlayingOfferData;
        public string TournamentTemplateId;
    }
}
