/*
 * Wheel section colors, with None as the zero default.
 */
namespace IxbeLor.DepositingCash.Data
{
    public enum DepositWheelSectionColor
    {
        None,
        Blue,
        Purple,
        Gold
    }
}
