/*
 * Exposes a single read-only int, CyclesSinceBase, as a cycle count.
 */
namespace IxbeLor.Core.Timing
{
    public interface ICyclicTimer
    {
        public int CyclesSinceBase { get; }
    }
}
