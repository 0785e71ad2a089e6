// Stands in for the phone (Android + MAUI's Android platform): the platform handlers of the application, the window and
// the pages (a NavigationPage's requests finish at once), and the alert, prompt and action-sheet dialogs that wait
// for the user's answer.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;

namespace RegistroHorario.Device;

sealed class PlainElementHandler(PropertyMapper<IElement> mapper = null) : ElementHandler<IElement, object>(mapper ?? new PropertyMapper<IElement>())
{
    protected override object CreatePlatformElement() => new();
}

sealed class PlainPageHandler(Action<IView> attach) : ViewHandler<IView, object>(new PropertyMapper<IView>())
{
    protected override object CreatePlatformView() => new();

    public override void Invoke(string command, object args)
    {
        // Each requested page gets a handler before NavigationFinished.
        if (command == "RequestNavigation" && args is NavigationRequest request && VirtualView is IStackNavigationView stack)
        {
            foreach (var page in request.NavigationStack) attach(page);
            stack.NavigationFinished(request.NavigationStack);
        }
        else base.Invoke(command, args);
    }
}

/// <summary>A dialog on screen: an alert, a prompt or an action sheet, answered with <see cref="Answer"/>.</summary>
sealed class Dialog
{
    public string Kind { get; init; }
    public string Title { get; init; }
    public string Message { get; init; }
    public IReadOnlyList<string> Choices { get; init; }
    internal Func<string, bool> Answer { get; init; }

    public override string ToString() =>
        $"{Kind}: {Title}{(string.IsNullOrEmpty(Message) ? "" : " / " + Message.Replace('\n', ' '))}  " + string.Join(" ", Choices.Select(c => $"[{c}]"));
}

/// <summary>The app's services as the window sees them, plus the main-thread dispatcher and the three dialogs.</summary>
sealed class PhoneServices(IServiceProvider inner, UiThread ui, List<Dialog> dialogs) : IServiceProvider, IKeyedServiceProvider
{
    public object GetService(Type serviceType) => serviceType == typeof(IDispatcher) ? ui : inner.GetService(serviceType);

    public object GetKeyedService(Type serviceType, object serviceKey) => serviceKey switch
    {
        "Microsoft.Maui.Controls.DisplayAlert" => (Func<Page, AlertArguments, Task<bool>>)Alert,
        "Microsoft.Maui.Controls.DisplayPrompt" => (Func<Page, PromptArguments, Task<string>>)Prompt,
        "Microsoft.Maui.Controls.DisplayActionSheet" => (Func<Page, ActionSheetArguments, Task<string>>)Sheet,
        _ => (inner as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey),
    };

    public object GetRequiredKeyedService(Type serviceType, object serviceKey) =>
        GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No service {serviceType} keyed {serviceKey}");

    /// <summary>
    /// Unlike MAUI on Android, nothing is drawn: the dialog stays in the shared list, with its task
    /// pending, until Answer gets text that read accepts.
    /// </summary>
    Task<T> Show<T>(string kind, string title, string message, string[] choices, Func<string, (bool ok, T value)> read)
    {
        var result = new TaskCompletionSource<T>();
        Dialog dialog = null;
        dialog = new Dialog
        {
            Kind = kind, Title = title, Message = message, Choices = choices.Where(c => c != null).ToArray(),
            Answer = text =>
            {
                var (ok, value) = read(text);
                if (!ok) return false;
                lock (dialogs) dialogs.Remove(dialog);
                result.SetResult(value);
                return true;
            },
        };
        lock (dialogs) dialogs.Add(dialog);
        return result.Task;
    }

    /// <summary>
    /// Text matches a choice ignoring case, or else counts from 1: with OK and Cancel, "cancel" and
    /// "2" both give Cancel, and "3" gives null.
    /// </summary>
    internal static string Pick(IReadOnlyList<string> choices, string text) =>
        choices.FirstOrDefault(c => string.Equals(c, text, StringComparison.OrdinalIgnoreCase))
        ?? (int.TryParse(text, out int n) && n >= 1 && n <= choices.Count ? choices[n - 1] : null);

    Task<bool> Alert(Page page, AlertArguments a)
    {
        string[] choices = [a.Accept, a.Cancel];
        return Show("alert", a.Title, a.Message, choices, text =>
        {
            var c = Pick(choices.Where(x => x != null).ToArray(), text);
            return (c != null, c != null && c == a.Accept);
        });
    }

    Task<string> Prompt(Page page, PromptArguments a) =>
        Show("prompt", a.Title, a.Message, [a.Accept, a.Cancel], text => (true, text == a.Cancel ? null : text));

    Task<string> Sheet(Page page, ActionSheetArguments a)
    {
        var choices = a.Buttons.Prepend(a.Destruction).Append(a.Cancel).Where(c => c != null).ToArray();
        return Show("sheet", a.Title, null, choices, text => Pick(choices, text) is { } c ? (true, c) : (false, null));
    }
}

/// <summary>Android's sizes for the named font sizes (Micro, Small, ...) that XAML may use.</summary>
sealed class FontNamedSizes : IFontNamedSizeService
{
    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
    {
        NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22,
        NamedSize.Body => 16, NamedSize.Caption => 12, NamedSize.Header => 96, NamedSize.Title => 24, NamedSize.Subtitle => 16,
        _ => 14,
    };
}
