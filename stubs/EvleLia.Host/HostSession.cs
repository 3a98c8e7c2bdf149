// Stand-in for the operating system / MAUI platform backend: starts the app the way a platform head
// does, answers for the operating system (browser, package files, folder picker, folder opener,
// notifications, alerts) and turns typed commands into a user's clicks and typing. It renders
// nothing; it prints what a user would see.
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Channels;
using EvleLia.PlatformsInterfaces;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Platform;

namespace EvleLia.Host;

/// <summary>
/// One run of the app under the host: start it with StartAsync, then drive it with RunAsync, one
/// typed command a call (show, click, type, row, pick, answer, open, quit).
/// </summary>
public sealed class HostSession : IPlatformApplication, IBrowser, IFileSystem, IFolderPicker, IFolderOpener, INotificationService
{
    #region Fields

    readonly UiDispatcher _ui = UiDispatcher.Shared;
    readonly TextWriter? _output;
    readonly StringBuilder _log = new();
    readonly Channel<string?> _picks = Channel.CreateUnbounded<string?>();
    readonly ConcurrentQueue<TaskCompletionSource<bool>> _alerts = new();
    readonly ConditionalWeakTable<object, View> _rows = new();
    readonly TaskCompletionSource _ended = new(TaskCreationOptions.RunContinuationsAsynchronously);
    IMauiContext _context = null!;
    Shell _shell = null!;

    #endregion

    #region Constructors

    /// <summary>
    /// What the host prints also goes to output as it happens, when given.
    /// </summary>
    public HostSession(TextWriter? output = null) => _output = output;

    #endregion

    #region Properties

    public IServiceProvider Services { get; private set; } = null!;

    public IApplication Application { get; private set; } = null!;

    /// <summary>
    /// Completes when the app quits (Application.Quit).
    /// </summary>
    public Task Ended => _ended.Task;

    /// <summary>
    /// The page the Shell shows.
    /// </summary>
    public Page ShownPage => ((IShellContentController)_shell.CurrentItem.CurrentItem.CurrentItem).GetOrCreateContent();

    string IFileSystem.CacheDirectory => Directory.CreateDirectory(Path.Combine(Home, ".cache", "EvleLia")).FullName;

    string IFileSystem.AppDataDirectory => Directory.CreateDirectory(Path.Combine(Home, ".local", "share", "EvleLia")).FullName;

    static string Home => Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

    #endregion

    #region Methods

    /// <summary>
    /// Starts the app as the platform does: Documents exists, the platform's services are
    /// registered, and the window, the Shell and the shown page get handlers on the UI thread.
    /// </summary>
    public async Task<string> StartAsync()
    {
        Directory.CreateDirectory(Path.Combine(Home, "Documents"));
        _ui.Unhandled = ex => Write($"UNHANDLED {ex}");
        await _ui.InvokeAsync(() =>
        {
            var mauiApp = MauiProgram.CreateMauiApp(builder =>
            {
                builder.Services.AddSingleton(this)
                    .AddSingleton<IBrowser>(this)
                    .AddSingleton<IFileSystem>(this)
                    .AddSingleton<IDispatcherProvider>(_ui)
                    .AddSingleton<IFolderPicker>(this)
                    .AddSingleton<IFolderOpener>(this)
                    .AddSingleton<INotificationService>(this)
                    .AddKeyedSingleton<Func<Page, AlertArguments, Task<bool>>>("Microsoft.Maui.Controls.DisplayAlert", ShowAlertAsync);
                builder.ConfigureMauiHandlers(handlers => handlers
                    .AddHandler<Page, HostPageHandler>()
                    .AddHandler<Window, HostWindowHandler>()
                    .AddHandler<Microsoft.Maui.Controls.Application, HostApplicationHandler>());
            });
            Services = mauiApp.Services;
            _context = new MauiContext(Services);
            IPlatformApplication.Current = this;
            Application = Services.GetRequiredService<IApplication>();
            Application.ToHandler(_context);
            var window = (Window)Application.CreateWindow(null);
            window.ToHandler(_context);
            _shell = (Shell)window.Page!;
            _shell.ToHandler(_context);
            return 0;
        });
        return await SettleAsync();
    }

