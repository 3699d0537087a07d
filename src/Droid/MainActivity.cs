/*
 * The Android launcher activity. It initializes the Facebook, Forms, carousel, image-cache,
 * Firebase and current-activity libraries, measures the screen into DisplaySizeManager, and starts
 * App with the push type passed in the launch intent. It also adjusts the window so web views
 * resize around the keyboard, and forwards permission results to the Permissions plugin. Activity
 * results are routed either to ContactPickerEvent, when the contact picker returns, or to a
 * one-shot callback stored by the StartActivity overload. The Resources override resets the
 * configuration to defaults.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidX.Core.App;
using Firebase;
using Firebase.Iid;
using Plugin.CurrentActivity;
using Plugin.Media;
using Plugin.Permissions;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Facebook;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Application = Xamarin.Forms.Application;
using Color = Android.Graphics.Color;
using Path = System.IO.Path;
using Point = Android.Graphics.Point;
using Uri = Android.Net.Uri;

namespace MinnanoMeishi.Droid
{
    [Activity(Label = "みんなの名刺2", Icon = "@mipmap/icon", Theme = "@style/MyTheme.Splash", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// Set in OnCreate before LoadApplication, so shared code can reach the running activity;
        /// it is null until then.
        /// </summary>
        public static MainActivity mainActivity;

        #region Firebase
        global::Firebase.Analytics.FirebaseAnalytics firebaseAnalytics;
        #endregion

        #region RequestCodes
        public class RequestCode
        {
            /// <summary>
            /// Used as a request code for StartActivity; PICK_CONTACT below uses a separate value,
            /// 1111.
            /// </summary>
            public const int WebViewFileChooser = 1;
        }
        #endregion

        /// <summary>
        /// Web画面からのインテント(ファイルチューザー)復帰時の処理
        /// </summary>
        private Action<int, Result, Intent> ResultCallback;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // These layout resources must be assigned before base.OnCreate, which uses them to
            // build the Forms tab bar and toolbar.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            global::Xamarin.Facebook.FacebookSdk.SdkInitialize(this);
            global::Xamarin.Facebook.AppEvents.AppEventsLogger.ActivateApp(this.Application);

            // Replaces the splash theme named in the Activity attribute before base.OnCreate, so
            // the splash style shows only while the app is launching.
            base.SetTheme(Resource.Style.MainTheme);
            base.OnCreate(savedInstanceState);

            // Flags must be set before Forms.Init, or the experimental CollectionView stays
            // unavailable.
            Forms.SetFlags(new string[] { "CollectionView_Experimental" });
            Xamarin.Forms.Forms.Init(this, savedInstanceState);

            CarouselView.FormsPlugin.Android.CarouselViewRenderer.Init();
            FFImageLoading.Forms.Platform.CachedImageRenderer.Init(true);

            // Autofill is turned off for the whole window tree only on Android 8.0 and 8.1.
            if (Build.VERSION.SdkInt == BuildVersionCodes.O || Build.VERSION.SdkInt == BuildVersionCodes.OMR1)
            {
                Window.DecorView.ImportantForAutofill = ImportantForAutofill.NoExcludeDescendants;
            }
            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            global::Firebase.FirebaseApp.InitializeApp(this);
            firebaseAnalytics = global::Firebase.Analytics.FirebaseAnalytics.GetInstance(this);

            // Runs on a thread-pool thread so the Firebase instance-ID access and the subscription
            // to the "all" topic do not block startup.
            Task.Run(() =>
            {
                #region FIrebaseトークン初期化・購読（アクセサー呼び出し）
                var token = FirebaseInstanceId.Instance;
                Firebase.Messaging.FirebaseMessaging.Instance.SubscribeToTopic("all");
                #endregion
            });

            // Runs before LoadApplication so views such as DesignLineAlertView find
            // DisplaySizeManager filled in when App builds them.
            GetDisplaySize();

            #region ステータスバーの背景色
            Window.SetStatusBarColor(Android.Graphics.Color.ParseColor(ColorManager.MainColorStr));
            #endregion

            //プッシュ通知起動時のプッシュ種類を取得
            var pushTypeValue = Intent.GetIntExtra("pushType", (int)PushNotificationManager.PushType.None);
            // Parses the numeric string; without a "pushType" extra the default makes the result
            // PushType.None.
            var pushType = (PushNotificationManager.PushType)Enum.Parse(typeof(PushNotificationManager.PushType), pushTypeValue.ToString());

            mainActivity = this;

            //FCMのチャネルを作成する
            new MyFirebaseMessagingService().CreateFCMNotificationChannel();

            #region Web状キーボード回避
            // App receives the push type from the launch intent.
            base.LoadApplication(new App(pushType));
            // Must follow LoadApplication because it reads Xamarin.Forms.Application.Current.
            WebviewHideKeyboardMeasures();
            #endregion
        }

        private void WebviewHideKeyboardMeasures()
        {
            // The reflection and window-flag steps apply only on API 21 and later.
            if ((int)Build.VERSION.SdkInt >= 21)
            {
                // Any exception in this block is swallowed, and the remaining steps in it are
                // skipped.
                try
                {
                    //ナビゲーションの高さ分、読み込まれるWebViewのキーボードが上がるため0をセットする
                    this.Window.DecorView.SystemUiVisibility = 0;

                    //ステータスバーの高さを取得しているが、ステータスバー表示・非表示に関わらず取得しているため、抽象的に表示高さを0にする
                    var field = typeof(FormsAppCompatActivity).GetField("_statusBarHeight",
                        System.Reflection.BindingFlags.NonPublic
                        | System.Reflection.BindingFlags.Instance);
                    // Writes a private field of FormsAppCompatActivity through reflection; the
                    // status bar height is zeroed so Forms lays out without that offset.
                    field.SetValue(this, 0);

                    //一部の端末、キーボード表示時に左上にアクティビティ部分が移動し大きくなる現象を止める
                    this.Window.ClearFlags(WindowManagerFlags.TranslucentStatus);
                    this.Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
                }
                catch (Exception)
                {
                }
            }
            // Applied at every API level, so the window shrinks when the soft keyboard opens
            // instead of panning.
            Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);

        }

        /// <summary>
        /// 画面サイズ取得メソッド
        /// </summary>
        private void GetDisplaySize()
        {
            // All results are in density-independent units, that is, pixels divided by density.
            double statusBarHeight = 0;
            double displayOrigHeight = 0;
            double dispHeight = 0;
            double dispWidth = 0;
            var density = 1.0;

            var resources = Android.App.Application.Context.Resources;
            int resourceId = resources.GetIdentifier("status_bar_height", "dimen", "android");

            // For example, 1080x1920 pixels at density 3.0 gives a width of 360 and a height of
            // 640. The status bar height is measured only on this path; the fallback branch leaves
            // it at 0.
            if (resourceId > 0)
            {
                var metrics = resources.DisplayMetrics;
                density = metrics.Density;
                statusBarHeight = resources.GetDimensionPixelSize(resourceId) / metrics.Density;
                displayOrigHeight = metrics.HeightPixels / metrics.Density;
                dispHeight = displayOrigHeight;
                dispWidth = (metrics.WidthPixels) / metrics.Density;

                //ナビゲーションバーの高さ
                var navigationId = resources.GetIdentifier("navigation_bar_height", "dimen", "android");
                // If no navigation-bar dimension exists, navigationBarHeight is not written and
                // keeps whatever value it had.
                if (navigationId > 0)
                {
                    DisplaySizeManager.navigationBarHeight = resources.GetDimensionPixelSize(navigationId) / metrics.Density;
                }
            }
            else
            {
                // Fallback when the status-bar resource is missing: it reads the default display
                // size and metrics from the WindowManager.
                Point size = new Point();
                WindowManager.DefaultDisplay.GetSize(size);
                DisplayMetrics displayMetrics = new DisplayMetrics();
                WindowManager.DefaultDisplay.GetMetrics(displayMetrics);
                density = displayMetrics.Density;
                dispWidth = size.X / displayMetrics.Density;
                dispHeight = size.Y / displayMetrics.Density;
            }

            DisplaySizeManager.displayWidth = dispWidth;
            DisplaySizeManager.displayHeight = dispHeight;
            DisplaySizeManager.statusBarHeight = statusBarHeight;
            DisplaySizeManager.density = density;
        }
        #region カメラの許可結果のコールバック
        /// <summary>
        /// 複数パーミッションで使用する
        /// </summary>
        /// <param name="requestCode"></param>
        /// <param name="permissions"></param>
        /// <param name="grantResults"></param>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            // Lets the Permissions plugin complete its pending permission requests.
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
        #endregion
        /// <summary>
        /// 連絡先選択画面表示後のリザルトを取得
        /// </summary>
        /// <param name="requestCode"></param>
        /// <param name="resultCode"></param>
        /// <param name="data"></param>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            // The two checks below are independent, so a contact-picker result also reaches
            // ResultCallback if one is pending.
            base.OnActivityResult(requestCode, resultCode, data);
            // 連絡先選択画面から復帰
            if (requestCode == PICK_CONTACT && resultCode == Result.Ok && (null != data))
            {
                // Passes the content Uri returned by the picker to the ContactPickerEvent
                // subscribers.
                ContactsEventArgs args = new ContactsEventArgs(data.Data);
                // ContactPickerEvent内にあるハンドラを呼び出してイベントを発火する
                ContactPickerEvent(args);
            }

            //WebView用のインテント
            if (ResultCallback != null)
            {
                // The callback gets every result regardless of request code, and is cleared
                // afterwards so it fires at most once.
                ResultCallback(requestCode, resultCode, data);
                ResultCallback = null;
            }

        }
        /// <summary>
        /// 連絡先選択用インテント
        /// </summary>
        public static int PICK_CONTACT = 1111;

        #region WebViewからのintent用
        //WebView用のインテント
        public void StartActivity(Intent intent, int requestCode, Action<int, Result, Intent> resultCallback)
        {
            // Only one callback is held; a second call before a result arrives replaces the first.
            ResultCallback = resultCallback;
            StartActivityForResult(intent, requestCode);
        }
        #endregion
        #region コールバック定義
        // 処理完了用のイベントを定義する
        public event ContactsEventHandler ContactPickerEvent;

        //  イベントのハンドラを定義する
        public delegate void ContactsEventHandler(ContactsEventArgs e);

        //  イベントのパラメータを定義する
        public class ContactsEventArgs : EventArgs
        {

            private readonly Uri uri;
            public ContactsEventArgs(Uri Uri)
            {
                uri = Uri;

            }
            public Uri Uri
            {
                get { return uri; }
            }
        }
        #endregion

        public override Resources Resources
        {
            get
            {
                // On API levels below 25 the existing Resources are updated in place. From 25 on,
                // a configuration context is created instead. Both paths reset values such as font
                // scale to defaults, so system font-size settings do not scale the UI.
                if ((int)Android.OS.Build.VERSION.SdkInt < 25)
                {
                    Resources res = base.Resources;
                    Android.Content.Res.Configuration config = new Android.Content.Res.Configuration();
                    config.SetToDefaults();
                    if (res != null)
                    {
                        res.UpdateConfiguration(config, res.DisplayMetrics);
                    }
                    return res;
                }
                else
                {
                    Android.Content.Res.Configuration config = new Android.Content.Res.Configuration();
                    config.SetToDefaults();
                    return CreateConfigurationContext(config).Resources;
                }
            }
        }
    }
}
