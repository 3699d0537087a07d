using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MinnanoMeishi;
using Xamarin.Forms;

[assembly: Dependency(typeof(DialogService))]
namespace MinnanoMeishi
{
    /// <summary>
    /// Alerts and the loading dialog on the page shown, built on Xamarin.Forms.
    /// </summary>
    public class DialogService : IDialogService
    {
        private Page progressPage;

        /// <summary>
        /// The page on top: the last modal, else the current page of the main navigation.
        /// </summary>
        public static Page CurrentPage()
        {
            Page page = Application.Current.MainPage;
            if (page.Navigation.ModalStack.Count > 0)
            {
                page = page.Navigation.ModalStack.Last();
            }
            return (page as NavigationPage)?.CurrentPage ?? page;
        }

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            return Device.InvokeOnMainThreadAsync(() => CurrentPage().DisplayAlert(title, message, accept, cancel));
        }

        /// <summary>
        /// An alert with one button, so it can only be closed by that button.
        /// </summary>
        public async Task<bool> InvalidCanselableDisplayAlert(string title, string message, string txt)
        {
            await Device.InvokeOnMainThreadAsync(() => CurrentPage().DisplayAlert(title, message, txt));
            return true;
        }

        public async Task<Dictionary<bool, string>> DisplayInputTextAlert(string title, string message, string accept, string cancel, string placeholder, string defaultName = "")
        {
            string text = await Device.InvokeOnMainThreadAsync(() => CurrentPage().DisplayPromptAsync(title, message, accept, cancel, placeholder, initialValue: defaultName));
            return new Dictionary<bool, string> { { text != null, text ?? "" } };
        }

        public void ProgressDialogShow(string text = null)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (progressPage != null)
                {
                    return;
                }
                progressPage = new ContentPage
                {
                    BackgroundColor = ColorManager.TranslucentBlack,
                    Content = new StackLayout
                    {
                        VerticalOptions = LayoutOptions.Center,
                        Children =
                        {
                            new ActivityIndicator { IsRunning = true, Color = Color.White },
                            new Label { Text = text ?? "", TextColor = Color.White, HorizontalOptions = LayoutOptions.Center },
                        },
                    },
                };
                await Application.Current.MainPage.Navigation.PushModalAsync(progressPage, false);
            });
        }

        public void ProgressDialogClose()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                Page page = progressPage;
                progressPage = null;
                INavigation navigation = Application.Current.MainPage.Navigation;
                if (page != null && navigation.ModalStack.LastOrDefault() == page)
                {
                    await navigation.PopModalAsync(false);
                }
            });
        }

        public bool ProgressIsVisible()
        {
            return progressPage != null;
        }
    }
}
