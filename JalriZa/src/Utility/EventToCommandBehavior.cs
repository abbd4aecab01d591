/*
 * Links a named view event to an ICommand by looking the event up through reflection when the
 * behaviour attaches, then wiring a private handler to it. EventName must be set before attaching:
 * an unknown name makes the lookup return null, and attaching then throws.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace JalriZa.Utility
{
    /// <summary>
    /// Runs Command when the attached view raises the event named by EventName, passing the
    /// event's arguments as the command parameter (e.g. ToggledEventArgs for a Switch's Toggled).
    /// </summary>
    public class EventToCommandBehavior : BehaviorBase<View>
    {
        /// <summary>
        /// Kept so that detaching removes the exact delegate instance that was added.
        /// </summary>
        Delegate eventHandler;

        public static readonly BindableProperty EventNameProperty = BindableProperty.Create("EventName", typeof(string), typeof(EventToCommandBehavior), null);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand), typeof(EventToCommandBehavior), null);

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

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            EventInfo eventInfo = AssociatedObject.GetType().GetRuntimeEvent(EventName);
            MethodInfo methodInfo = typeof(EventToCommandBehavior).GetTypeInfo().GetDeclaredMethod("OnEvent");
            // Binds OnEvent to this instance with the event's own handler type; the (object,
            // object) signature fits handlers whose arguments are reference types.
            eventHandler = methodInfo.CreateDelegate(eventInfo.EventHandlerType, this);
            eventInfo.AddEventHandler(AssociatedObject, eventHandler);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            AssociatedObject.GetType().GetRuntimeEvent(EventName).RemoveEventHandler(AssociatedObject, eventHandler);
            eventHandler = null;
            base.OnDetachingFrom(bindable);
        }

        void OnEvent(object sender, object eventArgs)
        {
            // CanExecute is checked with the same event arguments that Execute receives; a null
            // Command ignores the event.
            if (Command != null && Command.CanExecute(eventArgs))
            {
                Command.Execute(eventArgs);
            }
        }
    }
}
