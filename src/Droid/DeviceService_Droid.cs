/*
 * Implements the shared IDeviceService for Android and is registered through the Forms
 * DependencyService. It reads platform values such as package and build information, locale,
 * device identifiers and names, free runtime memory and the current time. Settings screens open
 * through one private helper that builds an intent. The one Activity-dependent call goes through
 * the CurrentActivity plugin, and the other calls use the application context.
 */
using System;
using System.Net.NetworkInformation;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Net;
using Android.Provider;
using System.Net.Http;
using Java.Util;
using Java.Lang;
using Android.Locations;
using Android.OS;
using Android.Graphics;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using XF = Xamarin.Forms;
using SysDebug = System.Diagnostics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Color = Android.Graphics.Color;

[assembly: Xamarin.Forms.Dependency(typeof(MinnanoMeishi.Droid.DeviceService_Droid))]
namespace MinnanoMeishi.Droid
{
    public class DeviceService_Droid : IDeviceService
    {
        public void OpenAppSettings()
        {
            // The app-details screen needs a "package:<name>" data URI to know which app to show.
            OpenSettings(Android.Provider.Settings.ActionApplicationDetailsSettings, "package:" + Android.App.Application.Context.PackageName);
        }

        /// <summary>
        /// 位置情報設定画面を開く
        /// </summary>
        public void OpenLocationSettings()
        {
            OpenSettings(Android.Provider.Settings.ActionLocationSourceSettings);
        }

        /// <summary>
        /// 設定の画面を開く
        /// </summary>
        /// <param name="settings">設定の種類</param>
        /// <param name="packageName">アプリのパッケージ名</param>
        private void OpenSettings(string settings, string packageName = null)
        {
            var intent = new Android.Content.Intent();
            intent.SetAction(settings);
            // Only the app-details call passes a package, so the location screen's intent carries
            // no data.
            if (!string.IsNullOrEmpty(packageName))
            {
                intent.SetData(Android.Net.Uri.Parse(packageName));
            }
            // The intent is started from the application context rather than an Activity, which
            // Android allows only with the NewTask flag.
            intent.AddFlags(Android.Content.ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(intent);
        }

        public string GetOSVersion()
        {
            return global::Android.OS.Build.VERSION.Release;
        }

        public int GetAndroidAPIVersion()
        {
            return (int)global::Android.OS.Build.VERSION.SdkInt;
        }

        public string GetLanguage()
        {
            // The language name comes back in the device's own language, e.g. "日本語" rather than
            // "Japanese" on a Japanese-locale device.
            return Locale.Default.GetDisplayLanguage(Locale.Default);
        }

        public void ClearScreenLock()
        {
            Activity activity = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity;
            // If no Activity is current or it has no window, nothing happens.
            activity?.Window?.ClearFlags(WindowManagerFlags.KeepScreenOn);
        }

        public string GetPackageName()
        {
            var context = Android.App.Application.Context;
            return context.PackageManager.GetPackageInfo(context.PackageName, 0).PackageName;
        }

        public string GetVersionName()
        {
            var context = Android.App.Application.Context;
            var buildVersion = context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
            return buildVersion;
        }

        public int GetBuidNumber()
        {
            var context = Android.App.Application.Context;
            long buildNumber = context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionCode;
            // VersionCode is read as a long and narrowed to int.
            return (int)buildNumber;
        }

        public string GetDeviceUniqeID()
        {
            var deviceID = global::Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Settings.Secure.AndroidId);
            // A fresh GUID is appended on each call, so the result, "<androidId>_<guid>", differs
            // from call to call even on the same device.
            var uniqueID = System.Guid.NewGuid().ToString();
            return deviceID + "_" + uniqueID;
        }

        public string GetDeviceModel()
        {
            string model = global::Android.Provider.Settings.System.GetString(Android.App.Application.Context.ContentResolver, "device_name");
            // The user-set device name is preferred, and Build.Model is used when that name is
            // null, empty or whitespace.
            if (string.IsNullOrWhiteSpace(model))
            {
                model = global::Android.OS.Build.Model;
            }
            return model;
        }


        public string GetCapacity()
        {
            // Returns the free bytes of the Java runtime heap as a decimal string, not free
            // storage.
            return Runtime.GetRuntime().FreeMemory().ToString();
        }

        public DateTime GetDateTimeNow()
        {
            //  Android APIレベルでメソッドを分けて、時刻を取得する
            if((int)global::Android.OS.Build.VERSION.SdkInt < 34)
            {
                return DateTime.Now;
            }
            else
            {
                global::Java.Util.Date now = Java.Util.Calendar.Instance.Time;
                string strDate = new global::Android.Icu.Text.SimpleDateFormat("yyyy/MM/dd HH:mm:ss").Format(now);
                return DateTime.Parse(strDate);
            }
        }

        public DateTime GetDateTimeToday()
        {
            //  Android APIレベルでメソッドを分けて、時刻を取得する
            if ((int)global::Android.OS.Build.VERSION.SdkInt < 34)
            {
                return DateTime.Today;
            }
            else
            {
                // From API 34 the date takes the same Java-calendar path, with the time of day cut
                // to midnight.
                return this.GetDateTimeNow().Date;
            }
        }

    }
}
