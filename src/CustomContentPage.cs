/*
 * Page base class whose bindable properties hold navigation bar settings (icon, command and its
 * parameter, toolbar text colour, subtitle, shadow) and whose appearing and disappearing hooks
 * forward to a ViewModelBase binding context. The forwarding reads the shared static flag
 * ModalViewService.IsShowing each time, so OnEntry and OnExit are skipped whenever that flag is
 * set. The binding context has to be in place before the page appears for the view-model to be
 * told.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace MinnanoMeishi
{
    /// <summary>
    /// Page base: tells its view-model when it appears and disappears (a view shown over it by
    /// IModalViewService does neither), and carries the navigation
    /// bar settings that the navigation renderer reads.
    /// </summary>
    public class CustomContentPage : ContentPage
    {
        /// <summary>
        /// Defaults to null, so a page that sets no icon has none.
        /// </summary>
        public static readonly BindableProperty NavigationIconProperty =
            BindableProperty.Create(nameof(NavigationIcon), typeof(FileImageSource), typeof(CustomContentPage), null);

        public FileImageSource NavigationIcon
        {
            get => (FileImageSource)GetValue(NavigationIconProperty);
            set => SetValue(NavigationIconProperty, value);
        }

        /// <summary>
        /// Defaults to null; this class only holds the command and never executes it.
        /// </summary>
        public static readonly BindableProperty NavigationCommandProperty =
            BindableProperty.Create(nameof(NavigationCommand), typeof(ICommand), typeof(CustomContentPage), null);

        public ICommand NavigationCommand
        {
            get => (ICommand)GetValue(NavigationCommandProperty);
            set => SetValue(NavigationCommandProperty, value);
        }

        public static readonly BindableProperty NavigationCommandParameterProperty =
            BindableProperty.Create(nameof(NavigationCommandParameter), typeof(object), typeof(CustomContentPage), null);

        public object NavigationCommandParameter
        {
            get => GetValue(NavigationCommandParameterProperty);
            set => SetValue(NavigationCommandParameterProperty, value);
        }

        /// <summary>
        /// Defaults to Color.Black rather than Color.Default, so a page that never sets it still
        /// carries a concrete colour.
        /// </summary>
        public static readonly BindableProperty ToolbarItemTextColorProperty =
            BindableProperty.Create(nameof(ToolbarItemTextColor), typeof(Color), typeof(CustomContentPage), Color.Black);

        public Color ToolbarItemTextColor
        {
            get => (Color)GetValue(ToolbarItemTextColorProperty);
            set => SetValue(ToolbarItemTextColorProperty, value);
        }

        public static readonly BindableProperty SubtitleProperty =
            BindableProperty.Create(nameof(Subtitle), typeof(string), typeof(CustomContentPage), null);

        public string Subtitle
        {
            get => (string)GetValue(SubtitleProperty);
            set => SetValue(SubtitleProperty, value);
        }

        /// <summary>
        /// False by default, so each page has to turn the shadow on itself.
        /// </summary>
        public static readonly BindableProperty NavigationBarShadowProperty =
            BindableProperty.Create(nameof(NavigationBarShadow), typeof(bool), typeof(CustomContentPage), false);

        public bool NavigationBarShadow
        {
            get => (bool)GetValue(NavigationBarShadowProperty);
            set => SetValue(NavigationBarShadowProperty, value);
        }

        /// <summary>
        /// The base handler runs before the view-model is told. The as-cast skips a null binding
        /// context or one that is not a ViewModelBase.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // If IsShowing is still true when the page reappears, OnEntry is skipped, and nothing
            // here calls it later.
            if (!ModalViewService.IsShowing)
            {
                (BindingContext as ViewModelBase)?.OnEntry();
            }
        }

        /// <summary>
        /// Mirrors OnAppearing, with the base handler first. OnEntry and OnExit pair up only when
        /// the flag reads the same at both moments.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (!ModalViewService.IsShowing)
            {
                (BindingContext as ViewModelBase)?.OnExit();
            }
        }
    }
}
