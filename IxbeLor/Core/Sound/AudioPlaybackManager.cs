/*
 * Gives the UI one place to trigger its popup and reward sounds. Each public method hands one
 * serialized Sound, a clip plus mixer group, to the SoundManager singleton. The popup and win
 * sounds go through PlaySoundOneShot. The three collect sounds go through PlaySound with a key
 * supplied by the caller.
 */
using IxbeLor.Core.Common;
using UnityEngine;

namespace IxbeLor.Core.Sound
{
    /// <summary>
    /// The SDK's UI sounds, played on the <see cref="SoundManager"/>.
    /// </summary>
    public class AudioPlaybackManager : MonoSingleton<AudioPlaybackManager>
    {
        /// <summary>
        /// Each field starts as an empty Sound, so it exists before the inspector assigns a clip
        /// and mixer group to it.
        /// </summary>
        [SerializeField] private Sound clickToOpenPopup = new Sound();

        [Header("Rewards")]
        [SerializeField] private Sound xpWin = new Sound();
        [SerializeField] private Sound cashWin = new Sound();
        [SerializeField] private Sound tokenWin = new Sound();
        [SerializeField] private Sound xpCollect = new Sound();
        [SerializeField] private Sound cashCollect = new Sound();
        [SerializeField] private Sound tokenCollect = new Sound();

        public void PlayClickToOpenPopup()
        {
            MonoSingleton<SoundManager>.Instance.PlaySoundOneShot(clickToOpenPopup);
        }

        public void PlayXpWin()
        {
            MonoSingleton<SoundManager>.Instance.PlaySoundOneShot(xpWin);
        }

        public void PlayCashWin()
        {
            MonoSingleton<SoundManager>.Instance.PlaySoundOneShot(cashWin);
        }

        public void PlayTokenWin()
        {
            MonoSingleton<SoundManager>.Instance.PlaySoundOneShot(tokenWin);
        }

        /// <summary>
        /// The key is passed unchanged to SoundManager.PlaySound, which decides what it selects.
        /// </summary>
        public void PlayXpCollect(string key)
        {
            MonoSingleton<SoundManager>.Instance.PlaySound(xpCollect, key);
        }

        public void PlayCashCollect(string key)
        {
            MonoSingleton<SoundManager>.Instance.PlaySound(cashCollect, key);
        }

        public void PlayTokenCollect(string key)
        {
            MonoSingleton<SoundManager>.Instance.PlaySound(tokenCollect, key);
        }
    }
}
