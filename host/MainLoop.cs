// The start that stands in for the phone platform: the app's one main thread, a loop draining a queue as on the phone.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Tracing;
using System.Linq;
using System.Threading;

namespace LandeVel.Host
{
    /// <summary>
    /// The main (UI) thread: runs queued actions one at a time, is the SynchronizationContext of
    /// that thread (so awaits come back to it) and fires Device.StartTimer callbacks on it.
    /// </summary>
    public sealed class MainLoop : SynchronizationContext
    {
        readonly Queue<Action> _queue = new Queue<Action>();
        readonly Thread _thread;
        readonly HashSet<Timer> _timers = new HashSet<Timer>();
        long _lastActivity = Stopwatch.GetTimestamp();
        long _lastPost;
        bool _running;
        volatile bool _stopped;

        /// <summary>Raised on the main thread when a queued action throws (the phone would crash).</summary>
        public event Action<Exception> Crashed;

        public MainLoop()
        {
            _thread = new Thread(Run) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        public bool IsMainThread => Thread.CurrentThread == _thread;

        public bool Stopped => _stopped;

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

        public override SynchronizationContext CreateCopy() => this;

        public void Post(Action action)
        {
            lock (_queue)
            {
                _queue.Enqueue(action);
                _lastActivity = _lastPost = Stopwatch.GetTimestamp();
                Monitor.Pulse(_queue);
            }
        }

        /// <summary>Runs the function on the main thread and waits for its result.</summary>
        public T Invoke<T>(Func<T> func)
        {
            if (IsMainThread)
                return func();
            if (_stopped)
                throw new InvalidOperationException("The phone is stopped.");
            T result = default;
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try
                    {
                        result = func();
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                    done.Set();
                });
                done.Wait();
            }
            if (error != null)
                throw error;
            return result;
        }

        public void Invoke(Action action) => Invoke(() => { action(); return true; });

        /// <summary>Device.StartTimer: the callback runs on the main thread every interval while it returns true.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Post(() =>
            {
                bool again = false;
                try
                {
                    again = !_stopped && callback();
                }
                finally
                {
                    if (again)
                        timer.Change(interval, Timeout.InfiniteTimeSpan);
                    else
                        lock (_timers)
                        {
                            _timers.Remove(timer);
                            timer.Dispose();
                        }
                }
            }));
            lock (_timers)
                _timers.Add(timer);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// Waits (from another thread) until the queue is empty, nothing runs, no HTTP request of
        /// the process is open, no short Task.Delay is pending, no work waits for the thread pool,
        /// and nothing was queued for a short quiet time; at most max.
        /// </summary>
        public void WaitIdle(TimeSpan max)
        {
            var quiet = TimeSpan.FromMilliseconds(300);
            var watch = Stopwatch.StartNew();
            while (watch.Elapsed < max)
            {
                lock (_queue)
                {
                    if (_queue.Count == 0 && !_running && HttpWatch.Open == 0 && !DelayWatch.Pending && ThreadPool.PendingWorkItemCount == 0
                        && Stopwatch.GetElapsedTime(_lastActivity) >= quiet
                        // A response still being read off the main thread is posted back to it; wait (2 s at most) for that.
                        && Stopwatch.GetElapsedTime(HttpWatch.LastStop) >= quiet
                        && (HttpWatch.LastStop < _lastPost || Stopwatch.GetElapsedTime(HttpWatch.LastStop) >= TimeSpan.FromSeconds(2)))
                        return;
                }
                Thread.Sleep(20);
            }
        }

        /// <summary>Ends the loop; later posts are dropped.</summary>
        public void Stop()
        {
            lock (_queue)
            {
                _stopped = true;
                Monitor.Pulse(_queue);
            }
            lock (_timers)
            {
                foreach (var timer in _timers)
                    timer.Dispose();
                _timers.Clear();
            }
        }

        void Run()
        {
            SetSynchronizationContext(this);
            while (true)
            {
                Action action;
                lock (_queue)
                {
                    _running = false;
                    _lastActivity = Stopwatch.GetTimestamp();
                    while (_queue.Count == 0 && !_stopped)
                        Monitor.Wait(_queue);
                    if (_stopped)
                        return;
                    action = _queue.Dequeue();
                    _running = true;
                }
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Crashed?.Invoke(ex);
                }
            }
        }
    }

    /// <summary>Counts the HTTP requests of the process that are still open, so idle waits for them.</summary>
    sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        static int _open;
        static long _lastStop;
        static IDisposable _all;

        public static int Open => Volatile.Read(ref _open);

        /// <summary>When the last response arrived (a Stopwatch timestamp).</summary>
        public static long LastStop => Interlocked.Read(ref _lastStop);

        public static void Begin()
        {
            if (_all == null)
                _all = DiagnosticListener.AllListeners.Subscribe(new HttpWatch());
        }

        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                listener.Subscribe(this, name => name.StartsWith("System.Net.Http.HttpRequestOut"));
        }

        public void OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key == "System.Net.Http.HttpRequestOut.Start")
                Interlocked.Increment(ref _open);
            else if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
            {
                Interlocked.Exchange(ref _lastStop, Stopwatch.GetTimestamp());
                Interlocked.Decrement(ref _open);
            }
        }

        public void OnCompleted()
        {
        }

        public void OnError(Exception error)
        {
        }
    }

    /// <summary>
    /// Notes the Task.Delay calls in progress (from the runtime's task events), so idle waits for
    /// the app's short pauses; a delay running for more than two seconds is not waited for.
    /// </summary>
    sealed class DelayWatch : EventListener
    {
        static readonly Dictionary<int, long> Delays = new Dictionary<int, long>();
        static DelayWatch _listener;

        public static void Begin()
        {
            if (_listener == null)
                _listener = new DelayWatch();
        }

        public static bool Pending
        {
            get
            {
                lock (Delays)
                    return Delays.Values.Any(start => Stopwatch.GetElapsedTime(start) < TimeSpan.FromSeconds(2));
            }
        }

        protected override void OnEventSourceCreated(EventSource source)
        {
            // Keyword 8: AsyncCausalityOperation (TraceOperationBegin / TraceOperationEnd).
            if (source.Name == "System.Threading.Tasks.TplEventSource")
                EnableEvents(source, EventLevel.Informational, (EventKeywords)8);
        }

        protected override void OnEventWritten(EventWrittenEventArgs e)
        {
            if (e.Payload == null || e.Payload.Count < 1 || !(e.Payload[0] is int id))
                return;
            lock (Delays)
            {
                // Only the app's own delays, which start on the main thread, as a test runner's timers are none of its work.
                if (e.EventName == "TraceOperationBegin" && e.Payload.Count > 1 && e.Payload[1] as string == "Task.Delay" && Thread.CurrentThread.Name == "main")
                    Delays[id] = Stopwatch.GetTimestamp();
                else if (e.EventName == "TraceOperationEnd")
                    Delays.Remove(id);
            }
        }
    }
}
