/*
 * Coordinates the level-up bonus for the player. Init creates the request service and subscribes
 * to progression updates, and Clear undoes both. During preload the current bonus is fetched once,
 * cached and used by the startup floating item and startup popup. Every status change goes to
 * listeners through OnLevelUpBonusDataUpdated. The popup flow stores in Preferences which node
 * index and level were last shown, compares them with fresh server progress to decide whether to
 * show the popup, then builds per-node fill values for the animation. A level-up from progression
 * marks progress as new until the popup flow clears that mark.
 */
using IxbeLor.LevelUpBonus.Communication;
using IxbeLor.LevelUpBonus.Controllers;
using IxbeLor.Core.Common;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Data;
using IxbeLor.Core.Navigation;
using IxbeLor.Managers;
using IxbeLor.Progression.Communication;
using IxbeLor.Progression.Managers;
using IxbeLor.User.Data;
using IxbeLor.User.Managers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace IxbeLor.LevelUpBonus.Managers
{
	public class LevelUpBonusManager : PreloadableSingleton<LevelUpBonusManager>
	{
		private LevelUpBonusResponse.LevelUpBonusData _levelUpBonusPreloadedData;

		/// <summary>
		/// Available once the onboarding status reaches LevelUpUnlocked or any later value.
		/// </summary>
		public bool IsLevelUpBonusAvailable => LazySingleton<UserOnboardingManager>.Instance.UserOnboardingStatus >= UserOnboardingStatus.LevelUpUnlocked;

		public string LevelUpId
		{
			get => LazySingleton<Preferences>.Instance.LevelUpBonusId;
			private set
			{
				// A different bonus id starts a new cycle, so the stored shown-node count and
				// shown level go back to 0. Without this, the old counts would hide the new
				// cycle's popup.
				if (LazySingleton<Preferences>.Instance.LevelUpBonusId != value)
				{
					LazySingleton<Preferences>.Instance.CompletedLevelUpBonuses = 0;
					LazySingleton<Preferences>.Instance.LastLevelUpBonusDisplayedLevel = 0;
				}

				LazySingleton<Preferences>.Instance.LevelUpBonusId = value;
			}
		}

		private LevelUpBonusService _service;

		/// <summary>
		/// A level-up sets this to true, and it stays true until the popup flow or Clear resets it.
		/// Each status event carries its current value.
		/// </summary>
		private bool _isNewProgress = false;

		public event Action<LevelUpBonusStatus> OnLevelUpBonusDataUpdated = _ => { };

		/// <summary>
		/// This must run before any request, because _service stays null until then.
		/// </summary>
		public void Init(CancellationToken cancellationToken)
		{
			_service = new LevelUpBonusService(cancellationToken);
			LazySingleton<ProgressionManager>.Instance.UserProgressionUpdated += OnUserProgressionUpdated;
		}

		private async Task<ServerResponseMessage<LevelUpBonusResponse>> GetLevelUpBonusData()
		{
			// While the onboarding manager reports level-up available, the onboarding endpoint is
			// used.
			return await _service.GetLevelUpBonusData(
				LazySingleton<UserOnboardingManager>.Instance.IsLevelUpAvailable);
		}

		public async Task<ServerResponseMessage<LevelUpBonusResponse>> ClaimLevelUpBonusRewards()
		{
			return await _service.ClaimLevelUpBonusRewards(LevelUpId);
		}

		public void Clear()
		{
			LazySingleton<ProgressionManager>.Instance.UserProgressionUpdated -= OnUserProgressionUpdated;

			_isNewProgress = false;
			_levelUpBonusPreloadedData = default;
		}

		protected override async Task PreloadData()
		{
			await PreLoadLevelUpBonus();
		}

		private async Task PreLoadLevelUpBonus()
		{
			try
			{
				var response = await LazySingleton<LevelUpBonusManager>.Instance.GetLevelUpBonusData();
				// When the request fails or returns no data, the cached data keeps its previous
				// value, which is null after Clear.
				if (!response.InternalError.HasValue && response.Response.Data != null)
				{
					_levelUpBonusPreloadedData = response.Response.Data;
					LevelUpId = response.Response.Data.LevelUpId;
				}
			}
			catch (Exception e)
			{
				Debug.LogError(e);
			}
		}

		public async Task TryToShowLevelUpBonusFloatingOnStartup()
		{
			await WaitUntilPreloading();

			// Startup uses only the preloaded data, with no new request. A null cache raises the
			// empty, completed status.
			if (_levelUpBonusPreloadedData != null)
			{
				// We want to pass old progress status to show animation on floating (_isNewProgress default was = false)
				OnLevelUpBonusDataUpdated(new LevelUpBonusStatus(
					_levelUpBonusPreloadedData.UserProgress,
					_levelUpBonusPreloadedData.EndAt,
					_isNewProgress));
			}
			else
			{
				OnLevelUpBonusDataUpdated(new LevelUpBonusStatus());
			}
		}

		public async Task<LevelUpBonusResponse.LevelUpBonusData> UpdateLevelUpBonusStatus(
			LevelUpBonusResponse.LevelUpBonusData bonusData = null)
		{
			try
			{
				// Without data from the caller, a fresh request is made and listeners are notified
				// from its result.
				if (bonusData == null)
				{
					var response = await GetLevelUpBonusData();
					var tcs = new TaskCompletionSource<bool>();
					if (response.InternalError.HasValue)
					{
						// Both error callbacks complete the same task, so the method resumes
						// whichever one ErrorHandler calls, and then returns null.
						ErrorHandler.HandleError(response.InternalError.Value, () => tcs.SetResult(default),
							() => tcs.SetResult(default));
						await tcs.Task;
						return default;
					}

					if (response.Response.Data != null)
					{
						LevelUpId = response.Response.Data.LevelUpId;
						OnLevelUpBonusDataUpdated(new LevelUpBonusStatus(
							response.Response.Data.UserProgress,
							response.Response.Data.EndAt,
							_isNewProgress));
					}
					else
					{
						OnLevelUpBonusDataUpdated(new LevelUpBonusStatus());
					}

					return response.Response.Data;
				}

				LevelUpId = bonusData.LevelUpId;
				OnLevelUpBonusDataUpdated(new LevelUpBonusStatus(
					bonusData.UserProgress,
					bonusData.EndAt,
					_isNewProgress));
			}
			catch (Exception e)
			{
				Debug.LogError(e);
			}

			// This is reached when data was passed in or an exception was logged. In the fetch
			// path, bonusData is still null here.
			return bonusData;
		}

		public async Task<bool> TryToShowLevelUpBonusPopup(
			bool isNeedToForceShow = false,
			bool isStartUpFlow = false,
			LevelUpBonusResponse.LevelUpBonusData data = null)
		{
			try
			{
				if (IsLevelUpBonusAvailable)
				{
					var tcs = new TaskCompletionSource<bool>();
					LevelUpBonusResponse.LevelUpBonusData levelUpBonusData;
					// The startup flow never requests data. It uses the passed data, or the
					// preloaded data when none is passed.
					if (isStartUpFlow)
					{
						levelUpBonusData = data ?? _levelUpBonusPreloadedData;
					}
					else if (data == null)
					{
						var response = await GetLevelUpBonusData();

						if (response.InternalError.HasValue)
						{
							ErrorHandler.HandleError(response.InternalError.Value, () => tcs.SetResult(default),
								() => tcs.SetResult(default));
							// The error task is only ever completed with false, so this path
							// returns false.
							return await tcs.Task;
						}
						else
						{
							levelUpBonusData = response.Response.Data;
						}
					}
					else
					{
						levelUpBonusData = data;
					}

					if (levelUpBonusData == null)
					{
						OnLevelUpBonusDataUpdated(new LevelUpBonusStatus());
						return default;
					}

					if (levelUpBonusData.Rewards.Count < 2 || levelUpBonusData.UserProgress.Count < 1)
						throw new InvalidDataException($"Wrong Rewards.Count or UserProgress.Count");

					LevelUpId = levelUpBonusData.LevelUpId;
					bool isReadyToCollect =
						levelUpBonusData.UserProgress.Any(progress =>
							progress.Status == LevelUpMetagameStatus.Completed);

					bool initAsCompleted = levelUpBonusData.UserProgress.Last().Status ==
					                       LevelUpMetagameStatus.Completed;

					// This counts the nodes reached. For example, with 3 progress entries the
					// result is 2 if the last one is InProgress and 3 if the last one is
					// Completed.
					var currentNodeIndex = initAsCompleted
						? levelUpBonusData.UserProgress.Count
						: levelUpBonusData.UserProgress.Count - 1;

					// The popup is skipped when no node beyond the stored count has been reached.
					// For example, stored 2 and current 2 skip it unless forced.
					if (!isNeedToForceShow && currentNodeIndex <= LazySingleton<Preferences>.Instance.CompletedLevelUpBonuses)
					{
						return default;
					}

					if (currentNodeIndex > LazySingleton<Preferences>.Instance.CompletedLevelUpBonuses)
					{
						MonoSingleton<global::IxbeLor.Core.Analytics.Analytics>.Instance.LogEvent("completed_level_up_bonus");
					}

					// Both shown values are read before they are overwritten just below. They
					// drive the popup's animation from the previously shown state.
					var lastDisplayedNodeIndex =
						Mathf.Max(
							LazySingleton<Preferences>.Instance.CompletedLevelUpBonuses,
							default);

					var lastDisplayedLevel =
						Mathf.Max(
							LazySingleton<Preferences>.Instance.LastLevelUpBonusDisplayedLevel,
							levelUpBonusData.StartLevel);

					// The popup is now counted as seen up to this node and level, so the next
					// unforced call with the same progress returns early.
					LazySingleton<Preferences>.Instance.CompletedLevelUpBonuses = currentNodeIndex;
					LazySingleton<Preferences>.Instance.LastLevelUpBonusDisplayedLevel =
						Mathf.Max(levelUpBonusData.CurrentLevel, levelUpBonusData.StartLevel);

					if (levelUpBonusData.Rewards.Count == levelUpBonusData.UserProgress.Count)
					{
						// that mean metagame completed
						MonoSingleton<global::IxbeLor.Core.Analytics.Analytics>.Instance.LogEvent("completed", "pop_up",
							isStartUpFlow ? "landing" : "home", "level_up_bonus");
						MonoSingleton<global::IxbeLor.Core.Analytics.Analytics>.Instance.LogEvent("completed_level_up_bonus_metagame");
					}

					// The new-progress mark is cleared before the event, so this status goes out
					// with IsNewProgress false.
					tcs = new TaskCompletionSource<bool>();
					SetProgressStatus(false);
					OnLevelUpBonusDataUpdated(new LevelUpBonusStatus(
						levelUpBonusData.UserProgress,
						levelUpBonusData.EndAt,
						_isNewProgress,
						tcs)); // Create floating item

					// The popup opens only after a listener completes AnimationWaitTcs.
					await tcs.Task; // Waiting floating item will be full created

					var progressViewModels = GetViewModels(levelUpBonusData, lastDisplayedLevel);

					await PopupNavManager.Instance.ShowPopupAndWaitResultAsync<LevelUpBonusPopupController, bool>(
						new LevelUpBonusPopupControllerIntent
						{
							Rewards = levelUpBonusData.Rewards,
							ProgressViewModels = progressViewModels,
							EndDate = levelUpBonusData.EndAt,
							IsReadyToCollect = isReadyToCollect,
							PrevProgressNodeIndex = lastDisplayedNodeIndex,
							CurrentProgressNodeIndex = currentNodeIndex,
							InitAsCompleted = initAsCompleted,
							LevelUpId = levelUpBonusData.LevelUpId,
							IsStartupFlow = isStartUpFlow
						});
				}

				return default;
			}
			catch (Exception e)
			{
				Debug.LogError(e);
				return default;
			}
		}

		/// <summary>
		/// Builds one view model per reward node. Nodes with no progress entry keep zero fill and
		/// all flags false.
		/// </summary>
		private List<NodeViewModel> GetViewModels(LevelUpBonusResponse.LevelUpBonusData levelUpBonusData,
			int lastDisplayedLevel)
		{
			var progressViewModels = new List<NodeViewModel>(levelUpBonusData.Rewards.Count);

			for (int index = 0; index < levelUpBonusData.Rewards.Count; index++)
			{
				var progressValue = 0f;
				var lastProgressValue = 0f;

				var isComplete = default(bool);
				var isCurrent = default(bool);
				var isProgressing = default(bool);

				if (index < levelUpBonusData.UserProgress.Count)
				{
					var progress = levelUpBonusData.UserProgress[index];

					isComplete = progress.Status == LevelUpMetagameStatus.Revealed;
					isCurrent = progress.Status == LevelUpMetagameStatus.InProgress;

					int GetPrevLevel(LevelUpBonusResponse.LevelUpDataModel item) => index > default(int) ? levelUpBonusData.UserProgress[index - 1].NextLevel : levelUpBonusData.StartLevel;
					var prevLevel = GetPrevLevel(progress);
					var currLevel = progress.NextLevel;
					var diff = currLevel - prevLevel;
					// The last shown level is clamped into the node's range [prevLevel,
					// currLevel].
					var lastProgress = (lastDisplayedLevel > currLevel) ? currLevel : (lastDisplayedLevel < prevLevel) ? prevLevel : lastDisplayedLevel;
					var prevDiff = lastProgress - prevLevel;
					var progressCurrLevel =
						progress.Status == LevelUpMetagameStatus.InProgress
							? levelUpBonusData.CurrentLevel - prevLevel
							: diff;

					// Both fills are fractions of the node's span. For example, StartLevel 10,
					// NextLevel 15 and last shown 12 give a previous fill of 0.4. A node that is
					// not InProgress gets a fill of 1, and an InProgress node with CurrentLevel 17
					// in 15→20 gets 0.4.
					lastProgressValue = (float) prevDiff / diff;
					progressValue = (float) progressCurrLevel / diff;

					var nextValue = index < levelUpBonusData.UserProgress.Count - 1
						? levelUpBonusData.UserProgress[index + 1]
						: default;

					// The node counts as progressing if it is the last progress entry or the next
					// entry is InProgress.
					isProgressing = (index == levelUpBonusData.UserProgress.Count - 1) ||
					                index < levelUpBonusData.UserProgress.Count - 1 && nextValue is {
						                Status: LevelUpMetagameStatus.InProgress
					                };
				}

				progressViewModels.Add(new NodeViewModel(lastProgressValue, progressValue, isComplete, isCurrent,
					isProgressing));
			}

			return progressViewModels;
		}

		private void OnUserProgressionUpdated(bool valuesUpdated,
			bool levelUp,
			UserProgressionResponse.UserProgression progression,
			bool isUserProgressionWasCached)
		{
			// ReSharper disable once InvertIf
			if ((levelUp || _isNewProgress))
			{
				SetProgressStatus(true);
			}
		}

		public void SetProgressStatus(bool isNewProgress)
		{
			_isNewProgress = isNewProgress;
		}

		/// <summary>
		/// This is the payload of OnLevelUpBonusDataUpdated. It holds the progress list as passed,
		/// plus counts derived from it when it is built.
		/// </summary>
		public class LevelUpBonusStatus
		{
			public IReadOnlyList<LevelUpBonusResponse.LevelUpDataModel> UserProgress { get; }

			public DateTime EndDate { get; }

			public bool IsCompleted { get; }

			public int PendingRewardsCount { get; }

			public bool IsNewProgress { get; }

			public TaskCompletionSource<bool> AnimationWaitTcs { get; }

			public LevelUpBonusStatus(List<LevelUpBonusResponse.LevelUpDataModel> progress, DateTime endDate, bool isNewProgress, TaskCompletionSource<bool> animationWaitTcs = null)
			{
				UserProgress = progress;
				EndDate = endDate;
				AnimationWaitTcs = animationWaitTcs;
				// An empty progress list counts as completed. A null list throws here.
				IsCompleted = progress.All(p => p.Status == LevelUpMetagameStatus.Revealed);
				// Completed entries are the ones the popup treats as ready to collect.
				PendingRewardsCount = progress.Count(p => p.Status == LevelUpMetagameStatus.Completed);
				IsNewProgress = isNewProgress;
			}
			
			/// <summary>
			/// This is the no-bonus status: completed, with no progress, a zero pending count and
			/// no wait task.
			/// </summary>
			public LevelUpBonusStatus() => IsCompleted = true;
		}
	}
}
