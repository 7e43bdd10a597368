// Stand-in for the haptics plugins: Lofelt Nice Vibrations (Lofelt.NiceVibrations) and its predecessor
// MoreMountains Nice Vibrations (MoreMountains.NiceVibrations). A device that vibrates is not here:
// each preset played is recorded in HapticPatterns.PlayedPresets.
using System.Collections.Generic;

namespace Lofelt.NiceVibrations
{
    public static class HapticPatterns
    {
        public enum PresetType
        {
            Warning,
            LightImpact
        }

        /// <summary>The presets played so far (the stand-in's record, for tests).</summary>
        public static readonly List<PresetType> PlayedPresets = new();

        public static void PlayPreset(PresetType presetType)
        {
            PlayedPresets.Add(presetType);
        }
    }
}

namespace MoreMountains.NiceVibrations
{
    // Only imported by the project's files (EnteringPromoCodeController, InviteFriendsPopupView); nothing of it is used.
    public static class MMVibrationManager
    {
    }
}
