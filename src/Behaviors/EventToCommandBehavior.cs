/*
 * Bridges a named event of a view to an ICommand by reflection. OnAttachedTo records the view,
 * copies its BindingContext, follows later context changes and hooks the event; OnDetachingFrom
 * undoes these steps in reverse. RegisterEvent builds a delegate to OnEvent that matches the
 * event's handler type and keeps it in _eventHandler, because removing the handler later needs
 * that same delegate. Changing EventName while attached moves the handler from the old event to
 * the new one.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace BralaVik.Behaviors
{
    /// <summary>
    /// Runs Command when the attached view raises the event named by EventName. The parameter is
    /// CommandParameter when set, otherwise the event arguments, passed through Converter when one
    /// is set. The behaviour takes the view's BindingContext, so Command can be bound.
    /// </summary>
    public class EventToCommandBehavior : Behavior<View>
    {
        /// <summary>
        /// The change callback re-hooks only while attached; before that, OnAttachedTo registers
        /// whatever name is set by then.
        /// </summary>
        public static readonly BindableProperty EventNameProperty = BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior), null, propertyChanged: OnEventNameChanged);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior), null);
        public static readonly BindableProperty ConverterProperty = BindableProperty.Create(nameof(Converter), typeof(IValueConverter), typeof(EventToCommandBehavior), null);

        /// <summary>
        /// Null whenever no event is hooked, which lets DeregisterEvent return early.
        /// </summary>
        private Delegate _eventHandler;

        public View AssociatedObject { get; private set; }

        public string EventName
        {
            get { return (string)GetValue(EventNameProperty); }
            set { SetValue(EventNameProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public IValueConverter Converter
        {
            get { return (IValueConverter)GetValue(ConverterProperty); }
            set { SetValue(ConverterProperty, value); }
        }

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            AssociatedObject = bindable;
            // Copying the view's BindingContext lets bindings on Command and CommandParameter
            // resolve against the same source as the view's own bindings.
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnViewBindingContextChanged;
            RegisterEvent(EventName);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            // Deregistering must come before AssociatedObject is cleared, because DeregisterEvent
            // does nothing once it is null.
            DeregisterEvent(EventName);
            bindable.BindingContextChanged -= OnViewBindingContextChanged;
            AssociatedObject = null;
            base.OnDetachingFrom(bindable);
        }

        private void OnViewBindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = AssociatedObject?.BindingContext;
        }

        private void RegisterEvent(string name)
        {
            if (string.IsNullOrEmpty(name) || AssociatedObject == null)
            {
                return;
            }

            // Looks the event up on the view's runtime type, inherited events included. An unknown
            // name throws here, and it also throws from the EventName setter while attached.
            var eventInfo = AssociatedObject.GetType().GetRuntimeEvent(name);
            if (eventInfo == null)
            {
                throw new ArgumentException($"EventToCommandBehavior: can't register the '{name}' event.");
            }

            // OnEvent takes (object, object), so CreateDelegate can bind it to handler types such
            // as EventHandler<TextChangedEventArgs> through parameter contravariance.
            var methodInfo = typeof(EventToCommandBehavior).GetTypeInfo().GetDeclaredMethod(nameof(OnEvent));
            _eventHandler = methodInfo.CreateDelegate(eventInfo.EventHandlerType, this);
            eventInfo.AddEventHandler(AssociatedObject, _eventHandler);
        }

        private void DeregisterEvent(string name)
        {
            if (string.IsNullOrEmpty(name) || AssociatedObject == null || _eventHandler == null)
            {
                return;
            }

            var eventInfo = AssociatedObject.GetType().GetRuntimeEvent(name);
            // If the event is no longer found, the handler reference is still cleared.
            eventInfo?.RemoveEventHandler(AssociatedObject, _eventHandler);
            _eventHandler = null;
        }

        private void OnEvent(object sender, object eventArgs)
        {
            if (Command == null)
            {
                return;
            }

            object parameter;
            // A set CommandParameter wins: the event arguments and Converter are then ignored.
            // Otherwise Converter gets the arguments with targetType object and a null parameter
            // and culture.
            if (CommandParameter != null)
            {
                parameter = CommandParameter;
            }
            else if (Converter != null)
            {
                parameter = Converter.Convert(eventArgs, typeof(object), null, null);
            }
            else
            {
                parameter = eventArgs;
            }

            // CanExecute is asked with the same parameter that Execute would get.
            if (Command.CanExecute(parameter))
            {
                Command.Execute(parameter);
            }
        }

        private static void OnEventNameChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var behavior = (EventToCommandBehavior)bindable;
            if (behavior.AssociatedObject == null)
            {
                return;
            }

            // Removing the old name's handler first keeps at most one event hooked at a time.
            behavior.DeregisterEvent((string)oldValue);
            behavior.RegisterEvent((string)newValue);
        }
    }
}
