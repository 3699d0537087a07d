using System;
using System.IO;
using Microsoft.AspNetCore.Builder;
using MinnanoMeishi;
using StandIn.Host;
using StandIn.Server;
using Xunit;

namespace CardApp.Tests
{
    /// <summary>
    /// The stand-in server on a loopback port for the whole run, and the app started on the
    /// stand-in phone with a fresh install (its own HOME) for each test.
    /// </summary>
    public sealed class AppFixture : IDisposable
    {
        public WebApplication Server { get; }
        public string Url { get; }

        public AppFixture()
        {
            Server = StandInServer.Start("http://127.0.0.1:0", Directory.CreateTempSubdirectory("cardapp-server").FullName);
            Url = StandInServer.Address(Server).TrimEnd('/');
            Environment.SetEnvironmentVariable("CARDAPP_HOST", Url + "/");
            Environment.SetEnvironmentVariable("CARDAPP_CHAT_HOST", Url);
        }

        public Phone Phone => Phone.Instance;

        /// <summary>
        /// Starts the app as the phone does; a fresh install unless keepData.
        /// </summary>
        public Phone Start(bool keepData = false, PushNotificationManager.PushType push = PushNotificationManager.PushType.None)
        {
            if (!keepData)
            {
                Environment.SetEnvironmentVariable("HOME", Directory.CreateTempSubdirectory("cardapp-home").FullName);
            }
            SQLiteManager.Instance = null;
            DeviceInfoManager.Instance = null;
            ProcessManager.OnComplete();
            Phone.Start(push);
            return Phone;
        }

        /// <summary>
        /// A first start through the slides to TopPage, with the news closed.
        /// </summary>
        public Phone StartOnTopPage()
        {
            Start();
            Phone.Do("tap はじめる");
            Phone.Do("tap 閉じる");
            return Phone;
        }

        public void Dispose()
        {
            Server.DisposeAsync().AsTask().Wait();
        }
    }

    [CollectionDefinition("app", DisableParallelization = true)]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}
