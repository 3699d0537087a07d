/*
 * Builds the text edit page. On each size change it gives its view model a fresh command that
 * scrolls FontList to the passed item index, centred and animated, on the main thread.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinnanoMeishi
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextEditPage : CustomContentPage
    {
        public TextEditPage()
        {
            InitializeComponent();

            SizeChanged += (sender, args) =>
            {
                ((TextEditPageViewModel) BindingContext).FontListScrollToCmd = new Command((obj) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        FontList.ScrollTo((int) obj, -1, ScrollToPosition.Center, true);
                    });
                });
            };
        }

    }
}
