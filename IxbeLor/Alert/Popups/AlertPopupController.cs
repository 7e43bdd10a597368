/*
 * Presents an alert popup from its intent and turns the view's button events into the intent's
 * callbacks. Show stores the intent first, because building the view intent reads Intent, and then
 * copies six of its fields. Each button handler awaits CloseAsync before invoking the matching
 * callback, so callbacks run only after the popup has closed. Under the queue manager, that
 * callback is what opens the next queued alert.
 */
using System;
using IxbeLor.Core.Navigation;

namespace IxbeLor.Alert.Popups
{
  public class AlertPopupController : NavViewController<AlertPopupView, AlertPopupIntent, AlertPopupViewIntent>
  {
    protected override void SubscribeToEvents()
    {
      base.SubscribeToEvents();
      View.CloseButtonClicked += OnCloseButtonClicked;
      View.ActionButtonClicked += OnActionButtonClicked;
      View.RejectButtonClicked += OnRejectButtonClicked;
    }

    protected override void UnsubscribeFromEvents()
    {
      base.UnsubscribeFromEvents();
      View.CloseButtonClicked -= OnCloseButtonClicked;
      View.ActionButtonClicked -= OnActionButtonClicked;
      View.RejectButtonClicked -= OnRejectButtonClicked;
    }

    public override void Show(object intent)
    {
      SetControllerIntent(intent);
      ShowView(new AlertPopupViewIntent
      {
        TitleText = Intent.TitleText,
        DescriptionText = Intent.DescriptionText,
        AcceptButtonText = Intent.AcceptButtonText,
        RejectButtonText = Intent.RejectButtonText,
        EnableRejectButton = Intent.EnableRejectButton,
        EnableCloseButton = Intent.EnableCloseButton
      });
    }

    private async void OnActionButtonClicked()
    {
      await CloseAsync();
      Intent.AcceptClicked?.Invoke();
    }

    private async void OnCloseButtonClicked()
    {
      await CloseAsync();
      Intent.CloseClicked?.Invoke();
    }

    private async void OnRejectButtonClicked()
    {
      await CloseAsync();
      Intent.RejectClicked?.Invoke();
    }
  }
}
