// Stand-in for Unity's UnityEngine.Playables (Timeline's PlayableDirector and PlayableAsset). Nothing is animated:
// the director keeps its asset and settings and its time runs with Time.time while it plays. See README.md.
using System;

namespace UnityEngine.Playables
{
    /// <summary>
    /// Keeps a director's play state and a time that follows Time.time, updated only when read. No
    /// timeline is evaluated.
    /// </summary>
    public enum DirectorWrapMode { Hold = 0, Loop = 1, None = 2 }
    public enum PlayState { Paused = 0, Playing = 1 }

    public interface IPlayableAsset
    {
    }

    public abstract class PlayableAsset : ScriptableObject, IPlayableAsset
    {
        public virtual double duration { get; set; }
    }

    public class PlayableDirector : Behaviour
    {
        double m_Time;
        float m_StartedAt;
        PlayState m_State = PlayState.Paused;

        public PlayableAsset playableAsset { get; set; }
        public DirectorWrapMode extrapolationMode { get; set; } = DirectorWrapMode.None;
        public double initialTime { get; set; }
        public bool playOnAwake { get; set; } = true;
        public double duration { get { return playableAsset == null ? 0.0 : playableAsset.duration; } }

        public event Action<PlayableDirector> played;
        public event Action<PlayableDirector> paused;
        public event Action<PlayableDirector> stopped;

        public double time
        {
            get { Advance(); return m_Time; }
            set { m_Time = value; m_StartedAt = Time.time; }
        }

        // Brings the time up to Time.time while playing; at the end it holds, loops or stops (None).
        void Advance()
        {
            // When a None-wrapped director reaches the end, it stops and raises stopped only when
            // this runs, that is when time is read or Pause is called. Unity does this in the
            // frame the timeline ends.
            if (m_State != PlayState.Playing) return;
            double t = m_Time + (Time.time - m_StartedAt);
            m_StartedAt = Time.time;
            double d = duration;
            if (t >= d)
            {
                switch (extrapolationMode)
                {
                    case DirectorWrapMode.Loop: t = d > 0 ? t % d : 0; break;
                    case DirectorWrapMode.Hold: t = d; break;
                    default:
                        m_Time = 0;
                        m_State = PlayState.Paused;
                        if (stopped != null) stopped(this);
                        return;
                }
            }
            m_Time = t;
        }

        public void Play()
        {
            m_Time = initialTime;
            m_StartedAt = Time.time;
            m_State = PlayState.Playing;
            if (played != null) played(this);
        }
        public void Play(PlayableAsset asset, DirectorWrapMode mode) { playableAsset = asset; extrapolationMode = mode; Play(); }
        public void Stop()
        {
            m_State = PlayState.Paused;
            m_Time = initialTime;
            if (stopped != null) stopped(this);
        }
        public void Pause()
        {
            Advance();
            if (m_State != PlayState.Playing) return;
            m_State = PlayState.Paused;
            if (paused != null) paused(this);
        }
        public void Resume()
        {
            if (m_State == PlayState.Playing) return;
            m_StartedAt = Time.time;
            m_State = PlayState.Playing;
        }
    }
}
