/*
 * Gradient names with implicit values, from Gold at 0 through White at 3.
 */
namespace IxbeLor.TrophyRoyale.Data
{
    public enum TextGradientType
    {
        Gold,
        Silver,
        Bronze,
        White
    }
}
