// Stands in for the Android device itself behind MinnanoMeishi.IDeviceService (Android's is
// src/Droid/DeviceService_Droid.cs): the same questions answered with this Linux machine's
// real values; what only Android has (app settings screens, the package's version) comes from
// settings: CARDAPP_VERSION (default 1.0.0), CARDAPP_BUILD (1), CARDAPP_PACKAGE (the app
// assembly's name), CARDAPP_ANDROID_API (34).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using MinnanoMeishi;

namespace StandIn.Host
{
    public sealed class DeviceService : IDeviceService
    {
        /// <summary>Where "opened" settings screens are reported (the phone's notices).</summary>
        internal static Action<string> Notice = _ => { };

        private static string Setting(string name, string fallback)
        {
            var value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }

        public void OpenAppSettings() => Notice("open settings: this app's details (permissions)");

        public void OpenLocationSettings() => Notice("open settings: location");

        /// <summary>The OS release number, as Android's Build.VERSION.Release ("13"): VERSION_ID of
        /// /etc/os-release, else the kernel version.</summary>
        public string GetOSVersion()
        {
            try
            {
                if (File.Exists("/etc/os-release"))
                {
                    var line = File.ReadAllLines("/etc/os-release").FirstOrDefault(l => l.StartsWith("VERSION_ID="));
                    if (line != null) return line.Substring("VERSION_ID=".Length).Trim('"');
                }
            }
            catch (Exception)
            {
            }
            return Environment.OSVersion.Version.ToString();
        }

        public int GetAndroidAPIVersion()
            => int.TryParse(Setting("CARDAPP_ANDROID_API", "34"), out var api) ? api : 34;

        /// <summary>The language's name in that language ("日本語", "English"), as
        /// Locale.GetDisplayLanguage(Locale.Default) gives.</summary>
        public string GetLanguage()
        {
            var culture = CultureInfo.CurrentUICulture;
            if (string.IsNullOrEmpty(culture.Name)) return "English"; // the invariant culture
            while (!culture.IsNeutralCulture && culture.Parent != null && !string.IsNullOrEmpty(culture.Parent.Name))
                culture = culture.Parent;
            var name = culture.NativeName;
            return string.IsNullOrEmpty(name) ? culture.Name : name;
        }

        public void ClearScreenLock()
        {
        }

        public string GetPackageName()
            => Setting("CARDAPP_PACKAGE", typeof(IDeviceService).Assembly.GetName().Name);

        public string GetVersionName() => Setting("CARDAPP_VERSION", "1.0.0");

        public int GetBuidNumber()
            => int.TryParse(Setting("CARDAPP_BUILD", "1"), out var build) ? build : 1;

        /// <summary>The machine's id (as ANDROID_ID) with a fresh Guid appended on every call, as on Android.</summary>
        public string GetDeviceUniqeID()
        {
            string id = null;
            try
            {
                if (File.Exists("/etc/machine-id")) id = File.ReadAllText("/etc/machine-id").Trim();
            }
            catch (Exception)
            {
            }
            if (string.IsNullOrEmpty(id)) id = Environment.MachineName;
            return id + "_" + Guid.NewGuid();
        }

        /// <summary>The name the user gave the device (the host name), else the hardware model.</summary>
        public string GetDeviceModel()
        {
            var name = Environment.MachineName;
            if (!string.IsNullOrWhiteSpace(name)) return name;
            try
            {
                const string product = "/sys/devices/virtual/dmi/id/product_name";
                if (File.Exists(product)) return File.ReadAllText(product).Trim();
            }
            catch (Exception)
            {
            }
            return "Linux";
        }

        /// <summary>Free bytes in this process's managed heap, as Android's Runtime.FreeMemory().</summary>
        public string GetCapacity()
        {
            var info = GC.GetGCMemoryInfo();
            long free = Math.Max(0, info.TotalCommittedBytes - GC.GetTotalMemory(false));
            return free.ToString(CultureInfo.InvariantCulture);
        }

        public DateTime GetDateTimeToday() => DateTime.Today;

        public DateTime GetDateTimeNow() => DateTime.Now;
    }
}
