/*
 * Plain data holders for one battle-pass update. They carry per-bar progress entries tagged with a
 * meta-game number, start and final floating-animation states, a flag to animate straight to the
 * final state, a points count, and a TaskCompletionSource<bool> that another party can await.
 */
using System.Threading.Tasks;
using IxbeLor.Core.UI;
using IxbeLor.VIP.UI;

namespace IxbeLor.VIP.Managers
{
    public class VipBattlePassUpdateData
    {
        public System.Collections.Generic.List<VipBattlePassProgressBarUpdateData> ProgressBarUpdateDataList;
        public VipBattlePassFloatingAnimationState FloatingStartAnimation;
        public VipBattlePassFloatingAnimationState FloatingFinalAnimation;
        public bool AutoAnimateToFinalState;
        public TaskCompletionSource<bool> FloatingAnimationTcs;
        public int Points;
    }

    public class VipBattlePassProgressBarUpdateData : ProgressBarUpdateData
    {
        public int MetaGameNumber;
    }
}
