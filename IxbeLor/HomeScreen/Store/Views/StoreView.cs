/*
 * Renders the store tab from an intent. ResetState hides every package banner, payment method icon
 * and the stamps panel. Initialize then fills the header, the payment icons for the listed types
 * and each deposit package slot, starting banner loads in the background. A banner becomes visible
 * only once a sprite is available, either a bundled default chosen by slot position or a
 * downloaded one. ConfigureStamps switches between the stamps panel and the currency info panel,
 * and the child view's info clicks surface as StampsInfoClicked.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Utils;
using IxbeLor.HomeScreen.Naviagtion;
using IxbeLor.Stamps.Communication;
using IxbeLor.Stamps.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.HomeScreen.Store.Views
{
    public class StoreView : HomeScreenTabNavView<StoreViewIntent>
    {
        /// <summary>
        /// A package banner URL equal to this picks the bundled sprite at the package's position
        /// instead of downloading.
        /// </summary>
        public const string DefaultBannerUrl = "default_banner";
        
        [SerializeField] private TextMeshProUGUI specialHeaderText;
        [SerializeField] private GameObject hideContentMask;
        [SerializeField] private GameObject payPalPaymentType;
        [SerializeField] private GameObject applePayPaymentType;
        /// <summary>
        /// Several credit card icons that are shown and hidden together.
        /// </summary>
        [SerializeField] private List<GameObject> creditCardPaymentType;
        [SerializeField] private GameObject amexPaymentType;
        [SerializeField] private GameObject currencyInfo;
        
        /// <summary>
        /// One slot per deposit package, filled by index in Initialize; the controller requires its
        /// package count to equal this list's count.
        /// </summary>
        [SerializeField] private List<DepositPackage> depositPackages;
        
        [Header("Stamps")]
        [SerializeField] private StampsView stampsView;
        [SerializeField] private GameObject stampsContent;
        
        /// <summary>
        /// Indexed by slot position, so it needs an entry for every position whose URL is the
        /// default marker.
        /// </summary>
        [Header("Res")] [SerializeField] private List<Sprite> defaultBanners;

        /// <summary>
        /// Replaced with a new source by each LoadBanner call and cancelled in OnDestroy.
        /// </summary>
        private CancellationTokenSource _cts;
        private CancellationToken _ct;

        // Properties

        public List<DepositPackage> DepositPackages => depositPackages;

        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();

            stampsView.InfoClicked += StampsInfoClicked;
        }

        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();

            stampsView.InfoClicked -= StampsInfoClicked;
        }

        public override void ResetState()
        {
            foreach (var depositPackage in depositPackages)
            {
                // Banners start hidden and are shown only after LoadBanner sets a sprite, so a
                // failed load leaves the slot without a banner.
                depositPackage.banner.gameObject.SetActive(false);
            }

            payPalPaymentType.SetActive(false);
            applePayPaymentType.SetActive(false);
            amexPaymentType.SetActive(false);
            // Currency info starts visible and stamps content hidden; ConfigureStamps swaps them.
            currencyInfo.gameObject.SetActive(true);
            stampsView.ResetView();
            stampsContent.gameObject.SetActive(false);
            
            foreach (var c in creditCardPaymentType)
            {
                c.SetActive(false);
            }
        }

        public override void Initialize()
        {
            SetSpecialHeaderText(Intent.SpecialHeaderText);

            // Only PayPal and credit card entries turn on an icon, and credit cards also bring the
            // Amex icon when allowed; any other type leaves the icons as ResetState set them.
            foreach (var paymentSystemType in Intent.AvailablePaymentSystemTypes)
            {
                switch (paymentSystemType)
                {
                    case DepositingCash.Data.DepositPaymentSystemType.PayPal:
                        SetPaypalPaymentActive();
                        break;
                    case DepositingCash.Data.DepositPaymentSystemType.CreditCard:
                        SetCreditCardsPaymentActive(Intent.IsAmexAvailable);
                        break;
                }
            }

            // Loops over the intent's packages and indexes the serialized slots with the same i,
            // relying on the controller's count check.
            for (int i = 0; i < Intent.DepositPackages.Count; i++)
            {
                var uiButton = depositPackages[i];
                var packageModel = Intent.DepositPackages[i];
                uiButton.depositAmountText.text = packageModel.DepositAmountText;
                uiButton.bonusAmountText.text = packageModel.BonusAmountText;
                // Clearing first keeps a repeated Initialize from stacking handlers on the same
                // button.
                uiButton.depositButton.onClick.RemoveAllListeners();
                uiButton.depositButton.onClick.AddListener(() => { packageModel.DepositButtonClickAction.Invoke(); });
                // Not awaited, so the mask below is removed before the banners finish loading.
                LoadBanner(uiButton.banner, packageModel.BannerImageUrl, i).FireAndForget();
            }
            
            DisableHideContentMask();
        }

        public void ConfigureStamps(ActiveUserStampsData data)
        {
            // No data, or an expired or revealed metagame, hides stamps and shows currency info;
            // any other status does the reverse.
            if (data == null || data.Status == StampMetagameStatus.Expired || data.Status == StampMetagameStatus.Revealed)
            {
                stampsView.ResetView();
                stampsContent.gameObject.SetActive(false);
                currencyInfo.gameObject.SetActive(true);
            }
            else
            {
                stampsView.Initialize(data);
                stampsContent.gameObject.SetActive(true);
                currencyInfo.gameObject.SetActive(false);
            }
        }
        
        public void SetStampsViewActive(bool isShow)
        {
            stampsView.gameObject.SetActive(isShow);
        }

        private void OnDestroy()
        {
            _cts?.Cancel();
        }

        private async Task LoadBanner(Image bannerImage, string bannerUrl, int bannerPosition)
        {
            try
            {
                _cts = new CancellationTokenSource();
                _ct = _cts.Token;
                
                Sprite bannerSprite;
                
                if (bannerUrl == DefaultBannerUrl)
                {
                    bannerSprite = defaultBanners[bannerPosition];
                }
                else
                {
                    bannerSprite = await FileLoader.Instance.DownloadSpriteAsync(bannerUrl, cancellationToken: _ct);
                }

                // A cancellation requested while the download finished still stops the sprite from
                // being applied.
                _ct.ThrowIfCancellationRequested();
                
                // A null sprite leaves the banner hidden without an error.
                if (bannerSprite != null)
                {
                    bannerImage.gameObject.SetActive(true);
                    bannerImage.sprite = bannerSprite;
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        // public

        public void SetSpecialHeaderText(string text)
        {
            specialHeaderText.text = text;
        }
        
        public void SetPaypalPaymentActive()
        {
            payPalPaymentType.SetActive(true);
        }
        
        public void SetApplePayPaymentActive()
        {
            applePayPaymentType.SetActive(true);
        }

        public void DisableHideContentMask()
        {
            hideContentMask.SetActive(false);
        }
        
        public void SetCreditCardsPaymentActive(bool amexAvailable)
        {
            foreach (var type in creditCardPaymentType)
            {
                type.SetActive(true);
            }

            if (amexAvailable)
            {
                amexPaymentType.SetActive(true);
            }
        }
        
        /// <summary>
        /// Starts with an empty handler so it can be raised without a null check.
        /// </summary>
        public event Action StampsInfoClicked = () => { };

        [Serializable]
        public class DepositPackage
        {
            /// <summary>
            /// Holds the UI references for one package slot; Initialize writes its texts, click
            /// handler and banner.
            /// </summary>
            [SerializeField] public TextMeshProUGUI depositAmountText;
            [SerializeField] public TextMeshProUGUI bonusAmountText;
            [SerializeField] public Button depositButton;
            [SerializeField] public Image banner;
        }
    }
}
