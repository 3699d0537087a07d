using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MinnanoMeishi
{
    /// <summary>
    /// All navigation goes through here with a page type and its view-model: the page is created,
    /// gets the view-model as BindingContext and is shown. A modal page is shown inside its own
    /// NavigationPage, so pushes from it stay inside the modal. Navigation that ends releases the
    /// ProcessManager guard, since the commands that navigate do not release it themselves.
    /// </summary>
    public static class PageManager
    {
        /// <summary>
        /// The navigation of the page shown: the top modal's, else the main page's.
        /// </summary>
        public static INavigation currentNavigation;

        private static readonly Stack<INavigation> modalNavigations = new Stack<INavigation>();

        private static T CreatePage<T>(ViewModelBase viewModel) where T : Page
        {
            T page = Activator.CreateInstance<T>();
            page.BindingContext = viewModel;
            return page;
        }

        public static void SetMainPage<T>(ViewModelBase viewModel, bool animated) where T : Page
        {
            T page = CreatePage<T>(viewModel);
            modalNavigations.Clear();
            Application.Current.MainPage = page;
            currentNavigation = page.Navigation;
            ProcessManager.OnComplete();
        }

        public static void SetNavigationMainPage<T>(ViewModelBase viewModel, bool animated) where T : Page
        {
            NavigationPage navigationPage = new NavigationPage(CreatePage<T>(viewModel));
            modalNavigations.Clear();
            Application.Current.MainPage = navigationPage;
            currentNavigation = navigationPage.Navigation;
            ProcessManager.OnComplete();
        }

        /// <param name="processComplete">false keeps the ProcessManager guard held after the push</param>
        /// <param name="parameter">not used by the push itself</param>
        public static async Task PushAsync<T>(ViewModelBase viewModel, bool animated = true, bool processComplete = true, object parameter = null) where T : Page
        {
            try
            {
                await currentNavigation.PushAsync(CreatePage<T>(viewModel), animated);
            }
            finally
            {
                if (processComplete)
                {
                    ProcessManager.OnComplete();
                }
            }
        }

        public static async Task PushModalAsync<T>(ViewModelBase viewModel, bool animated = true) where T : Page
        {
            NavigationPage navigationPage = new NavigationPage(CreatePage<T>(viewModel));
            try
            {
                modalNavigations.Push(currentNavigation);
                currentNavigation = navigationPage.Navigation;
                await Application.Current.MainPage.Navigation.PushModalAsync(navigationPage, animated);
            }
            finally
            {
                ProcessManager.OnComplete();
            }
        }

        /// <param name="processComplete">false keeps the ProcessManager guard held after the pop</param>
        /// <param name="parameter">not used by the pop itself</param>
        public static async Task PopAsync(bool animated = true, bool processComplete = true, object parameter = null)
        {
            try
            {
                await currentNavigation.PopAsync(animated);
            }
            finally
            {
                if (processComplete)
                {
                    ProcessManager.OnComplete();
                }
            }
        }

        public static async Task PopModalAsync(bool animated = true, bool processComplete = true)
        {
            try
            {
                await Application.Current.MainPage.Navigation.PopModalAsync(animated);
                if (modalNavigations.Count > 0)
                {
                    currentNavigation = modalNavigations.Pop();
                }
            }
            finally
            {
                ProcessManager.OnComplete();
            }
        }
    }
}
