/*
 * Controls playback of one podcast post through the shared CrossMediaManager player and saves
 * where the listener stopped. The post being played and the playback speed are static, so every
 * PodcastService instance, not only Instance, works on the same ones. SetPodcast must be called
 * before InitPodcast, which plays the episode's audio and resumes at its stored position, and
 * PausePodcast writes the current position back through PostService. Handlers registered with the
 * On methods stay attached to the player until ClearEventHandlers removes them. Most playback
 * calls catch exceptions, report them to App Center and return false.
 */
using MediaManager;
using MediaManager.Playback;
using Microsoft.AppCenter.Crashes;
using SQLite;
using System;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using LandeVel.Helpers;
using LandeVel.Models;
using LandeVel.Services.Interfaces;

namespace LandeVel.Services
{
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class PodcastService : IPodcastService
    {
        /// <summary>
        /// The post currently loaded for playback, shared by all callers; within this class only
        /// SetPodcast assigns it.
        /// </summary>
        public static Post Podcast;
        private static PodcastService instance;
        /// <summary>
        /// Play and both step methods apply this value to the player after they run, so the chosen
        /// rate carries across those calls.
        /// </summary>
        private static float _speed = 1; //velocidade do play

        public float Speed { get => _speed; set => _speed = value; }

        private PositionChangedEventHandler positionEventHandler;
        private StateChangedEventHandler stateEventHandler;
        private MediaItemFinishedEventHandler mediaItemFinishedEventHandler;

        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public static PodcastService Instance
        {
            get
            {
                return instance ?? (instance = new PodcastService());
            }
        }

        /// <summary>
        /// Reads the player's live position on each access; nothing is cached.
        /// </summary>
        public TimeSpan Seek => CrossMediaManager.Current.Position;

        public void OnPositionChanged(PositionChangedEventHandler eventHandler)
        {
            // The handler is kept so ClearEventHandlers can unsubscribe it, and only the most
            // recent one of each kind is remembered.
            positionEventHandler = eventHandler;
            CrossMediaManager.Current.PositionChanged += positionEventHandler;
        }

        public void OnStateChanged(StateChangedEventHandler eventHandler)
        {
            stateEventHandler = eventHandler;
            CrossMediaManager.Current.StateChanged += stateEventHandler;
        }

        public void OnMediaItemFinished(MediaItemFinishedEventHandler eventHandler)
        {
            mediaItemFinishedEventHandler = eventHandler;
            CrossMediaManager.Current.MediaItemFinished += mediaItemFinishedEventHandler;
        }

        public void ClearEventHandlers()
        {
            // Detaches the last handler of each kind stored by the On methods, while earlier ones
            // registered the same way stay attached.
            CrossMediaManager.Current.PositionChanged -= positionEventHandler;
            CrossMediaManager.Current.StateChanged -= stateEventHandler;
            CrossMediaManager.Current.MediaItemFinished -= mediaItemFinishedEventHandler;
        }

        /// <summary>
        /// Inicia a reprodução do podcast da classe ativa
        /// </summary>
        public async Task<bool> InitPodcast()
        {
            try
            {
                if (Podcast == null)
                    return false;

                // The current hash is recorded in settings before playback starts, so it is set
                // even if Play then throws.
                AppSettings.HashQualicastCurrent = Podcast.Hash;

                await CrossMediaManager.Current.Play(Podcast.Podcast);

                // PlaybackTime holds ticks, since PausePodcast saves Seek.Ticks, so a stored value
                // of 300000000 resumes at 30 seconds. A value of zero starts from the beginning.
                if (Podcast.PlaybackTime > 0)
                    await StartTo(TimeSpan.FromTicks(Podcast.PlaybackTime));

                return true;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return false;
            }
        }

        /// <summary>
        /// Pausa a reprodução do podcast da classe ativa, e faz o Update
        /// </summary>
        public async Task<bool> PausePodcast()
        {
            if (Podcast == null)
                return false;

            try
            {
                await CrossMediaManager.Current.Pause();

                // A separate connection is opened and disposed here, because this service holds no
                // connection of its own.
                using (SQLiteConnection conn = App.GetConnection())
                {
                    var service = new PostService(conn);
                    service.SetPlayback(Podcast, Seek.Ticks);
                }

                return true;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return false;
            }
        }

        /// <summary>
        /// Play o podcast da classe ativa
        /// </summary>
        public async Task<bool> PlayPodcast()
        {
            try
            {
                await CrossMediaManager.Current.Play();
                CrossMediaManager.Current.Speed = _speed;
                AppSettings.HashQualicastCurrent = Podcast.Hash;

                return true;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return false;
            }
        }

        /// <summary>
        /// Pula o podcast da classe ativa para 10 segundos anteriores
        /// </summary>
        public async Task<bool> StepBackward()
        {
            try
            {
                // The step size is set before each step, 10 seconds back here and 30 seconds
                // forward below, because both steps share this one player setting.
                CrossMediaManager.Current.StepSize = TimeSpan.FromSeconds(10);
                await CrossMediaManager.Current.StepBackward();
                CrossMediaManager.Current.Speed = _speed;
                return true;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return false;
            }
        }

        /// <summary>
        /// Pula o podcast da classe ativa para 30 segundo adiante
        /// </summary>
        public async Task<bool> StepForward()
        {
            try
            {
                CrossMediaManager.Current.StepSize = TimeSpan.FromSeconds(30);
                await CrossMediaManager.Current.StepForward();
                CrossMediaManager.Current.Speed = _speed;
                return true;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return false;
            }
        }

        /// <summary>
        /// Para a reprodução do podcast da classe ativa
        /// </summary>
        public async Task<bool> StopPodcast()
        {
            if (Podcast == null)
                return false;

            try
            {
                // Stopping does not save the position, unlike PausePodcast.
                await CrossMediaManager.Current.Stop();
                return true;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return false;
            }
        }

        /// <summary>
        /// Seta o Podcast da Classe ativa
        /// </summary>
        public void SetPodcast(Post podcast)
        {
            if (podcast != null)
            {
                using (SQLiteConnection conn = App.GetConnection())
                {
                    var service = new PostService(conn);
                    // Reloads the post from the database so fields such as PlaybackTime are
                    // current. If no row matches the hash, Podcast becomes null and InitPodcast
                    // then returns false.
                    podcast = service.GetByHash(podcast.Hash);
                }

                Podcast = podcast;
            }
        }

        /// <summary>
        /// Seta a velocidade de reprodução do podcast
        /// </summary>
        /// <param name="speed">0.5f | 1f | 1.5f | 2f</param>
        public void SetSpeed(float speed)
        {
            // Without a podcast nothing changes, not even the stored speed.
            if (Podcast == null)
                return;

            try
            {
                Speed = speed;
                CrossMediaManager.Current.Speed = Speed;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Seta uma posição para reprodução do podcast da classe ativa
        /// </summary>
        public async Task SetPosition(TimeSpan position)
        {
            await CrossMediaManager.Current.SeekTo(position);
        }

        /// <summary>
        /// Faz uma reprodução 
        /// </summary>
        public async Task StartTo(TimeSpan position)
        {
            // A position of zero is taken to mean a newly started item, so the seek goes directly
            // to the underlying media player; otherwise it goes through SetPosition.
            if (Seek == TimeSpan.Zero)
            {
                await CrossMediaManager.Current.MediaPlayer.SeekTo(position);
            }
            else
            {
                await SetPosition(position);
            }
        }

        /// <summary>
        /// Retorna se o Podcast da Classe ativa está tocando
        /// </summary>
        public bool IsPlaying()
        {
            return CrossMediaManager.Current.IsPlaying();
        }

        public TimeSpan GetDuration()
        {
            // Reading the duration also stores the current position ticks in settings.
            AppSettings.TicksQualicastCurrent = Seek.Ticks;
            return CrossMediaManager.Current.Duration;
        }

        /// <summary>
        /// Método que deve ser usado para adicionar o Podcast em leitura
        /// </summary>
        public bool SetRead(string hash)
        {
            // Blank hashes are refused before Preferences is touched.
            if (string.IsNullOrWhiteSpace(hash))
                return false;

            try
            {
                Preferences.AddPostInRead(hash);
                return true;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return false;
            }
        }
    }
}
