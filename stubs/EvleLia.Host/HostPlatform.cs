// Stand-in for the operating system / MAUI platform backend: the UI thread with its queue and the
// minimal handlers that MAUI has no Linux backend for. It renders nothing.
using System.Collections.Concurrent;
using Microsoft.Maui.Handlers;

namespace EvleLia.Host;

/// <summary>
/// The one UI thread of the process: runs queued work in order, with a synchronisation context that
/// brings awaits on it back to it. Also the dispatcher provider MAUI and MainThread use.
/// </summary>
public sealed class UiDispatcher : IDispatcher, IDispatcherProvider
{
    #region Fields

    readonly BlockingCollection<Action> _queue = new();
    readonly Thread _thread;
    long _lastWork;
    bool _busy;

    #endregion

    #region Constructors

    /// <summary>
    /// Starts the UI thread.
    /// </summary>
    public UiDispatcher()
    {
        _thread = new Thread(Run) { IsBackground = true, Name = "UI" };
        _thread.Start();
    }

    #endregion

    #region Properties

    /// <summary>
    /// The process's UI thread; MAUI's static state is one per process, so its thread is too.
    /// </summary>
    public static UiDispatcher Shared { get; } = new();

    /// <summary>
    /// Receives what the queued work throws (an async void handler's exception ends up here).
    /// </summary>
    public Action<Exception>? Unhandled { get; set; }

    public bool IsDispatchRequired => Thread.CurrentThread != _thread;

    #endregion

    #region Methods

    public bool Dispatch(Action action)
    {
        _lastWork = Environment.TickCount64;
        _queue.Add(action);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => Dispatch(action));
        return true;
    }

    public IDispatcherTimer CreateTimer() => new UiTimer(this);

    public IDispatcher? GetForCurrentThread() => this;

    /// <summary>
    /// Runs func on the UI thread and gives its result.
    /// </summary>
    public Task<T> InvokeAsync<T>(Func<T> func)
    {
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Dispatch(() =>
        {
            try { done.SetResult(func()); }
            catch (Exception ex) { done.SetException(ex); }
        });
        return done.Task;
    }

    /// <summary>
    /// Completes once the queue is empty and no work was queued or ran for quietMs.
    /// </summary>
    public async Task IdleAsync(int quietMs = 300)
    {
        // An app that updates its screen without pause (as after a critical error) is taken as
        // settled after a few seconds.
        var giveUp = Environment.TickCount64 + 5000;
        while ((_busy || _queue.Count > 0 || Environment.TickCount64 - _lastWork < quietMs) && Environment.TickCount64 < giveUp)
            await Task.Delay(25);
    }

    void Run()
    {
        SynchronizationContext.SetSynchronizationContext(new UiContext(this));
        foreach (var action in _queue.GetConsumingEnumerable())
        {
            _busy = true;
            try { action(); }
            catch (Exception ex) { Unhandled?.Invoke(ex); }
            finally
            {
                _lastWork = Environment.TickCount64;
                _busy = false;
            }
        }
    }

    #endregion

    /// <summary>
    /// Posts continuations of awaits made on the UI thread back to its queue.
    /// </summary>
    sealed class UiContext(UiDispatcher ui) : SynchronizationContext
    {
        public override void Post(SendOrPostCallback callback, object? state) => ui.Dispatch(() => callback(state));

        public override void Send(SendOrPostCallback callback, object? state)
        {
            if (ui.IsDispatchRequired)
                ui.InvokeAsync(() => { callback(state); return 0; }).Wait();
            else
                callback(state);
        }

        public override SynchronizationContext CreateCopy() => this;
    }

    /// <summary>
    /// A timer whose ticks run on the UI thread.
    /// </summary>
    sealed class UiTimer(UiDispatcher ui) : IDispatcherTimer
    {
        Timer? _timer;

        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => _timer != null;
        public event EventHandler? Tick;

        public void Start()
        {
            Stop();
            _timer = new Timer(_ => ui.Dispatch(() =>
            {
                if (!IsRepeating)
                    Stop();
                Tick?.Invoke(this, EventArgs.Empty);
            }), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }
}

/// <summary>
/// Handler for pages (the Shell and the pages it shows): gives them a handler, as MAUI expects of a
/// shown page, with nothing to render.
/// </summary>
public sealed class HostPageHandler() : ViewHandler<IView, object>(new PropertyMapper<IView, HostPageHandler>())
{
    protected override object CreatePlatformView() => new();
}

/// <summary>
/// Handler for the window.
/// </summary>
public sealed class HostWindowHandler() : ElementHandler<IWindow, object>(new PropertyMapper<IWindow, HostWindowHandler>())
{
    protected override object CreatePlatformElement() => new();
}

/// <summary>
/// Handler for the application: its terminate command (Application.Quit) ends the host session.
/// </summary>
public sealed class HostApplicationHandler() : ElementHandler<IApplication, object>(
    new PropertyMapper<IApplication, HostApplicationHandler>(),
    new CommandMapper<IApplication, HostApplicationHandler>
    {
        ["Terminate"] = (handler, _, _) => handler.MauiContext!.Services.GetRequiredService<HostSession>().End()
    })
{
    protected override object CreatePlatformElement() => new();
}
