// Stand-in for the MediaManager package (not served here): a media player with a playback clock; the length comes from the WAV header.
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using MediaManager.Playback;
using MediaManager.Player;

namespace MediaManager
{
    public static class CrossMediaManager
    {
        /// <summary>The host puts in a fresh player at each launch, as a new process has one.</summary>
        public static MediaManagerImplementation Current { get; set; } = new MediaManagerImplementation();
    }

    /// <summary>
    /// Nothing is heard: Position runs with the wall clock times Speed while playing. Events go to
    /// the SynchronizationContext of the last Play call, if it had one, else to the timer's thread.
    /// </summary>
    public class MediaManagerImplementation
    {
        private const int HeaderBytes = 65536;
        private static readonly HttpClient client = new HttpClient();

        private readonly object gate = new object();
        private readonly Timer timer;
        private SynchronizationContext context;
        private string source;
        private TimeSpan basePosition;
        private DateTime? playingSince;
        private float speed = 1;

        public MediaManagerImplementation()
        {
            MediaPlayer = new MediaPlayer(this);
            timer = new Timer(_ => Tick(), null, 1000, 1000);
        }

        public event PositionChangedEventHandler PositionChanged;

        public event StateChangedEventHandler StateChanged;

        public event MediaItemFinishedEventHandler MediaItemFinished;

        public MediaPlayer MediaPlayer { get; }

        public MediaPlayerState State { get; private set; } = MediaPlayerState.Stopped;

        public TimeSpan Duration { get; private set; }

        public TimeSpan StepSize { get; set; } = TimeSpan.FromSeconds(10);

        public TimeSpan Position
        {
            get
            {
                lock (gate)
                {
                    return CurrentPosition();
                }
            }
        }

        public float Speed
        {
            get => speed;
            set
            {
                lock (gate)
                {
                    if (speed == value)
                        return;
                    Rebase();
                    speed = value;
                }
                Console.WriteLine($"[player] speed {value}x");
            }
        }

        public bool IsPlaying() => State == MediaPlayerState.Playing;

        /// <summary>
        /// Loads the media (an http(s) url or a local file) and plays it from the start.
        /// </summary>
        public async Task Play(string uri)
        {
            context = SynchronizationContext.Current;
            SetState(MediaPlayerState.Buffering, TimeSpan.Zero);
            TimeSpan duration;
            try
            {
                // Only WAV media can be loaded in this stub, because the length is read from a
                // RIFF header and anything else throws InvalidDataException. MediaManager also
                // plays other formats, such as MP3.
                duration = await ReadWavDuration(uri).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[player] cannot play {uri}: {ex.Message}");
                SetState(MediaPlayerState.Failed, null);
                throw;
            }

            lock (gate)
            {
                source = uri;
                Duration = duration;
                basePosition = TimeSpan.Zero;
            }
            Console.WriteLine($"[player] play {uri} ({duration:hh\\:mm\\:ss})");
            SetState(MediaPlayerState.Playing, TimeSpan.Zero);
        }

        /// <summary>
        /// Resumes the loaded media where it is.
        /// </summary>
        public Task Play()
        {
            context = SynchronizationContext.Current ?? context;
            if (source == null || State == MediaPlayerState.Playing)
                return Task.CompletedTask;

            Console.WriteLine($"[player] play at {Position:hh\\:mm\\:ss}");
            SetState(MediaPlayerState.Playing, null);
            return Task.CompletedTask;
        }

        public Task Pause()
        {
            if (State != MediaPlayerState.Playing)
                return Task.CompletedTask;

            SetState(MediaPlayerState.Paused, null);
            Console.WriteLine($"[player] pause at {Position:hh\\:mm\\:ss}");
            return Task.CompletedTask;
        }

        /// <summary>
        /// Stops and goes back to the start; the media stays loaded.
        /// </summary>
        public Task Stop()
        {
            Console.WriteLine("[player] stop");
            SetState(MediaPlayerState.Stopped, TimeSpan.Zero);
            return Task.CompletedTask;
        }

        public Task StepForward() => SeekTo(Position + StepSize);

        public Task StepBackward() => SeekTo(Position - StepSize);

        /// <summary>
        /// Moves the clock, kept within the media's length.
        /// </summary>
        public Task SeekTo(TimeSpan position)
        {
            lock (gate)
            {
                if (position > Duration)
                    position = Duration;
                if (position < TimeSpan.Zero)
                    position = TimeSpan.Zero;
                basePosition = position;
                if (playingSince.HasValue)
                    playingSince = DateTime.UtcNow;
            }
            Console.WriteLine($"[player] seek to {position:hh\\:mm\\:ss}");
            Raise(() => PositionChanged?.Invoke(this, new PositionChangedEventArgs(position)));
            return Task.CompletedTask;
        }

        private TimeSpan CurrentPosition()
        {
            if (!playingSince.HasValue)
                return basePosition;

            var position = basePosition + TimeSpan.FromTicks((long)((DateTime.UtcNow - playingSince.Value).Ticks * (double)speed));
            return position > Duration ? Duration : position;
        }

