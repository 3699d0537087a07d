/*
 * When the Forms page's background is Transparent, this renderer clears its own Android background
 * and makes every current child of its parent view transparent, so whatever lies behind the page
 * shows through. Pages with any other color are left to the base renderer.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using Android.OS;
using AndroidX.AppCompat.Widget;
using Google.Android.Material.BottomNavigation;
using Google.Android.Material.Navigation;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using FormsView = Android.Views.View;
using AColor = Android.Graphics.Color;
using LayoutParams = Android.Views.ViewGroup.LayoutParams;
using AView = Android.Views.View;

[assembly: ExportRenderer(typeof(MinnanoMeishi.CustomContentPage), typeof(MinnanoMeishi.Droid.CustomContentPageRenderer_Droid))]
namespace MinnanoMeishi.Droid
{
    /// <summary>
    /// Android側でのContentPageのカスタム
    /// （概要）　背景が透明のContentPageを透過させる
    /// </summary>
    public class CustomContentPageRenderer_Droid : global::Xamarin.Forms.Platform.Android.PageRenderer
    {
        public CustomContentPageRenderer_Droid(Context context) : base(context)
        {
        }

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            // The check runs once per attach, after the base renderer has set up the view, so a
            // later color change is not seen here.
            if (Element.BackgroundColor == Xamarin.Forms.Color.Transparent)
            {
                Background = null;//背景をnullにする
                if (Parent is ViewGroup parentViewGroup)
                {
                    // Only children present at attach time are changed, and this renderer is one
                    // of them.
                    for (int i = 0; i < parentViewGroup.ChildCount; i++)
                    {
                        parentViewGroup.GetChildAt(i).SetBackgroundColor(Android.Graphics.Color.Transparent);
                    }
                }
                SetBackgroundColor(Element.BackgroundColor.ToAndroid());
            }
        }
    }
}
