/*
 * Base for behaviors that keeps a reference to the attached element and mirrors its
 * BindingContext, so bindings declared on the behavior resolve against the element's data.
 * Attaching copies the context and subscribes to its changes; detaching unsubscribes and clears
 * the reference.
 */
using System;
using Xamarin.Forms;

namespace EASYKASIR.Behaviors
{
    public class BehaviorBase<T> : Behavior<T> where T : BindableObject
    {
        public T AssociatedObject { get; private set; }

        protected override void OnAttachedTo(T bindable)
        {
            base.OnAttachedTo(bindable);
            this.AssociatedObject = bindable;

            // A null context is not copied at attach time; a context set later still arrives
            // through the subscribed handler.
            if (bindable.BindingContext != null)
                this.BindingContext = bindable.BindingContext;

            bindable.BindingContextChanged += OnBindingContextChanged;
        }

        protected override void OnDetachingFrom(T bindable)
        {
            base.OnDetachingFrom(bindable);

            bindable.BindingContextChanged -= OnBindingContextChanged;

            this.AssociatedObject = null;
        }

        void OnBindingContextChanged(object sender, EventArgs e) => OnBindingContextChanged();

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            this.BindingContext = AssociatedObject.BindingContext;
        }

    }
}
