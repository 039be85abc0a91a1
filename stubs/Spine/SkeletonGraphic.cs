// Stand-in for the Spine runtime's animation state (Spine.AnimationState, Spine.TrackEntry) and Spine.Unity's
// SkeletonGraphic (a Spine skeleton drawn in UI): nothing is drawn or animated; the animations set and queued per
// track are kept so they can be read back.
using System.Collections.Generic;

namespace Spine
{
    /// <summary>An animation set or queued on a track.</summary>
    public class TrackEntry
    {
        public int TrackIndex { get; internal set; }
        /// <summary>Stand-in only: the animation's name (the runtime holds an Animation object).</summary>
        public string AnimationName { get; internal set; }
        public bool Loop { get; set; }
        public float Delay { get; set; }
        /// <summary>The entry queued after this one, or null.</summary>
        public TrackEntry Next { get; internal set; }
    }

    /// <summary>
    /// The animation tracks. Time does not advance them: SetAnimation makes an entry current (dropping the queue)
    /// and AddAnimation queues one after the last (or makes it current on an empty track).
    /// </summary>
    public class AnimationState
    {
        readonly Dictionary<int, TrackEntry> tracks = new Dictionary<int, TrackEntry>();

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            var entry = new TrackEntry { TrackIndex = trackIndex, AnimationName = animationName, Loop = loop };
            tracks[trackIndex] = entry;
            return entry;
        }

        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            var entry = new TrackEntry { TrackIndex = trackIndex, AnimationName = animationName, Loop = loop, Delay = delay };
            if (!tracks.TryGetValue(trackIndex, out TrackEntry last) || last == null)
            {
                tracks[trackIndex] = entry;
                return entry;
            }
            while (last.Next != null) last = last.Next;
            last.Next = entry;
            return entry;
        }

        /// <summary>The current entry of a track, or null.</summary>
        public TrackEntry GetCurrent(int trackIndex) => tracks.TryGetValue(trackIndex, out TrackEntry e) ? e : null;
    }
}

namespace Spine.Unity
{
    public class SkeletonGraphic : UnityEngine.UI.MaskableGraphic
    {
        [System.NonSerialized] Spine.AnimationState m_State;

        /// <summary>This skeleton's own animation state (a clone gets a fresh one).</summary>
        public Spine.AnimationState AnimationState => m_State ??= new Spine.AnimationState();
    }
}
