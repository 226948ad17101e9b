// Stand-in for the Spine runtime (Spine, Spine.Unity), which animates and renders skeletons: a plain
// stand-in. AnimationState keeps track 0's current and queued animation names, and the host raises
// its Event when an animation reaches a keyed event.
namespace Spine
{
    public class EventData
    {
        public EventData(string name) => Name = name;
        public string Name { get; }
    }

    public class Event
    {
        public Event(EventData data) => Data = data;
        public EventData Data { get; }
    }

    public class TrackEntry { }

    public delegate void TrackEntryEventDelegate(TrackEntry trackEntry, Event e);

    public class Skeleton
    {
        public float ScaleX { get; set; } = 1;
    }

    public class AnimationState
    {
        public string current { get; private set; }
        public string queued { get; private set; }
        public event TrackEntryEventDelegate Event;

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            current = animationName;
            queued = null;
            return new TrackEntry();
        }

        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            queued = animationName;
            return new TrackEntry();
        }

        /// <summary>Called by the host when the animation reaches the keyed event.</summary>
        public void RaiseEvent(string eventName) => Event?.Invoke(new TrackEntry(), new Spine.Event(new EventData(eventName)));
    }
}

namespace Spine.Unity
{
    public class SkeletonAnimation : UnityEngine.MonoBehaviour
    {
        public AnimationState AnimationState { get; } = new();
        public Skeleton skeleton { get; } = new();
    }
}
