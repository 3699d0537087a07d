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
        private readonly Stack<Page> shownPages = new Stack<Page>();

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
                Page page = shownPages.Pop();
                INavigation navigation = Application.Current.MainPage.Navigation;
                if (navigation.ModalStack.LastOrDefault() == page)
                {
                    await navigation.PopModalAsync(false);
                }
            });
        }
    }
}
