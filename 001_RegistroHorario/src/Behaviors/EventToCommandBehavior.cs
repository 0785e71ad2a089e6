using System;
using System.Reflection;
using System.Windows.Input;
using Microsoft.Maui.Controls;

namespace RegistroHorario.Behaviors
{
    /// <summary>
    /// Runs Command when the attached view raises the event named by EventName. The behavior takes the
    /// view's BindingContext, so Command can be bound to the view model.
    /// </summary>
    public class EventToCommandBehavior : Behavior<View>
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public string EventName { get; set; }

        EventInfo eventInfo;
        Delegate handler;

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnBindingContextChanged;
            eventInfo = bindable.GetType().GetRuntimeEvent(EventName);
            handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, this, GetType().GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance));
            eventInfo.AddEventHandler(bindable, handler);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            eventInfo.RemoveEventHandler(bindable, handler);
            bindable.BindingContextChanged -= OnBindingContextChanged;
            base.OnDetachingFrom(bindable);
        }

        void OnBindingContextChanged(object sender, EventArgs e) => BindingContext = ((BindableObject)sender).BindingContext;

        void OnEvent(object sender, EventArgs e)
        {
            if (Command?.CanExecute(null) == true)
                Command.Execute(null);
        }
    }
}
