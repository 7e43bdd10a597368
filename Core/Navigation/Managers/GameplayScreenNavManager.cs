/*
 * Gives the scene access to showing, closing and checking full screens through the NavManager
 * base. The first instance to wake becomes the static Instance.
 */
using IxbeLor.Core.Navigation;
using UnityEngine;

namespace Core.Navigation.Managers
{
    public class GameplayScreenNavManager : NavManager
    {
        public static GameplayScreenNavManager Instance { get; private set; }
        
        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
        }
        
        public void ShowScreen<T>(object intent) where T : BaseViewController
        {
            ShowViewForController<T>(intent);
        }

        public void ShowScreen<T>() where T : BaseViewController
        {
            // Passes an EmptyIntent, whereas the popup manager's parameterless ShowPopup calls the
            // base overload without an intent.
            ShowViewForController<T>(new EmptyIntent());
        }

        public void CloseScreen<T>() where T : BaseViewController
        {
            GetViewController<T>().Close();
        }

        public bool IsVisibleOnScreen<T>() where T : BaseViewController
        {
            return GetViewController<T>().IsVisibleOnScreen;
        }
    }
}
