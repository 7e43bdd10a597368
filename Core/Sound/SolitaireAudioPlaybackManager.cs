/*
 * A singleton that holds the solitaire sound effects assigned in the inspector and plays them
 * through the shared SoundManager. Most effects play as one-shots. The deal and score-sheet start
 * sounds instead play under a key given by the caller, and StopScoreSheetStart stops whatever
 * sound is under that key.
 */
using IxbeLor.Core.Common;
using IxbeLor.Core.Sound;
using UnityEngine;

namespace Core.Sound
{
    public class SolitaireAudioPlaybackManager : MonoSingleton<SolitaireAudioPlaybackManager>
    {
        /// <summary>
        /// Sound assets for each effect, assigned in the inspector on this component.
        /// </summary>
        [SerializeField]
        private IxbeLor.Core.Sound.Sound cardDrop1;
        
        [SerializeField]
        private IxbeLor.Core.Sound.Sound cardDrop2;
        
        [SerializeField]
        private IxbeLor.Core.Sound.Sound cardLift;
        
        [SerializeField]
        private IxbeLor.Core.Sound.Sound cardTap;
        
        [SerializeField]
        private IxbeLor.Core.Sound.Sound clickWrongCard;
        
        [SerializeField]
        private IxbeLor.Core.Sound.Sound dealCardsStart;
        
        [SerializeField]
        private IxbeLor.Core.Sound.Sound undo;
        
        [SerializeField]
        private IxbeLor.Core.Sound.Sound scoreSheetStart;
        
        [SerializeField]
        private IxbeLor.Core.Sound.Sound scoreSheetEnd;

        public void PlayCardDrop1()
        {
            SoundManager.Instance.PlaySoundOneShot(cardDrop1);
        }
        
        public void PlayCardDrop2()
        {
            SoundManager.Instance.PlaySoundOneShot(cardDrop2);
        }
        
        public void PlayCardLift()
        {
            SoundManager.Instance.PlaySoundOneShot(cardLift);
        }
        
        public void PlayCardTap()
        {
            SoundManager.Instance.PlaySoundOneShot(cardTap);
        }
        
        public void PlayClickWrongCard()
        {
            SoundManager.Instance.PlaySoundOneShot(clickWrongCard);
        }
        
        public void PlayUndo()
        {
            SoundManager.Instance.PlaySoundOneShot(undo);
        }
        
        public void PlayDealCardsStart(string key)
        {
            // Unlike the one-shots, this goes through PlaySound with a key, which can later be
            // passed to SoundManager.StopSound. Its last argument is false here, while the
            // score-sheet start passes true.
            SoundManager.Instance.PlaySound(dealCardsStart, key, false);
        }
        
        public void PlayScoreSheetEnd()
        {
            SoundManager.Instance.PlaySoundOneShot(scoreSheetEnd);
        }
        
        public void PlayScoreSheetStart(string key)
        {
            SoundManager.Instance.PlaySound(scoreSheetStart, key, true);
        }
        
        public void StopScoreSheetStart(string key)
        {
            // This stops by key alone, so it stops any sound registered under that key. The caller
            // must pass the same key it gave to PlayScoreSheetStart.
            SoundManager.Instance.StopSound(key);
        }
    }
}
