/*
 * Profile tab view. It raises plain events for the controller, toggles the guest and registered
 * panels, and tracks the transaction rows it creates under the scroll content so that ResetState
 * can destroy them. The withdrawal info button and a full-area blocker button open and close a
 * tooltip locally, with no controller involved. SubscribeToUiEvents and UnsubscribeFromUiEvents
 * must be called in pairs, because they add and remove the same two listeners.
 */
using System;
using System.Collections.Generic;
using IxbeLor.HomeScreen.Naviagtion;
using IxbeLor.HomeScreen.Profile.UI;
using IxbeLor.UserWallet.Communication;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.HomeScreen.Profile.Views
{
    public class ProfileView : HomeScreenTabNavView<EmptyTabIntent>
    {
        /// <summary>
        /// Each event starts with an empty handler, so the On… methods can raise it with no null
        /// check.
        /// </summary>
        public event Action DepositClicked = () => { };
        public event Action SignInClicked = () => { };
        public event Action RegisterClicked = () => { };
        public event Action EditProfileClicked = () => { };
        public event Action WithdrawClicked = () => { };

        [SerializeField] private Image userAvatar;
        [SerializeField] private GameObject vipAvatarBorder;
        [SerializeField] private GameObject vipAvatarStars;
        [SerializeField] private TextMeshProUGUI userName;
        
        [SerializeField] private GameObject guestUserUi;
        
        [Space]
        [SerializeField] private GameObject registeredUserUi;

        [SerializeField] private TransactionElement transactionElementPrefab;
        [SerializeField] private ScrollRect scrollRect;
        
        [SerializeField] private Button withdrawalButton;
        [SerializeField] private Button withdrawalInfoButton;
        [SerializeField] private Button withdrawalInfoTooltipBlockerButton;
        [SerializeField] private GameObject withdrawalTooltip;
        
        public Sprite CurrentAvatarSprite => userAvatar.sprite;

        /// <summary>
        /// Holds every row made by AddTransactionElement until ResetState destroys them.
        /// </summary>
        private List<TransactionElement> _transactionElements = new List<TransactionElement>();
        
        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();
            
            withdrawalInfoButton.onClick.AddListener(OnWithdrawalInfoButtonClicked);
            withdrawalInfoTooltipBlockerButton.onClick.AddListener(OnWithdrawalInfoTooltipBlockerButtonClicked);
        }

        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();
            
            withdrawalInfoButton.onClick.RemoveListener(OnWithdrawalInfoButtonClicked);
            withdrawalInfoTooltipBlockerButton.onClick.RemoveListener(OnWithdrawalInfoTooltipBlockerButtonClicked);
        }
        
        /// <summary>
        /// Avatar, name and tooltip are cleared for everyone; the withdrawal button and the rows
        /// are reset only for registered users.
        /// </summary>
        public void ResetState(bool isRegistered)
        {
            userAvatar.sprite = null;
            userName.text = string.Empty;
            withdrawalTooltip.SetActive(false);

            if (!isRegistered) return;
            
            SetWithdrawalButtonInteractable(false);

            foreach (var element in _transactionElements)
            {
                Destroy(element.gameObject);
            }

            // Replaced only after every tracked row has been destroyed.
            _transactionElements = new List<TransactionElement>();
        }
        
        /// <summary>
        /// The info button is shown only while withdrawal is disabled.
        /// </summary>
        public void SetWithdrawalButtonInteractable(bool interactable)
        {
            withdrawalButton.interactable = interactable;
            withdrawalInfoButton.gameObject.SetActive(!interactable);
        }

        public void EnableCorrectUi(bool isRegistered)
        {
            guestUserUi.SetActive(!isRegistered);
            registeredUserUi.SetActive(isRegistered);
        }

        /// <summary>
        /// The row is tracked before Initialize, so ResetState still destroys it if Initialize
        /// throws.
        /// </summary>
        public void AddTransactionElement(TransactionsResponse.Transaction transaction)
        {
            var transactionElement = Instantiate(transactionElementPrefab, scrollRect.content);
            _transactionElements.Add(transactionElement);
            transactionElement.Initialize(transaction);
        }

        public void SetUserName(string userNameString)
        {
            userName.text = userNameString;
        }
        
        public void SetUserAvatar(Sprite avatarSprite)
        {
            userAvatar.sprite = avatarSprite;
        }
        
        public void SetVipState(bool isVip)
        {
            vipAvatarBorder.SetActive(isVip);
            vipAvatarStars.SetActive(isVip);
        }

        /// <summary>
        /// The blocker button appears together with the tooltip, and clicking it hides both.
        /// </summary>
        private void OnWithdrawalInfoButtonClicked()
        {
            withdrawalTooltip.SetActive(true);
            withdrawalInfoTooltipBlockerButton.gameObject.SetActive(true);
        }
        
        private void OnWithdrawalInfoTooltipBlockerButtonClicked()
        {
            withdrawalTooltip.SetActive(false);
            withdrawalInfoTooltipBlockerButton.gameObject.SetActive(false);
        }
        
        /// <summary>
        /// These public relays raise the matching events; nothing in this class calls them.
        /// </summary>
        public void OnDepositClicked()
        {
            DepositClicked();
        }
        
        public void OnSignInClicked()
        {
            SignInClicked();
        }
        
        public void OnRegisterClicked()
        {
            RegisterClicked();
        }
        
        public void OnEditProfileClicked()
        {
            EditProfileClicked.Invoke();
        }
        
        public void OnWithdrawClicked()
        {
            WithdrawClicked.Invoke();
        }
    }
}
