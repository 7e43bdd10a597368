/*
 * Singleton component that holds the daily reward sound clips, assigned through serialized fields.
 * On request it plays one of them as a one-shot through the SoundManager singleton. Each public
 * method plays one clip. DailyRewardAnimatorExtensions uses PlayDayCheck and PlayDayCollect during
 * the collect and skip animations.
 */
using IxbeLor.Core.Common;
using IxbeLor.Core.Sound;
using UnityEngine;

namespace IxbeLor.DailyReward.Managers
{
    public class DailyRewardAudioPlaybackManager : MonoSingleton<DailyRewardAudioPlaybackManager>
    {
        [SerializeField] private Core.Sound.Sound dayCheck;
        [SerializeField] private Core.Sound.Sound dayCollect;
        [SerializeField] private Core.Sound.Sound popupOpen;
        [SerializeField] private Core.Sound.Sound progressionReward;
        [SerializeField] private Core.Sound.Sound progressionRewardBoxOpen;

        public void PlayDayCheck()
        {
            MonoSingleton<SoundManager>.Instance.PlaySoundOneShot(dayCheck);
        }

        public void PlayDayCollect()
        {
            MonoSingleton<SoundManager>.Instance.PlaySoundOneShot(dayCollect);
        }

        public void PlayShowDay()
        {
            MonoSingleton<SoundManager>.Instance.PlaySoundOneShot(popupOpen);
        }

        public void PlayShowProgressionReward()
        {
            MonoSingleton<SoundManager>.Instance.PlaySoundOneShot(progressionReward);
        }

        public void PlayProgressionRewardBoxOpen()
        {
            MonoSingleton<SoundManager>.Instance.PlaySoundOneShot(progressionRewardBoxOpen);
        }
    }
}
