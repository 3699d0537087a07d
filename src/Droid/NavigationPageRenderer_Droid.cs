/*
 * Replaces the default Android NavigationPage renderer. The toolbar is styled from the current
 * CustomContentPage, or from the first child of a CustomTabbedPage: title, subtitle, colors,
 * navigation icon and click handler, an optional shadow, and a text button for the first toolbar
 * item. SetNavigation fetches the base renderer's private toolbar by reflection and caches it and
 * the page in fields. UpdateRightItem reads those fields, so every call to it comes after
 * SetNavigation. Both methods run again on layout, size changes, pop-to-root, view detaching and
 * page property changes.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;
using AView = Android.Views.View;
using ResourceManager = Xamarin.Forms.Platform.Android.ResourceManager;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

[assembly: ExportRenderer(typeof(Xamarin.Forms.NavigationPage), typeof(MinnanoMeishi.Droid.NavigationPageRenderer_Droid))]
namespace MinnanoMeishi.Droid
{
    /// <summary>
    /// Android側ナビゲーションページのレンダラー
    /// </summary>
    public class NavigationPageRenderer_Droid : Xamarin.Forms.Platform.Android.AppCompat.NavigationPageRenderer
    {
        /// <summary>
        /// Kept to create the right-hand button in UpdateRightItem.
        /// </summary>
        Context _context;

        /// <summary>
        /// コンテクストを指定して、コンストラクタを呼ぶ
        /// </summary>
        /// <param name="context"></param>
        public NavigationPageRenderer_Droid(Context context) : base(context)
        {
            _context = context;
        }

        /// <summary>
        /// Overwritten by each SetNavigation call and read by UpdateRightItem. Either field may be
        /// null when no toolbar or matching page is found.
        /// </summary>
        Toolbar toolbar;
        CustomContentPage page;
        NavigationPage _navigationPage;

        protected override void OnElementChanged(ElementChangedEventArgs<NavigationPage> e)
        {
            base.OnElementChanged(e);
            // Unhooking the old page stops it from still triggering this renderer's toolbar
            // updates.
            if (e.OldElement != null) e.OldElement.PropertyChanged -= _navigationPage_PropertyChanged;
            if (e.NewElement == null) return;
            _navigationPage = e.NewElement;
            _navigationPage.PropertyChanged += _navigationPage_PropertyChanged;
        }

        private void _navigationPage_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_navigationPage == null) return;
            // A CurrentPage change matches both this block and the next, so SetNavigation runs
            // twice for it. A "Renderer" change runs only this block.
            if (e.PropertyName == "Renderer" || e.PropertyName == NavigationPage.CurrentPageProperty.PropertyName)
            {
                SetNavigation();
                UpdateRightItem();
            }

            if (e.PropertyName == NavigationPage.CurrentPageProperty.PropertyName)
            {
                SetNavigation();
            }
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            base.OnLayout(changed, left, top, right, bottom);

            SetNavigation();
        }

        /// <summary>
        /// レンダラーのサイズが変更された時に呼ばれる
        /// </summary>
        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);
            SetNavigation();
            UpdateRightItem();
        }

        protected override System.Threading.Tasks.Task<bool> OnPopToRootAsync(Page page, bool animated)
        {
            // The base task is returned without awaiting, so the toolbar is updated right after
            // the pop starts, not after it finishes.
            var pageTask = base.OnPopToRootAsync(page, animated);

            SetNavigation();
            UpdateRightItem();

            return pageTask;
        }

        /// <summary>
        /// ビューが親から切り離された時に呼ばれる
        /// </summary>
        protected override void DetachViewsFromParent(int start, int count)
        {
            base.DetachViewsFromParent(start, count);
            SetNavigation();
            UpdateRightItem();
        }

        /// <summary>
        /// ナビゲーションを設定する
        /// </summary>
        private void SetNavigation()
        {
            // The private _toolbar field of the base class is read by name. If that field is not
            // found, toolbar becomes null and the styling below is skipped.
            var toolbarField = typeof(Xamarin.Forms.Platform.Android.AppCompat.NavigationPageRenderer).GetField("_toolbar", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            toolbar = (Toolbar)toolbarField?.GetValue(this);

            // The height is stored once, in density-independent units, while the shared value is
            // still below 1. For example, 168 px at density 3 gives 56.
            if (DisplaySizeManager.navigationBarHeight < 1 && toolbar != null)
            {
                DisplaySizeManager.navigationBarHeight = toolbar.Height / DisplaySizeManager.density;
            }
            
            page = Element?.CurrentPage as CustomContentPage;

            //	CustomContentPage が取得できない時には、 CustomTabbedPage を試す
            if (page == null)
            {
                var tabbedPage = Element?.CurrentPage as CustomTabbedPage;
                if (tabbedPage != null)
                {
                    // The first tab's page is used whichever tab is selected.
                    page = tabbedPage.Children[0] as CustomContentPage;
                }
            }

            if (page != null && toolbar != null)
            {

                toolbar.SetTitleTextAppearance(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity, Resource.Style.ToolbarTitle);
                toolbar.SetTitleTextColor(page.ToolbarItemTextColor.ToAndroid());

                if (toolbar.Title != page.Title)
                {
                    toolbar.Title = page.Title;
                }

                // A non-empty subtitle is set, with the toolbar text color, only when it differs.
                // An empty or null subtitle clears it.
                if (!string.IsNullOrEmpty(page?.Subtitle) && (toolbar.Subtitle != page?.Subtitle))
                {
                    toolbar.Subtitle = page?.Subtitle;
                    toolbar.SetSubtitleTextColor(page.ToolbarItemTextColor.ToAndroid());
                }
                else if (string.IsNullOrEmpty(page?.Subtitle))
                {
                    toolbar.Subtitle = null;
                }

                // With a title the logo is dropped; without one, any logo stays.
                if (!string.IsNullOrEmpty(page?.Title))
                {
                    // アイコンを消す
                    toolbar.Logo = null;
                }

                if (page?.NavigationIcon != null)
                {
                    // A drawable that cannot be resolved is ignored and the previous icon stays,
                    // but the click handler is still swapped.
                    try
                    {
                        toolbar.SetNavigationIcon(ResourceManager.GetDrawableByName(page.NavigationIcon.File));
                    }
                    catch (Exception)
                    {

                    }
                    // Removing both handlers before adding one keeps exactly one attached, however
                    // often this runs.
                    toolbar.NavigationClick -= OnNavigationClickedPop;
                    toolbar.NavigationClick -= OnNavigationClicked;
                    toolbar.NavigationClick += OnNavigationClicked;
                }
                else if (page != null && PageManager.currentNavigation.NavigationStack.Count >= 2 && NavigationPage.GetHasBackButton(page))
                {
                    // 戻るアイコン指定
                    toolbar.SetNavigationIcon(Resource.Drawable.back_icon_custom);
                    //戻るボタンクリック時
                    toolbar.NavigationClick -= OnNavigationClicked;
                    // Routes the click to the pop handler in the same way. When neither branch
                    // applies, the icon and handler stay as the last call left them.
                    toolbar.NavigationClick -= OnNavigationClickedPop;
                    toolbar.NavigationClick += OnNavigationClickedPop;
                }
                // Elevation exists only from API 21, so on older devices no shadow is applied even
                // when the page asks for one.
                if((page?.NavigationBarShadow ?? false) && (int)Android.OS.Build.VERSION.SdkInt >= 21)
                {
                    toolbar.Elevation = 4f;
                    var activity = this.Context as Activity;
                    var content = activity?.Window?.DecorView?.FindViewById<FrameLayout>(Android.Resource.Id.Content);
                    if (content != null && activity != null)
                    {
                        // The gradient runs from gray on the left to transparent on the right and
                        // is drawn over the whole activity content frame.
                        var drawable = new GradientDrawable(GradientDrawable.Orientation.RightLeft, new int[] { Android.Graphics.Color.Transparent.ToArgb(), Android.Graphics.Color.Gray.ToArgb() });
                        drawable.SetCornerRadius(0f);
                        content.Foreground = drawable;
                    }
                }
                
                this.ForceLayout();
            }
        }

        /// <summary>
        /// 右アイコンエリアを更新
        /// </summary>
        private void UpdateRightItem()
        {
            // Nothing happens unless the cached page's first toolbar item has text. A new Button
            // then replaces the action view of the toolbar menu's first item.
            if (page != null && page.ToolbarItems.Any() && !string.IsNullOrEmpty(page.ToolbarItems.First().Text) && toolbar != null)
            {
                Android.Widget.Button rightButton = new Android.Widget.Button(_context);
                rightButton.SetBackgroundColor(Android.Graphics.Color.Transparent);
                rightButton.SetText(page.ToolbarItems.First().Text, TextView.BufferType.Normal);
                rightButton.SetTextColor(page.ToolbarItemTextColor.ToAndroid());
                // The button is new, so the removal detaches nothing and exactly one handler ends
                // up on it.
                rightButton.Click -= Btn_Click;
                rightButton.Click += Btn_Click;
                toolbar.Menu.GetItem(0).SetActionView(rightButton);
            }
        }

        /// <summary>
        /// 右ボタンが押された時の設定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_Click(object sender, EventArgs e)
        {
            // The page is looked up again at click time instead of taken from the cached field,
            // and only a CustomContentPage is handled.
            var page = Element?.CurrentPage as CustomContentPage;
            if (page == null) return;
            if (!page.ToolbarItems.Any()) return;
            if (page.ToolbarItems.First().Command == null) return;
            // The command runs only when it exists and CanExecute is true for the item's
            // parameter.
            if (!page.ToolbarItems.First().Command.CanExecute(page.ToolbarItems.First().CommandParameter)) return;
            page.ToolbarItems.First().Command.Execute(page.ToolbarItems.First().CommandParameter);
        }

        /// <summary>
        /// ナビゲーションをクリックした時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnNavigationClicked(object sender, Toolbar.NavigationClickEventArgs e) //OnNavigationClicked
        {
            // Uses the same lookup as SetNavigation, including the first-tab fallback. This
            // handler is attached only for pages with a NavigationIcon.
            var page = Element.CurrentPage as CustomContentPage;

            //	CustomContentPage が取得できない時には、 CustomTabbedPage を試す
            if (page == null)
            {
                var tabbedPage = Element?.CurrentPage as CustomTabbedPage;
                if (tabbedPage != null)
                {
                    page = tabbedPage.Children[0] as CustomContentPage;
                }
            }

            if (page == null) return;
            // Without a command, or when CanExecute is false, the click does nothing.
            if (page.NavigationCommand != null && page.NavigationCommand.CanExecute(page.NavigationCommandParameter))
            {
                page.NavigationCommand.Execute(page.NavigationCommandParameter);
            }
        }

        private void OnNavigationClickedPop(object sender, Toolbar.NavigationClickEventArgs e) //OnNavigationClicked
        {
            // Back navigation is handed to PageManager.PopAsync, and its task is not awaited.
            PageManager.PopAsync(true, true, null);
        }

    }
}
