/*
 * Defines the user and device description that is serialized as JSON. A new BasicInfo gets Version
 * from TorveliaManager.NATIVE_VERSION and builds its DeviceInfo right away. That DeviceInfo
 * resolves IDeviceService through Xamarin.Forms DependencyService and reads the OS version, model,
 * capacity and language from it, so a platform implementation must be registered before either
 * object is created.
 */
using MinnanoMeishi;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Torvelia
{
    public class BasicInfo
    {
        public string Version { get; set; } = TorveliaManager.NATIVE_VERSION;
        public string UserId { get; set; }
        public string UserName { get; set; }
        public string DeviceToken { get; set; }
        public bool CanPushNotification { get; set; }
        public List<CustomInfoList> CustomInfoList { get; set; }
        public DeviceInfo DeviceInfo { get; set; } = new DeviceInfo();
    }

    public class CustomInfoList
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

    public class DeviceInfo
    {
        public int Platform { get; set; }
        public string OsVersion { get; set; }
        public string DeviceName { get; set; }
        public string Capacity { get; set; }
        public string Language { get; set; }

        public DeviceInfo()
        {
            var deviceService = DependencyService.Get<IDeviceService>();
            // Maps the Forms runtime platform onto the numeric IDs stored in Platform: iOS gives
            // 1, Android gives 2, and any other platform gives 0.
            switch (Xamarin.Forms.Device.RuntimePlatform)
            {
                case Xamarin.Forms.Device.iOS:
                    this.Platform = (int)TorveliaPlatformID.iOS;
                    break;
                case Xamarin.Forms.Device.Android:
                    this.Platform = (int)TorveliaPlatformID.Android;
                    break;
                default:
                    this.Platform = (int)TorveliaPlatformID.Unknown;
                    break;
            }
            OsVersion = deviceService.GetOSVersion();
            DeviceName = deviceService.GetDeviceModel();
            Capacity = deviceService.GetCapacity();
            Language = deviceService.GetLanguage();
        }
        /// <summary>
        /// Private to DeviceInfo, and only its int values are stored, so Platform serializes as a
        /// number such as 2 rather than a name.
        /// </summary>
        enum TorveliaPlatformID
        {
            Unknown = 0,
            iOS = 1,
            Android = 2,
        }
    }
}
