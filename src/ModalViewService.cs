using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MinnanoMeishi;
using Xamarin.Forms;

[assembly: Dependency(typeof(ModalViewService))]
namespace MinnanoMeishi
{
    /// <summary>
    /// Shows a view over the current screen as a modal page; Done closes the last one shown.
    /// Show returns once the view is shown.
    /// </summary>
    public class ModalViewService : IModalViewService
    {
        private static readonly Stack<Page> shownPages = new Stack<Page>();

        /// <summary>
        /// True while a view is shown. The page beneath stays the current screen, so it does not
        /// tell its view-model that it left or came back.
        /// </summary>
        public static bool IsShowing => shownPages.Count > 0;

        public Task Show(View formsView)
        {
            return Device.InvokeOnMainThreadAsync(async () =>
            {
                ContentPage page = new ContentPage { BackgroundColor = Color.Transparent, Content = formsView };
                NavigationPage.SetHasNavigationBar(page, false);
                shownPages.Push(page);
                await Application.Current.MainPage.Navigation.PushModalAsync(page, false);
            });
        }

        public Task Done()
        {
            return Device.InvokeOnMainThreadAsync(async () =>
            {
                if (shownPages.Count == 0)
                {
                    return;
                }
                // The view counts as shown until its page is gone, so the page beneath does not
                // take its return as an entry.
                Page page = shownPages.Peek();
                INavigation navigation = Application.Current.MainPage.Navigation;
                if (navigation.ModalStack.LastOrDefault() == page)
                {
                    await navigation.PopModalAsync(false);
                }
                shownPages.Pop();
            });
        }
    }
}
