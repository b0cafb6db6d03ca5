/* Stand-in for Mono.Android's Android.Transitions (the host, not rebuilt): a transition keeps the
 * targets it excludes; nothing is animated. */
using System.Collections.Generic;

namespace Android.Transitions
{
    public class Transition : Java.Lang.Object
    {
        private readonly HashSet<int> _excludedTargetIds = new HashSet<int>();

        /// <summary>
        /// Always -1 here, as nothing sets it; Android also returns -1 until SetDuration is called.
        /// </summary>
        public long Duration { get; private set; } = -1;

        public Transition ExcludeTarget(int targetId, bool exclude)
        {
            if (exclude)
            {
                _excludedTargetIds.Add(targetId);
            }
            else
            {
                _excludedTargetIds.Remove(targetId);
            }

            return this;
        }
    }

    public class Slide : Transition
    {
        public Slide()
        {
        }

        public Slide(Android.Views.GravityFlags slideEdge)
        {
            SlideEdge = slideEdge;
        }

        public Android.Views.GravityFlags SlideEdge { get; set; } = Android.Views.GravityFlags.Bottom;
    }
}
