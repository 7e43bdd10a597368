/*
 * Screen navigation manager with a static instance that shows a screen controller by type, with an
 * intent or an EmptyIntent, and closes one by type.
 */
using UnityEngine;

namespace IxbeLor.Core.Navigation
{
    public class ScreenNavManager : NavManager
    {
        public static ScreenNavManager Instance { get; private set; }
        
        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
        }
        
        // Base methods
        public void ShowScreen<T>(object intent) where T : BaseViewController
        {
            ShowViewForController<T>(intent);
        }

        public void ShowScreen<T>() where T : BaseViewController
        {
            // Controllers whose intent type is not EmptyIntent throw when shown this way.
            ShowViewForController<T>(new EmptyIntent());
        }

        public void CloseScreen<T>() where T : BaseViewController
        {
            GetViewController<T>().Close();
        }
   
    }
}
