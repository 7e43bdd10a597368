/*
 * Two tooltip choices for the progression popup; NextLevelXp is the default.
 */
namespace IxbeLor.HomeScreen.Controllers
{
    public enum ProgressionMenuPopupTooltip
    {
        NextLevelXp,
        XpTooltip
    }
}
