using IxbeLor.Core.Common;
using IxbeLor.Core.Data;
using Lofelt.NiceVibrations;

namespace IxbeLor.Core.Sound
{
    /// <summary>
    /// Plays haptic presets when the player has haptics on (a setting kept in <see cref="Preferences"/>).
    /// </summary>
    public class HapticManager : LazySingleton<HapticManager>
    {
        /// <summary>
        /// Keeps no state of its own. It reads and writes Preferences on every access.
        /// </summary>
        public bool HapticEnabled
        {
            get => LazySingleton<Preferences>.Instance.HapticEnabled;
            set => LazySingleton<Preferences>.Instance.HapticEnabled = value;
        }

        /// <summary>
        /// Does nothing while haptics are off. LightImpact is used when no preset is given.
        /// </summary>
        public void Haptic(HapticPatterns.PresetType presetType = HapticPatterns.PresetType.LightImpact)
        {
            if (!HapticEnabled)
            {
                return;
            }

            HapticPatterns.PlayPreset(presetType);
        }
    }
}
