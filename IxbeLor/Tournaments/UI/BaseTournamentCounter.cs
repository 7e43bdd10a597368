/*
 * Abstract Unity base for tournament counters: each subclass fills a count label and an entry-word
 * label from data of type T in Init.
 */
using TMPro;
using UnityEngine;

namespace IxbeLor.Tournaments.UI
{
    public abstract class BaseTournamentCounter<T> : MonoBehaviour
    {
        protected const string Entry = "Entry";
        protected const string Entries = "Entries";
        [SerializeField] protected TextMeshProUGUI counterText;
        [SerializeField] protected TextMeshProUGUI entriesText;
        public abstract void Init(T replayData);
    }
}
