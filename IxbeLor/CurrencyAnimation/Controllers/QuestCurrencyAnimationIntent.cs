/*
 * Adds quest update data to the base currency animation intent, for quest reward animations.
 */
using IxbeLor.CurrencyAnimation.Data;

namespace IxbeLor.CurrencyAnimation.Controllers
{
    public class QuestCurrencyAnimationIntent : CurrencyAnimationBaseIntent
    {
        public QuestUpdateData QuestUpdateData;
    }
}
