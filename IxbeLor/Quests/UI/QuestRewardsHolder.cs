/*
 * Collects the rewards earned during a quest animation into a row of reward views. AddReward adds
 * value to a reward type already shown. For a new type, it takes the matching view, places it in
 * the next container, records it in an alternating order and slides the row with a coroutine.
 * RevealNextReward later animates a reward, picked by index from that order, to the destination.
 * ResetState clears the received rewards, moves the row back to x = 0 and returns every view to
 * the pool between runs.
 */
using System;
using UnityEngine;
using System.Linq;
using System.Threading;
using System.Collections;
using System.Threading.Tasks;
using System.Collections.Generic;
using IxbeLor.Core.Extensions;
using IxbeLor.Tournaments.Data;

namespace IxbeLor.Quests.UI
{
	public class QuestRewardsHolder : MonoBehaviour
	{
		[SerializeField] private RectTransform rectT;
		[SerializeField] [Range(0f,1f)] private float newRewardAnimation = 0.5f;
		[SerializeField] private List<QuestReward> rewards = new(3);
		[SerializeField] private List<RectTransform> rewardContainers = new(3);
		[SerializeField] private Transform rewardsPool;
		[SerializeField] private RectTransform rewardsDestination;
		/// <summary>
		/// Holds one view per reward type; whether the key is present decides if a reward counts as
		/// new.
		/// </summary>
		private Dictionary<RewardType, QuestReward> _receivedRewards = new();
		/// <summary>
		/// An odd count inserts at the front and an even count appends: adding A, then B, then C
		/// gives C, A, B.
		/// </summary>
		private List<QuestReward> _orderedForAnimation = new();
		public IReadOnlyList<QuestReward> OrderedForAnimation => _orderedForAnimation;
		private Coroutine _positionCoroutine;
	
		private void OnDisable()
		{
			this.SafeStopCoroutine(ref _positionCoroutine);
		}
	
		public void ResetState()
		{
			rectT.anchoredPosition = new Vector2(0f, rectT.anchoredPosition.y);
			_receivedRewards = new Dictionary<RewardType, QuestReward>();
			_orderedForAnimation = new List<QuestReward>();
			foreach (var reward in rewards)
			{
				reward.ReturnToPool(rewardsPool);
			}
		}
	
		/// <summary>
		/// Reveal next latest reward during animation.
		/// </summary>
		public async Task<RewardType> RevealNextReward(int index, CancellationToken ct)
		{
			var reward = _orderedForAnimation[index];
			await reward.AnimateToScreenObject(rewardsDestination, ct);
			return reward.RewardType;
		}
	
		public async Task AddReward(RewardType rewardType, decimal valueToAdd, CancellationToken ct)
		{
			//Temp fix to not add bonuses ever
			if(rewardType == RewardType.BonusCash) rewardType = RewardType.Cash;
			if (_receivedRewards.TryGetValue(rewardType, out var reward))
			{
				await reward.AddValue(valueToAdd, ct);
			}
			else
			{
				await AddNewReward(rewardType, valueToAdd, ct);
			}
		}
		
		private async Task AddNewReward(RewardType rewardType, decimal valueToAdd, CancellationToken ct)
		{
			ct.ThrowIfCancellationRequested();
			// First throws if no configured view has this reward type.
			var reward = rewards.First(r => r.RewardType == rewardType);
			_receivedRewards.Add(rewardType, reward);
			if (_receivedRewards.Count % 2 == 0)
			{
				_orderedForAnimation.Add(reward);
			}
			else
			{
				_orderedForAnimation.Insert(0, reward);
			}

			// The n-th new type takes the n-th container, so more distinct types than containers
			// throws on the index.
			reward.ResetState(rewardContainers[_receivedRewards.Count - 1]);
			
			// The slide runs as a coroutine that is not awaited, so it plays while the value
			// animation below is awaited.
			this.SafeStartCoroutine(AnimatePosition(newRewardAnimation, t =>
			{
				reward.AnimateScale(t);
			}), ref _positionCoroutine);
		
			await reward.AddValue(valueToAdd, ct);
		}
		
		private IEnumerator AnimatePosition(float time, Action<float> onHalfTime)
		{
			var startPos = rectT.anchoredPosition;
			// An even count moves the row to x = -140 and an odd count moves it back to 0; with
			// two rewards the row shifts left by 140.
			var targetPos = new Vector2(_receivedRewards.Count % 2 == 0 ? -140 : 0, startPos.y);
			
			// Called once, before any movement, with the full duration as its argument.
			onHalfTime?.Invoke(time);
			
			if (startPos != targetPos)
			{
				var t = 0f;
				while (t < time)
				{
					t += Time.deltaTime;
					// Clamps t so the last frame lands exactly on the target.
					if (t > time) {
						t = time;
					}
					rectT.localPosition = Vector2.Lerp(startPos, targetPos, Mathf.InverseLerp(0f, time, t));
					yield return null;
				}
			}
			
			// Clears the handle once the slide ends, so no finished coroutine is left recorded.
			_positionCoroutine = null;
		}
	}
}
