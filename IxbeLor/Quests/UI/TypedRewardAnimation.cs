/*
 * Pairs a reward type with its Animation and two scene roots. ResetState hides the reward and glow
 * roots and leaves the Animation untouched.
 */
using System;
using IxbeLor.Tournaments.Data;
using TMPro;
using UnityEngine;

namespace IxbeLor.Quests.UI
{
    [Serializable]
    public class TypedRewardAnimation
    {
        public RewardType RewardType => rewardType;
        public Animation Animation => animation;

        [SerializeField] private RewardType rewardType;
        [SerializeField] private Animation animation;
        [SerializeField] private GameObject rewardsRoot;
        [SerializeField] private GameObject glowRoot;

        public void ResetState()
        {
            rewardsRoot.SetActive(false);
            glowRoot.SetActive(false);
        }
    }
}
