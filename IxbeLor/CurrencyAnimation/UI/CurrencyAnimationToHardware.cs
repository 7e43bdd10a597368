/*
 * Currency kinds for animation: Cash, Tokens, Xp and Quest, with Cash as the default.
 */
namespace IxbeLor.CurrencyAnimation.UI
{
    public enum CurrencyAnimationType
    {
        Cash,
        Tokens,
        Xp,
        Quest
    }
}
