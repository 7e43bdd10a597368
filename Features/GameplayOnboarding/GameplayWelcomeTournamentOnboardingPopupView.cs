/*
 * Popup view with a single play button. Each press logs an entered/welcome_tournament analytics
 * event under onboarding, with debit as the last argument, then raises PlayClicked for the
 * controller.
 */
using System;
using JetBrains.Annotations;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Navigation;
using UnityEngine;
using UnityEngine.UI;

namespace Features.GameplayOnboarding
{
	public class GameplayWelcomeTournamentOnboardingPopupView : NavView<EmptyIntent>
	{
		/// <summary>
		/// Starts with an empty delegate, so raising it needs no null check.
		/// </summary>
		public event Action PlayClicked = delegate { };

		[SerializeField] private Button playButton;

		public override void SubscribeToUiEvents()
		{
			base.SubscribeToUiEvents();
			playButton.onClick.AddListener(OnPlayClicked);
		}

		public override void UnsubscribeFromUiEvents()
		{
			base.UnsubscribeFromUiEvents();
			playButton.onClick.RemoveListener(OnPlayClicked);
		}
		
		private void OnPlayClicked()
		{
			MonoSingleton<Analytics>.Instance.LogEvent(
				"entered",
				"welcome_tournament",
				"onboarding",
				null,
				null,
				"debit"
				);
			
			
			PlayClicked();
		} 
	}
}
