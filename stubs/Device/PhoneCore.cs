// Stands in for the phone (Android + MAUI's Android platform): it starts the app as Android does (the [Application]
// class, the MAUI window, the MainLauncher activity's lifecycle) and carries out what the user does on it.
using System.Reflection;
using Android.App;
using Android.Content;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Storage;
using Mopups.Pages;
using Mopups.Services;
using Application = Microsoft.Maui.Controls.Application;

namespace RegistroHorario.Device;

/// <summary>One phone with the app installed, in this load context (see <see cref="Phone"/>).</summary>
public sealed partial class PhoneCore
{
    internal readonly UiThread Ui = new();
    internal readonly Network Network = new();
    internal (double Latitude, double Longitude)? Fix;
    readonly HashSet<string> denied = new(StringComparer.OrdinalIgnoreCase);
    readonly List<string> notes = new();
    string widget;
    readonly List<Dialog> dialogs = new();
    readonly List<(Context From, Intent Intent, int Code)> forResult = new();
    MauiApplication application;
    Window window;
    IMauiContext context;
    readonly string[] environment;
    public string DataDir { get; }
    string DeniedFile => Path.Combine(DataDir, "denied_permissions");

    public PhoneCore(string server, string storage, string dataDir, string headAssembly, string[] setup)
    {
        DataDir = Directory.CreateDirectory(System.IO.Path.GetFullPath(dataDir)).FullName;
        // .NET for Android puts HOME (MyDocuments) in the app's files folder, LocalApplicationData below it
        // (.NET on Linux reads MyDocuments from XDG_DOCUMENTS_DIR).
        var home = Directory.CreateDirectory(Path.Combine(DataDir, "files")).FullName;
        environment = [Environment.GetEnvironmentVariable("HOME"), Environment.GetEnvironmentVariable("XDG_DATA_HOME"), Environment.GetEnvironmentVariable("XDG_DOCUMENTS_DIR")];
        Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", home);
        Environment.SetEnvironmentVariable("HOME", home);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(home, ".local", "share")).FullName);
        AndroidHost.DataDir = DataDir;
        AndroidHost.ExternalStorageDir = Path.Combine(DataDir, "sdcard");
        var idFile = Path.Combine(DataDir, "android_id");
        if (!File.Exists(idFile)) File.WriteAllText(idFile, Guid.NewGuid().ToString("N")[..16]);
        AndroidHost.AndroidId = File.ReadAllText(idFile);
        if (File.Exists(DeniedFile)) denied.UnionWith(File.ReadAllLines(DeniedFile));
        AndroidHost.Post = a => Ui.Dispatch(a);
        AndroidHost.AnswerPermissions = perms => perms.Select(p => Denies(p) ? Android.Content.PM.Permission.Denied : Android.Content.PM.Permission.Granted).ToArray();
        AndroidHost.ToastShown += (text, _) => Note("toast: " + text);
        AndroidHost.StatusBarColorChanged += c => Note("status bar: " + c);
        AndroidHost.ActivityStarted += Started;
        AndroidHost.ActivityFinished += a => Note("closed: " + a.GetType().Name);
        AndroidHost.WidgetUpdated += ShowWidget;
        AndroidHost.CreatePlatformWindow = (activity, state) => CreateWindow();
        Ui.Crashed += e => Note("crash: " + e);
        Ui.AfterWork = Attach;
        DispatcherProvider.SetCurrent(Ui);
        DependencyService.RegisterSingleton<Microsoft.Maui.Controls.Internals.IFontNamedSizeService>(new FontNamedSizes());
        Essentials.Install(this);
        if (server != null) Preferences.Set("UrlWS", server);
        if (storage != null) Preferences.Set("UrlStorage", storage);

        if (setup != null) InApp(setup);
        var head = Assembly.Load(headAssembly);
        LoadAll(head, new HashSet<string>());
        var applicationType = head.GetTypes().Single(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
        var launcher = head.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
        Run(() =>
        {
            var ctor = applicationType.GetConstructors().First();
            application = (MauiApplication)ctor.Invoke(ctor.GetParameters().Select(p => p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray());
            application.OnCreate();
            context = new MauiContext(new PhoneServices(application.Services, Ui, dialogs));
            Handle(application.Application, new PlainElementHandler());
            AndroidHost.Launch(new Intent(application, launcher) { Action = "android.intent.action.MAIN" });
        });
    }

    /// <summary>Loads every assembly the app ships, as the runtime has the whole package at hand: XAML read at run time
    /// finds a library's xmlns only in assemblies already loaded.</summary>
    static void LoadAll(Assembly assembly, HashSet<string> seen)
    {
        foreach (var name in assembly.GetReferencedAssemblies())
            if (seen.Add(name.Name))
                try { LoadAll(Assembly.Load(name), seen); } catch (FileNotFoundException) { }
    }

    /// <summary>What MauiAppCompatActivity.OnCreate does: the app's window, its handler, and the window's Created (App.OnStart).</summary>
    void CreateWindow()
    {
        window = (Window)application.Application.CreateWindow(new ActivationState(context));
        // As Android's window handler does, a new root page gets its platform view at once (alerts on it show).
        Handle(window, new PlainElementHandler(new PropertyMapper<IElement> { [nameof(IWindow.Content)] = (_, _) => Attach() }));
        Attach();
        ((IWindow)window).Created();
        ((IWindow)window).Activated();
    }

    void Handle(IElement element, IElementHandler handler)
    {
        handler.SetMauiContext(context);
        element.Handler = handler;
    }

    /// <summary>Gives every page on screen (pages, tabs, stacks, modals, popups) a platform handler, as Android's renderer would.</summary>
    void Attach()
    {
        if (window == null || window.Handler == null) return;
        var pages = new List<Page> { window.Page };
        pages.AddRange(window.Navigation.ModalStack);
        pages.AddRange(MopupService.Instance.PopupStack);
        for (int i = 0; i < pages.Count; i++)
        {
            var page = pages[i];
            if (page == null) continue;
            AttachPage(page);
            if (page is NavigationPage nav) pages.AddRange(nav.Navigation.NavigationStack);
            if (page is TabbedPage tabs) pages.AddRange(tabs.Children);
            if (page is FlyoutPage flyout) pages.AddRange([flyout.Flyout, flyout.Detail]);
        }
    }

    void AttachPage(IView page)
    {
        if (page.Handler == null) Handle(page, new PlainPageHandler(AttachPage));
    }

    void Started(Context from, Intent intent, int code)
    {
        if (intent.ActivityType != null) { AndroidHost.Launch(intent); return; }
        var target = intent.Action == Android.Content.Intent.ActionChooser ? intent.Extras.GetValueOrDefault(Android.Content.Intent.ExtraIntent) as Intent ?? intent : intent;
        if (code >= 0) { lock (dialogs) forResult.Add((from, intent, code)); Note($"waiting: {target.Action} {target.Type} (answer with: pick PATH)"); }
        else Note($"opened: {target.Action} {target.Data} {target.Type}".TrimEnd());
    }

    internal void Note(string text) { lock (notes) notes.Add(text); }

    /// <summary>The home screen's widget: its texts, noted when they change.</summary>
    void ShowWidget(ComponentName provider, Android.Widget.RemoteViews views)
    {
        var text = $"widget {provider.ClassName.Split('.').Last()}: {string.Join(" | ", views.Texts.Values)}";
        lock (notes) if (text != widget) notes.Add(widget = text);
    }

    internal bool Denies(string permission) => denied.Any(d => permission.EndsWith(d, StringComparison.OrdinalIgnoreCase));

    bool WaitingOnUser()
    {
        lock (dialogs) return dialogs.Count > 0 || forResult.Count > 0 || MopupService.Instance.PopupStack.Count > 0;
    }

    /// <summary>Runs an action on the main thread, then waits until the app has settled.</summary>
    void Run(Action action)
    {
        int baseline = UiThread.PoolBusy();
        Ui.Invoke(action);
        Ui.Settle(WaitingOnUser, baseline, TimeSpan.FromSeconds(30));
    }

    IServiceProvider Services => application.Services;

    /// <summary>Runs the named method (a test's lambda) in this process, on the main thread.</summary>
    public object InApp(string[] code)
    {
        var type = Assembly.Load(code[0]).GetType(code[1]);
        var method = type.GetMethod(code[2], BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        var target = method.IsStatic ? null : type.GetField("<>9", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(null) ?? Activator.CreateInstance(type);
        object result = null;
        Run(() => result = method.Invoke(target, null));
        return result;
    }

    public void Tap(int n) => Run(() => TapElement(Element(n)));
    public void Type(int n, string text) => Run(() => TypeInto(Element(n), text));
    public void Toggle(int n) => Run(() => ToggleElement(Element(n)));
    public void Tab(string name) => Run(() => SelectTab(name));
    public void Back() => Run(GoBack);
    public void Wait() => Run(() => { });
    public void Dispose()
    {
        Ui.Stop();
        Environment.SetEnvironmentVariable("HOME", environment[0]);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", environment[1]);
        Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", environment[2]);
    }

    public void Answer(string text) => Run(() =>
    {
        Dialog dialog;
        lock (dialogs) dialog = dialogs.FirstOrDefault() ?? throw new InvalidOperationException("No alert, prompt or action sheet is shown.");
        if (!dialog.Answer(text)) throw new ArgumentException($"'{text}' is not one of: {string.Join(", ", dialog.Choices)}");
    });

    public void Scan(string text) => Run(() =>
    {
        var camera = Visible().Select(v => v.Element).OfType<Camera.MAUI.CameraView>().FirstOrDefault() ?? throw new InvalidOperationException("No camera is on screen.");
        camera.DetectBarcode(text);
    });

    public void Push(string topic, IDictionary<string, string> data) => Run(() =>
    {
        if (!Plugin.FirebasePushNotifications.CrossFirebasePushNotification.Current.ReceiveOnTopic(topic, data.ToDictionary(p => p.Key, p => (object)p.Value)))
            Note($"push: nobody here is subscribed to {topic}");
    });

    /// <summary>A new intent to the running singleTop activity: OnNewIntent, then OnResume.</summary>
    public void Intent(IDictionary<string, string> extras) => Run(() =>
    {
        var intent = new Android.Content.Intent();
        foreach (var (k, v) in extras) intent.PutExtra(k, v);
        NewIntent(intent);
    });

    /// <summary>The user follows a link Android hands to the app: a VIEW intent with the URI to the running singleTop activity.</summary>
    public void Link(string uri) => Run(() => NewIntent(new Android.Content.Intent(Android.Content.Intent.ActionView) { Data = Android.Net.Uri.Parse(uri) }));

    static void NewIntent(Intent intent)
    {
        var activity = AndroidHost.CurrentActivity;
        activity.PerformNewIntent(intent);
        activity.PerformResume();
    }

    /// <summary>The OS runs every registered background job.</summary>
    public void Jobs() => Run(() =>
    {
        var manager = Services.GetRequiredService<Shiny.Jobs.IJobManager>();
        Note("jobs: " + string.Join(", ", manager.GetJobs().Select(j => j.Identifier)));
        // As the OS logs it, a job that fails is told.
        manager.RunAll().ContinueWith(t => Note("jobs failed: " + t.Exception.GetBaseException().Message), TaskContinuationOptions.OnlyOnFaulted);
    });

    public void Location(double latitude, double longitude) => Run(() => Fix = (latitude, longitude));
    public void Offline() => Run(() => Network.Set(false));
    public void Online() => Run(() => Network.Set(true));

    public void Deny(string permission) => Run(() =>
    {
        denied.Add(permission);
        File.WriteAllLines(DeniedFile, denied);
        AndroidHost.Granted.RemoveWhere(Denies);
    });

    /// <summary>Answers the file chooser an activity started for a result with a file of the phone.</summary>
    public void Pick(string path) => Run(() =>
    {
        (Context from, Intent, int code) chooser;
        lock (dialogs)
        {
            if (forResult.Count == 0) throw new InvalidOperationException("No file chooser is open.");
            chooser = forResult[0];
            forResult.RemoveAt(0);
        }
        var (from, _, code) = chooser;
        var data = new Android.Content.Intent { Data = AndroidHost.OfferDocument(Path.GetFullPath(path)) };
        ((Activity)from).PerformActivityResult(code, Result.Ok, data);
    });

    void GoBack()
    {
        // The navigation bar's back arrow when the stack has one; else the system back key, which goes to the activity.
        var nav = PagePath().OfType<NavigationPage>().LastOrDefault();
        if (nav != null && nav.Navigation.NavigationStack.Count > 1 && NavigationPage.GetHasBackButton(nav.CurrentPage))
            nav.PopAsync();
        else AndroidHost.CurrentActivity?.PerformBackPressed();
    }

    void SelectTab(string name)
    {
        var tabs = PagePath().OfType<TabbedPage>().LastOrDefault() ?? throw new InvalidOperationException("No tabs on screen.");
        tabs.CurrentPage = tabs.Children.FirstOrDefault(c => string.Equals(c.Title, name, StringComparison.OrdinalIgnoreCase))
            ?? (int.TryParse(name, out int i) && i >= 1 && i <= tabs.Children.Count ? tabs.Children[i - 1] : throw new ArgumentException($"No tab '{name}'."));
    }

    /// <summary>The pages from the window's root to the one in front (modals, stacks, tabs).</summary>
    List<Page> PagePath()
    {
        var path = new List<Page>();
        var page = window?.Navigation.ModalStack.LastOrDefault() ?? window?.Page;
        while (page != null)
        {
            path.Add(page);
            page = page switch
            {
                NavigationPage n => n.CurrentPage,
                TabbedPage t => t.CurrentPage,
                FlyoutPage f => f.Detail,
                _ => null,
            };
        }
        return path;
    }

    internal Page Front => PagePath().LastOrDefault();
    internal PopupPage Popup => MopupService.Instance.PopupStack.LastOrDefault();
}
