/*
 * Controls podcast playback on MediaManager: a post is set with SetPodcast, playback steps return
 * Task<bool>, and listeners attach through the On methods.
 */
using System;
using System.Threading.Tasks;
using MediaManager.Playback;
using LandeVel.Models;

namespace LandeVel.Services.Interfaces
{
    public interface IPodcastService
    {
        /// <summary>
        /// Speed can be set through the property or through SetSpeed.
        /// </summary>
        float Speed { get; set; }
        TimeSpan Seek { get; }
        void OnPositionChanged(PositionChangedEventHandler eventHandler);
        void OnStateChanged(StateChangedEventHandler eventHandler);
        void OnMediaItemFinished(MediaItemFinishedEventHandler eventHandler);
        /// <summary>
        /// Listeners are attached one by one but cleared by a single call.
        /// </summary>
        void ClearEventHandlers();
        Task<bool> InitPodcast();
        Task<bool> PausePodcast();
        Task<bool> PlayPodcast();
        Task<bool> StepBackward();
        Task<bool> StepForward();
        Task<bool> StopPodcast();
        void SetPodcast(Post podcast);
        void SetSpeed(float speed);
        Task SetPosition(TimeSpan position);
        Task StartTo(TimeSpan position);
        bool IsPlaying();
        TimeSpan GetDuration();
        bool SetRead(string hash);
    }
}
