/*
 * Runs the bindable Command when the view it is attached to loses focus. The view's BindingContext
 * is copied onto the behavior when it is attached and again on each change. A Command bound to a
 * view-model path therefore resolves against the view's own context. Both handlers are removed on
 * detach.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace MinnanoMeishi
{
    /// <summary>
    /// 入力欄からフォーカスが外れたら Command を実行する（入力の確定）。Command は入力欄の BindingContext から引く
    /// </summary>
    public class UnfocusedCommandBehavior : Behavior<VisualElement>
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(UnfocusedCommandBehavior), null);

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        protected override void OnAttachedTo(VisualElement bindable)
        {
            base.OnAttachedTo(bindable);
            // A behavior does not inherit the view's BindingContext, so without this copy a bound
            // Command would stay null.
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnBindingContextChanged;
            bindable.Unfocused += OnUnfocused;
        }

        protected override void OnDetachingFrom(VisualElement bindable)
        {
            bindable.BindingContextChanged -= OnBindingContextChanged;
            bindable.Unfocused -= OnUnfocused;
            base.OnDetachingFrom(bindable);
        }

        void OnBindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = ((BindableObject)sender).BindingContext;
        }

        void OnUnfocused(object sender, FocusEventArgs e)
        {
            // Execute gets null as its parameter, and CanExecute is never checked first.
            Command?.Execute(null);
        }
    }
}
