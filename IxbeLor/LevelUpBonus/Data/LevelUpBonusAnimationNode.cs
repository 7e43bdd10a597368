/*
 * Drives one progress bar of the level-up bonus view. Initialize works out from the start and
 * final fill whether to tween at all and whether to play the glow afterwards. ShowAnimation then
 * runs those steps. ProgressSlider holds the Unity slider and glow animation: it tweens the fill
 * over a fixed duration, tells the caller that duration before starting so scrolling can run in
 * step, and starts the glow without awaiting it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.LevelUpBonus.Data
{
	[Serializable]
	public class LevelUpBonusAnimationNode
	{
		[SerializeField] private ProgressSlider progressSlider;
		private bool _animateProgress;
		private bool _animateFullProgress;
		private bool _isLastFullProgress;

		private const float MaxSliderValue = 1.0f;

		public void Initialize(float startValue, float finalValue, bool isLastFullProgress)
		{
			// Nothing is tweened if the bar does not grow. For example, start 0.5 and final 0.5
			// gives false.
			_animateProgress = finalValue > startValue;
			_animateFullProgress = _animateProgress && Mathf.Approximately(finalValue, MaxSliderValue);
			// The glow plays only when the bar grows to full and the caller marks this bar as the
			// last to fill. For example, 0.4→1.0 with isLastFullProgress true plays it, and
			// 0.4→0.9 does not.
			_isLastFullProgress = _animateFullProgress && isLastFullProgress;
			progressSlider.Initialize(startValue, finalValue);
		}

		public async Task ShowAnimation(CancellationToken ct, Action<float> startScroll)
		{
			await progressSlider.Animate(_animateProgress, _isLastFullProgress, startScroll, ct);
		}

		[Serializable]
		public class ProgressSlider
		{
			[SerializeField] private Slider slider;
			[SerializeField] private Image glow;
			[SerializeField] private Animation glowAnimation;

			private float _startValue;
			private float _finalValue;

			private const string ProgressGlowAnimation = "ProgressGlowAnimation";
			private const float ProgressAnimationTime = 0.6f;

			public void Initialize(float startValue, float finalValue)
			{
				// The glow starts hidden on every Initialize call, so a reused node begins without
				// it.
				glow.gameObject.SetActive(false);
				slider.value = startValue;
				_startValue = startValue;
				_finalValue = finalValue;
			}

			public async Task Animate(bool animateProgress, bool animateCongrats, Action<float> startScroll, CancellationToken ct)
			{
				if (animateProgress)
				{
					// The tween duration is passed to the caller before the tween starts.
					startScroll?.Invoke(ProgressAnimationTime);
					await AnimateProgress(ct);
				}
				
				if (animateCongrats)
				{
					// This is not awaited, so Animate completes once the fill tween ends.
					AnimateCongrats(ct).FireAndForget();
				}
			}

			private async Task AnimateProgress(CancellationToken ct)
			{
				// The helper's value acts as the interpolation fraction. For example, start 0.2,
				// final 0.8 and value 0.5 set the slider to 0.5.
				await TaskHelper.ProgressInTime(ProgressAnimationTime, value =>
					slider.value = _startValue + (_finalValue - _startValue) * value, true, ct);

				// The slider snaps to the exact final value, and that value becomes the new start,
				// so a later Animate does not replay the same range.
				slider.value = _startValue = _finalValue;
			}

			private async Task AnimateCongrats(CancellationToken ct)
			{
				await glowAnimation.PlayAsync(ProgressGlowAnimation);
			}
		}
	}
}
