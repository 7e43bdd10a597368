/*
 * Loading overlay popup whose controller, after the base Show, hands itself to the intent's OnShow
 * callback, so the caller learns which controller instance is on screen.
 */
using System;
using IxbeLor.Core.Navigation;
using IxbeLor.LoadingHUD.Views;

namespace IxbeLor.LoadingHUD.Controllers
{
    public class LoadingHUDIntent
    {
        public Action<LoadingHUDController> OnShow;
    }

    public class LoadingHUDController : NavViewController<LoadingHUDView, LoadingHUDIntent, EmptyIntent>
    {
        public override void Show(object intent)
        {
            base.Show(intent);
            Intent.OnShow?.Invoke(this);
        }
    }
}
