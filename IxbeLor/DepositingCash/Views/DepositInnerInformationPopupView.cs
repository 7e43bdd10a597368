/*
 * Shows an information popup whose close and continue buttons both just call the inherited Close,
 * so it raises no events of its own.
 */
using UnityEngine;
using UnityEngine.UI;
using IxbeLor.Core.Navigation;

namespace IxbeLor.DepositingCash.Views
{
	public class DepositInnerInformationPopupView : NavView<EmptyIntent>
	{
		[SerializeField]
		private Button 					closeButton;
		[SerializeField]
		private Button 					continueButton;

		public override void SubscribeToUiEvents()
		{
			base.SubscribeToUiEvents();

			closeButton.onClick.AddListener(Close);
			continueButton.onClick.AddListener(Close);
		}

		public override void UnsubscribeFromUiEvents()
		{
			base.UnsubscribeFromUiEvents();

			closeButton.onClick.RemoveListener(Close);
			continueButton.onClick.RemoveListener(Close);
		}
	}
}