        private void Rebase()
        {
            basePosition = CurrentPosition();
            if (playingSince.HasValue)
                playingSince = DateTime.UtcNow;
        }

        /// <summary>
        /// Changes the state, optionally moving the clock, and raises StateChanged.
        /// </summary>
        private void SetState(MediaPlayerState state, TimeSpan? position)
        {
            lock (gate)
            {
                Rebase();
                if (position.HasValue)
                    basePosition = position.Value;
                playingSince = state == MediaPlayerState.Playing ? DateTime.UtcNow : (DateTime?)null;
                if (State == state)
                    return;
                State = state;
            }
            Raise(() => StateChanged?.Invoke(this, new StateChangedEventArgs(state)));
        }

        /// <summary>
        /// Every second while playing: PositionChanged, and at the end Stopped and MediaItemFinished.
        /// </summary>
        private void Tick()
        {
            TimeSpan position;
            bool finished;
            string uri;
            lock (gate)
            {
                if (State != MediaPlayerState.Playing)
                    return;
                position = CurrentPosition();
                finished = position >= Duration;
                uri = source;
                if (finished)
                {
                    basePosition = Duration;
                    playingSince = null;
                    State = MediaPlayerState.Stopped;
                }
            }

            Raise(() => PositionChanged?.Invoke(this, new PositionChangedEventArgs(position)));
            if (finished)
            {
                Console.WriteLine($"[player] finished {uri}");
                Raise(() => StateChanged?.Invoke(this, new StateChangedEventArgs(MediaPlayerState.Stopped)));
                Raise(() => MediaItemFinished?.Invoke(this, new MediaItemEventArgs(uri)));
            }
        }

        private void Raise(Action action)
        {
            var target = context;
            if (target != null)
                target.Post(_ => action(), null);
            else
                action();
        }

        /// <summary>
        /// Reads the RIFF header of a local file or the first bytes of an http(s) url: the byte
        /// rate from the fmt chunk and the length of the data chunk.
        /// </summary>
        private static async Task<TimeSpan> ReadWavDuration(string uri)
        {
            var header = new byte[HeaderBytes];
            int count;
            long total;
            if (Uri.TryCreate(uri, UriKind.Absolute, out var url) && (url.Scheme == Uri.UriSchemeHttp || url.Scheme == Uri.UriSchemeHttps))
            {
                var request = new HttpRequestMessage(HttpMethod.Get, url);
                request.Headers.Range = new System.Net.Http.Headers.RangeHeaderValue(0, HeaderBytes - 1);
                using (var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
                {
                    response.EnsureSuccessStatusCode();
                    total = response.Content.Headers.ContentRange?.Length ?? response.Content.Headers.ContentLength ?? 0;
                    using (var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                    {
                        count = await Fill(stream, header).ConfigureAwait(false);
                    }
                }
            }
            else
            {
                var path = url != null && url.IsFile ? url.LocalPath : uri;
                using (var stream = File.OpenRead(path))
                {
                    total = stream.Length;
                    count = await Fill(stream, header).ConfigureAwait(false);
                }
            }

            if (count < 12 || ReadId(header, 0) != "RIFF" || ReadId(header, 8) != "WAVE")
                throw new InvalidDataException("not a WAV file");

            long byteRate = 0;
            for (var offset = 12; offset + 8 <= count; )
            {
                var id = ReadId(header, offset);
                var size = BitConverter.ToUInt32(header, offset + 4);
                if (id == "fmt " && offset + 20 <= count)
                {
                    byteRate = BitConverter.ToUInt32(header, offset + 16);
                }
                else if (id == "data" && byteRate > 0)
                {
                    // A streamed file may leave the size 0 or unset: the rest of the file is data.
                    long dataSize = size == 0 || size == uint.MaxValue ? total - offset - 8 : size;
                    return TimeSpan.FromTicks(dataSize * TimeSpan.TicksPerSecond / byteRate);
                }
                var next = offset + 8L + size + size % 2;
                if (next > count)
                    break;
                offset = (int)next;
            }
            throw new InvalidDataException("no WAV format or data chunk");
        }

        private static async Task<int> Fill(Stream stream, byte[] buffer)
        {
            var count = 0;
            int read;
            while (count < buffer.Length && (read = await stream.ReadAsync(buffer, count, buffer.Length - count).ConfigureAwait(false)) > 0)
                count += read;
            return count;
        }

        private static string ReadId(byte[] bytes, int offset) => System.Text.Encoding.ASCII.GetString(bytes, offset, 4);
    }
}

namespace MediaManager.Player
{
    /// <summary>
    /// The underlying player; seeking here works before the media item reports a position.
    /// </summary>
    public class MediaPlayer
    {
        private readonly MediaManagerImplementation manager;

        internal MediaPlayer(MediaManagerImplementation manager)
        {
            this.manager = manager;
        }

        public System.Threading.Tasks.Task SeekTo(System.TimeSpan position) => manager.SeekTo(position);
    }
}
