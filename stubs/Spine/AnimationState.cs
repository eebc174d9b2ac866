// Stand-in for Spine.AnimationState (spine-csharp 2.x): tracks whose entries run for their Duration and fire callbacks.
using System.Collections.Generic;

namespace Spine
{
	public class AnimationState
	{
		public delegate void StartEndDelegate(AnimationState state, int trackIndex);
		public delegate void EventDelegate(AnimationState state, int trackIndex, Event e);
		public delegate void CompleteDelegate(AnimationState state, int trackIndex, int loopCount);

		public event StartEndDelegate Start;
		public event StartEndDelegate End;
		public event EventDelegate Event;
		public event CompleteDelegate Complete;

		readonly List<TrackEntry> tracks = new List<TrackEntry>();

		/// <summary>
		/// Built from the SkeletonData itself, where spine-csharp's AnimationState takes an
		/// AnimationStateData. No mix durations exist here, so a new entry replaces the current one
		/// at once with no crossfade.
		/// </summary>
		public AnimationState(SkeletonData data)
		{
			Data = data;
		}

		public SkeletonData Data { get; private set; }

		public TrackEntry GetCurrent(int trackIndex)
		{
			return trackIndex < tracks.Count ? tracks[trackIndex] : null;
		}

		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
		{
			TrackEntry entry = NewEntry(animationName, loop);
			SetCurrent(trackIndex, entry);
			return entry;
		}

		// Queues after the last entry of the track. delay <= 0: when that entry has played once (plus delay);
		// delay > 0: delay seconds after that entry started.
		public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
		{
			return Add(trackIndex, animationName, loop, delay, false);
		}

		// The game's own runtime overload: with delayFromNow the entry follows delay seconds from this call.
		public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay, bool delayFromNow)
		{
			return Add(trackIndex, animationName, loop, delay, delayFromNow);
		}

		public void ClearTrack(int trackIndex)
		{
			TrackEntry current = GetCurrent(trackIndex);
			if (current == null) return;
			tracks[trackIndex] = null;
			if (End != null) End(this, trackIndex);
		}

		// Advances every track by delta seconds (SkeletonAnimation calls it each frame).
		public void Update(float delta)
		{
			for (int i = 0; i < tracks.Count; i++)
			{
				TrackEntry current = tracks[i];
				if (current == null) continue;

				float lastTime = current.Time;
				float time = lastTime + delta * current.TimeScale;
				current.Time = time;
				float endTime = current.EndTime;

				FireEvents(i, current, lastTime, time);
				if (tracks[i] != current) continue;

				bool completed;
				if (current.Loop && endTime > 0f)
					completed = (int)(lastTime / endTime) < (int)(time / endTime);
				else
					completed = lastTime < endTime && time >= endTime;
				if (completed && Complete != null)
					Complete(this, i, endTime > 0f ? (int)(time / endTime) : 1);
				if (tracks[i] != current) continue;

				TrackEntry next = current.next;
				if (next != null && time - next.Delay >= 0f)
				{
					next.Time = time - next.Delay;
					SetCurrent(i, next);
				}
			}
		}

		void FireEvents(int trackIndex, TrackEntry entry, float lastTime, float time)
		{
			List<Event> events = entry.Animation.events;
			if (events.Count == 0 || time <= lastTime) return;
			float endTime = entry.EndTime;
			bool loop = entry.Loop && endTime > 0f;
			int firstCycle = loop ? (int)(lastTime / endTime) : 0;
			int lastCycle = loop ? (int)(time / endTime) : 0;
			for (int cycle = firstCycle; cycle <= lastCycle; cycle++)
			{
				for (int j = 0; j < events.Count; j++)
				{
					float at = cycle * endTime + events[j].Time;
					if (!loop && events[j].Time > endTime) continue;
					if (at >= lastTime && at < time)
					{
						if (Event != null) Event(this, trackIndex, events[j]);
						if (GetCurrent(trackIndex) != entry) return;
					}
				}
			}
		}

		TrackEntry NewEntry(string animationName, bool loop)
		{
			TrackEntry entry = new TrackEntry();
			// A name the data lacks gets a new one-second animation from this stub's SkeletonData,
			// while spine-csharp's SetAnimation throws ArgumentException.
			entry.Animation = Data.FindAnimation(animationName);
			entry.Loop = loop;
			entry.EndTime = entry.Animation.Duration;
			return entry;
		}

		TrackEntry Add(int trackIndex, string animationName, bool loop, float delay, bool delayFromNow)
		{
			TrackEntry entry = NewEntry(animationName, loop);
			TrackEntry last = GetCurrent(trackIndex);
			if (last == null)
			{
				SetCurrent(trackIndex, entry);
				return entry;
			}
			while (last.next != null)
				last = last.next;
			last.next = entry;
			if (delayFromNow)
				delay += last.Time;
			else if (delay <= 0f)
				delay += last.EndTime;
			entry.Delay = delay;
			return entry;
		}

		void SetCurrent(int trackIndex, TrackEntry entry)
		{
			while (tracks.Count <= trackIndex)
				tracks.Add(null);
			TrackEntry current = tracks[trackIndex];
			tracks[trackIndex] = entry;
			if (current != null && End != null) End(this, trackIndex);
			if (Start != null) Start(this, trackIndex);
		}
	}
}
