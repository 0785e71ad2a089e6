// Stands in for CommunityToolkit.Maui's EventToCommandBehavior (CommunityToolkit.Maui.Behaviors):
// runs a command when a named event of the element it is attached to fires.
using System.Reflection;
using System.Windows.Input;

namespace CommunityToolkit.Maui.Behaviors;

public class EventToCommandBehavior : Behavior<VisualElement>
{
	public static readonly BindableProperty EventNameProperty = BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior));
	public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));
	public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior));

	public string EventName { get => (string)GetValue(EventNameProperty); set => SetValue(EventNameProperty, value); }
	public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
	public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

	EventInfo eventInfo;
	Delegate handler;

	protected override void OnAttachedTo(VisualElement bindable)
	{
		base.OnAttachedTo(bindable);
		// Behaviors do not inherit the binding context; the element's is followed so the bindings resolve.
		BindingContext = bindable.BindingContext;
		bindable.BindingContextChanged += OnElementBindingContextChanged;
		eventInfo = bindable.GetType().GetRuntimeEvent(EventName) ?? throw new ArgumentException($"{nameof(EventToCommandBehavior)}: no event '{EventName}' on {bindable.GetType().Name}.");
		handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, this, typeof(EventToCommandBehavior).GetMethod(nameof(OnTriggerHandled), BindingFlags.Instance | BindingFlags.NonPublic));
		eventInfo.AddEventHandler(bindable, handler);
	}

	protected override void OnDetachingFrom(VisualElement bindable)
	{
		eventInfo?.RemoveEventHandler(bindable, handler);
		bindable.BindingContextChanged -= OnElementBindingContextChanged;
		BindingContext = null;
		base.OnDetachingFrom(bindable);
	}

	void OnElementBindingContextChanged(object sender, EventArgs e) => BindingContext = ((BindableObject)sender).BindingContext;

	void OnTriggerHandled(object sender, object eventArgs)
	{
		// This stub has no EventArgsConverter. With no CommandParameter, the raw event args go to
		// the command, whereas the toolkit's behavior can convert them first.
		var parameter = CommandParameter ?? eventArgs;
		if (Command?.CanExecute(parameter) == true) Command.Execute(parameter);
	}
}
