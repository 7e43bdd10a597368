/*
 * Input for EntryCounter; a null ReplayDto skips the replay check.
 */
using IxbeLor.Tournaments.Data;

namespace IxbeLor.Tournaments.UI
{
    public class EntryCounterData
    {
        public ReplayDto ReplayDto { get; set; }
        public int AvailableLimitGames { get; set; }
    }
}
