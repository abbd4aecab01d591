/*
 * Serves as a base for Xamarin.Forms behaviors: it records the element the behavior is attached to
 * and mirrors that element's BindingContext, so bindings declared on the behavior resolve against
 * the element's data. The mirror is set on attach and kept current through the element's
 * BindingContextChanged event until detach.
 */
using System;
using Xamarin.Forms;

namespace JalriZa.Utility
{
    public class BehaviorBase<T> : Behavior<T> where T : BindableObject
    {
        public T AssociatedObject
        {
            get;
            private set;
        }

        protected override void OnAttachedTo(T bindable)
        {
            base.OnAttachedTo(bindable);

            AssociatedObject = bindable;

            // A null context is not copied, so the behavior keeps whatever context it already had.
            if (bindable.BindingContext != null)
            {
                BindingContext = bindable.BindingContext;
            }

            bindable.BindingContextChanged += OnBindingContextChanged;
        }

        protected override void OnDetachingFrom(T bindable)
        {
            base.OnDetachingFrom(bindable);
            // Unsubscribing here stops the element's later context changes from reaching a
            // detached behavior whose AssociatedObject is null.
            bindable.BindingContextChanged -= OnBindingContextChanged;
            AssociatedObject = null;
        }

        void OnBindingContextChanged(object sender, EventArgs e)
        {
            OnBindingContextChanged();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            BindingContext = AssociatedObject.BindingContext;
        }
    }
}
