/*
 * Controls the lucky man figure. Initialize toggles its suggestion bubble, SetStartState plays the
 * start clip, and PlayIdleAnimation loops the idle clip.
 */
using UnityEngine;

namespace IxbeLor.LevelUpBonus.UI
{
    public class LuckyManItem : MonoBehaviour
    {
        private const string LuckyManStartState = "LuckyManStartState";
        private const string LuckyManIdle = "LuckyManIdle";
        
        [SerializeField] private GameObject suggestionBubbleObject;
        [SerializeField] private Animation luckyManAnimation;
        
        public void Initialize(bool isNeedToShowSuggestion)
        {
            suggestionBubbleObject.SetActive(isNeedToShowSuggestion);
        }
        
        public void SetStartState()
        {
            // The wrap mode is set before Play so the start clip plays once; PlayIdleAnimation
            // switches it to Loop, so the two calls leave different modes behind.
            luckyManAnimation.wrapMode = WrapMode.Once;
            luckyManAnimation.Play(LuckyManStartState);
        }
        
        public void PlayIdleAnimation()
        {
            luckyManAnimation.wrapMode = WrapMode.Loop;
            luckyManAnimation.Play(LuckyManIdle);
        }
    }
}
