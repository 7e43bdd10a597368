/*
 * Defines the data an alert popup displays and the view that renders it. Initialize writes the
 * texts and sets button visibility and the accept button sprite from the view intent. The three
 * buttons' onClick listeners are forwarded as the ActionButtonClicked, RejectButtonClicked and
 * CloseButtonClicked events. Each forward first detaches all three listeners, so one shown popup
 * reports at most one click.
 */
using System;
using IxbeLor.Core.Navigation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.Alert.Popups
{
  public class AlertPopupViewIntent
  {
    public string TitleText;
    public string DescriptionText;
    public string AcceptButtonText;
    public string RejectButtonText;
    public bool EnableRejectButton;
    public bool EnableCloseButton;
  }
  
  public class AlertPopupView : NavView<AlertPopupViewIntent>
  {
    /// <summary>
    /// Each event starts with an empty delegate, so the handlers can call Invoke without a null
    /// check even when nothing has subscribed.
    /// </summary>
    public event Action ActionButtonClicked = () => { };
    public event Action RejectButtonClicked = () => { };
    public event Action CloseButtonClicked = () => { };

    [Header("UI Text Fields")]
    [SerializeField] private TextMeshProUGUI titleText;
    [SerializeField] private TextMeshProUGUI descriptionText;
    [SerializeField] private TextMeshProUGUI acceptButtonText;
    [SerializeField] private TextMeshProUGUI rejectButtonText;
    [SerializeField] private GameObject buttonDivider;
    
    [Header("UI Buttons")]
    [SerializeField] private Button closeButton;
    [SerializeField] private Button acceptButton;
    [SerializeField] private Button rejectButton;
    [SerializeField] private Image acceptButtonImage;
    
    [Header("Button assets")]
    [SerializeField] private Sprite greenButtonsSprite;
    [SerializeField] private Sprite yellowButtonsSprite;

    public override void SubscribeToUiEvents()
    {
      base.SubscribeToUiEvents();
      acceptButton.onClick.AddListener(OnActionButtonClicked);
      rejectButton.onClick.AddListener(OnRejectButtonClicked);
      closeButton.onClick.AddListener(OnCloseButtonClicked);
    }

    public override void UnsubscribeFromUiEvents()
    {
      base.UnsubscribeFromUiEvents();
      acceptButton.onClick.RemoveListener(OnActionButtonClicked);
      rejectButton.onClick.RemoveListener(OnRejectButtonClicked);
      closeButton.onClick.RemoveListener(OnCloseButtonClicked);
    }

    public override void Initialize()
    {
      // The accept button uses the green sprite when a reject button sits beside it and the yellow
      // one when it stands alone. For example, EnableRejectButton false gives a yellow accept
      // button and hides the reject button and the divider.
      acceptButtonImage.sprite = Intent.EnableRejectButton ? greenButtonsSprite : yellowButtonsSprite;
      titleText.text = Intent.TitleText;
      descriptionText.text = Intent.DescriptionText;
      acceptButtonText.text = Intent.AcceptButtonText;
      rejectButtonText.text = Intent.RejectButtonText;
      rejectButton.gameObject.SetActive(Intent.EnableRejectButton);
      buttonDivider.SetActive(Intent.EnableRejectButton);
      closeButton.gameObject.SetActive(Intent.EnableCloseButton);
    }

    private void OnActionButtonClicked()
    {
      // Removing all three listeners before raising the event means a second tap on any button
      // while the popup closes is ignored. Without it, the controller could run CloseAsync and a
      // callback twice.
      acceptButton.onClick.RemoveListener(OnActionButtonClicked);
      rejectButton.onClick.RemoveListener(OnRejectButtonClicked);
      closeButton.onClick.RemoveListener(OnCloseButtonClicked);
      ActionButtonClicked.Invoke();
    }

    private void OnCloseButtonClicked()
    {
      acceptButton.onClick.RemoveListener(OnActionButtonClicked);
      rejectButton.onClick.RemoveListener(OnRejectButtonClicked);
      closeButton.onClick.RemoveListener(OnCloseButtonClicked);
      CloseButtonClicked.Invoke();
    }

    private void OnRejectButtonClicked()
    {
      acceptButton.onClick.RemoveListener(OnActionButtonClicked);
      rejectButton.onClick.RemoveListener(OnRejectButtonClicked);
      closeButton.onClick.RemoveListener(OnCloseButtonClicked);
      RejectButtonClicked.Invoke();
    }
  }
}