    /// <summary>
    /// Runs one typed command and gives what was printed since the last command, once the UI
    /// thread has settled.
    /// </summary>
    public async Task<string> RunAsync(string commandLine)
    {
        var words = commandLine.Trim().Split(' ', 2);
        var rest = words.Length > 1 ? words[1].Trim() : string.Empty;
        try
        {
            switch (words[0])
            {
                case "" or ['#', ..]:
                    break;
                case "show":
                    Write(await _ui.InvokeAsync(Show));
                    break;
                case "click":
                    await _ui.InvokeAsync(() => Click(Find(ShownPage, rest)));
                    break;
                case "type":
                    var typed = rest.Split(' ', 2);
                    await _ui.InvokeAsync(() => Type(Find(ShownPage, typed[0]), typed.ElementAtOrDefault(1) ?? string.Empty));
                    break;
                case "row":
                    var args = rest.Split(' ', 4);
                    await _ui.InvokeAsync(() =>
                    {
                        var target = Find(Row(Find(ShownPage, args[0]), int.Parse(args[1])), args[2]);
                        return args.Length > 3 ? Type(target, args[3]) : Click(target);
                    });
                    break;
                case "pick":
                    _picks.Writer.TryWrite(rest.Length == 0 ? null : rest);
                    break;
                case "answer" when rest is "yes" or "no":
                    if (_alerts.TryDequeue(out var alert))
                        alert.SetResult(rest == "yes");
                    else
                        Write("NO ALERT");
                    break;
                case "open":
                    await _ui.InvokeAsync(() => MauiProgram.OpenProtocolLink(rest));
                    break;
                case "quit":
                    await _ui.InvokeAsync(() => { Microsoft.Maui.Controls.Application.Current!.Quit(); return 0; });
                    break;
                default:
                    Write($"UNKNOWN COMMAND {commandLine}");
                    break;
            }
        }
        catch (Exception ex)
        {
            Write($"ERROR {ex.Message}");
        }
        return await SettleAsync();
    }

    /// <summary>
    /// Prints one line of the log.
    /// </summary>
    public void Write(string line)
    {
        lock (_log)
        {
            _log.AppendLine(line);
            _output?.WriteLine(line);
        }
    }

    /// <summary>
    /// Called by the application handler when the app quits.
    /// </summary>
    public void End()
    {
        // The window closes: its page is unloaded, as on a platform, so the page stops its work.
        typeof(VisualElement).GetMethod("SendUnloaded", BindingFlags.NonPublic | BindingFlags.Instance, System.Type.EmptyTypes)!.Invoke(ShownPage, null);
        Write("QUIT");
        _ended.TrySetResult();
    }

    /// <summary>
    /// Waits until the UI queue is idle, giving a newly shown page its handler on the way, and
    /// takes what was printed.
    /// </summary>
    async Task<string> SettleAsync()
    {
        do
            await _ui.IdleAsync();
        while (!Ended.IsCompleted && await _ui.InvokeAsync(() => ShownPage.Handler == null && ShownPage.ToHandler(_context) != null));
        lock (_log)
        {
            var text = _log.ToString();
            _log.Clear();
            return text;
        }
    }

    /// <summary>
    /// The visible texts of the shown page: labels, buttons, entries and list rows, each with its
    /// name where it has one.
    /// </summary>
    string Show()
    {
        var text = new StringBuilder($"PAGE {ShownPage.GetType().Name}\n");
        Describe(ShownPage, string.Empty, text);
        return text.ToString().TrimEnd();
    }

    void Describe(Element element, string prefix, StringBuilder text)
    {
        if (element is VisualElement { IsVisible: false })
            return;
        var shown = element switch
        {
            Label label => label.FormattedText?.ToString() ?? label.Text ?? string.Empty,
            Button button => button.Text ?? string.Empty,
            Entry { IsPassword: true } entry => new string('*', entry.Text?.Length ?? 0),
            InputView input => input.Text ?? string.Empty,
            ProgressBar bar => $"{bar.Progress:0.00}",
            _ => null
        };
        if (shown != null && (shown.Length > 0 || !string.IsNullOrEmpty(element.StyleId)))
            text.AppendLine($"{prefix}{element.GetType().Name}{(string.IsNullOrEmpty(element.StyleId) ? "" : " " + element.StyleId)}: {shown}{(element is VisualElement { IsEnabled: false } ? " (disabled)" : "")}{(element is EvleLia.Controls.ZPRadioButton { Checked: true } ? " (checked)" : "")}");
        if (element is ItemsView list)
        {
            var rows = Rows(list).ToList();
            if (rows.Count == 0 && list.EmptyView is string empty)
                text.AppendLine($"{prefix}{list.StyleId}: {empty}");
            for (var i = 0; i < rows.Count; i++)
                Describe(rows[i], $"{prefix}{list.StyleId}[{i}] ", text);
            return;
        }
        var children = ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>().ToList();
        var childrenAreRows = element is Layout && BindableLayout.GetItemsSource(element) != null;
        for (var i = 0; i < children.Count; i++)
            Describe(children[i], childrenAreRows ? $"{prefix}{element.StyleId}[{i}] " : prefix, text);
    }

