// Stand-in for the MediaManager package (not served here): player states and the events' handler and argument types.
using System;

namespace MediaManager.Player
{
    public enum MediaPlayerState
    {
        Stopped,
        Loading,
        Buffering,
        Playing,
        Paused,
        Failed
    }
}

namespace MediaManager.Playback
{
    using MediaManager.Player;

    public delegate void PositionChangedEventHandler(object sender, PositionChangedEventArgs e);

    public delegate void StateChangedEventHandler(object sender, StateChangedEventArgs e);

    public delegate void MediaItemFinishedEventHandler(object sender, MediaItemEventArgs e);

    public class PositionChangedEventArgs : EventArgs
    {
        public PositionChangedEventArgs(TimeSpan position)
        {
            Position = position;
        }

        public TimeSpan Position { get; }
    }

    public class StateChangedEventArgs : EventArgs
    {
        public StateChangedEventArgs(MediaPlayerState state)
        {
            State = state;
        }

        public MediaPlayerState State { get; }
    }

    /// <summary>
    /// This stub carries only the media's uri, unlike MediaManager, whose event arguments carry the
    /// media item.
    /// </summary>
    public class MediaItemEventArgs : EventArgs
    {
        public MediaItemEventArgs(string mediaUri)
        {
            MediaUri = mediaUri;
        }

        public string MediaUri { get; }
    }
}
