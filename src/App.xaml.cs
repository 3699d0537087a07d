/*
 * Picks the first screen when the app is built and starts App Center analytics and crash reporting
 * when the app starts. A null or empty device identifier opens the slide pages; otherwise the top
 * page opens inside a navigation page and receives the push type passed to the constructor.
 */
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;

namespace MinnanoMeishi
{
    public partial class App : Application
    {
        public static bool CreateTemplateMode { get => false; } // DBを開いた時のレイアウトでテンプレートを作る場合はtrueを設定する

        string droidKey = "YOUR_ANDROID_APPCENTER_SECRET";
        string iOSKey = "YOUR_IOS_APPCENTER_SECRET";

        public App(PushNotificationManager.PushType pushType)
        {
            InitializeComponent();
            // Runs before either main page is set, so the flow list view is ready before any page
            // uses it.
            DLToolkit.Forms.Controls.FlowListView.Init();

            if (string.IsNullOrEmpty(DeviceInfoManager.Instance.Udid))
            {
                PageManager.SetMainPage<SlidePage>(new SlidePageViewModel(), true);
            }
            else
            {
                PageManager.SetNavigationMainPage<TopPage>(new TopPageViewModel(pushType,true,false), true);
            }
        }

        protected override void OnStart()
        {
            // Both platform keys go in one semicolon-separated string, and App Center uses the one
            // for the running platform.
            AppCenter.Start("android=" + droidKey + ";" +
                            "ios=" + iOSKey,
                            typeof(Analytics), typeof(Crashes));
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
