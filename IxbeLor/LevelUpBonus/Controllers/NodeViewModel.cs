/*
 * Read-only state for one progress node, passed through both intents to each bonus item: the
 * progress range the node animates between, whether its reward is collected, and the IsMrLuckyNode
 * and IsLastProgressNode flags.
 */
namespace IxbeLor.LevelUpBonus.Controllers
{
    public class NodeViewModel
    {
        public float StartProgress { get; }
        public float FinalProgress { get; }
        public bool IsCollected { get; }
        public bool IsMrLuckyNode { get; }
        public bool IsLastProgressNode { get; }

        public NodeViewModel(float startProgress, float finalProgress,
            bool isCollected, bool isMrLuckyNode, bool isLastProgressNode)
        {
            StartProgress = startProgress;
            FinalProgress = finalProgress;
            IsCollected = isCollected;
            IsMrLuckyNode = isMrLuckyNode;
            IsLastProgressNode = isLastProgressNode;
        }
    }
}
