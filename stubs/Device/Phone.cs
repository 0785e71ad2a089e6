// Stands in for the phone (Android + MAUI's Android platform): the handle tests and the console hold. Each boot is a
// new app process: the app, MAUI and the stand-ins load afresh in their own load context, so no static state carries
// over between phones (only what the data folder keeps, as on a phone).
using System.Reflection;
using System.Runtime.Loader;

namespace RegistroHorario.Device;

public sealed class PhoneOptions
{
    /// <summary>The web service's URL (the app's "UrlWS" setting); by default nothing answers there.</summary>
    public string Server { get; set; } = "http://127.0.0.1:9/ws";
    /// <summary>The cloud storage's base URL (the app's "UrlStorage" setting); by default nothing answers there.</summary>
    public string Storage { get; set; } = "http://127.0.0.1:9/storage";
    /// <summary>The phone's storage for this app: settings, secure storage, database, files, cache.</summary>
    public string DataDir { get; set; } = "phone-data";
    public string HeadAssembly { get; set; } = "RegistroHorario.Andrid";
    /// <summary>Runs in the phone's process before the app starts, e.g. to leave settings as an earlier run would
    /// (a lambda that captures nothing; it binds to the app's types in that process).</summary>
    public Action Setup { get; set; }
}

/// <summary>A phone with the app running. Every command runs on the phone's main thread and returns once the app
/// has settled (or waits on the user: a dialog, a popup, a file chooser). Only one phone runs at a time.</summary>
public sealed class Phone : IDisposable
{
    readonly object core;
    Phone(object core) => this.core = core;

    public static Phone Boot(PhoneOptions options)
    {
        var dir = System.IO.Path.GetDirectoryName(typeof(Phone).Assembly.Location);
        var process = new ProcessContext(dir);
        var type = process.LoadFromAssemblyPath(typeof(Phone).Assembly.Location).GetType(typeof(PhoneCore).FullName);
        using (process.EnterContextualReflection())
            return new Phone(Call(() => Activator.CreateInstance(type, options.Server, options.Storage, options.DataDir, options.HeadAssembly, Name(options.Setup))));
    }

    static string[] Name(Delegate code)
    {
        if (code == null) return null;
        if (code.Target != null && code.Target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Length > 0) throw new ArgumentException("The code must capture nothing.");
        return [code.Method.DeclaringType.Assembly.GetName().Name, code.Method.DeclaringType.FullName, code.Method.Name];
    }

    /// <summary>Runs code in the phone's process on its main thread (a lambda that captures nothing) and returns its
    /// result, which must be a framework type (string, int, ...); then waits until the app settles.</summary>
    public T InApp<T>(Func<T> code) => (T)Do(nameof(InApp), (object)Name(code));
    public void InApp(Action code) => Do(nameof(InApp), (object)Name(code));

    object Do(string name, params object[] args) => Call(() => core.GetType().GetMethod(name).Invoke(core, args));

    static object Call(Func<object> call)
    {
        try { return call(); }
        catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Throw(e.InnerException); throw; }
    }

    /// <summary>The phone is switched off: its main thread stops taking work.</summary>
    public void Dispose() => Do(nameof(Dispose));

    public string DataDir => (string)core.GetType().GetProperty("DataDir").GetValue(core);
    public string Screen() => (string)Do(nameof(Screen));
    public void Tap(int n) => Do(nameof(Tap), n);
    public void Type(int n, string text) => Do(nameof(Type), n, text);
    public void Toggle(int n) => Do(nameof(Toggle), n);
    public void Answer(string text) => Do(nameof(Answer), text);
    public void Tab(string name) => Do(nameof(Tab), name);
    public void Back() => Do(nameof(Back));
    public void Scan(string text) => Do(nameof(Scan), text);
    public void Push(string topic, IDictionary<string, string> data) => Do(nameof(Push), topic, data);
    public void Intent(IDictionary<string, string> extras) => Do(nameof(Intent), extras);
    public void Link(string uri) => Do(nameof(Link), uri);
    public void Jobs() => Do(nameof(Jobs));
    public void Location(double latitude, double longitude) => Do(nameof(Location), latitude, longitude);
    public void Offline() => Do(nameof(Offline));
    public void Online() => Do(nameof(Online));
    public void Deny(string permission) => Do(nameof(Deny), permission);
    public void Pick(string path) => Do(nameof(Pick), path);
    /// <summary>Lets time pass until the app settles again (e.g. after a background job).</summary>
    public void Wait() => Do(nameof(Wait));

    /// <summary>The assemblies of one app process; the framework's own stay shared.</summary>
    sealed class ProcessContext(string dir) : AssemblyLoadContext("phone")
    {
        protected override Assembly Load(AssemblyName name)
        {
            var path = System.IO.Path.Combine(dir, name.CultureName is { Length: > 0 } c ? c : "", name.Name + ".dll");
            // Harmony (MonoMod) makes its helpers in the default context, so it stays shared.
            return File.Exists(path) && name.Name != "0Harmony" ? LoadFromAssemblyPath(path) : null;
        }
    }
}
