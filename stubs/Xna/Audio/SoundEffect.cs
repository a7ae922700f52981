// Stand-in for the XNA Audio SoundEffect, SoundEffectInstance and SoundState (in the members the game calls): nothing is heard; an instance plays for the sound's duration.
using System;
using System.Diagnostics;

namespace Microsoft.Xna.Framework.Audio
{
    public enum SoundState
    {
        Playing,
        Stopped
    }

    public sealed class SoundEffect
    {
        internal SoundEffect(TimeSpan duration)
        {
            Duration = duration;
        }

        public TimeSpan Duration { get; private set; }

        public SoundEffectInstance CreateInstance()
        {
            return new SoundEffectInstance(Duration);
        }

        // fire and forget: nothing to hear, nothing to track
        public bool Play(float volume, float pitch, float pan)
        {
            return true;
        }
    }

    public sealed class SoundEffectInstance : IDisposable
    {
        readonly object _sync = new object();
        readonly TimeSpan _duration;
        // time played so far (stopped while paused)
        readonly Stopwatch _played = new Stopwatch();
        SoundState _state = SoundState.Stopped;

        internal SoundEffectInstance(TimeSpan duration)
        {
            _duration = duration;
            Volume = 1;
        }

        public float Volume { get; set; }
        public bool IsLooped { get; set; }

        /// <summary>
        /// Playing until the sound's duration has been played (for ever when looped), then Stopped.
        /// </summary>
        public SoundState State
        {
            get
            {
                lock (_sync)
                {
                    if (_state == SoundState.Playing && !IsLooped && _played.Elapsed >= _duration)
                        Stop();
                    return _state;
                }
            }
        }

        public void Play()
        {
            lock (_sync)
            {
                if (State == SoundState.Stopped)
                    _played.Restart();
                _state = SoundState.Playing;
            }
        }

        public void Stop()
        {
            lock (_sync)
            {
                _played.Reset();
                _state = SoundState.Stopped;
            }
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
