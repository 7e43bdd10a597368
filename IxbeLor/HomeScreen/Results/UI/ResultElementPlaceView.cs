/*
 * Shows a player's place as one of four badge objects plus a number text, through three Initialize
 * overloads: rank with a completed flag, user data that also hides the number and low badge during
 * an in-progress session, and rank alone without a completion flag. A rank of zero or below prints
 * "-". The text gradient comes from the caller's function, or is cleared when none is given.
 */
using IxbeLor.Tournaments.Communication;
using TMPro;
using UnityEngine;

namespace IxbeLor.HomeScreen.Results.UI
{
    public class ResultElementPlaceView : MonoBehaviour
    {
        [SerializeField] private GameObject firstPlace;
        [SerializeField] private GameObject secondPlace;
        [SerializeField] private GameObject thirdPlace;
        [SerializeField] private GameObject lowPlace;
        [SerializeField] private TextMeshProUGUI placeText;

        public void Initialize(int rank, bool tournamentCompleted, System.Func<int, bool, TMP_ColorGradient> getTextColour)
        {
            // The non-short-circuit & on two bools gives the same result as &&; a completed rank
            // of 0 or below activates no badge at all.
            firstPlace.SetActive(rank == 1 & tournamentCompleted);
            secondPlace.SetActive(rank == 2 & tournamentCompleted);
            thirdPlace.SetActive(rank == 3 & tournamentCompleted);
            // Before completion every rank, including 1 to 3, shows the low-place badge.
            lowPlace.SetActive(rank > 3 || !tournamentCompleted);
            placeText.text = rank > 0 ? rank.ToString() : "-";
            placeText.colorGradientPreset = getTextColour is null ? null : getTextColour(rank, tournamentCompleted);
        }

        public void Initialize(TournamentUser userData, bool tournamentCompleted, System.Func<int, bool, TMP_ColorGradient> getTextColour)
        {
            var rank = userData.TiedRank;
            firstPlace.SetActive(rank == 1 & tournamentCompleted);
            secondPlace.SetActive(rank == 2 & tournamentCompleted);
            thirdPlace.SetActive(rank == 3 & tournamentCompleted);
            // An in-progress session hides both the low badge and the number text, so only a medal
            // can remain, and only on completion.
            lowPlace.SetActive((rank > 3 || !tournamentCompleted) && userData.GameSessionStatus != Tournaments.Data.GameSessionStatus.InProgress);
            placeText.gameObject.SetActive(userData.GameSessionStatus != Tournaments.Data.GameSessionStatus.InProgress);
            placeText.text = rank > 0 ? rank.ToString() : "-";
            placeText.colorGradientPreset = getTextColour is null ? null : getTextColour(rank, tournamentCompleted);
        }

        public void Initialize(int rank, System.Func<int, TMP_ColorGradient> getTextColour)
        {
            firstPlace.SetActive(rank == 1);
            secondPlace.SetActive(rank == 2);
            thirdPlace.SetActive(rank == 3);
            // Without a completion flag, the medal badges follow rank alone.
            lowPlace.SetActive(rank > 3);
            placeText.text = rank > 0 ? rank.ToString() : "-";
            placeText.colorGradientPreset = getTextColour is null ? null : getTextColour(rank);
        }
    }
}
