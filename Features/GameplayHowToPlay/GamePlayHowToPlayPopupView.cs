/*
 * Steps the player through a fixed series of how-to-play panels, one visible at a time, and raises
 * CloseClicked when they finish or dismiss it. _currentStep indexes stepGameObjects: ResetState
 * hides every panel and rewinds to zero, Initialize shows the current panel, and each Next press
 * hides the current panel and shows the following one. The button switches from a yellow "Next" to
 * a green "Play now" on the last step.
 */
using System;
using System.Collections.Generic;
using IxbeLor.Core.Navigation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

namespace Features.GameplayHowToPlay
{
	public class GamePlayHowToPlayPopupView : NavView<EmptyIntent>
	{
		private const string NextText = "Next";
		private const string PlayNowText = "Play now";
		/// <summary>
		/// Index of the final panel; pressing Next here closes instead of advancing, and since
		/// index 3 is read, stepGameObjects needs at least four entries.
		/// </summary>
		private const int LastStepIndex = 3;
		
		public event Action CloseClicked = delegate {  };
		[SerializeField] private Button nextButton;
		[SerializeField] private TextMeshProUGUI nextButtonText;
		[SerializeField] private Image nextButtonImage;
		[SerializeField] private Button closeButton;
		[Space]
		[SerializeField] private List<GameObject> stepGameObjects;

		[Space, Header("Res")]
		[SerializeField] private Sprite yellowButton;
		[SerializeField] private Sprite greenButton;
		

		private int _currentStep;
		public override void SubscribeToUiEvents()
		{
			base.SubscribeToUiEvents();
			nextButton.onClick.AddListener(OnNextClicked);
			closeButton.onClick.AddListener(OnCloseClicked);
		}

		public override void UnsubscribeFromUiEvents()
		{
			base.UnsubscribeFromUiEvents();
			nextButton.onClick.RemoveListener(OnNextClicked);
			closeButton.onClick.RemoveListener(OnCloseClicked);
		}

		public override void ResetState()
		{
			base.ResetState();
			_currentStep = 0;
			foreach (var gameObject in stepGameObjects)
			{
				gameObject.SetActive(false);
			}

			nextButtonImage.sprite = yellowButton;
			nextButtonText.text = NextText;
		}

		public override void Initialize()
		{
			base.Initialize();
			
			stepGameObjects[_currentStep].SetActive(true);
			nextButtonImage.sprite = yellowButton;
			nextButtonText.text = NextText;
		}

		private void OnNextClicked()
		{
			// On the final step, Next acts like close and leaves the panels as they are.
			if (_currentStep == LastStepIndex)
			{
				CloseClicked();
				return;
			}
			
			stepGameObjects[_currentStep].SetActive(false);
			_currentStep++;
			stepGameObjects[_currentStep].SetActive(true);
			
			if (_currentStep == LastStepIndex)
			{
				nextButtonImage.sprite = greenButton;
				nextButtonText.text = PlayNowText;
				return;
			}
			
			nextButtonImage.sprite = yellowButton;
			nextButtonText.text = NextText;
		}

		private void OnCloseClicked()
		{
			CloseClicked();
		}
	}
}
