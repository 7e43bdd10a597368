/*
 * Unity component that exposes a prize-amount label and a place label for one additional prize
 * row, readable and replaceable through properties.
 */
using UnityEngine;
using TMPro;

namespace IxbeLor.Tournaments.UI
{
    public class AdditionalPrizePlaceItem : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI prizeAmountText;
        [SerializeField] private TextMeshProUGUI placeText;
        public TextMeshProUGUI PrizeAmountText { get { return prizeAmountText; } set { prizeAmountText = value; } }
        public TextMeshProUGUI PlaceText { get { return placeText; } set { placeText = value; } }
    }
}
