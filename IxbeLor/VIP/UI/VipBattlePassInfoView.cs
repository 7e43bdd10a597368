/*
 * Shows an info panel with the player's name, avatar and VIP battle pass progress, and hides
 * itself when either button is pressed. Init fills the bar and the name at once and loads the
 * avatar in the background. The buttons get their listeners only after the open animation has
 * finished.
 */
using System.Threading.Tasks;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Managers;
using IxbeLor.VIP.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.VIP.UI
{
    public class VipBattlePassInfoView: MonoBehaviour
    {
        private const string OpenAnimationName = "VipBattlePassInfoOpen";
        
        
        [SerializeField] 
        private VipBattlePassProgressBar progressBar;
        [SerializeField] 
        private TextMeshProUGUI progressText;
        [SerializeField] 
        private TextMeshProUGUI userNameText;
        
        [SerializeField] 
        private Image userAvatarImage;
        [SerializeField] 
        private Button closeButton;
        [SerializeField] 
        private Button continueButton;
        [SerializeField] 
        private Animation animation;
        
        
        /// <summary>
        /// This is async void, and listeners are added only after the open animation completes, so
        /// taps during the animation do nothing.
        /// </summary>
        private async void OnEnable()
        {
            await animation.PlayAsync(OpenAnimationName);
            closeButton.onClick.AddListener(OnCloseClicked);
            continueButton.onClick.AddListener(OnContinueClicked);
        }

        private void OnDisable()
        {
            closeButton.onClick.RemoveListener(OnCloseClicked);
            continueButton.onClick.RemoveListener(OnContinueClicked);
        }
        
        /// <summary>
        /// The total passed to SetMetaGameNumber is the PassProgress count, which decides whether
        /// the bar shows the last-game box.
        /// </summary>
        public void Init(VipBattlePassUserProgressData data, System.Threading.CancellationToken cancellationToken)
        {
            SetupAvatar().FireAndForget();
            
            progressBar.SetMetaGameNumber(data.GameNumber, data.PassProgress.Count);
            progressBar.SetProgress(data);
            
            userNameText.text = LazySingleton<User.Managers.UserManager>.Instance.UserData.UserName ;
        }

        /// <summary>
        /// Loading is tied to AppCloseCT. Cancellation is swallowed, and a null result leaves the
        /// existing sprite in place.
        /// </summary>
        private async Task SetupAvatar()
        {
            try
            {
                var avatar = await LazySingleton<Content.AvatarAssetsProvider>.Instance.GetUserAvatarAsync
                (
                    LazySingleton<User.Managers.UserManager>.Instance.UserData.Avatar,
                    LazySingleton<User.Managers.UserManager>.Instance.UserData.AvatarId,
                    GameServiceManager.Instance.AppCloseCT
                );
                if (avatar != null)
                {
                    userAvatarImage.sprite = avatar;
                }
            }
            catch (System.OperationCanceledException)
            {
                
            }
        }
        
        private void OnContinueClicked()
        {
            Close();
        }
        
        private void OnCloseClicked()
        {
            Close();
        }
        
        /// <summary>
        /// Both buttons close the panel by deactivating it, which also runs OnDisable and removes
        /// the listeners.
        /// </summary>
        private void Close()
        {
            gameObject.SetActive(false);
        }
    }
}
