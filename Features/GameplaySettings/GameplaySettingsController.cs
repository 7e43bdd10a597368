/*
 * Carries the player's on/off choices for sound, music and haptics as plain fields.
 */
using IxbeLor.Core.Navigation;

namespace Features.GameplaySettings
{
    public class GameplaySettingsViewIntent
    {
        public bool SoundVolumeEnabled;
        public bool MusicVolumeEnabled;
        public bool HapticEnabled;
    }
}
