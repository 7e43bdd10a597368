/*
 * Shows the entries counter only when games remain and no replay is open, and writes the count
 * with a singular or plural word.
 */
using IxbeLor.Tournaments.Data;
using UnityEngine;

namespace IxbeLor.Tournaments.UI
{
    public class EntryCounter : BaseTournamentCounter<EntryCounterData>
    {
        /// <summary>
        /// For example, 1 gives "1 Entry" and 3 gives "3 Entries", while 0 hides the object even
        /// though both labels are still written.
        /// </summary>
        public override void Init(EntryCounterData entryCounterData)
        {
            ReplayDto replayData = entryCounterData.ReplayDto;
            bool isOn = entryCounterData.AvailableLimitGames > 0;

            if (replayData != null)
            {
                isOn = isOn && !replayData.IsReplayAvailable;
            }

            gameObject.SetActive(isOn);
            
            counterText.text = entryCounterData.AvailableLimitGames.ToString();
            entriesText.text = entryCounterData.AvailableLimitGames > 1 ? Entries : Entry;
        }
    }
}
