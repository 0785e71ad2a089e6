// Stands in for the phone (Android + MAUI's Android platform): the main thread with its Looper, the SynchronizationContext
// awaits come back to, MAUI's dispatcher and its timers, and the wait until the app has settled.
using System.Collections.Concurrent;
using System.Diagnostics;
using Microsoft.Maui.Dispatching;

namespace RegistroHorario.Device;

sealed class UiThread : IDispatcher, IDispatcherProvider
{
    readonly BlockingCollection<Action> queue = new();
    readonly Thread thread;
    readonly IDisposable subscription;
    IDisposable http;
    int queued, running, soon, requests;

    /// <summary>What the app threw on the main thread (Android would close it; the phone shows it and goes on).</summary>
    public event Action<Exception> Crashed;
    /// <summary>Runs after each piece of main-thread work (the platform drawing what changed).</summary>
    public Action AfterWork;

    public UiThread()
    {
        thread = new Thread(Loop) { IsBackground = true, Name = "main" };
        thread.Start();
        subscription = DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(l =>
        {
            if (l.Name == "HttpHandlerDiagnosticListener")
                http = l.Subscribe(new Observer<KeyValuePair<string, object>>(e =>
                {
                    if (e.Key.EndsWith("HttpRequestOut.Start")) Interlocked.Increment(ref requests);
                    else if (e.Key.EndsWith("HttpRequestOut.Stop")) Interlocked.Decrement(ref requests);
                }));
        }));
    }

    void Loop()
    {
        SynchronizationContext.SetSynchronizationContext(new Context(this));
        foreach (var action in queue.GetConsumingEnumerable())
        {
            Interlocked.Increment(ref running);
            Interlocked.Decrement(ref queued);
            try { action(); AfterWork?.Invoke(); }
            catch (Exception e) { Crashed?.Invoke(e); }
            finally { Interlocked.Decrement(ref running); }
        }
    }

    public bool IsMainThread => Thread.CurrentThread == thread;
    public bool IsDispatchRequired => !IsMainThread;
    public IDispatcher GetForCurrentThread() => this;

    public bool Dispatch(Action action)
    {
        Interlocked.Increment(ref queued);
        try { queue.Add(action); return true; }
        catch (InvalidOperationException) { Interlocked.Decrement(ref queued); return false; }
    }

    public void Stop()
    {
        queue.CompleteAdding();
        subscription.Dispose();
        http?.Dispose();
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        if (delay <= Soon) Interlocked.Increment(ref soon);
        Timer timer = null;
        timer = new Timer(_ => { timer.Dispose(); Dispatch(action); if (delay <= Soon) Interlocked.Decrement(ref soon); }, null, delay, Timeout.InfiniteTimeSpan);
        return true;
    }

    public IDispatcherTimer CreateTimer() => new UiTimer(this);

    /// <summary>Runs a function on the main thread and returns its result to the calling thread.</summary>
    public T Invoke<T>(Func<T> func)
    {
        if (IsMainThread) return func();
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Dispatch(() => { try { done.SetResult(func()); } catch (Exception e) { done.SetException(e); } });
        return done.Task.GetAwaiter().GetResult();
    }

    public void Invoke(Action action) => Invoke(() => { action(); return 0; });

    /// <summary>Waits until the main thread is idle, no request is on the wire, no short timer is due and no pool thread
    /// works beyond those busy before the command (a user prompt ends the wait on the pool), for a quiet spell.</summary>
    public void Settle(Func<bool> waitingOnUser, int poolBaseline, TimeSpan max)
    {
        var deadline = DateTime.UtcNow + max;
        var quietSince = DateTime.UtcNow;
        while (DateTime.UtcNow < deadline)
        {
            bool busy = Volatile.Read(ref queued) > 0 || Volatile.Read(ref running) > 0 || Volatile.Read(ref requests) > 0
                || Volatile.Read(ref soon) > 0 || ThreadPool.PendingWorkItemCount > 0
                || (PoolBusy() > poolBaseline && !Invoke(waitingOnUser));
            if (busy) quietSince = DateTime.UtcNow;
            else if (DateTime.UtcNow - quietSince > TimeSpan.FromMilliseconds(200)) return;
            Thread.Sleep(10);
        }
    }

    public static int PoolBusy()
    {
        ThreadPool.GetMaxThreads(out int max, out _);
        ThreadPool.GetAvailableThreads(out int available, out _);
        return max - available;
    }

    static readonly TimeSpan Soon = TimeSpan.FromSeconds(2);

    sealed class Context(UiThread ui) : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) => ui.Dispatch(() => d(state));
        public override void Send(SendOrPostCallback d, object state) => ui.Invoke(() => d(state));
        public override SynchronizationContext CreateCopy() => this;
    }

    sealed class UiTimer(UiThread ui) : IDispatcherTimer
    {
        Timer timer;
        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => timer != null;
        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            if (!IsRepeating && Interval <= Soon) Interlocked.Increment(ref ui.soon);
            var period = IsRepeating ? Interval : Timeout.InfiniteTimeSpan;
            timer = new Timer(_ => ui.Dispatch(() =>
            {
                if (timer == null) return;
                if (!IsRepeating) { Stop(); }
                Tick?.Invoke(this, EventArgs.Empty);
            }), null, Interval, period);
        }

        public void Stop()
        {
            if (timer == null) return;
            timer.Dispose();
            timer = null;
            if (!IsRepeating && Interval <= Soon) Interlocked.Decrement(ref ui.soon);
        }
    }

    sealed class Observer<T>(Action<T> next) : IObserver<T>
    {
        public void OnNext(T value) => next(value);
        public void OnCompleted() { }
        public void OnError(Exception error) { }
    }
}
