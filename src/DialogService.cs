using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MinnanoMeishi;
using Xamarin.Forms;

[assembly: Dependency(typeof(DialogService))]
namespace MinnanoMeishi
{
    /// <summary>
    /// Alerts and the loading indicator on the page shown, built on Xamarin.Forms.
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

        /// <summary>
        /// The page shows the platform's busy indicator; the page stays where it is.
        /// </summary>
        public void ProgressDialogShow(string text = null)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                progressPage = CurrentPage();
                progressPage.IsBusy = true;
            });
        }

        public void ProgressDialogClose()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (progressPage != null)
                {
                    progressPage.IsBusy = false;
                    progressPage = null;
                }
            });
        }

        public bool ProgressIsVisible()
        {
            return progressPage != null;
        }
    }
}