    /// <summary>
    /// The visible element named name (x:Name) under root; only elements whose ancestors are
    /// visible count.
    /// </summary>
    static VisualElement Find(Element root, string name)
    {
        static IEnumerable<VisualElement> Visible(Element element) => element is VisualElement { IsVisible: false }
            ? []
            : ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>().SelectMany(Visible)
                .Prepend(element as VisualElement).OfType<VisualElement>();
        return Visible(root).FirstOrDefault(element => element.StyleId == name)
            ?? throw new InvalidOperationException($"no visible element {name}");
    }

    /// <summary>
    /// Row n of a CollectionView (realised from its ItemTemplate with the item as BindingContext,
    /// as the platform's list does, and kept for the item) or of a BindableLayout.
    /// </summary>
    View Row(VisualElement list, int n) => list switch
    {
        ItemsView items => Rows(items).ElementAtOrDefault(n),
        Layout layout when BindableLayout.GetItemsSource(layout) != null => layout.Children.ElementAtOrDefault(n) as View,
        _ => throw new InvalidOperationException($"{list.StyleId} is not a list")
    } ?? throw new InvalidOperationException($"{list.StyleId} has no row {n}");

    IEnumerable<View> Rows(ItemsView list) => (list.ItemsSource?.Cast<object>() ?? []).Select(item => _rows.GetValue(item, _ =>
    {
        var template = list.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : list.ItemTemplate;
        var row = template?.CreateContent() as View ?? new Label { Text = $"{item}" };
        row.BindingContext = item;
        row.Parent = list;
        return row;
    }));

    /// <summary>
    /// Presses, releases and clicks a button as a pointer does, or taps a tappable element.
    /// </summary>
    static int Click(VisualElement element)
    {
        if (!element.IsEnabled)
            throw new InvalidOperationException($"{element.StyleId} is disabled");
        if (element is IButton button)
        {
            button.Pressed();
            button.Released();
            button.Clicked();
            return 0;
        }
        var taps = (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList() ?? [];
        if (taps.Count == 0)
            throw new InvalidOperationException($"{element.StyleId} cannot be clicked");
        // Platform backends call the internal SendTapped on a tap; so does this one.
        var sendTapped = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic)!;
        taps.ForEach(tap => sendTapped.Invoke(tap, [element, null]));
        return 0;
    }

    /// <summary>
    /// Focuses an entry or editor, sets its text and leaves it, as typing and tabbing away does.
    /// </summary>
    static int Type(VisualElement element, string text)
    {
        if (element is not InputView input || !element.IsEnabled)
            throw new InvalidOperationException($"{element.StyleId} takes no typing");
        ((IView)input).IsFocused = true;
        input.Text = text;
        ((IView)input).IsFocused = false;
        return 0;
    }

    /// <summary>
    /// The alert dialog: printed; one with two buttons waits for `answer yes|no`, one with a single
    /// button is dismissed at once.
    /// </summary>
    Task<bool> ShowAlertAsync(Page page, AlertArguments alert)
    {
        Write($"ALERT {alert.Title}: {alert.Message} [{string.Join("/", new[] { alert.Accept, alert.Cancel }.OfType<string>())}]");
        if (alert.Accept == null || alert.Cancel == null)
            return Task.FromResult(alert.Accept != null);
        var answer = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        _alerts.Enqueue(answer);
        return answer.Task;
    }

    public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options)
    {
        Write($"OPEN URL {uri}");
        return Task.FromResult(true);
    }

    public Task<Stream> OpenAppPackageFileAsync(string filename) =>
        Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));

    public Task<bool> AppPackageFileExistsAsync(string filename) =>
        Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));

    /// <summary>
    /// The folder picker: answered by the next `pick PATH` command (`pick` alone cancels).
    /// </summary>
    public async Task<string?> PickFolderAsync()
    {
        Write("PICK FOLDER");
        return await _picks.Reader.ReadAsync();
    }

    public void Open(string path) => Write($"OPEN FOLDER {path}");

    public void ShowNotification(string title, string message) => Write($"NOTIFY {title}: {message}");

    #endregion
}
