/*
 * Carries one challenge's data, a close callback and a play callback that takes a string.
 */
using IxbeLor.Challenges.Managers;
using System;

namespace IxbeLor.Challenges.Controllers
{
    public class ChallengeControllerIntent
    {
        public DynamicChallengeData ChallengeData;
        public Action OnClose;
        public Action<string> OnPlay;

    }
}
