/*
 * Exposes a bindable list of pages that replaces this TabbedPage's tabs whenever the bound list
 * changes. On each change, the current pages' view models get OnDestroy, then the tabs are cleared
 * and refilled in list order. The constructor turns off Android swipe paging and attaches a
 * behavior, and the back button press is consumed.
 */
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace MinnanoMeishi
{
    public class CustomTabbedPage : TabbedPage
    {

        /// <summary>
        /// Every change runs UpdateList, including a change to null.
        /// </summary>
        public static readonly BindableProperty ChildrenListProperty =
            BindableProperty.Create("ChildrenList", typeof(IList), typeof(CustomTabbedPage), default(IList), defaultBindingMode: BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) =>
            {
                UpdateList(bindable, (IList)oldValue, (IList)newValue);
            });

        public IList ChildrenList
        {
            get => (IList)GetValue(ChildrenListProperty);
            set => SetValue(ChildrenListProperty, value);
        }

        private static void UpdateList(BindableObject bindable, IList oldvalue, IList newvalue)
        {
            if (bindable is CustomTabbedPage multipage)
            {
                // Only pages whose binding context is a ViewModelBase are notified; the
                // null-conditional call skips the rest.
                if (multipage.Children != null && multipage.Children.Any())
                {
                    foreach (var page in multipage.Children)
                    {
                        (page.BindingContext as ViewModelBase)?.OnDestroy();
                    }
                }

                // Clearing before adding keeps no page from the previous list, and a null new list
                // leaves no tabs.
                multipage.Children.Clear();

                if (newvalue != null)
                {
                    // Each item is cast to Page, so a non-Page item throws mid-loop after earlier
                    // items were already added.
                    foreach (Page page in newvalue)
                        multipage.Children.Add(page);
                }
            }
        }

        public static readonly BindableProperty BottomTabIconSourceProperty =
            BindableProperty.Create("BottomTabIconSource", typeof(IEnumerable), typeof(CustomTabbedPage), default(IEnumerable), defaultBindingMode: BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) =>
            {
                ((CustomTabbedPage)bindable).BottomTabIconSource = (IEnumerable)newValue;
            });

        public IEnumerable BottomTabIconSource
        {
            get => (IEnumerable)GetValue(BottomTabIconSourceProperty);
            set => SetValue(BottomTabIconSourceProperty, value);
        }

        public CustomTabbedPage()
        {
            Xamarin.Forms.PlatformConfiguration.AndroidSpecific.TabbedPage.SetIsSwipePagingEnabled(this, false);
            Behaviors.Add(new TabbedPageBehavior());
        }

        private void UpdateTabbedPageChildrenSource()
        {
        }

        /// <summary>
        /// Returning true marks the press as handled, so back does not pop or close this page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
    }
}
