// Stand-in for XNA 3.1 MediaPlayer, MediaQueue, MediaState and Song: nothing is heard; the player keeps its song, state, repeat and volume, and a song plays for its duration.
using System;
using System.Diagnostics;

namespace Microsoft.Xna.Framework.Media
{
    public enum MediaState
    {
        Stopped,
        Playing,
        Paused
    }

    public sealed class Song
    {
        internal Song(TimeSpan duration)
        {
            Duration = duration;
        }

        public TimeSpan Duration { get; private set; }
    }

    public sealed class MediaQueue
    {
        internal MediaQueue()
        {
        }

        public Song ActiveSong { get; internal set; }
    }

    public static class MediaPlayer
    {
        static readonly object _sync = new object();
        static readonly MediaQueue _queue = new MediaQueue();
        static readonly Stopwatch _played = new Stopwatch();
        static MediaState _state = MediaState.Stopped;
        static float _volume = 1;

        public static MediaQueue Queue { get { return _queue; } }
        public static bool IsRepeating { get; set; }

        public static float Volume
        {
            get { return _volume; }
            set { _volume = Math.Max(0, Math.Min(1, value)); }
        }

        /// <summary>
        /// Playing from Play until the song's duration has passed (for ever when repeating).
        /// </summary>
        public static MediaState State
        {
            get
            {
                lock (_sync)
                {
                    if (_state == MediaState.Playing && !IsRepeating && _played.Elapsed >= _queue.ActiveSong.Duration)
                        Stop();
                    return _state;
                }
            }
        }

        public static void Play(Song song)
        {
            if (song == null)
                throw new ArgumentNullException("song");
            lock (_sync)
            {
                _queue.ActiveSong = song;
                _played.Restart();
                _state = MediaState.Playing;
            }
        }

        public static void Stop()
        {
            lock (_sync)
            {
                _played.Reset();
                _state = MediaState.Stopped;
            }
        }
    }
}
