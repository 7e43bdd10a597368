/*
 * Holds the anchors for the lucky man figure and the next-reward image at the top of the track.
 * Initialize only activates the object.
 */
using UnityEngine;

namespace IxbeLor.LevelUpBonus.UI
{
    public class LevelUpBonusTopItem : MonoBehaviour
    {
        [SerializeField] private Transform luckyManObjectRoot;
        [SerializeField] private UnityEngine.UI.Image rewardImageForNext;

        public Transform LuckyManObjectRoot => luckyManObjectRoot;
        public UnityEngine.UI.Image RewardImageForNext => rewardImageForNext;
        
        public void Initialize()
        {
            gameObject.SetActive(true);
        }
    }
}
