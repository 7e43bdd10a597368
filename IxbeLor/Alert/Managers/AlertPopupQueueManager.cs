/*
 * Shows alert popups one at a time: callers enqueue intents, and the next intent is dequeued only
 * when no popup is current. Each dequeued intent is copied into a wrapper whose close, accept and
 * reject callbacks first free the current slot and show the next queued popup, then run the
 * caller's original callback.
 */
using System.Collections.Generic;
using IxbeLor.Alert.Popups;
using IxbeLor.Core.Common;
using IxbeLor.Core.Navigation;

namespace IxbeLor.Alert.Managers
{
  public class AlertPopupQueueManager : LazySingleton<AlertPopupQueueManager>
  {
    private readonly Queue<AlertPopupIntent> _alertIntentsQueue = new Queue<AlertPopupIntent>();
    private AlertPopupIntent _currentIntent;
    
    public void Show<TI>(TI intent) where TI : AlertPopupIntent
    {
      _alertIntentsQueue.Enqueue(intent);
      ShowNext();
    }

    private void ShowNext()
    {
      // A non-null current intent means a popup is still open, so new intents wait in the queue.
      if (_alertIntentsQueue.Count == 0 || _currentIntent != null) return;
      _currentIntent = _alertIntentsQueue.Dequeue();
      var newIntent = AlertPopupQueueIntent(_currentIntent);
      PopupNavManager.Instance.ShowPopup<AlertPopupController>(newIntent);
    }

    private AlertPopupIntent AlertPopupQueueIntent(AlertPopupIntent intent)
    {
      return new AlertPopupIntent()
      {
        TitleText = intent.TitleText,
        DescriptionText = intent.DescriptionText,
        AcceptButtonText = intent.AcceptButtonText,
        RejectButtonText = intent.RejectButtonText,
        EnableCloseButton = intent.EnableCloseButton,
        EnableRejectButton = intent.EnableRejectButton,
        CloseClicked = () =>
        {
          // The next popup is requested before the caller's callback runs, so a Show from that
          // callback waits if others are queued.
          ResetCurrentAndShowNext();
          intent.CloseClicked?.Invoke();
        },
        AcceptClicked = () =>
        {
          ResetCurrentAndShowNext();
          intent.AcceptClicked?.Invoke();
        },
        RejectClicked = () =>
        {
          ResetCurrentAndShowNext();
          intent.RejectClicked?.Invoke();
        }
      };
    }

    private void ResetCurrentAndShowNext()
    {
      _currentIntent = null;
      ShowNext();
    }
  }
}
