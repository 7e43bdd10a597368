/*
 * Base for onboarding step data, holding the unlock level, the locked and available flags, and a
 * task that completes when the icon unlock finishes.
 */
using System.Threading.Tasks;

namespace IxbeLor.User.Data
{
    public abstract class BaseOnboardingData
    {
        public abstract UserOnboardingStep CurrentStep { get; }
        
        public int Level { get; }
        public bool IsLocked { get; }
        public bool IsAvailable { get; }
        public bool ShowUnlock { get; }
        public TaskCompletionSource<bool> IconUnlockTcs { get; }
        
        public BaseOnboardingData(int level, bool isLocked, bool isAvailable, bool showUnlock = false)
        {
            Level = level;
            IsLocked = isLocked;
            IsAvailable = isAvailable;
            // Each instance gets its own task source, so waiters on one step are never released by
            // another.
            IconUnlockTcs = new TaskCompletionSource<bool>();
            // A locked step never shows the unlock. Example: isLocked true with showUnlock true
            // gives false.
            ShowUnlock = isLocked == false && showUnlock;
        }
    }
}
