/*
 * Receives Firebase Cloud Messaging events and turns each incoming message into a tappable system
 * notification that opens MainActivity. A new token is handed to DeviceInfoManager only once Forms
 * is initialized. Each message's data supplies the title, the body and an instant-delivery flag.
 * The flag travels to MainActivity as an int "pushType" extra. On Android 8.0 and later,
 * notifications use the channel named by ChannelId, which CreateFCMNotificationChannel creates
 * with the same vibration pattern that older versions set per notification.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Firebase.Messaging;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace MinnanoMeishi.Droid
{
    /// <summary>
    /// FCM受信用サービス
    /// </summary>
    [Service(Exported = true), IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class MyFirebaseMessagingService : FirebaseMessagingService
    {
        /// <summary>
        /// チャンネルID名
        /// </summary>
        private readonly string ChannelId = "AppInfo";

        /// <summary>
        /// 通知時間（待ち:0秒、長い:0.4秒、休み:0.1秒、短い:0.2秒、休み:0.1秒、短い:0.2秒）
        /// </summary>
        private long[] vibratelong = new long[] { 0, 400, 100, 200, 100, 200 };

        /// <summary>
        /// OnNewToken
        /// </summary>
        /// <param name="token">トークンID</param>
        public override void OnNewToken(string token)
        {
            // Runs in the background without being awaited. It checks Forms.IsInitialized when cnt
            // is 0, 1, 2 and 3, waiting one second after each failed check. If Forms is still not
            // ready after about four seconds, the loop ends and the token is not stored.
            _ = Task.Run(async () =>
            {
                int cnt = 0;
                while (cnt <= 3)
                {
                    if (Forms.IsInitialized)
                    {
                        DeviceInfoManager.Instance.Token = token;
                        break;
                    }
                    else
                    {
                        await Task.Delay(1000);
                        cnt++;
                    }
                }
            });
        }

        /// <summary>
        /// OnMessageReceived
        /// </summary>
        /// <param name="message">通知情報</param>
        public override void OnMessageReceived(RemoteMessage message)
        {
            base.OnMessageReceived(message);

            // 通知処理
            SendNotification(message);
        }

        void SendNotification(RemoteMessage message)
        {
            // 通知表示クラス
            string title = "";
            string body = "";
            // Stays None unless the message carries a torveliaFlag that parses as true.
            var pushType = PushNotificationManager.PushType.None;

            try
            {
                // 即刻配信メッセージの場合、アプリ内通知を表示するためのフラグ
                var data = message.Data;
                string flagStr = null;
                // The flag is "torveliaFlag"'s value; a missing key or a value that is not a bool leaves it false.
                data.TryGetValue("torveliaFlag", out flagStr);
                bool sokuFlag = false;
                bool.TryParse(flagStr, out sokuFlag);
                if (sokuFlag)
                {
                    pushType = PushNotificationManager.PushType.Torvelia;
                }

                // Reads the lowercase "title" key and the capitalised "Body" key. A missing key
                // leaves null, which the checks below replace with the default texts.
                message.Data.TryGetValue("title", out title);
                message.Data.TryGetValue("Body", out body);

                if (string.IsNullOrEmpty(body))
                {
                    body = "お知らせが届きました";
                }
                if (string.IsNullOrEmpty(title))
                {
                    title = "みんなの名刺2";
                }
            }
            catch (Exception)
            {
            }

            var intent = new Intent(this, typeof(MainActivity));
            // The activity flags depend on whether Forms is already initialized. FromBackground is
            // used when it is, and ClearTop is used otherwise.
            if (Forms.IsInitialized)
            {
                intent.AddFlags(ActivityFlags.FromBackground);
            }
            else
            {
                intent.AddFlags(ActivityFlags.ClearTop);
            }
            // Stored as an int, so MainActivity must read the extra as an int and cast it back to
            // PushType.
            intent.PutExtra("pushType", (int)pushType);
            // Uses request code 0 with OneShot, so the intent can be sent only once. Immutable
            // keeps the extras from being changed by the receiver.
            var pendingIntent = PendingIntent.GetActivity(this, 0, intent,
                                    PendingIntentFlags.OneShot | PendingIntentFlags.Immutable);

            var notificationManager = NotificationManager.FromContext(this);
            Notification.Builder notificationBuilder = null;

            // From Android 8.0, the notification is bound to the ChannelId channel, which must
            // already exist. Before 8.0, the vibration pattern is set on the builder instead.
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O)
            {
                // バイブレーションはChannel作成時に設定する
                notificationBuilder = new Notification.Builder(this, ChannelId);
            }
            else
            {
                notificationBuilder = new Notification.Builder(this);
                notificationBuilder.SetVibrate(vibratelong);
            }
            notificationBuilder.SetSmallIcon(Resource.Drawable.icon1);
            notificationBuilder.SetContentTitle(title);
            notificationBuilder.SetContentText(body);
            notificationBuilder.SetAutoCancel(true);
            notificationBuilder.SetContentIntent(pendingIntent);
            // コールバックの引数はprivate intの定数でユニークであればよい
            notificationManager.Notify(0, notificationBuilder.Build());
            notificationManager.Notify(0, notificationBuilder.Build());
        }

        /// <summary>
        /// 通知チャンネルの作成処理
        /// </summary>
        public void CreateFCMNotificationChannel()
        {
            // Notification channels exist only from Android 8.0, so older versions skip this
            // entirely.
            if (Android.OS.Build.VERSION.SdkInt < Android.OS.BuildVersionCodes.O) { return; }

            // Uses MainActivity.mainActivity as the context, so this must be called only after
            // that field has been set.
            var notificationManager = NotificationManager.FromContext(MainActivity.mainActivity);

            // Channelは初回インストール時のみ作成されるため
            // Channel作成後に変更してもダメ
            var channel = new NotificationChannel(ChannelId, "アプリからのお知らせ", NotificationImportance.Default);
            channel.Description = "アプリからのお知らせ";
            channel.EnableLights(true);
            channel.LockscreenVisibility = NotificationVisibility.Public;
            channel.LightColor = Android.Graphics.Color.White.ToArgb();
            // Applies the same pattern as vibratelong, which is 0 ms wait, 400 ms on, 100 ms off,
            // 200 ms on, 100 ms off and 200 ms on.
            channel.SetVibrationPattern(vibratelong);
            notificationManager.CreateNotificationChannel(channel);
        }
    }
}
