/*
 * Empty view for the loading overlay; it takes no intent data.
 */
using IxbeLor.Core.Navigation;

namespace IxbeLor.LoadingHUD.Views
{
    public class LoadingHUDView : NavView<EmptyIntent>
    {
    }
}
