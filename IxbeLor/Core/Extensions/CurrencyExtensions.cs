using System;
using IxbeLor.UserWallet.Data;
using IxbeLor.Tournaments.Data;

namespace IxbeLor.Core.Extensions
{
    public static class CurrencyExtensions
    {
        /// <summary>
        /// Nothing gives "Free" with no icon and Ad gives icon plus "Free". Unknown types give ""
        /// even when an icon is asked for.
        /// </summary>
        public static string GetHumanizedBalanceAmountText(this CurrencyType currencyType, decimal amount, bool isIconNeed = true, float iconSize = 0)
        {
            string text;
            var balanceIconString = GetBalanceIcon(currencyType, iconSize);
            switch (currencyType)
            {
                case CurrencyType.Nothing:
                    text = "Free";
                    break;
                case CurrencyType.Ad:
                    text = (isIconNeed ? balanceIconString : "") + "Free";
                    break;
                case CurrencyType.Cash:
                case CurrencyType.BonusCash:
                    // Cash: 1,500,000 gives "$1.5M", 12,345 gives "$12.3K", and 1234.567 gives
                    // "$1234.57".
                    text = amount >= 1000000M
                        ? $"{(isIconNeed ? balanceIconString : "")}${decimal.ToDouble(amount / 1000000M):0.#}M"
                        : amount >= 10000M
                            ? $"{(isIconNeed ? balanceIconString : "")}${decimal.ToDouble(amount / 1000M):0.#}K"
                            : $"{(isIconNeed ? balanceIconString : "")}${decimal.ToDouble(amount):0.##}";
                    break;
                case CurrencyType.VirtualCurrency:
                    // Whole millions, truncated, from ten million up: 12,900,000 gives "12M".
                    // Below that the fraction is truncated: 9,999,999.9 gives "9999999".
                    text = amount >= 10000000M
                        ? $"{(isIconNeed ? balanceIconString : "")}{decimal.ToInt64(amount / 1000000M)}M"
                        : $"{(isIconNeed ? balanceIconString : "")}{decimal.ToInt32(amount)}";
                    break;
                default:
                    return "";
            }
            
            // Comma-decimal cultures would print "1,5M". This also normalizes the icon's size
            // value, which is formatted the same way.
            return text.Replace(",", ".");
        }
        
        public static string GetHumanizedBalanceAmountText(this RewardType rewardType, decimal amount, bool isIconNeed = true, float iconSize = 0, bool plusForExp = true)
        {
            string text;
            var balanceIconString = GetBalanceIcon(rewardType, iconSize);
            switch (rewardType)
            {
                case RewardType.Cash:
                case RewardType.BonusCash:
                    text = amount >= 1000000M
                        ? $"{(isIconNeed ? balanceIconString : "")}${decimal.ToDouble(amount / 1000000M):0.#}M"
                        : amount >= 10000M
                            ? $"{(isIconNeed ? balanceIconString : "")}${decimal.ToDouble(amount / 1000M):0.#}K"
                            : $"{(isIconNeed ? balanceIconString : "")}${decimal.ToDouble(amount):0.##}";
                    break;
                case RewardType.VirtualCurrency:
                    text = amount >= 10000000M
                        ? $"{(isIconNeed ? balanceIconString : "")}{decimal.ToInt64(amount / 1000000M)}M"
                        : $"{(isIconNeed ? balanceIconString : "")}{decimal.ToInt32(amount)}";
                    break;
                case RewardType.Xp:
                    // The "+" appears only when the icon is shown and plusForExp is set. Amount 15
                    // gives "+15%" after the icon.
                    text = $"{(isIconNeed ? balanceIconString : "")}{(isIconNeed && plusForExp ? "+" : "")}{decimal.ToInt32(amount)}%";
                    break;
                default:
                    return "";
            }
            
            return text.Replace(",", ".");
        }
        
        /// <summary>
        /// Returns TextMeshPro-style sprite tags. When iconSize is above 0 the result is wrapped in
        /// a size tag, even for Nothing, whose tag stays empty.
        /// </summary>
        public static string GetBalanceIcon(this CurrencyType currencyType, float iconSize = 0)
        {
            string text = "";
            switch (currencyType)
            {
                case CurrencyType.Ad:
                    text = "<sprite=3>";
                    break;
                case CurrencyType.Cash:
                case CurrencyType.BonusCash:
                    text = "<sprite=1>";
                    break;
                case CurrencyType.VirtualCurrency:
                    text = "<sprite=0>";
                    break;
                case CurrencyType.Nothing:
                    break;
            }

            return iconSize > 0 ? $@"<size={iconSize}>{text}</size>" : text;
        }

        public static string GetBalanceIcon(this RewardType rewardType, float iconSize = 0)
        {
            string text = "";
            switch (rewardType)
            {
                case RewardType.Xp:
                    text = "<sprite=2>";
                    break;
                case RewardType.Cash:
                case RewardType.BonusCash:
                    text = "<sprite=1>";
                    break;
                case RewardType.VirtualCurrency:
                    text = "<sprite=0>";
                    break;
                case RewardType.Nothing:
                    break;
            }

            return iconSize > 0 ? $@"<size={iconSize}>{text}</size>" : text;
        }
    }
}
